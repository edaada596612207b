/*
 * Holds state for three more contained items: a list of extrusions with vault deadlines, a
 * host-room seal and rescue with a list of trapped people, and a chess-match and steam-speed
 * record. Times are game minutes and day counters start at -1. Each Reset empties owned lists in
 * place and sets scalars back, and Scp1875State.Reset sets SteamSpeed to Idle explicitly.
 */
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Simulation;

public sealed class Scp1162ExtrusionEntry
{
    /// <summary>
    /// A fresh Guid is drawn for each new entry, so two extrusions with the same Label can still be
    /// told apart.
    /// </summary>
    public Guid Id { get; set; } = Guid.NewGuid();
    public string Label { get; set; } = "";
    public bool IsDangerous { get; set; }
    public long ExtrudedMinute { get; set; }
    /// <summary>
    /// A game minute, kept in the same unit as ExtrudedMinute.
    /// </summary>
    public long VaultDeadlineMinute { get; set; }
    public bool Vaulted { get; set; }
}

public sealed class Scp1162State
{
    /// <summary>
    /// The list is get-only, so Reset clears it rather than replacing it.
    /// </summary>
    public List<Scp1162ExtrusionEntry> PendingExtrusions { get; } = new();
    public int LastExtrusionDay { get; set; } = -1;
    public int UnvaultedIncidentCount { get; set; }

    public void Reset()
    {
        PendingExtrusions.Clear();
        LastExtrusionDay = -1;
        UnvaultedIncidentCount = 0;
    }
}

public sealed class Scp198State
{
    public Guid? HostRoomId { get; set; }
    /// <summary>线 B 换一 / 换二后改为 false（新壳等同 5 Station）。</summary>
    public bool SealActive { get; set; } = true;
    public bool RescueActive { get; set; }
    /// <summary>
    /// Starts at -1 and Reset returns it to -1, together with RescueActive going back to false.
    /// </summary>
    public long RescueDeadlineMinute { get; set; } = -1;
    public List<Guid> TrappedPersonIds { get; } = new();

    public void Reset()
    {
        HostRoomId = null;
        SealActive = true;
        RescueActive = false;
        RescueDeadlineMinute = -1;
        TrappedPersonIds.Clear();
    }
}

public sealed class Scp1875ChessMatchState
{
    public Scp1875ChessPuzzleId Puzzle { get; set; }
    public int CorrectMoveIndex { get; set; }
    public long SentMinute { get; set; }
    public bool Resolved { get; set; }
}

public sealed class Scp1875State
{
    public bool FaradayIntact { get; set; } = true;
    /// <summary>
    /// Null means no match is in progress; Reset drops any active match.
    /// </summary>
    public Scp1875ChessMatchState? ActiveChessMatch { get; set; }
    public Scp1875SteamSpeed SteamSpeed { get; set; }
    public bool FullSpeedEthicsApproved { get; set; }
    public int LossCount { get; set; }
    public int LastChallengeDay { get; set; } = -1;

    public void Reset()
    {
        ActiveChessMatch = null;
        FaradayIntact = true;
        SteamSpeed = Scp1875SteamSpeed.Idle;
        FullSpeedEthicsApproved = false;
        LossCount = 0;
        LastChallengeDay = -1;
    }
}
