/*
 * A random crisis that can start on any day boundary, marking a small cluster of corridor cells as
 * rift cells in world.RealityWeakenedCells, then waiting for a research, engineer or O5 response.
 * The response comes from a mail reply or is picked automatically after 48 hours. Update is the
 * per-tick entry point. While a rift is active it runs ProcessActive, which applies the default
 * choice, advances engineer seal work, spreads the rift, applies a one-time overdue penalty and
 * resolves the crisis. Otherwise it only tries a trigger. Shared state lives in world.RealityRift,
 * and this code only adds, edits or removes cells whose Source is RandomRift. ResolveCrisis resets
 * the state but keeps LastCooldownDay.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.RandomCrises;

/// <summary>
/// 局部 reality 裂缝（影响寻路成本）：三选一封补路径（科研 / 工程师应急 / O5 稳定剂）。
/// </summary>
public static class RealityRiftCrisisSystem
{
    /// <summary>
    /// Non-positive deltas and finished games do nothing, and an active rift never rolls for a
    /// second one.
    /// </summary>
    public static void Update(GameWorld world, int deltaMinutes, Random rng)
    {
        if (deltaMinutes <= 0 || world.Outcome != GameOutcome.Playing)
            return;

        if (world.RealityRift.Active)
        {
            ProcessActive(world, deltaMinutes, rng);
            return;
        }

        // Triggering is tried only when GameMinute lands exactly on a multiple of 1440, so a tick
        // that steps past that minute rolls nothing for that day.
        if (world.GameMinute % 1440L != 0L)
            return;

        TryTrigger(world, rng);
    }

    public static bool IsActive(GameWorld world)
        => world.RealityRift.Active;

    private static void TryTrigger(GameWorld world, Random rng)
    {
        var st = world.RealityRift;
        // LastCooldownDay of -1 means no rift has ever started, which skips the 55-day cooldown.
        // For example, a rift starting on day 50 blocks new ones until day 105.
        if (world.GameDay < 40)
            return;
        if (world.GameDay - st.LastCooldownDay < 55 && st.LastCooldownDay >= 0)
            return;

        // At least 10 corridor cells are needed across all floors combined.
        var corridors = CollectCorridorCells(world);
        if (corridors.Count < 10)
            return;

        // The daily chance is 0.9% at base, plus 0.4% at anomaly index 45 or more, plus 0.3% when
        // the last breach was under 7 days ago. That gives at most 1.6% before the coordinator
        // scales it.
        var chance = 0.009;
        if (world.GlobalAnomalyIndex >= 45f)
            chance += 0.004;
        if (MissionSystem.GetDaysSinceLastBreach() < 7)
            chance += 0.003;

        chance = RandomCrisisTriggerCoordinator.ScaleDailyChance(world, chance);
        if (rng.NextDouble() >= chance)
            return;

        // The shared once-per-day crisis limit is checked only after the roll succeeds, and
        // MarkTriggeredToday records the trigger once the rift is set up.
        if (!RandomCrisisTriggerCoordinator.CanTriggerNewCrisisToday(world))
            return;

        // Next(2, 5) asks for 2 to 4 cells, though SpawnRiftCells may place fewer.
        var count = rng.Next(2, 5);
        SpawnRiftCells(world, corridors, count, rng);

        st.Active = true;
        st.StartedMinute = world.GameMinute;
        // 2880 minutes is the 48 game hours promised in the start mail.
        st.ChoiceDeadlineMinute = world.GameMinute + 2880L;
        // The cooldown counts from the start day, not from resolution.
        st.LastCooldownDay = world.GameDay;
        st.ChoiceTaken = false;
        st.Choice = RealityRiftChoice.None;
        st.StartAlertSent = false;
        st.TimeoutPenaltyApplied = false;
        // Setting LastSpreadDay to the start day delays the first spread by at least 2 days.
        st.LastSpreadDay = world.GameDay;
        RandomCrisisTriggerCoordinator.MarkTriggeredToday(world);

        SendStartMail(world);
    }

    private static void ProcessActive(GameWorld world, int deltaMinutes, Random rng)
    {
        var st = world.RealityRift;
        // ApplyChoice sets ChoiceTaken, so the default is applied once.
        if (!st.ChoiceTaken && world.GameMinute >= st.ChoiceDeadlineMinute)
            ApplyDefaultChoice(world);

        if (st.Choice == RealityRiftChoice.EngineerEmergency)
            UpdateEngineerSealWork(world, deltaMinutes);

        // Spread and the overdue check share the exact day-boundary condition used for triggering.
        if (world.GameMinute % 1440L == 0L)
        {
            TrySpread(world, rng);
            TryTimeoutPenalty(world);
        }

        // A research seal is left active even with no cells, because it ends only through
        // OnSealResearchCompleted.
        if (CountRiftCells(world) == 0 && st.ChoiceTaken && st.Choice != RealityRiftChoice.ResearchSeal)
            ResolveCrisis(world, "现实裂缝已自然消散。");
    }

    /// <summary>
    /// If the anchor tech is already unlocked, CanStartRealityAnchorResearch rejects it, and
    /// ApplyChoice falls back to the engineer path.
    /// </summary>
    private static void ApplyDefaultChoice(GameWorld world)
    {
        if (world.UnlockedTechs.Contains("tech.applied.reality.anchor")
            || world.ActiveResearchProgress.ContainsKey("tech.applied.reality.anchor"))
            ApplyChoice(world, RealityRiftChoice.ResearchSeal);
        else
            ApplyChoice(world, RealityRiftChoice.EngineerEmergency);
    }

    /// <summary>
    /// ChoiceTaken and Choice are written before the switch, so the research branch can overwrite
    /// Choice when it falls back.
    /// </summary>
    private static void ApplyChoice(GameWorld world, RealityRiftChoice choice)
    {
        var st = world.RealityRift;
        st.ChoiceTaken = true;
        st.Choice = choice;

        switch (choice)
        {
            case RealityRiftChoice.ResearchSeal:
                if (CanStartRealityAnchorResearch(world)
                    && ResearchSystem.StartResearch(world, "tech.applied.reality.anchor"))
                {
                    world.AddEvent("现实裂缝", "已启动科研现实锚定封补协议。", GameEventSeverity.Warning);
                }
                else
                {
                    // The fallback returns early, so no RLT-RFT-02 broadcast is sent on this path.
                    st.Choice = RealityRiftChoice.EngineerEmergency;
                    ApplyEngineerEmergency(world);
                    return;
                }
                break;

            case RealityRiftChoice.EngineerEmergency:
                ApplyEngineerEmergency(world);
                break;

            // The balance check happens only in TryApplyChoice, because the default choice never
            // picks O5. The crisis resolves immediately here, before the broadcast below.
            case RealityRiftChoice.O5Stabilizer:
                world.Balance -= 30000m;
                AuditSystem.AdjustRating(world, -5, "O5 现实稳定剂紧急采购");
                ClearRiftCells(world);
                ResolveCrisis(world, "O5 现实稳定剂已投放，局部裂缝即时封补。");
                break;
        }

        CassieAlertHelper.Broadcast(
            world,
            "RLT-RFT-02",
            CassiePriority.Warning,
            "Reality rift containment protocol selected. Execute seal procedure.",
            "rlt:rft:02",
            cooldownMinutes: 720,
            holdSeconds: 5f);
    }

    /// <summary>
    /// The anchor research needs senior.counter or memetic.firewall unlocked, and the anchor itself
    /// must not be unlocked yet.
    /// </summary>
    private static bool CanStartRealityAnchorResearch(GameWorld world)
    {
        return (world.UnlockedTechs.Contains("tech.senior.counter")
                || world.UnlockedTechs.Contains("tech.memetic.firewall"))
               && !world.UnlockedTechs.Contains("tech.applied.reality.anchor");
    }

    private static void ApplyEngineerEmergency(GameWorld world)
    {
        // Every current rift cell restarts at 0 of 360 work units. The interpolated 2 in the
        // message matches the engineer threshold in UpdateEngineerSealWork.
        foreach (var cell in world.RealityWeakenedCells.Values.Where(c => c.Source == RealityCellSource.RandomRift))
        {
            cell.SealWorkRequired = 360;
            cell.SealWorkDone = 0;
        }

        world.AddEvent(
            "现实裂缝",
            $"工程师应急封补已启动（需 ≥{2} 名工程师）。",
            GameEventSeverity.Warning);
    }

    /// <summary>
    /// A choice of None is also accepted, so finishing the anchor research before anyone answers
    /// still clears and resolves the rift.
    /// </summary>
    public static void OnSealResearchCompleted(GameWorld world)
    {
        if (!world.RealityRift.Active)
            return;
        if (world.RealityRift.Choice != RealityRiftChoice.ResearchSeal
            && world.RealityRift.Choice != RealityRiftChoice.None)
            return;

        ClearRiftCells(world);
        ResolveCrisis(world, "科研现实锚定协议完成，局部裂缝已封补。");
    }

    public static void UpdateEngineerSealWork(GameWorld world, int deltaMinutes)
    {
        if (!world.RealityRift.Active || world.RealityRift.Choice != RealityRiftChoice.EngineerEmergency)
            return;

        // Only engineers who are on shift, not evacuated and not in medical care count.
        var engineers = world.Personnel.Count(p =>
            p.Type == PersonnelType.Engineer
            && !p.Evacuated
            && p.State != PersonnelState.Medical
            && ShiftScheduleSystem.IsOnDuty(p, world));

        if (engineers < 2)
            return;

        // Each unfinished cell receives the full minutes × engineers amount rather than a share.
        // For example, 3 engineers over a 60-minute tick add 180 to every cell, so all cells
        // finish after two such ticks no matter how many cells there are.
        var work = deltaMinutes * engineers;
        // The query is copied to a list before it is modified, and progress is capped at
        // SealWorkRequired.
        foreach (var cell in world.RealityWeakenedCells.Values.Where(c =>
                     c.Source == RealityCellSource.RandomRift && c.SealWorkDone < c.SealWorkRequired).ToList())
        {
            cell.SealWorkDone += work;
            if (cell.SealWorkDone >= cell.SealWorkRequired)
                cell.SealWorkDone = cell.SealWorkRequired;
        }

        // Sealed cells stay in the dictionary until this point, where the whole set is removed at
        // once.
        if (CountRiftCells(world) == 0
            || world.RealityWeakenedCells.Values.All(c =>
                c.Source != RealityCellSource.RandomRift || c.SealWorkDone >= c.SealWorkRequired))
        {
            ClearRiftCells(world);
            ResolveCrisis(world, "工程师应急封补完成，现实裂缝已稳定。");
        }
    }

    /// <summary>
    /// Spreading stops at 12 rift cells and happens at most once every 2 game days.
    /// </summary>
    private static void TrySpread(GameWorld world, Random rng)
    {
        if (CountRiftCells(world) >= 12)
            return;
        if (world.GameDay - world.RealityRift.LastSpreadDay < 2)
            return;
        world.RealityRift.LastSpreadDay = world.GameDay;

        // Every rift cell is a spread source, including partly or fully sealed ones.
        var heads = world.RealityWeakenedCells
            .Where(kv => kv.Value.Source == RealityCellSource.RandomRift)
            .Select(kv => kv.Key)
            .ToList();
        if (heads.Count == 0)
            return;

        foreach (var key in heads)
        {
            // Each source has a 50% chance to spread into all 8 neighbours on its own floor that
            // are corridors and not yet weakened. The 12-cell cap is checked after each addition.
            if (rng.NextDouble() > 0.5)
                continue;
            if (!world.RealityWeakenedCells.TryGetValue(key, out var cell))
                continue;

            var fl = (SiteFloor)cell.Floor;
            var map = world.Site.GetMap(fl);
            for (var dy = -1; dy <= 1; dy++)
            {
                for (var dx = -1; dx <= 1; dx++)
                {
                    if (dx == 0 && dy == 0)
                        continue;
                    var nx = cell.X + dx;
                    var ny = cell.Y + dy;
                    if (!map.IsCorridorAt(nx, ny))
                        continue;
                    var nk = TopologyHelper.BuildPollutionCellKey(fl, nx, ny);
                    if (world.RealityWeakenedCells.ContainsKey(nk))
                        continue;

                    world.RealityWeakenedCells[nk] = new RealityWeakenedCellState
                    {
                        Floor = cell.Floor,
                        X = nx,
                        Y = ny,
                        Source = RealityCellSource.RandomRift,
                        SealWorkRequired = 360
                    };
                    if (CountRiftCells(world) >= 12)
                        return;
                }
            }
        }

        // The event is posted whenever the spread step runs, whether or not any cell was added.
        world.AddEvent("现实裂缝", "未封补裂缝向相邻廊道蔓延。", GameEventSeverity.Warning);
    }

    /// <summary>
    /// The penalty applies once per crisis after 7 whole days from the start. Integer division
    /// means day 6 plus 1439 minutes still counts as 6 days.
    /// </summary>
    private static void TryTimeoutPenalty(GameWorld world)
    {
        var st = world.RealityRift;
        if (st.TimeoutPenaltyApplied)
            return;
        var elapsedDays = (world.GameMinute - st.StartedMinute) / 1440L;
        if (elapsedDays < 7L)
            return;

        st.TimeoutPenaltyApplied = true;
        AuditSystem.AdjustRating(world, -6, "现实裂缝超时未封补");
        world.AddEvent("现实裂缝", "现实裂缝持续未封补，相邻收容单元稳定性下降。", GameEventSeverity.Critical);
        CassieAlertHelper.Broadcast(
            world,
            "RLT-RFT-03",
            CassiePriority.Critical,
            "Reality rift seal overdue. Adjacent containment stability compromised.",
            "rlt:rft:03",
            cooldownMinutes: 1440,
            holdSeconds: 5f);
    }

    /// <summary>
    /// StartAlertSent stops duplicate mails. The mail's GameMinute equals StartedMinute, which is
    /// how TryApplyChoice ties a reply to this particular rift.
    /// </summary>
    private static void SendStartMail(GameWorld world)
    {
        var st = world.RealityRift;
        if (st.StartAlertSent)
            return;
        st.StartAlertSent = true;

        world.Mails.Add(new MailMessage
        {
            Id = $"mail.rift.{world.GameMinute}",
            Sender = "异常研究部",
            Subject = "局部现实裂缝 — 封补方案",
            Body =
                $"站点检测到 {CountRiftCells(world)} 处局部 reality 规则异常（寻路成本 ×3）。\n\n" +
                "请在 48 游戏小时内选择封补路径：\n" +
                "· **科研封补**：推进「现实锚定协议」节点（须 senior.counter 或 memetic.firewall 前置）\n" +
                "· **工程师应急**：≥2 工程师累计工时封补\n" +
                $"· **O5 稳定剂**：¥{30000m:N0} + 审计 −{5}\n\n" +
                $"超时 {7} 日未处置将扣审计并影响相邻收容。",
            GameMinute = world.GameMinute,
            IsRealityRiftCrisis = true
        });

        world.AddEvent("现实裂缝", $"局部 reality 裂缝出现（{CountRiftCells(world)} 格）。", GameEventSeverity.Critical);
        CassieAlertHelper.Broadcast(
            world,
            "RLT-RFT-01",
            CassiePriority.Critical,
            "Reality rift detected. Corridor routing rules compromised. Select seal protocol.",
            "rlt:rft:01",
            cooldownMinutes: 1440,
            holdSeconds: 5f);
    }

    /// <summary>
    /// Checks run in order: the mail kind, whether the mail was already answered, whether a rift is
    /// active, whether the mail matches the rift, whether the rift was already answered, and then
    /// funds.
    /// </summary>
    public static bool TryApplyChoice(GameWorld world, MailMessage mail, RealityRiftChoice choice, out string? reason)
    {
        reason = null;
        if (!mail.IsRealityRiftCrisis)
        {
            reason = "非现实裂缝函。";
            return false;
        }

        if (mail.RealityRiftChoiceTaken)
        {
            reason = "已作出答复。";
            return false;
        }

        if (!world.RealityRift.Active)
        {
            reason = "无活跃现实裂缝。";
            return false;
        }

        // A mail from an earlier rift has a different start minute and is rejected as having no
        // active rift.
        if (mail.GameMinute != world.RealityRift.StartedMinute)
        {
            reason = "无活跃现实裂缝。";
            return false;
        }

        if (world.RealityRift.ChoiceTaken)
        {
            reason = "已作出答复。";
            return false;
        }

        // O5 needs a balance of at least 30000, which ApplyChoice then deducts.
        if (choice == RealityRiftChoice.O5Stabilizer
            && world.Balance < 30000m)
        {
            reason = $"余额不足（需 ¥{30000m:N0}）。";
            return false;
        }

        // The mail is marked as answered before the choice is applied.
        mail.RealityRiftChoiceTaken = true;
        mail.RealityRiftChoiceKind = choice;
        ApplyChoice(world, choice);
        return true;
    }

    public static int CountRiftCells(GameWorld world)
        => world.RealityWeakenedCells.Values.Count(c => c.Source == RealityCellSource.RandomRift);

    /// <summary>
    /// An inactive rift returns an empty string. Remaining time is in whole hours, floored and
    /// clamped at 0, so 2879 minutes left shows 47h.
    /// </summary>
    public static string GetStatusLabel(GameWorld world)
    {
        if (!world.RealityRift.Active)
            return "";
        var n = CountRiftCells(world);
        if (!world.RealityRift.ChoiceTaken)
        {
            var remain = Math.Max(0L, (world.RealityRift.ChoiceDeadlineMinute - world.GameMinute) / 60L);
            return $"现实裂缝 · {n} 格 · 待封补 · 剩余 {remain}h";
        }

        // O5 never shows here because it resolves as soon as it is chosen.
        return world.RealityRift.Choice switch
        {
            RealityRiftChoice.ResearchSeal => $"现实裂缝 · 科研封补中 · {n} 格",
            RealityRiftChoice.EngineerEmergency => $"现实裂缝 · 工程师抢修 · {n} 格",
            _ => $"现实裂缝 · {n} 格"
        };
    }

    /// <summary>
    /// This uses the same two conditions that raise the trigger chance, plus an active rift.
    /// </summary>
    public static bool IsForecastCandidate(GameWorld world)
        => world.RealityRift.Active
           || world.GlobalAnomalyIndex >= 45f
           || MissionSystem.GetDaysSinceLastBreach() < 7;

    /// <summary>
    /// Every floor in the SiteFloor enum is scanned row by row.
    /// </summary>
    private static List<(SiteFloor Floor, int X, int Y)> CollectCorridorCells(GameWorld world)
    {
        var cells = new List<(SiteFloor, int, int)>();
        foreach (SiteFloor floor in Enum.GetValues(typeof(SiteFloor)))
        {
            var map = world.Site.GetMap(floor);
            for (var y = 0; y < map.Height; y++)
            {
                for (var x = 0; x < map.Width; x++)
                {
                    if (!map.IsCorridorAt(x, y))
                        continue;
                    cells.Add((floor, x, y));
                }
            }
        }

        return cells;
    }

    /// <summary>
    /// The cluster grows from one random corridor cell. Each attempt picks an already-chosen cell
    /// and offsets it by -2 to 2 on both axes on the seed's floor, accepting it only if it is a new
    /// corridor cell. With count 3 there are 9 attempts, so the cluster can end up smaller than
    /// count.
    /// </summary>
    private static void SpawnRiftCells(
        GameWorld world,
        List<(SiteFloor Floor, int X, int Y)> corridors,
        int count,
        Random rng)
    {
        if (corridors.Count == 0)
            return;

        var seedPick = corridors[rng.Next(corridors.Count)];
        var picked = new List<(SiteFloor Floor, int X, int Y)> { seedPick };
        var map = world.Site.GetMap(seedPick.Floor);

        for (var attempts = 0; attempts < count * 3 && picked.Count < count + 4; attempts++)
        {
            var seed = picked[rng.Next(picked.Count)];
            var ox = rng.Next(-2, 3);
            var oy = rng.Next(-2, 3);
            var nx = seed.X + ox;
            var ny = seed.Y + oy;
            if (!map.IsCorridorAt(nx, ny))
                continue;
            if (picked.Any(c => c.X == nx && c.Y == ny))
                continue;
            picked.Add((seed.Floor, nx, ny));
        }

        // Only the first count picks are used, and keys that already exist are skipped rather than
        // replaced.
        foreach (var pick in picked.Take(count))
        {
            var key = TopologyHelper.BuildPollutionCellKey(pick.Floor, pick.X, pick.Y);
            if (world.RealityWeakenedCells.ContainsKey(key))
                continue;
            world.RealityWeakenedCells[key] = new RealityWeakenedCellState
            {
                Floor = (int)pick.Floor,
                X = pick.X,
                Y = pick.Y,
                Source = RealityCellSource.RandomRift,
                SealWorkRequired = 360
            };
        }
    }

    /// <summary>
    /// Keys are collected into a list first, because the dictionary cannot be changed while it is
    /// being enumerated.
    /// </summary>
    private static void ClearRiftCells(GameWorld world)
    {
        var keys = world.RealityWeakenedCells
            .Where(kv => kv.Value.Source == RealityCellSource.RandomRift)
            .Select(kv => kv.Key)
            .ToList();
        foreach (var key in keys)
            world.RealityWeakenedCells.Remove(key);
    }

    private static void ResolveCrisis(GameWorld world, string message)
    {
        // Reset clears LastCooldownDay, so it is restored afterwards to keep the cooldown.
        var lastCooldownDay = world.RealityRift.LastCooldownDay;
        world.RealityRift.Reset();
        world.RealityRift.LastCooldownDay = lastCooldownDay;
        // The all-clear broadcast has a 10080-minute cooldown, which is 7 days.
        world.AddEvent("现实裂缝", message, GameEventSeverity.Info);
        CassieAlertHelper.Broadcast(
            world,
            "RLT-RFT-CLR",
            CassiePriority.Attention,
            "Reality rift seal complete. Corridor routing normalized.",
            "rlt:rft:clr",
            cooldownMinutes: 10080,
            holdSeconds: 5f);
    }
}

/// <summary>
/// The -1 values mean "not set". Reset also clears LastCooldownDay, which ResolveCrisis then
/// restores.
/// </summary>
public sealed class RealityRiftState
{
    public bool Active { get; set; }
    public long StartedMinute { get; set; } = -1L;
    public long ChoiceDeadlineMinute { get; set; } = -1L;
    public int LastCooldownDay { get; set; } = -1;
    public int LastSpreadDay { get; set; } = -1;
    public bool ChoiceTaken { get; set; }
    public RealityRiftChoice Choice { get; set; }
    public bool StartAlertSent { get; set; }
    public bool TimeoutPenaltyApplied { get; set; }

    public void Reset()
    {
        Active = false;
        StartedMinute = -1;
        ChoiceDeadlineMinute = -1;
        LastCooldownDay = -1;
        ChoiceTaken = false;
        Choice = RealityRiftChoice.None;
        StartAlertSent = false;
        TimeoutPenaltyApplied = false;
        LastSpreadDay = -1;
    }
}
