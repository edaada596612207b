/*
 * Runs the site-wide chemical seal protocol: a gated trigger, a short countdown, and a settlement
 * that puts loose SCP entities into stasis and contaminates sectors. CanTrigger checks its
 * conditions in order, and TryTrigger reuses it before starting evacuation, lockdown and the
 * countdown on world.ChemicalSeal. Update calls FinalizeSeal once the game minute reaches the
 * countdown end. FinalizeSeal scores staff survival, records contamination through
 * ApplyContamination, resets the protocol state and sets the manual cooldown. IsBuildBlocked and
 * BlocksSectorBuild read the contamination records to refuse building in sealed sectors until they
 * expire.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;
using FendeZa.Core.Goc;
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Simulation;

/// <summary>
/// Per-sector record written by ApplyContamination; the build block ends once GameMinute reaches
/// BuildBlockedUntilMinute.
/// </summary>
public sealed class ChemicalContaminationState
{
    public required string SectorKey { get; init; }
    public long SealedAtMinute { get; set; }
    public long BuildBlockedUntilMinute { get; set; }
}

/// <summary>
/// Protocol state held on the world. Reset leaves ManualCooldownUntil alone, so the cooldown set
/// after a seal survives the reset.
/// </summary>
public sealed class ChemicalSealProtocolState
{
    public bool Active { get; set; }
    public long CountdownEndMinute { get; set; }
    public long ManualCooldownUntil { get; set; }
    public bool EvacuationActive { get; set; }
    /// <summary>
    /// Starts at 1.0; FinalizeSeal overwrites it with the share of non-D-class staff found on the
    /// surface.
    /// </summary>
    public double LastSurvivalRate { get; set; } = 1.0;

    public void Reset()
    {
        Active = false;
        CountdownEndMinute = 0;
        EvacuationActive = false;
        LastSurvivalRate = 1.0;
    }
}

public static class ChemicalSealProtocolSystem
{
    public const int CountdownSeconds = 180;
    public const long BuildBlockDays = 14L;
    public const double SurvivalThreshold = 0.50;
    private const int BaseAuditPenalty = 18;
    private const int GocAuditPenalty = 12;
    /// <summary>
    /// 14 days × 1440 minutes = 20160 minutes. ApplyContamination uses the same length, so the
    /// cooldown and the build block end on the same minute.
    /// </summary>
    private const long ManualCooldownMinutes = BuildBlockDays * 1440L;
    private const int CassieCooldownMinutes = 1440;

    public static bool CanTrigger(GameWorld world, out string? reason)
    {
        reason = null;
        if (world.Outcome != GameOutcome.Playing)
        {
            reason = "游戏已结束。";
            return false;
        }

        if (world.WarheadProtocol.Active || world.ChemicalSeal.Active)
        {
            reason = "设施协议已在执行中。";
            return false;
        }

        if (world.WarheadLaunchAuth.IsPending)
        {
            reason = "核弹授权流程进行中。";
            return false;
        }

        // Remaining days are integer-divided, so with 2000 minutes left the reason shows 1 day,
        // and with under a day left it shows 0.
        if (world.GameMinute < world.ChemicalSeal.ManualCooldownUntil)
        {
            var days = (world.ChemicalSeal.ManualCooldownUntil - world.GameMinute) / 1440L;
            reason = $"冷却中（剩余 {days} 天）。";
            return false;
        }

        if (!world.UnlockedTechs.Contains("tech.warhead.chemical_seal"))
        {
            reason = "尚未研究化学封存协议。";
            return false;
        }

        if (!HasPoweredChemArray(world))
        {
            reason = "化学封存阵列未建造或未通电。";
            return false;
        }

        if (!HasPoweredControlRoom(world))
        {
            reason = "中层总控室未供电。";
            return false;
        }

        if (CriticalPostRedundancySystem.BlocksWarheadPrep(world))
        {
            reason = "总控室主岗与 B 角均缺员，无法启动化学封存。";
            return false;
        }

        return true;
    }

    public static bool TryTrigger(GameWorld world, out string? message)
    {
        message = null;
        // On failure, message carries CanTrigger's reason.
        if (!CanTrigger(world, out message))
            return false;

        var state = world.ChemicalSeal;
        // Resetting first clears any leftover survival rate and countdown from a previous run.
        state.Reset();
        state.Active = true;
        // Three game minutes, which matches the 180 seconds in CountdownSeconds; the countdown
        // itself is kept in game minutes.
        state.CountdownEndMinute = world.GameMinute + 3;
        state.EvacuationActive = true;
        world.Cassie.IsLockdownActive = true;
        world.Cassie.Enqueue(new CassieAnnouncement
        {
            Code = "CHM-SEAL-01",
            Headline = "紧急通报。",
            Message = "全站化学封存协议已启动。所有编内人员立即撤至地表。",
            Priority = CassiePriority.Critical,
            GameMinute = world.GameMinute,
            HoldSeconds = 12f,
            AutonomousAction = "化学封存协议",
        }, "chm:seal:01", CassieCooldownMinutes);

        EvacuationSystem.Begin(world);
        // D-class are not redirected, and staff with a manual order keep that order.
        foreach (var person in world.Personnel.Where(p => p.Type != PersonnelType.DClass))
        {
            if (person.HasManualOrder)
                continue;
            person.CassieDirective = CassieDirective.EvacuateToSurface;
            person.InterceptTargetInstanceId = null;
            person.State = PersonnelState.Resting;
            EntityPositionSystem.HandleEvacuateToSurfaceDirective(world, person);
        }

        world.AddEvent("化学封存", $"全站化学封存协议已启动，倒计时 {CountdownSeconds} 秒。", GameEventSeverity.Critical, GameEventCategory.Unknown);
        message = "化学封存协议已启动。";
        return true;
    }

    public static void Update(GameWorld world, int deltaMinutes)
    {
        // deltaMinutes is not used. Settlement happens on the first update at or after the end
        // minute, and the Reset inside FinalizeSeal clears Active, so it runs once per trigger.
        if (!world.ChemicalSeal.Active)
            return;

        if (world.GameMinute < world.ChemicalSeal.CountdownEndMinute)
            return;

        FinalizeSeal(world);
    }

    private static void FinalizeSeal(GameWorld world)
    {
        // Counts every non-D-class entry in the personnel list. With none, the rate is 1.0; for
        // example, 3 of 8 on the surface gives 0.375.
        var living = world.Personnel.Where(p => p.Type != PersonnelType.DClass).ToList();
        var onSurface = living.Count(p => p.Floor == SiteFloor.Surface);
        var survivalRate = living.Count > 0 ? (double)onSurface / living.Count : 1.0;
        world.ChemicalSeal.LastSurvivalRate = survivalRate;

        // Loose entities are halted rather than removed: they stay loose, with stasis set and
        // their hunt target cleared.
        foreach (var entity in world.ScpEntities.Where(e => e.IsLoose).ToList())
        {
            entity.IsChemStasis = true;
            entity.HuntTargetPersonId = null;
            entity.MovementPhase = ScpMovementPhase.Normal;
        }

        ApplyContamination(world);

        // An active GOC observer lowers the audit penalty from 18 to 12.
        var penalty = GocObserverSystem.IsActive(world) ? GocAuditPenalty : BaseAuditPenalty;
        AuditSystem.AdjustRating(world, -penalty, "全站化学封存结算");
        world.SiteThreatBonus += 1;
        EthicsSystem.OpenChemicalSealReview(world);

        world.ChemicalSeal.Reset();
        // The cooldown runs 20160 minutes from the settlement minute, not from the trigger.
        world.ChemicalSeal.ManualCooldownUntil = world.GameMinute + ManualCooldownMinutes;
        world.Cassie.IsLockdownActive = false;
        world.Cassie.IsManualLockdown = false;
        EvacuationSystem.End(world);
        world.Cassie.Enqueue(new CassieAnnouncement
        {
            Code = "CHM-SEAL-03", Headline = "通报。",
            Message = "化学封存完成。异常实体已进入静滞状态，请安排 MTF 召回或手动重收容。",
            Priority = CassiePriority.Critical,
            GameMinute = world.GameMinute, HoldSeconds = 10f,
        }, "chm:seal:03", CassieCooldownMinutes);

        // Survival below 50% with at least one staff member ends the game as lost, and exactly 50%
        // continues: 4 of 8 continues, while 3 of 8 loses.
        if (survivalRate < SurvivalThreshold && living.Count > 0)
        {
            world.Outcome = GameOutcome.Lost;
            world.LossCause = LossCause.NuclearProtocol;
        }
        else
        {
            NarrativeCatalog.SendChemicalSealContinuityMail(world);
            world.AddEvent(
                "站点运营",
                "化学静滞完成。基金会任务继续，请召回静滞异常并维持其余区域运营。",
                GameEventSeverity.Info,
                GameEventCategory.Unknown);
        }

        // The stasis count includes every entity with the stasis flag, including any left from an
        // earlier seal.
        world.AddEvent("化学封存", $"化学封存执行完毕。{world.ScpEntities.Count(e => e.IsChemStasis)} 个异常进入静滞，编内存活率 {survivalRate:P0}。", GameEventSeverity.Critical, GameEventCategory.Unknown);
    }

    private static void ApplyContamination(GameWorld world)
    {
        var until = world.GameMinute + ManualCooldownMinutes;
        var buildBlockMinutes = ManualCooldownMinutes;
        var sectors = new HashSet<string>(StringComparer.Ordinal);
        // Only the Middle and Deep floors are scanned. Each assigned zone found there becomes one
        // contaminated sector, and Unassigned cells are skipped.
        foreach (var floor in new[] { SiteFloor.Middle, SiteFloor.Deep })
        {
            var zoneMap = world.Site.GetZoneMap(floor);
            var map = world.Site.GetMap(floor);
            for (var y = 0; y < map.Height; y++)
            for (var x = 0; x < map.Width; x++)
            {
                var zone = zoneMap.GetZone(x, y);
                if (zone == SiteZone.Unassigned)
                    continue;
                sectors.Add(TopologyHelper.BuildSectorKey(floor, zone));
            }
        }

        foreach (var key in sectors)
        {
            // A later seal overwrites the earlier record for the same sector, which restarts its
            // block.
            world.ChemicalContaminatedSectors[key] = new ChemicalContaminationState
            {
                SectorKey = key,
                SealedAtMinute = world.GameMinute,
                BuildBlockedUntilMinute = until,
            };
            SitePollutionSystem.MarkSectorChemicalContamination(world, key, buildBlockMinutes);
        }
    }

    public static bool IsBuildBlocked(GameWorld world, string sectorKey)
    {
        return world.ChemicalContaminatedSectors.TryGetValue(sectorKey, out var state)
               && world.GameMinute < state.BuildBlockedUntilMinute;
    }

    public static bool BlocksSectorBuild(GameWorld world, SiteFloor floor, int x, int y, int width, int height)
    {
        var zoneMap = world.Site.GetZoneMap(floor);
        // Stops at the first blocked cell, so a 3x2 footprint checks at most 6 cells.
        for (var dy = 0; dy < height; dy++)
        for (var dx = 0; dx < width; dx++)
        {
            var zone = zoneMap.GetZone(x + dx, y + dy);
            var key = TopologyHelper.BuildSectorKey(floor, zone);
            if (IsBuildBlocked(world, key))
                return true;
        }

        return false;
    }

    /// <summary>
    /// Sends at most one suggestion mail. It requires an active GOC observer, the researched tech,
    /// an audit rating of 25 or lower, and at least one loose entity at escalation stage 3 or
    /// higher. Any existing mail whose id has the suggestion prefix stops it.
    /// </summary>
    public static void TrySuggestWhenGocBlocksNuclear(GameWorld world)
    {
        if (!GocObserverSystem.IsActive(world))
            return;
        if (!world.UnlockedTechs.Contains("tech.warhead.chemical_seal"))
            return;
        if (world.SiteAuditRating > 25)
            return;
        if (world.ScpEntities.All(e => !e.IsLoose || e.EscalationStage < 3))
            return;
        if (world.Mails.Any(m => m.Id.StartsWith("mail.o5.chem.suggest.", StringComparison.Ordinal)))
            return;

        world.Mails.Add(new MailMessage
        {
            Id = $"mail.o5.chem.suggest.{world.GameMinute}",
            Sender = "O5 议会",
            Subject = "GOC 驻站 — 化学封存替代建议",
            Body = "主管：\n\nGOC 观察员已冻结核武使用。若态势继续恶化，可考虑 **全站化学封存**（CASSIE：`chemical_seal`）。\n不产生辐射余波，但 loose 异常将进入静滞而非清除，须后续 MTF 召回。\n\n**本站任务并未终止。** 化学封存为止损手段，非站点终结。\n\nO5 议会",
            GameMinute = world.GameMinute,
        });
    }

    /// <summary>
    /// A powered chem array room on any floor satisfies this check.
    /// </summary>
    private static bool HasPoweredChemArray(GameWorld world)
    {
        foreach (var (instance, _) in world.Site.AllRooms())
        {
            if (instance.DefinitionId == "room.warhead.chem_array" && instance.Powered)
                return true;
        }

        return false;
    }

    /// <summary>
    /// The control room counts only when it is on the Middle floor.
    /// </summary>
    private static bool HasPoweredControlRoom(GameWorld world)
    {
        foreach (var (instance, floor) in world.Site.AllRooms())
        {
            if (floor == SiteFloor.Middle && instance.DefinitionId == "room.management.control" && instance.Powered)
                return true;
        }

        return false;
    }
}
