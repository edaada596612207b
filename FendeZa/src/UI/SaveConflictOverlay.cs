/*
 * Shows a modal overlay that lets the player settle a conflict between the local and cloud saves.
 * Open stores the conflict and builds a field-by-field diff report from the two save paths. While
 * the overlay is open, Update runs each frame and turns a click on one of three buttons into
 * PendingChoice. Draw dims the screen and renders the panel, up to ten differences and the same
 * three buttons. The caller reads PendingChoice after Update and calls Close once it has acted on
 * it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FendeZa.Core.Platform;
using FendeZa.Core.Save;

namespace FendeZa.UI;

public sealed class SaveConflictOverlay
{
    private CloudSaveConflict? _conflict;
    private SaveConflictReport? _report;
    private bool _isOpen;

    public bool IsOpen => _isOpen;
    public SaveConflictChoice PendingChoice { get; private set; }

    public void Open(CloudSaveConflict conflict)
    {
        _conflict = conflict;
        _report = SaveConflictDiffBuilder.BuildFromPaths(conflict.LocalPath, conflict.RemotePath);
        _isOpen = true;
        // PendingChoice is reset here, so a choice left over from an earlier conflict is not read
        // as the answer to this one.
        PendingChoice = SaveConflictChoice.None;
    }

    public void Close()
    {
        _isOpen = false;
        _conflict = null;
        _report = null;
    }

    public void Update(UiHitTest hit, int screenWidth, int screenHeight)
    {
        if (!_isOpen || _conflict == null)
            return;

        // PendingChoice is cleared every frame, so a choice only lasts for the frame of the click.
        // Callers must read it right after Update.
        PendingChoice = SaveConflictChoice.None;
        var panel = GetPanelRect(screenWidth, screenHeight);
        var btnW = UiScale.S(140);
        var btnH = UiScale.S(36);
        var gap = UiScale.S(10);
        // These button rectangles must match the ones in Draw exactly. Draw only paints the
        // buttons, and Update alone decides which one was clicked.
        var btnY = panel.Bottom - UiScale.S(52);
        var x = panel.X + UiScale.S(20);

        if (hit.Click(new Rectangle(x, btnY, btnW, btnH)))
            PendingChoice = SaveConflictChoice.UseLocal;
        x += btnW + gap;

        if (hit.Click(new Rectangle(x, btnY, btnW, btnH)))
            PendingChoice = SaveConflictChoice.UseRemote;
        x += btnW + gap;

        if (hit.Click(new Rectangle(x, btnY, btnW, btnH)))
            PendingChoice = SaveConflictChoice.SaveAsNew;
    }

    public void Draw(
        SpriteBatch sb,
        FontSet? fonts,
        int screenWidth,
        int screenHeight,
        UiRenderer ui,
        UiHitTest hit)
    {
        if (!_isOpen || _conflict == null || _report == null)
            return;

        ui.Fill(sb, new Rectangle(0, 0, screenWidth, screenHeight), new Color(0, 0, 0, 180));
        var panel = GetPanelRect(screenWidth, screenHeight);
        ui.DrawPanel(sb, panel, shadow: true);

        var titleFont = fonts?.Primary ?? fonts?.Small;
        var bodyFont = fonts?.Small ?? fonts?.Tiny;
        int y = panel.Y + UiScale.S(16);

        titleFont?.DrawText(sb, "云存档冲突", new Vector2(panel.X + UiScale.S(20), y), UiTheme.TextPrimary);
        y += UiScale.S(28);
        bodyFont?.DrawText(sb, "本地与云端存档不一致，请选择要保留的版本：",
            new Vector2(panel.X + UiScale.S(20), y), UiTheme.TextMuted);
        y += UiScale.S(24);

        // Differences after the tenth are not shown, and each line moves y down by 18 scaled
        // units.
        foreach (var diff in _report.Differences.Take(10))
        {
            bodyFont?.DrawText(sb, $"{diff.Field}: 本地 {diff.LocalValue}  |  云端 {diff.RemoteValue}",
                new Vector2(panel.X + UiScale.S(20), y), UiTheme.TextSecondary);
            y += UiScale.S(18);
        }

        var btnW = UiScale.S(140);
        var btnH = UiScale.S(36);
        var gap = UiScale.S(10);
        var btnY = panel.Bottom - UiScale.S(52);
        var x = panel.X + UiScale.S(20);

        var local = new Rectangle(x, btnY, btnW, btnH);
        ui.DrawButton(sb, fonts, local, "使用本地", hit.Hover(local), false, enabled: true);
        x += btnW + gap;
        var remote = new Rectangle(x, btnY, btnW, btnH);
        ui.DrawButton(sb, fonts, remote, "使用云端", hit.Hover(remote), false, enabled: true);
        x += btnW + gap;
        var newSlot = new Rectangle(x, btnY, btnW, btnH);
        ui.DrawButton(sb, fonts, newSlot, "另存为新槽", hit.Hover(newSlot), false, enabled: true);
    }

    private static Rectangle GetPanelRect(int screenWidth, int screenHeight)
    {
        // The panel is 640 by 360 scaled units but shrinks to keep 40 units free across and 80
        // down. At scale 1 on a 600-wide screen, it becomes 560 wide and starts at x 20.
        var w = Math.Min(UiScale.S(640), screenWidth - UiScale.S(40));
        var h = Math.Min(UiScale.S(360), screenHeight - UiScale.S(80));
        return new Rectangle((screenWidth - w) / 2, (screenHeight - h) / 2, w, h);
    }
}
