/*
 * Waterfall step kinds, explicitly numbered from Opening 0 to Net 3.
 */
using FendeZa.Core.Research;
using FendeZa.Core.SerpentsHand;

namespace FendeZa.Core.Simulation;

public enum WaterfallStepKind
{
    Opening = 0,
    Income = 1,
    Expense = 2,
    Net = 3
}
