using System.Text.Json.Serialization;
using FendeZa.Core.Campaign;
using FendeZa.Core.DataModels;
using FendeZa.Core.Integrations;
using FendeZa.Core.Narrative;
using FendeZa.Core.Persistence;
using FendeZa.Core.Staff;
using FendeZa.Core.Staff.DataModels;

namespace FendeZa.Core.Simulation;

/// <summary>scp294-v1 · beverage dispenser menu entries.</summary>
public enum Scp294RecipeId
{
    /// <summary>
    /// Water is zero and so is the default recipe.
    /// </summary>
    Water = 0,
    Coffee,
    Acid,
    Antimatter,
    Memetic
}
