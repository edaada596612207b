/*
 * Copies campaign, mission, regional-network and per-anomaly state between the live GameWorld and
 * its save records. Each restore method calls Reset on the live object before it reads anything,
 * so a null save record leaves whatever Reset sets. Enum-typed fields are written as names with
 * ToString and read back with TryParse, so a name that no longer matches leaves the reset value in
 * place instead of failing the load. RestoreActiveMission instead uses save.Version to decide
 * which fields a file can hold and migrates one old mission setting. ExportWaveE28 snapshots
 * logistics and several anomaly objects into one record, copying every collection into a new list.
 */
using System;
using System.Linq;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Save;

public static partial class SaveManager
{
    /// <summary>
    /// Fills world.NarrativeCampaign from a save record. The Add loops below add to the collections
    /// as Reset left them, so Reset must run before any copying and before the null check; with a
    /// null record the campaign keeps only what Reset sets.
    /// </summary>
    private static void RestoreNarrativeCampaign(GameWorld world, NarrativeCampaignSave save)
    {
        world.NarrativeCampaign.Reset();
        if (save == null)
            return;

        var n = world.NarrativeCampaign;
        n.OriginActStage = save.OriginActStage;
        n.OriginLastMailDay = save.OriginLastMailDay;
        n.OriginChapterPending = save.OriginChapterPending;
        n.OriginTutorialHookApplied = save.OriginTutorialHookApplied;
        foreach (var id in save.UnlockedCodexIds)
            n.UnlockedCodexIds.Add(id);
        foreach (var name in save.AchievedMilestones)
        {
            // Milestone names that fail to parse are skipped, so one unknown name drops only that
            // entry. Enum.TryParse is case-sensitive here and also accepts numeric text, so "3"
            // becomes (NarrativeMilestone)3 even if no member has that value.
            if (System.Enum.TryParse<NarrativeMilestone>(name, out var m))
                n.AchievedMilestones.Add(m);
        }
        // A null, empty or unknown overlay name makes TryParse return false, which leaves the
        // overlay at the value Reset gave it.
        if (System.Enum.TryParse<NarrativeMilestone>(save.PendingMilestoneOverlay, out var overlay))
            n.PendingMilestoneOverlay = overlay;
        n.ResearchNpcLastMailDay = save.ResearchNpcLastMailDay;
        n.SecurityNpcLastMailDay = save.SecurityNpcLastMailDay;
        n.SecurityNpcBreachTriggerDay = save.SecurityNpcBreachTriggerDay;
        foreach (var rid in save.LegacyRoomIds)
            n.LegacyRoomIds.Add(rid);
        n.FormerDirectorLogFragments = save.FormerDirectorLogFragments;
        n.FormerDirectorLogComplete = save.FormerDirectorLogComplete;
        n.SiteTransferOfferPending = save.SiteTransferOfferPending;
        n.SiteTransferOfferResolved = save.SiteTransferOfferResolved;
        n.GocSupervisionOfferPending = save.GocSupervisionOfferPending;
        n.GocSupervisionOfferResolved = save.GocSupervisionOfferResolved;
        n.MtfTutorialFinished = save.MtfTutorialFinished;
        n.EthicsTutorialFinished = save.EthicsTutorialFinished;
        n.MtfTutorialStep = save.MtfTutorialStep;
        n.EthicsTutorialStep = save.EthicsTutorialStep;
        n.O5VotePending = save.O5VotePending;
        n.O5VoteResolved = save.O5VoteResolved;
        // The save's O5VoteStance string maps onto the VoteStance property. If parsing fails, the
        // stance stays at its reset value while the three tallies below are still copied.
        if (System.Enum.TryParse<O5VoteStance>(save.O5VoteStance, out var voteStance))
            n.VoteStance = voteStance;
        n.O5VoteTallyFor = save.O5VoteTallyFor;
        n.O5VoteTallyAgainst = save.O5VoteTallyAgainst;
        n.O5VoteTallyAbstain = save.O5VoteTallyAbstain;
        n.SiteSubDesignation = save.SiteSubDesignation;
        n.SubDesignationEventPending = save.SubDesignationEventPending;
        n.SubDesignationEventResolved = save.SubDesignationEventResolved;
        n.MemeticReaderAcknowledged = save.MemeticReaderAcknowledged;
        n.ArchivistModeActive = save.ArchivistModeActive;
        n.LastArchivistSummaryDay = save.LastArchivistSummaryDay;
        // An event whose Kind fails to parse is dropped whole, including its Summary. Events that
        // parse are added in the order the save lists them.
        foreach (var ev in save.PendingTimelineEvents)
        {
            if (System.Enum.TryParse<NarrativeTimelineEventKind>(ev.Kind, out var k))
                n.PendingTimelineEvents.Add(new PendingTimelineEvent { Kind = k, Summary = ev.Summary });
        }
    }

    /// <summary>
    /// Builds a new ActiveMission from save.ActiveMission, so the caller must only call this when
    /// that record exists. Unlike the TryParse calls elsewhere, Enum.Parse throws on an unknown
    /// mission type name, so such a name stops the restore here.
    /// </summary>
    private static ActiveMission RestoreActiveMission(GameSave save)
    {
        var m = save.ActiveMission;
        var type = Enum.Parse<MissionType>(m.Type);
        var target = m.TargetValue;
        var balanceStreak = m.BalanceStreakDays;
        // Migrates saves written before version 80. Only MaintainBalance missions with a target
        // above 100 are changed: the target becomes 30 and the streak is rebuilt from Progress,
        // which itself is kept. Example: Progress 45 is at least 30, so the streak becomes 30;
        // Progress 12 gives a streak of 0.
        if (save.Version < 80 && type == MissionType.MaintainBalance && target > 100)
        {
            target = 30;
            balanceStreak = m.Progress >= target ? target : 0;
        }
        var flags = MissionFlags.None;
        // Flags are read only from version 80 on. On a failed parse, TryParse sets flags to its
        // default value, so the result is still the None-or-parsed value. Comma-separated names
        // such as "A, B" parse into combined flag values.
        if (save.Version >= 80 && !string.IsNullOrEmpty(m.Flags))
            Enum.TryParse(m.Flags, out flags);
        // Fields added in later formats are gated by version: chain data and DowngradeUsed need
        // 80, PublicDescription and NegotiationUsed need 81. Older files get null, 0 or false for
        // these no matter what the deserialized record holds.
        return new ActiveMission
        {
            Id = m.Id,
            Title = m.Title,
            Description = m.Description,
            PublicDescription = save.Version >= 81 ? m.PublicDescription : null,
            Type = type,
            TargetValue = target,
            Progress = m.Progress,
            BalanceStreakDays = balanceStreak,
            DeadlineMinute = m.DeadlineMinute,
            Reward = m.Reward,
            Penalty = m.Penalty,
            TargetScpId = m.TargetScpId,
            TargetTechId = m.TargetTechId,
            Flags = flags,
            DowngradeUsed = save.Version >= 80 && m.DowngradeUsed,
            NegotiationUsed = save.Version >= 81 && m.NegotiationUsed,
            ChainId = save.Version >= 80 ? m.ChainId : null,
            ChainStep = save.Version >= 80 ? m.ChainStep : 0,
            ChainTotal = save.Version >= 80 ? m.ChainTotal : 0,
            IsComplete = m.IsComplete,
            IsFailed = m.IsFailed
        };
    }

    /// <summary>
    /// Writes world.RegionalNetwork into a save record field by field. It must stay in step with
    /// RestoreRegionalNetwork: a field added here but not there is written and never read back. The
    /// five enum fields are stored as names so the restore can parse them with TryParse.
    /// </summary>
    private static RegionalNetworkSave SerializeRegionalNetwork(GameWorld world)
    {
        var s = world.RegionalNetwork;
        return new RegionalNetworkSave
        {
            InboundPhase = s.InboundPhase.ToString(),
            InboundScpId = s.InboundScpId,
            InboundSourceSite = s.InboundSourceSite,
            InboundProposalDeadlineMinute = s.InboundProposalDeadlineMinute,
            InboundArrivalMinute = s.InboundArrivalMinute,
            InboundLogisticsCost = s.InboundLogisticsCost,
            InboundEventsTriggered = s.InboundEventsTriggered,
            PendingEventKind = s.PendingEventKind.ToString(),
            PendingEventChoiceTaken = s.PendingEventChoiceTaken,
            PendingEventChoice = s.PendingEventChoice.ToString(),
            InboundArrivalRiskUntilDay = s.InboundArrivalRiskUntilDay,
            InboundArrivalRiskScpId = s.InboundArrivalRiskScpId,
            LastInboundCompletedDay = s.LastInboundCompletedDay,
            InboundTransferFailed = s.InboundTransferFailed,
            RegionalMapUnlocked = s.RegionalMapUnlocked,
            Site19MergedFlavor = s.Site19MergedFlavor,
            MergeOfferPending = s.MergeOfferPending,
            MergeOfferResolved = s.MergeOfferResolved,
            MergeAccepted = s.MergeAccepted,
            MergeIncomeBonus = s.MergeIncomeBonus,
            LoanOfferPending = s.LoanOfferPending,
            LoanOfferKind = s.LoanOfferKind.ToString(),
            LoanActive = s.LoanActive,
            ActiveLoanKind = s.ActiveLoanKind.ToString(),
            LoanSignedDay = s.LoanSignedDay,
            LoanExpiresDay = s.LoanExpiresDay,
            LoanCooldownUntilDay = s.LoanCooldownUntilDay,
            LoanSourceSite = s.LoanSourceSite,
            JointBreachActive = s.JointBreachActive,
            JointBreachUntilDay = s.JointBreachUntilDay,
            JointBreachThreatBonus = s.JointBreachThreatBonus,
            JointBreachSourceSite = s.JointBreachSourceSite,
            LastJointBreachDay = s.LastJointBreachDay,
            JointBreachMailPending = s.JointBreachMailPending,
            BackupEvacOfferPending = s.BackupEvacOfferPending,
            BackupEvacOfferResolved = s.BackupEvacOfferResolved,
            BackupEvacCooldownUntilDay = s.BackupEvacCooldownUntilDay,
            BackupEvacScpEvacuated = s.BackupEvacScpEvacuated,
            BackupEvacStaffEvacuated = s.BackupEvacStaffEvacuated
        };
    }

    /// <summary>
    /// Mirror of SerializeRegionalNetwork. Reset runs before the null check so a missing record
    /// still clears state carried over from the previous session.
    /// </summary>
    private static void RestoreRegionalNetwork(GameWorld world, RegionalNetworkSave save)
    {
        world.RegionalNetwork.Reset();
        if (save == null)
            return;

        var s = world.RegionalNetwork;
        // Each enum field falls back to its reset value when the stored name does not parse. The
        // plain fields around it are still copied, so a partly unreadable record restores
        // everything else.
        if (Enum.TryParse<RegionalNetwork.InboundTransferPhase>(save.InboundPhase, out var phase))
            s.InboundPhase = phase;
        s.InboundScpId = save.InboundScpId;
        s.InboundSourceSite = save.InboundSourceSite;
        s.InboundProposalDeadlineMinute = save.InboundProposalDeadlineMinute;
        s.InboundArrivalMinute = save.InboundArrivalMinute;
        s.InboundLogisticsCost = save.InboundLogisticsCost;
        s.InboundEventsTriggered = save.InboundEventsTriggered;
        if (Enum.TryParse<RegionalNetwork.InboundTransferEventKind>(save.PendingEventKind, out var kind))
            s.PendingEventKind = kind;
        s.PendingEventChoiceTaken = save.PendingEventChoiceTaken;
        if (Enum.TryParse<RegionalNetwork.InboundEventChoice>(save.PendingEventChoice, out var choice))
            s.PendingEventChoice = choice;
        s.InboundArrivalRiskUntilDay = save.InboundArrivalRiskUntilDay;
        s.InboundArrivalRiskScpId = save.InboundArrivalRiskScpId;
        s.LastInboundCompletedDay = save.LastInboundCompletedDay;
        s.InboundTransferFailed = save.InboundTransferFailed;
        s.RegionalMapUnlocked = save.RegionalMapUnlocked;
        s.Site19MergedFlavor = save.Site19MergedFlavor;
        s.MergeOfferPending = save.MergeOfferPending;
        s.MergeOfferResolved = save.MergeOfferResolved;
        s.MergeAccepted = save.MergeAccepted;
        s.MergeIncomeBonus = save.MergeIncomeBonus;
        s.LoanOfferPending = save.LoanOfferPending;
        // The offered and the active loan share one enum type but are parsed separately. One can
        // parse while the other falls back to its reset value.
        if (Enum.TryParse<RegionalNetwork.SisterSiteLoanExpertKind>(save.LoanOfferKind, out var loanOffer))
            s.LoanOfferKind = loanOffer;
        s.LoanActive = save.LoanActive;
        if (Enum.TryParse<RegionalNetwork.SisterSiteLoanExpertKind>(save.ActiveLoanKind, out var loanActive))
            s.ActiveLoanKind = loanActive;
        s.LoanSignedDay = save.LoanSignedDay;
        s.LoanExpiresDay = save.LoanExpiresDay;
        s.LoanCooldownUntilDay = save.LoanCooldownUntilDay;
        s.LoanSourceSite = save.LoanSourceSite;
        s.JointBreachActive = save.JointBreachActive;
        s.JointBreachUntilDay = save.JointBreachUntilDay;
        s.JointBreachThreatBonus = save.JointBreachThreatBonus;
        s.JointBreachSourceSite = save.JointBreachSourceSite;
        s.LastJointBreachDay = save.LastJointBreachDay;
        s.JointBreachMailPending = save.JointBreachMailPending;
        s.BackupEvacOfferPending = save.BackupEvacOfferPending;
        s.BackupEvacOfferResolved = save.BackupEvacOfferResolved;
        s.BackupEvacCooldownUntilDay = save.BackupEvacCooldownUntilDay;
        s.BackupEvacScpEvacuated = save.BackupEvacScpEvacuated;
        s.BackupEvacStaffEvacuated = save.BackupEvacStaffEvacuated;
    }

    /// <summary>
    /// Gathers world.Logistics and the separate per-anomaly objects on world into one new
    /// ScpWaveE28Save without changing world. Each collection goes through Select or ToList into a
    /// new list, so later changes to the live collections do not reach the returned record. The
    /// optional sub-objects (the pending 294 order, the 261 pending product and the 1875 chess
    /// match) become null in the save when the live value is null. Otherwise each becomes a new
    /// save object.
    /// </summary>
    private static ScpWaveE28Save ExportWaveE28(GameWorld world)
    {
        var wave = new ScpWaveE28Save
        {
            Scp914Dial = world.Logistics.Scp914Dial.ToString(),
            Scp914VeryFineO5Approved = world.Logistics.Scp914VeryFineO5Approved,
            Scp914AccidentUntilMinute = world.Logistics.Scp914AccidentUntilMinute,
            Scp294PendingOrder = world.Logistics.Scp294PendingOrder == null
                ? null
                : new Scp294PendingOrderSave
                {
                    Recipe = world.Logistics.Scp294PendingOrder.Recipe.ToString(),
                    OrderedMinute = world.Logistics.Scp294PendingOrder.OrderedMinute,
                    ResearchApproved = world.Logistics.Scp294PendingOrder.ResearchApproved,
                    EthicsApproved = world.Logistics.Scp294PendingOrder.EthicsApproved,
                    ExecuteAfterMinute = world.Logistics.Scp294PendingOrder.ExecuteAfterMinute
                },
            Scp500Ledger = world.Logistics.Scp500Ledger.Select(e => new Scp500LedgerEntrySave
            {
                PersonId = e.PersonId,
                PersonName = e.PersonName,
                GameMinute = e.GameMinute,
                Injury = e.Injury,
                Policy = e.Policy,
                Reason = e.Reason
            }).ToList(),
            Scp500LastAuditDay = world.Logistics.Scp500LastAuditDay,
            Scp500LedgerMismatch = world.Logistics.Scp500LedgerMismatch,
            Scp178ZeroStockDays = world.Logistics.Scp178ZeroStockDays,
            Scp178TestsSuspended = world.Logistics.Scp178TestsSuspended,
            Scp127 = new Scp127Save
            {
                CheckedOut = world.Scp127.CheckedOut,
                BorrowerId = world.Scp127.BorrowerId,
                BorrowerName = world.Scp127.BorrowerName,
                CheckoutMinute = world.Scp127.CheckoutMinute,
                OverdueAlertSent = world.Scp127.OverdueAlertSent,
                LockdownTriggered = world.Scp127.LockdownTriggered
            },
            Scp140 = new Scp140Save
            {
                ReadingProgress = world.Scp140.ReadingProgress,
                LastProgressDay = world.Scp140.LastProgressDay,
                BookmarkUnlocked = world.Scp140.BookmarkUnlocked
            },
            Scp1609 = new Scp1609Save
            {
                MulchCoverActive = world.Scp1609.MulchCoverActive,
                MulchRemovalLockUntilMinute = world.Scp1609.MulchRemovalLockUntilMinute,
                TheftTriggered = world.Scp1609.TheftTriggered
            },
            Scp217 = new Scp217Save
            {
                ZoneBreachActive = world.Scp217.ZoneBreachActive,
                PurifyProgress = world.Scp217.PurifyProgress,
                Infections = world.Scp217.Infections.Select(i => new Scp217InfectionEntrySave
                {
                    PersonId = i.PersonId,
                    InfectedSinceMinute = i.InfectedSinceMinute,
                    SpreadCount = i.SpreadCount
                }).ToList()
            },
            Scp178ActiveWearers = world.Scp178ActiveWearers.Select(w => new Scp178WearerSave
            {
                PersonId = w.PersonId,
                AssignedMinute = w.AssignedMinute
            }).ToList(),
            Scp261 = new Scp261Save
            {
                UsesToday = world.Scp261.UsesToday,
                LastUseDay = world.Scp261.LastUseDay,
                UnstableStreak = world.Scp261.UnstableStreak,
                DangerousTableUnlocked = world.Scp261.DangerousTableUnlocked,
                PendingProduct = world.Scp261.PendingProduct == null ? null : new Scp261PendingProductSave
                {
                    Tier = world.Scp261.PendingProduct.Tier.ToString(),
                    VendedMinute = world.Scp261.PendingProduct.VendedMinute,
                    CoinAmount = world.Scp261.PendingProduct.CoinAmount,
                    Reviewed = world.Scp261.PendingProduct.Reviewed
                }
            },
            Scp207 = new Scp207Save
            {
                RemainingBottles = world.Scp207.RemainingBottles,
                ActiveTestBottleOpen = world.Scp207.ActiveTestBottleOpen,
                ResearchSigned = world.Scp207.ResearchSigned,
                EthicsSigned = world.Scp207.EthicsSigned,
                MisuseIncidents = world.Scp207.MisuseIncidents,
                Intoxications = world.Scp207.Intoxications.Select(i => new Scp207IntoxicationSave
                {
                    PersonId = i.PersonId,
                    IntoxicatedSinceMinute = i.IntoxicatedSinceMinute,
                    HeartStress = i.HeartStress
                }).ToList()
            },
            Scp572 = new Scp572Save
            {
                CheckedOut = world.Scp572.CheckedOut,
                HolderId = world.Scp572.HolderId,
                HolderName = world.Scp572.HolderName,
                CheckoutMinute = world.Scp572.CheckoutMinute,
                LastStuntDay = world.Scp572.LastStuntDay
            },
            Scp1162 = new Scp1162Save
            {
                LastExtrusionDay = world.Scp1162.LastExtrusionDay,
                UnvaultedIncidentCount = world.Scp1162.UnvaultedIncidentCount,
                PendingExtrusions = world.Scp1162.PendingExtrusions.Select(e => new Scp1162ExtrusionSave
                {
                    Id = e.Id,
                    Label = e.Label,
                    IsDangerous = e.IsDangerous,
                    ExtrudedMinute = e.ExtrudedMinute,
                    VaultDeadlineMinute = e.VaultDeadlineMinute,
                    Vaulted = e.Vaulted
                }).ToList()
            },
            Scp198 = new Scp198Save
            {
                HostRoomId = world.Scp198.HostRoomId,
                SealActive = world.Scp198.SealActive,
                RescueActive = world.Scp198.RescueActive,
                RescueDeadlineMinute = world.Scp198.RescueDeadlineMinute,
                TrappedPersonIds = world.Scp198.TrappedPersonIds.ToList()
            },
            Scp1875 = new Scp1875Save
            {
                FaradayIntact = world.Scp1875.FaradayIntact,
                SteamSpeed = world.Scp1875.SteamSpeed.ToString(),
                FullSpeedEthicsApproved = world.Scp1875.FullSpeedEthicsApproved,
                LossCount = world.Scp1875.LossCount,
                LastChallengeDay = world.Scp1875.LastChallengeDay,
                ActiveChessMatch = world.Scp1875.ActiveChessMatch == null ? null : new Scp1875ChessMatchSave
                {
                    Puzzle = world.Scp1875.ActiveChessMatch.Puzzle.ToString(),
                    CorrectMoveIndex = world.Scp1875.ActiveChessMatch.CorrectMoveIndex,
                    SentMinute = world.Scp1875.ActiveChessMatch.SentMinute,
                    Resolved = world.Scp1875.ActiveChessMatch.Resolved
                }
            },
            Scp220 = new Scp220Save
            {
                LampPressure = world.Scp220.LampPressure,
                LeakActive = world.Scp220.LeakActive,
                GasLeakCells = world.GasLeakCells.Select(kv =>
                {
                    // Gas-leak cells are keyed by a "floor:x:y" string. Example: the key "2:10:5"
                    // gives Floor 2, X 10, Y 5. A key with fewer than three parts throws
                    // IndexOutOfRangeException, non-numeric parts throw FormatException from
                    // int.Parse, and parts after the third are ignored.
                    var parts = kv.Key.Split(':');
                    return new GasLeakCellSave
                    {
                        Floor = int.Parse(parts[0]),
                        X = int.Parse(parts[1]),
                        Y = int.Parse(parts[2]),
                        Progress = kv.Value.Progress,
                        SourceRoomId = kv.Value.SourceRoomId
                    };
                }).ToList()
            },
            Scp221 = new Scp221Save { JointSealProtocolUnlocked = world.Scp221.JointSealProtocolUnlocked },
            Scp109 = new Scp109Save
            {
                SupplementEnabled = world.Scp109.SupplementEnabled,
                DailyExtracted = world.Scp109.DailyExtracted,
                LastExtractDay = world.Scp109.LastExtractDay,
                ControlledExtractionUnlocked = world.Scp109.ControlledExtractionUnlocked,
                SupplementPaused = world.Scp109.SupplementPaused,
                OverExtractAuditPending = world.Scp109.OverExtractAuditPending,
                AuditExemptionMonth = world.Scp109.AuditExemptionMonth
            },
            Scp102 = new Scp102Save
            {
                HostRoomId = world.Scp102.HostRoomId,
                Variant = world.Scp102.Variant.ToString(),
                DecayProtocolUnlocked = world.Scp102.DecayProtocolUnlocked,
                VisitActive = world.Scp102.VisitActive,
                VisitorId = world.Scp102.VisitorId,
                VisitorName = world.Scp102.VisitorName,
                VisitStartMinute = world.Scp102.VisitStartMinute,
                VisitDurationMinutes = world.Scp102.VisitDurationMinutes,
                RescueActive = world.Scp102.RescueActive,
                RescueDeadlineMinute = world.Scp102.RescueDeadlineMinute,
                TrappedPersonIds = world.Scp102.TrappedPersonIds.ToList()
            },
            Scp423 = new Scp423Save
            {
                CurrentHost = world.Scp423.CurrentHost.ToString(),
                ShelfBookCount = world.Scp423.ShelfBookCount,
                NightCurfewViolations = world.Scp423.NightCurfewViolations,
                EscortApproved = world.Scp423.EscortApproved,
                BookInTransit = world.Scp423.BookInTransit,
                DocumentPollutionUntilMinute = world.Scp423.DocumentPollutionUntilMinute,
                ElectronicNotesMandate = world.Scp423.ElectronicNotesMandate,
                IncineratorAutomated = world.Scp423.IncineratorAutomated
            },
            Scp135 = new Scp135Save
            {
                Frequency = world.Scp135.Frequency.ToString(),
                ZoneDebuffActive = world.Scp135.ZoneDebuffActive,
                DebuffDays = world.Scp135.DebuffDays,
                StimulateDaysWithoutRotation = world.Scp135.StimulateDaysWithoutRotation,
                PowerOutSinceMinute = world.Scp135.PowerOutSinceMinute,
                LastBenefitDay = world.Scp135.LastBenefitDay
            },
            Scp398 = new Scp398Save
            {
                MismatchCount = world.Scp398.MismatchCount,
                ServiceProtocolUnlocked = world.Scp398.ServiceProtocolUnlocked,
                LastServiceDay = world.Scp398.LastServiceDay,
                SilverLockActive = world.Scp398.SilverLockActive,
                TeaGuests = world.Scp398.TeaGuests.Select(g => new Scp398TeaGuestSave
                {
                    PersonId = g.PersonId,
                    DClassEthicsApproved = g.DClassEthicsApproved
                }).ToList()
            }
        };
        // The returned record shares no list with world, because every collection in it was built
        // by Select or ToList above.
        return wave;
    }
}
