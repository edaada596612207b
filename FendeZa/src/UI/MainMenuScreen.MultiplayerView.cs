/*
 * Draws the multiplayer part of the main menu: a server browser with a filter toolbar, an optional
 * login banner, rows of servers, and a mod-check dialog shown before joining. GetFilteredServers
 * narrows and orders _mpServers by search text, joinability and the chosen sort mode, and the draw
 * path shows at most six of the results. DrawMultiplayer chooses one screen from _mpPhase and the
 * loading, error and status fields, returning after the first case that applies.
 * OpenMultiplayerView resets the browser fields and starts a list refresh, session validation and
 * manifest prefetch, while the leave methods dispose the session and switch back to the main view.
 */
using FontStashSharp;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FendeZa.Core;
using FendeZa.Input;
using FendeZa.Platform.Multiplayer;

namespace FendeZa.UI;

public sealed partial class MainMenuScreen
{
    // ── Multiplayer server browser ──

    private List<ServerListEntry> GetFilteredServers(int take = 6)
    {
        // The filters chain onto a lazy sequence, so nothing runs until ToList at the end, and
        // GetReadiness is called once per server on every call while the joinable filter is on.
        IEnumerable<ServerListEntry> servers = _mpServers;
        // Whitespace-only search text counts as no search; the match is a case-insensitive
        // substring test on the server name.
        if (!string.IsNullOrWhiteSpace(_mpSearchText))
            servers = servers.Where(s => s.Name.Contains(_mpSearchText, StringComparison.OrdinalIgnoreCase));

        if (_mpJoinableOnly)
        {
            // A server is kept if readiness allows either joining or spectating, so a
            // spectate-only server passes this filter.
            servers = servers.Where(s =>
            {
                var readiness = GetReadiness(s);
                return readiness.CanJoin || readiness.CanSpectate;
            });
        }

        // Sorting runs after filtering. For latency, a server with no entry or a null value sorts
        // as int.MaxValue, so 40 ms, unmeasured and 120 ms come out as 40, 120, unmeasured;
        // Players sorts by current count, highest first; any other mode keeps the incoming order.
        servers = MpSortModes[_mpSortIndex].Item1 switch
        {
            MpSortMode.Latency => servers.OrderBy(s => _mpLatency.GetValueOrDefault(s.ServerId).GetValueOrDefault(int.MaxValue)),
            MpSortMode.Players => servers.OrderByDescending(s => s.CurrentPlayers),
            MpSortMode.Name => servers.OrderBy(s => s.Name, StringComparer.OrdinalIgnoreCase),
            _ => servers
        };

        // The cap is applied last, so it keeps the first entries of the sorted order rather than
        // of the raw list.
        return servers.Take(take).ToList();
    }

    private List<ServerListEntry> GetVisibleServers(int take = 6) => GetFilteredServers(take);

    private void OpenMultiplayerView()
    {
        // Every opening starts from the list phase with search, region, mode, sort and joinable
        // filters back at their first values; MinValue marks the last refresh and latency probe as
        // never having happened.
        _view = View.Multiplayer;
        _mpPhase = MultiplayerPhase.List;
        _mpStatus = null;
        _mpSearchText = "";
        _mpSearchFocused = false;
        _mpLastRefresh = DateTime.MinValue;
        _mpLastLatencyProbe = DateTime.MinValue;
        _mpRegionFilterIndex = 0;
        _mpRegionFilter = null;
        _mpModeFilterIndex = 0;
        _mpSortIndex = 0;
        _mpJoinableOnly = false;
        // These calls are not awaited, so the panel is drawn while they are still running.
        RefreshMultiplayerListAsync();
        ValidateSessionOnOpenAsync();
        PrefetchManifestsAsync();
    }

    private void LeaveMultiplayerView()
    {
        // Unlike LeaveMultiplayerAndReturn, this path also clears the pending server, pending
        // readiness and status through LeaveMultiplayerSession.
        CancelLatencyProbe();
        LeaveMultiplayerSession();
        _view = View.Main;
    }

    public void LeaveMultiplayerAndReturn()
    {
        // This public variant clears the pending action, but leaves _mpPendingServer,
        // _mpPendingReadiness and _mpStatus with their current values.
        CancelLatencyProbe();
        _mpSession?.Dispose();
        _mpSession = null;
        _mpPhase = MultiplayerPhase.List;
        _mpJoinedServer = null;
        _mpPendingAction = MainMenuAction.None;
        _view = View.Main;
    }

    private void LeaveMultiplayerSession()
    {
        // The null-conditional call makes leaving harmless when no session exists; the field is
        // nulled so the draw path stops showing the session HUD.
        _mpSession?.Dispose();
        _mpSession = null;
        _mpJoinedServer = null;
        _mpPendingServer = null;
        _mpPendingReadiness = null;
        _mpPhase = MultiplayerPhase.List;
        _mpStatus = null;
    }

    private Rectangle GetMultiplayerPanelRect(int screenWidth, int screenHeight)
    {
        // The panel is a fixed 760 by 560 in unscaled units, centred by integer division; at scale
        // 1 on a 1280-wide screen, X is (1280 - 760) / 2 = 260, and a screen narrower than the
        // panel gives a negative X.
        int panelW = UiScale.S(760);
        int panelH = UiScale.S(560);
        int panelX = (screenWidth - panelW) / 2;
        int panelY = (screenHeight - panelH) / 2;
        return new Rectangle(panelX, panelY, panelW, panelH);
    }

    private void DrawMultiplayer(SpriteBatch sb, FontSet fonts, int screenWidth, int screenHeight)
    {
        // The fonts are stored in a field on every frame so code outside this draw call can reach
        // the last fonts used.
        _mpLastFonts = fonts;
        // The order of these checks decides the screen: a live session shows only the HUD, then
        // the mod prompt replaces the browser, and the panel is drawn only when neither applies.
        if (_mpPhase == MultiplayerPhase.InSession && _mpSession != null)
        {
            DrawMultiplayerSessionHud(sb, fonts, screenWidth, screenHeight);
            return;
        }

        if (_mpPhase == MultiplayerPhase.ModPrompt)
        {
            DrawMultiplayerModPrompt(sb, fonts, screenWidth, screenHeight);
            return;
        }

        var panel = GetMultiplayerPanelRect(screenWidth, screenHeight);
        int panelX = panel.X;
        int panelY = panel.Y;
        int panelW = panel.Width;
        _ui.DrawPanel(sb, panel, null, false, true);
        fonts.Primary?.DrawText(sb, "多人游戏", new Vector2(panelX + UiScale.S(20), panelY + UiScale.S(16)), UiTheme.TextPrimary);

        var backRect = new Rectangle(panelX + panelW - UiScale.S(100), panelY + UiScale.S(12), UiScale.S(80), UiScale.S(28));
        _ui.DrawButton(sb, fonts, backRect, "返回", _hit.Hover(backRect), false, true);

        DrawMultiplayerToolbar(sb, fonts, panelX, panelY, panelW);
        if (Account?.IsLoggedIn != true)
            DrawMultiplayerLoginBanner(sb, fonts, panelX, panelY, panelW);

        var font = fonts.Small ?? fonts.Primary;
        // A null account counts as logged out, as on the banner check above; the list then starts
        // 34 units lower, at 152 instead of 118, leaving room for the banner that spans 78 to 110.
        int listY = panelY + UiScale.S(Account?.IsLoggedIn ?? false ? 118 : 152);

        // Loading takes precedence over an error, and each of these cases ends drawing before any
        // server row appears.
        if (_mpLoading)
        {
            font?.DrawText(sb, "正在加载服务器列表…", new Vector2(panelX + UiScale.S(20), listY), UiTheme.TextSecondary);
            return;
        }

        if (_mpError != null)
        {
            font?.DrawText(sb, _mpError, new Vector2(panelX + UiScale.S(20), listY), UiTheme.AccentRed);
            return;
        }

        // A status message stops drawing only while connecting; in other phases the server rows
        // are still drawn after it.
        if (_mpStatus != null)
        {
            font?.DrawText(sb, _mpStatus, new Vector2(panelX + UiScale.S(20), listY), UiTheme.AccentCyan);
            if (_mpPhase == MultiplayerPhase.Connecting)
                return;
        }

        if (_mpPhase == MultiplayerPhase.Connecting)
        {
            font?.DrawText(sb, "正在连接…", new Vector2(panelX + UiScale.S(20), listY), UiTheme.AccentCyan);
            return;
        }

        var visible = GetVisibleServers(6);
        // The empty message tells apart having no servers at all from having servers that were all
        // removed by the filters.
        if (visible.Count == 0)
        {
            font?.DrawText(sb, _mpServers.Count == 0 ? "暂无在线服务器" : "无匹配服务器", new Vector2(panelX + UiScale.S(20), listY), UiTheme.TextMuted);
            return;
        }

        // Rows are 56 units apart, so six rows span 336 units and end at 454 logged in or 488
        // logged out, inside the 560-unit panel.
        int rowH = UiScale.S(56);
        int rowY = listY;
        foreach (var server in visible)
        {
            DrawMultiplayerServerRow(sb, fonts, server, panelX, panelW, rowY, rowH);
            rowY += rowH;
        }
    }

    private void DrawMultiplayerToolbar(SpriteBatch sb, FontSet fonts, int panelX, int panelY, int panelW)
    {
        // Buttons are laid left to right, each starting at the previous Right plus a 6-unit gap.
        int barY = panelY + UiScale.S(44);
        int gap = UiScale.S(6);
        int x = panelX + UiScale.S(12);

        var regionRect = new Rectangle(x, barY, UiScale.S(88), UiScale.S(26));
        _ui.DrawButton(sb, fonts, regionRect, MpRegionFilters[_mpRegionFilterIndex].Item2, _hit.Hover(regionRect), false, true);
        x = regionRect.Right + gap;

        var modeRect = new Rectangle(x, barY, UiScale.S(88), UiScale.S(26));
        _ui.DrawButton(sb, fonts, modeRect, MpModeFilters[_mpModeFilterIndex].Item2, _hit.Hover(modeRect), false, true);
        x = modeRect.Right + gap;

        var sortRect = new Rectangle(x, barY, UiScale.S(64), UiScale.S(26));
        _ui.DrawButton(sb, fonts, sortRect, MpSortModes[_mpSortIndex].Item2, _hit.Hover(sortRect), false, true);
        x = sortRect.Right + gap;

        var joinableRect = new Rectangle(x, barY, UiScale.S(88), UiScale.S(26));
        // The toggle state is passed as the selected flag, so the button is highlighted while the
        // joinable filter is on.
        _ui.DrawButton(sb, fonts, joinableRect, _mpJoinableOnly ? "仅可加入" : "全部服", _hit.Hover(joinableRect), _mpJoinableOnly, true);
        x = joinableRect.Right + gap;

        // The search box takes the remaining width: at scale 1 the four buttons end at 358, so x
        // is 364 from the panel edge and the box is 760 - 364 - 12 = 384 wide.
        var searchRect = new Rectangle(x, barY, panelW - (x - panelX) - UiScale.S(12), UiScale.S(26));
        string searchLabel = string.IsNullOrEmpty(_mpSearchText) ? "搜索服务器名…" : _mpSearchText;
        var borderColor = _mpSearchFocused ? UiTheme.BorderAccent : UiTheme.Border;
        _ui.DrawCard(sb, searchRect, _mpSearchFocused, false);
        _ui.Border(sb, searchRect, borderColor, -1);

        var font = fonts.Tiny ?? fonts.Small;
        // Without a tiny or small font the search box is still drawn, only its text is skipped.
        if (font == null)
            return;

        // The placeholder is drawn muted and real search text in the primary colour, both cut to
        // 22 characters.
        font.DrawText(sb, TruncateText(searchLabel, 22), new Vector2(searchRect.X + UiScale.S(8), searchRect.Y + UiScale.S(6)),
            string.IsNullOrEmpty(_mpSearchText) ? UiTheme.TextMuted : UiTheme.TextPrimary);
    }

    private void DrawMultiplayerLoginBanner(SpriteBatch sb, FontSet fonts, int panelX, int panelY, int panelW)
    {
        // The banner sits between the toolbar, which ends at 70, and the list, with a translucent
        // amber fill.
        var banner = new Rectangle(panelX + UiScale.S(12), panelY + UiScale.S(78), panelW - UiScale.S(24), UiScale.S(32));
        _ui.Fill(sb, banner, new Color(220, 170, 55, 40));
        _ui.Border(sb, banner, UiTheme.AccentAmber, -1);

        var font = fonts.Small ?? fonts.Tiny;
        font?.DrawText(sb, "联机需要基金会账号登录（身份校验与统计）", new Vector2(banner.X + UiScale.S(10), banner.Y + UiScale.S(8)), UiTheme.AccentAmber);

        // The login button is right-aligned inside the banner, 12 units from its right edge.
        var loginRect = new Rectangle(banner.Right - UiScale.S(72), banner.Y + UiScale.S(4), UiScale.S(60), UiScale.S(24));
        _ui.DrawButton(sb, fonts, loginRect, "登录", _hit.Hover(loginRect), false, true);
    }

    private void DrawMultiplayerServerRow(SpriteBatch sb, FontSet fonts, ServerListEntry server, int panelX, int panelW, int y, int rowH)
    {
        var row = new Rectangle(panelX + UiScale.S(12), y, panelW - UiScale.S(24), rowH - UiScale.S(4));
        _ui.DrawCard(sb, row, _hit.Hover(row), false);

        var font = fonts.Small ?? fonts.Primary;
        var tiny = fonts.Tiny ?? font;
        // Readiness is evaluated again for each row on every frame.
        var readiness = GetReadiness(server);

        font?.DrawText(sb, TruncateText(server.Name, 28), new Vector2(row.X + UiScale.S(10), row.Y + UiScale.S(8)), UiTheme.TextPrimary);

        string info = $"{server.GameModeDisplayName} · {server.CurrentPlayers}/{server.MaxPlayers} · {RegionDisplayNames.GetLabel(server.Region)}";
        // The community group is appended only when it has visible text, cut to 12 characters.
        if (!string.IsNullOrWhiteSpace(server.CommunityGroup))
            info = info + " · 群：" + TruncateText(server.CommunityGroup, 12);
        tiny?.DrawText(sb, info, new Vector2(row.X + UiScale.S(10), row.Y + UiScale.S(28)), UiTheme.TextSecondary);

        // The readiness message is shown only when the server can be neither joined nor spectated.
        if (readiness.Message != null && !readiness.CanJoin && !readiness.CanSpectate)
            tiny?.DrawText(sb, TruncateText(readiness.Message, 24), new Vector2(row.X + UiScale.S(10), row.Y + UiScale.S(40)), UiTheme.TextMuted);

        // A server with no latency entry gives null, which is passed on to the bar widget.
        int? latency = _mpLatency.GetValueOrDefault(server.ServerId);
        LatencyBarsWidget.Draw(_ui, sb, row.Right - UiScale.S(130), row.Y + UiScale.S(14), UiScale.S(4), UiScale.S(24), UiScale.S(2), latency);

        // The label and the enabled state both come from the same readiness value, so they always
        // describe the same decision.
        string joinLabel = ClientJoinReadinessEvaluator.GetJoinButtonLabel(readiness);
        bool joinEnabled = ClientJoinReadinessEvaluator.IsJoinButtonEnabled(readiness);
        var joinRect = GetMultiplayerJoinButtonRect(row, fonts);
        _ui.DrawButton(sb, fonts, joinRect, joinLabel, _hit.Hover(joinRect), false, joinEnabled);
    }

    private void DrawMultiplayerModPrompt(SpriteBatch sb, FontSet fonts, int screenWidth, int screenHeight)
    {
        // A translucent black fill over the whole screen dims the browser behind the dialog.
        _ui.Fill(sb, new Rectangle(0, 0, screenWidth, screenHeight), new Color(0, 0, 0, 160));

        int dialogW = UiScale.S(480);
        int dialogH = UiScale.S(300);
        int dialogX = (screenWidth - dialogW) / 2;
        int dialogY = (screenHeight - dialogH) / 2;
        var dialog = new Rectangle(dialogX, dialogY, dialogW, dialogH);
        _ui.DrawPanel(sb, dialog, null, false, true);

        var titleFont = fonts.Primary;
        var font = fonts.Small ?? fonts.Primary;
        var tiny = fonts.Tiny ?? font;
        // Either pending value may be null; with null readiness every Count check below is false,
        // so only the cancel button is drawn.
        var readiness = _mpPendingReadiness;
        string serverName = _mpPendingServer?.Name ?? "服务器";

        titleFont?.DrawText(sb, "加入前检查", new Vector2(dialogX + UiScale.S(20), dialogY + UiScale.S(16)), UiTheme.TextPrimary);
        font?.DrawText(sb, TruncateText(serverName, 32), new Vector2(dialogX + UiScale.S(20), dialogY + UiScale.S(44)), UiTheme.TextSecondary);

        int lineY = dialogY + UiScale.S(72);

        // Sections stack from lineY with a 22-unit heading and 16 units per id; two missing mods
        // put the heading at 72, the ids at 94 and 110, and the next section at 126.
        if (readiness?.MissingModIds.Count > 0)
        {
            font?.DrawText(sb, "缺少以下 Mod，请安装到 Mods/ 目录：", new Vector2(dialogX + UiScale.S(20), lineY), UiTheme.AccentRed);
            lineY += UiScale.S(22);
            foreach (string modId in readiness.MissingModIds.Take(6))
            {
                tiny?.DrawText(sb, "· " + modId, new Vector2(dialogX + UiScale.S(24), lineY), UiTheme.TextPrimary);
                lineY += UiScale.S(16);
            }
        }

        if (readiness?.DisabledModIds.Count > 0)
        {
            font?.DrawText(sb, "以下 Mod 须启用：", new Vector2(dialogX + UiScale.S(20), lineY), UiTheme.AccentAmber);
            lineY += UiScale.S(22);
            foreach (string modId in readiness.DisabledModIds.Take(6))
            {
                tiny?.DrawText(sb, "· " + modId, new Vector2(dialogX + UiScale.S(24), lineY), UiTheme.TextPrimary);
                lineY += UiScale.S(16);
            }
        }

        if (readiness?.VersionMismatchModIds.Count > 0)
        {
            font?.DrawText(sb, "Mod 版本不符：", new Vector2(dialogX + UiScale.S(20), lineY), UiTheme.AccentRed);
            lineY += UiScale.S(22);
            // Version mismatches are capped at four ids, against six for the other two lists.
            foreach (string modId in readiness.VersionMismatchModIds.Take(4))
            {
                tiny?.DrawText(sb, "· " + modId, new Vector2(dialogX + UiScale.S(24), lineY), UiTheme.TextPrimary);
                lineY += UiScale.S(16);
            }
        }

        var cancelRect = new Rectangle(dialogX + UiScale.S(20), dialogY + dialogH - UiScale.S(48), UiScale.S(100), UiScale.S(32));
        _ui.DrawButton(sb, fonts, cancelRect, "取消", _hit.Hover(cancelRect), false, true);

        // Only one action button is drawn: when mods are both disabled and missing, the
        // enable-and-join button wins and the return skips the mod panel button.
        if (readiness?.DisabledModIds.Count > 0)
        {
            var enableRect = new Rectangle(dialogX + dialogW - UiScale.S(160), dialogY + dialogH - UiScale.S(48), UiScale.S(140), UiScale.S(32));
            _ui.DrawButton(sb, fonts, enableRect, "启用并加入", _hit.Hover(enableRect), false, true);
            return;
        }

        if (readiness?.MissingModIds.Count > 0)
        {
            var modsRect = new Rectangle(dialogX + dialogW - UiScale.S(160), dialogY + dialogH - UiScale.S(48), UiScale.S(140), UiScale.S(32));
            _ui.DrawButton(sb, fonts, modsRect, "模组面板", _hit.Hover(modsRect), false, true);
        }
    }
}
