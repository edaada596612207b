/*
 * Mutable flesh-cult progress for one world, which FleshHelper reads through world.FleshCult.
 */
namespace FendeZa.Core.FleshCult;

public sealed class FleshCultState
{
    public FleshStage Stage { get; set; }
    public FleshResolvedPath ResolvedPath { get; set; }
    public bool Resolved { get; set; }
    public float CultMeter { get; set; }
    public bool ActiveRite { get; set; }
    /// <summary>
    /// -1 lies before any non-negative game minute, so a comparison such as FleshHelper's
    /// PurgeUntilMinute &gt; GameMinute treats it as inactive.
    /// </summary>
    public long RiteUntilMinute { get; set; } = -1;
    public float RiteCrossContamBonus { get; set; }
    public bool ProposalPending { get; set; }
    public bool FleshSynthesisUnlocked { get; set; }
    public long PurgeUntilMinute { get; set; } = -1;
    public bool Stage1Handled { get; set; }

    /// <summary>
    /// Returns every property to its initializer value, so a reset state matches a freshly
    /// constructed one.
    /// </summary>
    public void Reset()
    {
        Stage = FleshStage.None;
        ResolvedPath = FleshResolvedPath.None;
        Resolved = false;
        CultMeter = 0f;
        ActiveRite = false;
        RiteUntilMinute = -1;
        RiteCrossContamBonus = 0f;
        ProposalPending = false;
        FleshSynthesisUnlocked = false;
        PurgeUntilMinute = -1;
        Stage1Handled = false;
    }
}
