/*
 * Holds the mutable power-network state that the simulation systems read and write: diesel
 * reserve, grid and black-start status, per-structure maps keyed by instance Guid, the shed order,
 * the consumption history and the anomaly timers. Reset restores a fresh-game state, and the
 * diesel methods derive capacity from the number of finished diesel stations.
 */
using FendeZa.Core.Build;

namespace FendeZa.Core.Simulation;

public sealed class NuclearMaintenanceState
{
    public long NextDueMinute { get; set; }

    public long? ScheduledStartMinute { get; set; }

    public long InMaintenanceUntilMinute { get; set; }

    public long ForcedShutdownUntilMinute { get; set; }

    public bool Warning14Sent { get; set; }

    public bool Warning7Sent { get; set; }

    public bool Warning3Sent { get; set; }
}

public sealed class PowerNetworkState
{
    public const float DieselReservePerStation = 4800f;
    public const int BlackStartTriggerMinutes = 30;
    public const int BlackStartPenaltyMinutes = 30;
    public const int MinutesPerGameDay = 1440;
    /// <summary>
    /// Same value as MinutesPerGameDay; the history holds at most this many samples.
    /// </summary>
    public const int ConsumptionHistoryMax = 1440;

    public float DieselFuelReserve { get; set; }

    public float DieselFuelCapacity { get; set; }

    public bool MainGridOnline { get; set; }

    public bool ForceHczShedding { get; set; }

    public BlackStartPhase BlackStart { get; set; }

    public long BlackStartPenaltyUntil { get; set; }

    public long BlackoutSinceMinute { get; set; }

    public long PeakLoadLastWarningDay { get; set; }

    public int ProjectedPowerGap { get; set; }

    /// <summary>
    /// The order in which PowerLoadSheddingSystem cuts categories, first to last; it can be
    /// reordered with MoveShedCategory.
    /// </summary>
    public List<PowerShedCategory> ShedOrder { get; } = new();

    public Dictionary<Guid, NuclearMaintenanceState> Nuclear { get; } = new();

    public Dictionary<Guid, float> KeterUpsMinutes { get; } = new();

    /// <summary>
    /// Rebuilt by each load-shedding pass: it lists the categories that cut at least one room, plus
    /// Support whenever forced HCZ shedding ran.
    /// </summary>
    public HashSet<PowerShedCategory> ShedCategoriesApplied { get; } = new();

    public Dictionary<Guid, float> GeothermalEfficiency { get; } = new();

    public Dictionary<Guid, long> RelayDisabledUntil { get; } = new();

    public Dictionary<SiteFloor, FloorBusSource> FloorBusSource { get; } = new();

    public List<PowerConsumptionSample> ConsumptionHistory { get; } = new();

    public Dictionary<Guid, PowerlineSegmentState> PowerlineSegments { get; } = new();

    /// <summary>
    /// 0 means no overrun streak is open; otherwise this is the game minute the streak began.
    /// </summary>
    public long AnomalyStreakStartMinute { get; set; }

    /// <summary>
    /// 0 means no alert has been raised yet, which also turns off the cooldown check.
    /// </summary>
    public long LastAnomalyAlertMinute { get; set; }

    public void Reset()
    {
        ShedOrder.Clear();
        ShedOrder.AddRange(PowerShedCategoryHelper.DefaultOrder);
        DieselFuelReserve = 0;
        DieselFuelCapacity = 0;
        // Every field returns to its empty or zero value except MainGridOnline, which starts true,
        // and ShedOrder, which gets the default order.
        MainGridOnline = true;
        ForceHczShedding = false;
        Nuclear.Clear();
        KeterUpsMinutes.Clear();
        BlackStart = BlackStartPhase.Idle;
        BlackStartPenaltyUntil = 0;
        BlackoutSinceMinute = 0;
        ShedCategoriesApplied.Clear();
        GeothermalEfficiency.Clear();
        RelayDisabledUntil.Clear();
        FloorBusSource.Clear();
        ConsumptionHistory.Clear();
        PeakLoadLastWarningDay = 0;
        ProjectedPowerGap = 0;
        AnomalyStreakStartMinute = 0;
        LastAnomalyAlertMinute = 0;
        PowerlineSegments.Clear();
    }

    public void EnsureDefaultShedOrder()
    {
        // Only the length is compared, so a reordered list of the default length is kept, while an
        // empty or otherwise-sized list is replaced by the default.
        if (ShedOrder.Count == PowerShedCategoryHelper.DefaultOrder.Length)
        {
            return;
        }

        ShedOrder.Clear();
        ShedOrder.AddRange(PowerShedCategoryHelper.DefaultOrder);
    }

    public void RecalculateDieselCapacity(GameWorld world)
    {
        var stations = world.GetAllRooms().Count(r =>
            r.DefinitionId == "room.power.diesel" && !r.IsUnderConstruction);
        // Two finished stations give 9600. If one is demolished, capacity falls to 4800 and a
        // reserve of 6000 is clamped down to it.
        DieselFuelCapacity = stations * DieselReservePerStation;

        if (DieselFuelReserve > DieselFuelCapacity)
        {
            DieselFuelReserve = DieselFuelCapacity;
        }
    }

    public void InitializeDieselReserve(GameWorld world)
    {
        RecalculateDieselCapacity(world);
        // Fills the tank only when it is empty, so a reserve already present is kept, clamped only
        // by the capacity recalculation.
        if (DieselFuelReserve <= 0 && DieselFuelCapacity > 0)
        {
            DieselFuelReserve = DieselFuelCapacity;
        }
    }
}

public static class PowerShedCategoryHelper
{
    /// <summary>
    /// Support is shed first and Production last unless the list is reordered.
    /// </summary>
    public static readonly PowerShedCategory[] DefaultOrder =
    {
        PowerShedCategory.Support,
        PowerShedCategory.Administrative,
        PowerShedCategory.LightContainment,
        PowerShedCategory.Entrance,
        PowerShedCategory.Research,
        PowerShedCategory.Housing,
        PowerShedCategory.Food,
        PowerShedCategory.Production,
    };

    public static string GetDisplayName(PowerShedCategory category) => category switch
    {
        PowerShedCategory.Support => "后勤",
        PowerShedCategory.Administrative => "行政",
        PowerShedCategory.LightContainment => "LCZ",
        PowerShedCategory.Entrance => "入口",
        PowerShedCategory.Research => "科研",
        PowerShedCategory.Housing => "宿舍",
        PowerShedCategory.Food => "食堂",
        PowerShedCategory.Production => "生产",
        _ => category.ToString(),
    };

    /// <summary>
    /// Matches enum names regardless of case.
    /// </summary>
    public static bool TryParse(string? value, out PowerShedCategory category) =>
        Enum.TryParse(value, true, out category);
}
