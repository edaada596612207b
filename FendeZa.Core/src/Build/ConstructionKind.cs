namespace FendeZa.Core.Build;

/// <summary>
/// None is 0, so an unset kind takes the RoomTags fallback.
/// </summary>
public enum ConstructionKind
{
    /// <summary>Falls back to <see cref="RoomTags"/> as before.</summary>
    None = 0,
    NewBuild = 1,
    Upgrade = 2,
}
