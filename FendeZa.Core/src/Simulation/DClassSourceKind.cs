using FendeZa.Core.Research;

namespace FendeZa.Core.Simulation;

/// <summary>Acquisition classification declared 24 hours after test files are filed.</summary>
public enum DClassSourceKind
{
    /// <summary>
    /// Unspecified at zero means no declaration has been made.
    /// </summary>
    Unspecified = 0,
    Procurement,
    Transfer,
    Synthetic
}
