/*
 * Moves faction state between the live GameWorld and flat save records. Each Serialize method
 * reads one or more state objects on the world and copies their fields into a save record, writing
 * enums as member names. Each Restore method copies a record's fields back onto the same world
 * objects in place. Names are read back with Enum.TryParse, and each field falls back to its own
 * default when the text does not parse. Optional nested records are rebuilt only when the save
 * holds them, and saved collections are cleared before refill, so a restore replaces entries
 * rather than appending to them.
 */
using System.Text.Json;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;
using FendeZa.Core.Research;
using FendeZa.Core.Mtf;
using FendeZa.Core.SerpentsHand;
using FendeZa.Core.MarshallCarter;
using FendeZa.Core.BrokenGod;
using FendeZa.Core.FleshCult;
using FendeZa.Core.Awcy;
using FendeZa.Core.ChaosInsurgency;
using FendeZa.Core.Goc;
using FendeZa.Core.Simulation;
using FendeZa.Core.World;

namespace FendeZa.Core.Save;

public static partial class SaveManager
{
    /// <summary>恢复 CI 状态。</summary>
    private static void RestoreCiInsurgency(GameWorld world, CiInsurgencySave save)
    {
        // The world's existing CiInsurgencyState is changed in place rather than replaced, so any
        // object that already holds a reference to it sees the restored values.
        CiInsurgencyState ci = world.CiInsurgency;
        // Reset runs before any copy. State that this record does not carry ends up as Reset
        // leaves it instead of keeping values from the game that ran before the load, including
        // any of the four Active sub-states whose saved record is null.
        ci.Reset();
        ci.LastReviewStartedMinute = save.LastReviewStartedMinute;
        // Review mode is stored by name. Null, empty or unknown text fails TryParse and yields
        // None. TryParse also accepts numeric text, so a string of digits parses even when no
        // member has that value.
        ci.ActiveReview = Enum.TryParse<CiReviewMode>(save.ActiveReview, out CiReviewMode rev) ? rev : CiReviewMode.None;
        ci.ReviewCompleteMinute = save.ReviewCompleteMinute;
        ci.ReviewLockedPersonId = save.ReviewLockedPersonId;
        ci.PendingAccusationPersonId = save.PendingAccusationPersonId;
        ci.RaidWeightMultiplier = save.RaidWeightMultiplier;
        ci.SuccessfulThefts = save.SuccessfulThefts;
        ci.SoftLoseVariantTriggered = save.SoftLoseVariantTriggered;
        ci.LastRetroactivePlantDay = save.LastRetroactivePlantDay;
        ci.LastRaidEndMinute = save.LastRaidEndMinute;
        // Unlike the other enum fields, a missing or unreadable depth forces no default here: the
        // field keeps whatever value Reset gave it.
        if (!string.IsNullOrEmpty(save.LastCompletedReviewDepth)
            && Enum.TryParse<CiReviewDepth>(save.LastCompletedReviewDepth, out CiReviewDepth depth))
        {
            ci.LastCompletedReviewDepth = depth;
        }

        ci.PressurePeak = save.PressurePeak;
        ci.LastPoisonDay = save.LastPoisonDay;
        ci.LastPropagandaDay = save.LastPropagandaDay;
        ci.LastDefectionDay = save.LastDefectionDay;
        ci.NextPropagandaDueDay = save.NextPropagandaDueDay;
        ci.PendingDoubleAgentInquiryPersonId = save.PendingDoubleAgentInquiryPersonId;
        ci.DoubleAgentRevealMinute = save.DoubleAgentRevealMinute;
        ci.PendingDoubleAgentPersonName = save.PendingDoubleAgentPersonName;
        ci.DecoySleeperPending = save.DecoySleeperPending;
        ci.DecoySleeperRevealMinute = save.DecoySleeperRevealMinute;

        // Each optional sub-state is built as a new object only when its record is present. When
        // the record is absent, the field is not assigned here and stays as Reset left it.
        if (save.ActiveRaid != null)
        {
            // Raid phase is saved as a number and cast straight to CiRaidPhase with no range
            // check. A value outside the defined members is kept as that raw number and does not
            // fall back the way the name-parsed enums do.
            ci.ActiveRaid = new CiArmedRaidState
            {
                Phase = (CiRaidPhase)save.ActiveRaid.Phase,
                RaidHp = save.ActiveRaid.RaidHp,
                StartedMinute = save.ActiveRaid.StartedMinute,
                PhaseStartedMinute = save.ActiveRaid.PhaseStartedMinute,
                GateASealed = save.ActiveRaid.GateASealed,
                EmpTriggered = save.ActiveRaid.EmpTriggered,
                LowHpAlertSent = save.ActiveRaid.LowHpAlertSent,
                CiPerimeterHp = save.ActiveRaid.CiPerimeterHp
            };
        }

        if (save.ActiveBomb != null)
        {
            ci.ActiveBomb = new CiBombThreatState
            {
                TargetRoomId = save.ActiveBomb.TargetRoomId,
                DeadlineMinute = save.ActiveBomb.DeadlineMinute,
                DefuseProgress = save.ActiveBomb.DefuseProgress,
                AssignedEngineerId = save.ActiveBomb.AssignedEngineerId,
                StartedMinute = save.ActiveBomb.StartedMinute
            };
            // The saved guard ids are appended, in saved order, to the list the new bomb state
            // already owns rather than assigned as a new list.
            ci.ActiveBomb.AssignedGuardIds.AddRange(save.ActiveBomb.AssignedGuardIds);
        }

        if (save.ActiveTheft != null)
        {
            ci.ActiveTheft = new CiTheftObjectiveState
            {
                TargetScpId = save.ActiveTheft.TargetScpId,
                TargetRoomId = save.ActiveTheft.TargetRoomId,
                WindowEndMinute = save.ActiveTheft.WindowEndMinute,
                StartedMinute = save.ActiveTheft.StartedMinute,
                Resolved = save.ActiveTheft.Resolved
            };
        }

        if (save.ActivePoison != null)
        {
            // An unreadable poison category falls back to SitePersonnel rather than to a None
            // value, so a restored poison event keeps a concrete category even when the saved text
            // is damaged.
            ci.ActivePoison = new CiSupplyPoisonState
            {
                Detected = save.ActivePoison.Detected,
                Investigating = save.ActivePoison.Investigating,
                InvestigationProgress = save.ActivePoison.InvestigationProgress,
                StartedMinute = save.ActivePoison.StartedMinute,
                ResolveDeadlineMinute = save.ActivePoison.ResolveDeadlineMinute,
                InjuryCount = save.ActivePoison.InjuryCount,
                Category = Enum.TryParse<CiPoisonCategory>(save.ActivePoison.Category, out CiPoisonCategory pc)
                    ? pc
                    : CiPoisonCategory.SitePersonnel
            };
        }
    }

    /// <summary>
    /// Writes the deploy reason as its enum name, the form RestoreGocObserver parses back; the
    /// other four observer fields are copied unchanged.
    /// </summary>
    private static GocObserverSave SerializeGocObserver(GameWorld world) =>
        new() { Active = world.GocObserver.Active, DeployedMinute = world.GocObserver.DeployedMinute, DeployReason = world.GocObserver.DeployReason.ToString(), LastLiftMinute = world.GocObserver.LastLiftMinute, CooldownUntilDay = world.GocObserver.CooldownUntilDay };

    /// <summary>
    /// No Reset runs here, so any observer field not carried by GocObserverSave keeps its value
    /// from before the load. An unreadable deploy reason becomes None.
    /// </summary>
    private static void RestoreGocObserver(GameWorld world, GocObserverSave save)
    {
        GocObserverState s = world.GocObserver;
        s.Active = save.Active;
        s.DeployedMinute = save.DeployedMinute;
        s.DeployReason = Enum.TryParse<GocObserverDeployReason>(save.DeployReason, out GocObserverDeployReason r) ? r : GocObserverDeployReason.None;
        s.LastLiftMinute = save.LastLiftMinute;
        s.CooldownUntilDay = save.CooldownUntilDay;
    }

    /// <summary>
    /// Flattens three separate world states into one record with prefixed field names: the
    /// satellite scan, the GOC strike countdown and the UN contact. RestoreGocWaveB reads the same
    /// fields back in the same grouping, so a field added to one of these states has to be handled
    /// in both methods to survive a save and load.
    /// </summary>
    private static GocWaveBSave SerializeGocWaveB(GameWorld world)
    {
        var scan = world.SatelliteScan;
        var strike = world.GocStrikeCountdown;
        var un = world.UnAnomalyContact;
        return new GocWaveBSave
        {
            SatelliteScanActive = scan.Active,
            SatelliteScanWindowEndsAtMinute = scan.WindowEndsAtMinute,
            SatelliteScanLastScanDay = scan.LastScanDay,
            DisguiseReinforcementUntilMinute = scan.DisguiseReinforcementUntilMinute,
            SurfaceBlackoutUntilMinute = scan.SurfaceBlackoutUntilMinute,
            SatelliteScanCooldownUntilDay = scan.CooldownUntilDay,
            SatelliteScanOutcomeResolved = scan.OutcomeResolved,
            StrikeCountdownActive = strike.Active,
            StrikeTargetScpId = strike.TargetScpId,
            StrikeExpiresDay = strike.ExpiresDay,
            UnContactPending = un.ContactPending,
            UnLastContactDay = un.LastContactDay,
            UnImmunityUntilDay = un.ImmunityUntilDay
        };
    }

    /// <summary>Wave B 状态写回 世界.</summary>
    /// <param name="world">世界。.</param>
    /// <param name="save">存档。.</param>
    private static void RestoreGocWaveB(GameWorld world, GocWaveBSave save)
    {
        // Unlike the other restores here, no field in this record passes through Enum.TryParse, so
        // every value is copied as saved, with no fallback.
        SatelliteScanState scan = world.SatelliteScan;
        scan.Active = save.SatelliteScanActive;
        scan.WindowEndsAtMinute = save.SatelliteScanWindowEndsAtMinute;
        scan.LastScanDay = save.SatelliteScanLastScanDay;
        scan.DisguiseReinforcementUntilMinute = save.DisguiseReinforcementUntilMinute;
        scan.SurfaceBlackoutUntilMinute = save.SurfaceBlackoutUntilMinute;
        scan.CooldownUntilDay = save.SatelliteScanCooldownUntilDay;
        scan.OutcomeResolved = save.SatelliteScanOutcomeResolved;

        // Strike countdown fields are copied independently; Active is not checked against
        // ExpiresDay, so a restored countdown carries exactly the flag and day that were saved.
        GocStrikeCountdownState strike = world.GocStrikeCountdown;
        strike.Active = save.StrikeCountdownActive;
        strike.TargetScpId = save.StrikeTargetScpId;
        strike.ExpiresDay = save.StrikeExpiresDay;

        // The UN contact part writes to a third state object and has no dependency on the scan or
        // strike assignments above, so the order of these three blocks does not matter.
        UnAnomalyContactState un = world.UnAnomalyContact;
        un.ContactPending = save.UnContactPending;
        un.LastContactDay = save.UnLastContactDay;
        un.ImmunityUntilDay = save.UnImmunityUntilDay;
    }

    /// <summary>
    /// Packs the ransom, information-sharing and joint-operation states into one record. The ransom
    /// dictionary keyed by SCP id is written as a list of ScpId/Count pairs in the dictionary's
    /// enumeration order. That order carries no meaning, because RestoreGocWaveC rebuilds the map
    /// by key.
    /// </summary>
    private static GocWaveCSave SerializeGocWaveC(GameWorld world)
    {
        GocDiplomaticRansomState ransom = world.GocDiplomaticRansom;
        GocInformationSharingState info = world.GocInformationSharing;
        GocJointOperationState joint = world.GocJointOperation;
        // The active information-sharing tier is written as its enum name, which RestoreGocWaveC
        // maps back and turns into Decline when unreadable.
        return new GocWaveCSave
        {
            LastRansomDay = ransom.LastRansomDay,
            RansomCounts = ransom.RansomCountByScpId.Select(kv => new GocRansomEntrySave { ScpId = kv.Key, Count = kv.Value }).ToList(),
            InfoShareActive = info.Active,
            InfoShareExpiresDay = info.ExpiresDay,
            InfoShareLastProposalDay = info.LastProposalDay,
            InfoShareTier = info.ActiveTier.ToString(),
            IntelLeakDebt = info.IntelLeakDebt,
            InfoShareProposalPending = info.ProposalPending,
            JointOpActive = joint.Active,
            JointOpTargetScpId = joint.TargetScpId,
            JointOpStartedMinute = joint.StartedMinute,
            JointOpArrivesAtMinute = joint.ArrivesAtMinute,
            JointOpCompletesAtMinute = joint.CompletesAtMinute,
            JointOpStageFreezeUntilMinute = joint.StageFreezeUntilMinute,
            JointOpLastUsedMinute = joint.LastUsedMinute,
            JointOpUseCount = joint.UseCount,
            JointOpProposalPending = joint.ProposalPending,
            JointOpPendingTargetScpId = joint.PendingTargetScpId,
            JointOpEngaged = joint.Engaged
        };
    }

    private static void RestoreGocWaveC(GameWorld world, GocWaveCSave save)
    {
        GocDiplomaticRansomState ransom = world.GocDiplomaticRansom;
        ransom.LastRansomDay = save.LastRansomDay;
        // The map is cleared first so SCP ids from the game before the load do not survive.
        // Entries are then written through the indexer, so a duplicate ScpId does not throw and
        // the last one wins. For example, entries (5, 1) then (5, 3) leave a count of 3 for id 5.
        ransom.RansomCountByScpId.Clear();
        foreach (GocRansomEntrySave entry in save.RansomCounts)
        {
            ransom.RansomCountByScpId[entry.ScpId] = entry.Count;
        }

        GocInformationSharingState info = world.GocInformationSharing;
        info.Active = save.InfoShareActive;
        info.ExpiresDay = save.InfoShareExpiresDay;
        info.LastProposalDay = save.InfoShareLastProposalDay;
        // An unreadable tier becomes Decline. Active is copied separately from the save and is not
        // checked against the tier here.
        info.ActiveTier = Enum.TryParse<GocInfoShareChoice>(save.InfoShareTier, out GocInfoShareChoice tier) ? tier : GocInfoShareChoice.Decline;
        info.IntelLeakDebt = save.IntelLeakDebt;
        info.ProposalPending = save.InfoShareProposalPending;

        // Joint operation times are copied as the saved minute values, with nothing recomputed
        // relative to the moment of loading.
        GocJointOperationState joint = world.GocJointOperation;
        joint.Active = save.JointOpActive;
        joint.TargetScpId = save.JointOpTargetScpId;
        joint.StartedMinute = save.JointOpStartedMinute;
        joint.ArrivesAtMinute = save.JointOpArrivesAtMinute;
        joint.CompletesAtMinute = save.JointOpCompletesAtMinute;
        joint.StageFreezeUntilMinute = save.JointOpStageFreezeUntilMinute;
        joint.LastUsedMinute = save.JointOpLastUsedMinute;
        joint.UseCount = save.JointOpUseCount;
        joint.ProposalPending = save.JointOpProposalPending;
        joint.PendingTargetScpId = save.JointOpPendingTargetScpId;
        joint.Engaged = save.JointOpEngaged;
    }

    /// <summary>
    /// Copies every audit field one to one and writes the deploy reason by name;
    /// RestoreHeadquartersAudit reverses this over the same twelve fields.
    /// </summary>
    private static HeadquartersAuditSave SerializeHeadquartersAudit(GameWorld world) => new()
    {
        Active = world.HeadquartersAudit.Active,
        DeployedDay = world.HeadquartersAudit.DeployedDay,
        ExpiresDay = world.HeadquartersAudit.ExpiresDay,
        DeployReason = world.HeadquartersAudit.DeployReason.ToString(),
        CooldownUntilDay = world.HeadquartersAudit.CooldownUntilDay,
        AuditRatingAtDeploy = world.HeadquartersAudit.AuditRatingAtDeploy,
        BreachCountWindow = world.HeadquartersAudit.BreachCountWindow,
        BreachWindowStartDay = world.HeadquartersAudit.BreachWindowStartDay,
        LowAuditStreakDays = world.HeadquartersAudit.LowAuditStreakDays,
        FoundationReviewCountWindow = world.HeadquartersAudit.FoundationReviewCountWindow,
        FoundationReviewWindowStartDay = world.HeadquartersAudit.FoundationReviewWindowStartDay,
        ReminderSent = world.HeadquartersAudit.ReminderSent
    };

    /// <summary>
    /// Each line writes through world.HeadquartersAudit, so the existing audit object is updated in
    /// place. No Reset runs, so any audit field outside this record keeps its current value.
    /// </summary>
    private static void RestoreHeadquartersAudit(GameWorld world, HeadquartersAuditSave save)
    {
        world.HeadquartersAudit.Active = save.Active;
        world.HeadquartersAudit.DeployedDay = save.DeployedDay;
        world.HeadquartersAudit.ExpiresDay = save.ExpiresDay;
        // An unreadable deploy reason becomes None, while Active and the day fields are still
        // copied as saved.
        world.HeadquartersAudit.DeployReason = Enum.TryParse<HeadquartersAuditDeployReason>(save.DeployReason, out HeadquartersAuditDeployReason r)
            ? r
            : HeadquartersAuditDeployReason.None;
        world.HeadquartersAudit.CooldownUntilDay = save.CooldownUntilDay;
        world.HeadquartersAudit.AuditRatingAtDeploy = save.AuditRatingAtDeploy;
        world.HeadquartersAudit.BreachCountWindow = save.BreachCountWindow;
        world.HeadquartersAudit.BreachWindowStartDay = save.BreachWindowStartDay;
        world.HeadquartersAudit.LowAuditStreakDays = save.LowAuditStreakDays;
        world.HeadquartersAudit.FoundationReviewCountWindow = save.FoundationReviewCountWindow;
        world.HeadquartersAudit.FoundationReviewWindowStartDay = save.FoundationReviewWindowStartDay;
        world.HeadquartersAudit.ReminderSent = save.ReminderSent;
    }

    /// <summary>
    /// Gathers five faction states into one flat record: Serpent's Hand, Marshall Carter, Broken
    /// God, Flesh Cult and AWCY. The Serpent's Hand theft and the AWCY installation are nested and
    /// saved as null when absent. Stages, paths, the phase and the choice are written as enum
    /// names.
    /// </summary>
    private static FactionWaveSave SerializeFactionWave(GameWorld world)
    {
        SerpentsHandState sh = world.SerpentsHand;
        // The theft may be null. The initializer below checks it and stores null, so
        // RestoreFactionWave can tell "no theft" apart from a theft with default fields.
        ShTheftState theft = sh.ActiveTheft;
        MarshallCarterState mcd = world.MarshallCarter;
        BrokenGodState cog = world.BrokenGod;
        FleshCultState fc = world.FleshCult;
        AwcyState awcy = world.Awcy;
        // Only the goods name of each pending catalog entry is saved; its Cost and HiddenDebt are
        // dropped and rebuilt on restore.
        return new FactionWaveSave
        {
            ShActivityLevel = sh.ActivityLevel,
            ShSuccessfulThefts = sh.SuccessfulThefts,
            ShThwartedAttempts = sh.ThwartedAttempts,
            ShLastTheftEndMinute = sh.LastTheftEndMinute,
            ShMcdSpecimenBonusUntilMinute = sh.McdSpecimenBonusUntilMinute,
            ShActiveTheft = theft == null ? null : new ShTheftSave
            {
                TargetScpId = theft.TargetScpId,
                TargetRoomId = theft.TargetRoomId,
                Phase = theft.Phase.ToString(),
                PhaseStartedMinute = theft.PhaseStartedMinute,
                PhaseEndsAtMinute = theft.PhaseEndsAtMinute,
                Resolved = theft.Resolved,
                PerimeterAlertRaised = theft.PerimeterAlertRaised,
                MtfSuggested = theft.MtfSuggested,
                AccessWindowOpened = theft.AccessWindowOpened
            },
            HiddenMcdDebt = mcd.HiddenMcdDebt,
            McdTotalPurchases = mcd.TotalPurchases,
            McdDeclineCount = mcd.DeclineCount,
            McdLastCatalogMinute = mcd.LastCatalogMinute,
            McdNextCatalogDueDay = mcd.NextCatalogDueDay,
            McdDeclineCooldownUntilDay = mcd.DeclineCooldownUntilDay,
            McdIntroMailSent = mcd.IntroMailSent,
            McdCatalogPending = mcd.CatalogPending,
            McdPendingCatalogMailId = mcd.PendingCatalogMailId,
            McdPendingGoods = mcd.PendingEntries.Select(e => e.Goods.ToString()).ToList(),
            McdMemeticBufferUntilMinute = mcd.MemeticBufferUntilMinute,
            McdSisterSiteIntelUntilMinute = mcd.SisterSiteIntelUntilMinute,
            McdDualAuthKitRoomId = mcd.DualAuthKitRoomId,
            McdDualAuthKitUntilMinute = mcd.DualAuthKitUntilMinute,
            McdExposureRiskBonus = mcd.ExposureRiskBonus,
            CogStage = cog.Stage.ToString(),
            CogResolvedPath = cog.ResolvedPath.ToString(),
            CogResolved = cog.Resolved,
            CogBias = cog.CogBias,
            CogStage1Day = cog.Stage1Day,
            CogImmunityUntilDay = cog.ImmunityUntilDay,
            CogBiasUntilMinute = cog.BiasUntilMinute,
            CogProposalPending = cog.ProposalPending,
            CogStage1ContactHandled = cog.Stage1ContactHandled,
            CogSabotagePending = cog.SabotagePending,
            CogO5InvestigationUntilMinute = cog.O5InvestigationUntilMinute,
            FleshStage = fc.Stage.ToString(),
            FleshResolvedPath = fc.ResolvedPath.ToString(),
            FleshResolved = fc.Resolved,
            FleshCultMeter = fc.CultMeter,
            FleshActiveRite = fc.ActiveRite,
            FleshRiteUntilMinute = fc.RiteUntilMinute,
            FleshRiteCrossContamBonus = fc.RiteCrossContamBonus,
            FleshProposalPending = fc.ProposalPending,
            FleshSynthesisUnlocked = fc.FleshSynthesisUnlocked,
            FleshPurgeUntilMinute = fc.PurgeUntilMinute,
            FleshStage1Handled = fc.Stage1Handled,
            AwcyActiveInstallation = awcy.ActiveInstallation == null ? null : new AwcyInstallationSave
            {
                RoomId = awcy.ActiveInstallation.RoomId,
                StartedMinute = awcy.ActiveInstallation.StartedMinute,
                EndsAtMinute = awcy.ActiveInstallation.EndsAtMinute,
                AuditPenaltiesApplied = awcy.ActiveInstallation.AuditPenaltiesApplied,
                ChoiceTaken = awcy.ActiveInstallation.ChoiceTaken,
                AwcyChoice = awcy.ActiveInstallation.Choice.ToString()
            },
            AwcyInstallationsResolved = awcy.InstallationsResolved,
            AwcyLastInstallationDay = awcy.LastInstallationDay
        };
    }

    /// <summary>
    /// Restores the same five factions with no Reset, so fields outside the record keep their
    /// current values. The two nested parts are replaced outright: a null saved theft or
    /// installation sets the world's field to null.
    /// </summary>
    private static void RestoreFactionWave(GameWorld world, FactionWaveSave save)
    {
        SerpentsHandState sh = world.SerpentsHand;
        sh.ActivityLevel = save.ShActivityLevel;
        sh.SuccessfulThefts = save.ShSuccessfulThefts;
        sh.ThwartedAttempts = save.ShThwartedAttempts;
        sh.LastTheftEndMinute = save.ShLastTheftEndMinute;
        sh.McdSpecimenBonusUntilMinute = save.ShMcdSpecimenBonusUntilMinute;
        // A new ShTheftState is always built when the save has a theft, so no field of the
        // pre-load theft carries over.
        sh.ActiveTheft = save.ShActiveTheft == null ? null : new ShTheftState
        {
            TargetScpId = save.ShActiveTheft.TargetScpId,
            TargetRoomId = save.ShActiveTheft.TargetRoomId,
            // An unreadable phase resumes at the acquisition step, the access to the target unit.
            Phase = Enum.TryParse<ShTheftPhase>(save.ShActiveTheft.Phase, out ShTheftPhase phase) ? phase : ShTheftPhase.UnitAccess,
            PhaseStartedMinute = save.ShActiveTheft.PhaseStartedMinute,
            PhaseEndsAtMinute = save.ShActiveTheft.PhaseEndsAtMinute,
            Resolved = save.ShActiveTheft.Resolved,
            PerimeterAlertRaised = save.ShActiveTheft.PerimeterAlertRaised,
            MtfSuggested = save.ShActiveTheft.MtfSuggested,
            AccessWindowOpened = save.ShActiveTheft.AccessWindowOpened
        };

        MarshallCarterState mcd = world.MarshallCarter;
        mcd.HiddenMcdDebt = save.HiddenMcdDebt;
        mcd.TotalPurchases = save.McdTotalPurchases;
        mcd.DeclineCount = save.McdDeclineCount;
        mcd.LastCatalogMinute = save.McdLastCatalogMinute;
        mcd.NextCatalogDueDay = save.McdNextCatalogDueDay;
        mcd.DeclineCooldownUntilDay = save.McdDeclineCooldownUntilDay;
        mcd.IntroMailSent = save.McdIntroMailSent;
        mcd.CatalogPending = save.McdCatalogPending;
        mcd.PendingCatalogMailId = save.McdPendingCatalogMailId;
        // The pending list is cleared and then refilled. Goods names that do not parse are skipped
        // silently, so the list can come back shorter. For example, a saved list with one valid
        // member name and one unknown name restores a single entry.
        mcd.PendingEntries.Clear();
        foreach (string? goodsText in save.McdPendingGoods)
        {
            if (Enum.TryParse<McdCatalogGoods>(goodsText, out McdCatalogGoods goods))
            {
                // Cost and HiddenDebt are both set from GetGoodsCost for the same goods. Whatever
                // those two values were when the game was saved, each restored entry takes them
                // from that lookup.
                mcd.PendingEntries.Add(new McdCatalogEntry
                {
                    Goods = goods,
                    Cost = McdTradeSystem.GetGoodsCost(goods),
                    HiddenDebt = McdTradeSystem.GetGoodsCost(goods)
                });
            }
        }

        // The timed Marshall Carter effects and the exposure bonus are copied as saved values
        // after the pending list, with no dependency between the two steps.
        mcd.MemeticBufferUntilMinute = save.McdMemeticBufferUntilMinute;
        mcd.SisterSiteIntelUntilMinute = save.McdSisterSiteIntelUntilMinute;
        mcd.DualAuthKitRoomId = save.McdDualAuthKitRoomId;
        mcd.DualAuthKitUntilMinute = save.McdDualAuthKitUntilMinute;
        mcd.ExposureRiskBonus = save.McdExposureRiskBonus;

        BrokenGodState cog = world.BrokenGod;
        // Stage and resolved path each fall back to None independently. An unreadable stage can
        // therefore restore as None while Resolved, a plain bool, is still copied as true.
        cog.Stage = Enum.TryParse<CogStage>(save.CogStage, out CogStage cs) ? cs : CogStage.None;
        // The resolved path is parsed on its own, so a readable path can be restored next to a
        // None stage.
        cog.ResolvedPath = Enum.TryParse<CogResolvedPath>(save.CogResolvedPath, out CogResolvedPath cp) ? cp : CogResolvedPath.None;
        cog.Resolved = save.CogResolved;
        cog.CogBias = save.CogBias;
        cog.Stage1Day = save.CogStage1Day;
        cog.ImmunityUntilDay = save.CogImmunityUntilDay;
        cog.BiasUntilMinute = save.CogBiasUntilMinute;
        cog.ProposalPending = save.CogProposalPending;
        cog.Stage1ContactHandled = save.CogStage1ContactHandled;
        cog.SabotagePending = save.CogSabotagePending;
        cog.O5InvestigationUntilMinute = save.CogO5InvestigationUntilMinute;

        FleshCultState flesh = world.FleshCult;
        // Flesh Cult stage and path use the same independent None fallback as the Broken God
        // fields above, with Resolved copied separately below.
        flesh.Stage = Enum.TryParse<FleshStage>(save.FleshStage, out FleshStage fs) ? fs : FleshStage.None;
        flesh.ResolvedPath = Enum.TryParse<FleshResolvedPath>(save.FleshResolvedPath, out FleshResolvedPath fp) ? fp : FleshResolvedPath.None;
        flesh.Resolved = save.FleshResolved;
        flesh.CultMeter = save.FleshCultMeter;
        flesh.ActiveRite = save.FleshActiveRite;
        flesh.RiteUntilMinute = save.FleshRiteUntilMinute;
        flesh.RiteCrossContamBonus = save.FleshRiteCrossContamBonus;
        flesh.ProposalPending = save.FleshProposalPending;
        flesh.FleshSynthesisUnlocked = save.FleshSynthesisUnlocked;
        flesh.PurgeUntilMinute = save.FleshPurgeUntilMinute;
        flesh.Stage1Handled = save.FleshStage1Handled;

        AwcyState awcy = world.Awcy;
        // Like the theft, the installation is either replaced by a new object or cleared. An
        // unreadable choice becomes None while ChoiceTaken is still copied as saved.
        awcy.ActiveInstallation = save.AwcyActiveInstallation == null ? null : new AwcyInstallationState
        {
            RoomId = save.AwcyActiveInstallation.RoomId,
            StartedMinute = save.AwcyActiveInstallation.StartedMinute,
            EndsAtMinute = save.AwcyActiveInstallation.EndsAtMinute,
            AuditPenaltiesApplied = save.AwcyActiveInstallation.AuditPenaltiesApplied,
            ChoiceTaken = save.AwcyActiveInstallation.ChoiceTaken,
            Choice = Enum.TryParse<AwcyChoice>(save.AwcyActiveInstallation.AwcyChoice, out AwcyChoice ac) ? ac : AwcyChoice.None
        };
        // The resolved-installation count and last installation day sit outside the nested record,
        // so they are restored even when no installation is active.
        awcy.InstallationsResolved = save.AwcyInstallationsResolved;
        awcy.LastInstallationDay = save.AwcyLastInstallationDay;
    }
}
