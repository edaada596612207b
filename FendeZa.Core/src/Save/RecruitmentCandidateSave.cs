/*
 * One hiring candidate: Guid, type and name, a preview rank of L1 and specialty of General by
 * default, a quality tier starting as C, and an int hire cost.
 */
namespace FendeZa.Core.Save;

public sealed class RecruitmentCandidateSave
{
    public System.Guid Id { get; set; }
    public string Type { get; set; } = "";
    public string Name { get; set; } = "";
    public string PreviewSecurityRank { get; set; } = "L1";
    public string PreviewSpecialty { get; set; } = "General";
    public string QualityTier { get; set; } = "C";
    public int HireCost { get; set; }
}
