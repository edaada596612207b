using Microsoft.Xna.Framework;

namespace FendeZa.UI.Layout;

/// <summary>布局断言违规报告</summary>
public readonly record struct LayoutViolation(
    string Kind,
    string RegionA,
    string? RegionB,
    Rectangle BoundsA,
    Rectangle? BoundsB,
    string? Message);
