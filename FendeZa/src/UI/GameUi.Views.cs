/*
 * Draws the settings page, the mod page and the map overlay chrome for the game UI, and handles
 * floor switching. Settings drawing takes every button rectangle from GetSettingsLayout, a static
 * function of the body rectangle and scroll offset, so the same inputs always give the same
 * positions. The mod page stacks an optional conflict summary, one card per discovered mod and up
 * to six conflict messages. Rows outside the body are culled, but the row cursor still advances
 * past them. The map overlay draws a floor switcher strip with a mode badge placed below it, and
 * SyncViewFloorSelection clears entity and room selection when the viewed floor changes.
 */
using System;
using System.Linq;
using FendeZa.Core.Build;
using FendeZa.Core.Modding;
using FendeZa.Core.Simulation;
using FendeZa.Input;
using FendeZa.Modding;
using FendeZa.Platform;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FendeZa.UI;

public partial class GameUi
{
    /// <summary>
    /// Every rectangle comes from GetSettingsLayout, so the draw order here does not decide
    /// positions. Rows for the visual and game-settings buttons stay reserved even when
    /// _visualSettings or _gameSettings is null and those buttons are skipped.
    /// </summary>
    private void DrawSettings(SpriteBatch sb, FontSet fonts, Rectangle body, GameWorld world)
    {
        var layout = GetSettingsLayout(body, _scrollOffset);

        _ui.DrawButton(sb, fonts, layout.SaveRect, "保存", _hit.Hover(layout.SaveRect), false, true, UiTheme.AccentGreen);
        // When CanManualLoad is false, the load button is drawn disabled in the muted color with
        // the Ironman label, while the save button stays enabled.
        var manualLoadAllowed = DifficultyModifierSystem.CanManualLoad(world);
        _ui.DrawButton(sb, fonts, layout.LoadRect,
            manualLoadAllowed ? "读取" : "读取（Ironman 禁用）",
            _hit.Hover(layout.LoadRect), false, manualLoadAllowed,
            manualLoadAllowed ? UiTheme.AccentBlue : UiTheme.TextMuted);

        // Falls back to the primary font when no tiny font is set, and the null-conditional call
        // skips drawing if both are null.
        var smallFont = fonts.Tiny ?? fonts.Primary;
        smallFont?.DrawText(sb, "时间倍速", new Vector2(body.X, layout.SpeedLabelY), UiTheme.TextSecondary);

        // Each speed button is highlighted when the world time scale matches its value within
        // 0.01. For example, a scale of 2 highlights only the 2x button, and a scale of 1.5
        // highlights none.
        var currentScale = world.TimeScale;
        DrawSettingsSpeedButton(sb, fonts, layout.Speed1Rect, 1f, currentScale);
        DrawSettingsSpeedButton(sb, fonts, layout.Speed2Rect, 2f, currentScale);
        DrawSettingsSpeedButton(sb, fonts, layout.Speed3Rect, 3f, currentScale);

        // The labor button is enabled only after ethics approval, and before that it shows the
        // approval-required label. Its active flag and amber color follow DClassLaborEnabled.
        _ui.DrawButton(sb, fonts, layout.LaborRect,
            world.DClassEthicsApproved
                ? (world.DClassLaborEnabled ? "D级测试劳务：开" : "D级测试劳务：关")
                : "D级劳务：须伦理批准",
            _hit.Hover(layout.LaborRect), world.DClassLaborEnabled, world.DClassEthicsApproved,
            world.DClassLaborEnabled ? UiTheme.AccentAmber : UiTheme.TextMuted);

        if (_visualSettings != null)
        {
            _ui.DrawButton(sb, fonts, layout.ScreenFxRect,
                _visualSettings.ScreenEffectsEnabled ? "屏幕特效：开" : "屏幕特效：关",
                _hit.Hover(layout.ScreenFxRect), false, true,
                _visualSettings.ScreenEffectsEnabled ? UiTheme.AccentGreen : UiTheme.TextMuted);
            _ui.DrawButton(sb, fonts, layout.CognitiveFxRect,
                _visualSettings.CognitiveHazardEffectsEnabled ? "认知滤镜：开" : "认知滤镜：关",
                _hit.Hover(layout.CognitiveFxRect), false, true,
                _visualSettings.CognitiveHazardEffectsEnabled ? UiTheme.AccentPurple : UiTheme.TextMuted);
            _ui.DrawButton(sb, fonts, layout.MapLegendRect,
                _visualSettings.MapLegendVisible ? "地图图例：显示" : "地图图例：隐藏",
                _hit.Hover(layout.MapLegendRect), false, true, UiTheme.AccentBlue);
        }
        _ui.DrawButton(sb, fonts, layout.RestartTutorialRect, "重新开始新手教程", _hit.Hover(layout.RestartTutorialRect), false, true, UiTheme.AccentPurple);
        _ui.DrawButton(sb, fonts, layout.RestartMtfTutorialRect, "MTF 进阶教程", _hit.Hover(layout.RestartMtfTutorialRect), false, true, UiTheme.AccentBlue);
        _ui.DrawButton(sb, fonts, layout.RestartEthicsTutorialRect, "伦理进阶教程", _hit.Hover(layout.RestartEthicsTutorialRect), false, true, UiTheme.AccentBlue);
        if (_gameSettings != null)
        {
            _ui.DrawButton(sb, fonts, layout.UiScaleRect, $"界面缩放：{_gameSettings.UiScalePercent}%",
                _hit.Hover(layout.UiScaleRect), false, true, UiTheme.AccentBlue);
            _ui.DrawButton(sb, fonts, layout.MasterVolumeRect, $"主音量：{FormatVolumePercent(_gameSettings.MasterVolume)}",
                _hit.Hover(layout.MasterVolumeRect), false, true, UiTheme.AccentBlue);
            _ui.DrawButton(sb, fonts, layout.AmbientVolumeRect, $"环境底噪：{FormatVolumePercent(_gameSettings.AmbientVolume)}",
                _hit.Hover(layout.AmbientVolumeRect), false, true, UiTheme.AccentBlue);
            _ui.DrawButton(sb, fonts, layout.Scp096SilenceRect,
                _gameSettings.Scp096SilenceCueEnabled ? "096 静默前兆：开" : "096 静默前兆：关",
                _hit.Hover(layout.Scp096SilenceRect), false, true,
                _gameSettings.Scp096SilenceCueEnabled ? UiTheme.AccentAmber : UiTheme.TextMuted);
            _ui.DrawButton(sb, fonts, layout.MemeticAudioSafeRect,
                _gameSettings.MemeticResearchAudioSafeModeEnabled ? "模因音频安全：开" : "模因音频安全：关",
                _hit.Hover(layout.MemeticAudioSafeRect), false, true,
                _gameSettings.MemeticResearchAudioSafeModeEnabled ? UiTheme.AccentPurple : UiTheme.TextMuted);
            _ui.DrawButton(sb, fonts, layout.ZoneAmbientRect,
                _gameSettings.ZoneAmbientEnabled ? "分区环境底噪：开" : "分区环境底噪：关",
                _hit.Hover(layout.ZoneAmbientRect), false, true,
                _gameSettings.ZoneAmbientEnabled ? UiTheme.AccentBlue : UiTheme.TextMuted);
            _ui.DrawButton(sb, fonts, layout.GateDoorSfxRect,
                _gameSettings.GateDoorSfxEnabled ? "GATE 音效：开" : "GATE 音效：关",
                _hit.Hover(layout.GateDoorSfxRect), false, true,
                _gameSettings.GateDoorSfxEnabled ? UiTheme.AccentBlue : UiTheme.TextMuted);
            _ui.DrawButton(sb, fonts, layout.AlertPriorityMixRect,
                _gameSettings.AlertPriorityMixEnabled ? "警报混音：开" : "警报混音：关",
                _hit.Hover(layout.AlertPriorityMixRect), false, true,
                _gameSettings.AlertPriorityMixEnabled ? UiTheme.AccentAmber : UiTheme.TextMuted);
        }

        // Passes on the shared layout, which also carries the quality, AoE, first-person, injury,
        // victory and aura rectangles that this method itself does not draw.
        DrawInformationControlSettings(sb, fonts, world, layout);

        // The S(232) panel height fits the hint list. Top padding of 12 plus ten lines of 22 gives
        // 12 + 220 = 232. GetSettingsLayout uses the same height for contentBottom.
        _ui.DrawPanel(sb, new Rectangle(body.X, layout.HintsPanelY, body.Width, UiScale.S(232)), null, false, true);
        string[] hints =
        {
            "空格 — 暂停 / 继续",
            "Ctrl+S — 快速存档",
            "滚轮 — 缩放地图",
            "中键 / WASD — 平移",
            "F3 — 监控墙 · F4 — 地图图层",
            "F5 — Incident 时间线 · F6 — 全区风险",
            "F7 — 科研依赖图 · F8 — 地图书签",
            "Esc — 返回主菜单",
            "每 2 游戏日自动存档",
            "CASSIE Tab — 立体声突破定位 · 096 静默前兆 · 警报混音",
        };
        // Hint lines start S(12) into the panel and step S(22) each, so the tenth line begins at
        // S(12) + 9 × S(22).
        var y = layout.HintsPanelY + UiScale.S(12);
        foreach (var line in hints)
        {
            (fonts.Small ?? fonts.Primary)?.DrawText(sb, line, new Vector2(body.X + UiScale.S(12), y), UiTheme.TextSecondary);
            y += UiScale.S(22);
        }
    }

    /// <summary>
    /// The preset is compared with a 0.01 tolerance rather than exact float equality. The label
    /// formats it with no decimals, so 3f becomes "3x".
    /// </summary>
    private void DrawSettingsSpeedButton(SpriteBatch sb, FontSet fonts, Rectangle rect, float scale, float current)
    {
        bool active = Math.Abs(current - scale) < 0.01f;
        _ui.DrawButton(sb, fonts, rect, scale.ToString("0") + "x", _hit.Hover(rect), active, true, active ? UiTheme.AccentBlue : UiTheme.BgNavTab);
    }

    /// <summary>
    /// Builds every settings rectangle by walking a y cursor down from the body top. Subtracting
    /// scrollOffset once at the start shifts the whole page, so individual rows need no scroll
    /// adjustment.
    /// </summary>
    private static SettingsLayout GetSettingsLayout(Rectangle body, int scrollOffset)
    {
        var btnH = UiBtnH;
        var rowH = btnH + UiScale.S(8);
        var y = body.Y + UiScale.S(4) - scrollOffset;
        // Save and load share one row, and their height is at least S(36) even when UiBtnH is
        // smaller. Load starts at S(138), which leaves an S(8) gap after the S(130)-wide save
        // button.
        var saveRect = new Rectangle(body.X, y, UiScale.S(130), Math.Max(UiScale.S(36), btnH));
        var loadRect = new Rectangle(body.X + UiScale.S(138), y, UiScale.S(130), Math.Max(UiScale.S(36), btnH));
        // The first row advance is the larger of S(52) and the button height plus S(16), so a tall
        // button height still leaves room above the speed label.
        y += Math.Max(UiScale.S(52), btnH + UiScale.S(16));
        var speedLabelY = y;
        y += UiScale.S(18);
        // 倍速三按钮
        var speed1Rect = new Rectangle(body.X, y, UiScale.S(48), btnH);
        // Speed buttons are S(48) wide on an S(52) stride, leaving S(4) between them. With S
        // returning its input, they start at X, X+52 and X+104.
        var speed2Rect = new Rectangle(body.X + UiScale.S(52), y, UiScale.S(48), btnH);
        var speed3Rect = new Rectangle(body.X + UiScale.S(104), y, UiScale.S(48), btnH);
        // After the speed row the cursor moves by the button height plus S(10), two more than the
        // S(8) padding inside rowH that every later row uses.
        y += btnH + UiScale.S(10);
        var laborRect = new Rectangle(body.X, y, UiScale.S(200), btnH);
        y += rowH;
        // 屏幕特效
        var screenFxRect = new Rectangle(body.X, y, UiScale.S(200), btnH);
        y += rowH;
        // 认知滤镜
        var cognitiveFxRect = new Rectangle(body.X, y, UiScale.S(200), btnH);
        y += rowH;
        // 地图图例
        var mapLegendRect = new Rectangle(body.X, y, UiScale.S(200), btnH);
        y += rowH;
        var restartTutorialRect = new Rectangle(body.X, y, UiScale.S(200), btnH);
        y += rowH;
        var restartMtfTutorialRect = new Rectangle(body.X, y, UiScale.S(200), btnH);
        y += rowH;
        var restartEthicsTutorialRect = new Rectangle(body.X, y, UiScale.S(200), btnH);
        y += rowH;
        var uiScaleRect = new Rectangle(body.X, y, UiScale.S(200), btnH);
        y += rowH;
        var masterVolumeRect = new Rectangle(body.X, y, UiScale.S(200), btnH);
        y += rowH;
        var ambientVolumeRect = new Rectangle(body.X, y, UiScale.S(200), btnH);
        y += rowH;
        // Reserves S(28) for an audio label above the cue toggles instead of a full button row.
        var audioCueLabelY = y;
        y += UiScale.S(28);
        var scp096SilenceRect = new Rectangle(body.X, y, UiScale.S(200), btnH);
        y += rowH;
        var memeticAudioSafeRect = new Rectangle(body.X, y, UiScale.S(200), btnH);
        y += rowH;
        var zoneAmbientRect = new Rectangle(body.X, y, UiScale.S(200), btnH);
        y += rowH;
        var gateDoorSfxRect = new Rectangle(body.X, y, UiScale.S(200), btnH);
        y += rowH;
        var alertPriorityMixRect = new Rectangle(body.X, y, UiScale.S(200), btnH);
        y += rowH;
        // These six rows follow the alert mix row. DrawSettings does not draw them itself; they
        // reach other code through the returned layout.
        var qualityRect = new Rectangle(body.X, y, UiScale.S(200), btnH);
        y += rowH;
        var aoeRect = new Rectangle(body.X, y, UiScale.S(200), btnH);
        y += rowH;
        var firstPersonRect = new Rectangle(body.X, y, UiScale.S(200), btnH);
        y += rowH;
        var injuryRect = new Rectangle(body.X, y, UiScale.S(200), btnH);
        y += rowH;
        var victoryRect = new Rectangle(body.X, y, UiScale.S(200), btnH);
        y += rowH;
        var auraRect = new Rectangle(body.X, y, UiScale.S(200), btnH);
        // The extra S(8) separates the last button row from the hints panel.
        y += rowH + UiScale.S(8);
        var hintsPanelY = y;
        // Must match the S(232) hints panel height in DrawSettings, or the scroll range ends above
        // or below the panel.
        var contentBottom = hintsPanelY + UiScale.S(232);
        // Arguments are positional and almost all are Rectangle, so a swapped pair would still
        // compile and silently move buttons. The order must follow SettingsLayout's parameters.
        return new SettingsLayout(
            saveRect, loadRect, speedLabelY, speed1Rect, speed2Rect, speed3Rect,
            laborRect, screenFxRect, cognitiveFxRect, mapLegendRect,
            restartTutorialRect, restartMtfTutorialRect, restartEthicsTutorialRect, uiScaleRect, masterVolumeRect, ambientVolumeRect, audioCueLabelY, scp096SilenceRect, memeticAudioSafeRect,
            zoneAmbientRect, gateDoorSfxRect, alertPriorityMixRect, qualityRect, aoeRect,
            firstPersonRect, injuryRect, victoryRect, auraRect, hintsPanelY, contentBottom);
    }

    /// <summary>
    /// Draws the mod page: a top button row, an optional conflict summary, one card per discovered
    /// mod and up to six conflict messages after the cards.
    /// </summary>
    private void DrawMods(SpriteBatch sb, FontSet fonts, Rectangle body, ModLoader modLoader)
    {
        // The top row uses y without subtracting _scrollOffset, so it stays in place while the
        // rows below scroll.
        var y = body.Y + 4;
        _ui.DrawButton(sb, fonts, new Rectangle(body.X, y, 160, 34),
            "打开 Mods 文件夹", _hit.Hover(new Rectangle(body.X, y, 160, 34)), false);
        if (_gameSettings != null)
        {
            _ui.DrawButton(sb, fonts, new Rectangle(body.X + 168, y, 140, 34),
                $"模组语言 {_gameSettings.UiLocale.ToUpperInvariant()}",
                _hit.Hover(new Rectangle(body.X + 168, y, 140, 34)), false);
            _ui.DrawButton(sb, fonts, new Rectangle(body.X + 316, y, 120, 34),
                _gameSettings.ModDevMode ? "ModDev 开" : "ModDev 关",
                _hit.Hover(new Rectangle(body.X + 316, y, 120, 34)), false, true,
                _gameSettings.ModDevMode ? UiTheme.AccentBlue : UiTheme.BgCard);
            // The hot-reload-all button and its F9 badge appear only while ModDevMode is on.
            if (_gameSettings.ModDevMode)
            {
                _ui.DrawButton(sb, fonts, new Rectangle(body.X + 444, y, 120, 34),
                    "热重载全部", _hit.Hover(new Rectangle(body.X + 444, y, 120, 34)), false);
                _ui.DrawBadge(sb, fonts, new Vector2(body.X + 572, y + 8), "F9", UiTheme.AccentBlue);
            }
        }
        if (NeedsRestartForMods)
            _ui.DrawBadge(sb, fonts, new Vector2(body.X + 620, y + 6), "需重启", UiTheme.AccentAmber);

        // P2.8 V2：冲突预检摘要条
        var report = modLoader.LastConflictReport ?? modLoader.BuildConflictReport();
        // Uses the cached LastConflictReport when present and otherwise builds a fresh report.
        // When the report has entries, the summary text is red if there are blocking errors and
        // amber otherwise.
        if (report.Entries.Count > 0)
        {
            var sumY = body.Y + UiScale.S(42) - _scrollOffset;
            var sumRect = new Rectangle(body.X, sumY, body.Width, UiScale.S(36));
            if (IsVisible(body, sumRect))
            {
                var barColor = report.HasBlockingErrors ? UiTheme.AccentRed : UiTheme.AccentAmber;
                var sumFont = fonts.Tiny ?? fonts.Primary;
                sumFont?.DrawText(sb, $"冲突预检: {report.ErrorCount} 错误 · {report.WarningCount} 警告",
                    new Vector2(body.X + UiScale.S(8), sumRect.Y + UiScale.S(4)), barColor);
            }
        }
        // The card list starts at S(82) when the summary bar takes space and at S(48) otherwise,
        // both shifted by the scroll offset.
        y = body.Y + UiScale.S(report.Entries.Count > 0 ? 82 : 48) - _scrollOffset;
        var state = modLoader.LoadState();
        // Maps each mod Id to its 1-based position in the resolved load order using ordinal,
        // case-sensitive keys, so the third resolved mod shows #3. ToDictionary throws if two
        // resolved mods share an Id.
        var orderIndex = modLoader.GetResolvedLoadOrder().Select((m, i) => (m.Id, i + 1)).ToDictionary(x => x.Id, x => x.Item2, StringComparer.Ordinal);
        // With no discovered mods, only a hint panel is drawn and the method returns early, so the
        // conflict message list is not drawn in that case.
        if (modLoader.DiscoveredMods.Count == 0)
        {
            var hintRect = new Rectangle(body.X, y, body.Width, UiScale.S(56));
            if (IsVisible(body, hintRect))
            {
                _ui.DrawPanel(sb, new Rectangle(body.X, y, body.Width, UiScale.S(56)), null, false, true);
                (fonts.Small ?? fonts.Primary)?.DrawText(sb, "未发现模组",
                    new Vector2(body.X + UiScale.S(12), y + UiScale.S(10)), UiTheme.TextMuted);
                var tinyFont = fonts.Tiny ?? fonts.Primary;
                if (tinyFont != null)
                    tinyFont.DrawText(sb, "将模组放入 Mods/ 目录",
                        new Vector2(body.X + 12, y + 30), UiTheme.TextMuted);
            }
            return;
        }

        foreach (var manifest in modLoader.DiscoveredMods)
        {
            var rect = new Rectangle(body.X, y, body.Width, UiScale.S(64));
            // Culled cards still advance y by S(68), so the cards below keep their positions. Each
            // card is S(64) tall, leaving an S(4) gap between cards.
            if (!IsVisible(body, rect)) { y += UiScale.S(68); continue; }
            var enabled = modLoader.IsEnabled(manifest, state);
            _ui.DrawCard(sb, rect, _hit.Hover(rect));
            var toggleRect = new Rectangle(body.X + 10, y + 18, 58, 28);
            _ui.DrawButton(sb, fonts, toggleRect, enabled ? "开" : "关", _hit.Hover(toggleRect), false, true,
                enabled ? UiTheme.AccentGreen : UiTheme.BgCard);
            UiText.DrawEllipsized(sb, fonts.Small ?? fonts.Primary, manifest.Name,
                new Vector2(body.X + UiScale.S(78), y + UiScale.S(10)), body.Width - UiScale.S(90), UiTheme.TextPrimary);
            UiText.DrawEllipsized(sb, fonts.Tiny ?? fonts.Primary,
                $"v{manifest.Version} · {manifest.Author}" +
                (string.IsNullOrEmpty(manifest.MinGameVersion) ? "" : $" · ≥{manifest.MinGameVersion}"),
                new Vector2(body.X + UiScale.S(78), y + UiScale.S(28)), body.Width - UiScale.S(90), UiTheme.TextMuted);
            var meta = manifest.Id;
            // A mod missing from the resolved load order gets no #position in its meta line.
            if (orderIndex.TryGetValue(manifest.Id, out var order)) meta = $"#{order} · {meta}";
            if (manifest.Dependencies.Count > 0) meta += $" · 依赖 {manifest.Dependencies.Count}";
            if (manifest.UsesHarmony) meta += " · Harmony";
            UiText.DrawEllipsized(sb, fonts.Tiny ?? fonts.Primary, meta,
                new Vector2(body.X + UiScale.S(78), y + UiScale.S(44)), body.Width - UiScale.S(90), UiTheme.TextMuted);
            // The per-mod reload button is shown only in dev mode, for an enabled mod whose Id
            // appears among LoadedMods.
            if ((_gameSettings?.ModDevMode ?? false) && enabled && modLoader.LoadedMods.Any(m => m.Manifest.Id == manifest.Id))
            {
                var reloadRect = new Rectangle(body.Right - 72, y + 18, 58, 28);
                _ui.DrawButton(sb, fonts, reloadRect, "↻", _hit.Hover(reloadRect), false);
            }

            // Any error-severity conflict gives the red conflict badge. Warnings alone give the
            // amber badge.
            var conflicts = modLoader.GetConflictsForMod(manifest.Id).ToList();
            if (conflicts.Count > 0)
            {
                var hasE = conflicts.Any(c => c.Severity == ModConflictSeverity.Error);
                _ui.DrawBadge(sb, fonts, new Vector2(body.Right - 72, y + 8),
                    hasE ? "冲突" : "警告", hasE ? UiTheme.AccentRed : UiTheme.AccentAmber);
            }
            y += UiScale.S(68);
        }

        if (report.Entries.Count > 0)
        {
            var ey = y + UiScale.S(8);
            // At most six messages are drawn, S(18) apart. The loop stops at the first line that
            // fails IsVisible, so no lines after that one are drawn.
            foreach (var entry in report.Entries.Take(6))
            {
                if (!IsVisible(body, new Rectangle(body.X, ey, body.Width, UiScale.S(40)))) break;
                var color = entry.Severity == ModConflictSeverity.Error ? UiTheme.AccentRed : UiTheme.AccentAmber;
                UiText.DrawEllipsized(sb, fonts.Tiny ?? fonts.Primary, entry.Message,
                    new Vector2(body.X + UiScale.S(8), ey), body.Width - UiScale.S(16), color);
                ey += UiScale.S(18);
            }
        }
    }

    /// <summary>
    /// Draws the floor switcher strip as a semi-transparent fill with a 1 px border along its
    /// bottom edge. It then draws the mode badge, the optional legend and a control hint near the
    /// map's bottom edge.
    /// </summary>
    private void DrawMapOverlay(SpriteBatch sb, FontSet fonts, GameWorld world, BuildController build, Rectangle mapRect)
    {
        _ui.Fill(sb, new Rectangle(mapRect.X, mapRect.Y, mapRect.Width, UiTheme.MapFloorSwitcherHeight), new Color(8, 10, 16, 200));
        _ui.Fill(sb, new Rectangle(mapRect.X, mapRect.Y + UiTheme.MapFloorSwitcherHeight - 1, mapRect.Width, 1), UiTheme.Border);
        DrawFloorTabs(sb, fonts, world, mapRect);

        var badgeY = GetMapModeBadgeY(mapRect, world);
        // Build mode is checked first, so if both modes report true only the build badge is shown.
        if (build.IsBuildMode)
            _ui.DrawBadge(sb, fonts, new Vector2(mapRect.X + 12, badgeY), "建造模式", UiTheme.AccentBlue);
        else if (build.IsDemolishMode)
            _ui.DrawBadge(sb, fonts, new Vector2(mapRect.X + 12, badgeY), "拆除模式", UiTheme.AccentRed);

        if (_visualSettings?.MapLegendVisible ?? false)
            DrawMapLegend(sb, fonts, mapRect);

        UiText.DrawEllipsized(sb, fonts.Tiny ?? fonts.Primary, "左键查看 · 框选人员 · 右键菜单",
            new Vector2(mapRect.X + UiScale.S(12), mapRect.Bottom - UiScale.S(22)), mapRect.Width - UiScale.S(24), UiTheme.TextMuted);
    }

    /// <summary>
    /// Remembers the viewed floor between calls. The first call only records it; a later change
    /// clears entity and room selection, so no selection carries over from another floor.
    /// </summary>
    private void SyncViewFloorSelection(GameWorld world)
    {
        var currentFloor = world.Site.ViewFloor;
        if (_trackedViewFloor is { } previousFloor && previousFloor != currentFloor)
        {
            ClearEntitySelection();
            ClearRoomSelection();
        }
        _trackedViewFloor = currentFloor;
    }

    /// <summary>
    /// Chooses the mobile or desktop overlay rectangle, so the click areas follow the overlay the
    /// platform uses. Tab index i is cast to SiteFloor, so tabs 0, 1 and 2 select enum values 0, 1
    /// and 2.
    /// </summary>
    private void UpdateFloorSwitcher(int screenWidth, int screenHeight, GameWorld world)
    {
        var mapRect = GamePlatform.IsMobile
            ? GetMapOverlayRect(screenWidth, screenHeight)
            : GetDesktopMapOverlayRect(screenWidth, screenHeight);
        var tabs = GetFloorTabRects(mapRect);
        for (var i = 0; i < tabs.Length; i++)
        {
            if (_hit.Click(tabs[i]))
                world.Site.ViewFloor = (SiteFloor)i;
        }
    }

    /// <summary>
    /// Lays out three tabs of S(64) by S(28) with S(8) margins and gaps. With S returning its
    /// input, the tabs start at X+8, X+80 and X+152, all at Y+8.
    /// </summary>
    private static Rectangle[] GetFloorTabRects(Rectangle mapRect)
    {
        var tabW = UiScale.S(64);
        var tabH = UiScale.S(28);
        var gap = UiScale.S(8);
        var rects = new Rectangle[3];
        for (var i = 0; i < rects.Length; i++)
            rects[i] = new Rectangle(mapRect.X + gap + i * (tabW + gap), mapRect.Y + gap, tabW, tabH);
        return rects;
    }

    /// <summary>
    /// Places the badge 6 px below the switcher strip, or lower by the CASSIE banner height plus
    /// S(6) when that banner is visible. A null overlay counts as no banner.
    /// </summary>
    private int GetMapModeBadgeY(Rectangle mapRect, GameWorld world)
    {
        var y = mapRect.Y + UiTheme.MapFloorSwitcherHeight + 6;
        if (_cassieOverlay?.IsBannerVisible(world) ?? false)
            y += CassieOverlay.BannerHeight + UiScale.S(6);
        return y;
    }
}
