namespace FendeZa.Core.Simulation;

/// <summary>
/// 备用母线电源来源的显示名称与切换逻辑 — 供游戏界面与终端面板复用。
/// </summary>
public static class FloorBusSourceHelper
{
    /// <summary>
    /// 获取备用母线来源的显示名称。
    /// </summary>
    public static string GetDisplayName(FloorBusSource source) => source switch
    {
        FloorBusSource.Auto       => "自动并网",
        FloorBusSource.Diesel     => "柴油站备用母线",
        FloorBusSource.Hydro      => "水电备用母线",
        FloorBusSource.Geothermal => "地热备用母线",
        _                          => "未知",
    };

    /// <summary>
    /// 获取备用母线来源的循环下一项。
    /// </summary>
    public static FloorBusSource GetNext(FloorBusSource current) => current switch
    {
        FloorBusSource.Auto       => FloorBusSource.Diesel,
        FloorBusSource.Diesel     => FloorBusSource.Hydro,
        FloorBusSource.Hydro      => FloorBusSource.Geothermal,
        FloorBusSource.Geothermal => FloorBusSource.Auto,
        _                          => FloorBusSource.Auto,
    };

    /// <summary>
    /// 获取备用母线来源对应的房间定义 ID — 自动并网返回空串。
    /// </summary>
    public static string GetRoomId(FloorBusSource source) => source switch
    {
        FloorBusSource.Diesel    => "room.power.diesel",
        FloorBusSource.Hydro     => "room.power.hydro",
        FloorBusSource.Geothermal => "room.power.geothermal",
        _                        => "",
    };
}
