/*
 * Builds the account-related sub-panels of the main menu (device sessions, save share codes, cloud
 * save version history) and holds the menu's per-frame input dispatch and the settings view.
 * Update runs once per frame: it resets per-frame state, starts the hit tester, ticks the toast
 * timer, then sends input to the first open layer, checked in the order changelog, timeline, save
 * conflict, account overlay, platform overlay, then the current view. Every Update* method
 * rebuilds its button rectangles with the same scaled offsets that the matching Draw* method uses,
 * so a click lands on what is drawn. Account actions run as un-awaited tasks and report back
 * through ShowToast.
 */
using System.Collections.Generic;
using FontStashSharp;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FendeZa.Core.Save;
using FendeZa.Platform;
using FendeZa.Platform.Account;
using FendeZa.Platform.Multiplayer;
using FendeZa.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;


namespace FendeZa.UI
{
    public sealed partial class MainMenuScreen
    {
        /// <summary>
        /// When logged in, builds a remote cloud save provider and registers it, replacing the
        /// previous one. When logged out, registers null instead. Call this again whenever login
        /// state or the encryption setting changes.
        /// </summary>
        private void RefreshCloudProviderWithSettings()
        {
            // With no game root or no account, the registry is left untouched, so an earlier
            // provider stays registered.
            if (_gameRoot is null || Account is null) return;
            if (Account.IsLoggedIn)
            {
                var provider = new FendeZa.Platform.Account.RemoteCloudSaveProvider(
                    Account, _gameRoot, _gameSettings?.CloudEncryptionEnabled ?? true);
                FendeZa.Core.Platform.CloudSaveProviderRegistry.Register(provider);
                provider.ScheduleBackgroundRefresh(pushPendingFirst: true);
                // The profile refresh is not awaited, so this method returns before it finishes.
                _ = Account.RefreshProfileAsync();
            }
            else
                FendeZa.Core.Platform.CloudSaveProviderRegistry.Register(null!);
        }

        /// <summary>
        /// Picks the sessions or share-code handler. Any other extended view gets no input here and
        /// yields None.
        /// </summary>
        private MainMenuAction UpdateAccountExtendedOverlay(Rectangle panel)
        {
            if (_accountExtendedView == AccountViewExtended.Sessions)
                return UpdateSessionsPanel(panel);
            if (_accountExtendedView == AccountViewExtended.ShareCodeResult)
                return UpdateShareCodePanel(panel);
            return MainMenuAction.None;
        }

        /// <summary>
        /// Hit areas are recomputed from the panel each frame and must match the layout in
        /// DrawAccountExtendedOverlay.
        /// </summary>
        private MainMenuAction UpdateSessionsPanel(Rectangle panel)
        {
            var backBtn = new Rectangle(panel.X + UiScale.S(16), panel.Bottom - UiScale.S(44), UiScale.S(100), UiScale.S(32));
            if (_hit.Click(backBtn))
            {
                _accountExtendedView = AccountViewExtended.None;
                // Back returns to the main account panel, not to the closed state.
                _accountView = AccountView.Panel;
                return MainMenuAction.None;
            }

            // This rectangle is the same one drawn as the revoke-others button, 96 scaled pixels
            // above the panel bottom.
            var revokeOthersBtn = new Rectangle(panel.X + UiScale.S(20), panel.Bottom - UiScale.S(96), panel.Width - UiScale.S(40), UiScale.S(36));
            if (_hit.Click(revokeOthersBtn) && Account is not null)
                _ = RevokeOtherSessionsAsync();

            // Rows start 56 scaled pixels below the panel top and step by 36, for at most six
            // sessions. The current session's row is not clickable but still advances sy, so later
            // rows stay aligned with the drawn list. For example, the third session sits at
            // panel.Y + S(56) + 2*S(36).
            var sy = panel.Y + UiScale.S(56);
            foreach (var s in _remoteSessions.Take(6))
            {
                if (s.IsCurrent)
                {
                    sy += UiScale.S(36);
                    continue;
                }
                var row = new Rectangle(panel.X + UiScale.S(20), sy, panel.Width - UiScale.S(40), UiScale.S(32));
                // Clicking a non-current row starts revoking that session in the background. The
                // list reloads only after the server reports success.
                if (_hit.Click(row) && Account is not null)
                    _ = RevokeSessionAsync(s.Id);
                sy += UiScale.S(36);
            }
            return MainMenuAction.None;
        }

        /// <summary>
        /// Handles the share-code result view. The Back and post buttons are stacked at different
        /// heights, so one click hits at most one of them.
        /// </summary>
        private MainMenuAction UpdateShareCodePanel(Rectangle panel)
        {
            var backBtn = new Rectangle(panel.X + UiScale.S(16), panel.Bottom - UiScale.S(44), UiScale.S(100), UiScale.S(32));
            if (_hit.Click(backBtn))
            {
                _accountExtendedView = AccountViewExtended.None;
                // Back reopens the cloud saves overlay, which UpdateCloudExtendedActions closed
                // when it showed this view.
                _platformView = PlatformView.CloudSaves;
            }

            var postBtn = new Rectangle(panel.X + UiScale.S(20), panel.Bottom - UiScale.S(96), panel.Width - UiScale.S(40), UiScale.S(36));
            // Posting needs a logged-in account object and a non-blank share code from the last
            // successful generation.
            if (_hit.Click(postBtn) && Account is not null && !string.IsNullOrWhiteSpace(_lastShareCode))
            {
                // The share code is percent-encoded with Uri.EscapeDataString before it is added
                // to the query string of the forum page URL.
                var url = Account.Config.SiteBaseUrl + "/community/new?category=save_share&shareCode=" + Uri.EscapeDataString(_lastShareCode);
                Account.OpenUrl(url);
                ShowToast("已在浏览器打开论坛发帖页。");
            }
            return MainMenuAction.None;
        }

        /// <summary>
        /// Revokes one session. On success it reloads the list so the revoked row disappears. On
        /// failure it shows the service's message, or a generic fallback when that message is null.
        /// </summary>
        private async Task RevokeSessionAsync(string sessionId)
        {
            if (Account is null) return;
            var svc = new SessionManagementService(Account);
            var (ok, msg) = await svc.RevokeSessionAsync(sessionId);
            ShowToast(ok ? "已注销该设备。" : msg ?? "操作失败");
            if (ok) await LoadSessionsAsync();
        }

        /// <summary>
        /// Same flow as RevokeSessionAsync, but the toast also reports how many other sessions the
        /// service revoked.
        /// </summary>
        private async Task RevokeOtherSessionsAsync()
        {
            if (Account is null) return;
            var svc = new SessionManagementService(Account);
            var (ok, count, msg) = await svc.RevokeOtherSessionsAsync();
            ShowToast(ok ? $"已注销 {count} 个其他设备。" : msg ?? "操作失败");
            if (ok) await LoadSessionsAsync();
        }

        /// <summary>
        /// On failure the previous _remoteSessions list is kept and an error toast is shown.
        /// </summary>
        private async Task LoadSessionsAsync()
        {
            if (Account is null) return;
            var (ok, sessions, _, err) = await new SessionManagementService(Account).ListSessionsAsync();
            if (!ok) { ShowToast(err ?? "加载失败"); return; }
            // A null result becomes an empty list, so the Take loops in update and draw never see
            // null.
            _remoteSessions = sessions ?? new List<FendeZa.Platform.Account.SessionManagementService.RemoteSession>();
        }

        /// <summary>
        /// Links Steam to the signed-in account. The stats sync is attempted whether or not linking
        /// succeeded.
        /// </summary>
        private async Task LinkSteamAsync()
        {
            if (Account is null) return;
            var linker = new FendeZa.Platform.Steam.SteamAccountLinker(Account);
            var (ok, steamId, err) = await linker.LinkAsync();
            ShowToast(ok ? "Steam 已关联：" + steamId : err ?? "关联失败");
            _statsSync?.TrySyncNow();
        }

        /// <summary>
        /// On a successful Steam login the cloud provider is re-registered so it matches the new
        /// session. On failure nothing else changes.
        /// </summary>
        private async Task SteamLoginAsync()
        {
            if (Account is null) return;
            var linker = new FendeZa.Platform.Steam.SteamAccountLinker(Account);
            var (ok, msg) = await linker.LoginAsync();
            if (!ok) { ShowToast(msg ?? "Steam 登录失败"); return; }
            RefreshCloudProviderWithSettings();
            ShowToast("Steam 登录：" + Account.CurrentSession?.DisplayName);
        }

        /// <summary>
        /// Draws the sessions or share-code views. Every rectangle and row step here mirrors
        /// UpdateSessionsPanel and UpdateShareCodePanel.
        /// </summary>
        private void DrawAccountExtendedOverlay(SpriteBatch sb, FontSet fonts, Rectangle panel)
        {
            if (_accountExtendedView == AccountViewExtended.Sessions)
            {
                var head = fonts.Primary ?? fonts.Small;
                var body = fonts.Small ?? fonts.Tiny;
                head?.DrawText(sb, "活跃设备", new Vector2(panel.X + UiScale.S(20), panel.Y + UiScale.S(16)), UiTheme.TextPrimary);
                var sy = panel.Y + UiScale.S(56);
                foreach (var s in _remoteSessions.Take(6))
                {
                    // The current session gets a leading marker and the accent colour. Other
                    // sessions show the device label and IP address, and a missing label falls
                    // back to a placeholder.
                    var tag = s.IsCurrent ? "▶ " + (s.DeviceLabel ?? "未知设备") + "（当前）" : (s.DeviceLabel ?? "未知设备") + " · " + s.IpAddress;
                    body?.DrawText(sb, tag, new Vector2(panel.X + UiScale.S(20), sy),
                        s.IsCurrent ? UiTheme.TextAccent : UiTheme.TextSecondary);
                    sy += UiScale.S(36);
                }
                _ui.DrawButton(sb, fonts, new Rectangle(panel.X + UiScale.S(20), panel.Bottom - UiScale.S(96), panel.Width - UiScale.S(40), UiScale.S(36)), "注销其他设备", false, false);
                _ui.DrawButton(sb, fonts, new Rectangle(panel.X + UiScale.S(16), panel.Bottom - UiScale.S(44), UiScale.S(100), UiScale.S(32)), "返回", false, false);
                return;
            }

            if (_accountExtendedView == AccountViewExtended.ShareCodeResult)
            {
                var head = fonts.Primary ?? fonts.Small;
                var body = fonts.Small ?? fonts.Tiny;
                head?.DrawText(sb, "分享码", new Vector2(panel.X + UiScale.S(20), panel.Y + UiScale.S(16)), UiTheme.TextPrimary);
                // The share code is set before this view opens; UpdateCloudExtendedActions stores
                // an empty string when the code is null.
                body?.DrawText(sb, _lastShareCode!, new Vector2(panel.X + UiScale.S(20), panel.Y + UiScale.S(56)), UiTheme.TextAccent);
                body?.DrawText(sb, "有效期至 " + _lastShareExpires, new Vector2(panel.X + UiScale.S(20), panel.Y + UiScale.S(78)), UiTheme.TextMuted);
                body?.DrawText(sb, "只读元数据，不含存档正文", new Vector2(panel.X + UiScale.S(20), panel.Y + UiScale.S(100)), UiTheme.TextSecondary);
                _ui.DrawButton(sb, fonts, new Rectangle(panel.X + UiScale.S(20), panel.Bottom - UiScale.S(96), panel.Width - UiScale.S(40), UiScale.S(36)), "在论坛公布", false, false);
                _ui.DrawButton(sb, fonts, new Rectangle(panel.X + UiScale.S(16), panel.Bottom - UiScale.S(44), UiScale.S(100), UiScale.S(32)), "返回", false, false);
            }
        }

        /// <summary>
        /// Has two modes. While the version list is open, it handles only Back and the version rows
        /// and then returns. Otherwise it handles the buttons that open the version list and create
        /// a share code.
        /// </summary>
        private MainMenuAction UpdateCloudExtendedActions(Rectangle fullPanel)
        {
            if (_accountExtendedView == AccountViewExtended.CloudVersions)
            {
                var backBtn = new Rectangle(fullPanel.X + UiScale.S(16), fullPanel.Bottom - UiScale.S(44), UiScale.S(100), UiScale.S(32));
                if (_hit.Click(backBtn))
                    _accountExtendedView = AccountViewExtended.None;

                var versions = _cloudVersions;
                var vy = fullPanel.Y + UiScale.S(56);
                // Five rows are used, the same count the draw loop
                // shows.
                foreach (var v in versions.Take(5))
                {
                    var row = new Rectangle(fullPanel.X + UiScale.S(16), vy, fullPanel.Width - UiScale.S(32), UiScale.S(36));
                    // Each row re-reads the provider at click time.
                    if (_hit.Click(row))
                    {
                        var provider = GetRemoteCloud();
                        // A missing provider and a failed restore both lead to the failure toast.
                        // On success the slot list is reloaded and the version view closes.
                        if (provider is not null && provider.TryRestoreVersion(_selectedCloudSlot, v.Id))
                        {
                            RefreshCloudSlots();
                            ShowToast("已恢复至所选版本。");
                            _accountExtendedView = AccountViewExtended.None;
                        }
                        else
                            ShowToast("恢复失败。");
                    }
                    // The row step of 40 scaled pixels matches DrawCloudExtendedPanel, so the rows
                    // line up with the drawn labels.
                    vy += UiScale.S(40);
                }
                return MainMenuAction.None;
            }

            // Both buttons sit 400 scaled pixels in from the panel's left edge. Share is the upper
            // one (132 above the bottom) and versions is the lower one (96 above the bottom).
            var verBtn = new Rectangle(fullPanel.X + UiScale.S(400), fullPanel.Bottom - UiScale.S(96), UiScale.S(120), UiScale.S(32));
            var shareBtn = new Rectangle(fullPanel.X + UiScale.S(400), fullPanel.Bottom - UiScale.S(132), UiScale.S(120), UiScale.S(32));

            if (_hit.Click(verBtn))
            {
                // With no remote provider the list becomes empty, so the version view opens with
                // no rows.
                _cloudVersions = GetRemoteCloud()?.ListVersions(_selectedCloudSlot) ?? new List<FendeZa.Platform.Account.CloudSaveVersionInfo>();
                _accountExtendedView = AccountViewExtended.CloudVersions;
            }
            if (_hit.Click(shareBtn))
            {
                var provider = GetRemoteCloud();
                // A missing provider gives the default tuple, so the generic failure toast is
                // shown.
                var (ok, code, expires, err) = provider?.TryCreateShareCode(_selectedCloudSlot) ?? (false, null, null, null);
                if (!ok)
                    ShowToast(err ?? "生成失败");
                else
                {
                    _lastShareCode = code ?? "";
                    _lastShareExpires = expires ?? "";
                    _accountExtendedView = AccountViewExtended.ShareCodeResult;
                    // The platform overlay is closed so the share-code result is drawn in the
                    // account overlay instead. Back in UpdateShareCodePanel reopens the cloud
                    // saves view.
                    _platformView = PlatformView.None;
                    ShowToast("分享码已生成。");
                }
            }

            return MainMenuAction.None;
        }

        private void DrawCloudExtendedPanel(SpriteBatch sb, FontSet fonts, Rectangle panel)
        {
            // Draws nothing unless the version list is open. Its rows use the same start offset of
            // 56 and step of 40 as the click handling.
            if (_accountExtendedView != AccountViewExtended.CloudVersions) return;
            var font = fonts.Small ?? fonts.Tiny;
            font?.DrawText(sb, "版本历史（点击恢复）", new Vector2(panel.X + UiScale.S(16), panel.Y + UiScale.S(36)), UiTheme.TextSecondary);
            var vy = panel.Y + UiScale.S(56);
            foreach (var v in _cloudVersions.Take(5))
            {
                // Each label shows the save time converted from UTC to local time, the in-game day
                // and the audit rating, plus a marker when the version is encrypted.
                var label = $"{v.SavedAtUtc.ToLocalTime():yyyy-MM-dd HH:mm} · 第{v.GameDay}日 · 审计{v.AuditRating}";
                if (v.IsEncrypted) label += " · 加密";
                font?.DrawText(sb, label, new Vector2(panel.X + UiScale.S(20), vy), UiTheme.TextSecondary);
                vy += UiScale.S(40);
            }
        }

        /// <summary>
        /// Cleared at the start of every Update and set only when a load-slot row is clicked, so
        /// callers should read it in the same frame that LoadSlot is returned.
        /// </summary>
        public string? PendingLoadPath { get; private set; }
        public bool Scp001CampaignEnabled { get; set; }
        public bool IsOnSubView => _view != View.Main;
        public bool IsChangelogOpen => _changelog.IsOpen;
        public bool IsTimelineOpen => _timeline.IsOpen;
        /// <summary>
        /// True while any modal layer is up: the changelog, the timeline, the platform overlay or
        /// the account overlay.
        /// </summary>
        public bool IsOverlayOpen => _changelog.IsOpen || _timeline.IsOpen || IsPlatformOverlayOpen || IsAccountOverlayOpen;

        /// <summary>
        /// Creates the _ui renderer used by every draw method here, so it must run before the first
        /// draw.
        /// </summary>
        public void Initialize(Texture2D pixel)
        {
            _ui = new UiRenderer(pixel);
            _changelog.Initialize(pixel);
            _timeline.Initialize(pixel);
        }

        /// <summary>
        /// Closes one overlay per call, the changelog before the timeline. Returns false when
        /// neither is open; platform and account overlays are not closed here.
        /// </summary>
        public bool TryCloseOverlay()
        {
            if (_changelog.IsOpen)
            {
                _changelog.Close();
                return true;
            }
            if (_timeline.IsOpen)
            {
                _timeline.Close();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Until this runs, UpdateSettings returns None without acting and ApplyAndSaveSettings
        /// does nothing.
        /// </summary>
        public void ConfigureSettings(string gameRoot, GameSettings settings, Action applySettings)
        {
            _gameRoot = gameRoot;
            _gameSettings = settings;
            _applySettings = applySettings;
        }

        /// <summary>
        /// Reloads the save slot list and the best continue slot from disk, then refreshes the
        /// platform-side data for the same root.
        /// </summary>
        public void RefreshSlots(string gameRoot)
        {
            _slots = SaveManager.ListSlots(gameRoot).ToList();
            _continueSlot = SaveManager.FindBestContinueSlot(gameRoot);
            RefreshPlatformData(gameRoot);
        }


        public void GoBack()
        {
            if (_view != View.Main)
                _view = View.Main;
        }

        /// <summary>
        /// Each typed character goes to both the account and multiplayer handlers, which decide for
        /// themselves whether they are active.
        /// </summary>
        public void HandleTextInput(char character)
        {
            HandleAccountTextInput(character);
            HandleMultiplayerTextInput(character);
        }

        public MainMenuAction Update(
            Microsoft.Xna.Framework.GameTime gameTime,
            Microsoft.Xna.Framework.Input.KeyboardState kb,
            Microsoft.Xna.Framework.Input.KeyboardState prevKb,
            Microsoft.Xna.Framework.Input.MouseState mouse,
            Microsoft.Xna.Framework.Input.MouseState prevMouse,
            int screenWidth,
            int screenHeight)
        {
            // Reset each frame so a load request is never reported twice.
            PendingLoadPath = null;
            // Must run before any Click or Hover query this frame.
            _hit.BeginFrame(mouse, prevMouse);
            _cursorTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;
            // The toast is cleared once its countdown reaches zero or below.
            if (_toastTimer > 0f)
            {
                _toastTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (_toastTimer <= 0f) _toast = null;
            }

            // Each open layer takes all input and returns early, so views below it get no clicks
            // that frame.
            if (_changelog.IsOpen)
            {
                _changelog.Update(_hit, kb, prevKb, mouse, prevMouse, screenWidth, screenHeight);
                return MainMenuAction.None;
            }

            if (_timeline.IsOpen)
            {
                _timeline.Update(_hit, kb, prevKb, mouse, prevMouse, screenWidth, screenHeight);
                return MainMenuAction.None;
            }

            if (_saveConflict.IsOpen)
            {
                _saveConflict.Update(_hit, screenWidth, screenHeight);
                return MainMenuAction.None;
            }

            if (_accountView != AccountView.None)
                return UpdateAccountOverlay(screenWidth, screenHeight);

            if (_platformView != PlatformView.None)
                return UpdatePlatformOverlay(screenWidth, screenHeight);

            return _view switch
            {
                View.Main => UpdateMain(screenWidth, screenHeight),
                View.NewGameOptions => UpdateNewGameOptions(screenWidth, screenHeight),
                View.LoadSlots => UpdateLoad(screenWidth, screenHeight),
                View.Settings => UpdateSettings(screenWidth, screenHeight),
                View.Multiplayer => UpdateMultiplayer(screenWidth, screenHeight, kb, prevKb),
                _ => MainMenuAction.None,
            };
        }

        /// <summary>
        /// Handles the main buttons. The campaign toggle does not return, so later buttons are
        /// still tested in the same frame. Every other button returns as soon as it is clicked.
        /// </summary>
        private MainMenuAction UpdateMain(int screenWidth, int screenHeight)
        {
            var layout = ComputeMainLayout(screenWidth, screenHeight);

            if (_hit.Click(layout.Campaign))
                Scp001CampaignEnabled = !Scp001CampaignEnabled;

            if (_hit.Click(layout.SinglePlayer))
            {
                ResetNewGameOptions();
                _view = View.NewGameOptions;
                return MainMenuAction.None;
            }

            if (_hit.Click(layout.DailyChallenge))
                return TryStartDailyChallenge(screenWidth, screenHeight);

            if (_hit.Click(layout.Multiplayer))
            {
                OpenMultiplayerView();
                return MainMenuAction.None;
            }

            // The continue rectangle is null when the layout was computed without a continue slot.
            if (layout.ContinueGame is Rectangle continueRect && _hit.Click(continueRect))
                return MainMenuAction.ContinueGame;

            if (_hit.Click(layout.Load))
            {
                _view = View.LoadSlots;
                return MainMenuAction.OpenLoadMenu;
            }

            if (_hit.Click(layout.Settings))
            {
                _view = View.Settings;
                return MainMenuAction.None;
            }

            if (_hit.Click(layout.Quit))
                return MainMenuAction.Quit;

            HandleMainMenuFooterClicks(layout.Footer);
            return MainMenuAction.None;
        }

        private MainMenuMainLayout ComputeMainLayout(int screenWidth, int screenHeight)
            => MainMenuMainLayout.Compute(screenWidth, screenHeight, _continueSlot != null, true);

        /// <summary>
        /// Rows step by RowH plus Gap for every slot. Slots that don't exist still take space, but
        /// they can't be clicked.
        /// </summary>
        private MainMenuAction UpdateLoad(int screenWidth, int screenHeight)
        {
            var layout = GetLoadPanelLayout(screenWidth, screenHeight, _slots.Count);
            var backRect = layout.BackRect;
            var listY = layout.ListStartY;

            foreach (var slot in _slots)
            {
                var rowRect = new Rectangle(layout.PanelX + UiScale.S(16), listY, layout.PanelW - UiScale.S(32), layout.RowH);
                if (slot.Exists && _hit.Click(rowRect))
                {
                    PendingLoadPath = slot.Path;
                    return MainMenuAction.LoadSlot;
                }
                listY += layout.RowH + layout.Gap;
            }

            if (_hit.Click(backRect))
            {
                _view = View.Main;
                return MainMenuAction.Back;
            }

            return MainMenuAction.None;
        }

        /// <summary>
        /// Display mode and resolution rows are skipped on mobile. The cloud sync row is handled
        /// only while logged in. Each row that changes applies and saves right away.
        /// </summary>
        private MainMenuAction UpdateSettings(int screenWidth, int screenHeight)
        {
            if (_gameSettings is null)
                return MainMenuAction.None;

            var layout = GetSettingsPanelLayout(screenWidth, screenHeight);
            bool changed;

            if (!FendeZa.Platform.GamePlatform.IsMobile)
            {
                if (HandleSettingRow(layout.Row0, out changed, rowIndex: 0) && changed)
                    ApplyAndSaveSettings();
                if (HandleSettingRow(layout.Row1, out changed, rowIndex: 1) && changed)
                    ApplyAndSaveSettings();
            }
            if (HandleSettingRow(layout.Row2, out changed, rowIndex: 2) && changed)
                ApplyAndSaveSettings();
            if (HandleSettingRow(layout.Row3, out changed, rowIndex: 3) && changed)
                ApplyAndSaveSettings();
            if (HandleSettingRow(layout.Row4, out changed, rowIndex: 4) && changed)
                ApplyAndSaveSettings();
            if (HandleSettingRow(layout.Row5, out changed, rowIndex: 5) && changed)
                ApplyAndSaveSettings();
            if (Account?.IsLoggedIn == true)
            {
                if (HandleSettingRow(layout.Row6, out changed, rowIndex: 6) && changed)
                    ApplyAndSaveSettings();
            }

            if (_hit.Click(layout.BackRect))
            {
                _view = View.Main;
                return MainMenuAction.Back;
            }

            return MainMenuAction.None;
        }

        /// <summary>
        /// A click on the left button steps back; a click on the right button or the value steps
        /// forward. The return value is hover state, not whether a click happened, so callers check
        /// both it and changed.
        /// </summary>
        private bool HandleSettingRow(SettingRowLayout row, out bool changed, int rowIndex = 0)
        {
            changed = false;
            if (_gameSettings is null)
                return false;

            if (_hit.Click(row.LeftBtn))
            {
                CycleSetting(rowIndex, -1);
                changed = true;
            }
            else if (_hit.Click(row.RightBtn) || _hit.Click(row.ValueRect))
            {
                CycleSetting(rowIndex, 1);
                changed = true;
            }

            return _hit.Hover(row.LeftBtn) || _hit.Hover(row.RightBtn) || _hit.Hover(row.ValueRect);
        }

        /// <summary>
        /// Maps a row index to one setting. The toggle rows ignore delta, and unknown indexes do
        /// nothing.
        /// </summary>
        private void CycleSetting(int rowIndex, int delta)
        {
            if (_gameSettings is null)
                return;

            switch (rowIndex)
            {
                case 0:
                    // Stepping back wraps below zero to the last enum index. For example, with
                    // three modes, stepping back from 0 gives -1, which becomes 2.
                    if (delta < 0)
                    {
                        var modes = System.Enum.GetValues<FendeZa.Settings.DisplayMode>();
                        var index = (int)_gameSettings.DisplayMode - 1;
                        if (index < 0)
                            index = modes.Length - 1;
                        _gameSettings.DisplayMode = (FendeZa.Settings.DisplayMode)index;
                    }
                    else
                        _gameSettings.CycleDisplayMode();
                    break;
                case 1:
                    _gameSettings.CycleResolution(delta);
                    break;
                case 2:
                    _gameSettings.CycleFpsLimit(delta);
                    break;
                case 3:
                    _gameSettings.CycleUiScale(delta);
                    break;
                case 4:
                    _gameSettings.CycleAntiAlias(delta);
                    break;
                case 5:
                    _gameSettings.GpuLightingEnabled = !_gameSettings.GpuLightingEnabled;
                    break;
                case 6:
                    _gameSettings.SettingsCloudSyncEnabled = !_gameSettings.SettingsCloudSyncEnabled;
                    break;
            }
        }

        /// <summary>
        /// Applies the settings through the callback, writes them to disk when the game root is
        /// known, marks them as changed locally, and pushes them to the cloud only when cloud sync
        /// is on.
        /// </summary>
        private void ApplyAndSaveSettings()
        {
            if (_gameSettings is null || _applySettings is null)
                return;

            _applySettings();
            if (_gameRoot is not null)
            {
                GameSettingsStore.Save(_gameRoot, _gameSettings);
            }
            _settingsSync?.MarkLocalChanged();
            if (_gameSettings.SettingsCloudSyncEnabled)
                _settingsSync?.TrySyncNow();
            ShowToast("设置已应用");
        }

        /// <summary>
        /// The message shows for 3.5 seconds; Update counts the timer down and clears the message.
        /// A new toast replaces the current one and restarts the timer.
        /// </summary>
        private void ShowToast(string message)
        {
            _toast = message;
            _toastTimer = 3.5f;
        }
    }
}
