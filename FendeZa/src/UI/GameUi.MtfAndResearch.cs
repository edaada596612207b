/*
 * Part of the game UI class that draws the task-force management panel, the research view, staff
 * need bars and the height measure for an SCP procedure block. The panel draws top to bottom into
 * a caller-supplied body rectangle, using a shared y cursor passed by reference. Each row advances
 * that cursor whether or not it is drawn, while IsVisible decides only whether the row is painted.
 * Per-squad detail controls appear only for the squad whose id matches _selectedMtfSquadId. The
 * drill and recon buttons pick their target through the stored _mtfDrillTargetIndex and
 * _mtfReconTargetIndex fields.
 */
using System;
using System.Linq;
using FontStashSharp;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FendeZa.Core;
using FendeZa.Core.Containment;
using FendeZa.Core.Mtf;
using FendeZa.Core.Personnel;
using FendeZa.Core.Simulation;

namespace FendeZa.UI;

public sealed partial class GameUi
{
    /// <summary>
    /// Draws the panel from the current y and leaves y just past the last row it laid out, so the
    /// caller can continue below or measure the content height. _hit.Hover is used here only for
    /// hover highlighting; the method changes no game state.
    /// </summary>
    private void DrawMtfPanel(
        SpriteBatch sb,
        FontSet fonts,
        Rectangle body,
        GameWorld world,
        ref int y)
    {
        // Falls back to the primary font when a smaller size is missing; the null-conditional
        // DrawText calls below still tolerate a null result.
        var tiny = fonts.Tiny ?? fonts.Primary;
        var small = fonts.Small ?? fonts.Primary;

        // Each button is skipped when outside the body, but the y step after it runs regardless,
        // so rows below keep their positions while scrolling.
        var createRect = new Rectangle(body.X, y, body.Width, UiScale.S(32));
        if (IsVisible(body, createRect))
            _ui.DrawButton(sb, fonts, createRect, "+ 组建标准编队", _hit.Hover(createRect), false, true, UiTheme.AccentBlue);

        y += UiScale.S(36);
        var promoteRect = new Rectangle(body.X, y, body.Width, UiScale.S(32));
        if (IsVisible(body, promoteRect))
            _ui.DrawButton(sb, fonts, promoteRect, "提拔安保 → 特遣候选", _hit.Hover(promoteRect), false, true, UiTheme.AccentAmber);

        y += UiScale.S(28);
        var ammoRect = new Rectangle(body.X, y, body.Width, UiScale.S(32));
        if (IsVisible(body, ammoRect))
            _ui.DrawButton(sb, fonts, ammoRect, "紧急弹药补给（¥8,000）",
                _hit.Hover(ammoRect), false, true, UiTheme.AccentGreen);

        y += UiScale.S(36);
        var jointRect = new Rectangle(body.X, y, body.Width, UiScale.S(32));
        if (IsVisible(body, jointRect))
        {
            // Remaining days use integer division by 1440 minutes and are clamped to at least 1:
            // 3000 minutes left gives 2, and 500 minutes left gives 1 rather than 0.
            var label = world.JointExercise.InProgress
                ? $"联合演习中 · 剩余 {Math.Max(1L, (world.JointExercise.CompletesAtMinute - world.GameMinute) / 1440L)} 日"
                : (MtfJointExerciseSystem.CanSchedule(world) ? "申请联合演习（¥85k · 5日 · 审计加成）" : "联合演习（不可用）");
            // While an exercise is running the button is drawn in its active state with the purple
            // accent; otherwise it uses the card background.
            _ui.DrawButton(sb, fonts, jointRect, label, _hit.Hover(jointRect), world.JointExercise.InProgress, true,
                world.JointExercise.InProgress ? UiTheme.AccentPurple : UiTheme.BgCard);
        }

        y += UiScale.S(36);
        // The buff line and its 18-unit step exist only while the buff is active, so everything
        // below shifts up by that amount when it is not.
        if (MtfJointExerciseSystem.HasAuditBuff(world))
        {
            tiny?.DrawText(sb, "联合演习审计加成生效中（月结 ×1.05）", new Vector2(body.X, y), UiTheme.AccentGreen);
            y += UiScale.S(18);
        }

        tiny?.DrawText(sb, $"营房 {MtfHelper.CountMtfPersonnel(world)}/{MtfHelper.GetBarracksCapacity(world)} · 弹药 {world.Logistics.MtfAmmunitionStock}/{200}",
            new Vector2(body.X, y), UiTheme.TextMuted);
        if (world.Logistics.PendingMtfReconIntel != null)
        {
            y += UiScale.S(18);
            // The bonus is shown as a truncated percentage, so 0.155 displays as 15.
            tiny?.DrawText(sb, $"侦察情报就绪：{world.Logistics.PendingMtfReconIntel.ScpDefinitionId} +{(int)(world.Logistics.PendingMtfReconIntel.CaptureBonus * 100)}%",
                new Vector2(body.X, y), UiTheme.AccentAmber);
        }

        y += UiScale.S(20);
        // Each deployment takes one 18-unit text line, and a 4-unit gap follows the list only when
        // it is non-empty.
        if (world.ActiveMtfDeployments.Count > 0)
        {
            foreach (var dep in world.ActiveMtfDeployments)
            {
                var sq = MtfHelper.GetSquad(world, dep.SquadId);
                // Status comes from the first loose entity with the matching definition id; if
                // none is loose, the status suffix is omitted entirely.
                var scp = world.ScpEntities.FirstOrDefault(e => e.IsLoose && e.ScpDefinitionId == dep.ScpDefinitionId);
                var status = scp != null ? MtfNightCombatSystem.GetStatusLabel(world, scp) : "";
                var vehicleTag = dep.UseVehicle ? " · 载具机动" : "";
                // In transit the line shows the entry delay in whole seconds; in any other phase
                // it shows the hold time with one decimal.
                tiny?.DrawText(sb,
                    $"现场：{sq?.Designation ?? "?"} → {dep.ScpDefinitionId} · {MtfOnSiteDeploymentSystem.GetPhaseLabel(dep.Phase)}" +
                    vehicleTag +
                    (dep.Phase == MtfDeploymentPhase.Transit
                        ? $" {dep.EntryDelayRemainingSeconds:0}s"
                        : $" 接敌 {dep.HoldSeconds:0.0}s") +
                    (string.IsNullOrEmpty(status) ? "" : $" · {status}"),
                    new Vector2(body.X, y), UiTheme.AccentAmber);
                y += UiScale.S(18);
            }
            y += UiScale.S(4);
        }

        tiny?.DrawText(sb, "候选/队员训练需通电训练场", new Vector2(body.X, y), UiTheme.TextMuted);
        y += UiScale.S(24);

        // With no squads the method returns here, so the closing hint at the end of the panel is
        // not drawn in that case.
        if (world.MtfSquads.Count == 0)
        {
            tiny?.DrawText(sb, "尚无编队。完成「站点特遣队计划」并建设指挥室后可组建。",
                new Vector2(body.X, y), UiTheme.TextSecondary);
            return;
        }

        foreach (var squad in world.MtfSquads)
        {
            var row = new Rectangle(body.X, y, body.Width, UiScale.S(88));
            // A hidden squad card still advances y by its full 92 units (88 card plus 4 gap), and
            // when selected its expanded controls still advance the cursor as if on screen.
            if (!IsVisible(body, row))
            {
                if (_selectedMtfSquadId != squad.Id) { y += UiScale.S(92); continue; }
                goto cardDone;
            }
            // The card is highlighted when its squad is selected or hovered.
            _ui.DrawCard(sb, row, _selectedMtfSquadId == squad.Id || _hit.Hover(row));

            var insignia = MtfInsigniaRegistry.GetDisplayName(squad.InsigniaId);
            small?.DrawText(sb, $"{squad.Designation} · {insignia}",
                new Vector2(body.X + 12, y + UiScale.S(8)), UiTheme.TextPrimary);
            var readiness = MtfHelper.GetSquadReadiness(world, squad);
            tiny?.DrawText(sb, $"{squad.OperativeIds.Count} 人 · 就绪 {readiness:0}% · 疲劳 {squad.Fatigue:0}% · {SquadStatusLabel(squad)}",
                new Vector2(body.X + 12, y + UiScale.S(30)), UiTheme.TextMuted);
            // Only one status line fits at row offset 48. High fatigue wins, then an unfinished
            // recovery, then the loadout and commander line, then the missing-member warning.
            if (squad.Fatigue >= 85f)
                tiny?.DrawText(sb, "须轮换休整", new Vector2(body.X + 12, y + UiScale.S(48)), UiTheme.AccentRed);
            else if (squad.Status == MtfSquadStatus.Recovering && squad.AvailableAfterMinute > world.GameMinute)
            {
                var days = (squad.AvailableAfterMinute - world.GameMinute) / 1440L;
                tiny?.DrawText(sb, $"恢复中 · 剩余约 {days} 天", new Vector2(body.X + 12, y + UiScale.S(48)), UiTheme.AccentAmber);
            }
            else if (MtfEquipmentSystem.IsLoadoutUnlocked(world))
            {
                var cmd = MtfCommanderSystem.GetCommander(world, squad);
                var cmdLabel = cmd == null ? "" : $" · 指挥 {cmd.Name}（{MtfCommanderSystem.TraitLabel(cmd.MtfCommanderTrait)}）";
                // A squad without an equipped loadout is labelled as Breach.
                tiny?.DrawText(sb,
                    $"装备 {MtfEquipmentSystem.GetLoadoutLabel(squad.EquippedLoadout ?? MtfEquipmentLoadout.Breach)}{cmdLabel}{(squad.PendingReplacementSlots > 0 ? $" · 缺编 {squad.PendingReplacementSlots}" : "")}",
                    new Vector2(body.X + 12, y + UiScale.S(48)), UiTheme.TextSecondary);
            }
            else if (squad.PendingReplacementSlots > 0)
                tiny?.DrawText(sb, $"缺编替补 ×{squad.PendingReplacementSlots}",
                    new Vector2(body.X + 12, y + UiScale.S(48)), UiTheme.AccentRed);

            cardDone:
            y += UiScale.S(92);

            // The expanded controls for the selected squad follow the card and keep advancing y
            // even when the card itself was off screen.
            if (_selectedMtfSquadId == squad.Id)
            {
                var addRect = new Rectangle(body.X + UiScale.S(8), y, body.Width - UiScale.S(16), UiScale.S(28));
                if (IsVisible(body, addRect))
                    _ui.DrawButton(sb, fonts, addRect, "编入下一名 MTF 队员", _hit.Hover(addRect), false, true, UiTheme.AccentGreen);
                y += UiScale.S(32);

                if (squad.PendingReplacementSlots > 0)
                {
                    var repRect = new Rectangle(body.X + UiScale.S(8), y, body.Width - UiScale.S(16), UiScale.S(28));
                    if (IsVisible(body, repRect))
                        _ui.DrawButton(sb, fonts, repRect,
                            $"申请替补训练（×{squad.PendingReplacementSlots}）",
                            _hit.Hover(repRect), false, true, UiTheme.AccentAmber);
                    y += UiScale.S(32);
                }

                if (MtfEquipmentSystem.IsLoadoutUnlocked(world))
                {
                    // The three loadouts are listed in a fixed order, each taking 30 units. The
                    // one equal to the equipped loadout is marked and drawn active.
                    foreach (var loadout in new[]
                             {
                                 MtfEquipmentLoadout.Breach,
                                 MtfEquipmentLoadout.Contain,
                                 MtfEquipmentLoadout.Memetic
                             })
                    {
                        var current = squad.EquippedLoadout == loadout;
                        var loadoutRect = new Rectangle(body.X + UiScale.S(8), y, body.Width - UiScale.S(16), UiScale.S(26));
                        if (IsVisible(body, loadoutRect))
                            _ui.DrawButton(sb, fonts, loadoutRect,
                                (current ? "● " : "") + MtfEquipmentSystem.GetLoadoutLabel(loadout),
                                _hit.Hover(loadoutRect), current,
                                true,
                                current ? UiTheme.AccentBlue : UiTheme.BgCard);
                        y += UiScale.S(30);
                    }
                }
                else
                {
                    tiny?.DrawText(sb, "完成「特遣队装备编制」研究后可切换装备", new Vector2(body.X + 12, y), UiTheme.TextMuted);
                    y += UiScale.S(22);
                }

                if (MtfCommanderSystem.IsUnlocked(world))
                {
                    var rotateCmd = new Rectangle(body.X + UiScale.S(8), y, body.Width - UiScale.S(16), UiScale.S(28));
                    if (IsVisible(body, rotateCmd))
                        _ui.DrawButton(sb, fonts, rotateCmd, "轮换指挥官", _hit.Hover(rotateCmd), false, true, UiTheme.BgCard);
                    y += UiScale.S(32);
                }

                if (MtfVehicleSystem.HasVehicleInfrastructure(world))
                {
                    var vehicleRect = new Rectangle(body.X + UiScale.S(8), y, body.Width - UiScale.S(16), UiScale.S(26));
                    if (IsVisible(body, vehicleRect))
                        _ui.DrawButton(sb, fonts, vehicleRect,
                            (squad.UseVehicleByDefault ? "● " : "") + "装甲车支援（加速 · +¥12k · 噪音）",
                            _hit.Hover(vehicleRect), squad.UseVehicleByDefault, true,
                            squad.UseVehicleByDefault ? UiTheme.AccentAmber : UiTheme.BgCard);
                    y += UiScale.S(30);
                }

                var insignias = MtfInsigniaRegistry.All;
                for (var i = 0; i < insignias.Count; i++)
                {
                    var ins = insignias[i];
                    // Insignias are laid out in a two-column grid. With a body width of 300, each
                    // button is (300-24)/2 = 138 wide, the left column starts at X+8, and the
                    // right column starts at X+154, leaving an 8-unit right margin.
                    var col = i % 2;
                    var gridRow = i / 2;
                    var btn = new Rectangle(
                        body.X + UiScale.S(8) + col * ((body.Width - UiScale.S(24)) / 2 + UiScale.S(8)),
                        y + gridRow * UiScale.S(28),
                        (body.Width - UiScale.S(24)) / 2,
                        UiScale.S(24));
                    // Matching ignores case; it calls Equals on squad.InsigniaId, so that id must
                    // not be null.
                    var selected = squad.InsigniaId.Equals(ins.Id, StringComparison.OrdinalIgnoreCase);
                    if (IsVisible(body, btn))
                        _ui.DrawButton(sb, fonts, btn, (selected ? "● " : "") + ins.DisplayName,
                            _hit.Hover(btn), selected, true, selected ? UiTheme.AccentBlue : UiTheme.BgCard);
                }
                // y advances by the number of grid rows, rounded up: 5 insignias give (5+1)/2 = 3
                // rows of 28 units.
                y += UiScale.S(28 * ((insignias.Count + 1) / 2));

                var drillTargets = MtfTacticalDrillSystem.GetDrillTargetScps(world).ToList();
                if (drillTargets.Count > 0)
                {
                    // The stored index wraps by modulo, so index 5 with 3 targets selects the
                    // third target; this relies on the index being non-negative.
                    var drillScp = drillTargets[_mtfDrillTargetIndex % drillTargets.Count];
                    var drillRect = new Rectangle(body.X + UiScale.S(8), y, body.Width - UiScale.S(16), UiScale.S(28));
                    if (IsVisible(body, drillRect))
                        _ui.DrawButton(sb, fonts, drillRect,
                            $"战术预演 · {drillScp.Name}（¥15k/3日）",
                            _hit.Hover(drillRect), false, true, UiTheme.AccentPurple);
                    y += UiScale.S(32);
                }

                var reconTargets = MtfReconSystem.GetReconTargetScps(world).ToList();
                if (reconTargets.Count > 0)
                {
                    var reconScp = reconTargets[_mtfReconTargetIndex % reconTargets.Count];
                    var reconRect = new Rectangle(body.X + UiScale.S(8), y, body.Width - UiScale.S(16), UiScale.S(28));
                    if (IsVisible(body, reconRect))
                        _ui.DrawButton(sb, fonts, reconRect,
                            $"外勤侦察 · {reconScp.Name}（2日）",
                            _hit.Hover(reconRect), false, true, UiTheme.AccentAmber);
                    y += UiScale.S(32);
                }

                if (MtfRadiationReconSystem.HasPendingRecon(world) ||
                    world.RadiationRecon.ActiveSquadId == squad.Id)
                {
                    // The sector shown is the active sector, else the first pending sector, else a
                    // placeholder.
                    var sector = world.RadiationRecon.ActiveSectorKey
                        ?? world.RadiationRecon.PendingSectorKeys.FirstOrDefault()
                        ?? "?";
                    // Only the squad currently running the radiation recon gets the in-progress
                    // label; other squads see the offer to start one.
                    var reconLabel = world.RadiationRecon.ActiveSquadId == squad.Id
                        ? $"辐射侦察中 · {SectorFallenSystem.FormatSectorKey(sector)}"
                        : $"辐射区侦察 · {SectorFallenSystem.FormatSectorKey(sector)}（3日）";
                    var radRect = new Rectangle(body.X + UiScale.S(8), y, body.Width - UiScale.S(16), UiScale.S(28));
                    if (IsVisible(body, radRect))
                        _ui.DrawButton(sb, fonts, radRect, reconLabel,
                            _hit.Hover(radRect), false, true, UiTheme.AccentGreen);
                    y += UiScale.S(32);
                }

                // Operatives missing from the personnel list get no row and no y step, and no
                // member row is laid out at all until memetic combat is unlocked.
                foreach (var opId in squad.OperativeIds)
                {
                    var member = world.Personnel.FirstOrDefault(p => p.Id == opId);
                    if (member == null || !MtfMemeticCombatSystem.IsUnlocked(world)) continue;
                    var trainRect = new Rectangle(body.X + UiScale.S(8), y, body.Width - UiScale.S(16), UiScale.S(26));
                    if (IsVisible(body, trainRect))
                    {
                        // An operative in training is labelled as such first, then a fully
                        // certified one, and any other operative is offered the training action.
                        var memeticLabel = MtfMemeticCombatSystem.IsInTraining(member, world)
                            ? $"{member.Name} · 模因战训中"
                            : MtfMemeticCombatSystem.IsFullyCertified(member)
                                ? $"{member.Name} · 模因已认证"
                                : $"模因战训 · {member.Name}";
                        _ui.DrawButton(sb, fonts, trainRect, memeticLabel,
                            _hit.Hover(trainRect), false, true, UiTheme.BgCard);
                    }
                    y += UiScale.S(30);
                }
            }
        }

        y += UiScale.S(8);
        tiny?.DrawText(sb, "外勤/召回编队在 C.A.S.S.I.E 面板切换", new Vector2(body.X, y), UiTheme.TextMuted);
    }

    /// <summary>
    /// Maps a squad status to a short label; a field deployment reads as recon when the squad is on
    /// a recon mission, and any status not listed falls back to its enum name.
    /// </summary>
    private static string SquadStatusLabel(MtfSquad squad) => squad.Status switch
    {
        MtfSquadStatus.Idle => "待命",
        MtfSquadStatus.Recovering => "恢复",
        MtfSquadStatus.FieldDeploy => squad.IsReconMission ? "侦察" : "外勤",
        MtfSquadStatus.OnSiteDeploy => "现场",
        MtfSquadStatus.Training => "训练",
        MtfSquadStatus.TacticalDrill => "战术预演",
        MtfSquadStatus.JointExercise => "联合演习",
        _ => squad.Status.ToString()
    };

    /// <summary>
    /// Draws two bars side by side with a 4-unit gap. For w = 100, each bar is 48 wide and the
    /// second starts at x+52. Hunger and fatigue are divided by 100, so they are treated as 0–100
    /// values.
    /// </summary>
    private void DrawPersonnelNeedBars(SpriteBatch sb, int x, int y, int w, StaffMember p)
    {
        var third = (w - 4) / 2;
        _ui.DrawProgressBar(sb, new Rectangle(x, y, third, 6), p.Hunger / 100f, UiTheme.AccentAmber);
        _ui.DrawProgressBar(sb, new Rectangle(x + third + 4, y, third, 6), p.Fatigue / 100f, UiTheme.AccentBlue);
    }

    /// <summary>
    /// Research drawing is delegated entirely to the research tree component.
    /// </summary>
    private void DrawResearch(SpriteBatch sb, FontSet fonts, Rectangle body, GameWorld world)
    {
        _researchTree.Draw(sb, fonts, _ui, body, world);
    }

    /// <summary>
    /// Computes the pixel height of a procedure block from the same text the block would contain,
    /// wrapped at textW. Optional parts add height only when their flags or world are supplied.
    /// </summary>
    private int MeasureScpProcedureBlockHeight(
        SpriteFontBase tiny,
        ScpDefinition scp,
        int textW,
        GameWorld? world = null,
        bool includeRecontainButton = false,
        bool isLooseEntity = false)
    {
        // Starts with an 8-unit top pad plus a 22-unit header row; the final return adds an 8-unit
        // bottom pad.
        var h = UiScale.S(8) + UiScale.S(22);
        if (_containmentProceduresExpanded)
        {
            // When expanded, the behaviour and movement summaries are each capped at 2 wrapped
            // lines, so each adds at most two line heights.
            h += UiText.WrapToLines(tiny, NarrativeCatalog.GetBehaviorProcedureSummary(scp.BehaviorFlags), textW, 2).Count * UiText.LineHeight(tiny, 16);
            h += UiScale.S(4);
            h += UiText.WrapToLines(tiny, NarrativeCatalog.GetMovementProcedureSummary(scp.MovementKind), textW, 2).Count * UiText.LineHeight(tiny, 16);
            h += UiScale.S(4) + UiText.LineHeight(tiny, 16);
            // The unlock status line, which is not capped, is counted only when a world is given.
            if (world != null)
                h += UiText.WrapToLines(tiny, ContainmentMeasureHelper.FormatUnlockStatus(world, scp.Id), textW).Count * UiText.LineHeight(tiny, 16);
            // The free-text procedures add a 4-unit gap, an 18-unit heading and all their wrapped
            // lines, but only when the text is not blank.
            if (!string.IsNullOrWhiteSpace(scp.ContainmentProcedures))
            {
                h += UiScale.S(4) + UiScale.S(18);
                h += UiText.WrapToLines(tiny, scp.ContainmentProcedures, textW).Count * UiText.LineHeight(tiny, 16);
            }
        }
        else
            h += UiText.LineHeight(tiny, 16);

        if (includeRecontainButton)
            h += UiScale.S(36);

        if (isLooseEntity)
        {
            // A loose entity always adds 34 units, plus 18 more when a world is given and its
            // permanent threat bonus exceeds 0.01.
            if (world != null && ScpRecontainFailureSystem.GetPermanentThreatBonus(world, scp.Id) > 0.01f)
                h += UiScale.S(18);
            h += UiScale.S(34);
        }

        return h + UiScale.S(8);
    }
}
