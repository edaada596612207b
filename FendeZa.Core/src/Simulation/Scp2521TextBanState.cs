/*
 * Counts text-ban violations and keeps the last violation minute; Reset restores 0 and -1.
 */
namespace FendeZa.Core.Simulation;

/// <summary>SCP-2521「The Truest Scream」文本禁令记录。</summary>
public sealed class Scp2521TextBanState
{
    public int ViolationCount { get; set; }
    public long LastViolationMinute { get; set; } = -1;

    public void Reset()
    {
        ViolationCount = 0;
        LastViolationMinute = -1;
    }
}
