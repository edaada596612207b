using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FendeZa.Core.Build;
using FendeZa.Core.Simulation;
using FendeZa.UI;

namespace FendeZa.Rendering;

/// <summary>Result of evaluating a room placement at a grid cell (single source of truth for UI + render).</summary>
public sealed class BuildPreview
{
    /// <summary>
    /// Grid coordinates and size are in cells, not pixels; the renderer multiplies by the map cell
    /// size.
    /// </summary>
    public int GridX { get; init; }
    public int GridY { get; init; }
    public int Width { get; init; }
    public int Height { get; init; }
    public bool IsValid { get; init; }
    /// <summary>
    /// Set when IsValid is false; InfoMessage carries non-blocking notes for a valid placement.
    /// </summary>
    public string? ErrorMessage { get; init; }
    public string? InfoMessage { get; init; }
}
