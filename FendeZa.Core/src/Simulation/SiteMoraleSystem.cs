/*
 * Holds site morale between 0 and 100. It drops on breaches, censures and staff deaths, and
 * regains 2 points a day after a 7-day breach-free streak. Morale below 60 lowers the construction
 * and research multipliers, and a fall below 40 can send a rumor mail.
 */
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Simulation;

/// <summary>站点士气 0–100 与每日自然恢复。</summary>
public static class SiteMoraleSystem
{
    private const float BreachPenalty = 12f;
    private const float CensurePenalty = 8f;
    private const float DeathPenalty = 5f;
    private const float DailyRecovery = 2f;
    private const int RecoveryStreakDays = 7;

    public static void OnBreach(GameWorld world) => Adjust(world, -BreachPenalty, "收容突破");
    public static void OnCensure(GameWorld world) => Adjust(world, -CensurePenalty, "伦理训诫");
    public static void OnStaffDeath(GameWorld world) => Adjust(world, -DeathPenalty, "编内阵亡");

    public static void Adjust(GameWorld world, float delta, string reason)
    {
        var before = world.SiteMorale;
        world.SiteMorale = Math.Clamp(world.SiteMorale + delta, 0f, 100f);
        // A change under 0.5 after clamping stops here, so a penalty at 0 sends no mail.
        if (Math.Abs(world.SiteMorale - before) < 0.5f)
            return;

        // A rumor needs a drop that lands below 40, and goes out at most once per game day.
        if (delta < 0 && world.SiteMorale < 40f && world.LastMoraleRumorDay != world.GameDay)
        {
            world.LastMoraleRumorDay = world.GameDay;
            world.Mails.Add(new MailMessage
            {
                Id = $"mail.morale.rumor.{world.GameMinute}",
                Sender = "站点安保部",
                Subject = "站内流言扩散",
                Body = $"低士气引发流言：{reason} 后人员议论增多，施工与科研效率下降。",
                GameMinute = world.GameMinute
            });
        }
    }

    public static void Update(GameWorld world, int deltaMinutes)
    {
        if (deltaMinutes <= 0)
            return;
        if (world.GameMinute % 1440 != 0)
            return;

        // Checked at day boundaries, after 7 or more breach-free days: 38 becomes 40.
        if (MissionSystem.GetDaysSinceLastBreach() >= RecoveryStreakDays)
            world.SiteMorale = Math.Min(100f, world.SiteMorale + DailyRecovery);
    }

    public static float GetConstructionMultiplier(GameWorld world) =>
        world.SiteMorale < 40f ? 0.8f : world.SiteMorale < 60f ? 0.9f : 1f;

    public static float GetResearchMultiplier(GameWorld world) =>
        world.SiteMorale < 40f ? 0.85f : world.SiteMorale < 60f ? 0.92f : 1f;

    public static string MoraleLabel(GameWorld world)
    {
        return world.SiteMorale switch
        {
            >= 80f => "良好",
            >= 60f => "稳定",
            >= 40f => "低迷",
            _ => "动荡"
        };
    }
}
