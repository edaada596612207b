using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.ChaosInsurgency;
using FendeZa.Core.Mtf;
using FendeZa.Core.Personnel;
using FendeZa.Core.SerpentsHand;
using FendeZa.Core.Simulation;
using FendeZa.Core.Warhead;
using FendeZa.Core.World;

namespace FendeZa.Tests;

public class SimulationTests
{
    /// <summary>
    /// Starts a game the way FendeZaGame does (Bootstrap, StartNewGame) and feeds the same
    /// SimulationEngine one-second frames at normal speed: each frame runs one 3-minute tick.
    /// </summary>
    private static (GameWorld World, SimulationEngine Engine) NewGame()
    {
        var world = new GameWorld();
        world.Bootstrap();
        world.StartNewGame();
        return (world, new SimulationEngine());
    }

    [Fact]
    public void NewGame_AdvancesThreeDays_ThroughTheEngine()
    {
        var (world, engine) = NewGame();
        var startDay = world.GameDay;

        // At 3 minutes per tick this is 3 * 1440 / 3 = 1440 one-second frames.
        for (var frame = 0; frame < 3 * 1440 / SimulationEngine.MinutesPerTick; frame++)
            engine.Update(world, 1f);

        Assert.Equal(startDay + 3, world.GameDay);
        Assert.Equal(GameOutcome.Playing, world.Outcome);
        Assert.NotEmpty(world.Personnel);
    }

    [Fact]
    public void PausedGame_DoesNotAdvance_AndKeepsNoBacklog()
    {
        var (world, engine) = NewGame();
        var startMinute = world.GameMinute;

        world.IsPaused = true;
        // 600 seconds while paused must not be stored up; the next frame then runs exactly one
        // tick.
        engine.Update(world, 600f);
        Assert.Equal(startMinute, world.GameMinute);

        world.IsPaused = false;
        engine.Update(world, 1f);
        Assert.Equal(startMinute + SimulationEngine.MinutesPerTick, world.GameMinute);
    }

    [Fact]
    public void WarheadLaunch_RefusedAfterAuthorization_IsLogged_ButARefusedRequestIsNot()
    {
        var (world, _) = NewGame();
        var events = world.EventLog.Count;
        // Nothing is pending, so the request fails without a log entry.
        Assert.False(WarheadLaunchAuthSystem.TryBeginPendingSingle(world, WarheadType.Alpha, "cmd", null, out _));
        Assert.Equal(events, world.EventLog.Count);

        // A pending single launch with both confirmations is set by hand. The launch is still
        // refused, and only this refusal is logged with its reason.
        world.WarheadLaunchAuth.PendingKind = WarheadLaunchPendingKind.Single;
        world.WarheadLaunchAuth.DirectorConfirmed = true;
        world.WarheadLaunchAuth.CassieCoSigned = true;
        Assert.False(WarheadLaunchAuthSystem.TryExecuteAuthorizedLaunch(world, out var reason));
        Assert.Contains(world.EventLog, e => e.Message.Contains(reason!));
    }

    [Fact]
    public void Scp217Purification_ClearsTheInfections_WithinNineHoursOfThreeMinuteTicks()
    {
        var (world, engine) = NewGame();
        Scp217ClockworkSystem.InfectPerson(world, world.Personnel[0], "test");
        Assert.True(Scp217ClockworkSystem.TryStartPurify(world));

        // 9 hours of 3-minute ticks is 180 frames.
        for (var frame = 0; frame < 9 * 60 / SimulationEngine.MinutesPerTick; frame++)
            engine.Update(world, 1f);

        Assert.Empty(world.Scp217.Infections);
    }

    [Fact]
    public void Scp076Maintenance_WithTheEngineerAtTheRoom_FinishesWithinSevenHours()
    {
        var (world, _) = NewGame();
        var room = world.GetAllRooms().First();
        room.AssignedScpId = "scp-076";
        var floor = world.GetStructureFloor(room.InstanceId);
        var center = FendeZa.Core.World.MapEntityHelper.RoomCenter(world.Site.GetMap(floor), room);
        var engineer = world.Personnel.First(p => p.Type == FendeZa.Core.Personnel.PersonnelType.Engineer);
        (engineer.Floor, engineer.PosX, engineer.PosY) = (floor, center.X, center.Y);
        Assert.True(Scp076SarcophagusSystem.TryQueueMaintenance(world, room));

        // The clock is advanced and the system updated directly, leaving the rest of the
        // simulation out.
        for (var tick = 0; tick < 7 * 60 / SimulationEngine.MinutesPerTick; tick++)
        {
            world.GameMinute += SimulationEngine.MinutesPerTick;
            Scp076SarcophagusSystem.Update(world, SimulationEngine.MinutesPerTick);
        }

        Assert.False(Scp076SarcophagusSystem.GetOrCreate(world, room).MaintenanceQueued);
    }

    [Fact]
    public void ContainmentCatalog_ListsOnlyScpsTheSiteKnows_AReportedOneJoins()
    {
        var (world, _) = NewGame();
        bool Listed(string scpId) => GameMenuFilter.ShowScpInCatalog(world.GameMenu, scpId);

        Assert.True(Listed("scp-999"));
        // First throws unless at least one registered SCP starts unlisted.
        var unknown = world.ScpRegistry.All.Keys.First(scpId => !Listed(scpId));
        ScpReportSystem.ReportScp(world, unknown, world.GameMinute, silent: true);
        Assert.True(Listed(unknown));
    }

    [Fact]
    public void ScriptLockdownRule_OnABreach_LocksDownAsAScriptLockdown()
    {
        var (world, _) = NewGame();
        world.UnlockedTechs.Add(CassieProtocolScriptSystem.ScriptingTechId);
        CassieProtocolScriptSystem.ApplyPreset(world, CassieProtocolPreset.FoundationStandard);
        var room = world.GetAllRooms().First(r => r.AssignedScpId == "scp-999");
        ScpBreachRouter.TriggerBreach(world, room, "scp-999", "测试");

        world.Cassie.ExecuteResponses(world, 1);

        // The rule pass must leave the lockdown to ApplyScriptLockdown, which the script can lift.
        Assert.True(world.Cassie.IsLockdownActive);
        Assert.False(world.Cassie.IsManualLockdown);
    }

    [Fact]
    public void CiRaid_BeatenInTheCoordinatedBreach_IsRepelledOnce()
    {
        var (world, _) = NewGame();
        CiArmedRaidSystem.BeginRaid(world);
        world.CiInsurgency.ActiveRaid!.Phase = CiRaidPhase.CoordinatedBreach;
        // With zero HP in the coordinated-breach phase, one update repels the raid. Assert.Single
        // checks that the message is logged once.
        world.CiInsurgency.ActiveRaid.RaidHp = 0f;

        CiArmedRaidSystem.Update(world, 1);

        Assert.Null(world.CiInsurgency.ActiveRaid);
        Assert.Single(world.EventLog, e => e.Message == "混沌分裂者武装突袭已被击退。");
    }

    [Fact]
    public void ShTheft_ExfiltrationEndingOnAMissingRoom_IsThwartedOnce()
    {
        var (world, _) = NewGame();
        world.SerpentsHand.ActiveTheft = new ShTheftState
        {
            TargetScpId = "scp-999", TargetRoomId = Guid.NewGuid(),
            Phase = ShTheftPhase.Exfiltration, PhaseEndsAtMinute = world.GameMinute
        };
        ShTheftSystem.Update(world, 3);
        Assert.Equal(1, world.SerpentsHand.ThwartedAttempts);
    }

    [Fact]
    public void MtfCommander_CycleWithNoKnownOperative_IsRefused()
    {
        var (world, _) = NewGame();
        world.UnlockedTechs.Add("tech.mtf.tactics");
        var squad = new MtfSquad { Designation = "Epsilon-11" };
        // This operative id belongs to no personnel, so there is no one to cycle to.
        squad.OperativeIds.Add(Guid.NewGuid());
        Assert.False(MtfCommanderSystem.TryCycleCommander(world, squad));
    }

    [Fact]
    public void AlertRule_StillFiresInAWorldWhoseClockIsBehindTheLastCheck()
    {
        // The evaluator keeps static state across worlds; it is reset before and after so other
        // tests are not affected.
        AlertRuleEvaluator.ResetForTests();
        GameWorld WorldAt(long minute)
        {
            var w = new GameWorld { GameMinute = minute };
            w.AlertRules.Add(new AlertRuleDefinition
            {
                Conditions = new AlertConditionGroup { Primary = new AlertCondition(AlertMetric.Balance, AlertCompare.GreaterOrEqual, 0m) }
            });
            return w;
        }

        Assert.NotNull(AlertRuleEvaluator.Update(WorldAt(10_000), true));
        // The second world's clock is behind the first's last check, yet the rule must still fire.
        Assert.NotNull(AlertRuleEvaluator.Update(WorldAt(100), true));
        AlertRuleEvaluator.ResetForTests();
    }

    [Fact]
    public void DualAuth_SoloOfficerWindow_OutlastsATick_AndTheSafeMeasureExtendsIt()
    {
        var (world, _) = NewGame();
        var map = world.Site.GetMap(SiteFloor.Middle);
        var room = new PlacedStructure
        {
            DefinitionId = "room.containment.keter", GridX = 44, GridY = 22, Width = 4, Height = 4, AssignedScpId = "scp-682",
        };
        map.Place(room);
        var center = MapEntityHelper.RoomCenter(map, room);
        // Only one security officer remains, standing at the room centre, so the solo-officer
        // window applies.
        world.Personnel.RemoveAll(p => p.Type == PersonnelType.Security);
        world.Personnel.Add(new StaffMember { Name = "S", Type = PersonnelType.Security, PosX = center.X, PosY = center.Y });
        long Window()
        {
            // Cleared each time so Assert.Single sees only this window.
            world.ContainmentProcedures.DualAuthPending.Clear();
            DualAuthAccessSystem.BeginAccessWindow(world, room, DualAuthReason.ManualEntry);
            return Assert.Single(world.ContainmentProcedures.DualAuthPending).WindowEndsAtMinute - world.GameMinute;
        }

        var plain = Window();
        room.ActiveMeasureIds.Add("dual-auth-safe");
        // The window must outlast one tick, or it would close before the next update.
        Assert.True(plain > SimulationEngine.MinutesPerTick);
        Assert.True(Window() > plain);
    }

    [Fact]
    public void CultCogAndGocEthicsCases_OfferResolutions()
    {
        var (world, _) = NewGame();
        EthicsSystem.OpenFleshCultInquiry(world);
        EthicsSystem.OpenCogInfiltrationAccountability(world);
        EthicsSystem.OpenGocJointOpLethalForceReview(world, "scp-999");

        var cases = world.EthicsCases.Where(c => c.Type is EthicsCaseType.FleshCultInquiry
            or EthicsCaseType.CogInfiltrationAccountability or EthicsCaseType.GocJointOpLethalForceReview).ToList();
        Assert.Equal(3, cases.Count);
        Assert.All(cases, c => Assert.NotEmpty(EthicsSystem.GetAvailableResolutions(c)));
    }

    [Fact]
    public void EvacuationEnd_ReturnsEvacuatedStaff_ButNotOthersRemovedFromSite()
    {
        var (world, _) = NewGame();
        var evacuee = world.Personnel[0];
        var removed = world.Personnel[1];
        EvacuationSystem.Begin(world);
        world.FacilityProtocol.EvacuatedStaffIds.Add(evacuee.Id);
        evacuee.Evacuated = true;
        // removed is flagged evacuated but not listed in EvacuatedStaffIds, so End must leave it
        // flagged.
        removed.Evacuated = true;

        EvacuationSystem.End(world);

        Assert.False(EvacuationSystem.IsEvacuated(world, evacuee));
        Assert.True(removed.Evacuated);
    }
}
