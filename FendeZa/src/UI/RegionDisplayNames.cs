namespace FendeZa.UI;

/// <summary>
/// Chinese labels for the master server's region ids, as shown in the server browser rows. The ids
/// are the ones the browser's region filter offers.
/// </summary>
public static class RegionDisplayNames
{
    private static readonly Dictionary<string, string> Labels = new(StringComparer.OrdinalIgnoreCase)
    {
        ["cn-east"] = "华东",
        ["cn-north"] = "华北",
        ["cn-south"] = "华南",
        ["cn-central"] = "华中",
        ["cn-west"] = "西部",
        ["cn-northeast"] = "东北",
        ["overseas"] = "海外",
    };

    /// <summary>
    /// A server that reports no region reads as 未知区域; an id with no label is shown as it is.
    /// </summary>
    public static string GetLabel(string? region)
    {
        if (string.IsNullOrWhiteSpace(region))
            return "未知区域";
        return Labels.TryGetValue(region, out var label) ? label : region;
    }
}
