namespace FendeZa.Core.FleshCult;

/// <summary>
/// What the player did about SCP-084-J's whisper reports
/// (Broken_god.md Thread C Stage 1). Runtime value is the manual button.
/// </summary>
public enum FleshWhisperChoice
{
    /// <summary>Close it. Stage 2 becomes nearly certain.</summary>
    Dismiss = 0,

    /// <summary>Accept the mild morale drift; cult interest is refused, not defused.</summary>
    Patrol = 1,
}

/// <summary>
/// The D-Wing incident's disposition (Broken_god.md Thread C Stage 2
/// approved block). Each button is a real, repeatable action, not a scripted fork.
/// </summary>
public enum FleshContactChoice
{
    /// <summary>Risks Deviation 3 daily on the contacted staff until the ritual begins.</summary>
    Refuse = 0,

    /// <summary>Sedate → normal archive → 5-day isolation. A personal cost with a story.</summary>
    Listen = 1,

    /// <summary>-12 one staff morale; cult interest falls back toward Whisper level.</summary>
    Sacrifice = 2,
}

/// <summary>Stage 3 ritual-offer fork (Broken_god.md Stage 3 approved block).</summary>
public enum FleshRitualChoice
{
    /// <summary>-4% upkeep via slightly-real materials. Raises convergence, never fires Stage 4.</summary>
    Accept = 0,

    /// <summary>+18 audit, −1 staff morale site-wide. Lowers convergence 20.</summary>
    Purge = 1,

    /// <summary>+35 audit. Captain refusal case; full-manual; clears convergence to 0.</summary>
    MtfSweep = 2,
}

/// <summary>Stage 4 convergence fork (Broken_god.md Stage 4 CRD-footnote).</summary>
public enum FleshConvergenceChoice
{
    /// <summary>Full ritual chapel + SCP-084-J colony structure + conversion loop re-enabled.</summary>
    Embrace = 0,

    /// <summary>Chapel dismantled + mass de-asymbolization. Loses terminal SCP-3008-3.</summary>
    Purify = 1,
}

/// <summary>
/// Each value equals its story stage number.
/// </summary>
public enum FleshStage
{
    /// <summary>
    /// None marks no case open and is the default value.
    /// </summary>
    None = 0,

    /// <summary>Stage 1 whisper reports.</summary>
    Whispers = 1,

    /// <summary>Stage 2 D-Wing contact incident.</summary>
    Contact = 2,

    /// <summary>Stage 3 captain's ritual offer.</summary>
    RitualOffer = 3,

    /// <summary>Stage 4 convergence.</summary>
    Convergence = 4,
}

/// <summary>
/// The numbers differ from the choice enums, for example FleshRitualChoice.MtfSweep is 2 while
/// MtfSweep here is 3 and FleshConvergenceChoice.Embrace is 0 while Embraced here is 1. Map between
/// them by name, never by cast.
/// </summary>
public enum FleshResolvedPath
{
    None = 0,
    Embraced = 1,
    Purged = 2,
    /// <summary>Stage 3 refusal; captain removed; convergence reset to 0.</summary>
    MtfSweep = 3,
}
