/*
 * Links the game client to a website account and keeps the cached session state in step with local
 * storage and the API client. The constructor loads the config, the saved session and a
 * per-install game account id, and sets the API token only when the saved session is still valid.
 * The login paths that bring back a session (password, callback URI, external payload) all go
 * through ApplySession. ClearSession undoes that state. Both of them update the store and the API
 * token and raise SessionChanged. The profile, quota and cloud key salt are cached apart from the
 * session and fetched after login. Signed flows build a GameAuthSigner payload and send its fields
 * next to the signature, so they need gameAuthSecret in the config.
 */
using System.IO;
using System.Net;

namespace FendeZa.Platform.Account;

/// <summary>游戏内账号服务。</summary>
public sealed class FoundationAccountService
{
    /// <summary>
    /// Root folder for the config, the session store, the meta/game_account_id.txt file and the
    /// CloudCache folder.
    /// </summary>
    private readonly string _gameRoot;
    private readonly AccountConfig _config;
    private readonly AccountSessionStore _store;
    private readonly SiteApiClient _api;
    /// <summary>
    /// Null when logged out. ApplySession and ValidateSessionAsync replace it with a new object
    /// rather than changing it, and ClearSession sets it back to null.
    /// </summary>
    private AccountSession? _session;
    /// <summary>
    /// Set once in the constructor from the id file and reused for every request signed with the
    /// game account id.
    /// </summary>
    private string _gameAccountId;
    private string? _lastPassword;
    private string? _cloudKeySalt;
    private AccountProfile? _profile;
    /// <summary>
    /// Starts empty and is replaced, never set to null, by RefreshOAuthProvidersAsync.
    /// </summary>
    private List<OAuthProviderInfo> _oauthProviders = new();

    /// <summary>请求邮箱魔法链接（需已配置 gameAuthSecret）。</summary>
    public async Task<(bool Ok, string? Error)> RequestMagicLinkAsync(string email)
    {
        // A missing secret gives an error tuple here, while the Begin* browser methods throw
        // InvalidOperationException for the same case.
        var secret = _config.GameAuthSecret;
        if (string.IsNullOrWhiteSpace(secret))
            return (false, "未配置 gameAuthSecret");
        try
        {
            // The display name is the OS user name, and the body repeats the signed payload's
            // fields next to the signature.
            var payload = GameAuthSigner.CreatePayload(_gameAccountId, Environment.UserName);
            var signature = GameAuthSigner.Sign(payload, secret);
            // The response is read as object and discarded; only whether the call throws decides
            // the result.
            await _api.PostJsonAsync<object>(
                "/api/game/magic-link/request",
                new
                {
                    email,
                    gameAccountId = payload.GameAccountId,
                    displayName = payload.DisplayName,
                    timestamp = payload.Timestamp,
                    nonce = payload.Nonce,
                    signature
                });
            return (true, null);
        }
        catch (SiteApiException ex)
        {
            // Both catch branches return the exception message, so API errors and other failures
            // reach the caller the same way.
            return (false, ex.Message);
        }
        catch (Exception ex)
        {
            return (false, ex.Message);
        }
    }

    /// <summary>拉取账号资料与权益（需已登录）。</summary>
    public async Task<(bool Ok, string? Error)> RefreshProfileAsync()
    {
        // Without a valid session no request is sent and the cached profile is left as it is.
        if (!IsLoggedIn)
            return (false, "未登录");
        try
        {
            var data = await _api.GetJsonAsync<ProfileResponse>("/api/game/profile");
            if (data is null)
                return (false, "无法获取账号资料");
            // Missing strings become empty, and a missing sponsor block still gives a non-null
            // Sponsor: unlinked, tier 0, the free tier label and a total of 0.
            _profile = new AccountProfile
            {
                UserId = data.UserId ?? "",
                Username = data.Username ?? "",
                DisplayName = data.DisplayName ?? "",
                AvatarFrame = data.AvatarFrame,
                ActiveTitleName = data.ActiveTitle?.Name,
                Sponsor = new AccountSponsorInfo
                {
                    Linked = data.Sponsor?.Linked ?? false,
                    TierLevel = data.Sponsor?.TierLevel ?? 0,
                    TierName = data.Sponsor?.TierName ?? "免费",
                    Frame = data.Sponsor?.Frame,
                    TitleName = data.Sponsor?.TitleName,
                    TotalAmount = data.Sponsor?.TotalAmount ?? 0
                },
                Quota = MapQuota(data.Quota)
            };
            return (true, null);
        }
        catch (SiteApiException ex)
        {
            return (false, ex.Message);
        }
        catch (Exception ex)
        {
            return (false, ex.Message);
        }
    }

    /// <summary>缓存的账号资料。</summary>
    public AccountProfile? Profile => _profile;

    /// <summary>当前云存档配额（未登录为免费默认）。</summary>
    public CloudQuotaInfo Quota => _profile?.Quota ?? CloudQuotaInfo.DefaultFree;

    /// <summary>HUD/菜单显示的爱发电标记。</summary>
    public string FormatSponsorBadge()
    {
        // An unlinked or missing sponsor shows the fixed label. Otherwise, tier "A" with a total
        // of 25.6 gives "A · ¥26", because the "0" format rounds to a whole number.
        var s = _profile?.Sponsor;
        if (s is null || !s.Linked)
            return "未绑定爱发电";
        return $"{s.TierName} · ¥{s.TotalAmount:0}";
    }

    /// <summary>
    /// Limits of zero or less fall back to defaults: 3 slots, 3 versions and 1024*1536 = 1,572,864
    /// bytes. For example, MaxSlots 0 and MaxVersions 10 give 3 and 10. Usage counts are copied
    /// unchanged.
    /// </summary>
    private static CloudQuotaInfo MapQuota(QuotaResponse? quota)
    {
        if (quota is null)
            return CloudQuotaInfo.DefaultFree;
        return new CloudQuotaInfo
        {
            TierLevel = quota.TierLevel,
            TierName = quota.TierName ?? "免费",
            MaxSlots = quota.MaxSlots > 0 ? quota.MaxSlots : 3,
            MaxVersions = quota.MaxVersions > 0 ? quota.MaxVersions : 3,
            MaxBytesPerSave = quota.MaxBytesPerSave > 0 ? quota.MaxBytesPerSave : 1024 * 1536L,
            SlotsUsed = quota.SlotsUsed,
            BytesUsed = quota.BytesUsed
        };
    }

    /// <summary>
    /// Raised synchronously at the end of ApplySession and ClearSession, on whatever thread called
    /// them.
    /// </summary>
    public event Action? SessionChanged;

    /// <summary>
    /// The config is loaded first because the API base URL and client platform come from it. A
    /// saved but expired session is still kept in _session, but IsLoggedIn reports false and no
    /// token is set.
    /// </summary>
    public FoundationAccountService(string gameRoot)
    {
        _gameRoot = gameRoot;
        _config = AccountConfig.Load(gameRoot);
        _store = new AccountSessionStore(gameRoot);
        _api = new SiteApiClient(_config.SiteBaseUrl);
        _api.SetClientPlatform(_config.ClientPlatform);
        _gameAccountId = LoadOrCreateGameAccountId();
        _session = _store.Load();
        if (_session?.IsValid == true)
            _api.SetSessionToken(_session.Token);
    }

    public bool IsLoggedIn => _session?.IsValid == true;
    public AccountSession? CurrentSession => _session;
    public AccountConfig Config => _config;
    public SiteApiClient Api => _api;
    public string GameAccountId => _gameAccountId;

    /// <summary>游戏绑定页可用的登录方式（匿名请求 <c>/api/game/oauth/providers</c>）。</summary>
    public IReadOnlyList<OAuthProviderInfo> OAuthProviders => _oauthProviders;

    /// <summary>最近一次输入的明文密码。</summary>
    public string? LastPassword => _lastPassword;

    /// <summary>登录后从服务器获取的加密盐。</summary>
    public string? CloudKeySalt => _cloudKeySalt;

    /// <summary>
    /// Any failure, network errors included, leaves an empty provider list and reports no error to
    /// the caller.
    /// </summary>
    public async Task RefreshOAuthProvidersAsync()
    {
        try
        {
            var data = await _api.GetJsonAsync<OAuthProvidersResponse>("/api/game/oauth/providers");
            _oauthProviders = data?.Providers ?? new List<OAuthProviderInfo>();
        }
        catch
        {
            _oauthProviders = new List<OAuthProviderInfo>();
        }
    }

    /// <summary>
    /// Needs no login check of its own. Ok is true only when a non-null salt arrives. Only
    /// SiteApiException becomes an error tuple; any other exception surfaces from the returned
    /// task.
    /// </summary>
    public async Task<(bool Ok, string? Error)> EnsureCloudKeySaltAsync()
    {
        try
        {
            var data = await _api.GetJsonAsync<CloudKeySaltResponse>("/api/game/cloud-key-salt");
            _cloudKeySalt = data?.CloudKeySalt;
            return (_cloudKeySalt != null, _cloudKeySalt == null ? "无法获取加密盐" : null);
        }
        catch (SiteApiException ex)
        {
            return (false, ex.Message);
        }
    }

    /// <summary>
    /// Also set by LoginWithPasswordAsync and cleared by ClearSession.
    /// </summary>
    public void SetLastPassword(string password) => _lastPassword = password;

    /// <summary>浏览器 OAuth：游戏签名后打开站点 <c>/game/oauth</c>；完成后跳回 fendeza://。</summary>
    public void BeginOAuthLogin(string provider)
    {
        var secret = _config.GameAuthSecret;
        if (string.IsNullOrWhiteSpace(secret))
            throw new InvalidOperationException("未配置 gameAuthSecret，无法发起 OAuth 登录。");
        // The query carries the provider, the game account id, the timestamp, the nonce and the
        // signature, which is appended exactly as Sign returns it.
        var payload = GameAuthSigner.CreatePayload(_gameAccountId, Environment.UserName);
        var signature = GameAuthSigner.Sign(payload, secret);
        var query = string.Join('&', new[]
        {
            "provider=" + Uri.EscapeDataString(provider),
            "gameAccountId=" + Uri.EscapeDataString(payload.GameAccountId),
            $"timestamp={payload.Timestamp}",
            "nonce=" + Uri.EscapeDataString(payload.Nonce),
            "signature=" + signature,
        });
        // The path is joined onto SiteBaseUrl by string concatenation, and UriBuilder then
        // attaches the prepared query.
        OpenUrl(new UriBuilder(_config.SiteBaseUrl + "/game/oauth") { Query = query }.ToString());
    }

    /// <summary>外部已拿到会话后写入本地并调用网站 API。</summary>
    public void ApplyExternalSession(ExternalSessionPayload payload)
    {
        // Maps the payload onto LoginResponse so it takes the same ApplySession path as password
        // login. An ExpiresAt that DateTime.Parse rejects throws out of this method.
        ApplySession(new LoginResponse
        {
            SessionToken = payload.SessionToken,
            ExpiresAt = payload.ExpiresAt,
            Username = payload.Username,
            DisplayName = payload.DisplayName,
            Id = payload.UserId,
            SessionId = payload.SessionId
        });
    }

    /// <summary>
    /// The email is trimmed, but the password is sent exactly as given.
    /// </summary>
    public async Task<(bool Ok, string? Error)> BindEmailAsync(string email, string password)
    {
        if (!IsLoggedIn)
            return (false, "未登录");
        try
        {
            await _api.PatchJsonAsync<object>("/api/user/bindings", new
            {
                action = "bind",
                type = "email",
                value = email.Trim(),
                password
            });
            return (true, null);
        }
        catch (SiteApiException ex)
        {
            return (false, ex.Message);
        }
        catch (Exception ex)
        {
            return (false, ex.Message);
        }
    }

    public async Task<(bool Ok, string? Error)> ResendEmailVerificationAsync()
    {
        if (!IsLoggedIn)
            return (false, "未登录");
        try
        {
            // A null body is posted; the call works from the session token alone.
            await _api.PostJsonAsync<object>("/api/user/verify-email/resend", null);
            return (true, null);
        }
        catch (SiteApiException ex)
        {
            return (false, ex.Message);
        }
        catch (Exception ex)
        {
            return (false, ex.Message);
        }
    }

    public async Task<(bool Ok, string? Error)> LoginWithPasswordAsync(string username, string password)
    {
        try
        {
            var data = await _api.PostJsonAsync<LoginResponse>("/api/user/login", new
            {
                username,
                password
            });
            // Both the token and the expiry are required, because ApplySession dereferences both
            // without null checks.
            if (data?.SessionToken is null || data.ExpiresAt is null)
                return (false, "服务器未返回会话凭证");
            // ApplySession saves the session, sets the token and starts a profile refresh before
            // the password is stored.
            ApplySession(data);
            _lastPassword = password;
            // These tasks are not awaited, so success is returned before the salt and profile
            // arrive, and CloudKeySalt and Profile can still be null right afterwards.
            _ = EnsureCloudKeySaltAsync();
            _ = RefreshProfileAsync();
            return (true, null);
        }
        catch (SiteApiException ex)
        {
            return (false, ex.Message);
        }
        catch (Exception ex)
        {
            return (false, ex.Message);
        }
    }

    /// <summary>打开网站游戏绑定页并携带游戏上下文。</summary>
    public void BeginBrowserLogin(string? displayName = null)
    {
        var secret = _config.GameAuthSecret;
        if (string.IsNullOrWhiteSpace(secret))
            throw new InvalidOperationException("未配置 gameAuthSecret，无法发起浏览器绑定。");

        // The display name falls back to the OS user name, and it is both signed and sent in the
        // query.
        var payload = GameAuthSigner.CreatePayload(_gameAccountId, displayName ?? Environment.UserName);
        var signature = GameAuthSigner.Sign(payload, secret);
        var query = string.Join('&', new[]
        {
            "gameAccountId=" + Uri.EscapeDataString(payload.GameAccountId),
            "displayName=" + Uri.EscapeDataString(payload.DisplayName),
            $"timestamp={payload.Timestamp}",
            "nonce=" + Uri.EscapeDataString(payload.Nonce),
            "signature=" + signature
        });
        OpenUrl(new UriBuilder(_config.SiteBaseUrl + "/game/bind") { Query = query }.ToString());
    }

    /// <summary>为联机工具打开绑定页。</summary>
    public void BeginLauncherBindLogin(string machineId, string? displayName = null)
    {
        var secret = _config.GameAuthSecret;
        if (string.IsNullOrWhiteSpace(secret))
            throw new InvalidOperationException("未配置 gameAuthSecret，无法发起联机工具绑定。");

        // The payload is signed over machineId instead of the game account id, so the launcher
        // binding names the machine.
        var payload = GameAuthSigner.CreatePayload(machineId, displayName ?? Environment.UserName);
        var signature = GameAuthSigner.Sign(payload, secret);
        var query = string.Join('&', new[]
        {
            "machineId=" + Uri.EscapeDataString(machineId),
            "displayName=" + Uri.EscapeDataString(payload.DisplayName),
            $"timestamp={payload.Timestamp}",
            "nonce=" + Uri.EscapeDataString(payload.Nonce),
            "signature=" + signature
        });
        OpenUrl(new UriBuilder(_config.SiteBaseUrl + "/launcher/bind") { Query = query }.ToString());
    }

    /// <summary>联机工具 OAuth 登录入口。</summary>
    public void BeginLauncherOAuthLogin(string provider, string machineId)
    {
        var secret = _config.GameAuthSecret;
        if (string.IsNullOrWhiteSpace(secret))
            throw new InvalidOperationException("未配置 gameAuthSecret，无法发起 OAuth 登录。");

        var payload = GameAuthSigner.CreatePayload(machineId, Environment.UserName);
        var signature = GameAuthSigner.Sign(payload, secret);
        // The signed launcher path is built first, and then escaped as a whole into the outer
        // "from" parameter. Its own values are escaped once inside it and a second time as part of
        // "from".
        var from = $"/launcher/oauth?provider={Uri.EscapeDataString(provider)}&machineId={Uri.EscapeDataString(machineId)}&timestamp={payload.Timestamp}&nonce={Uri.EscapeDataString(payload.Nonce)}&signature={signature}";
        // The provider's start endpoint is called with mode=launcher, and machineId appears both
        // inside "from" and in the outer query.
        var url = $"{_config.SiteBaseUrl}/api/oauth/{Uri.EscapeDataString(provider)}/start?mode=launcher&from={Uri.EscapeDataString(from)}&machineId={Uri.EscapeDataString(machineId)}";
        OpenUrl(url);
    }

    public async Task<(bool Ok, string? Error)> BindLauncherInstanceAsync(string machineId, string? displayName = null)
    {
        if (!IsLoggedIn)
            return (false, "未登录");
        var secret = _config.GameAuthSecret;
        if (string.IsNullOrWhiteSpace(secret))
            return (false, "未配置 gameAuthSecret");
        try
        {
            // The display name comes from the argument, then the session's display name, then the
            // OS user name. The session username is also signed.
            var payload = GameAuthSigner.CreatePayload(
                machineId,
                displayName ?? CurrentSession?.DisplayName ?? Environment.UserName,
                CurrentSession?.Username);
            var signature = GameAuthSigner.Sign(payload, secret);
            await _api.PostJsonAsync<object>("/api/launcher/bind", new
            {
                machineId,
                displayName = payload.DisplayName,
                username = payload.Username,
                timestamp = payload.Timestamp,
                nonce = payload.Nonce,
                signature
            });
            return (true, null);
        }
        catch (SiteApiException ex)
        {
            return (false, ex.Message);
        }
        catch (Exception ex)
        {
            return (false, ex.Message);
        }
    }

    /// <summary>
    /// 处理 <c>fendeza://auth/callback?token=...</c>。
    /// 网站端 OAuth/浏览器登录成功后应跳转至此（WebView、浏览器扩展或系统协议处理程序）。
    /// </summary>
    public bool TryHandleAuthCallbackUri(string uri, out string? error)
    {
        // Set to null up front, so callers see null whenever true is returned.
        error = null;
        try
        {
            // Relative or malformed strings are rejected before any scheme checks.
            if (!Uri.TryCreate(uri, UriKind.Absolute, out var parsed))
            {
                error = "无效的回调 URI";
                return false;
            }
            if (!string.Equals(parsed.Scheme, "fendeza", StringComparison.OrdinalIgnoreCase))
            {
                error = "非游戏回调协议";
                return false;
            }
            // Only the documented auth/callback link may set a session.
            if (!string.Equals(parsed.Host, "auth", StringComparison.OrdinalIgnoreCase)
                || !string.Equals(parsed.AbsolutePath, "/callback", StringComparison.Ordinal))
            {
                error = "非登录回调";
                return false;
            }
            // Keys are looked up without case, so "Token=" also matches. If a key repeats, its
            // last value wins.
            var query = ParseQuery(parsed.Query);
            var token = query.GetValueOrDefault("token");
            var expiresAt = query.GetValueOrDefault("expiresAt");
            var username = query.GetValueOrDefault("username");
            var displayName = query.GetValueOrDefault("displayName");
            var userId = query.GetValueOrDefault("userId");
            // Only the token and expiry are required. Missing name fields fall back to "player"
            // and a missing user id to an empty string.
            if (string.IsNullOrWhiteSpace(token) || string.IsNullOrWhiteSpace(expiresAt))
            {
                error = "回调缺少会话凭证";
                return false;
            }
            // If ApplySession throws, for example on an unparseable expiresAt, the catch below
            // turns it into a false result with the exception message.
            ApplySession(new LoginResponse
            {
                SessionToken = token,
                ExpiresAt = expiresAt,
                Username = username ?? "player",
                DisplayName = displayName ?? username ?? "player",
                Id = userId ?? ""
            });
            return true;
        }
        catch (Exception ex)
        {
            error = ex.Message;
            return false;
        }
    }

    public async Task<bool> ValidateSessionAsync()
    {
        // A missing or expired session is cleared locally without a network call.
        if (_session is null || _session.IsExpired)
        {
            ClearSession();
            return false;
        }
        try
        {
            var data = await _api.GetJsonAsync<ValidateResponse>("/api/user/validate");
            if (data?.Ok != true || data.User is null)
            {
                ClearSession();
                return false;
            }
            // The server's user fields replace the local ones, while the token, expiry and session
            // id are kept from the existing session.
            _session = new AccountSession
            {
                Token = _session.Token,
                ExpiresAtUtc = _session.ExpiresAtUtc,
                UserId = data.User.Id,
                Username = data.User.Username,
                DisplayName = data.User.DisplayName,
                SessionId = _session.SessionId
            };
            _store.Save(_session);
            return true;
        }
        catch (SiteApiException ex) when (ex.StatusCode == HttpStatusCode.Unauthorized)
        {
            ClearSession();
            return false;
        }
        catch
        {
            // 网络波动时保留本地会话
            return _session.IsValid;
        }
    }

    public async Task LogoutAsync(bool clearLocalCloudCache)
    {
        try
        {
            // Server errors are ignored, so the local logout always happens.
            await _api.PostJsonAsync<object>("/api/user/logout", null);
        }
        catch
        {
        }
        ClearSession();
        if (clearLocalCloudCache)
        {
            // The cache is deleted after ClearSession, so SessionChanged handlers run while the
            // CloudCache folder still exists.
            var cache = Path.Combine(_gameRoot, "CloudCache");
            if (Directory.Exists(cache))
                Directory.Delete(cache, true);
        }
    }

    public void OpenUrl(string url)
    {
        AccountUrlOpener.Open(url);
    }

    private void ApplySession(LoginResponse response)
    {
        // ExpiresAt is parsed with the current culture and converted to UTC. A value without an
        // offset is read as local time.
        _session = new AccountSession
        {
            Token = response.SessionToken!,
            ExpiresAtUtc = DateTime.Parse(response.ExpiresAt!).ToUniversalTime(),
            UserId = response.Id ?? "",
            Username = response.Username ?? "player",
            DisplayName = response.DisplayName ?? response.Username ?? "player",
            SessionId = response.SessionId
        };
        // Save first, then set the token, then raise the event, and last start the profile
        // refresh, which needs the token and a valid session to send its request.
        _store.Save(_session);
        _api.SetSessionToken(_session.Token);
        SessionChanged?.Invoke();
        _ = RefreshProfileAsync();
    }

    private void ClearSession()
    {
        // Resets everything tied to the session: the password, salt and profile as well as the
        // session itself and the API token.
        _session = null;
        _lastPassword = null;
        _cloudKeySalt = null;
        _profile = null;
        _api.SetSessionToken(null);
        _store.TryDelete();
        SessionChanged?.Invoke();
    }

    private static Dictionary<string, string> ParseQuery(string query)
    {
        // Keys are case-insensitive. For example, "?token=a%20b&flag&=x" yields only token = "a
        // b", because pairs with no '=' or an empty key are skipped.
        var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        if (string.IsNullOrWhiteSpace(query))
            return map;
        foreach (var pair in query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            // Splitting at the first '=' lets a value contain further '=' characters.
            // UnescapeDataString does not turn '+' into a space.
            var index = pair.IndexOf('=');
            if (index <= 0)
                continue;
            var key = Uri.UnescapeDataString(pair[..index]);
            var value = Uri.UnescapeDataString(pair[(index + 1)..]);
            map[key] = value;
        }
        return map;
    }

    private string LoadOrCreateGameAccountId()
    {
        // A blank or whitespace-only file is treated as missing, and a new id overwrites it.
        var path = Path.Combine(_gameRoot, "meta", "game_account_id.txt");
        if (File.Exists(path))
        {
            var existing = File.ReadAllText(path).Trim();
            if (!string.IsNullOrWhiteSpace(existing)) return existing;
        }
        // Format "N" gives 32 hex digits with no hyphens.
        var id = Guid.NewGuid().ToString("N");
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, id);
        return id;
    }

    /// <summary>
    /// ExpiresAt stays a string here and is only parsed in ApplySession.
    /// </summary>
    private sealed class LoginResponse
    {
        public string? Id { get; set; }
        public string? Username { get; set; }
        public string? DisplayName { get; set; }
        public string? SessionToken { get; set; }
        public string? SessionId { get; set; }
        public string? ExpiresAt { get; set; }
    }

    private sealed class ValidateResponse
    {
        /// <summary>
        /// ValidateSessionAsync accepts the session only when this is true and User is not null.
        /// </summary>
        public bool Ok { get; set; }
        public ValidateUser? User { get; set; }
    }

    private sealed class ValidateUser
    {
        public string Id { get; set; } = "";
        public string Username { get; set; } = "";
        public string DisplayName { get; set; } = "";
    }

    private sealed class OAuthProvidersResponse
    {
        public List<OAuthProviderInfo>? Providers { get; set; }
    }

    private sealed class CloudKeySaltResponse
    {
        public string? CloudKeySalt { get; set; }
    }

    private sealed class ProfileResponse
    {
        public string? UserId { get; set; }
        public string? Username { get; set; }
        public string? DisplayName { get; set; }
        public string? AvatarFrame { get; set; }
        public TitleResponse? ActiveTitle { get; set; }
        public SponsorResponse? Sponsor { get; set; }
        public QuotaResponse? Quota { get; set; }
    }

    private sealed class TitleResponse
    {
        public string? Name { get; set; }
    }

    private sealed class SponsorResponse
    {
        public bool Linked { get; set; }
        public int TierLevel { get; set; }
        public string? TierName { get; set; }
        public string? Frame { get; set; }
        public string? TitleName { get; set; }
        /// <summary>
        /// Shown rounded to a whole amount by FormatSponsorBadge.
        /// </summary>
        public double TotalAmount { get; set; }
    }

    private sealed class QuotaResponse
    {
        public int TierLevel { get; set; }
        public string? TierName { get; set; }
        /// <summary>
        /// Zero or negative values here are replaced by defaults in MapQuota.
        /// </summary>
        public int MaxSlots { get; set; }
        public int MaxVersions { get; set; }
        public long MaxBytesPerSave { get; set; }
        public int SlotsUsed { get; set; }
        public long BytesUsed { get; set; }
    }
}

/// <summary>服务器返回的 OAuth 平台条目。</summary>
public sealed class OAuthProviderInfo
{
    public string Id { get; set; } = "";
    public string Label { get; set; } = "";
}

/// <summary>浏览器登陆成功后返回的凭证。</summary>
public sealed class ExternalSessionPayload
{
    /// <summary>
    /// All fields except SessionId are required, and ApplyExternalSession copies them unchanged
    /// into a LoginResponse.
    /// </summary>
    public required string SessionToken { get; init; }
    public required string ExpiresAt { get; init; }
    public required string Username { get; init; }
    public required string DisplayName { get; init; }
    public required string UserId { get; init; }
    public string? SessionId { get; init; }
}
