/*
 * Identifies independent power sources in two ways. A room definition counts when it carries the
 * IndependentPowerSource tag, while a placed structure counts only when its definition id equals
 * the micro reactor id.
 */
using FendeZa.Core.Build;

namespace FendeZa.Core.Simulation;

/// <summary>
/// 技术手册 §13.1·7：独立微型反应堆——自带电源供给能力。
/// </summary>
public static class MicroReactorSystem
{
    public const string MicroReactorRoomId = "room.power.micro";

    /// <summary>
    /// 判定房间定义是否为「独立电源源」。
    /// </summary>
    public static bool IsMicroReactor(RoomDefinition? def)
    {
        // A null definition never counts as a source.
        if (def == null) return false;
        return def.Tags.HasFlag(RoomTags.IndependentPowerSource);
    }

    public static bool IsMicroReactor(PlacedStructure structure)
    {
        // Compares the id only, without looking at the room definition or its tags.
        return structure.DefinitionId == MicroReactorRoomId;
    }

    /// <summary>
    /// 判定某设施是否具有「独立电源」能力。
    /// </summary>
    public static bool IsIndependentSource(RoomDefinition? def) => IsMicroReactor(def);
}
