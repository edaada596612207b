/*
 * Turns a connector's evacuation grade into a fixed bias on routing distance, used while facility
 * evacuation or the warhead protocol is active.
 */
using FendeZa.Core.Build;

namespace FendeZa.Core.Simulation;

/// <summary>疏散寻路的竖井偏好（蓝图 EvacGrade）。</summary>
public static class VerticalEvacuationPolicy
{
    public static bool IsEvacuationRoutingActive(GameWorld world) =>
        world.FacilityProtocol.EvacuationActive || world.WarheadProtocol.Active;

    /// <summary>主 / 辅疏散等级以固定启发式距离偏置表达优先级。</summary>
    public static int GetConnectorDistBias(PlacedStructure connector)
    {
        // Primary looks 4 closer and Secondary 2 farther than an ungraded connector.
        return connector.EvacGrade switch
        {
            EvacuationGrade.Primary => -4,
            EvacuationGrade.Secondary => 2,
            _ => 0
        };
    }

    public static void ApplyDefaultEvacGrade(PlacedStructure structure)
    {
        // An explicit grade is kept; only None is replaced by the definition's default.
        if (structure.EvacGrade != EvacuationGrade.None)
            return;
        structure.EvacGrade = TopologyHelper.GetDefaultEvacGrade(structure.DefinitionId);
    }
}
