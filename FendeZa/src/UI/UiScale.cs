/*
 * Keeps one global UI scale factor, Effective, taken from screen size against a 1920x1080
 * reference and multiplied by a user percentage. S and F read the stored factor, which stays 1
 * until Update runs.
 */
using System;

using FendeZaPlatform = FendeZa.Platform.GamePlatform;



namespace FendeZa.UI;



public static class UiScale

{

    public const int RefWidth = 1920;

    public const int RefHeight = 1080;

    public static float Effective { get; private set; } = 1f;



    /// <summary>
    /// Caps the automatic factor by height band: a 3840x2160 desktop gives 2, capped to 1.85.
    /// </summary>
    private static float CapAutoScale(float auto, int screenHeight) => screenHeight switch

    {

        <= 800 => FendeZaPlatform.IsMobile ? Math.Min(auto, 1.2f) : Math.Min(auto, 1.333f),

        <= RefHeight => Math.Min(auto, FendeZaPlatform.IsMobile ? 1.25f : 1.333f),

        <= 1440 => Math.Min(auto, 1.5f),

        <= 1600 => Math.Min(auto, 1.667f),

        <= 2160 => Math.Min(auto, 1.85f),

        _ => Math.Min(auto, 2f),

    };



    public static void Update(int screenWidth, int screenHeight, int uiScalePercent)

    {

        // Percent is clamped to 50..200, so 250 acts as 2.0.
        var userMul = Math.Clamp(uiScalePercent, 50, 200) / 100f;



        float auto;

        if (FendeZaPlatform.IsMobile)

        {

            MobileSafeArea.UpdateFromPlatform(screenWidth, screenHeight);

            int safeW = MobileSafeArea.ContentWidth(screenWidth);

            // Mobile height loses 104 pixels but never goes below 600, and the factor is then
            // forced into 1.15..2.
            int safeH = Math.Max(MobileSafeArea.ContentHeight(screenHeight) - 104, 600);

            var wScale = safeW / (float)RefWidth;

            var hScale = safeH / (float)RefHeight;

            auto = Math.Min(hScale, wScale);

            auto = Math.Clamp(auto, 1.15f, 2f);

        }

        else

        {

            var wScale = screenWidth / (float)RefWidth;

            var hScale = screenHeight / (float)RefHeight;

            auto = Math.Min(wScale, hScale);

            auto = CapAutoScale(auto, screenHeight);

        }



        Effective = auto * userMul;

    }



    /// <summary>
    /// Rounds, never below 1: S(2) at 1.333 gives 3, and S(0) gives 1.
    /// </summary>
    public static int S(int value) => Math.Max(1, (int)Math.Round(value * Effective));



    public static float F(float value) => value * Effective;

}
