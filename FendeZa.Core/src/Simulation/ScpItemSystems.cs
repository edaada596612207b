/*
 * Holds the mutable records for several contained items: a fixed treatment ledger entry, a pending
 * order with two approval flags, and checkout, reading, infection, vending and intoxication state.
 * Timestamps are game minutes in long fields, and day counters are day numbers. Every class here
 * with a Reset method sets each field back to the value its initializer gives. Owned lists are
 * get-only, so Reset clears them in place rather than replacing them.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Simulation;

/// <summary>
/// Every property is init-only, so an entry cannot be edited once it is built; the string fields
/// default to empty rather than null.
/// </summary>
public sealed class Scp500LedgerEntry
{
    public Guid PersonId { get; init; }
    public string PersonName { get; init; } = "";
    public string Injury { get; init; } = "";
    public string Policy { get; init; } = "";
    public string Reason { get; init; } = "";
    public long GameMinute { get; init; }
}

/// <summary>
/// Unlike the ledger entry, every property is settable, so the two approval flags and
/// ExecuteAfterMinute can be changed after the order is created.
/// </summary>
public sealed class Scp294PendingOrder
{
    public Scp294RecipeId Recipe { get; set; }
    public long OrderedMinute { get; set; }
    public bool ResearchApproved { get; set; }
    public bool EthicsApproved { get; set; }
    public long ExecuteAfterMinute { get; set; }
}

public sealed class Scp127State
{
    public bool CheckedOut { get; set; }
    public Guid? BorrowerId { get; set; }
    public string? BorrowerName { get; set; }
    /// <summary>
    /// Starts at -1 and Reset returns it to -1, so -1 is the state before any checkout is recorded;
    /// other values are game minutes.
    /// </summary>
    public long CheckoutMinute { get; set; } = -1;
    public bool OverdueAlertSent { get; set; }
    public bool LockdownTriggered { get; set; }

    /// <summary>
    /// Clears the borrower and both alert flags together with CheckedOut, so the next checkout can
    /// raise its overdue alert and lockdown again.
    /// </summary>
    public void Reset()
    {
        CheckedOut = false;
        BorrowerId = null;
        BorrowerName = null;
        CheckoutMinute = -1;
        OverdueAlertSent = false;
        LockdownTriggered = false;
    }
}

public sealed class Scp140State
{
    public float ReadingProgress { get; set; }
    public int LastProgressDay { get; set; } = -1;
    public bool BookmarkUnlocked { get; set; }

    public void Reset()
    {
        ReadingProgress = 0f;
        LastProgressDay = -1;
        BookmarkUnlocked = false;
    }
}

public sealed class Scp1609State
{
    /// <summary>
    /// Unlike the other flags in this file, this one starts true and Reset sets it back to true.
    /// </summary>
    public bool MulchCoverActive { get; set; } = true;
    public long MulchRemovalLockUntilMinute { get; set; } = -1;
    public bool TheftTriggered { get; set; }

    public void Reset()
    {
        MulchCoverActive = true;
        MulchRemovalLockUntilMinute = -1;
        TheftTriggered = false;
    }
}

public sealed class Scp217InfectionEntry
{
    public Guid PersonId { get; set; }
    public long InfectedSinceMinute { get; set; }
    public int SpreadCount { get; set; }
}

public sealed class Scp217State
{
    /// <summary>
    /// The list is get-only, so Reset empties it in place, and anyone holding a reference sees the
    /// emptied list.
    /// </summary>
    public List<Scp217InfectionEntry> Infections { get; } = new();
    public bool ZoneBreachActive { get; set; }
    public long PurifyProgress { get; set; }

    public void Reset()
    {
        Infections.Clear();
        ZoneBreachActive = false;
        PurifyProgress = 0;
    }
}

public sealed class Scp178WearerEntry
{
    public Guid PersonId { get; set; }
    public long AssignedMinute { get; set; }
}

public sealed class Scp261PendingProduct
{
    public Scp261ProductTier Tier { get; set; }
    public long VendedMinute { get; set; }
    public int CoinAmount { get; set; }
    public bool Reviewed { get; set; }
}

public sealed class Scp261State
{
    /// <summary>
    /// Kept next to LastUseDay, which starts at -1, so the count can be tied to the day it was
    /// recorded.
    /// </summary>
    public int UsesToday { get; set; }
    public int LastUseDay { get; set; } = -1;
    public int UnstableStreak { get; set; }
    /// <summary>
    /// Null means no product is waiting; Reset sets it back to null.
    /// </summary>
    public Scp261PendingProduct? PendingProduct { get; set; }
    public bool DangerousTableUnlocked { get; set; }

    public void Reset()
    {
        UsesToday = 0;
        LastUseDay = -1;
        UnstableStreak = 0;
        PendingProduct = null;
        DangerousTableUnlocked = false;
    }
}

public sealed class Scp207IntoxicationEntry
{
    public Guid PersonId { get; set; }
    public long IntoxicatedSinceMinute { get; set; }
    public float HeartStress { get; set; }
}

public sealed class Scp207State
{
    /// <summary>
    /// The starting count of 24 appears here and again in Reset, so a change to it must be made in
    /// both places.
    /// </summary>
    public int RemainingBottles { get; set; } = 24;
    public bool ActiveTestBottleOpen { get; set; }
    public bool ResearchSigned { get; set; }
    public bool EthicsSigned { get; set; }
    public int MisuseIncidents { get; set; }
    public List<Scp207IntoxicationEntry> Intoxications { get; } = new();

    public void Reset()
    {
        RemainingBottles = 24;
        ActiveTestBottleOpen = false;
        ResearchSigned = false;
        EthicsSigned = false;
        MisuseIncidents = 0;
        Intoxications.Clear();
    }
}

public sealed class Scp572State
{
    public bool CheckedOut { get; set; }
    public Guid? HolderId { get; set; }
    public string? HolderName { get; set; }
    public long CheckoutMinute { get; set; } = -1;
    /// <summary>
    /// Holds a day number in a long field, while the day counters in the other classes here are
    /// int.
    /// </summary>
    public long LastStuntDay { get; set; } = -1;

    public void Reset()
    {
        CheckedOut = false;
        HolderId = null;
        HolderName = null;
        CheckoutMinute = -1;
        LastStuntDay = -1;
    }
}
