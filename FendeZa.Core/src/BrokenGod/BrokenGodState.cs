/*
 * Mutable state of the cog ideology line, written by CogIdeologySystem: the current stage and
 * resolution path, the accumulated CogBias, and day or minute deadlines where -1 means unset.
 * Reset restores every field to these defaults.
 */
namespace FendeZa.Core.BrokenGod;

public sealed class BrokenGodState
{
    public CogStage Stage { get; set; }
    public CogResolvedPath ResolvedPath { get; set; }
    public int Stage1Day { get; set; } = -1;
    public bool Resolved { get; set; }
    /// <summary>齿轮偏差，达到阈值诱发意识形态提案。</summary>
    public float CogBias { get; set; }
    /// <summary>
    /// Set 60 days ahead by a security mark, or to int.MaxValue / 2 by an O5 report.
    /// </summary>
    public int ImmunityUntilDay { get; set; } = -1;
    public long BiasUntilMinute { get; set; } = -1;
    public bool ProposalPending { get; set; }
    public bool Stage1ContactHandled { get; set; }
    public bool SabotagePending { get; set; }
    public long O5InvestigationUntilMinute { get; set; } = -1;

    public void Reset()
    {
        Stage = CogStage.None;
        ResolvedPath = CogResolvedPath.None;
        Resolved = false;
        CogBias = 0;
        Stage1Day = -1;
        ImmunityUntilDay = -1;
        BiasUntilMinute = -1;
        ProposalPending = false;
        Stage1ContactHandled = false;
        SabotagePending = false;
        O5InvestigationUntilMinute = -1;
    }
}
