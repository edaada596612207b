/*
 * Runs a step-by-step tutorial over the game screen: a dark scrim with a pulsing cut-out around
 * the highlighted UI element, plus a coachmark panel with a stage label, a title, an optional task
 * box, body text and Next/Skip buttons. Step progress and the finished flag live in the GameWorld
 * through TutorialCatalog, keyed by the active track; the overlay itself only remembers which
 * step's enter action has already run. Update and Draw each rebuild the layout and cache the
 * panel, button and highlight rectangles, and FilterMouse tests clicks against those cached
 * rectangles. Host callbacks (tab opened, build placed, pause, mail, research, quick save) advance
 * the step when they match its trigger; the last advance or a skip marks the track finished and
 * posts a game event.
 */
using System;
using FontStashSharp;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FendeZa.Core.Events;
using FendeZa.Core.Simulation;
using FendeZa.Platform;
using FendeZa.UI.Mobile;

namespace FendeZa.UI;

/// <summary>
/// 全屏教程覆盖层与聚光灯框提示字。
/// </summary>
public sealed class TutorialOverlay
{
    /// <summary>
    /// Passed unscaled to the text wrap and measure helpers as a line height, but wrapped in
    /// UiScale.S when it is added to a y cursor, so the two uses must stay as they are for Draw and
    /// BuildLayout to agree.
    /// </summary>
    private const int BodyLineSpacing = 16;
    /// <summary>
    /// Black at alpha 178 of 255, about 70% opaque.
    /// </summary>
    private static readonly Color ScrimColor = new(0, 0, 0, 178);

    private readonly UiHitTest _hit = new();
    private UiRenderer _ui = null!;
    private float _animTimer;
    /// <summary>
    /// Index of the step whose OnEnter action has already run; -1 makes the next EnsureStepEntered
    /// run the current step's action again.
    /// </summary>
    private int _enteredStep = -1;
    private TutorialTrack _activeTrack = TutorialTrack.Basic;

    /// <summary>
    /// Rectangles from the latest Update or Draw, read by IsPointAllowed when FilterMouse decides
    /// whether a click passes through.
    /// </summary>
    private Rectangle _cachedPanel;
    private Rectangle _cachedNext;
    private Rectangle _cachedSkip;
    private Rectangle? _cachedStage;
    /// <summary>
    /// Sidebar layout last passed to Update or Draw, reused by RefreshHitCache, which has no layout
    /// argument of its own.
    /// </summary>
    private SidebarLayout _cachedLayout;

    /// <summary>
    /// Must be called before Draw, since _ui stays null until then.
    /// </summary>
    public void Initialize(Texture2D pixel)
    {
        _ui = new UiRenderer(pixel);
    }

    /// <summary>当前正在进行的教程轨。</summary>
    public TutorialTrack ActiveTrack => _activeTrack;

    /// <summary>
    /// False when the track is finished or the stored index is out of range, for example equal to
    /// the step count right after the last advance. Every method that indexes the step list relies
    /// on this guard.
    /// </summary>
    public bool IsActive(GameWorld world)
    {
        if (TutorialCatalog.IsTrackFinished(world, _activeTrack)) return false;
        var step = TutorialCatalog.GetTrackStep(world, _activeTrack);
        return step >= 0 && step < TutorialCatalog.GetSteps(_activeTrack).Count;
    }

    /// <summary>
    /// Lets the host force the current step's OnEnter action (such as switching tabs) to run again
    /// on the next Update.
    /// </summary>
    public void ResetStepEntry()
    {
        _enteredStep = -1;
    }

    /// <summary>教程进行时拦截允许区域以外的点击。</summary>
    public MouseState FilterMouse(MouseState mouse, GameWorld world, int screenWidth, int screenHeight, GameUi? gameUi)
    {
        // A blocked click keeps its position and scroll value but has all five buttons released,
        // so hover and scrolling still reach the game while presses do not.
        if (!IsActive(world)) return mouse;
        // 邮件阅读器打开时不拦截输入。
        if (gameUi?.IsMailReaderOpen == true) return mouse;

        // Only the highlight rectangle is re-resolved here for the current screen size; the panel
        // and button rectangles stay as cached by the last Update or Draw.
        RefreshHitCache(world, screenWidth, screenHeight, gameUi);
        if (IsPointAllowed(mouse.Position, world, gameUi)) return mouse;

        return new MouseState(
            mouse.X,
            mouse.Y,
            mouse.ScrollWheelValue,
            ButtonState.Released,
            ButtonState.Released,
            ButtonState.Released,
            ButtonState.Released,
            ButtonState.Released);
    }

    public void Update(
        GameTime time,
        GameWorld world,
        MouseState mouse,
        MouseState prevMouse,
        int screenWidth,
        int screenHeight,
        SidebarLayout layout,
        TutorialHostActions actions,
        FontSet fonts,
        GameUi? gameUi = null)
    {
        if (!IsActive(world))
        {
            return;
        }

        // Drives the border pulse in DrawSpotlight and grows only while the tutorial is active.
        _animTimer += (float)time.ElapsedGameTime.TotalSeconds;
        // Runs the step's enter action once, even when the step changed outside this class, before
        // any click is handled.
        EnsureStepEntered(world, actions);

        _hit.BeginFrame(mouse, prevMouse);

        var steps = TutorialCatalog.GetSteps(_activeTrack);
        var stepIndex = TutorialCatalog.GetTrackStep(world, _activeTrack);
        var step = steps[stepIndex];
        // The layout is built the same way Draw builds it, so clicks are tested against the
        // rectangles the player sees.
        var ui = BuildLayout(step, fonts, screenWidth, screenHeight, gameUi, steps.Count, stepIndex);
        _cachedLayout = layout;
        CacheLayout(ui, ResolveStage(step, gameUi, screenWidth, screenHeight, layout));

        // Skip is checked first and returns, so one click can never both skip and advance.
        if (_hit.Click(ui.SkipButton))
        {
            SkipTutorial(world);
            return;
        }

        // Same condition as nextEnabled in Draw: manual steps can always advance, and a final step
        // whose trigger is NextButton can be completed even when manual advance is off.
        var isFinal = stepIndex >= steps.Count - 1;
        if ((step.AllowManualAdvance || (isFinal && step.Trigger == TutorialTrigger.NextButton)) &&
            _hit.Click(ui.NextButton))
        {
            Advance(world, actions);
        }
    }

    public void Draw(SpriteBatch sb, FontSet fonts, GameWorld world, int screenWidth, int screenHeight, SidebarLayout layout, GameUi? gameUi = null)
    {
        if (!IsActive(world))
        {
            return;
        }

        var steps = TutorialCatalog.GetSteps(_activeTrack);
        var stepIndex = TutorialCatalog.GetTrackStep(world, _activeTrack);
        var step = steps[stepIndex];
        _cachedLayout = layout;
        var stage = ResolveStage(step, gameUi, screenWidth, screenHeight, layout);
        var ui = BuildLayout(step, fonts, screenWidth, screenHeight, gameUi, steps.Count, stepIndex);
        CacheLayout(ui, stage);

        // Drawn before the panel so the panel sits on top of the scrim.
        DrawSpotlight(sb, screenWidth, screenHeight, stage);

        var rect = ui.Panel;
        _ui.DrawPanel(sb, rect, UiTheme.BgPanel);

        var titleFont = fonts.Primary;
        var bodyFont = fonts.Small ?? fonts.Primary;
        var stageFont = fonts.Tiny ?? fonts.Primary;

        var pad = ui.Padding;
        var innerW = ui.TextWidth;
        var y = rect.Y + pad;

        var trackPrefix = _activeTrack switch
        {
            TutorialTrack.MtfAdvanced => "MTF 进阶",
            TutorialTrack.EthicsAdvanced => "伦理进阶",
            _ => "新手教程"
        };
        // The count is shown 1-based, e.g. the third of ten basic steps reads "新手教程 · 3/10 · "
        // followed by the phase name.
        var stageLabel = $"{trackPrefix} · {stepIndex + 1}/{steps.Count} · {TutorialCatalog.GetStepPhase(stepIndex, _activeTrack)}";
        UiText.DrawEllipsized(sb, stageFont, stageLabel, new Vector2(rect.X + pad, y), innerW, UiTheme.TextMuted);
        // These advances (scaled label line, then 24 for the title) must match the heights summed
        // in BuildLayout and its task box top.
        y += UiScale.S(BodyLineSpacing);

        UiText.DrawEllipsized(sb, titleFont, step.Title, new Vector2(rect.X + pad, y), innerW, UiTheme.TextAccent);
        y += UiScale.S(24);

        if (step.Task != null && ui.TaskBox != Rectangle.Empty)
        {
            DrawTaskBox(sb, fonts, step, ui.TaskBox);
            // The body starts 8 scaled pixels below the task box that BuildLayout positioned.
            y = ui.TaskBox.Bottom + UiScale.S(8);
        }

        UiText.DrawWrappedParagraphs(sb, bodyFont, step.Body, new Vector2(rect.X + pad, y), innerW, UiTheme.TextSecondary, BodyLineSpacing);

        var isFinal = stepIndex >= steps.Count - 1;
        var nextLabel = isFinal ? "完成" : "下一步";
        var nextEnabled = step.AllowManualAdvance || (isFinal && step.Trigger == TutorialTrigger.NextButton);
        _ui.DrawButton(sb, fonts, ui.NextButton, nextLabel, _hit.Hover(ui.NextButton), false, nextEnabled, isFinal ? UiTheme.AccentGreen : UiTheme.AccentBlue);
        _ui.DrawButton(sb, fonts, ui.SkipButton, "跳过", _hit.Hover(ui.SkipButton), false, enabled: true, accent: UiTheme.TextMuted);
    }

    /// <summary>
    /// With no highlight, or one that is empty or entirely off screen, the whole screen is dimmed.
    /// Otherwise the highlight is inflated and clipped to the screen, then four strips are drawn:
    /// top and bottom at full width, left and right only at hole height, so no area is dimmed
    /// twice.
    /// </summary>
    private void DrawSpotlight(SpriteBatch sb, int screenWidth, int screenHeight, Rectangle? stage)
    {
        var full = new Rectangle(0, 0, screenWidth, screenHeight);
        if (stage == null || stage.Value.Width <= 0 || stage.Value.Height <= 0)
        {
            _ui.Fill(sb, full, ScrimColor);
            return;
        }

        var hole = InflateStage(stage.Value);
        hole = Rectangle.Intersect(hole, full);
        if (hole.Width <= 0 || hole.Height <= 0)
        {
            _ui.Fill(sb, full, ScrimColor);
            return;
        }

        if (hole.Y > 0)
        {
            _ui.Fill(sb, new Rectangle(0, 0, screenWidth, hole.Y), ScrimColor);
        }

        if (hole.Bottom < screenHeight)
        {
            _ui.Fill(sb, new Rectangle(0, hole.Bottom, screenWidth, screenHeight - hole.Bottom), ScrimColor);
        }

        if (hole.X > 0)
        {
            _ui.Fill(sb, new Rectangle(0, hole.Y, hole.X, hole.Height), ScrimColor);
        }

        if (hole.Right < screenWidth)
        {
            _ui.Fill(sb, new Rectangle(hole.Right, hole.Y, screenWidth - hole.Right, hole.Height), ScrimColor);
        }

        // Maps sin(t·5) from -1..1 into 0..1, so the glow cycles blue to green about every 1.26
        // seconds.
        var pulse = (float)Math.Sin(_animTimer * 5f) * 0.5f + 0.5f;
        var glow = Color.Lerp(UiTheme.AccentBlue, UiTheme.AccentGreen, pulse);
        _ui.Border(sb, hole, glow, Math.Max(2, UiScale.S(2)));
    }

    /// <summary>
    /// Uses the same font, inner width and unscaled line height 14 that BuildLayout measured, so
    /// the text and hint fit the box height it reserved.
    /// </summary>
    private void DrawTaskBox(SpriteBatch sb, FontSet fonts, TutorialStepDef step, Rectangle taskBox)
    {
        var font = fonts.Small ?? fonts.Primary;
        var hintFont = fonts.Tiny ?? fonts.Primary;
        var pad = UiScale.S(8);
        var innerW = taskBox.Width - pad * 2;

        _ui.DrawPanel(sb, taskBox, new Color(40, 36, 28, 180), false, false);
        _ui.Border(sb, taskBox, UiTheme.AccentAmber, Math.Max(1, UiScale.S(1)));

        // The measured value is a pixel height and places the hint line directly below the wrapped
        // task text.
        var taskLines = UiText.MeasureWrappedParagraphs(font, new[] { "▶ " + step.Task }, innerW, 14);
        UiText.DrawWrappedParagraphs(sb, font, new[] { "▶ " + step.Task }, new Vector2(taskBox.X + pad, taskBox.Y + pad), innerW, UiTheme.AccentAmber, 14);

        var hint = GetTaskHint(step);
        if (hint != null)
        {
            var hintY = taskBox.Y + pad + taskLines + UiScale.S(2);
            UiText.DrawEllipsized(sb, hintFont, hint, new Vector2(taskBox.X + pad, hintY), innerW, UiTheme.TextMuted);
        }
    }

    /// <summary>
    /// Steps that cannot be advanced by hand say they continue automatically; manual NextButton
    /// steps show no hint; other manual steps say Next can skip the goal. A non-null hint makes
    /// BuildLayout reserve 2 + 14 scaled pixels.
    /// </summary>
    private static string? GetTaskHint(TutorialStepDef step)
    {
        if (!step.AllowManualAdvance) return "完成目标后自动继续";
        if (step.Trigger == TutorialTrigger.NextButton) return null;
        return "可点下一步跳过";
    }

    /// <summary>
    /// Sums the panel height at a fixed scaled width of 340, places the panel with PlaceCoachmark,
    /// then sets the task box and buttons relative to the placed rectangle.
    /// </summary>
    private TutorialUiLayout BuildLayout(
        TutorialStepDef step,
        FontSet fonts,
        int screenWidth,
        int screenHeight,
        GameUi? gameUi,
        int stepCount,
        int stepIndex)
    {
        var pad = UiScale.S(14);
        var panelW = UiScale.S(340);
        var innerW = panelW - pad * 2;
        var bodyFont = fonts.Small ?? fonts.Primary;

        // Starts with the top padding, the stage label line and the title line, mirroring Draw's y
        // advances.
        var panelH = pad;
        panelH += UiScale.S(BodyLineSpacing);
        panelH += UiScale.S(24);

        Rectangle taskBox = Rectangle.Empty;
        if (step.Task != null)
        {
            var taskPad = UiScale.S(8);
            var taskInnerW = innerW - taskPad * 2;
            var taskLines = UiText.MeasureWrappedParagraphs(bodyFont, new[] { "▶ " + step.Task }, taskInnerW, 14);
            var taskH = taskPad * 2 + taskLines;
            if (GetTaskHint(step) != null)
                taskH += UiScale.S(2) + UiScale.S(14);
            panelH += taskH + UiScale.S(8);
        }

        panelH += UiText.MeasureWrappedParagraphs(bodyFont, step.Body, innerW, BodyLineSpacing);
        panelH += UiScale.S(8);

        var btnRowH = UiScale.S(48);
        // Adds a 48-pixel button row and enforces a minimum height of 140 scaled pixels.
        panelH = Math.Max(UiScale.S(140), panelH + btnRowH);

        // Placement uses a default SidebarLayout rather than the one passed to Update or Draw.
        var stage = ResolveStage(step, gameUi, screenWidth, screenHeight, default);
        var rect = PlaceCoachmark(panelW, panelH, stage, screenWidth, screenHeight);

        innerW = rect.Width - pad * 2;
        if (step.Task != null)
        {
            var taskPad = UiScale.S(8);
            var taskInnerW = innerW - taskPad * 2;
            var taskLines = UiText.MeasureWrappedParagraphs(bodyFont, new[] { "▶ " + step.Task }, taskInnerW, 14);
            var taskH = taskPad * 2 + taskLines;
            if (GetTaskHint(step) != null)
                taskH += UiScale.S(2) + UiScale.S(14);

            // The task box starts below the stage label and title, the same offsets Draw uses.
            var y = rect.Y + pad + UiScale.S(BodyLineSpacing) + UiScale.S(24);
            taskBox = new Rectangle(rect.X + pad, y, innerW, taskH);
        }

        var btnW = GamePlatform.IsMobile ? UiScale.S(108) : UiScale.S(96);
        var btnH = GamePlatform.IsMobile ? UiScale.S(40) : UiScale.S(30);
        var btnGap = UiScale.S(8);
        // Skip is right-aligned in the button row, 8 scaled pixels below its top, and Next sits to
        // its left. At scale 1 on desktop with a panel right edge at 400, Skip's x is 400 - 14 -
        // 96 = 290 and Next's x is 290 - 8 - 96 = 186.
        var skipButton = new Rectangle(rect.Right - pad - btnW, rect.Bottom - btnRowH + UiScale.S(8), btnW, btnH);
        var nextButton = new Rectangle(skipButton.X - btnGap - btnW, skipButton.Y, btnW, btnH);
        return new TutorialUiLayout(rect, pad, innerW, taskBox, nextButton, skipButton);
    }

    /// <summary>框提示卡优先贴目标下方/上方；放不下再改侧边或夹边。</summary>
    private static Rectangle PlaceCoachmark(
        int panelW,
        int panelH,
        Rectangle? stage,
        int screenWidth,
        int screenHeight)
    {
        // On mobile the bottom inset keeps clear of the bottom nav bar and the top inset follows
        // the safe-area content rect. Math.Max(minX, maxX) keeps each clamp range valid when the
        // panel is larger than the screen, pinning it to the minimum.
        var margin = UiScale.S(12);
        var gap = UiScale.S(12);
        var bottomInset = GamePlatform.IsMobile ? MobileScreenLayout.BottomNavHeight + margin : margin;
        var topInset = GamePlatform.IsMobile ? MobileSafeArea.GetContentRect(screenWidth, screenHeight).Y + UiScale.S(8) : margin;
        var maxY = screenHeight - bottomInset - panelH;
        var minY = topInset;
        var minX = margin;
        var maxX = screenWidth - margin - panelW;

        // With no highlight, the panel is centred on screen within the insets.
        if (stage == null || stage.Value.Width <= 0)
        {
            var cx = (screenWidth - panelW) / 2;
            var cy = (screenHeight - panelH) / 2;
            return new Rectangle(
                Math.Clamp(cx, minX, Math.Max(minX, maxX)),
                Math.Clamp(cy, minY, Math.Max(minY, maxY)),
                panelW,
                panelH);
        }

        var hole = InflateStage(stage.Value);
        // The candidates are tried in this order: below, above, right and left of the inflated
        // hole. Each one is clamped on screen, and clamping can push it back over the hole, which
        // is why every candidate is checked with Intersects. Example at scale 1 on a 1280×720
        // screen, with a 340×200 panel and a hole at (100,600,200,80): below clamps to y = 508 and
        // overlaps the hole, so above at y = 388 wins.
        Point[] candidates =
        [
            new(hole.X, hole.Bottom + gap),
            new(hole.X, hole.Y - gap - panelH),
            new(hole.Right + gap, hole.Y),
            new(hole.X - gap - panelW, hole.Y),
        ];

        foreach (var p in candidates)
        {
            var x = Math.Clamp(p.X, minX, Math.Max(minX, maxX));
            var y = Math.Clamp(p.Y, minY, Math.Max(minY, maxY));
            var candidate = new Rectangle(x, y, panelW, panelH);
            if (!candidate.Intersects(hole))
            {
                return candidate;
            }
        }

        // If every candidate overlaps, the panel sits as low as allowed, aligned with the hole's
        // left edge, even if it covers the hole.
        var fx = Math.Clamp(hole.X, minX, Math.Max(minX, maxX));
        var fy = Math.Clamp(maxY, minY, Math.Max(minY, maxY));
        return new Rectangle(fx, fy, panelW, panelH);
    }

    /// <summary>
    /// Adds 8 scaled pixels on each side; drawing, panel placement and hit testing all inflate the
    /// highlight this way, so they agree on the hole.
    /// </summary>
    private static Rectangle InflateStage(Rectangle stage)
    {
        var pad = UiScale.S(8);
        return new Rectangle(stage.X - pad, stage.Y - pad, stage.Width + pad * 2, stage.Height + pad * 2);
    }

    /// <summary>
    /// On mobile the mobile shell's answer is final. On desktop the desktop shell is asked first;
    /// if it has no rectangle, the step's tab is looked up in the sidebar nav. Each call rebuilds
    /// the shell layout for the given screen size before resolving.
    /// </summary>
    private Rectangle? ResolveStage(TutorialStepDef step, GameUi? gameUi, int screenWidth, int screenHeight, SidebarLayout layout)
    {
        if (step.Highlight == TutorialHighlight.None)
        {
            return null;
        }

        if (GamePlatform.IsMobile && gameUi != null)
        {
            gameUi.MobileShell.RebuildLayout(screenWidth, screenHeight);
            return gameUi.MobileShell.ResolveTutorialHighlight(step.Highlight, step.HighlightTab);
        }

        if (gameUi != null)
        {
            gameUi.DesktopShell.RebuildLayout(screenWidth, screenHeight);
            var desktopStage = gameUi.DesktopShell.ResolveTutorialHighlight(step.Highlight, step.HighlightTab);
            if (desktopStage.HasValue)
            {
                return desktopStage;
            }
        }

        if (step.HighlightTab is { } tab)
        {
            var index = GetNavIndex(tab);
            if (index >= 0)
            {
                return layout.GetNavTabRect(index);
            }
        }

        return null;
    }

    private void CacheLayout(TutorialUiLayout ui, Rectangle? stage)
    {
        _cachedPanel = ui.Panel;
        _cachedNext = ui.NextButton;
        _cachedSkip = ui.SkipButton;
        _cachedStage = stage;
    }

    private void RefreshHitCache(GameWorld world, int screenWidth, int screenHeight, GameUi? gameUi)
    {
        if (!IsActive(world)) return;
        var steps = TutorialCatalog.GetSteps(_activeTrack);
        var stepIndex = TutorialCatalog.GetTrackStep(world, _activeTrack);
        var step = steps[stepIndex];
        _cachedStage = ResolveStage(step, gameUi, screenWidth, screenHeight, _cachedLayout);
        // A panel with zero or negative width is normalised to Empty so that IsPointAllowed
        // ignores it.
        if (_cachedPanel.Width <= 0)
        {
            _cachedPanel = Rectangle.Empty;
        }
    }

    /// <summary>
    /// Clicks pass through on the panel, on either button, inside the inflated highlight and, for
    /// MailOpened steps, on the shell's tutorial mail rectangle.
    /// </summary>
    private bool IsPointAllowed(Point pos, GameWorld world, GameUi? gameUi)
    {
        if (_cachedPanel.Width > 0 && _cachedPanel.Contains(pos)) return true;
        if (_cachedNext.Contains(pos) || _cachedSkip.Contains(pos)) return true;

        var stageNullable = _cachedStage;
        if (stageNullable is { } stage)
        {
            var hole = InflateStage(stage);
            if (hole.Contains(pos)) return true;
        }

        var steps = TutorialCatalog.GetSteps(_activeTrack);
        var stepIndex = TutorialCatalog.GetTrackStep(world, _activeTrack);
        var step = steps[stepIndex];
        if (step.Trigger == TutorialTrigger.MailOpened && gameUi != null)
        {
            var mail = GamePlatform.IsMobile
                ? gameUi.MobileShell.GetTutorialMailClickRect()
                : gameUi.DesktopShell.GetTutorialMailClickRect();
            if (mail.HasValue && mail.Value.Contains(pos)) return true;
        }

        return false;
    }

    /// <summary>
    /// Advances only when the step waits for OpenTab and the opened tab is the one the step
    /// highlights.
    /// </summary>
    public void OnTabOpened(DepartmentTab tab, GameWorld world, TutorialHostActions actions)
    {
        if (!IsActive(world)) return;
        var step = TutorialCatalog.GetSteps(_activeTrack)[TutorialCatalog.GetTrackStep(world, _activeTrack)];
        if (step.Trigger != TutorialTrigger.OpenTab || step.HighlightTab != tab)
        {
            return;
        }

        Advance(world, actions);
    }

    public void OnBuildPlaced(bool success, GameWorld world, TutorialHostActions actions)
    {
        // Failed placements never advance the step.
        if (!success || !IsActive(world)) return;
        var step = TutorialCatalog.GetSteps(_activeTrack)[TutorialCatalog.GetTrackStep(world, _activeTrack)];
        if (step.Trigger != TutorialTrigger.BuildPlaced) return;
        Advance(world, actions);
    }

    public void OnPauseToggled(GameWorld world, TutorialHostActions actions)
    {
        if (!IsActive(world)) return;
        var step = TutorialCatalog.GetSteps(_activeTrack)[TutorialCatalog.GetTrackStep(world, _activeTrack)];
        if (step.Trigger != TutorialTrigger.PauseToggled) return;
        Advance(world, actions);
    }

    public void OnMailOpened(GameWorld world, TutorialHostActions actions)
    {
        if (!IsActive(world)) return;
        var step = TutorialCatalog.GetSteps(_activeTrack)[TutorialCatalog.GetTrackStep(world, _activeTrack)];
        if (step.Trigger != TutorialTrigger.MailOpened) return;
        Advance(world, actions);
    }

    public void OnResearchStarted(GameWorld world, TutorialHostActions actions)
    {
        if (!IsActive(world)) return;
        var step = TutorialCatalog.GetSteps(_activeTrack)[TutorialCatalog.GetTrackStep(world, _activeTrack)];
        if (step.Trigger != TutorialTrigger.ResearchStarted) return;
        Advance(world, actions);
    }

    public void OnQuickSaved(GameWorld world, TutorialHostActions actions)
    {
        if (!IsActive(world)) return;
        var step = TutorialCatalog.GetSteps(_activeTrack)[TutorialCatalog.GetTrackStep(world, _activeTrack)];
        if (step.Trigger != TutorialTrigger.QuickSaved) return;
        Advance(world, actions);
    }

    /// <summary>
    /// Switches to the given track, clears that track's finished flag and sets its step to 0 (the
    /// basic track on the world, the advanced ones on NarrativeCampaign), then runs step 0's enter
    /// action immediately.
    /// </summary>
    public void Restart(GameWorld world, TutorialHostActions actions, TutorialTrack track = TutorialTrack.Basic)
    {
        _activeTrack = track;
        switch (track)
        {
            case TutorialTrack.MtfAdvanced:
                world.NarrativeCampaign.MtfTutorialFinished = false;
                world.NarrativeCampaign.MtfTutorialStep = 0;
                break;
            case TutorialTrack.EthicsAdvanced:
                world.NarrativeCampaign.EthicsTutorialFinished = false;
                world.NarrativeCampaign.EthicsTutorialStep = 0;
                break;
            default:
                world.TutorialFinished = false;
                world.TutorialStep = 0;
                break;
        }
        _enteredStep = -1;
        EnsureStepEntered(world, actions);
    }

    /// <summary>
    /// Runs a step's OnEnter at most once per index. Callers must make sure the stored index is in
    /// range, through IsActive or the bounds check in Advance.
    /// </summary>
    private void EnsureStepEntered(GameWorld world, TutorialHostActions actions)
    {
        var steps = TutorialCatalog.GetSteps(_activeTrack);
        var step = TutorialCatalog.GetTrackStep(world, _activeTrack);
        if (_enteredStep == step)
        {
            return;
        }

        _enteredStep = step;
        ApplyEnterAction(steps[step].OnEnter ?? TutorialEnterAction.None, actions);
    }

    /// <summary>
    /// Host delegates may be null and are then skipped; for the corridor action the Build tab is
    /// opened before corridor building is prepared.
    /// </summary>
    private static void ApplyEnterAction(TutorialEnterAction action, TutorialHostActions actions)
    {
        switch (action)
        {
            case TutorialEnterAction.OpenBriefing:
                actions.SwitchTab?.Invoke(DepartmentTab.Briefing);
                break;
            case TutorialEnterAction.OpenBuildWithCorridor:
                actions.SwitchTab?.Invoke(DepartmentTab.Build);
                actions.PrepareCorridorBuild?.Invoke();
                break;
        }
    }

    /// <summary>
    /// Stores the next index before the bounds check. With 8 steps, advancing from index 7 stores
    /// 8, which finishes the track, and IsActive then returns false.
    /// </summary>
    private void Advance(GameWorld world, TutorialHostActions actions)
    {
        var steps = TutorialCatalog.GetSteps(_activeTrack);
        var next = TutorialCatalog.GetTrackStep(world, _activeTrack) + 1;
        TutorialCatalog.SetTrackStep(world, _activeTrack, next);
        if (next >= steps.Count)
        {
            FinishTutorial(world);
            return;
        }

        EnsureStepEntered(world, actions);
    }

    /// <summary>
    /// Marks the track finished without moving the step index, logs a "skipped" event, and on the
    /// basic track calls the same chapter hook that FinishTutorial calls.
    /// </summary>
    private void SkipTutorial(GameWorld world)
    {
        TutorialCatalog.MarkTrackFinished(world, _activeTrack);
        _enteredStep = -1;
        var trackLabel = _activeTrack switch
        {
            TutorialTrack.MtfAdvanced => "MTF 进阶教程",
            TutorialTrack.EthicsAdvanced => "伦理进阶教程",
            _ => "新手教程"
        };
        world.AddEvent(trackLabel, $"已跳过{trackLabel}。", GameEventSeverity.Info, GameEventCategory.Unknown);
        if (_activeTrack == TutorialTrack.Basic)
        {
            Site465OriginChapterSystem.OnTutorialFinished(world);
        }
    }

    /// <summary>
    /// Called by Advance once the index has passed the last step; it logs a "completed" event
    /// rather than a "skipped" one.
    /// </summary>
    private void FinishTutorial(GameWorld world)
    {
        TutorialCatalog.MarkTrackFinished(world, _activeTrack);
        _enteredStep = -1;
        var trackLabel = _activeTrack switch
        {
            TutorialTrack.MtfAdvanced => "MTF 进阶教程",
            TutorialTrack.EthicsAdvanced => "伦理进阶教程",
            _ => "新手教程"
        };
        world.AddEvent(trackLabel, $"已完成{trackLabel}。", GameEventSeverity.Info, GameEventCategory.Unknown);
        if (_activeTrack == TutorialTrack.Basic)
        {
            Site465OriginChapterSystem.OnTutorialFinished(world);
        }
    }

    /// <summary>
    /// Linear search over the nav tabs; -1 means the tab has no nav entry, and ResolveStage then
    /// returns no highlight.
    /// </summary>
    private static int GetNavIndex(DepartmentTab tab)
    {
        for (var i = 0; i < GameUi.NavTabCount; i++)
        {
            if (GameUi.GetNavTab(i) == tab)
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// Rectangles produced by BuildLayout; TextWidth is the panel's inner width and TaskBox is
    /// Rectangle.Empty when the step has no task.
    /// </summary>
    private readonly record struct TutorialUiLayout(
        Rectangle Panel,
        int Padding,
        int TextWidth,
        Rectangle TaskBox,
        Rectangle NextButton,
        Rectangle SkipButton)
    {
        public Rectangle Panel { get; init; } = Panel;

        public int Padding { get; init; } = Padding;

        public int TextWidth { get; init; } = TextWidth;

        public Rectangle TaskBox { get; init; } = TaskBox;

        public Rectangle NextButton { get; init; } = NextButton;

        public Rectangle SkipButton { get; init; } = SkipButton;
    }
}
