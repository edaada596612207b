/*
 * Holds the day-based contract state of an ethics advisor, with -1 meaning no day set; Reset
 * returns every field to that state.
 */
namespace FendeZa.Core.Personnel;

public sealed class EthicsAdvisorState
{
    public bool Active { get; set; }
    public int SignedDay { get; set; } = -1;
    public int ExpiresDay { get; set; } = -1;
    public int CooldownUntilDay { get; set; } = -1;

    public void Reset()
    {
        Active = false;
        SignedDay = -1;
        ExpiresDay = -1;
        CooldownUntilDay = -1;
    }
}
