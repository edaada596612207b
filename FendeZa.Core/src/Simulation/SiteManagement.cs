/*
 * Runs several per-site rule systems over a shared GameWorld: daily department NPC mail, grid-cell
 * pollution with engineer purging, a one-time sub-designation offer, threat-level recalculation
 * and a one-time sister-site transfer offer. Each system reads and writes world state directly,
 * mainly NarrativeCampaign flags, the Mails list, PollutedCells and the event log. The two offer
 * systems share one pattern. An Update check sets a Pending flag and posts a proposal mail. A
 * later choice method, driven by that mail, then clears Pending, sets Resolved and marks the mail
 * so it can be answered only once.
 */
using System;
using System.Linq;
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Containment;
using FendeZa.Core.RegionalNetwork;
using FendeZa.Core.Events;
using FendeZa.Core.Goc;
using FendeZa.Core.Personnel;
using FendeZa.Core.World;

namespace FendeZa.Core.Simulation;

/// <summary>部门 NPC 邮件（研究 14 天、安保 10 天冷却，每日检查）。</summary>
public static class SiteNpcMailSystem
{
    private const long MinutesPerDay = 1440;
    private const int ResearchCooldownDays = 14;
    private const int SecurityCooldownDays = 10;

    /// <summary>安保线索：下一条安保队长邮件触发（breach / MTF 召回）。</summary>
    public static void NotifyBreach(GameWorld world)
    {
        // Stores today as the trigger day. TrySecurityMail treats it as recent for that day and
        // the three after it, and resets it to -1 once a security mail is actually sent.
        world.NarrativeCampaign.SecurityNpcBreachTriggerDay = world.GameDay;
    }

    /// <summary>
    /// Sets the same trigger field as NotifyBreach, so while the trigger is recent a recall
    /// produces the breach variant (1). Variant 2 depends only on active MTF deployments.
    /// </summary>
    public static void NotifyMtfRecall(GameWorld world)
    {
        world.NarrativeCampaign.SecurityNpcBreachTriggerDay = world.GameDay;
    }

    /// <summary>
    /// Acts only while playing and only on ticks where GameMinute lands exactly on a multiple of
    /// 1440. A tick whose delta steps over that boundary skips the day's check. Research is
    /// evaluated before security, and both can send mail on the same day.
    /// </summary>
    public static void Update(GameWorld world, int deltaMinutes)
    {
        if (deltaMinutes <= 0 || world.Outcome != GameOutcome.Playing)
            return;
        if (world.GameMinute % MinutesPerDay != 0)
            return;

        TryResearchMail(world);
        TrySecurityMail(world);
    }

    private static void TryResearchMail(GameWorld world)
    {
        var c = world.NarrativeCampaign;
        // A negative last-mail day means no mail has been sent yet, which bypasses the cooldown.
        // Example: a mail on day 10 blocks days 11 to 23, where the difference is below 14, and
        // allows day 24.
        if (world.GameDay - c.ResearchNpcLastMailDay < ResearchCooldownDays && c.ResearchNpcLastMailDay >= 0)
            return;

        // Eligible when any research is in progress or any unlocked tech id starts with
        // "research.".
        var hasResearch = world.ActiveResearchProgress.Count > 0 ||
                          world.UnlockedTechs.Any(t => t.StartsWith("research.", StringComparison.Ordinal));
        if (!hasResearch)
            return;

        // Recording the day here restarts the 14-day cooldown from this mail.
        c.ResearchNpcLastMailDay = world.GameDay;
        // Even days pick variant 1 and odd days variant 2. The variant selects the subject, the
        // body and the codex id.
        var variant = world.GameDay % 2 == 0 ? 1 : 2;
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.npc.research.{variant}.{world.GameMinute}",
            Sender = "Dr. ███ · 异常研究部主管",
            Subject = variant == 1 ? "科研周报 — 课题优先级" : "科研备忘 — 914 调度",
            Body = NarrativeCatalog.FormatResearchChiefMail(variant),
            GameMinute = world.GameMinute
        });
        // Each mail has a 30% chance to unlock the matching codex entry. Random.Shared makes the
        // outcome differ between runs.
        if (Random.Shared.NextDouble() < 0.3)
            NarrativeMilestoneSystem.UnlockCodex(world, $"codex.npc.research.{variant}");
        world.AddEvent("部门邮件", "异常研究部主管来信。");
    }

    private static void TrySecurityMail(GameWorld world)
    {
        var c = world.NarrativeCampaign;
        // -1 means no pending trigger. Otherwise a trigger set on day 5 qualifies on days 5
        // through 8.
        var recentBreach = c.SecurityNpcBreachTriggerDay >= 0 &&
                           world.GameDay - c.SecurityNpcBreachTriggerDay <= 3;
        var mtfWave = world.ActiveMtfDeployments.Count > 0;
        if (!recentBreach && !mtfWave)
            return;

        // The cooldown is checked only after a reason exists. If the cooldown blocks, the trigger
        // is kept but can age past three days without ever producing mail.
        if (world.GameDay - c.SecurityNpcLastMailDay < SecurityCooldownDays && c.SecurityNpcLastMailDay >= 0)
            return;

        c.SecurityNpcLastMailDay = world.GameDay;
        // Consuming the trigger stops the same breach from driving another mail once the cooldown
        // ends.
        c.SecurityNpcBreachTriggerDay = -1;
        // When a recent breach and an active deployment both hold, the breach variant wins.
        var variant = recentBreach ? 1 : 2;
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.npc.security.{variant}.{world.GameMinute}",
            Sender = "Capt. ███ · 站点安保队长",
            Subject = variant == 1 ? "安保巡检 — 观察空岗" : "安保备忘 — MTF 召回后",
            Body = NarrativeCatalog.FormatSecurityChiefMail(variant),
            GameMinute = world.GameMinute
        });
        if (Random.Shared.NextDouble() < 0.3)
            NarrativeMilestoneSystem.UnlockCodex(world, $"codex.npc.security.{variant}");
        world.AddEvent("部门邮件", "站点安保队长来信。");
    }
}

/// <summary>
/// Tracks polluted grid cells in world.PollutedCells. Polluted cells block placement and SCP
/// assignment until a queued purge is completed by nearby engineers.
/// </summary>
public static class SitePollutionSystem
{
    /// <summary>
    /// Measured in the same units as personnel PosX/PosY and the map's grid-center coordinates.
    /// </summary>
    private const float EngineerProximity = 200;
    /// <summary>
    /// Engineer-minutes of work per demolition cell: one engineer clears a cell in 480 game
    /// minutes, two in 240.
    /// </summary>
    private const long DefaultPurgeMinutes = 480;
    private const long BreachContaminationMinutes = 240;

    /// <summary>
    /// Update parses these keys back as three colon-separated integers (floor, x, y), so the key
    /// builder and that parsing must agree.
    /// </summary>
    public static bool IsPolluted(GameWorld world, SiteFloor floor, int x, int y) =>
        world.PollutedCells.ContainsKey(TopologyHelper.BuildPollutionCellKey(floor, x, y));

    /// <summary>
    /// Scans the room footprint from its GridX/GridY origin. A single polluted cell makes the whole
    /// room count as polluted.
    /// </summary>
    public static bool IsRoomPolluted(GameWorld world, PlacedStructure room, SiteFloor floor)
    {
        for (var y = 0; y < room.Height; y++)
        for (var x = 0; x < room.Width; x++)
            if (IsPolluted(world, floor, room.GridX + x, room.GridY + y))
                return true;
        return false;
    }

    /// <summary>
    /// Applies the same footprint test to a prospective placement rectangle. A zero width or height
    /// never blocks.
    /// </summary>
    public static bool BlocksPlacement(GameWorld world, SiteFloor floor, int x, int y, int width, int height)
    {
        for (var dy = 0; dy < height; dy++)
        for (var dx = 0; dx < width; dx++)
            if (IsPolluted(world, floor, x + dx, y + dy))
                return true;
        return false;
    }

    public static bool BlocksScpAssignment(GameWorld world, PlacedStructure room, SiteFloor floor) =>
        IsRoomPolluted(world, room, floor);

    public static void MarkRoomPollution(GameWorld world, PlacedStructure room, SiteFloor floor)
    {
        // Only rooms with a past or current breach leave residue when demolished. Any other room
        // produces no pollution.
        if (!room.HadBreachHistory && room.ContainmentStatus != ContainmentStatus.Breach)
            return;

        MarkCells(world, room, floor, DefaultPurgeMinutes, 1, PollutionSource.Demolition);
        world.AddEvent("废弃区污染", "拆除含 breach 历史的房间后残留污染，须工程师净化方可重建。",
            GameEventSeverity.Warning);
    }

    public static void MarkBreachContamination(GameWorld world, PlacedStructure room, SiteFloor floor)
    {
        // MarkCells reports whether any new cell was added. If the footprint is already fully
        // polluted, the event and CASSIE broadcast are skipped, so repeated calls for the same
        // room do not re-announce.
        if (!MarkCells(world, room, floor, BreachContaminationMinutes, 2,
                PollutionSource.BreachContamination))
            return;
        world.AddEvent("突破污染", "收容失效房间残留异常污染，须工程师净化后方可重新分配。",
            GameEventSeverity.Warning);
        CassieAlertHelper.Broadcast(world, "CNT-POL-01",
            CassiePriority.Warning,
            "Breach contamination detected. Engineer purge required before reassignment.",
            "cnt:pol:01", 60);
    }

    public static void MarkSectorNuclearFallout(GameWorld world, string sectorKey, long purgeMinutes)
    {
        // A sector key that fails to parse marks nothing.
        if (!WarheadSectorSystem.TryParseSectorKey(sectorKey, out var floor, out var zone))
            return;

        var map = world.Site.GetMap(floor);
        var zoneMap = world.Site.GetZoneMap(floor);
        var count = 0;
        for (var y = 0; y < map.Height; y++)
        for (var x = 0; x < map.Width; x++)
        {
            // Scans the whole floor, but only cells in the sector's zone are affected.
            if (zoneMap.GetZone(x, y) != zone)
                continue;
            var key = TopologyHelper.BuildPollutionCellKey(floor, x, y);
            // Assignment overwrites any existing state for the cell, discarding purge progress and
            // replacing lower-intensity pollution.
            world.PollutedCells[key] = new PollutionCellState
            {
                Intensity = 3,
                WorkRequiredMinutes = purgeMinutes,
                WorkDoneMinutes = 0,
                Source = PollutionSource.NuclearFallout
            };
            count++;
        }

        // Broadcasts only when at least one cell belonged to the zone.
        if (count > 0)
        {
            CassieAlertHelper.Broadcast(world, "RNW-FAL-01", CassiePriority.Emergency,
                "Nuclear fallout detected in " + SectorFallenSystem.FormatSectorKey(sectorKey) +
                ". Construction prohibited.", "rnw:fal:" + sectorKey, 1440);
        }
    }

    /// <summary>化学污染，须净化。</summary>
    public static void MarkSectorChemicalContamination(GameWorld world, string sectorKey, long purgeMinutes)
    {
        // Uses the same zone sweep as fallout, but at intensity 2 and with no broadcast or event.
        if (!WarheadSectorSystem.TryParseSectorKey(sectorKey, out var floor, out var zone))
            return;

        var map = world.Site.GetMap(floor);
        var zoneMap = world.Site.GetZoneMap(floor);
        for (var y = 0; y < map.Height; y++)
        for (var x = 0; x < map.Width; x++)
        {
            if (zoneMap.GetZone(x, y) != zone)
                continue;
            var key = TopologyHelper.BuildPollutionCellKey(floor, x, y);
            // Also overwrites existing cells, including intensity-3 fallout.
            world.PollutedCells[key] = new PollutionCellState
            {
                Intensity = 2,
                WorkRequiredMinutes = purgeMinutes,
                WorkDoneMinutes = 0,
                Source = PollutionSource.ChemicalContamination
            };
        }
    }

    /// <summary>
    /// Marks every footprint cell that is not already polluted and leaves existing cells and their
    /// progress untouched. Returns true if at least one cell was newly added.
    /// </summary>
    private static bool MarkCells(GameWorld world, PlacedStructure room, SiteFloor floor,
        long workRequired, int intensity, PollutionSource source)
    {
        var any = false;
        for (var y = 0; y < room.Height; y++)
        for (var x = 0; x < room.Width; x++)
        {
            var key = TopologyHelper.BuildPollutionCellKey(floor, room.GridX + x, room.GridY + y);
            if (world.PollutedCells.ContainsKey(key))
                continue;
            world.PollutedCells[key] = new PollutionCellState
            {
                Intensity = intensity,
                WorkRequiredMinutes = workRequired,
                WorkDoneMinutes = 0,
                Source = source
            };
            any = true;
        }
        return any;
    }

    /// <summary>
    /// Purging is opt-in, because Update advances only cells flagged here. Returns false for a
    /// clean cell. Re-queuing an already queued cell still succeeds and logs another event.
    /// </summary>
    public static bool TryQueuePurge(GameWorld world, SiteFloor floor, int x, int y)
    {
        var key = TopologyHelper.BuildPollutionCellKey(floor, x, y);
        if (!world.PollutedCells.TryGetValue(key, out var cell))
            return false;
        cell.PurgeQueued = true;
        world.AddEvent("污染净化", $"已排队净化 ({floor} {x},{y})。");
        return true;
    }

    /// <summary>
    /// Each call first applies the daily morale check, then advances every queued cell that still
    /// has work. Progress scales with the number of nearby engineers, and finished cells are
    /// removed.
    /// </summary>
    public static void Update(GameWorld world, int deltaMinutes)
    {
        // With no polluted cells, the morale check is skipped too.
        if (world.PollutedCells.Count == 0)
            return;

        ApplyBreachMoraleDebuff(world);

        // Iterates over a copied key list because finished cells are removed from the dictionary
        // inside the loop.
        foreach (var key in world.PollutedCells.Keys.ToList())
        {
            var cell = world.PollutedCells[key];
            if (!cell.PurgeQueued || !cell.HasPendingWork)
                continue;

            // Recovers floor and grid coordinates from the key; the floor number goes through
            // SiteFloorHelper.Clamp.
            var parts = key.Split(':');
            var floor = SiteFloorHelper.Clamp(int.Parse(parts[0]));
            var x = int.Parse(parts[1]);
            var y = int.Parse(parts[2]);
            var map = world.Site.GetMap(floor);
            var center = MapEntityHelper.GridCenter(map, x, y);

            // Counts working, non-evacuated engineers on the same floor within 200 units of the
            // cell center. One engineer near several queued cells advances all of them in the same
            // tick.
            var engineers = world.Personnel.Count(p =>
                p.Type == PersonnelType.Engineer && p.State == PersonnelState.Working &&
                p.Floor == floor && !p.Evacuated &&
                Distance(p.PosX, p.PosY, center.X, center.Y) < EngineerProximity);
            if (engineers <= 0)
                continue;

            // Adds deltaMinutes per engineer, capped at the requirement. Example: three engineers
            // over a 10-minute tick add 30, so a 480-minute cell needs 16 such ticks.
            cell.WorkDoneMinutes = Math.Min(cell.WorkRequiredMinutes,
                cell.WorkDoneMinutes + deltaMinutes * engineers);

            if (!cell.HasPendingWork)
            {
                world.PollutedCells.Remove(key);
                world.AddEvent("污染净化", "污染区净化完成，可重建。");
            }
        }
    }

    private static void ApplyBreachMoraleDebuff(GameWorld world)
    {
        // Follows the same day-boundary rule as the NPC mail: it applies only on ticks that land
        // on a multiple of 1440.
        if (world.GameMinute % 1440 != 0)
            return;
        // Each unfinished breach-contamination cell costs 0.5 morale, so an unpurged 3×2 room
        // costs 3 per day.
        var pending = world.PollutedCells.Values.Count(c =>
            c.Source == PollutionSource.BreachContamination && c.HasPendingWork);
        if (pending <= 0)
            return;
        SiteMoraleSystem.Adjust(world, -0.5f * pending, "突破污染区");
    }

    private static float Distance(float ax, float ay, float bx, float by)
    {
        var dx = ax - bx;
        var dy = ay - by;
        return MathF.Sqrt(dx * dx + dy * dy);
    }
}

/// <summary>
/// 站点副代号（一次性选择，本局锁定）。
/// 门控：起源幕阶段 ≥ 3 + 审计 ≥ 55 + GameDay ≥ 35。
/// </summary>
public static class SiteSubDesignationSystem
{
    /// <summary>
    /// TryApplyChoice maps indexes 0 to 3 to the choice enum, so reordering this array changes
    /// which name each choice stores.
    /// </summary>
    public static readonly string[] PresetNames =
    {
        "静默子午线",
        "深井观测站",
        "422 遗脉",
        "收容前线"
    };

    public const int MinGameDay = 35;
    public const int MinAudit = 55;

    /// <summary>
    /// Raises the offer at most once: Pending stops repeats while the mail is unanswered, and
    /// Resolved stops them afterwards. All three gates are checked on every call, with no day
    /// boundary.
    /// </summary>
    public static void Update(GameWorld world)
    {
        if (world.Outcome != GameOutcome.Playing)
            return;
        var campaign = world.NarrativeCampaign;
        if (campaign.SubDesignationEventResolved || campaign.SubDesignationEventPending)
            return;
        if (campaign.OriginActStage < 3)
            return;
        if (world.GameDay < MinGameDay)
            return;
        if (world.SiteAuditRating < MinAudit)
            return;

        // Pending is set before the mail is posted, so later calls exit early even if the player
        // never answers.
        campaign.SubDesignationEventPending = true;
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.sub_designation.{world.GameMinute}",
            Sender = "人事与编制办",
            Subject = "站点副代号登记（一次性）",
            Body = NarrativeCatalog.FormatSiteSubDesignationOfferMail(),
            GameMinute = world.GameMinute,
            IsSiteSubDesignationProposal = true
        });
        world.AddEvent("站点副代号", "O5 行政处开放一次性副代号登记，请在邮件内选择。");
    }

    /// <summary>
    /// Rejects non-proposal mails, mails already answered, and None. KeepDefault is accepted and
    /// stores null as the sub-designation.
    /// </summary>
    public static bool TryApplyChoice(GameWorld world, MailMessage mail, SiteSubDesignationChoice choice)
    {
        if (!mail.IsSiteSubDesignationProposal || mail.SiteSubDesignationChoiceTaken)
            return false;
        if (choice == SiteSubDesignationChoice.None)
            return false;

        // Mail and campaign flags are set before any side effects, so a second call with the same
        // mail returns false.
        mail.SiteSubDesignationChoiceTaken = true;
        var campaign = world.NarrativeCampaign;
        campaign.SubDesignationEventPending = false;
        campaign.SubDesignationEventResolved = true;
        // Unlisted enum values fall back to null, the same as KeepDefault.
        campaign.SiteSubDesignation = choice switch
        {
            SiteSubDesignationChoice.SilentMeridian => PresetNames[0],
            SiteSubDesignationChoice.DeepWellObservatory => PresetNames[1],
            SiteSubDesignationChoice.Legacy422 => PresetNames[2],
            SiteSubDesignationChoice.ContainmentFrontline => PresetNames[3],
            SiteSubDesignationChoice.KeepDefault => null,
            _ => null
        };

        NarrativeMilestoneSystem.UnlockCodex(world, "codex.site.subdesignation");
        NarrativeTimelineRecorder.RecordSubDesignation(world, campaign.SiteSubDesignation);
        CassieAlertHelper.Broadcast(world, "SITE-NAME-01", CassiePriority.Routine,
            choice == SiteSubDesignationChoice.KeepDefault
                ? "Site sub-designation registration closed. Primary designation unchanged."
                : "Site sub-designation registered. Internal comms updated.",
            $"site:name:{world.GameDay}", 43200);

        world.Mails.Add(new MailMessage
        {
            Id = $"mail.sub_designation.done.{world.GameMinute}",
            Sender = "人事与编制办",
            Subject = "副代号登记完成",
            Body = NarrativeCatalog.FormatSiteSubDesignationResultMail(campaign.SiteSubDesignation),
            GameMinute = world.GameMinute
        });
        // The event text separates a kept default (null) from a registered name.
        world.AddEvent("站点副代号",
            string.IsNullOrWhiteSpace(campaign.SiteSubDesignation)
                ? "已保持默认站点代号。"
                : "副代号已登记为「" + campaign.SiteSubDesignation + "」。");
        return true;
    }
}

/// <summary>
/// Sums contributions from contained, roaming and failed-in-place SCPs plus flat bonuses into
/// SiteThreatLevel.
/// </summary>
public static class SiteThreatSystem
{
    /// <summary>潜在威胁：每个在管 SCP 固定贡献 30% 原始 Threat（四舍五入，最低 1）。</summary>
    public static int GetLatentThreat(ScpDefinition scp) =>
        Math.Max(1, (int)Math.Round(scp.ThreatLevel * 0.3));

    /// <summary>
    /// Triples the raw level, adds the entity's escalation stage, then scales by the
    /// recontain-failure multiplier. Example: level 4, stage 2 and multiplier 1 give 14.
    /// </summary>
    public static int GetLooseThreat(ScpDefinition scp, ScpMapEntity entity, GameWorld world) =>
        (int)Math.Round((scp.ThreatLevel * 3 + entity.EscalationStage) *
                        ScpRecontainFailureSystem.GetLooseThreatMultiplier(world, scp.Id));

    /// <summary>
    /// Same sum without the world multiplier.
    /// </summary>
    public static int GetLooseThreat(ScpDefinition scp, ScpMapEntity entity) =>
        scp.ThreatLevel * 3 + entity.EscalationStage;

    public static void Recalculate(GameWorld world)
    {
        var latent = 0;
        foreach (var room in world.GetAllRooms())
        {
            var def = world.RoomRegistry.GetRoom(room.DefinitionId);
            if (def == null || !def.Tags.HasFlag(RoomTags.Containment))
                continue;
            if (string.IsNullOrEmpty(room.AssignedScpId))
                continue;
            var scp = world.ScpRegistry.Get(room.AssignedScpId);
            if (scp == null)
                continue;
            // An SCP with a loose entity is skipped here so it is not also counted as contained.
            // Rooms in Breach are likewise left out of this loop.
            if (world.ScpEntities.Any(e => e.IsLoose && e.ScpDefinitionId == scp.Id))
                continue;
            if (room.ContainmentStatus == ContainmentStatus.Breach)
                continue;
            // High-risk rooms add the full ThreatLevel; others add 30% rounded, minimum 1.
            // Example: level 7 adds 2 (2.1 rounds to 2), and level 1 adds 1 (0.3 rounds to 0,
            // raised to 1).
            latent += IsHighRiskContainment(world, room, def, scp)
                ? scp.ThreatLevel
                : GetLatentThreat(scp);
        }

        foreach (var entity in ScpBreachQuery.GetRoamingEntities(world))
        {
            var scp = world.ScpRegistry.Get(entity.ScpDefinitionId);
            if (scp == null)
                continue;
            latent += GetLooseThreat(scp, entity, world);
        }

        foreach (var room in ScpBreachQuery.GetInPlaceFailures(world))
        {
            var scp = world.ScpRegistry.Get(room.AssignedScpId!);
            if (scp == null)
                continue;
            // Adds half the latent share by integer division, minimum 1. Example: level 7 gives
            // 2/2 = 1.
            latent += Math.Max(1, GetLatentThreat(scp) / 2);
        }

        latent += world.SiteThreatBonus;
        latent += FendeZa.Core.RandomCrises.FoundationBlackStarSystem
            .GetPermanentThreatBaseline(world);
        // Contributions above 10 are lost, and a site with no contributions still reads 1.
        world.SiteThreatLevel = Math.Clamp(latent, 1, 10);
        // The observer is notified after the new level is stored, on every recalculation whether
        // or not the value changed.
        GocObserverSystem.OnSiteThreatChanged(world);
    }

    /// <summary>无供电（且未获 CASSIE 稳定）/临时安置/转移中/收容等级低于要求 → 贡献 100% 原始 Threat。</summary>
    private static bool IsHighRiskContainment(
        GameWorld world,
        PlacedStructure room,
        RoomDefinition def,
        ScpDefinition scp)
    {
        // Checks run in order, and any single one makes the room high risk.
        if (ContainmentSystem.IsTemporaryContainment(def))
            return true;
        if (world.ActiveScpTransfer?.ScpId == room.AssignedScpId)
            return true;
        if (def.ContainmentLevel < scp.RequiredContainmentLevel)
            return true;
        // An unpowered room is high risk unless CASSIE is enabled and reports the room stabilized
        // at the current minute.
        if (!room.Powered)
        {
            if (!world.Cassie.Enabled ||
                !world.Cassie.ResponseState.IsRoomStabilized(room.InstanceId, world.GameMinute))
                return true;
        }
        return false;
    }
}

/// <summary>
/// 姐妹站点转运续营方案。
/// 触发：续签失败或已动用重组，且审计评级低于 30（限 1 局 1 次）。
/// 玩家可在邮件内接受或拒绝。
/// </summary>
public static class SiteTransferContinuitySystem
{
    /// <summary>
    /// The audit rating must be strictly below this value for the offer.
    /// </summary>
    private const int MinAuditForOffer = 30;

    /// <summary>
    /// Added to MonthlyIncomePenalty each time an offer is accepted.
    /// </summary>
    private static readonly decimal TransferCostPenalty = 6000m;

    public static void Update(GameWorld world)
    {
        if (world.Outcome != GameOutcome.Playing)
            return;
        var campaign = world.NarrativeCampaign;
        if (campaign.SiteTransferOfferResolved || campaign.SiteTransferOfferPending)
            return;
        // While the backup-site evacuation offer is open near hard failure, this offer waits. Once
        // that offer resolves, this check no longer blocks.
        if (BackupSiteEvacuationSystem.IsNearHardFailure(world) &&
            !world.RegionalNetwork.BackupEvacOfferResolved)
            return;
        if (world.SiteAuditRating >= MinAuditForOffer)
            return;

        // Either a failed renewal contract or a used reorganization qualifies.
        var bankrupt = world.RenewalContract.Failed;
        var scpOut = world.Finance.ReorganizationUsed;
        if (!bankrupt && !scpOut)
            return;

        campaign.SiteTransferOfferPending = true;
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.site_transfer.offer.{world.GameMinute}",
            Sender = "O5 议会",
            Subject = "站点续营方案 — 姐妹站点转运",
            Body = NarrativeCatalog.FormatSiteTransferOfferMail(),
            GameMinute = world.GameMinute,
            IsSiteTransferProposal = true
        });
        world.AddEvent("站点转移", "O5 提供姐妹站点转运续营方案（邮件内答复）。", GameEventSeverity.Warning);
    }

    /// <summary>
    /// Applies every acceptance cost in a single call after marking the mail and campaign as
    /// resolved.
    /// </summary>
    public static bool TryAccept(GameWorld world, MailMessage mail)
    {
        if (!mail.IsSiteTransferProposal || mail.SiteTransferChoiceTaken)
            return false;

        mail.SiteTransferChoiceTaken = true;
        var campaign = world.NarrativeCampaign;
        campaign.SiteTransferOfferPending = false;
        campaign.SiteTransferOfferResolved = true;

        // If no SCP qualifies, nothing is transferred, but the staff, cap, income and audit
        // penalties still apply.
        TransferOneScp(world);
        RemoveStaff(world, 2);
        // The staff cap drops by 2 but never goes below 1.
        world.AuthorizedStaffCap = Math.Max(1, world.AuthorizedStaffCap - 2);
        world.MonthlyIncomePenalty += TransferCostPenalty;
        AuditSystem.AdjustRating(world, -5, "姐妹站点转运");
        NarrativeMilestoneSystem.TryGrant(world, NarrativeMilestone.SiteTransferContinuity);
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.site_transfer.accept.{world.GameMinute}",
            Sender = "O5 议会",
            Subject = "转运方案已生效 — 站点继续运营",
            Body = NarrativeCatalog.FormatSiteTransferAcceptedMail(),
            GameMinute = world.GameMinute
        });
        world.AddEvent("站点转移", "已接受转运续营方案，站点继续运营。");
        return true;
    }

    /// <summary>
    /// Resolves the offer for good with no penalty, and Update never raises it again.
    /// </summary>
    public static bool TryDecline(GameWorld world, MailMessage mail)
    {
        if (!mail.IsSiteTransferProposal || mail.SiteTransferChoiceTaken)
            return false;

        mail.SiteTransferChoiceTaken = true;
        var campaign = world.NarrativeCampaign;
        campaign.SiteTransferOfferPending = false;
        campaign.SiteTransferOfferResolved = true;
        world.AddEvent("站点转移", "已拒绝姐妹站点转运方案，维持现状。");
        return true;
    }

    private static void TransferOneScp(GameWorld world)
    {
        // Candidates are rooms of any type whose assigned SCP exists in the registry and has
        // ThreatLevel 4 or below or object class "Safe" or "Euclid".
        var candidates = world.GetAllRooms()
            .Where(r => !string.IsNullOrEmpty(r.AssignedScpId))
            .Select(r => (room: r, scp: world.ScpRegistry.Get(r.AssignedScpId)))
            .Where(x => x.scp is not null &&
                        (x.scp.ThreatLevel <= 4 || x.scp.ObjectClass is "Safe" or "Euclid"))
            .ToList();
        if (candidates.Count == 0)
            return;

        var pick = candidates[Random.Shared.Next(candidates.Count)];
        var scpId = pick.room.AssignedScpId!;
        var scpName = pick.scp.Name;
        // Clearing the assignment and setting Empty frees the room for reassignment.
        pick.room.AssignedScpId = null;
        pick.room.ContainmentStatus = ContainmentStatus.Empty;

        // Removes only the first entity matching the SCP id, if there is one.
        var entity = world.ScpEntities.FirstOrDefault(e => e.ScpDefinitionId == scpId);
        if (entity is not null)
            world.ScpEntities.Remove(entity);

        world.AddEvent("SCP 转运", scpName + " 已转运至姐妹站点 Site-██，465 继续运营。",
            GameEventSeverity.Warning);
    }

    private static void RemoveStaff(GameWorld world, int count)
    {
        // Selects the lowest-health staff who are not D-Class; OrderBy is stable, so ties keep
        // list order. Fewer than count are removed if staff run short. ToList materializes the
        // selection so the list can be modified afterwards.
        var removed = world.Personnel
            .Where(p => p.Type != PersonnelType.DClass)
            .OrderBy(p => p.Health)
            .Take(count)
            .ToList();
        foreach (var staff in removed)
            world.Personnel.Remove(staff);
    }
}
