/*
 * Draws small white-on-transparent 32×32 room icons in code and caches each texture so it is baked
 * only once. GetForRoom gives power-source rooms a per-id icon cached by room id. It maps other
 * rooms' flags to one primary tag whose icon is shared, and gives null definitions or rooms with
 * no recognised tag one default square. Each bake fills a row-major colour array with the Draw
 * helpers and uploads it to a new texture on the stored device.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FendeZa.Core.Build;

namespace FendeZa.Rendering;

/// <summary>内置房间图标（按 RoomTags 缓存 32×32 纹理）。</summary>
public sealed class BuiltInRoomIcons
{
    private readonly GraphicsDevice _device;
    private Texture2D? _default;
    /// <summary>
    /// Every caller gets the same cached instance for a tag or room id, so disposing one would
    /// break it for all its other users.
    /// </summary>
    private readonly Dictionary<RoomTags, Texture2D> _byTag = new();
    private readonly Dictionary<string, Texture2D> _byRoomId = new();

    public BuiltInRoomIcons(GraphicsDevice device) => _device = device;

    public Texture2D GetForRoom(RoomDefinition? def)
    {
        if (def == null)
            return _default ??= BakeGeneric();

        // Checked first so that a power room baked earlier returns its texture without the flags
        // being tested again.
        if (_byRoomId.TryGetValue(def.Id, out var byId))
            return byId;

        // Each power room id gets its own texture, including ids that share the generic shape from
        // BakePowerIcon's default case.
        if (def.Tags.HasFlag(RoomTags.PowerSource))
        {
            var texture = BakePowerIcon(def.Id);
            _byRoomId[def.Id] = texture;
            return texture;
        }

        var tag = GetPrimaryTag(def.Tags);
        if (tag == 0)
            return _default ??= BakeGeneric();

        if (_byTag.TryGetValue(tag, out var tex))
            return tex;

        var built = BakeIcon(tag);
        _byTag[tag] = built;
        return built;
    }

    /// <summary>
    /// When several flags are set, the first match in this order wins. For example, Medical|Research
    /// resolves to Medical.
    /// </summary>
    private static RoomTags GetPrimaryTag(RoomTags tags)
    {
        if (tags.HasFlag(RoomTags.Medical)) return RoomTags.Medical;
        if (tags.HasFlag(RoomTags.Research)) return RoomTags.Research;
        if (tags.HasFlag(RoomTags.Production)) return RoomTags.Production;
        if (tags.HasFlag(RoomTags.Food)) return RoomTags.Food;
        if (tags.HasFlag(RoomTags.Management)) return RoomTags.Management;
        if (tags.HasFlag(RoomTags.Containment)) return RoomTags.Containment;
        if (tags.HasFlag(RoomTags.PowerRelay)) return RoomTags.PowerRelay;
        // ConstructionShed, Storage and Gate have no case in BakeIcon, so they get the default
        // square, each cached under its own tag.
        if (tags.HasFlag(RoomTags.ConstructionShed)) return RoomTags.ConstructionShed;
        if (tags.HasFlag(RoomTags.Storage)) return RoomTags.Storage;
        if (tags.HasFlag(RoomTags.Gate)) return RoomTags.Gate;
        return RoomTags.None;
    }

    private Texture2D BakePowerIcon(string roomId)
    {
        // Indexed y * 32 + x, row by row, which is the layout SetData uploads into a 32-wide
        // texture.
        var data = new Color[32 * 32];
        Clear(data);
        switch (roomId)
        {
            case "room.power.hydro":
                DrawRect(data, 8, 12, 16, 12, Color.White);
                DrawRect(data, 12, 8, 8, 4, Color.White);
                break;
            case "room.power.geothermal":
                DrawCircle(data, 16, 20, 6, Color.White);
                DrawRect(data, 14, 6, 4, 10, Color.White);
                break;
            case "room.power.nuclear":
                DrawCircle(data, 16, 16, 10, Color.White);
                // Drawing with Transparent after the circle punches a 4×4 hole at pixels 14–17.
                // The 16×2 bar drawn next refills rows 15–16, so the hole remains only in rows 14
                // and 17 of that span.
                DrawRect(data, 14, 14, 4, 4, Color.Transparent);
                DrawRect(data, 8, 15, 16, 2, Color.White);
                break;
            case "room.power.micro":
                DrawCircle(data, 16, 16, 5, Color.White);
                DrawRect(data, 15, 8, 2, 6, Color.White);
                break;
            default:
                DrawRect(data, 10, 8, 12, 16, Color.White);
                DrawRect(data, 14, 4, 4, 8, Color.White);
                break;
        }

        var tex = new Texture2D(_device, 32, 32);
        tex.SetData(data);
        return tex;
    }

    private static void Clear(Color[] data)
    {
        for (var i = 0; i < 32; i++)
        for (var j = 0; j < 32; j++)
            data[i * 32 + j] = Color.Transparent;
    }

    /// <summary>
    /// The None tag falls through to BakeIcon's default case, a 12×12 square covering pixels 10–21
    /// on both axes.
    /// </summary>
    private Texture2D BakeGeneric() => BakeIcon(RoomTags.None);

    private Texture2D BakeIcon(RoomTags tag)
    {
        var data = new Color[32 * 32];
        for (var i = 0; i < 32; i++)
        for (var j = 0; j < 32; j++)
            data[i * 32 + j] = Color.Transparent;

        switch (tag)
        {
            case RoomTags.Medical:
                DrawDiamond(data, 16, 16, 12, Color.White);
                break;
            case RoomTags.PowerSource:
                DrawRect(data, 10, 8, 12, 16, Color.White);
                DrawRect(data, 14, 4, 4, 8, Color.White);
                break;
            case RoomTags.Research:
                DrawCircle(data, 16, 16, 10, Color.White);
                DrawRect(data, 15, 10, 2, 12, Color.White);
                break;
            case RoomTags.Production:
                DrawRect(data, 14, 10, 4, 12, Color.White);
                DrawRect(data, 10, 14, 12, 4, Color.White);
                break;
            case RoomTags.Food:
                DrawRect(data, 8, 10, 16, 14, Color.White);
                DrawRect(data, 12, 6, 8, 4, Color.White);
                break;
            case RoomTags.Management:
                DrawCircle(data, 16, 18, 8, Color.White);
                DrawRect(data, 14, 6, 4, 6, Color.White);
                break;
            case RoomTags.Containment:
                DrawRect(data, 8, 14, 16, 10, Color.White);
                DrawTriangleRoof(data);
                break;
            case RoomTags.PowerRelay:
                DrawCircle(data, 16, 16, 11, Color.White);
                DrawRect(data, 8, 15, 16, 2, Color.White);
                break;
            default:
                DrawRect(data, 10, 10, 12, 12, Color.White);
                break;
        }

        var tex = new Texture2D(_device, 32, 32);
        tex.SetData(data);
        return tex;
    }

    private static void DrawRect(Color[] data, int x, int y, int w, int h, Color c)
    {
        // Clips on both sides: the loops stop at column or row 32 and negative coordinates are
        // skipped, so a rectangle partly off the 32×32 grid draws only its visible part.
        for (var yy = y; yy < y + h && yy < 32; yy++)
        for (var xx = x; xx < x + w && xx < 32; xx++)
            if (xx >= 0 && yy >= 0) data[yy * 32 + xx] = c;
    }

    private static void DrawCircle(Color[] data, int cx, int cy, int r, Color c)
    {
        for (var y = 0; y < 32; y++)
        for (var x = 0; x < 32; x++)
        {
            var dx = x - cx;
            var dy = y - cy;
            // Compares squared distances to avoid a square root. For r = 10 centred on 16, the
            // disc spans pixels 6–26 on each axis.
            if (dx * dx + dy * dy <= r * r)
                data[y * 32 + x] = c;
        }
    }

    private static void DrawDiamond(Color[] data, int cx, int cy, int r, Color c)
    {
        for (var y = 0; y < 32; y++)
        for (var x = 0; x < 32; x++)
        {
            // Manhattan distance gives a diamond. Medical's r = 12 around (16,16) reaches from
            // pixel 4 to pixel 28 on each axis.
            if (Math.Abs(x - cx) + Math.Abs(y - cy) <= r)
                data[y * 32 + x] = c;
        }
    }

    private static void DrawTriangleRoof(Color[] data)
    {
        for (var row = 0; row < 6; row++)
        {
            // Row 0 is 6 pixels wide at y = 8, and each later row is two pixels wider and one
            // pixel higher. The last row is 16 wide at y = 3, spanning x 8–23, and x0 = 16 − width
            // / 2 keeps every row centred on the same column pair.
            var width = 6 + row * 2;
            var x0 = 16 - width / 2;
            DrawRect(data, x0, 8 - row, width, 1, Color.White);
        }
    }
}
