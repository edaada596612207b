/*
 * Runs the main menu's account overlay as two passes each frame. An update pass hit-tests clicks
 * against scaled rectangles and changes overlay state, and a draw pass renders the same panel and
 * buttons at matching positions. _accountView chooses between the login or profile panel, the
 * cloud-sync prompt and the logout confirmation, and _accountExtendedView can route the panel to a
 * secondary subview. Every login route goes through the FoundationAccountService given to
 * ConfigureAccount, and its SessionChanged event can raise the cloud-sync prompt. Several async
 * handlers are started without being awaited, so their results reach _accountError, toasts and
 * view state on a later frame.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FontStashSharp;
using FendeZa.Core.Save;
using FendeZa.Multiplayer;
using FendeZa.Platform.Account;
using FendeZa.Platform.Multiplayer;
using FendeZa.Platform.Steam;
using FendeZa.Settings;

namespace FendeZa.UI;

public sealed partial class MainMenuScreen
{
    private bool _ironmanOverwriteConfirm;
    /// <summary>
    /// Which account overlay is shown. None hides it, and both UpdateAccountOverlay and
    /// DrawAccountOverlay return at once in that case.
    /// </summary>
    private AccountView _accountView;
    /// <summary>
    /// Focused login field: 0 is the username, 1 the password and 2 the email. Tab cycles through
    /// them, and clicking one of the three field rows sets it directly.
    /// </summary>
    private int _accountInputTarget;
    /// <summary>
    /// When not None, the update pass sends clicks to UpdateAccountExtendedOverlay. The draw pass
    /// only shows this subview while logged in.
    /// </summary>
    private AccountViewExtended _accountExtendedView;
    private GameStatsSyncService? _statsSync;
    private FendeZa.Settings.GameSettingsSyncService? _settingsSync;
    private View _view;
    private UiRenderer _ui;
    private SaveSlotInfo? _continueSlot;
    private string? _toast;
    private float _toastTimer;
    private float _cursorTimer;
    private float _threatSlider;
    private float _financeSlider;
    private float _ethicsSlider;
    private MultiplayerPhase _mpPhase;
    private bool _mpLoading;
    private string? _mpError;
    private string? _mpStatus;
    private MasterServerClient? _mpClient;
    private MultiplayerSession? _mpSession;
    private ServerListEntry? _mpJoinedServer;
    private ServerListEntry? _mpPendingServer;
    private ClientJoinReadiness? _mpPendingReadiness;
    private DateTime _mpLastRefresh = DateTime.MinValue;
    private DateTime _mpLastLatencyProbe = DateTime.MinValue;
    private string? _mpPendingKickPlayerId;
    private string? _mpAdminMessage;
    private CancellationTokenSource? _mpLatencyProbeCts;
    private string _mpRegionFilter = "";
    private int _mpRegionFilterIndex;
    private int _mpModeFilterIndex;
    private int _mpSortIndex;
    private bool _mpJoinableOnly = true;
    private bool _mpSearchFocused;
    private MainMenuAction _mpPendingAction;
    private FontSet? _mpLastFonts;
    private PlatformView _platformView;
    private int _replayFrameIndex;
    private ReplaySession? _activeReplay;
    private int _selectedCloudSlot;
    /// <summary>
    /// May be null. The cloud-sync prompt is then never raised, and its buttons close it without
    /// saving anything.
    /// </summary>
    private FendeZa.Settings.GameSettings? _gameSettings;
    private Action? _applySettings;
    /// <summary>
    /// Root path passed to GameSettingsStore and CloudEncryptionStore. When it is null, this
    /// overlay writes to neither store, and settings changes stay in memory only.
    /// </summary>
    private string? _gameRoot;

    /// <summary>
    /// True for every open subview, including the cloud-sync prompt and the logout confirmation,
    /// not just the login panel.
    /// </summary>
    public bool IsAccountOverlayOpen => _accountView != AccountView.None;

    public FoundationAccountService? Account { get; private set; }

    /// <summary>
    /// Stores the service and hooks the session event, so a login by any route (password, callback,
    /// OAuth, Steam) can open the cloud-sync prompt.
    /// </summary>
    public void ConfigureAccount(FoundationAccountService account)
    {
        Account = account;
        account.SessionChanged += OnAccountSessionChanged;
    }

    private void RefreshCloudProvider()
    {
        RefreshCloudProviderWithSettings();
    }

    /// <summary>
    /// The property pattern is false when _gameSettings is null, so the prompt needs both a
    /// logged-in session and settings not yet acknowledged. Both prompt buttons set the
    /// acknowledgement, so the prompt appears once per settings file.
    /// </summary>
    private void OnAccountSessionChanged()
    {
        if (Account?.IsLoggedIn == true && _gameSettings is { CloudSyncPromptAcknowledged: false })
        {
            _accountView = AccountView.CloudSyncPrompt;
        }
    }

    /// <summary>
    /// Returns false when there is no account service or when the service rejects the URI; a
    /// rejection only shows a toast if its error text is non-blank. On success it refreshes the
    /// cloud provider, starts a profile refresh it does not wait for, and greets the user.
    /// </summary>
    public bool TryHandleAuthCallback(string uri)
    {
        if (Account == null)
        {
            return false;
        }

        if (!Account.TryHandleAuthCallbackUri(uri, out string? error))
        {
            if (!string.IsNullOrWhiteSpace(error))
            {
                ShowToast(error!);
            }

            return false;
        }

        RefreshCloudProvider();
        Account?.RefreshProfileAsync();
        // If the session has no display name, the concatenation yields only the prefix text.
        ShowToast("已登录：" + Account.CurrentSession?.DisplayName);
        return true;
    }

    private MainMenuAction UpdateAccountOverlay(int screenWidth, int screenHeight)
    {
        if (_accountView == AccountView.None)
        {
            return MainMenuAction.None;
        }

        // Update and draw both build this same 480×540 scaled panel, tall enough for 发送魔法链接 and
        // up to three OAuth rows above 返回. Every hit rectangle below is positioned relative to it
        // and must stay in step with the matching rectangle in DrawAccountOverlay, or clicks land
        // off the drawn buttons.
        Rectangle panel = CenterPanel(screenWidth, screenHeight, UiScale.S(480), UiScale.S(540));

        // The prompt and logout confirmation ignore _accountExtendedView. Only the default case
        // (the ordinary panel) can pass control to the extended subview.
        switch (_accountView)
        {
            case AccountView.CloudSyncPrompt:
                return UpdateCloudSyncPrompt(panel);
            case AccountView.LogoutConfirm:
                return UpdateLogoutConfirm(panel);
            default:
                if (_accountExtendedView != AccountViewExtended.None)
                {
                    return UpdateAccountExtendedOverlay(panel);
                }

                return UpdateAccountPanel(panel);
        }
    }

    /// <summary>
    /// The close button is tested first; clicking it closes the overlay and returns Back, so no
    /// other button is tested that frame. When logged in, the method returns before the login rows
    /// are tested, so those rectangles are inert even though some overlap the profile buttons.
    /// </summary>
    private MainMenuAction UpdateAccountPanel(Rectangle panel)
    {
        Rectangle closeButton = new(panel.X + UiScale.S(16), panel.Bottom - UiScale.S(44), UiScale.S(100), UiScale.S(32));
        if (_hit.Click(closeButton))
        {
            _accountView = AccountView.None;
            return MainMenuAction.Back;
        }

        if (Account?.IsLoggedIn == true)
        {
            Rectangle logout = new(panel.X + UiScale.S(20), panel.Bottom - UiScale.S(96), panel.Width - UiScale.S(40), UiScale.S(36));
            if (_hit.Click(logout))
            {
                _accountView = AccountView.LogoutConfirm;
            }

            Rectangle sessions = new(panel.X + UiScale.S(20), panel.Y + UiScale.S(148), panel.Width - UiScale.S(40), UiScale.S(32));
            if (_hit.Click(sessions))
            {
                // The session list loads in the background while the subview opens at once, so it
                // can first show before any data has arrived.
                LoadSessionsAsync();
                _accountExtendedView = AccountViewExtended.Sessions;
            }

            Rectangle rebind = new(panel.X + UiScale.S(20), panel.Y + UiScale.S(186), panel.Width - UiScale.S(40), UiScale.S(32));
            if (_hit.Click(rebind))
            {
                try
                {
                    // Rebinding reuses the browser login flow with the current display name.
                    // Exceptions from starting it become toasts instead of escaping the update
                    // loop.
                    Account!.BeginBrowserLogin(Account.CurrentSession?.DisplayName);
                    ShowToast("已在浏览器打开绑定页…");
                }
                catch (Exception ex)
                {
                    ShowToast(ex.Message);
                }
            }

            // Hit-tested only when the Steam runtime is present, matching the condition the draw
            // pass uses for the 关联 Steam button.
            if (SteamAccountLinker.IsSteamRuntimeAvailable())
            {
                Rectangle steamLink = new(panel.X + UiScale.S(20), panel.Y + UiScale.S(224), panel.Width - UiScale.S(40), UiScale.S(32));
                if (_hit.Click(steamLink))
                {
                    LinkSteamAsync();
                }
            }

            // Checked after the buttons above, so a click on 活跃设备 hands control to the subview in
            // the same frame it opens.
            if (_accountExtendedView != AccountViewExtended.None)
            {
                return UpdateAccountExtendedOverlay(panel);
            }

            return MainMenuAction.None;
        }

        int y = panel.Y + UiScale.S(380);
        // At most three providers get rows, 36 scaled units apart starting at Y+380, below
        // 发送魔法链接. At scale 1 they sit at Y+380, Y+416 and Y+452.
        foreach (OAuthProviderInfo provider in (Account?.OAuthProviders ?? Array.Empty<OAuthProviderInfo>()).Take(3))
        {
            Rectangle row = new(panel.X + UiScale.S(20), y, panel.Width - UiScale.S(40), UiScale.S(32));
            if (_hit.Click(row))
            {
                try
                {
                    // Starting OAuth is wrapped like the browser login: a throw from
                    // BeginOAuthLogin becomes a toast naming nothing but the exception message.
                    Account?.BeginOAuthLogin(provider.Id);
                    ShowToast("正在打开 " + provider.Label + " 登录…");
                }
                catch (Exception ex)
                {
                    ShowToast(ex.Message);
                }
            }

            y += UiScale.S(36);
        }

        if (SteamAccountLinker.IsSteamRuntimeAvailable() && Account?.IsLoggedIn != true)
        {
            Rectangle steamLogin = new(panel.X + UiScale.S(20), panel.Y + UiScale.S(276), panel.Width - UiScale.S(40), UiScale.S(32));
            if (_hit.Click(steamLogin))
            {
                SteamLoginAsync();
            }
        }

        // Both rows are 40 units tall, at Y+180 and Y+232, and must match the 用户名密码登录 and 官网一键登录
        // buttons drawn later.
        Rectangle passwordRow = new(panel.X + UiScale.S(20), panel.Y + UiScale.S(180), panel.Width - UiScale.S(40), UiScale.S(40));
        Rectangle browserRow = new(panel.X + UiScale.S(20), panel.Y + UiScale.S(232), panel.Width - UiScale.S(40), UiScale.S(40));
        if (_hit.Click(passwordRow))
        {
            // Not awaited. Validation and server errors appear later in _accountError rather than
            // being returned here.
            _ = LoginWithPasswordAsync();
        }

        if (_hit.Click(browserRow))
        {
            try
            {
                Account?.BeginBrowserLogin(Environment.UserName);
                ShowToast("已在浏览器打开官网绑定…");
            }
            catch (Exception ex)
            {
                ShowToast(ex.Message);
            }
        }

        Rectangle magicLink = new(panel.X + UiScale.S(20), panel.Y + UiScale.S(340), panel.Width - UiScale.S(40), UiScale.S(32));
        if (_hit.Click(magicLink))
        {
            _ = SendMagicLinkAsync();
        }

        // The three field rows are each 22 units tall and touch edge to edge. At scale 1 they span
        // Y+52 to Y+74, Y+74 to Y+96 and Y+96 to Y+118, covering the field texts drawn at Y+56,
        // Y+78 and Y+100.
        if (_hit.Click(new Rectangle(panel.X + UiScale.S(20), panel.Y + UiScale.S(52), panel.Width - UiScale.S(40), UiScale.S(22))))
        {
            _accountInputTarget = 0;
        }

        if (_hit.Click(new Rectangle(panel.X + UiScale.S(20), panel.Y + UiScale.S(74), panel.Width - UiScale.S(40), UiScale.S(22))))
        {
            _accountInputTarget = 1;
        }

        if (_hit.Click(new Rectangle(panel.X + UiScale.S(20), panel.Y + UiScale.S(96), panel.Width - UiScale.S(40), UiScale.S(22))))
        {
            _accountInputTarget = 2;
        }

        return MainMenuAction.None;
    }

    private async Task SendMagicLinkAsync()
    {
        if (Account == null)
        {
            return;
        }

        string email = (_accountEmail.Length > 0 ? _accountEmail : _accountUsername).Trim();
        if (!email.Contains('@'))
        {
            _accountError = "请输入已绑定账号的邮箱";
            return;
        }

        // Cooldown measured from the last successful send. For example, a second click 45 seconds
        // later gets the wait toast, and one at 61 seconds goes through.
        if ((DateTime.UtcNow - _magicLinkSentUtc).TotalSeconds < 60)
        {
            ShowToast("请稍后再试（60 秒内仅可发送一次）");
            return;
        }

        (bool sent, string? error) = await Account.RequestMagicLinkAsync(email);
        if (!sent)
        {
            _accountError = error ?? "发送失败";
            return;
        }

        // The timestamp is set only after the server accepts the request, so a failed send starts
        // no cooldown.
        _magicLinkSentUtc = DateTime.UtcNow;
        _accountError = "";
        ShowToast("若邮箱已绑定账号，请查收登录链接邮件");
    }

    /// <summary>
    /// Both fields must be non-blank. The username is trimmed before it is sent, but the password
    /// is sent exactly as typed.
    /// </summary>
    private async Task LoginWithPasswordAsync()
    {
        if (Account == null)
        {
            return;
        }

        if (string.IsNullOrWhiteSpace(_accountUsername) || string.IsNullOrWhiteSpace(_accountPassword))
        {
            _accountError = "请输入账号和密码";
            return;
        }

        (bool success, string? error) = await Account.LoginWithPasswordAsync(_accountUsername.Trim(), _accountPassword);
        if (!success)
        {
            _accountError = error ?? "登录失败";
            return;
        }

        // With cloud encryption on, the password is also kept as the passphrase, which a session
        // restored after a restart (it has no password) encrypts and decrypts cloud saves with.
        if (_gameRoot != null && (_gameSettings?.CloudEncryptionEnabled ?? true))
        {
            var encryption = CloudEncryptionStore.Load(_gameRoot);
            encryption.SetPassphrase(_accountPassword);
            CloudEncryptionStore.Save(_gameRoot, encryption);
        }

        // Cleared only on success. After a failed login the typed password stays, so the user can
        // retry without retyping it.
        _accountPassword = "";
        _accountError = "";
        RefreshCloudProviderWithSettings();
        Account.RefreshProfileAsync();
        ShowToast("欢迎，" + Account.CurrentSession?.DisplayName);
    }

    /// <summary>
    /// The two buttons share a row: 140 units wide at X+20 and X+176, leaving a 16-unit gap. They
    /// mirror the 启用 and 暂不 buttons drawn in DrawAccountOverlay. Both set
    /// CloudSyncPromptAcknowledged and differ only in the CloudSyncEnabled value.
    /// </summary>
    private MainMenuAction UpdateCloudSyncPrompt(Rectangle panel)
    {
        Rectangle enable = new(panel.X + UiScale.S(20), panel.Bottom - UiScale.S(96), UiScale.S(140), UiScale.S(36));
        Rectangle skip = new(panel.X + UiScale.S(176), panel.Bottom - UiScale.S(96), UiScale.S(140), UiScale.S(36));
        if (_hit.Click(enable))
        {
            if (_gameSettings != null)
            {
                _gameSettings.CloudSyncEnabled = true;
                _gameSettings.CloudSyncPromptAcknowledged = true;
                if (_gameRoot != null)
                {
                    GameSettingsStore.Save(_gameRoot, _gameSettings);
                }
            }

            _accountView = AccountView.None;
            ShowToast("已启用云同步。");
        }

        if (_hit.Click(skip))
        {
            if (_gameSettings != null)
            {
                _gameSettings.CloudSyncEnabled = false;
                _gameSettings.CloudSyncPromptAcknowledged = true;
                if (_gameRoot != null)
                {
                    GameSettingsStore.Save(_gameRoot, _gameSettings);
                }
            }

            _accountView = AccountView.None;
            ShowToast("可在设置中稍后启用云同步。");
        }

        return MainMenuAction.None;
    }

    /// <summary>
    /// The 28-unit toggle row at Y+140 covers the checkbox line drawn at the same height. Cancel
    /// returns to the panel rather than closing the overlay.
    /// </summary>
    private MainMenuAction UpdateLogoutConfirm(Rectangle panel)
    {
        Rectangle toggle = new(panel.X + UiScale.S(20), panel.Y + UiScale.S(140), panel.Width - UiScale.S(40), UiScale.S(28));
        if (_hit.Click(toggle))
        {
            _logoutClearCloudCache = !_logoutClearCloudCache;
        }

        Rectangle confirm = new(panel.X + UiScale.S(20), panel.Bottom - UiScale.S(96), UiScale.S(140), UiScale.S(36));
        Rectangle cancel = new(panel.X + UiScale.S(176), panel.Bottom - UiScale.S(96), UiScale.S(140), UiScale.S(36));
        if (_hit.Click(confirm))
        {
            // Logout runs in the background, and the confirmation stays on screen until
            // LogoutAsync closes the overlay after the service finishes.
            _ = LogoutAsync();
        }

        if (_hit.Click(cancel))
        {
            _accountView = AccountView.Panel;
        }

        return MainMenuAction.None;
    }

    /// <summary>
    /// Passes the checkbox choice on to the service, and refreshes the cloud provider only after
    /// logout has completed.
    /// </summary>
    private async Task LogoutAsync()
    {
        if (Account == null)
        {
            return;
        }

        await Account.LogoutAsync(_logoutClearCloudCache);
        RefreshCloudProvider();
        _accountView = AccountView.None;
        ShowToast("已登出。");
    }

    private void DrawAccountOverlay(SpriteBatch sb, FontSet fonts, int screenWidth, int screenHeight)
    {
        if (_accountView == AccountView.None)
        {
            return;
        }

        // Dims the whole screen with black at alpha 140 of 255 before drawing the same 480×540
        // panel used for hit-testing.
        _ui.Fill(sb, new Rectangle(0, 0, screenWidth, screenHeight), new Color(0, 0, 0, 140));
        Rectangle panel = CenterPanel(screenWidth, screenHeight, UiScale.S(480), UiScale.S(540));
        _ui.DrawPanel(sb, panel);
        // Each font falls back to the next smaller one. The null-conditional draw calls then skip
        // text when both fonts in a pair are missing.
        SpriteFontBase titleFont = fonts.Primary ?? fonts.Small;
        SpriteFontBase bodyFont = fonts.Small ?? fonts.Tiny;

        switch (_accountView)
        {
            case AccountView.CloudSyncPrompt:
                titleFont?.DrawText(sb, "启用云同步？", new Vector2(panel.X + UiScale.S(20), panel.Y + UiScale.S(16)), UiTheme.TextPrimary);
                bodyFont?.DrawText(sb, "登录后可自动将存档同步至基金会云端（5 个槽位）。", new Vector2(panel.X + UiScale.S(20), panel.Y + UiScale.S(56)), UiTheme.TextSecondary);
                bodyFont?.DrawText(sb, "未启用时仍可正常本地游玩。", new Vector2(panel.X + UiScale.S(20), panel.Y + UiScale.S(78)), UiTheme.TextMuted);
                _ui.DrawButton(sb, fonts, new Rectangle(panel.X + UiScale.S(20), panel.Bottom - UiScale.S(96), UiScale.S(140), UiScale.S(36)), "启用", false, false);
                _ui.DrawButton(sb, fonts, new Rectangle(panel.X + UiScale.S(176), panel.Bottom - UiScale.S(96), UiScale.S(140), UiScale.S(36)), "暂不", false, false);
                break;
            case AccountView.LogoutConfirm:
                titleFont?.DrawText(sb, "确认登出？", new Vector2(panel.X + UiScale.S(20), panel.Y + UiScale.S(16)), UiTheme.TextPrimary);
                bodyFont?.DrawText(sb, _logoutClearCloudCache ? "☑ 同时清除本地云缓存副本" : "☐ 同时清除本地云缓存副本", new Vector2(panel.X + UiScale.S(20), panel.Y + UiScale.S(140)), UiTheme.TextSecondary);
                _ui.DrawButton(sb, fonts, new Rectangle(panel.X + UiScale.S(20), panel.Bottom - UiScale.S(96), UiScale.S(140), UiScale.S(36)), "登出", false, false);
                _ui.DrawButton(sb, fonts, new Rectangle(panel.X + UiScale.S(176), panel.Bottom - UiScale.S(96), UiScale.S(140), UiScale.S(36)), "取消", false, false);
                break;
            default:
                titleFont?.DrawText(sb, "基金会账号", new Vector2(panel.X + UiScale.S(20), panel.Y + UiScale.S(16)), UiTheme.TextPrimary);
                if (Account?.IsLoggedIn == true)
                {
                    AccountSession session = Account.CurrentSession!;
                    AccountProfile? prof = Account.Profile;
                    // Unknown frames, silver frames and a null profile all give TextAccent, since
                    // the discard arm matches a null frame too. Only gold and bronze change the
                    // colour.
                    Color nameColor = prof?.AvatarFrame switch
                    {
                        "sponsor_gold" => UiTheme.AccentGreen,
                        "sponsor_silver" => UiTheme.TextAccent,
                        "sponsor_bronze" => new Color(200, 160, 80),
                        _ => UiTheme.TextAccent,
                    };

                    // A card is drawn behind the header only when the profile has an avatar frame.
                    // It spans Y+12 to Y+100 at scale 1.
                    if (prof?.AvatarFrame != null)
                    {
                        Rectangle frame = new(panel.X + UiScale.S(12), panel.Y + UiScale.S(12), panel.Width - UiScale.S(24), UiScale.S(88));
                        _ui.DrawCard(sb, frame, false, false);
                    }

                    bodyFont?.DrawText(sb, $"{session.DisplayName} (@{session.Username})", new Vector2(panel.X + UiScale.S(20), panel.Y + UiScale.S(56)), nameColor);
                    // A linked sponsor shows its tier; otherwise the service formats the badge. An
                    // active title is appended, so tier T with title N reads "赞助 · T · N".
                    string badge = prof?.Sponsor.Linked == true ? $"赞助 · {prof.Sponsor.TierName}" : Account.FormatSponsorBadge();
                    if (prof?.ActiveTitleName != null)
                    {
                        badge += $" · {prof.ActiveTitleName}";
                    }

                    bodyFont?.DrawText(sb, badge, new Vector2(panel.X + UiScale.S(20), panel.Y + UiScale.S(78)), UiTheme.TextMuted);
                    // The expiry is stored in UTC and shown in local time.
                    bodyFont?.DrawText(sb, $"会话有效期至 {session.ExpiresAtUtc.ToLocalTime():yyyy-MM-dd HH:mm}", new Vector2(panel.X + UiScale.S(20), panel.Y + UiScale.S(100)), UiTheme.TextMuted);
                    string? statsLine = _statsSync?.FormatSummary();
                    if (!string.IsNullOrWhiteSpace(statsLine))
                    {
                        bodyFont?.DrawText(sb, statsLine!, new Vector2(panel.X + UiScale.S(20), panel.Y + UiScale.S(122)), UiTheme.TextMuted);
                    }
                    _ui.DrawButton(sb, fonts, new Rectangle(panel.X + UiScale.S(20), panel.Y + UiScale.S(148), panel.Width - UiScale.S(40), UiScale.S(32)), "活跃设备", false, false);
                    _ui.DrawButton(sb, fonts, new Rectangle(panel.X + UiScale.S(20), panel.Y + UiScale.S(186), panel.Width - UiScale.S(40), UiScale.S(32)), "浏览器重新绑定", false, false);
                    if (SteamAccountLinker.IsSteamRuntimeAvailable())
                    {
                        _ui.DrawButton(sb, fonts, new Rectangle(panel.X + UiScale.S(20), panel.Y + UiScale.S(224), panel.Width - UiScale.S(40), UiScale.S(32)), "关联 Steam", false, false);
                    }

                    // Drawn at Bottom-96 across the panel width, the same rectangle
                    // UpdateAccountPanel tests for logout.
                    _ui.DrawButton(sb, fonts, new Rectangle(panel.X + UiScale.S(20), panel.Bottom - UiScale.S(96), panel.Width - UiScale.S(40), UiScale.S(36)), "登出", false, false);
                    // Drawn last so the subview sits on top of the profile buttons.
                    if (_accountExtendedView != AccountViewExtended.None)
                    {
                        DrawAccountExtendedOverlay(sb, fonts, panel);
                    }
                }
                else
                {
                    // The focused field, chosen by _accountInputTarget, is drawn in the accent
                    // colour.
                    bodyFont?.DrawText(sb, $"账号: {(_accountUsername.Length > 0 ? _accountUsername : "（键入用户名）")}", new Vector2(panel.X + UiScale.S(20), panel.Y + UiScale.S(56)), _accountInputTarget == 0 ? UiTheme.TextAccent : UiTheme.TextSecondary);
                    // Shows at most eight asterisks, so a 12-character password displays as eight
                    // and its length is not revealed past eight.
                    bodyFont?.DrawText(sb, $"密码: {new string('*', Math.Min(8, _accountPassword.Length))}", new Vector2(panel.X + UiScale.S(20), panel.Y + UiScale.S(78)), _accountInputTarget == 1 ? UiTheme.TextAccent : UiTheme.TextSecondary);
                    bodyFont?.DrawText(sb, $"邮箱: {(_accountEmail.Length > 0 ? _accountEmail : "（魔法链接）")}", new Vector2(panel.X + UiScale.S(20), panel.Y + UiScale.S(100)), _accountInputTarget == 2 ? UiTheme.TextAccent : UiTheme.TextSecondary);
                    if (!string.IsNullOrWhiteSpace(_accountError))
                    {
                        bodyFont?.DrawText(sb, _accountError!, new Vector2(panel.X + UiScale.S(20), panel.Y + UiScale.S(122)), UiTheme.AccentRed);
                    }

                    _ui.DrawButton(sb, fonts, new Rectangle(panel.X + UiScale.S(20), panel.Y + UiScale.S(180), panel.Width - UiScale.S(40), UiScale.S(40)), "用户名密码登录", false, false);
                    _ui.DrawButton(sb, fonts, new Rectangle(panel.X + UiScale.S(20), panel.Y + UiScale.S(232), panel.Width - UiScale.S(40), UiScale.S(40)), "官网一键登录", false, false);
                    _ui.DrawButton(sb, fonts, new Rectangle(panel.X + UiScale.S(20), panel.Y + UiScale.S(340), panel.Width - UiScale.S(40), UiScale.S(32)), "发送魔法链接", false, false);
                    if (SteamAccountLinker.IsSteamRuntimeAvailable())
                    {
                        _ui.DrawButton(sb, fonts, new Rectangle(panel.X + UiScale.S(20), panel.Y + UiScale.S(276), panel.Width - UiScale.S(40), UiScale.S(32)), "Steam 登录", false, false);
                    }

                    // Uses the same start (Y+380) and 36-unit step as the update pass, so each
                    // drawn provider button lines up with its hit row.
                    int oauthY = panel.Y + UiScale.S(380);
                    foreach (OAuthProviderInfo provider in (Account?.OAuthProviders ?? Array.Empty<OAuthProviderInfo>()).Take(3))
                    {
                        _ui.DrawButton(sb, fonts, new Rectangle(panel.X + UiScale.S(20), oauthY, panel.Width - UiScale.S(40), UiScale.S(32)), provider.Label + " 登录", false, false);
                        oauthY += UiScale.S(36);
                    }

                    bodyFont?.DrawText(sb, "提示：Tab 切换 账号/密码/邮箱 输入框", new Vector2(panel.X + UiScale.S(20), panel.Y + UiScale.S(144)), UiTheme.TextMuted);
                }

                _ui.DrawButton(sb, fonts, new Rectangle(panel.X + UiScale.S(16), panel.Bottom - UiScale.S(44), UiScale.S(100), UiScale.S(32)), "返回", false, false);
                break;
        }
    }

    /// <summary>
    /// Input is accepted only on the login panel while logged out. Backspace and Tab are handled
    /// before any field, Tab wrapping from 2 back to 0. Other control characters are dropped, and
    /// the fields are capped at 32, 64 and 64 characters.
    /// </summary>
    public void HandleAccountTextInput(char character)
    {
        if (_accountView != AccountView.Panel || Account?.IsLoggedIn == true)
        {
            return;
        }

        if (character == '\b')
        {
            HandleAccountBackspace();
        }
        else if (character == '\t')
        {
            _accountInputTarget = (_accountInputTarget + 1) % 3;
        }
        else if (_accountInputTarget == 0)
        {
            if (!char.IsControl(character) && _accountUsername.Length < 32)
            {
                _accountUsername += character;
            }
        }
        else if (_accountInputTarget == 1)
        {
            if (!char.IsControl(character) && _accountPassword.Length < 64)
            {
                _accountPassword += character;
            }
        }
        else if (_accountInputTarget == 2)
        {
            if (!char.IsControl(character) && _accountEmail.Length < 64)
            {
                _accountEmail += character;
            }
        }
    }

    /// <summary>
    /// Target 2 edits the email and 1 the password; any other value edits the username. An empty
    /// field is left unchanged.
    /// </summary>
    public void HandleAccountBackspace()
    {
        if (_accountView != AccountView.Panel || Account?.IsLoggedIn == true)
        {
            return;
        }

        if (_accountInputTarget == 2)
        {
            if (_accountEmail.Length > 0)
            {
                _accountEmail = _accountEmail[..^1];
            }
        }
        else if (_accountInputTarget == 1)
        {
            if (_accountPassword.Length > 0)
            {
                _accountPassword = _accountPassword[..^1];
            }
        }
        else if (_accountUsername.Length > 0)
        {
            _accountUsername = _accountUsername[..^1];
        }
    }

    public void ConfigureStatsSync(GameStatsSyncService statsSync)
    {
        // Supplies the summary line the logged-in panel shows at Y+122 when it is non-blank.
        _statsSync = statsSync;
    }

    public void ConfigureSettingsSync(FendeZa.Settings.GameSettingsSyncService settingsSync)
    {
        _settingsSync = settingsSync;
    }

    /// <summary>
    /// Not awaited; the OAuth rows update on a later frame once the provider list changes.
    /// </summary>
    public void RefreshAccountProviders()
    {
        Account?.RefreshOAuthProvidersAsync();
    }

    /// <summary>
    /// The "as" cast yields null when the registered provider is not a RemoteCloudSaveProvider, so
    /// callers must handle a local-only setup.
    /// </summary>
    private RemoteCloudSaveProvider? GetRemoteCloud()
    {
        return FendeZa.Core.Platform.CloudSaveProviderRegistry.Current as RemoteCloudSaveProvider;
    }
}
