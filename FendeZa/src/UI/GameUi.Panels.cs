/*
 * Draws the briefing side panels for breaches, the monitoring wall, breach drills and C.A.S.S.I.E
 * status. Each Draw*Panel method takes the running vertical position by ref, draws a card at that
 * position and adds its height plus a gap, so panels stack downward in call order. The breach and
 * monitoring panels return without drawing or moving y when their condition fails, the drill panel
 * does the same when none of its display cases apply, and the C.A.S.S.I.E panel always draws at
 * least one line. The two button rectangles are written to instance fields while drawing.
 * DrawBriefing picks the full briefing on mobile and the site-status view elsewhere.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;
using FendeZa.Core.Cassie;
using FendeZa.Core.Containment;
using FendeZa.Core.Goc;
using FendeZa.Core.Mtf;
using FendeZa.Core.Personnel;
using FendeZa.Core.Simulation;
using FendeZa.Platform;

namespace FendeZa.UI;

public sealed partial class GameUi
{
    /// <summary>
    /// Draws one line per roaming SCP, then optional status lines, in a card whose height is
    /// computed before drawing from the number of lines expected.
    /// </summary>
    private void DrawActiveBreachPanel(SpriteBatch sb, FontSet fonts, Rectangle body, GameWorld world, ref int y)
    {
        var roaming = ScpBreachQuery.GetRoamingEntities(world).ToList();
        // With nothing roaming the whole panel is skipped and y is left unchanged.
        if (roaming.Count == 0)
            return;

        // Counts the extra lines beyond one per roaming entity, using the same conditions as the
        // drawing blocks below, so the card is tall enough for them.
        int rows = 0;
        if (world.Cassie.IsLockdownActive) rows++;
        if (MtfEmergencyRecallSystem.CanRecall(world)) rows++;
        if (world.PerimeterDefense.Active) rows++;
        if (SiteWideFaceCoverOrderSystem.IsActive(world)) rows++;
        if (roaming.Count >= 2) rows++;
        if (world.AbstractCivilianCasualties > 0 || GocObserverSystem.IsActive(world)) rows++;
        if (world.GlobalAnomalyIndex >= 30f) rows++;
        if (GocSatelliteScanSystem.IsScanActive(world)) rows++;
        if (world.GocStrikeCountdown.Active) rows++;
        if (GocInformationSharingSystem.IsActive(world)) rows++;
        if (world.MemeticBreach.IsActive) rows++;
        if (world.ActiveIsolationZones.Count > 0) rows++;
        if (world.BreachDrill.InProgress || world.BreachDrill.HasReadiness(world.GameMinute)) rows++;
        // Closed incident reviews add at most three lines.
        rows += Math.Min(3, world.BreachIncidentArchive.Count(r => r.IsClosed));

        var font = fonts.Small ?? fonts.Primary;
        int line = BriefLineStep(font);
        // Height covers the entity lines plus the counted status lines.
        int panelH = BriefPanelHeight(roaming.Count + rows, line);
        int padX = BriefPadX;

        _ui.DrawPanel(sb, new Rectangle(body.X, y, body.Width, panelH), UiTheme.BgCard);
        (fonts.Tiny ?? fonts.Primary)?.DrawText(sb, "活跃收容突破", new Vector2(body.X + padX, BriefHeaderY(y)), UiTheme.AccentRed);

        int textY = BriefContentY(y);
        foreach (var entity in roaming)
        {
            var def = world.ScpRegistry.Get(entity.ScpDefinitionId);
            int looseDays = BreachEscalationSystem.GetLooseDays(world, entity);
            // Without a registry definition the guard requirement falls back to 1.
            int guards = def != null ? BreachEscalationSystem.GetRequiredGuards(def) : 1;
            string scpLabel = Scp2521TextBanSystem.FilterScpName(world, entity.ScpDefinitionId, def?.Name ?? entity.ScpDefinitionId);
            int stage = entity.EscalationStage;
            // Stages 4 and 5 get named labels; lower stages show the number, clamped up to 1, so a
            // stage of 0 displays as 阶段1 and stage 3 as 阶段3.
            string stageLabel = stage >= 5 ? "阶段5·地表渗透"
                : stage >= 4 ? "阶段4·区域沦陷"
                : stage >= 3 ? $"阶段{stage}"
                : $"阶段{Math.Max(1, stage)}";
            // An unset target yields an empty name; a target id with no matching person yields
            // "—".
            string targetName = entity.HuntTargetPersonId is { } tid
                ? world.Personnel.FirstOrDefault(p => p.Id == tid)?.Name ?? "—"
                : "";
            // The target is only appended when at least two entities roam and a target is set,
            // including the "—" case.
            string teamHint = roaming.Count >= 2 && targetName != ""
                ? $" · 目标 {targetName}"
                : "";
            font?.DrawText(sb,
                $"{scpLabel} · {stageLabel} · 第 {looseDays + 1} 天 · ≥{guards} 安保{teamHint}",
                new Vector2(body.X + padX, textY),
                UiTheme.TextSecondary);
            textY += line;
        }

        // Matches the roaming.Count >= 2 row counted above.
        if (roaming.Count >= 2)
        {
            font?.DrawText(sb, $"协同狩猎 ×{roaming.Count}",
                new Vector2(body.X + padX, textY), UiTheme.AccentAmber);
            textY += line;
        }

        if (world.PerimeterDefense.Active)
        {
            float eta = PerimeterDefenseSystem.GetEstimatedMinutesRemaining(world);
            // HP is truncated to an int, while the ETA is rounded to whole minutes by the F0
            // format.
            font?.DrawText(sb, $"外围防线 HP {(int)world.PerimeterDefense.Hp}% · 约 {eta:F0} 分钟",
                new Vector2(body.X + padX, textY), UiTheme.AccentRed);
            textY += line;
        }

        if (world.AbstractCivilianCasualties > 0 || GocObserverSystem.IsActive(world))
        {
            // When the observer is active its line replaces the casualty line and is drawn red;
            // otherwise the casualty line is drawn amber.
            string civ = GocObserverSystem.IsActive(world)
                ? $"GOC 观察员 · 核武冻结 · 关注 {(int)world.GocAttentionLevel}%"
                : $"民间伤亡 {world.AbstractCivilianCasualties} · GOC 关注 {(int)world.GocAttentionLevel}%";
            font?.DrawText(sb, civ,
                new Vector2(body.X + padX, textY),
                GocObserverSystem.IsActive(world) ? UiTheme.AccentRed : UiTheme.AccentAmber);
            textY += line;
        }

        if (world.GlobalAnomalyIndex >= 30f)
        {
            // Shown from 30 up; 85 and above is red, 75 up to 85 is amber, below that secondary
            // text, so an index of 80 draws amber.
            Color gaiColor = world.GlobalAnomalyIndex >= 85f ? UiTheme.AccentRed
                : world.GlobalAnomalyIndex >= 75f ? UiTheme.AccentAmber
                : UiTheme.TextSecondary;
            font?.DrawText(sb, GocGlobalAnomalyIndexSystem.GetStatusLabel(world), new Vector2(body.X + padX, textY), gaiColor);
            textY += line;
        }

        if (GocSatelliteScanSystem.IsScanActive(world))
        {
            font?.DrawText(sb, $"卫星扫描窗口 · 关注度 {(int)world.SatelliteAttention}%",
                new Vector2(body.X + padX, textY), UiTheme.AccentAmber);
            textY += line;
        }

        if (world.GocStrikeCountdown.Active)
        {
            string ransomHint = GocDiplomaticRansomSystem.HasPendingRansomOffer(world) ? " · PSYCHE 赎金可用" : "";
            // Days left are clamped at 0 so a countdown past its expiry day never shows a negative
            // count.
            font?.DrawText(sb, $"GOC 打击倒计时 · 剩余 {Math.Max(0, world.GocStrikeCountdown.ExpiresDay - world.GameDay)} 日{ransomHint}",
                new Vector2(body.X + padX, textY), UiTheme.AccentRed);
            textY += line;
        }

        if (GocInformationSharingSystem.IsActive(world))
        {
            font?.DrawText(sb, $"GOC 情报共享生效 · 剩余 {GocInformationSharingSystem.GetDaysRemaining(world)} 日",
                new Vector2(body.X + padX, textY), UiTheme.AccentBlue);
            textY += line;
        }

        if (world.MemeticBreach.IsActive)
        {
            font?.DrawText(sb, $"模因突破阶段 {world.MemeticBreach.Stage} · {world.MemeticBreach.ActiveScpId}",
                new Vector2(body.X + padX, textY), UiTheme.AccentPurple);
            textY += line;
        }

        if (world.ActiveIsolationZones.Count > 0)
        {
            // Shows how many isolation zones have finished deploying out of all active zones, e.g.
            // 1/3.
            int deployed = world.ActiveIsolationZones.Count(z => z.DeployComplete);
            font?.DrawText(sb, $"临时封锁圈 {deployed}/{world.ActiveIsolationZones.Count}",
                new Vector2(body.X + padX, textY), UiTheme.AccentBlue);
            textY += line;
        }

        // A drill in progress takes precedence over readiness, so only one of the two lines is
        // drawn, matching the single row counted for either.
        if (world.BreachDrill.InProgress)
        {
            long rem = Math.Max(0, world.BreachDrill.CompletesAtMinute - world.GameMinute);
            font?.DrawText(sb, $"突破演习进行中 · 剩余 {rem} 分钟", new Vector2(body.X + padX, textY), UiTheme.AccentBlue);
            textY += line;
        }
        else if (world.BreachDrill.HasReadiness(world.GameMinute))
        {
            int days = BreachChaosSystem.GetReadinessDaysRemaining(world);
            font?.DrawText(sb, $"突破响应就绪 · {days} 游戏日", new Vector2(body.X + padX, textY), UiTheme.AccentGreen);
            textY += line;
        }

        // Only the first three archive entries are examined and open ones are skipped, so fewer
        // than three review lines can appear.
        foreach (var review in world.BreachIncidentArchive.Take(3))
        {
            if (!review.IsClosed)
                continue;
            font?.DrawText(sb, $"复盘 · {review.ScpName} · 阶段{review.PeakEscalationStage}", new Vector2(body.X + padX, textY), UiTheme.TextSecondary);
            textY += line;
        }

        if (SiteWideFaceCoverOrderSystem.IsActive(world))
        {
            // Minutes left are the difference between the order's end minute and the current game
            // minute.
            long remaining = world.SiteWideFaceCoverOrder.ActiveUntilMinute - world.GameMinute;
            font?.DrawText(sb, $"全站蒙眼令 · 剩余 {remaining} 分钟", new Vector2(body.X + padX, textY), UiTheme.AccentPurple);
            textY += line;
        }

        if (world.Cassie.IsLockdownActive)
        {
            font?.DrawText(sb, "全站封锁中", new Vector2(body.X + padX, textY), UiTheme.AccentAmber);
            textY += line;
        }
        // Last line of the card, so textY is not advanced afterwards.
        if (MtfEmergencyRecallSystem.CanRecall(world))
            font?.DrawText(sb, "CASSIE → 紧急 MTF 召回可用", new Vector2(body.X + padX, textY), UiTheme.AccentGreen);
        // Advances the caller's y past this card plus a scaled 12-pixel gap.
        y += panelH + UiScale.S(12);
    }

    /// <summary>
    /// Draws a fixed-height card with the observed-feed count, the vacant-post alert count and a
    /// button for the monitoring wall, only when the wall is available.
    /// </summary>
    private void DrawObservationMonitoringPanel(SpriteBatch sb, FontSet fonts, Rectangle body, GameWorld world, ref int y)
    {
        if (!MonitoringWallQuery.IsWallAvailable(world))
            return;

        var feeds = MonitoringWallQuery.GetFeeds(world);
        int vacant = MonitoringWallQuery.CountVacantAlerts(world);
        int panelH = UiScale.S(72);
        int padX = BriefPadX;

        _ui.DrawPanel(sb, new Rectangle(body.X, y, body.Width, panelH), UiTheme.BgCard);
        (fonts.Tiny ?? fonts.Primary)?.DrawText(sb, "观察监控", new Vector2(body.X + padX, BriefHeaderY(y)), UiTheme.TextAccent);
        int textY = BriefContentY(y);
        (fonts.Small ?? fonts.Primary)?.DrawText(
            sb,
            $"观察 SCP: {feeds.Count} · 缺岗告警: {vacant}",
            new Vector2(body.X + padX, textY),
            vacant > 0 ? UiTheme.AccentRed : UiTheme.TextSecondary);

        // The button sits a scaled 22 pixels below the summary line, and its rectangle is kept in
        // a field along with being drawn.
        _monitoringWallBtnRect = new Rectangle(body.X + padX, textY + UiScale.S(22), UiScale.S(120), UiScale.S(26));
        _ui.DrawButton(sb, fonts, _monitoringWallBtnRect, "监控墙 (F3)", _hit.Hover(_monitoringWallBtnRect), _monitoringWall.IsOpen, true, UiTheme.AccentBlue);
        y += panelH + UiScale.S(12);
    }

    /// <summary>
    /// Draws the breach drill card with a status line and a full-width button.
    /// </summary>
    private void DrawBreachDrillPanel(SpriteBatch sb, FontSet fonts, Rectangle body, GameWorld world, ref int y)
    {
        var drill = world.BreachDrill;
        // The card appears while a drill runs, while readiness lasts, when a drill can be
        // scheduled, or when scheduling is blocked with a reason and no SCP is roaming.
        bool show = drill.InProgress || drill.HasReadiness(world.GameMinute)
            || BreachSimulationDrillSystem.CanSchedule(world)
            || (!string.IsNullOrEmpty(BreachSimulationDrillSystem.GetUnavailableReason(world))
                && ScpBreachQuery.CountRoamingEntities(world) == 0);
        if (!show)
            return;

        var font = fonts.Small ?? fonts.Primary;
        var header = fonts.Tiny ?? fonts.Primary;
        int panelH = UiScale.S(88);
        int padX = BriefPadX;
        _ui.DrawPanel(sb, new Rectangle(body.X, y, body.Width, panelH), UiTheme.BgCard);
        header?.DrawText(sb, "突破模拟演习", new Vector2(body.X + padX, BriefHeaderY(y)), UiTheme.TextAccent);

        string status;
        // Status follows the same priority as the visibility check: in progress, then readiness,
        // then schedulable, then the unavailable reason.
        if (drill.InProgress)
        {
            long rem = Math.Max(0, drill.CompletesAtMinute - world.GameMinute);
            status = $"演习进行中 · 剩余 {rem} 分钟 · {3} 安保参演";
        }
        else if (drill.HasReadiness(world.GameMinute))
        {
            status = $"响应就绪 · 剩余 {BreachChaosSystem.GetReadinessDaysRemaining(world)} 游戏日 · 失效首 {60} 分钟混乱降低";
        }
        else if (BreachSimulationDrillSystem.CanSchedule(world))
        {
            // The cost, duration and readiness values are fixed literals here; N0 formats the cost
            // with group separators and no decimals.
            status = $"¥{65000m:N0} · {90} 分钟 · 就绪 {28} 日";
        }
        else
        {
            status = BreachSimulationDrillSystem.GetUnavailableReason(world);
        }

        font?.DrawText(sb, status, new Vector2(body.X + padX, y + UiScale.S(24)), UiTheme.TextSecondary);

        var btnRect = new Rectangle(body.X + padX, y + UiScale.S(52), body.Width - padX * 2, UiScale.S(28));
        _breachDrillRect = btnRect;
        // The button's usable flag depends only on CanSchedule, independent of the label chosen
        // below.
        bool canUse = BreachSimulationDrillSystem.CanSchedule(world);
        _ui.DrawButton(sb, fonts, btnRect, drill.InProgress ? "演习进行中" : drill.HasReadiness(world.GameMinute) ? "响应就绪" : "安排突破演习", canUse, _hit.Hover(btnRect), true);
        // This card uses a smaller scaled 8-pixel gap than the other panels.
        y += panelH + UiScale.S(8);
    }

    /// <summary>
    /// Collects one text line per active C.A.S.S.I.E response protocol and sizes the card from the
    /// line count.
    /// </summary>
    private void DrawCassieStatusPanel(SpriteBatch sb, FontSet fonts, Rectangle body, GameWorld world, ref int y)
    {
        var cassie = world.Cassie;
        var state = cassie.ResponseState;
        long minute = world.GameMinute;
        var lines = new List<string>();

        // When disabled, the offline line is the only entry and no protocol lines are checked.
        if (!cassie.Enabled)
        {
            lines.Add("C.A.S.S.I.E 系统离线");
        }
        else
        {
            if (cassie.IsLockdownActive)
                lines.Add("全站封锁：生效中");
            if (state.LoadSheddingActive)
                lines.Add("负荷削减：非关键设施已降载");
            // Active emergency power is reported in preference to cooldown, so at most one power
            // line appears.
            if (state.IsEmergencyPowerActive(minute))
            {
                long remain = state.EmergencyPowerUntil - minute;
                lines.Add($"备用电力：+{state.EmergencyPowerBoost}（剩余 {remain} 分钟）");
            }
            else if (state.IsEmergencyPowerOnCooldown(minute))
            {
                // Cooldown minutes count down to EmergencyPowerAvailableAfter.
                long remain = state.EmergencyPowerAvailableAfter - minute;
                lines.Add($"备用电力：冷却中（{remain} 分钟后可再次启动）");
            }
            if (state.SealedCorridorCells.Count > 0)
                lines.Add($"区域隔离：{state.SealedCorridorCells.Count} 处走廊已封锁");
            if (state.StabilizedRooms.Count > 0)
                lines.Add($"收容稳压：{state.StabilizedRooms.Count} 处单元临时稳压中");
        }

        // Guarantees at least one line, so this panel is always drawn.
        if (lines.Count == 0)
            lines.Add("C.A.S.S.I.E 待命，无活跃响应协议");

        var font = fonts.Small ?? fonts.Primary;
        int line = BriefLineStep(font);
        int panelH = BriefPanelHeight(lines.Count, line);
        int padX = BriefPadX;
        _ui.DrawPanel(sb, new Rectangle(body.X, y, body.Width, panelH), UiTheme.BgCard);
        (fonts.Tiny ?? fonts.Primary)?.DrawText(sb, "C.A.S.S.I.E 响应状态", new Vector2(body.X + padX, BriefHeaderY(y)), UiTheme.TextAccent);
        int textY = BriefContentY(y);
        foreach (var text in lines)
        {
            font?.DrawText(sb, $"· {text}", new Vector2(body.X + padX, textY), UiTheme.TextSecondary);
            textY += line;
        }
        // Advances y past the card plus a scaled 12-pixel gap.
        y += panelH + UiScale.S(12);
    }

    private void DrawBriefing(SpriteBatch sb, FontSet fonts, Rectangle body, GameWorld world)
    {
        // Mobile gets the full briefing and returns; other platforms draw only the site-status
        // view.
        if (GamePlatform.IsMobile)
        {
            DrawBriefingFull(sb, fonts, body, world);
            return;
        }

        DrawBriefingSiteStatus(sb, fonts, body, world);
    }
}
