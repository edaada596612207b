/*
 * Holds one unlock flag for Scp221, which Reset clears.
 */
namespace FendeZa.Core.Simulation;

public sealed class Scp221State
{
    public bool JointSealProtocolUnlocked { get; set; }

    public void Reset()
    {
        JointSealProtocolUnlocked = false;
    }
}
