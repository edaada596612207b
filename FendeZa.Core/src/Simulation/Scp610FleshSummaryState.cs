/*
 * Holds a purified streak day count and the last active cell day; Reset zeroes the count and sets
 * the day back to -1.
 */
namespace FendeZa.Core.Simulation;

public sealed class Scp610FleshSummaryState
{
    public int PurifiedStreakDays { get; set; }
    public int LastActiveCellDay { get; set; } = -1;

    public void Reset()
    {
        PurifiedStreakDays = 0;
        LastActiveCellDay = -1;
    }
}
