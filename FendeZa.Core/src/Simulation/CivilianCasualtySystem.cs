/*
 * Turns three kinds of incursion (perimeter drain, a Gate A breach and the first stage-5
 * escalation) into an abstract civilian casualty count, then derives knock-on effects from the
 * increase actually applied. AddCasualties caps the count at 999, raises GOC attention by 1.2 per
 * casualty and surface attention by 0.2, and lowers the audit rating by 2 for each multiple of ten
 * crossed. It then checks attention thresholds for a GOC mail, the observer and UN contact hooks,
 * and a risk surcharge floor. OnMonthlySettlement separately deducts a reserve while attention
 * stays at or above 70.
 */
using FendeZa.Core.Cassie;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;
using FendeZa.Core.Goc;

namespace FendeZa.Core.Simulation;

/// <summary>民间伤亡、GOC 注意度与因果事件。</summary>
public static class CivilianCasualtySystem
{
    /// <summary>
    /// Each multiple of this count that the total crosses lowers the audit rating by 2.
    /// </summary>
    private const int CasualtiesPerAuditThreshold = 10;
    private const float GocMailThreshold = 40f;
    private const float GocLitigationThreshold = 70f;

    public static void OnPerimeterDrain(GameWorld world, ScpDefinition scp, float drainAmount)
    {
        if (drainAmount <= 0f) return;
        // Casualties scale with threat level, not with drainAmount, which only gates the call;
        // threat 10 gives round(3.0)=3, and low threats still yield at least 1.
        var amount = (int)Math.Max(1, Math.Round(scp.ThreatLevel * 0.3));
        AddCasualties(world, amount, "外围防线交火");
    }

    public static void OnGateABreach(GameWorld world, ScpDefinition? scp)
    {
        // Without a known SCP the threat defaults to 5, so the breach adds 13 casualties.
        var threat = scp?.ThreatLevel ?? 5;
        var amount = 8 + threat;
        AddCasualties(world, amount, "GATE A 地表渗透");
    }

    public static void OnEscalationStage5(GameWorld world)
    {
        // The flag makes the 5-casualty baseline a one-time charge per world.
        if (world.Stage5CivilianBaselineApplied) return;
        world.Stage5CivilianBaselineApplied = true;
        AddCasualties(world, 5, "地表渗透阶段");
    }

    private static void AddCasualties(GameWorld world, int amount, string reason)
    {
        if (amount <= 0) return;
        var before = world.AbstractCivilianCasualties;
        world.AbstractCivilianCasualties = Math.Min(999, world.AbstractCivilianCasualties + amount);
        // Effects use the applied delta, so near the 999 cap only the part that fit counts, and a
        // world already at the cap triggers nothing further.
        var delta = world.AbstractCivilianCasualties - before;
        if (delta <= 0) return;

        world.GocAttentionLevel = Math.Min(100f, world.GocAttentionLevel + delta * 1.2f);
        SurfaceDisguiseSystem.AddAttention(world, delta * 0.2f, reason);

        // Integer division counts completed tens: going from 18 to 31 moves the audit count from 1
        // to 3, a rating change of -4.
        var previousAudit = before / CasualtiesPerAuditThreshold;
        var currentAudit = world.AbstractCivilianCasualties / CasualtiesPerAuditThreshold;
        if (currentAudit > previousAudit)
        {
            AuditSystem.AdjustRating(world, -2 * (currentAudit - previousAudit), "民间伤亡累积");
        }

        if (world.GocAttentionLevel >= GocMailThreshold
            && !world.Mails.Any(m => m.Id.StartsWith("mail.goc.civilian.", StringComparison.Ordinal) && m.GameMinute > world.GameMinute - 10080))
        {
            world.Mails.Add(new MailMessage
            {
                Id = $"mail.goc.civilian.{world.GameMinute}",
                Sender = "GOC 联络处",
                Subject = "民间伤亡引起 GOC 注意",
                Body = NarrativeCatalog.FormatCivilianCasualtyGocMail(
                    world.AbstractCivilianCasualties,
                    world.GocAttentionLevel),
                GameMinute = world.GameMinute
            });
        }

        if (world.GocAttentionLevel >= 55f)
        {
            GocObserverSystem.OnGocAttentionThreshold(world);
        }

        if (world.GocAttentionLevel >= 75f && world.AbstractCivilianCasualties >= 50)
        {
            UnAnomalyContactSystem.OnCasualtyThreshold(world);
        }

        if (world.GocAttentionLevel >= GocLitigationThreshold)
        {
            // Raises the surcharge to at least 5000 without lowering a larger existing value.
            world.Finance.LastRiskSurcharge = Math.Max(world.Finance.LastRiskSurcharge, 5000m);
        }
    }

    public static void OnMonthlySettlement(GameWorld world)
    {
        if (world.GocAttentionLevel < GocLitigationThreshold) return;
        // The charge is attention times 100, capped at 15000: attention 85.5 gives 8550.
        var charge = Math.Min(15000m, (decimal)world.GocAttentionLevel * 100m);
        world.Balance -= charge;
        // Unlike the floor applied in AddCasualties, this overwrites the surcharge with the
        // month's charge.
        world.Finance.LastRiskSurcharge = charge;
        world.AddEvent(
            "诉讼准备金",
            $"GOC 关注等级 {(int)world.GocAttentionLevel}% 触发潜在诉讼准备金扣款 ¥{charge:N0}。",
            GameEventSeverity.Warning,
            GameEventCategory.Unknown);
    }
}
