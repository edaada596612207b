/*
 * Turns a construction progress ratio into a count of cells to fill on a doubled subgrid, plus a
 * rounded percentage label.
 */
namespace FendeZa.Core.Simulation;

/// <summary>施工状态在站点网格上的视觉辅助计算。</summary>
public static class ConstructionVisualHelper
{
    public static (int SubCols, int SubRows) GetSubgridSize(int width, int height) => (width * 2, height * 2);

    /// <summary>已完成部分对应的 2×2 子格数量（0~总数）。</summary>
    public static int GetFilledSubcellCount(float ratio, int subCols, int subRows)
    {
        var total = subCols * subRows;
        // Floors the value, so 0.99 on a 2×2 structure (16 subcells) fills 15.
        return Math.Clamp((int)Math.Floor(ratio * total), 0, total);
    }

    public static string FormatProgressPercent(float ratio) =>
        $"{(int)Math.Round(Math.Clamp(ratio, 0f, 1f) * 100f)}%";
}
