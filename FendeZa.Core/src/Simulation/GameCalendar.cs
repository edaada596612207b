namespace FendeZa.Core.Simulation;

/// <summary>
/// The game clock's units. GameWorld.GameMinute counts minutes from the start of the run; the day
/// and the hour a minute shows are worked out from these.
/// </summary>
public static class GameCalendar
{
    public const int MinutesPerHour = 60;
    public const int MinutesPerDay = 24 * MinutesPerHour;
}
