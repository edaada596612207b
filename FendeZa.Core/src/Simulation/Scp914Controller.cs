using FendeZa.Core.Research;

namespace FendeZa.Core.Simulation;

public enum Scp914Dial
{
    /// <summary>
    /// Dial settings run from Rough to VeryFine; OneToOne is the middle value, 2.
    /// </summary>
    Rough,
    Coarse,
    OneToOne,
    Fine,
    VeryFine
}

public enum Scp914OutputTarget
{
    /// <summary>
    /// Research is zero and so is the default target.
    /// </summary>
    Research,
    Medical,
    Mtf,
    /// <summary>No target chosen; a switch to it is never penalised as unapproved.</summary>
    None
}
