/*
 * Once a month, on the first minute of game days 1, 31, 61 and so on, scores the player site
 * against a fixed list of peer sites and ranks the result. It then writes the rank percentile, an
 * income multiplier and a summary into world.Finance. Peer scores depend only on the month and the
 * peer's index, so the same month always produces the same peer table. The outcome is mailed to
 * the player, and the collaborative-research hook runs last, after every finance field for this
 * rating has been written.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Containment;
using FendeZa.Core.Goc;
using FendeZa.Core.Personnel;
using FendeZa.Core.Research;
using FendeZa.Core.World;

namespace FendeZa.Core.Simulation;

/// <summary>游戏第 30 日月度对标：区域同行评级 → KPI 排名与财政乘数（§7 对标排名接入）。</summary>
public static class PeerSiteRatingSystem
{
    private const int MinutesPerGameDay = 1440;
    private static readonly string[] PeerSites = ["Site-17", "Site-19", "Site-██"];

    public static void Update(GameWorld world)
    {
        if (world.GameMinute % MinutesPerGameDay != 0) return;
        if (world.GameDay % 30 != 1) return;
        // Blocks a second run when Update is called more than once on the same qualifying minute.
        if (world.Finance.LastPeerRatingDay == world.GameDay) return;

        world.Finance.LastPeerRatingDay = world.GameDay;
        var playerScore = ComputePlayerScore(world);
        // Month index for the peer table: day 1 gives 0, day 31 gives 1, day 61 gives 2.
        var monthIndex = world.GameDay / 30;
        var peerScores = PeerSites
            .Select((_, i) => ComputePeerScore(monthIndex, i))
            .ToList();

        peerScores.Add(playerScore);
        peerScores.Sort();
        // IndexOf returns the first match in the sorted list, so a peer tied with the player puts
        // the player at the lower rank.
        int rank = peerScores.IndexOf(playerScore);
        // With three peers there are four scores, so ranks 0 to 3 map to 0, 33.3, 66.7 and 100.
        // Only first place reaches the 75 bonus band, and only last place falls in the 25 penalty
        // band.
        float percentile = peerScores.Count <= 1 ? 50f : rank / (float)(peerScores.Count - 1) * 100f;
        world.Finance.PeerRankPercentile = (int)Math.Round(percentile);

        world.Finance.PeerIncomeMultiplier = percentile switch
        {
            >= 75f => 1.05m,
            <= 25f => 0.95m,
            _ => 1m
        };
        // The mail below and GetStatusLabel both read this combined value, so the global-index
        // multiplier alone can change the +5%/-5% wording.
        world.Finance.PeerIncomeMultiplier *= GocGlobalAnomalyIndexSystem.GetPeerIncomeMultiplier(world);

        // The player's own score is never greater than itself, so it is not counted; the clamp
        // keeps the figure between 0 and the number of peer sites.
        var beaten = peerScores.Count(s => playerScore > s);
        beaten = Math.Max(0, Math.Min(PeerSites.Length, beaten));
        world.Finance.PeerRatingSummary = $"对标 {PeerSites.Length} 站 · 超越 {beaten} 站 · KPI {playerScore:0}";

        world.Mails.Add(new MailMessage
        {
            Id = $"mail.peer.{world.GameDay}",
            Sender = "O5 议会",
            Subject = "区域站点 KPI 同行评级",
            Body = $"本月区域同行评级：本站 KPI 位列 {world.Finance.PeerRankPercentile}%（{world.Finance.PeerRatingSummary}）。" +
                   (world.Finance.PeerIncomeMultiplier > 1m
                       ? "表现优异，下月拨款上限 +5%。"
                       : world.Finance.PeerIncomeMultiplier < 1m
                           ? "表现落后，下月拨款上限 -5%。"
                           : "拨款乘数维持标准。"),
            GameMinute = world.GameMinute
        });

        CollaborativeResearchSystem.OnPeerRatingCompleted(world);
    }

    public static float ComputePlayerScore(GameWorld world)
    {
        // Worked score: audit 80 gives 24; 15 days since a breach gives 15/30*100*0.25 = 12.5; 4
        // rooms holding an SCP give 10; operation score 70 gives 14; one black star subtracts 5;
        // the total is 55.5. Breach days cap at 30 and rooms at 10, and the total is not clamped.
        var auditFactor = world.SiteAuditRating * 0.30f;
        var breachFactor = Math.Min(MissionSystem.GetDaysSinceLastBreach(), 30) / 30f * 100f * 0.25f;
        var structures = world.GetAllRooms().Count(r => !string.IsNullOrEmpty(r.AssignedScpId));
        var containmentFactor = Math.Min(structures, 10) / 10f * 100f * 0.25f;
        var opScore = FacilityOperationScore.Evaluate(world).TotalScore * 0.20f;
        var blackStarPenalty = world.FoundationBlackStar.BlackStarCount * 0.05f * 100f;
        return auditFactor + breachFactor + containmentFactor + opScore - blackStarPenalty;
    }

    /// <summary>旧接口保留，不执行任何操作。</summary>
    public static void ApplyBlackStarPenalty(GameWorld world)
    {
    }

    private static float ComputePeerScore(int monthIndex, int peerIndex)
    {
        // Example for month 1, peer 2: the seed is 1259, and 1259 % 21 = 20, so the noise is
        // (20-10)*1.5 = 15. The base is 56.2, and adding 6 for the peer index gives 77.2, inside
        // the 40 to 95 clamp. Noise spans -15 to +15.
        var seed = monthIndex * 997 + peerIndex * 131;
        var baseScore = 55f + monthIndex * 1.2f;
        var noise = (seed % 21 - 10) * 1.5f;
        return Math.Clamp(baseScore + noise + peerIndex * 3f, 40f, 95f);
    }

    public static string GetStatusLabel(GameWorld world)
    {
        // Reads the values stored by the last Update and recomputes nothing.
        var mult = world.Finance.PeerIncomeMultiplier;
        var label = mult > 1m ? "+5%" : mult < 1m ? "-5%" : "标准";
        return $"区域 {world.Finance.PeerRankPercentile}% · 拨款 {label}";
    }
}
