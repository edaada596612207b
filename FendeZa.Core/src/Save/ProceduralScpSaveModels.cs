/*
 * Serializable state records made only of auto-properties with initializer defaults. Several
 * records nest child records: infections, intoxications, extrusions, a pending product, a chess
 * match, and gas-leak cells. Times are held as long minutes or int days, and many of them start at
 * -1 rather than 0. Text states such as "Water", "SafeSnack" and "Idle" are stored as strings.
 * Reference-typed properties without an initializer start null.
 */
using System;
using System.Collections.Generic;

namespace FendeZa.Core.Save;

public sealed class Scp294PendingOrderSave
{
    public string Recipe { get; set; } = "Water";
    public long OrderedMinute { get; set; }
    public bool ResearchApproved { get; set; }
    public bool EthicsApproved { get; set; }
    /// <summary>
    /// No initializer, so this starts at 0, whereas the day fields elsewhere start at -1.
    /// </summary>
    public long ExecuteAfterMinute { get; set; }
}

public sealed class Scp500LedgerEntrySave
{
    public Guid PersonId { get; set; }
    public string PersonName { get; set; } = "";
    public string Injury { get; set; } = "";
    public string Policy { get; set; } = "";
    public long GameMinute { get; set; }
    public string Reason { get; set; } = "";
}

public sealed class Scp127Save
{
    public bool CheckedOut { get; set; }
    public Guid? BorrowerId { get; set; }
    /// <summary>
    /// No initializer, so this is null on a new instance; BorrowerId is null at the same time.
    /// </summary>
    public string BorrowerName { get; set; }
    public long CheckoutMinute { get; set; } = -1;
    public bool OverdueAlertSent { get; set; }
    public bool LockdownTriggered { get; set; }
}

public sealed class Scp140Save
{
    public float ReadingProgress { get; set; }
    public int LastProgressDay { get; set; } = -1;
    public bool BookmarkUnlocked { get; set; }
}

public sealed class Scp1609Save
{
    public bool TheftTriggered { get; set; }

    /// <summary>
    /// Starts true, while TheftTriggered starts false.
    /// </summary>
    public bool MulchCoverActive { get; set; } = true;

    public long MulchRemovalLockUntilMinute { get; set; } = -1;
}

public sealed class Scp217Save
{
    /// <summary>
    /// Each entry is keyed by person id and carries its own start minute and spread count.
    /// </summary>
    public List<Scp217InfectionEntrySave> Infections { get; set; } = new();
    public long PurifyProgress { get; set; }
    public bool ZoneBreachActive { get; set; }
}

public sealed class Scp217InfectionEntrySave
{
    public Guid PersonId { get; set; }
    public long InfectedSinceMinute { get; set; }
    public int SpreadCount { get; set; }
}

public sealed class Scp178WearerSave
{
    public Guid PersonId { get; set; }
    public long AssignedMinute { get; set; }
}

public sealed class Scp261Save
{
    public int LastUseDay { get; set; } = -1;
    public int UsesToday { get; set; }
    /// <summary>
    /// A single nullable pending product rather than a list, so a new record starts with none.
    /// </summary>
    public Scp261PendingProductSave PendingProduct { get; set; }
    public int UnstableStreak { get; set; }
    public bool DangerousTableUnlocked { get; set; }
}

public sealed class Scp261PendingProductSave
{
    public string Tier { get; set; } = "SafeSnack";
    public long VendedMinute { get; set; }
    public int CoinAmount { get; set; }
    public bool Reviewed { get; set; }
}

public sealed class Scp207Save
{
    /// <summary>
    /// A new record starts with 24 bottles.
    /// </summary>
    public int RemainingBottles { get; set; } = 24;
    public List<Scp207IntoxicationSave> Intoxications { get; set; } = new();
    public bool ActiveTestBottleOpen { get; set; }
    public bool ResearchSigned { get; set; }
    public bool EthicsSigned { get; set; }
    public int MisuseIncidents { get; set; }
}

public sealed class Scp207IntoxicationSave
{
    public Guid PersonId { get; set; }
    public long IntoxicatedSinceMinute { get; set; }
    public float HeartStress { get; set; }
}

public sealed class Scp572Save
{
    public bool CheckedOut { get; set; }
    public Guid? HolderId { get; set; }
    public string HolderName { get; set; }
    public long CheckoutMinute { get; set; } = -1;
    /// <summary>
    /// Held as a long, though the other day fields in these records are int; it also starts at -1.
    /// </summary>
    public long LastStuntDay { get; set; } = -1;
}

public sealed class Scp1162ExtrusionSave
{
    public Guid Id { get; set; }
    public string Label { get; set; } = "";
    public bool IsDangerous { get; set; }
    public long ExtrudedMinute { get; set; }
    /// <summary>
    /// Each extrusion carries its own deadline minute alongside its Vaulted flag.
    /// </summary>
    public long VaultDeadlineMinute { get; set; }
    public bool Vaulted { get; set; }
}

public sealed class Scp1162Save
{
    public List<Scp1162ExtrusionSave> PendingExtrusions { get; set; } = new();
    public int LastExtrusionDay { get; set; } = -1;
    public int UnvaultedIncidentCount { get; set; }
}

public sealed class Scp198Save
{
    public List<Guid> TrappedPersonIds { get; set; } = new();
    public Guid? HostRoomId { get; set; }
    public long RescueDeadlineMinute { get; set; } = -1;
    /// <summary>
    /// Starts true, while RescueActive starts false.
    /// </summary>
    public bool SealActive { get; set; } = true;
    public bool RescueActive { get; set; }
}

public sealed class Scp1875ChessMatchSave
{
    public string Puzzle { get; set; } = "Fork";
    public int CorrectMoveIndex { get; set; }
    public long SentMinute { get; set; }
    public bool Resolved { get; set; }
}

public sealed class Scp1875Save
{
    public string SteamSpeed { get; set; } = "Idle";
    public bool FaradayIntact { get; set; } = true;
    /// <summary>
    /// No initializer, so a new record has no match until one is assigned.
    /// </summary>
    public Scp1875ChessMatchSave ActiveChessMatch { get; set; }
    public int LastChallengeDay { get; set; } = -1;
    public bool FullSpeedEthicsApproved { get; set; }
    public int LossCount { get; set; }
}

public sealed class GasLeakCellSave
{
    /// <summary>
    /// Cells are identified by integer floor and grid coordinates rather than by a string key.
    /// </summary>
    public int Floor { get; set; }
    public int X { get; set; }
    public int Y { get; set; }
    public int Progress { get; set; }
    public Guid SourceRoomId { get; set; }
}

public sealed class Scp220Save
{
    public float LampPressure { get; set; }
    public bool LeakActive { get; set; }
    public List<GasLeakCellSave> GasLeakCells { get; set; } = new();
}

public sealed class Scp221Save
{
    public bool JointSealProtocolUnlocked { get; set; }
}

public sealed class Scp109Save
{
    public bool SupplementEnabled { get; set; }
    public int DailyExtracted { get; set; }
    public int LastExtractDay { get; set; } = -1;
    /// <summary>
    /// Starts at -1, which is distinct from month 0.
    /// </summary>
    public int AuditExemptionMonth { get; set; } = -1;
    public bool ControlledExtractionUnlocked { get; set; }
    public bool SupplementPaused { get; set; }
    public bool OverExtractAuditPending { get; set; }
}

public sealed class Scp102Save
{
    public Guid? HostRoomId { get; set; }
    public string Variant { get; set; } = "Apartment1";
    public long VisitStartMinute { get; set; } = -1;
    /// <summary>
    /// The default visit length is 8 × 60 = 480 minutes.
    /// </summary>
    public int VisitDurationMinutes { get; set; } = 8 * 60;
    public bool DecayProtocolUnlocked { get; set; }
    public Guid? VisitorId { get; set; }
    public string VisitorName { get; set; }
    public bool VisitActive { get; set; }
    public long RescueDeadlineMinute { get; set; } = -1;
    public List<Guid> TrappedPersonIds { get; set; } = new();
    public bool RescueActive { get; set; }
}
