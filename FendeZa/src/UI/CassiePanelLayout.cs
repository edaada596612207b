/*
 * Builds the CASSIE panel's toggle button rectangle and the y where content below it starts, both
 * from one shared height.
 */
using Microsoft.Xna.Framework;

namespace FendeZa.UI;

/// <summary>CASSIE 面板切换按钮与滚动区布局。</summary>
public static class CassiePanelLayout
{
    /// <summary>
    /// Uses the larger of the scaled 36 and the text-measured button height, so larger fonts are
    /// not clipped.
    /// </summary>
    public static int ToggleHeight => Math.Max(UiScale.S(36), UiText.ButtonHeight(null, 36));

    public static Rectangle Toggle(Rectangle body, int y) => new(body.X, y, body.Width, ToggleHeight);

    public static int AfterToggleY(int toggleY) => toggleY + ToggleHeight + UiScale.S(8);
}
