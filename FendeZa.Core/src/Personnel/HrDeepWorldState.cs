/*
 * Gathers the personnel-side world state into one object: the consultant and ethics advisor
 * contracts, the family housing policy, the recruitment pool, the days on which periodic events
 * last fired, and the director style tally. Reset restores all of it to a starting state in place,
 * so holders of the nested objects keep valid references.
 */
namespace FendeZa.Core.Personnel;

/// <summary>
/// 人事深度世界系统状态。
/// </summary>
public sealed class HrDeepWorldState
{
    public ExpertConsultantState Consultant { get; } = new();
    public EthicsAdvisorState EthicsAdvisor { get; } = new();
    public FamilyHousingPolicy FamilyHousingPolicy { get; set; }
    public List<RecruitmentCandidate> RecruitmentPool { get; } = new();
    public int LastRecruitmentRefreshDay { get; set; } = -1;
    public int LastManualRecruitmentRefreshDay { get; set; } = -1;

    public int LastFileLeakDay { get; set; } = -1;
    public int LastFamilyRumorDay { get; set; } = -1;
    public DirectorStyleAxis DominantDirectorStyle { get; set; }
    public int LastDirectorStyleMailDay { get; set; } = -1;
    /// <summary>
    /// Every axis is seeded with 0 so reads through the indexer find a key from the start.
    /// </summary>
    public Dictionary<DirectorStyleAxis, int> DirectorStyleScores { get; } = new()
    {
        [DirectorStyleAxis.Pragmatic] = 0,
        [DirectorStyleAxis.Ethical] = 0,
        [DirectorStyleAxis.Aggressive] = 0,
        [DirectorStyleAxis.Bureaucratic] = 0,
    };

    public void Reset()
    {
        // Reset sets the housing policy to Prohibited explicitly instead of relying on the
        // property's default.
        FamilyHousingPolicy = FamilyHousingPolicy.Prohibited;
        Consultant.Reset();
        EthicsAdvisor.Reset();
        RecruitmentPool.Clear();
        LastRecruitmentRefreshDay = -1;
        LastManualRecruitmentRefreshDay = -1;
        LastFileLeakDay = -1;
        LastFamilyRumorDay = -1;
        LastDirectorStyleMailDay = -1;
        // The scores are zeroed key by key, not cleared, so all four axes stay present after a
        // reset.
        DirectorStyleScores[DirectorStyleAxis.Pragmatic] = 0;
        DirectorStyleScores[DirectorStyleAxis.Ethical] = 0;
        DirectorStyleScores[DirectorStyleAxis.Aggressive] = 0;
        DirectorStyleScores[DirectorStyleAxis.Bureaucratic] = 0;
        DominantDirectorStyle = DirectorStyleAxis.Pragmatic;
    }
}
