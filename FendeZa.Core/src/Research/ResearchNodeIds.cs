/*
 * Builds and recognises the research node IDs for an SCP's four-stage chain, which all follow the
 * form "research.{scpId}.{stage}" with stages project, materials, procedure and reverse. The
 * predicates test the fixed prefix and stage suffix. TryParseScpId recovers the SCP ID from the
 * middle, which ResearchThreatHelper then uses to look up the SCP definition.
 */
using System;

namespace FendeZa.Core.Research;

/// <summary>SCP 三级链命名规范（设计节点 ID）。</summary>
public static class ResearchNodeIds
{
    /// <summary>
    /// The SCP ID is inserted as given, with no normalisation, so lookups must use the same
    /// spelling.
    /// </summary>
    public static string Project(string scpId) => $"research.{scpId}.project";
    public static string Materials(string scpId) => $"research.{scpId}.materials";
    public static string Procedure(string scpId) => $"research.{scpId}.procedure";
    public static string Reverse(string scpId) => $"research.{scpId}.reverse";

    public static readonly string Scp999Project = Project("scp-999");
    public static readonly string Scp999Materials = Materials("scp-999");
    public static readonly string Scp999Procedure = Procedure("scp-999");

    /// <summary>
    /// Each predicate checks only the prefix and suffix, with an ordinal (case-sensitive) match;
    /// the middle part is not validated.
    /// </summary>
    public static bool IsScpProject(string techId) =>
        techId.StartsWith("research.", StringComparison.Ordinal)
        && techId.EndsWith(".project", StringComparison.Ordinal);

    public static bool IsScpMaterials(string techId) =>
        techId.StartsWith("research.", StringComparison.Ordinal)
        && techId.EndsWith(".materials", StringComparison.Ordinal);

    public static bool IsScpProcedure(string techId) =>
        techId.StartsWith("research.", StringComparison.Ordinal)
        && techId.EndsWith(".procedure", StringComparison.Ordinal);

    public static bool IsScpReverse(string techId) =>
        techId.StartsWith("research.", StringComparison.Ordinal)
        && techId.EndsWith(".reverse", StringComparison.Ordinal);

    /// <summary>
    /// scpId is set to an empty string up front, so it is never left unassigned when the method
    /// returns false.
    /// </summary>
    public static bool TryParseScpId(string techId, out string scpId)
    {
        scpId = "";
        if (!techId.StartsWith("research.", StringComparison.Ordinal))
            return false;

        if (techId.EndsWith(".project", StringComparison.Ordinal))
        {
            // The middle is whatever lies between the prefix and the suffix. Example:
            // "research.scp-999.project" is 24 characters; Substring(9, 24 − 8 − 9 = 7) gives
            // "scp-999". An ID with nothing between the prefix and suffix yields an empty ID and
            // returns false.
            scpId = techId.Substring("research.".Length,
                                     techId.Length - ".project".Length - "research.".Length);
            return scpId.Length > 0;
        }
        if (techId.EndsWith(".materials", StringComparison.Ordinal))
        {
            scpId = techId.Substring("research.".Length,
                                     techId.Length - ".materials".Length - "research.".Length);
            return scpId.Length > 0;
        }
        if (techId.EndsWith(".procedure", StringComparison.Ordinal))
        {
            scpId = techId.Substring("research.".Length,
                                     techId.Length - ".procedure".Length - "research.".Length);
            return scpId.Length > 0;
        }
        if (techId.EndsWith(".reverse", StringComparison.Ordinal))
        {
            scpId = techId.Substring("research.".Length,
                                     techId.Length - ".reverse".Length - "research.".Length);
            return scpId.Length > 0;
        }

        // IDs with the prefix but none of the four stage suffixes are not SCP chain nodes.
        return false;
    }
}
