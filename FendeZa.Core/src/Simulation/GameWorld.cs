/*
 * Holds the whole mutable state of one game session: the multi-floor site, the definition
 * registries, staff, mail, time, money, missions, and one state object or keyed table per anomaly,
 * faction and crisis. Other systems read and change this state by taking the world as an argument.
 * Bootstrap fills the registries once. StartNewGame then wipes runtime fields through
 * ClearRuntimeState, applies the difficulty preset, and seeds staff, mail, the starting layout,
 * research and subsystem state in a fixed order while reporting progress. Registries, loaded mod
 * content and the cached menu view outlive a new game. Map and ZoneMap are recomputed from the
 * floor the site is currently viewing.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Containment;
using FendeZa.Core.Mtf;
using FendeZa.Core.Personnel;
using FendeZa.Core.Research;

namespace FendeZa.Core.Simulation;

/// <summary>
/// One instance carries a full session. Systems such as PowerSystem, EntityPositionSystem and
/// DifficultyModifierSystem receive it and work on its public members directly. Two kinds of member
/// live here: definition registries, which are filled once and kept, and runtime fields, which
/// ClearRuntimeState puts back to their starting values.
/// </summary>
public sealed class GameWorld
{
    /// <summary>兼容旧 UI：当前视图楼层的地图。</summary>
    public SiteMap Map => Site.GetMap(Site.ViewFloor);

    /// <summary>兼容旧 UI：当前视图楼层的区域图。</summary>
    public SiteZoneMap ZoneMap => Site.GetZoneMap(Site.ViewFloor);

    /// <summary>
    /// Owns every floor's map, zone map and placed rooms. Map and ZoneMap above read through it on
    /// each access, so changing Site.ViewFloor changes what they return. ClearRuntimeState empties
    /// it with Site.Clear before StartingSiteLayout builds the new site.
    /// </summary>
    public SiteFloorStack Site { get; } = new();

    /// <summary>
    /// Bootstrap fills the room, SCP, tech, containment-measure and SCP-behaviour registries.
    /// ClearRuntimeState clears none of the registries in this group, so their definitions carry
    /// over into every new game.
    /// </summary>
    public RoomRegistry RoomRegistry { get; } = new();
    public ScpRegistry ScpRegistry { get; } = new();
    public TechRegistry TechRegistry { get; } = new();
    public Events.EventRegistry EventRegistry { get; } = new();
    public Modding.ModAssetRegistry ModAssets { get; } = new();
    public Localization.LocaleRegistry LocaleRegistry { get; } = new();
    public ScpBehaviorRegistry ScpBehaviors { get; } = new();
    public ContainmentMeasureRegistry ContainmentMeasures { get; } = new();
    /// <summary>
    /// Guards Bootstrap so a second call returns without registering the built-in definitions
    /// twice.
    /// </summary>
    private bool _bootstrapped;
    public bool ChaosInsurgencyModActive { get; set; }
    /// <summary>
    /// Game-minute threshold compared against GameMinute. ClearRuntimeState sets it back to 0.
    /// </summary>
    public long ScpNextReportAfterMinute { get; set; }
    public List<StaffMember> Personnel { get; } = new();
    public List<Events.GameEvent> EventLog { get; } = new();
    public List<MailMessage> Mails { get; } = new();
    public List<ScpMapEntity> ScpEntities { get; } = new();
    /// <summary>
    /// The set that IsTechUnlocked reads. It is emptied on a new game and then refilled by
    /// BuiltinScpResearchNodes.GrantStarterUnlocks.
    /// </summary>
    public HashSet<string> UnlockedTechs { get; } = new();

    /// <summary>每个 SCP 的研究进度点数。</summary>
    public Dictionary<string, int> ScpResearchProgress { get; } = new();

    /// <summary>每个 SCP 已发生的研究报告档位（0=未发）。</summary>
    public Dictionary<string, int> ScpResearchReportLevel { get; } = new();

    /// <summary>
    /// Starts at zero and is reset to zero on a new game.
    /// </summary>
    public int ResearchPoints { get; set; }
    /// <summary>
    /// The starting treasury. ClearRuntimeState writes the same 500,000 back, so this initializer
    /// and that reset must be changed together.
    /// </summary>
    public decimal Balance { get; set; } = 500_000m;

    /// <summary>
    /// 历史上的周期补助字段；当前经济模型以 <see cref="Finance"/> 为准。
    /// </summary>
    public decimal WeeklyIncome { get; set; } = 8_000m;
    /// <summary>
    /// Like the weekly figure, these defaults are repeated as literals in ClearRuntimeState and
    /// must stay in step with it.
    /// </summary>
    public decimal MonthlyGrant { get; set; } = 48_000m;
    public decimal MonthlyIncome { get; set; } = 80_000m;
    public decimal MonthlyIncomePenalty { get; set; }

    /// <summary>月支出（上月结算）。</summary>
    public decimal MonthlyExpenses { get; set; }

    /// <summary>当月波动系数。</summary>
    public decimal CurrentMonthVolatility { get; set; } = 1m;

    /// <summary>HUD：当前月支出比例。</summary>
    public decimal CurrentExpenseRatio { get; set; }

    /// <summary>预测：最低支出。</summary>
    public decimal ProjectedExpenseMin { get; set; }

    /// <summary>预测：中位支出。</summary>
    public decimal ProjectedExpenseMid { get; set; }

    /// <summary>预测：最高支出。</summary>
    public decimal ProjectedExpenseMax { get; set; }

    /// <summary>预测：维护支出。</summary>
    public decimal ProjectedMaintenanceExpense { get; set; }

    /// <summary>预测：工资支出。</summary>
    public decimal ProjectedSalaryExpense { get; set; }

    /// <summary>预测：电力支出。</summary>
    public decimal ProjectedPowerExpense { get; set; }

    /// <summary>预测：风险加成。</summary>
    public decimal ProjectedRiskSurcharge { get; set; }

    /// <summary>预测：本月净存。</summary>
    public decimal ProjectedMonthlySurplus { get; set; }

    /// <summary>最近月末结算：维护支出。</summary>
    public decimal LastMaintenanceExpense { get; set; }

    /// <summary>最近月末结算：工资支出。</summary>
    public decimal LastSalaryExpense { get; set; }

    /// <summary>最近月末结算：电力支出。</summary>
    public decimal LastPowerExpense { get; set; }

    /// <summary>最近月末结算：本月净存。</summary>
    public decimal LastMonthlyNetGain { get; set; }

    /// <summary>产电覆盖值。</summary>
    public int PowerGenerated { get; set; }

    /// <summary>耗电覆盖值。</summary>
    public int PowerConsumed { get; set; }

    /// <summary>临时威胁加成。</summary>
    public int SiteThreatBonus { get; set; }

    /// <summary>
    /// Game-minute deadline compared against GameMinute. It is reset to 0 on a new game.
    /// </summary>
    public long AuditReviewUntilMinute { get; set; }
    /// <summary>
    /// Threat level starts at 1 and audit rating at 70. ClearRuntimeState restores both values.
    /// </summary>
    public int SiteThreatLevel { get; set; } = 1;
    public int SiteAuditRating { get; set; } = 70;

    /// <summary>
    /// Game time in minutes since the session began. It is the clock for every until-minute and
    /// at-minute field in this class.
    /// </summary>
    public long GameMinute { get; set; }
    /// <summary>
    /// One-based day number that uses integer division. Minute 0 up to MinutesPerDay minus one
    /// gives day 1, and minute MinutesPerDay gives day 2. That is why the day fields that use -1 as
    /// "never" can't clash with a real day.
    /// </summary>
    public int GameDay => (int)(GameMinute / GameCalendar.MinutesPerDay) + 1;
    /// <summary>
    /// Read with TimeScale by GetScaledDeltaSeconds. A new game unpauses and sets the scale back to
    /// 1.
    /// </summary>
    public bool IsPaused { get; set; }
    public float TimeScale { get; set; } = 1f;

    /// <summary>是否处于多人会话。</summary>
    public bool IsMultiplayerSession { get; set; }

    /// <summary>
    /// 游戏内模拟时间使用的缩放后 delta：Pause 为 0；否则 real * TimeScale。
    /// </summary>
    public float GetScaledDeltaSeconds(float realDeltaSeconds)
        => IsPaused ? 0f : realDeltaSeconds * TimeScale;

    /// <summary>
    /// A new game sets Outcome to Playing and LossCause to None.
    /// </summary>
    public GameOutcome Outcome { get; set; } = GameOutcome.Playing;
    public LossCause LossCause { get; set; } = LossCause.None;

    /// <summary>
    /// Null when no mission is running. ClearRuntimeState sets it back to null and resets the
    /// renewal contract and mission history alongside it.
    /// </summary>
    public ActiveMission? ActiveMission { get; set; }
    public RenewalContractState RenewalContract { get; } = new();
    public List<MissionHistoryRecord> MissionHistory { get; } = new();
    /// <summary>
    /// Settable, unlike most state objects here: a new game replaces it with a fresh instance
    /// instead of calling Reset. Any code still holding the old reference keeps the old year's
    /// data.
    /// </summary>
    public MissionKpiYearState KpiYear { get; set; } = new();
    public bool RenewalContractComplete { get; set; }
    public bool MissionDowngradeOfferPending { get; set; }
    public bool MissionNegotiationOfferPending { get; set; }
    public long MissionNegotiationDecisionUntilMinute { get; set; }
    /// <summary>
    /// Chain progress is tracked by id and step number. A pending offer becomes due once GameMinute
    /// passes PendingChainOfferAfterMinute.
    /// </summary>
    public string? ActiveMissionChainId { get; set; }
    public int ActiveMissionChainStep { get; set; }
    public List<string> CompletedMissionChainIds { get; } = new();
    public string? PendingChainOfferId { get; set; }
    public long PendingChainOfferAfterMinute { get; set; }
    public int PendingChainOfferStep { get; set; }
    public bool DClassLaborEnabled { get; set; }
    /// <summary>
    /// Squads are referenced elsewhere by Guid, as the selected dispatch, recall and
    /// coordinated-squad fields below show.
    /// </summary>
    public List<MtfSquad> MtfSquads { get; } = new();
    public Guid? SelectedDispatchSquadId { get; set; }
    public Guid? SelectedRecallSquadId { get; set; }
    public Guid? SelectedCoordinatedSquadBId { get; set; }

    /// <summary>
    /// 兼容访问器：读取时返回 <see cref="ActiveMtfDeployments"/> 的第一个元素（无则 null）；
    /// 赋值时清空列表，非 null 则替换为该单个部署。
    /// </summary>
    public ActiveMtfDeployment? ActiveMtfDeployment
    {
        // Reads only the first entry, so with several concurrent deployments this accessor shows
        // just index 0. An empty list gives null.
        get => ActiveMtfDeployments.Count > 0 ? ActiveMtfDeployments[0] : null;
        set
        {
            // Clearing first means that any assignment, including null, discards every concurrent
            // deployment. ClearRuntimeState relies on this when it assigns null to empty the list.
            ActiveMtfDeployments.Clear();
            if (value is not null)
                ActiveMtfDeployments.Add(value);
        }
    }

    /// <summary>
    /// The real store behind ActiveMtfDeployment, and it can hold more than one deployment.
    /// </summary>
    public List<ActiveMtfDeployment> ActiveMtfDeployments { get; } = new();
    /// <summary>
    /// Defaults to true and ClearRuntimeState also sets it to true. Only StartNewGame turns it to
    /// false at its very end, so a world that is never started, or is only cleared, counts as past
    /// the tutorial.
    /// </summary>
    public bool TutorialFinished { get; set; } = true;
    public int TutorialStep { get; set; }
    /// <summary>
    /// AddEvent passes every logged event to this director, so it sees the event log as it grows.
    /// </summary>
    public Cassie.CassieDirector Cassie { get; } = new();
    public Cassie.Protocol.CassieProtocolState CassieProtocol { get; } = new();
    public Cassie.CassieAutomationState CassieAutomation { get; } = new();
    public Cassie.CassieCommandHistoryState CassieCommandHistory { get; } = new();
    public Cassie.CassieBroadcastAckState CassieBroadcastAck { get; } = new();
    public Cassie.CassieDeceptionState CassieDeception { get; } = new();
    public ChaosInsurgency.CiInsurgencyState CiInsurgency { get; } = new();
    /// <summary>
    /// Reset to "zh" on every new game.
    /// </summary>
    public string CassieBroadcastLocale { get; set; } = "zh";
    public FacilityProtocolState FacilityProtocol { get; } = new();
    /// <summary>
    /// Not separate state: it reads FacilityProtocol.Inner on each access, so
    /// FacilityProtocol.Reset also resets what this property returns.
    /// </summary>
    public WarheadProtocolState WarheadProtocol => FacilityProtocol.Inner;

    /// <summary>内建弹头登记表，GameWorld 实例化时构建一次。</summary>
    public Warhead.WarheadRegistry WarheadRegistry { get; } = Warhead.WarheadRegistry.CreateBuiltin();
    /// <summary>
    /// Keyed collections built with StringComparer.Ordinal match keys exactly and are
    /// case-sensitive. The same applies to each Ordinal table further down.
    /// </summary>
    public HashSet<Guid> AnnouncedVerticalLinkGroups { get; } = new();
    public Dictionary<string, int> ScpManualRecontainCount { get; } = new();
    public HashSet<string> UnlockedContainmentMeasures { get; } = new(StringComparer.Ordinal);
    public HashSet<string> CertifiedSectorKeys { get; } = new(StringComparer.Ordinal);
    public Dictionary<string, long> ZoneDensityReviewUntilMinute { get; } = new(StringComparer.Ordinal);
    public Dictionary<string, long> SectorCertificationAuditDay { get; } = new(StringComparer.Ordinal);
    public Dictionary<string, int> MemeticLeakStreakDays { get; } = new(StringComparer.Ordinal);
    public HashSet<string> DeepStructuralAssessedKeys { get; } = new(StringComparer.Ordinal);

    /// <summary>每格污染状态。</summary>
    public Dictionary<string, PollutionCellState> PollutedCells { get; } = new(StringComparer.Ordinal);

    /// <summary>结晶化污染格状态。</summary>
    public Dictionary<string, CrystallizationCellState> CrystallizedCells { get; } = new(StringComparer.Ordinal);

    /// <summary>SCP-087 深渊走廊下坠状态。</summary>
    public Scp087DescentState Scp087Descent { get; } = new();

    /// <summary>
    /// Cleared with Clear on a new game, like the per-cell dictionaries that follow.
    /// </summary>
    public List<Scp096WitnessExposure> Scp096WitnessChain { get; } = new();

    /// <summary>SCP-076 石棺遗物状态。</summary>
    public Dictionary<string, Scp076SarcophagusState> Scp076Sarcophagus { get; } = new(StringComparer.Ordinal);

    /// <summary>SCP-1048 仿制数量。</summary>
    public Dictionary<string, int> Scp1048ReplicaCount { get; } = new(StringComparer.Ordinal);

    /// <summary>SCP-1048 待没收队列。</summary>
    public HashSet<string> Scp1048ConfiscationQueued { get; } = new(StringComparer.Ordinal);

    public Scp3008RetailState Scp3008Retail { get; } = new();

    public Dictionary<string, PipeInfestationCellState> PipeInfestationCells { get; } = new(StringComparer.Ordinal);
    public Dictionary<string, RealityWeakenedCellState> RealityWeakenedCells { get; } = new(StringComparer.Ordinal);
    public Dictionary<string, TerrainAnomalyCellState> TerrainAnomalyCells { get; } = new(StringComparer.Ordinal);
    public Scp152ForecastState Scp152Forecast { get; } = new();

    public Dictionary<string, Scp2700VaultState> Scp2700Vaults { get; } = new(StringComparer.Ordinal);

    public Dictionary<string, Scp2845RitualState> Scp2845Rituals { get; } = new(StringComparer.Ordinal);
    public CampaignFlagsState CampaignFlags { get; } = new();
    public NarrativeCampaignState NarrativeCampaign { get; } = new();
    public Scp001ExFactoryState Scp001ExFactory { get; } = new();
    public Scp4000NamingState Scp4000Naming { get; } = new();
    public RegionalNetwork.RegionalNetworkState RegionalNetwork { get; } = new();
    /// <summary>
    /// StartNewGame passes either the caller's profile or a fresh default to
    /// DifficultyModifierSystem.ApplyNewGamePreset. That call runs after ClearRuntimeState, so the
    /// preset can adjust the values just restored.
    /// </summary>
    public DifficultyProfile Difficulty { get; set; } = DifficultyProfile.CreateDefault();
    /// <summary>
    /// An unseeded Random, settable so a caller can swap in another generator. ClearRuntimeState
    /// does not replace it.
    /// </summary>
    public Random Rng { get; set; } = new Random();
    public Scp2317NarrativeState Scp2317Narrative { get; } = new();
    public Scp5000NarrativeState Scp5000Narrative { get; } = new();
    public ObservationProcedureState ObservationProcedure { get; } = new();
    public ContainmentProcedureState ContainmentProcedures { get; } = new();
    public Scp055MemoryState Scp055Memory { get; } = new();
    public Dictionary<string, Scp035HostState> Scp035Hosts { get; } = new(StringComparer.Ordinal);
    public Scp682AdaptiveState Scp682Adaptive { get; } = new();
    public Scp914ApprovalState Scp914Approval { get; } = new();
    public Scp127State Scp127 { get; } = new();
    public Scp140State Scp140 { get; } = new();
    public Scp1609State Scp1609 { get; } = new();
    public Scp217State Scp217 { get; } = new();
    public Scp261State Scp261 { get; } = new();
    public Scp207State Scp207 { get; } = new();
    public Scp572State Scp572 { get; } = new();
    public Scp1162State Scp1162 { get; } = new();
    public Scp198State Scp198 { get; } = new();
    public Scp1875State Scp1875 { get; } = new();
    public Scp220State Scp220 { get; } = new();
    public Scp221State Scp221 { get; } = new();
    public Scp109State Scp109 { get; } = new();
    public Scp102State Scp102 { get; } = new();
    public Scp423State Scp423 { get; } = new();
    public Scp135State Scp135 { get; } = new();
    public Scp398State Scp398 { get; } = new();
    public List<Scp178WearerEntry> Scp178ActiveWearers { get; } = new();
    public Scp2521TextBanState Scp2521Ban { get; } = new();
    public Dictionary<string, Scp3199EggState> Scp3199Eggs { get; } = new(StringComparer.Ordinal);
    public Dictionary<string, Scp066PlaybackState> Scp066Playback { get; } = new(StringComparer.Ordinal);
    public Dictionary<string, CorrosionTrailCellState> CorrosionTrailCells { get; } = new(StringComparer.Ordinal);
    public Dictionary<string, FireCellState> BurningCorridorCells { get; } = new(StringComparer.Ordinal);
    public Dictionary<string, GasLeakCellState> GasLeakCells { get; } = new(StringComparer.Ordinal);
    public Dictionary<string, ScentCellState> ScentCorridorCells { get; } = new(StringComparer.Ordinal);
    public Dictionary<string, FleshCellState> FleshCorridorCells { get; } = new(StringComparer.Ordinal);
    public Scp939PackState Scp939Pack { get; } = new();
    public Scp049HordeState Scp049Horde { get; } = new();
    public Scp610FleshSummaryState Scp610Flesh { get; } = new();
    public Scp053State Scp053 { get; } = new();
    public Scp054State Scp054 { get; } = new();
    public Scp3002State Scp3002 { get; } = new();
    public Scp1425State Scp1425 { get; } = new();
    public Scp966SleepState Scp966Sleep { get; } = new();
    public Scp3199HatchState Scp3199Hatch { get; } = new();
    public Dictionary<string, SleepDeprivationCellState> SleepDeprivationCells { get; } = new(StringComparer.Ordinal);
    public Dictionary<string, FallenSectorState> FallenSectors { get; } = new(StringComparer.Ordinal);
    public Dictionary<string, NuclearSectorState> NuclearDamagedSectors { get; } = new(StringComparer.Ordinal);
    /// <summary>
    /// The only per-item warhead table keyed by Guid rather than by string.
    /// </summary>
    public Dictionary<Guid, WarheadSiloMaintenanceState> WarheadSilos { get; } = new();
    public WarheadLaunchAuthState WarheadLaunchAuth { get; } = new();
    public ChemicalSealProtocolState ChemicalSeal { get; } = new();
    public Dictionary<string, ChemicalContaminationState> ChemicalContaminatedSectors { get; } = new(StringComparer.Ordinal);
    public RadiationReconState RadiationRecon { get; } = new();
    public HashSet<string> RadiationReconContactSectors { get; } = new(StringComparer.Ordinal);
    public PerimeterDefenseState PerimeterDefense { get; } = new();
    public SiteWideFaceCoverOrderState SiteWideFaceCoverOrder { get; } = new();
    /// <summary>
    /// Maps a string key to a squad Guid. It is emptied on a new game.
    /// </summary>
    public Dictionary<string, Guid> BreachHuntAssignments { get; } = new(StringComparer.Ordinal);
    /// <summary>
    /// A multiplier where 1 means no bonus, and it is reset to 1. LastMultiBreachCoordMinute uses
    /// -1 for "never", because 0 is a real minute.
    /// </summary>
    public float HuntCoordinationSpeedBonus { get; set; } = 1f;
    public long LastMultiBreachCoordMinute { get; set; } = -1;
    public Dictionary<string, BreachIncidentRecord> ActiveBreachIncidents { get; } = new(StringComparer.Ordinal);
    public bool O57SalvoVetoUsed { get; set; }
    public int AbstractCivilianCasualties { get; set; }
    public float GocAttentionLevel { get; set; }
    public float GlobalAnomalyIndex { get; set; }
    public bool Stage5CivilianBaselineApplied { get; set; }
    public Goc.GocObserverState GocObserver { get; } = new();
    public Goc.SatelliteScanState SatelliteScan { get; } = new();
    public Goc.GocStrikeCountdownState GocStrikeCountdown { get; } = new();
    public Goc.UnAnomalyContactState UnAnomalyContact { get; } = new();
    public Goc.GocDiplomaticRansomState GocDiplomaticRansom { get; } = new();
    public Goc.GocInformationSharingState GocInformationSharing { get; } = new();
    public HeadquartersAuditState HeadquartersAudit { get; } = new();
    public SerpentsHand.SerpentsHandState SerpentsHand { get; } = new();
    public MarshallCarter.MarshallCarterState MarshallCarter { get; } = new();
    public BrokenGod.BrokenGodState BrokenGod { get; } = new();
    public FleshCult.FleshCultState FleshCult { get; } = new();
    public Goc.GocJointOperationState GocJointOperation { get; } = new();
    public FendeZa.Core.Awcy.AwcyState Awcy { get; } = new();
    public RandomCrises.Scp079CascadeState Scp079Cascade { get; } = new();
    public RandomCrises.EpidemicQuarantineState EpidemicQuarantine { get; } = new();
    public RandomCrises.O5SurpriseInspectionState O5SurpriseInspection { get; } = new();
    public RandomCrises.DeviceAgingWaveState DeviceAgingWave { get; } = new();
    public RandomCrises.ElevatorFailureWaveState ElevatorFailureWave { get; } = new();
    public RandomCrises.DreamMemeticOutbreakState DreamMemeticOutbreak { get; } = new();
    public RandomCrises.PayrollStrikeState PayrollStrike { get; } = new();
    public RandomCrises.ConvoyAmbushCrisisState ConvoyAmbushCrisis { get; } = new();
    public RandomCrises.FoundationBlackStarState FoundationBlackStar { get; } = new();
    public RandomCrises.SurfaceWeatherState SurfaceWeather { get; } = new();
    public RandomCrises.RandomSecurityAuditState RandomSecurityAudit { get; } = new();
    public RandomCrises.ResearchRaceState ResearchRace { get; } = new();
    public RandomCrises.RealityRiftState RealityRift { get; } = new();
    public RandomCrises.TimeLoopCrisisState TimeLoopCrisis { get; } = new();
    /// <summary>
    /// -1 marks "no crisis yet", because GameDay starts at 1. The other day fields set to -1 below
    /// follow the same rule.
    /// </summary>
    public int RandomCrisisLastTriggerDay { get; set; } = -1;
    public List<IsolationZoneState> ActiveIsolationZones { get; } = new();
    public BreachDrillState BreachDrill { get; } = new();
    public JointExerciseState JointExercise { get; } = new();
    public bool MtfInsigniaIntroMailSent { get; set; }
    public PowerNetworkState PowerNetwork { get; } = new();
    /// <summary>
    /// Automatic rotation is on by default. LastShiftRotationDay is reset to 0 rather than -1.
    /// </summary>
    public bool AutoShiftRotation { get; set; } = true;
    public int LastShiftRotationDay { get; set; }
    /// <summary>
    /// Base staff cap of 10. Contract grants are counted separately in
    /// HeadcountGrantsFromContracts, and both are restored on a new game.
    /// </summary>
    public int AuthorizedStaffCap { get; set; } = 10;
    public int HeadcountGrantsFromContracts { get; set; }
    public float SiteMorale { get; set; } = 75f;
    public int LastHeadcountPenaltyDay { get; set; } = -1;
    public int LastMoraleRumorDay { get; set; } = -1;
    public List<EthicsCase> EthicsCases { get; } = new();
    public int EthicsCensureLevel { get; set; }
    public long EthicsInvestigationUntilMinute { get; set; }
    /// <summary>
    /// Starts at 12 and is set back to 12 on a new game, together with the approval and hearing
    /// fields that follow.
    /// </summary>
    public int EthicsApprovedDClassCap { get; set; } = 12;
    public bool DClassEthicsApproved { get; set; }
    public bool DClassApprovalPending { get; set; }
    public int EthicsDClassCapHearingTier { get; set; }
    public long DClassReplenishFrozenUntilMinute { get; set; }
    public int LastEthicsDisciplineMailDay { get; set; } = -1;
    public int EthicsPublicDisciplineCount { get; set; }
    public EthicsCommitteeFactionBias EthicsCommitteeFactionBias { get; set; }
    public long EthicsCommitteeBiasUntilMinute { get; set; }
    public bool EthicsSchismResolved { get; set; }
    public int EthicsResearchSupervisionTechHash { get; set; }
    /// <summary>
    /// Starting stock of 50 supplies, 50 water and 80 rations, repeated as literals in
    /// ClearRuntimeState.
    /// </summary>
    public int Supplies { get; set; } = 50;
    public int CleanWater { get; set; } = 50;
    public int FoodRations { get; set; } = 80;
    public HrDeepWorldState HrDeep { get; } = new();
    public DClassTestProtocolState DClassTest { get; } = new();
    public LogisticsState Logistics { get; } = new();
    /// <summary>
    /// The summary on WeeklyIncome names this object as the current economy model. Finance.Reset
    /// runs on each new game.
    /// </summary>
    public FinanceState Finance { get; } = new();
    public List<AlertRuleDefinition> AlertRules { get; } = new();
    public bool CustomAlertRulesEnabled { get; set; } = true;
    public int LastThreatRadarBroadcastDay { get; set; } = -1;
    public int LastFinanceWaterfallBroadcastDay { get; set; } = -1;
    public int LastMapBookmarkBroadcastDay { get; set; } = -1;
    /// <summary>
    /// Emptied on a new game, like the alert rules and the broadcast-day markers above it.
    /// </summary>
    public List<MonthlySettlementRecord> SettlementHistory { get; } = new();
    public Guid? PendingAlertRuleId { get; set; }
    public ScpTransferOperation? ActiveScpTransfer { get; set; }
    public ActiveRecontainmentOperation? ActiveRecontainment { get; set; }
    public ActiveObjectRecoveryOperation? ActiveObjectRecovery { get; set; }
    public float SatelliteAttention { get; set; }
    public long LastSatelliteDecayMinute { get; set; }
    /// <summary>
    /// ClearRuntimeState leaves the save path and label untouched.
    /// </summary>
    public string? ActiveSavePath { get; set; }
    public string? LastSaveLabel { get; set; }
    public int DailyChallengeBreachCount { get; set; }
    public List<BreachIncidentRecord> BreachIncidentArchive { get; } = new();
    public Dictionary<string, ScpRecontainAdaptiveState> ScpRecontainAdaptive { get; } = new(StringComparer.Ordinal);
    public MemeticBreachEscalationState MemeticBreach { get; } = new();
    public float CiInfiltrationPressure { get; set; }
    public bool DeepStructuralAssessmentInProgress { get; set; }
    public long DeepStructuralAssessmentCompleteAtMinute { get; set; }
    public long ZoneComplianceLastAuditDay { get; set; }
    public bool ZoneComplianceViolationActive { get; set; }

    public int MiddleExpansionLevel { get; set; }
    public int MiddleExpansionWorkDone { get; set; }
    public int MiddleExpansionWorkRequired { get; set; }

    /// <summary>
    /// Lazy projection over Site.AllRooms that drops the floor. Each enumeration walks every floor
    /// again, so callers that scan it repeatedly pay that cost each time.
    /// </summary>
    public IEnumerable<PlacedStructure> GetAllRooms() => Site.AllRooms().Select(p => p.Structure);

    /// <summary>各楼层的房间及其所在楼层。</summary>
    public IEnumerable<(PlacedStructure Room, SiteFloor Floor)> GetAllRoomsWithFloor() => Site.AllRooms();

    /// <summary>
    /// Both lookups go straight to Site for an explicit floor, unlike Map and ZoneMap, which follow
    /// ViewFloor.
    /// </summary>
    public SiteMap GetMapForFloor(SiteFloor floor) => Site.GetMap(floor);

    public SiteZoneMap GetZoneMapForFloor(SiteFloor floor) => Site.GetZoneMap(floor);

    /// <summary>按实例 ID 在各楼层查找建筑。</summary>
    public PlacedStructure? FindStructure(Guid instanceId) => Site.GetStructureById(instanceId);

    /// <summary>某实例所在楼层。</summary>
    public SiteFloor GetStructureFloor(Guid instanceId) => Site.GetStructureFloor(instanceId);

    /// <summary>
    /// A null or empty id counts as unlocked, so a definition with no prerequisite tech passes. For
    /// example, IsTechUnlocked("") is true even on a fresh game.
    /// </summary>
    public bool IsTechUnlocked(string techId) =>
        string.IsNullOrEmpty(techId) || UnlockedTechs.Contains(techId);

    /// <summary>
    /// A linear search of the ReportedScpIds list, using ordinal string equality.
    /// </summary>
    public bool IsScpReported(string scpId) => ReportedScpIds.Contains(scpId);

    /// <summary>
    /// Scans every room on every floor and returns true as soon as one has this SCP assigned, so it
    /// costs time in proportion to the room count.
    /// </summary>
    public bool IsScpContained(string scpId) =>
        GetAllRooms().Any(r => r.AssignedScpId == scpId);

    /// <summary>The menus' view of this world, for GameMenuFilter.</summary>
    public GameMenu GameMenu => _gameMenu ??= new(this);
    /// <summary>
    /// Created on first access to GameMenu and then reused for the life of the world.
    /// ClearRuntimeState does not drop it.
    /// </summary>
    private GameMenu? _gameMenu;

    /// <summary>注册内建定义；仅首次调用生效。</summary>
    public void Bootstrap()
    {
        // Once the flag is set, later calls do nothing, so StartNewGame can be repeated without
        // re-registering definitions.
        if (_bootstrapped)
            return;

        // All room definitions, ordinary, SCP, surface and warhead, are registered into the single
        // RoomRegistry.
        BuiltinDefinitions.RegisterAll(RoomRegistry);
        BuiltinScpRoomDefinitions.RegisterAll(RoomRegistry);
        BuiltinSurfaceRoomDefinitions.RegisterAll(RoomRegistry);
        BuiltinWarheadRoomDefinitions.RegisterAll(RoomRegistry);
        // The SCP registry must be filled before the tech step, because
        // TechRegistry.RegisterBuiltin receives ScpRegistry as an input.
        Containment.ScpRegistry.RegisterBuiltin(ScpRegistry);
        BuiltinContainmentMeasures.RegisterAll(ContainmentMeasures);
        BuiltinScpBehaviors.RegisterAll(ScpBehaviors);
        Research.TechRegistry.RegisterBuiltin(TechRegistry, ScpRegistry);
        // Set only after every registration returns. If one throws, the flag stays false and the
        // next call starts again from the first step.
        _bootstrapped = true;
    }

    /// <summary>
    /// Does not call Bootstrap, so the registries must already be filled; Initialize does both. The
    /// progress callback receives a message and a fraction that rises from 0.08 to 1.
    /// </summary>
    public void StartNewGame(Save.SessionLoadProgress? progress = null, bool scp001Campaign = false,
        DifficultyProfile? difficulty = null)
    {
        // With a null progress callback, ?.Invoke makes every report a no-op.
        void Report(string message, float value) => progress?.Invoke(message, value);

        Report("正在初始化站点…", 0.08f);
        // Wipes the previous session first, so the preset and seeding below write onto default
        // values instead of stale ones.
        ClearRuntimeState();
        DifficultyModifierSystem.ApplyNewGamePreset(this,
            difficulty ?? DifficultyProfile.CreateDefault());
        // Set here on every start, after the clear and the preset. SeedMails, which builds the
        // welcome body from this world, runs after it.
        CampaignFlags.Scp001GateGuardianEnabled = scp001Campaign;
        Report("正在创建人员…", 0.22f);
        SeedPersonnel();
        Report("正在初始化邮件…", 0.34f);
        SeedMails();
        Report("正在创建默认设施…", 0.52f);
        // Builds the starting rooms. The scp-999 sync below and the position setup later both
        // depend on these rooms already existing.
        StartingSiteLayout.Apply(this);
        Report("正在解锁初始科研…", 0.68f);
        BuiltinScpResearchNodes.GrantStarterUnlocks(UnlockedTechs);
        // Measures unlocked by scp-999 research must be in the set before they are synced onto
        // that SCP's rooms.
        ContainmentMeasureHelper.UnlockMeasuresFromResearch(this, "scp-999");
        Report("正在初始化 SCP 系统…", 0.80f);
        ScpReportSystem.InitializeNewGame(this);
        // Runs after the layout and the measure unlock, so any starting room already assigned
        // scp-999 gets its measures applied.
        foreach (var heart in GetAllRooms().Where(r => r.AssignedScpId == "scp-999"))
            ContainmentMeasureHelper.SyncMeasuresOnAssign(this, heart, "scp-999");
        Report("正在部署人员…", 0.92f);
        // Runs after personnel and layout are both in place, so positions can be given to the
        // seeded staff within the new rooms.
        EntityPositionSystem.InitializePositions(this);
        HeadcountAuthorizationSystem.InitializeForNewGame(this);
        RecruitmentPoolSystem.RefreshPool(this);
        // Power is computed once before the diesel reserve and sector certification are
        // initialized, so those later steps run on a world whose power state has been updated.
        PowerSystem.Update(this);
        PowerNetwork.InitializeDieselReserve(this);
        SectorCertificationSystem.InitializeForNewGame(this);
        Site465OriginChapterSystem.InitializeLegacyRooms(this);
        // Turned off only here, after all seeding, so the new session starts at tutorial step 0.
        TutorialFinished = false;
        TutorialStep = 0;
        Report("正在进入游戏…", 1f);
    }

    /// <summary>
    /// Bootstrap returns at once after its first call, so calling Initialize repeatedly just starts
    /// a fresh game each time.
    /// </summary>
    public void Initialize()
    {
        Bootstrap();
        StartNewGame();
    }

    /// <summary>
    /// Puts every runtime field back to the value its initializer gives. It also resets static
    /// systems such as GateSystem, EventSystem and CassiePermissionSystem, whose state would
    /// otherwise carry over within the process. Registries are not cleared. Any new runtime member
    /// needs a matching line here.
    /// </summary>
    private void ClearRuntimeState()
    {
        Site.Clear();
        FacilityProtocol.Reset();
        AnnouncedVerticalLinkGroups.Clear();
        Personnel.Clear();
        EventLog.Clear();
        Mails.Clear();
        ScpEntities.Clear();
        UnlockedTechs.Clear();
        ScpResearchProgress.Clear();
        ScpResearchReportLevel.Clear();
        SaveModSnapshot.Clear();
        ModScriptFlags.Clear();
        BehaviorGraphStates.Clear();
        EventPackageStates.Clear();
        EventScriptCooldownUntil.Clear();
        EventScriptLastDay.Clear();
        PendingScpIds.Clear();
        ReportedScpIds.Clear();
        ScpReportedAtMinute.Clear();
        ScpOverdueEscalation.Clear();
        GocLockedScpIds.Clear();
        ScpNextReportAfterMinute = 0;
        // The loaded mods' content (events, packages, assets, SCP behaviours, hooks, the loaded
        // mod list) stays: mods are loaded into the process once, before the new game starts.
        ActiveResearchProgress.Clear();
        ResearchPoints = 0;
        EthicsApprovedResearchIds.Clear();
        RecoveredBreachSamples.Clear();
        ResearchAccidentCooldownUntil.Clear();
        FailedSampleLibrary.Clear();
        ScpReverseBreachRateMultiplier.Clear();
        ResearchEthicsDeniedUntil.Clear();
        // These literals repeat the property initializers. If they drift apart, a fresh world and
        // a restarted world begin with different money.
        Balance = 500_000m;
        WeeklyIncome = 8_000m;
        MonthlyGrant = 48_000m;
        MonthlyIncome = 80_000m;
        MonthlyIncomePenalty = 0m;
        MonthlyExpenses = 0m;
        CurrentMonthVolatility = 1m;
        CurrentExpenseRatio = 0m;
        ProjectedExpenseMin = 0m;
        ProjectedExpenseMid = 0m;
        ProjectedExpenseMax = 0m;
        ProjectedMaintenanceExpense = 0m;
        ProjectedSalaryExpense = 0m;
        ProjectedPowerExpense = 0m;
        ProjectedMonthlySurplus = 0m;
        LastMaintenanceExpense = 0m;
        LastSalaryExpense = 0m;
        LastPowerExpense = 0m;
        LastMonthlyNetGain = 0m;
        PowerGenerated = 0;
        PowerConsumed = 0;
        SiteThreatLevel = 1;
        SiteThreatBonus = 0;
        SiteAuditRating = 70;
        AuditReviewUntilMinute = 0;
        EthicsCases.Clear();
        EthicsCensureLevel = 0;
        EthicsInvestigationUntilMinute = 0;
        DClassEthicsApproved = false;
        DClassApprovalPending = false;
        EthicsApprovedDClassCap = 12;
        EthicsDClassCapHearingTier = 0;
        DClassReplenishFrozenUntilMinute = 0;
        LastEthicsDisciplineMailDay = -1;
        EthicsPublicDisciplineCount = 0;
        EthicsCommitteeFactionBias = default;
        EthicsCommitteeBiasUntilMinute = 0;
        EthicsSchismResolved = false;
        EthicsResearchSupervisionTechHash = 0;
        Supplies = 50;
        CleanWater = 50;
        FoodRations = 80;
        Logistics.Reset();
        Finance.Reset();
        ProjectedRiskSurcharge = 0m;
        GameMinute = 0;
        IsPaused = false;
        TimeScale = 1f;
        Outcome = GameOutcome.Playing;
        LossCause = LossCause.None;
        ActiveMission = null;
        RenewalContract.Reset();
        RenewalContractComplete = false;
        MissionDowngradeOfferPending = false;
        MissionNegotiationOfferPending = false;
        MissionNegotiationDecisionUntilMinute = 0;
        MissionHistory.Clear();
        // A new instance replaces the KPI year state instead of resetting it in place.
        KpiYear = new MissionKpiYearState();
        ActiveMissionChainId = null;
        ActiveMissionChainStep = 0;
        CompletedMissionChainIds.Clear();
        PendingChainOfferId = null;
        PendingChainOfferAfterMinute = 0;
        PendingChainOfferStep = 0;
        DClassLaborEnabled = false;
        MtfSquads.Clear();
        SelectedDispatchSquadId = null;
        SelectedRecallSquadId = null;
        // Goes through the property setter, which empties ActiveMtfDeployments.
        ActiveMtfDeployment = null;
        Cassie.Reset();
        // Static systems are reset here, not on the world, because their state lives outside this
        // instance.
        GateSystem.Reset();
        GateDoorSystem.Reset();
        CheckpointDoorSystem.Reset();
        MissionSystem.Reset();
        EventSystem.Reset();
        EthicsSystem.Reset();
        WorkInjuryDeterminationSystem.Reset();
        CriticalPostRedundancySystem.Reset();
        TutorialFinished = true;
        TutorialStep = 0;
        ActiveScpTransfer = null;
        ActiveRecontainment = null;
        ActiveObjectRecovery = null;
        ActiveObjectRecovery = null;
        ScpManualRecontainCount.Clear();
        UnlockedContainmentMeasures.Clear();
        CertifiedSectorKeys.Clear();
        ZoneDensityReviewUntilMinute.Clear();
        SectorCertificationAuditDay.Clear();
        MemeticLeakStreakDays.Clear();
        SatelliteAttention = 0f;
        LastSatelliteDecayMinute = 0;
        DeepStructuralAssessedKeys.Clear();
        PollutedCells.Clear();
        CrystallizedCells.Clear();
        // SCP-087 descent state is reset field by field, not with a Reset call, so any field later
        // added to that type must also be listed here.
        Scp087Descent.Active = false;
        Scp087Descent.SourceRoomId = Guid.Empty;
        Scp087Descent.DepthMeters = 0;
        Scp087Descent.RescueDeadlineMinute = 0;
        Scp087Descent.TrappedPersonIds.Clear();
        Scp087Descent.KnockingActive = false;
        Scp087Descent.LastKnockMinute = 0;
        Scp087Descent.CompletedDescents = 0;
        Scp087Descent.Encountered0871 = false;
        Scp096WitnessChain.Clear();
        DeepStructuralAssessmentCompleteAtMinute = 0;
        DeepStructuralAssessmentInProgress = false;
        ZoneComplianceLastAuditDay = 0;
        ZoneComplianceViolationActive = false;
        PowerNetwork.Reset();
        CorridorThrottleSystem.Reset();
        AutoShiftRotation = true;
        LastShiftRotationDay = 0;
        AuthorizedStaffCap = 10;
        HeadcountGrantsFromContracts = 0;
        SiteMorale = 75f;
        LastHeadcountPenaltyDay = -1;
        LastMoraleRumorDay = -1;
        HrDeep.Reset();
        DClassTest.Reset();
        RealityWeakenedCells.Clear();
        TerrainAnomalyCells.Clear();
        // The SCP-152 forecast is reset field by field as well. -1 marks that no forecast day has
        // run yet.
        Scp152Forecast.LastForecastDay = -1;
        Scp152Forecast.Entries.Clear();
        Scp152Forecast.TimeLoopHintTriggered = false;
        Scp2700Vaults.Clear();
        Scp2845Rituals.Clear();
        // Only the SCP-001 mail fields of CampaignFlags are reset here. StartNewGame then sets
        // Scp001GateGuardianEnabled for the new game.
        CampaignFlags.Scp001MailStage = 0;
        CampaignFlags.Scp001LastMailDay = -1;
        NarrativeCampaign.Reset();
        RegionalNetwork.Reset();
        // The SCP-2317 and SCP-5000 narratives are reset field by field, with -1 as the "no day
        // yet" marker.
        Scp2317Narrative.MailStage = 0;
        Scp2317Narrative.LastMailDay = -1;
        Scp5000Narrative.Active = false;
        Scp5000Narrative.PartIndex = 0;
        Scp5000Narrative.NextPartDay = -1;
        Scp5000Narrative.ChoiceResolved = false;
        ObservationProcedure.Reset();
        CassieProtocol.Reset();
        CassieCommandHistory.Reset();
        CassieBroadcastAck.Reset();
        CassieDeception.Reset();
        CiInfiltrationPressure = 0f;
        CiInsurgency.Reset();
        CassieBroadcastLocale = "zh";
        // A static permission system, written with its full namespace, reset in the same pass as
        // the CASSIE state objects above.
        FendeZa.Core.Cassie.CassiePermissionSystem.Reset();
        CassieNodeRedundancySystem.Reset();
        ContainmentProcedures.Reset();
        Scp055Memory.Reset();
        Scp035Hosts.Clear();
        Scp682Adaptive.Reset();
        Scp914Approval.Reset();
        Scp127.Reset();
        Scp140.Reset();
        Scp1609.Reset();
        Scp217.Reset();
        Scp261.Reset();
        Scp207.Reset();
        Scp572.Reset();
        Scp1162.Reset();
        Scp198.Reset();
        Scp1875.Reset();
        Scp220.Reset();
        Scp221.Reset();
        Scp109.Reset();
        Scp102.Reset();
        Scp423.Reset();
        Scp135.Reset();
        Scp398.Reset();
        Scp178ActiveWearers.Clear();
        Scp2521Ban.Reset();
        Scp3199Eggs.Clear();
        Scp066Playback.Clear();
        CorrosionTrailCells.Clear();
        BurningCorridorCells.Clear();
        GasLeakCells.Clear();
        ScentCorridorCells.Clear();
        FleshCorridorCells.Clear();
        Scp939Pack.Reset();
        Scp049Horde.Reset();
        Scp610Flesh.Reset();
        Scp053.Reset();
        Scp054.Reset();
        Scp3002.Reset();
        Scp1425.Reset();
        Scp966Sleep.Reset();
        Scp3199Hatch.Reset();
        Scp001ExFactory.Reset();
        Scp4000Naming.Reset();
        SleepDeprivationCells.Clear();
        FallenSectors.Clear();
        NuclearDamagedSectors.Clear();
        WarheadSilos.Clear();
        WarheadLaunchAuth.Reset();
        O57SalvoVetoUsed = false;
        ChemicalSeal.Reset();
        ChemicalContaminatedSectors.Clear();
        RadiationRecon.Reset();
        RadiationReconContactSectors.Clear();
        PerimeterDefense.Reset();
        SiteWideFaceCoverOrder.Reset();
        BreachHuntAssignments.Clear();
        HuntCoordinationSpeedBonus = 1f;
        LastMultiBreachCoordMinute = -1;
        ActiveBreachIncidents.Clear();
        BreachIncidentArchive.Clear();
        AlertRules.Clear();
        PendingAlertRuleId = null;
        LastThreatRadarBroadcastDay = -1;
        LastFinanceWaterfallBroadcastDay = -1;
        LastMapBookmarkBroadcastDay = -1;
        SettlementHistory.Clear();
        ScpRecontainAdaptive.Clear();
        MemeticBreach.Reset();
        AbstractCivilianCasualties = 0;
        GocAttentionLevel = 0;
        GlobalAnomalyIndex = 0;
        GocObserver.Reset();
        SatelliteScan.Reset();
        GocStrikeCountdown.Reset();
        UnAnomalyContact.Reset();
        GocDiplomaticRansom.Reset();
        GocInformationSharing.Reset();
        HeadquartersAudit.Reset();
        SerpentsHand.Reset();
        MarshallCarter.Reset();
        BrokenGod.Reset();
        FleshCult.Reset();
        GocJointOperation.Reset();
        Awcy.Reset();
        Scp079Cascade.Reset();
        EpidemicQuarantine.Reset();
        O5SurpriseInspection.Reset();
    DeviceAgingWave.Reset();
        ElevatorFailureWave.Reset();
        DreamMemeticOutbreak.Reset();
        PayrollStrike.Reset();
        ConvoyAmbushCrisis.Reset();
        FoundationBlackStar.Reset();
        SurfaceWeather.Reset();
        RandomSecurityAudit.Reset();
        ResearchRace.Reset();
        RealityRift.Reset();
        TimeLoopCrisis.Reset();
        RandomCrisisLastTriggerDay = -1;
        Stage5CivilianBaselineApplied = false;
        ActiveIsolationZones.Clear();
        BreachDrill.Reset();
        JointExercise.Reset();
        MtfInsigniaIntroMailSent = false;
        ResearchAccidentSystem.Reset();
        // The final step, run on an already cleared world. It initializes SCP-178 goggles state
        // rather than only clearing it.
        Scp178GogglesSystem.InitializeNewGame(this);
    }

    /// <summary>
    /// Seeds nine fixed members: six salaried staff across scientist, security, engineer and medic
    /// roles, and three D-class with salary 0.
    /// </summary>
    private void SeedPersonnel()
    {
        foreach (var p in new[]
                 {
                     MakePersonnel("张博士", PersonnelType.Scientist, 8_000),
                     MakePersonnel("李研究员", PersonnelType.Scientist, 7_500),
                     MakePersonnel("王安保", PersonnelType.Security, 6_000),
                     MakePersonnel("赵警卫", PersonnelType.Security, 5_500),
                     MakePersonnel("陈工程师", PersonnelType.Engineer, 7_000),
                     MakePersonnel("刘医护", PersonnelType.Medic, 6_500),
                     MakePersonnel("D-8943", PersonnelType.DClass, 0),
                     MakePersonnel("D-1204", PersonnelType.DClass, 0),
                     MakePersonnel("D-3371", PersonnelType.DClass, 0)
                 })
        {
            // Only non-D-class members roll a specialization, so the three D-class stay without
            // one.
            if (p.Type != PersonnelType.DClass)
                StaffSpecializationSystem.RollOnHire(p, this);
            // GameMinute is 0 here because ClearRuntimeState ran first, so every seeded member is
            // stamped as hired at minute 0.
            p.HiredAtMinute = GameMinute;
            // Records whatever Floor the new member holds as its native floor.
            // EntityPositionSystem places staff later, in StartNewGame.
            p.NativeFloor = p.Floor;
            Personnel.Add(p);
        }
    }

    /// <summary>
    /// Sets only name, type and salary. Every other StaffMember member keeps its own default.
    /// </summary>
    private static StaffMember MakePersonnel(string name, PersonnelType type, int salary) =>
        new() { Name = name, Type = type, Salary = salary };

    /// <summary>
    /// Adds a single unread welcome mail with the fixed id "mail.welcome", stamped at minute 0. Its
    /// body comes from Scp001CampaignSystem, so it depends on the campaign flag set earlier.
    /// </summary>
    private void SeedMails()
    {
        Mails.Add(new MailMessage
        {
            Id = "mail.welcome",
            Sender = "O5 议会",
            Subject = "欢迎就任站点主管",
            Body = Scp001CampaignSystem.GetWelcomeMailBody(this),
            GameMinute = 0,
            IsRead = false
        });
    }

    /// <summary>
    /// The newest event always sits at index 0. Once the log is full, the oldest entry at the end
    /// is dropped, so the log holds at most 100 events. Callers that give no severity log at Info.
    /// </summary>
    public void AddEvent(string title, string message, Events.GameEventSeverity severity = Events.GameEventSeverity.Info,
        Events.GameEventCategory category = Events.GameEventCategory.Unknown)
    {
        // category 随事件一并交给 CASSIE；老调用点默认 Unknown。
        EventLog.Insert(0, new Events.GameEvent
        {
            Title = title,
            Message = message,
            Severity = severity,
            Category = category,
            GameMinute = GameMinute
        });

        // The check runs after the insert, so the count reaches 101 at most before the last entry
        // is removed.
        if (EventLog.Count > 100)
            EventLog.RemoveAt(EventLog.Count - 1);
        // CASSIE is notified only after trimming, and it receives the new event, which is still at
        // index 0.
        Cassie.OnGameEvent(this, EventLog[0]);
    }

    /// <summary>已加载模组 ID。</summary>
    public HashSet<string> LoadedModIds { get; } = new(StringComparer.Ordinal);
    /// <summary>
    /// Loaded snapshots survive a new game, whereas SaveModSnapshot is emptied by
    /// ClearRuntimeState.
    /// </summary>
    public List<Modding.ModSaveEntry> LoadedModSnapshots { get; } = new();
    public List<Modding.ModSaveEntry> SaveModSnapshot { get; } = new();

        /// <summary>
        /// Pending and reported SCP ids are plain lists, emptied on a new game and then set up
        /// again by ScpReportSystem.InitializeNewGame.
        /// </summary>
        public List<string> PendingScpIds { get; } = new();
    public List<string> ReportedScpIds { get; } = new();
    /// <summary>
    /// These dictionaries use the default string comparer. For strings it is also ordinal, so they
    /// match keys exactly as the Ordinal tables do.
    /// </summary>
    public Dictionary<string, long> ScpReportedAtMinute { get; } = new();
    public Dictionary<string, int> ScpOverdueEscalation { get; } = new();
    public HashSet<string> GocLockedScpIds { get; } = new();
    /// <summary>
    /// Research progress is cleared on a new game, together with ResearchPoints and the
    /// research-ethics tables below.
    /// </summary>
    public Dictionary<string, int> ActiveResearchProgress { get; } = new();
    public HashSet<string> EthicsApprovedResearchIds { get; } = new(StringComparer.Ordinal);
    public HashSet<string> RecoveredBreachSamples { get; } = new(StringComparer.Ordinal);
    /// <summary>
    /// Per-key cooldowns and denials hold the game minute until which they last. They are emptied
    /// on a new game.
    /// </summary>
    public Dictionary<string, long> ResearchAccidentCooldownUntil { get; } = new(StringComparer.Ordinal);
    public Dictionary<string, int> FailedSampleLibrary { get; } = new(StringComparer.Ordinal);
    /// <summary>
    /// A float multiplier per key, emptied on a new game.
    /// </summary>
    public Dictionary<string, float> ScpReverseBreachRateMultiplier { get; } = new(StringComparer.Ordinal);
    public Dictionary<string, long> ResearchEthicsDeniedUntil { get; } = new(StringComparer.Ordinal);
    public Dictionary<string, bool> ModScriptFlags { get; } = new(StringComparer.Ordinal);
    public Dictionary<string, Modding.Declarative.BehaviorGraphInstanceState> BehaviorGraphStates { get; } = new(StringComparer.Ordinal);
    /// <summary>
    /// The package registry is kept across games, while the per-package instance states below are
    /// cleared.
    /// </summary>
    public Modding.Declarative.EventPackageRegistry EventPackageRegistry { get; } = new();
    public Dictionary<string, Modding.Declarative.EventPackageInstanceState> EventPackageStates { get; } = new(StringComparer.Ordinal);
    /// <summary>
    /// Per-key script cooldowns in game minutes and last-run days, both emptied by
    /// ClearRuntimeState.
    /// </summary>
    public Dictionary<string, long> EventScriptCooldownUntil { get; } = new(StringComparer.Ordinal);
    public Dictionary<string, int> EventScriptLastDay { get; } = new(StringComparer.Ordinal);
}
