/*
 * Holds each shortcut as the name of an XNA Keys value, parsed case-insensitively when checked. It
 * also lists the shortcuts with Chinese display labels.
 */
using Microsoft.Xna.Framework.Input;

namespace FendeZa.Settings;

/// <summary>全游戏快捷键。</summary>
public sealed class KeyBindingMap
{
    public string Pause { get; set; } = nameof(Keys.Space);
    public string RotateBuild { get; set; } = nameof(Keys.R);
    /// <summary>
    /// The named modifiers "Control", "Shift" and "Alt" match either the left or the right key; see
    /// IsModifierDown.
    /// </summary>
    public string QuickSaveModifier { get; set; } = "Control";
    public string QuickSave { get; set; } = nameof(Keys.S);
    public string MonitoringWall { get; set; } = nameof(Keys.F3);
    public string MapLayer { get; set; } = nameof(Keys.F4);
    public string IncidentTimeline { get; set; } = nameof(Keys.F5);
    public string RoomRiskPanel { get; set; } = nameof(Keys.F6);
    public string ResearchGraph { get; set; } = nameof(Keys.F7);
    public string MapBookmarks { get; set; } = nameof(Keys.F8);
    public string ModDevReload { get; set; } = nameof(Keys.F9);

    public static KeyBindingMap CreateDefault() => new();

    public bool IsPressed(KeyboardState kb, KeyboardState prev, string binding)
    {
        var key = ParseKey(binding);
        // True only on the frame the key goes down, meaning it is down now and was up in the
        // previous state. An unparseable binding never fires.
        return key.HasValue && kb.IsKeyDown(key.Value) && prev.IsKeyUp(key.Value);
    }

    public bool IsModifierDown(KeyboardState kb, string modifier)
    {
        return modifier switch
        {
            "Control" => kb.IsKeyDown(Keys.LeftControl) || kb.IsKeyDown(Keys.RightControl),
            "Shift" => kb.IsKeyDown(Keys.LeftShift) || kb.IsKeyDown(Keys.RightShift),
            "Alt" => kb.IsKeyDown(Keys.LeftAlt) || kb.IsKeyDown(Keys.RightAlt),
            _ => kb.IsKeyDown(ParseKey(modifier) ?? Keys.None)
        };
    }

    public static Keys? ParseKey(string name)
    {
        if (string.IsNullOrWhiteSpace(name)) return null;
        // Returns null for blank or unknown names, so a mistyped binding disables its action
        // rather than throwing.
        return Enum.TryParse<Keys>(name, ignoreCase: true, out var key) ? key : null;
    }

    public IReadOnlyList<(string Action, string Keys)> DescribeBindings()
        =>
        [
            ("暂停/继续", Pause),
            ("旋转建造", RotateBuild),
            ("快速存档", QuickSaveModifier + "+" + QuickSave),
            ("监控墙", MonitoringWall),
            ("地图图层", MapLayer),
            ("事件时间线", IncidentTimeline),
            ("房间风险", RoomRiskPanel),
            ("科研依赖图", ResearchGraph),
            ("地图书签", MapBookmarks),
            ("Mod 热重载", ModDevReload)
        ];
}
