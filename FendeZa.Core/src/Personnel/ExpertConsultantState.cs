/*
 * Holds an expert consultant's contract and offer state in game days, with -1 meaning no day set;
 * Reset clears the pending offer and every day back to -1.
 */
namespace FendeZa.Core.Personnel;

public sealed class ExpertConsultantState
{
    public bool Active { get; set; }
    public bool OfferPending { get; set; }
    public int SignedDay { get; set; } = -1;
    public int ExpiresDay { get; set; } = -1;
    public int CooldownUntilDay { get; set; } = -1;
    public int LastOfferDay { get; set; } = -1;

    public void Reset()
    {
        Active = false;
        OfferPending = false;
        SignedDay = -1;
        ExpiresDay = -1;
        CooldownUntilDay = -1;
        LastOfferDay = -1;
    }
}
