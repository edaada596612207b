/*
 * Converts SCP-055 memory clearness, the SCP-2521 text ban, the memetic breach stage and the
 * firewall tier into numbers and flags that the presentation layer reads for fading, redaction,
 * overlays, flicker and label scrambling. Each method only reads world state and leaves the
 * question of whether an effect applies to the matching system, so the order of calls does not
 * matter. The display-name and body-text filters pass text through the matching SCP system's
 * filter.
 */
using FendeZa.Core.Containment;

namespace FendeZa.Core.Simulation;

/// <summary>信息危害分级的 UI 表现（模拟层可读数值，表现层用于渐隐/脱敏）。</summary>
public static class CognitiveHazardUiSystem
{
    /// <summary>055 界面透明度（仅收容后生效）。</summary>
    public static float Get055UiOpacity(GameWorld world)
    {
        if (!Scp055MemorySystem.Is055Contained(world)) return 1f;
        // Clearness 0 is nearly transparent and 1 is half-faded; 2 and above are fully opaque.
        return world.Scp055Memory.Clearness switch
        {
            0 => 0.15f,
            1 => 0.45f,
            _ => 1f
        };
    }

    /// <summary>SCP-2521 正文脱敏强度 0–1。</summary>
    public static float Get2521RedactionStrength(GameWorld world)
    {
        if (!Scp2521TextBanSystem.ShouldFilterUi(world)) return 0f;
        var strength = 0.55f;
        if (world.MemeticBreach.IsActive)
        {
            // Each breach stage past the first adds 0.12: stage 4 gives 0.55+0.36=0.91, while
            // stage 5 reaches 1.03 and is clamped to 1.
            strength += (world.MemeticBreach.Stage - 1) * 0.12f;
        }

        return Math.Clamp(strength, 0f, 1f);
    }

    /// <summary>认知遮罩强度 0–1。</summary>
    public static float GetOverlayIntensity(GameWorld world)
    {
        var overlay = 0f;
        // The forced cognitive overlay takes precedence; otherwise an active breach gives only a
        // faint overlay at stages 1 and 2, and none at stage 3 and up.
        if (MemeticBreachEscalationSystem.ShouldShowCognitiveOverlay(world))
        {
            overlay = world.MemeticBreach.Stage switch
            {
                >= 4 => 0.95f,
                3 => 0.72f,
                _ => 0.55f
            };
        }
        else if (world.MemeticBreach.IsActive)
        {
            overlay = world.MemeticBreach.Stage switch
            {
                1 => 0.1f,
                2 => 0.22f,
                _ => 0f
            };
        }

        // Low 055 clearness sets a floor on the overlay rather than adding to it.
        if (Scp055MemorySystem.Is055Contained(world) && world.Scp055Memory.Clearness <= 1)
        {
            overlay = Math.Max(overlay, world.Scp055Memory.Clearness == 0 ? 0.35f : 0.18f);
        }

        if (MemeticFirewallSystem.GetTier(world) >= 2)
        {
            // Firewall tier 2 or higher cuts 30% after all sources are combined, so 0.95 becomes
            // 0.665.
            overlay *= 0.7f;
        }

        return Math.Clamp(overlay, 0f, 1f);
    }

    public static bool ShouldScrambleHudLabels(GameWorld world)
    {
        return MemeticBreachEscalationSystem.ShouldForceExpungeUi(world);
    }

    public static bool ShouldHide055Details(GameWorld world)
    {
        return Scp055MemorySystem.Is055Contained(world) && world.Scp055Memory.Clearness < 2;
    }

    /// <summary>055 列表闪烁（由 UI 轮询调用）。</summary>
    public static bool Should055ListFlicker(GameWorld world, float phaseSeconds)
    {
        if (!Scp055MemorySystem.Is055Contained(world) || world.Scp055Memory.Clearness > 0) return false;
        // Flickers during the last 1.5 s of each 8 s cycle.
        return phaseSeconds % 8f >= 6.5f;
    }

    /// <summary>第 4 阶段闪烁。</summary>
    public static bool ShouldStage4Flash(GameWorld world, float phaseSeconds)
    {
        if (!world.MemeticBreach.IsActive || world.MemeticBreach.Stage < 4) return false;
        // True during the first 0.2 s of each 2.4 s period.
        return phaseSeconds % 2.4f < 0.2f;
    }

    public static string FilterDisplayName(GameWorld world, string scpId, string name)
    {
        // Checks run in order and the first match wins, so scp-2521 always uses its own filter and
        // never reaches the scramble branch.
        if (scpId == "scp-2521")
        {
            return Scp2521TextBanSystem.FilterScpName(world, scpId, name);
        }

        if (scpId == "scp-055" && Scp055MemorySystem.Is055Contained(world))
        {
            return InfohazardTextFilter.Filter055Name(name, world.Scp055Memory.Clearness);
        }

        if (scpId == "scp-4000" && Scp4000NamingSystem.ShouldFilterUi(world))
        {
            return Scp4000NamingSystem.GetDisplayEpithet(world);
        }

        // Reached for scp-055 only when it is not contained, and for scp-012.
        if (ShouldScrambleHudLabels(world) && scpId is "scp-2521" or "scp-055" or "scp-012")
        {
            return "●●●";
        }

        return name;
    }

    public static string FilterBodyText(GameWorld world, string text)
    {
        // The 2521 filter runs first, and the 4000 filter sees its output.
        var filtered = Scp2521TextBanSystem.FilterDisplayText(world, text);
        return Scp4000NamingSystem.FilterDisplayText(world, filtered);
    }
}
