/*
 * Maps black-start phases to display labels and defines the forward chain RelayRestore →
 * AdminRestore → LczRestore → HczRestore → Complete. GetNext returns null for Idle, Complete and
 * any unlisted value, which callers treat as having no further phase.
 */
namespace FendeZa.Core.Simulation;

/// <summary>
/// 黑启动阶段的显示名与推进顺序。
/// </summary>
public static class BlackStartPhaseHelper
{
    public static string GetDisplayName(BlackStartPhase phase) => phase switch
    {
        BlackStartPhase.Idle => "待命",
        BlackStartPhase.RelayRestore => "恢复中继/竖井",
        BlackStartPhase.AdminRestore => "恢复行政",
        BlackStartPhase.LczRestore => "恢复 LCZ",
        BlackStartPhase.HczRestore => "恢复 HCZ",
        BlackStartPhase.Complete => "完成",
        _ => phase.ToString()
    };

    /// <summary>
    /// Idle has no successor here; entering RelayRestore from Idle is done outside this helper.
    /// </summary>
    public static BlackStartPhase? GetNext(BlackStartPhase phase) => phase switch
    {
        BlackStartPhase.RelayRestore => BlackStartPhase.AdminRestore,
        BlackStartPhase.AdminRestore => BlackStartPhase.LczRestore,
        BlackStartPhase.LczRestore => BlackStartPhase.HczRestore,
        BlackStartPhase.HczRestore => BlackStartPhase.Complete,
        _ => null
    };
}
