/*
 * Drives the anomalous-art installation line from the per-tick Update. At a game-day start it may
 * create one installation in a room that passes the filters and mail the player about it. While
 * that installation awaits a reply, it takes daily penalties until its deadline forces an
 * exposure. Replies go through TryApplyChoice. Every ending, whether a reply or an exposure, calls
 * ClearInstallation, so world.Awcy holds at most one active installation.
 */
using FendeZa.Core.Cassie;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;
using FendeZa.Core.Awcy;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Awcy;

/// <summary>无伤大雅的恶作剧 — AWCY 艺术家安装线（QoL）。</summary>
public static class AwcyNuisanceSystem
{
    /// <summary>
    /// Penalties and exposure run before the trigger check, so an installation created on this tick
    /// is not penalised until the next day start. A new trigger on the tick of an exposure still
    /// has to pass the cooldown check against LastInstallationDay.
    /// </summary>
    public static void Update(GameWorld world, int deltaMinutes)
    {
        if (deltaMinutes <= 0 || world.Outcome != GameOutcome.Playing)
            return;

        var installation = world.Awcy.ActiveInstallation;
        if (installation != null && !installation.ChoiceTaken)
        {
            // Only ticks where GameMinute is an exact multiple of 1440 count as a day start, here
            // and below.
            if (world.GameMinute % AwcyBalance.MinutesPerGameDay == 0)
                ApplyDailyPenalties(world, installation);
            // Uses >= so that exposure still resolves when a tick steps past EndsAtMinute instead
            // of landing on it.
            if (world.GameMinute >= installation.EndsAtMinute)
                ResolveExposure(world, installation);
        }

        if (world.GameMinute % AwcyBalance.MinutesPerGameDay != 0)
            return;

        TryTriggerInstallation(world);
    }

    public static bool TryApplyChoice(GameWorld world, MailMessage mail, AwcyChoice choice, out string? reason)
    {
        reason = null;
        if (!mail.IsAwcyInstallation) { reason = "非 AWCY 装置函。"; return false; }
        if (mail.AwcyChoiceTaken) { reason = "已作出答复。"; return false; }

        var inst = world.Awcy.ActiveInstallation;
        if (inst == null) { reason = "无活跃 anart 装置。"; return false; }

        // Both ChoiceTaken flags are set before the switch. The Demolish and CoverUp failure
        // branches clear them again, so the same mail can be answered later.
        mail.AwcyChoiceTaken = true;
        mail.AwcyChoiceKind = choice;
        inst.ChoiceTaken = true;
        inst.Choice = choice;

        switch (choice)
        {
            case AwcyChoice.Demolish:
                // Demolish checks funds (12,000) before engineers, so with low funds the engineer
                // reason is never reported. Funds and the audit rating are reduced only after both
                // checks pass.
                if (world.Balance < AwcyBalance.DemolishCost)
                {
                    reason = $"余额不足（需 ¥{AwcyBalance.DemolishCost:N0}）。";
                    mail.AwcyChoiceTaken = false;
                    inst.ChoiceTaken = false;
                    return false;
                }
                if (CountWorkingEngineers(world) < 1)
                {
                    reason = "需要至少 1 名在岗工程师。";
                    mail.AwcyChoiceTaken = false;
                    inst.ChoiceTaken = false;
                    return false;
                }
                world.Balance -= AwcyBalance.DemolishCost;
                AuditSystem.AdjustRating(world, -AwcyBalance.DemolishAuditPenalty, "AWCY 装置拆除");
                ClearInstallation(world, inst);
                Announce(world, "AWCY-CLR", "Unauthorized anart installation removed.");
                break;

            case AwcyChoice.Archive:
                // Archive always succeeds: approval is only requested, and the tech is added to
                // UnlockedTechs whether or not approval exists.
                if (!EthicsSystem.IsResearchApproved(world, "tech.applied.awcy.memetic"))
                    EthicsSystem.RequestResearchApproval(world, "tech.applied.awcy.memetic");
                AuditSystem.AdjustRating(world, -AwcyBalance.ArchiveAuditPenalty, "AWCY 样本封存");
                FendeZaReputationSystem.RecordDecision(world,
                    FendeZa.Core.Personnel.DirectorStyleAxis.Pragmatic, 3);
                world.UnlockedTechs.Add("tech.applied.awcy.memetic");
                ClearInstallation(world, inst);
                break;

            case AwcyChoice.CoverUp:
                if (world.Balance < AwcyBalance.CoverUpCost)
                {
                    reason = $"余额不足（需 ¥{AwcyBalance.CoverUpCost:N0}）。";
                    mail.AwcyChoiceTaken = false;
                    inst.ChoiceTaken = false;
                    return false;
                }
                world.Balance -= AwcyBalance.CoverUpCost;
                // Attention is floored at 0, so 2.5 minus 4 gives 0, not -1.5.
                world.SatelliteAttention =
                    MathF.Max(0, world.SatelliteAttention - AwcyBalance.CoverUpAttentionReduction);
                AuditSystem.AdjustRating(world, -AwcyBalance.CoverUpAuditPenalty, "AWCY 公关掩盖");
                ClearInstallation(world, inst);
                break;
        }

        return true;
    }

    /// <summary>
    /// Returns an empty label when there is no installation or a reply is recorded. A room id
    /// missing from the structures falls back to placeholder text.
    /// </summary>
    public static string GetStatusLabel(GameWorld world)
    {
        var inst = world.Awcy.ActiveInstallation;
        if (inst == null) return "";
        var structure = world.FindStructure(inst.RoomId);
        return inst.ChoiceTaken
            ? ""
            : $"AWCY 装置 · {structure?.DefinitionId ?? "未知区域"} · 待处置";
    }

    /// <summary>
    /// The gates run in order: day 45 or later, no active installation, 30 days since the last
    /// start day (-1 means none yet), average scientist morale of at least 50, and then the chance
    /// roll.
    /// </summary>
    private static void TryTriggerInstallation(GameWorld world)
    {
        if (world.GameDay < AwcyBalance.MinGameDay) return;
        if (world.Awcy.ActiveInstallation != null) return;
        if (world.Awcy.LastInstallationDay >= 0 &&
            world.GameDay - world.Awcy.LastInstallationDay < AwcyBalance.CooldownDays)
            return;

        var morale = GetAverageScientistMorale(world);
        if (morale < 50f) return;

        // The roll seeds Random with the game minute, so a given minute always gives the same
        // sample. At chance 0.06, a sample of 0.05 triggers and a sample of 0.07 does not.
        float chance = AwcyBalance.BaseDailyChance;
        if (world.MarshallCarter.TotalPurchases > 0) chance += AwcyBalance.McdPurchaseBonus;
        if (world.SatelliteScan.Active) chance += AwcyBalance.SatelliteScanBonus;

        // Quiet is nice — skip most days
        if (new Random((int)world.GameMinute).NextDouble() >= chance)
            return;

        // With no room found, nothing is recorded, so LastInstallationDay stays unchanged and the
        // next day start tries again.
        var room = PickInstallationRoom(world);
        if (room == null) return;

        // The deadline is 48 × 60 = 2,880 minutes after the start; for example, an installation
        // started at minute 64,800 is exposed at 67,680.
        var installation = new AwcyInstallationState
        {
            RoomId = room.InstanceId,
            StartedMinute = world.GameMinute,
            EndsAtMinute = world.GameMinute + AwcyBalance.InstallationHours * 60L
        };
        // The cooldown is counted from this start day, not from the day the installation ends.
        world.Awcy.ActiveInstallation = installation;
        world.Awcy.LastInstallationDay = world.GameDay;

        world.Mails.Add(new MailMessage
        {
            Id = $"mail.awcy.{room.InstanceId}.{world.GameMinute}",
            Sender = "站点安保部",
            Subject = "未经授权的 anart 装置",
            Body = NarrativeCatalog.FormatAwcyInstallationMail(room.DefinitionId),
            GameMinute = world.GameMinute,
            IsAwcyInstallation = true
        });
        Announce(world, "AWCY-01", "Unauthorized anomalous art installation detected.");
        world.AddEvent("异常艺术家", $"AWCY? 装置出现于 {room.DefinitionId}。",
            GameEventSeverity.Warning, GameEventCategory.Unknown);
    }

    /// <summary>
    /// The cap counts penalty points, so at 2 per call at most four calls have an effect. Once the
    /// cap is reached, the early return also stops the attention rise and the morale drop.
    /// </summary>
    private static void ApplyDailyPenalties(GameWorld world, AwcyInstallationState inst)
    {
        if (inst.AuditPenaltiesApplied >= AwcyBalance.MaxAuditPenaltyPerEvent) return;

        AuditSystem.AdjustRating(world, -AwcyBalance.DailyAuditPenalty, "AWCY 装置持续暴露");
        inst.AuditPenaltiesApplied += AwcyBalance.DailyAuditPenalty;
        world.SatelliteAttention = MathF.Min(100, world.SatelliteAttention + AwcyBalance.DailySatelliteDelta);
        world.SiteMorale = MathF.Max(0, world.SiteMorale - AwcyBalance.DailyMoraleDelta);
    }

    private static void ResolveExposure(GameWorld world, AwcyInstallationState inst)
    {
        if (inst.ChoiceTaken) return;

        AuditSystem.AdjustRating(world, -AwcyBalance.ExposureAuditPenalty, "AWCY 媒体曝光");
        world.GocAttentionLevel = MathF.Min(100, world.GocAttentionLevel + AwcyBalance.ExposureGocAttentionDelta);
        Announce(world, "AWCY-EXPO", "Anart installation photographed. Veil integrity compromised.");
        world.AddEvent("异常艺术家", "装置未处置遭媒体抓拍，审计重创。",
            GameEventSeverity.Critical, GameEventCategory.Unknown);
        ClearInstallation(world, inst);
    }

    /// <summary>
    /// InstallationsResolved counts every ending alike: demolish, archive, cover-up and exposure.
    /// </summary>
    private static void ClearInstallation(GameWorld world, AwcyInstallationState inst)
    {
        world.Awcy.ActiveInstallation = null;
        world.Awcy.InstallationsResolved++;
    }

    /// <summary>
    /// A room qualifies when it is finished, powered and holds no SCP, and either has corridor or
    /// admin in its definition id (case-sensitive) or sits on the middle floor.
    /// </summary>
    private static FendeZa.Core.Build.PlacedStructure? PickInstallationRoom(GameWorld world)
    {
        var candidates = world.GetAllRoomsWithFloor()
            .Where(p => !p.Room.IsUnderConstruction && p.Room.Powered
                        && string.IsNullOrEmpty(p.Room.AssignedScpId))
            .Where(p => p.Room.DefinitionId.Contains("corridor", StringComparison.Ordinal)
                        || p.Room.DefinitionId.Contains("admin", StringComparison.Ordinal)
                        || p.Floor == FendeZa.Core.Build.SiteFloor.Middle)
            .Select(p => p.Room)
            .ToList();
        if (candidates.Count == 0) return null;
        var rng = new Random((int)world.GameMinute);
        // The first sample of this seed was the trigger roll; skip it so the pick is not tied to it.
        rng.NextDouble();
        return candidates[rng.Next(candidates.Count)];
    }

    private static float GetAverageScientistMorale(GameWorld world)
    {
        var scientists = world.Personnel.Where(p => p.Type == PersonnelType.Scientist).ToList();
        // With no scientists the average defaults to 50, which passes the morale gate.
        return scientists.Count == 0 ? 50f : scientists.Average(p => p.MentalState);
    }

    /// <summary>
    /// Engineers count only while they are Working and not evacuated.
    /// </summary>
    private static int CountWorkingEngineers(GameWorld world) =>
        world.Personnel.Count(p =>
            p.Type == PersonnelType.Engineer && p.State == PersonnelState.Working && !p.Evacuated);

    private static void Announce(GameWorld world, string code, string message)
    {
        // The cooldown is keyed per code as awcy.<code>. A repeat of the same code within 720
        // minutes is dropped, while other codes still play.
        if (world.Cassie.IsOnResponseCooldown($"awcy.{code}", world.GameMinute,
                AwcyBalance.CassieCooldownMinutes))
            return;
        world.Cassie.Enqueue(new CassieAnnouncement
        {
            Code = code,
            Headline = "安保通告",
            Message = message,
            Priority = CassiePriority.Attention,
            GameMinute = world.GameMinute
        }, $"awcy.{code}", AwcyBalance.CassieCooldownMinutes);
    }
}
