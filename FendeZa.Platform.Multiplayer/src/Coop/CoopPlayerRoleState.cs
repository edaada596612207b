/*
 * MessagePack record of one player's co-op role, stored as an int, and whether the player is
 * online, which defaults to true.
 */
using MessagePack;

namespace FendeZa.Platform.Multiplayer.Coop;

[MessagePackObject]
public sealed class CoopPlayerRoleState
{
    [Key(0)] public required string PlayerId { get; set; }

    [Key(1)] public required string DisplayName { get; set; }

    [Key(2)] public int Role { get; set; }

    [Key(3)] public bool IsOnline { get; set; } = true;
}
