/*
 * Draws the C.A.S.S.I.E control panel and handles its clicks: power shed-order buttons, backup bus
 * switches, manual commands with two-click confirmation, and the two-key warhead authorization
 * flow. DrawCassie stacks its sections from top to bottom by passing a running y through each
 * section, which returns or updates it. A confirm-required command is armed in
 * _cassiePendingConfirmId on its first click and runs on a second click of the same id. Warhead
 * commands add a map-targeting mode and a mail-codes button whose rectangle DrawWarheadAuthPanel
 * resets every frame and DrawCassie click-tests after drawing. All feedback goes through SetStatus
 * with a display time in seconds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FendeZa.Core;
using FendeZa.Core.Cassie;
using FendeZa.Core.Cassie.Protocol;
using FendeZa.Core.Build;
using FendeZa.Core.Simulation;
using FendeZa.Core.Warhead;

namespace FendeZa.UI
{
    public sealed partial class GameUi
    {
        /// <summary>
        /// Renumbers rule SortOrder to 0..n-1 while keeping the current relative order. OrderBy
        /// reads every key before yielding anything, so writing SortOrder inside the loop does not
        /// disturb the ordering. Because the sort is stable, ties keep list order: orders 3, 7, 7
        /// become 0, 1, 2.
        /// </summary>
        private static void ReindexProtocolRules(GameWorld world)
        {
            var order = 0;
            foreach (var rule in world.CassieProtocol.Rules.OrderBy(r => r.SortOrder))
                rule.SortOrder = order++;
        }

        /// <summary>
        /// Builds a one-line rule label from an enabled marker (filled or hollow circle), the
        /// condition label, a threshold slot and the action label. For example, an enabled rule
        /// with threshold 5 reads "● 当 &lt;condition&gt; 5 → &lt;action&gt;".
        /// </summary>
        private static string FormatProtocolRuleLabel(CassieProtocolRule rule)
        {
            var enabled = rule.Enabled ? "●" : "○";
            var cond = CassieProtocolScriptSystem.GetConditionLabel(rule.Condition);
            // An object-failure condition has no threshold, so its slot is left empty. A specific-SCP
            // condition shows the SCP id, falling back to "scp-?" when the id is null.
            var thr = rule.Condition switch
            {
                CassieProtocolConditionType.ObjectFailureAny => "",
                CassieProtocolConditionType.SpecificScpLoose => rule.ScpId ?? "scp-?",
                _ => rule.Threshold.ToString()
            };
            var act = CassieProtocolScriptSystem.GetActionLabel(rule.Action);
            return $"{enabled} 当 {cond} {thr} → {act}";
        }

        /// <summary>
        /// Handles clicks for the power network panel and returns the y where the next section
        /// starts. The y offsets here must keep step with the drawn layout, or clicks will land on
        /// the wrong rows.
        /// </summary>
        private int UpdatePowerNetworkPanel(Rectangle body, GameWorld world, int y)
        {
            var net = world.PowerNetwork;
            net.EnsureDefaultShedOrder();
            // The first shed-order row sits 24 scaled units below y, leaving room for the panel
            // header.
            var oy = y + UiScale.S(24);
            for (var i = 0; i < net.ShedOrder.Count; i++)
            {
                var cat = net.ShedOrder[i];
                // At scale 1 the up button spans Right-52 to Right-30 and the down button spans
                // Right-26 to Right-4, which leaves a 4-unit gap between them.
                var upRect = new Rectangle(body.Right - UiScale.S(52), oy, UiScale.S(22), UiBtnH);
                var downRect = new Rectangle(body.Right - UiScale.S(26), oy, UiScale.S(22), UiBtnH);
                // The i > 0 guard stops the top category from moving up. The matching guard on the
                // down button stops the last category from moving down.
                if (IsVisible(body, upRect) && _hit.Click(upRect) && i > 0)
                {
                    PowerLoadSheddingSystem.MoveShedCategory(net, cat, -1);
                    SetStatus($"已上调 {PowerShedCategoryHelper.GetDisplayName(cat)} 断电优先级。", 4f);
                }

                if (IsVisible(body, downRect) && _hit.Click(downRect) && i < net.ShedOrder.Count - 1)
                {
                    PowerLoadSheddingSystem.MoveShedCategory(net, cat, 1);
                    SetStatus($"已下调 {PowerShedCategoryHelper.GetDisplayName(cat)} 断电优先级。", 4f);
                }

                oy += UiScale.S(24);
            }

            // Skips past the info text lines below the list. There is always a 4-unit gap and one
            // line, plus one line when black start is not Idle, then two lines, plus one line when
            // an anomaly is active. At scale 1 with both optional lines absent, infoY is oy + 52.
            var infoY = oy + UiScale.S(4);
            infoY += UiScale.S(16);
            if (net.BlackStart != BlackStartPhase.Idle)
                infoY += UiScale.S(16);
            infoY += UiScale.S(16) * 2;
            if (PowerAnomalyDetectionSystem.IsAnomalyActive(world))
                infoY += UiScale.S(16);

            // Returns straight away after a middle-floor click, so one click cannot also fire the
            // deep-floor switch just below it. The rows match DrawBusSwitchRow's Middle and Deep.
            if (TryBusSwitchClick(body, world, SiteFloor.Middle, infoY))
                return y + GetPowerNetworkPanelHeight(world) + UiScale.S(8);
            // The deep-floor switch row sits 24 scaled units below the middle-floor row.
            infoY += UiScale.S(24);
            TryBusSwitchClick(body, world, SiteFloor.Deep, infoY);
            // The returned height comes from GetPowerNetworkPanelHeight plus an 8-unit gap, not
            // from the rows counted here, so the next section lines up with the drawn panel.
            return y + GetPowerNetworkPanelHeight(world) + UiScale.S(8);
        }

        /// <summary>
        /// Returns true whenever the switch was clicked, whether or not the cycle succeeded, and
        /// false only when the switch is off-screen or not clicked. Any message from the bus system
        /// takes priority over the default success or failure text.
        /// </summary>
        private bool TryBusSwitchClick(Rectangle body, GameWorld world, SiteFloor floor, int infoY)
        {
            var switchRect = new Rectangle(body.Right - UiScale.S(56), infoY, UiScale.S(48), UiBtnH);
            if (!IsVisible(body, switchRect) || !_hit.Click(switchRect))
                return false;

            if (BackupBusSwitchingSystem.TryCycleBusSource(world, floor, out var busError))
                SetStatus(busError ?? "母线已切换。", 4f);
            else
                SetStatus(busError ?? "无法切换。", 4f);
            return true;
        }

        /// <summary>
        /// Sends warhead authorization commands to their own flow. Confirm-required commands check
        /// availability on the first click and arm themselves, then run on a second click of the
        /// same id. Clicking a different command arms that one instead. Plain commands run at once.
        /// </summary>
        private void HandleCassieCommandClick(GameWorld world, CassieManualCommand cmd)
        {
            if (CassieManualCommandSystem.IsWarheadAuthCommand(cmd.Id))
            {
                HandleWarheadAuthCommandClick(world, cmd);
                return;
            }

            if (cmd.RequiresConfirm)
            {
                if (_cassiePendingConfirmId == cmd.Id)
                {
                    // The arm is cleared before execution, so a failed run does not leave the
                    // command armed for a third click.
                    _cassiePendingConfirmId = null;
                    if (CassieManualCommandSystem.TryExecute(world, cmd.Id, out var err))
                        SetStatus(err ?? "指令已下达。", 4f);
                    else
                        SetStatus(err ?? "无法执行。", 4f);
                    return;
                }

                // Availability is checked only when arming. On the confirming click, TryExecute
                // reports any block itself.
                var st = CassieManualCommandSystem.GetStatus(world, cmd.Id);
                if (!st.Available)
                {
                    SetStatus(st.BlockReason ?? "无法执行。", 4f);
                    return;
                }

                _cassiePendingConfirmId = cmd.Id;
                SetStatus($"再次点击确认：{cmd.Name}", 6f);
                return;
            }

            // Clicking any plain command also cancels a pending confirmation on another command.
            _cassiePendingConfirmId = null;
            if (CassieManualCommandSystem.TryExecute(world, cmd.Id, out var executeError))
                SetStatus(executeError ?? "指令已下达。", 4f);
            else
                SetStatus(executeError ?? "无法执行。", 4f);
        }

        /// <summary>
        /// Walks the warhead two-key steps in order. An unavailable, unarmed command just shows its
        /// block reason. An armed command whose authorization is pending advances that
        /// authorization. A command that needs a sector, when none is selected and nothing is
        /// pending, enters map-target mode. Otherwise a new request is registered with the selected
        /// sector if none is pending, and the command is armed for the director's confirming click.
        /// Typical trace: click, pick a sector, click (registers and arms), click (advances).
        /// </summary>
        private void HandleWarheadAuthCommandClick(GameWorld world, CassieManualCommand cmd)
        {
            var st = CassieManualCommandSystem.GetStatus(world, cmd.Id);
            // An armed command skips the availability check so its confirming click can still
            // reach the advance step.
            if (!st.Available && _cassiePendingConfirmId != cmd.Id)
            {
                SetStatus(st.BlockReason ?? "无法执行。", 4f);
                return;
            }

            if (_cassiePendingConfirmId == cmd.Id)
            {
                _cassiePendingConfirmId = null;
                // If the pending authorization belongs to another command or no longer exists, the
                // arm is dropped and the click falls through to re-register or re-arm.
                if (world.WarheadLaunchAuth.IsPending && world.WarheadLaunchAuth.PendingCommandId == cmd.Id)
                {
                    if (CassieManualCommandSystem.TryAdvanceWarheadAuthorization(world, cmd.Id, out var err))
                        SetStatus(err ?? "授权已推进。", 4f);
                    else
                        SetStatus(err ?? "无法执行。", 4f);
                    return;
                }
            }

            // Target mode is entered only when no sector is selected yet. A non-null
            // _warheadSelectedSectorKey skips this step and goes straight to registration.
            if (TryParseWarheadCommandId(cmd.Id, out var pickType)
                && WarheadLaunchAuthSystem.NeedsSectorSelection(pickType, world)
                && _warheadSelectedSectorKey == null
                && !world.WarheadLaunchAuth.IsPending)
            {
                _warheadTargetMode = true;
                _warheadTargetCommandId = cmd.Id;
                SetStatus("请在地图上点击选择目标扇区。", 8f);
                return;
            }

            // When an authorization is already pending, registration is skipped and the click only
            // re-arms the confirmation.
            if (!world.WarheadLaunchAuth.IsPending)
            {
                if (!CassieManualCommandSystem.TryBeginWarheadAuthorization(world, cmd.Id, _warheadSelectedSectorKey,
                        out var beginErr))
                {
                    SetStatus(beginErr ?? "无法登记发射请求。", 4f);
                    return;
                }

                // The selected sector is consumed once the request is registered, so a later
                // launch starts without a target.
                _warheadSelectedSectorKey = null;
            }

            _cassiePendingConfirmId = cmd.Id;
            SetStatus($"再次点击确认主管授权：{cmd.Name}", 6f);
        }

        /// <summary>
        /// Expects ids shaped "warhead_&lt;key&gt;". Index 8 is the length of that prefix. When it
        /// returns false, type is left at its default and must not be used.
        /// </summary>
        private static bool TryParseWarheadCommandId(string commandId, out WarheadType type)
        {
            // Matching is ordinal and case-sensitive, and the first type whose key equals the
            // suffix wins.
            type = default;
            if (!commandId.StartsWith("warhead_", StringComparison.Ordinal))
                return false;
            // Takes everything after the prefix; for example, "warhead_k" yields "k".
            var key = commandId[8..];
            foreach (var t in BuiltinWarheadDefinitions.AllTypes)
            {
                if (BuiltinWarheadDefinitions.TypeToKey(t) != key)
                    continue;
                type = t;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Draws every section in a fixed order, starting from the scroll-adjusted top. A section
        /// that is off-screen is not drawn but still advances y, so everything below keeps its
        /// position. The mail button is click-tested after drawing so it uses the rectangle set
        /// during this frame.
        /// </summary>
        private void DrawCassie(SpriteBatch sb, FontSet fonts, Rectangle body, GameWorld world)
        {
            string? mailErr = null;
            var y = body.Y + 4 - _scrollOffset;

            var toggle = world.Cassie.Enabled;
            var toggleRect = CassiePanelLayout.Toggle(body, y);
            if (IsVisible(body, toggleRect))
            {
                _ui.DrawButton(sb, fonts, toggleRect, toggle ? "C.A.S.S.I.E 系统：在线" : "C.A.S.S.I.E 系统：离线", _hit.Hover(toggleRect), false, true,
                    toggle ? UiTheme.AccentGreen : UiTheme.TextMuted);
                (fonts.Tiny ?? fonts.Primary)?.DrawText(sb, "内部紧急情况中央自主服务系统",
                    new Vector2(body.X + 12, toggleRect.Bottom + 2), UiTheme.TextMuted);
            }

            y = CassiePanelLayout.AfterToggleY(y);

            var statusLines = BuildCassieStatusLines(world);
            var statusLineH = UiText.LineHeight(fonts.Tiny ?? fonts.Primary, 16);
            // Status card height is a 22-unit header, plus one line height per status line, plus 8
            // units of padding. With three lines at a line height of 16, that is 22 + 48 + 8 = 78
            // at scale 1.
            var statusH = UiScale.S(22) + statusLines.Count * statusLineH + UiScale.S(8);
            var statusRect = new Rectangle(body.X, y, body.Width, statusH);
            if (IsVisible(body, statusRect))
            {
                _ui.DrawPanel(sb, statusRect, UiTheme.BgCard, true, true);
                (fonts.Tiny ?? fonts.Primary)?.DrawText(sb, "当前响应状态",
                    new Vector2(body.X + 12, y + UiScale.S(6)), UiTheme.TextAccent);
                var ly = y + UiScale.S(22);
                foreach (var line in statusLines)
                {
                    (fonts.Tiny ?? fonts.Primary)?.DrawText(sb, "· " + line,
                        new Vector2(body.X + 12, ly), UiTheme.TextSecondary);
                    ly += statusLineH;
                }
            }

            y += statusH + UiScale.S(8);
            y = DrawPowerNetworkPanel(sb, fonts, body, world, y);
            y = DrawProtocolScriptPanel(sb, fonts, body, world, y);
            y = DrawCassieWaveBPanel(sb, fonts, body, world, y);
            y = DrawCassieWaveCPanel(sb, fonts, body, world, y);
            // Passed by ref because the auth panel can return early from several branches and
            // still has to advance y.
            DrawWarheadAuthPanel(sb, fonts, body, world, ref y);

            // A category header is drawn whenever the category differs from the previous
            // command's. Commands of one category must therefore be contiguous in GetCommands
            // order to share a single header.
            string? lastCategory = null;
            foreach (var cmd in CassieManualCommandSystem.GetCommands())
            {
                if (cmd.Category != lastCategory)
                {
                    lastCategory = cmd.Category;
                    y += UiScale.S(8);
                    var catRect = new Rectangle(body.X, y, body.Width, 18);
                    if (IsVisible(body, catRect))
                        (fonts.Tiny ?? fonts.Primary)?.DrawText(sb, cmd.Category, new Vector2(body.X + 4, y), UiTheme.TextMuted);
                    y += UiScale.S(20);
                }

                var status = CassieManualCommandSystem.GetStatus(world, cmd.Id);
                var pending = _cassiePendingConfirmId == cmd.Id;
                var cmdRect = new Rectangle(body.X, y, body.Width, UiScale.S(48));
                // Rows outside the view still advance by the 52-unit row pitch to keep the rows
                // below in place.
                if (!IsVisible(body, cmdRect))
                {
                    y += UiScale.S(52);
                    continue;
                }

                var sub = pending ? null : (!status.Available ? status.BlockReason ?? status.Subtitle : status.Subtitle);
                sub = pending ? (CassieManualCommandSystem.IsWarheadAuthCommand(cmd.Id) ? "再次点击确认主管授权" : "再次点击确认执行") : sub;
                // The first arm uses a guard, so every warhead command plus the four listed ids is
                // Critical. Any other unlisted id is Routine.
                var priority = cmd.Id switch
                {
                    _ when CassieManualCommandSystem.IsWarheadCommand(cmd.Id)
                           || cmd.Id is "o5_protocol" or "backup_power" or "lockdown" or "isolate" => CassiePriority.Critical,
                    "mtf_emergency" or "dispatch_security" or "load_shed" => CassiePriority.Warning,
                    "mtf_dispatch" or "dispatch_engineer" => CassiePriority.Attention,
                    _ => CassiePriority.Routine
                };
                // The accent is red while armed, the priority colour when available, and muted
                // otherwise. Hover highlighting is shown only when the row can be clicked.
                var accent = pending ? UiTheme.AccentRed
                    : status.Available ? CassieOverlay.PriorityColor(priority) : UiTheme.TextMuted;
                _ui.DrawListRow(sb, fonts, cmdRect, $"{cmd.Name}  [{cmd.Code}]",
                    sub,
                    pending, _hit.Hover(cmdRect) && (status.Available || pending), accent);
                y += UiScale.S(52);
            }

            // The mail button's rectangle is cleared each frame and set only while the
            // director-confirmed auth panel is drawn. IsAwaitingCoSign keeps the button from
            // submitting codes outside that state.
            if (_hit.Click(_warheadMailAuthButtonRect)
                && WarheadLaunchAuthSystem.IsAwaitingCoSign(world))
            {
                // mailErr is only filled here, and any message it returns is shown in place of the
                // default text.
                if (WarheadLaunchAuthSystem.TrySubmitMailCodesFromInbox(world, out mailErr))
                    SetStatus(mailErr ?? "邮件密钥已验证，倒计时启动。", 4f);
                else
                    SetStatus(mailErr ?? "密钥验证失败。", 4f);
            }
        }

        /// <summary>
        /// Draws the warhead panel and returns y through ref. Target mode takes precedence and
        /// shows only the sector prompt. With no pending authorization, nothing is drawn. The mail
        /// button rectangle is reset first, so the button can be clicked only in frames where it is
        /// drawn.
        /// </summary>
        private void DrawWarheadAuthPanel(SpriteBatch sb, FontSet fonts, Rectangle body,
            GameWorld world, ref int y)
        {
            _warheadMailAuthButtonRect = Rectangle.Empty;
            if (_warheadTargetMode)
            {
                var targetH = UiScale.S(56);
                var targetRect = new Rectangle(body.X, y, body.Width, targetH);
                if (IsVisible(body, targetRect))
                {
                    _ui.DrawPanel(sb, targetRect, UiTheme.BgCard, true, true);
                    (fonts.Tiny ?? fonts.Primary)?.DrawText(sb, "局部弹头 — 选择目标扇区",
                        new Vector2(body.X + 12, y + UiScale.S(8)), UiTheme.AccentRed);
                    (fonts.Tiny ?? fonts.Primary)?.DrawText(sb, "在地图上点击目标扇区",
                        new Vector2(body.X + 12, y + UiScale.S(26)), UiTheme.TextSecondary);
                }

                y += targetH + UiScale.S(8);
                return;
            }

            var auth = world.WarheadLaunchAuth;
            if (!auth.IsPending)
                return;

            // The panel is 88 units tall once the director has confirmed, which leaves room for
            // the mail button, and 64 units otherwise.
            var authH = UiScale.S(auth.DirectorConfirmed ? 88 : 64);
            var authRect = new Rectangle(body.X, y, body.Width, authH);
            if (!IsVisible(body, authRect))
            {
                y += authH + UiScale.S(8);
                return;
            }

            _ui.DrawPanel(sb, authRect, UiTheme.BgCard, true, true);
            var label = auth.PendingKind == WarheadLaunchPendingKind.O5Salvo
                ? "O5 全面毁灭协议"
                : world.WarheadRegistry.Get(auth.PendingWarheadType)?.DisplayName ?? "核弹";
            (fonts.Tiny ?? fonts.Primary)?.DrawText(sb, $"双密钥授权 — {label}",
                new Vector2(body.X + 12, y + UiScale.S(6)), UiTheme.AccentRed);
            var targetLabel = auth.TargetSectorKey != null
                ? $"目标：{SectorFallenSystem.FormatSectorKey(auth.TargetSectorKey)}"
                : "目标：全站/自动";
            (fonts.Tiny ?? fonts.Primary)?.DrawText(sb, targetLabel,
                new Vector2(body.X + 12, y + UiScale.S(22)), UiTheme.TextSecondary);
            if (!auth.DirectorConfirmed)
            {
                (fonts.Tiny ?? fonts.Primary)?.DrawText(sb, "再次点击同一弹头指令以完成主管授权",
                    new Vector2(body.X + 12, y + UiScale.S(38)), UiTheme.TextMuted);
            }
            else
            {
                // Clamped at zero, so an expired window shows 0. For example, an expiry at minute
                // 130 viewed at minute 125 shows 5.
                var minsLeft = Math.Max(0L, auth.CodesExpiresAtMinute - world.GameMinute);
                (fonts.Tiny ?? fonts.Primary)?.DrawText(sb, $"联签窗口 {minsLeft} 分 · 执行 ACT-DUAL 或邮件密钥",
                    new Vector2(body.X + 12, y + UiScale.S(38)), UiTheme.TextMuted);
                // The button starts at y+54 and is 26 units tall, so its bottom edge is at y+80,
                // inside the 88-unit panel, with a 12-unit inset on each side.
                _warheadMailAuthButtonRect = new Rectangle(body.X + 12, y + UiScale.S(54), body.Width - 24, UiScale.S(26));
                _ui.DrawButton(sb, fonts, _warheadMailAuthButtonRect,
                    "使用 O5 邮件密钥联签", _hit.Hover(_warheadMailAuthButtonRect), false, true, UiTheme.AccentBlue);
            }

            y += authH + UiScale.S(8);
        }

        /// <summary>
        /// Offline returns a single line. When online, the node and permission lines always come
        /// first, and each remaining line is added only while its condition holds.
        /// </summary>
        private static List<string> BuildCassieStatusLines(GameWorld world)
        {
            var d = world.Cassie;
            var resp = d.ResponseState;
            var lines = new List<string>();

            if (!d.Enabled)
            {
                lines.Add("系统离线 — 手动指令不可用");
                return lines;
            }

            lines.Add("节点：" + CassieNodeRedundancySystem.GetNodeStatusLabel(world));
            var permTier = CassiePermissionSystem.GetTier(world);
            if (permTier != CassiePermissionTier.Full)
                lines.Add($"权限档：{CassiePermissionSystem.GetTierLabel(permTier)}（审计 {world.SiteAuditRating}）");
            else
                lines.Add($"权限档：完全授权（审计 {world.SiteAuditRating}）");
            if (CassieProtocolScriptSystem.IsScriptingUnlocked(world))
            {
                var ruleCount = world.CassieProtocol.Rules.Count(r => r.Enabled);
                lines.Add(world.CassieProtocol.CustomProtocolEnabled
                    ? $"协议脚本：{ruleCount} 条规则生效"
                    : "协议脚本：已解锁（未启用自定义）");
            }
            if (world.WarheadLaunchAuth.IsPending)
            {
                lines.Add("核弹双密钥授权流程进行中");
                if (world.WarheadLaunchAuth.DirectorConfirmed)
                    lines.Add("待 CASSIE 联签或 O5 邮件密钥");
                else
                    lines.Add("待主管二次确认");
            }

            if (world.WarheadProtocol.Active)
            {
                // Converts remaining game minutes to seconds, clamped at zero. For example, an end
                // at minute 200 viewed at minute 197 gives 180.
                var warheadSec = Math.Max(0L, world.WarheadProtocol.CountdownEndMinute - world.GameMinute) * 60;
                // A non-O5 mode labels the countdown with the first type in LaunchOrder, using the
                // default value when the order is empty and falling back to a generic label when
                // the registry has no entry.
                var warheadLabel = world.WarheadProtocol.Mode == WarheadProtocolMode.O5Salvo
                    ? "O5 全面毁灭协议"
                    : world.WarheadRegistry.Get(world.WarheadProtocol.LaunchOrder.FirstOrDefault())?.DisplayName ?? "核弹协议";
                lines.Add($"{warheadLabel} 倒计时 {warheadSec} 秒");
            }

            // A sector counts only while its build block is still running. Expired entries stay in
            // the dictionary but are not counted.
            var damaged = world.NuclearDamagedSectors.Count(kv => world.GameMinute < kv.Value.BuildBlockedUntilMinute);
            if (damaged > 0)
                lines.Add($"辐射余波 {damaged} 扇区 · vitals 受影响 · 站点继续运营");
            if (MtfRadiationReconSystem.HasPendingRecon(world))
            {
                var reconCount = world.RadiationRecon.PendingSectorKeys.Count;
                var active = world.RadiationRecon.ActiveSquadId != null ? " · 侦察进行中" : "";
                lines.Add($"待辐射侦察 {reconCount} 扇区{active}");
            }

            var chemDamaged = world.ChemicalContaminatedSectors.Count(kv =>
                world.GameMinute < kv.Value.BuildBlockedUntilMinute);
            if (chemDamaged > 0)
                lines.Add($"化学禁建 {chemDamaged} 扇区 · 站点继续运营");

            if (d.IsLockdownActive)
                lines.Add("全站封锁生效中");

            if (resp.LoadSheddingActive)
            {
                var shed = world.PowerNetwork.ShedCategoriesApplied;
                // Applied shed categories are listed by display name, joined with the Chinese list
                // comma. An empty list shows the generic line.
                lines.Add(shed.Count > 0
                    ? "负荷削减：已断 " + string.Join("、", shed.Select(PowerShedCategoryHelper.GetDisplayName))
                    : "负荷削减生效中");
            }

            if (world.PowerNetwork.ForceHczShedding)
                lines.Add("应急燃料耗尽 · HCZ 强制降载");

            if (DieselReserveSystem.IsEmergencyDieselMode(world))
            {
                var net = world.PowerNetwork;
                lines.Add($"主网离线 · 应急发电燃料 {(int)net.DieselFuelReserve}/{(int)net.DieselFuelCapacity}");
            }

            if (world.PowerNetwork.BlackStart != BlackStartPhase.Idle)
                lines.Add("黑启动：" + BlackStartPhaseHelper.GetDisplayName(world.PowerNetwork.BlackStart));

            var shorts = PowerlineAgingSystem.CountShortedSegments(world);
            if (shorts > 0)
                lines.Add($"电缆老化短路 {shorts} 处");

            if (resp.IsEmergencyPowerActive(world.GameMinute))
                lines.Add($"备用电力 +{resp.EmergencyPowerBoost}");
            if (resp.TotalSealedCellCount() > 0)
                lines.Add($"区域隔离 {resp.TotalSealedCellCount()} 处（{resp.IsolationZones.Count} 区）");

            var fatigue = world.CassieAutomation.LockdownFatigueLevel;
            // Fatigue appears only from 30 upward and is shown with no decimal places.
            if (fatigue >= 30f)
                lines.Add($"封锁疲劳 {fatigue:0}（{CassieLockdownFatigueSystem.GetFatigueLabel(world)}）");
            if (world.CassieAutomation.PendingAdvisories.Count > 0)
                lines.Add($"待采纳建议 {world.CassieAutomation.PendingAdvisories.Count} 条");
            if (world.CassieAutomation.CountNonDefaultZonePolicies() > 0)
                lines.Add($"分区策略 {world.CassieAutomation.CountNonDefaultZonePolicies()} 处非默认");
            if (d.PendingCount > 0)
                lines.Add($"待播通报 {d.PendingCount} 条");

            if (lines.Count == 0)
                lines.Add("待命，无活跃自主响应");

            return lines;
        }

        /// <summary>
        /// Shared layout metrics for brief panels. Content starts at y+26, exactly where the
        /// 26-unit header block ends, and the header text sits 8 units below y.
        /// </summary>
        private static int BriefPadX => UiScale.S(14);
        private static int BriefHeaderY(int y) => y + UiScale.S(8);
        private static int BriefContentY(int y) => y + UiScale.S(26);
        private static int BriefPanelHeaderBlock => UiScale.S(26);
    }
}
