
namespace FendeZa.Core.Simulation;

/// <summary>
/// rw-v1 §4.4 — shutdown order when floor bus load exceeds capacity (0 = last off).
/// </summary>
public enum PowerShedCategory
{
    /// <summary>
    /// Declaration order is the shed order. Support is zero and is switched off last, so reordering
    /// changes which floors lose power first.
    /// </summary>
    Support = 0,
    Administrative,
    LightContainment,
    Entrance,
    Research,
    Housing,
    Food,
    Production
}

public enum FloorBusSource
{
    /// <summary>
    /// Auto is zero and lets the source be picked automatically.
    /// </summary>
    Auto = 0,
    Diesel,
    Hydro,
    Geothermal
}
