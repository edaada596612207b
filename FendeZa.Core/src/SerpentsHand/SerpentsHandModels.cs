/*
 * Holds the Serpent's Hand state kept on the world and the record of a single theft attempt.
 * ShTheftSystem moves that record through its phases, and ShInterceptSystem changes it in response
 * to player commands.
 */
using FendeZa.Core.Cassie;
using FendeZa.Core.ChaosInsurgency;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;
using FendeZa.Core.Mtf;
using FendeZa.Core.Simulation;
using FendeZa.Core.Build;

namespace FendeZa.Core.SerpentsHand;

public sealed class SerpentsHandState
{
    public float ActivityLevel { get; set; }
    public int SuccessfulThefts { get; set; }
    public int ThwartedAttempts { get; set; }
    /// <summary>
    /// A value of -1 means no attempt has ended yet. The 21-day cooldown check in TryBeginAmbient
    /// only applies once this is zero or more.
    /// </summary>
    public long LastTheftEndMinute { get; set; } = -1;
    /// <summary>
    /// The starting value of -1 keeps the trigger-weight bonus off as long as GameMinute is not
    /// negative.
    /// </summary>
    public long McdSpecimenBonusUntilMinute { get; set; } = -1;
    public ShTheftState? ActiveTheft { get; set; }

    public void Reset()
    {
        ActivityLevel = 0f;
        SuccessfulThefts = 0;
        ThwartedAttempts = 0;
        LastTheftEndMinute = -1;
        McdSpecimenBonusUntilMinute = -1;
        ActiveTheft = null;
    }
}

public sealed class ShTheftState
{
    public string TargetScpId { get; set; } = "";
    public Guid TargetRoomId { get; set; }
    public ShTheftPhase Phase { get; set; }
    public long PhaseStartedMinute { get; set; }
    public long PhaseEndsAtMinute { get; set; }
    /// <summary>
    /// Set by ResolveThwarted or ExecuteTheft. Update then drops any resolved theft that is still
    /// attached.
    /// </summary>
    public bool Resolved { get; set; }
    public bool PerimeterAlertRaised { get; set; }
    public bool MtfSuggested { get; set; }
    public bool AccessWindowOpened { get; set; }
}
