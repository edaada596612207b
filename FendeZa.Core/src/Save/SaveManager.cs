/*
 * Turns the whole running simulation into one GameSave object. Scalar fields are copied directly,
 * enums are written as their names (some floor and kind fields as integers), and keyed maps become
 * lists of small save records. Cell keys of the form floor:x:y are split and parsed back to
 * integers, and some room keys are parsed as GUIDs, so a malformed key makes the build throw.
 * Besides the world, it reads counters from static systems such as MissionSystem, EventSystem,
 * EthicsSystem, GateSystem and PersonnelBioDatabase. Larger sub-states go to Serialize and Export
 * helpers, and their results are stored as returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FendeZa.Core.Build;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;
using FendeZa.Core.Mtf;
using FendeZa.Core.Personnel;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Save;

public static partial class SaveManager
{
    /// <summary>
    /// Builds the save in memory and returns it without writing it anywhere. label and saveSlotId
    /// are stored unchanged, and mergedTags is copied into a new list, so later edits to the
    /// caller's list do not reach the save. A null world or mergedTags throws before anything is
    /// returned. Collections are copied with ToList or a new Dictionary, so the save owns its list
    /// and map objects. Elements that are reference types are still shared, except where a Select
    /// builds a new save record for each one.
    /// </summary>
    private static GameSave BuildGameSaveCore(
        GameWorld world,
        string label,
        string saveSlotId,
        IReadOnlyList<string> mergedTags)
    {
        // The initializer captures the core scalars. SavedAtUtc is wall-clock time and is
        // independent of GameMinute, the in-game clock. Enum values go through ToString, so names
        // are saved rather than numbers. PendingMtfReconIntel maps to null when nothing is
        // pending. Director style scores use GetValueOrDefault, so an axis missing from the map is
        // saved as its type's default. The recruitment pool, test schedules and test archive
        // become new record lists in source order. The SCP report, escalation and research maps
        // become new dictionaries. DaysSinceLastBreach and MissionCounter come from the static
        // MissionSystem, not from the world.
        var gameSave = new GameSave
        {
            SaveLabel = label,
            SavedAtUtc = DateTime.UtcNow,
            SaveSlotId = saveSlotId,
            PlayerTags = mergedTags.ToList(),
            GameMinute = world.GameMinute,
            Balance = world.Balance,
            SiteThreatLevel = world.SiteThreatLevel,
            SiteThreatBonus = world.SiteThreatBonus,
            SiteAuditRating = world.SiteAuditRating,
            AuditReviewUntilMinute = world.AuditReviewUntilMinute,
            Supplies = world.Supplies,
            CleanWater = world.CleanWater,
            FoodRations = world.FoodRations,
            MedicalSupplies = world.Logistics.MedicalSupplies,
            DClassUnrestPressure = world.Logistics.DClassUnrestPressure,
            DClassUnrestHighAlertDay = world.Logistics.DClassUnrestHighAlertDay,
            LastLab01AlertDay = world.Logistics.LastLab01AlertDay,
            FoodSpoilageAccumulator = world.Logistics.FoodSpoilageAccumulator,
            MedicalSpoilageAccumulator = world.Logistics.MedicalSpoilageAccumulator,
            ConvoyPhase = world.Logistics.Convoy.Phase.ToString(),
            ConvoyNextArrivalMinute = world.Logistics.Convoy.NextArrivalMinute,
            ConvoyDelayedUntilMinute = world.Logistics.Convoy.DelayedUntilMinute,
            ConvoyPendingFood = world.Logistics.Convoy.PendingFood,
            ConvoyPendingMedical = world.Logistics.Convoy.PendingMedical,
            ConvoyLastEventNote = world.Logistics.Convoy.LastEventNote,
            RationLevel = world.Logistics.RationLevel.ToString(),
            Scp914Target = world.Logistics.Scp914Target.ToString(),
            Scp500Policy = world.Logistics.Scp500Policy.ToString(),
            Scp500RemainingPills = world.Logistics.Scp500RemainingPills,
            MedicalPrioritySecurity = world.Logistics.MedicalPrioritySecurity,
            BuildingMaterials = world.Logistics.BuildingMaterials,
            HazardousWasteStockpile = world.Logistics.HazardousWasteStockpile,
            HiddenBlackMarketDebt = world.Logistics.HiddenBlackMarketDebt,
            BlackMarketPurchases = world.Logistics.BlackMarketPurchases,
            LastAirdropMinute = world.Logistics.LastAirdropMinute,
            LastBlackMarketMinute = world.Logistics.LastBlackMarketMinute,
            LastScp914OutputMinute = world.Logistics.LastScp914OutputMinute,
            MtfSupplyDiscount = world.Logistics.MtfSupplyDiscount,
            MtfAmmunitionStock = world.Logistics.MtfAmmunitionStock,
            LastMtfAmmoResupplyMinute = world.Logistics.LastMtfAmmoResupplyMinute,
            PendingMtfReconIntel = world.Logistics.PendingMtfReconIntel == null
                ? null
                : new MtfReconIntelSave
                {
                    ScpDefinitionId = world.Logistics.PendingMtfReconIntel.ScpDefinitionId,
                    CaptureBonus = world.Logistics.PendingMtfReconIntel.CaptureBonus,
                    ExpiresAtMinute = world.Logistics.PendingMtfReconIntel.ExpiresAtMinute,
                },
            ColdChainDisrupted = world.Logistics.ColdChainDisrupted,
            ColdChainSpoiledSamples = world.Logistics.ColdChainSpoiledSamples,
            ColdChainDisruptedSinceMinute = world.Logistics.ColdChainDisruptedSinceMinute,
            AuditDiscrepancyActive = world.Logistics.AuditDiscrepancyActive,
            AuditCategory = world.Logistics.AuditCategory.ToString(),
            AuditBookDelta = world.Logistics.AuditBookDelta,
            AuditOpenedDay = world.Logistics.AuditOpenedDay,
            AuditInvestigating = world.Logistics.AuditInvestigating,
            AuditProgress = world.Logistics.AuditProgress,
            AuditLastTriggerDay = world.Logistics.AuditLastTriggerDay,
            AuditCause = world.Logistics.AuditCause.ToString(),
            AuditPendingPenaltyCount = world.Logistics.AuditPendingPenaltyCount,
            LastSpoilageEventDay = world.Logistics.LastSpoilageEventDay,
            ResearchPoints = world.ResearchPoints,
            Outcome = world.Outcome.ToString(),
            LossCause = world.LossCause.ToString(),
            DClassLaborEnabled = world.DClassLaborEnabled,
            AutoShiftRotation = world.AutoShiftRotation,
            LastShiftRotationDay = world.LastShiftRotationDay,
            AuthorizedStaffCap = world.AuthorizedStaffCap,
            HeadcountGrantsFromContracts = world.HeadcountGrantsFromContracts,
            SiteMorale = world.SiteMorale,
            LastHeadcountPenaltyDay = world.LastHeadcountPenaltyDay,
            LastMoraleRumorDay = world.LastMoraleRumorDay,
            FamilyHousingPolicy = world.HrDeep.FamilyHousingPolicy.ToString(),
            ConsultantActive = world.HrDeep.Consultant.Active,
            ConsultantOfferPending = world.HrDeep.Consultant.OfferPending,
            ConsultantSignedDay = world.HrDeep.Consultant.SignedDay,
            ConsultantExpiresDay = world.HrDeep.Consultant.ExpiresDay,
            ConsultantCooldownUntilDay = world.HrDeep.Consultant.CooldownUntilDay,
            ConsultantLastOfferDay = world.HrDeep.Consultant.LastOfferDay,
            LastRecruitmentRefreshDay = world.HrDeep.LastRecruitmentRefreshDay,
            LastManualRecruitmentRefreshDay = world.HrDeep.LastManualRecruitmentRefreshDay,
            LastFileLeakDay = world.HrDeep.LastFileLeakDay,
            LastFamilyRumorDay = world.HrDeep.LastFamilyRumorDay,
            LastDirectorStyleMailDay = world.HrDeep.LastDirectorStyleMailDay,
            DirectorStylePragmatic = world.HrDeep.DirectorStyleScores.GetValueOrDefault(DirectorStyleAxis.Pragmatic),
            DirectorStyleEthical = world.HrDeep.DirectorStyleScores.GetValueOrDefault(DirectorStyleAxis.Ethical),
            DirectorStyleAggressive = world.HrDeep.DirectorStyleScores.GetValueOrDefault(DirectorStyleAxis.Aggressive),
            DirectorStyleBureaucratic = world.HrDeep.DirectorStyleScores.GetValueOrDefault(DirectorStyleAxis.Bureaucratic),
            DominantDirectorStyle = world.HrDeep.DominantDirectorStyle.ToString(),
            RecruitmentPool = world.HrDeep.RecruitmentPool.Select(c => new RecruitmentCandidateSave
            {
                Id = c.Id,
                Type = c.Type.ToString(),
                Name = c.Name,
                PreviewSecurityRank = c.PreviewSecurityRank.ToString(),
                PreviewSpecialty = c.PreviewSpecialty.ToString(),
                QualityTier = c.QualityTier.ToString(),
                HireCost = c.HireCost,
            }).ToList(),
            DClassSource = world.Logistics.DClassSource.ToString(),
            DClassReplenishDelayedUntilDay = world.Logistics.DClassReplenishDelayedUntilDay,
            DClassRiotActive = world.Logistics.DClassRiotActive,
            RiotSuppressionProgress = world.Logistics.RiotSuppressionProgress,
            RiotStartedDay = world.Logistics.RiotStartedDay,
            LastRiotEndDay = world.Logistics.LastRiotEndDay,
            LastLab02AlertDay = world.Logistics.LastLab02AlertDay,
            LastRiotChaosDay = world.Logistics.LastRiotChaosDay,
            LastRiotAuditDay = world.Logistics.LastRiotAuditDay,
            DClassTestLastProcessedDay = world.DClassTest.LastProcessedDay,
            LastTst01AlertDay = world.DClassTest.LastTst01AlertDay,
            AlternativeTestingEnabled = world.DClassTest.AlternativeTestingEnabled,
            VolunteerTestingEnabled = world.DClassTest.VolunteerTestingEnabled,
            MonthlyCasualtyCount = world.DClassTest.MonthlyCasualtyCount,
            LastMonthlyReportMonth = world.DClassTest.LastMonthlyReportMonth,
            SurvivorAnomalyThreatUntilDay = world.DClassTest.SurvivorAnomalyThreatUntilDay,
            AnomalyResponseActive = world.DClassTest.AnomalyResponseActive,
            AnomalyResponseProgress = world.DClassTest.AnomalyResponseProgress,
            AnomalyResponseRequiredMinutes = world.DClassTest.AnomalyResponseRequiredMinutes,
            MentalDebuffUntilMinute = world.DClassTest.MentalDebuffUntilMinute,
            ScpTestSchedules = world.DClassTest.Schedules.Select(s => new ScpTestScheduleSave
            {
                ScpId = s.ScpId,
                LastTestDay = s.LastTestDay,
                NextDueDay = s.NextDueDay,
                OverdueDays = s.OverdueDays,
                LastOverduePenaltyDay = s.LastOverduePenaltyDay,
                LastAutoAttemptDay = s.LastAutoAttemptDay,
                LastDueAlertDay = s.LastDueAlertDay,
            }).ToList(),
            DClassTestArchive = world.DClassTest.Archive.Select(r => new DClassTestRecordSave
            {
                Day = r.Day,
                ScpId = r.ScpId,
                Outcome = r.Outcome,
                Manual = r.Manual,
                SubjectName = r.SubjectName,
                TestMethod = r.TestMethod,
                IsolationCompliant = r.IsolationCompliant,
                AnomalyTriggered = r.AnomalyTriggered,
                SkillMatched = r.SkillMatched,
            }).ToList(),
            MiddleExpansionLevel = world.MiddleExpansionLevel,
            MiddleExpansionWorkDone = world.MiddleExpansionWorkDone,
            MiddleExpansionWorkRequired = world.MiddleExpansionWorkRequired,
            UnlockedTechs = world.UnlockedTechs.ToList(),
            PendingScpIds = world.PendingScpIds.ToList(),
            ReportedScpIds = world.ReportedScpIds.ToList(),
            ScpReportedAtMinute = new Dictionary<string, long>(world.ScpReportedAtMinute),
            ScpOverdueEscalation = new Dictionary<string, int>(world.ScpOverdueEscalation),
            GocLockedScpIds = world.GocLockedScpIds.ToList(),
            ScpNextReportAfterMinute = world.ScpNextReportAfterMinute,
            ScpResearchProgress = new Dictionary<string, int>(world.ScpResearchProgress),
            ScpResearchReportLevel = new Dictionary<string, int>(world.ScpResearchReportLevel),
            ActiveResearchProgress = new Dictionary<string, int>(world.ActiveResearchProgress),
            DaysSinceLastBreach = MissionSystem.GetDaysSinceLastBreach(),
            MissionCounter = MissionSystem.GetMissionCounter(),
        };

        // The active mission is optional. When it is null, ActiveMission is not assigned and keeps
        // whatever the GameSave type gives it by default.
        if (world.ActiveMission != null)
        {
            // Type and Flags are saved as their ToString text, and every other mission field is
            // copied as it stands. Both IsComplete and IsFailed are saved, so a mission that has
            // already ended is written with its end state. ChainId, ChainStep and ChainTotal
            // repeat the chain position on the mission itself.
            gameSave.ActiveMission = new MissionSave
            {
                Id = world.ActiveMission.Id,
                Title = world.ActiveMission.Title,
                Description = world.ActiveMission.Description,
                PublicDescription = world.ActiveMission.PublicDescription,
                Type = world.ActiveMission.Type.ToString(),
                TargetValue = world.ActiveMission.TargetValue,
                Progress = world.ActiveMission.Progress,
                BalanceStreakDays = world.ActiveMission.BalanceStreakDays,
                DeadlineMinute = world.ActiveMission.DeadlineMinute,
                Reward = world.ActiveMission.Reward,
                Penalty = world.ActiveMission.Penalty,
                TargetScpId = world.ActiveMission.TargetScpId,
                TargetTechId = world.ActiveMission.TargetTechId,
                Flags = world.ActiveMission.Flags.ToString(),
                DowngradeUsed = world.ActiveMission.DowngradeUsed,
                NegotiationUsed = world.ActiveMission.NegotiationUsed,
                ChainId = world.ActiveMission.ChainId,
                ChainStep = world.ActiveMission.ChainStep,
                ChainTotal = world.ActiveMission.ChainTotal,
                IsComplete = world.ActiveMission.IsComplete,
                IsFailed = world.ActiveMission.IsFailed,
            };
        }

        // Renewal contract serialization is handed to SerializeRenewalContract, a member of this
        // partial class, and its result is stored as returned.
        gameSave.RenewalContract = SerializeRenewalContract(world.RenewalContract);
        // Whether the renewal contract is complete is saved as its own flag, next to the
        // serialized contract.
        gameSave.RenewalContractComplete = world.RenewalContractComplete;
        // These two flags and the decision deadline on the next line describe offers tied to the
        // current mission. They are copied as plain values whether or not a mission is active.
        gameSave.MissionDowngradeOfferPending = world.MissionDowngradeOfferPending;
        gameSave.MissionNegotiationOfferPending = world.MissionNegotiationOfferPending;
        gameSave.MissionNegotiationDecisionUntilMinute = world.MissionNegotiationDecisionUntilMinute;
        // History entries keep the world's order. Type and Flags are assigned without a ToString
        // call, unlike the active mission's fields above, so they keep the form they already have
        // in the world's history entries. RewardOrPenalty holds a single signed figure per entry.
        gameSave.MissionHistory = world.MissionHistory.Select(h => new MissionHistorySave
        {
            Id = h.Id,
            Title = h.Title,
            Type = h.Type,
            Success = h.Success,
            GameDay = h.GameDay,
            RewardOrPenalty = h.RewardOrPenalty,
            Flags = h.Flags,
            ChainId = h.ChainId,
        }).ToList();
        // Only five KPI values of the current year are saved. KpiYear is read without a null
        // check, so a null KpiYear throws here.
        gameSave.KpiYear = new MissionKpiYearSave
        {
            YearIndex = world.KpiYear.YearIndex,
            CompletedCount = world.KpiYear.CompletedCount,
            FailedCount = world.KpiYear.FailedCount,
            BestBreachStreak = world.KpiYear.BestBreachStreak,
            AuditAtYearStart = world.KpiYear.AuditAtYearStart,
        };
        // The chain id and step of the active chain are saved here as well as on the ActiveMission
        // record. The two copies come from different world fields and are not checked against each
        // other.
        gameSave.ActiveMissionChainId = world.ActiveMissionChainId;
        gameSave.ActiveMissionChainStep = world.ActiveMissionChainStep;
        // Completed chain ids become a new list, and any duplicates in the source are kept as they
        // are.
        gameSave.CompletedMissionChainIds = world.CompletedMissionChainIds.ToList();
        // A pending chain offer is described by three values: its id, the
        // PendingChainOfferAfterMinute value and its step. They are saved together whether or not
        // an offer exists.
        gameSave.PendingChainOfferId = world.PendingChainOfferId;
        gameSave.PendingChainOfferAfterMinute = world.PendingChainOfferAfterMinute;
        gameSave.PendingChainOfferStep = world.PendingChainOfferStep;

        // Each pair from Site.AllStructures becomes one record. The floor is taken from the pair,
        // not the structure, and is cast to int, as are ConstructionKind, EvacGrade and
        // ObjectFailureKind. ActiveMeasureIds becomes a new list for each structure. Upgrade,
        // construction and temporary-containment fields are saved raw, so a half-built room keeps
        // its counters; for example, WorkDoneMinutes 30 against WorkRequiredMinutes 120 is written
        // exactly as 30 and 120.
        gameSave.Structures = world.Site.AllStructures().Select(p => new StructureSave
        {
            InstanceId = p.Structure.InstanceId,
            DefinitionId = p.Structure.DefinitionId,
            GridX = p.Structure.GridX,
            GridY = p.Structure.GridY,
            Width = p.Structure.Width,
            Height = p.Structure.Height,
            Rotation = p.Structure.Rotation,
            IsCorridor = p.Structure.IsCorridor,
            AssignedScpId = p.Structure.AssignedScpId,
            ContainmentStatus = p.Structure.ContainmentStatus,
            Floor = (int)p.Floor,
            LinkGroupId = p.Structure.LinkGroupId,
            Powered = p.Structure.Powered,
            UpgradeLevel = p.Structure.UpgradeLevel,
            UpgradeCompleteAtMinute = p.Structure.UpgradeCompleteAtMinute,
            ConstructionKind = (int)p.Structure.ConstructionKind,
            WorkRequiredMinutes = p.Structure.WorkRequiredMinutes,
            WorkDoneMinutes = p.Structure.WorkDoneMinutes,
            BonusPowerDraw = p.Structure.BonusPowerDraw,
            BonusMaintenance = p.Structure.BonusMaintenance,
            BonusStaffRequired = p.Structure.BonusStaffRequired,
            BonusResearchSpeed = p.Structure.BonusResearchSpeed,
            TempContainmentExpiresAtMinute = p.Structure.TempContainmentExpiresAtMinute,
            TempDegradationLevel = p.Structure.TempDegradationLevel,
            ActiveMeasureIds = p.Structure.ActiveMeasureIds.ToList(),
            EvacGrade = (int)p.Structure.EvacGrade,
            ThrottleNormallyClosed = p.Structure.ThrottleNormallyClosed,
            HadBreachHistory = p.Structure.HadBreachHistory,
            ObjectFailureKind = (int)p.Structure.ObjectFailureKind,
            BuiltAtMinute = p.Structure.BuiltAtMinute,
        }).ToList();

        // An SCP transfer is saved only when one is under way. Otherwise ActiveScpTransfer is left
        // unassigned.
        if (world.ActiveScpTransfer != null)
        {
            // Escort staff ids become a new list. The source and target rooms, RequiredSecurity
            // and ScpEnRoute are copied as they stand.
            gameSave.ActiveScpTransfer = new ScpTransferSave
            {
                ScpId = world.ActiveScpTransfer.ScpId,
                SourceRoomId = world.ActiveScpTransfer.SourceRoomId,
                TargetRoomId = world.ActiveScpTransfer.TargetRoomId,
                RequiredSecurity = world.ActiveScpTransfer.RequiredSecurity,
                EscortStaffIds = world.ActiveScpTransfer.EscortStaffIds.ToList(),
                ScpEnRoute = world.ActiveScpTransfer.ScpEnRoute,
            };
        }

        // An active recontainment follows the same rule as the transfer: it is left unassigned
        // when null, and HoldSeconds is the only progress value it keeps.
        if (world.ActiveRecontainment != null)
        {
            gameSave.ActiveRecontainment = new ActiveRecontainmentSave
            {
                ScpDefinitionId = world.ActiveRecontainment.ScpDefinitionId,
                TargetRoomId = world.ActiveRecontainment.TargetRoomId,
                HoldSeconds = world.ActiveRecontainment.HoldSeconds,
            };
        }

        // Manual recontainment counts become a new dictionary with the same keys and values.
        gameSave.ScpManualRecontainCount = new Dictionary<string, int>(world.ScpManualRecontainCount);
        gameSave.UnlockedContainmentMeasures = world.UnlockedContainmentMeasures.ToList();
        // Each squad becomes a record with Kind, Status and EquippedLoadout saved by name. Drill
        // bonuses are nested records saved with their expiry minutes, so a bonus that has already
        // expired is still written if the list still holds it. Operative ids become a new list for
        // each squad. The drill and recon targets are saved with their completion minutes.
        gameSave.MtfSquads = world.MtfSquads.Select(s => new MtfSquadSave
        {
            Id = s.Id,
            Designation = s.Designation,
            Kind = s.Kind.ToString(),
            SpecialTaskForceId = s.SpecialTaskForceId,
            OperativeIds = s.OperativeIds.ToList(),
            Status = s.Status.ToString(),
            AvailableAfterMinute = s.AvailableAfterMinute,
            RenameRollsRemaining = s.RenameRollsRemaining,
            EquippedLoadout = s.EquippedLoadout.ToString(),
            PendingReplacementSlots = s.PendingReplacementSlots,
            CommanderId = s.CommanderId,
            Fatigue = s.Fatigue,
            ConsecutiveMissions = s.ConsecutiveMissions,
            LastMissionCompletedMinute = s.LastMissionCompletedMinute,
            DrillBonuses = s.DrillBonuses.Select(b => new MtfSquadDrillBonusSave
            {
                ScpDefinitionId = b.ScpDefinitionId,
                Bonus = b.Bonus,
                ExpiresAtMinute = b.ExpiresAtMinute,
            }).ToList(),
            DrillTargetScpId = s.DrillTargetScpId,
            DrillCompleteAtMinute = s.DrillCompleteAtMinute,
            IsReconMission = s.IsReconMission,
            ReconTargetScpId = s.ReconTargetScpId,
            ReconCompleteAtMinute = s.ReconCompleteAtMinute,
            InsigniaId = s.InsigniaId,
            UseVehicleByDefault = s.UseVehicleByDefault,
        }).ToList();
        // The dispatch, recall and coordinated-B squad selections are saved as plain ids, whether
        // or not a matching squad exists.
        gameSave.SelectedDispatchSquadId = world.SelectedDispatchSquadId;
        gameSave.SelectedRecallSquadId = world.SelectedRecallSquadId;
        gameSave.SelectedCoordinatedSquadBId = world.SelectedCoordinatedSquadBId;
        // Every deployment is saved in full, including Phase, EntryDelayRemainingSeconds,
        // DeploymentStartedMinute, the ammunition and friendly-fire accumulators and the three
        // vehicle flags. Partial accumulator values and a remaining entry delay are therefore
        // captured as they are at save time.
        gameSave.ActiveMtfDeployments = world.ActiveMtfDeployments.Select(d => new ActiveMtfDeploymentSave
        {
            DeploymentId = d.DeploymentId,
            SquadId = d.SquadId,
            ScpDefinitionId = d.ScpDefinitionId,
            TargetRoomId = d.TargetRoomId,
            HoldSeconds = d.HoldSeconds,
            IsRecallMission = d.IsRecallMission,
            MissionKind = d.MissionKind.ToString(),
            TrappedPersonIds = d.TrappedPersonIds.ToList(),
            RescueDeadlineMinute = d.RescueDeadlineMinute,
            CoordinatedBonus = d.CoordinatedBonus,
            IsCoordinatedMission = d.IsCoordinatedMission,
            Phase = d.Phase.ToString(),
            EntryDelayRemainingSeconds = d.EntryDelayRemainingSeconds,
            DeploymentStartedMinute = d.DeploymentStartedMinute,
            SustainedAmmoAccumulator = d.SustainedAmmoAccumulator,
            FriendlyFireCheckAccumulator = d.FriendlyFireCheckAccumulator,
            UseVehicle = d.UseVehicle,
            VehicleAttentionApplied = d.VehicleAttentionApplied,
            VehicleSurfaceAttentionApplied = d.VehicleSurfaceAttentionApplied,
        }).ToList();
        // The first deployment, if there is one, is also written to the single ActiveMtfDeployment
        // field, and null is written when the list is empty. This copy has only eleven fields.
        // Phase, entry delay, start minute, both accumulators and the vehicle flags are left out,
        // so the full state exists only in ActiveMtfDeployments. With deployments [A, B], the list
        // holds two full records and the single field holds a trimmed copy of A.
        gameSave.ActiveMtfDeployment = world.ActiveMtfDeployments.FirstOrDefault() is { } primary
            ? new ActiveMtfDeploymentSave
            {
                DeploymentId = primary.DeploymentId,
                SquadId = primary.SquadId,
                ScpDefinitionId = primary.ScpDefinitionId,
                TargetRoomId = primary.TargetRoomId,
                HoldSeconds = primary.HoldSeconds,
                IsRecallMission = primary.IsRecallMission,
                MissionKind = primary.MissionKind.ToString(),
                TrappedPersonIds = primary.TrappedPersonIds.ToList(),
                RescueDeadlineMinute = primary.RescueDeadlineMinute,
                CoordinatedBonus = primary.CoordinatedBonus,
                IsCoordinatedMission = primary.IsCoordinatedMission,
            }
            : null;
        // Certified sector keys and the sector-keyed review and audit maps are copied as they are.
        // Sector keys stay strings here, unlike the cell keys further down, which are parsed into
        // numbers.
        gameSave.CertifiedSectorKeys = world.CertifiedSectorKeys.ToList();
        gameSave.ZoneDensityReviewUntilMinute = new Dictionary<string, long>(world.ZoneDensityReviewUntilMinute);
        gameSave.SectorCertificationAuditDay = new Dictionary<string, long>(world.SectorCertificationAuditDay);
        // Memetic leak streaks are copied into a new dictionary, keyed the same way as the world's
        // map.
        gameSave.MemeticLeakStreakDays = new Dictionary<string, int>(world.MemeticLeakStreakDays);
        // Satellite attention and its last decay minute are saved as a pair. The decay minute
        // records when the value was last lowered.
        gameSave.SatelliteAttention = world.SatelliteAttention;
        gameSave.LastSatelliteDecayMinute = world.LastSatelliteDecayMinute;
        // Keys of deep structural assessments become a new string list. The assessment's progress
        // flags are saved separately, further down.
        gameSave.DeepStructuralAssessedKeys = world.DeepStructuralAssessedKeys.ToList();
        // Polluted cells are keyed by a floor:x:y string, which is split on ':' with each part
        // parsed by int.Parse. A key of "2:14:7" gives Floor 2, X 14, Y 7. Fewer than three parts
        // throws IndexOutOfRangeException, a non-numeric part throws FormatException and aborts
        // the whole build, and parts after the third are ignored. Source is cast to int.
        gameSave.PollutedCells = world.PollutedCells.Select(kv =>
        {
            // Split keeps empty segments, so a key such as "1::4" passes an empty string to
            // int.Parse and throws.
            var parts = kv.Key.Split(':');
            return new PollutionCellSave
            {
                Floor = int.Parse(parts[0]),
                X = int.Parse(parts[1]),
                Y = int.Parse(parts[2]),
                Intensity = kv.Value.Intensity,
                WorkRequiredMinutes = kv.Value.WorkRequiredMinutes,
                WorkDoneMinutes = kv.Value.WorkDoneMinutes,
                PurgeQueued = kv.Value.PurgeQueued,
                Source = (int)kv.Value.Source,
            };
        }).ToList();
        // Crystallized cells use the same floor:x:y key parsing and the same failure cases as
        // polluted cells. They also keep the source room and the purge work counters.
        gameSave.CrystallizedCells = world.CrystallizedCells.Select(kv =>
        {
            var parts = kv.Key.Split(':');
            return new CrystallizationCellSave
            {
                Floor = int.Parse(parts[0]),
                X = int.Parse(parts[1]),
                Y = int.Parse(parts[2]),
                Progress = kv.Value.Progress,
                SourceRoomId = kv.Value.SourceRoomId,
                WorkRequiredMinutes = kv.Value.WorkRequiredMinutes,
                WorkDoneMinutes = kv.Value.WorkDoneMinutes,
                PurgeQueued = kv.Value.PurgeQueued,
            };
        }).ToList();
        gameSave.Scp087Descent = new Scp087DescentStateSave
        {
            Active = world.Scp087Descent.Active,
            SourceRoomId = world.Scp087Descent.SourceRoomId,
            DepthMeters = world.Scp087Descent.DepthMeters,
            RescueDeadlineMinute = world.Scp087Descent.RescueDeadlineMinute,
            TrappedPersonIds = world.Scp087Descent.TrappedPersonIds.ToList(),
            KnockingActive = world.Scp087Descent.KnockingActive,
            LastKnockMinute = world.Scp087Descent.LastKnockMinute,
            CompletedDescents = world.Scp087Descent.CompletedDescents,
            Encountered0871 = world.Scp087Descent.Encountered0871,
        };
        gameSave.Scp096WitnessChain = world.Scp096WitnessChain.Select(w => new Scp096WitnessExposureSave
        {
            PersonId = w.PersonId,
            Source = w.Source.ToString(),
            SinceMinute = w.SinceMinute,
        }).ToList();
        gameSave.Scp076Sarcophagus = world.Scp076Sarcophagus.Select(kv => new Scp076SarcophagusStateSave
        {
            RoomId = Guid.Parse(kv.Key),
            Integrity = kv.Value.Integrity,
            LastBreachMinute = kv.Value.LastBreachMinute,
            BreachCooldownUntilMinute = kv.Value.BreachCooldownUntilMinute,
            MaintenanceQueued = kv.Value.MaintenanceQueued,
            MaintenanceWorkDone = kv.Value.MaintenanceWorkDone,
        }).ToList();
        gameSave.Scp1048Replicas = world.Scp1048ReplicaCount.Select(kv => new Scp1048ReplicaSave
        {
            RoomId = Guid.Parse(kv.Key),
            ReplicaCount = kv.Value,
        }).ToList();
        gameSave.Scp1048ConfiscationQueued = world.Scp1048ConfiscationQueued.ToList();
        gameSave.Scp3008Retail = new Scp3008RetailStateSave
        {
            Active = world.Scp3008Retail.Active,
            SourceRoomId = world.Scp3008Retail.SourceRoomId,
            RescueDeadlineMinute = world.Scp3008Retail.RescueDeadlineMinute,
            TrappedPersonIds = world.Scp3008Retail.TrappedPersonIds.ToList(),
            HostilePhase = world.Scp3008Retail.HostilePhase,
        };
        // Pipe infestation cells use the same key parsing. They save spread progress, whether
        // sealing is queued, how much sealing work is done and the source SCP id.
        gameSave.PipeInfestationCells = world.PipeInfestationCells.Select(kv =>
        {
            var parts = kv.Key.Split(':');
            return new PipeInfestationCellSave
            {
                Floor = int.Parse(parts[0]),
                X = int.Parse(parts[1]),
                Y = int.Parse(parts[2]),
                SpreadProgress = kv.Value.SpreadProgress,
                SealQueued = kv.Value.SealQueued,
                SealWorkDone = kv.Value.SealWorkDone,
                SourceScpId = kv.Value.SourceScpId,
            };
        }).ToList();
        // Reality-weakened cells use the shared OverlayCellSave record. DaysActive goes into its
        // ExtraInt slot, so in this list ExtraInt holds the day count. Source is cast to int, and
        // seal work is saved as a required/done pair.
        gameSave.RealityWeakenedCells = world.RealityWeakenedCells.Select(kv =>
        {
            var parts = kv.Key.Split(':');
            return new OverlayCellSave
            {
                Floor = int.Parse(parts[0]),
                X = int.Parse(parts[1]),
                Y = int.Parse(parts[2]),
                ExtraInt = kv.Value.DaysActive,
                Source = (int)kv.Value.Source,
                SealWorkRequired = kv.Value.SealWorkRequired,
                SealWorkDone = kv.Value.SealWorkDone,
            };
        }).ToList();
        // Terrain anomaly cells save only their parsed coordinates. The dictionary values are
        // never read, so any per-cell data they hold is not part of the save.
        gameSave.TerrainAnomalyCells = world.TerrainAnomalyCells.Select(kv =>
        {
            var parts = kv.Key.Split(':');
            return new OverlayCellSave { Floor = int.Parse(parts[0]), X = int.Parse(parts[1]), Y = int.Parse(parts[2]) };
        }).ToList();
        // The forecast keeps its last forecast day, the time-loop hint flag and every entry in
        // order. Each entry has its day offset, label, redaction and accuracy flags.
        gameSave.Scp152Forecast = new Scp152ForecastSave
        {
            LastForecastDay = world.Scp152Forecast.LastForecastDay,
            TimeLoopHintTriggered = world.Scp152Forecast.TimeLoopHintTriggered,
            Entries = world.Scp152Forecast.Entries.Select(e => new CrisisForecastEntrySave
            {
                DayOffset = e.DayOffset,
                Label = e.Label,
                IsRedacted = e.IsRedacted,
                IsAccurate = e.IsAccurate,
            }).ToList(),
        };
        // Vault records take RoomId from the dictionary value, not the key, so the key itself is
        // not written. Each record keeps its countdown and inspection state.
        gameSave.Scp2700Vaults = world.Scp2700Vaults.Select(kv => new Scp2700VaultSave
        {
            RoomId = kv.Value.RoomId,
            AssignedAtMinute = kv.Value.AssignedAtMinute,
            CountdownDaysRemaining = kv.Value.CountdownDaysRemaining,
            YkEventTriggered = kv.Value.YkEventTriggered,
            LastInspectionDay = kv.Value.LastInspectionDay,
        }).ToList();
        // Ritual records also take RoomId from the value and ignore the key. Only the zone debuff
        // days and the last window end day are kept.
        gameSave.Scp2845Rituals = world.Scp2845Rituals.Select(kv => new Scp2845RitualSave
        {
            RoomId = kv.Value.RoomId,
            ZoneDebuffDaysRemaining = kv.Value.ZoneDebuffDaysRemaining,
            LastWindowEndDay = kv.Value.LastWindowEndDay,
        }).ToList();
        // Three campaign flags are saved: the gate-guardian switch, the mail stage and the last
        // mail day.
        gameSave.CampaignFlags = new CampaignFlagsSave
        {
            Scp001GateGuardianEnabled = world.CampaignFlags.Scp001GateGuardianEnabled,
            Scp001MailStage = world.CampaignFlags.Scp001MailStage,
            Scp001LastMailDay = world.CampaignFlags.Scp001LastMailDay,
        };
        // The 2317 narrative keeps only its mail stage and last mail day.
        gameSave.Scp2317Narrative = new Scp2317NarrativeSave
        {
            MailStage = world.Scp2317Narrative.MailStage,
            LastMailDay = world.Scp2317Narrative.LastMailDay,
        };
        // The 5000 narrative keeps whether it is active, which part it has reached, the day of the
        // next part and whether its choice is resolved.
        gameSave.Scp5000Narrative = new Scp5000NarrativeSave
        {
            Active = world.Scp5000Narrative.Active,
            PartIndex = world.Scp5000Narrative.PartIndex,
            NextPartDay = world.Scp5000Narrative.NextPartDay,
            ChoiceResolved = world.Scp5000Narrative.ChoiceResolved,
        };
        // The narrative campaign and regional network are serialized by helpers of this partial
        // class, which receive the whole world.
        gameSave.NarrativeCampaign = SerializeNarrativeCampaign(world);
        gameSave.RegionalNetwork = SerializeRegionalNetwork(world);
        // Observation rotations are saved in order with the current observer, the manual override,
        // the shift end, the vacancy start and the last alert minute.
        gameSave.ObservationRotations = world.ObservationProcedure.Rotations.Select(r => new ObservationRotationSave
        {
            ScpId = r.ScpId,
            RoomId = r.RoomId,
            CurrentObserverId = r.CurrentObserverId,
            ShiftEndsAtMinute = r.ShiftEndsAtMinute,
            ManualOverrideObserverId = r.ManualOverrideObserverId,
            VacancySinceMinute = r.VacancySinceMinute,
            LastAlertMinute = r.LastAlertMinute,
        }).ToList();
        // Pending dual-authorization requests keep the first signer, the window end minute, the
        // SCP id and the reason, which is saved by name.
        gameSave.DualAuthPending = world.ContainmentProcedures.DualAuthPending.Select(p => new DualAuthPendingSave
        {
            RoomId = p.RoomId,
            FirstSecurityId = p.FirstSecurityId,
            WindowEndsAtMinute = p.WindowEndsAtMinute,
            Reason = p.Reason.ToString(),
            ScpId = p.ScpId,
        }).ToList();
        // Network isolation state comes from ContainmentProcedures. The streak map is copied into
        // a new dictionary, and the last remote-door minute and ethics case day are copied as
        // plain values.
        gameSave.NetworkIsolationStreakDays = new Dictionary<string, int>(world.ContainmentProcedures.NetworkIsolation.RemoteDoorEventStreakDays);
        gameSave.NetworkIsolationLastRemoteDoorMinute = world.ContainmentProcedures.NetworkIsolation.LastRemoteDoorEventMinute;
        gameSave.NetworkIsolationLastEthicsCaseDay = world.ContainmentProcedures.NetworkIsolation.LastEthicsCaseDay;
        // Burning corridor cells use the same floor:x:y parsing as the other cell maps. They keep
        // fire progress, the source room and suppression work.
        gameSave.BurningCorridorCells = world.BurningCorridorCells.Select(kv =>
        {
            var parts = kv.Key.Split(':');
            return new FireCellSave
            {
                Floor = int.Parse(parts[0]),
                X = int.Parse(parts[1]),
                Y = int.Parse(parts[2]),
                Progress = kv.Value.Progress,
                SourceRoomId = kv.Value.SourceRoomId,
                WorkRequiredMinutes = kv.Value.WorkRequiredMinutes,
                WorkDoneMinutes = kv.Value.WorkDoneMinutes,
                SuppressQueued = kv.Value.SuppressQueued,
            };
        }).ToList();
        // Scp055 memory keeps its clearness value and the minutes of its last decay and last
        // review alert.
        gameSave.Scp055Memory = new Scp055MemorySave
        {
            Clearness = world.Scp055Memory.Clearness,
            LastDecayMinute = world.Scp055Memory.LastDecayMinute,
            LastReviewAlertMinute = world.Scp055Memory.LastReviewAlertMinute,
        };
        // Host records parse the dictionary key with Guid.Parse, so a key that is not a valid GUID
        // string throws FormatException. Unlike the vault and ritual records, the room id here
        // comes from the key.
        gameSave.Scp035Hosts = world.Scp035Hosts.Select(kv => new Scp035HostSave
        {
            RoomId = Guid.Parse(kv.Key),
            CurrentHostPersonId = kv.Value.CurrentHostPersonId,
            HostHealthPercent = kv.Value.HostHealthPercent,
            RotationDueDay = kv.Value.RotationDueDay,
            OverdueDays = kv.Value.OverdueDays,
            LastHealthCheckDay = kv.Value.LastHealthCheckDay,
            LastMentalSpreadDay = kv.Value.LastMentalSpreadDay,
        }).ToList();
        // Every 682 execution attempt is saved in order, with its method by name. Both resistance
        // maps become new dictionaries. The execution window fields, mail flags and monthly
        // logging flag are copied as they stand.
        gameSave.Scp682Adaptive = new Scp682AdaptiveSave
        {
            ExecutionAttempts = world.Scp682Adaptive.ExecutionAttempts.Select(a => new Scp682ExecutionAttemptSave
            {
                GameMinute = a.GameMinute,
                Method = a.Method.ToString(),
                Summary = a.Summary,
            }).ToList(),
            MethodResistance = new Dictionary<string, float>(world.Scp682Adaptive.MethodResistance),
            MtfTacticResistance = new Dictionary<string, float>(world.Scp682Adaptive.MtfTacticResistance),
            AttemptsLast30Days = world.Scp682Adaptive.AttemptsLast30Days,
            LastAttemptDay = world.Scp682Adaptive.LastAttemptDay,
            ThreatBonusAccumulated = world.Scp682Adaptive.ThreatBonusAccumulated,
            NextExecutionWindowDay = world.Scp682Adaptive.NextExecutionWindowDay,
            WindowOpenUntilDay = world.Scp682Adaptive.WindowOpenUntilDay,
            WindowMissedCount = world.Scp682Adaptive.WindowMissedCount,
            WindowOpen = world.Scp682Adaptive.WindowOpen,
            WindowWarningMailSent = world.Scp682Adaptive.WindowWarningMailSent,
            WindowMandateMailSent = world.Scp682Adaptive.WindowMandateMailSent,
            WindowAttemptLoggedThisMonth = world.Scp682Adaptive.WindowAttemptLoggedThisMonth,
            LastCalendarClosedDay = world.Scp682Adaptive.LastCalendarClosedDay,
        };
        // 914 approval keeps both signatures, their shared validity minute, the reminder and
        // blocked-output minutes, and the TargetChangeWithoutApproval flag.
        gameSave.Scp914Approval = new Scp914ApprovalSave
        {
            EthicsSigned = world.Scp914Approval.EthicsSigned,
            ResearchSigned = world.Scp914Approval.ResearchSigned,
            SignaturesValidUntilMinute = world.Scp914Approval.SignaturesValidUntilMinute,
            LastOutputBlockedMinute = world.Scp914Approval.LastOutputBlockedMinute,
            LastReminderMinute = world.Scp914Approval.LastReminderMinute,
            TargetChangeWithoutApproval = world.Scp914Approval.TargetChangeWithoutApproval,
        };
        // The 2521 ban keeps only a violation count and the minute of the last violation.
        gameSave.Scp2521Ban = new Scp2521BanSave
        {
            ViolationCount = world.Scp2521Ban.ViolationCount,
            LastViolationMinute = world.Scp2521Ban.LastViolationMinute,
        };
        // Egg records parse the room key with Guid.Parse and fail on a non-GUID key, as the host
        // records do. Scan, alert and hatch fields are copied raw.
        gameSave.Scp3199Eggs = world.Scp3199Eggs.Select(kv => new Scp3199EggSave
        {
            RoomId = Guid.Parse(kv.Key),
            EggActivityPercent = kv.Value.EggActivityPercent,
            NextScanDueDay = kv.Value.NextScanDueDay,
            OverdueScanDays = kv.Value.OverdueScanDays,
            LastScanDay = kv.Value.LastScanDay,
            LastHighActivityAlertMinute = kv.Value.LastHighActivityAlertMinute,
            MiniBreachWindowActive = kv.Value.MiniBreachWindowActive,
            HatchCountdownHours = kv.Value.HatchCountdownHours,
            HatchStage = kv.Value.HatchStage,
            LastHatchRollDay = kv.Value.LastHatchRollDay,
        }).ToList();
        // Playback records also parse their keys as GUIDs. Reason is saved by name, and both alert
        // flags and the exposure figures are kept.
        gameSave.Scp066Playback = world.Scp066Playback.Select(kv => new Scp066PlaybackSave
        {
            RoomId = Guid.Parse(kv.Key),
            PlaybackEndsMinute = kv.Value.PlaybackEndsMinute,
            Reason = kv.Value.Reason.ToString(),
            EvacuationAlertSent = kv.Value.EvacuationAlertSent,
            CriticalAlertSent = kv.Value.CriticalAlertSent,
            PeakExposedCount = kv.Value.PeakExposedCount,
            HighExposureMinutes = kv.Value.HighExposureMinutes,
        }).ToList();
        // Fallen sectors keep their string key as SectorKey, with no parsing, along with
        // casualties, the broadcast flag and purge scheduling.
        gameSave.FallenSectors = world.FallenSectors.Select(kv => new FallenSectorSave
        {
            SectorKey = kv.Key,
            FallenSinceMinute = kv.Value.FallenSinceMinute,
            CasualtyCount = kv.Value.CasualtyCount,
            BroadcastSent = kv.Value.BroadcastSent,
            PurgeDueMinute = kv.Value.PurgeDueMinute,
            PurgeQueued = kv.Value.PurgeQueued,
        }).ToList();
        // Nuclear-damaged sectors keep the detonation minute, the minute until which building is
        // blocked, and the warhead type by name.
        gameSave.NuclearDamagedSectors = world.NuclearDamagedSectors.Select(kv => new NuclearSectorSave
        {
            SectorKey = kv.Key,
            DetonatedAtMinute = kv.Value.DetonatedAtMinute,
            BuildBlockedUntilMinute = kv.Value.BuildBlockedUntilMinute,
            WarheadType = kv.Value.WarheadType.ToString(),
        }).ToList();
        // Warhead launch authorization is serialized by a helper of this partial class.
        gameSave.WarheadLaunchAuth = SerializeWarheadLaunchAuth(world);
        // Silo maintenance records take RoomId straight from the key, without parsing. The 14-, 7-
        // and 3-unit warning flags are saved separately, so each one that was sent stays marked.
        gameSave.WarheadSilos = world.WarheadSilos.Select(kv => new WarheadSiloMaintenanceSave
        {
            RoomId = kv.Key,
            NextDueMinute = kv.Value.NextDueMinute,
            ScheduledStartMinute = kv.Value.ScheduledStartMinute,
            InMaintenanceUntilMinute = kv.Value.InMaintenanceUntilMinute,
            Warning14Sent = kv.Value.Warning14Sent,
            Warning7Sent = kv.Value.Warning7Sent,
            Warning3Sent = kv.Value.Warning3Sent,
            Deactivated = kv.Value.Deactivated,
        }).ToList();
        // Whether the O57 salvo veto has been used is saved as a single flag.
        gameSave.O57SalvoVetoUsed = world.O57SalvoVetoUsed;
        // The chemical seal is serialized by its helper. Contaminated sectors are then listed with
        // their seal and build-block minutes.
        gameSave.ChemicalSeal = SerializeChemicalSeal(world);
        gameSave.ChemicalContaminatedSectors = world.ChemicalContaminatedSectors.Select(kv => new ChemicalContaminationSave
        {
            SectorKey = kv.Key,
            SealedAtMinute = kv.Value.SealedAtMinute,
            BuildBlockedUntilMinute = kv.Value.BuildBlockedUntilMinute,
        }).ToList();
        // Radiation recon goes through its helper. Sectors where recon made contact become a new
        // list.
        gameSave.RadiationRecon = SerializeRadiationRecon(world);
        gameSave.RadiationReconContactSectors = world.RadiationReconContactSectors.ToList();
        // Perimeter defense is saved as one record whether or not it is active, so an inactive
        // defense still writes its last HP, breach attempts and alert flags.
        gameSave.PerimeterDefense = new PerimeterDefenseSave
        {
            Active = world.PerimeterDefense.Active,
            ScpDefinitionId = world.PerimeterDefense.ScpDefinitionId,
            Hp = world.PerimeterDefense.Hp,
            EngagedSinceMinute = world.PerimeterDefense.EngagedSinceMinute,
            BreachAttempts = world.PerimeterDefense.BreachAttempts,
            LowHpAlertSent = world.PerimeterDefense.LowHpAlertSent,
            EngagementAlertSent = world.PerimeterDefense.EngagementAlertSent,
        };
        // The face-cover order is saved with its activity window, its issue minute, whether it was
        // widened to a full floor, and the minute its chain threshold was met.
        gameSave.SiteWideFaceCoverOrder = new SiteWideFaceCoverOrderSave
        {
            Active = world.SiteWideFaceCoverOrder.Active,
            ActiveUntilMinute = world.SiteWideFaceCoverOrder.ActiveUntilMinute,
            IssuedAtMinute = world.SiteWideFaceCoverOrder.IssuedAtMinute,
            ExpandedToFullFloor = world.SiteWideFaceCoverOrder.ExpandedToFullFloor,
            ChainThresholdMetMinute = world.SiteWideFaceCoverOrder.ChainThresholdMetMinute,
        };
        // The last multi-breach coordination minute is saved as a plain value.
        gameSave.LastMultiBreachCoordMinute = world.LastMultiBreachCoordMinute;
        // Breach incidents are archived in order, open and closed alike. ResolutionMethod is cast
        // to int, while the SCP name and sector key stay strings.
        gameSave.BreachIncidentArchive = world.BreachIncidentArchive.Select(r => new BreachIncidentRecordSave
        {
            IncidentId = r.IncidentId,
            ScpId = r.ScpId,
            RoomId = r.RoomId,
            StartedMinute = r.StartedMinute,
            EndedMinute = r.EndedMinute,
            PeakEscalationStage = r.PeakEscalationStage,
            StaffCasualties = r.StaffCasualties,
            ResolutionMethod = (int)r.ResolutionMethod,
            FineAmount = r.FineAmount,
            SectorKey = r.SectorKey,
            IsClosed = r.IsClosed,
            ScpName = r.ScpName,
        }).ToList();
        // SerializeAlertRule is passed as a method group and maps each rule in order.
        gameSave.AlertRules = world.AlertRules.Select(SerializeAlertRule).ToList();
        // The last broadcast days of the threat radar, finance waterfall and map bookmark are
        // saved as three separate values.
        gameSave.LastThreatRadarBroadcastDay = world.LastThreatRadarBroadcastDay;
        gameSave.LastFinanceWaterfallBroadcastDay = world.LastFinanceWaterfallBroadcastDay;
        gameSave.LastMapBookmarkBroadcastDay = world.LastMapBookmarkBroadcastDay;
        // Settlement history is mapped record by record through SerializeSettlementRecord, keeping
        // its order.
        gameSave.SettlementHistory = world.SettlementHistory.Select(SerializeSettlementRecord).ToList();
        // Behavior graph and event package states come from the modding runtimes' Export methods,
        // which receive the world, and are stored as returned.
        gameSave.BehaviorGraphStates = Modding.Declarative.BehaviorGraphRuntime.Export(world);
        gameSave.EventPackageStates = Modding.Declarative.EventPackageRuntime.Export(world);
        // The three wave sections are built by Export helpers of this partial class, one per wave.
        gameSave.WaveE28 = ExportWaveE28(world);
        gameSave.WaveE29 = ExportWaveE29(world);
        gameSave.WaveE29C = ExportWaveE29C(world);
        // Each loaded mod is saved with its id, version, enabled flag and load order.
        gameSave.LoadedMods = world.LoadedModSnapshots
            .Select(m => new Modding.ModSaveEntry
            {
                Id = m.Id,
                Version = m.Version,
                Enabled = m.Enabled,
                LoadOrder = m.LoadOrder,
            })
            .ToList();
        // These three script maps are copied with an explicit ordinal comparer, so the saved
        // dictionaries compare keys by exact characters whatever comparer the source maps use.
        gameSave.ModScriptFlags = new Dictionary<string, bool>(world.ModScriptFlags, StringComparer.Ordinal);
        gameSave.EventScriptCooldownUntil = new Dictionary<string, long>(world.EventScriptCooldownUntil, StringComparer.Ordinal);
        gameSave.EventScriptLastDay = new Dictionary<string, int>(world.EventScriptLastDay, StringComparer.Ordinal);
        // Adaptive recontainment entries use the SCP id key as ScpId, with the failure streak, the
        // permanent threat bonus and two timing minutes.
        gameSave.ScpRecontainAdaptive = world.ScpRecontainAdaptive.Select(kv => new ScpRecontainAdaptiveSave
        {
            ScpId = kv.Key,
            FailureStreak = kv.Value.FailureStreak,
            PermanentThreatBonus = kv.Value.PermanentThreatBonus,
            LastFailureMinute = kv.Value.LastFailureMinute,
            OperationStartedMinute = kv.Value.OperationStartedMinute,
        }).ToList();
        // A memetic breach is saved as one record with its active SCP id, stage, start minute,
        // last tick minute and the stage-4 ethics flag.
        gameSave.MemeticBreach = new MemeticBreachSave
        {
            ActiveScpId = world.MemeticBreach.ActiveScpId,
            Stage = world.MemeticBreach.Stage,
            StartedMinute = world.MemeticBreach.StartedMinute,
            LastTickMinute = world.MemeticBreach.LastTickMinute,
            Stage4EthicsOpened = world.MemeticBreach.Stage4EthicsOpened,
        };
        // Civilian casualties, GOC attention and the global anomaly index are world-level figures
        // copied as they are.
        gameSave.AbstractCivilianCasualties = world.AbstractCivilianCasualties;
        gameSave.GocAttentionLevel = world.GocAttentionLevel;
        gameSave.GlobalAnomalyIndex = world.GlobalAnomalyIndex;
        // GOC observer, both GOC waves, the faction wave, random crises and the headquarters audit
        // are each serialized by their own helper, with the world passed in.
        gameSave.GocObserver = SerializeGocObserver(world);
        gameSave.GocWaveB = SerializeGocWaveB(world);
        gameSave.GocWaveC = SerializeGocWaveC(world);
        gameSave.FactionWave = SerializeFactionWave(world);
        gameSave.RandomCrisisWave = SerializeRandomCrisisWave(world);
        gameSave.HeadquartersAudit = SerializeHeadquartersAudit(world);
        // The stage-5 civilian baseline flag is saved on its own, next to the casualty figures
        // above.
        gameSave.Stage5CivilianBaselineApplied = world.Stage5CivilianBaselineApplied;
        // Each isolation zone saves its floor as an int and its cells as pairs built from each
        // tuple's Item1 and Item2 as X and Y. For example, a cell tuple (4, 9) becomes X 4, Y 9.
        // Deployment timing and both flags are copied as they are.
        gameSave.ActiveIsolationZones = world.ActiveIsolationZones.Select(z => new IsolationZoneSave
        {
            ZoneId = z.ZoneId,
            Floor = (int)z.Floor,
            Cells = z.Cells.Select(c => new IsolationZoneCellSave { X = c.Item1, Y = c.Item2 }).ToList(),
            DeployStartedMinute = z.DeployStartedMinute,
            ActiveUntilMinute = z.ActiveUntilMinute,
            DeployComplete = z.DeployComplete,
            ExpiryAlertSent = z.ExpiryAlertSent,
        }).ToList();
        // The breach drill is saved whether or not one is running, so the completed count and
        // readiness window survive between drills.
        gameSave.BreachDrill = new BreachDrillSave
        {
            InProgress = world.BreachDrill.InProgress,
            StartedMinute = world.BreachDrill.StartedMinute,
            CompletesAtMinute = world.BreachDrill.CompletesAtMinute,
            ReadinessUntilMinute = world.BreachDrill.ReadinessUntilMinute,
            LastCompletedMinute = world.BreachDrill.LastCompletedMinute,
            CompletedCount = world.BreachDrill.CompletedCount,
        };
        // A joint exercise keeps its timing, its audit buff window and a new list of participating
        // squad ids.
        gameSave.JointExercise = new JointExerciseSave
        {
            InProgress = world.JointExercise.InProgress,
            StartedMinute = world.JointExercise.StartedMinute,
            CompletesAtMinute = world.JointExercise.CompletesAtMinute,
            LastCompletedMinute = world.JointExercise.LastCompletedMinute,
            AuditBuffUntilMinute = world.JointExercise.AuditBuffUntilMinute,
            ParticipatingSquadIds = world.JointExercise.ParticipatingSquadIds.ToList(),
        };
        // Whether the insignia introduction mail was sent is saved, followed by the research
        // approval ids and recovered breach samples as new lists.
        gameSave.MtfInsigniaIntroMailSent = world.MtfInsigniaIntroMailSent;
        gameSave.EthicsApprovedResearchIds = world.EthicsApprovedResearchIds.ToList();
        gameSave.RecoveredBreachSamples = world.RecoveredBreachSamples.ToList();
        // Four research maps are copied into new dictionaries: accident cooldowns, the failed
        // sample library, reverse-breach rate multipliers and ethics denial deadlines.
        gameSave.ResearchAccidentCooldownUntil = new Dictionary<string, long>(world.ResearchAccidentCooldownUntil);
        gameSave.FailedSampleLibrary = new Dictionary<string, int>(world.FailedSampleLibrary);
        gameSave.ScpReverseBreachRateMultiplier = new Dictionary<string, float>(world.ScpReverseBreachRateMultiplier);
        gameSave.ResearchEthicsDeniedUntil = new Dictionary<string, long>(world.ResearchEthicsDeniedUntil);
        // Corrosion trail cells use the same floor:x:y parsing as the other cell maps. They keep
        // their intensity, creation minute and whether neutralization is queued.
        gameSave.CorrosionTrailCells = world.CorrosionTrailCells.Select(kv =>
        {
            var parts = kv.Key.Split(':');
            return new CorrosionTrailCellSave
            {
                Floor = int.Parse(parts[0]),
                X = int.Parse(parts[1]),
                Y = int.Parse(parts[2]),
                Intensity = kv.Value.Intensity,
                CreatedAtMinute = kv.Value.CreatedAtMinute,
                NeutralizeQueued = kv.Value.NeutralizeQueued,
            };
        }).ToList();
        // 178 goggle stock and capacity are read from Logistics, unlike the other logistics
        // values, which sit in the initializer.
        gameSave.Scp178GogglesStock = world.Logistics.Scp178GogglesStock;
        gameSave.Scp178GogglesCapacity = world.Logistics.Scp178GogglesCapacity;
        // The deep structural assessment's completion minute and in-progress flag sit next to each
        // other here. The keys of finished assessments are saved further up.
        gameSave.DeepStructuralAssessmentCompleteAtMinute = world.DeepStructuralAssessmentCompleteAtMinute;
        gameSave.DeepStructuralAssessmentInProgress = world.DeepStructuralAssessmentInProgress;
        // Zone compliance keeps the last audit day and whether a violation is active.
        gameSave.ZoneComplianceLastAuditDay = world.ZoneComplianceLastAuditDay;
        gameSave.ZoneComplianceViolationActive = world.ZoneComplianceViolationActive;
        // Each entry in the power shed order is saved through ToString, in list order, so the
        // order itself is kept.
        gameSave.PowerShedOrder = world.PowerNetwork.ShedOrder.Select(c => c.ToString()).ToList();
        // The diesel reserve and the forced HCZ shedding flag are copied from PowerNetwork as
        // plain values.
        gameSave.DieselFuelReserve = world.PowerNetwork.DieselFuelReserve;
        gameSave.ForceHczShedding = world.PowerNetwork.ForceHczShedding;
        // Nuclear maintenance records use the dictionary key as RoomId. The forced shutdown minute
        // and the three warning flags are saved per plant.
        gameSave.NuclearMaintenance = world.PowerNetwork.Nuclear.Select(kv => new NuclearMaintenanceSave
        {
            RoomId = kv.Key,
            NextDueMinute = kv.Value.NextDueMinute,
            ScheduledStartMinute = kv.Value.ScheduledStartMinute,
            InMaintenanceUntilMinute = kv.Value.InMaintenanceUntilMinute,
            ForcedShutdownUntilMinute = kv.Value.ForcedShutdownUntilMinute,
            Warning14Sent = kv.Value.Warning14Sent,
            Warning7Sent = kv.Value.Warning7Sent,
            Warning3Sent = kv.Value.Warning3Sent,
        }).ToList();
        // Keter UPS minutes are saved as one room id and minutes pair per dictionary entry.
        gameSave.KeterUps = world.PowerNetwork.KeterUpsMinutes.Select(kv => new KeterUpsSave
        {
            RoomId = kv.Key,
            Minutes = kv.Value,
        }).ToList();
        // The black start phase is saved by name, with its penalty end and the minute the blackout
        // began.
        gameSave.BlackStartPhase = world.PowerNetwork.BlackStart.ToString();
        gameSave.BlackStartPenaltyUntil = world.PowerNetwork.BlackStartPenaltyUntil;
        gameSave.BlackoutSinceMinute = world.PowerNetwork.BlackoutSinceMinute;
        // Geothermal efficiency and relay disabled-until values become lists of room id and value
        // pairs, one per map entry.
        gameSave.GeothermalEfficiency = world.PowerNetwork.GeothermalEfficiency.Select(kv => new GeothermalEfficiencySave
        {
            RoomId = kv.Key,
            Efficiency = kv.Value,
        }).ToList();
        gameSave.RelayDisabled = world.PowerNetwork.RelayDisabledUntil.Select(kv => new RelayDisabledSave
        {
            RoomId = kv.Key,
            DisabledUntilMinute = kv.Value,
        }).ToList();
        // The floor bus map key is cast to int and its source is saved by name, one record per
        // floor present in the map.
        gameSave.FloorBusSource = world.PowerNetwork.FloorBusSource.Select(kv => new FloorBusSourceSave
        {
            Floor = (int)kv.Key,
            Source = kv.Value.ToString(),
        }).ToList();
        // Consumption history samples are saved in order, each with its game minute and its actual
        // and expected draw.
        gameSave.PowerConsumptionHistory = world.PowerNetwork.ConsumptionHistory.Select(s => new PowerConsumptionSampleSave
        {
            GameMinute = s.GameMinute,
            Actual = s.Actual,
            Expected = s.Expected,
        }).ToList();
        // Peak-load warnings, the projected gap and the anomaly streak timing are copied as plain
        // values.
        gameSave.PeakLoadLastWarningDay = world.PowerNetwork.PeakLoadLastWarningDay;
        gameSave.ProjectedPowerGap = world.PowerNetwork.ProjectedPowerGap;
        gameSave.AnomalyStreakStartMinute = world.PowerNetwork.AnomalyStreakStartMinute;
        gameSave.LastAnomalyAlertMinute = world.PowerNetwork.LastAnomalyAlertMinute;
        // Powerline segments use the structure id key as StructureId, with the build minute, short
        // state and repair work.
        gameSave.PowerlineSegments = world.PowerNetwork.PowerlineSegments.Select(kv => new PowerlineSegmentSave
        {
            StructureId = kv.Key,
            BuiltAtMinute = kv.Value.BuiltAtMinute,
            IsShorted = kv.Value.IsShorted,
            RepairQueued = kv.Value.RepairQueued,
            WorkRequiredMinutes = kv.Value.WorkRequiredMinutes,
            WorkDoneMinutes = kv.Value.WorkDoneMinutes,
        }).ToList();

        // Monthly spend and cap pairs are saved for research, warhead research, conventional
        // research, construction and MTF. Each spent figure can be compared with its cap after
        // loading.
        gameSave.MonthResearchSpent = world.Finance.MonthResearchSpent;
        gameSave.MonthWarheadResearchSpent = world.Finance.MonthWarheadResearchSpent;
        gameSave.MonthConventionalResearchSpent = world.Finance.MonthConventionalResearchSpent;
        gameSave.MonthConstructionSpent = world.Finance.MonthConstructionSpent;
        gameSave.MonthMtfSpent = world.Finance.MonthMtfSpent;
        gameSave.MonthResearchCap = world.Finance.MonthResearchCap;
        gameSave.MonthWarheadResearchCap = world.Finance.MonthWarheadResearchCap;
        gameSave.MonthConventionalResearchCap = world.Finance.MonthConventionalResearchCap;
        gameSave.MonthConstructionCap = world.Finance.MonthConstructionCap;
        gameSave.MonthMtfCap = world.Finance.MonthMtfCap;
        gameSave.LastBudgetOverspendPenalty = world.Finance.LastBudgetOverspendPenalty;
        gameSave.BudgetPerformanceMultiplier = world.Finance.BudgetPerformanceMultiplier;
        gameSave.LastLeakFineTotal = world.Finance.LastLeakFineTotal;
        gameSave.LastRiskSurcharge = world.Finance.LastRiskSurcharge;
        // Leak fines already applied become a new dictionary, so later changes to the world's map
        // do not reach the save.
        gameSave.LeakFinesApplied = new Dictionary<string, bool>(world.Finance.LeakFinesApplied);
        gameSave.LastQuotaWarningDay = world.Finance.LastQuotaWarningDay;
        gameSave.O5GrantRemaining = world.Finance.O5GrantRemaining;
        // O5GrantCategory is nullable, so ?.ToString writes null when no grant category is set and
        // the name otherwise.
        gameSave.O5GrantCategory = world.Finance.O5GrantCategory?.ToString();
        gameSave.PeerRankPercentile = world.Finance.PeerRankPercentile;
        gameSave.PeerIncomeMultiplier = world.Finance.PeerIncomeMultiplier;
        gameSave.LastPeerRatingDay = world.Finance.LastPeerRatingDay;
        gameSave.PeerRatingSummary = world.Finance.PeerRatingSummary;
        // The insurance policy is saved by name, with the pending claims, last premium and change
        // day.
        gameSave.InsurancePolicy = world.Finance.InsurancePolicy.ToString();
        gameSave.PendingClaimsTotal = world.Finance.PendingClaimsTotal;
        gameSave.LastInsurancePremium = world.Finance.LastInsurancePremium;
        gameSave.LastInsurancePolicyChangeDay = world.Finance.LastInsurancePolicyChangeDay;
        gameSave.ClaimsBacklogSinceDay = world.Finance.ClaimsBacklogSinceDay;
        gameSave.LastDepreciationSurcharge = world.Finance.LastDepreciationSurcharge;
        // The projected MTF costs are saved as computed values, seven of them: dispatch, recall,
        // coordinated, recon, ammo resupply, vehicle surcharge and joint exercise.
        gameSave.ProjectedMtfDispatchCost = world.Finance.ProjectedMtfDispatchCost;
        gameSave.ProjectedMtfRecallCost = world.Finance.ProjectedMtfRecallCost;
        gameSave.ProjectedMtfCoordinatedCost = world.Finance.ProjectedMtfCoordinatedCost;
        gameSave.ProjectedMtfReconCost = world.Finance.ProjectedMtfReconCost;
        gameSave.ProjectedMtfAmmoResupplyCost = world.Finance.ProjectedMtfAmmoResupplyCost;
        gameSave.ProjectedMtfVehicleSurcharge = world.Finance.ProjectedMtfVehicleSurcharge;
        gameSave.ProjectedMtfJointExerciseCost = world.Finance.ProjectedMtfJointExerciseCost;
        // Reorganization, surprise audit and appeal window fields are copied raw. The appeal
        // snapshots keep the penalty and low score as they were when the window opened.
        gameSave.ReorganizationActive = world.Finance.ReorganizationActive;
        gameSave.ReorganizationUntilMinute = world.Finance.ReorganizationUntilMinute;
        gameSave.ReorganizationOfferPending = world.Finance.ReorganizationOfferPending;
        gameSave.ReorganizationUsed = world.Finance.ReorganizationUsed;
        gameSave.LastSurpriseAuditDay = world.Finance.LastSurpriseAuditDay;
        gameSave.SurpriseAuditPending = world.Finance.SurpriseAuditPending;
        gameSave.AppealWindowOpen = world.Finance.AppealWindowOpen;
        gameSave.AppealWindowUntilDay = world.Finance.AppealWindowUntilDay;
        gameSave.AppealSettlementDay = world.Finance.AppealSettlementDay;
        gameSave.AppealPenaltySnapshot = world.Finance.AppealPenaltySnapshot;
        gameSave.AppealSubmittedThisWindow = world.Finance.AppealSubmittedThisWindow;
        gameSave.AppealLowScoreSnapshot = world.Finance.AppealLowScoreSnapshot;
        // ActiveSponsorship is nullable and is saved as null when there is no sponsorship. Its KPI
        // baselines are the research points and unlocked tech count when it was signed.
        gameSave.ActiveSponsorship = world.Finance.ActiveSponsorship?.ToString();
        gameSave.SponsorshipSignedDay = world.Finance.SponsorshipSignedDay;
        gameSave.SponsorshipKpiBaselineResearchPoints = world.Finance.SponsorshipKpiBaselineResearchPoints;
        gameSave.SponsorshipKpiBaselineUnlockedTechs = world.Finance.SponsorshipKpiBaselineUnlockedTechs;
        gameSave.SponsorshipOfferPending = world.Finance.SponsorshipOfferPending;
        gameSave.SponsorshipCooldownUntilDay = world.Finance.SponsorshipCooldownUntilDay;
        gameSave.SponsorshipBioBreachThisMonth = world.Finance.SponsorshipBioBreachThisMonth;
        // Collaboration offer, activity, dates, leak risk and cooldown are copied as plain finance
        // values.
        gameSave.CollaborationOfferPending = world.Finance.CollaborationOfferPending;
        gameSave.CollaborationActive = world.Finance.CollaborationActive;
        gameSave.CollaborationSignedDay = world.Finance.CollaborationSignedDay;
        gameSave.CollaborationUntilDay = world.Finance.CollaborationUntilDay;
        gameSave.CollaborationLeakRisk = world.Finance.CollaborationLeakRisk;
        gameSave.CollaborationCooldownUntilDay = world.Finance.CollaborationCooldownUntilDay;
        gameSave.LastWarheadBudgetWarningDay = world.Finance.LastWarheadBudgetWarningDay;
        gameSave.InspectionBonusUntilDay = world.Finance.InspectionBonusUntilDay;
        // Each person becomes a flat record. Type, Injury, State, ranks, Trauma, shift, Clearance,
        // LeaveReason, the commander trait and Background are saved by name, and Floor and
        // NativeFloor are cast to int. The world's Background property is written under the name
        // DClassBackground. Each person gets new lists for certified SCP ids and classified
        // exposure. Sleeper and defector state is saved on every person, whatever their type.
        gameSave.Personnel = world.Personnel.Select(p => new PersonnelSave
        {
            Id = p.Id,
            Name = p.Name,
            Type = p.Type.ToString(),
            Hunger = p.Hunger,
            Fatigue = p.Fatigue,
            Hygiene = 100f,
            Health = p.Health,
            Injury = p.Injury.ToString(),
            MentalState = p.MentalState,
            Salary = p.Salary,
            PosX = p.PosX,
            PosY = p.PosY,
            TargetX = p.TargetX,
            TargetY = p.TargetY,
            Floor = (int)p.Floor,
            Evacuated = p.Evacuated,
            State = p.State.ToString(),
            AssignedRoomId = p.AssignedRoomId,
            HomeRoomId = p.HomeRoomId,
            HasManualOrder = p.HasManualOrder,
            CassieDirective = p.CassieDirective.ToString(),
            InterceptTargetInstanceId = p.InterceptTargetInstanceId,
            CriticalInjuryOnsetMinute = p.CriticalInjuryOnsetMinute,
            MtfTrainingProgress = p.MtfTrainingProgress,
            MtfReadiness = p.MtfReadiness,
            MtfPromotedAtMinute = p.MtfPromotedAtMinute,
            MtfSquadId = p.MtfSquadId,
            MtfReplacementTrainee = p.MtfReplacementTrainee,
            MtfReplacementTargetSquadId = p.MtfReplacementTargetSquadId,
            SecurityRank = p.SecurityRank.ToString(),
            Specialty = p.Specialty.ToString(),
            Trauma = p.Trauma.ToString(),
            TraumaSourceScpId = p.TraumaSourceScpId,
            TraumaOnsetMinute = p.TraumaOnsetMinute,
            TraumaTreatmentProgress = p.TraumaTreatmentProgress,
            OnMandatoryLeave = p.OnMandatoryLeave,
            AssignedShift = p.AssignedShift.ToString(),
            ScientistRank = p.ScientistRank.ToString(),
            MemeticResistanceTier = p.MemeticResistanceTier.ToString(),
            NativeFloor = (int)p.NativeFloor,
            CrossFloorSinceMinute = p.CrossFloorSinceMinute,
            IsContractor = p.IsContractor,
            ContractExpiresMinute = p.ContractExpiresMinute,
            CriticalBackupForRoomId = p.CriticalBackupForRoomId,
            HiredAtMinute = p.HiredAtMinute,
            MemeticTrainingCompleteAtMinute = p.MemeticTrainingCompleteAtMinute,
            EthicsTrainingCompleteAtMinute = p.EthicsTrainingCompleteAtMinute,
            LeaveReason = p.LeaveReason.ToString(),
            MandatoryLeaveUntilMinute = p.MandatoryLeaveUntilMinute,
            LowMentalSinceMinute = p.LowMentalSinceMinute,
            MtfMemeticCombatCompleteAtMinute = p.MtfMemeticCombatCompleteAtMinute,
            MtfMemeticCertifiedScpIds = p.MtfMemeticCertifiedScpIds.ToList(),
            MtfCommanderTrait = p.MtfCommanderTrait.ToString(),
            Clearance = p.Clearance.ToString(),
            ClassifiedScpExposure = p.ClassifiedScpExposure.ToList(),
            HasFamilyOnSite = p.HasFamilyOnSite,
            DClassBackground = p.Background.ToString(),
            IsCiSleeper = p.IsCiSleeper,
            SleeperSuspicionLevel = p.SleeperSuspicionLevel,
            SleeperLastActionMinute = p.SleeperLastActionMinute,
            IsCiDefector = p.IsCiDefector,
            DefectorUntilMinute = p.DefectorUntilMinute,
        }).ToList();

        // Each SCP entity saves its position, target, floor, behaviour timers and witnesses. Only
        // the first TrailCount trail points are kept; with TrailCount 3 and trail arrays of 16,
        // TrailX and TrailY each get 3 values. Take stops at the end of its source, so a count
        // above the array length saves the whole array, and zero or a negative count saves empty
        // lists.
        gameSave.ScpEntities = world.ScpEntities.Select(s => new ScpEntitySave
        {
            InstanceId = s.InstanceId,
            PackId = s.PackId,
            ScpDefinitionId = s.ScpDefinitionId,
            PosX = s.PosX,
            PosY = s.PosY,
            TargetX = s.TargetX,
            TargetY = s.TargetY,
            Floor = (int)s.Floor,
            IsLoose = s.IsLoose,
            IsChemStasis = s.IsChemStasis,
            LooseSinceMinute = s.LooseSinceMinute,
            BreachChaosUntilMinute = s.BreachChaosUntilMinute,
            EscalationStage = s.EscalationStage,
            ContainmentRoomId = s.ContainmentRoomId,
            HuntTargetPersonId = s.HuntTargetPersonId,
            MovementPhase = (int)s.MovementPhase,
            EnragedUntilMinute = s.EnragedUntilMinute,
            DistressUntilMinute = s.DistressUntilMinute,
            PrimaryWitnessId = s.PrimaryWitnessId,
            SecondaryWitnessId = s.SecondaryWitnessId,
            TeleportCooldown = s.TeleportCooldown,
            ErraticCooldown = s.ErraticCooldown,
            TrailCount = s.TrailCount,
            TrailX = s.TrailX.Take(s.TrailCount).ToList(),
            TrailY = s.TrailY.Take(s.TrailCount).ToList(),
        }).ToList();

        // Choice kinds are written as null when no choice applies. The Un, ransom, info-share and
        // Mcd kinds are null when equal to their None value. The Cog, Flesh, joint-op, Awcy,
        // epidemic, dream, convoy, rift and time-loop kinds are written only when their matching
        // Is flag is true. PropagandaKind and McdSelectedGoods become null through ?.ToString. Mod
        // mail choices are copied as new records, with Effects assigned as it stands.
        gameSave.Mails = world.Mails.Select(m => new MailSave
        {
            Id = m.Id,
            Sender = m.Sender,
            Subject = m.Subject,
            Body = m.Body,
            GameMinute = m.GameMinute,
            IsRead = m.IsRead,
            IsCiPropaganda = m.IsCiPropaganda,
            PropagandaActionTaken = m.PropagandaActionTaken,
            PropagandaKind = m.PropagandaKind?.ToString(),
            PropagandaVerified = m.PropagandaVerified,
            PropagandaVerifyDueMinute = m.PropagandaVerifyDueMinute,
            IsUnDiplomaticContact = m.IsUnDiplomaticContact,
            UnChoiceTaken = m.UnChoiceTaken,
            UnChoiceKind = m.UnChoiceKind == Goc.UnDiplomaticChoice.None ? null : m.UnChoiceKind.ToString(),
            IsGocDiplomaticRansom = m.IsGocDiplomaticRansom,
            GocRansomTargetScpId = m.GocRansomTargetScpId,
            GocRansomChoiceTaken = m.GocRansomChoiceTaken,
            GocRansomChoiceKind = m.GocRansomChoiceKind == Goc.GocRansomChoice.None ? null : m.GocRansomChoiceKind.ToString(),
            IsGocInfoShareProposal = m.IsGocInfoShareProposal,
            GocInfoShareChoiceTaken = m.GocInfoShareChoiceTaken,
            GocInfoShareChoiceKind = m.GocInfoShareChoiceKind == Goc.GocInfoShareChoice.None ? null : m.GocInfoShareChoiceKind.ToString(),
            IsShTheftWarning = m.IsShTheftWarning,
            ShTheftTargetScpId = m.ShTheftTargetScpId,
            IsMcdCatalog = m.IsMcdCatalog,
            McdChoiceTaken = m.McdChoiceTaken,
            McdChoiceKind = m.McdChoiceKind == MarshallCarter.McdCatalogChoice.None ? null : m.McdChoiceKind.ToString(),
            McdSelectedGoods = m.McdSelectedGoods?.ToString(),
            McdCatalogEntries = m.McdCatalogEntries.ToList(),
            IsCogContactMail = m.IsCogContactMail,
            IsCogInfiltrationMail = m.IsCogInfiltrationMail,
            IsCogIdeologyProposal = m.IsCogIdeologyProposal,
            CogChoiceTaken = m.CogChoiceTaken,
            CogContactChoiceKind = m.IsCogContactMail ? m.CogContactChoiceKind.ToString() : null,
            CogInfiltrationChoiceKind = m.IsCogInfiltrationMail ? m.CogInfiltrationChoiceKind.ToString() : null,
            CogIdeologyChoiceKind = m.IsCogIdeologyProposal ? m.CogIdeologyChoiceKind.ToString() : null,
            IsFleshWhisperMail = m.IsFleshWhisperMail,
            IsFleshCultContact = m.IsFleshCultContact,
            IsFleshRitualProposal = m.IsFleshRitualProposal,
            IsFleshConvergenceMail = m.IsFleshConvergenceMail,
            FleshChoiceTaken = m.FleshChoiceTaken,
            FleshWhisperChoiceKind = m.IsFleshWhisperMail ? m.FleshWhisperChoiceKind.ToString() : null,
            FleshContactChoiceKind = m.IsFleshCultContact ? m.FleshContactChoiceKind.ToString() : null,
            FleshRitualChoiceKind = m.IsFleshRitualProposal ? m.FleshRitualChoiceKind.ToString() : null,
            FleshConvergenceChoiceKind = m.IsFleshConvergenceMail ? m.FleshConvergenceChoiceKind.ToString() : null,
            IsGocJointOpProposal = m.IsGocJointOpProposal,
            GocJointOpTargetScpId = m.GocJointOpTargetScpId,
            GocJointOpChoiceTaken = m.GocJointOpChoiceTaken,
            GocJointOpChoiceKind = m.IsGocJointOpProposal ? m.GocJointOpChoiceKind.ToString() : null,
            IsAwcyInstallation = m.IsAwcyInstallation,
            AwcyChoiceTaken = m.AwcyChoiceTaken,
            AwcyChoiceKind = m.IsAwcyInstallation ? m.AwcyChoiceKind.ToString() : null,
            IsEpidemicQuarantine = m.IsEpidemicQuarantine,
            EpidemicChoiceTaken = m.EpidemicChoiceTaken,
            EpidemicChoiceKind = m.IsEpidemicQuarantine ? m.EpidemicChoiceKind.ToString() : null,
            IsDreamMemeticOutbreak = m.IsDreamMemeticOutbreak,
            DreamMemeticChoiceTaken = m.DreamMemeticChoiceTaken,
            DreamMemeticChoiceKind = m.IsDreamMemeticOutbreak ? m.DreamMemeticChoiceKind.ToString() : null,
            IsConvoyAmbushCrisis = m.IsConvoyAmbushCrisis,
            ConvoyAmbushChoiceTaken = m.ConvoyAmbushChoiceTaken,
            ConvoyAmbushChoiceKind = m.IsConvoyAmbushCrisis ? m.ConvoyAmbushChoiceKind.ToString() : null,
            IsRealityRiftCrisis = m.IsRealityRiftCrisis,
            RealityRiftChoiceTaken = m.RealityRiftChoiceTaken,
            RealityRiftChoiceKind = m.IsRealityRiftCrisis ? m.RealityRiftChoiceKind.ToString() : null,
            IsTimeLoopCrisis = m.IsTimeLoopCrisis,
            TimeLoopChoiceTaken = m.TimeLoopChoiceTaken,
            TimeLoopChoiceKind = m.IsTimeLoopCrisis ? m.TimeLoopChoiceKind.ToString() : null,
            ModMailPackageId = m.ModMailPackageId,
            ModMailChoices = m.ModMailChoices.Select(c => new Modding.Declarative.ModMailChoiceSave
            {
                Id = c.Id,
                Label = c.Label,
                Effects = c.Effects,
            }).ToList(),
            ModMailChoiceTaken = m.ModMailChoiceTaken,
            ModMailSelectedChoiceId = m.ModMailSelectedChoiceId,
        }).ToList();

        // The event log is saved in full and in order, with severity and category by name.
        gameSave.Events = world.EventLog.Select(e => new EventSave
        {
            Id = e.Id,
            Title = e.Title,
            Message = e.Message,
            Severity = e.Severity.ToString(),
            Category = e.Category.ToString(),
            GameMinute = e.GameMinute,
        }).ToList();

        // CASSIE state is serialized by its helper. Protocol rules are then saved with condition
        // and action by name and their SortOrder.
        gameSave.Cassie = SerializeCassieState(world);
        gameSave.CassieProtocolRules = world.CassieProtocol.Rules.Select(r => new CassieProtocolRuleSave
        {
            Id = r.Id,
            Enabled = r.Enabled,
            Condition = r.Condition.ToString(),
            Threshold = r.Threshold,
            ScpId = r.ScpId,
            Action = r.Action.ToString(),
            SortOrder = r.SortOrder,
        }).ToList();
        // The custom protocol switch and the protocol history, including whether each action was
        // executed, are copied in order.
        gameSave.CassieCustomProtocolEnabled = world.CassieProtocol.CustomProtocolEnabled;
        gameSave.CassieProtocolHistory = world.CassieProtocol.History.Select(h => new CassieProtocolHistorySave
        {
            GameMinute = h.GameMinute,
            RuleSummary = h.RuleSummary,
            ActionLabel = h.ActionLabel,
            Executed = h.Executed,
        }).ToList();
        // Automation is handled by its helper. Command history entries are saved in order with
        // their code, category, text and deception flag.
        gameSave.CassieAutomation = SerializeCassieAutomation(world);
        gameSave.CassieCommandHistory = world.CassieCommandHistory.Entries.Select(e => new CassieCommandHistorySave
        {
            GameMinute = e.GameMinute,
            GameDay = e.GameDay,
            Code = e.Code,
            Category = e.Category,
            Summary = e.Summary,
            Detail = e.Detail,
            WasDeceptive = e.WasDeceptive,
        }).ToList();
        // Broadcast acknowledgement and deception state each go through a helper. CI pressure and
        // insurgency follow, and the broadcast locale is copied as it is.
        gameSave.CassieBroadcastAck = SerializeCassieBroadcastAck(world);
        gameSave.CassieDeception = SerializeCassieDeception(world);
        gameSave.CiInfiltrationPressure = world.CiInfiltrationPressure;
        gameSave.CiInsurgency = SerializeCiInsurgency(world);
        gameSave.CassieBroadcastLocale = world.CassieBroadcastLocale;
        // Besides its structures, ViewFloor is the only value this method reads from Site, and it
        // is cast to int.
        gameSave.ViewFloor = (int)world.Site.ViewFloor;
        // Facility and warhead protocols and the zone cells are serialized by helpers. Announced
        // vertical link groups become a new list.
        gameSave.FacilityProtocol = SerializeFacilityProtocol(world);
        gameSave.WarheadProtocol = SerializeWarheadProtocol(world);
        gameSave.AnnouncedVerticalLinkGroups = world.AnnouncedVerticalLinkGroups.ToList();
        gameSave.ZoneCells = SerializeZoneCells(world);
        // Gate door runtimes come from the static GateDoorSystem.AllRuntimes map, so they are
        // captured from that map rather than from the world. Each keeps its phase by name and its
        // open progress.
        gameSave.GateDoors = GateDoorSystem.AllRuntimes.Select(kv => new GateDoorSave
        {
            InstanceId = kv.Key,
            Phase = kv.Value.Phase.ToString(),
            OpenProgress = kv.Value.OpenProgress,
        }).ToList();
        // Checkpoint doors reuse the GateDoorSave record type, so the two lists have the same
        // shape and are told apart only by the list they are in.
        gameSave.CheckpointDoors = CheckpointDoorSystem.AllRuntimes.Select(kv => new GateDoorSave
        {
            InstanceId = kv.Key,
            Phase = kv.Value.Phase.ToString(),
            OpenProgress = kv.Value.OpenProgress,
        }).ToList();
        // Tutorial progress, pause state and time scale are saved, so the save keeps the speed and
        // pause setting that were current at save time.
        gameSave.TutorialFinished = world.TutorialFinished;
        gameSave.TutorialStep = world.TutorialStep;
        gameSave.IsPaused = world.IsPaused;
        gameSave.TimeScale = world.TimeScale;
        gameSave.ChaosInsurgencyModActive = world.ChaosInsurgencyModActive;
        gameSave.MonthlyIncomePenalty = world.MonthlyIncomePenalty;
        // The event tick counter and last device fault minute come from the static EventSystem at
        // the moment of the build, not from the world.
        gameSave.EventTickCounter = EventSystem.GetTickCounter();
        gameSave.LastDeviceFaultGameMinute = EventSystem.GetLastDeviceFaultGameMinute();
        // Ethics censure, the investigation window, D-class approval, the D-class cap and its
        // hearing tier, the frozen replenish minute and the discipline count are copied from the
        // world.
        gameSave.EthicsCensureLevel = world.EthicsCensureLevel;
        gameSave.EthicsInvestigationUntilMinute = world.EthicsInvestigationUntilMinute;
        gameSave.DClassEthicsApproved = world.DClassEthicsApproved;
        gameSave.DClassApprovalPending = world.DClassApprovalPending;
        gameSave.EthicsApprovedDClassCap = world.EthicsApprovedDClassCap;
        gameSave.EthicsDClassCapHearingTier = world.EthicsDClassCapHearingTier;
        gameSave.DClassReplenishFrozenUntilMinute = world.DClassReplenishFrozenUntilMinute;
        gameSave.EthicsPublicDisciplineCount = world.EthicsPublicDisciplineCount;
        // Ethics advisor fields are read from HrDeep, not from the other ethics values on the
        // world.
        gameSave.EthicsAdvisorActive = world.HrDeep.EthicsAdvisor.Active;
        gameSave.EthicsAdvisorSignedDay = world.HrDeep.EthicsAdvisor.SignedDay;
        gameSave.EthicsAdvisorExpiresDay = world.HrDeep.EthicsAdvisor.ExpiresDay;
        gameSave.EthicsAdvisorCooldownUntilDay = world.HrDeep.EthicsAdvisor.CooldownUntilDay;
        // The committee faction bias is saved by name with its end minute. The schism flag and
        // supervision tech hash are copied as they are.
        gameSave.EthicsCommitteeFactionBias = world.EthicsCommitteeFactionBias.ToString();
        gameSave.EthicsCommitteeBiasUntilMinute = world.EthicsCommitteeBiasUntilMinute;
        gameSave.EthicsSchismResolved = world.EthicsSchismResolved;
        gameSave.EthicsResearchSupervisionTechHash = world.EthicsResearchSupervisionTechHash;
        gameSave.LastEthicsDisciplineMailDay = world.LastEthicsDisciplineMailDay;
        // Each ethics case goes through SerializeEthicsCase. The case counter and last routine
        // audit day come from the static EthicsSystem.
        gameSave.EthicsCases = world.EthicsCases.Select(SerializeEthicsCase).ToList();
        gameSave.EthicsCaseCounter = EthicsSystem.GetCaseCounter();
        gameSave.EthicsLastRoutineAuditDay = EthicsSystem.GetLastRoutineAuditDay();
        // Gate A breached SCP ids come from the static GateSystem and become a new list.
        gameSave.GateABreachedScpIds = GateSystem.GetGateABreachedScps().ToList();
        // The D-class counter is read from the static PersonnelBioDatabase, not from the world.
        gameSave.DClassCounter = PersonnelBioDatabase.GetDClassCounter();
        // FromProfile converts the world's difficulty profile into its save form.
        gameSave.Difficulty = Simulation.DifficultyProfileSave.FromProfile(world.Difficulty);
        gameSave.DailyChallengeBreachCount = world.DailyChallengeBreachCount;
        // Returns the finished save to the caller, which decides whether and where it is written.
        return gameSave;
    }
}
