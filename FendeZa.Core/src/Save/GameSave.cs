/*
 * Holds the simulation's saved world state as a flat set of mutable properties with no behaviour
 * of its own: other code copies world state into an instance and reads it back later. Every list
 * and dictionary property starts empty, so a freshly constructed save can be enumerated without
 * null checks. Optional subsystem blocks are nullable references that stay null until something
 * assigns them. Scalar defaults describe a starting world, and many day or minute markers start at
 * -1 so that a value never set stays distinct from day 0 or minute 0.
 */
using FendeZa.Core.Modding;
using FendeZa.Core.Modding.Declarative;
using FendeZa.Core.Save;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Save;

/// <summary>
/// 可序列化的世界状态（研究、结构、人员、邮件等）。
/// </summary>
public sealed class GameSave
{
    /// <summary>
    /// Nullable, so a new save carries no difficulty profile until one is assigned, and readers
    /// must handle null.
    /// </summary>
    public DifficultyProfileSave? Difficulty { get; set; }
    public int DailyChallengeBreachCount { get; set; }
    /// <summary>用户可见的存档显示名。</summary>
    public string? SaveLabel { get; set; }

    /// <summary>保存时间（UTC）。</summary>
    public DateTime SavedAtUtc { get; set; }

    /// <summary>
    /// A new instance reports 100. Suppose a serializer builds the object with its parameterless
    /// constructor and then sets only the members present in the data. In that case, any member
    /// absent from a file keeps the default written in this class, and that holds for this number
    /// too.
    /// </summary>
    public int Version { get; set; } = 100;
    /// <summary>
    /// Game clock as a count of minutes, stored as a long and starting at 0 in a new save.
    /// </summary>
    public long GameMinute { get; set; }
    /// <summary>
    /// Money is kept as decimal, as are the other currency amounts in this class. Base-10 sums such
    /// as 0.1 + 0.2 then come out as exactly 0.3 instead of drifting the way float arithmetic
    /// would.
    /// </summary>
    public decimal Balance { get; set; }
    /// <summary>
    /// Defaults to 1 rather than 0, so a new save opens on the floor numbered 1.
    /// </summary>
    public int ViewFloor { get; set; } = 1;
    /// <summary>
    /// These per-sector records are plain Lists, which allow duplicates. Nothing in this class
    /// stops one sector from appearing twice, so the code that writes these lists has to keep
    /// entries unique itself.
    /// </summary>
    public List<NuclearSectorSave> NuclearDamagedSectors { get; set; } = new();
    public List<WarheadSiloMaintenanceSave> WarheadSilos { get; set; } = new();
    public List<ChemicalContaminationSave> ChemicalContaminatedSectors { get; set; } = new();
    public List<string> RadiationReconContactSectors { get; set; } = new();
    /// <summary>
    /// Like the other id collections in this class, this is an ordered List rather than a set, so a
    /// membership test is a linear scan.
    /// </summary>
    public List<Guid> AnnouncedVerticalLinkGroups { get; set; } = new();
    public List<ZoneCellSave> ZoneCells { get; set; } = new();
    public List<GateDoorSave> GateDoors { get; set; } = new();
    /// <summary>
    /// Reuses GateDoorSave, so both door lists share one record shape, and a field added to that
    /// type appears in both.
    /// </summary>
    public List<GateDoorSave> CheckpointDoors { get; set; } = new();
    /// <summary>
    /// Keyed by string with the default comparer, which for strings is ordinal and case-sensitive,
    /// so "abc" and "ABC" would be two separate keys.
    /// </summary>
    public Dictionary<string, int> ScpManualRecontainCount { get; set; } = new();

    /// <summary>
    /// Threat level and threat bonus are two independent ints, and this class neither adds them
    /// together nor clamps either one.
    /// </summary>
    public int SiteThreatLevel { get; set; }

    public int SiteThreatBonus { get; set; }
    public long AuditReviewUntilMinute { get; set; }

    /// <summary>
    /// Starts at 70. No range is enforced here, so any clamping to a rating scale must happen
    /// wherever the value is changed.
    /// </summary>
    public int SiteAuditRating { get; set; } = 70;

    /// <summary>
    /// Uses the same -1 starting value as ConvoyDelayedUntilMinute, whose note gives -1 as the
    /// marker for not being in that state.
    /// </summary>
    public long ConvoyNextArrivalMinute { get; set; } = -1;

    /// 后勤物资库存（独立于 Balance）。
    public int Supplies { get; set; }
    /// <summary>
    /// Water and ration stocks are separate ints that start at 0. Being int, they can hold negative
    /// values, so any floor at zero is kept by the code that spends them.
    /// </summary>
    public int CleanWater { get; set; }
    public int FoodRations { get; set; }
    public int MedicalSupplies { get; set; }

    /// <summary>建材库存。</summary>
    public int BuildingMaterials { get; set; }
    public int HazardousWasteStockpile { get; set; }

    /// <summary>补给车路线阶段。</summary>
    public string ConvoyPhase { get; set; } = "Idle";

    /// <summary>Delayed 阶段的解除时间戳；-1 表示非 Delayed。</summary>
    public long ConvoyDelayedUntilMinute { get; set; } = -1;

    /// <summary>下一趟补给车的预载食物/医疗装料指令。</summary>
    public int ConvoyPendingFood { get; set; } = 40;
    /// <summary>
    /// Together with ConvoyPendingFood's 40, a new save preloads an order of 25 medical units for
    /// the next convoy.
    /// </summary>
    public int ConvoyPendingMedical { get; set; } = 25;
    /// <summary>
    /// These modes are held as plain strings such as "Standard" and "Research". Nothing here checks
    /// a stored value against a fixed set of allowed names.
    /// </summary>
    public string RationLevel { get; set; } = "Standard";
    public string Scp914Target { get; set; } = "Research";

    /// <summary>
    /// The pill stock starts at 8 alongside the "ReserveCritical" policy, and as an int it has no
    /// upper bound in this class.
    /// </summary>
    public string Scp500Policy { get; set; } = "ReserveCritical";
    public int Scp500RemainingPills { get; set; } = 8;

    /// 医疗优先级开关：true → 医疗优先保留给安保。
    public bool MedicalPrioritySecurity { get; set; } = true;

    /// D 级人员骚乱压力。
    public float DClassUnrestPressure { get; set; }
    /// <summary>
    /// These day markers start at -1, which keeps a never-fired state apart from a real one: a save
    /// where the alert fired on day 0 stores 0, while a save where it never fired stores -1.
    /// </summary>
    public int DClassUnrestHighAlertDay { get; set; } = -1;
    public int LastLab01AlertDay { get; set; } = -1;
    public long LastAirdropMinute { get; set; } = -1;

    /// 上次变质事件的游戏日。
    public int LastSpoilageEventDay { get; set; } = -1;

    /// 食物 / 医疗变质的累加器。
    public float FoodSpoilageAccumulator { get; set; }
    public float MedicalSpoilageAccumulator { get; set; }

    /// <summary>
    /// Debt is held as decimal like Balance but in its own field, so changes to it do not show up
    /// in Balance.
    /// </summary>
    public decimal HiddenBlackMarketDebt { get; set; }
    /// 黑市累计成交次数。
    public int BlackMarketPurchases { get; set; }

    public float MtfSupplyDiscount { get; set; }
    /// <summary>
    /// Nullable, so a new save has no pending recon intel record.
    /// </summary>
    public MtfReconIntelSave? PendingMtfReconIntel { get; set; }
    public bool ColdChainDisrupted { get; set; }
    public int ColdChainSpoiledSamples { get; set; }
    /// <summary>
    /// This start minute (default -1) and the ColdChainDisrupted flag are separate fields. Nothing
    /// in this class keeps them consistent when one of them changes.
    /// </summary>
    public long ColdChainDisruptedSinceMinute { get; set; } = -1;
    public bool AuditDiscrepancyActive { get; set; }
    public int AuditBookDelta { get; set; }
    public int AuditOpenedDay { get; set; }
    public bool AuditInvestigating { get; set; }
    public float AuditProgress { get; set; }
    public int AuditPendingPenaltyCount { get; set; }
    /// <summary>
    /// A new save already holds a category of "Water" and a cause of "None", even though
    /// AuditDiscrepancyActive starts false.
    /// </summary>
    public string AuditCategory { get; set; } = "Water";
    public int AuditLastTriggerDay { get; set; } = -1;
    public string AuditCause { get; set; } = "None";

    /// 补给车最近事件说明。
    public string? ConvoyLastEventNote { get; set; }

    public long LastBlackMarketMinute { get; set; } = -1;

    /// SCP-914 主输出最近一次退出的游戏分钟；-1 表示尚无输出。
    public long LastScp914OutputMinute { get; set; } = -1;

    /// MTF 弹药库存（与 Supplies / 食物 / 水独立）。
    public int MtfAmmunitionStock { get; set; } = 80;

    public long LastMtfAmmoResupplyMinute { get; set; } = -1;

    public List<string> UnlockedTechs { get; set; } = new();
    public List<string> PendingScpIds { get; set; } = new();
    public List<string> ReportedScpIds { get; set; } = new();
    /// <summary>
    /// Per-id timestamps keyed by strings of the same kind as ReportedScpIds. The dictionary and
    /// the list are stored separately, so an id can appear in one without the other unless the
    /// writing code keeps them aligned.
    /// </summary>
    public Dictionary<string, long> ScpReportedAtMinute { get; set; } = new();
    public Dictionary<string, int> ScpOverdueEscalation { get; set; } = new();
    public List<string> GocLockedScpIds { get; set; } = new();
    public Dictionary<string, int> ScpResearchProgress { get; set; } = new();
    public Dictionary<string, int> ScpResearchReportLevel { get; set; } = new();
    /// <summary>
    /// Progress per research id is kept here, while ResearchProgress below is a single int stored
    /// next to ActiveResearchId. Both forms are saved, and this class does not derive one from the
    /// other.
    /// </summary>
    public Dictionary<string, int> ActiveResearchProgress { get; set; } = new();
    public string? ActiveResearchId { get; set; }
    public int ResearchProgress { get; set; }
    public int ResearchPoints { get; set; }
    public List<StructureSave> Structures { get; set; } = new();
    public List<PersonnelSave> Personnel { get; set; } = new();
    public List<ScpEntitySave> ScpEntities { get; set; } = new();
    public List<MailSave> Mails { get; set; } = new();
    public List<EventSave> Events { get; set; } = new();
    public List<CassieProtocolRuleSave> CassieProtocolRules { get; set; } = new();
    public List<CassieProtocolHistorySave> CassieProtocolHistory { get; set; } = new();
    public List<CassieCommandHistorySave> CassieCommandHistory { get; set; } = new();
    public string CassieBroadcastLocale { get; set; } = "zh";
    public CassieStateSave? Cassie { get; set; }
    public bool CassieCustomProtocolEnabled { get; set; }
    public CassieAutomationSave? CassieAutomation { get; set; }
    public CassieBroadcastAckSave? CassieBroadcastAck { get; set; }
    public CassieDeceptionSave? CassieDeception { get; set; }
    public float CiInfiltrationPressure { get; set; }
    public CiInsurgencySave? CiInsurgency { get; set; }
    public int MiddleExpansionLevel { get; set; }
    public int MiddleExpansionWorkDone { get; set; }
    public int MiddleExpansionWorkRequired { get; set; }
    public FacilityProtocolSave? FacilityProtocol { get; set; }
    public WarheadProtocolSave? WarheadProtocol { get; set; }
    public WarheadLaunchAuthSave? WarheadLaunchAuth { get; set; }
    public bool O57SalvoVetoUsed { get; set; }
    public ChemicalSealSave? ChemicalSeal { get; set; }
    public RadiationReconSave? RadiationRecon { get; set; }
    public ActiveRecontainmentSave? ActiveRecontainment { get; set; }
    public MissionSave? ActiveMission { get; set; }
    /// <summary>
    /// Outcome is a string that starts as "Playing", and LossCause is nullable and starts null.
    /// </summary>
    public string Outcome { get; set; } = "Playing";
    public string? LossCause { get; set; }
    public int DaysSinceLastBreach { get; set; }
    public int MissionCounter { get; set; }
    public RenewalContractSave? RenewalContract { get; set; }
    public bool RenewalContractComplete { get; set; }
    public bool MissionDowngradeOfferPending { get; set; }
    public bool MissionNegotiationOfferPending { get; set; }
    public long MissionNegotiationDecisionUntilMinute { get; set; }
    public MissionKpiYearSave? KpiYear { get; set; }
    public string? ActiveMissionChainId { get; set; }
    public int ActiveMissionChainStep { get; set; }
    public string? PendingChainOfferId { get; set; }
    public long PendingChainOfferAfterMinute { get; set; }
    public int PendingChainOfferStep { get; set; }
    public List<MissionHistorySave> MissionHistory { get; set; } = new();
    public List<string> CompletedMissionChainIds { get; set; } = new();
    public bool AutoShiftRotation { get; set; } = true;
    public bool DClassLaborEnabled { get; set; }
    public int LastShiftRotationDay { get; set; }
    public int HeadcountGrantsFromContracts { get; set; }
    /// <summary>
    /// A new save starts with a staff cap of 10 and morale of 75 stored as a float. No bounds are
    /// applied to either value here.
    /// </summary>
    public int AuthorizedStaffCap { get; set; } = 10;
    public float SiteMorale { get; set; } = 75f;
    public int LastHeadcountPenaltyDay { get; set; } = -1;
    public int LastMoraleRumorDay { get; set; } = -1;
    public string FamilyHousingPolicy { get; set; } = "Prohibited";
    public int ConsultantSignedDay { get; set; } = -1;
    public int ConsultantExpiresDay { get; set; } = -1;
    public int ConsultantCooldownUntilDay { get; set; } = -1;
    public int ConsultantLastOfferDay { get; set; } = -1;
    public bool ConsultantActive { get; set; }
    public bool ConsultantOfferPending { get; set; }
    public int LastRecruitmentRefreshDay { get; set; } = -1;
    public int LastManualRecruitmentRefreshDay { get; set; } = -1;
    public int LastFileLeakDay { get; set; } = -1;
    public int LastFamilyRumorDay { get; set; } = -1;
    public List<RecruitmentCandidateSave> RecruitmentPool { get; set; } = new();
    public string DClassSource { get; set; } = "Unspecified";
    public int DClassReplenishDelayedUntilDay { get; set; } = -1;
    public int RiotStartedDay { get; set; } = -1;
    public int LastRiotEndDay { get; set; } = -1;
    public int LastLab02AlertDay { get; set; } = -1;
    public int LastRiotChaosDay { get; set; } = -1;
    public int LastRiotAuditDay { get; set; } = -1;
    public bool DClassRiotActive { get; set; }
    public float RiotSuppressionProgress { get; set; }
    public int LastTst01AlertDay { get; set; } = -1;
    public int LastMonthlyReportMonth { get; set; } = -1;
    public List<ScpTestScheduleSave> ScpTestSchedules { get; set; } = new();
    public List<DClassTestRecordSave> DClassTestArchive { get; set; } = new();
    public int DClassTestLastProcessedDay { get; set; }
    public bool AlternativeTestingEnabled { get; set; }
    public bool VolunteerTestingEnabled { get; set; }
    public int MonthlyCasualtyCount { get; set; }
    public int SurvivorAnomalyThreatUntilDay { get; set; }
    public bool AnomalyResponseActive { get; set; }
    public float AnomalyResponseProgress { get; set; }
    public float AnomalyResponseRequiredMinutes { get; set; } = 240f;
    public long MentalDebuffUntilMinute { get; set; }
    public long ScpNextReportAfterMinute { get; set; }
    public ScpTransferSave? ActiveScpTransfer { get; set; }
    public List<string> UnlockedContainmentMeasures { get; set; } = new();
    /// <summary>
    /// Defaults to true, so a save created by the parameterless constructor counts the tutorial as
    /// finished unless something sets this to false. TutorialStep starts at 0.
    /// </summary>
    public bool TutorialFinished { get; set; } = true;
    public int TutorialStep { get; set; }
    /// <summary>
    /// Time scale (1f by default) and the pause flag are stored with the world, so speed and pause
    /// state come back on load.
    /// </summary>
    public float TimeScale { get; set; } = 1f;
    public bool IsPaused { get; set; }
    public bool ChaosInsurgencyModActive { get; set; }
    public long LastDeviceFaultGameMinute { get; set; } = -1;
    public decimal MonthlyIncomePenalty { get; set; }
    public int EventTickCounter { get; set; }
    public bool EthicsMailSent { get; set; }

    /// 伦理委员会批准的 D 级人员上限，默认 12。
    public int EthicsApprovedDClassCap { get; set; } = 12;

    public int EthicsCensureLevel { get; set; }
    public long EthicsInvestigationUntilMinute { get; set; }
    public bool DClassEthicsApproved { get; set; }
    public bool DClassApprovalPending { get; set; }

    public int EthicsDClassCapHearingTier { get; set; }
    public int EthicsAdvisorSignedDay { get; set; } = -1;
    public int EthicsAdvisorExpiresDay { get; set; } = -1;
    public int EthicsAdvisorCooldownUntilDay { get; set; } = -1;
    public bool EthicsAdvisorActive { get; set; }
    public long DClassReplenishFrozenUntilMinute { get; set; }
    public int EthicsPublicDisciplineCount { get; set; }
    public string EthicsCommitteeFactionBias { get; set; } = "None";
    public long EthicsCommitteeBiasUntilMinute { get; set; }
    public int LastEthicsDisciplineMailDay { get; set; } = -1;
    public bool EthicsSchismResolved { get; set; }
    /// <summary>
    /// Only an int hash is stored here, not an id string.
    /// </summary>
    public int EthicsResearchSupervisionTechHash { get; set; }
    public List<EthicsCaseSave> EthicsCases { get; set; } = new();
    public int EthicsCaseCounter { get; set; }
    /// <summary>
    /// Starts at -60 rather than -1. On day 0 the gap back to this value is 60 days, and on day 15
    /// it is 75.
    /// </summary>
    public int EthicsLastRoutineAuditDay { get; set; } = -60;
    /// <summary>
    /// Nullable Guids, so "nothing selected" is stored as null, which stays distinct from
    /// Guid.Empty.
    /// </summary>
    public Guid? SelectedDispatchSquadId { get; set; }
    public Guid? SelectedRecallSquadId { get; set; }
    public Guid? SelectedCoordinatedSquadBId { get; set; }
    public List<string> GateABreachedScpIds { get; set; } = new();
    /// <summary>
    /// A single nullable deployment and a list of deployments of the same record type both exist.
    /// This class does not link the two.
    /// </summary>
    public ActiveMtfDeploymentSave? ActiveMtfDeployment { get; set; }
    /// <summary>
    /// This counter starts at 9000 in a new save rather than at 0.
    /// </summary>
    public int DClassCounter { get; set; } = 9000;
    public List<MtfSquadSave> MtfSquads { get; set; } = new();
    public List<ActiveMtfDeploymentSave> ActiveMtfDeployments { get; set; } = new();
    public List<string> CertifiedSectorKeys { get; set; } = new();
    /// <summary>
    /// Both dictionaries hold long values. SectorCertificationAuditDay is typed long like the
    /// minute fields, so the unit of its values is set by whatever code writes it.
    /// </summary>
    public Dictionary<string, long> ZoneDensityReviewUntilMinute { get; set; } = new();
    public Dictionary<string, long> SectorCertificationAuditDay { get; set; } = new();
    public Dictionary<string, int> MemeticLeakStreakDays { get; set; } = new();
    public List<string> DeepStructuralAssessedKeys { get; set; } = new();
    /// <summary>
    /// Attention is a float stored with a last-decay minute, and that minute starts at 0 rather
    /// than -1.
    /// </summary>
    public float SatelliteAttention { get; set; }
    public long LastSatelliteDecayMinute { get; set; }
    public Scp087DescentStateSave? Scp087Descent { get; set; }
    public Scp3008RetailStateSave? Scp3008Retail { get; set; }
    public Scp152ForecastSave? Scp152Forecast { get; set; }
    public CampaignFlagsSave? CampaignFlags { get; set; }
    public Scp2317NarrativeSave? Scp2317Narrative { get; set; }
    public Scp5000NarrativeSave? Scp5000Narrative { get; set; }
    public NarrativeCampaignSave? NarrativeCampaign { get; set; }
    public RegionalNetworkSave? RegionalNetwork { get; set; }
    public Scp055MemorySave? Scp055Memory { get; set; }
    public Scp682AdaptiveSave? Scp682Adaptive { get; set; }
    public Scp914ApprovalSave? Scp914Approval { get; set; }
    public Scp2521BanSave? Scp2521Ban { get; set; }
    public PerimeterDefenseSave? PerimeterDefense { get; set; }
    public SiteWideFaceCoverOrderSave? SiteWideFaceCoverOrder { get; set; }
    public ScpWaveE28Save? WaveE28 { get; set; }
    public ScpWaveE29Save? WaveE29 { get; set; }
    public ScpWaveE29CSave? WaveE29C { get; set; }
    public string? SaveSlotId { get; set; }
    public MemeticBreachSave? MemeticBreach { get; set; }
    public int AbstractCivilianCasualties { get; set; }
    public float GocAttentionLevel { get; set; }
    public float GlobalAnomalyIndex { get; set; }
    public GocObserverSave? GocObserver { get; set; }
    public GocWaveBSave? GocWaveB { get; set; }
    public GocWaveCSave? GocWaveC { get; set; }
    public FactionWaveSave? FactionWave { get; set; }
    public RandomCrisisWaveSave? RandomCrisisWave { get; set; }
    public HeadquartersAuditSave? HeadquartersAudit { get; set; }
    public bool Stage5CivilianBaselineApplied { get; set; }
    public BreachDrillSave? BreachDrill { get; set; }
    public JointExerciseSave? JointExercise { get; set; }
    public bool MtfInsigniaIntroMailSent { get; set; }
    public long DeepStructuralAssessmentCompleteAtMinute { get; set; }
    public bool DeepStructuralAssessmentInProgress { get; set; }
    public long ZoneComplianceLastAuditDay { get; set; }
    public bool ZoneComplianceViolationActive { get; set; }
    public float DieselFuelReserve { get; set; }
    public bool ForceHczShedding { get; set; }
    public long BlackStartPenaltyUntil { get; set; }
    public long BlackoutSinceMinute { get; set; }
    public long PeakLoadLastWarningDay { get; set; }
    public int ProjectedPowerGap { get; set; }
    public long AnomalyStreakStartMinute { get; set; }
    public long LastAnomalyAlertMinute { get; set; }
    public List<PollutionCellSave> PollutedCells { get; set; } = new();
    public List<CrystallizationCellSave> CrystallizedCells { get; set; } = new();
    public List<Scp096WitnessExposureSave> Scp096WitnessChain { get; set; } = new();
    public List<Scp076SarcophagusStateSave> Scp076Sarcophagus { get; set; } = new();
    public List<Scp1048ReplicaSave> Scp1048Replicas { get; set; } = new();
    public List<string> Scp1048ConfiscationQueued { get; set; } = new();
    public List<PipeInfestationCellSave> PipeInfestationCells { get; set; } = new();
    public List<OverlayCellSave> RealityWeakenedCells { get; set; } = new();
    public List<OverlayCellSave> TerrainAnomalyCells { get; set; } = new();
    public List<Scp2700VaultSave> Scp2700Vaults { get; set; } = new();
    public List<Scp2845RitualSave> Scp2845Rituals { get; set; } = new();

    public List<ObservationRotationSave> ObservationRotations { get; set; } = new();
    public List<DualAuthPendingSave> DualAuthPending { get; set; } = new();

    /// <summary>
    /// Per-key streak counts. To a reader using TryGetValue, a key missing from the dictionary and
    /// a key mapped to 0 are two different states.
    /// </summary>
    public Dictionary<string, int> NetworkIsolationStreakDays { get; set; } = new();
    public long NetworkIsolationLastRemoteDoorMinute { get; set; } = -1;
    public int NetworkIsolationLastEthicsCaseDay { get; set; } = -1;
    public List<FireCellSave> BurningCorridorCells { get; set; } = new();

    public List<Scp035HostSave> Scp035Hosts { get; set; } = new();

    /// SCP-3199 卵群。
    public List<Scp3199EggSave> Scp3199Eggs { get; set; } = new();

    public List<Scp066PlaybackSave> Scp066Playback { get; set; } = new();

    public long LastMultiBreachCoordMinute { get; set; } = -1;


    /// 永久失守扇区。
    public List<FallenSectorSave> FallenSectors { get; set; } = new();

    /// Breach 事件归档（结构化记录）。
    public List<BreachIncidentRecordSave> BreachIncidentArchive { get; set; } = new();

    /// 用户自定义预警规则。
    public List<AlertRuleSave> AlertRules { get; set; } = new();
    /// <summary>
    /// Starts at -1, the same convention as the finance and map bookmark broadcast days below.
    /// </summary>
    public int LastThreatRadarBroadcastDay { get; set; } = -1;
    /// Finance 瀑布最近一次广播的游戏日；-1 表示尚未广播。
    public int LastFinanceWaterfallBroadcastDay { get; set; } = -1;
    /// MapView 书签最近一次广播的游戏日。
    public int LastMapBookmarkBroadcastDay { get; set; } = -1;
    /// <summary>
    /// Settlement records are kept as a plain list, and nothing in this class caps how long it can
    /// grow.
    /// </summary>
    public List<MonthlySettlementRecordSave> SettlementHistory { get; set; } = new();

    /// <summary>
    /// Instance states for behaviour graphs and event packages, each defaulting to an empty list. A
    /// file that omits them therefore loads as empty whenever the serializer keeps initializer
    /// values.
    /// </summary>
    public List<BehaviorGraphInstanceStateSave> BehaviorGraphStates { get; set; }
        = new();

    public List<EventPackageInstanceStateSave> EventPackageStates { get; set; }
        = new();

    /// <summary>
    /// Entries for loaded mods, stored in the same save object as the world state they may have
    /// changed.
    /// </summary>
    public List<ModSaveEntry> LoadedMods { get; set; } = new();

    /// <summary>
    /// 玩家层标记。Mod 条件与动作可检查/设置标记。
    /// </summary>
    public List<string> PlayerTags { get; set; } = new();

    /// <summary>
    /// Passes StringComparer.Ordinal explicitly. For string keys this matches the default comparer
    /// used by the other dictionaries here, so keys are case-sensitive throughout. If a serializer
    /// replaces this dictionary instead of filling it, the new one gets whatever comparer the
    /// serializer chooses.
    /// </summary>
    public Dictionary<string, bool> ModScriptFlags { get; set; } = new(StringComparer.Ordinal);

    /// <summary>
    /// 事件脚本冷却截止时间。
    /// </summary>
    public Dictionary<string, long> EventScriptCooldownUntil { get; set; } = new(StringComparer.Ordinal);

    public Dictionary<string, int> EventScriptLastDay { get; set; } = new(StringComparer.Ordinal);

    /// <summary>
    /// SCP 再收容适应状态。
    /// </summary>
    public List<ScpRecontainAdaptiveSave> ScpRecontainAdaptive { get; set; } = new();

    /// <summary>
    /// 当前生效的隔离区。旧档缺省空列表。
    /// </summary>
    public List<IsolationZoneSave> ActiveIsolationZones { get; set; } = new();

    /// <summary>
    /// 伦理审批通过的研究 ID。
    /// </summary>
    public List<string> EthicsApprovedResearchIds { get; set; } = new();

    /// <summary>
    /// 回收的 SCP 样本 ID。
    /// </summary>
    public List<string> RecoveredBreachSamples { get; set; } = new();

    /// <summary>
    /// 研究事故冷却到期时间（游戏分钟）。
    /// key = 研究 id，value = 冷却结束分钟。
    /// </summary>
    public Dictionary<string, long> ResearchAccidentCooldownUntil { get; set; } = new();

    /// <summary>
    /// 失败样本库计数。
    /// </summary>
    public Dictionary<string, int> FailedSampleLibrary { get; set; } = new();

    /// <summary>
    /// 各 SCP 的反向收容突破概率倍率。
    /// </summary>
    public Dictionary<string, float> ScpReverseBreachRateMultiplier { get; set; } = new();

    /// <summary>
    /// 研究的伦理阻行截止时间。
    /// key = 研究 id，value = 游戏分钟。
    /// </summary>
    public Dictionary<string, long> ResearchEthicsDeniedUntil { get; set; } = new();

    /// <summary>
    /// 腐蚀痕迹格子。
    /// </summary>
    public List<CorrosionTrailCellSave> CorrosionTrailCells { get; set; } = new();

    /// <summary>
    /// SCP-178 护目镜库存与容量。
    /// </summary>
    public int Scp178GogglesStock { get; set; } = 8;
    /// <summary>
    /// A capacity of 16 against a stock of 8 means a new save starts half full. Nothing here keeps
    /// the stock at or below the capacity.
    /// </summary>
    public int Scp178GogglesCapacity { get; set; } = 16;

    /// <summary>
    /// 区域停电优先级顺序。旧档缺省空集。
    /// </summary>
    public List<string> PowerShedOrder { get; set; } = new();

    /// <summary>
    /// 核设施维护状态。
    /// </summary>
    public List<NuclearMaintenanceSave> NuclearMaintenance { get; set; } = new();

    /// <summary>
    /// Keter UPS 状态。旧档缺省空列表。
    /// </summary>
    public List<KeterUpsSave> KeterUps { get; set; } = new();

    /// <summary>
    /// 黑启动阶段；空闲时为 Idle。
    /// </summary>
    public string BlackStartPhase { get; set; } = "Idle";

    /// <summary>
    /// 地热效率状态。
    /// </summary>
    public List<GeothermalEfficiencySave> GeothermalEfficiency { get; set; } = new();

    /// <summary>
    /// 继电器禁用状态。
    /// </summary>
    public List<RelayDisabledSave> RelayDisabled { get; set; } = new();

    /// <summary>
    /// 各楼层母线的供电来源。
    /// </summary>
    public List<FloorBusSourceSave> FloorBusSource { get; set; } = new();

    /// <summary>
    /// 供电负荷采样历史。
    /// </summary>
    public List<PowerConsumptionSampleSave> PowerConsumptionHistory { get; set; } = new();

    /// <summary>
    /// 供电线路段的位置与状态。
    /// </summary>
    public List<PowerlineSegmentSave> PowerlineSegments { get; set; } = new();

    /// <summary>预算效率倍率。</summary>
    public float BudgetPerformanceMultiplier { get; set; } = 1f;

    /// <summary>Leak 罚金是否已结算（防止同周期重复扣钱）。</summary>
    public Dictionary<string, bool> LeakFinesApplied { get; set; } = new();

    /// <summary>Quota 警告邮件节流（一周期一封）。</summary>
    public int LastQuotaWarningDay { get; set; } = -1;

    /// <summary>
    /// 同级评级结果。
    /// </summary>
    public int PeerRankPercentile { get; set; } = 50;
    /// <summary>
    /// Decimal 1.0m is the neutral value for a factor: an amount of 1000 multiplied by it stays
    /// 1000.
    /// </summary>
    public decimal PeerIncomeMultiplier { get; set; } = 1.0m;
    public int LastPeerRatingDay { get; set; } = -1;
    public string PeerRatingSummary { get; set; } = "";

    /// <summary>
    /// 保险政策与理赔队列状态。
    /// </summary>
    public string InsurancePolicy { get; set; } = "FoundationPooled";
    public int LastInsurancePolicyChangeDay { get; set; } = -1;
    public int ClaimsBacklogSinceDay { get; set; } = -1;

    /// <summary>
    /// 突击审计与申诉状态。
    /// </summary>
    public int LastSurpriseAuditDay { get; set; } = -1;
    /// <summary>
    /// The appeal window day and settlement day both start at -1, the same as LastSurpriseAuditDay.
    /// </summary>
    public int AppealWindowUntilDay { get; set; } = -1;
    public int AppealSettlementDay { get; set; } = -1;

    /// <summary>
    /// 赞助合同与协作状态。
    /// </summary>
    public string? ActiveSponsorship { get; set; }
    public int SponsorshipSignedDay { get; set; } = -1;
    public int SponsorshipCooldownUntilDay { get; set; } = -1;
    /// <summary>
    /// These int baselines are stored separately from ResearchPoints and UnlockedTechs, and this
    /// class copies nothing into them.
    /// </summary>
    public int SponsorshipKpiBaselineResearchPoints { get; set; }
    public int SponsorshipKpiBaselineUnlockedTechs { get; set; }
    public bool SponsorshipOfferPending { get; set; }
    public bool SponsorshipBioBreachThisMonth { get; set; }
    public bool CollaborationOfferPending { get; set; }
    public bool CollaborationActive { get; set; }
    public int CollaborationUntilDay { get; set; }
    public int CollaborationLeakRisk { get; set; }
    public int CollaborationSignedDay { get; set; } = -1;
    public int CollaborationCooldownUntilDay { get; set; } = -1;

    /// <summary>
    /// 月度科研 / 建造预算账本。
    /// </summary>
    public decimal MonthResearchSpent { get; set; }
    /// <summary>
    /// Spent and cap amounts come in decimal pairs per category. All start at 0, so a new save has
    /// both spent and cap at zero until caps are assigned.
    /// </summary>
    public decimal MonthConstructionSpent { get; set; }
    public decimal MonthMtfSpent { get; set; }
    public decimal MonthResearchCap { get; set; }
    public decimal MonthConstructionCap { get; set; }
    public decimal MonthMtfCap { get; set; }
    public decimal MonthWarheadResearchSpent { get; set; }
    public decimal MonthConventionalResearchSpent { get; set; }
    public decimal MonthWarheadResearchCap { get; set; }
    public decimal MonthConventionalResearchCap { get; set; }
    public int LastWarheadBudgetWarningDay { get; set; } = -1;

    /// <summary>
    /// 追加成本与 O5 助成金的状态。
    /// </summary>
    public decimal LastBudgetOverspendPenalty { get; set; }
    public decimal LastLeakFineTotal { get; set; }
    public decimal LastRiskSurcharge { get; set; }
    public decimal O5GrantRemaining { get; set; }
    public string? O5GrantCategory { get; set; }
    public int InspectionBonusUntilDay { get; set; } = -1;
    public decimal PendingClaimsTotal { get; set; }
    public decimal LastInsurancePremium { get; set; }
    public decimal LastDepreciationSurcharge { get; set; }

    /// <summary>
    /// 按导演风格记录偏好。
    /// </summary>
    public int DirectorStylePragmatic { get; set; }
    public int DirectorStyleEthical { get; set; }
    public int DirectorStyleAggressive { get; set; }
    public int DirectorStyleBureaucratic { get; set; }
    public string DominantDirectorStyle { get; set; } = "Pragmatic";
    public int LastDirectorStyleMailDay { get; set; } = -1;

    /// <summary>
    /// MTF 行动的预估成本。
    /// </summary>
    public decimal ProjectedMtfDispatchCost { get; set; }
    /// <summary>
    /// Projected costs are stored values that are not computed when read, so they reflect whatever
    /// was last written.
    /// </summary>
    public decimal ProjectedMtfRecallCost { get; set; }
    public decimal ProjectedMtfCoordinatedCost { get; set; }
    public decimal ProjectedMtfReconCost { get; set; }
    public decimal ProjectedMtfAmmoResupplyCost { get; set; }
    public decimal ProjectedMtfVehicleSurcharge { get; set; }
    public decimal ProjectedMtfJointExerciseCost { get; set; }

    /// <summary>
    /// Reorganization（重组）状态。
    /// </summary>
    public bool ReorganizationActive { get; set; }
    /// <summary>
    /// Starts at 0 rather than -1, unlike many other timestamps in this class.
    /// </summary>
    public long ReorganizationUntilMinute { get; set; }
    public bool ReorganizationOfferPending { get; set; }
    public bool ReorganizationUsed { get; set; }
    public bool SurpriseAuditPending { get; set; }
    public bool AppealWindowOpen { get; set; }
    /// <summary>
    /// This snapshot is kept in its own decimal field, so later changes to live penalty values do
    /// not alter it.
    /// </summary>
    public decimal AppealPenaltySnapshot { get; set; }
    public bool AppealSubmittedThisWindow { get; set; }
    public int AppealLowScoreSnapshot { get; set; }
}
