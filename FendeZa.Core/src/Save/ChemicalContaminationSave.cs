/*
 * Plain record of one sector key with its sealed minute and a build-block end minute.
 */
namespace FendeZa.Core.Save;

public sealed class ChemicalContaminationSave
{
    public string SectorKey { get; set; } = "";
    public long SealedAtMinute { get; set; }
    public long BuildBlockedUntilMinute { get; set; }
}
