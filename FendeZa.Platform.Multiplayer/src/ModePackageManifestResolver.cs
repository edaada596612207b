using System.Text.Json;

namespace FendeZa.Platform.Multiplayer;

/// <summary>
/// Reads a mode's manifest from object storage ({storageBaseUrl}/modes/{modeId}/manifest.json).
/// Null when no storage address is given, the file is not there or cannot be read, so the caller
/// falls back to the site API.
/// </summary>
public static class ModePackageManifestResolver
{
    private static readonly JsonSerializerOptions JsonOptions = new() { PropertyNameCaseInsensitive = true };

    public static async Task<ModeManifest?> TryGetFromObjectStorageAsync(string modeId, string? storageBaseUrl, CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(storageBaseUrl))
        {
            return null;
        }

        try
        {
            using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
            var url = $"{storageBaseUrl.TrimEnd('/')}/modes/{Uri.EscapeDataString(modeId)}/manifest.json";
            using var response = await http.GetAsync(url, ct).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                return null;
            }

            var json = await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
            return JsonSerializer.Deserialize<ModeManifest>(json, JsonOptions);
        }
        catch (Exception ex) when (ex is HttpRequestException or JsonException)
        {
            return null;
        }
    }
}
