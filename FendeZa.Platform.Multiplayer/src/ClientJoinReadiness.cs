namespace FendeZa.Platform.Multiplayer;

/// <summary>
/// Whether this client may join (or only watch) a listed server, and why not. The mod lists name
/// the host's mods that this client lacks, has disabled, or has in another version.
/// </summary>
public sealed class ClientJoinReadiness
{
    public bool CanJoin { get; init; }

    public bool CanSpectate { get; init; }

    public JoinBlockReason BlockReason { get; init; }

    public string? Message { get; init; }

    public IReadOnlyList<string> MissingModIds { get; init; } = Array.Empty<string>();

    public IReadOnlyList<string> DisabledModIds { get; init; } = Array.Empty<string>();

    public IReadOnlyList<string> VersionMismatchModIds { get; init; } = Array.Empty<string>();

    /// <summary>Missing or disabled mods: the menu offers to enable or install them.</summary>
    public bool NeedsModPrompt => MissingModIds.Count > 0 || DisabledModIds.Count > 0;
}

/// <summary>
/// Compares a listed server with this client: sign-in, game version, the mode's manifest, the
/// host's client-side mods against the mods in the game root, then the player count.
/// </summary>
public static class ClientJoinReadinessEvaluator
{
    /// <summary>Modes that this client can play; any other mode needs a manifest to be joined.</summary>
    private static readonly string[] BuiltInModes = ["coop", "faction"];

    public static ClientJoinReadiness Evaluate(
        ServerListEntry server,
        string gameRoot,
        string? sessionToken,
        string clientVersion,
        ModeManifest? manifest)
    {
        if (string.IsNullOrWhiteSpace(sessionToken))
            return Blocked(JoinBlockReason.NotLoggedIn, "请先登录");

        if (!string.IsNullOrWhiteSpace(server.GameVersion) &&
            !string.Equals(server.GameVersion, clientVersion, StringComparison.OrdinalIgnoreCase))
            return Blocked(JoinBlockReason.VersionMismatch, $"游戏版本不一致（服务器 {server.GameVersion}，本机 {clientVersion}）");

        if (manifest?.MinClientVersion is { Length: > 0 } min && IsOlder(clientVersion, min))
            return Blocked(JoinBlockReason.MinClientVersion, $"该模式需要客户端版本 {min} 或更高");

        if (manifest is null && !BuiltInModes.Contains(server.GameModeId, StringComparer.OrdinalIgnoreCase))
            return Blocked(JoinBlockReason.CustomModeUnsupported, "当前客户端不支持该自定义模式");

        var installed = ModCatalogScanner.ScanModsDirectory(gameRoot);
        var enabledIds = ClientModStateHelper.GetEnabledModIds(gameRoot, installed);
        var missing = new List<string>();
        var disabled = new List<string>();
        var versionMismatch = new List<string>();
        foreach (var hostMod in server.EnabledMods.Where(m => ClientModListHash.IsClientSide(m.Deployment)))
        {
            var local = installed.FirstOrDefault(m => m.Id == hostMod.Id);
            if (local is null)
                missing.Add(hostMod.Id);
            else if (!string.Equals(local.Version, hostMod.Version, StringComparison.Ordinal))
                versionMismatch.Add(hostMod.Id);
            else if (!enabledIds.Contains(local.Id))
                disabled.Add(hostMod.Id);
        }

        if (missing.Count > 0 || disabled.Count > 0)
            return new ClientJoinReadiness
            {
                BlockReason = missing.Count > 0 ? JoinBlockReason.MissingMods : JoinBlockReason.DisabledMods,
                Message = missing.Count > 0 ? $"缺少 {missing.Count} 个服务器模组" : $"有 {disabled.Count} 个服务器模组未启用",
                MissingModIds = missing,
                DisabledModIds = disabled,
                VersionMismatchModIds = versionMismatch
            };

        if (versionMismatch.Count > 0)
            return new ClientJoinReadiness
            {
                BlockReason = JoinBlockReason.VersionMismatchMods,
                Message = "模组版本与服务器不一致：" + string.Join("、", versionMismatch),
                VersionMismatchModIds = versionMismatch
            };

        var hostIds = server.EnabledMods.Select(m => m.Id).ToHashSet(StringComparer.Ordinal);
        var extra = installed.Where(m => enabledIds.Contains(m.Id) && !hostIds.Contains(m.Id)
                                         && ClientModListHash.IsClientSide(m.Multiplayer?.Deployment)).ToList();
        if (extra.Count > 0)
            return Blocked(JoinBlockReason.ExtraMods, "请先停用服务器未启用的模组：" + string.Join("、", extra.Select(m => m.Name)));

        if (server.MaxPlayers > 0 && server.CurrentPlayers >= server.MaxPlayers)
            return new ClientJoinReadiness
            {
                CanSpectate = manifest?.AllowSpectators ?? true,
                BlockReason = JoinBlockReason.Full,
                Message = "服务器已满"
            };

        return new ClientJoinReadiness { CanJoin = true, CanSpectate = manifest?.AllowSpectators ?? true };
    }

    /// <summary>Sign-in and mod prompts stay clickable: they lead to the account panel or the mod prompt.</summary>
    public static bool IsJoinButtonEnabled(ClientJoinReadiness readiness) =>
        readiness.CanJoin || readiness.CanSpectate || readiness.NeedsModPrompt
        || readiness.BlockReason == JoinBlockReason.NotLoggedIn;

    public static string GetJoinButtonLabel(ClientJoinReadiness readiness)
    {
        if (readiness.CanJoin) return "加入";
        if (readiness.CanSpectate) return "观战";
        if (readiness.BlockReason == JoinBlockReason.NotLoggedIn) return "登录";
        return readiness.NeedsModPrompt ? "模组" : "不可加入";
    }

    private static ClientJoinReadiness Blocked(JoinBlockReason reason, string message) =>
        new() { BlockReason = reason, Message = message };

    /// <summary>Compares dotted versions; text that is not a version never counts as older.</summary>
    private static bool IsOlder(string version, string minimum) =>
        Version.TryParse(version, out var v) && Version.TryParse(minimum, out var m) && v < m;
}
