/*
 * Records breach samples and supplies the gameplay effects of reverse-engineering research.
 * TryRecoverSampleFromIncident accepts only incidents closed by MTF recall or manual
 * recontainment, then TryRecoverSample checks eligibility and adds the id to
 * world.RecoveredBreachSamples, which HasRecoveredSample reads, along with an event, a mail and a
 * CASSIE broadcast. Unlock state is read from world.UnlockedTechs through ResearchNodeIds.Reverse.
 * ApplyReverseCompletionEffects writes the per-id multiplier that GetBreachRateMultiplier reads
 * back.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;
using FendeZa.Core.Research;

namespace FendeZa.Core.Simulation;

/// <summary>
/// 异常生物逆向工程：安全/处决等重大破坏后回收样本，并在科研树逆向分支提供专属研究与机制收益。
/// </summary>
public static class ReverseEngineeringSystem
{
    /// <summary>
    /// Registry threat level must reach at least this for a sample to be recovered.
    /// </summary>
    private const int MinThreatLevel = 6;
    /// <summary>
    /// Incidents below this stage still qualify if at least one staff casualty was recorded.
    /// </summary>
    private const int MinEscalationStage = 2;

    /// <summary>
    /// Only these ids can yield a sample; any other id is rejected before the registry lookup.
    /// </summary>
    private static readonly HashSet<string> ReverseEligibleScpIds = new()
    {
        "scp-096", "scp-682", "scp-173", "scp-106",
        "scp-049", "scp-939", "scp-3199", "scp-457", "scp-610", "scp-008",
    };

    /// <summary>
    /// 经 MTF 或手动重收容结案的失控事件，尝试回收样本。
    /// </summary>
    public static void TryRecoverSampleFromIncident(GameWorld world, BreachIncidentRecord record)
    {
        // Any other resolution method returns here and yields no sample.
        if (record.ResolutionMethod is not (BreachResolutionMethod.MtfRecall or BreachResolutionMethod.ManualRecontain))
            return;

        TryRecoverSample(world, record.ScpId, record);
    }

    public static bool HasRecoveredSample(GameWorld world, string scpId) =>
        world.RecoveredBreachSamples.Contains(scpId);

    public static bool HasReverseUnlocked(GameWorld world, string scpId) =>
        world.UnlockedTechs.Contains(ResearchNodeIds.Reverse(scpId));

    /// <summary>
    /// 破坏阈值乘数：1.0 为基准；逆向完成后 ≤1.0（更难失控）。
    /// </summary>
    public static float GetBreachRateMultiplier(GameWorld world, string scpId)
    {
        // With no entry the result is 1, the baseline. Only ApplyReverseCompletionEffects writes
        // entries, and never for 096, 106, 173 or 682.
        if (world.ScpReverseBreachRateMultiplier.TryGetValue(scpId, out var mult))
            return mult;
        return 1f;
    }

    /// <summary>096 扇区链最大步数（逆向：短链直噬）。</summary>
    public static int Get096SectorChainMaxSteps(GameWorld world) =>
        HasReverseUnlocked(world, "scp-096") ? 2 : 3;

    /// <summary>173 空房宽限分钟数（逆向：更长宽限期）。</summary>
    public static int GetObservationVacancyGraceMinutes(GameWorld world, string scpId)
    {
        // Other ids, and 173 before its unlock, get the 30-minute default; the unlocked 173 gets
        // 750.
        if (scpId == "scp-173" && HasReverseUnlocked(world, scpId))
            return 750;
        return 30;
    }

    /// <summary>MTF 对 682 的阻力修正：逆向后增强自愈减损。</summary>
    public static float Get682MtfResistancePenaltyReduction(GameWorld world)
    {
        if (!HasReverseUnlocked(world, "scp-682"))
            return 0f;
        return 0.05f;
    }

    private static bool TryRecoverSample(GameWorld world, string scpId, BreachIncidentRecord record)
    {
        // Each id is recovered at most once; later incidents for it return false with no mail or
        // broadcast.
        if (world.RecoveredBreachSamples.Contains(scpId))
            return false;
        if (!ReverseEligibleScpIds.Contains(scpId))
            return false;

        var def = world.ScpRegistry.Get(scpId);
        if (def == null)
            return false;
        // These kinds are rejected even when their id is in the eligible set.
        if (def.EntityKind is ScpEntityKind.Servant or ScpEntityKind.Visitor or ScpEntityKind.Resident)
            return false;
        if (def.ThreatLevel < MinThreatLevel)
            return false;
        // Rejects only when both conditions fail. Stage 1 with one casualty passes; stage 1 with
        // no casualties is refused.
        if (record.PeakEscalationStage < MinEscalationStage && record.StaffCasualties < 1)
            return false;

        world.RecoveredBreachSamples.Add(scpId);
        world.AddEvent("逆向工程样本", $"{def.Name} 失控回收样本已入库，逆向工程分支现已可见。",
            GameEventSeverity.Info);

        // The game minute in the Id keeps mails for different ids and times distinct.
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.reverse.sample.{scpId}.{world.GameMinute}",
            Sender = "研究部",
            Subject = $"逆向工程样本已入库 — {def.Name}",
            Body = $"自 {(record.ResolutionMethod == BreachResolutionMethod.MtfRecall ? "MTF 重收容" : "手动重收容")} 行动中回收的异常生物样本已完成检疫封存。\n\n科研树中 {def.Name} 的「逆向工程」分支现已开放（须完成收容规程研究且通过伦理立项审查）。",
            GameMinute = world.GameMinute,
        });

        // The per-id cooldown key throttles repeat alerts for the same SCP.
        CassieAlertHelper.Broadcast(world, "RSH-REV-01", CassiePriority.Attention,
            "Anomalous breach sample secured for reverse engineering catalog.",
            cooldownKey: $"rsh:rev:{scpId}");
        return true;
    }

    /// <summary>
    /// Every other id gets a 0.92 multiplier. 096, 106, 173 and 682 get no entry, so their
    /// multiplier stays 1; 096, 173 and 682 are handled by their dedicated getters above.
    /// </summary>
    public static void ApplyReverseCompletionEffects(GameWorld world, string scpId)
    {
        // 逆向研究通用收益：失控倍率降低（更难失控）
        if (scpId is not "scp-096" and not "scp-106" and not "scp-173" and not "scp-682")
            world.ScpReverseBreachRateMultiplier[scpId] = 0.92f;

        if (!world.ScpReverseBreachRateMultiplier.ContainsKey(scpId) && scpId is not "scp-096" and not "scp-106" and not "scp-173" and not "scp-682")
            world.ScpReverseBreachRateMultiplier[scpId] = 0.92f;
    }
}
