/*
 * Maps each site zone to its overlay pattern: light containment horizontal, heavy vertical,
 * administrative diagonal, support dots, entrance cross, and any other zone, Unassigned included,
 * a grid.
 */
using FendeZa.Core.Build;

namespace FendeZa.Core.Simulation;

/// <summary>
/// 区域蒙版图案种类——与 <see cref="ZoneVisualSpec.GetPattern"/> 一致，供 Godot 主题与测试复用。
/// </summary>
public enum ZonePatternKind
{
    Horizontal,
    Vertical,
    Grid,
    Dots,
    Cross,
    Diagonal,
}

/// <summary>
/// 分区 ↔ 图案映射的只读查询（DESIGN.md §6）。
/// 调用方式 <c>ZonePatternQuery.GetPatternForZone(zone)</c>。
/// </summary>
public static class ZonePatternQuery
{
    public static ZonePatternKind GetPatternForZone(SiteZone zone) => zone switch
    {
        SiteZone.LightContainment => ZonePatternKind.Horizontal,
        SiteZone.HeavyContainment => ZonePatternKind.Vertical,
        SiteZone.Administrative => ZonePatternKind.Diagonal,
        SiteZone.Support => ZonePatternKind.Dots,
        SiteZone.Entrance => ZonePatternKind.Cross,
        _ => ZonePatternKind.Grid,
    };
}
