/*
 * Runs one acknowledgement wave at a time and keeps it, with its results, in
 * world.CassieBroadcastAck. A qualifying announcement or directive assignment opens a wave, or
 * adds the directive target to the open one. Each target gets a due minute from
 * ComputeAckDelayMinutes. Update marks targets acknowledged as their due minutes pass, splitting
 * them into on-time and overdue, may raise a rate-limited late alert, and resolves the wave once
 * every target is counted. Resolution and late alerts set ResponseDebuffMultiplier to 1.0 or 0.75,
 * and the navigation-speed and dispatch-cap getters both return that value.
 */
using FendeZa.Core.Cassie;
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Simulation;

/// <summary>
/// §14 广播应答链：重要广播/指令后部分人员需“确认”。
/// 延迟越大 → 响应率越低 → 站点效率惩罚。
/// 滞留、疲劳、士气低会放大延迟。
/// </summary>
public static class CassieBroadcastAckSystem
{
    /// <summary>延误警报冷却（游戏分钟）。</summary>
    private const int LateAlertCooldownMinutes = 240;
    /// <summary>响应率低于此值视为"延误"。</summary>
    private const float LateResponseRateThreshold = 0.7f;
    /// <summary>逾期人员占比超过此值触发警告。</summary>
    private const float OverduePersonnelFraction = 0.15f;
    /// <summary>响应率高于此值 + 零逾期 → 清除惩罚。</summary>
    private const float GoodResponseRateThreshold = 0.9f;

    /// <summary>广播应答面板解锁条件。</summary>
    public static bool IsAckPanelUnlocked(GameWorld world)
        => world.UnlockedTechs.Contains("tech.cassie.zone.policy");

    /// <summary>导航速度乘数：应答延误降低人员响应能力。</summary>
    public static float GetNavigationSpeedMultiplier(GameWorld world)
        => world.CassieBroadcastAck.ResponseDebuffMultiplier;

    /// <summary>派单上限乘数：响应延误也降低派单能力。</summary>
    public static float GetDispatchCapMultiplier(GameWorld world)
        => world.CassieBroadcastAck.ResponseDebuffMultiplier;

    /// <summary>
    /// 广播包送达时调用。仅 Attention 及以上且带自动化动作的广播触发应答。
    /// Flavor/Routine 不触发应答。
    /// </summary>
    public static void OnAnnouncement(GameWorld world, CassieAnnouncement announcement)
    {
        // While CASSIE is disabled no wave starts and Update returns early, so an open wave waits
        // until CASSIE is enabled again.
        if (!world.Cassie.Enabled)
            return;

        // Flavor/Routine 不触发应答
        if (announcement.Priority < CassiePriority.Attention)
            return;

        // 无自动化动作的广播不触发应答
        if (string.IsNullOrEmpty(announcement.AutonomousAction))
            return;

        // Targets come from SelectBroadcastTargets and are filtered again in StartWave; the wave
        // summary joins headline and message with a space.
        StartWave(world, announcement.Code, $"{announcement.Headline} {announcement.Message}",
            SelectBroadcastTargets(world));
    }

    /// <summary>
    /// 人员被分配指令时调用。将该人员加入当前应答波次。
    /// 若无活跃波次，创建以该人员为唯一目标的波次。
    /// </summary>
    public static void OnDirectiveAssigned(GameWorld world, StaffMember person, CassieDirective directive)
    {
        if (!world.Cassie.Enabled)
            return;
        if (directive == CassieDirective.None)
            return;

        // A directive target joins any unresolved wave without a new broadcast; otherwise a
        // one-person wave opens, which StartWave still drops if that person is D-Class or
        // evacuated.
        var wave = world.CassieBroadcastAck.ActiveWave;
        if (wave is { Resolved: false })
        {
            AddTarget(wave, person, world);
            return;
        }

        StartWave(world, $"DIR-{directive}", $"CASSIE 指令：{directive}", new[] { person });
    }

    /// <summary>
    /// 每 5 分钟运行一次。检查应答超时、计算响应率、应用/清除惩罚。
    /// </summary>
    public static void Update(GameWorld world, int deltaMinutes)
    {
        if (!world.Cassie.Enabled)
            return;

        var ack = world.CassieBroadcastAck;
        var wave = ack.ActiveWave;
        if (wave == null || wave.Resolved)
            return;

        var now = world.GameMinute;
        var overdueCount = 0;
        var ackedCount = 0;

        // In this loop an entry becomes acknowledged when world.GameMinute reaches its DueMinute;
        // before that it is in neither count.
        foreach (var entry in wave.Targets)
        {
            if (entry.Acknowledged)
            {
                if (entry.Overdue)
                    overdueCount++;
                else
                    ackedCount++;
                continue;
            }

            if (now >= entry.DueMinute)
            {
                // 超时按已确认处理（避免永久 Resolved 判定失败）
                entry.Acknowledged = true;
                // Only an entry processed exactly on its due minute counts as on time; a target
                // due at 102 and first seen by Update at 105 becomes overdue with DelayMinutes 3.
                if (now > entry.DueMinute)
                {
                    entry.Overdue = true;
                    entry.DelayMinutes = (int)(now - entry.DueMinute);
                    overdueCount++;
                }
                else
                {
                    ackedCount++;
                }
            }
        }

        var total = wave.Targets.Count;
        if (total == 0)
        {
            wave.Resolved = true;
            return;
        }

        // The rate counts only on-time entries, so overdue and still-pending ones both lower it.
        // Example: 10 targets, 6 on time, 3 overdue and 1 pending give 0.6.
        var responseRate = (float)ackedCount / total;
        ack.LastResponseRate = responseRate;
        ack.LastOverdueCount = overdueCount;

        // 波次解决条件：全部已确认/超时，或超过最远截止时间
        if (ackedCount + overdueCount >= total || now >= wave.Targets.Max(t => t.DueMinute) + 5)
        {
            // Once every due minute has passed every entry is counted, so a wave resolves no later
            // than the first Update at or after its latest due minute.
            ResolveWave(world, wave, responseRate, overdueCount, total);
            return;
        }

        // 延误警报
        if (overdueCount > 0 && overdueCount >= total * OverduePersonnelFraction &&
            responseRate < LateResponseRateThreshold)
        {
            // Continuing the example, 3 overdue is at least 10 × 0.15 = 1.5 and 0.6 is below 0.7,
            // so a late alert is attempted on this tick.
            TryLateAlert(world, wave, responseRate, overdueCount, total);
        }
    }

    // ──────── 内部方法 ────────

    private static void ResolveWave(GameWorld world, BroadcastAckWave wave,
        float responseRate, int overdue, int total)
    {
        var ack = world.CassieBroadcastAck;
        wave.Resolved = true;

        // Clearing needs both a rate of 0.9 or more and zero overdue. With 20 targets, 19 on time
        // and 1 overdue (rate 0.95), this test fails. The penalty test also fails, since 1 is not
        // above 3, so the middle branch resets the multiplier to 1.0.
        if (responseRate >= GoodResponseRateThreshold && overdue == 0)
        {
            // 响应全部及时 → 清除惩罚
            ack.ResponseDebuffMultiplier = 1.0f;
            world.Cassie.Enqueue(new CassieAnnouncement
            {
                Code = "ACK-OK-01",
                Headline = "通知。",
                Message = $"全站广播应答完成，响应率 {responseRate * 100f:F0}%。",
                Priority = CassiePriority.Routine,
                GameMinute = world.GameMinute,
                HoldSeconds = 4f
            }, "ack:ok", 60);
        }
        else if (responseRate < LateResponseRateThreshold || overdue > total * OverduePersonnelFraction)
        {
            // At resolution the overdue count must exceed total × 0.15, whereas the mid-wave alert
            // accepts equality.
            ApplyLatePenalty(world, responseRate);
        }
        else
        {
            // 中等响应率 → 不额外惩罚但也不给加成
            ack.ResponseDebuffMultiplier = 1.0f;
        }
    }

    private static void TryLateAlert(GameWorld world, BroadcastAckWave wave,
        float responseRate, int overdue, int total)
    {
        var ack = world.CassieBroadcastAck;

        // 延误警报冷却
        if (wave.LateAlertSent &&
            world.GameMinute - wave.LastLateAlertMinute < LateAlertCooldownMinutes)
        {
            // The first alert of a wave always passes. Later ones need 240 game minutes since this
            // wave's last alert, which also limits how often the penalty below repeats while the
            // alert conditions keep holding.
            return;
        }

        wave.LateAlertSent = true;
        wave.LastLateAlertMinute = world.GameMinute;
        ack.LastLateAlertMinute = world.GameMinute;

        world.Cassie.Enqueue(new CassieAnnouncement
        {
            Code = "ACK-LATE-01",
            Headline = "警告。",
            Message = $"广播应答延误：{overdue}/{total} 人逾期未确认，站点响应效率下降。",
            Priority = CassiePriority.Warning,
            GameMinute = world.GameMinute,
            HoldSeconds = 6f,
            AutonomousAction = "广播应答复核"
        }, "ack:late", LateAlertCooldownMinutes);

        // Each alert that passes the cooldown applies the penalty again: another 2 morale lost and
        // another command-history record.
        ApplyLatePenalty(world, responseRate);
    }

    private static void ApplyLatePenalty(GameWorld world, float responseRate)
    {
        var ack = world.CassieBroadcastAck;
        ack.ResponseDebuffMultiplier = 0.75f;

        SiteMoraleSystem.Adjust(world, -2f, "广播应答延误");
        CassieCommandHistorySystem.Record(world, "ACK-LATE-01", "AutoResponse",
            $"广播应答延误，响应率 {responseRate * 100f:F0}%");
    }

    /// <summary>
    /// 开始一个新的应答波次，自动选择目标人员。
    /// </summary>
    private static void StartWave(GameWorld world, string code, string summary,
        IEnumerable<StaffMember> targets)
    {
        // D-Class and evacuated staff never become targets, and DistinctBy keeps the first entry
        // per Id.
        var list = targets
            .Where(p => p.Type != PersonnelType.DClass && !p.Evacuated)
            .DistinctBy(p => p.Id)
            .ToList();

        // With no eligible target nothing changes: there is no wave and no announcement, and any
        // previous ActiveWave stays in place.
        if (list.Count == 0)
            return;

        var wave = new BroadcastAckWave
        {
            StartMinute = world.GameMinute,
            TriggerCode = code,
            TriggerSummary = summary
        };

        foreach (var p in list)
        {
            AddTarget(wave, p, world);
        }

        // Replaces ActiveWave whether or not the previous wave was resolved, so a replaced open
        // wave never reaches ResolveWave.
        world.CassieBroadcastAck.ActiveWave = wave;

        world.Cassie.Enqueue(new CassieAnnouncement
        {
            Code = "ACK-WAVE-01",
            Headline = "注意。",
            Message = $"请编内人员确认收到最新指令。待确认 {wave.Targets.Count} 人。",
            Priority = CassiePriority.Attention,
            GameMinute = world.GameMinute,
            HoldSeconds = 5f
        }, $"ack:wave:{code}", cooldownMinutes: 15);
    }

    private static void AddTarget(BroadcastAckWave wave, StaffMember person, GameWorld world)
    {
        // A person already in the wave keeps the single entry and due minute they got first,
        // however many directives follow.
        if (wave.Targets.Any(t => t.PersonnelId == person.Id))
            return;

        // The due minute is fixed when the target is added, so later changes to morale or fatigue
        // do not move it.
        wave.Targets.Add(new PersonnelAckEntry
        {
            PersonnelId = person.Id,
            DueMinute = world.GameMinute + ComputeAckDelayMinutes(person, world),
            Acknowledged = false
        });
    }

    /// <summary>
    /// 自动选择广播目标：有活跃指令的 + 安保（站点控制中坚）+ 医疗（需及时收到状态）。
    /// 普通研究人员与候补 MTF 跳过——减少无意义噪音，承载度可控。
    /// </summary>
    private static List<StaffMember> SelectBroadcastTargets(GameWorld world)
        => world.Personnel
            .Where(p => p.Type != PersonnelType.DClass && !p.Evacuated)
            .Where(p => p.CassieDirective != CassieDirective.None ||
                        p.Type == PersonnelType.Security ||
                        p.Type == PersonnelType.Medic)
            .ToList();

    /// <summary>
    /// 应答延迟（游戏分钟）。受人员类型、指令类型、士气、疲劳调整。
    /// 安保控制力强 → 快；研究人员需要更长反应时间 → 慢。
    /// 重要单位优先、疲劳/士气低拉慢——把广播成为系统级管理负担。
    /// </summary>
    public static int ComputeAckDelayMinutes(StaffMember person, GameWorld world)
    {
        // Base delay by type: 2 for Security at L2 or above; 3 for lower Security, MTF and MTF
        // candidates; 5 for medics and other types; 6 for engineers and scientists.
        var baseMinutes = person.Type switch
        {
            PersonnelType.Security => person.SecurityRank >= SecurityRank.L2 ? 2 : 3,
            PersonnelType.Medic => 5,
            PersonnelType.Engineer => 6,
            PersonnelType.Scientist => 6,
            PersonnelType.MtfCandidate or PersonnelType.Mtf => 3,
            _ => 5
        };

        // 士气低 → 延迟增加
        if (world.SiteMorale < 40f)
            baseMinutes = (int)Math.Ceiling(baseMinutes * 1.4f);

        // 疲劳 → 延迟更严重
        if (person.Fatigue < 30f)
            baseMinutes = (int)Math.Ceiling(baseMinutes * 1.6f);

        // 封锁疲劳加剧应答延误
        if (world.CassieAutomation.LockdownFatigueLevel >= 60f)
            baseMinutes = (int)Math.Ceiling(baseMinutes * 1.3f);

        // Each multiplier rounds up before the next one applies, so they compound. A scientist
        // with site morale 35, Fatigue 20 and lockdown fatigue 65 goes 6 → 9 → 15 → 20 minutes,
        // the largest result this method can give.
        return baseMinutes;
    }
}
