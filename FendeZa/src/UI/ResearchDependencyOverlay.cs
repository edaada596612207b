/*
 * Draws a centered popup for one research node. A mini graph places up to three direct
 * prerequisites left of the node and up to three direct dependents right of it, with a
 * prerequisite checklist and any blocking reason below. Toggle picks the focused node, Draw reads
 * everything fresh from the world each frame, and Update only closes on an outside click. Draw and
 * Update compute the panel geometry the same way, so a size change must be made in both.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FendeZa.Core.Research;
using FendeZa.Core.Simulation;

namespace FendeZa.UI;

/// <summary>迷你依赖图 — RESEARCH-UI-1（OSF-124）。</summary>
public sealed class ResearchDependencyOverlay
{
    private bool _isOpen;
    private string? _focusNodeId;

    public bool IsOpen => _isOpen;

    public void Toggle(GameWorld world, string? nodeId = null)
    {
        // Opening without a nodeId focuses the first tech, in registry enumeration order, that is
        // not yet unlocked. If every tech is unlocked the focus is null, and the overlay reports
        // open but draws nothing.
        _isOpen = !_isOpen;
        if (_isOpen)
            _focusNodeId = nodeId ?? world.TechRegistry.All.Values.FirstOrDefault(n => !world.UnlockedTechs.Contains(n.Id))?.Id;
    }

    public void Close() => _isOpen = false;

    public void Draw(SpriteBatch sb, FontSet fonts, UiRenderer ui, int screenWidth, int screenHeight, GameWorld world)
    {
        if (!_isOpen || _focusNodeId == null)
            return;

        // An id missing from the registry also draws nothing while the overlay stays open.
        var tech = world.TechRegistry.Get(_focusNodeId);
        if (tech == null)
            return;

        // At most 520 by 360 scaled units, keeping 20 per side horizontally and 40 vertically; a
        // 1280 by 720 screen with S as identity puts the panel at (380, 180).
        var panelW = Math.Min(UiScale.S(520), screenWidth - UiScale.S(40));
        var panelH = Math.Min(UiScale.S(360), screenHeight - UiScale.S(80));
        var panelX = (screenWidth - panelW) / 2;
        var panelY = (screenHeight - panelH) / 2;
        var panel = new Rectangle(panelX, panelY, panelW, panelH);
        ui.DrawPanel(sb, panel, UiTheme.BgSidebar, shadow: false);
        ui.Fill(sb, new Rectangle(panel.X, panel.Y, panel.Width, UiScale.S(3)), UiTheme.AccentPurple);

        var header = ResearchDescriptionResolver.GetDisplayName(world, tech);
        (fonts.Small ?? fonts.Primary)?.DrawText(sb, $"依赖图 · {header}", new Vector2(panel.X + UiScale.S(12), panel.Y + UiScale.S(10)), UiTheme.TextAccent);
        (fonts.Tiny ?? fonts.Primary)?.DrawText(sb, "F7 关闭 · 直接前置与后置节点", new Vector2(panel.X + UiScale.S(12), panel.Y + UiScale.S(28)), UiTheme.TextMuted);

        // The graph box leaves 120 below it for the checklist header, its lines and the reason.
        var graphRect = new Rectangle(panel.X + UiScale.S(12), panel.Y + UiScale.S(44), panel.Width - UiScale.S(24), panel.Height - UiScale.S(120));
        ui.DrawPanel(sb, graphRect, UiTheme.BgCard, shadow: false);
        DrawMiniGraph(sb, fonts, ui, graphRect, world, tech);

        var statusY = panel.Bottom - UiScale.S(68);
        (fonts.Tiny ?? fonts.Primary)?.DrawText(sb, "前置条件", new Vector2(panel.X + UiScale.S(12), statusY), UiTheme.TextSecondary);
        statusY += UiScale.S(16);
        // Fetched before the list because whether a reason exists sets how far the list may run.
        var reason = ResearchDependencyGraph.GetBlockingReason(world, tech);
        var listLimit = panel.Bottom - UiScale.S(string.IsNullOrEmpty(reason) ? 8 : 32);
        foreach (var line in ResearchDependencyGraph.GetPrerequisiteEntries(world, tech))
        {
            // Every status other than Met, Hidden included, is drawn amber below.
            var status = line.Status switch
            {
                PrerequisiteStatus.Met => "✓",
                PrerequisiteStatus.Hidden => "…",
                _ => "✗"
            };
            var color = line.Status == PrerequisiteStatus.Met ? UiTheme.AccentGreen : UiTheme.AccentAmber;
            (fonts.Tiny ?? fonts.Primary)?.DrawText(sb, $"{status} {line.DisplayName}", new Vector2(panel.X + UiScale.S(16), statusY), color);
            statusY += UiScale.S(14);
            // The list stops once the next line would fall within 8 units of the panel bottom, or
            // reach the blocking-reason line when one is shown, so long lists are cut short, not
            // clipped mid-line.
            if (statusY > listLimit)
                break;
        }

        if (!string.IsNullOrEmpty(reason))
        {
            (fonts.Tiny ?? fonts.Primary)?.DrawText(sb, reason, new Vector2(panel.X + UiScale.S(12), panel.Bottom - UiScale.S(18)), UiTheme.AccentRed);
        }
    }

    /// <summary>
    /// Returns true whenever the overlay is open, including the frame an outside click closes it,
    /// and false only when closed. Clicks inside the panel change nothing.
    /// </summary>
    public bool Update(UiHitTest hit, int screenWidth, int screenHeight)
    {
        if (!_isOpen)
            return false;

        // Must match the panel computed in Draw so the outside-click test lines up with what is
        // shown.
        var panelW = Math.Min(UiScale.S(520), screenWidth - UiScale.S(40));
        var panelH = Math.Min(UiScale.S(360), screenHeight - UiScale.S(80));
        var panel = new Rectangle((screenWidth - panelW) / 2, (screenHeight - panelH) / 2, panelW, panelH);
        if (hit.Clicked && !panel.Contains(hit.MousePosition))
        {
            Close();
            return true;
        }

        return true;
    }

    private static void DrawMiniGraph(SpriteBatch sb, FontSet fonts, UiRenderer ui, Rectangle area, GameWorld world, TechDefinition center)
    {
        var labelFont = fonts.Tiny ?? fonts.Primary;
        var centerX = area.X + area.Width / 2;
        var centerY = area.Y + area.Height / 2;
        var centerNode = new Rectangle(centerX - UiScale.S(70), centerY - UiScale.S(20), UiScale.S(140), UiScale.S(40));
        // The center card gets the highlighted look while its id is in ActiveResearchProgress.
        ui.DrawCard(sb, centerNode, world.ActiveResearchProgress.ContainsKey(center.Id), false);
        labelFont?.DrawText(sb, ResearchDescriptionResolver.GetDisplayName(world, center), new Vector2(centerNode.X + UiScale.S(6), centerNode.Y + UiScale.S(12)), UiTheme.TextPrimary);

        // Each side shows at most three nodes; rows are 38 apart starting 12 below the box top, so
        // three rows span 12 to 114.
        var prereqs = ResearchDependencyGraph.GetDirectPrerequisites(world, center.Id).Take(3).ToList();
        var dependents = ResearchDependencyGraph.GetDirectDependents(world, center.Id).Take(3).ToList();

        var leftX = area.X + UiScale.S(8);
        var rightX = area.Right - UiScale.S(108);
        var y = area.Y + UiScale.S(12);
        foreach (var id in prereqs)
        {
            var prereq = world.TechRegistry.Get(id);
            // Skipped ids do not advance y, so later cards close the gap.
            if (prereq == null)
                continue;

            var rect = new Rectangle(leftX, y, UiScale.S(100), UiScale.S(32));
            ui.DrawCard(sb, rect, hovered: world.UnlockedTechs.Contains(id), selected: false);
            labelFont?.DrawText(sb, ResearchDescriptionResolver.GetDisplayName(world, prereq), new Vector2(rect.X + UiScale.S(4), rect.Y + UiScale.S(10)), UiTheme.TextSecondary);
            // A prerequisite link is drawn as satisfied once that prerequisite is unlocked.
            DrawMiniLink(ui, sb, rect.Right, rect.Y + rect.Height / 2, centerNode.Left, centerNode.Y + centerNode.Height / 2, world.UnlockedTechs.Contains(id));
            y += UiScale.S(38);
        }

        y = area.Y + UiScale.S(12);
        foreach (var id in dependents)
        {
            var dependent = world.TechRegistry.Get(id);
            if (dependent == null)
                continue;

            var rect = new Rectangle(rightX, y, UiScale.S(100), UiScale.S(32));
            ui.DrawCard(sb, rect, hovered: world.UnlockedTechs.Contains(id), selected: false);
            labelFont?.DrawText(sb, ResearchDescriptionResolver.GetDisplayName(world, dependent), new Vector2(rect.X + UiScale.S(4), rect.Y + UiScale.S(10)), UiTheme.TextSecondary);
            // Every dependent link uses the center's unlock state, because a dependent waits on
            // the center.
            DrawMiniLink(ui, sb, centerNode.Right, centerNode.Y + centerNode.Height / 2, rect.Left, rect.Y + rect.Height / 2, world.UnlockedTechs.Contains(center.Id));
            y += UiScale.S(38);
        }
    }

    /// <summary>
    /// Draws a one-pixel horizontal line at y1 across the x range, in either direction, then a 4 by
    /// 4 marker centered on y2 at the x2 end.
    /// </summary>
    private static void DrawMiniLink(UiRenderer ui, SpriteBatch sb, int x1, int y1, int x2, int y2, bool satisfied)
    {
        var color = satisfied ? UiTheme.BorderAccent : UiTheme.Border;
        ui.Fill(sb, new Rectangle(Math.Min(x1, x2), y1, Math.Abs(x2 - x1), 1), color);
        // The marker sits just inside the line end: left of x2 for a rightward line, otherwise
        // right of it. For example, x1 100 and x2 200 put the marker at 196 to 200.
        if (x2 > x1)
            ui.Fill(sb, new Rectangle(x2 - 4, y2 - 2, 4, 4), color);
        else
            ui.Fill(sb, new Rectangle(x2, y2 - 2, 4, 4), color);
    }
}
