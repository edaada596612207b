namespace FendeZa.Core.Cassie;

/// <summary>
/// Foreground voice tier derived from priority (AVPR-01 SNC-1/SNC-2; SCD-03). Distinct
/// from the Routine pin, which is visually separate and never top-pinned.
/// </summary>
public enum CassieVoiceTier
{
    /// <summary>
    /// No explicit values: Info 0, Warning 1, Critical 2 by declaration order.
    /// </summary>
    Info,
    Warning,
    Critical,
}
