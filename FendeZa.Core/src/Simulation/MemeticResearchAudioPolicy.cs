/*
 * Reports whether game audio should be muted, which happens only when safe mode is on and an
 * active research entry parses to the SCP-012 id.
 */
using FendeZa.Core.Research;

namespace FendeZa.Core.Simulation;

/// <summary>技术手册 §16.8：安全模式下 SCP-012 研究进行中时静音游戏音频。</summary>
public static class MemeticResearchAudioPolicy
{
    public const string Scp012Id = "scp-012";

    /// <summary>
    /// Research ids that do not parse to an SCP id are skipped, and the match is exact and
    /// case-sensitive.
    /// </summary>
    public static bool Is012ResearchActive(GameWorld world)
        => world.ActiveResearchProgress.Keys.Any(id
            => ResearchNodeIds.TryParseScpId(id, out var scp)
               && string.Equals(scp, Scp012Id, StringComparison.Ordinal));

    public static bool ShouldSuppressGameAudio(GameWorld world, bool safeModeEnabled)
        => safeModeEnabled && Is012ResearchActive(world);
}
