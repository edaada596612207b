namespace FendeZa.Core.Simulation;

/// <summary>
/// 预算政治瀑布流 — 单步分解（规格第十节）。
/// </summary>
public readonly record struct WaterfallStep(
    string Label,
    decimal Amount,
    decimal RunningTotal,
    WaterfallStepKind Kind);
