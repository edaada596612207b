namespace FendeZa.Core.Containment;

/// <summary>
/// Manual recontainment and escape tuning (FoundationStory.md F.5-F.6 / SCP_CATALOG.md).
/// The manual unlock still defers to CRD-07 (<c>IsProtocolUnlocked</c>) when player-control
/// cases are active; this is a conservative fallback, not an override of that gate.
/// </summary>
public static class ContainmentProtocolBalance
{
    /// <summary>Successful recontainments required before manual containment commands display.</summary>
    public const int ManualUnlockThreshold = 10;

    /// <summary>
    /// Unlocked manual containment is better than the original protocol but expensive and rarely clean:
    /// roughly 35% of the normal three-hour protocol window before other penalties are applied.
    /// </summary>
    public const double UnlockedProtocolMultiplier = 0.35;

    /// <summary>Missing a listed measure costs extra minutes once the SCP is unlocked.</summary>
    public const double UnlockedMissingMeasureMultiplier = 1.4;

    /// <summary>Attempting a command before any containment protocol exists costs most of the paused window.</summary>
    public const double UnlockedProtocolNotDeployedMultiplier = 2.5;

    /// <summary>
    /// No doc comment here. It is in the same unit as SecuritySuppressionRange below and is 16
    /// shorter than its 72.
    /// </summary>
    public const float ScpContactRange = 56f;

    /// <summary>Random core/guard hardware can hold only weak control from a distance.</summary>
    public const float SecuritySuppressionRange = 72f;

    /// <summary>
    /// Passive per-elevated-security-SCP breach chance per minute.
    /// 0.00008/min ~ 3.8% over an eight-hour shift at L2+ without guards.
    /// </summary>
    public const double BaseEscapeRatePerMinute = 0.00008;

    /// <summary>Manual recapture cannot be completed instantly after an ordinary breach.</summary>
    public const float ManualRecontainMinSeconds = 45f;
}
