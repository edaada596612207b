/*
 * Describes one hire offer in the recruitment pool: its type and name must be set at creation, and
 * it carries a preview rank, specialty, quality tier and hire cost. Its Id is a new GUID unless
 * one is given.
 */
namespace FendeZa.Core.Personnel;

public sealed class RecruitmentCandidate
{
    public Guid Id { get; init; } = Guid.NewGuid();
    public required PersonnelType Type { get; init; }
    public required string Name { get; init; }
    public SecurityRank PreviewSecurityRank { get; init; }
    public ResearchSpecialty PreviewSpecialty { get; init; }
    public RecruitmentQualityTier QualityTier { get; init; }
    public int HireCost { get; init; }
}
