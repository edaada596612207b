/*
 * Shows a toggleable panel of five fixed CASSIE manual commands at the top right of the screen.
 * Update and Draw lay out the buttons from GetCommands using the same panel rectangle, offsets and
 * spacing, so a click lands on the button drawn at that spot. Changing one layout without the
 * other shifts the hit areas. A click runs the command through CassieManualCommandSystem and
 * closes the pad.
 */
using FontStashSharp;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FendeZa.Core.Cassie;
using FendeZa.Core.Simulation;

namespace FendeZa.UI;

public sealed class CassieQuickPadOverlay
{
    private bool _isOpen;

    public bool IsOpen => _isOpen;

    public void Open() => _isOpen = true;
    public void Close() => _isOpen = false;
    public void Toggle() => _isOpen = !_isOpen;

    /// <summary>
    /// Returns true only when a button click was handled; clicks anywhere else, including outside
    /// the panel, leave the pad open and return false.
    /// </summary>
    public bool Update(UiHitTest hit, int screenWidth, int screenHeight, GameWorld world)
    {
        if (!_isOpen) return false;
        var panel = GetPanelRect(screenWidth, screenHeight);
        int buttonH = UiScale.S(40);
        int gap = UiScale.S(8);
        int y = panel.Y + UiScale.S(48);
        foreach (var (action, _) in GetCommands())
        {
            var rect = new Rectangle(panel.X + UiScale.S(16), y, panel.Width - UiScale.S(32), buttonH);
            if (hit.Click(rect))
            {
                // The result and message are discarded, and the pad closes whether or not the
                // command ran.
                CassieManualCommandSystem.TryExecute(world, action, out _);
                _isOpen = false;
                return true;
            }
            y += buttonH + gap;
        }
        return false;
    }

    public void Draw(SpriteBatch sb, FontSet fonts, int screenWidth, int screenHeight, UiRenderer ui, UiHitTest hit)
    {
        if (!_isOpen) return;
        // A translucent full-screen backdrop is drawn first, under the panel.
        ui.Fill(sb, new Rectangle(0, 0, screenWidth, screenHeight), new Color(0, 0, 0, 120));
        var panel = GetPanelRect(screenWidth, screenHeight);
        ui.DrawPanel(sb, panel);
        var title = fonts.Primary ?? fonts.Small;
        title?.DrawText(sb, "C.A.S.S.I.E 快捷指令", new Vector2(panel.X + UiScale.S(16), panel.Y + UiScale.S(12)), UiTheme.AccentBlue);
        int buttonH = UiScale.S(40);
        int gap = UiScale.S(8);
        int y = panel.Y + UiScale.S(48);
        foreach (var (_, label) in GetCommands())
        {
            var rect = new Rectangle(panel.X + UiScale.S(16), y, panel.Width - UiScale.S(32), buttonH);
            ui.DrawButton(sb, fonts, rect, label, hit.Hover(rect), false);
            y += buttonH + gap;
        }
    }

    private static Rectangle GetPanelRect(int screenWidth, int screenHeight)
    {
        int w = UiScale.S(300);
        int h = UiScale.S(320);
        // At unscaled values the five 40-pixel buttons with 8-pixel gaps start 48 below the top
        // and end at 280, inside the 320 height.
        return new Rectangle(screenWidth - w - UiScale.S(16), UiScale.S(80), w, h);
    }

    /// <summary>
    /// Action is the command key given to TryExecute; Label is the button text.
    /// </summary>
    private static IReadOnlyList<(string Action, string Label)> GetCommands()
    {
        return
        [
            ("lockdown", "全站封锁"),
            ("unlock", "解除封锁"),
            ("isolate", "区域隔离"),
            ("release_iso", "解除隔离"),
            ("dispatch_security", "紧急疏散广播")
        ];
    }
}
