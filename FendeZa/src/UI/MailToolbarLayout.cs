/*
 * Places the Clear Read and Clear All buttons side by side at a given origin, hides both when
 * there is no mail, and exposes them as layout regions only while visible.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FendeZa.UI.Layout;

namespace FendeZa.UI;

/// <summary>
/// Single-component layout for Clear Read / Clear All next to the mail title.
/// </summary>
public readonly struct MailToolbarLayout
{
    public Rectangle ClearRead { get; init; }
    public Rectangle ClearAll { get; init; }
    public bool Visible { get; init; }

    public static MailToolbarLayout Compute(int x, int y, int mailCount, int buttonHeight = -1)
    {
        // A zero or negative count returns a hidden layout with default rectangles, and Regions
        // then yields nothing.
        if (mailCount <= 0)
            return new MailToolbarLayout { Visible = false };

        // A buttonHeight that is zero or negative, including the default -1, falls back to
        // UiText.ButtonHeight(null, 28).
        var h = buttonHeight > 0 ? buttonHeight : UiText.ButtonHeight(null, 28);
        var btnW = UiScale.S(56);
        var gap = UiScale.S(4);
        var clearRead = new Rectangle(x, y, btnW, h);
        // Clear All starts one button width plus the gap to the right of Clear Read and shares its
        // y and height.
        var clearAll = new Rectangle(x + btnW + gap, y, btnW, h);

        return new MailToolbarLayout
        {
            ClearRead = clearRead,
            ClearAll = clearAll,
            Visible = true,
        };
    }

    public IEnumerable<LayoutRegion> Regions()
    {
        if (!Visible) yield break;
        yield return new LayoutRegion("mail.clearRead", ClearRead, LayoutRegionKind.Button, false);
        yield return new LayoutRegion("mail.clearAll", ClearAll, LayoutRegionKind.Button, false);
    }
}
