namespace FendeZa.Core.BrokenGod;

/// <summary>
/// The values follow story order. Contact, Infiltration and IdeologyFork are all Stage 1 steps, so
/// the enum value is not the stage number.
/// </summary>
public enum CogStage
{
    /// <summary>No case open; the progression seed may promote this to an immediate Stage 1 (eligibility debug).</summary>
    None = 0,

    /// <summary>Stage 1: first anonymous contact.</summary>
    Contact = 1,

    /// <summary>Stage 1: a staff member disappears trying to follow the contact.</summary>
    Infiltration = 2,

    /// <summary>Stage 1: SCP-087 (or an appropriate Mechanical SCP) cranes after a game day at a previously dead shutdown command.</summary>
    IdeologyFork = 3,

    /// <summary>Stage 2-3: cascading Logic Error templates and the recurring research bias.</summary>
    ResearchBias = 4,
}
