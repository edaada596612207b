/*
 * Keeps a process-wide set of unordered SCP id pairs marked as incompatible, seeded with four
 * pairs in the static constructor. Register and AreIncompatible both pass their ids through
 * NormalizePair, so argument order never matters, and the nested comparer matches pairs by ordinal
 * string equality.
 */
namespace FendeZa.Core.Containment;

/// <summary>
/// SCP 间收容措施冲突：<c>AreIncompatible(A,B)</c> 时，两个 SCP 不能在同一间房内按规程满配。
/// 用于内容层声明（如 SCP-008↔SCP-610）。
/// </summary>
public static class ContainmentCompatibilityRegistry
{
    private static readonly HashSet<(string A, string B)> IncompatiblePairs =
        new(IncompatiblePairComparer.Instance);

    static ContainmentCompatibilityRegistry()
    {
        Register("scp-008", "scp-610");
        Register("scp-008", "scp-049");
        Register("scp-610", "scp-409");
        Register("scp-008", "scp-3199");
    }

    public static void Register(string scpIdA, string scpIdB)
    {
        // Adding a pair that is already present, in either order, leaves the set unchanged.
        IncompatiblePairs.Add(NormalizePair(scpIdA, scpIdB));
    }

    public static bool AreIncompatible(string scpIdA, string scpIdB)
    {
        return IncompatiblePairs.Contains(NormalizePair(scpIdA, scpIdB));
    }

    public static IEnumerable<(string A, string B)> GetAllIncompatiblePairs()
    {
        return IncompatiblePairs.Select(p => p);
    }

    /// <summary>
    /// Orders the two ids ordinally so that (A,B) and (B,A) become one key; for example
    /// ("scp-610","scp-008") becomes ("scp-008","scp-610") because '0' sorts before '6'.
    /// </summary>
    private static (string A, string B) NormalizePair(string a, string b)
    {
        return string.CompareOrdinal(a, b) <= 0 ? (a, b) : (b, a);
    }

    private sealed class IncompatiblePairComparer : IEqualityComparer<(string A, string B)>
    {
        public static readonly IncompatiblePairComparer Instance = new();

        public bool Equals((string A, string B) x, (string A, string B) y)
        {
            return string.Equals(x.A, y.A, StringComparison.Ordinal) &&
                   string.Equals(x.B, y.B, StringComparison.Ordinal);
        }

        public int GetHashCode((string A, string B) obj)
        {
            return HashCode.Combine(obj.A, obj.B);
        }
    }
}
