/*
 * Runs the main menu's multiplayer browser and live session, plus cloud-save slot and conflict
 * handling. UpdateMultiplayer is the per-frame entry point: it polls the session, returns any
 * action queued by an async join, then branches on _mpPhase into session, mod-prompt or
 * server-list handling. The list path refreshes the list and probes latency on ten-second timers,
 * handles toolbar and search input, and routes join clicks through readiness checks into
 * BeginJoinServerAsync. That method moves _mpPhase through Connecting to InSession, or back to
 * List. DrawMultiplayerSessionHud and HandleAdminKickClicks compute the same row layout, so kick
 * buttons are hit-tested where they are drawn.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FontStashSharp;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FendeZa.Core;
using FendeZa.Core.Platform;
using FendeZa.Core.Save;
using FendeZa.Multiplayer;
using FendeZa.Platform.Account;
using FendeZa.Platform.Multiplayer;

namespace FendeZa.UI
{
    public sealed partial class MainMenuScreen
    {
        /// <summary>
        /// Draws a fixed 420×320 (scaled) panel anchored 24 units from the top-right corner,
        /// stacking rows by advancing rowY. At scale 1 on a 1920-wide screen, hudX is 1920 - 420 -
        /// 24 = 1476.
        /// </summary>
        private void DrawMultiplayerSessionHud(SpriteBatch sb, FontSet fonts, int screenWidth, int screenHeight)
        {
            var state = _mpSession.State;
            string serverTitle = _mpJoinedServer?.Name ?? "联机";
            int hudW = UiScale.S(420);
            int hudH = UiScale.S(320);
            int hudX = screenWidth - hudW - UiScale.S(24);
            int hudY = UiScale.S(24);
            var hudRect = new Rectangle(hudX, hudY, hudW, hudH);

            _ui.DrawPanel(sb, hudRect, null, false, true);

            var font = fonts.Primary;
            // Fonts fall back from Tiny to Small to Primary, but the result can still be null, so
            // every draw uses a null-conditional call.
            var small = fonts.Small ?? fonts.Primary;
            var tiny = fonts.Tiny ?? small;

            // In spectator mode the server name is cut to 18 characters and drawn in amber;
            // otherwise it is cut to 20 and drawn in cyan.
            font?.DrawText(sb, state.IsSpectator ? $"观战 · {TruncateText(serverTitle, 18)}" : $"联机 · {TruncateText(serverTitle, 20)}",
                new Vector2(hudX + UiScale.S(16), hudY + UiScale.S(12)),
                state.IsSpectator ? UiTheme.AccentAmber : UiTheme.AccentCyan);

            if (state.IsSpectator)
            {
                small?.DrawText(sb, $"观战模式 · 只读", new Vector2(hudX + UiScale.S(16), hudY + UiScale.S(34)), UiTheme.AccentAmber);
            }
            else if (state.IsHostAdmin)
            {
                tiny?.DrawText(sb, "开服管理员", new Vector2(hudX + UiScale.S(16), hudY + UiScale.S(34)), UiTheme.AccentGreen);
            }

            // Stats start at 56 when a role line (spectator or admin) was drawn above, otherwise
            // at 44; HandleAdminKickClicks repeats this arithmetic for its hit rectangles.
            int rowY = hudY + UiScale.S(state.IsSpectator || state.IsHostAdmin ? 56 : 44);
            small?.DrawText(sb, $"第 {state.GameDay} 天 · 威胁 {state.SiteThreatLevel} · 审计 {state.SiteAuditRating}",
                new Vector2(hudX + UiScale.S(16), rowY), UiTheme.TextPrimary);
            rowY += UiScale.S(22);
            small?.DrawText(sb, $"资金 {state.Balance:N0} · 电力 {state.PowerGenerated}/{state.PowerConsumed}",
                new Vector2(hudX + UiScale.S(16), rowY), UiTheme.TextSecondary);
            rowY += UiScale.S(22);
            small?.DrawText(sb, $"Tick #{state.TickId} · Ping {state.PingMs}ms · {(state.IsPaused ? "已暂停" : "运行中")} ×{state.TimeScale:0.#}",
                new Vector2(hudX + UiScale.S(16), rowY), UiTheme.TextMuted);

            rowY += UiScale.S(28);
            tiny?.DrawText(sb, "在线玩家", new Vector2(hudX + UiScale.S(16), rowY), UiTheme.TextSecondary);
            rowY += UiScale.S(18);
            // Only the first eight players are listed, 16 scaled units apart; the kick hit-test
            // uses the same Take(8) and step.
            foreach (var player in state.Players.Take(8))
            {
                string mark = player.PlayerId == state.LocalPlayerId ? "（你）" : "";
                string specMark = player.IsSpectator ? " [观战]" : "";
                tiny?.DrawText(sb, $"· {TruncateText(player.DisplayName, 14)}{mark}{specMark}", new Vector2(hudX + UiScale.S(20), rowY), UiTheme.TextPrimary);
                // Kick buttons appear only for a non-spectating host admin, and only beside other
                // players who are not spectators. The label changes to confirm once that player is
                // armed by a first click.
                if (state.IsHostAdmin && !state.IsSpectator && player.PlayerId != state.LocalPlayerId && !player.IsSpectator)
                {
                    var kickRect = new Rectangle(hudX + hudW - UiScale.S(56), rowY - UiScale.S(2), UiScale.S(40), UiScale.S(16));
                    bool confirm = _mpPendingKickPlayerId == player.PlayerId;
                    _ui.DrawButton(sb, fonts, kickRect, confirm ? "确认" : "踢", _hit.Hover(kickRect), false);
                }
                rowY += UiScale.S(16);
            }

            rowY += UiScale.S(8);
            if (state.CanSendInput)
            {
                // Both hint lines are anchored to the panel bottom rather than to rowY, so they do
                // not move with the player count.
                tiny?.DrawText(sb, "空格：请求暂停/继续 · Esc：离开会话", new Vector2(hudX + UiScale.S(16), hudY + hudH - UiScale.S(36)), UiTheme.TextMuted);
            }
            else
            {
                tiny?.DrawText(sb, "观战模式下无法操作 · Esc：离开会话", new Vector2(hudX + UiScale.S(16), hudY + hudH - UiScale.S(36)), UiTheme.TextMuted);
            }

            // The banner stays up until _mpAdminMessageUntil, which UpdateMultiplayerSession sets
            // 3 s ahead for kick messages and 4 s ahead for rejections.
            if (_mpAdminMessage != null && DateTime.UtcNow < _mpAdminMessageUntil)
            {
                small?.DrawText(sb, _mpAdminMessage, new Vector2(hudX + UiScale.S(16), hudY + hudH - UiScale.S(56)), UiTheme.AccentGreen);
            }

            // The shutdown overlay dims the whole screen; UpdateMultiplayerSession treats a click
            // anywhere on it as leaving the session.
            if (_mpSession?.ShutdownReason != null)
            {
                var overlayRect = new Rectangle(0, 0, screenWidth, screenHeight);
                _ui.Fill(sb, overlayRect, new Color(0, 0, 0, 140));
                string msg = _mpSession.ShutdownReason;
                // The message starts a fixed 120 scaled units left of centre rather than being
                // measured, so long reasons extend to the right.
                font?.DrawText(sb, msg, new Vector2(screenWidth / 2f - UiScale.S(120), screenHeight / 2f), UiTheme.AccentRed);
            }
        }

        private MainMenuAction UpdateMultiplayer(int screenWidth, int screenHeight, KeyboardState kb, KeyboardState prevKb)
        {
            // Polling happens first, so the phase checks and HUD below see the latest network
            // state this frame.
            _mpSession?.Poll();

            // BeginJoinServerAsync queues an action here after a successful coop join. It is
            // returned once and cleared, so the caller sees it on exactly one frame.
            if (_mpPendingAction != MainMenuAction.None)
            {
                var pending = _mpPendingAction;
                _mpPendingAction = MainMenuAction.None;
                return pending;
            }

            if (_mpPhase == MultiplayerPhase.InSession)
                return UpdateMultiplayerSession(screenWidth, screenHeight, kb, prevKb);

            if (_mpPhase == MultiplayerPhase.ModPrompt)
                return UpdateMultiplayerModPrompt(screenWidth, screenHeight);

            // The automatic refresh runs only on the list, when no load is in flight and more than
            // 10 s have passed since the last one. The latency probe also needs at least one
            // server.
            if ((DateTime.UtcNow - _mpLastRefresh).TotalSeconds > 10 && !_mpLoading && _mpPhase == MultiplayerPhase.List)
                RefreshMultiplayerListAsync();

            if ((DateTime.UtcNow - _mpLastLatencyProbe).TotalSeconds > 10 && !_mpLoading && _mpPhase == MultiplayerPhase.List && _mpServers.Count > 0)
                StartLatencyProbeAsync(GetVisibleServers(6));

            // Search keys are handled before any click, so Backspace and Escape apply even on
            // frames where a button is clicked.
            if (_mpSearchFocused)
                UpdateMultiplayerSearchKeyboard(kb, prevKb);

            var panel = GetMultiplayerPanelRect(screenWidth, screenHeight);
            int panelX = panel.X;
            int panelY = panel.Y;
            int panelW = panel.Width;
            var backRect = new Rectangle(panelX + panelW - UiScale.S(100), panelY + UiScale.S(12), UiScale.S(80), UiScale.S(28));
            if (_hit.Click(backRect))
            {
                LeaveMultiplayerView();
                return MainMenuAction.None;
            }

            // A toolbar click consumes the frame, so the same click cannot also reach the login
            // button or a join button.
            if (UpdateMultiplayerToolbar(panelX, panelY, panelW))
                return MainMenuAction.None;

            // The login button exists only while logged out; this is also why the list begins
            // lower (152 instead of 118) in that state.
            if (Account?.IsLoggedIn != true)
            {
                var loginRect = new Rectangle(panelX + panelW - UiScale.S(84), panelY + UiScale.S(82), UiScale.S(60), UiScale.S(24));
                if (_hit.Click(loginRect))
                {
                    _accountView = AccountView.Panel;
                    return MainMenuAction.None;
                }
            }

            // In Connecting and other non-list phases, only the back button, toolbar and login
            // button respond.
            if (_mpPhase != MultiplayerPhase.List)
                return MainMenuAction.None;

            int listY = panelY + UiScale.S(Account?.IsLoggedIn == true ? 118 : 152);
            int rowH = UiScale.S(56);
            // Rows are laid out 56 scaled units apart from listY, in the order
            // GetVisibleServers(6) returns them, matching the set the latency probe is given.
            var visible = GetVisibleServers(6);
            int yOffset = listY;
            foreach (var server in visible)
            {
                var rowRect = new Rectangle(panelX + UiScale.S(12), yOffset, panelW - UiScale.S(24), rowH - UiScale.S(4));
                var readiness = GetReadiness(server);
                // _mpLastFonts is passed so the button's height meets the same font-based minimum
                // used when it was drawn.
                var joinRect = GetMultiplayerJoinButtonRect(rowRect, _mpLastFonts);
                if (_hit.Click(joinRect))
                {
                    // Checks run in order: a logged-out user is sent to the account panel, mod
                    // problems open the prompt, any other block shows its message, and only then
                    // is a join started.
                    if (readiness.BlockReason == JoinBlockReason.NotLoggedIn)
                    {
                        _accountView = AccountView.Panel;
                        return MainMenuAction.None;
                    }

                    if (readiness.NeedsModPrompt)
                    {
                        _mpPendingServer = server;
                        _mpPendingReadiness = readiness;
                        _mpPhase = MultiplayerPhase.ModPrompt;
                        return MainMenuAction.None;
                    }

                    if (!ClientJoinReadinessEvaluator.IsJoinButtonEnabled(readiness))
                    {
                        if (!string.IsNullOrWhiteSpace(readiness.Message))
                            ShowToast(readiness.Message);
                        return MainMenuAction.None;
                    }

                    // A join becomes spectate-only when spectating is allowed but a full join is
                    // not.
                    bool spectateOnly = readiness.CanSpectate && !readiness.CanJoin;
                    // The task is not awaited; it updates _mpPhase and _mpStatus over later frames
                    // while this loop finishes.
                    BeginJoinServerAsync(server, asSpectator: spectateOnly);
                }

                yOffset += rowH;
            }

            return MainMenuAction.None;
        }

        /// <summary>
        /// Lays out the region, mode, sort, joinable-only and search controls left to right with a
        /// 6-unit gap, and returns true as soon as one is clicked. Only the region and mode filters
        /// trigger a server refresh; sort and joinable-only change client-side state alone.
        /// </summary>
        private bool UpdateMultiplayerToolbar(int panelX, int panelY, int panelW)
        {
            int toolbarY = panelY + UiScale.S(44);
            int btnGap = UiScale.S(6);
            int x = panelX + UiScale.S(12);

            var regionRect = new Rectangle(x, toolbarY, UiScale.S(88), UiScale.S(26));
            if (_hit.Click(regionRect))
            {
                // The index wraps with modulo; with three region filters, a click at index 2 goes
                // back to 0.
                _mpRegionFilterIndex = (_mpRegionFilterIndex + 1) % MpRegionFilters.Length;
                _mpRegionFilter = MpRegionFilters[_mpRegionFilterIndex].Value;
                RefreshMultiplayerListAsync();
                return true;
            }

            x = regionRect.Right + btnGap;
            var modeRect = new Rectangle(x, toolbarY, UiScale.S(88), UiScale.S(26));
            if (_hit.Click(modeRect))
            {
                _mpModeFilterIndex = (_mpModeFilterIndex + 1) % MpModeFilters.Length;
                RefreshMultiplayerListAsync();
                return true;
            }

            x = modeRect.Right + btnGap;
            var sortRect = new Rectangle(x, toolbarY, UiScale.S(64), UiScale.S(26));
            if (_hit.Click(sortRect))
            {
                _mpSortIndex = (_mpSortIndex + 1) % MpSortModes.Length;
                return true;
            }

            x = sortRect.Right + btnGap;
            var joinableRect = new Rectangle(x, toolbarY, UiScale.S(88), UiScale.S(26));
            if (_hit.Click(joinableRect))
            {
                _mpJoinableOnly = !_mpJoinableOnly;
                return true;
            }

            x = joinableRect.Right + btnGap;
            // The search box takes whatever width is left after the four buttons, minus a 12-unit
            // right margin.
            var searchRect = new Rectangle(x, toolbarY, panelW - (x - panelX) - UiScale.S(12), UiScale.S(26));
            if (_hit.Click(searchRect))
            {
                _mpSearchFocused = true;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Backspace removes one character on the key-down edge and returns early, so an Escape
        /// pressed in the same frame is ignored. Printable characters arrive separately through
        /// HandleMultiplayerTextInput.
        /// </summary>
        private void UpdateMultiplayerSearchKeyboard(KeyboardState kb, KeyboardState prevKb)
        {
            if (kb.IsKeyDown(Keys.Back) && prevKb.IsKeyUp(Keys.Back))
            {
                if (_mpSearchText.Length > 0)
                    _mpSearchText = _mpSearchText[..^1];
                return;
            }

            if (kb.IsKeyDown(Keys.Escape) && prevKb.IsKeyUp(Keys.Escape))
            {
                _mpSearchFocused = false;
            }
        }

        /// <summary>
        /// Accepts characters only while the multiplayer view is shown and search is focused.
        /// Control characters such as backspace are dropped here because the keyboard path handles
        /// them, and the text is capped at 32 characters.
        /// </summary>
        public void HandleMultiplayerTextInput(char character)
        {
            if (_view != View.Multiplayer || !_mpSearchFocused)
                return;
            if (char.IsControl(character))
                return;
            if (_mpSearchText.Length >= 32)
                return;
            _mpSearchText += character;
        }

        /// <summary>
        /// Handles the centred 480×300 mod dialog for _mpPendingServer. Close returns to the list
        /// and clears the pending server and readiness. The right-hand button either enables
        /// disabled mods and retries the join, or sends the user off to install missing mods.
        /// </summary>
        private MainMenuAction UpdateMultiplayerModPrompt(int screenWidth, int screenHeight)
        {
            int w = UiScale.S(480);
            int h = UiScale.S(300);
            int x = (screenWidth - w) / 2;
            int y = (screenHeight - h) / 2;

            var closeRect = new Rectangle(x + UiScale.S(20), y + h - UiScale.S(48), UiScale.S(100), UiScale.S(32));
            if (_hit.Click(closeRect))
            {
                _mpPhase = MultiplayerPhase.List;
                _mpPendingServer = null;
                _mpPendingReadiness = null;
                return MainMenuAction.None;
            }

            var readiness = _mpPendingReadiness;
            // Because of the else-if, the missing-mods action is offered only when no mods are
            // merely disabled.
            if (readiness?.DisabledModIds.Count > 0)
            {
                var enableRect = new Rectangle(x + w - UiScale.S(160), y + h - UiScale.S(48), UiScale.S(140), UiScale.S(32));
                if (_hit.Click(enableRect) && _mpPendingServer != null && _gameRoot != null)
                {
                    ClientModStateHelper.EnableMods(_gameRoot, readiness.DisabledModIds);
                    // The cache is cleared before rebuilding so that GetReadiness re-evaluates
                    // against the newly enabled mods instead of returning the stale result.
                    _mpReadinessCache.Clear();
                    RebuildReadinessCache();
                    var retry = GetReadiness(_mpPendingServer);
                    _mpPendingReadiness = null;
                    _mpPhase = MultiplayerPhase.List;
                    // The retry only starts a join if the server now allows joining or spectating;
                    // otherwise the user is silently back on the list.
                    if (retry.CanJoin || retry.CanSpectate)
                        BeginJoinServerAsync(_mpPendingServer, asSpectator: retry.CanSpectate && !retry.CanJoin);
                    // The server was already passed to BeginJoinServerAsync as an argument, so
                    // clearing the field here does not affect that join.
                    _mpPendingServer = null;
                }
            }
            else if (readiness?.MissingModIds.Count > 0)
            {
                var gotoModsRect = new Rectangle(x + w - UiScale.S(160), y + h - UiScale.S(48), UiScale.S(140), UiScale.S(32));
                if (_hit.Click(gotoModsRect))
                {
                    _mpPhase = MultiplayerPhase.List;
                    _mpPendingServer = null;
                    _mpPendingReadiness = null;
                    LeaveMultiplayerView();
                    ShowToast("请在主菜单底部进入「模组」安装所需 Mod。");
                }
            }

            return MainMenuAction.None;
        }

        private MainMenuAction UpdateMultiplayerSession(int screenWidth, int screenHeight, KeyboardState kb, KeyboardState prevKb)
        {
            // A kick notice is copied into the HUD banner for 3 s and then cleared on the session,
            // so it is picked up only once.
            if (_mpSession?.AdminKickMessage != null)
            {
                _mpAdminMessage = _mpSession.AdminKickMessage;
                _mpAdminMessageUntil = DateTime.UtcNow.AddSeconds(3);
                _mpSession.ClearAdminKickMessage();
            }

            if (_mpSession?.ShutdownReason != null)
            {
                var overlayRect = new Rectangle(0, 0, screenWidth, screenHeight);
                if (_hit.Click(overlayRect))
                {
                    LeaveMultiplayerSession();
                    return MainMenuAction.None;
                }
            }

            // A rejection only ends the session once the connection is down; the reason is shown
            // for 4 s and the view returns to the list.
            if (_mpSession?.RejectReason != null && !_mpSession.IsConnected)
            {
                _mpAdminMessage = _mpSession.RejectReason;
                _mpAdminMessageUntil = DateTime.UtcNow.AddSeconds(4);
                LeaveMultiplayerSession();
                _mpPhase = MultiplayerPhase.List;
                return MainMenuAction.None;
            }

            if (kb.IsKeyDown(Keys.Escape) && prevKb.IsKeyUp(Keys.Escape))
            {
                LeaveMultiplayerSession();
                _mpPhase = MultiplayerPhase.List;
                return MainMenuAction.None;
            }

            // Space sends a pause_toggle input on the key-down edge; the HUD reflects the result
            // through the IsPaused state.
            if (kb.IsKeyDown(Keys.Space) && prevKb.IsKeyUp(Keys.Space))
                _mpSession?.SendInput("pause_toggle");

            HandleAdminKickClicks(screenWidth);

            return MainMenuAction.None;
        }

        /// <summary>
        /// Rebuilds the HUD's player-row layout to hit-test kick buttons. After the guard,
        /// IsHostAdmin is true, so the offset is always 56, matching the admin line drawn above. At
        /// scale 1, rows start at 24 + 56 + 22 + 22 + 28 + 18 = 170.
        /// </summary>
        private void HandleAdminKickClicks(int screenWidth)
        {
            if (_mpSession == null || !_mpSession.State.IsHostAdmin || _mpSession.State.IsSpectator)
                return;

            int hudW = UiScale.S(420);
            int hudX = screenWidth - hudW - UiScale.S(24);
            int rowY = UiScale.S(24) + UiScale.S(_mpSession.State.IsHostAdmin ? 56 : 44);
            rowY += UiScale.S(22) + UiScale.S(22) + UiScale.S(28) + UiScale.S(18);
            foreach (var player in _mpSession.State.Players.Take(8))
            {
                // Skipped rows still advance rowY, so the players after them stay aligned with
                // their drawn buttons.
                if (player.PlayerId == _mpSession.State.LocalPlayerId || player.IsSpectator)
                {
                    rowY += UiScale.S(16);
                    continue;
                }

                var kickRect = new Rectangle(hudX + hudW - UiScale.S(56), rowY - UiScale.S(2), UiScale.S(40), UiScale.S(16));
                if (_hit.Click(kickRect))
                {
                    // Kicking takes two clicks on the same player: the first arms that player, the
                    // second sends the kick. Clicking a different player re-arms to that player
                    // instead.
                    if (_mpPendingKickPlayerId == player.PlayerId)
                    {
                        // The admin token comes from a fresh account service; if there is no
                        // current session, an empty string is sent.
                        string token = new FoundationAccountService(_gameRoot).CurrentSession?.Token ?? "";
                        _mpSession.SendAdminKick(player.PlayerId, token, "管理员踢出");
                        _mpPendingKickPlayerId = null;
                    }
                    else
                    {
                        _mpPendingKickPlayerId = player.PlayerId;
                    }
                }

                rowY += UiScale.S(16);
            }
        }

        /// <summary>
        /// Keeps maxChars - 1 characters plus an ellipsis, so a truncated result is exactly
        /// maxChars long; a 25-character name with a limit of 20 becomes 19 characters plus the
        /// ellipsis.
        /// </summary>
        private static string TruncateText(string text, int maxChars)
        {
            if (text.Length <= maxChars) return text;
            return text[..(maxChars - 1)] + "…";
        }

        /// <summary>
        /// Checks login, loads the mode manifest when needed, evaluates readiness, then connects a
        /// new MultiplayerSession, updating _mpStatus at each step for display. Failures return to
        /// the list, and a failed or thrown connection disposes and clears the session.
        /// </summary>
        private async System.Threading.Tasks.Task BeginJoinServerAsync(FendeZa.Platform.Multiplayer.ServerListEntry server, bool asSpectator = false)
        {
            // Latency probing is cancelled before connecting.
            CancelLatencyProbe();
            _mpPhase = MultiplayerPhase.Connecting;
            _mpStatus = "校验 Mod 清单…";

            try
            {
                var account = new FoundationAccountService(_gameRoot!);
                if (!account.IsLoggedIn)
                {
                    _mpStatus = "请先登录";
                    _mpPhase = MultiplayerPhase.List;
                    _accountView = AccountView.Panel;
                    return;
                }

                // A manifest is fetched only for coop or faction modes and only if it is not
                // cached, and it is cached only when the fetch returns one; other modes are
                // evaluated with a null manifest.
                _mpManifestCache.TryGetValue(server.GameModeId, out var manifest);
                if (manifest == null && (string.Equals(server.GameModeId, "coop", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(server.GameModeId, "faction", StringComparison.OrdinalIgnoreCase)))
                {
                    EnsureMultiplayerClient();
                    manifest = _mpClient != null
                        ? await _mpClient.GetModeManifestAsync(server.GameModeId)
                        : null;
                    if (manifest != null)
                        _mpManifestCache[server.GameModeId] = manifest;
                }

                _mpStatus = "校验游戏版本…";
                var readiness = ClientJoinReadinessEvaluator.Evaluate(
                    server,
                    _gameRoot!,
                    account.CurrentSession?.Token,
                    GameMetadata.Version,
                    manifest);

                // The join proceeds if a full join is allowed, or if spectating was requested and
                // is allowed.
                if (!readiness.CanJoin && !(asSpectator && readiness.CanSpectate))
                {
                    if (readiness.NeedsModPrompt)
                    {
                        _mpPendingServer = server;
                        _mpPendingReadiness = readiness;
                        _mpPhase = MultiplayerPhase.ModPrompt;
                        _mpStatus = null;
                        return;
                    }

                    _mpStatus = readiness.Message ?? "无法加入";
                    _mpPhase = MultiplayerPhase.List;
                    // The phase is already List, so the list stays usable during the 2.5 s the
                    // message is shown.
                    await System.Threading.Tasks.Task.Delay(2500);
                    _mpStatus = null;
                    return;
                }

                _mpStatus = asSpectator ? "连接观战…" : "连接服务器…";
                // The mod-list hash goes with the join message, so the server can compare mod sets.
                string modHash = ClientModListHash.ComputeFromGameRoot(_gameRoot!);
                // Any previous session is disposed before a new one replaces it.
                _mpSession?.Dispose();
                _mpSession = new MultiplayerSession();
                // A role is requested only for coop; every other mode sends null.
                bool ok = await _mpSession.ConnectAndJoinAsync(
                    server,
                    account.CurrentSession?.Token ?? "",
                    account.CurrentSession?.DisplayName ?? "Player",
                    modListHash: modHash,
                    asSpectator: asSpectator,
                    requestedRole: string.Equals(server.GameModeId, "coop", StringComparison.OrdinalIgnoreCase)
                        ? _mpSelectedRole
                        : null);

                if (ok)
                {
                    _mpStatus = "同步世界…";
                    await System.Threading.Tasks.Task.Delay(300);
                    _mpJoinedServer = server;
                    // A non-spectating coop join does not enter InSession here. Instead it queues
                    // StartMultiplayerCoop, which UpdateMultiplayer returns on the next frame, and
                    // _mpPhase stays as it is.
                    if (string.Equals(server.GameModeId, "coop", StringComparison.OrdinalIgnoreCase) && !asSpectator)
                    {
                        _mpPendingAction = MainMenuAction.StartMultiplayerCoop;
                        _mpStatus = null;
                        return;
                    }

                    _mpPhase = MultiplayerPhase.InSession;
                    _mpStatus = null;
                }
                else
                {
                    // On rejection, the session's reason (or a generic fallback) is shown as both
                    // status and toast, and the session is disposed before the 2.5 s display
                    // delay.
                    string reject = _mpSession.RejectReason ?? "连接被拒绝";
                    _mpStatus = reject;
                    ShowToast(reject);
                    _mpPhase = MultiplayerPhase.List;
                    _mpSession.Dispose();
                    _mpSession = null;
                    await System.Threading.Tasks.Task.Delay(2500);
                    _mpStatus = null;
                }
            }
            catch (Exception ex)
            {
                // Any exception ends the attempt the same way: the message is shown, the phase
                // returns to the list and the session is discarded.
                _mpStatus = ex.Message;
                ShowToast(ex.Message);
                _mpPhase = MultiplayerPhase.List;
                _mpSession?.Dispose();
                _mpSession = null;
            }
        }

        /// <summary>
        /// Places a 72×28 (scaled) button 88 units in from the row's right edge, then raises its
        /// height to the minimum UiText.ButtonHeight reports for the small font, or the primary
        /// font if there is no small one.
        /// </summary>
        private static Rectangle GetMultiplayerJoinButtonRect(Rectangle rowRect, FontSet? fonts)
        {
            var rect = new Rectangle(rowRect.Right - UiScale.S(88), rowRect.Y + UiScale.S(12), UiScale.S(72), UiScale.S(28));
            int minH = UiText.ButtonHeight(fonts?.Small ?? fonts?.Primary, 28);
            if (rect.Height < minH)
                rect = new Rectangle(rect.X, rect.Y, rect.Width, minH);
            return rect;
        }
        public SaveConflictOverlay SaveConflict => _saveConflict;
        /// <summary>
        /// True while the save-conflict dialog, any platform view or the account overlay is open.
        /// </summary>
        public bool IsPlatformOverlayOpen => _saveConflict.IsOpen || _platformView != PlatformView.None || IsAccountOverlayOpen;

        /// <summary>
        /// A remote provider refreshes its cache without forcing and supplies the quota. Otherwise
        /// the quota comes from the account, or the free default when there is no account. With no
        /// provider at all, the slot list is empty.
        /// </summary>
        public void RefreshCloudSlots()
        {
            var provider = CloudSaveProviderRegistry.Current;
            if (provider is Platform.Account.RemoteCloudSaveProvider remote)
            {
                remote.RefreshCache(force: false);
                _cloudQuota = remote.Quota;
            }
            else
            {
                _cloudQuota = Account?.Quota ?? Platform.Account.CloudQuotaInfo.DefaultFree;
            }

            _cloudSlots = provider?.ListRemoteSlots().ToList() ?? new List<CloudSaveMetadata>();
        }

        /// <summary>
        /// Shows at least as many slots as the quota allows, and more if more already exist; a
        /// quota of 3 with 5 remote slots shows 5.
        /// </summary>
        private int CloudSlotDisplayCount() =>
            Math.Max(_cloudQuota.MaxSlots, _cloudSlots.Count);

        /// <summary>
        /// The conflict overlay opens only when startup detection returns a conflict.
        /// </summary>
        public void CheckCloudConflict(string gameRoot)
        {
            var conflict = CloudSaveSyncHelper.TryDetectStartupConflict(gameRoot);
            if (conflict != null)
                _saveConflict.Open(conflict);
        }

        /// <summary>
        /// Acts on the active cloud slot and the manual local save path, then closes the dialog and
        /// reloads the slot list; nothing happens if the dialog is not open. UseLocal uploads the
        /// local file and UseRemote downloads over it.
        /// </summary>
        public void ResolveConflict(SaveConflictChoice choice, string gameRoot)
        {
            if (!_saveConflict.IsOpen)
                return;
            var provider = CloudSaveProviderRegistry.Current;
            string localPath = SavePaths.Manual(gameRoot);
            string slotId = ActiveCloudSlotStore.GetActiveSlotId(gameRoot);
            switch (choice)
            {
                case SaveConflictChoice.UseLocal:
                    provider?.TryUpload(slotId, localPath);
                    break;
                case SaveConflictChoice.UseRemote:
                    provider?.TryDownload(slotId, localPath);
                    break;
                case SaveConflictChoice.SaveAsNew:
                    // SaveAsNew first copies an existing local save into a newly created library
                    // slot, then downloads the remote save over the local path; the download runs
                    // even when there was no local file to copy.
                    if (File.Exists(localPath))
                    {
                        string newSlot = SaveLibrary.CreateSlot(gameRoot, $"云端冲突副本", null);
                        string dest = SaveLibrary.GetSavePath(gameRoot, newSlot);
                        File.Copy(localPath, dest, overwrite: true);
                    }
                    provider?.TryDownload(slotId, localPath);
                    break;
            }
            _saveConflict.Close();
            RefreshSlots(gameRoot);
        }
    }
}
