/*
 * Loads the account site settings from meta/site_config.json under the game root and fills each
 * missing or null field from built-in defaults. When no platform is stored, the client platform is
 * taken from the running OS. When the file is absent or cannot be parsed, a default instance is
 * built, written back to disk where possible, and returned, so Load does not throw for a bad file.
 */
using System;
using System.IO;
using System.Text.Json;

namespace FendeZa.Platform.Account;

public sealed class AccountConfig
{
    public const string DefaultSiteBaseUrl = "https://game-portal.example";

    /// <summary>与服务端 GAME_AUTH_SECRET 一致。改过服务端 .env 时，客户端同步改或写入 site_config.json。</summary>
    public const string DefaultGameAuthSecret = "YOUR_GAME_AUTH_SECRET";

    public string SiteBaseUrl { get; init; } = DefaultSiteBaseUrl;
    public string GameAuthSecret { get; init; } = DefaultGameAuthSecret;

    /// <summary>读取 site_config.json 中的 clientPlatform，缺失时自动检测：windows / android。</summary>
    public string ClientPlatform { get; init; } = "windows";

    public static AccountConfig Load(string gameRoot)
    {
        var path = GetConfigPath(gameRoot);
        if (!File.Exists(path))
        {
            // The platform is detected here rather than left at the property default "windows", so
            // a first run on Android writes "android" into the new file.
            var @default = new AccountConfig { ClientPlatform = DetectPlatform() };
            TryWriteDefaults(gameRoot, @default);
            return @default;
        }

        try
        {
            using var doc = JsonDocument.Parse(File.ReadAllText(path));
            var root = doc.RootElement;
            // Only the secret treats a blank or whitespace string as missing. A present
            // siteBaseUrl or clientPlatform is taken as is even when empty, and falls back only on
            // JSON null.
            var secret = root.TryGetProperty("gameAuthSecret", out var sec) ? sec.GetString() : null;
            // A non-string value in any of these properties makes GetString throw, which lands in
            // the catch below and replaces the file with defaults.
            return new AccountConfig
            {
                SiteBaseUrl = root.TryGetProperty("siteBaseUrl", out var url) ? url.GetString() ?? DefaultSiteBaseUrl : DefaultSiteBaseUrl,
                GameAuthSecret = string.IsNullOrWhiteSpace(secret) ? DefaultGameAuthSecret : secret,
                ClientPlatform = root.TryGetProperty("clientPlatform", out var cp) ? cp.GetString() ?? DetectPlatform() : DetectPlatform()
            };
        }
        catch
        {
            // Writing the defaults here overwrites the unreadable file, so any hand-edited values
            // in it are lost.
            var fallback = new AccountConfig { ClientPlatform = DetectPlatform() };
            TryWriteDefaults(gameRoot, fallback);
            return fallback;
        }
    }

    public static string GetConfigPath(string gameRoot) =>
        Path.Combine(gameRoot, "meta", "site_config.json");

    private static void TryWriteDefaults(string gameRoot, AccountConfig config)
    {
        try
        {
            var path = GetConfigPath(gameRoot);
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            var json = JsonSerializer.Serialize(new
            {
                siteBaseUrl = config.SiteBaseUrl,
                gameAuthSecret = config.GameAuthSecret,
                clientPlatform = config.ClientPlatform
            }, new JsonSerializerOptions { WriteIndented = true });
            File.WriteAllText(path, json);
        }
        catch
        {
            // 首次启动目录可能尚未准备好，运行时缺配置仍有硬编码默认值。
        }
    }

    private static string DetectPlatform() =>
        OperatingSystem.IsAndroid() ? "android" : "windows";
}
