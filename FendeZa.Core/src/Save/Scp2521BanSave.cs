/*
 * A violation count and a last violation minute that starts at -1.
 */
namespace FendeZa.Core.Save;

public sealed class Scp2521BanSave
{
    public int ViolationCount { get; set; }
    public long LastViolationMinute { get; set; } = -1;
}
