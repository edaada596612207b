/*
 * Draws and handles clicks for two sidebar panels: the CASSIE command, acknowledgement and
 * situation panel, and the custom protocol rule editor. Each panel has a draw pass that lays out
 * content and an update pass that rebuilds the same button rectangles by advancing the same
 * vertical offsets, so a click lands on what was drawn. The two passes share the fields
 * _cassieHistoryFilter, _cassieHistoryScroll and _cassieSituationExpanded. The situation alerts
 * come from one collector that both passes call, so the drawn and counted alert lists match.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FendeZa.Audio;
using FendeZa.Core.Awcy;
using FendeZa.Core.BrokenGod;
using FendeZa.Core.Cassie;
using FendeZa.Core.Cassie.Protocol;
using FendeZa.Core.ChaosInsurgency;
using FendeZa.Core.Containment;
using FendeZa.Core.FleshCult;
using FendeZa.Core.Goc;
using FendeZa.Core.Personnel;
using FendeZa.Core.RandomCrises;
using FendeZa.Core.Research;
using FendeZa.Core.SerpentsHand;
using FendeZa.Core.Simulation;
using FendeZa.Core.World;
using FendeZa.Multiplayer;
using FendeZa.Platform;
using FendeZa.Settings;
using Keys = Microsoft.Xna.Framework.Input.Keys;

namespace FendeZa.UI;

public sealed partial class GameUi {
    /// <summary>
    /// Draws the panel top-down by advancing cy and returns the y where the next panel starts. When
    /// the whole panel lies outside the body it skips drawing but still returns the same advance,
    /// so later panels keep their positions.
    /// </summary>
    private int DrawCassieWaveCPanel(SpriteBatch sb, FontSet fonts, Rectangle body, GameWorld world, int y) {
        int height = GetCassieWaveCPanelHeight(world);
        var panelRect = new Rectangle(body.X, y, body.Width, height);
        if (!IsVisible(body, panelRect)) {
            return y + height + UiScale.S(8);
        }

        _ui.DrawPanel(sb, panelRect, UiTheme.BgCard);
        // Falls back to the primary font when there is no tiny font; if both are null, every text
        // call below is skipped but the layout still advances.
        var tiny = fonts.Tiny ?? fonts.Primary;
        int cy = y + UiScale.S(6);
        tiny?.DrawText(sb, "指令与态势", new Vector2(body.X + 12, cy), UiTheme.TextAccent);
        cy += UiScale.S(22);
        tiny?.DrawText(sb, "近 30 日指令记录", new Vector2(body.X + 12, cy), UiTheme.TextMuted);
        cy += UiScale.S(18);

        int fx = body.X + 12;
        // Each filter chip is 36 wide with a 4 gap, so chips sit 40 apart; the update pass steps
        // by that same 40.
        foreach (var chip in CassieHistoryFilters) {
            int chipW = UiScale.S(36);
            var chipRect = new Rectangle(fx, cy, chipW, UiScale.S(18));
            _ui.DrawButton(sb, fonts, chipRect, chip, _hit.Hover(chipRect), _cassieHistoryFilter == chip,
                accent: _cassieHistoryFilter == chip ? UiTheme.AccentGreen : UiTheme.TextMuted);
            fx += chipW + UiScale.S(4);
        }

        cy += UiScale.S(24);
        // "全部" stands for no category filter, so it passes null to the history query.
        var filtered = CassieCommandHistorySystem.GetFiltered(
            world,
            _cassieHistoryFilter == "全部" ? null : _cassieHistoryFilter).ToList();
        // The scroll is clamped so the last page always holds eight entries when at least eight
        // exist; for example, with 11 entries maxScroll is 3 and scroll 3 shows entries 4 to 11.
        int maxScroll = Math.Max(0, filtered.Count - 8);
        _cassieHistoryScroll = Math.Clamp(_cassieHistoryScroll, 0, maxScroll);

        if (filtered.Count == 0) {
            tiny?.DrawText(sb, "· 暂无记录", new Vector2(body.X + 12, cy), UiTheme.TextSecondary);
            cy += UiScale.S(16);
        } else {
            // Each entry takes two 14-high lines (header and summary), which the update pass
            // mirrors as Min(8, count) × 2 × 14.
            foreach (var e in filtered.Skip(_cassieHistoryScroll).Take(8)) {
                // GameMinute is taken within the day for the clock; for example, minute 1500 gives
                // 1500 % 1440 = 60, so hour 01, and 1500 % 60 = 0, so the time shows as 01:00.
                long hourOfDay = e.GameMinute % 1440 / 60;
                long minute = e.GameMinute % 60;
                string line = $"第{e.GameDay}日 {hourOfDay:D2}:{minute:D2} · [{e.Category}] {e.Code}";
                tiny?.DrawText(sb, line, new Vector2(body.X + 12, cy),
                    e.WasDeceptive ? UiTheme.AccentAmber : UiTheme.TextSecondary);
                cy += UiScale.S(14);
                // Summaries longer than 42 characters are cut to 42 and end with an ellipsis;
                // shorter ones show unchanged.
                string summary = e.Summary.Length > 42 ? e.Summary[..42] + "…" : e.Summary;
                tiny?.DrawText(sb, "  " + summary, new Vector2(body.X + 12, cy), UiTheme.TextMuted);
                cy += UiScale.S(14);
            }
        }

        cy += UiScale.S(4);
        if (!CassieBroadcastAckSystem.IsAckPanelUnlocked(world)) {
            tiny?.DrawText(sb, "锁定 · 广播应答", new Vector2(body.X + 12, cy), UiTheme.TextMuted);
            cy += UiScale.S(18);
        } else {
            var ack = world.CassieBroadcastAck;
            var wave = ack.ActiveWave;
            // While a wave is unresolved the line shows the live response rate and overdue count;
            // otherwise it shows the current response multiplier.
            string ackLine = wave != null && !wave.Resolved
                ? $"广播应答 {ack.LastResponseRate * 100f:F0}% · 逾期 {ack.LastOverdueCount}"
                : $"广播应答就绪 · 效率 ×{ack.ResponseDebuffMultiplier:0.##}";
            tiny?.DrawText(sb, ackLine, new Vector2(body.X + 12, cy), UiTheme.TextSecondary);
            cy += UiScale.S(14);
            if (wave != null && !wave.Resolved) {
                // The divisor is at least 1, so a wave with no targets draws an empty bar rather
                // than dividing by zero.
                int targetCount = Math.Max(1, wave.Targets.Count);
                int done = wave.Targets.Count(t => t.Acknowledged);
                _ui.DrawProgressBar(sb, new Rectangle(body.X + 12, cy, body.Width - 24, UiScale.S(6)),
                    (float)done / targetCount, UiTheme.AccentGreen);
                cy += UiScale.S(14);
            }
        }

        cy += UiScale.S(8);
        var infilTier = CiInfiltrationPressureSystem.GetTier(world);
        int infilY = cy;
        tiny?.DrawText(sb, $"CI 渗透 {world.CiInfiltrationPressure:0}/100 · {CiInfiltrationPressureSystem.GetTierLabel(infilTier)}",
            new Vector2(body.X + 12, cy), UiTheme.TextSecondary);
        // The tooltip area is 28 high so that it covers both the text line and the bar beneath it.
        _helpTip.Offer(_hit,
            new Rectangle(body.X + 12, infilY, body.Width - 24, UiScale.S(28)),
            CiInfiltrationPressureSystem.GetTierEffectSummary(infilTier) + " 来源：" + CiInfiltrationPressureSystem.DescribeSources(world));
        cy += UiScale.S(14);
        _ui.DrawProgressBar(sb, new Rectangle(body.X + 12, cy, body.Width - 24, UiScale.S(6)),
            world.CiInfiltrationPressure / 100f, world.CiInfiltrationPressure >= 60f ? UiTheme.AccentRed : UiTheme.AccentAmber);
        cy += UiScale.S(14);

        var alerts = CollectCassieSituationAlerts(world);
        DrawCollapseHeader(sb, fonts, body.X, ref cy, body.Width, $"态势（{alerts.Count}）", ref _cassieSituationExpanded, "cassie-situ", "展开查看各方危机与外部关注；折叠时仅保留最多两条警报。");

        // When collapsed, only the first two alerts in collection order are shown, so the order in
        // the collector sets which ones stay visible.
        var visibleAlerts = _cassieSituationExpanded ? alerts : alerts.Take(2);
        foreach (var (text, col) in visibleAlerts) {
            tiny?.DrawText(sb, text, new Vector2(body.X + 12, cy), col);
            cy += UiScale.S(14);
        }

        // The voice row appears only when both settings and the voice service exist; the update
        // pass checks the same condition before placing these two buttons.
        if (_gameSettings != null && _cassieVoiceService != null) {
            bool zhReady = _cassieVoiceService.IsLocaleModelReady("zh");
            bool enReady = _cassieVoiceService.IsLocaleModelReady("en");
            tiny?.DrawText(sb, $"语音包 ZH {(zhReady ? "✓" : "✗")} · EN {(enReady ? "✓" : "✗")}",
                new Vector2(body.X + 12, cy), UiTheme.TextSecondary);
            cy += UiScale.S(16);
            var localeBtn = new Rectangle(body.X + 12, cy, UiScale.S(56), UiBtnH);
            var previewBtn = new Rectangle(body.X + 72, cy, UiScale.S(72), UiBtnH);
            _ui.DrawButton(sb, fonts, localeBtn, _gameSettings.CassieVoiceLocale.ToUpperInvariant(), _hit.Hover(localeBtn), false, true);
            _ui.DrawButton(sb, fonts, previewBtn, "试听", _hit.Hover(previewBtn), false, true);
            cy += UiScale.S(28);
        }

        if (!CassieDeceptionSystem.IsUnlocked(world)) {
            tiny?.DrawText(sb, "锁定 · 需科研「通讯欺骗协议」", new Vector2(body.X + 12, cy),
                UiTheme.TextMuted);
            cy += UiScale.S(16);
        } else {
            var d = world.CassieDeception;
            string deceptionLine;
            // Remaining hours use integer division, so 90 minutes left shows as 1 hour.
            if (d.Active)
                deceptionLine = $"欺骗协议生效中 · 剩余 {(d.ExpiresMinute - world.GameMinute) / 60} 小时";
            else if (d.LastUsedMinute > 0 && world.GameMinute - d.LastUsedMinute < CassieDeceptionSystem.EffectiveCooldown(world))
                deceptionLine = "欺骗协议冷却中";
            else
                deceptionLine = "欺骗协议就绪";
            tiny?.DrawText(sb, deceptionLine, new Vector2(body.X + 12, cy),
                UiTheme.AccentAmber);
            cy += UiScale.S(16);
            var deceptionBtn = new Rectangle(body.X + 12, cy, body.Width - 24, UiScale.S(24));
            // The button is drawn disabled when CanExecute fails, but the update pass still calls
            // TryExecute on click and shows the message it returns.
            bool canDeceive = CassieDeceptionSystem.CanExecute(world, out _);
            _ui.DrawButton(sb, fonts, deceptionBtn, "启动通讯欺骗协议",
                _hit.Hover(deceptionBtn), false, canDeceive, canDeceive ? UiTheme.AccentAmber : UiTheme.TextMuted);
            cy += UiScale.S(30);
        }

        // The returned advance is the larger of the precomputed height and the space actually
        // used, so content taller than the estimate pushes later panels down.
        int usedH = Math.Max(height, cy - y + UiScale.S(8));
        return y + usedH + UiScale.S(8);
    }

    /// <summary>
    /// Builds the ordered list of situation alert lines with their colours; both the draw pass and
    /// the click pass call it, so its count and order drive both the layout and which two alerts
    /// stay visible when collapsed.
    /// </summary>
    private static List<(string Text, Color Col)> CollectCassieSituationAlerts(GameWorld world) {
        var list = new List<(string Text, Color Col)>();
        // Null or empty labels are dropped, so any system whose status label is empty adds no
        // line.
        void Add(string text, Color col) { if (!string.IsNullOrEmpty(text)) list.Add((text, col)); }

        var stTheft = world.SerpentsHand.ActiveTheft;
        // An unresolved Serpent's Hand theft takes the place of the plain activity line; the
        // activity level shows only when there is no such theft and it is at least 40.
        if (stTheft is { Resolved: false })
            Add($"蛇之手窃取 · 阶段 {(int)stTheft.Phase}/3 · {stTheft.TargetScpId}", UiTheme.AccentRed);
        else if (world.SerpentsHand.ActivityLevel >= 40f)
            Add($"蛇之手活动 {world.SerpentsHand.ActivityLevel:0}/100", UiTheme.TextSecondary);

        Add(GocJointOperationSystem.GetStatusLabel(world), UiTheme.AccentBlue);
        Add(FleshCultSystem.GetStatusLabel(world), UiTheme.AccentAmber);
        Add(AwcyNuisanceSystem.GetStatusLabel(world), UiTheme.AccentAmber);
        Add(Scp079CascadeSystem.GetStatusLabel(world), UiTheme.AccentRed);
        Add(EpidemicQuarantineSystem.GetStatusLabel(world), UiTheme.AccentAmber);
        Add(O5SurpriseInspectionSystem.GetStatusLabel(world), UiTheme.AccentBlue);
        Add(DeviceAgingWaveSystem.GetStatusLabel(world), UiTheme.AccentAmber);
        Add(ElevatorFailureWaveSystem.GetStatusLabel(world), UiTheme.AccentAmber);
        Add(DreamMemeticOutbreakSystem.GetStatusLabel(world), UiTheme.AccentRed);
        Add(PayrollStrikeSystem.GetStatusLabel(world), UiTheme.AccentRed);
        Add(ConvoyAmbushCrisisSystem.GetStatusLabel(world), UiTheme.AccentAmber);
        Add(FoundationBlackStarSystem.GetStatusLabel(world), UiTheme.AccentRed);
        Add(SurfaceWeatherCrisisSystem.GetStatusLabel(world), UiTheme.AccentAmber);
        Add(RandomSecurityAuditSystem.GetStatusLabel(world), UiTheme.AccentBlue);
        Add(RealityRiftCrisisSystem.GetStatusLabel(world), UiTheme.AccentRed);
        Add(TimeLoopCrisisSystem.GetStatusLabel(world), UiTheme.AccentAmber);

        if (CogHelper.IsIdeologyActive(world))
            Add("破碎之神 · 机械科研偏向", UiTheme.TextSecondary);

        if (Ci079ResonanceSystem.IsActive(world))
            Add($"079 共鸣：激活 — {Ci079ResonanceSystem.DescribeReason(world)}", UiTheme.AccentRed);

        var sinceReview = CiInternalReviewSystem.GetDaysSinceLastReview(world);
        if (sinceReview >= 21 && world.CiInfiltrationPressure >= 40f)
            Add($"⚠ {sinceReview} 日未内部审查", UiTheme.AccentRed);

        if (world.CiInsurgency.ActiveRaid is { } raid)
            Add($"武装突袭 · 阶段{(int)raid.Phase} · HP {raid.RaidHp:0}", UiTheme.AccentRed);

        if (world.CiInsurgency.ActiveBomb is { } bomb) {
            // Hours left use integer division and are clamped at 0 once the deadline has passed.
            long left = Math.Max(0, (bomb.DeadlineMinute - world.GameMinute) / 60);
            Add($"爆炸物 · 剩余 {left}h · 拆弹 {bomb.DefuseProgress:0}%", UiTheme.AccentRed);
        }

        if (world.CiInsurgency.ActiveTheft is { Resolved: false } theft) {
            var scp = world.ScpRegistry.Get(theft.TargetScpId);
            // Falls back to the raw target id when the registry has no entry for it.
            Add("窃取目标 · " + (scp?.Name ?? theft.TargetScpId), UiTheme.AccentRed);
        }

        if (world.CiInsurgency.ActivePoison is { } poison) {
            long left = Math.Max(0, (poison.ResolveDeadlineMinute - world.GameMinute) / 60);
            Add($"供应链投毒 · 剩余 {left}h", UiTheme.AccentRed);
        }

        // CountActiveDefectors is called twice, once for the test and once for the shown number.
        if (CiDefectionSystem.CountActiveDefectors(world) > 0)
            Add($"策反进行中 · {CiDefectionSystem.CountActiveDefectors(world)} 名", UiTheme.AccentRed);

        // An active observer mission takes the place of the plain attention percentage, which
        // shows only from 38.5 upward.
        if (GocObserverSystem.IsActive(world))
            Add(GocObserverSystem.GetStatusLabel(world), UiTheme.AccentRed);
        else if (world.GocAttentionLevel >= 38.5f)
            Add($"GOC 关注 {(int)world.GocAttentionLevel}%", UiTheme.AccentAmber);

        if (world.GlobalAnomalyIndex >= 30f)
            Add(GocGlobalAnomalyIndexSystem.GetStatusLabel(world), world.GlobalAnomalyIndex >= 85f ? UiTheme.AccentRed : UiTheme.AccentAmber);

        if (GocSatelliteScanSystem.IsScanActive(world)) {
            // Unlike the other countdowns, this one is clamped at 1, so a scan in its last hour
            // still shows 1h.
            long left = Math.Max(1, (world.SatelliteScan.WindowEndsAtMinute - world.GameMinute) / 60);
            Add($"卫星扫描 · 剩余 {left}h", UiTheme.AccentAmber);
        } else if (GocSatelliteScanSystem.IsSurfaceBlackoutActive(world)) {
            Add("地表静默协议生效中", UiTheme.AccentBlue);
        }

        if (world.GocStrikeCountdown.Active) {
            int daysLeft = Math.Max(0, world.GocStrikeCountdown.ExpiresDay - world.GameDay);
            Add($"GOC 打击倒计时 · 剩余 {daysLeft} 日", UiTheme.AccentRed);
        }

        if (GocInformationSharingSystem.IsActive(world))
            Add($"GOC 情报共享 · {GocInformationSharingSystem.GetDaysRemaining(world)} 日", UiTheme.AccentBlue);

        return list;
    }

    /// <summary>
    /// Handles clicks for the CASSIE panel without drawing, by replaying the draw pass's vertical
    /// offsets up to each clickable control. It must run with the same world state and panel-state
    /// fields as the draw pass, or the rectangles drift from what is on screen.
    /// </summary>
    private int UpdateCassieWaveCPanel(Rectangle body, GameWorld world, int y) {
        int height = GetCassieWaveCPanelHeight(world);
        // 46 stands for the 6, 22 and 18 steps the draw pass takes before the filter chips.
        int cy = y + UiScale.S(46);
        int fx = body.X + 12;
        foreach (var chip in CassieHistoryFilters) {
            var chipRect = new Rectangle(fx, cy, UiScale.S(36), UiScale.S(18));
            if (IsVisible(body, chipRect) && _hit.Click(chipRect)) {
                // Changing the filter resets the scroll, because the old offset may be beyond the
                // new list's length.
                _cassieHistoryFilter = chip;
                _cassieHistoryScroll = 0;
            }

            fx += UiScale.S(40);
        }

        cy += UiScale.S(24);
        // The history rows take two 14-unit lines per shown entry (at most eight), or the 16-unit
        // empty line, as the draw pass advances.
        int historyCount = CassieCommandHistorySystem.GetFiltered(
            world,
            _cassieHistoryFilter == "全部" ? null : _cassieHistoryFilter).Count();
        cy += historyCount == 0 ? UiScale.S(16) : Math.Min(8, historyCount) * 2 * UiScale.S(14);
        // The acknowledgement block: 4, then 18 when locked, or 14 plus 14 for an unresolved wave.
        var ackWave = world.CassieBroadcastAck.ActiveWave;
        cy += UiScale.S(4) + (!CassieBroadcastAckSystem.IsAckPanelUnlocked(world) ? UiScale.S(18)
            : UiScale.S(14) + (ackWave != null && !ackWave.Resolved ? UiScale.S(14) : 0));

        // The 8 gap, the infiltration line and bar, the situation header and its shown alerts.
        int alertCount = CollectCassieSituationAlerts(world).Count;
        // The 2 × 14 covers the infiltration text line and its bar row.
        cy += UiScale.S(8) + 2 * UiScale.S(14) + UiScale.S(26)
            + (_cassieSituationExpanded ? alertCount : Math.Min(2, alertCount)) * UiScale.S(14);
        if (_gameSettings != null && _cassieVoiceService != null) {
            cy += UiScale.S(16);
            var localeBtn = new Rectangle(body.X + 12, cy, UiScale.S(56), UiBtnH);
            var previewBtn = new Rectangle(body.X + 72, cy, UiScale.S(72), UiBtnH);
            if (IsVisible(body, localeBtn) && _hit.Click(localeBtn)) {
                // A locale click changes the setting, copies it into the world's broadcast locale,
                // reloads the voice model for it and raises the settings-changed event, in that
                // order, so the reload and any listeners see the new locale.
                _gameSettings.CycleCassieVoiceLocale();
                world.CassieBroadcastLocale = _gameSettings.CassieVoiceLocale;
                _cassieVoiceService.ReinitializeLocale(_gameSettings.CassieVoiceLocale);
                OnSettingsChanged?.Invoke();
            }

            if (IsVisible(body, previewBtn) && _hit.Click(previewBtn))
                _cassieVoiceService.PlayPreview(_gameSettings);
            cy += UiScale.S(28);
        }

        if (CassieDeceptionSystem.IsUnlocked(world)) {
            var deceptionBtn = new Rectangle(body.X + 12, cy, body.Width - 24, UiScale.S(24));
            if (IsVisible(body, deceptionBtn) && _hit.Click(deceptionBtn)) {
                // Falls back to a fixed status text when TryExecute leaves the message null.
                if (CassieDeceptionSystem.TryExecute(world, out string deceptMsg))
                    SetStatus(deceptMsg ?? "欺骗协议已启动。");
                else
                    SetStatus(deceptMsg ?? "无法启动欺骗协议。");
            }
        }

        // Returns the precomputed height rather than the space used, unlike the draw pass.
        return y + height + UiScale.S(8);
    }

    /// <summary>
    /// Handles clicks for the protocol rule editor: the enable toggle, per-row enable, move and
    /// delete buttons, and the add and preset buttons. While scripting is locked it only advances y
    /// by the panel height.
    /// </summary>
    private int UpdateProtocolScriptPanel(Rectangle body, GameWorld world, int y) {
        if (!CassieProtocolScriptSystem.IsScriptingUnlocked(world)) {
            int skipH0 = GetProtocolScriptPanelHeight(world);
            return y + skipH0 + UiScale.S(8);
        }

        int cy = y + UiScale.S(24);
        var toggleBtn = new Rectangle(body.X + 12, cy, body.Width - 24, UiScale.S(22));
        if (IsVisible(body, toggleBtn) && _hit.Click(toggleBtn)) {
            world.CassieProtocol.CustomProtocolEnabled = !world.CassieProtocol.CustomProtocolEnabled;
            SetStatus(world.CassieProtocol.CustomProtocolEnabled ? "自定义协议已启用。" : "已恢复硬编码默认响应。");
        }

        cy += UiScale.S(28);
        // Rows are handled in SortOrder order from a snapshot list, so swaps and deletes made this
        // frame change the world's rules but not the list being walked.
        var rules = world.CassieProtocol.Rules.OrderBy(r => r.SortOrder).ToList();
        for (int i = 0; i < rules.Count; i++) {
            var rule = rules[i];
            // The row rectangle stops 84 short of the right edge so that clicks on the three
            // 22-wide buttons at 78, 52 and 26 from the right do not also toggle the row.
            var rowRect = new Rectangle(body.X, cy, body.Width - UiScale.S(84), UiScale.S(26));
            var upBtn = new Rectangle(body.Right - UiScale.S(78), cy + 2, UiScale.S(22), UiBtnH);
            var downBtn = new Rectangle(body.Right - UiScale.S(52), cy + 2, UiScale.S(22), UiBtnH);
            var delBtn = new Rectangle(body.Right - UiScale.S(26), cy + 2, UiScale.S(22), UiBtnH);
            if (IsVisible(body, rowRect) && _hit.Click(rowRect))
                CycleProtocolRule(rule);
            // Moving up is ignored on the first row, and moving down is ignored on the last.
            if (IsVisible(body, upBtn) && _hit.Click(upBtn) && i > 0)
                SwapProtocolRules(rules[i], rules[i - 1]);
            if (IsVisible(body, downBtn) && _hit.Click(downBtn) && i < rules.Count - 1)
                SwapProtocolRules(rules[i], rules[i + 1]);
            if (IsVisible(body, delBtn) && _hit.Click(delBtn)) {
                // After a removal the remaining rules are reindexed so their sort positions stay
                // contiguous.
                world.CassieProtocol.Rules.Remove(rule);
                ReindexProtocolRules(world);
                SetStatus("已删除协议规则。");
            }

            cy += UiScale.S(28);
        }

        cy += UiScale.S(4);
        var addBtn = new Rectangle(body.X + 12, cy, UiScale.S(72), UiScale.S(22));
        var presetBtn = new Rectangle(body.X + 90, cy, UiScale.S(88), UiScale.S(22));
        var presetStrict = new Rectangle(body.X + 182, cy, UiScale.S(72), UiScale.S(22));
        var presetAdv = new Rectangle(body.X + 258, cy, UiScale.S(72), UiScale.S(22));
        if (IsVisible(body, addBtn) && _hit.Click(addBtn)) {
            // A new rule starts as a suggest-only check on a loose count of at least 1, enabled;
            // TryAddRule may refuse it and supply an error message.
            var newRule = new CassieProtocolRule {
                Condition = CassieProtocolConditionType.LooseCountGte,
                Threshold = 1,
                Action = CassieProtocolActionType.SuggestOnly,
                Enabled = true
            };
            if (CassieProtocolScriptSystem.TryAddRule(world, newRule, out var err))
                SetStatus("已添加协议规则，点击行可切换启用。");
            else
                SetStatus(err ?? "无法添加。");
        }

        if (IsVisible(body, presetBtn) && _hit.Click(presetBtn)) {
            // Each preset button hands a preset to ApplyPreset and then shows which one was
            // loaded.
            CassieProtocolScriptSystem.ApplyPreset(world, CassieProtocolPreset.FoundationStandard);
            SetStatus("已加载基金会标准预设。");
        }

        if (IsVisible(body, presetStrict) && _hit.Click(presetStrict)) {
            CassieProtocolScriptSystem.ApplyPreset(world, CassieProtocolPreset.Conservative);
            SetStatus("已加载保守封锁预设。");
        }

        if (IsVisible(body, presetAdv) && _hit.Click(presetAdv)) {
            CassieProtocolScriptSystem.ApplyPreset(world, CassieProtocolPreset.SuggestOnly);
            SetStatus("已加载建议模式预设。");
        }

        return y + GetProtocolScriptPanelHeight(world) + UiScale.S(8);
    }

    /// <summary>
    /// Flips only the enabled flag; the rule's condition and action stay as they are.
    /// </summary>
    private static void CycleProtocolRule(CassieProtocolRule rule) {
        rule.Enabled = !rule.Enabled;
    }

    /// <summary>
    /// Exchanges the two sort keys with a tuple swap, so the new order shows from the next sort; if
    /// both keys are equal the order does not change.
    /// </summary>
    private static void SwapProtocolRules(CassieProtocolRule a, CassieProtocolRule b) {
        (a.SortOrder, b.SortOrder) = (b.SortOrder, a.SortOrder);
    }
}
