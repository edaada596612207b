/*
 * Tracks repeated recontainment failures for each SCP in world.ScpRecontainAdaptive and turns them
 * into a permanent threat bonus that raises the loose-threat and breach-chance multipliers.
 * OnOperationStarted stamps a start minute, and UpdateTimeouts measures against it. Cancellations,
 * MTF recall failures and timeouts all go through RecordFailure, which adds 0.5 to the bonus, logs
 * an event and, from the second failure in a row, sends advice mail. A live-recovery violation
 * adds a full 1 instead. A success resets the streak and halves the bonus, and the bonus never
 * exceeds 3.
 */
using FendeZa.Core.Containment;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Simulation;

/// <summary>边界预案：重收容失败叠加威胁，上限内日益激进。</summary>
public static class ScpRecontainFailureSystem
{
    /// <summary>
    /// Amount a single failure adds to the bonus; RecordFailure caps the total at
    /// MaxPermanentBonus.
    /// </summary>
    private const float ThreatBonusPerFailure = 0.5f;
    private const float MaxPermanentBonus = 3f;
    private const long OperationTimeoutMinutes = 30;

    /// <summary>
    /// Returns 0 when the SCP has no adaptive state yet, so the multipliers below start at exactly
    /// 1.
    /// </summary>
    public static float GetPermanentThreatBonus(GameWorld world, string scpId) =>
        world.ScpRecontainAdaptive.GetValueOrDefault(scpId)?.PermanentThreatBonus ?? 0f;

    public static float GetLooseThreatMultiplier(GameWorld world, string scpId)
    {
        var bonus = GetPermanentThreatBonus(world, scpId);
        // Each bonus point adds 8%. At the cap of 3 this gives 1 + 3 × 0.08 = 1.24.
        return 1f + bonus * 0.08f;
    }

    public static double GetBreachChanceMultiplier(GameWorld world, string scpId)
    {
        var bonus = GetPermanentThreatBonus(world, scpId);
        // Each bonus point adds 5% to breach chance. At the cap of 3 this gives 1.15.
        return 1.0 + bonus * 0.05;
    }

    public static void OnOperationStarted(GameWorld world, string scpId)
    {
        var state = GetOrCreate(world, scpId);
        state.OperationStartedMinute = world.GameMinute;
    }

    public static void OnOperationCancelled(GameWorld world, string scpId, string reason)
    {
        // A reason containing this marker text is ignored, so no failure is recorded for that
        // cancellation.
        if (reason.Contains("已不存在", StringComparison.Ordinal))
            return;
        RecordFailure(world, scpId, "手动收容规程中断");
    }

    public static void OnMtfRecallFailed(GameWorld world, string scpId, string squadDesignation)
    {
        RecordFailure(world, scpId, $"MTF {squadDesignation} 召回失败");
    }

    /// <summary>
    /// Unlike RecordFailure, this adds a full 1, leaves the start and last-failure minutes
    /// untouched, raises a Critical event and sends no mail.
    /// </summary>
    public static void OnLiveRecoveryViolated(GameWorld world, string scpId, string reason)
    {
        var state = GetOrCreate(world, scpId);
        state.PermanentThreatBonus = Math.Min(MaxPermanentBonus, state.PermanentThreatBonus + 1f);
        state.FailureStreak++;
        world.AddEvent("活捉规程违规", reason, Events.GameEventSeverity.Critical);
    }

    public static void OnRecontainSuccess(GameWorld world, string scpId)
    {
        // Does nothing for an SCP that has never failed or started an operation, so no empty state
        // is created.
        if (!world.ScpRecontainAdaptive.TryGetValue(scpId, out var state)) return;
        state.FailureStreak = 0;
        state.OperationStartedMinute = 0;
        if (state.PermanentThreatBonus > 0f)
            state.PermanentThreatBonus *= 0.5f;
    }

    /// <summary>超时未完成 → 失败。</summary>
    public static void UpdateTimeouts(GameWorld world)
    {
        var op = world.ActiveRecontainment;
        if (op == null) return;
        var scp = world.ScpEntities.FirstOrDefault(e => e.IsLoose && e.ScpDefinitionId == op.ScpDefinitionId);
        if (scp == null) return;

        var state = GetOrCreate(world, op.ScpDefinitionId);
        // A value of zero means no operation is being timed, because RecordFailure and
        // OnRecontainSuccess both clear it.
        if (state.OperationStartedMinute <= 0) return;
        // Fires once 30 minutes have passed. For example, an operation started at minute 100 fails
        // at minute 130.
        if (world.GameMinute - state.OperationStartedMinute < OperationTimeoutMinutes) return;

        RecordFailure(world, op.ScpDefinitionId, "收容规程超时未完成");
        // RecordFailure clears the start minute, so it is set again here. While the SCP stays
        // loose, another timeout failure then follows every 30 minutes.
        state.OperationStartedMinute = world.GameMinute;
    }

    private static void RecordFailure(GameWorld world, string scpId, string reason)
    {
        var state = GetOrCreate(world, scpId);
        state.FailureStreak++;
        state.LastFailureMinute = world.GameMinute;
        state.PermanentThreatBonus = Math.Min(MaxPermanentBonus, state.PermanentThreatBonus + ThreatBonusPerFailure);
        state.OperationStartedMinute = 0;

        var def = world.ScpRegistry.Get(scpId);
        world.AddEvent(
            "重收容失败",
            $"{def?.Name ?? scpId} 重收容失败（连续 {state.FailureStreak} 次），永久威胁 +{state.PermanentThreatBonus:0.0}。",
            Events.GameEventSeverity.Warning);

        // A first failure only logs an event; mail starts on the second failure in a row.
        if (state.FailureStreak >= 2)
        {
            world.Mails.Add(new MailMessage
            {
                Id = $"mail.recontain.fail.{scpId}.{world.GameMinute}",
                Sender = "站点安保部",
                Subject = $"重收容战术失效 — {def?.Name ?? scpId}",
                Body = NarrativeCatalog.FormatRecontainFailureAdviceMail(
                    def?.Name ?? scpId,
                    state.FailureStreak,
                    state.PermanentThreatBonus,
                    reason),
                GameMinute = world.GameMinute,
            });
        }
    }

    /// <summary>
    /// Creates and stores empty state on first access, so later writes go straight to the shared
    /// dictionary.
    /// </summary>
    private static ScpRecontainAdaptiveState GetOrCreate(GameWorld world, string scpId)
    {
        if (!world.ScpRecontainAdaptive.TryGetValue(scpId, out var state))
        {
            state = new ScpRecontainAdaptiveState();
            world.ScpRecontainAdaptive[scpId] = state;
        }

        return state;
    }
}
