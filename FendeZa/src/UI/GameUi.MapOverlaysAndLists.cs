/*
 * Draws the map's floor tabs, the map legend, the end-of-game and milestone overlays, and works
 * out layout geometry for the build category grid and the scrolling briefing panel. The milestone
 * overlay stores its continue button rectangle while drawing, and TryHandleMilestoneOverlay
 * hit-tests that stored rectangle, so the click check sees whatever the last draw placed.
 * GetBriefingYBeforeMailList adds up the height of each briefing block that the current world
 * state would show. The mail list start, the mail header offset, the total content height and the
 * maximum scroll are all built from that one sum. The legend is positioned through the desktop
 * shell layout, which has to be rebuilt for the current screen size before its rectangle is read.
 */
using FontStashSharp;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FendeZa.Core;
using FendeZa.Core.Containment;
using FendeZa.Core.Mtf;
using FendeZa.Core.Personnel;
using FendeZa.Core.Simulation;
using FendeZa.Platform;
using FendeZa.Rendering;
using FendeZa.UI.Desktop;

namespace FendeZa.UI;

public sealed partial class GameUi
{
    /// <summary>
    /// Tab i is marked active when it equals the numeric value of ViewFloor, so the tab rectangles
    /// and the three labels must follow that floor numbering from 0 upward.
    /// </summary>
    private void DrawFloorTabs(SpriteBatch sb, FontSet fonts, GameWorld world, Rectangle mapRect)
    {
        var tabs = GetFloorTabRects(mapRect);
        string[] labels = { "地表", "中层", "深层" };
        for (int i = 0; i < tabs.Length; i++)
        {
            bool active = (int)world.Site.ViewFloor == i;
            _ui.DrawButton(sb, fonts, tabs[i], labels[i], _hit.Hover(tabs[i]), active,
                accent: active ? UiTheme.AccentBlue : UiTheme.BgNavTab);
        }

        // The counts cover only the floor being viewed, and the rest are reported as on other
        // floors. For example, with 12 staff and 5 of them on the viewed floor, staffOther is 7.
        // The note is skipped when nothing is elsewhere.
        int staffHere = world.Personnel.Count(p => p.Floor == world.Site.ViewFloor);
        int scpHere = world.ScpEntities.Count(e => e.Floor == world.Site.ViewFloor);
        int staffOther = world.Personnel.Count - staffHere;
        int scpOther = world.ScpEntities.Count - scpHere;
        if (staffOther + scpOther > 0)
        {
            string note = $"其他层：{staffOther} 人 · {scpOther} SCP";
            fonts.Tiny?.DrawText(sb, note, new Vector2(mapRect.X + UiScale.S(220), mapRect.Y + UiScale.S(14)),
                UiTheme.TextMuted);
        }
    }

    /// <summary>
    /// Returns true when the legend panel consumed the input. Returns false when visual settings
    /// are missing or the legend is hidden, which lets the caller pass the input on.
    /// </summary>
    private bool TryHandleMapLegendInput(int screenWidth, int screenHeight)
    {
        if (_visualSettings == null || !_visualSettings.MapLegendVisible) return false;

        Rectangle rect;
        if (GamePlatform.IsMobile)
        {
            rect = MapLegendPanel.GetPanelRect(GetMapOverlayRect(screenWidth, screenHeight), _legendCollapsed);
        }
        else
        {
            // Called only to rebuild the desktop shell layout for this screen size. The returned
            // viewport is discarded, but the legend rectangle read on the next line depends on the
            // rebuild.
            GetDesktopMapOverlayRect(screenWidth, screenHeight);
            rect = _desktopShell.Layout.GetMapLegendPanelRect(_legendCollapsed);
        }

        // The status callback and _updateWorld are passed through, so legend toggles can report a
        // message and reach the world update.
        return MapLegendPanel.Update(rect, ref _legendCollapsed, _visualSettings, _hit,
            msg => SetStatus(msg), _updateWorld);
    }

    /// <summary>
    /// The overlay starts below the top bar and is inset equally on both sides. For example, a 1280
    /// wide screen with an inset of 60 gives x 60 and width 1160.
    /// </summary>
    private static Rectangle GetMapOverlayRect(int screenWidth, int screenHeight)
    {
        int inset = UiTheme.GetDesktopLeftInset(screenWidth);
        return new Rectangle(inset, UiTheme.TopBarHeight, screenWidth - inset * 2,
            screenHeight - UiTheme.TopBarHeight);
    }

    public Rectangle GetDesktopMapOverlayRect(int screenWidth, int screenHeight)
    {
        _desktopShell.RebuildLayout(screenWidth, screenHeight);
        return _desktopShell.Layout.MapViewport;
    }

    /// <summary>
    /// Reads the legend rectangle from the desktop shell layout, so it relies on a layout that was
    /// already built for the current screen.
    /// </summary>
    private void DrawMapLegend(SpriteBatch sb, FontSet fonts, Rectangle mapRect)
    {
        if (_visualSettings == null || !_visualSettings.MapLegendVisible) return;

        Rectangle rect = _desktopShell.Layout.GetMapLegendPanelRect(_legendCollapsed);

        MapLegendPanel.Draw(_ui, sb, fonts, rect, _legendCollapsed, _visualSettings, _markerTextures);
    }

    /// <summary>
    /// A pending milestone takes precedence while the game is still being played: its overlay is
    /// drawn and the method returns. Otherwise nothing is drawn until the game has been won or
    /// lost.
    /// </summary>
    private void DrawOutcomeOverlay(SpriteBatch sb, FontSet fonts, GameWorld world, int screenWidth, int screenHeight)
    {
        if (world.NarrativeCampaign.PendingMilestoneOverlay is { } milestone &&
            world.Outcome == GameOutcome.Playing)
        {
            DrawMilestoneOverlay(sb, fonts, world, screenWidth, screenHeight, milestone);
            return;
        }

        if (world.Outcome == GameOutcome.Playing) return;

        _ui.Fill(sb, new Rectangle(0, 0, screenWidth, screenHeight), Color.Black * 0.65f);
        int w = UiScale.S(420);
        int h = UiScale.S(260);
        int pad = UiScale.S(20);
        var panel = new Rectangle((screenWidth - w) / 2, (screenHeight - h) / 2, w, h);
        _ui.DrawPanel(sb, panel, UiTheme.BgPanel);
        bool won = world.Outcome == GameOutcome.Won;
        // Among losses, a GOC strike gets its own title, subtitle, stats line and narrative. Every
        // other loss uses the generic site-lost texts.
        bool gocKill = world.LossCause == LossCause.GocStrike;
        string title = won ? "任务完成" : gocKill ? "GOC 火力覆盖" : "站点失控";
        Color titleColor = won ? UiTheme.AccentGreen : UiTheme.AccentRed;
        fonts.Title?.DrawText(sb, title, new Vector2(panel.X + pad, panel.Y + UiScale.S(16)), titleColor);

        int rating = world.SiteAuditRating;
        // The thresholds are checked from the top down. For example, 74 gives B, 75 gives A and 39
        // gives D.
        string letter = rating >= 90 ? "S" : rating >= 75 ? "A" : rating >= 60 ? "B" : rating >= 40 ? "C" : "D";
        Color ratingColor = AuditColor(rating);
        var ratingBox = new Rectangle(panel.X + pad, panel.Y + UiScale.S(48), UiScale.S(52), UiScale.S(56));
        _ui.FillRounded(sb, ratingBox, UiTheme.BgCard);
        _ui.Fill(sb, new Rectangle(ratingBox.X, ratingBox.Y + UiScale.S(4), 2, ratingBox.Height - UiScale.S(8)),
            ratingColor * 0.85f);
        // Falls back from the title font to body to primary. If all three are null, the letter is
        // not drawn.
        if ((fonts.Title ?? fonts.Body ?? fonts.Primary) is { } ratingFont)
        {
            Vector2 sz = ratingFont.MeasureString(letter);
            // Centers the letter in the box and then shifts it right by S(2).
            ratingFont.DrawText(sb, letter,
                new Vector2(ratingBox.X + (ratingBox.Width - sz.X) / 2f + UiScale.S(2),
                    ratingBox.Y + (ratingBox.Height - sz.Y) / 2f), ratingColor);
        }

        fonts.Small?.DrawText(sb, $"审计评级 {rating}/100", new Vector2(ratingBox.Right + UiScale.S(12),
            ratingBox.Y + UiScale.S(8)), ratingColor);
        fonts.Tiny?.DrawText(sb, won ? "站点审计通过" : gocKill ? "GOC PHYSICS Division 打击" : "站点审计失败",
            new Vector2(ratingBox.Right + UiScale.S(12), ratingBox.Y + UiScale.S(28)), UiTheme.TextMuted);

        // This one roaming-entity count feeds both the defeat narrative and the breach stats line.
        int breached = ScpBreachQuery.CountRoamingEntities(world);
        // Campaign-specific victory or defeat text is used when the override returns non-null.
        // Otherwise the generic catalog text for the rating or the breach count is used.
        string narrative = won
            ? FendeZa.Core.Simulation.Scp001CampaignSystem.GetVictoryNarrativeOverride(world, rating)
              ?? NarrativeCatalog.GetVictoryNarrative(rating)
            : gocKill
                ? NarrativeCatalog.GetGocStrikeDefeatNarrative(world)
                : FendeZa.Core.Simulation.Scp001CampaignSystem.GetDefeatNarrativeOverride(world, breached)
                  ?? NarrativeCatalog.GetDefeatNarrative(breached);

        var small = fonts.Small ?? fonts.Primary;
        int y = panel.Y + UiScale.S(112);
        small?.DrawText(sb, $"运行天数：第 {world.GameDay} 天",
            new Vector2(panel.X + pad, y), UiTheme.TextSecondary);
        // Each stat line advances by the small font's line height plus S(2).
        y += UiText.LineHeight(small, 14) + UiScale.S(2);
        string threat = $"站点威胁：{world.SiteThreatLevel}/10";
        small?.DrawText(sb, threat, new Vector2(panel.X + pad, y), UiTheme.TextSecondary);
        y += UiText.LineHeight(small, 14) + UiScale.S(2);
        string breachLine = gocKill
            ? $"GOC 锁定 SCP：{world.GocLockedScpIds.Count} · GAI {(int)world.GlobalAnomalyIndex}%"
            : $"失控 SCP：{breached} 个";
        small?.DrawText(sb, breachLine, new Vector2(panel.X + pad, y), UiTheme.TextSecondary);
        y += UiText.LineHeight(small, 14) + UiScale.S(2);

        // The narrative area stops S(44) above the panel bottom, leaving room for the star line
        // drawn at Bottom minus S(32).
        var bodyRect = new Rectangle(panel.X + pad, y + UiScale.S(4), w - pad * 2,
            panel.Bottom - y - UiScale.S(44));
        UiText.DrawWrapped(sb, small, narrative, bodyRect, UiTheme.TextSecondary, maxLines: 3);

        // One star per 20 rating points, clamped to 1 to 5 on a win. For example, 73 gives 3 stars
        // (★★★☆☆) and 10 still gives 1. A loss shows dashes instead.
        int stars = won ? Math.Clamp(rating / 20, 1, 5) : 0;
        string starLine = stars > 0 ? new string('★', stars) + new string('☆', 5 - stars) : "— — — — —";
        small?.DrawText(sb, starLine, new Vector2(panel.X + pad, panel.Bottom - UiScale.S(32)),
            won ? UiTheme.AccentAmber : UiTheme.TextMuted);
    }

    /// <summary>
    /// Recomputes and stores _milestoneContinueRect each time it is drawn. That stored rectangle is
    /// the only place TryHandleMilestoneOverlay looks for the click.
    /// </summary>
    private void DrawMilestoneOverlay(SpriteBatch sb, FontSet fonts, GameWorld world, int screenWidth, int screenHeight,
        NarrativeMilestone milestone)
    {
        _ui.Fill(sb, new Rectangle(0, 0, screenWidth, screenHeight), Color.Black * 0.58f);
        int w = UiScale.S(440);
        int h = UiScale.S(300);
        int pad = UiScale.S(20);
        var panel = new Rectangle((screenWidth - w) / 2, (screenHeight - h) / 2, w, h);
        _ui.DrawPanel(sb, panel, UiTheme.BgPanel);
        string title = NarrativeCatalog.GetMilestoneOverlayTitle(milestone);
        fonts.Title?.DrawText(sb, title, new Vector2(panel.X + pad, panel.Y + UiScale.S(16)), UiTheme.AccentGreen);

        int rating = world.SiteAuditRating;
        int y = panel.Y + UiScale.S(52);
        var small = fonts.Small ?? fonts.Primary;
        foreach (string line in new[]
                 {
                     $"运行天数：第 {world.GameDay} 天",
                     $"审计评级：{rating}/100",
                     "此为叙事里程碑，非终局结案。"
                 })
        {
            small?.DrawText(sb, line, new Vector2(panel.X + pad, y), UiTheme.TextSecondary);
            y += UiText.LineHeight(small, 14) + UiScale.S(2);
        }

        string text = NarrativeCatalog.GetMilestoneOverlayNarrative(milestone, world, rating);
        UiText.DrawWrapped(sb, small, text, new Rectangle(panel.X + pad, y + UiScale.S(4), w - pad * 2,
            panel.Bottom - y - UiScale.S(56)), UiTheme.TextSecondary, maxLines: 4);

        int btnW = UiScale.S(140);
        int btnH = UiScale.S(36);
        _milestoneContinueRect = new Rectangle(panel.X + (w - btnW) / 2, panel.Bottom - pad - btnH, btnW, btnH);
        _ui.DrawButton(sb, fonts, _milestoneContinueRect, "继续经营", _hit.Hover(_milestoneContinueRect), false, accent: UiTheme.AccentGreen);
    }

    /// <summary>
    /// Uses the same gate as the drawing path: a pending milestone while the game is still playing.
    /// It returns true only when the continue button was clicked, the milestone was dismissed and a
    /// status message was set.
    /// </summary>
    private bool TryHandleMilestoneOverlay(GameWorld world)
    {
        if (world.NarrativeCampaign.PendingMilestoneOverlay is null) return false;
        if (world.Outcome != GameOutcome.Playing) return false;
        if (!_hit.Click(_milestoneContinueRect)) return false;
        NarrativeMilestoneSystem.DismissAndContinue(world);
        SetStatus("站点继续运营。");
        return true;
    }

    /// <summary>
    /// Lays out the categories in three columns. Twelve pixels are taken off the width for the two
    /// 6 pixel gaps, and rows sit 32 apart with 26 pixel buttons. For example, a 300 wide body
    /// gives w 96, and column 2 starts at X plus 204.
    /// </summary>
    private List<Rectangle> GetBuildCategoryRects(Rectangle body)
    {
        const int cols = 3;
        int w = (body.Width - 12) / cols;
        var list = new List<Rectangle>();
        for (int i = 0; i < BuildCategories.Length; i++)
        {
            int col = i % cols;
            int row = i / cols;
            list.Add(new Rectangle(body.X + col * (w + 6), body.Y + 4 + row * 32, w, 26));
        }

        return list;
    }

    private static int GetBuildCategoryBottom(Rectangle body)
    {
        // Ceiling division by three columns. For example, 7 categories give 3 rows, so the bottom
        // is Y + 4 + 78 + 12.
        int rows = (BuildCategories.Length + 3 - 1) / 3;
        return body.Y + 4 + rows * 26 + (rows - 1) * 6;
    }

    private static Rectangle GetBuildListArea(Rectangle body)
    {
        int listY = GetBuildCategoryBottom(body) + 10;
        // Leaves 48 pixels at the bottom of the body and clamps the height to zero when the body
        // is too short.
        int listH = Math.Max(0, body.Bottom - 48 - listY);
        return new Rectangle(body.X, listY, body.Width, listH);
    }

    /// <summary>
    /// Each item in the selected category takes S(52). For example, 10 items at scale 1 in a 400
    /// tall list area give a maximum scroll of 120.
    /// </summary>
    private int GetBuildMaxScroll(Rectangle body, GameWorld world)
    {
        var listArea = GetBuildListArea(body);
        int itemCount = GetBuildItems(world, BuildCategories[_buildCategory]).Count;
        int contentH = itemCount * UiScale.S(52);
        return Math.Max(0, contentH - listArea.Height);
    }

    private int GetBriefingMailListStartY(Rectangle body, GameWorld world, bool applyScroll)
    {
        return GetBriefingYBeforeMailList(body, world, applyScroll);
    }

    private int GetBriefingYBeforeMailList(Rectangle body, GameWorld world, bool applyScroll)
    {
        // With applyScroll set, _scrollOffset is subtracted, giving the on-screen y. Without it,
        // the result is a layout position that is independent of scrolling.
        int y = body.Y + 4 - (applyScroll ? _scrollOffset : 0);
        int ih = UiScale.S(58);
        // Two S(58) status rows with their gaps come before the optional crisis blocks.
        y += ih + UiScale.S(8) + ih + UiScale.S(16);
        // Crisis and drill panels in the site status section push the content below them down.
        if (BankruptcyReorganizationSystem.CanAccept(world) || BankruptcyReorganizationSystem.CanDecline(world)) y += UiScale.S(72) + UiScale.S(8);
        if (MissionDowngradeSystem.CanAccept(world) || MissionDowngradeSystem.CanDecline(world)) y += UiScale.S(72) + UiScale.S(8);
        if (MissionNegotiationSystem.CanAccept(world) || MissionNegotiationSystem.CanDecline(world)) y += UiScale.S(72) + UiScale.S(8);
        if (FendeZa.Core.RandomCrises.PayrollStrikeSystem.CanResolve(world)) y += UiScale.S(72) + UiScale.S(8);
        if (FendeZa.Core.RandomCrises.RandomSecurityAuditSystem.CanSubmitReport(world)) y += UiScale.S(56) + UiScale.S(8);
        // The drill block takes space while a drill is running, while readiness is held, while one
        // can be scheduled, or when it is unavailable but no entities are roaming.
        if (world.BreachDrill.InProgress || world.BreachDrill.HasReadiness(world.GameMinute) || BreachSimulationDrillSystem.CanSchedule(world)
            || (!string.IsNullOrEmpty(BreachSimulationDrillSystem.GetUnavailableReason(world)) && ScpBreachQuery.CountRoamingEntities(world) == 0))
            y += UiScale.S(88) + UiScale.S(8);
        // The renewal block is counted only while the contract is active and its final reward has
        // not yet been granted.
        if (world.RenewalContract.IsActive && !world.RenewalContract.FinalRewardGranted)
            y += GetBriefingRenewalBlockHeight() + UiScale.S(8);
        if (world.ActiveMission is not null) y += GetBriefingMissionBlockHeight() + UiScale.S(8);
        y += GetBriefingBreachPanelBlockHeight(world);
        y += GetBriefingFacilityProtocolBlockHeight(world);
        y += GetBriefingVerticalLinkBlockHeight();
        y += GetBriefingZoneStatusBlockHeight();
        y += GetBriefingCassieStatusBlockHeight(world);
        y += UiScale.S(20);
        // At most four event log entries are counted, at S(44) each.
        y += Math.Min(4, world.EventLog.Count) * UiScale.S(44);
        y += UiScale.S(8) + UiScale.S(20);
        // A S(24) mail header is added only when there is at least one mail.
        if (world.Mails.Count > 0) y += UiScale.S(24);
        return y;
    }

    /// <summary>
    /// Gives the mail header position relative to the body top, ignoring scroll, plus S(20).
    /// </summary>
    private int GetBriefingMailHeaderOffset(Rectangle body, GameWorld world)
    {
        return GetBriefingYBeforeMailList(body, world, applyScroll: false) - body.Y + UiScale.S(20);
    }

    /// <summary>
    /// Uses the unscrolled start relative to the body, then adds the header, S(44) per mail and
    /// S(8) of trailing padding.
    /// </summary>
    private int GetBriefingContentHeight(Rectangle body, GameWorld world)
    {
        int mailListStart = GetBriefingMailListStartY(body, world, applyScroll: false) - body.Y;
        int mailHeader = world.Mails.Count > 0 ? UiScale.S(24) : 0;
        int mailList = world.Mails.Count * UiScale.S(44);
        return mailListStart + mailHeader + mailList + UiScale.S(8);
    }

    /// <summary>
    /// For example, with a content height of 900 in a 600 tall body, the maximum scroll is 300.
    /// Content that fits gives 0.
    /// </summary>
    private int GetBriefingMaxScroll(Rectangle body, GameWorld world) =>
        Math.Max(0, GetBriefingContentHeight(body, world) - body.Height);

    /// <summary>
    /// Adds the two status rows, the vertical link, zone and CASSIE blocks, and S(8) of trailing
    /// space.
    /// </summary>
    private int GetBriefingSiteStatusHeight(GameWorld world)
    {
        int ih = UiScale.S(58);
        int h = UiScale.S(4) + ih * 2 + UiScale.S(8) + UiScale.S(16);
        h += GetBriefingVerticalLinkBlockHeight();
        h += GetBriefingZoneStatusBlockHeight();
        h += GetBriefingCassieStatusBlockHeight(world);
        h += UiScale.S(8);
        return h;
    }

    /// <summary>
    /// A fixed sum of scaled sizes used to reserve space for the mission block in the briefing
    /// layout.
    /// </summary>
    private static int GetBriefingMissionBlockHeight() =>
        UiScale.S(6) + UiScale.S(18) + UiScale.S(2) + UiScale.S(16) + UiScale.S(2) + UiScale.S(16) + UiScale.S(2) +
        UiScale.S(4) + UiScale.S(16);

    private static int GetBriefingRenewalBlockHeight() =>
        UiScale.S(6) + UiScale.S(18) + UiScale.S(2) + UiScale.S(16) + UiScale.S(2) + UiScale.S(16) * 3 + UiScale.S(2) +
        UiScale.S(4) + UiScale.S(16);

    /// <summary>
    /// Lays out one title row and four detail rows from font line heights, then draws a panel, the
    /// milestone lines and a progress bar. Returns the block height so the caller can advance past
    /// it.
    /// </summary>
    private int DrawBriefingRenewalBlock(SpriteBatch sb, FontSet fonts, Rectangle body, GameWorld world, int padX)
    {
        var r = world.RenewalContract;
        var prog = RenewalContractSystem.GetMilestoneProgress(world);
        var small = fonts.Small ?? fonts.Primary;
        var tiny = fonts.Tiny ?? fonts.Primary;
        int y0 = body.Y;
        int h1 = y0 + UiScale.S(6);
        int r1 = h1 + UiText.LineHeight(small, 14) + UiScale.S(2);
        int r2 = r1 + UiText.LineHeight(tiny, 12) + UiScale.S(2);
        int r3 = r2 + UiText.LineHeight(tiny, 12) + UiScale.S(2);
        int r4 = r3 + UiText.LineHeight(tiny, 12) + UiScale.S(2);
        int r5 = r4 + UiText.LineHeight(tiny, 12) + UiScale.S(2);
        int blockH = r5 - y0 + UiScale.S(12);
        var blockRect = new Rectangle(body.X, y0, body.Width, blockH);
        _ui.DrawPanel(sb, blockRect, UiTheme.BgCard, true, false);

        // Converts remaining minutes into whole days, at 1440 per day, truncated and never
        // negative. For example, 2000 minutes left gives 1 day.
        int daysLeft = Math.Max(0, (int)((r.DeadlineMinute - world.GameMinute) / 1440));
        // Progress is the fraction of the three milestones done. For example, two done fill the
        // bar to about 0.67.
        int done = (r.M1Done ? 1 : 0) + (r.M2Done ? 1 : 0) + (r.M3Done ? 1 : 0);
        float pct = done / 3f;
        small?.DrawText(sb, "O5 多阶段续约", new Vector2(body.X + padX, h1), UiTheme.TextAccent);
        tiny?.DrawText(sb, $"里程碑 {done}/3 · 剩余 {daysLeft} 天", new Vector2(body.X + padX, r1),
            UiTheme.TextMuted);
        string m1 = $"收容 {prog.contained}/{prog.containTarget}";
        if (r.M1Done) m1 += " ✓";
        tiny?.DrawText(sb, m1, new Vector2(body.X + padX, r2), r.M1Done ? UiTheme.AccentGreen : UiTheme.TextSecondary);
        string m2 = $"零突破 {prog.breachDays}/{prog.breachTarget} 天";
        if (r.M2Done) m2 += " ✓";
        tiny?.DrawText(sb, m2, new Vector2(body.X + padX, r3), r.M2Done ? UiTheme.AccentGreen : UiTheme.TextSecondary);
        // A failed ethics check is shown in preference to a passed one, and only when neither
        // applies is it shown as in progress.
        string m3 = prog.ethicsFailed ? "伦理清白 ✗ 已违约" : prog.ethicsOk ? "伦理清白 ✓" : "伦理清白 · 进行中";
        tiny?.DrawText(sb, m3, new Vector2(body.X + padX, r4),
            prog.ethicsFailed ? UiTheme.AccentRed : prog.ethicsOk ? UiTheme.AccentGreen : UiTheme.TextSecondary);
        _ui.DrawProgressBar(sb, new Rectangle(body.X + padX, r5, body.Width - padX * 2, UiScale.S(4)), pct,
            UiTheme.AccentPurple);
        return blockH;
    }

    private int DrawBriefingMissionBlock(SpriteBatch sb, FontSet fonts, Rectangle body, GameWorld world, int padX)
    {
        // The null-forgiving access assumes the caller has already checked that ActiveMission is
        // not null, as the layout sum does.
        var mission = world.ActiveMission!;
        var small = fonts.Small ?? fonts.Primary;
        var tiny = fonts.Tiny ?? fonts.Primary;
        int y0 = body.Y;
        int h1 = y0 + UiScale.S(6);
        int r0 = h1;
        int r1 = h1 + UiText.LineHeight(small, 14) + UiScale.S(2);
        int r2 = r1 + UiText.LineHeight(tiny, 12) + UiScale.S(2);
        int r3 = r2 + UiText.LineHeight(tiny, 12) + UiScale.S(2);
        int blockH = r3 - y0 + UiScale.S(12);
        var blockRect = new Rectangle(body.X, y0, body.Width, blockH);
        _ui.DrawPanel(sb, blockRect, UiTheme.BgCard, true, false);

        // A target of zero or less shows an empty bar, which avoids a division by zero.
        float pct = mission.TargetValue > 0 ? (float)mission.Progress / mission.TargetValue : 0f;
        int daysLeft = Math.Max(0, (int)((mission.DeadlineMinute - world.GameMinute) / 1440));
        string hostile = "O5 合同: " + mission.Title;
        small?.DrawText(sb, hostile, new Vector2(body.X + padX, h1), UiTheme.TextAccent);
        // The high stakes badge takes precedence over the secret badge. Only one of them is drawn,
        // at the title row offset by S(200).
        if (mission.Flags.HasFlag(MissionFlags.HighStakes))
            tiny?.DrawText(sb, "对赌", new Vector2(body.X + padX + UiScale.S(200), r0), UiTheme.AccentRed);
        else if (mission.Flags.HasFlag(MissionFlags.Secret))
            tiny?.DrawText(sb, "机密", new Vector2(body.X + padX + UiScale.S(200), r0), UiTheme.AccentPurple);
        string chainNote = mission.ChainTotal > 0 ? $" · 链 {mission.ChainStep}/{mission.ChainTotal}" : "";
        // Shows the registry name of the target SCP, falling back to the raw id when the registry
        // returns null.
        string targetNote = !string.IsNullOrEmpty(mission.TargetScpId)
            ? " · 目标 " + (world.ScpRegistry.Get(mission.TargetScpId)?.Name ?? mission.TargetScpId)
            : "";
        tiny?.DrawText(sb, $"{mission.Id} · 剩余 {daysLeft} 天 · 进度 {mission.Progress}/{mission.TargetValue}{chainNote}{targetNote}",
            new Vector2(body.X + padX, r1), UiTheme.TextMuted);
        tiny?.DrawText(sb, MissionSystem.GetBriefingDescription(mission), new Vector2(body.X + padX, r2),
            UiTheme.TextSecondary);
        _ui.DrawProgressBar(sb, new Rectangle(body.X + padX, r3, body.Width - padX * 2, UiScale.S(4)), pct,
            mission.Flags.HasFlag(MissionFlags.HighStakes) ? UiTheme.AccentRed : UiTheme.AccentBlue);
        return blockH;
    }

    /// <summary>
    /// Returns 0 when nothing is roaming and no in-place failure exists. Otherwise there is one row
    /// per roaming entity and per in-place failure, plus one row each when a lockdown is active or
    /// an MTF recall is possible, at S(18) per row plus S(12).
    /// </summary>
    private static int GetBriefingBreachPanelBlockHeight(GameWorld world)
    {
        var breaches = ScpBreachQuery.GetRoamingEntities(world).ToList();
        int inPlace = ScpBreachQuery.CountInPlaceFailures(world);
        if (breaches.Count == 0 && inPlace == 0)
            return 0;

        int actionRows = (world.Cassie.IsLockdownActive ? 1 : 0) +
                         (MtfEmergencyRecallSystem.CanRecall(world) ? 1 : 0);
        int rowCount = breaches.Count + inPlace + actionRows;
        return BriefPanelHeight(rowCount, UiScale.S(18)) + UiScale.S(12);
    }
}
