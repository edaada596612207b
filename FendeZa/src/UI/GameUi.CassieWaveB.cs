/*
 * Draws and handles clicks for a CASSIE automation panel, and also computes the height of a second
 * CASSIE panel. The draw pass and the update pass each lay out the same rows on their own,
 * advancing a y cursor by fixed scaled amounts. Update never reads positions back from draw, so
 * any change to a row height or condition in one pass must be mirrored in the other, or clicks
 * will land on the wrong button. Both passes return y plus the panel height plus 8 scaled pixels,
 * so the caller can stack the next panel below. Voice toggles write to _gameSettings, while zone
 * policy, observation fill and advisories change state on the GameWorld.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FendeZa.Core.Cassie;
using FendeZa.Core.Simulation;

namespace FendeZa.UI
{
    public sealed partial class GameUi
    {
        /// <summary>
        /// The panel height comes from GetCassieWaveBPanelHeight, not from the rows actually drawn,
        /// so the returned y is the same whether or not anything is drawn.
        /// </summary>
        private int DrawCassieWaveBPanel(SpriteBatch sb, FontSet fonts, Rectangle body, GameWorld world, int y)
        {
            int panelH = GetCassieWaveBPanelHeight(world);
            var panelRect = new Rectangle(body.X, y, body.Width, panelH);
            // When the panel lies outside the body it is not drawn, but the full advance is still
            // returned so the panels below keep their places.
            if (!IsVisible(body, panelRect))
                return y + panelH + UiScale.S(8);

            _ui.DrawPanel(sb, panelRect, UiTheme.BgCard);

            // If both fonts are null, every tiny?.DrawText is skipped but py still advances, so
            // button positions do not shift.
            var tiny = fonts.Tiny ?? fonts.Primary;
            int py = y + UiScale.S(6);

            tiny?.DrawText(sb, "C.A.S.S.I.E 增强", new Vector2(body.X + 12, py), UiTheme.TextAccent);
            py += UiScale.S(22);

            var auto = world.CassieAutomation;
            tiny?.DrawText(sb, $"封锁疲劳 {auto.LockdownFatigueLevel:0}/100 · {CassieLockdownFatigueSystem.GetFatigueLabel(world)}",
                new Vector2(body.X + 12, py), UiTheme.TextSecondary);
            _helpTip.Offer(_hit, new Rectangle(body.X + 12, py, body.Width - 24, UiScale.S(14)),
                $"近 7 日封锁 {auto.RollingLockdownCount7d} 次 · 误报 {auto.FalseAlarmCount7d}。疲劳过高时封锁更迟钝。");
            py += UiScale.S(14);
            // The fill is the fatigue level divided by 100: a level of 45 gives 0.45 in amber, and
            // any level of 60 or more turns red.
            _ui.DrawProgressBar(sb, new Rectangle(body.X + 12, py, body.Width - 24, UiScale.S(6)),
                auto.LockdownFatigueLevel / 100f,
                auto.LockdownFatigueLevel >= 60f ? UiTheme.AccentRed : UiTheme.AccentAmber);
            py += UiScale.S(18);

            // The voice section appears only when settings are present, and the update pass tests
            // the same condition so its offsets match.
            if (_gameSettings != null)
            {
                tiny?.DrawText(sb, "分级语音播报", new Vector2(body.X + 12, py), UiTheme.TextMuted);
                py += UiScale.S(16);

                bool voice = _gameSettings.CassieVoiceEnabled;
                bool synth = _gameSettings.CassieSyntheticVoiceEnabled;
                tiny?.DrawText(sb, $"语音 {(voice ? "开" : "关")} · 合成音 {(synth ? "开" : "关")} · {_gameSettings.CassieVoiceLocale.ToUpperInvariant()}",
                    new Vector2(body.X + 12, py), voice ? UiTheme.TextSecondary : UiTheme.TextMuted);
                py += UiScale.S(14);

                // X offsets are unscaled while widths are scaled. If UiScale.S returns its input
                // unchanged, each 64-pixel button ends at 12 + 64 = 76, 4 pixels before the next
                // one starts at 80.
                var btnInfo = new Rectangle(body.X + 12, py, UiScale.S(64), UiBtnH);
                var btnWarn = new Rectangle(body.X + 80, py, UiScale.S(64), UiBtnH);
                var btnCrit = new Rectangle(body.X + 148, py, UiScale.S(64), UiBtnH);
                var btnSynth = new Rectangle(body.X + 216, py, UiScale.S(72), UiBtnH);

                // The last argument draws each button pressed when its setting is on.
                _ui.DrawButton(sb, fonts, btnInfo, "Info", _hit.Hover(btnInfo), _gameSettings.CassieVoiceInfoEnabled);
                _ui.DrawButton(sb, fonts, btnWarn, "Warn", _hit.Hover(btnWarn), _gameSettings.CassieVoiceWarningEnabled);
                _ui.DrawButton(sb, fonts, btnCrit, "Crit", _hit.Hover(btnCrit), _gameSettings.CassieVoiceCriticalEnabled);
                _ui.DrawButton(sb, fonts, btnSynth, "合成音", _hit.Hover(btnSynth), synth);
                py += UiScale.S(28);

                var btnStereo = new Rectangle(body.X + 12, py, UiScale.S(120), UiBtnH);
                _ui.DrawButton(sb, fonts, btnStereo, _gameSettings.CassieStereoPositioningEnabled ? "立体声定位：开" : "立体声定位：关", _hit.Hover(btnStereo), _gameSettings.CassieStereoPositioningEnabled);
                _helpTip.Offer(_hit, btnStereo, "开启后，突破播报会按威胁方向左右偏移（建议耳机）。");
                py += UiScale.S(22);
            }

            if (CassieZonePolicySystem.IsUnlocked(world))
            {
                tiny?.DrawText(sb, "分区响应策略", new Vector2(body.X + 12, py), UiTheme.TextMuted);
                py += UiScale.S(18);
                // One row is drawn for each entry in PanelScopes. The update pass walks the same
                // collection in the same order, so row i maps to scope i.
                foreach (var scope in CassieZoneScope.PanelScopes)
                {
                    var mode = CassieZonePolicySystem.GetMode(world, scope);
                    string label = $"{scope.GetShortLabel()} · {CassieZonePolicySystem.GetModeLabel(mode)}";
                    var modeBtn = new Rectangle(body.X + 12, py, body.Width - 24, UiBtnH);
                    // Any mode other than FullAuto is drawn highlighted.
                    _ui.DrawButton(sb, fonts, modeBtn, label, _hit.Hover(modeBtn), mode != CassieZoneResponseMode.FullAuto);
                    py += UiScale.S(24);
                }
            }
            else
            {
                tiny?.DrawText(sb, "锁定 · 需科研「分区响应策略」", new Vector2(body.X + 12, py), UiTheme.TextMuted);
                py += UiScale.S(18);
            }

            if (CassieObservationDispatchSystem.IsUnlocked(world))
            {
                // This button is 28 scaled pixels tall and advances the cursor by 34, unlike the
                // UiBtnH rows.
                var autoBtn = new Rectangle(body.X + 12, py, body.Width - 24, UiScale.S(28));
                _ui.DrawButton(sb, fonts, autoBtn,
                    auto.AutoObservationFillEnabled ? "自主观察补岗：开" : "自主观察补岗：关",
                    _hit.Hover(autoBtn), pressed: false,
                    accent: auto.AutoObservationFillEnabled ? UiTheme.AccentGreen : UiTheme.TextMuted);
                py += UiScale.S(34);
            }
            else
            {
                tiny?.DrawText(sb, "锁定 · 需科研「自主观察调度协议」", new Vector2(body.X + 12, py), UiTheme.TextMuted);
                py += UiScale.S(18);
            }

            tiny?.DrawText(sb, "并行隔离状态", new Vector2(body.X + 12, py), UiTheme.TextMuted);
            py += UiScale.S(16);
            var zones = world.Cassie.ResponseState.IsolationZones;
            // With no zones, a single placeholder row is drawn, which is why the update pass
            // counts at least one row here.
            if (zones.Count == 0)
            {
                tiny?.DrawText(sb, "· 无活跃隔离区", new Vector2(body.X + 12, py), UiTheme.TextSecondary);
                py += UiScale.S(16);
            }
            else
            {
                foreach (var zone in zones)
                {
                    tiny?.DrawText(sb, $"· {zone.Scope.GetDisplayName()} · {zone.SealedCells.Count} 格",
                        new Vector2(body.X + 12, py), UiTheme.AccentAmber);
                    py += UiScale.S(16);
                }
            }

            // At most the first three pending advisories are shown, each as a clickable adopt
            // button.
            foreach (var adv in auto.PendingAdvisories.Take(3))
            {
                var advBtn = new Rectangle(body.X + 12, py, body.Width - 24, UiBtnH);
                _ui.DrawButton(sb, fonts, advBtn,
                    $"采纳 · {adv.Scope.GetShortLabel()} · {adv.ActionLabel}",
                    _hit.Hover(advBtn), pressed: false, accent: UiTheme.AccentAmber);
                py += UiScale.S(22);
            }
            return y + panelH + UiScale.S(8);
        }

        /// <summary>
        /// The input pass mirrors the draw pass row for row and returns the same value. It tests
        /// each button against the body with IsVisible before accepting a click, rather than
        /// testing the whole panel.
        /// </summary>
        private int UpdateCassieWaveBPanel(Rectangle body, GameWorld world, int y)
        {
            int panelH = GetCassieWaveBPanelHeight(world);
            // Skips the header row, which is 6 + 22 scaled pixels in the draw pass, and the fatigue
            // rows, which are 14 + 18.
            int yy = y + UiScale.S(28) + UiScale.S(32);
            if (_gameSettings != null)
            {
                // Skips the voice heading (16) and the status line (14) to reach the button row.
                yy += UiScale.S(16) + UiScale.S(14);
                var btnInfo = new Rectangle(body.X + 12, yy, UiScale.S(64), UiBtnH);
                var btnWarn = new Rectangle(body.X + 80, yy, UiScale.S(64), UiBtnH);
                var btnCrit = new Rectangle(body.X + 148, yy, UiScale.S(64), UiBtnH);
                var btnSynth = new Rectangle(body.X + 216, yy, UiScale.S(72), UiBtnH);
                // Each toggle flips only its own setting.
                if (IsVisible(body, btnInfo) && _hit.Click(btnInfo))
                {
                    _gameSettings.CassieVoiceInfoEnabled = !_gameSettings.CassieVoiceInfoEnabled;
                }

                if (IsVisible(body, btnWarn) && _hit.Click(btnWarn))
                {
                    _gameSettings.CassieVoiceWarningEnabled = !_gameSettings.CassieVoiceWarningEnabled;
                }

                if (IsVisible(body, btnCrit) && _hit.Click(btnCrit))
                {
                    _gameSettings.CassieVoiceCriticalEnabled = !_gameSettings.CassieVoiceCriticalEnabled;
                }

                if (IsVisible(body, btnSynth) && _hit.Click(btnSynth))
                {
                    _gameSettings.CassieSyntheticVoiceEnabled = !_gameSettings.CassieSyntheticVoiceEnabled;
                }
                yy += UiScale.S(28);
                var btnStereo = new Rectangle(body.X + 12, yy, UiScale.S(120), UiBtnH);
                if (IsVisible(body, btnStereo) && _hit.Click(btnStereo))
                {
                    _gameSettings.CassieStereoPositioningEnabled = !_gameSettings.CassieStereoPositioningEnabled;
                    // Only the stereo toggle raises OnSettingsChanged; the other four change
                    // _gameSettings without raising it.
                    OnSettingsChanged?.Invoke();
                }
                yy += UiScale.S(22);
            }

            if (CassieZonePolicySystem.IsUnlocked(world))
            {
                // Skips the policy heading row before the first scope button.
                yy += UiScale.S(18);
                foreach (var scope in CassieZoneScope.PanelScopes)
                {
                    var modeBtn = new Rectangle(body.X + 12, yy, body.Width - 24, UiBtnH);
                    if (IsVisible(body, modeBtn) && _hit.Click(modeBtn))
                    {
                        // Each click advances that scope to its next mode; the new label shows on
                        // the next draw.
                        CassieZonePolicySystem.CycleMode(world, scope);
                    }
                    yy += UiScale.S(24);
                }
            }
            else
            {
                // Matches the single locked-notice row that the draw pass writes.
                yy += UiScale.S(18);
            }

            if (CassieObservationDispatchSystem.IsUnlocked(world))
            {
                var autoBtn = new Rectangle(body.X + 12, yy, body.Width - 24, UiScale.S(28));
                if (IsVisible(body, autoBtn) && _hit.Click(autoBtn))
                {
                    world.CassieAutomation.AutoObservationFillEnabled = !world.CassieAutomation.AutoObservationFillEnabled;
                }
                yy += UiScale.S(34);
            }
            else
            {
                yy += UiScale.S(18);
            }
            // The isolation heading takes 16, then each zone takes a 16-pixel row. Math.Max counts
            // the placeholder row, so 0 zones advance 16 and 3 zones advance 48.
            yy += UiScale.S(16);
            yy += Math.Max(1, world.Cassie.ResponseState.IsolationZones.Count) * UiScale.S(16);
            // The first three advisories are copied into a list, so the loop does not enumerate
            // the live collection while TryAdoptAdvisory runs.
            foreach (var adv in world.CassieAutomation.PendingAdvisories.Take(3).ToList())
            {
                var advBtn = new Rectangle(body.X + 12, yy, body.Width - 24, UiBtnH);
                if (IsVisible(body, advBtn) && _hit.Click(advBtn))
                {
                    // Either outcome posts a status with 4f as its second argument, and a null msg
                    // falls back to a default success or failure text.
                    if (CassieZonePolicySystem.TryAdoptAdvisory(world, adv.Id, out string msg))
                    {
                        SetStatus(msg ?? "建议已采纳。", 4f);
                    }
                    else
                    {
                        SetStatus(msg ?? "无法采纳建议。", 4f);
                    }
                }
                yy += UiScale.S(22);
            }
            return y + panelH + UiScale.S(8);
        }

        /// <summary>
        /// If UiScale.S returns its input unchanged, the fixed part is 28 + 24 + 22 + 8×28 + 28 =
        /// 326, plus 52 when the ack panel is unlocked (18 otherwise), plus 36 + 26, giving 440.
        /// With 5 alerts collapsed, 2 rows add 28 and the alert block adds 44, for 512. An unlocked
        /// deception section adds 56, and the final 12 brings the total to 580.
        /// </summary>
        private int GetCassieWaveCPanelHeight(GameWorld world)
        {
            int fixedH = UiScale.S(28) + UiScale.S(24) + UiScale.S(22) + 8 * UiScale.S(28) + UiScale.S(28)
                + (CassieBroadcastAckSystem.IsAckPanelUnlocked(world) ? UiScale.S(52) : UiScale.S(18))
                + UiScale.S(36) + UiScale.S(26);
            int alertCount = CollectCassieSituationAlerts(world).Count;
            // When collapsed, at most two alert rows are counted; when expanded, every collected
            // alert is counted.
            int alertRows = _cassieSituationExpanded ? alertCount : Math.Min(2, alertCount);
            int h = fixedH + alertRows * UiScale.S(14) + UiScale.S(44);
            h += CassieDeceptionSystem.IsUnlocked(world) ? UiScale.S(56) : UiScale.S(18);
            h += UiScale.S(12);
            return h;
        }
    }
}
