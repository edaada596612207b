/*
 * Draws the co-op session overlay each frame from a MultiplayerSession's state and from the
 * properties the caller sets here. When ShowDisconnectOverlay is on, it draws a darkened
 * full-screen message and nothing else. Otherwise it draws a panel in the top-right corner with
 * the local role, day, threat, audit, balance, power and up to eight player rows. Below the panel
 * it can add a lock banner and a vote box. Draw only reads the session; it never changes it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FendeZa.Platform.Multiplayer.Coop;
using FendeZa.UI;

namespace FendeZa.Multiplayer;

/// <summary>合作经营会话浮层（世界快照）。</summary>
public sealed class CoopSessionHud
{
    public string? StatusMessage { get; set; }
    public string? LockBanner { get; set; }
    public CoopVoteState? ActiveVote { get; set; }
    public bool ShowDisconnectOverlay { get; set; }
    public string DisconnectMessage { get; set; } = "连接已断开";

    public void Draw(SpriteBatch sb, FontSet fonts, Texture2D pixel, MultiplayerSession session, int screenWidth, int screenHeight)
    {
        // A new UiRenderer is built around the given pixel texture on every Draw call.
        var ui = new UiRenderer(pixel);

        // This branch returns early, so the panel, lock banner and vote box are all hidden while
        // the disconnect screen shows.
        if (ShowDisconnectOverlay)
        {
            ui.Fill(sb, new Rectangle(0, 0, screenWidth, screenHeight), Color.Black * 0.75f);
            // Each font may be null, and `?.` then skips that text without failing.
            fonts.Body?.DrawText(sb, DisconnectMessage,
                new Vector2(screenWidth / 2f - UiScale.S(120), screenHeight / 2f - UiScale.S(20)),
                UiTheme.TextPrimary);
            fonts.Small?.DrawText(sb, "按 Esc 返回多人列表", new Vector2(screenWidth / 2f - UiScale.S(80), screenHeight / 2f + UiScale.S(16)), UiTheme.TextSecondary);
            return;
        }

        var panelWidth = UiScale.S(420);
        // The panel's right edge sits UiScale.S(24) in from the screen's right edge.
        var left = screenWidth - panelWidth - UiScale.S(24);
        var top = UiScale.S(24);
        var panelHeight = UiScale.S(220);
        ui.DrawPanel(sb, new Rectangle(left, top, panelWidth, panelHeight));

        var y = top + UiScale.S(10);
        fonts.Small?.DrawText(sb, $"合作经营 · {CoopRoleNames.GetDisplayName(session.LocalCoopRole)}",
            new Vector2(left + UiScale.S(10), y), UiTheme.AccentCyan);
        y += UiScale.S(18);
        fonts.Small?.DrawText(sb, $"第 {session.State.GameDay} 天 · 威胁 {session.State.SiteThreatLevel} · 审计 {session.State.SiteAuditRating}",
            new Vector2(left + UiScale.S(10), y), UiTheme.TextSecondary);
        y += UiScale.S(18);
        // Balance is shown with group separators and no decimals; power is shown as
        // consumed/generated.
        fonts.Small?.DrawText(sb, $"财政 ¥{session.State.Balance:N0} · 电力 {session.State.PowerConsumed}/{session.State.PowerGenerated}",
            new Vector2(left + UiScale.S(10), y), UiTheme.TextSecondary);
        y += UiScale.S(22);
        fonts.Small?.DrawText(sb, "在线玩家", new Vector2(left + UiScale.S(10), y), UiTheme.TextMuted);
        y += UiScale.S(16);
        // Before UiScale.S, rows start 84 below top (10+18+18+22+16), and eight rows of 14 end at
        // 196, which is inside the 220 panel height; Take(8) keeps longer lists from spilling past
        // the panel.
        foreach (var p in session.State.CoopRoles.Take(8))
        {
            // The role's raw value is cast straight to CoopRole for its display name.
            var role = (CoopRole)p.Role;
            // Offline players stay listed but in the muted colour.
            var color = p.IsOnline ? UiTheme.TextPrimary : UiTheme.TextMuted;
            fonts.Small?.DrawText(sb, $"• {p.DisplayName} · {CoopRoleNames.GetDisplayName(role)}",
                new Vector2(left + UiScale.S(10), y), color);
            y += UiScale.S(14);
        }

        if (!string.IsNullOrWhiteSpace(LockBanner))
        {
            // The banner spans offsets 8 to 32 below the panel, which is why the vote box moves
            // down to 40 when a banner is shown.
            var rect = new Rectangle(left, top + panelHeight + UiScale.S(8), panelWidth, UiScale.S(24));
            ui.Fill(sb, rect, UiTheme.AccentAmber * 0.35f);
            fonts.Small?.DrawText(sb, LockBanner, new Vector2(left + UiScale.S(8), rect.Y + UiScale.S(4)), UiTheme.AccentAmber);
        }

        if (ActiveVote != null)
        {
            // The vote box is drawn 8 units below the panel, or below the lock banner when one is
            // shown.
            var voteTop = top + panelHeight + UiScale.S(string.IsNullOrWhiteSpace(LockBanner) ? 8 : 40);
            var rect = new Rectangle(left, voteTop, panelWidth, UiScale.S(64));
            ui.Fill(sb, rect, UiTheme.AccentRed * 0.35f);
            fonts.Body?.DrawText(sb, ActiveVote.Topic, new Vector2(left + UiScale.S(10), rect.Y + UiScale.S(8)), UiTheme.TextPrimary);
            // Shows the current yes votes against the number the vote needs.
            fonts.Small?.DrawText(sb, $"赞成 {ActiveVote.YesCount}/{ActiveVote.RequiredYes} · Y/N 投票",
                new Vector2(left + UiScale.S(10), rect.Y + UiScale.S(32)), UiTheme.TextSecondary);
        }
    }
}
