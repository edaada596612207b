/*
 * Runs post-detonation MTF hazmat recon of sectors, one sector and one squad at a time.
 * TryQueueAfterDetonation fills the pending list with nuclear sectors whose build block has not
 * yet expired, plus sectors that hold loose SCPs. CanStartRecon and TryStartRecon send one idle
 * squad with the Contain loadout to the first pending key, charging money and medical supplies.
 * Update finishes the mission once the due minute is reached. completeRecon then clears the
 * mission state, starts the squad's recovery, evaluates the outcome and applies its effects. All
 * progress lives in world.RadiationRecon.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Events;
using FendeZa.Core.Mtf;

namespace FendeZa.Core.Simulation;

/// <summary>
/// 核后辐射区 MTF 侦察：派队穿防护服确认是否仍有存活异常或 inconclusive。
/// </summary>
public static class MtfRadiationReconSystem
{
    public const long DurationDays = 3;
    /// <summary>
    /// 3 days × 24 × 60 = 4320 game minutes.
    /// </summary>
    private const long DurationMinutes = DurationDays * 24L * 60;
    private const int MedicalSupplyCost = 10;
    private const float CostMultiplier = 1.5f;
    private const int MaxRetriesPerSector = 1;

    public static void TryQueueAfterDetonation(GameWorld world)
    {
        // Queuing only when nothing is pending and no squad is active keeps repeated calls from
        // duplicating keys.
        if (world.RadiationRecon.PendingSectorKeys.Count > 0)
            return;
        if (world.RadiationRecon.ActiveSquadId.HasValue)
            return;

        // The set merges a sector that is both build-blocked and holding a loose SCP into one key.
        var pending = new HashSet<string>(StringComparer.Ordinal);
        foreach (var kv in world.NuclearDamagedSectors)
        {
            if (world.GameMinute < kv.Value.BuildBlockedUntilMinute)
                pending.Add(kv.Key);
        }

        // Sectors with loose SCPs are queued whether or not they were nuclear-damaged.
        foreach (var scp in world.ScpEntities.Where(e => e.IsLoose))
        {
            var key = SectorHelper.BuildSectorKey(world, scp.Floor, scp.PosX, scp.PosY);
            pending.Add(key);
        }

        if (pending.Count == 0)
            return;

        world.RadiationRecon.PendingSectorKeys.AddRange(pending);
        // The briefing mail goes out only once per world; the event below is added on every
        // successful queue.
        if (!world.RadiationRecon.IntroMailSent)
        {
            world.RadiationRecon.IntroMailSent = true;
            NarrativeCatalog.SendRadiationReconBriefingMail(world, pending.Count);
        }

        world.AddEvent("辐射侦察",
            $"核后辐射区待确认 {pending.Count} 个扇区。请派遣 MTF 编队执行 hazmat 侦察。");
    }

    /// <summary>
    /// True while at least one sector still waits for a recon squad.
    /// </summary>
    public static bool HasPendingRecon(GameWorld world) =>
        world.RadiationRecon.PendingSectorKeys.Count > 0;

    /// <summary>
    /// Rules are checked in a fixed order, and reason reports the first one that fails; on success
    /// it stays null.
    /// </summary>
    public static bool CanStartRecon(GameWorld world, MtfSquad squad, out string? reason)
    {
        reason = null;
        if (world.RadiationRecon.PendingSectorKeys.Count == 0)
        {
            reason = "无待侦察辐射扇区。";
            return false;
        }

        if (world.RadiationRecon.ActiveSquadId.HasValue)
        {
            reason = "已有辐射侦察任务进行中。";
            return false;
        }

        if (!MtfHelper.HasCommandRoom(world))
        {
            reason = "需要通电指挥室。";
            return false;
        }

        if (squad.Status != MtfSquadStatus.Idle)
        {
            reason = "编队须待命。";
            return false;
        }

        if (!HasHazmatLoadout(squad))
        {
            reason = "须装备 Contain 防护 loadout。";
            return false;
        }

        if (world.Logistics.MedicalSupplies < MedicalSupplyCost)
        {
            reason = $"医疗耗材不足（需 {MedicalSupplyCost}）。";
            return false;
        }

        var balanceCost = GetReconCost(world, squad);
        if (world.Balance < balanceCost)
        {
            reason = $"资金不足（需 ¥{balanceCost:N0}）。";
            return false;
        }

        return true;
    }

    public static bool TryStartRecon(GameWorld world, MtfSquad squad)
    {
        if (!CanStartRecon(world, squad, out _))
            return false;

        // The key stays in PendingSectorKeys until completion, so HasPendingRecon remains true
        // during the mission.
        var sectorKey = world.RadiationRecon.PendingSectorKeys[0];
        var cost = GetReconCost(world, squad);

        // Balance drops by whatever DeductSpend returns for the MTF budget category.
        world.Balance -= ProjectBudgetSystem.DeductSpend(world,
            ProjectBudgetCategory.Mtf, cost);
        world.Logistics.MedicalSupplies -= MedicalSupplyCost;
        squad.Status = MtfSquadStatus.FieldDeploy;
        world.RadiationRecon.ActiveSquadId = squad.Id;
        world.RadiationRecon.ActiveSectorKey = sectorKey;
        // A mission started at minute 10000 completes at 14320.
        world.RadiationRecon.CompleteAtMinute = world.GameMinute + DurationMinutes;

        var sector = SectorFallenSystem.FormatSectorKey(sectorKey);
        world.AddEvent("辐射侦察",
            $"{squad.Designation} 进入 {sector} 执行辐射区 hazmat 侦察（{DurationDays} 游戏日）。");

        Cassie.CassieAlertHelper.Broadcast(world, "RNW-RCN-01",
            Cassie.CassiePriority.Attention,
            $"Radiation reconnaissance mission launched for sector {sector}.",
            "rnw:rcn:01",
            cooldownMinutes: 1440);

        return true;
    }

    public static void Update(GameWorld world, int deltaMinutes)
    {
        if (!world.RadiationRecon.ActiveSquadId.HasValue)
            return;
        if (world.GameMinute < world.RadiationRecon.CompleteAtMinute)
            return;

        var squadId = world.RadiationRecon.ActiveSquadId.Value;
        var squad = world.MtfSquads.FirstOrDefault(s => s.Id == squadId);
        // If the squad no longer exists, only ActiveSquadId is cleared; the sector key stays
        // pending and can be dispatched again.
        if (squad == null)
        {
            world.RadiationRecon.ActiveSquadId = null;
            return;
        }

        completeRecon(world, squad);
    }

    private static void completeRecon(GameWorld world, MtfSquad squad)
    {
        // Mission state is cleared before the outcome is evaluated, so an inconclusive result can
        // re-add the same key.
        var sectorKey = world.RadiationRecon.ActiveSectorKey ?? "";
        world.RadiationRecon.PendingSectorKeys.Remove(sectorKey);
        world.RadiationRecon.ActiveSquadId = null;
        world.RadiationRecon.ActiveSectorKey = null;
        world.RadiationRecon.CompleteAtMinute = 0;

        // 5760 minutes is four game days of recovery.
        MtfHelper.BeginRecovery(world, squad, 5760);

        var outcome = evaluateOutcome(world, sectorKey);
        var sector = SectorFallenSystem.FormatSectorKey(sectorKey);

        switch (outcome)
        {
            case RadiationReconOutcome.Clear:
                AuditSystem.AdjustRating(world, 2, "辐射区侦察确认清除");
                // Each clear lowers the site threat bonus by one, never below zero.
                world.SiteThreatBonus = Math.Max(0, world.SiteThreatBonus - 1);
                shortenFallout(world, sectorKey, days: 5);
                break;
            case RadiationReconOutcome.Contact:
                world.RadiationReconContactSectors.Add(sectorKey);
                break;
            case RadiationReconOutcome.Inconclusive:
                var retries = world.RadiationRecon.SectorRetryCount.GetValueOrDefault(sectorKey);
                // An inconclusive sector is re-queued at most once.
                if (retries < MaxRetriesPerSector)
                {
                    world.RadiationRecon.SectorRetryCount[sectorKey] = retries + 1;
                    // The retried key is appended, so other pending sectors are visited before it.
                    world.RadiationRecon.PendingSectorKeys.Add(sectorKey);
                }
                break;
        }

        NarrativeCatalog.SendRadiationReconReportMail(world, squad, sector, outcome);
        Cassie.CassieAlertHelper.Broadcast(world, "RNW-RCN-02",
            Cassie.CassiePriority.Attention,
            $"Radiation reconnaissance complete for sector {sector}.",
            "rnw:rcn:02",
            cooldownMinutes: 720);

        world.AddEvent("辐射侦察",
            $"{squad.Designation} 完成 {sector} 辐射侦察：{FormatOutcome(outcome)}。站点继续运营。");
    }

    private static RadiationReconOutcome evaluateOutcome(GameWorld world, string sectorKey)
    {
        // Any loose SCP standing in this sector and not in chemical stasis means contact.
        var survivors = world.ScpEntities
            .Where(e => e.IsLoose && !e.IsChemStasis)
            .Where(e => SectorHelper.BuildSectorKey(world, e.Floor, e.PosX, e.PosY) == sectorKey)
            .ToList();
        if (survivors.Count > 0)
            return RadiationReconOutcome.Contact;

        // Inconclusive needs both conditions: under 30% of this sector's fallout cells purged, and
        // any fallout cell anywhere on the site still with pending work.
        var inconclusive = !canRetryAfterPurge(world, sectorKey) &&
                           world.PollutedCells.Values.Any(p =>
                               p.Source == PollutionSource.NuclearFallout && p.HasPendingWork);
        if (inconclusive)
            return RadiationReconOutcome.Inconclusive;

        return RadiationReconOutcome.Clear;
    }

    private static bool canRetryAfterPurge(GameWorld world, string sectorKey)
    {
        // An unparsable key returns false, which leaves the sector open to an inconclusive result.
        if (!WarheadSectorSystem.TryParseSectorKey(sectorKey, out var floor, out var zone))
            return false;

        var map = world.Site.GetMap(floor);
        var zoneMap = world.Site.GetZoneMap(floor);
        var cells = 0;
        var purged = 0;
        for (var y = 0; y < map.Height; y++)
        for (var x = 0; x < map.Width; x++)
        {
            if (zoneMap.GetZone(x, y) != zone)
                continue;
            var key = TopologyHelper.BuildPollutionCellKey(floor, x, y);
            if (!world.PollutedCells.TryGetValue(key, out var pollution) ||
                pollution.Source != PollutionSource.NuclearFallout)
                continue;
            cells++;
            if (!pollution.HasPendingWork)
                purged++;
        }

        // A zone with no fallout cells passes; 3 purged out of 10 gives 0.3 and passes, while 2
        // out of 10 fails.
        return cells == 0 || (double)purged / cells >= 0.3;
    }

    private static void shortenFallout(GameWorld world, string sectorKey, long days)
    {
        if (!world.NuclearDamagedSectors.TryGetValue(sectorKey, out var state))
            return;
        var reduce = days * 24L * 60;
        // Clamped at the current minute; blocked until 20000 at minute 15000, a 5-day cut of 7200
        // gives 12800, which becomes 15000.
        state.BuildBlockedUntilMinute = Math.Max(world.GameMinute,
            state.BuildBlockedUntilMinute - reduce);
    }

    public static decimal GetReconCost(GameWorld world, MtfSquad squad)
    {
        var dispatch = Mtf.MtfDispatchSystem.GetDispatchCost(world, squad);
        // Recon costs 67.5% of the dispatch cost, e.g. 20000 becomes 13500.
        return dispatch * 0.675m;
    }

    public static bool IsSectorMarkedContact(GameWorld world, string sectorKey)
        => world.RadiationReconContactSectors.Contains(sectorKey);

    private static bool HasHazmatLoadout(MtfSquad squad)
    {
        var loadout = squad.EquippedLoadout;
        // Only the Contain loadout counts as hazmat gear.
        return loadout == MtfEquipmentLoadout.Contain;
    }

    private static string FormatOutcome(RadiationReconOutcome outcome) => outcome switch
    {
        RadiationReconOutcome.Clear => "确认清除",
        RadiationReconOutcome.Contact => "发现存活异常",
        RadiationReconOutcome.Inconclusive => "结果 inconclusive",
        _ => "未知"
    };
}
