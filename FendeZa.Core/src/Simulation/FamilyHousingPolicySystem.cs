/*
 * Applies the on-site family housing policy stored in world.HrDeep. The policy drives daily
 * surface attention, a rare rumour that lowers the audit rating, a monthly morale gain, a hiring
 * discount and whether new hires bring family. Update acts only on ticks where GameMinute is an
 * exact multiple of a day, and it does nothing under the Prohibited policy. TrySetPolicy is the
 * path for changing the policy: it records a director-style decision, logs an event and queues a
 * CASSIE announcement.
 */
using FendeZa.Core.Cassie;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Simulation;

/// <summary>编内家属区政策：招聘折扣、伪装压力与传闻风险。</summary>
public static class FamilyHousingPolicySystem
{
    private const int MinutesPerGameDay = 1440;
    private const int CassieCooldownMinutes = 720;

    public static void Update(GameWorld world, int deltaMinutes)
    {
        // Zero or negative ticks do nothing.
        if (deltaMinutes <= 0)
        {
            return;
        }

        // Daily effects run only when the game minute sits exactly on a multiple of 1440.
        if (world.GameMinute % MinutesPerGameDay != 0)
        {
            return;
        }

        FamilyHousingPolicy policy = world.HrDeep.FamilyHousingPolicy;
        // Prohibited adds no attention, rumours or morale.
        if (policy == FamilyHousingPolicy.Prohibited)
        {
            return;
        }

        // Permitted pushes surface attention up more than twice as fast as Restricted, at 0.8
        // against 0.3 per day.
        float dailyPressure = policy switch
        {
            FamilyHousingPolicy.Restricted => 0.3f,
            FamilyHousingPolicy.Permitted => 0.8f,
            _ => 0f
        };
        SurfaceDisguiseSystem.AddAttention(world, dailyPressure, "编内家属区地表活动");

        // Rumours are possible only under Permitted, and only while the audit rating is below 55.
        if (policy == FamilyHousingPolicy.Permitted && world.SiteAuditRating < 55)
        {
            TryFamilyRumor(world);
        }

        // The monthly check runs inside the daily one, every 43200 minutes (30 days).
        if (world.GameMinute % (MinutesPerGameDay * 30) == 0)
        {
            ApplyMonthlyMorale(world, policy);
        }
    }

    /// <summary>
    /// Permitted cuts hiring cost by 20% and Restricted by 10%; Prohibited keeps full price.
    /// </summary>
    public static float GetHireCostMultiplier(FamilyHousingPolicy policy) =>
        policy switch
        {
            FamilyHousingPolicy.Restricted => 0.9f,
            FamilyHousingPolicy.Permitted => 0.8f,
            _ => 1f
        };

    public static string GetLabel(FamilyHousingPolicy policy) =>
        policy switch
        {
            FamilyHousingPolicy.Restricted => "限制家属区",
            FamilyHousingPolicy.Permitted => "允许家属区",
            _ => "禁止家属区"
        };

    public static bool TrySetPolicy(GameWorld world, FamilyHousingPolicy policy)
    {
        // Choosing the current policy again is a no-op, with no reputation entry, event or
        // announcement.
        if (world.HrDeep.FamilyHousingPolicy == policy)
        {
            return false;
        }

        world.HrDeep.FamilyHousingPolicy = policy;

        // Restricted records no director-style decision.
        if (policy == FamilyHousingPolicy.Permitted)
        {
            FendeZaReputationSystem.RecordDecision(world, DirectorStyleAxis.Pragmatic, 4);
        }
        else if (policy == FamilyHousingPolicy.Prohibited)
        {
            FendeZaReputationSystem.RecordDecision(world, DirectorStyleAxis.Ethical, 3);
        }

        world.AddEvent(
            "后勤政策",
            $"编内家属区政策已调整为：{GetLabel(policy)}。",
            GameEventSeverity.Info,
            GameEventCategory.Unknown);

        Announce(world, "HR-FAM-01", $"编内家属区政策：{GetLabel(policy)}。");
        return true;
    }

    public static void ApplyFamilyOnHire(StaffMember person, GameWorld world)
    {
        // Outside Permitted the method returns at once and leaves any existing HasFamilyOnSite
        // flag as it is.
        if (world.HrDeep.FamilyHousingPolicy != FamilyHousingPolicy.Permitted)
        {
            return;
        }

        // D-Class, MTF and Chaos personnel never receive the family flag.
        if (person.Type is PersonnelType.DClass or PersonnelType.Mtf or PersonnelType.ChaosAgent)
        {
            return;
        }

        // Eligible hires have a 30% chance of family on site.
        person.HasFamilyOnSite = Random.Shared.NextDouble() < 0.3;
    }

    private static void ApplyMonthlyMorale(GameWorld world, FamilyHousingPolicy policy)
    {
        float moraleDelta = policy switch
        {
            FamilyHousingPolicy.Restricted => 1f,
            FamilyHousingPolicy.Permitted => 3f,
            _ => 0f
        };

        if (moraleDelta > 0f)
        {
            SiteMoraleSystem.Adjust(world, moraleDelta, "家属区政策");
        }
    }

    private static void TryFamilyRumor(GameWorld world)
    {
        // A LastFamilyRumorDay of -1 means there has never been a rumour; otherwise rumours are at
        // least 14 days apart.
        if (world.HrDeep.LastFamilyRumorDay >= 0
            && world.GameDay - world.HrDeep.LastFamilyRumorDay < 14)
        {
            return;
        }

        // There is a 0.5% chance on each qualifying day, so about one rumour in 200 such days.
        if (Random.Shared.NextDouble() >= 0.005)
        {
            return;
        }

        // The day is stored before the penalties so that the 14-day cooldown starts from this
        // rumour.
        world.HrDeep.LastFamilyRumorDay = world.GameDay;
        AuditSystem.AdjustRating(world, -2, "家属区民间传闻");
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.family.rumor.{world.GameDay}",
            Sender = "内部安保部",
            Subject = "家属区泄密风险 — 民间传闻",
            Body = "内部安保部报告：地表家属区活动引发周边民间猜测。请评估家属驻留政策或加强伪装层。",
            GameMinute = world.GameMinute
        });
        world.AddEvent(
            "家属区",
            "家属区活动引发民间传闻，审计承压。",
            GameEventSeverity.Warning,
            GameEventCategory.Unknown);
    }

    private static void Announce(GameWorld world, string code, string message)
    {
        // The cooldown key is the lower-cased code, so announcements with the same code share one
        // 720-minute cooldown.
        string key = code.ToLowerInvariant();
        world.Cassie.Enqueue(new CassieAnnouncement
        {
            Code = code,
            Headline = "后勤政策",
            Message = message,
            Priority = CassiePriority.Routine,
            GameMinute = world.GameMinute
        }, key, CassieCooldownMinutes);
    }
}
