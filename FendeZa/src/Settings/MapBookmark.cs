/*
 * Stores one named map location as a floor plus grid coordinates, defaulting to the middle floor.
 */
using FendeZa.Core.Build;

namespace FendeZa.Settings;

/// <summary>地图书签（F8 面板）。</summary>
public sealed class MapBookmark
{
    public string Name { get; set; } = "";
    public SiteFloor Floor { get; set; } = SiteFloor.Middle;
    public int GridX { get; set; }
    public int GridY { get; set; }
}
