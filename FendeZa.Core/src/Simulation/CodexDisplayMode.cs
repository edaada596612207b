
namespace FendeZa.Core.Simulation;

/// <summary>Codex redaction mode — Standard / Classified / Memetic2521 / Memetic055 / Redacted.</summary>
public enum CodexDisplayMode
{
    /// <summary>
    /// Standard is zero and so is the default display mode.
    /// </summary>
    Standard = 0,
    Classified,
    Memetic2521,
    Memetic055,
    Redacted
}
