/*
 * Inventory audit categories and discrepancy causes, both explicitly numbered; the cause None = 0
 * is unset.
 */
using FendeZa.Core.SerpentsHand;

namespace FendeZa.Core.Simulation;

public enum InventoryAuditCategory
{
    Water = 0,
    Food = 1,
    Medical = 2
}

public enum InventoryAuditCause
{
    None = 0,
    Miscount = 1,
    SpoilageLeak = 2,
    InternalTheft = 3,
    BlackMarket = 4
}
