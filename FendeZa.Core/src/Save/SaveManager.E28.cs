/*
 * Restores one group of saved SCP and logistics state onto a live GameWorld. LoadWaveE28 copies
 * scalar fields straight across. It rebuilds each list by clearing it and adding a new world entry
 * for each saved record. Enum names stored as strings are turned back into values with
 * Enum.TryParse, and the world keeps its current value when a name does not parse. The save
 * version sets how far the copy goes: below 93 it stops after the SCP-178 wearers, from 93 it
 * continues through SCP-221, and from 94 it ends by calling LoadWaveE28C.
 */
using System.Text.Json;
using FendeZa.Core.Build;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Save;

public static partial class SaveManager
{
    /// <summary>
    /// Every nested section read here (Scp127, Scp140, Scp1609, Scp217 and, from version 93, Scp261
    /// through Scp221) is dereferenced without a null check, so each must be present. saveVersion
    /// alone selects which later sections are applied.
    /// </summary>
    private static void LoadWaveE28(GameWorld world, ScpWaveE28Save e28, int saveVersion)
    {
        // A null or unknown name leaves the dial at whatever the world already holds. As with any
        // Enum.TryParse, a numeric string such as "7" also succeeds, even when no member has that
        // value.
        if (Enum.TryParse(e28.Scp914Dial, out Scp914Dial dial))
            world.Logistics.Scp914Dial = dial;
        world.Logistics.Scp914VeryFineO5Approved = e28.Scp914VeryFineO5Approved;
        world.Logistics.Scp914AccidentUntilMinute = e28.Scp914AccidentUntilMinute;
        world.Logistics.Scp500LastAuditDay = e28.Scp500LastAuditDay;
        world.Logistics.Scp500LedgerMismatch = e28.Scp500LedgerMismatch;
        world.Logistics.Scp178ZeroStockDays = e28.Scp178ZeroStockDays;
        world.Logistics.Scp178TestsSuspended = e28.Scp178TestsSuspended;

        // Clearing first means that loading into a world that already has ledger entries replaces
        // them instead of appending. Each record becomes a new Scp500LedgerEntry, so the world
        // holds its own entries rather than the save's record objects.
        world.Logistics.Scp500Ledger.Clear();
        foreach (var e in e28.Scp500Ledger)
        {
            world.Logistics.Scp500Ledger.Add(new Scp500LedgerEntry
            {
                PersonId = e.PersonId,
                PersonName = e.PersonName,
                GameMinute = e.GameMinute,
                Injury = e.Injury,
                Policy = e.Policy,
                Reason = e.Reason,
            });
        }

        // Set only when an order was saved and its recipe name parses; in every other case the
        // world's existing pending order is left as it was, not set to null.
        if (e28.Scp294PendingOrder is { } order && Enum.TryParse(order.Recipe, out Scp294RecipeId recipe))
        {
            world.Logistics.Scp294PendingOrder = new Scp294PendingOrder
            {
                Recipe = recipe,
                OrderedMinute = order.OrderedMinute,
                ResearchApproved = order.ResearchApproved,
                EthicsApproved = order.EthicsApproved,
                ExecuteAfterMinute = order.ExecuteAfterMinute,
            };
        }

        world.Scp127.CheckedOut = e28.Scp127.CheckedOut;
        world.Scp127.BorrowerId = e28.Scp127.BorrowerId;
        world.Scp127.BorrowerName = e28.Scp127.BorrowerName;
        world.Scp127.CheckoutMinute = e28.Scp127.CheckoutMinute;
        world.Scp127.OverdueAlertSent = e28.Scp127.OverdueAlertSent;
        world.Scp127.LockdownTriggered = e28.Scp127.LockdownTriggered;
        world.Scp140.ReadingProgress = e28.Scp140.ReadingProgress;
        world.Scp140.LastProgressDay = e28.Scp140.LastProgressDay;
        world.Scp140.BookmarkUnlocked = e28.Scp140.BookmarkUnlocked;
        world.Scp1609.MulchCoverActive = e28.Scp1609.MulchCoverActive;
        world.Scp1609.MulchRemovalLockUntilMinute = e28.Scp1609.MulchRemovalLockUntilMinute;
        world.Scp1609.TheftTriggered = e28.Scp1609.TheftTriggered;
        world.Scp217.ZoneBreachActive = e28.Scp217.ZoneBreachActive;
        world.Scp217.PurifyProgress = e28.Scp217.PurifyProgress;
        world.Scp217.Infections.Clear();
        // Infections are replaced wholesale. An empty saved list leaves SCP-217 with no
        // infections, while ZoneBreachActive and PurifyProgress still take their saved values.
        foreach (var inf in e28.Scp217.Infections)
            world.Scp217.Infections.Add(new Scp217InfectionEntry
            {
                PersonId = inf.PersonId, InfectedSinceMinute = inf.InfectedSinceMinute, SpreadCount = inf.SpreadCount,
            });

        // This list lives on the world itself rather than on Logistics. It is rebuilt the same
        // way, with one new entry for each saved wearer, duplicates included.
        world.Scp178ActiveWearers.Clear();
        foreach (var w in e28.Scp178ActiveWearers)
            world.Scp178ActiveWearers.Add(new Scp178WearerEntry { PersonId = w.PersonId, AssignedMinute = w.AssignedMinute });

        // Saves older than version 93 end here, and every field below keeps the value the world
        // had before loading. For example, saveVersion 92 restores the SCP-178 wearers but no
        // SCP-261 state, while 93 continues through SCP-221 and still skips LoadWaveE28C.
        if (saveVersion < 93)
            return;

        world.Scp261.UsesToday = e28.Scp261.UsesToday;
        world.Scp261.LastUseDay = e28.Scp261.LastUseDay;
        world.Scp261.UnstableStreak = e28.Scp261.UnstableStreak;
        world.Scp261.DangerousTableUnlocked = e28.Scp261.DangerousTableUnlocked;
        // Same rule as the SCP-294 order: a missing product or an unparsable tier leaves the
        // world's pending product untouched.
        if (e28.Scp261.PendingProduct is { } pp && Enum.TryParse(pp.Tier, out Scp261ProductTier ppt))
            world.Scp261.PendingProduct = new Scp261PendingProduct
            {
                Tier = ppt,
                VendedMinute = pp.VendedMinute,
                CoinAmount = pp.CoinAmount,
                Reviewed = pp.Reviewed,
            };

        world.Scp207.RemainingBottles = e28.Scp207.RemainingBottles;
        world.Scp207.ActiveTestBottleOpen = e28.Scp207.ActiveTestBottleOpen;
        world.Scp207.ResearchSigned = e28.Scp207.ResearchSigned;
        world.Scp207.EthicsSigned = e28.Scp207.EthicsSigned;
        world.Scp207.MisuseIncidents = e28.Scp207.MisuseIncidents;
        world.Scp207.Intoxications.Clear();
        foreach (var ix in e28.Scp207.Intoxications)
            world.Scp207.Intoxications.Add(new Scp207IntoxicationEntry
            {
                PersonId = ix.PersonId, IntoxicatedSinceMinute = ix.IntoxicatedSinceMinute, HeartStress = ix.HeartStress,
            });

        world.Scp572.CheckedOut = e28.Scp572.CheckedOut;
        world.Scp572.HolderId = e28.Scp572.HolderId;
        world.Scp572.HolderName = e28.Scp572.HolderName;
        world.Scp572.CheckoutMinute = e28.Scp572.CheckoutMinute;
        world.Scp572.LastStuntDay = e28.Scp572.LastStuntDay;

        world.Scp1162.LastExtrusionDay = e28.Scp1162.LastExtrusionDay;
        world.Scp1162.UnvaultedIncidentCount = e28.Scp1162.UnvaultedIncidentCount;
        // Pending extrusions are replaced in saved order. Vaulted and the vault deadline are
        // copied as stored, with no check against the current minute.
        world.Scp1162.PendingExtrusions.Clear();
        foreach (var ex in e28.Scp1162.PendingExtrusions)
            world.Scp1162.PendingExtrusions.Add(new Scp1162ExtrusionEntry
            {
                Id = ex.Id,
                Label = ex.Label,
                IsDangerous = ex.IsDangerous,
                ExtrudedMinute = ex.ExtrudedMinute,
                VaultDeadlineMinute = ex.VaultDeadlineMinute,
                Vaulted = ex.Vaulted,
            });

        world.Scp198.HostRoomId = e28.Scp198.HostRoomId;
        world.Scp198.SealActive = e28.Scp198.SealActive;
        world.Scp198.RescueActive = e28.Scp198.RescueActive;
        world.Scp198.RescueDeadlineMinute = e28.Scp198.RescueDeadlineMinute;
        // Emptied and refilled with the saved ids in their saved order; duplicate ids in the save
        // are kept.
        world.Scp198.TrappedPersonIds.Clear();
        world.Scp198.TrappedPersonIds.AddRange(e28.Scp198.TrappedPersonIds);

        world.Scp1875.FaradayIntact = e28.Scp1875.FaradayIntact;
        world.Scp1875.FullSpeedEthicsApproved = e28.Scp1875.FullSpeedEthicsApproved;
        world.Scp1875.LossCount = e28.Scp1875.LossCount;
        world.Scp1875.LastChallengeDay = e28.Scp1875.LastChallengeDay;
        // An unrecognized steam speed name keeps the current speed. The chess match below follows
        // the same parse-or-skip rule.
        if (Enum.TryParse(e28.Scp1875.SteamSpeed, out Scp1875SteamSpeed speed))
            world.Scp1875.SteamSpeed = speed;
        if (e28.Scp1875.ActiveChessMatch is { } cm &&
            Enum.TryParse(cm.Puzzle, out Scp1875ChessPuzzleId pid))
            world.Scp1875.ActiveChessMatch = new Scp1875ChessMatchState
            {
                Puzzle = pid,
                CorrectMoveIndex = cm.CorrectMoveIndex,
                SentMinute = cm.SentMinute,
                Resolved = cm.Resolved,
            };

        world.Scp220.LampPressure = e28.Scp220.LampPressure;
        world.Scp220.LeakActive = e28.Scp220.LeakActive;
        // Cells are keyed with the floor passed through SiteFloorHelper.Clamp, while the stored
        // state keeps the saved Floor unchanged. Entries are written through the indexer, so two
        // saved cells whose clamped floor, X and Y build the same key collapse into one, and the
        // later record wins.
        world.GasLeakCells.Clear();
        foreach (var lc in e28.Scp220.GasLeakCells)
        {
            var floor = SiteFloorHelper.Clamp(lc.Floor);
            var key = TopologyHelper.BuildPollutionCellKey(floor, lc.X, lc.Y);
            world.GasLeakCells[key] = new GasLeakCellState
            {
                Floor = lc.Floor,
                X = lc.X,
                Y = lc.Y,
                Progress = lc.Progress,
                SourceRoomId = lc.SourceRoomId,
            };
        }

        world.Scp221.JointSealProtocolUnlocked = e28.Scp221.JointSealProtocolUnlocked;

        // Only at version 94 or later do the SCP-109, 102, 423, 135 and 398 sections get applied.
        // At exactly 93 those keep their current world values.
        if (saveVersion >= 94)
            LoadWaveE28C(world, e28);
    }

    /// <summary>
    /// Reached only from LoadWaveE28, after every earlier section. Like that method, it
    /// dereferences each nested section without a null check.
    /// </summary>
    private static void LoadWaveE28C(GameWorld world, ScpWaveE28Save e28)
    {
        world.Scp109.SupplementEnabled = e28.Scp109.SupplementEnabled;
        world.Scp109.DailyExtracted = e28.Scp109.DailyExtracted;
        world.Scp109.LastExtractDay = e28.Scp109.LastExtractDay;
        world.Scp109.ControlledExtractionUnlocked = e28.Scp109.ControlledExtractionUnlocked;
        world.Scp109.SupplementPaused = e28.Scp109.SupplementPaused;
        world.Scp109.OverExtractAuditPending = e28.Scp109.OverExtractAuditPending;
        world.Scp109.AuditExemptionMonth = e28.Scp109.AuditExemptionMonth;

        world.Scp102.HostRoomId = e28.Scp102.HostRoomId;
        // The variant, like the SCP-423 host and the SCP-135 frequency below, changes only when
        // its saved name parses.
        if (Enum.TryParse(e28.Scp102.Variant, out Scp102Variant s102))
            world.Scp102.Variant = s102;
        world.Scp102.DecayProtocolUnlocked = e28.Scp102.DecayProtocolUnlocked;
        world.Scp102.VisitActive = e28.Scp102.VisitActive;
        world.Scp102.VisitorId = e28.Scp102.VisitorId;
        world.Scp102.VisitorName = e28.Scp102.VisitorName;
        world.Scp102.VisitStartMinute = e28.Scp102.VisitStartMinute;
        world.Scp102.VisitDurationMinutes = e28.Scp102.VisitDurationMinutes;
        world.Scp102.RescueActive = e28.Scp102.RescueActive;
        world.Scp102.RescueDeadlineMinute = e28.Scp102.RescueDeadlineMinute;
        // Trapped ids are replaced, not merged, so an id trapped before loading is dropped unless
        // the save lists it too.
        world.Scp102.TrappedPersonIds.Clear();
        world.Scp102.TrappedPersonIds.AddRange(e28.Scp102.TrappedPersonIds);

        if (Enum.TryParse(e28.Scp423.CurrentHost, out Scp423HostLocation s423Host))
            world.Scp423.CurrentHost = s423Host;
        world.Scp423.ShelfBookCount = e28.Scp423.ShelfBookCount;
        world.Scp423.NightCurfewViolations = e28.Scp423.NightCurfewViolations;
        world.Scp423.EscortApproved = e28.Scp423.EscortApproved;
        world.Scp423.BookInTransit = e28.Scp423.BookInTransit;
        world.Scp423.DocumentPollutionUntilMinute = e28.Scp423.DocumentPollutionUntilMinute;
        world.Scp423.ElectronicNotesMandate = e28.Scp423.ElectronicNotesMandate;
        world.Scp423.IncineratorAutomated = e28.Scp423.IncineratorAutomated;

        if (Enum.TryParse(e28.Scp135.Frequency, out Scp135Frequency s135F))
            world.Scp135.Frequency = s135F;
        world.Scp135.ZoneDebuffActive = e28.Scp135.ZoneDebuffActive;
        world.Scp135.DebuffDays = e28.Scp135.DebuffDays;
        world.Scp135.StimulateDaysWithoutRotation = e28.Scp135.StimulateDaysWithoutRotation;
        world.Scp135.PowerOutSinceMinute = e28.Scp135.PowerOutSinceMinute;
        world.Scp135.LastBenefitDay = e28.Scp135.LastBenefitDay;

        world.Scp398.MismatchCount = e28.Scp398.MismatchCount;
        world.Scp398.ServiceProtocolUnlocked = e28.Scp398.ServiceProtocolUnlocked;
        world.Scp398.LastServiceDay = e28.Scp398.LastServiceDay;
        world.Scp398.SilverLockActive = e28.Scp398.SilverLockActive;
        // Tea guests are rebuilt with one entry for each saved guest, each carrying its own
        // D-class ethics approval flag.
        world.Scp398.TeaGuests.Clear();
        foreach (var tg in e28.Scp398.TeaGuests)
            world.Scp398.TeaGuests.Add(new Scp398TeaGuestEntry
            {
                PersonId = tg.PersonId,
                DClassEthicsApproved = tg.DClassEthicsApproved,
            });
    }
}
