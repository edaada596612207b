/*
 * Holds Scp398's tea guest list, a mismatch count and service flags; SilverLockActive starts true,
 * and Reset sets it back to true.
 */
namespace FendeZa.Core.Simulation;

public sealed class Scp398TeaGuestEntry
{
    public Guid PersonId { get; set; }
    public bool DClassEthicsApproved { get; set; }
}

public sealed class Scp398State
{
    public List<Scp398TeaGuestEntry> TeaGuests { get; } = [];
    public int MismatchCount { get; set; }
    public bool ServiceProtocolUnlocked { get; set; }
    public int LastServiceDay { get; set; } = -1;
    public bool SilverLockActive { get; set; } = true;

    public void Reset()
    {
        TeaGuests.Clear();
        MismatchCount = 0;
        ServiceProtocolUnlocked = false;
        LastServiceDay = -1;
        SilverLockActive = true;
    }
}
