/*
 * Describes one UI rectangle registered for a frame. Its kind decides which layout checks apply,
 * and a flag exempts it from overlap checks. Both tests here treat a zero or negative width or
 * height as empty.
 */
using Microsoft.Xna.Framework;

namespace FendeZa.UI.Layout;

/// <summary>布局元素类型：可交互类型之间重叠默认视为错误</summary>
public enum LayoutRegionKind
{
    Unknown,
    Panel,
    Button,
    /// <summary>顶栏 / 标签 / 状态条等 chrome，与 Button 同等参与 overlap 检测</summary>
    Chrome,
    Popup,
    Tooltip,
    /// <summary>文字标签，不参与 overlap 检测</summary>
    Label,
    /// <summary>仅用于交互命中的区域，参与 overlap 检测</summary>
    HitOnly
}

/// <summary>单帧内一个 UI 矩形区域的登记记录</summary>
public readonly record struct LayoutRegion(
    string Id,
    Rectangle Bounds,
    LayoutRegionKind Kind = LayoutRegionKind.Button,
    bool AllowOverlap = false)
{
    public int X => Bounds.X;
    public int Y => Bounds.Y;
    public int Width => Bounds.Width;
    public int Height => Bounds.Height;
    public int Right => Bounds.Right;
    public int Bottom => Bounds.Bottom;

    public bool Intersects(LayoutRegion other)
    {
        // An empty region on either side never intersects anything.
        if (Bounds.Width <= 0 || Bounds.Height <= 0 || other.Bounds.Width <= 0 || other.Bounds.Height <= 0)
            return false;
        return Bounds.Intersects(other.Bounds);
    }

    /// <summary>
    /// An empty child counts as contained even when its position lies outside the parent.
    /// </summary>
    public bool Contains(LayoutRegion child) =>
        Bounds.Contains(child.Bounds) || child.Bounds.Width <= 0 || child.Bounds.Height <= 0;
}
