/*
 * Draws stacked briefing cards from read-only world state: zone occupancy, chemical-seal and
 * warhead protocol status, and vertical links with surface facilities. Each panel method shares a
 * ref y cursor with its caller; it draws a card at y, sized as header block plus rows times row
 * step plus bottom padding, then moves y below the card plus a scaled 12 gap. So the order in
 * which the caller invokes the methods sets the order of the cards. The protocol card draws
 * nothing and leaves y unchanged when no protocol is active, pending or cooling down.
 */
using System;
using System.Linq;
using FontStashSharp;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FendeZa.Core;
using FendeZa.Core.Build;
using FendeZa.Core.Events;
using FendeZa.Core.RandomCrises;
using FendeZa.Core.Research;
using FendeZa.Core.Warhead;
using FendeZa.Core.Simulation;

namespace FendeZa.UI;

public sealed partial class GameUi
{
    /// <summary>
    /// Row step is the larger of a scaled 18 and the font's 16-size line height, so small fonts
    /// still get at least 18 scaled units per row.
    /// </summary>
    private static int BriefLineStep(SpriteFontBase font) => Math.Max(UiScale.S(18), UiText.LineHeight(font, 16));
    /// 区块底沿距末行基线的留白。
    private static int BriefPanelPadBottom => UiScale.S(10);

    /// 分区高度 = 顶沿 + N 行步进 + 底沿留白。
    private static int BriefPanelHeight(int contentRows, int rowStep) =>
        BriefPanelHeaderBlock + contentRows * rowStep + BriefPanelPadBottom;

    /// 分区态势单行 = 文字行高 + 间距 + 进度条 4px + 留白。
    private static int BriefZoneRowStep(SpriteFontBase font) =>
        UiText.LineHeight(font, 14) + UiScale.S(2) + UiScale.S(4) + UiScale.S(4);

    /// 默认缩放下面板区单行估算。
    private static int BriefZoneRowStepEstimate() => UiScale.S(14) + UiScale.S(10);

    /// <summary>
    /// Draws one row per zone, each with a label line and a thin occupancy bar placed by
    /// BriefZoneRowStep's layout.
    /// </summary>
    private void DrawZoneStatusPanel(SpriteBatch sb, FontSet fonts, Rectangle body, GameWorld world, ref int y)
    {
        // The fixed array sets both the drawing order and the four-row card height.
        var zones = new[] { SiteZone.Administrative, SiteZone.Entrance, SiteZone.LightContainment, SiteZone.HeavyContainment };
        var small = fonts.Small ?? fonts.Primary;
        int zoneStep = BriefZoneRowStep(small);
        int panelH = BriefPanelHeight(zones.Length, zoneStep);
        int padX = BriefPadX;
        _ui.DrawPanel(sb, new Rectangle(body.X, y, body.Width, panelH), UiTheme.BgCard);
        (fonts.Tiny ?? fonts.Primary)?.DrawText(sb, "站点分区态势", new Vector2(body.X + padX, BriefHeaderY(y)), UiTheme.TextAccent);
        int ly = BriefContentY(y);
        foreach (var z in zones)
        {
            // A zone without capacity still takes a full row with no bar, so the rows stay aligned
            // with the height computed from all four zones.
            if (!ZoneDensitySystem.HasZoneCapacity(world, z))
            {
                small?.DrawText(sb, SiteZoneHelper.GetDisplayName(z) + " · 未划分", new Vector2(body.X + padX, ly), UiTheme.TextMuted);
                ly += zoneStep;
                continue;
            }

            // The label truncates the ratio and can go past 100: 0.699 shows 69% and 1.2 shows
            // 120%. The bar is capped at full by Math.Min.
            double ratio = ZoneDensitySystem.GetOccupancyRatio(world, z);
            bool review = ZoneDensityHardCapSystem.IsUnderDensityReview(world, z);
            string suffix = review ? " · O5审查中" : "";
            // The entrance zone turns red once it is above 70% occupancy, while other zones only
            // turn amber there. The >= 0.95 branch gives the same amber as the > 0.7 branch.
            Color clr = review ? UiTheme.AccentRed
                : z == SiteZone.Entrance && ratio > 0.7 ? UiTheme.AccentRed
                : ratio >= 0.95 ? UiTheme.AccentAmber
                : ratio > 0.7 ? UiTheme.AccentAmber
                : UiTheme.TextSecondary;
            small?.DrawText(sb, $"{SiteZoneHelper.GetDisplayName(z)} · 占用 {(int)(ratio * 100)}%{suffix}",
                new Vector2(body.X + padX, ly), clr);
            // The bar sits a scaled 2 below the text line and is 4 tall, which matches the 2 and
            // the first 4 summed in BriefZoneRowStep.
            int tiny = UiText.LineHeight(small, 14);
            _ui.DrawProgressBar(sb, new Rectangle(body.X + padX, ly + tiny + UiScale.S(2), body.Width - padX * 2, UiScale.S(4)),
                (float)Math.Min(1, ratio), clr);
            ly += zoneStep;
        }
        // Moving y past this card and its gap lets the next panel start below it.
        y += panelH + UiScale.S(12);
    }

    private void DrawFacilityProtocolPanel(SpriteBatch sb, FontSet fonts, Rectangle body, GameWorld world, ref int y)
    {
        var wh = world.WarheadProtocol;
        var seal = world.ChemicalSeal;
        // A warhead section is needed while the countdown runs, while manual cooldown lasts, or
        // while a launch authorization is pending.
        bool hasWh = wh.Active || world.GameMinute < wh.ManualCooldownUntil || world.WarheadLaunchAuth.IsPending;
        bool hasSeal = seal.Active || world.GameMinute < seal.ManualCooldownUntil;
        if (!hasWh && !hasSeal)
            return;

        var rows = new System.Collections.Generic.List<string>();
        if (seal.Active)
        {
            // The minutes left are turned into seconds before truncation, so fractional minutes
            // survive. For example, 90.5 minutes gives 5430 s, shown as 01:30:30. A past end
            // clamps to 00:00:00.
            int sec = Math.Max(0, (int)((seal.CountdownEndMinute - world.GameMinute) * 60));
            int h = sec / 3600;
            int m = sec % 3600 / 60;
            int s = sec % 60;
            rows.Add($"化学封存协议：{h:00}:{m:00}:{s:00}");
            rows.Add("编内人员须撤至地表");
        }
        else if (world.GameMinute < seal.ManualCooldownUntil)
        {
            // At 1440 minutes per day with integer division, 2000 minutes left shows 1 day, and
            // under 1440 shows 0 days.
            long daysLeft = (seal.ManualCooldownUntil - world.GameMinute) / 1440L;
            rows.Add($"化学封存冷却：{daysLeft} 天");
        }

        if (wh.Active)
        {
            long endMinute = wh.CountdownEndMinute;
            // The clamp is applied to minutes before multiplying by 60. For example, 75 minutes
            // gives 4500 s, shown as 01:15:00.
            long secTotal = Math.Max(0, endMinute - world.GameMinute) * 60;
            long h = secTotal / 3600;
            long m = secTotal % 3600 / 60;
            long s = secTotal % 60;
            // Salvo mode gets a fixed label. Otherwise the first launch-order entry is looked up
            // in the registry, and the generic label is used if the lookup yields null.
            string typeName = wh.Mode == WarheadProtocolMode.O5Salvo
                ? "O5 全面毁灭协议"
                : world.WarheadRegistry.Get(wh.LaunchOrder.FirstOrDefault())?.DisplayName ?? "核弹协议";
            rows.Add($"{typeName}：{h:00}:{m:00}:{s:00}");
            // The salvo list appears only when more than one entry is queued.
            if (wh.LaunchOrder.Count > 1)
                rows.Add("齐射：" + string.Join(" · ", wh.LaunchOrder));
            var firstMark = wh.ActiveWarheads.FirstOrDefault();
            // Only the first active warhead's target sector is shown.
            if (firstMark?.TargetSectorKey is { } sk)
                rows.Add("目标扇区：" + SectorFallenSystem.FormatSectorKey(sk));
            rows.Add("全员立即进入行政避难所");
        }
        else if (world.WarheadLaunchAuth.IsPending)
        {
            var auth = world.WarheadLaunchAuth;
            string pendingName = auth.PendingKind == WarheadLaunchPendingKind.O5Salvo
                ? "O5 齐射"
                : world.WarheadRegistry.Get(auth.PendingWarheadType)?.DisplayName ?? "核弹";
            rows.Add("双密钥授权中：" + pendingName);
            if (auth.TargetSectorKey is { } pk)
                rows.Add("目标：" + SectorFallenSystem.FormatSectorKey(pk));
            // The next-step hint depends on whether the director has already confirmed.
            rows.Add(auth.DirectorConfirmed ? "待 CASSIE 联签或 O5 密钥" : "待主管授权");
        }
        else if (world.GameMinute < wh.ManualCooldownUntil)
        {
            long daysLeft = (wh.ManualCooldownUntil - world.GameMinute) / 1440L;
            rows.Add($"手动核弹冷却：{daysLeft} 天");
        }

        if (rows.Count == 0)
            return;

        var small = fonts.Small ?? fonts.Primary;
        int protoStep = BriefLineStep(small);
        int panelH = BriefPanelHeight(rows.Count, protoStep);
        int padX = BriefPadX;
        // The accent is amber only while the seal countdown runs. During seal cooldown the accent
        // stays red even though the title says facility protocol.
        var accent = seal.Active ? UiTheme.AccentAmber : UiTheme.AccentRed;
        // Any seal activity or seal cooldown switches the title to the facility label, even when
        // warhead rows follow.
        string title = seal.Active || world.GameMinute < seal.ManualCooldownUntil ? "设施协议" : "核弹协议";
        _ui.DrawPanel(sb, new Rectangle(body.X, y, body.Width, panelH), UiTheme.BgCard);
        (fonts.Tiny ?? fonts.Primary)?.DrawText(sb, title, new Vector2(body.X + padX, BriefHeaderY(y)), accent);
        int ly = BriefContentY(y);
        foreach (var row in rows)
        {
            small?.DrawText(sb, "· " + row, new Vector2(body.X + padX, ly), UiTheme.TextSecondary);
            ly += protoStep;
        }
        y += panelH + UiScale.S(12);
    }

    private void DrawVerticalLinkPanel(SpriteBatch sb, FontSet fonts, Rectangle body, GameWorld world, ref int y)
    {
        var report = VerticalLinkSystem.Analyze(world);
        // The connectivity score is truncated to a percent. For example, 0.687 gives 68, which is
        // amber: green needs 70 or more, amber covers 40 to 69, and red is below 40.
        int score = (int)(VerticalLinkSystem.GetConnectivityScore(world) * 100);
        bool helipad = GateSystem.HasGate(world, "room.surface.helipad");
        // Extraction counts as ready only if some powered room's definition carries the Evacuation
        // tag. Rooms with unknown definitions count as untagged.
        bool extract = world.GetAllRoomsWithFloor().Any(p =>
            p.Room.Powered && (world.RoomRegistry.GetRoom(p.Room.DefinitionId)?.Tags.HasFlag(RoomTags.Evacuation) ?? false));
        int shelters = GetRoomsCount(world, RoomTags.Shelter);
        var small = fonts.Small ?? fonts.Primary;
        int linkStep = BriefLineStep(small);
        // The card is sized for exactly five rows, one per DrawText call below.
        int panelH = BriefPanelHeight(5, linkStep);
        int padX = BriefPadX;
        _ui.DrawPanel(sb, new Rectangle(body.X, y, body.Width, panelH), UiTheme.BgCard);
        (fonts.Tiny ?? fonts.Primary)?.DrawText(sb, "站点垂直与地表设施", new Vector2(body.X + padX, BriefHeaderY(y)), UiTheme.TextAccent);
        int ly = BriefContentY(y);
        small?.DrawText(sb, $"连通率 {score}% · 全链 {report.FullChains} · 部分 {report.PartialChains}",
            new Vector2(body.X + padX, ly), score >= 70 ? UiTheme.AccentGreen : score >= 40 ? UiTheme.AccentAmber : UiTheme.AccentRed);
        ly += linkStep;
        small?.DrawText(sb,
            $"竖井：电梯 {report.ElevatorShafts} · 楼梯 {report.StairShafts}{ElevatorFailureWaveSystem.GetBriefingSuffix(world)}{(report.SurfaceToDeepViaGateD ? " · GATE D 深层链" : "")}",
            new Vector2(body.X + padX, ly), UiTheme.TextSecondary);
        ly += linkStep;
        small?.DrawText(sb,
            $"地表：{(helipad ? "停机坪" : "—")} · {(extract ? "撤离就绪" : "—")} · 避难所 {shelters}",
            new Vector2(body.X + padX, ly), UiTheme.TextSecondary);
        ly += linkStep;
        // Attention at 85 or above is red and 60 or above is amber. The same 60 threshold adds the
        // surface-activity warning suffix.
        var attnClr = world.SatelliteAttention >= 85 ? UiTheme.AccentRed
            : world.SatelliteAttention >= 60 ? UiTheme.AccentAmber
            : UiTheme.TextSecondary;
        small?.DrawText(sb,
            $"卫星关注度 {(int)world.SatelliteAttention}%{(world.SatelliteAttention >= 60f ? " · 控制地表活动" : "")}",
            new Vector2(body.X + padX, ly), attnClr);
        ly += linkStep;
        small?.DrawText(sb,
            $"层间：地表↔中层 {(report.SurfaceToMiddleLinked ? "通" : "断")} · 中层↔深层 {(report.MiddleToDeepLinked ? "通" : "断")}",
                new Vector2(body.X + padX, ly), UiTheme.TextSecondary);
        y += panelH + UiScale.S(12);
    }

    /// <summary>
    /// Counts powered rooms whose definition has the tag. Rooms whose definition lookup returns
    /// null are skipped.
    /// </summary>
    private static int GetRoomsCount(GameWorld world, RoomTags tag) =>
        world.GetAllRooms().Count(r => r.Powered &&
            (world.RoomRegistry.GetRoom(r.DefinitionId)?.Tags.HasFlag(tag) ?? false));
}
