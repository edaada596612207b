/*
 * Builds a small set of white-on-transparent marker textures once, so callers can tint them with
 * any draw colour. Initialize must run with a graphics device before any property is read, since
 * until then each holds null despite its non-null type. Each Bake method fills a row-major Color
 * array pixel by pixel with a shape test and passes it to CreateTexture; a second Initialize call
 * creates new textures and replaces the references.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FendeZa.Rendering;

/// <summary>Pre-baked marker textures replacing CPU-heavy primitive sprite data generation.</summary>
public sealed class MarkerTextureCache
{
    public Texture2D Circle12 { get; private set; } = null!;
    public Texture2D Circle16 { get; private set; } = null!;
    public Texture2D Circle20 { get; private set; } = null!;
    public Texture2D Ring24 { get; private set; } = null!;
    public Texture2D Diamond14 { get; private set; } = null!;
    public Texture2D Diamond18 { get; private set; } = null!;
    public Texture2D Square12 { get; private set; } = null!;

    public void Initialize(GraphicsDevice device)
    {
        Circle12 = BakeCircle(device, 12);
        Circle16 = BakeCircle(device, 16);
        Circle20 = BakeCircle(device, 20);
        Ring24 = BakeRing(device, 24);
        Diamond14 = BakeDiamond(device, 14);
        Diamond18 = BakeDiamond(device, 18);
        Square12 = BakeRoundedSquare(device, 12, radius: 2);
    }

    private static Texture2D BakeCircle(GraphicsDevice device, int diameter)
    {
        var data = new Color[diameter * diameter];
        float radius = diameter / 2f;
        // The centre sits at radius − 0.5 so it lies between pixels for even sizes; for diameter
        // 12 it is 5.5, making columns 0 and 11 mirror images, and a pixel is kept when its
        // distance is at most 6.
        float cx = radius - 0.5f;
        float cy = radius - 0.5f;
        for (int y = 0; y < diameter; y++)
        for (int x = 0; x < diameter; x++)
        {
            float dist = MathF.Sqrt((x - cx) * (x - cx) + (y - cy) * (y - cy));
            data[y * diameter + x] = dist <= radius ? Color.White : Color.Transparent;
        }

        return CreateTexture(device, diameter, diameter, data);
    }

    private static Texture2D BakeRing(GraphicsDevice device, int diameter)
    {
        var data = new Color[diameter * diameter];
        float radius = diameter / 2f;
        float cx = radius - 0.5f;
        float cy = radius - 0.5f;
        for (int y = 0; y < diameter; y++)
        for (int x = 0; x < diameter; x++)
        {
            float dist = MathF.Sqrt((x - cx) * (x - cx) + (y - cy) * (y - cy));
            // Keeps a band 1.5 pixels wide: for diameter 24 a pixel is white when its distance is
            // above 10.5 and at most 12.
            data[y * diameter + x] = dist > radius - 1.5f && dist <= radius ? Color.White : Color.Transparent;
        }

        return CreateTexture(device, diameter, diameter, data);
    }

    private static Texture2D BakeDiamond(GraphicsDevice device, int diameter)
    {
        var data = new Color[diameter * diameter];
        float cx = diameter / 2f;
        float cy = diameter / 2f;
        float radius = diameter / 2f;
        for (int y = 0; y < diameter; y++)
        for (int x = 0; x < diameter; x++)
        {
            // Uses Manhattan distance, which gives a diamond; adding 0.5 moves the centre to 6.5
            // for diameter 14, and a pixel is kept when |dx| + |dy| ≤ 7.
            float dist = MathF.Abs(x - cx + 0.5f) + MathF.Abs(y - cy + 0.5f);
            data[y * diameter + x] = dist <= radius ? Color.White : Color.Transparent;
        }

        return CreateTexture(device, diameter, diameter, data);
    }

    private static Texture2D BakeRoundedSquare(GraphicsDevice device, int size, int radius)
    {
        var data = new Color[size * size];
        for (int y = 0; y < size; y++)
        for (int x = 0; x < size; x++)
        {
            // Clamping to [radius, size − radius − 1], which is [2, 9] for size 12, finds the
            // nearest inner corner point; Math.Max stops the maximum dropping below the minimum,
            // which would make Math.Clamp throw for tiny sizes.
            int cornerX = Math.Clamp(x, radius, Math.Max(radius, size - radius - 1));
            int cornerY = Math.Clamp(y, radius, Math.Max(radius, size - radius - 1));
            // A pixel is kept if it lies in the central cross or within radius of its corner
            // point; e.g. (1,1) is 1.41 from (2,2) and kept, while (0,0) is 2.83 away and
            // transparent.
            bool inside = x >= radius && x < size - radius || y >= radius && y < size - radius ||
                          DistanceToCorner(x, y, cornerX, cornerY) <= radius;
            data[y * size + x] = inside ? Color.White : Color.Transparent;
        }

        return CreateTexture(device, size, size, data);
    }

    private static float DistanceToCorner(int x, int y, int cx, int cy) =>
        MathF.Sqrt((x - cx) * (x - cx) + (y - cy) * (y - cy));

    private static Texture2D CreateTexture(GraphicsDevice device, int w, int h, Color[] data)
    {
        var tex = new Texture2D(device, w, h);
        // SetData needs exactly w × h elements, which each Bake method supplies by sizing its
        // array that way.
        tex.SetData(data);
        return tex;
    }
}
