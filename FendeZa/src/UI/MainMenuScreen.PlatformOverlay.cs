/*
 * Runs the main menu's platform overlay: a save library, import and export of save packages,
 * breakthrough replay browsing and cloud save slots, each shown as a centered panel over a dimmed
 * screen. Each frame the update path picks the active view from _platformView, hit-tests that
 * view's rectangles through _hit and may return a MainMenuAction, and the draw path then paints
 * the same view. Hit rectangles are built again in both paths from identical CenterPanel and
 * UiScale.S arithmetic, so panel layout must stay in step between the update and draw methods. An
 * open save conflict dialog takes over both paths, and the cached slot and replay lists are
 * refilled by RefreshPlatformData after operations that change files.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FendeZa.Core;
using FendeZa.Core.Platform;
using FendeZa.Core.Save;

namespace FendeZa.UI;

public sealed partial class MainMenuScreen
{
    /// <summary>
    /// Caches a snapshot of the library slots and replay metadata for gameRoot; because ToList
    /// materializes them, later Count and Take calls read this snapshot until the next refresh.
    /// </summary>
    public void RefreshPlatformData(string gameRoot)
    {
        _librarySlots = SaveLibrary.ListSlots(gameRoot).ToList();
        _replayMetas = ReplayRingBuffer.ListReplays(gameRoot).ToList();
    }

    /// <summary>
    /// Routes one frame of input to the active platform view and returns whatever action it
    /// produces; views not matched in the switch, including None, produce MainMenuAction.None.
    /// </summary>
    private MainMenuAction UpdatePlatformOverlay(int screenWidth, int screenHeight)
    {
        // The save conflict dialog is modal: while open it alone gets input and the menu action is
        // None, so no panel underneath can react to the same click.
        if (_saveConflict.IsOpen)
        {
            _saveConflict.Update(_hit, screenWidth, screenHeight);
            return MainMenuAction.None;
        }

        return _platformView switch
        {
            PlatformView.SaveLibrary => UpdateSaveLibrary(screenWidth, screenHeight),
            PlatformView.ImportExport => UpdateImportExport(screenWidth, screenHeight),
            PlatformView.Replays => UpdateReplays(screenWidth, screenHeight),
            PlatformView.CloudSaves => UpdateCloudSaves(screenWidth, screenHeight),
            _ => MainMenuAction.None
        };
    }

    /// <summary>
    /// Handles the save library panel: back first, then slot creation, then up to eight search
    /// results as clickable cards; an early return means at most one of these acts per frame.
    /// </summary>
    private MainMenuAction UpdateSaveLibrary(int screenWidth, int screenHeight)
    {
        var panel = CenterPanel(screenWidth, screenHeight, UiScale.S(520), UiScale.S(420));
        // Back is tested before any other control, so a click on it leaves the panel without
        // evaluating the other buttons this frame.
        var back = new Rectangle(panel.X + UiScale.S(16), panel.Bottom - UiScale.S(44), UiScale.S(100), UiScale.S(32));
        if (_hit.Click(back))
        {
            _platformView = PlatformView.None;
            return MainMenuAction.Back;
        }

        var createBtn = new Rectangle(panel.Right - UiScale.S(116), panel.Y + UiScale.S(12), UiScale.S(100), UiScale.S(32));
        if (_hit.Click(createBtn) && _gameRoot is not null)
        {
            // The new slot's name uses the cached slot count plus one, so with 3 cached slots it
            // is numbered 4; the refresh afterwards keeps that count current for the next click.
            SaveLibrary.CreateSlot(_gameRoot, $"存档 {_librarySlots.Count + 1}");
            RefreshPlatformData(_gameRoot);
            ShowToast("已创建命名存档槽。");
        }

        var y = panel.Y + UiScale.S(56);
        // Search is run again each frame with the same arguments as in DrawSaveLibraryPanel, and
        // both start at the same y with a 40-unit step, so each card's hit area matches its drawn
        // line.
        foreach (var (meta, info) in SaveLibrary.Search(_gameRoot ?? "", _librarySearch).Take(8))
        {
            var card = new Rectangle(panel.X + UiScale.S(16), y, panel.Width - UiScale.S(32), UiScale.S(36));
            // Only slots whose file exists can be loaded; clicking an empty slot's card does
            // nothing.
            if (info.Exists && _hit.Click(card))
            {
                // PendingLoadPath is set before returning LoadSlot, so the caller handling that
                // action can read which file to load.
                PendingLoadPath = info.Path;
                _platformView = PlatformView.None;
                return MainMenuAction.LoadSlot;
            }
            y += UiScale.S(40);
        }

        return MainMenuAction.None;
    }

    /// <summary>
    /// Handles the import and export panel; import and export are both tested in the same frame,
    /// and neither ends the method early.
    /// </summary>
    private MainMenuAction UpdateImportExport(int screenWidth, int screenHeight)
    {
        var panel = CenterPanel(screenWidth, screenHeight, UiScale.S(480), UiScale.S(280));
        var back = new Rectangle(panel.X + UiScale.S(16), panel.Bottom - UiScale.S(44), UiScale.S(100), UiScale.S(32));
        if (_hit.Click(back))
        {
            _platformView = PlatformView.None;
            return MainMenuAction.Back;
        }

        var importBtn = new Rectangle(panel.X + UiScale.S(20), panel.Y + UiScale.S(96), panel.Width - UiScale.S(40), UiScale.S(40));
        var exportBtn = new Rectangle(panel.X + UiScale.S(20), panel.Y + UiScale.S(148), panel.Width - UiScale.S(40), UiScale.S(40));

        if (_hit.Click(importBtn) && _gameRoot is not null)
        {
            // A non-null result from the import is treated as success and refreshes both the
            // platform lists and the regular slots; the toast shows the helper's message whether
            // or not the import succeeded, with a generic failure text when that message is null.
            if (SaveImportExportHelper.TryImportLatestPackage(_gameRoot, out var msg) is not null)
            {
                RefreshPlatformData(_gameRoot);
                RefreshSlots(_gameRoot);
            }
            ShowToast(msg ?? "导入失败。");
        }

        if (_hit.Click(exportBtn) && _gameRoot is not null)
        {
            // Export needs an existing continue slot; without one the click is ignored with no
            // toast, and the draw path passes this same condition to the export button.
            if (_continueSlot?.Exists == true)
            {
                var exported = SaveImportExportHelper.ExportLatestSave(_gameRoot, _continueSlot.Path, null);
                // On success the toast shows the value ExportLatestSave returned; a null return
                // counts as failure.
                ShowToast(exported is not null ? $"已导出至 {exported}" : "导出失败。");
            }
        }

        return MainMenuAction.None;
    }

    /// <summary>
    /// Handles the replay panel: back clears the loaded replay, a card click loads that replay and
    /// rewinds to its first frame, and prev/next step through the frames of the loaded one.
    /// </summary>
    private MainMenuAction UpdateReplays(int screenWidth, int screenHeight)
    {
        var panel = CenterPanel(screenWidth, screenHeight, UiScale.S(520), UiScale.S(420));
        var back = new Rectangle(panel.X + UiScale.S(16), panel.Bottom - UiScale.S(44), UiScale.S(100), UiScale.S(32));
        if (_hit.Click(back))
        {
            _platformView = PlatformView.None;
            // Clearing _activeReplay on exit means reopening the panel starts with no replay
            // selected and no frame controls.
            _activeReplay = null;
            return MainMenuAction.Back;
        }

        var y = panel.Y + UiScale.S(48);
        foreach (var meta in _replayMetas.Take(8))
        {
            var card = new Rectangle(panel.X + UiScale.S(16), y, panel.Width - UiScale.S(32), UiScale.S(34));
            if (_hit.Click(card) && _gameRoot is not null)
            {
                _activeReplay = ReplayRingBuffer.LoadReplay(_gameRoot, meta.Id);
                // The index is reset because the new replay may have fewer frames than the
                // previous one.
                _replayFrameIndex = 0;
            }
            y += UiScale.S(38);
        }

        if (_activeReplay is not null)
        {
            var prev = new Rectangle(panel.X + UiScale.S(16), panel.Bottom - UiScale.S(80), UiScale.S(80), UiScale.S(28));
            var next = new Rectangle(panel.X + UiScale.S(104), panel.Bottom - UiScale.S(80), UiScale.S(80), UiScale.S(28));
            // Frames are counted as BeforeFrames followed by AfterFrames, the same order
            // DrawReplaysPanel concatenates them in, so the index addresses one combined sequence.
            var total = _activeReplay.BeforeFrames.Count + _activeReplay.AfterFrames.Count;
            if (_hit.Click(prev)) _replayFrameIndex = Math.Max(0, _replayFrameIndex - 1);
            // Clamps the index to the last frame: with 3 before and 2 after frames, total is 5 and
            // the index stops at 4; with no frames, Math.Max keeps the upper bound at 0 rather
            // than -1.
            if (_hit.Click(next)) _replayFrameIndex = Math.Min(Math.Max(0, total - 1), _replayFrameIndex + 1);
        }

        return MainMenuAction.None;
    }

    /// <summary>
    /// Draws the overlay in the same precedence as UpdatePlatformOverlay: the conflict dialog alone
    /// if open, nothing if no view is active, otherwise a dim layer and then the view's panel.
    /// </summary>
    private void DrawPlatformOverlay(SpriteBatch sb, FontSet fonts, int screenWidth, int screenHeight)
    {
        if (_saveConflict.IsOpen)
        {
            _saveConflict.Draw(sb, fonts, screenWidth, screenHeight, _ui, _hit);
            return;
        }

        if (_platformView == PlatformView.None)
            return;

        // Covers the whole screen with black at alpha 140 of 255, darkening the menu behind the
        // panel without hiding it.
        _ui.Fill(sb, new Rectangle(0, 0, screenWidth, screenHeight), new Color(0, 0, 0, 140));

        switch (_platformView)
        {
            case PlatformView.SaveLibrary:
                DrawSaveLibraryPanel(sb, fonts, screenWidth, screenHeight);
                break;
            case PlatformView.ImportExport:
                DrawImportExportPanel(sb, fonts, screenWidth, screenHeight);
                break;
            case PlatformView.Replays:
                DrawReplaysPanel(sb, fonts, screenWidth, screenHeight);
                break;
            case PlatformView.CloudSaves:
                DrawCloudSavesPanel(sb, fonts, screenWidth, screenHeight);
                break;
        }
    }

    /// <summary>
    /// Handles the cloud save panel; when no account is logged in only the back button reacts, and
    /// it returns None instead of Back.
    /// </summary>
    private MainMenuAction UpdateCloudSaves(int screenWidth, int screenHeight)
    {
        if (Account?.IsLoggedIn != true)
        {
            var panel = CenterPanel(screenWidth, screenHeight, UiScale.S(420), UiScale.S(200));
            var back = new Rectangle(panel.X + UiScale.S(16), panel.Bottom - UiScale.S(44), UiScale.S(100), UiScale.S(32));
            if (_hit.Click(back))
                _platformView = PlatformView.None;
            return MainMenuAction.None;
        }

        var cloud = CenterPanel(screenWidth, screenHeight, UiScale.S(560), UiScale.S(440));
        var cloudBack = new Rectangle(cloud.X + UiScale.S(16), cloud.Bottom - UiScale.S(44), UiScale.S(100), UiScale.S(32));
        if (_hit.Click(cloudBack))
        {
            _platformView = PlatformView.None;
            return MainMenuAction.Back;
        }

        var y = cloud.Y + UiScale.S(56);
        // Rows use the same start y, 52-unit step and display count as DrawCloudSavesPanel;
        // clicking a row only selects its SlotIndex and transfers nothing.
        foreach (var meta in _cloudSlots.Take(CloudSlotDisplayCount()))
        {
            var row = new Rectangle(cloud.X + UiScale.S(16), y, cloud.Width - UiScale.S(32), UiScale.S(48));
            if (_hit.Click(row))
                _selectedCloudSlot = meta.SlotIndex;
            y += UiScale.S(52);
        }

        var uploadBtn = new Rectangle(cloud.X + UiScale.S(16), cloud.Bottom - UiScale.S(96), UiScale.S(120), UiScale.S(32));
        var downloadBtn = new Rectangle(cloud.X + UiScale.S(144), cloud.Bottom - UiScale.S(96), UiScale.S(120), UiScale.S(32));
        var activeBtn = new Rectangle(cloud.X + UiScale.S(272), cloud.Bottom - UiScale.S(96), UiScale.S(120), UiScale.S(32));

        if (_hit.Click(uploadBtn) && _gameRoot is not null)
        {
            // Upload, download and the set-active button each first store the selected slot as the
            // active cloud slot, so it changes even when the transfer that follows fails.
            ActiveCloudSlotStore.SetActiveSlotIndex(_gameRoot, _selectedCloudSlot);
            var localPath = SavePaths.Manual(_gameRoot);
            // Uploading needs the local manual save file; if it is missing the provider is never
            // called.
            if (!File.Exists(localPath))
            {
                ShowToast("本地无存档可上传。");
            }
            else if (CloudSaveProviderRegistry.Current?.TryUpload(_selectedCloudSlot.ToString(), localPath) == true)
            {
                RefreshCloudSlots();
                ShowToast($"已上传至云槽 {_selectedCloudSlot + 1}。");
            }
            else
            {
                // A detailed error text is only available when the current provider is a
                // RemoteCloudSaveProvider with a non-blank LastUploadError; otherwise a generic
                // failure message is shown.
                var err = (CloudSaveProviderRegistry.Current as FendeZa.Platform.Account.RemoteCloudSaveProvider)?.LastUploadError;
                ShowToast(string.IsNullOrWhiteSpace(err) ? "上传失败。" : err);
            }
        }

        if (_hit.Click(downloadBtn) && _gameRoot is not null)
        {
            ActiveCloudSlotStore.SetActiveSlotIndex(_gameRoot, _selectedCloudSlot);
            var localPath = SavePaths.Manual(_gameRoot);
            // A successful download writes to the manual save path, so local slots are refreshed
            // along with the cloud list.
            if (CloudSaveProviderRegistry.Current?.TryDownload(_selectedCloudSlot.ToString(), localPath) == true)
            {
                RefreshSlots(_gameRoot);
                RefreshCloudSlots();
                ShowToast($"已从云槽 {_selectedCloudSlot + 1} 下载。");
            }
            else
            {
                ShowToast("下载失败或槽位为空。");
            }
        }

        if (_hit.Click(activeBtn) && _gameRoot is not null)
        {
            ActiveCloudSlotStore.SetActiveSlotIndex(_gameRoot, _selectedCloudSlot);
            // Slot indices are zero-based in code and shown one-based, so index 0 is displayed as
            // 1.
            ShowToast($"活动云槽：{_selectedCloudSlot + 1}");
        }

        // Runs after this method's own buttons, passing the panel rectangle so the extended
        // actions can lay out against the same bounds.
        UpdateCloudExtendedActions(cloud);
        return MainMenuAction.None;
    }

    /// <summary>
    /// Draws the cloud panel; the logged-out branch draws only a title, a login prompt and back,
    /// while the logged-in branch shows quota, slot rows and action buttons.
    /// </summary>
    private void DrawCloudSavesPanel(SpriteBatch sb, FontSet fonts, int screenWidth, int screenHeight)
    {
        var panel = CenterPanel(screenWidth, screenHeight, UiScale.S(560), UiScale.S(440));
        _ui.DrawPanel(sb, panel);
        // Falls back to smaller fonts when larger ones are null; each text call is
        // null-conditional, so a missing font skips text but the panel and buttons still draw.
        var header = fonts.Primary ?? fonts.Small;
        var body = fonts.Small ?? fonts.Tiny;
        if (Account?.IsLoggedIn != true)
        {
            header?.DrawText(sb, "云存档", new Vector2(panel.X + UiScale.S(16), panel.Y + UiScale.S(12)), UiTheme.TextPrimary);
            body?.DrawText(sb, "请先登录基金会账号", new Vector2(panel.X + UiScale.S(20), panel.Y + UiScale.S(56)), UiTheme.TextSecondary);
            _ui.DrawButton(sb, fonts, new Rectangle(panel.X + UiScale.S(16), panel.Bottom - UiScale.S(44), UiScale.S(100), UiScale.S(32)), "返回", false, false);
            return;
        }

        header?.DrawText(sb, $"云存档（{_cloudQuota.TierName} · {_cloudQuota.SlotsUsed}/{_cloudQuota.MaxSlots} 槽）", new Vector2(panel.X + UiScale.S(16), panel.Y + UiScale.S(12)), UiTheme.TextPrimary);
        // Bytes are shown in MB with at most one decimal: 5242880 shows as 5 and 1572864 as 1.5.
        body?.DrawText(sb, $"版本上限 {_cloudQuota.MaxVersions} · 单档 {_cloudQuota.MaxBytesPerSave / 1024.0 / 1024.0:0.#} MB", new Vector2(panel.X + UiScale.S(16), panel.Y + UiScale.S(34)), UiTheme.TextMuted);

        var y = panel.Y + UiScale.S(56);
        foreach (var meta in _cloudSlots.Take(CloudSlotDisplayCount()))
        {
            var row = new Rectangle(panel.X + UiScale.S(16), y, panel.Width - UiScale.S(32), UiScale.S(48));
            var selected = meta.SlotIndex == _selectedCloudSlot;
            // Empty slots show only their number; occupied slots add day, audit rating and SCP
            // count, then read-only and client platform tags are appended when present.
            var label = meta.Occupied
                ? $"槽 {meta.SlotIndex + 1} · 第 {meta.GameDay} 日 · 审计 {meta.AuditRating} · SCP {meta.ScpCount}"
                : $"槽 {meta.SlotIndex + 1} · 空";
            if (meta.ReadOnly) label += " · 只读";
            if (meta.Occupied && !string.IsNullOrWhiteSpace(meta.ClientPlatform))
                label += $" · {meta.ClientPlatform}";
            // The selected slot gets an arrow prefix and accent color, while others get two spaces
            // so labels stay aligned.
            body?.DrawText(sb, (selected ? "▶ " : "  ") + label, new Vector2(panel.X + UiScale.S(20), y), selected ? UiTheme.TextAccent : UiTheme.TextSecondary);
            y += UiScale.S(52);
        }

        _ui.DrawButton(sb, fonts, new Rectangle(panel.X + UiScale.S(16), panel.Bottom - UiScale.S(96), UiScale.S(120), UiScale.S(32)), "上传", false, false);
        _ui.DrawButton(sb, fonts, new Rectangle(panel.X + UiScale.S(144), panel.Bottom - UiScale.S(96), UiScale.S(120), UiScale.S(32)), "下载", false, false);
        _ui.DrawButton(sb, fonts, new Rectangle(panel.X + UiScale.S(272), panel.Bottom - UiScale.S(96), UiScale.S(120), UiScale.S(32)), "设为活动", false, false);
        _ui.DrawButton(sb, fonts, new Rectangle(panel.X + UiScale.S(400), panel.Bottom - UiScale.S(96), UiScale.S(120), UiScale.S(32)), "版本历史", false, false);
        _ui.DrawButton(sb, fonts, new Rectangle(panel.X + UiScale.S(400), panel.Bottom - UiScale.S(132), UiScale.S(120), UiScale.S(32)), "分享码", false, false);
        DrawCloudExtendedPanel(sb, fonts, panel);
        _ui.DrawButton(sb, fonts, new Rectangle(panel.X + UiScale.S(16), panel.Bottom - UiScale.S(44), UiScale.S(100), UiScale.S(32)), "返回", false, false);
    }

    /// <summary>
    /// Draws the save library with the same Search call, eight-row limit and 40-unit spacing that
    /// UpdateSaveLibrary uses for its cards.
    /// </summary>
    private void DrawSaveLibraryPanel(SpriteBatch sb, FontSet fonts, int screenWidth, int screenHeight)
    {
        var panel = CenterPanel(screenWidth, screenHeight, UiScale.S(520), UiScale.S(420));
        _ui.DrawPanel(sb, panel);
        var header = fonts.Primary ?? fonts.Small;
        var body = fonts.Small ?? fonts.Tiny;
        header?.DrawText(sb, "存档库", new Vector2(panel.X + UiScale.S(16), panel.Y + UiScale.S(12)), UiTheme.TextPrimary);
        _ui.DrawButton(sb, fonts, new Rectangle(panel.Right - UiScale.S(116), panel.Y + UiScale.S(12), UiScale.S(100), UiScale.S(32)), "新建存档槽", false, false);
        var y = panel.Y + UiScale.S(56);
        foreach (var (meta, info) in SaveLibrary.Search(_gameRoot ?? "", _librarySearch).Take(8))
        {
            // Slots without tags show a placeholder instead of an empty tag list.
            var tags = meta.Tags.Count > 0 ? string.Join(", ", meta.Tags) : "无标签";
            var line = info.Exists
                ? $"{meta.DisplayName} · 第 {info.GameDay} 日 · {tags}"
                : $"{meta.DisplayName} · 空槽";
            body?.DrawText(sb, line, new Vector2(panel.X + UiScale.S(20), y), UiTheme.TextSecondary);
            y += UiScale.S(40);
        }

        var back = new Rectangle(panel.X + UiScale.S(16), panel.Bottom - UiScale.S(44), UiScale.S(100), UiScale.S(32));
        // Only this back button is given _hit.Hover for its hover state; the other buttons in
        // these panels always pass false.
        _ui.DrawButton(sb, fonts, back, "返回", _hit.Hover(back), false);
    }

    /// <summary>
    /// Draws static instructions and the import, export and back buttons at the rectangles
    /// UpdateImportExport tests.
    /// </summary>
    private void DrawImportExportPanel(SpriteBatch sb, FontSet fonts, int screenWidth, int screenHeight)
    {
        var panel = CenterPanel(screenWidth, screenHeight, UiScale.S(480), UiScale.S(280));
        _ui.DrawPanel(sb, panel);
        var header = fonts.Primary ?? fonts.Small;
        header?.DrawText(sb, "跨平台存档迁移 (.sdsave)", new Vector2(panel.X + UiScale.S(16), panel.Y + UiScale.S(12)), UiTheme.TextPrimary);
        var body = fonts.Small ?? fonts.Tiny;
        body?.DrawText(sb, "导入：将 .sdsave 放入游戏目录 Import/ 后点下方按钮", new Vector2(panel.X + UiScale.S(20), panel.Y + UiScale.S(44)), UiTheme.TextMuted);
        body?.DrawText(sb, "导出：写入游戏目录 Export/", new Vector2(panel.X + UiScale.S(20), panel.Y + UiScale.S(62)), UiTheme.TextMuted);
        _ui.DrawButton(sb, fonts, new Rectangle(panel.X + UiScale.S(20), panel.Y + UiScale.S(96), panel.Width - UiScale.S(40), UiScale.S(40)), "从 Import/ 导入", false, false);
        _ui.DrawButton(sb, fonts, new Rectangle(panel.X + UiScale.S(20), panel.Y + UiScale.S(148), panel.Width - UiScale.S(40), UiScale.S(40)), "导出到 Export/", false, false, _continueSlot?.Exists == true);
        _ui.DrawButton(sb, fonts, new Rectangle(panel.X + UiScale.S(16), panel.Bottom - UiScale.S(44), UiScale.S(100), UiScale.S(32)), "返回", false, false);
    }

    /// <summary>
    /// Draws up to eight replay entries with their recording time converted to local time, and,
    /// once a replay is loaded, a frame summary and the prev/next buttons.
    /// </summary>
    private void DrawReplaysPanel(SpriteBatch sb, FontSet fonts, int screenWidth, int screenHeight)
    {
        var panel = CenterPanel(screenWidth, screenHeight, UiScale.S(520), UiScale.S(420));
        _ui.DrawPanel(sb, panel);
        var header = fonts.Primary ?? fonts.Small;
        var body = fonts.Small ?? fonts.Tiny;
        header?.DrawText(sb, "突破回放", new Vector2(panel.X + UiScale.S(16), panel.Y + UiScale.S(12)), UiTheme.TextPrimary);
        var y = panel.Y + UiScale.S(48);
        foreach (var meta in _replayMetas.Take(8))
        {
            body?.DrawText(sb, $"第 {meta.GameDay} 日 · {meta.ScpId} · {meta.RecordedAtUtc.ToLocalTime():MM-dd HH:mm}", new Vector2(panel.X + UiScale.S(20), y), UiTheme.TextSecondary);
            y += UiScale.S(38);
        }

        if (_activeReplay is not null)
        {
            var frames = _activeReplay.BeforeFrames.Concat(_activeReplay.AfterFrames).ToList();
            // ElementAtOrDefault yields null for an index outside the list, such as an empty
            // replay, so the summary line is skipped instead of throwing.
            var frame = frames.ElementAtOrDefault(_replayFrameIndex);
            if (frame is not null && body is not null)
            {
                // The frame number is shown one-based against the combined before and after frame
                // count.
                body.DrawText(sb, $"帧 {_replayFrameIndex + 1}/{frames.Count} · 第 {frame.GameDay} 日 · 房间 {frame.Rooms.Count} · 失控 {frame.LooseEntities.Count}", new Vector2(panel.X + UiScale.S(20), panel.Bottom - UiScale.S(104)), UiTheme.TextAccent);
            }
            _ui.DrawButton(sb, fonts, new Rectangle(panel.X + UiScale.S(16), panel.Bottom - UiScale.S(80), UiScale.S(80), UiScale.S(28)), "上一帧", false, false);
            _ui.DrawButton(sb, fonts, new Rectangle(panel.X + UiScale.S(104), panel.Bottom - UiScale.S(80), UiScale.S(80), UiScale.S(28)), "下一帧", false, false);
        }
        _ui.DrawButton(sb, fonts, new Rectangle(panel.X + UiScale.S(16), panel.Bottom - UiScale.S(44), UiScale.S(100), UiScale.S(32)), "返回", false, false);
    }

    /// <summary>
    /// Centers a w by h panel with integer division: a 1280-wide screen and 520-wide panel give X =
    /// 380; if the panel is larger than the screen, X and Y go negative.
    /// </summary>
    private static Rectangle CenterPanel(int screenWidth, int screenHeight, int w, int h)
        => new Rectangle((screenWidth - w) / 2, (screenHeight - h) / 2, w, h);
}
