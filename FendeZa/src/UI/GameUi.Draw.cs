/*
 * Draws and handles clicks for the game's HUD on desktop and mobile. Draw picks a shell layout,
 * then paints the top bar, the panels, the research sheet, a status toast and the overlays in a
 * fixed order. _currentFonts holds the font set only while a draw call is running and is cleared
 * at its end. The top bar computes its layout from the screen width on its own, so the time-scale
 * click handler recomputes the same layout to get matching button rectangles. The research
 * summary's row heights are repeated in GetResearchCompactMaxScroll, so the two must change
 * together.
 */
using FendeZa.Core;
using FendeZa.Core.Research;
using FendeZa.Core.Simulation;
using FendeZa.Input;
using FendeZa.Modding;
using FendeZa.Platform;
using FendeZa.Rendering;
using FendeZa.Settings;
using FendeZa.UI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace FendeZa.UI;

public sealed partial class GameUi
{
    /// <summary>
    /// Handles clicks in the mods tab: a folder button, then language and ModDev buttons when
    /// settings exist, then one card per discovered mod. Button rectangles use fixed pixel offsets
    /// from the body.
    /// </summary>
    private void UpdateMods(Rectangle body, ModLoader modLoader, Action onOpenModsFolder)
    {
        var openFolder = new Rectangle(body.X, body.Y + 4, 160, 34);
        if (_hit.Click(openFolder))
            onOpenModsFolder();

        if (_gameSettings is not null)
        {
            var langBtn = new Rectangle(body.X + 168, body.Y + 4, 140, 34);
            if (_hit.Click(langBtn))
            {
                // A language change takes effect at once only in ModDev mode, where every mod is
                // hot-reloaded. Otherwise the mods are flagged to need a restart.
                _gameSettings.CycleUiLocale();
                OnSettingsChanged?.Invoke();
                if (_gameSettings.ModDevMode)
                {
                    // A null id means reload all mods, as the reload-all button below also does.
                    _onModReload?.Invoke(null);
                    SetStatus($"模组语言：{_gameSettings.UiLocale.ToUpperInvariant()}（已热重载）");
                }
                else
                {
                    NeedsRestartForMods = true;
                    SetStatus($"模组界面语言：{_gameSettings.UiLocale.ToUpperInvariant()}（需重启生效）");
                }
            }

            var modDevBtn = new Rectangle(body.X + 316, body.Y + 4, 120, 34);
            if (_hit.Click(modDevBtn))
            {
                _gameSettings.ModDevMode = !_gameSettings.ModDevMode;
                OnSettingsChanged?.Invoke();
                _onModDevModeChanged?.Invoke();
                SetStatus(_gameSettings.ModDevMode ? "ModDev 模式已开启（F9 热重载）" : "ModDev 模式已关闭");
            }

            // The reload-all button exists only while ModDev mode is on, so it cannot be clicked
            // when the mode is off.
            if (_gameSettings.ModDevMode)
            {
                var reloadAll = new Rectangle(body.X + 444, body.Y + 4, 120, 34);
                if (_hit.Click(reloadAll))
                {
                    _onModReload?.Invoke(null);
                    SetStatus("正在热重载全部模组…");
                }
            }
        }

        // Cards start 48 pixels below the buttons and move up by the current scroll offset.
        int y = body.Y + 48 - _scrollOffset;
        // The saved enabled state is loaded once per call and reused for each card's IsEnabled
        // check.
        var saved = modLoader.LoadState();

        foreach (var manifest in modLoader.DiscoveredMods)
        {
            var cardBounds = new Rectangle(body.X, y, body.Width, 68);
            var toggleBtn = new Rectangle(body.X + 8, y + 14, 64, 28);
            // Clicks count only on cards that are inside the body, so cards scrolled out of view
            // cannot be toggled by accident.
            if (IsVisible(body, cardBounds) && _hit.Click(toggleBtn))
            {
                bool currentEnabled = modLoader.IsEnabled(manifest, saved);
                // Toggling only writes the new state and flags a restart; the mod is not loaded or
                // unloaded here.
                modLoader.ToggleMod(manifest.Id, !currentEnabled);
                NeedsRestartForMods = true;
                SetStatus("模组状态已更改，请重启游戏。");
            }

            // A per-mod reload button appears only in ModDev mode, and only for a mod that is both
            // enabled and actually loaded.
            if (_gameSettings?.ModDevMode == true && modLoader.IsEnabled(manifest, saved) &&
                modLoader.LoadedMods.Any(m => m.Manifest.Id == manifest.Id))
            {
                var reloadBtn = new Rectangle(body.Right - 72, y + 18, 58, 28);
                if (IsVisible(body, cardBounds) && _hit.Click(reloadBtn))
                {
                    _onModReload?.Invoke(manifest.Id);
                    SetStatus($"正在热重载 {manifest.Name}…");
                }
            }

            // Each card advances y by the scaled card height. For example, with three mods at
            // scale 1 the cards start at offsets 48, 116 and 184.
            y += UiScale.S(68);
        }
    }

    /// <summary>
    /// Desktop draw entry. On mobile it hands the whole frame to DrawMobile and returns before
    /// touching the desktop shell.
    /// </summary>
    public void Draw(
        SpriteBatch sb,
        FontSet fonts,
        GameWorld world,
        BuildController build,
        ModLoader modLoader,
        Rectangle mapViewport,
        Matrix mapTransform,
        int screenWidth,
        int screenHeight)
    {
        if (GamePlatform.IsMobile)
        {
            DrawMobile(sb, fonts, world, build, modLoader, mapViewport, mapTransform, screenWidth, screenHeight);
            return;
        }

        _currentFonts = fonts;
        // The layout is rebuilt every frame from the current screen size, so a window resize
        // applies on the next draw.
        _desktopShell.RebuildLayout(screenWidth, screenHeight);
        var layout = _desktopShell.Layout;

        DrawTopBar(sb, fonts, world, screenWidth, screenHeight);
        _desktopShell.DrawPanelChrome(sb, fonts, _hit);
        DrawLeftTopDepartmentPanel(sb, fonts, world, build, modLoader, layout);
        DrawLeftBottomInspectPanel(sb, fonts, world, layout);
        DrawRightTopBriefingPanel(sb, fonts, world, layout);
        DrawRightBottomCommPanel(sb, fonts, world, layout);

        if (_desktopResearchSheet.IsOpen)
            DrawDesktopResearchSheet(sb, fonts, world, layout);

        // The toast sits 52 scaled pixels above the map's bottom edge. It is 420 scaled pixels
        // wide, but never wider than the map minus 40. At scale 1 on a 300-pixel map its width is
        // min(420, 260) = 260.
        if (StatusMessage is not null)
        {
            var mvStatus = layout.MapViewport;
            const int statusW = 420;
            var statusRect = new Rectangle(mvStatus.X + UiScale.S(20), mvStatus.Bottom - UiScale.S(52), Math.Min(UiScale.S(statusW), mvStatus.Width - UiScale.S(40)), UiScale.S(38));
            _ui.DrawToast(sb, fonts, statusRect, StatusMessage, UiTheme.AccentBlue);
        }

        // Map overlays, the outcome screen, the readers and the monitoring wall are drawn after
        // the panels and the toast.
        var mapOverlayVp = layout.MapViewport;
        _cassieOverlay?.Draw(sb, fonts, mapOverlayVp, world);
        _warheadBanner?.Draw(sb, fonts, mapOverlayVp, world);
        DrawMapOverlay(sb, fonts, world, build, mapOverlayVp);
        DrawOutcomeOverlay(sb, fonts, world, screenWidth, screenHeight);
        _mailReader.Draw(sb, fonts, _hit, screenWidth, screenHeight);
        _memeticReader.Draw(sb, fonts, screenWidth, screenHeight);
        if (_memeticAudioConfirm.IsOpen)
            _memeticAudioConfirm.Draw(sb, fonts, screenWidth, screenHeight);
        if (_visualSettings is not null)
            _cognitiveOverlay?.Draw(sb, world, new Rectangle(0, 0, screenWidth, screenHeight), _visualSettings);
        _monitoringWall.Draw(sb, fonts, screenWidth, screenHeight);
        DrawInformationControlOverlays(sb, fonts, world, screenWidth, screenHeight);
        // Cleared so that nothing reads a stale font set outside a draw call.
        _currentFonts = null;
    }

    /// <summary>
    /// Mobile version of Draw. It uses the mobile shell's layout, publishes the mobile HUD
    /// rectangles, and positions its banners and badges from that layout.
    /// </summary>
    private void DrawMobile(
        SpriteBatch sb,
        FontSet fonts,
        GameWorld world,
        BuildController build,
        ModLoader modLoader,
        Rectangle mapViewport,
        Matrix mapTransform,
        int screenWidth,
        int screenHeight)
    {
        _currentFonts = fonts;
        _mobileShell.RebuildLayout(screenWidth, screenHeight);
        var layout = _mobileShell.Layout;
        var mv = layout.MapViewport;
        HudLayoutRegistry.Publish(HudLayoutRegistry.CollectMobile(layout), screenWidth, screenHeight);

        _mobileShell.DrawMapChrome(sb, fonts, world, build, _visualSettings, _hit, _markerTextures);

        // Mode badges start 48 scaled pixels below the map's top. When the Cassie banner is
        // showing they move down by the banner height plus 6, so the two do not overlap.
        int mapTop = mv.Y + UiScale.S(48);
        if (_cassieOverlay?.IsBannerVisible(world) == true)
            mapTop += CassieOverlay.BannerHeight + UiScale.S(6);

        if (build.IsBuildMode)
            _ui.DrawBadge(sb, fonts, new Vector2(mv.X + UiScale.S(12), mapTop), "建造模式", UiTheme.AccentBlue);
        else if (build.IsDemolishMode)
            _ui.DrawBadge(sb, fonts, new Vector2(mv.X + UiScale.S(12), mapTop), "拆除模式", UiTheme.AccentRed);

        _cassieOverlay?.Draw(sb, fonts, mv, world, layout.CassieBannerY);
        // The warhead banner is placed just under the Cassie banner: at its Y plus the banner
        // height plus 4 scaled pixels.
        _warheadBanner?.Draw(sb, fonts, mv, world, layout.CassieBannerY + CassieOverlay.BannerHeight + UiScale.S(4));

        DrawOutcomeOverlay(sb, fonts, world, screenWidth, screenHeight);

        // Entity and room inspectors are skipped while the bottom sheet is expanded.
        if (!_mobileShell.BottomSheet.IsExpanded)
        {
            _entityInspect.Draw(sb, fonts, world, mapViewport, mapTransform, screenWidth, screenHeight);
            _roomInspect.Draw(sb, fonts, _hit, world, mapViewport, mapTransform, screenWidth, screenHeight);
        }

        _mobileShell.DrawNavAndSheet(sb, fonts, this, world, build, modLoader, _hit);

        _mailReader.Draw(sb, fonts, _hit, screenWidth, screenHeight);
        _memeticReader.Draw(sb, fonts, screenWidth, screenHeight);
        if (_memeticAudioConfirm.IsOpen)
            _memeticAudioConfirm.Draw(sb, fonts, screenWidth, screenHeight);
        if (_visualSettings is not null)
            _cognitiveOverlay?.Draw(sb, world, new Rectangle(0, 0, screenWidth, screenHeight), _visualSettings);
        _monitoringWall.Draw(sb, fonts, screenWidth, screenHeight);
        DrawInformationControlOverlays(sb, fonts, world, screenWidth, screenHeight);

        // On mobile the toast is drawn last and sits 46 scaled pixels above the bottom navigation
        // bar, not over the map.
        if (StatusMessage is not null)
        {
            var statusRect = new Rectangle(
                layout.ContentArea.X + UiScale.S(20),
                layout.BottomNav.Y - UiScale.S(46),
                Math.Min(UiScale.S(420), layout.ContentArea.Width - UiScale.S(40)),
                UiScale.S(38));
            _ui.DrawToast(sb, fonts, statusRect, StatusMessage, UiTheme.AccentBlue);
        }

        _currentFonts = null;
    }

    /// <summary>
    /// Paints the desktop top bar: background, a 1-pixel accent line along its bottom edge, title
    /// and site line, the stats that fit, and the time-scale buttons. It then publishes the desktop
    /// HUD rectangles.
    /// </summary>
    private void DrawTopBar(SpriteBatch sb, FontSet fonts, GameWorld world, int screenWidth, int screenHeight)
    {
        var topLayout = Desktop.DesktopTopBarLayout.Compute(screenWidth);
        _ui.Fill(sb, topLayout.Bar, UiTheme.StatusBarBg);
        _ui.Fill(sb, new Rectangle(0, topLayout.Bar.Bottom - 1, screenWidth, 1), UiTheme.BorderAccent);

        var font = fonts.Body ?? fonts.Primary;
        font?.DrawText(sb, "站点主管：收容协议", new Vector2(topLayout.TitleBlock.X, UiScale.S(10)), UiTheme.TextPrimary);

        var small = fonts.Tiny ?? fonts.Primary;
        small?.DrawText(sb, $"{NarrativeCatalog.FormatSiteReference(world)} · 基金会内部系统 · v{GameMetadata.Version}", new Vector2(topLayout.TitleBlock.X, UiScale.S(28)), UiTheme.TextMuted);

        // The layout decides how many stats fit the width, and each threshold check adds one more
        // slot. Stat i is drawn at x + step * i, so narrow screens drop stats from the right.
        if (topLayout.VisibleStatCount > 0)
        {
            int x = topLayout.StatsBlock.X;
            int baseY = topLayout.StatsBlock.Y;
            int step = topLayout.StatStep;

            if (topLayout.VisibleStatCount >= 1)
                DrawTopStatWithBar(sb, fonts, new Vector2(x, baseY), "运行日", $"第 {world.GameDay} 天", world.IsPaused ? UiTheme.AccentAmber : UiTheme.AccentGreen, UiTheme.AccentGreen);

            // Balance turns red at 10,000 or below and amber at 50,000 or below; otherwise it is
            // green. A balance of 30,000 shows amber.
            if (topLayout.VisibleStatCount >= 2)
                DrawTopStatWithBar(sb, fonts, new Vector2(x + step, baseY), "余额", $"¥{world.Balance:N0}", ThresholdTextColor(world.Balance, 50000m, 10000m), ThresholdBarColor(world.Balance, 50000m, 10000m));

            if (topLayout.VisibleStatCount >= 3)
            {
                // Power is green whenever generation at least matches consumption, including when
                // both are zero.
                var powerColor = world.PowerGenerated >= world.PowerConsumed ? UiTheme.AccentGreen : UiTheme.AccentRed;
                DrawTopStatWithBar(sb, fonts, new Vector2(x + step * 2, baseY), "电力", $"{world.PowerGenerated} / {world.PowerConsumed}", powerColor, powerColor);
            }

            if (topLayout.VisibleStatCount >= 4)
            {
                var threatColor = ThreatColor(world.SiteThreatLevel);
                DrawTopStatWithBar(sb, fonts, new Vector2(x + step * 3, baseY), "威胁", $"{world.SiteThreatLevel} / 10", threatColor, threatColor);
            }

            if (topLayout.VisibleStatCount >= 5)
            {
                var auditColor = AuditColor(world.SiteAuditRating);
                DrawTopStatWithBar(sb, fonts, new Vector2(x + step * 4, baseY), "审计", $"{world.SiteAuditRating} / 100", auditColor, auditColor);
            }
        }

        DrawTopTimeScale(sb, fonts, world, topLayout);

        HudLayoutRegistry.Publish(HudLayoutRegistry.CollectDesktop(_desktopShell.Layout, topLayout), screenWidth, screenHeight);
    }

    /// <summary>
    /// Zip pairs each layout button with speeds 1, 2 and 3, stopping at whichever runs out first. A
    /// button is highlighted when the world's time scale is within 0.01 of its speed, which absorbs
    /// float rounding.
    /// </summary>
    private void DrawTopTimeScale(SpriteBatch sb, FontSet fonts, GameWorld world, Desktop.DesktopTopBarLayout top)
    {
        float current = world.TimeScale;
        float[] speeds = [1f, 2f, 3f];
        foreach (var (rect, speed) in top.TimeScaleButtons.Zip(speeds))
        {
            bool active = Math.Abs(current - speed) < 0.01f;
            _ui.DrawButton(
                sb,
                fonts,
                rect,
                $"{speed:0}x",
                _hit.Hover(rect),
                active,
                true,
                active ? UiTheme.AccentBlue : UiTheme.BgNavTab);
        }
    }

    /// <summary>
    /// Recomputes the top-bar layout from the same width that DrawTopTimeScale uses, so the click
    /// rectangles match the drawn buttons. A click sets the world's time scale directly and reports
    /// it as a status message.
    /// </summary>
    private void UpdateTopBarTimeScale(int screenWidth, int screenHeight, GameWorld world)
    {
        var topLayout = Desktop.DesktopTopBarLayout.Compute(screenWidth);
        float[] speeds = [1f, 2f, 3f];
        foreach (var (rect, speed) in topLayout.TimeScaleButtons.Zip(speeds))
        {
            if (!_hit.Click(rect)) continue;
            world.TimeScale = speed;
            SetStatus($"时间倍速：{speed:0}x");
        }
    }

    /// <summary>
    /// Both comparisons are inclusive: a value equal to critBelow is red, and one equal to
    /// warnBelow is amber.
    /// </summary>
    private static Color ThresholdBarColor(decimal value, decimal warnBelow, decimal critBelow)
    {
        if (value <= critBelow) return UiTheme.AccentRed;
        if (value <= warnBelow) return UiTheme.AccentAmber;
        return UiTheme.AccentGreen;
    }

    private static Color ThresholdTextColor(decimal value, decimal warnBelow, decimal critBelow)
    {
        if (value <= critBelow) return UiTheme.AccentRed;
        if (value <= warnBelow) return UiTheme.AccentAmber;
        return UiTheme.AccentGreen;
    }

    /// <summary>
    /// Same inclusive thresholds as above, but the normal case uses the accent text color instead
    /// of green.
    /// </summary>
    private static Color ResourceColor(int value, int warnBelow, int critBelow)
    {
        if (value <= critBelow) return UiTheme.AccentRed;
        if (value <= warnBelow) return UiTheme.AccentAmber;
        return UiTheme.TextAccent;
    }

    private void DrawTopStatWithBar(SpriteBatch sb, FontSet fonts, Vector2 pos, string label, string value, Color color, Color barColor)
    {
        // Draws a 3-by-36 color strip 6 pixels left of the stat, with its color scaled by 0.85.
        _ui.Fill(sb, new Rectangle((int)pos.X - 6, (int)pos.Y + 2, 3, 36), barColor * 0.85f);
        DrawTopStat(sb, fonts, pos, label, value, color);
    }

    /// <summary>
    /// Checks in priority order: an active headquarters audit team wins, then a Foundation review,
    /// and otherwise the rating is shown with its income-multiplier label.
    /// </summary>
    private static string FormatAuditStatLabel(GameWorld world)
    {
        if (HeadquartersAuditTeamSystem.IsActive(world))
            return $"{world.SiteAuditRating} / 100 · {HeadquartersAuditTeamSystem.GetStatusLabel(world)}";

        if (AuditSystem.IsUnderFoundationReview(world))
            return $"{world.SiteAuditRating} / 100 · 审查中 -8%";

        return $"{world.SiteAuditRating} / 100 · 拨款{AuditSystem.GetIncomeMultiplierLabel(world.SiteAuditRating)}";
    }

    /// <summary>
    /// 80 and above is green, 50 to 79 amber, and below 50 red. A rating of 50 is amber.
    /// </summary>
    private static Color AuditColor(int rating) =>
        rating >= 80 ? UiTheme.AccentGreen :
        rating >= 50 ? UiTheme.AccentAmber : UiTheme.AccentRed;

    private static void DrawTopStat(SpriteBatch sb, FontSet fonts, Vector2 pos, string label, string value, Color color)
    {
        var tiny = fonts.Tiny ?? fonts.Primary;
        tiny?.DrawText(sb, label, pos, UiTheme.TextMuted);

        var small = fonts.Small ?? fonts.Primary;
        // The value line sits one tiny-font line height below the label.
        small?.DrawText(sb, value, pos + new Vector2(0, UiText.LineHeight(fonts.Tiny ?? fonts.Primary, 11)), color);
    }

    /// <summary>
    /// Routes a department tab to its panel drawer. Any tab value not listed draws nothing.
    /// </summary>
    private void DrawActivePanel(
        SpriteBatch sb,
        FontSet fonts,
        Rectangle body,
        GameWorld world,
        BuildController build,
        ModLoader modLoader,
        DepartmentTab tab)
    {
        // The help-tip state is reset before the tab draws, so tips offered during this frame's
        // draw replace the previous frame's.
        _helpTip.BeginFrame();

        switch (tab)
        {
            case DepartmentTab.Briefing:
                DrawBriefing(sb, fonts, body, world);
                break;
            case DepartmentTab.Finance:
                DrawFinance(sb, fonts, body, world);
                break;
            case DepartmentTab.Ethics:
                DrawEthics(sb, fonts, body, world);
                break;
            case DepartmentTab.Build:
                DrawBuild(sb, fonts, body, world, build);
                break;
            case DepartmentTab.Personnel:
                DrawPersonnel(sb, fonts, body, world);
                break;
            case DepartmentTab.Research:
                // On desktop the full research tree lives in a separate sheet, so this tab shows
                // only a compact summary there.
                if (GamePlatform.IsMobile)
                    DrawResearch(sb, fonts, body, world);
                else
                    DrawResearchCompactSummary(sb, fonts, body, world);
                break;
            case DepartmentTab.Containment:
                DrawContainment(sb, fonts, body, world);
                break;
            case DepartmentTab.Cassie:
                DrawCassie(sb, fonts, body, world);
                break;
            case DepartmentTab.Settings:
                DrawSettings(sb, fonts, body, world);
                break;
            case DepartmentTab.Mods:
                DrawMods(sb, fonts, body, modLoader);
                break;
        }
    }

    /// <summary>
    /// Draws a clickable section header and toggles expanded through the ref on a click. It returns
    /// the new state so a caller can guard the section body with it. y always advances by 26 scaled
    /// pixels, which leaves 4 below the 22-pixel header.
    /// </summary>
    private bool DrawCollapseHeader(
        SpriteBatch sb,
        FontSet fonts,
        int x,
        ref int y,
        int w,
        string title,
        ref bool expanded,
        string? tipId = null,
        string? tip = null)
    {
        int headerH = UiScale.S(22);
        // When a tip exists, its chip width is taken off the clickable header, so clicking the
        // chip does not toggle the section. The width never drops below 8.
        int tipW = tip is not null ? UiScale.S(24) : 0;
        var headerRect = new Rectangle(x, y, Math.Max(8, w - tipW), headerH);
        string prefix = expanded ? "▾ " : "▸ ";
        (fonts.Small ?? fonts.Primary)?.DrawText(sb, prefix + title, new Vector2(x + 8, y + 2), UiTheme.TextSecondary);
        // The chip is drawn only when both tip and tipId are given, but the header width shrinks
        // whenever tip alone is given.
        if (tip is not null && tipId is not null)
            _helpTip.DrawChip(_ui, sb, fonts, _hit, x + w - UiScale.S(22), y + 1, tip, tipId);
        if (_hit.Click(headerRect))
            expanded = !expanded;
        y += UiScale.S(26);
        return expanded;
    }

    /// <summary>
    /// Registers a hover tip for a row rectangle. Null or whitespace tips are ignored.
    /// </summary>
    private void OfferRowTip(int x, int y, int w, int h, string? tip)
    {
        if (string.IsNullOrWhiteSpace(tip))
            return;
        _helpTip.Offer(_hit, new Rectangle(x, y, w, h), tip);
    }

    private void DrawDesktopResearchSheet(SpriteBatch sb, FontSet fonts, GameWorld world, Desktop.DesktopScreenLayout layout)
    {
        // The sheet geometry comes from the current screen layout; nothing is drawn when the sheet
        // reports itself hidden.
        var sheet = _desktopResearchSheet.Compute(layout);
        if (!sheet.IsVisible) return;

        _desktopResearchSheet.DrawChrome(_ui, sb, fonts, sheet, _hit);

        // The tree is clipped to the sheet's content body, so scrolled nodes cannot spill over the
        // chrome.
        WithPanelScissor(sb, sheet.ContentBody, () =>
            _researchTree.Draw(sb, fonts, _ui, sheet.ContentBody, world));

        var (maxScroll, maxScrollAlt) = _researchTree.GetMaxScroll(sheet.ContentBody, world);
        // The scroll rail appears if the tree can scroll along either axis.
        if (maxScroll > 0 || maxScrollAlt > 0)
            DrawScrollHint(sb, fonts, sheet.ContentBody);
    }

    /// <summary>
    /// Compact research view: a usage hint, then either a card of active research bars or a single
    /// line explaining why research cannot start yet.
    /// </summary>
    private void DrawResearchCompactSummary(
        SpriteBatch sb,
        FontSet fonts,
        Rectangle body,
        GameWorld world)
    {
        int y = body.Y + UiScale.S(4) - _scrollOffset;
        (fonts.Tiny ?? fonts.Primary)?.DrawText(
            sb,
            "路线图已在下方打开 · 滚轮上下 · Shift 左右 · 按住拖动",
            new Vector2(body.X, y),
            UiTheme.TextMuted);
        y += UiScale.S(22);

        if (world.ActiveResearchProgress.Count > 0)
        {
            var small = fonts.Small ?? fonts.Primary;
            var tiny = fonts.Tiny ?? fonts.Primary;
            const int barH = 8;
            int lineH = UiText.LineHeight(small, 14);
            // The card height is summed before drawing so the background can be painted behind the
            // rows: 8 + tiny line + 6 + count × (small line + 2 + bar + 4) + 6. At scale 1, with
            // both line heights at 14 and two projects, that is 8 + 14 + 6 + 2 × 28 + 6 = 90.
            int progressSectionH =
                UiScale.S(8) + UiText.LineHeight(tiny, 14) + UiScale.S(6) +
                world.ActiveResearchProgress.Count * (lineH + UiScale.S(2) + UiScale.S(barH) + UiScale.S(4)) +
                UiScale.S(6);
            _ui.DrawPanel(sb, new Rectangle(body.X, y, body.Width, progressSectionH), UiTheme.BgCard);

            int ix = body.X + UiScale.S(12);
            int iw = body.Width - UiScale.S(24);
            int iy = y + UiScale.S(8);

            int labCount = ResearchVisibility.CountLabs(world);
            int maxParallel = ResearchVisibility.GetMaxConcurrentResearch(world);
            int activeCount = ResearchVisibility.GetActiveResearchCount(world);
            float speed = ResearchVisibility.GetEffectiveResearchMultiplier(world);
            tiny?.DrawText(sb, $"实验室 {labCount} 座 · 并行 {activeCount}/{maxParallel} · 速度 ×{speed:0.0}", new Vector2(ix, iy), UiTheme.TextMuted);
            iy += UiText.LineHeight(tiny, 14) + UiScale.S(6);

            foreach (var (techId, progress) in world.ActiveResearchProgress)
            {
                // Projects whose id is not in the registry are skipped. Their rows were still
                // counted in the card height, so the card can end up taller than its rows.
                var tech = world.TechRegistry.Get(techId);
                if (tech is null) continue;
                // Progress is taken as a fraction of the cost, and a cost of zero or less shows as
                // 0. The fraction is clamped to 0–1 before drawing, so overspent progress shows a
                // full bar.
                float pct = tech.ResearchCost > 0 ? (float)progress / tech.ResearchCost : 0f;
                UiText.DrawEllipsized(sb, small, tech.Name, new Vector2(ix, iy), iw, UiTheme.TextAccent);
                iy += lineH + UiScale.S(2);
                _ui.DrawProgressBar(sb, new Rectangle(ix, iy, iw, UiScale.S(barH)), Math.Clamp(pct, 0f, 1f), UiTheme.AccentPurple);
                iy += UiScale.S(barH) + UiScale.S(4);
            }
            y += progressSectionH + UiScale.S(8);
        }
        else
        {
            int labCount = ResearchVisibility.CountLabs(world);
            float speed = ResearchVisibility.GetEffectiveResearchMultiplier(world);
            var tiny = fonts.Tiny ?? fonts.Primary;
            // The checks run in order: no powered research center, then zero labs. Only when both
            // pass does the line show the lab count and speed.
            string hint = !ResearchVisibility.HasPoweredResearchCenter(world)
                ? "建造并通电科研中心后，研究树节点才会出现。"
                : labCount <= 0
                    ? "建造并通电至少 1 座科研实验室后，方可开始研究。"
                    : $"实验室 {labCount} 座 · 速度 ×{speed:0.0}";
            tiny?.DrawText(sb, hint, new Vector2(body.X, y), UiTheme.TextSecondary);
        }
    }

    /// <summary>
    /// Repeats the compact summary's height arithmetic to get the scroll limit; a change there must
    /// be mirrored here. It uses the default line height for both fonts and adds the trailing 8
    /// after the card. It returns 0 when the content fits in the body.
    /// </summary>
    private static int GetResearchCompactMaxScroll(Rectangle body, GameWorld world)
    {
        int contentHeight = UiScale.S(4) + UiScale.S(22);
        if (world.ActiveResearchProgress.Count > 0)
        {
            const int barH = 8;
            int lineH = UiText.LineHeight(null, 14);
            contentHeight +=
                UiScale.S(8) + lineH + UiScale.S(6) +
                world.ActiveResearchProgress.Count * (lineH + UiScale.S(2) + UiScale.S(barH) + UiScale.S(4)) +
                UiScale.S(6) + UiScale.S(8);
        }
        else
            contentHeight += UiScale.S(20);
        return Math.Max(0, contentHeight - body.Height);
    }

    /// <summary>
    /// Draws a 3-pixel rail inside the right edge, 4 pixels from the top, at most 48 pixels tall.
    /// It only signals that the content can scroll and does not show the scroll position.
    /// </summary>
    private void DrawScrollHint(SpriteBatch sb, FontSet fonts, Rectangle body)
    {
        var railRect = new Rectangle(body.Right - 4, body.Y + 4, 3, Math.Min(48, body.Height - 8));
        _ui.Fill(sb, railRect, UiTheme.BorderSubtle);
    }
}
