/*
 * Runs the C.A.S.S.I.E tab of the game UI: a per-frame update that hit-tests clicks, draw routines
 * for the power and protocol-script cards, static height calculators for those cards, and a
 * contextual subtitle hint. Layout is a vertical stack driven by one running y cursor. Each panel
 * takes the current y and returns the y where the next panel starts. The height calculators derive
 * sizes from world state, such as shed-order length, rule count, unlock flags and active alerts,
 * so that the update pass and the draw pass place every card at the same offsets.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FendeZa.Audio;
using FendeZa.Core.Build;
using FendeZa.Core.Containment;
using FendeZa.Core.Cassie;
using FendeZa.Core.Cassie.Protocol;
using FendeZa.Core.Personnel;
using FendeZa.Core.Research;
using FendeZa.Core.Simulation;
using FendeZa.Input;
using FendeZa.Platform.Account;
using FendeZa.Platform.Multiplayer;
using FendeZa.Platform.Steam;
using FendeZa.Rendering;

namespace FendeZa.UI;

public sealed partial class GameUi
{
    /// <summary>
    /// Switch arms are tested top to bottom and the first match wins, so in the Build tab the
    /// zone-paint hint takes precedence over build and demolish hints; null means no subtitle is
    /// shown.
    /// </summary>
    private string? GetSubtitle(GameWorld world, BuildController build)
    {
        return ActiveTab switch
        {
            DepartmentTab.Build when IsZonePaintActive => "左键涂抹区域 · 右键退出",
            DepartmentTab.Build when build.IsBuildMode => "左键放置 · R 旋转 · 右键取消",
            DepartmentTab.Build when build.IsDemolishMode => "点击设施拆除（回收部分造价）",
            DepartmentTab.Research when world.ActiveResearchProgress.Count > 0 => "研究进行中",
            DepartmentTab.Containment when _selectedScpId != null => "点击收容室完成分配",
            DepartmentTab.Cassie when _cassiePendingConfirmId != null => "再次点击确认执行",
            _ => null
        };
    }

    private void UpdateCassie(Rectangle body, GameWorld world)
    {
        // The cursor starts 4 units below the body top and is shifted up by the scroll offset;
        // rows pushed outside the body are filtered by IsVisible before any click test.
        int y = body.Y + 4 - _scrollOffset;
        var toggle = CassiePanelLayout.Toggle(body, y);
        if (IsVisible(body, toggle) && _hit.Click(toggle))
        {
            // The previous state is captured before flipping so the branch reacts to the
            // transition: only switching off applies offline effects to the world.
            var wasOn = world.Cassie.Enabled;
            world.Cassie.Enabled = !wasOn;
            if (wasOn)
            {
                world.Cassie.ApplyOfflineEffects(world);
                // The status text depends on whether a facility protocol or warhead evacuation is
                // running, the case in which lockdown orders stay in force after going offline.
                SetStatus(world.FacilityProtocol.Active || world.WarheadProtocol.EvacuationActive
                        ? "C.A.S.S.I.E 系统已离线（协议执行中，封锁指令未解除）。"
                        : "C.A.S.S.I.E 系统已离线，封锁与避难指令已解除。", 4f);
            }
            else
            {
                SetStatus("C.A.S.S.I.E 系统已启用。", 4f);
            }
        }

        y = CassiePanelLayout.AfterToggleY(y);
        var statusLines = BuildCassieStatusLines(world);
        // Status block height is a 22-unit header plus one text line per status entry plus 8
        // padding, using the Tiny font's line height or Primary when Tiny is absent; for example
        // three lines at a 14-unit line height give S(22) + 42 + S(8), and the next line adds
        // another 8-unit gap.
        int statusBlockH = UiScale.S(22) + statusLines.Count * UiText.LineHeight(_currentFonts?.Tiny ?? _currentFonts?.Primary) + UiScale.S(8);
        y += statusBlockH + UiScale.S(8);
        // Each sub-panel consumes the cursor and returns the next y, so these calls must stay in
        // the same order the draw pass uses or clicks will land on the wrong card.
        y = UpdatePowerNetworkPanel(body, world, y);
        y = UpdateProtocolScriptPanel(body, world, y);
        y = UpdateCassieWaveBPanel(body, world, y);
        y = UpdateCassieWaveCPanel(body, world, y);

        string? lastCat = null;
        foreach (var cmd in CassieManualCommandSystem.GetCommands())
        {
            // A category header (8 gap plus 20 heading) is reserved whenever the category changes
            // from the previous command, so a category that reappears later in the list gets a
            // second header.
            if (cmd.Category != lastCat)
            {
                lastCat = cmd.Category;
                y += UiScale.S(8);
                y += UiScale.S(20);
            }
            // Command buttons are 48 units tall on a 52-unit stride, leaving a 4-unit gap between
            // rows.
            var rect = new Rectangle(body.X, y, body.Width, UiScale.S(48));
            if (IsVisible(body, rect) && _hit.Click(rect))
                HandleCassieCommandClick(world, cmd);

            y += UiScale.S(52);
        }
    }

    private static int GetPowerNetworkPanelHeight(GameWorld world)
    {
        // Ensuring the default shed order first means the row count below reflects a populated
        // order rather than an empty one.
        world.PowerNetwork.EnsureDefaultShedOrder();
        var net = world.PowerNetwork;
        // Three always-present 16-unit info lines plus two 24-unit bus rows; each conditional
        // block below adds one more 16-unit line when its matching line is drawn.
        var extra = UiScale.S(16) * 3 + UiScale.S(24) * 2;
        if (DieselReserveSystem.HasInstalledMainGridSource(world) && net.DieselFuelCapacity > 0f)
            extra += UiScale.S(16);
        if (net.BlackStart != BlackStartPhase.Idle)
            extra += UiScale.S(16);
        if (PowerAnomalyDetectionSystem.IsAnomalyActive(world))
            extra += UiScale.S(16);
        if (PowerlineAgingSystem.CountShortedSegments(world) > 0)
            extra += UiScale.S(16);
        // Total is header 22, 24 per shed category, 56 fixed, the extra lines and 12 padding; for
        // five categories and no conditional lines that is roughly 22 + 120 + 56 + 96 + 12 = 306
        // before scaling.
        return UiScale.S(22) + net.ShedOrder.Count * UiScale.S(24) + UiScale.S(56) + extra
            + UiScale.S(12);
    }

    /// <summary>
    /// Only renders; the returned y advances by the full panel height plus 8 even when the card is
    /// off-screen, keeping later panels aligned with the update pass.
    /// </summary>
    private int DrawPowerNetworkPanel(SpriteBatch sb, FontSet fonts, Rectangle body, GameWorld world, int y)
    {
        var net = world.PowerNetwork;
        net.EnsureDefaultShedOrder();
        int panelH = GetPowerNetworkPanelHeight(world);
        var r = new Rectangle(body.X, y, body.Width, panelH);
        if (IsVisible(body, r))
        {
            _ui!.DrawPanel(sb, r, UiTheme.BgCard);
            (fonts.Tiny ?? fonts.Primary)?.DrawText(sb, "配电优先级", new Vector2(body.X + 12, y + UiScale.S(6)),
                UiTheme.TextAccent);

            _helpTip.DrawChip(_ui!, sb, fonts, _hit, body.Right - UiScale.S(28), y + UiScale.S(4),
                "列表越靠上，电力不足时越先断电。可调 ▲▼。", "pwr-shed");

            int sy = y + UiScale.S(24);
            for (int i = 0; i < net.ShedOrder.Count; i++)
            {
                var cat = net.ShedOrder[i];
                var rowR = new Rectangle(body.X, sy, body.Width, UiScale.S(22));
                if (IsVisible(body, rowR))
                {
                    var label = $"{i + 1}. {PowerShedCategoryHelper.GetDisplayName(cat)}";
                    // A category is drawn in red while it is among the categories currently cut
                    // off.
                    var color = net.ShedCategoriesApplied.Contains(cat)
                        ? UiTheme.AccentRed
                        : UiTheme.TextSecondary;
                    (fonts.Tiny ?? fonts.Primary)?.DrawText(sb, label, new Vector2(body.X + 12, sy + 2), color);

                    var upR = new Rectangle(body.Right - UiScale.S(52), sy, UiScale.S(22), UiBtnH);
                    var downR = new Rectangle(body.Right - UiScale.S(26), sy, UiScale.S(22), UiBtnH);
                    // The up arrow is disabled on the first row and the down arrow on the last, so
                    // reordering can never move past either end.
                    _ui.DrawButton(sb, fonts, upR, "▲", _hit.Hover(upR), false, enabled: i > 0);
                    _ui.DrawButton(sb, fonts, downR, "▼", _hit.Hover(downR), false, enabled: i < net.ShedOrder.Count - 1);
                }

                sy += UiScale.S(24);
            }

            int ty = sy + UiScale.S(4);
            if (DieselReserveSystem.HasInstalledMainGridSource(world) && net.DieselFuelCapacity > 0f)
            {
                // Fuel is shown as in use when emergency diesel mode is on or HCZ shedding is
                // forced; otherwise the label notes that the main grid is online and fuel is not
                // consumed.
                var active = DieselReserveSystem.IsEmergencyDieselMode(world) || net.ForceHczShedding;
                var dieselCol = active ? UiTheme.AccentAmber : UiTheme.TextSecondary;
                var dieselLabel = active
                    ? $"应急发电燃料 {(int)net.DieselFuelReserve}/{(int)net.DieselFuelCapacity}（主网离线中）"
                    : $"应急发电燃料 {(int)net.DieselFuelReserve}/{(int)net.DieselFuelCapacity}（主网在线，不消耗）";
                (fonts.Tiny ?? fonts.Primary)?.DrawText(sb, dieselLabel, new Vector2(body.X + 12, ty),
                    dieselCol);
                ty += UiScale.S(16);
            }

            if (net.BlackStart != BlackStartPhase.Idle)
            {
                (fonts.Tiny ?? fonts.Primary)?.DrawText(sb,
                    $"黑启动阶段：{BlackStartPhaseHelper.GetDisplayName(net.BlackStart)}",
                    new Vector2(body.X + 12, ty),
                    UiTheme.AccentAmber);
                ty += UiScale.S(16);
            }

            var gap = net.ProjectedPowerGap;
            // A positive gap is a projected shortfall, shown with a plus sign and turning red
            // above 50; zero or negative is shown as a surplus by absolute value, so -30 reads as
            // a surplus of 30.
            var gapColor = gap > 50 ? UiTheme.AccentRed : UiTheme.TextSecondary;
            (fonts.Tiny ?? fonts.Primary)?.DrawText(sb,
                gap > 0 ? $"月末预测缺口：+{gap}" : $"月末预测余量：{Math.Abs(gap)}",
                new Vector2(body.X + 12, ty),
                gapColor);
            ty += UiScale.S(16);

            var disabledR = EmpAftermathSystem.CountDisabledRelays(world);
            (fonts.Tiny ?? fonts.Primary)?.DrawText(sb,
                disabledR > 0 ? $"离线中继：{disabledR} 处（EMP/跳闸）" : "离线中继：无",
                new Vector2(body.X + 12, ty),
                disabledR > 0 ? UiTheme.AccentAmber : UiTheme.TextSecondary);
            ty += UiScale.S(16);

            var shortedSegs = PowerlineAgingSystem.CountShortedSegments(world);
            (fonts.Tiny ?? fonts.Primary)?.DrawText(sb,
                shortedSegs > 0 ? $"老化短路电缆：{shortedSegs} 处" : "电缆老化：无短路",
                new Vector2(body.X + 12, ty),
                shortedSegs > 0 ? UiTheme.AccentRed : UiTheme.TextSecondary);
            ty += UiScale.S(16);

            if (PowerAnomalyDetectionSystem.IsAnomalyActive(world))
            {
                (fonts.Tiny ?? fonts.Primary)?.DrawText(sb, "异常耗电：曲线偏高，建议排查",
                    new Vector2(body.X + 12, ty),
                    UiTheme.AccentRed);
                ty += UiScale.S(16);
            }

            // Middle and Deep rows together account for the two 24-unit rows reserved in the height
            // calculation.
            DrawBusSwitchRow(sb, fonts, body, world, SiteFloor.Middle, ref ty);
            DrawBusSwitchRow(sb, fonts, body, world, SiteFloor.Deep, ref ty);
        }

        return y + panelH + UiScale.S(8);
    }

    /// <summary>
    /// Draws one floor's bus source with a switch button and advances the shared cursor by 24
    /// through the ref parameter.
    /// </summary>
    private void DrawBusSwitchRow(SpriteBatch sb, FontSet fonts, Rectangle body, GameWorld world, SiteFloor floor, ref int infoY)
    {
        var bus = BackupBusSwitchingSystem.GetBusSource(world, floor);
        var label = $"{SiteFloorHelper.GetDisplayName(floor)}母线：{FloorBusSourceHelper.GetDisplayName(bus)}";
        (fonts.Tiny ?? fonts.Primary)?.DrawText(sb, label, new Vector2(body.X + 12, infoY + 2), UiTheme.TextSecondary);
        var swR = new Rectangle(body.Right - UiScale.S(56), infoY, UiScale.S(48), UiBtnH);
        _ui!.DrawButton(sb, fonts, swR, "切换", _hit.Hover(swR), false);
        infoY += UiScale.S(24);
    }

    private static int GetProtocolScriptPanelHeight(GameWorld world)
    {
        // When scripting is locked the card is a fixed 56 units, just the title and a lock notice.
        if (!CassieProtocolScriptSystem.IsScriptingUnlocked(world))
            return UiScale.S(56);

        var rules = world.CassieProtocol.Rules;
        // Space below the rule rows: 72 units plus three 28-unit rows, reserved regardless of rule
        // count.
        var scopeH = UiScale.S(72) + UiScale.S(28) * 3;
        return UiScale.S(22) + rules.Count * UiScale.S(28) + scopeH + UiScale.S(12);
    }

    private int DrawProtocolScriptPanel(SpriteBatch sb, FontSet fonts, Rectangle body, GameWorld world, int y)
    {
        int panelH = GetProtocolScriptPanelHeight(world);
        var r = new Rectangle(body.X, y, body.Width, panelH);
        // Off-screen cards return the same next y as drawn ones so the stack does not shift while
        // scrolling.
        if (!IsVisible(body, r))
            return y + panelH + UiScale.S(8);

        _ui!.DrawPanel(sb, r, UiTheme.BgCard);
        (fonts.Tiny ?? fonts.Primary)?.DrawText(sb, "协议脚本（IF → THEN）",
            new Vector2(body.X + 12, y + UiScale.S(6)), UiTheme.TextAccent);

        int ry = y + UiScale.S(24);
        if (!CassieProtocolScriptSystem.IsScriptingUnlocked(world))
        {
            (fonts.Tiny ?? fonts.Primary)?.DrawText(sb, "锁定 · 需科研「自主协议脚本」",
                new Vector2(body.X + 12, ry), UiTheme.TextMuted);
            return y + panelH + UiScale.S(8);
        }

        var toggleR = new Rectangle(body.X + 12, ry, body.Width - 24, UiScale.S(22));
        bool custom = world.CassieProtocol.CustomProtocolEnabled;
        _ui.DrawButton(sb, fonts, toggleR, custom ? "自定义协议：启用" : "自定义协议：关闭",
            _hit.Hover(toggleR), false, accent: custom ? UiTheme.AccentGreen : UiTheme.TextMuted);
        ry += UiScale.S(28);

        // Rules are drawn from a copy sorted by SortOrder, and the arrow enable checks use the
        // position in this sorted list, not in the stored list.
        var rules = world.CassieProtocol.Rules.OrderBy(ruleSorter => ruleSorter.SortOrder).ToList();
        for (int i = 0; i < rules.Count; i++)
        {
            var rule = rules[i];
            var rowR = new Rectangle(body.X, ry, body.Width, UiScale.S(26));
            if (IsVisible(body, rowR))
            {
                var label = FormatProtocolRuleLabel(rule);
                var labelColor = rule.Enabled ? UiTheme.TextSecondary : UiTheme.TextMuted;
                (fonts.Tiny ?? fonts.Primary)?.DrawText(sb, label, new Vector2(body.X + 12, ry + 4), labelColor);

                var upR = new Rectangle(body.Right - UiScale.S(78), ry + 2, UiScale.S(22), UiBtnH);
                var downR = new Rectangle(body.Right - UiScale.S(52), ry + 2, UiScale.S(22), UiBtnH);
                var removeR = new Rectangle(body.Right - UiScale.S(26), ry + 2, UiScale.S(22), UiBtnH);
                _ui.DrawButton(sb, fonts, upR, "▲", _hit.Hover(upR), false, enabled: i > 0);
                _ui.DrawButton(sb, fonts, downR, "▼", _hit.Hover(downR), false, enabled: i < rules.Count - 1);
                _ui.DrawButton(sb, fonts, removeR, "×", _hit.Hover(removeR), false);
            }

            ry += UiScale.S(28);
        }

        var presetY = ry + UiScale.S(4);
        var addR = new Rectangle(body.X + 12, presetY, UiScale.S(72), UiScale.S(22));
        // Preset buttons use fixed unscaled x offsets while their widths scale.
        var standardR = new Rectangle(body.X + 90, presetY, UiScale.S(88), UiScale.S(22));
        var conservativeR = new Rectangle(body.X + 182, presetY, UiScale.S(72), UiScale.S(22));
        var adaptiveR = new Rectangle(body.X + 258, presetY, UiScale.S(72), UiScale.S(22));
        // Adding a rule is disabled once the stored list holds 12 rules.
        _ui.DrawButton(sb, fonts, addR, "+ 规则", _hit.Hover(addR), false, enabled: world.CassieProtocol.Rules.Count < 12);
        _ui.DrawButton(sb, fonts, standardR, "标准", _hit.Hover(standardR), false);
        _ui.DrawButton(sb, fonts, conservativeR, "保守", _hit.Hover(conservativeR), false);
        _ui.DrawButton(sb, fonts, adaptiveR, "建议", _hit.Hover(adaptiveR), false);

        return y + panelH + UiScale.S(8);
    }

    private static int GetCassieWaveBPanelHeight(GameWorld world)
    {
        // Fixed info sections sum to 26 + 56 + 92 + 40 + 36; if zone policy is unlocked a 26-unit
        // header plus 24 per panel scope is added, otherwise a single 18-unit line.
        var infoH = UiScale.S(26) + UiScale.S(56) + UiScale.S(92) + UiScale.S(40)
                    + (CassieZonePolicySystem.IsUnlocked(world)
                        ? UiScale.S(26) + CassieZoneScope.PanelScopes.Count * UiScale.S(24)
                        : UiScale.S(18)) + UiScale.S(36);
        var zoneLines = world.Cassie.ResponseState.IsolationZones.Count;
        // At least one 16-unit line is reserved even with no isolation zones, so zero zones still
        // yields 26 + 16.
        var zoneH = UiScale.S(26) + Math.Max(1, zoneLines) * UiScale.S(16);
        // Each pending automation advisory adds one 22-unit row.
        var advisoryH = world.CassieAutomation.PendingAdvisories.Count * UiScale.S(22);
        return infoH + zoneH + advisoryH + UiScale.S(12);
    }
}
