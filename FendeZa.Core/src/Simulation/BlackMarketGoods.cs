using FendeZa.Core.Research;
using FendeZa.Core.SerpentsHand;

namespace FendeZa.Core.Simulation;

/// <summary>Item 38 — three black-market channels with audit and ethics hooks.</summary>
public enum BlackMarketGoods
{
    /// <summary>
    /// One member per black-market channel, three in all.
    /// </summary>
    Supplies,
    Medical,
    BuildingMaterials
}
