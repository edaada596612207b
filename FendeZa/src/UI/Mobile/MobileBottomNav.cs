/*
 * Lays out, hit-tests and draws a mobile bottom tab bar with four fixed tab slots and a fifth slot
 * that opens a flyout listing the remaining tabs. Every rectangle is recomputed from the layout's
 * BottomNav area on each call, so input handling, highlight lookup and drawing share the same
 * geometry without caching it. The only stored state is whether the flyout is open. HandleInput
 * changes it and Draw reads it. Clicks are reported through callbacks: a tab other than the active
 * one goes to onSelectTab, and the active tab goes to onToggleSameTab.
 */
using FontStashSharp;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FendeZa.Core.Simulation;
using System;
using System.Linq;

namespace FendeZa.UI.Mobile;

/// <summary>Primary tab bar. Simple tabs switch immediately; the last slot opens a flyout with the remaining tabs.</summary>
public sealed class MobileBottomNav
{
    /// <summary>
    /// Array order sets slot order: entry i is drawn and hit-tested in slot i, and
    /// TabAtPrimaryIndex maps i back to it.
    /// </summary>
    public static readonly (DepartmentTab Tab, string Label, string Glyph)[] PrimaryTabs =
    {
        (DepartmentTab.Briefing, "简报", "报"),
        (DepartmentTab.Build, "建造", "建"),
        (DepartmentTab.Personnel, "人事", "人"),
        (DepartmentTab.Research, "科研", "研"),
    };

    /// <summary>
    /// Row i of GetMoreMenuRects belongs to entry i, so reordering this array moves rows in both
    /// input and drawing.
    /// </summary>
    public static readonly (DepartmentTab Tab, string Label)[] MoreTabs =
    {
        (DepartmentTab.Finance, "财政"),
        (DepartmentTab.Ethics, "伦理"),
        (DepartmentTab.Containment, "收容"),
        (DepartmentTab.Cassie, "CASSIE"),
        (DepartmentTab.Settings, "设置"),
        (DepartmentTab.Mods, "模组"),
    };

    public bool MoreMenuOpen { get; private set; }

    public void CloseMoreMenu() => MoreMenuOpen = false;

    public Rectangle GetPrimaryTabRect(MobileScreenLayout layout, int index)
    {
        var bar = layout.BottomNav;
        // One extra slot holds the More button, at index PrimaryTabs.Length.
        int slots = PrimaryTabs.Length + 1;
        int gap = UiScale.S(6);
        int pad = UiScale.S(8);
        int totalGap = gap * (slots - 1);
        // If S returns its argument unchanged, a 400-wide bar gives slots 5, totalGap 24 and
        // padding 16, so width is (400-24-16)/5 = 72; integer division can leave a few pixels
        // spare at the right.
        int width = (bar.Width - totalGap - pad * 2) / slots;
        int height = bar.Height - UiScale.S(10);
        int x = bar.X + pad + index * (width + gap);
        int y = bar.Y + UiScale.S(5);
        return new Rectangle(x, y, width, height);
    }

    public Rectangle GetMoreTabRect(MobileScreenLayout layout) => GetPrimaryTabRect(layout, PrimaryTabs.Length);

    /// <summary>
    /// The menu is centred on the bar, at most 280 scaled wide, and its bottom ends 8 scaled pixels
    /// above the bar's top edge, with rows stacked downward from its top.
    /// </summary>
    public Rectangle[] GetMoreMenuRects(MobileScreenLayout layout)
    {
        var bar = layout.BottomNav;
        int width = Math.Min(UiScale.S(280), bar.Width - UiScale.S(16));
        int rowH = UiScale.S(48);
        int menuH = rowH * MoreTabs.Length + UiScale.S(12);
        int x = bar.X + (bar.Width - width) / 2;
        int y = bar.Y - menuH - UiScale.S(8);
        var rects = new Rectangle[MoreTabs.Length];
        for (int i = 0; i < MoreTabs.Length; i++)
        {
            // Rows are inset 6 on each side and are 4 shorter than the row pitch, which leaves a
            // small gap between rows.
            rects[i] = new Rectangle(x + UiScale.S(6), y + UiScale.S(6) + i * rowH, width - UiScale.S(12), rowH - UiScale.S(4));
        }

        return rects;
    }

    public Rectangle GetMoreMenuBounds(MobileScreenLayout layout)
    {
        // When the menu is closed this is Rectangle.Empty; otherwise it pads the rows back out by
        // 6 horizontally and 8 vertically and serves as both the drawn panel and the region
        // counted as inside the menu.
        if (!MoreMenuOpen) return Rectangle.Empty;
        var rows = GetMoreMenuRects(layout);
        if (rows.Length == 0) return Rectangle.Empty;
        int top = rows[0].Y - UiScale.S(8);
        int bottom = rows[^1].Bottom + UiScale.S(8);
        int left = rows[0].X - UiScale.S(6);
        int right = rows[0].Right + UiScale.S(6);
        return new Rectangle(left, top, right - left, bottom - top);
    }

    /// <summary>
    /// The More slot index and any out-of-range index give null.
    /// </summary>
    public static DepartmentTab? TabAtPrimaryIndex(int index)
    {
        return index >= 0 && index < PrimaryTabs.Length ? PrimaryTabs[index].Tab : null;
    }

    /// <summary>
    /// A More tab highlights its flyout row while the menu is open and the More button otherwise; a
    /// tab in neither list gives null.
    /// </summary>
    public Rectangle? GetHighlightRect(MobileScreenLayout layout, DepartmentTab tab)
    {
        for (int i = 0; i < PrimaryTabs.Length; i++)
        {
            if (PrimaryTabs[i].Tab == tab) return GetPrimaryTabRect(layout, i);
        }

        for (int i = 0; i < MoreTabs.Length; i++)
        {
            if (MoreTabs[i].Tab == tab)
            {
                if (MoreMenuOpen) return GetMoreMenuRects(layout)[i];
                return GetMoreTabRect(layout);
            }
        }

        return null;
    }

    public bool HandleInput(MobileScreenLayout layout, UiHitTest hit, DepartmentTab activeTab,
        System.Action<DepartmentTab> onSelectTab, System.Action onToggleSameTab)
    {
        // While the flyout is open it takes all input. A click outside it closes it and is
        // consumed, including a click on the More button, which is how that button closes the menu
        // again.
        if (MoreMenuOpen)
        {
            var menuBounds = GetMoreMenuBounds(layout);
            if (hit.Clicked && !menuBounds.Contains(hit.MousePosition))
            {
                MoreMenuOpen = false;
                return true;
            }

            var menuRects = GetMoreMenuRects(layout);
            for (int i = 0; i < menuRects.Length; i++)
            {
                if (!hit.Click(menuRects[i])) continue;
                MoreMenuOpen = false;
                var tab = MoreTabs[i].Tab;
                if (tab == activeTab) onToggleSameTab();
                else onSelectTab(tab);
                return true;
            }

            // A pointer over the panel but between rows still counts as handled, so the bar
            // underneath does not react.
            return menuBounds.Contains(hit.MousePosition);
        }

        for (int i = 0; i < PrimaryTabs.Length; i++)
        {
            if (!hit.Click(GetPrimaryTabRect(layout, i))) continue;
            var tab = PrimaryTabs[i].Tab;
            if (tab == activeTab) onToggleSameTab();
            else onSelectTab(tab);
            return true;
        }

        // This is reached only when the flyout is closed, so the toggle always opens it here.
        if (hit.Click(GetMoreTabRect(layout)))
        {
            MoreMenuOpen = !MoreMenuOpen;
            return true;
        }

        return false;
    }

    public void Draw(UiRenderer ui, SpriteBatch sb, FontSet fonts, MobileScreenLayout layout,
        DepartmentTab activeTab, UiHitTest hit, GameWorld? world = null)
    {
        var bar = layout.BottomNav;
        ui.Fill(sb, bar, UiTheme.BgSidebar);
        ui.Fill(sb, new Rectangle(bar.X, bar.Y, bar.Width, UiScale.S(2)), UiTheme.BorderAccent);
        ui.Fill(sb, new Rectangle(bar.X, bar.Y + UiScale.S(2), bar.Width, 1), UiTheme.BorderSubtle);

        for (int i = 0; i < PrimaryTabs.Length; i++)
        {
            var rect = GetPrimaryTabRect(layout, i);
            var (tab, label, glyph) = PrimaryTabs[i];
            // A primary tab shows as active only while the sheet is expanded, so a collapsed sheet
            // leaves every primary slot unhighlighted.
            bool active = tab == activeTab && layout.SheetExpanded;
            bool hover = hit.Hover(rect);
            DrawNavItem(ui, sb, fonts, rect, glyph, label, active, hover);
            if (tab == DepartmentTab.Briefing && world != null)
            {
                int unread = world.Mails.Count(m => !m.IsRead);
                if (unread > 0)
                {
                    // The badge caps at "9+" for ten or more unread mails; with no world it is
                    // skipped.
                    string badgeText = unread > 9 ? "9+" : unread.ToString();
                    ui.DrawBadge(sb, fonts, new Vector2(rect.Right - UiScale.S(28), rect.Y + UiScale.S(4)), badgeText, UiTheme.AccentRed);
                }
            }
        }

        var moreRect = GetMoreTabRect(layout);
        // The More button lights up when the flyout is open, or when the active tab lives in the
        // flyout and the sheet is expanded.
        bool moreActive = MoreTabs.Any(t => t.Tab == activeTab && layout.SheetExpanded) || MoreMenuOpen;
        DrawNavItem(ui, sb, fonts, moreRect, "⋯", MoreMenuOpen ? "收起" : "更多", moreActive, hit.Hover(moreRect));

        if (!MoreMenuOpen) return;

        var menuBounds = GetMoreMenuBounds(layout);
        ui.DrawPanel(sb, menuBounds, UiTheme.BgPanel, accentLeft: true);
        ui.Fill(sb, new Rectangle(menuBounds.X + UiScale.S(16), menuBounds.Y + UiScale.S(6), menuBounds.Width - UiScale.S(32), UiScale.S(4)), UiTheme.TextMuted);

        var rows = GetMoreMenuRects(layout);
        for (int i = 0; i < rows.Length; i++)
        {
            var row = rows[i];
            var (tab, label) = MoreTabs[i];
            // Unlike primary slots, flyout rows mark the active tab whether or not the sheet is
            // expanded.
            bool active = tab == activeTab;
            ui.DrawNavTab(sb, fonts, row, label, active, hit.Hover(row));
        }
    }

    private static void DrawNavItem(UiRenderer ui, SpriteBatch sb, FontSet fonts, Rectangle rect, string glyph, string label, bool active, bool hovered)
    {
        // The active fill blends 18% of the blue accent into the active background; hover shading
        // applies only to inactive items.
        var fill = active
            ? Color.Lerp(UiTheme.BgNavActive, UiTheme.AccentBlue, 0.18f)
            : hovered ? UiTheme.BgCardHover : UiTheme.BgNavTab;
        ui.FillRounded(sb, rect, fill, elevation: true);
        if (active)
        {
            ui.Fill(sb, new Rectangle(rect.X + UiScale.S(8), rect.Y + UiScale.S(3), rect.Width - UiScale.S(16), UiScale.S(3)), UiTheme.NavAccentLine);
        }

        // Missing Tiny or Small fonts fall back to Primary; if that is also null, the glyph is not
        // drawn.
        var glyphFont = fonts.Tiny ?? fonts.Primary;
        var font = fonts.Small ?? fonts.Primary;
        var accent = active ? UiTheme.TextAccent : UiTheme.TextSecondary;
        var labelColor = active ? UiTheme.TextPrimary : UiTheme.TextMuted;
        glyphFont?.DrawText(sb, glyph, new Vector2(rect.X + UiScale.S(10), rect.Y + UiScale.S(8)), accent);
        UiText.DrawEllipsized(sb, font, label, new Vector2(rect.X + UiScale.S(8), rect.Y + UiScale.S(24)), rect.Width - UiScale.S(12), labelColor);
    }
}
