/*
 * Builds random designations for new task forces from a Greek letter, a number from 1 to 13 and a
 * nickname. Nicknames reserved by the task force registry are avoided, but the full list is used
 * again once every nickname is reserved, so repeats are possible. RollClassification casts a
 * random integer from 0 to 5 to the classification enum.
 */
namespace FendeZa.Core.Mtf;

public static class MtfDesignationGenerator
{
    /// <summary>为新成立编队生成称号（希腊字母 + 标准昵称）。</summary>
    public static string Generate(Random rng)
    {
        MtfTaskForceRegistry.EnsureInitialized();
        var reserved = MtfTaskForceRegistry.GetReservedNicknames();
        var pool = StandardNicknames.Where(n => !reserved.Contains(n)).ToList();
        // Once every nickname is reserved, the full list is reused, so a designation may repeat a
        // reserved nickname.
        if (pool.Count == 0)
        {
            pool = StandardNicknames.ToList();
        }

        var letter = GreekLetters[rng.Next(GreekLetters.Length)];
        // The upper bound of Next is exclusive, so the number ranges from 1 to 13.
        var number = rng.Next(1, 14);
        var nickname = pool[rng.Next(pool.Count)];
        return $"MTF {letter}-{number}（{nickname}）";
    }

    /// <summary>
    /// Next(0, 6) returns 0 through 5, which is then cast directly to the enum.
    /// </summary>
    public static MtfTaskForceClassification RollClassification(Random rng) =>
        (MtfTaskForceClassification)rng.Next(0, 6);

    private static readonly string[] GreekLetters =
    [
        "Alpha", "Beta", "Gamma", "Delta", "Epsilon", "Zeta", "Eta", "Theta",
        "Iota", "Kappa", "Lambda", "Mu", "Nu", "Xi", "Omicron", "Pi",
        "Rho", "Sigma", "Tau", "Upsilon", "Phi", "Chi", "Psi", "Omega"
    ];

    private static readonly string[] StandardNicknames =
    [
        "Pony Express", "Cauterizers", "Red Herrings", "Deep Feeders", "Front Runners",
        "The Midwives", "Gardeners", "The Bigger Boat", "Birdwatchers", "Ghostbusters",
        "Body Snatchers", "City Slickers", "The Professors", "Valkyries", "Bookworms",
        "Exorcists", "Home Improvement", "The Silencers", "Last Resort", "See No Evil",
        "Savage Beasts", "Damn Feds", "Debuggers", "Mole Rats", "Pest Control"
    ];
}
