/*
 * Runs three parts of the main menu: new-game difficulty options, the footer buttons, and the
 * multiplayer lobby's server data. For new games, a pending difficulty profile and three slider
 * fields are kept in step. Update and Draw both rebuild the same layout from the screen size, so
 * the drawn rectangles are the ones tested for clicks. Start copies the sliders and a seed into
 * the profile. The lobby creates its master-server client lazily and fetches the server list. It
 * caches mode manifests and per-server join readiness, gates joining on a validated login, and
 * runs one cancellable latency probe at a time.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FendeZa.Core;
using FendeZa.Core.Save;
using FendeZa.Core.Simulation;
using FendeZa.Multiplayer;
using FendeZa.Platform.Account;
using FendeZa.Platform.Multiplayer;

namespace FendeZa.UI;

/// <summary>Main menu surface.</summary>
public sealed partial class MainMenuScreen
{
    // ── New game options ──


    public void ResetNewGameOptions()
    {
        // Also clears the daily flag and any pending overwrite confirmation, then syncs the
        // sliders to the default preset so the fields and the profile agree.
        PendingDifficultyProfile = DifficultyProfile.CreateDefault();
        PendingDailyChallenge = false;
        _ironmanOverwriteConfirm = false;
        ApplyPresetSliders(PendingDifficultyProfile.Preset);
    }

    /// <summary>
    /// Writes the preset's three values into both the slider fields and the pending profile so they
    /// stay equal. Ironman, seed and daily fields on the profile are left as they are.
    /// </summary>
    private void ApplyPresetSliders(DifficultyPreset preset)
    {
        var p = DifficultyProfile.ForPreset(preset);
        _threatSlider = p.ThreatIntensity;
        _financeSlider = p.FinancePressure;
        _ethicsSlider = p.EthicsFrequency;
        PendingDifficultyProfile.Preset = preset;
        PendingDifficultyProfile.ThreatIntensity = _threatSlider;
        PendingDifficultyProfile.FinancePressure = _financeSlider;
        PendingDifficultyProfile.EthicsFrequency = _ethicsSlider;
    }

    /// <summary>
    /// Returns StartNewGameWithProfile or Back on those buttons and None otherwise; at most one of
    /// Start or Back acts per call because each returns.
    /// </summary>
    private MainMenuAction UpdateNewGameOptions(int screenWidth, int screenHeight)
    {
        var layout = GetNewGameOptionsLayout(screenWidth, screenHeight);
        // The else-if allows one preset step per frame; clicking the value box steps forward like
        // the right arrow.
        if (_hit.Click(layout.PresetLeft)) CyclePreset(-1);
        else if (_hit.Click(layout.PresetRight) || _hit.Click(layout.PresetValue)) CyclePreset(1);

        // Sliders only react under Custom; other presets keep the fixed values ApplyPresetSliders
        // wrote.
        if (PendingDifficultyProfile.Preset == DifficultyPreset.Custom)
        {
            AdjustSlider(layout.ThreatLeft, layout.ThreatRight, ref _threatSlider, v => PendingDifficultyProfile.ThreatIntensity = v);
            AdjustSlider(layout.FinanceLeft, layout.FinanceRight, ref _financeSlider, v => PendingDifficultyProfile.FinancePressure = v);
            AdjustSlider(layout.EthicsLeft, layout.EthicsRight, ref _ethicsSlider, v => PendingDifficultyProfile.EthicsFrequency = v);
        }

        // Turning Ironman on clears the daily challenge; turning it off leaves the daily flag
        // unchanged.
        if (_hit.Click(layout.IronmanToggle))
        {
            PendingDifficultyProfile.IronmanEnabled = !PendingDifficultyProfile.IronmanEnabled;
            if (PendingDifficultyProfile.IronmanEnabled)
                PendingDailyChallenge = false;
        }

        if (_hit.Click(layout.StartRect))
        {
            // Two-click guard: with an existing Ironman save, the first Start sets the flag, shows
            // a toast and returns None; the next Start proceeds. With no game root the file check
            // is skipped and Start goes straight through.
            if (PendingDifficultyProfile.IronmanEnabled
                && _gameRoot is not null
                && File.Exists(SavePaths.Ironman(_gameRoot))
                && !_ironmanOverwriteConfirm)
            {
                _ironmanOverwriteConfirm = true;
                ShowToast("再次点击「开始游戏」确认覆盖 Ironman 存档。");
                return MainMenuAction.None;
            }

            CommitNewGameProfile();
            return MainMenuAction.StartNewGameWithProfile;
        }

        if (_hit.Click(layout.BackRect))
        {
            // Leaving the view cancels any half-finished overwrite confirmation.
            _view = View.Main;
            _ironmanOverwriteConfirm = false;
            return MainMenuAction.Back;
        }

        return MainMenuAction.None;
    }

    /// <summary>
    /// Steps through a fixed four-entry order. Example: delta -1 from Standard (index 0) gives (0 -
    /// 1 + 4) % 4 = 3, which is Custom. Adding Length keeps the dividend non-negative, since C# %
    /// keeps the sign of the dividend. A preset not in the list is treated as index 0.
    /// </summary>
    private void CyclePreset(int delta)
    {
        DifficultyPreset[] order =
        [
            DifficultyPreset.Standard,
            DifficultyPreset.Archivist,
            DifficultyPreset.KeterDirector,
            DifficultyPreset.Custom
        ];
        var idx = Array.IndexOf(order, PendingDifficultyProfile.Preset);
        if (idx < 0) idx = 0;
        idx = (idx + delta + order.Length) % order.Length;
        ApplyPresetSliders(order[idx]);
        // Any preset change turns off Ironman and the daily challenge and cancels the overwrite
        // confirmation.
        PendingDifficultyProfile.IronmanEnabled = false;
        PendingDailyChallenge = false;
        _ironmanOverwriteConfirm = false;
    }

    /// <summary>
    /// The value goes through the ref parameter, and the callback writes the new value into the
    /// profile. A lambda cannot capture a ref parameter, so that write needs the callback. Left
    /// takes precedence if both register in one frame.
    /// </summary>
    private void AdjustSlider(Rectangle left, Rectangle right, ref float value, Action<float> apply)
    {
        if (_hit.Click(left))
        {
            // Each click moves the value by 0.05, and ClampSlider keeps it in range.
            value = DifficultyProfile.ClampSlider(value - 0.05f);
            apply(value);
        }
        else if (_hit.Click(right))
        {
            value = DifficultyProfile.ClampSlider(value + 0.05f);
            apply(value);
        }
    }

    /// <summary>
    /// Copies the sliders again so the committed profile matches what was shown, whatever set them.
    /// </summary>
    private void CommitNewGameProfile()
    {
        PendingDifficultyProfile.ThreatIntensity = _threatSlider;
        PendingDifficultyProfile.FinancePressure = _financeSlider;
        PendingDifficultyProfile.EthicsFrequency = _ethicsSlider;
        PendingDifficultyProfile.DailyChallengeEnabled = PendingDailyChallenge;
        // A normal game seeds from Environment.TickCount, milliseconds since startup, which can be
        // negative after wrap-around. A daily game seeds from GetTodaySeed, replacing whatever
        // seed the profile already held.
        if (!PendingDailyChallenge)
            PendingDifficultyProfile.GameSeed = Environment.TickCount;
        else
            PendingDifficultyProfile.GameSeed = DailyChallengeSystem.GetTodaySeed();
        _ironmanOverwriteConfirm = false;
    }

    /// <summary>
    /// Order matters. Reset clears the daily flag before it is set to true. The profile is then
    /// replaced by today's profile, and ApplyPresetSliders overwrites that profile's preset and
    /// three values with Standard while keeping its other fields.
    /// </summary>
    private MainMenuAction TryStartDailyChallenge(int screenWidth, int screenHeight)
    {
        ResetNewGameOptions();
        PendingDailyChallenge = true;
        PendingDifficultyProfile = DailyChallengeSystem.CreateTodayProfile();
        ApplyPresetSliders(DifficultyPreset.Standard);
        _view = View.NewGameOptions;
        ShowToast($"今日挑战 seed：{PendingDifficultyProfile.GameSeed}");
        return MainMenuAction.None;
    }

    /// <summary>
    /// Tiny and Small fall back to Primary. The null-conditional calls skip text when no font is
    /// available.
    /// </summary>
    private void DrawNewGameOptions(SpriteBatch sb, FontSet fonts, int screenWidth, int screenHeight)
    {
        var layout = GetNewGameOptionsLayout(screenWidth, screenHeight);
        var f = fonts.Tiny ?? fonts.Primary;
        var small = fonts.Small ?? fonts.Primary;
        _ui.DrawPanel(sb, layout.Panel, UiTheme.BgPanel, true);
        small?.DrawText(sb, "难度预设", new Vector2(layout.Panel.X + UiScale.S(16), layout.Panel.Y + UiScale.S(12)), UiTheme.TextPrimary);

        DrawSliderRow(sb, fonts, layout.PresetLeft, layout.PresetValue, layout.PresetRight,
            DifficultyModifierSystem.GetPresetDisplayName(PendingDifficultyProfile.Preset));

        // Slider rows are drawn muted unless the preset is Custom, the same condition Update uses
        // to accept slider clicks.
        var customEnabled = PendingDifficultyProfile.Preset == DifficultyPreset.Custom;
        var labelColor = customEnabled ? UiTheme.TextPrimary : UiTheme.TextMuted;
        small?.DrawText(sb, "威胁强度", new Vector2(layout.Panel.X + UiScale.S(16), layout.ThreatRow.Y - UiScale.S(18)), labelColor);
        DrawSliderRow(sb, fonts, layout.ThreatLeft, layout.ThreatValue, layout.ThreatRight, _threatSlider.ToString("0.00"), customEnabled);
        small?.DrawText(sb, "财政压力", new Vector2(layout.Panel.X + UiScale.S(16), layout.FinanceRow.Y - UiScale.S(18)), labelColor);
        DrawSliderRow(sb, fonts, layout.FinanceLeft, layout.FinanceValue, layout.FinanceRight, _financeSlider.ToString("0.00"), customEnabled);
        small?.DrawText(sb, "伦理频率", new Vector2(layout.Panel.X + UiScale.S(16), layout.EthicsRow.Y - UiScale.S(18)), labelColor);
        DrawSliderRow(sb, fonts, layout.EthicsLeft, layout.EthicsValue, layout.EthicsRight, _ethicsSlider.ToString("0.00"), customEnabled);

        var ironmanLabel = (PendingDifficultyProfile.IronmanEnabled ? "☑ " : "☐ ") + "Ironman 单槽（禁读档回溯）";
        f?.DrawText(sb, ironmanLabel, new Vector2(layout.IronmanToggle.X + UiScale.S(8), layout.IronmanToggle.Y + UiScale.S(6)),
            PendingDifficultyProfile.IronmanEnabled ? UiTheme.AccentAmber : UiTheme.TextMuted);

        if (PendingDailyChallenge)
        {
            f?.DrawText(sb, $"每日挑战 · seed {PendingDifficultyProfile.GameSeed}",
                new Vector2(layout.Panel.X + UiScale.S(16), layout.IronmanToggle.Bottom + UiScale.S(8)),
                UiTheme.AccentBlue);
        }

        // Only KeterDirector and Archivist get a description line, placed 72 scaled pixels above
        // the panel bottom.
        if (PendingDifficultyProfile.Preset == DifficultyPreset.KeterDirector)
            f?.DrawText(sb, "Keter 主管：威胁基线 +2 · 拨款 −15%", new Vector2(layout.Panel.X + UiScale.S(16), layout.Panel.Bottom - UiScale.S(72)), UiTheme.AccentAmber);
        else if (PendingDifficultyProfile.Preset == DifficultyPreset.Archivist)
            f?.DrawText(sb, "档案员：更多叙事 · combat 压力下调", new Vector2(layout.Panel.X + UiScale.S(16), layout.Panel.Bottom - UiScale.S(72)), UiTheme.AccentBlue);

        DrawMenuButton(sb, fonts, layout.StartRect, "开始游戏", UiTheme.AccentGreen);
        DrawMenuButton(sb, fonts, layout.BackRect, "返回", UiTheme.TextSecondary);
    }

    /// <summary>
    /// Draws left arrow, value box and right arrow. The label is centred horizontally by its
    /// measured width, which is zero when there is no font.
    /// </summary>
    private void DrawSliderRow(SpriteBatch sb, FontSet fonts, Rectangle left, Rectangle value, Rectangle right, string label, bool enabled = true)
    {
        var smallF = fonts.Tiny ?? fonts.Primary;
        var textColor = enabled ? UiTheme.TextPrimary : UiTheme.TextMuted;
        DrawMenuButton(sb, fonts, left, "◀", UiTheme.TextSecondary, enabled);
        _ui.DrawPanel(sb, value, new Color(0, 0, 0, 60));
        var m = smallF?.MeasureString(label) ?? Vector2.Zero;
        smallF?.DrawText(sb, label, new Vector2(value.X + (value.Width - m.X) / 2f, value.Y + UiScale.S(8)), textColor);
        DrawMenuButton(sb, fonts, right, "▶", UiTheme.TextSecondary, enabled);
    }

    private NewGameOptionsLayout GetNewGameOptionsLayout(int screenWidth, int screenHeight)
    {
        // Width aims for screen width minus 48, bounded to 280–420 scaled pixels. Example at scale
        // 1: width 300 gives max(280, 252) = 280, then min(420, 280) = 280.
        var panelW = Math.Min(UiScale.S(420), Math.Max(UiScale.S(280), screenWidth - UiScale.S(48)));
        var rowH = Math.Max(UiScale.S(32), UiText.ButtonHeight(null, 32));
        var padBtn = Math.Max(UiScale.S(40), UiText.ButtonHeight(null, 40));
        var actionBtnH = Math.Max(UiScale.S(36), UiText.ButtonHeight(null, 36));
        var btnW = UiScale.S(36);
        // The value box is at most 200 wide, shrunk so two arrow buttons and the gaps fit inside
        // the 16-pixel side insets.
        var valW = Math.Min(UiScale.S(200), panelW - UiScale.S(32) - btnW * 2 - UiScale.S(16));
        var y0 = UiScale.S(40);

        // Content-driven panel height (short screens compress the row gaps to fit).
        var rowGap = UiScale.S(28);
        // A local function, not a value, so the height can be recomputed after rowGap shrinks. Its
        // terms must match the row placement below.
        int ContentHeight() =>
            y0                                          // top inset
            + rowH                                       // preset row
            + UiScale.S(36)                              // gap after preset row
            + 3 * (rowH + rowGap)                        // threat / finance / ethics
            + UiScale.S(16)                              // gap to Ironman toggle
            + rowH;                                      // Ironman toggle
        // Space for Start, an 8-pixel gap, Back and a 12-pixel bottom inset.
        var footerReserve = padBtn + UiScale.S(8) + actionBtnH + UiScale.S(12); // start + back buttons
        var panelH = ContentHeight() + UiScale.S(24) + footerReserve;

        var contentRect = MobileSafeArea.GetContentRect(screenWidth, screenHeight);
        var maxPanelH = Math.Max(UiScale.S(280), contentRect.Height - UiScale.S(24));
        // Shrinks the three slider gaps by a quarter of the overflow, never below 10, and then
        // caps the height at the maximum. Example at scale 1 with 32/40/36 button heights: content
        // 336, panelH 456. A 400-high content rect gives max 376 and overflow 80, so rowGap = 10,
        // content 282, panelH = min(376, 402) = 376.
        if (panelH > maxPanelH)
        {
            var overflow = panelH - maxPanelH;
            rowGap = Math.Max(UiScale.S(10), rowGap - overflow / 4);
            panelH = Math.Min(maxPanelH, ContentHeight() + UiScale.S(24) + footerReserve);
        }

        var panelX = contentRect.X + (contentRect.Width - panelW) / 2;
        // Centres vertically inside the safe content area, with at least an 8-pixel top inset when
        // the panel fills it.
        var panelY = contentRect.Y + Math.Max(UiScale.S(8), (contentRect.Height - panelH) / 2);
        var panel = new Rectangle(panelX, panelY, panelW, panelH);
        var x = panel.X + UiScale.S(16);
        int y = panel.Y + y0;

        // Each call hands out a full-width row at y and advances the shared y by row height plus
        // rowGap.
        Rectangle NextRow()
        {
            var rect = new Rectangle(x, y, panelW - UiScale.S(32), rowH);
            y += rowH + rowGap;
            return rect;
        }

        // Matches the preset row: arrow, 8-pixel gap, value box; the plus button sits a further 8
        // pixels past the value box.
        Rectangle SliderValueRect(Rectangle row) => new Rectangle(x + btnW + UiScale.S(8), row.Y, valW, rowH);

        Rectangle SliderPlusRect(Rectangle row) => new Rectangle(x + btnW + valW + UiScale.S(16), row.Y, btnW, rowH);

        // The preset row is placed by hand because it is followed by a fixed 36-pixel gap rather
        // than rowGap, as in ContentHeight.
        var presetLeft = new Rectangle(x, y, btnW, rowH);
        var presetValue = new Rectangle(x + btnW + UiScale.S(8), y, valW, rowH);
        var presetRight = new Rectangle(presetValue.Right + UiScale.S(8), y, btnW, rowH);
        y += rowH + UiScale.S(36);

        var threatRow = NextRow();
        var financeRow = NextRow();
        var ethicsRow = NextRow();
        // The Ironman toggle sits 16 pixels below the ethics row itself, ignoring the trailing
        // rowGap NextRow added.
        var ironmanToggle = new Rectangle(x, ethicsRow.Bottom + UiScale.S(16), panelW - UiScale.S(32), rowH);

        // The footer buttons are anchored to the panel bottom, not the row cursor: Back at the
        // bottom, Start 8 pixels above it.
        var back = new Rectangle(x, panel.Bottom - UiScale.S(12) - actionBtnH, panelW - UiScale.S(32), actionBtnH);
        var start = new Rectangle(x, back.Y - UiScale.S(8) - padBtn, panelW - UiScale.S(32), padBtn);
        return new NewGameOptionsLayout(panel, presetLeft, presetValue, presetRight,
            threatRow, new Rectangle(x, threatRow.Y, btnW, rowH), SliderValueRect(threatRow), SliderPlusRect(threatRow),
            financeRow, new Rectangle(x, financeRow.Y, btnW, rowH), SliderValueRect(financeRow), SliderPlusRect(financeRow),
            ethicsRow, new Rectangle(x, ethicsRow.Y, btnW, rowH), SliderValueRect(ethicsRow), SliderPlusRect(ethicsRow),
            ironmanToggle, start, back);
    }

    // ── Footer buttons ──

    private bool ShouldShowFooter => _view == View.Main && !IsOverlayOpen;

    /// <summary>
    /// Draws nothing outside the main view or while an overlay is open; HandleMainMenuFooterClicks
    /// uses the same check.
    /// </summary>
    private void DrawMainMenuFooter(SpriteBatch sb, FontSet fonts, MainMenuFooterLayout layout)
    {
        if (!ShouldShowFooter)
            return;

        _ui.DrawButton(sb, fonts, layout.Changelog, "更新日志", _hit.Hover(layout.Changelog), false, accent: UiTheme.TextSecondary);
        _ui.DrawButton(sb, fonts, layout.Timeline, "时间线档案", _hit.Hover(layout.Timeline), false, accent: UiTheme.TextSecondary);
        _ui.DrawButton(sb, fonts, layout.SaveLibrary, "存档库", _hit.Hover(layout.SaveLibrary), false, accent: UiTheme.TextSecondary);
        var cloudEnabled = Account?.IsLoggedIn == true;
        // The cloud button is drawn disabled with no hover when not logged in, matching the login
        // check in the click handler.
        _ui.DrawButton(sb, fonts, layout.CloudSaves, "云存档", cloudEnabled && _hit.Hover(layout.CloudSaves), false, cloudEnabled, accent: cloudEnabled ? UiTheme.TextSecondary : UiTheme.TextMuted);
        _ui.DrawButton(sb, fonts, layout.ImportExport, "导入导出", _hit.Hover(layout.ImportExport), false, accent: UiTheme.TextSecondary);
        _ui.DrawButton(sb, fonts, layout.Replays, "突破回放", _hit.Hover(layout.Replays), false, accent: UiTheme.TextSecondary);
        var accountLabel = Account?.IsLoggedIn == true ? "账号 · " + Account.CurrentSession?.Username : "账号";
        _ui.DrawButton(sb, fonts, layout.Account, accountLabel, _hit.Hover(layout.Account), false, accent: UiTheme.TextSecondary);
    }

    /// <summary>
    /// The else-if chain handles at most one footer button per call.
    /// </summary>
    private void HandleMainMenuFooterClicks(MainMenuFooterLayout layout)
    {
        if (!ShouldShowFooter)
            return;

        if (_hit.Click(layout.Changelog))
        {
            _changelog.Open();
        }
        else if (_hit.Click(layout.Timeline) && _gameRoot is not null)
        {
            var path = _continueSlot?.Path;
            _timeline.Open(_gameRoot, path);
        }
        else if (_hit.Click(layout.Account))
        {
            _accountView = AccountView.Panel;
        }
        else if (_hit.Click(layout.SaveLibrary))
        {
            _platformView = PlatformView.SaveLibrary;
            if (_gameRoot is not null) RefreshPlatformData(_gameRoot);
        }
        else if (_hit.Click(layout.CloudSaves))
        {
            // A click while logged out does nothing.
            if (Account?.IsLoggedIn == true)
            {
                _platformView = PlatformView.CloudSaves;
                if (_gameRoot is not null) RefreshPlatformData(_gameRoot);
                RefreshCloudSlots();
            }
        }
        else if (_hit.Click(layout.ImportExport))
        {
            _platformView = PlatformView.ImportExport;
        }
        else if (_hit.Click(layout.Replays))
        {
            _platformView = PlatformView.Replays;
            if (_gameRoot is not null) RefreshPlatformData(_gameRoot);
        }
    }

    // ── Multiplayer lobby ──

    public ServerListEntry? PendingMultiplayerServer => _mpJoinedServer;

    /// <summary>
    /// Hands the session to the caller and clears the field, so a second call returns null.
    /// </summary>
    public MultiplayerSession? ReleaseMultiplayerSession()
    {
        var s = _mpSession;
        _mpSession = null;
        return s;
    }

    /// <summary>
    /// Builds the client once, using the token current at that moment; with no game root no client
    /// exists and callers must check for null.
    /// </summary>
    private void EnsureMultiplayerClient()
    {
        if (_mpClient is not null || string.IsNullOrWhiteSpace(_gameRoot)) return;
        var account = new FoundationAccountService(_gameRoot);
        _mpClient = new MasterServerClient(account.Config.SiteBaseUrl, account.CurrentSession?.Token, "game");
    }

    /// <summary>
    /// Pushes the current login token into the existing client, since the client keeps the token it
    /// was built with.
    /// </summary>
    private void RefreshMultiplayerSessionToken()
    {
        if (_mpClient is null || string.IsNullOrWhiteSpace(_gameRoot)) return;
        var account = new FoundationAccountService(_gameRoot);
        _mpClient.SetSessionToken(account.CurrentSession?.Token);
    }

    /// <summary>
    /// On success replaces the list, rebuilds readiness from scratch and starts a latency probe
    /// without awaiting it. On failure stores the error and empties the list. The loading flag is
    /// always reset.
    /// </summary>
    private async Task RefreshMultiplayerListAsync()
    {
        EnsureMultiplayerClient();
        if (_mpClient is null) return;
        RefreshMultiplayerSessionToken();
        _mpLoading = true;
        _mpError = null;
        try
        {
            var mode = MpModeFilters[_mpModeFilterIndex].Value;
            var list = await _mpClient.GetServersAsync(mode, _mpRegionFilter);
            _mpServers = list ?? [];
            _mpLastRefresh = DateTime.UtcNow;
            _mpReadinessCache.Clear();
            RebuildReadinessCache();
            // int.MaxValue asks for every visible server, so all of them are probed.
            _ = StartLatencyProbeAsync(GetVisibleServers(int.MaxValue));
        }
        catch (Exception ex)
        {
            _mpError = ex.Message;
            _mpServers.Clear();
        }
        finally
        {
            _mpLoading = false;
        }
    }

    /// <summary>
    /// Evaluates each listed server with the current token, version and any cached manifest for its
    /// mode, null if none. A repeated ServerId keeps the last result.
    /// </summary>
    private void RebuildReadinessCache()
    {
        if (string.IsNullOrWhiteSpace(_gameRoot)) return;
        var session = new FoundationAccountService(_gameRoot).CurrentSession?.Token;
        var version = GameMetadata.Version;
        foreach (var server in _mpServers)
        {
            _mpManifestCache.TryGetValue(server.GameModeId, out var manifest);
            _mpReadinessCache[server.ServerId] = ClientJoinReadinessEvaluator.Evaluate(server, _gameRoot, session, version, manifest);
        }
    }

    /// <summary>
    /// Computes and caches readiness on a miss. The session gate runs on every call and is not
    /// cached, so login changes take effect without a rebuild.
    /// </summary>
    private ClientJoinReadiness GetReadiness(ServerListEntry server)
    {
        if (!_mpReadinessCache.TryGetValue(server.ServerId, out var readiness))
        {
            if (string.IsNullOrWhiteSpace(_gameRoot)) return BlockedForLogin();
            var account = new FoundationAccountService(_gameRoot);
            _mpManifestCache.TryGetValue(server.GameModeId, out var manifest);
            readiness = ClientJoinReadinessEvaluator.Evaluate(server, _gameRoot, account.CurrentSession?.Token, GameMetadata.Version, manifest);
            _mpReadinessCache[server.ServerId] = readiness;
        }

        return ApplySessionValidationGate(readiness);
    }

    /// <summary>Block join until login is confirmed with the master server (expired token / wrong account).</summary>
    private ClientJoinReadiness ApplySessionValidationGate(ClientJoinReadiness readiness)
    {
        // A result that already blocks both join and spectate keeps its own reason; otherwise a
        // logged-in, validated session is required.
        if (!readiness.CanJoin && !readiness.CanSpectate)
            return readiness;
        if (Account?.IsLoggedIn == true && _mpSessionValidated)
            return readiness;
        return BlockedForLogin();
    }

    private static ClientJoinReadiness BlockedForLogin() =>
        new()
        {
            CanJoin = false,
            CanSpectate = false,
            BlockReason = JoinBlockReason.NotLoggedIn,
            Message = "请先登录"
        };

    /// <summary>
    /// Fetches manifests only for the distinct coop and faction mode ids, compared
    /// case-insensitively. A failed fetch is dropped so the other modes still load. Readiness is
    /// rebuilt afterwards so new manifests count.
    /// </summary>
    private async Task PrefetchManifestsAsync()
    {
        EnsureMultiplayerClient();
        if (_mpClient is null) return;
        foreach (var modeId in _mpServers.Select(s => s.GameModeId).Distinct(StringComparer.OrdinalIgnoreCase))
        {
            if (_mpManifestCache.ContainsKey(modeId)) continue;
            if (!string.Equals(modeId, "coop", StringComparison.OrdinalIgnoreCase)
                && !string.Equals(modeId, "faction", StringComparison.OrdinalIgnoreCase))
                continue;
            try
            {
                var manifest = await _mpClient.GetModeManifestAsync(modeId);
                if (manifest is not null)
                    _mpManifestCache[modeId] = manifest;
            }
            catch
            {
            }
        }
        RebuildReadinessCache();
    }

    private async Task ValidateSessionOnOpenAsync()
    {
        // Logged-out users are marked unvalidated. Without a client the flag is left as it was.
        if (Account is null || !Account.IsLoggedIn)
        {
            _mpSessionValidated = false;
            return;
        }

        EnsureMultiplayerClient();
        if (_mpClient is null) return;
        try
        {
            var result = await _mpClient.ValidateUserAsync();
            _mpSessionValidated = result?.Ok == true;
            if (!_mpSessionValidated)
            {
                // An invalid session empties the readiness cache so entries are re-evaluated on
                // next access.
                _mpReadinessCache.Clear();
                ShowToast("登录已过期，请重新登录官网账号");
            }
        }
        catch
        {
            // If validation throws, the flag falls back to the local login state rather than
            // blocking.
            _mpSessionValidated = Account.IsLoggedIn;
        }
    }

    /// <summary>
    /// Cancels, disposes and clears the source so the next probe starts fresh; safe to call when
    /// none is running.
    /// </summary>
    private void CancelLatencyProbe()
    {
        _mpLatencyProbeCts?.Cancel();
        _mpLatencyProbeCts?.Dispose();
        _mpLatencyProbeCts = null;
    }

    /// <summary>
    /// Cancels any earlier probe first, so only the latest batch writes latencies. The token is
    /// captured locally, so a later probe replacing the field does not affect this one.
    /// </summary>
    private async Task StartLatencyProbeAsync(IReadOnlyList<ServerListEntry> servers)
    {
        CancelLatencyProbe();
        if (servers.Count == 0) return;
        _mpLatencyProbeCts = new CancellationTokenSource();
        var ct = _mpLatencyProbeCts.Token;
        var targets = servers.Select(s => new LatencyProbeTarget(s.ServerId, s.Host, s.Port)).ToList();
        try
        {
            var results = await LatencyProbeService.ProbeBatchAsync(targets, cancellationToken: ct);
            // Results from a probe cancelled during the await are discarded.
            if (ct.IsCancellationRequested) return;
            foreach (var (id, ms) in results)
                _mpLatency[id] = ms;
            _mpLastLatencyProbe = DateTime.UtcNow;
        }
        catch (OperationCanceledException)
        {
            // ignored
        }
    }
}
