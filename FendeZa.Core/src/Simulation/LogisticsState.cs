/*
 * Holds mutable logistics counters, flags, policies and timestamps for the simulation. Day fields
 * set to -1 and minute fields set to -1L mean the event has not happened yet. Reset puts every
 * property back to the starting values from the initializers, and sets enum properties to named
 * values explicitly. Convoy and Scp500Ledger are get-only instances that Reset clears in place
 * rather than replacing.
 */
namespace FendeZa.Core.Simulation;

public sealed class LogisticsState
{
    /// <summary>
    /// Starts at 60. Clinics with a medic on the same floor add to it up to the stock cap, and
    /// TryConsumeMedicalSupplies takes from it. At 0, LogisticsSystem drops treatment efficiency to
    /// 0.4.
    /// </summary>
    public int MedicalSupplies { get; set; } = 60;
    /// <summary>
    /// At 40 or more, LogisticsSystem lowers the D-class research multiplier to 0.9.
    /// </summary>
    public float DClassUnrestPressure { get; set; }
    public bool WaterCrisisActive { get; set; }
    /// <summary>
    /// -1 means no high-alert day is recorded; the same sentinel is used by the other day stamps
    /// below.
    /// </summary>
    public int DClassUnrestHighAlertDay { get; set; } = -1;
    public int LastLab01AlertDay { get; set; } = -1;
    public float FoodSpoilageAccumulator { get; set; }
    public float MedicalSpoilageAccumulator { get; set; }
    /// <summary>
    /// Get-only, so code that holds this reference keeps a valid object after Reset.
    /// </summary>
    public SupplyConvoyState Convoy { get; } = new SupplyConvoyState();
    public RationLevel RationLevel { get; set; }
    public Scp914OutputTarget Scp914Target { get; set; }
    public Scp914Dial Scp914Dial { get; set; } = Scp914Dial.OneToOne;
    public bool Scp914VeryFineO5Approved { get; set; }
    /// <summary>
    /// -1L means no accident window is set.
    /// </summary>
    public long Scp914AccidentUntilMinute { get; set; } = -1L;
    public Scp294PendingOrder? Scp294PendingOrder { get; set; }
    /// <summary>
    /// Get-only list that Reset clears in place.
    /// </summary>
    public List<Scp500LedgerEntry> Scp500Ledger { get; } = new List<Scp500LedgerEntry>();
    public int Scp500LastAuditDay { get; set; } = -1;
    public bool Scp500LedgerMismatch { get; set; }
    public int Scp178ZeroStockDays { get; set; }
    public bool Scp178TestsSuspended { get; set; }
    public Scp500Policy Scp500Policy { get; set; }
    /// <summary>
    /// Starts at 8; Reset restores the same count.
    /// </summary>
    public int Scp500RemainingPills { get; set; } = 8;
    public bool Scp500O5ApprovalPending { get; set; }
    public bool MedicalPrioritySecurity { get; set; } = true;
    public bool MedicalPriorityActive { get; set; }
    public int BuildingMaterials { get; set; }
    public int HazardousWasteStockpile { get; set; }
    public int HazardousWasteCapacity { get; set; }
    /// <summary>
    /// Decimal, so money amounts add up without float rounding.
    /// </summary>
    public decimal HiddenBlackMarketDebt { get; set; }
    public int BlackMarketPurchases { get; set; }
    /// <summary>
    /// -1L means no airdrop has been recorded; the next two fields use the same sentinel.
    /// </summary>
    public long LastAirdropMinute { get; set; } = -1L;
    public long LastBlackMarketMinute { get; set; } = -1L;
    public long LastScp914OutputMinute { get; set; } = -1L;
    public bool Scp914OutputSuspended { get; set; }
    public bool Scp500InventoryCompromised { get; set; }
    /// <summary>
    /// Starts at 8 goggles against a capacity of 16.
    /// </summary>
    public int Scp178GogglesStock { get; set; } = 8;
    public int Scp178GogglesCapacity { get; set; } = 16;
    public float MtfSupplyDiscount { get; set; }
    /// <summary>
    /// Starts at 80 rounds and is restored to 80 by Reset.
    /// </summary>
    public int MtfAmmunitionStock { get; set; } = 80;
    public long LastMtfAmmoResupplyMinute { get; set; } = -1L;
    public Mtf.MtfReconIntel? PendingMtfReconIntel { get; set; }
    public bool ColdChainDisrupted { get; set; }
    public int ColdChainSpoiledSamples { get; set; }
    public long ColdChainDisruptedSinceMinute { get; set; } = -1L;
    public bool AuditDiscrepancyActive { get; set; }
    public InventoryAuditCategory AuditCategory { get; set; }
    public int AuditBookDelta { get; set; }
    public int AuditOpenedDay { get; set; }
    public bool AuditInvestigating { get; set; }
    public float AuditProgress { get; set; }
    public int AuditLastTriggerDay { get; set; } = -1;
    public InventoryAuditCause AuditCause { get; set; }
    public int AuditPendingPenaltyCount { get; set; }
    public int LastSpoilageEventDay { get; set; } = -1;
    public DClassSourceKind DClassSource { get; set; }
    public int DClassReplenishDelayedUntilDay { get; set; } = -1;
    /// <summary>
    /// While true, LogisticsSystem returns a D-class research multiplier of 0 whatever the unrest
    /// pressure is.
    /// </summary>
    public bool DClassRiotActive { get; set; }
    public float RiotSuppressionProgress { get; set; }
    public int RiotStartedDay { get; set; } = -1;
    public int LastRiotEndDay { get; set; } = -1;
    public int LastLab02AlertDay { get; set; } = -1;
    public int LastRiotChaosDay { get; set; } = -1;
    public int LastRiotAuditDay { get; set; } = -1;

    /// <summary>
    /// Every assignment must match the starting value of its initializer. A property added without
    /// a line here keeps its old value across a reset.
    /// </summary>
    public void Reset()
    {
        MedicalSupplies = 60;
        DClassUnrestPressure = 0f;
        WaterCrisisActive = false;
        DClassUnrestHighAlertDay = -1;
        LastLab01AlertDay = -1;
        FoodSpoilageAccumulator = 0f;
        MedicalSpoilageAccumulator = 0f;
        // Resets the existing convoy object rather than creating a new one.
        Convoy.Reset();
        RationLevel = RationLevel.Standard;
        Scp914Target = Scp914OutputTarget.Research;
        Scp914Dial = Scp914Dial.OneToOne;
        Scp914VeryFineO5Approved = false;
        Scp914AccidentUntilMinute = -1L;
        Scp294PendingOrder = null;
        Scp500Ledger.Clear();
        Scp500LastAuditDay = -1;
        Scp500LedgerMismatch = false;
        Scp178ZeroStockDays = 0;
        Scp178TestsSuspended = false;
        Scp500Policy = Scp500Policy.ReserveCritical;
        Scp500RemainingPills = 8;
        Scp500O5ApprovalPending = false;
        MedicalPrioritySecurity = true;
        MedicalPriorityActive = false;
        BuildingMaterials = 0;
        HazardousWasteStockpile = 0;
        HazardousWasteCapacity = 0;
        HiddenBlackMarketDebt = 0m;
        BlackMarketPurchases = 0;
        LastAirdropMinute = -1L;
        LastBlackMarketMinute = -1L;
        LastScp914OutputMinute = -1L;
        Scp914OutputSuspended = false;
        Scp500InventoryCompromised = false;
        Scp178GogglesStock = 8;
        Scp178GogglesCapacity = 16;
        MtfSupplyDiscount = 0f;
        MtfAmmunitionStock = 80;
        LastMtfAmmoResupplyMinute = -1L;
        PendingMtfReconIntel = null;
        ColdChainDisrupted = false;
        ColdChainSpoiledSamples = 0;
        ColdChainDisruptedSinceMinute = -1L;
        AuditDiscrepancyActive = false;
        AuditCategory = InventoryAuditCategory.Water;
        AuditBookDelta = 0;
        // Set to 0 rather than -1, matching its default starting value.
        AuditOpenedDay = 0;
        AuditInvestigating = false;
        AuditProgress = 0f;
        AuditLastTriggerDay = -1;
        AuditCause = InventoryAuditCause.None;
        AuditPendingPenaltyCount = 0;
        LastSpoilageEventDay = -1;
        DClassSource = DClassSourceKind.Unspecified;
        DClassReplenishDelayedUntilDay = -1;
        DClassRiotActive = false;
        RiotSuppressionProgress = 0f;
        RiotStartedDay = -1;
        LastRiotEndDay = -1;
        LastLab02AlertDay = -1;
        LastRiotChaosDay = -1;
        LastRiotAuditDay = -1;
    }
}
