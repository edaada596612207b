/*
 * Plain data holders for a signed-in account: its profile, sponsor tier and cloud save quota.
 * Free-tier values are used when nothing else is filled in.
 */
namespace FendeZa.Platform.Account;

public sealed class CloudQuotaInfo
{
    public string TierName { get; set; } = "免费";
    public int TierLevel { get; set; }
    public int MaxSlots { get; set; } = 3;
    public int MaxVersions { get; set; } = 3;
    /// <summary>
    /// 1,572,864 bytes is 1.5 × 1,048,576, so 1.5 MiB per save.
    /// </summary>
    public long MaxBytesPerSave { get; set; } = 1_572_864;
    public int SlotsUsed { get; set; }
    public long BytesUsed { get; set; }

    /// <summary>
    /// A new instance is built on every read, so changing one profile's quota never touches another
    /// profile's quota.
    /// </summary>
    public static CloudQuotaInfo DefaultFree => new()
    {
        TierLevel = 0,
        TierName = "免费",
        MaxSlots = 3,
        MaxVersions = 3,
        MaxBytesPerSave = 1_572_864
    };
}

public sealed class AccountSponsorInfo
{
    public bool Linked { get; set; }
    public string TierName { get; set; } = "免费";
    public int TierLevel { get; set; }
    public string? Frame { get; set; }
    public string? TitleName { get; set; }
    public double TotalAmount { get; set; }
}

public sealed class AccountProfile
{
    public string UserId { get; set; } = "";
    public string Username { get; set; } = "";
    public string DisplayName { get; set; } = "";
    public string? AvatarFrame { get; set; }
    public string? ActiveTitleName { get; set; }
    public AccountSponsorInfo Sponsor { get; set; } = new();
    public CloudQuotaInfo Quota { get; set; } = CloudQuotaInfo.DefaultFree;
}
