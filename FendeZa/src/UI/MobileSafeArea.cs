/*
 * Holds the device's safe-area and display-cutout insets as static state for layout code to read.
 * UpdateFromPlatform refreshes both sets. Off mobile they are zeroed; on mobile they come from the
 * platform and are rescaled when a screen size is given that differs from the display size.
 * SetInsets overrides only the safe-area set. Readers always see the values from the last update.
 */
using FendeZa.Platform;

namespace FendeZa.UI;

/// <summary>
/// 移动端安全区（刘海/系统栏）。
/// </summary>
public static class MobileSafeArea
{
    public static int Left { get; private set; }
    public static int Top { get; private set; }
    public static int Right { get; private set; }
    public static int Bottom { get; private set; }

    /// <summary>刘海/挖孔内边距。</summary>
    public static int CutoutLeft { get; private set; }
    public static int CutoutTop { get; private set; }
    public static int CutoutRight { get; private set; }
    public static int CutoutBottom { get; private set; }

    public static void UpdateFromPlatform()
        => UpdateFromPlatform(0, 0);

    /// <summary>
    /// 按显示尺寸与传入屏幕尺寸之比换算 insets；<paramref name="screenWidth"/> &lt;=0 时不换算。
    /// </summary>
    public static void UpdateFromPlatform(int screenWidth, int screenHeight)
    {
        if (!GamePlatform.IsMobile)
        {
            Left = Top = Right = Bottom = 0;
            CutoutLeft = CutoutTop = CutoutRight = CutoutBottom = 0;
            return;
        }

        var (left, top, right, bottom) = GamePlatform.GetSafeAreaInsets();
        var (cLeft, cTop, cRight, cBottom) = GamePlatform.GetDisplayCutoutInsets();
        if (screenWidth > 0 && screenHeight > 0)
        {
            var sizeOpt = GamePlatform.TryGetDisplaySize();
            if (sizeOpt is { Item1: > 0, Item2: > 0 } size)
            {
                // The display's longer side is matched to screenWidth and its shorter side to
                // screenHeight. A 2400×1080 display with a 1200×540 screen gives sx = sy = 0.5, so
                // an 80-pixel left inset becomes 40.
                int winLong = Math.Max(size.Item1, size.Item2);
                int winShort = Math.Min(size.Item1, size.Item2);
                if (winLong > 0 && winShort > 0
                    && (winLong != screenWidth || winShort != screenHeight))
                {
                    float sx = (float)screenWidth / winLong;
                    float sy = (float)screenHeight / winShort;
                    left = ScaleInset(left, sx);
                    right = ScaleInset(right, sx);
                    cLeft = ScaleInset(cLeft, sx);
                    cRight = ScaleInset(cRight, sx);
                    top = ScaleInset(top, sy);
                    bottom = ScaleInset(bottom, sy);
                    cTop = ScaleInset(cTop, sy);
                    cBottom = ScaleInset(cBottom, sy);
                }
            }
        }

        // Negative values are clamped to 0.
        Left = Math.Max(0, left);
        Top = Math.Max(0, top);
        Right = Math.Max(0, right);
        Bottom = Math.Max(0, bottom);
        CutoutLeft = Math.Max(0, cLeft);
        CutoutTop = Math.Max(0, cTop);
        CutoutRight = Math.Max(0, cRight);
        CutoutBottom = Math.Max(0, cBottom);
    }

    /// <summary>
    /// The cutout insets keep their current values.
    /// </summary>
    public static void SetInsets(int left, int top, int right, int bottom)
    {
        Left = Math.Max(0, left);
        Top = Math.Max(0, top);
        Right = Math.Max(0, right);
        Bottom = Math.Max(0, bottom);
    }

    /// <summary>顶栏按钮左缘避让刘海（约 4dp 间隙）。</summary>
    public static int ChromeLeftPadding(int minPadding = 8)
        => Math.Max(UiScale.S(minPadding), CutoutLeft + UiScale.S(4));

    /// <summary>
    /// Never below 1, even when the insets exceed the screen size.
    /// </summary>
    public static int ContentWidth(int screenWidth) => Math.Max(1, screenWidth - Left - Right);
    public static int ContentHeight(int screenHeight) => Math.Max(1, screenHeight - Top - Bottom);

    public static Microsoft.Xna.Framework.Rectangle GetContentRect(int screenWidth, int screenHeight)
        => new(Left, Top, ContentWidth(screenWidth), ContentHeight(screenHeight));

    private static int ScaleInset(int value, float scale)
    {
        // Non-positive inputs become 0, and others are rounded to the nearest pixel.
        if (value <= 0) return 0;
        return Math.Max(0, (int)Math.Round(value * scale));
    }
}
