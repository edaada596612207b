using System.Text.Json.Serialization;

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
