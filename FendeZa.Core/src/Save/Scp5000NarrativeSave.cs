/*
 * Narrative progress: an active flag, a part index, a next part day defaulting to -1 and a choice
 * flag.
 */
namespace FendeZa.Core.Save;

public sealed class Scp5000NarrativeSave
{
    public bool Active { get; set; }
    public int PartIndex { get; set; }
    public long NextPartDay { get; set; } = -1;
    public bool ChoiceResolved { get; set; }
}
