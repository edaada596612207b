/*
 * Advances the whole site simulation in fixed 3-minute steps. Update turns real seconds, scaled by
 * world.TimeScale, into whole ticks and keeps any leftover fraction for the next call. Each tick
 * moves the game clock forward, then calls every subsystem once in a fixed sequence. All of them
 * work on the same GameWorld and, where they take one, the same world.Rng, so later systems see
 * whatever earlier ones changed in that tick. The tail of the tick handles position targeting,
 * Cassie observation, mod hooks, threat and alert evaluation, replay capture, the daily challenge
 * and playtime sync, after every simulation system has run.
 */
using FendeZa.Core.Events;
using FendeZa.Core.Goc;
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Simulation;

public sealed class SimulationEngine
{
    /// <summary>Simulation clock granularity (in-game minutes).</summary>
    public const int MinutesPerTick = 3;

    /// <summary>
    /// Pending tick units: each whole 1.0 stands for one 3-minute tick. The fraction left after
    /// draining carries over between frames, so small deltas still add up to ticks.
    /// </summary>
    private float _accumulator;

    public void Update(GameWorld world, float deltaSeconds)
    {
        // Nothing accrues while paused, so unpausing resumes from the stored fraction without
        // catching up the paused time.
        if (world.IsPaused)
        {
            return;
        }

        // Example: 0.5 s at TimeScale 4 adds 2.0, giving two ticks and 6 game minutes; at
        // TimeScale 1 one real second is one tick. A TimeScale of 0 adds nothing.
        _accumulator += deltaSeconds * world.TimeScale;

        // There is no limit per call: a single long frame runs as many full ticks as whole units
        // have built up, one after another.
        while (_accumulator >= 1f)
        {
            _accumulator -= 1f;
            Tick(world, MinutesPerTick);
        }
    }

    /// <summary>
    /// Runs one simulation step; the only caller, Update, always passes MinutesPerTick as
    /// deltaMinutes.
    /// </summary>
    private void Tick(GameWorld world, int deltaMinutes)
    {
        // Outcome is checked only here, so a system that ends the game mid-tick leaves the rest of
        // that tick running. From the next tick on the clock stops, though Update keeps draining
        // the accumulator.
        if (world.Outcome != GameOutcome.Playing)
        {
            return;
        }

        // The clock moves before any system runs, so every call below sees the new minute;
        // ShiftScheduleSystem's day-boundary warning, for example, tests this updated value.
        world.GameMinute += deltaMinutes;
        // Called with the world before any subsystem, so it comes before every other
        // Cassie-related call in this tick.
        world.Cassie.SetHistoryContext(world);
        Cassie.CassiePermissionSystem.Update(world);
        CassieNodeRedundancySystem.Update(world, deltaMinutes);
        Cassie.CassieDeceptionSystem.Update(world, deltaMinutes);
        // Calls named UpdateDaily, UpdateMonthlyAudit, ReplenishMonthly, OnMonthlyTick or
        // EnsureMonthCaps are made on every tick like the rest; nothing in this method limits them
        // to a day or month.
        CiInfiltrationPressureSystem.UpdateDaily(world);
        ChaosInsurgency.CiSleeperSystem.Update(world, deltaMinutes);
        ChaosInsurgency.CiInternalReviewSystem.Update(world, deltaMinutes);
        ChaosInsurgency.CiArmedRaidSystem.Update(world, deltaMinutes);
        ChaosInsurgency.CiBombThreatSystem.Update(world, deltaMinutes);
        ChaosInsurgency.CiTheftObjectiveSystem.Update(world, deltaMinutes);
        ChaosInsurgency.Ci079ResonanceSystem.Update(world, deltaMinutes);
        ChaosInsurgency.CiSupplyPoisonSystem.Update(world, deltaMinutes);
        ChaosInsurgency.CiPropagandaMailSystem.Update(world, deltaMinutes);
        ChaosInsurgency.CiDefectionSystem.Update(world, deltaMinutes);
        ChaosInsurgency.CiDoubleAgentSystem.Update(world, deltaMinutes);
        Goc.GocObserverSystem.Update(world, deltaMinutes);
        Goc.GocGlobalAnomalyIndexSystem.Update(world, deltaMinutes);
        Goc.GocSatelliteScanSystem.Update(world, deltaMinutes);
        Goc.GocStrikeSystem.Update(world, deltaMinutes);
        Goc.UnAnomalyContactSystem.Update(world, deltaMinutes);
        Goc.GocInformationSharingSystem.Update(world, deltaMinutes);
        HeadquartersAuditTeamSystem.Update(world, deltaMinutes);
        SerpentsHand.ShTheftSystem.Update(world, deltaMinutes);
        MarshallCarter.McdCatalogSystem.Update(world, deltaMinutes);
        MarshallCarter.McdExposureSystem.Update(world, deltaMinutes);
        BrokenGod.CogIdeologySystem.Update(world, deltaMinutes);
        FleshCult.FleshCultSystem.Update(world, deltaMinutes);
        Goc.GocJointOperationSystem.Update(world, deltaMinutes);
        Awcy.AwcyNuisanceSystem.Update(world, deltaMinutes);
        // Calls that take world.Rng all share one generator, though argument order varies between
        // signatures. For a given seed, adding, removing or reordering any of these calls can
        // change the values later calls receive.
        RandomCrises.Scp079CascadeSystem.Update(world, world.Rng, deltaMinutes);
        RandomCrises.EpidemicQuarantineSystem.Update(world, deltaMinutes, world.Rng);
        RandomCrises.O5SurpriseInspectionSystem.Update(world, deltaMinutes);
        RandomCrises.DeviceAgingWaveSystem.Update(world, deltaMinutes, world.Rng);
        RandomCrises.ElevatorFailureWaveSystem.Update(world, deltaMinutes, world.Rng);
        RandomCrises.DreamMemeticOutbreakSystem.Update(world, deltaMinutes, world.Rng);
        RandomCrises.PayrollStrikeSystem.Update(world, deltaMinutes);
        RandomCrises.ConvoyAmbushCrisisSystem.Update(world, deltaMinutes, world.Rng);
        RandomCrises.FoundationBlackStarSystem.UpdateDaily(world);
        RandomCrises.SurfaceWeatherCrisisSystem.Update(world, deltaMinutes, world.Rng);
        RandomCrises.RandomSecurityAuditSystem.Update(world, deltaMinutes);
        RandomCrises.ResearchRaceCrisisSystem.Update(world, deltaMinutes, world.Rng);
        RandomCrises.RealityRiftCrisisSystem.Update(world, deltaMinutes, world.Rng);
        RandomCrises.TimeLoopCrisisSystem.Update(world, deltaMinutes);
        // Cassie's responses run after the faction and random-crisis systems above and before the
        // power, logistics and personnel systems below, all in the same tick.
        world.Cassie.ExecuteResponses(world, deltaMinutes);
        GeothermalMaintenanceSystem.Update(world, deltaMinutes);
        PowerlineAgingSystem.Update(world, deltaMinutes, world.Rng);
        EmpAftermathSystem.Update(world, deltaMinutes);
        NuclearMaintenanceSystem.Update(world, deltaMinutes);
        WarheadSiloMaintenanceSystem.Update(world, deltaMinutes);
        ChemicalSealProtocolSystem.Update(world, deltaMinutes);
        ChemicalSealVitalsSystem.Update(world, deltaMinutes);
        // Runs after both chemical seal updates of this tick and after the GOC systems earlier in
        // the sequence.
        ChemicalSealProtocolSystem.TrySuggestWhenGocBlocksNuclear(world);
        DieselReserveSystem.Update(world, deltaMinutes);
        BlackStartSystem.Update(world, deltaMinutes);
        // PowerSystem takes no elapsed time. It sits after the diesel reserve and black-start
        // updates and before the backup bus, Keter UPS, load forecast and power anomaly systems,
        // so those see its result from this same tick.
        PowerSystem.Update(world);
        BackupBusSwitchingSystem.Update(world, deltaMinutes);
        KeterUpsSystem.Update(world, deltaMinutes);
        PeakLoadForecastSystem.Update(world, deltaMinutes);
        PowerAnomalyDetectionSystem.Update(world, deltaMinutes);
        LogisticsSystem.Update(world, deltaMinutes);
        WaterCirculationSystem.Update(world, deltaMinutes);
        DClassUnrestSystem.Update(world, deltaMinutes);
        DClassRiotSystem.Update(world, deltaMinutes);
        MaterialSpoilageSystem.Update(world, deltaMinutes);
        SupplyConvoySystem.Update(world, deltaMinutes, world.Rng);
        RationLevelSystem.Update(world, deltaMinutes);
        WorkshopMaterialSystem.Update(world, deltaMinutes);
        ColdChainSystem.Update(world, deltaMinutes);
        MedicalPrioritySystem.Update(world, deltaMinutes);
        Scp914OutputSystem.Update(world, deltaMinutes, world.Rng);
        HazardousWasteSystem.Update(world, deltaMinutes);
        InventoryAuditDiscrepancySystem.Update(world, deltaMinutes, world.Rng);
        ScpResearchSystem.Update(world, deltaMinutes);
        // Month caps are ensured here, well before AccrueResearchSpend runs further down after
        // ResearchSystem.Update.
        ProjectBudgetSystem.EnsureMonthCaps(world);
        PeerSiteRatingSystem.Update(world);
        RegionalNetwork.SisterSiteInboundTransferSystem.Update(world, world.Rng);
        RegionalNetwork.RegionalMapSystem.Update(world);
        RegionalNetwork.SiteMergeSystem.Update(world);
        RegionalNetwork.SisterSitePersonnelLoanSystem.Update(world, world.Rng);
        RegionalNetwork.ExternalBreachContagionSystem.Update(world, world.Rng);
        RegionalNetwork.BackupSiteEvacuationSystem.Update(world);
        ResearchSponsorshipSystem.Update(world);
        PerformanceAppealSystem.Update(world);
        InsuranceClaimsSystem.Update(world, deltaMinutes);
        SurpriseAuditSystem.Update(world, deltaMinutes, world.Rng);
        // Projected income is recomputed on every tick just before EconomySystem.Update.
        IncomeBreakdownSystem.UpdateProjectedIncome(world);
        EconomySystem.Update(world, deltaMinutes);
        ConstructionSystem.Update(world, deltaMinutes);
        SiteExpansionSystem.Update(world, deltaMinutes);
        SectorCertificationSystem.UpdateDaily(world);
        ZoneIdentificationComplianceSystem.UpdateDaily(world);
        BioSealedCorridorSystem.UpdateDaily(world);
        ContainmentCrossContaminationSystem.UpdateDaily(world);
        AcousticDampeningSystem.UpdateDaily(world);
        SurfaceDisguiseSystem.UpdateDaily(world);
        // The deep-structure and groundwater systems each make a second call with world.Rng right
        // after their main update.
        DeepStructuralAssessmentSystem.Update(world, deltaMinutes);
        DeepStructuralAssessmentSystem.UpdateSubsidenceRisk(world, world.Rng);
        GroundwaterMonitoringSystem.UpdateDaily(world);
        GroundwaterMonitoringSystem.UpdateSeepageRisk(world, world.Rng);
        SitePollutionSystem.Update(world, deltaMinutes);
        NuclearFalloutVitalsSystem.Update(world, deltaMinutes);
        MemeticBreachEscalationSystem.Update(world, deltaMinutes);
        TemporaryIsolationZoneSystem.Update(world, deltaMinutes);
        BreachSimulationDrillSystem.Update(world, deltaMinutes);
        CorridorThrottleSystem.Update(world);
        ZoneDensityHardCapSystem.Update(world);
        // Shift rotation, the daily understaffing warning and the night mental-state drain happen
        // here, before PersonnelSystem and PersonnelVitalsSystem run in the same tick.
        ShiftScheduleSystem.Update(world, deltaMinutes);
        FamilyHousingPolicySystem.Update(world, deltaMinutes);
        RecruitmentPoolSystem.Update(world, deltaMinutes);
        ExpertConsultantSystem.Update(world, deltaMinutes);
        PersonnelFileClassificationSystem.Update(world, deltaMinutes, world.Rng);
        FendeZaReputationSystem.Update(world, deltaMinutes);
        HeadcountAuthorizationSystem.Update(world, deltaMinutes);
        CrossFloorDeploymentSystem.Update(world, deltaMinutes);
        SiteMoraleSystem.Update(world, deltaMinutes);
        ContractorLaborSystem.Update(world, deltaMinutes);
        MemeticTrainingSystem.Update(world, deltaMinutes);
        CriticalPostRedundancySystem.Update(world, deltaMinutes);
        WorkInjuryDeterminationSystem.Update(world, deltaMinutes);
        TraumaChainSystem.Update(world, deltaMinutes);
        PersonnelSystem.Update(world, deltaMinutes);
        PersonnelVitalsSystem.Update(world, deltaMinutes);
        // The SCP-specific systems follow this general behaviour update, and
        // BreachHuntCoordinationSystem sits right after the first few of them.
        ScpBehaviorSystem.Update(world, world.Rng, deltaMinutes);
        Scp409CrystallizationSystem.Update(world, deltaMinutes, world.Rng);
        Scp087DescentSystem.Update(world, deltaMinutes, world.Rng);
        Scp096WitnessChainSystem.Update(world, deltaMinutes);
        BreachHuntCoordinationSystem.Update(world);
        Scp076SarcophagusSystem.Update(world, deltaMinutes);
        Scp1981MemeticSystem.Update(world, deltaMinutes, world.Rng);
        Scp513CowbellSystem.Update(world, deltaMinutes, world.Rng);
        Scp1048BuilderBearSystem.Update(world, deltaMinutes, world.Rng);
        Scp745HeadlightsSystem.Update(world, deltaMinutes, world.Rng);
        Scp3008InfiniteRetailSystem.Update(world, deltaMinutes, world.Rng);
        Scp015PipeSpreadSystem.Update(world, deltaMinutes, world.Rng);
        Scp1171WindowSystem.Update(world, deltaMinutes, world.Rng);
        Scp205ShadowPlaySystem.Update(world, deltaMinutes, world.Rng);
        Scp650StartlingStatueSystem.Update(world, deltaMinutes, world.Rng);
        Scp3001RealitySystem.Update(world, deltaMinutes, world.Rng);
        Scp152ChronicleSystem.Update(world, deltaMinutes, world.Rng);
        Scp2700DeepVaultSystem.Update(world, deltaMinutes, world.Rng);
        Scp1812TerrainAnomalySystem.Update(world, deltaMinutes, world.Rng);
        Scp2845RitualSystem.Update(world, deltaMinutes, world.Rng);
        Scp2317NarrativeSystem.Update(world, deltaMinutes);
        Scp5000NarrativePackSystem.Update(world, deltaMinutes);
        Scp001CampaignSystem.Update(world, deltaMinutes);
        Site465OriginChapterSystem.Update(world, deltaMinutes);
        SiteNpcMailSystem.Update(world, deltaMinutes);
        ArchivistModeSystem.Update(world);
        SiteSubDesignationSystem.Update(world);
        SiteTransferContinuitySystem.Update(world);
        GocSupervisionContinuitySystem.Update(world, deltaMinutes);
        Scp055MemorySystem.Update(world, deltaMinutes);
        Scp2521TextBanSystem.Update(world, deltaMinutes);
        Scp035HostRotationSystem.Update(world, deltaMinutes, world.Rng);
        Scp178GogglesSystem.Update(world, deltaMinutes);
        Scp066SafeDistanceSystem.Update(world, deltaMinutes, world.Rng);
        Scp127CheckoutSystem.Update(world, deltaMinutes);
        Scp140ReadingSystem.Update(world, deltaMinutes, world.Rng);
        Scp1609MulchSystem.Update(world, deltaMinutes);
        Scp217ClockworkSystem.Update(world, deltaMinutes, world.Rng);
        Scp294OrderSystem.Update(world, deltaMinutes);
        Scp500AllocationSystem.UpdateMonthlyAudit(world);
        Scp3199EggScanSystem.Update(world, deltaMinutes, world.Rng);
        Scp053ProximitySystem.Update(world, deltaMinutes, world.Rng);
        Scp054PlumbingSystem.Update(world, deltaMinutes, world.Rng);
        Scp3002WalkerSystem.Update(world, deltaMinutes, world.Rng);
        Scp1425PublicationSystem.Update(world, deltaMinutes, world.Rng);
        Scp966SleepDeprivationSystem.Update(world, deltaMinutes, world.Rng);
        Scp682ExecutionLogSystem.Update(world, deltaMinutes);
        Scp939PackSystem.Update(world, deltaMinutes);
        Scp049HordeSystem.Update(world, deltaMinutes, world.Rng);
        Scp610FleshSpreadSystem.Update(world, deltaMinutes, world.Rng);
        Scp914ApprovalSystem.Update(world, deltaMinutes);
        Scp261VendingSystem.Update(world, deltaMinutes, world.Rng);
        Scp207ColaSystem.Update(world, deltaMinutes, world.Rng);
        Scp572BladeSystem.Update(world, deltaMinutes, world.Rng);
        Scp1162MirrorSystem.Update(world, deltaMinutes, world.Rng);
        Scp198DoorSystem.Update(world, deltaMinutes, world.Rng);
        Scp1875ChessMailSystem.Update(world, deltaMinutes, world.Rng);
        Scp220GasLampSystem.Update(world, deltaMinutes, world.Rng);
        Scp109CanteenSystem.Update(world, deltaMinutes, world.Rng);
        Scp102ApartmentSystem.Update(world, deltaMinutes, world.Rng);
        Scp423FredBookSystem.Update(world, deltaMinutes, world.Rng);
        Scp135MusicLightSystem.Update(world, deltaMinutes, world.Rng);
        Scp398TeaServiceSystem.Update(world, deltaMinutes, world.Rng);
        Scp001ExFactorySystem.Update(world, deltaMinutes, world.Rng);
        Scp4000NamingSystem.Update(world, deltaMinutes, world.Rng);
        Scp106CorrosionTrailSystem.Update(world, deltaMinutes, world.Rng);
        ObservationRotationSystem.Update(world, deltaMinutes);
        Cassie.CassieObservationDispatchSystem.Update(world, deltaMinutes);
        TempContainmentDegradationSystem.Update(world, deltaMinutes);
        DualAuthAccessSystem.Update(world, deltaMinutes);
        NetworkIsolationSystem.Update(world, world.Rng, deltaMinutes);
        Scp457FireSpreadSystem.Update(world, deltaMinutes, world.Rng);
        ExteriorShieldSystem.UpdateDaily(world);
        MemeticContainmentSystem.Update(world, world.Rng, deltaMinutes);
        ResearchAccidentSystem.Update(world, deltaMinutes, world.Rng);
        CollaborativeResearchSystem.Update(world, world.Rng);
        JointResearchSystem.UpdateDaily(world, world.Rng);
        // Combat, containment and research run in that order, and AccrueResearchSpend follows
        // ResearchSystem, so spend is accrued within the same tick.
        ScpCombatSystem.Update(world, deltaMinutes);
        ContainmentSystem.Update(world, world.Rng, deltaMinutes);
        ResearchSystem.Update(world, deltaMinutes);
        ProjectBudgetSystem.AccrueResearchSpend(world, deltaMinutes);
        ScpReportSystem.Update(world);
        ScpOverdueEventSystem.Update(world, world.Rng);
        DClassTestScheduleSystem.Update(world, deltaMinutes);
        DClassSurvivorAnomalySystem.Update(world, deltaMinutes);
        DClassLaborSystem.Update(world, deltaMinutes);
        // ReplenishMonthly and the monthly report follow the labour update on every tick.
        DClassLaborSystem.ReplenishMonthly(world);
        DClassMonthlyReportSystem.OnMonthlyTick(world);
        EthicsSystem.Update(world, deltaMinutes);
        EthicsAnonymousTipSystem.Update(world, deltaMinutes);
        EthicsAdvisorSystem.Update(world, deltaMinutes);
        EthicsMandatoryLeaveSystem.Update(world, deltaMinutes);
        EthicsResearchVetoSystem.Update(world, deltaMinutes);
        EthicsTrainingSystem.Update(world, deltaMinutes);
        Mtf.MtfTrainingSystem.Update(world, deltaMinutes);
        Mtf.MtfTacticalDrillSystem.Update(world, deltaMinutes);
        Mtf.MtfReconSystem.Update(world, deltaMinutes);
        MtfRadiationReconSystem.Update(world, deltaMinutes);
        Mtf.MtfMemeticCombatSystem.Update(world, deltaMinutes);
        Mtf.MtfJointExerciseSystem.Update(world, deltaMinutes);
        // Events pass through three stages in order: the built-in EventSystem, the world's event
        // registry, then the Modding.Declarative package runtime.
        EventSystem.Update(world, world.Rng, deltaMinutes);
        world.EventRegistry.Process(world, world.Rng, deltaMinutes);
        Modding.Declarative.EventPackageRuntime.Tick(world, world.Rng, deltaMinutes);
        MissionSystem.Update(world, world.Rng, deltaMinutes);
        FacilityProtocolSystem.Update(world, deltaMinutes);
        EvacuationSystem.Update(world);
        SectorFallenSystem.Update(world, deltaMinutes);
        PerimeterDefenseSystem.Update(world, deltaMinutes);
        GateSystem.Update(world, deltaMinutes);

        // From here on the calls follow every subsystem above, so SCP targets are updated and
        // Cassie observes only after all of this tick's state changes.
        EntityPositionSystem.UpdateScpTargets(world);
        world.Cassie.ObserveAndQueue(world, deltaMinutes);
        // Mod tick hooks run after all built-in systems and before the threat recalculation, so
        // the recalculated threat includes anything the hooks change.
        Modding.ModHookRegistry.InvokeTick(world, deltaMinutes);
        SiteThreatSystem.Recalculate(world);
        // The world's CustomAlertRulesEnabled flag is passed through on every tick rather than
        // checked here.
        AlertRuleEvaluator.Update(world, world.CustomAlertRulesEnabled);
        // Replay capture comes after the simulation, mod hooks, threat and alert evaluation, so
        // whatever it reads reflects the tick's final state.
        Save.ReplayRingBuffer.Tick(world);
        DailyChallengeSystem.Update(world);
        // Playtime is synced in game minutes per tick, not real seconds, so it grows with
        // TimeScale.
        Platform.SteamAchievementTracker.SyncPlaytime(world, deltaMinutes);
    }
}
