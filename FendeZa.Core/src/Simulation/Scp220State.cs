/*
 * Holds a float LampPressure and a LeakActive flag; Reset zeroes both.
 */
namespace FendeZa.Core.Simulation;

public sealed class Scp220State
{
    public float LampPressure { get; set; }

    public bool LeakActive { get; set; }

    public void Reset()
    {
        LampPressure = 0f;
        LeakActive = false;
    }
}
