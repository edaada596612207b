/*
 * Fetches the manifest JSON from the URL built out of the site config, reads it with
 * case-insensitive property names, and compares its version with the caller's using NuGet
 * semantic-version ordering. Network errors, timeouts, cancellation, bad JSON or URLs, a null
 * manifest, or either version failing to parse all give OfflineOrUnavailable rather than throwing.
 */
using System.Text.Json;
using NuGet.Versioning;

namespace FendeZa.Core.Updates;

/// <summary>
/// Fetches the update manifest and compares its version with the running one. The manifest lies
/// under the site named by "siteBaseUrl" in meta/site_config.json beside the game.
/// </summary>
public static class UpdateChecker
{
    private static readonly JsonSerializerOptions JsonOptions = new() { PropertyNameCaseInsensitive = true };

    public static async Task<UpdateCheckResult> FetchLatestAsync(string currentVersion, CancellationToken ct = default)
    {
        UpdateManifest? manifest;
        try
        {
            // A five-second timeout; when it fires, HttpClient throws a TaskCanceledException,
            // which the filter below catches.
            using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };
            var json = await http.GetStringAsync(GetManifestUrl(AppContext.BaseDirectory), ct).ConfigureAwait(false);
            manifest = JsonSerializer.Deserialize<UpdateManifest>(json, JsonOptions);
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or JsonException or UriFormatException)
        {
            return new UpdateCheckResult.OfflineOrUnavailable();
        }

        if (manifest is null
            || !NuGetVersion.TryParse(manifest.Version, out var latest)
            || !NuGetVersion.TryParse(currentVersion, out var current))
            return new UpdateCheckResult.OfflineOrUnavailable();

        // Strictly newer only: manifest 1.1.0 against current 1.0.0 gives UpdateRequired, and
        // 1.0.0 against 1.0.0 gives UpToDate.
        return latest > current
            ? new UpdateCheckResult.UpdateRequired(manifest)
            : new UpdateCheckResult.UpToDate();
    }

    private static string GetManifestUrl(string gameRoot)
    {
        var path = Path.Combine(gameRoot, "meta", "site_config.json");
        try
        {
            if (File.Exists(path))
            {
                using var doc = JsonDocument.Parse(File.ReadAllText(path));
                var root = doc.RootElement;
                // Trailing slashes are trimmed so that a base of "site/" does not produce a double
                // slash before ManifestPath.
                if (root.TryGetProperty("siteBaseUrl", out var site) && site.GetString() is { Length: > 0 } siteBaseUrl)
                    return siteBaseUrl.TrimEnd('/') + UpdateConstants.ManifestPath;
            }
        }
        catch (JsonException)
        {
        }

        // Reached when the file is missing, its JSON is malformed, or siteBaseUrl is absent or
        // empty.
        return UpdateConstants.DefaultSiteBaseUrl + UpdateConstants.ManifestPath;
    }
}
