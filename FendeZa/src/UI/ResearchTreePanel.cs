/*
 * Renders and drives the research tree tab: a header with category chips, tool buttons, an
 * optional suggestion line and an active-research panel, then a scrollable canvas of tech nodes on
 * a fixed column/row grid with elbow connector lines and a detail strip. Draw and Update share
 * state across frames. Draw records the button rectangles, the per-node screen rectangles and the
 * cancel-button rectangles, and the next Update hit-tests against those stored rectangles. Scroll
 * offsets are clamped against content size through GetMaxScroll, so every size query (header
 * height, canvas height, filtered nodes) must agree for clamping to be right. Node visibility,
 * ordering, ethics approval and start/cancel go through the research systems in GameWorld.
 */
namespace FendeZa.UI;

using FontStashSharp;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FendeZa.Core.Research;
using FendeZa.Core.Simulation;

public sealed class ResearchTreePanel
{
    /// <summary>
    /// Horizontal pixel offset subtracted from the canvas origin. Clamping keeps it between 0 and
    /// the max from GetMaxScroll.
    /// </summary>
    private int _scrollX;
    private int _scrollY;
    /// <summary>
    /// Recomputed at the start of every Update from the node rectangles recorded by the last Draw.
    /// It is null when the mouse is outside the canvas or over no node.
    /// </summary>
    private string _hoveredNodeId;
    /// <summary>
    /// Persists across frames. A node click toggles it and FocusChain sets it. When both are set,
    /// it takes precedence over the hovered node for the detail strip.
    /// </summary>
    private string _pinnedNodeId;
    /// <summary>
    /// When on, GetFilteredNodes also pulls in direct prerequisites from other categories. The
    /// per-node "needs" hint is then suppressed because those prerequisites are drawn on the
    /// canvas.
    /// </summary>
    private bool _showCrossCategory;

    /// <summary>
    /// Assigned in DrawHeader, so it holds the previous frame's layout when Update tests clicks
    /// against it. The same holds for the other rectangle properties below.
    /// </summary>
    public Rectangle ExportButtonRect { get; private set; }

    /// <summary>
    /// Set to Rectangle.Empty when there is no suggestion, so a rectangle from an earlier
    /// suggestion does not linger.
    /// </summary>
    public Rectangle O5SuggestionRect { get; private set; }

    public Rectangle DependencyButtonRect { get; private set; }

    public Rectangle CrossCategoryToggleRect { get; private set; }

    public Rectangle FocusChainButtonRect { get; private set; }

    public Rectangle SearchBoxRect { get; private set; }

    public string PinnedNodeId => _pinnedNodeId;

    public void ResetCategory()
    {
        // Must match the initial value of _category so a reset behaves like a fresh panel.
        _category = "主要";
    }

    public void ResetScroll()
    {
        _scrollX = 0;
        _scrollY = 0;
    }

    /// <summary>
    /// Content height of the canvas: one RowStep per layout row plus S(24) padding. If S returned
    /// its argument, three rows (max LayoutRow 2) give 3*90+24 = 294. When any node is hovered or
    /// pinned, S(88) is added so the bottom detail strip, which overlays the canvas, can be
    /// scrolled clear of the last row.
    /// </summary>
    public int GetCanvasHeight(GameWorld world)
    {
        var nodes = GetFilteredNodes(world).ToList();
        if (nodes.Count == 0)
        {
            // Keeps a small nonzero height for an empty category so the empty-state message has
            // room.
            return UiScale.S(120);
        }

        var rowCount = nodes.Max(n => n.LayoutRow) + 1;
        var treeHeight = rowCount * RowStep() + UiScale.S(24);
        var detailRoom = (_hoveredNodeId ?? _pinnedNodeId) is not null
            ? UiScale.S(88)
            : 0;
        return treeHeight + detailRoom;
    }

    /// <summary>
    /// Sum of the fixed rows stacked by DrawHeader: category chips S(34), tools S(28), suggestion
    /// S(18) only when one exists, then the active-research panel, or S(44) for the one-line hint
    /// when nothing is active. This has to track DrawHeader's layout, because GetCanvasRect places
    /// the canvas below exactly this height.
    /// </summary>
    public int GetHeaderHeight(GameWorld world)
    {
        var categoriesRow = UiScale.S(34);
        var toolsRow = UiScale.S(28);
        var suggestionRow = ResearchPrioritySystem.GetTopSuggestion(world, _category) != null
            ? UiScale.S(18)
            : 0;
        var activeResearchHeight = world.ActiveResearchProgress.Count > 0
            ? GetActiveResearchPanelHeight(world)
            : UiScale.S(44);
        return categoriesRow + toolsRow + suggestionRow + activeResearchHeight;
    }

    /// <summary>
    /// The height is floored at 0, so a body shorter than the header yields a zero-height canvas.
    /// Draw and GetMaxScroll treat that as "nothing to show".
    /// </summary>
    public Rectangle GetCanvasRect(Rectangle body, GameWorld world)
    {
        var header = GetHeaderHeight(world);
        return new Rectangle(
            body.X,
            body.Y + header,
            body.Width,
            Math.Max(0, body.Height - header));
    }

    /// <summary>
    /// Maximum scroll is content size minus viewport, floored at 0. With S as identity, 5 columns
    /// give 5*200+24 = 1024 wide; on an 800-wide canvas that allows 224 px of horizontal scroll,
    /// and a canvas wider than the content allows none. Height reuses GetCanvasHeight, so the extra
    /// detail-strip room also counts here.
    /// </summary>
    public (int MaxX, int MaxY) GetMaxScroll(Rectangle body, GameWorld world)
    {
        var canvas = GetCanvasRect(body, world);
        if (canvas.Height <= 0)
        {
            return (0, 0);
        }

        var nodes = GetFilteredNodes(world).ToList();
        if (nodes.Count == 0)
        {
            return (0, 0);
        }

        var colCount = nodes.Max(n => n.LayoutColumn) + 1;
        var contentWidth = colCount * ColStep() + UiScale.S(24);
        var contentHeight = GetCanvasHeight(world);

        var maxX = Math.Max(0, contentWidth - canvas.Width);
        var maxY = Math.Max(0, contentHeight - canvas.Height);
        return (maxX, maxY);
    }

    /// <summary>
    /// Drag panning: the deltas are added directly to the offsets and then clamped, so a positive
    /// dx moves the view right across the content.
    /// </summary>
    public void ApplyPan(int dx, int dy, Rectangle body, GameWorld world)
    {
        _scrollX += dx;
        _scrollY += dy;
        ClampScroll(body, world);
    }

    public void ApplyWheel(
        int wheelDelta,
        bool shiftHeld,
        Rectangle body,
        GameWorld world)
    {
        if (wheelDelta == 0)
        {
            return;
        }

        // Integer division by 120, one wheel notch in the usual convention, turns a delta into
        // whole steps, so deltas smaller than 120 produce no movement. For example, 240 gives 2
        // steps and 2*S(28) pixels. A positive delta scrolls back toward the top or left edge.
        var step = wheelDelta / 120;
        var pixels = step * UiScale.S(28);

        // Shift redirects the wheel to horizontal scrolling.
        if (shiftHeld)
        {
            _scrollX = Math.Max(0, _scrollX - pixels);
        }
        else
        {
            _scrollY = Math.Max(0, _scrollY - pixels);
        }

        // The early Math.Max only guards the lower bound; this clamp also applies the upper bound
        // from the current content size.
        ClampScroll(body, world);
    }

    public void ClampScroll(Rectangle body, GameWorld world)
    {
        var (maxX, maxY) = GetMaxScroll(body, world);
        _scrollX = Math.Clamp(_scrollX, 0, maxX);
        _scrollY = Math.Clamp(_scrollY, 0, maxY);
    }

    /// <summary>
    /// The header is drawn first, which refreshes the button and cancel rectangles. Connections are
    /// drawn before nodes so the cards cover the line ends, and the detail strip is drawn last so
    /// it sits on top of the canvas.
    /// </summary>
    public void Draw(
        SpriteBatch sb,
        FontSet fonts,
        UiRenderer ui,
        Rectangle body,
        GameWorld world)
    {
        DrawHeader(sb, fonts, ui, body, world);

        var canvas = GetCanvasRect(body, world);
        if (canvas.Height <= 0)
        {
            return;
        }

        var nodes = GetFilteredNodes(world).ToList();
        if (nodes.Count == 0)
        {
            // The empty message tells apart "no powered research center" from "this category or
            // search has nothing visible".
            var emptyMsg = ResearchVisibility.HasPoweredResearchCenter(world)
                ? "当前分类暂无可见研究节点。"
                : "请先建造并通电至少一座科研中心。";
            var hintFont = fonts.Small ?? fonts.Primary;
            if (hintFont is not null)
                hintFont.DrawText(
                    sb,
                    emptyMsg,
                    new Vector2(
                        body.X + UiScale.S(12),
                        canvas.Y + UiScale.S(12)),
                    UiTheme.TextMuted);
            return;
        }

        // The origin applies a fixed S(12)/S(8) inset and then subtracts the scroll. Update,
        // FocusChain and UpdateO5SuggestionClick repeat this same formula, so node rectangles
        // match what is drawn.
        var originX = canvas.X + UiScale.S(12) - _scrollX;
        var originY = canvas.Y + UiScale.S(8) - _scrollY;

        DrawConnections(sb, ui, nodes, originX, originY, world);
        DrawNodes(sb, fonts, ui, nodes, originX, originY, world);
        DrawHoverDetail(sb, fonts, ui, canvas, world);
    }

    public void SetSearch(string value)
    {
        // Null is coerced to empty so MatchesSearch and DrawHeader can rely on a non-null _search.
        _search = value ?? "";
    }

    /// <summary>Pans so the selected node and its prerequisite chain stay in view.</summary>
    public void FocusChain(Rectangle body, GameWorld world, string nodeId)
    {
        var chain = FendeZa.Core.Research.ResearchDependencyGraph
            .GetAncestors(world, nodeId);
        // The node itself joins its ancestor set so the bounds below cover the whole chain.
        chain.Add(nodeId);
        var nodes = chain
            .Select(id => world.TechRegistry.Get(id))
            .Where(n => n is not null)
            .Cast<FendeZa.Core.Research.TechDefinition>()
            .ToList();
        if (nodes.Count == 0)
        {
            return;
        }

        var canvas = GetCanvasRect(body, world);
        var minCol = nodes.Min(n => n.LayoutColumn);
        var minRow = nodes.Min(n => n.LayoutRow);
        var anchor = nodes.First(n => n.Id == nodeId);
        var rect = GetNodeRect(anchor, canvas.X + UiScale.S(12) - _scrollX, canvas.Y + UiScale.S(8) - _scrollY);

        // The view scrolls to the top-left corner of the chain's bounding grid cell, the minimum
        // column and row over all chain nodes, with an S(20) margin. It does not center the
        // selected node; deep chains can still extend past the viewport on the right or bottom.
        _scrollX = Math.Max(0, minCol * ColStep() - UiScale.S(20));
        _scrollY = Math.Max(0, minRow * RowStep() - UiScale.S(20));
        // Pinning keeps the detail strip and the highlighted chain on this node after the mouse
        // moves away.
        _pinnedNodeId = nodeId;
        ClampScroll(body, world);
    }

    /// <summary>
    /// Only the first prerequisite that lives in a different category is used. The caller's
    /// switchCategory callback is invoked and _category is updated here too, so both stay in step.
    /// It returns false when the tech is unknown or all its prerequisites are already in the
    /// current category.
    /// </summary>
    public bool TryJumpToPrerequisiteCategory(
        GameWorld world,
        string nodeId,
        Action<string> switchCategory)
    {
        var tech = world.TechRegistry.Get(nodeId);
        if (tech is null)
        {
            return false;
        }

        foreach (var prereqId in tech.GetPrerequisiteIds())
        {
            var prereq = world.TechRegistry.Get(prereqId);
            if (prereq is null || string.Equals(prereq.Category, _category, StringComparison.Ordinal))
            {
                continue;
            }

            switchCategory(prereq.Category);
            _category = prereq.Category;
            ResetScroll();
            // A minimal body rect is passed because the real panel size is not known here; it leaves
            // a 1 px canvas, so the clamp allows the full content scroll
            // and the next ClampScroll with the real body corrects it.
            FocusChain(
                new Rectangle(0, 0, 1, GetHeaderHeight(world) + 1),
                world,
                prereqId);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Input order matters. Hover is refreshed first so the focus-chain button sees the current
    /// hover. Suggestion and cancel clicks are checked before header and canvas clicks, and each
    /// returns early so one click does not act twice. It returns true only when a click produced an
    /// action (a scroll jump, a cancel, or a node click on an unfinished tech). Header clicks and
    /// clicks outside the canvas return false.
    /// </summary>
    public bool Update(
        Rectangle body,
        GameWorld world,
        UiHitTest hit,
        Action<string> setStatus,
        Action onResearchStarted)
    {
        UpdateHover(body, world, hit);

        // A click on the export button stops processing here with false, so no header or node
        // handling runs for that click.
        if (hit.Click(ExportButtonRect))
        {
            return false;
        }

        if (UpdateO5SuggestionClick(body, world, hit))
        {
            return true;
        }

        if (UpdateActiveResearchCancel(body, world, hit, setStatus))
        {
            return true;
        }

        UpdateHeader(body, world, hit);

        var canvas = GetCanvasRect(body, world);
        // Clicks on the header area are ignored for nodes even if a scrolled node rectangle
        // extends above the canvas.
        if (!canvas.Contains(hit.MousePosition))
        {
            return false;
        }

        var nodes = GetFilteredNodes(world).ToList();
        var originX = canvas.X + UiScale.S(12) - _scrollX;
        var originY = canvas.Y + UiScale.S(8) - _scrollY;

        foreach (var node in nodes)
        {
            var rect = GetNodeRect(node, originX, originY);
            if (!hit.Click(rect))
            {
                continue;
            }

            // Clicking the pinned node again unpins it. Clicking any other node moves the pin to
            // it.
            _pinnedNodeId = _pinnedNodeId == node.Id ? null : node.Id;

            // Finished techs only toggle the pin; the loop continues instead of returning.
            if (world.UnlockedTechs.Contains(node.Id))
            {
                continue;
            }

            // Nodes that require ethics approval never start directly from a click. The first
            // click submits an approval request, and later clicks only report that review is
            // pending until EthicsSystem clears the requirement.
            if (EthicsSystem.NeedsResearchApproval(world, node))
            {
                if (EthicsSystem.HasPendingResearchApproval(world, node.Id))
                {
                    setStatus("伦理立项审查进行中…");
                    return true;
                }

                if (EthicsSystem.RequestResearchApproval(world, node.Id))
                {
                    setStatus("已提交伦理立项审查：" + node.Name);
                }
                else
                {
                    setStatus("无法提交伦理立项审查。");
                }

                return true;
            }

            if (ResearchSystem.StartResearch(world, node.Id))
            {
                setStatus("开始研究: " + node.Name);
                onResearchStarted();
            }
            else
            {
                // A status message is always produced: the system's specific reason if it gives
                // one, otherwise a generic fallback.
                setStatus(ResearchSystem.GetStartFailureReason(world, node)
                    ?? "无法开始研究。");
            }

            return true;
        }

        return false;
    }

    private void DrawHeader(
        SpriteBatch sb,
        FontSet fonts,
        UiRenderer ui,
        Rectangle body,
        GameWorld world)
    {
        // Layout is built right to left for the buttons: export sits S(8) from the right edge and
        // the dependency button S(92) to its left. The category chips then fill from the left and
        // stop before running into the dependency button.
        var x = body.X;
        var y = body.Y + UiScale.S(4);
        var catX = x;
        var chipWidth = UiScale.S(72);
        var topBtnW = UiScale.S(88);
        ExportButtonRect = new Rectangle(
            body.Right - topBtnW - UiScale.S(8),
            y,
            topBtnW,
            UiScale.S(26));
        DependencyButtonRect = new Rectangle(
            ExportButtonRect.X - UiScale.S(92),
            y,
            UiScale.S(84),
            UiScale.S(26));

        ui.DrawButton(
            sb,
            fonts,
            DependencyButtonRect,
            "依赖图 F7",
            false,
            false,
            true,
            UiTheme.AccentPurple);
        ui.DrawButton(
            sb,
            fonts,
            ExportButtonRect,
            "导出日志",
            false,
            false,
            true);

        foreach (var category in Categories)
        {
            // Chips that would overlap the dependency button are not drawn at all, so on narrow
            // panels trailing categories are not shown. UpdateHeader applies the same cutoff so
            // hit areas match.
            if (catX + chipWidth > DependencyButtonRect.X - UiScale.S(8))
            {
                break;
            }

            var rect = new Rectangle(
                catX,
                y,
                chipWidth,
                UiScale.S(26));
            var active = _category == category;
            ui.DrawCategoryChip(sb, fonts, rect, category, active, false);
            catX += chipWidth + UiScale.S(4);
        }

        // The tools row sits S(34) below the chips, matching the categoriesRow term in
        // GetHeaderHeight.
        var toolsY = y + UiScale.S(34);
        SearchBoxRect = new Rectangle(x + UiScale.S(8), toolsY, UiScale.S(140), UiScale.S(22));
        CrossCategoryToggleRect = new Rectangle(SearchBoxRect.Right + UiScale.S(6), toolsY, UiScale.S(110), UiScale.S(22));
        FocusChainButtonRect = new Rectangle(CrossCategoryToggleRect.Right + UiScale.S(6), toolsY, UiScale.S(72), UiScale.S(22));
        ui.DrawPanel(sb, SearchBoxRect, UiTheme.BgCard, false, true);
        var searchFont = fonts.Tiny ?? fonts.Primary;
        if (searchFont is not null)
        {
            searchFont.DrawText(
                sb,
                string.IsNullOrWhiteSpace(_search) ? "搜索节点…" : _search,
                new Vector2(SearchBoxRect.X + UiScale.S(6), SearchBoxRect.Y + UiScale.S(4)),
                string.IsNullOrWhiteSpace(_search) ? UiTheme.TextMuted : UiTheme.TextPrimary);
        }
        ui.DrawButton(
            sb,
            fonts,
            CrossCategoryToggleRect,
            _showCrossCategory ? "跨分类：开" : "跨分类：关",
            false,
            _showCrossCategory,
            true,
            UiTheme.AccentBlue);
        ui.DrawButton(
            sb,
            fonts,
            FocusChainButtonRect,
            "聚焦链",
            false,
            _pinnedNodeId is not null,
            true,
            UiTheme.AccentAmber);

        // The suggestion line goes S(28) below the tools row, the toolsRow term. When present, it
        // pushes the active panel down by S(18), matching suggestionRow.
        var suggestionY = toolsY + UiScale.S(28);
        var suggestion = ResearchPrioritySystem.GetTopSuggestion(world, _category);
        if (suggestion is not null)
        {
            var small = fonts.Tiny ?? fonts.Primary;
            var label = $"O5 建议：{ResearchDescriptionResolver.GetDisplayName(world, suggestion)}";
            // The clickable width is the measured label plus S(8), capped at body width minus
            // S(16). A missing font gives width S(8).
            var width = (int)(small?.MeasureString(label).X ?? 0) + UiScale.S(8);
            O5SuggestionRect = new Rectangle(
                x + UiScale.S(8),
                suggestionY,
                Math.Min(width, body.Width - UiScale.S(16)),
                UiScale.S(16));
            small?.DrawText(
                sb,
                label,
                new Vector2(x + UiScale.S(8), suggestionY),
                UiTheme.AccentAmber);
            suggestionY += UiScale.S(18);
        }
        else
        {
            O5SuggestionRect = Rectangle.Empty;
        }

        if (world.ActiveResearchProgress.Count > 0)
        {
            var panelHeight = GetActiveResearchPanelHeight(world);
            var panelRect = new Rectangle(
                x,
                suggestionY,
                body.Width,
                panelHeight);
            ui.DrawPanel(sb, panelRect, UiTheme.BgCard, true, true);

            var pad = UiScale.S(14);
            var maxW = body.Width - UiScale.S(28);
            var line = panelRect.Y + UiScale.S(8);
            var small = fonts.Small ?? fonts.Primary;
            var tiny = fonts.Tiny ?? fonts.Primary;

            var labCount = ResearchVisibility.CountLabs(world);
            var maxConcurrent = ResearchVisibility.GetMaxConcurrentResearch(world);
            var activeCount = ResearchVisibility.GetActiveResearchCount(world);
            var speed = ResearchVisibility.GetEffectiveResearchMultiplier(world);

            tiny?.DrawText(
                sb,
                $"实验室 {labCount} 座 · 并行 {activeCount}/{maxConcurrent} · 速度 ×{speed:0.0}",
                new Vector2(x + pad, line),
                UiTheme.TextMuted);
            line += UiText.LineHeight(tiny, 14) + UiScale.S(4);

            if (MemeticResearchAudioPolicy.Is012ResearchActive(world))
            {
                tiny?.DrawText(
                    sb,
                    "012 模因研究 · 可在设置启用「模因音频安全」",
                    new Vector2(x + pad, line),
                    UiTheme.AccentAmber);
                line += UiText.LineHeight(tiny, 14) + UiScale.S(4);
            }

            line += UiScale.S(2);
            // Cancel rectangles are rebuilt on every draw, so only the entries drawn this frame
            // can be clicked in UpdateActiveResearchCancel.
            _activeCancelRects.Clear();

            foreach (var kv in ResearchPrioritySystem.GetOrderedActiveResearch(world))
            {
                var id = kv.Key;
                var cost = kv.Value;
                var node = world.TechRegistry.Get(id);
                if (node is null)
                {
                    continue;
                }

                // Progress fraction: for example, 150 accumulated against a cost of 600 gives
                // 0.25. A zero or negative cost yields 0 rather than dividing, and the bar clamps
                // the value to 0..1 in case progress exceeds cost.
                var pct = node.ResearchCost > 0
                    ? cost / (float)node.ResearchCost
                    : 0f;
                var risk = ResearchAccidentSystem.GetRiskLabel(world, node);
                var samples = FailedSampleLibrarySystem.GetSampleCount(world, id);

                var cancelW = UiScale.S(44);
                var cancelRect = new Rectangle(
                    x + pad + maxW - cancelW,
                    line,
                    cancelW,
                    UiScale.S(18));
                // Keyed by tech id, so each active entry has exactly one cancel hit area.
                _activeCancelRects[id] = cancelRect;
                ui.DrawButton(
                    sb,
                    fonts,
                    cancelRect,
                    "取消",
                    false,
                    false,
                    true,
                    UiTheme.AccentRed);

                UiText.DrawEllipsized(
                    sb,
                    small,
                    node.Name,
                    new Vector2(x + pad, line),
                    maxW - cancelW - UiScale.S(6),
                    UiTheme.TextAccent);
                line += UiText.LineHeight(small, 14) + UiScale.S(2);

                // Failed samples turn the risk line red and append the sample count. Otherwise the
                // line is muted.
                var riskLabel = samples > 0
                    ? $"事故风险：{risk} · 失败样本 ×{samples}"
                    : $"事故风险：{risk}";
                var riskColor = samples > 0
                    ? UiTheme.AccentRed
                    : UiTheme.TextMuted;
                tiny?.DrawText(
                    sb,
                    riskLabel,
                    new Vector2(x + pad, line),
                    riskColor);
                line += UiText.LineHeight(tiny, 14) + UiScale.S(2);

                ui.DrawProgressBar(
                    sb,
                    new Rectangle(x + pad, line, maxW, UiScale.S(6)),
                    Math.Clamp(pct, 0f, 1f),
                    UiTheme.AccentPurple);
                line += UiScale.S(6) + UiScale.S(4);
            }
        }
        else
        {
            var labCount = ResearchVisibility.CountLabs(world);
            var speed = ResearchVisibility.GetEffectiveResearchMultiplier(world);
            // Three hints in priority order: no powered research center, then no labs, then lab
            // count and speed with a prompt to click a node.
            var hint = !ResearchVisibility.HasPoweredResearchCenter(world)
                ? "建造并通电科研中心后，研究树节点才会出现。"
                : labCount <= 0
                    ? "建造并通电至少 1 座科研实验室后，方可开始研究。"
                    : $"实验室 {labCount} 座 · 速度 ×{speed:0.0} · 点击可见节点开始研究。";
            var hintFont = fonts.Tiny ?? fonts.Primary;
            if (hintFont is not null)
            hintFont.DrawText(
                sb,
                hint,
                new Vector2(x, suggestionY),
                UiTheme.TextMuted);
        }
    }

    /// <summary>
    /// Estimates the active panel height for GetHeaderHeight and the cancel hit test without a
    /// font, using the default 14-size line height. It adds a base block, an extra line when the
    /// 012 notice is shown, and a fixed block per active entry (two lines plus bar and spacing),
    /// then S(6) bottom padding.
    /// </summary>
    private static int GetActiveResearchPanelHeight(GameWorld world)
    {
        var line = UiText.LineHeight(null, 14);
        var perLab = UiScale.S(8) + line + UiScale.S(6);
        if (MemeticResearchAudioPolicy.Is012ResearchActive(world))
        {
            perLab += line + UiScale.S(6);
        }

        foreach (var kv in ResearchPrioritySystem.GetOrderedActiveResearch(world))
        {
            perLab += line
                + UiScale.S(2)
                + line
                + UiScale.S(2)
                + UiScale.S(6)
                + UiScale.S(4)
                + UiScale.S(4);
        }

        return perLab + UiScale.S(6);
    }

    private bool UpdateO5SuggestionClick(
        Rectangle body,
        GameWorld world,
        UiHitTest hit)
    {
        if (!hit.Click(O5SuggestionRect))
        {
            return false;
        }

        // The suggestion is looked up again instead of relying on the drawn rectangle, so a
        // suggestion that vanished since the last draw does nothing.
        var suggestion = ResearchPrioritySystem.GetTopSuggestion(world, _category);
        if (suggestion is null)
        {
            return false;
        }

        var canvas = GetCanvasRect(body, world);
        // The node rectangle is computed with zero scroll, so subtracting the inset below gives
        // the node's raw grid offset. For column 3 that is 3*ColStep, which scrolls the node to
        // the canvas's top-left.
        var rect = GetNodeRect(
            suggestion,
            canvas.X + UiScale.S(12),
            canvas.Y + UiScale.S(8));
        _scrollX = Math.Max(0, rect.X - canvas.X - UiScale.S(12));
        _scrollY = Math.Max(0, rect.Y - canvas.Y - UiScale.S(8));
        ClampScroll(body, world);
        return true;
    }

    private void UpdateHover(Rectangle body, GameWorld world, UiHitTest hit)
    {
        _hoveredNodeId = null;
        var canvas = GetCanvasRect(body, world);
        if (!canvas.Contains(hit.MousePosition))
        {
            return;
        }

        // Hit-testing uses the rectangles recorded by the last DrawNodes. Nodes not drawn yet, for
        // example right after a category switch, are skipped until the next frame.
        foreach (var node in GetFilteredNodes(world))
        {
            if (!_nodeScreenRects.TryGetValue(node.Id, out var rect))
            {
                continue;
            }

            if (!rect.Contains(hit.MousePosition))
            {
                continue;
            }

            _hoveredNodeId = node.Id;
            // Nodes do not overlap on the grid, so the first hit is taken.
            break;
        }
    }

    private void DrawHoverDetail(
        SpriteBatch sb,
        FontSet fonts,
        UiRenderer ui,
        Rectangle canvas,
        GameWorld world)
    {
        // The pinned node wins over the hovered node, so hovering elsewhere does not replace a
        // pinned detail view.
        var detailId = _pinnedNodeId ?? _hoveredNodeId;
        if (detailId is null)
        {
            return;
        }

        var def = world.TechRegistry.Get(detailId);
        if (def is null)
        {
            return;
        }

        // The strip overlays the bottom S(84) of the canvas. GetCanvasHeight adds S(88) of content
        // height so the lowest row can scroll above it.
        var detailHeight = UiScale.S(84);
        var detailRect = new Rectangle(
            canvas.X,
            canvas.Bottom - detailHeight,
            canvas.Width,
            detailHeight);
        ui.DrawPanel(sb, detailRect, UiTheme.BgCard, false, true);

        var small = fonts.Tiny ?? fonts.Primary;
        var title = ResearchDescriptionResolver.GetDisplayName(world, def);
        small?.DrawText(
            sb,
            title,
            new Vector2(detailRect.X + UiScale.S(10), detailRect.Y + UiScale.S(6)),
            UiTheme.TextAccent);

        var unmetY = detailRect.Y + UiScale.S(22);
        small?.DrawText(
            sb,
            "前置",
            new Vector2(detailRect.X + UiScale.S(10), unmetY),
            UiTheme.TextMuted);

        var chipX = detailRect.X + UiScale.S(42);
        var prereqEntries = ResearchDependencyGraph.GetPrerequisiteEntries(world, def);
        foreach (var entry in prereqEntries)
        {
            // Hidden (still classified) prerequisites get "?" but share the amber color with unmet ones.
            var mark = entry.Status == PrerequisiteStatus.Met
                ? "✓"
                : entry.Status == PrerequisiteStatus.Hidden
                    ? "?"
                    : "✗";
            var color = entry.Status == PrerequisiteStatus.Met
                ? UiTheme.AccentGreen
                : UiTheme.AccentAmber;
            small?.DrawText(
                sb,
                $"{mark}{entry.DisplayName}",
                new Vector2(chipX, unmetY),
                color);
            // Chips advance by a fixed S(88). The loop stops once the next start position is
            // within S(80) of the right edge, so long prerequisite lists are cut off rather than
            // wrapped.
            chipX += UiScale.S(88);
            if (chipX > detailRect.Right - UiScale.S(80))
            {
                break;
            }
        }

        // When a blocking reason exists, it takes the bottom line in red instead of the
        // description.
        var blockReason = ResearchDependencyGraph.GetBlockingReason(world, def);
        if (!string.IsNullOrEmpty(blockReason))
        {
            small?.DrawText(
                sb,
                blockReason,
                new Vector2(detailRect.X + UiScale.S(10), detailRect.Y + UiScale.S(58)),
                UiTheme.AccentRed);
            return;
        }

        // Only the text before the first newline fits in the strip.
        var descLine = ResearchDescriptionResolver.GetDisplayDescription(world, def).Split('\n', StringSplitOptions.None)[0];
        small?.DrawText(
            sb,
            descLine,
            new Vector2(detailRect.X + UiScale.S(10), detailRect.Y + UiScale.S(58)),
            UiTheme.TextSecondary);
    }

    private bool UpdateActiveResearchCancel(
        Rectangle body,
        GameWorld world,
        UiHitTest hit,
        Action<string> setStatus)
    {
        // This is skipped cheaply unless there was a click and research is active.
        if (!hit.Clicked || world.ActiveResearchProgress.Count == 0)
        {
            return false;
        }

        var activeY = body.Y + UiScale.S(4) + UiScale.S(34);
        if (ResearchPrioritySystem.GetTopSuggestion(world, _category) is not null)
        {
            activeY += UiScale.S(18);
        }

        var panelRect = new Rectangle(
            body.X,
            activeY,
            body.Width,
            GetActiveResearchPanelHeight(world));

        // The panel bound is a coarse filter. The actual decision uses the cancel rectangles
        // recorded by DrawHeader.
        if (!panelRect.Contains(hit.MousePosition))
        {
            return false;
        }

        foreach (var kv in _activeCancelRects)
        {
            if (!hit.Click(kv.Value))
            {
                continue;
            }

            var def = world.TechRegistry.Get(kv.Key);
            // The click counts as handled even when the cancel fails; only a successful cancel
            // sets a status message.
            if (ResearchSystem.CancelResearch(world, kv.Key))
            {
                setStatus(def is null
                    ? "已取消研究。"
                    : "已取消研究：" + def.Name);
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Category chip rectangles are rebuilt with the same geometry and cutoff as DrawHeader, using
    /// the DependencyButtonRect from the last draw. Switching category resets scroll but keeps the
    /// pinned node.
    /// </summary>
    private void UpdateHeader(Rectangle body, GameWorld world, UiHitTest hit)
    {
        if (!hit.Clicked)
        {
            return;
        }

        var x = body.X;
        var y = body.Y + UiScale.S(4);
        var catX = x;
        var chipWidth = UiScale.S(72);
        foreach (var category in Categories)
        {
            if (catX + chipWidth > DependencyButtonRect.X - UiScale.S(8))
            {
                break;
            }

            var rect = new Rectangle(
                catX,
                y,
                chipWidth,
                UiScale.S(26));
            if (hit.Click(rect))
            {
                _category = category;
                ResetScroll();
            }

            catX += chipWidth + UiScale.S(4);
        }

        if (hit.Click(CrossCategoryToggleRect))
        {
            _showCrossCategory = !_showCrossCategory;
        }

        if (hit.Click(FocusChainButtonRect))
        {
            // Focus prefers the pinned node and falls back to the hovered one. With neither, the
            // button does nothing.
            var node = _pinnedNodeId ?? _hoveredNodeId;
            if (node is not null)
            {
                FocusChain(body, world, node);
            }
        }
    }

    private IEnumerable<TechDefinition> GetFilteredNodes(GameWorld world)
    {
        IEnumerable<TechDefinition> source;
        if (_showCrossCategory)
        {
            // The list is materialized once because it is enumerated repeatedly in the membership
            // checks below.
            var inCategory = ResearchVisibility.GetVisibleNodes(world, _category).ToList();
            var crossPrereqs = new List<TechDefinition>();
            foreach (var node in inCategory)
            {
                foreach (var prereqId in node.GetPrerequisiteIds())
                {
                    var prereq = world.TechRegistry.Get(prereqId);
                    // Only direct prerequisites from outside the category are added, not their own
                    // ancestors. A prerequisite shared by several in-category nodes is added more
                    // than once here.
                    if (prereq is not null && !inCategory.Any(n => n.Id == prereq.Id))
                    {
                        crossPrereqs.Add(prereq);
                    }
                }
            }

            // DistinctBy on Id removes those repeated cross-category prerequisites, keeping the
            // first occurrence.
            source = inCategory.Concat(crossPrereqs).DistinctBy(n => n.Id);
        }
        else
        {
            source = ResearchVisibility.GetVisibleNodes(world, _category);
        }

        // The search filter applies after the cross-category expansion, so added prerequisites
        // must match the search too. The priority ordering then decides drawing and click order.
        var filtered = source.Where(node => MatchesSearch(world, node));
        return ResearchPrioritySystem.OrderByPriority(world, filtered);
    }

    /// <summary>
    /// Matching is case-insensitive and checks the name first. For redacted nodes, only the
    /// classified hint is searched, so hidden descriptions cannot be found by search; a null hint
    /// counts as no match. Blank search matches everything.
    /// </summary>
    private bool MatchesSearch(GameWorld world, TechDefinition node)
    {
        if (string.IsNullOrWhiteSpace(_search))
        {
            return true;
        }

        if (node.Name.Contains(_search, StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        if (ResearchDescriptionResolver.ShouldRedact(world, node))
        {
            return node.ClassifiedHint?.Contains(
                _search,
                StringComparison.OrdinalIgnoreCase) == true;
        }

        return node.Description.Contains(
            _search,
            StringComparison.OrdinalIgnoreCase);
    }

    private void DrawConnections(
        SpriteBatch sb,
        UiRenderer ui,
        List<TechDefinition> nodes,
        int originX,
        int originY,
        GameWorld world)
    {
        // Edges are only drawn when both ends are among the filtered nodes. A prerequisite hidden
        // by category or search gets no line.
        var lookup = nodes.ToDictionary(n => n.Id, n => n);
        var focusId = _pinnedNodeId ?? _hoveredNodeId;
        HashSet<string> chainNodes = null;
        HashSet<(string From, string To)> chainEdges = null;
        if (focusId is not null)
        {
            // The highlight set is the focused node plus all its ancestors and descendants. Edges
            // count as chain edges only when both ends are in that set, so branches merely
            // touching the chain stay unhighlighted.
            chainNodes = ResearchDependencyGraph.GetAncestors(world, focusId);
            chainNodes.UnionWith(ResearchDependencyGraph.GetDescendants(world, focusId));
            chainNodes.Add(focusId);
            chainEdges = new HashSet<(string From, string To)>();
            foreach (var id in chainNodes)
            {
                foreach (var prereq in ResearchDependencyGraph.GetDirectPrerequisites(world, id))
                {
                    if (chainNodes.Contains(prereq))
                    {
                        chainEdges.Add((prereq, id));
                    }
                }
            }
        }

        foreach (var node in nodes)
        {
            var rect = GetNodeRect(node, originX, originY);
            var to = new Point(rect.X + rect.Width / 2, rect.Y + rect.Height / 2);
            foreach (var prereqId in node.GetPrerequisiteIds())
            {
                if (!lookup.TryGetValue(prereqId, out var prereq))
                {
                    continue;
                }

                var prereqRect = GetNodeRect(prereq, originX, originY);
                // Lines run from the prerequisite's right edge midpoint to the dependent node's
                // center; the card drawn later covers the part inside it.
                var from = new Point(
                    prereqRect.Right,
                    prereqRect.Y + prereqRect.Height / 2);
                var unlocked = world.UnlockedTechs.Contains(prereqId);
                var inChain = chainEdges?.Contains((prereqId, node.Id)) == true;
                // Chain edges are purple and 2 px thick. Other edges use the accent border once
                // the prerequisite is unlocked and the plain border otherwise.
                var color = inChain
                    ? UiTheme.AccentPurple
                    : unlocked
                        ? UiTheme.BorderAccent
                        : UiTheme.Border;
                var thickness = inChain ? 2 : 1;
                DrawLink(ui, sb, from, to, color, thickness);
                DrawArrowHead(ui, sb, to, from.X < to.X ? -1 : 1, color);
            }
        }
    }

    private static void DrawArrowHead(
        UiRenderer ui,
        SpriteBatch sb,
        Point tip,
        int direction,
        Color color)
    {
        // A small filled bar S(4) wide and 3 px tall, centered vertically on the tip. It extends
        // left of the tip when direction is positive and right of it otherwise.
        var size = UiScale.S(4);
        ui.Fill(sb, new Rectangle(
            tip.X - (direction > 0 ? size : 0),
            tip.Y - 1,
            size,
            3), color);
    }

    private static void DrawLink(
        UiRenderer ui,
        SpriteBatch sb,
        Point from,
        Point to,
        Color color,
        int thickness = 1)
    {
        // An orthogonal elbow: horizontal to the midpoint X, vertical between the two Y values,
        // then horizontal into the target. The vertical segment's height adds thickness so it
        // joins both horizontal segments at the corners.
        var midX = (from.X + to.X) / 2;
        ui.Fill(sb, new Rectangle(from.X, from.Y, midX - from.X, thickness), color);
        ui.Fill(
            sb,
            new Rectangle(
                midX,
                Math.Min(from.Y, to.Y),
                thickness,
                Math.Abs(to.Y - from.Y) + thickness),
            color);
        ui.Fill(sb, new Rectangle(midX, to.Y, to.X - midX, thickness), color);
    }

    private void DrawNodes(
        SpriteBatch sb,
        FontSet fonts,
        UiRenderer ui,
        List<TechDefinition> nodes,
        int originX,
        int originY,
        GameWorld world)
    {
        // Cleared and refilled every draw, so only nodes currently filtered and drawn can be
        // hovered.
        _nodeScreenRects.Clear();

        foreach (var node in nodes)
        {
            var rect = GetNodeRect(node, originX, originY);
            _nodeScreenRects[node.Id] = rect;
            var unlocked = world.UnlockedTechs.Contains(node.Id);
            var active = world.ActiveResearchProgress.ContainsKey(node.Id);

            // Card style: unlocked takes priority over active. Unlocked cards also get a green bar
            // on the left edge.
            if (unlocked)
            {
                ui.DrawCard(sb, rect, false, true);
            }
            else if (active)
            {
                ui.DrawCard(sb, rect, true, true);
            }
            else
            {
                ui.DrawCard(sb, rect, false, false);
            }

            if (unlocked)
            {
                ui.Fill(
                    sb,
                    new Rectangle(rect.X, rect.Y + UiScale.S(4), 3, rect.Height - UiScale.S(8)),
                    UiTheme.AccentGreen);
            }

            if (ResearchPrioritySystem.HasO5Suggestion(world, node.Id))
            {
                var badgeW = UiScale.S(22);
                var badgeRect = new Rectangle(
                    rect.Right - badgeW - UiScale.S(4),
                    rect.Y + UiScale.S(4),
                    badgeW,
                    UiScale.S(14));
                ui.FillRounded(sb, badgeRect, UiTheme.AccentAmber, -1, true);
                var badgeFont = fonts.Tiny ?? fonts.Primary;
                badgeFont?.DrawText(
                    sb,
                    "O5",
                    new Vector2(badgeRect.X + UiScale.S(3), badgeRect.Y + UiScale.S(1)),
                    UiTheme.BgSidebar);
            }

            var nodeFont = fonts.Tiny ?? fonts.Primary;
            var status = GetNodeStatus(world, node, unlocked, active);
            // The colour follows state: green when unlocked, purple when active. Otherwise it is
            // amber if the status text contains any of the three keywords checked here (ethics,
            // sample or classified states), else secondary.
            var statusColor = unlocked
                ? UiTheme.AccentGreen
                : active
                    ? UiTheme.AccentPurple
                    : status.Contains("伦理", StringComparison.Ordinal)
                      || status.Contains("样本", StringComparison.Ordinal)
                      || status.Contains("机密", StringComparison.Ordinal)
                        ? UiTheme.AccentAmber
                        : UiTheme.TextSecondary;

            var displayName = ResearchDescriptionResolver.GetDisplayName(world, node);
            UiText.DrawEllipsized(
                sb,
                nodeFont,
                displayName,
                new Vector2(
                    rect.X + UiScale.S(10),
                    rect.Y + UiScale.S(8)),
                rect.Width - UiScale.S(16),
                UiTheme.TextPrimary);

            nodeFont?.DrawText(
                sb,
                status,
                new Vector2(
                    rect.X + UiScale.S(10),
                    rect.Y + UiScale.S(28)),
                statusColor);

            // The "needs" line only appears when cross-category nodes are hidden, and it names
            // just the first cross-category prerequisite the graph reports.
            if (!_showCrossCategory
                && ResearchDependencyGraph.HasCrossCategoryPrerequisite(node, world.TechRegistry, _category))
            {
                var prereqName = ResearchDependencyGraph.GetFirstCrossCategoryPrerequisiteName(world, node, _category);
                if (prereqName is not null)
                {
                    var crossFont = fonts.Tiny ?? fonts.Primary;
                    crossFont?.DrawText(
                        sb,
                        "需:" + prereqName,
                        new Vector2(
                            rect.X + UiScale.S(8),
                            rect.Bottom - UiScale.S(14)),
                        UiTheme.AccentAmber);
                }
            }
        }
    }

    /// <summary>
    /// Status precedence: finished, then active (with sample and cooldown variants), then redacted,
    /// then reverse-engineering nodes lacking a recovered breach sample, then ethics approval,
    /// samples, cooldown, and finally the plain cost in points.
    /// </summary>
    private static string GetNodeStatus(
        GameWorld world,
        TechDefinition node,
        bool unlocked,
        bool active)
    {
        if (unlocked)
        {
            return "已完成";
        }

        if (active)
        {
            if (FailedSampleLibrarySystem.GetSampleCount(world, node.Id) > 0)
            {
                return ResearchAccidentSystem.IsOnCooldown(world, node.Id)
                    ? "样本污染·冷却"
                    : "样本污染·研究中";
            }

            return ResearchAccidentSystem.IsOnCooldown(world, node.Id)
                ? "研究中·冷却"
                : "研究中";
        }

        if (ResearchDescriptionResolver.ShouldRedact(world, node))
        {
            return ResearchDescriptionResolver.GetClassifiedStatusSuffix(node, node.ResearchCost);
        }

        // Parsing runs only for reverse-type ids, and the status appears only when the parsed SCP
        // id is missing from the recovered breach samples.
        if (ResearchNodeIds.IsScpReverse(node.Id)
            && ResearchNodeIds.TryParseScpId(node.Id, out var scpId)
            && !world.RecoveredBreachSamples.Contains(scpId))
        {
            return "需失控样本";
        }

        if (EthicsSystem.NeedsResearchApproval(world, node))
        {
            return EthicsSystem.HasPendingResearchApproval(world, node.Id)
                ? "伦理审查中"
                : "待伦理批准";
        }

        if (FailedSampleLibrarySystem.GetSampleCount(world, node.Id) > 0)
        {
            return "样本污染·冷却";
        }

        if (ResearchAccidentSystem.IsOnCooldown(world, node.Id))
        {
            return "事故冷却";
        }

        return $"{node.ResearchCost} 点";
    }

    /// <summary>
    /// Cards are S(180) by S(72) on a grid of S(200) by S(90), leaving gaps of S(20) between
    /// columns and S(18) between rows for the connector elbows.
    /// </summary>
    private static Rectangle GetNodeRect(TechDefinition node, int originX, int originY)
    {
        return new Rectangle(
            originX + node.LayoutColumn * ColStep(),
            originY + node.LayoutRow * RowStep(),
            UiScale.S(180),
            UiScale.S(72));
    }

    private static int ColStep()
    {
        return UiScale.S(200);
    }

    private static int RowStep()
    {
        return UiScale.S(90);
    }

    /// <summary>
    /// Chips are drawn left to right in this order and cut off when space runs out, so earlier
    /// entries always get a chip first.
    /// </summary>
    private static readonly string[] Categories =
    {
        "主要",
        "轻收容",
        "重收容",
        "后勤",
        "核弹",
        "高级"
    };

    private string _category = "主要";
    private string _search = "";
    /// <summary>
    /// Filled by DrawHeader and read by UpdateActiveResearchCancel on the following Update.
    /// </summary>
    private readonly Dictionary<string, Rectangle> _activeCancelRects = new();
    /// <summary>
    /// Filled by DrawNodes and read by UpdateHover, which is why hover lags one frame behind layout
    /// changes.
    /// </summary>
    private readonly Dictionary<string, Rectangle> _nodeScreenRects = new();
}
