/*
 * Shows CASSIE announcements as a typed-out banner above the map and starts their audio and voice
 * playback. Update takes announcements from the world's Cassie director and lets a higher-priority
 * one interrupt the current one. It reveals text one character at a time at a speed set by
 * priority, then holds the finished text for HoldSeconds before taking the next. Begin resets the
 * per-announcement timers and sets mute, volume and stereo pan before playback starts. Draw shows
 * the banner while an announcement plays, while others are pending, or while a site protocol is
 * active, with protocol badges, a pending count and extra effects for Emergency and higher.
 */
using FontStashSharp;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FendeZa.Audio;
using FendeZa.Core.Cassie;
using FendeZa.Core.Simulation;
using FendeZa.Platform;
using FendeZa.Settings;

namespace FendeZa.UI;

public sealed class CassieOverlay
{
    private readonly UiRenderer _ui;
    private CassieAudio? _audio;
    private CassieVoiceService? _voice;
    private GameSettings? _settings;
    private CassieAnnouncement? _playing;
    /// <summary>
    /// Number of characters of FullText revealed so far; _typeTimer keeps leftover time shorter
    /// than one character, and _holdTimer counts time after the text is complete.
    /// </summary>
    private int _visibleChars;
    private float _typeTimer;
    private float _holdTimer;
    /// <summary>
    /// Never reset, so the emergency pulse keeps its phase across announcements.
    /// </summary>
    private float _pulseTimer;
    private float _cameraCenterWorldX;

    public static int BannerHeight => UiScale.S(58);

    public CassieOverlay(Texture2D pixel)
    {
        _ui = new UiRenderer(pixel);
    }

    public void SetCameraCenterWorldX(float worldX)
    {
        _cameraCenterWorldX = worldX;
    }

    public void SetAudio(CassieAudio audio) => _audio = audio;

    public void SetVoiceService(CassieVoiceService voice, GameSettings settings)
    {
        _voice = voice;
        _settings = settings;
    }

    public void UpdateSettings(GameSettings settings)
    {
        _settings = settings;
    }

    public void Update(GameTime time, GameWorld world)
    {
        // The frame time is scaled by the world, so typing and hold durations follow the game's
        // time scale.
        float delta = world.GetScaledDeltaSeconds((float)time.ElapsedGameTime.TotalSeconds);
        _pulseTimer += delta;
        var director = world.Cassie;

        if (_playing != null)
        {
            // When the director offers a higher-priority announcement, the interrupted one goes
            // back to the front of the queue and later restarts from its first character. The
            // exception is code "FAC-00", which is dropped instead.
            var preempt = director.TryPreempt(_playing.Priority);
            if (preempt != null)
            {
                if (_playing.Code != "FAC-00")
                    director.RequeueFront(_playing);
                // Begin resets the counters, so the interrupting announcement starts typing in
                // this same Update, because the null check below is then skipped.
                Begin(preempt, world);
            }
        }

        if (_playing == null)
        {
            // Returning right after Begin means the first character appears on the next frame.
            _playing = director.TryTakeNext();
            if (_playing != null)
                Begin(_playing, world);
            return;
        }

        string fullText = _playing.FullText;
        if (_visibleChars < fullText.Length)
        {
            float charSeconds = GetTypeSpeed(_playing.Priority);
            _typeTimer += delta;
            // The loop lets several characters appear in one long frame. For example, at Critical
            // speed (0.022 s per character) a 0.05 s delta reveals 2 characters and leaves 0.006 s
            // in _typeTimer.
            while (_typeTimer >= charSeconds && _visibleChars < fullText.Length)
            {
                _typeTimer -= charSeconds;
                _visibleChars++;
            }
            return;
        }

        // The hold countdown only starts once every character is visible.
        _holdTimer += delta;
        if (_holdTimer >= _playing.HoldSeconds)
        {
            // Clearing _playing lets the next Update take the next queued announcement.
            _playing = null;
            _visibleChars = 0;
            _holdTimer = 0f;
        }
    }

    public bool IsBannerVisible(GameWorld world)
    {
        var response = world.Cassie.ResponseState;
        // The banner stays up with no announcement playing while lockdown, load shedding,
        // emergency power or any sealed corridor is active.
        bool protocolActive = world.Cassie.IsLockdownActive || response.LoadSheddingActive
            || response.IsEmergencyPowerActive(world.GameMinute) || response.SealedCorridorCells.Count > 0;
        return _playing != null || world.Cassie.PendingCount > 0 || protocolActive;
    }

    public static int GetBannerY(Rectangle mapArea)
    {
        // On desktop the banner sits just below the floor switcher; on mobile it uses a fixed
        // scaled offset of 44.
        if (!GamePlatform.IsMobile)
            return mapArea.Y + UiTheme.MapFloorSwitcherHeight;
        return mapArea.Y + UiScale.S(44);
    }

    public void Draw(SpriteBatch sb, FontSet fonts, Rectangle mapArea, GameWorld world, int? bannerY = null)
    {
        if (!IsBannerVisible(world))
            return;

        int topY = bannerY ?? GetBannerY(mapArea);
        var banner = new Rectangle(mapArea.X, topY, mapArea.Width, BannerHeight);
        var smallFont = fonts.Tiny ?? fonts.Primary;
        var bodyFont = fonts.Small ?? fonts.Primary;
        int pad = UiScale.S(12);
        int lineH = UiText.LineHeight(bodyFont, 16);
        int metaH = UiText.LineHeight(smallFont, 14);

        var priorityColor = _playing != null ? PriorityColor(_playing.Priority) : UiTheme.TextMuted;
        // Emergency and Critical announcements pulse the accent towards white, at a rate of 6 radians
        // per second.
        if (_playing is { Priority: >= CassiePriority.Emergency })
        {
            // The pulse swings between 0.1 and 1.0, so the accent moves between 3.5% and 35% of
            // the way towards white.
            float pulse = 0.55f + 0.45f * MathF.Sin(_pulseTimer * 6f);
            priorityColor = Color.Lerp(priorityColor, Color.White, pulse * 0.35f);
        }

        // Emergency and higher use a more opaque background, alpha 230 instead of 210.
        int bg = _playing is { Priority: >= CassiePriority.Emergency } ? 230 : 210;
        _ui.DrawPanel(sb, banner, new Color(8, 10, 16, bg));
        _ui.Fill(sb, new Rectangle(banner.X, banner.Y + UiScale.S(4), UiScale.S(4), banner.Height - UiScale.S(8)), priorityColor);
        _ui.Fill(sb, new Rectangle(banner.X, banner.Bottom - 1, banner.Width, 1), Color.Lerp(UiTheme.BorderAccent, priorityColor, 0.35f));
        if (_playing is { Priority: >= CassiePriority.Emergency })
        {
            float pulse = 0.55f + 0.45f * MathF.Sin(_pulseTimer * 6f);
            _ui.Fill(sb, new Rectangle(banner.X, banner.Y, banner.Width, UiScale.S(2)), Color.Lerp(UiTheme.AccentRed, Color.White, pulse * 0.25f));
        }
        smallFont?.DrawText(sb, "C.A.S.S.I.E", new Vector2(banner.X + pad, banner.Y + UiScale.S(5)), priorityColor);
        smallFont?.DrawText(sb, "· 站内广播", new Vector2(banner.X + UiScale.S(72), banner.Y + UiScale.S(6)), UiTheme.TextMuted);
        DrawProtocolBadges(sb, smallFont, banner, world);

        if (_playing != null)
        {
            string code = _playing.Code;
            var codeSize = smallFont?.MeasureString(code) ?? Vector2.Zero;
            // The announcement code is right-aligned in the banner's bottom-right corner.
            var codePos = new Vector2(banner.Right - codeSize.X - UiScale.S(10), banner.Bottom - codeSize.Y - UiScale.S(5));
            smallFont?.DrawText(sb, code, codePos, UiTheme.TextMuted);

            string shown = _playing.FullText.Substring(0, Math.Min(_visibleChars, _playing.FullText.Length));
            // While typing, a block cursor follows the revealed text.
            bool typing = _visibleChars < _playing.FullText.Length;
            if (typing)
                shown += "▌";

            UiText.DrawEllipsized(sb, bodyFont, shown,
                new Rectangle(banner.X + pad, banner.Y + UiScale.S(22), banner.Width - pad * 2, lineH), UiTheme.TextPrimary);

            // The autonomous-action line only appears after the text is complete. Its width is
            // reduced by the code's width, so it stops short of the code in the corner.
            if (!typing && _playing.AutonomousAction != null)
            {
                string actionLine = $"自主处置 · {_playing.AutonomousAction}";
                int codeW = (int)(codeSize.X);
                int metaY = banner.Y + UiScale.S(40);
                DrawWarningTriangle(sb, banner.X + pad, metaY + UiScale.S(1));
                UiText.DrawEllipsized(sb, smallFont, actionLine,
                    new Rectangle(banner.X + UiScale.S(22), metaY, banner.Width - pad * 2 - codeW - UiScale.S(20), metaH),
                    UiTheme.AccentAmber);
            }
        }

        if (_playing is { Priority: >= CassiePriority.Emergency })
            DrawScanlines(sb, banner);

        // The pending count badge sits at the top right, and DrawProtocolBadges moves its badges
        // 48 pixels further left to make room for it.
        if (world.Cassie.PendingCount > 0)
        {
            string pending = $"+{world.Cassie.PendingCount}";
            var pendingSize = (smallFont?.MeasureString(pending).X ?? 24) + 12;
            var badge = new Rectangle(banner.Right - (int)pendingSize - 10, banner.Y + 8, (int)pendingSize, 18);
            _ui.FillRounded(sb, badge, new Color(30, 34, 44, 220));
            _ui.Border(sb, badge, UiTheme.Border);
            smallFont?.DrawText(sb, pending, new Vector2(badge.X + 6, badge.Y + 2), UiTheme.TextSecondary);
        }
    }

    /// <summary>
    /// Badges are placed from right to left, starting with the last in the list, so the list order
    /// reads left to right. For example, with lockdown and load shedding both active, the
    /// load-shedding badge is rightmost and the lockdown badge sits to its left.
    /// </summary>
    private void DrawProtocolBadges(SpriteBatch sb, SpriteFontBase? font, Rectangle banner, GameWorld world)
    {
        var director = world.Cassie;
        var response = director.ResponseState;
        var badges = new List<(string Label, Color Color)>();
        if (director.IsLockdownActive)
            badges.Add(("封锁中", UiTheme.AccentRed));
        if (response.LoadSheddingActive)
            badges.Add(("削减", UiTheme.AccentAmber));
        if (response.IsEmergencyPowerActive(world.GameMinute))
            badges.Add(("备用电力", UiTheme.AccentGreen));
        // The label carries the sealed-cell total, and the badge also appears when only isolation
        // zones exist.
        if (response.SealedCorridorCells.Count > 0 || response.IsolationZones.Count > 0)
            badges.Add(($"隔离{response.TotalSealedCellCount()}", UiTheme.AccentRed));

        if (badges.Count == 0)
            return;

        int rightPad = world.Cassie.PendingCount > 0 ? 48 : 8;
        int x = banner.Right - rightPad;
        for (int i = badges.Count - 1; i >= 0; i--)
        {
            var (label, color) = badges[i];
            // This width formula matches DrawProtocolBadge, so each step left equals the drawn
            // badge width plus a 6-pixel gap.
            int w = (int)(font?.MeasureString(label).X ?? 40) + 10;
            x -= w;
            DrawProtocolBadge(sb, font, label, x, banner.Y + 5, color);
            x -= 6;
        }
    }

    private void DrawProtocolBadge(SpriteBatch sb, SpriteFontBase? font, string label, int x, int y, Color color)
    {
        int w = (int)(font?.MeasureString(label).X ?? 40) + 10;
        var rect = new Rectangle(x, y, w, 16);
        // The fill uses the badge colour at half brightness, and the border and text use the full
        // colour.
        _ui.FillRounded(sb, rect, new Color(color.R / 2, color.G / 2, color.B / 2, 200));
        _ui.Border(sb, rect, color);
        font?.DrawText(sb, label, new Vector2(rect.X + 5, rect.Y + 1), color);
    }

    private void DrawScanlines(SpriteBatch sb, Rectangle banner)
    {
        // The line alpha stays between 6 and 12, and the spacing is at least 2 pixels, so lines
        // never merge into a solid fill.
        int alpha = Math.Clamp(UiScale.S(8), 6, 12);
        int spacing = Math.Max(2, UiScale.S(2));
        for (int y = banner.Y + UiScale.S(4); y < banner.Bottom - UiScale.S(2); y += spacing)
            _ui.Fill(sb, new Rectangle(banner.X, y, banner.Width, 1), new Color(255, 255, 255, alpha));
    }

    private void DrawWarningTriangle(SpriteBatch sb, int x, int y)
    {
        // Eight rows widen from 2 to 9 pixels around x + 4 to form a triangle. The 2 by 2 dark
        // square at rows 5 and 6 cuts the mark into it.
        for (int row = 0; row < 8; row++)
        {
            int w = 2 + row;
            _ui.Fill(sb, new Rectangle(x + 4 - w / 2, y + row, w, 1), UiTheme.AccentAmber);
        }
        _ui.Fill(sb, new Rectangle(x + 3, y + 5, 2, 2), UiTheme.BgDeep);
    }

    private void Begin(CassieAnnouncement announcement, GameWorld world)
    {
        _playing = announcement;
        _visibleChars = 0;
        _typeTimer = 0f;
        _holdTimer = 0f;
        var voiceTier = CassieVoiceTierMapping.FromPriority(announcement.Priority);

        // Under the memetic research audio policy the announcement is muted. That mutes the audio
        // at runtime, keeps the pan centred and skips voice queueing.
        bool muted = _settings != null
            && MemeticResearchAudioPolicy.ShouldSuppressGameAudio(world, _settings.MemeticResearchAudioSafeModeEnabled);
        if (_audio != null && _settings != null)
        {
            _audio.Volume = _settings.EffectiveCassieVolume;
            _audio.SetRuntimeMuted(muted);
        }

        // The pan stays centred unless stereo positioning is enabled and the announcement counts
        // as breach-related. In that case it comes from the breach direction relative to the
        // camera centre on the viewed floor.
        float stereoPan = 0f;
        if (!muted && _settings?.CassieStereoPositioningEnabled == true &&
            BreachDirectionQuery.IsBreachRelatedAnnouncement(announcement.Code, announcement.Priority))
        {
            BreachDirectionQuery.TryGetStereoPan(world, world.Site.ViewFloor, _cameraCenterWorldX, out stereoPan);
        }

        // The start sound is requested even when muted; silence comes from the runtime mute set
        // above.
        _audio?.PlayAnnouncementStart(announcement.Priority, world.Cassie.Enabled, voiceTier, stereoPan);

        if (_settings != null && !muted)
            _voice?.Enqueue(announcement, _settings);
    }

    /// <summary>
    /// Seconds per character, so higher priority types faster. For example, a 50-character
    /// default-priority text takes 2.1 s to reveal.
    /// </summary>
    private static float GetTypeSpeed(CassiePriority priority) => priority switch
    {
        CassiePriority.Critical => 0.022f,
        CassiePriority.Emergency => 0.028f,
        CassiePriority.Warning => 0.034f,
        CassiePriority.Attention => 0.038f,
        _ => 0.042f
    };

    public static Color TierColor(CassieVoiceTier tier) => tier switch
    {
        CassieVoiceTier.Warning => UiTheme.AccentAmber,
        CassieVoiceTier.Critical => UiTheme.AccentRed,
        _ => UiTheme.AccentGreen
    };

    /// <summary>
    /// Colours go through the voice tier, so every priority maps to one of three colours.
    /// </summary>
    public static Color PriorityColor(CassiePriority priority) =>
        PriorityColor(CassieVoiceTierMapping.FromPriority(priority));

    public static Color PriorityColor(CassieVoiceTier tier) => TierColor(tier);
}
