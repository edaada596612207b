/*
 * Turns an ethics case plus an optional hearing statement or resolution into a one-line precedent
 * hint, or null when nothing applies. Two fixed lookup tables are keyed by case type paired with a
 * statement or a resolution. A fixed per-type fallback line is used when neither table matches.
 * StatementMatchesPrecedent reads the same hearing table, so any pair that yields a statement hint
 * also counts as a match there.
 */
namespace FendeZa.Core.Simulation;

/// <summary>
/// Precedent hints for hearing statements and resolutions.
/// </summary>
public static class EthicsPrecedentCatalog
{
    private sealed record Precedent(string Site, string Summary);

    /// <summary>
    /// Keyed by case type and statement, and found only by exact pair. The statement half is
    /// nullable so that a null entry can act as a type-wide default.
    /// </summary>
    private static readonly Dictionary<(EthicsCaseType Type, EthicsHearingStatement? Stmt), Precedent> HearingPrecedents = new()
    {
        [(EthicsCaseType.BreachAccountability, EthicsHearingStatement.FullCooperation)] =
            new Precedent("Site-19", "2019 突破问责案中全面配合获审计加分"),
        [(EthicsCaseType.BreachAccountability, EthicsHearingStatement.NecessityDefense)] =
            new Precedent("Area-12", "必要性抗辩成功避免额外训诫"),
        [(EthicsCaseType.DClassCapHearing, EthicsHearingStatement.ProceduralDefense)] =
            new Precedent("Site-17", "援引 D 级编制规程维持现有上限"),
        [(EthicsCaseType.BlackMarketProcurement, EthicsHearingStatement.FullCooperation)] =
            new Precedent("Site-██", "主动披露采购渠道减轻处分"),
        [(EthicsCaseType.FriendlyFireIncident, EthicsHearingStatement.ProceduralDefense)] =
            new Precedent("Site-64", "MTF 火力规程援引案"),
        [(EthicsCaseType.ResearchApproval, EthicsHearingStatement.NecessityDefense)] =
            new Precedent("Site-81", "高危研究必要性抗辩先例"),
        [(EthicsCaseType.ResearchVeto, EthicsHearingStatement.FullCooperation)] =
            new Precedent("Site-19", "配合研究暂停审查避免 O5 介入"),
    };

    /// <summary>
    /// Found only by exact (case type, resolution) pair; each case type here has one listed
    /// resolution.
    /// </summary>
    private static readonly Dictionary<(EthicsCaseType Type, EthicsResolution Resolution), Precedent> ResolutionPrecedents = new()
    {
        [(EthicsCaseType.AnonymousTip, EthicsResolution.CooperateInvestigation)] =
            new Precedent("Site-42", "匿名线深入调查先例"),
        [(EthicsCaseType.ResearchVeto, EthicsResolution.DenyResearch)] =
            new Precedent("Area-12", "Keter 级研究伦理否决案"),
        [(EthicsCaseType.DClassCapHearing, EthicsResolution.MinimizeFootprint)] =
            new Precedent("Site-17", "维持 D 级编制冻结补充先例"),
        [(EthicsCaseType.CommitteeSchism, EthicsResolution.SideHumanitarian)] =
            new Precedent("Site-██", "人道派委员获多数支持案"),
    };

    /// <summary>
    /// Checks in this order: exact statement pair, then exact resolution pair, then the type's
    /// null-statement entry, then the hard-coded per-type line. For example, BreachAccountability
    /// with ProceduralDefense and no resolution misses both tables and returns the Site-19 fallback
    /// line.
    /// </summary>
    public static string? GetPrecedentHint(EthicsCase ethicsCase, EthicsHearingStatement? statement, EthicsResolution? resolution)
    {
        if (statement.HasValue &&
            HearingPrecedents.TryGetValue((ethicsCase.Type, statement), out var statementHit))
        {
            return Format(statementHit);
        }

        if (resolution.HasValue &&
            ResolutionPrecedents.TryGetValue((ethicsCase.Type, resolution.Value), out var resolutionHit))
        {
            return Format(resolutionHit);
        }

        if (statement.HasValue &&
            HearingPrecedents.TryGetValue((ethicsCase.Type, null), out var typeDefault))
        {
            return Format(typeDefault);
        }

        // Case types not listed here return null, so callers must handle a missing hint.
        return ethicsCase.Type switch
        {
            EthicsCaseType.BreachAccountability => "判例参考：Site-19 突破问责标准程序",
            EthicsCaseType.AnonymousTip => "判例参考：Site-42 内部举报处理规程",
            EthicsCaseType.ResearchVeto => "判例参考：Area-12 进行中研究否决案",
            EthicsCaseType.CommitteeSchism => "判例参考：O5 议会伦理委员分歧备案",
            _ => null,
        };
    }

    /// <summary>
    /// Matches exact pairs only, with none of the fallbacks GetPrecedentHint uses.
    /// </summary>
    public static bool StatementMatchesPrecedent(EthicsCase ethicsCase, EthicsHearingStatement statement) =>
        HearingPrecedents.ContainsKey((ethicsCase.Type, statement));

    /// <summary>
    /// Every table hit is rendered as the shared prefix, then site, dash and summary.
    /// </summary>
    private static string Format(Precedent p) => $"判例参考：{p.Site} — {p.Summary}";
}
