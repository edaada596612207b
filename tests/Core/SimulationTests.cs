/*
 * Integration tests that start a fresh game world and check one rule per test, either by feeding
 * whole frames to SimulationEngine or by calling a single system's Update after moving
 * GameWorld.GameMinute forward by hand. NewGame is the shared setup, and it always calls Bootstrap
 * before StartNewGame. Many tests write phases, flags or positions straight into the world to
 * reach a case quickly, then assert on the world's state or its EventLog. AlertRuleEvaluator is
 * the only static state the tests reset explicitly, and they do it both before and after use.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.ChaosInsurgency;
using FendeZa.Core.Containment;
using FendeZa.Core.Mtf;
using FendeZa.Core.Personnel;
using FendeZa.Core.RegionalNetwork;
using FendeZa.Core.SerpentsHand;
using FendeZa.Core.Simulation;
using FendeZa.Core.Warhead;
using FendeZa.Core.World;

namespace FendeZa.Tests;

/// <summary>
/// No fields are shared between tests: each test builds its own world through NewGame or inline, so
/// tests do not see each other's world state.
/// </summary>
public class SimulationTests
{
    /// <summary>
    /// Starts a game the way FendeZaGame does (Bootstrap, StartNewGame) and feeds the same
    /// SimulationEngine one-second frames at normal speed: each frame runs one 3-minute tick.
    /// </summary>
    private static (GameWorld World, SimulationEngine Engine) NewGame()
    {
        var world = new GameWorld();
        // Bootstrap runs before StartNewGame, in the same order the game itself uses.
        world.Bootstrap();
        world.StartNewGame();
        // The engine is created fresh alongside each world, so no frame time left over from an
        // earlier test carries into this one.
        return (world, new SimulationEngine());
    }

    [Fact]
    public void NewGame_AdvancesThreeDays_ThroughTheEngine()
    {
        var (world, engine) = NewGame();
        var startDay = world.GameDay;

        // At 3 minutes per tick, three days is 3 × 1440 / 3 = 1440 one-second frames, each
        // expected to run exactly one tick.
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
        // Ten minutes of real time pass while paused, and the world clock must not move.
        engine.Update(world, 600f);
        Assert.Equal(startMinute, world.GameMinute);

        world.IsPaused = false;
        engine.Update(world, 1f);
        // After unpausing, one frame adds exactly one tick, so the 600 paused seconds were not
        // queued up as a backlog.
        Assert.Equal(startMinute + SimulationEngine.MinutesPerTick, world.GameMinute);
    }

    [Fact]
    public void WarheadLaunch_RefusedAfterAuthorization_IsLogged_ButARefusedRequestIsNot()
    {
        var (world, _) = NewGame();
        var events = world.EventLog.Count;
        // On a fresh game this request is refused, and the event count stays the same, so a
        // refusal at the request stage writes nothing to the log.
        Assert.False(WarheadLaunchAuthSystem.TryBeginPendingSingle(world, WarheadType.Alpha, "cmd", null, out _));
        Assert.Equal(events, world.EventLog.Count);

        // Pending kind, director confirmation and CASSIE co-sign are set by hand so execution gets
        // past authorization and reaches its own refusal.
        world.WarheadLaunchAuth.PendingKind = WarheadLaunchPendingKind.Single;
        world.WarheadLaunchAuth.DirectorConfirmed = true;
        world.WarheadLaunchAuth.CassieCoSigned = true;
        Assert.False(WarheadLaunchAuthSystem.TryExecuteAuthorizedLaunch(world, out var reason));
        // The refusal reason returned through out must appear inside some logged message.
        Assert.Contains(world.EventLog, e => e.Message.Contains(reason!));
    }

    [Fact]
    public void Scp217Purification_ClearsTheInfections_WithinNineHoursOfThreeMinuteTicks()
    {
        var (world, engine) = NewGame();
        // Only the first staff member is infected, which gives purification something to clear.
        Scp217ClockworkSystem.InfectPerson(world, world.Personnel[0], "test");
        Assert.True(Scp217ClockworkSystem.TryStartPurify(world));

        // Nine hours at 3 minutes per tick is 180 frames.
        for (var frame = 0; frame < 9 * 60 / SimulationEngine.MinutesPerTick; frame++)
            engine.Update(world, 1f);

        Assert.Empty(world.Scp217.Infections);
    }

    [Fact]
    public void Scp076Maintenance_WithTheEngineerAtTheRoom_FinishesWithinSevenHours()
    {
        var (world, _) = NewGame();
        var room = world.GetAllRooms().First();
        // Any first room is turned into SCP-076's room by writing the assignment directly.
        room.AssignedScpId = "scp-076";
        var floor = world.GetStructureFloor(room.InstanceId);
        var center = FendeZa.Core.World.MapEntityHelper.RoomCenter(world.Site.GetMap(floor), room);
        var engineer = world.Personnel.First(p => p.Type == FendeZa.Core.Personnel.PersonnelType.Engineer);
        (engineer.Floor, engineer.PosX, engineer.PosY) = (floor, center.X, center.Y);
        Assert.True(Scp076SarcophagusSystem.TryQueueMaintenance(world, room));

        for (var tick = 0; tick < 7 * 60 / SimulationEngine.MinutesPerTick; tick++)
        {
            // The clock moves before Update, so the system sees the new minute on every tick, for
            // 420 / 3 = 140 ticks in all.
            world.GameMinute += SimulationEngine.MinutesPerTick;
            Scp076SarcophagusSystem.Update(world, SimulationEngine.MinutesPerTick);
        }

        Assert.False(Scp076SarcophagusSystem.GetOrCreate(world, room).MaintenanceQueued);
    }

    [Fact]
    public void ContainmentCatalog_ListsOnlyScpsTheSiteKnows_AReportedOneJoins()
    {
        var (world, _) = NewGame();
        // This local function asks the menu filter about the live world, so a call after the
        // report reflects the updated state.
        bool Listed(string scpId) => GameMenuFilter.ShowScpInCatalog(world.GameMenu, scpId);

        Assert.True(Listed("scp-999"));
        // First throws if every registered SCP is already listed, so the test needs at least one
        // SCP the start site does not know.
        var unknown = world.ScpRegistry.All.Keys.First(scpId => !Listed(scpId));
        // silent: true reports the SCP at the current minute without the announcement path.
        ScpReportSystem.ReportScp(world, unknown, world.GameMinute, silent: true);
        Assert.True(Listed(unknown));
    }

    [Fact]
    public void ScriptLockdownRule_OnABreach_LocksDownAsAScriptLockdown()
    {
        var (world, _) = NewGame();
        // The scripting tech is unlocked before the preset is applied.
        world.UnlockedTechs.Add(CassieProtocolScriptSystem.ScriptingTechId);
        CassieProtocolScriptSystem.ApplyPreset(world, CassieProtocolPreset.FoundationStandard);
        var room = world.GetAllRooms().First(r => r.AssignedScpId == "scp-999");
        // The breach uses the start site's SCP-999 room, which StartNewGame is expected to have
        // assigned.
        ScpBreachRouter.TriggerBreach(world, room, "scp-999", "测试");

        world.Cassie.ExecuteResponses(world, 1);

        // The rule pass must leave the lockdown to ApplyScriptLockdown, which the script can lift.
        Assert.True(world.Cassie.IsLockdownActive);
        // A manual lockdown would also make IsLockdownActive true, so this check tells the two
        // kinds of lockdown apart.
        Assert.False(world.Cassie.IsManualLockdown);
    }

    [Fact]
    public void CiRaid_BeatenInTheCoordinatedBreach_IsRepelledOnce()
    {
        var (world, _) = NewGame();
        CiArmedRaidSystem.BeginRaid(world);
        // The raid is forced into its final phase with zero HP, so the next Update has to settle
        // it as beaten.
        world.CiInsurgency.ActiveRaid!.Phase = CiRaidPhase.CoordinatedBreach;
        world.CiInsurgency.ActiveRaid.RaidHp = 0f;

        CiArmedRaidSystem.Update(world, 1);

        Assert.Null(world.CiInsurgency.ActiveRaid);
        // Assert.Single fails on two matching messages as well as on none, which enforces "once".
        Assert.Single(world.EventLog, e => e.Message == "混沌分裂者武装突袭已被击退。");
    }

    [Fact]
    public void ShTheft_ExfiltrationEndingOnAMissingRoom_IsThwartedOnce()
    {
        var (world, _) = NewGame();
        // TargetRoomId is a new Guid that matches no room, and the phase ends at the current
        // minute, so the first Update ends the exfiltration against a missing room.
        world.SerpentsHand.ActiveTheft = new ShTheftState
        {
            TargetScpId = "scp-999", TargetRoomId = Guid.NewGuid(),
            Phase = ShTheftPhase.Exfiltration, PhaseEndsAtMinute = world.GameMinute
        };
        ShTheftSystem.Update(world, 3);
        // Exactly one thwarted attempt is counted.
        Assert.Equal(1, world.SerpentsHand.ThwartedAttempts);
    }

    [Fact]
    public void MtfCommander_CycleWithNoKnownOperative_IsRefused()
    {
        var (world, _) = NewGame();
        // The tactics tech is unlocked so the refusal must come from the squad's operative, not
        // from a locked feature.
        world.UnlockedTechs.Add("tech.mtf.tactics");
        var squad = new MtfSquad { Designation = "Epsilon-11" };
        // A random Guid matches no staff member, so the squad has no known operative.
        squad.OperativeIds.Add(Guid.NewGuid());
        Assert.False(MtfCommanderSystem.TryCycleCommander(world, squad));
    }

    [Fact]
    public void AlertRule_StillFiresInAWorldWhoseClockIsBehindTheLastCheck()
    {
        // The evaluator keeps static state between calls, and this reset clears it before the
        // test.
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
        // The second world's clock at 100 lies behind the 10 000 seen in the previous call, and
        // the rule must still produce a result.
        Assert.NotNull(AlertRuleEvaluator.Update(WorldAt(100), true));
        // Resetting again leaves no last-check minute behind for later tests.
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
        // A keter room holding SCP-682 is placed at grid 44,22 with size 4 × 4 on the middle
        // floor.
        map.Place(room);
        var center = MapEntityHelper.RoomCenter(map, room);
        // Removing all security and adding one officer at the room centre sets up the solo-officer
        // case.
        world.Personnel.RemoveAll(p => p.Type == PersonnelType.Security);
        world.Personnel.Add(new StaffMember { Name = "S", Type = PersonnelType.Security, PosX = center.X, PosY = center.Y });
        long Window()
        {
            // Pending entries are cleared first so Assert.Single sees only the window this call
            // begins.
            world.ContainmentProcedures.DualAuthPending.Clear();
            DualAuthAccessSystem.BeginAccessWindow(world, room, DualAuthReason.ManualEntry);
            // The returned length is the window's end minute minus now, in game minutes.
            return Assert.Single(world.ContainmentProcedures.DualAuthPending).WindowEndsAtMinute - world.GameMinute;
        }

        var plain = Window();
        // The measure is added between the two calls, so the second window is measured with it in
        // place.
        room.ActiveMeasureIds.Add("dual-auth-safe");
        // The plain window must be longer than one tick, so it cannot run out between two
        // consecutive ticks.
        Assert.True(plain > SimulationEngine.MinutesPerTick);
        Assert.True(Window() > plain);
    }

    [Fact]
    public void CultCogAndGocEthicsCases_OfferResolutions()
    {
        var (world, _) = NewGame();
        EthicsSystem.OpenFleshCultInquiry(world);
        EthicsSystem.OpenCogInfiltrationAccountability(world);
        // The GOC review is opened against SCP-999.
        EthicsSystem.OpenGocJointOpLethalForceReview(world, "scp-999");

        // Only these three case types count, so any other cases a new game already has do not
        // affect the count of 3.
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
        // The evacuee is both recorded in EvacuatedStaffIds and flagged; the second person is only
        // flagged, as if removed for some other reason.
        world.FacilityProtocol.EvacuatedStaffIds.Add(evacuee.Id);
        evacuee.Evacuated = true;
        removed.Evacuated = true;

        EvacuationSystem.End(world);

        Assert.False(EvacuationSystem.IsEvacuated(world, evacuee));
        // End must leave the flag alone on staff it did not evacuate.
        Assert.True(removed.Evacuated);
    }

    /// <summary>Refusing a dedicated room reserved for another SCP leaves the SCP in its old room.</summary>
    [Fact]
    public void AssignScp_ToAnotherScpsDedicatedRoom_IsRefused_AndLeavesItContained()
    {
        var (world, _) = NewGame();
        var oldRoom = world.GetAllRooms().First(r => r.AssignedScpId == "scp-999");
        var dedicated = new PlacedStructure
        {
            DefinitionId = ScpZoneHelper.GetDedicatedRoomId("scp-173"), GridX = 44, GridY = 22, Width = 2, Height = 2,
        };
        world.Site.GetMap(SiteFloor.Middle).Place(dedicated);

        // A failed assignment must not first take SCP-999 out of its old room.
        Assert.False(ContainmentSystem.TryAssignScp(world, dedicated.InstanceId, "scp-999").Success);
        Assert.Equal("scp-999", oldRoom.AssignedScpId);
        // A non-empty status shows the old room still counts as containing the SCP.
        Assert.NotEqual(ContainmentStatus.Empty, oldRoom.ContainmentStatus);
    }

    /// <summary>The 运营里程碑 events come on the granting tick only, not on every tick its conditions keep holding.</summary>
    [Fact]
    public void OperationsMilestone_WhileItsConditionsHold_IsLoggedOnlyOnTheGrantingTick()
    {
        var (world, _) = NewGame();
        // Up to three empty rooms get SCP-131 by direct assignment.
        foreach (var room in world.GetAllRooms().Where(r => string.IsNullOrEmpty(r.AssignedScpId)).Take(3))
            room.AssignedScpId = "scp-131";
        // Every registered tech is unlocked.
        foreach (var tech in world.TechRegistry.All.Keys)
            world.UnlockedTechs.Add(tech);
        MissionSystem.RestoreState(30, 0);

        // Each call advances one tick and returns the running total of milestone events in the
        // log.
        int Tick()
        {
            world.GameMinute += SimulationEngine.MinutesPerTick;
            MissionSystem.Update(world, world.Rng, SimulationEngine.MinutesPerTick);
            return world.EventLog.Count(e => e.Title == "运营里程碑");
        }

        var granted = Tick();
        Assert.True(granted > 0);
        // Four more ticks with the same conditions must leave that total unchanged.
        for (var tick = 0; tick < 4; tick++)
            Assert.Equal(granted, Tick());
    }

    /// <summary>Under censure, the humanitarian schism bonus does not turn the certain veto into a roll.</summary>
    [Fact]
    public void ResearchVeto_UnderCensureWithTheHumanitarianBias_AlwaysOpensACase()
    {
        // Eight fresh worlds are tried, so a random roll that sometimes skips the case would
        // likely fail at least one attempt.
        for (var attempt = 0; attempt < 8; attempt++)
        {
            var (world, _) = NewGame();
            world.EthicsCommitteeFactionBias = EthicsCommitteeFactionBias.Humanitarian;
            // long.MaxValue keeps the bias from ever expiring during the test.
            world.EthicsCommitteeBiasUntilMinute = long.MaxValue;
            world.EthicsCensureLevel = 1;
            // First throws if no registered tech is high-risk.
            var tech = world.TechRegistry.All.Keys.First(id => EthicsResearchVetoSystem.IsHighRiskTech(world, id));
            world.ActiveResearchProgress[tech] = 0;
            // This rounds up to the next day boundary: minute 1500 gives (1 + 1) × 1440 = 2880,
            // and minute 2880 gives 4320.
            world.GameMinute = (world.GameMinute / 1440 + 1) * 1440;

            EthicsResearchVetoSystem.Update(world, SimulationEngine.MinutesPerTick);

            Assert.True(EthicsSystem.HasPendingCaseOfType(world, EthicsCaseType.ResearchVeto));
        }
    }

    /// <summary>A full defuse team standing in the powered target room defuses within the 6-hour window.</summary>
    [Fact]
    public void CiBomb_FullDefuseTeamInThePoweredRoom_DefusesBeforeTheDeadline()
    {
        var (world, _) = NewGame();
        // The trigger is retried up to 64 times and stops once a bomb is active; the ! on the next
        // line assumes one started.
        for (var i = 0; i < 64 && world.CiInsurgency.ActiveBomb is null; i++)
            CiBombThreatSystem.TryTriggerFromRaid(world);
        var bomb = world.CiInsurgency.ActiveBomb!;
        Assert.True(CiBombThreatSystem.TryAssignDefuseTeam(world));
        var room = world.FindStructure(bomb.TargetRoomId)!;
        room.Powered = true;
        var floor = world.GetStructureFloor(room.InstanceId);
        var center = MapEntityHelper.RoomCenter(world.Site.GetMap(floor), room);
        // The team is the assigned engineer plus the assigned guards, looked up by id.
        var team = world.Personnel.Where(p => p.Id == bomb.AssignedEngineerId || bomb.AssignedGuardIds.Contains(p.Id)).ToList();

        // Six hours is 120 ticks, and the loop stops early once the bomb is cleared.
        for (var tick = 0; tick < 6 * 60 / SimulationEngine.MinutesPerTick && world.CiInsurgency.ActiveBomb is not null; tick++)
        {
            // The team is moved back to the room centre every tick, so nothing the update does
            // moves them out of the room.
            foreach (var member in team)
                (member.Floor, member.PosX, member.PosY) = (floor, center.X, center.Y);
            world.GameMinute += SimulationEngine.MinutesPerTick;
            CiBombThreatSystem.Update(world, SimulationEngine.MinutesPerTick);
        }

        Assert.Null(world.CiInsurgency.ActiveBomb);
        Assert.Contains(world.EventLog, e => e.Message == "爆炸物已成功拆除。");
    }

    /// <summary>Accepting the container-anomaly risk gives the SCP 1.4x arrival risk after it has arrived.</summary>
    [Fact]
    public void InboundTransfer_ContainerRiskAccepted_ArrivedScpKeepsTheRiskMultiplier()
    {
        var (world, _) = NewGame();
        var rn = world.RegionalNetwork;
        // The clock is aligned to the next day boundary so that each NextDay call lands on a whole
        // day.
        world.GameMinute = (world.GameMinute / 1440 + 1) * 1440;
        // The balance is set well above the 150 000 logistics cost, so acceptance is not refused
        // on funds.
        world.Balance = 1_000_000m;
        (rn.InboundPhase, rn.InboundScpId, rn.InboundSourceSite, rn.InboundLogisticsCost) =
            (InboundTransferPhase.ProposalPending, "scp-096", "Site-19", 150_000m);
        var proposal = new MailMessage { Id = "offer", Subject = "", Body = "", IsSisterSiteInboundProposal = true, SisterSiteInboundScpId = "scp-096" };
        Assert.True(SisterSiteInboundTransferSystem.TryAcceptProposal(world, proposal));

        // Transit incidents are random, so none is rolled; the ContainerAnomaly one is set up on
        // the day before arrival.
        rn.InboundEventsTriggered = 2;
        void NextDay()
        {
            world.GameMinute += 1440;
            SisterSiteInboundTransferSystem.Update(world, world.Rng);
        }

        // The loop stops on the day before arrival: once now + 1440 reaches InboundArrivalMinute.
        while (world.GameMinute + 1440 < rn.InboundArrivalMinute)
            NextDay();
        (rn.InboundPhase, rn.PendingEventKind) = (InboundTransferPhase.EventPending, InboundTransferEventKind.ContainerAnomaly);
        var incident = new MailMessage { Id = "event", Subject = "", Body = "", IsSisterSiteInboundEvent = true, SisterSiteInboundEventKind = InboundTransferEventKind.ContainerAnomaly };
        Assert.True(SisterSiteInboundTransferSystem.TryApplyEventChoice(world, incident, InboundEventChoice.ContainerAcceptRisk));
        // One more day reaches arrival, which moves SCP-096 from inbound into PendingScpIds.
        NextDay();

        Assert.Null(rn.InboundScpId);
        Assert.Contains("scp-096", world.PendingScpIds);
        Assert.Equal(1.4f, SisterSiteInboundTransferSystem.GetInboundArrivalRiskMultiplier(world, "scp-096"));
    }

    /// <summary>A rebuilt route to a point with no room still heads for the floor it was sent to.</summary>
    [Fact]
    public void StaffRoute_RebuiltForAPointOnAnotherFloor_StillReachesThatFloor()
    {
        var (world, _) = NewGame();
        var person = world.Personnel.First(p => p.Floor == SiteFloor.Middle && !p.Evacuated);
        // FindGateA is assumed to find Gate A on a new game's site.
        var gate = CiHelper.FindGateA(world)!;
        var point = MapEntityHelper.RoomCenter(world.Site.GetMap(SiteFloor.Surface), gate);
        // The target has no room, only a point and the Surface floor, so the floor must come from
        // the argument.
        EntityPositionSystem.SetStaffTargetPublic(world, person, point, null, SiteFloor.Surface);
        // Invalidating routes forces the route to be rebuilt from the stored target.
        EntityPositionSystem.InvalidateRoutesAfterTopologyChange(world);

        // Door and movement frames of 0.1 s, as FendeZaGame runs them, for up to ten minutes.
        for (var frame = 0; frame < 10 * 60 * 10 && person.Floor != SiteFloor.Surface; frame++)
        {
            // The doors update before movement in each frame, and the loop stops as soon as the
            // person reaches Surface, at most 6000 frames.
            GateDoorSystem.Update(world, 0.1f);
            CheckpointDoorSystem.Update(world, 0.1f);
            EntityPositionSystem.UpdateMovement(world, 0.1f);
        }

        Assert.Equal(SiteFloor.Surface, person.Floor);
    }
}
