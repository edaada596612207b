/*
 * Holds the fixed map colour palette and picks a border colour for each room definition.
 * GetRoomBorderColor checks tag flags in a fixed order, so a room with several tags takes the
 * colour of the first match; power sources then switch on the room id; a definition matching no
 * listed tag falls back to its own hex colour through ParseHex, and a null definition gets grey.
 */
using Microsoft.Xna.Framework;
using FendeZa.Core.Build;

namespace FendeZa.Rendering;

/// <summary>Clean abstract map palette (glass clipboard / containment ledger look).</summary>
public static class MapVisualStyle
{
    public static readonly Color FloorDark = new(14, 16, 22);
    public static readonly Color FloorLight = new(18, 21, 28);
    public static readonly Color GridLine = new(32, 38, 50, 80);
    public static readonly Color GridMajor = new(45, 52, 68, 100);

    /// <summary>
    /// Zone tints use low alpha (34 to 48) so the floor and grid show through.
    /// </summary>
    public static readonly Color ZoneAdministrative = new(66, 126, 234, 38);
    public static readonly Color ZoneSupport = new(160, 174, 192, 34);
    public static readonly Color ZoneLightContainment = new(72, 187, 120, 42);
    public static readonly Color ZoneHeavyContainment = new(155, 44, 44, 48);
    public static readonly Color ZoneEntrance = new(236, 201, 75, 36);

    /// <summary>
    /// Corridor fills are far more opaque than room fills (175 to 200 against 45 to 70), so
    /// corridors read as solid paths.
    /// </summary>
    public static readonly Color CorridorFill = new(70, 74, 82, 175);
    public static readonly Color CorridorFillComposite = new(55, 60, 72, 190);
    public static readonly Color CorridorFillPowerline = new(120, 90, 30, 200);
    public static readonly Color CorridorLine = new(160, 165, 175, 220);
    public static readonly Color CorridorUtilityLine = new(255, 204, 0, 230);
    public static readonly Color CorridorPowerlineLine = new(255, 220, 80, 240);
    public static readonly Color RoomFill = new(12, 14, 20, 45);
    public static readonly Color RoomFillPowered = new(12, 14, 20, 70);
    public static readonly Color LabelColor = new(220, 225, 235);
    public static readonly Color LabelShadow = new(0, 0, 0, 180);

    /// <summary>Room border color from catalog definition (shape-with-borders per palette).</summary>
    public static Color GetRoomBorderColor(RoomDefinition? def)
    {
        if (def == null)
            return new Color(100, 100, 100);

        // Containment level below 3 gives the brighter red (153); level 3 and above gives the
        // darker red (102).
        Color SCPContainment(int roomDefContainmentLevel) => roomDefContainmentLevel < 3 ? new Color(153, 0, 0) : new Color(102, 0, 0);
        // HasFlag is true only when all bits of the tested flag are set; order decides ties, e.g.
        // a room tagged both Containment and Research gets the containment red.
        if (def.Tags.HasFlag(RoomTags.Containment)) return SCPContainment(def.ContainmentLevel);
        if (def.Tags.HasFlag(RoomTags.Management)) return new Color(106, 168, 79);
        if (def.Tags.HasFlag(RoomTags.Research)) return new Color(74, 134, 232);
        if (def.Tags.HasFlag(RoomTags.PowerSource)) return GetPowerSourceBorderColor(def.Id);
        if (def.Tags.HasFlag(RoomTags.Production)) return new Color(0, 153, 0);
        if (def.Tags.HasFlag(RoomTags.ConstructionShed)) return new Color(102, 102, 102);
        if (def.Tags.HasFlag(RoomTags.Storage)) return new Color(56, 178, 172);
        if (def.Tags.HasFlag(RoomTags.PowerRelay)) return new Color(0, 0, 102);
        if (def.Tags.HasFlag(RoomTags.Medical)) return new Color(142, 124, 195);
        if (def.Tags.HasFlag(RoomTags.TemporaryContainment)) return new Color(26, 188, 156);
        if (def.Tags.HasFlag(RoomTags.Security)) return new Color(211, 84, 0);
        return ParseHex(def.ColorHex);
    }

    /// <summary>
    /// Power-source ids not listed here get the same orange as diesel.
    /// </summary>
    private static Color GetPowerSourceBorderColor(string roomId) => roomId switch
    {
        "room.power.diesel" => new Color(255, 153, 0),
        "room.power.hydro" => new Color(66, 153, 225),
        "room.power.geothermal" => new Color(229, 62, 62),
        "room.power.nuclear" => new Color(159, 122, 234),
        "room.power.micro" => new Color(72, 187, 120),
        _ => new Color(255, 153, 0)
    };

    public static Color ParseHex(string hex)
    {
        // TrimStart removes every leading '#'; anything not exactly six characters afterwards
        // returns grey. E.g. "#38B2AC" gives (56, 178, 172) with full alpha. Convert.ToInt32
        // throws FormatException on non-hex characters.
        hex = hex.TrimStart('#');
        if (hex.Length != 6)
            return Color.Gray;
        return new Color(
            Convert.ToInt32(hex[..2], 16),
            Convert.ToInt32(hex[2..4], 16),
            Convert.ToInt32(hex[4..6], 16));
    }
}
