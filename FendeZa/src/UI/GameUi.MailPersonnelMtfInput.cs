/*
 * Handles clicks for the mail list's bulk actions and the personnel screen, changing the GameWorld
 * directly or through static system classes and reporting each outcome with SetStatus. The mail
 * toolbar rectangles are worked out by MailToolbarLayout.Compute in both the draw and update
 * paths, and both store them in _mailClearReadRect and _mailClearAllRect. Fields kept between
 * frames link the steps: a two-click confirmation flag for deleting all mail, the tab flag for the
 * MTF panel, the selected squad, and cycling indices for drill and recon targets. The personnel
 * and MTF updates move a running y coordinate down the panel, adding a fixed scaled height after
 * each control, so changing one height moves the hit area of every control below it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FendeZa.Core.Containment;
using FendeZa.Core.Mtf;
using FendeZa.Core.Personnel;
using FendeZa.Core.Simulation;

namespace FendeZa.UI;

public sealed partial class GameUi
{
    /// <summary>
    /// Removes only the first mail whose Id equals mailId, so later duplicates stay. An unknown id
    /// does nothing, and a null id matches only mails whose own Id is null.
    /// </summary>
    private void DeleteMail(GameWorld world, string? mailId)
    {
        var mail = world.Mails.FindIndex(m => m.Id == mailId);
        if (mail >= 0)
            world.Mails.RemoveAt(mail);
    }

    /// <summary>
    /// Orders by GameMinute, newest first, and breaks ties by Id in descending order with the
    /// default string comparison. The query is lazy, so it reads world.Mails when it is enumerated,
    /// not when this method is called.
    /// </summary>
    private static IEnumerable<MailMessage> GetMailsNewestFirst(GameWorld world)
    {
        return world.Mails
            .OrderByDescending(m => m.GameMinute)
            .ThenByDescending(m => m.Id);
    }

    /// <summary>
    /// When the layout is not visible it returns before touching the stored rectangles, so they
    /// keep whatever the last computation produced.
    /// </summary>
    private void DrawMailToolbar(SpriteBatch sb, FontSet fonts, GameWorld world, int x, int y, int width)
    {
        var layout = MailToolbarLayout.Compute(x, y, world.Mails.Count, UiBtnH);
        if (!layout.Visible)
            return;

        _mailClearReadRect = layout.ClearRead;
        _mailClearAllRect = layout.ClearAll;
        // Both the enabled flag and the colour of the clear-read button depend on this, so the
        // button looks inactive when no mail has been read.
        var hasRead = world.Mails.Any(m => m.IsRead);

        _ui.DrawButton(
            sb,
            fonts,
            layout.ClearRead,
            "清已读",
            false,
            false,
            hasRead,
            hasRead ? UiTheme.AccentBlue : UiTheme.TextMuted);

        // The delete-all button stays enabled. While a confirmation is pending, its label changes
        // to the confirm text and its colour to red.
        _ui.DrawButton(
            sb,
            fonts,
            layout.ClearAll,
            _pendingMailClearAll ? "确认?" : "全删",
            false,
            false,
            true,
            _pendingMailClearAll ? UiTheme.AccentRed : UiTheme.TextSecondary);
    }

    /// <summary>
    /// Returns true when a click was handled by one of the two toolbar buttons. Unlike the draw
    /// path, this does not check layout.Visible, so the rectangles are stored whenever at least one
    /// mail exists.
    /// </summary>
    private bool UpdateMailBulkActions(Rectangle body, GameWorld world, int toolbarY, int width)
    {
        // With no mail left, a pending delete-all confirmation is cancelled, so a later mail does
        // not start out armed.
        if (world.Mails.Count == 0)
        {
            _pendingMailClearAll = false;
            return false;
        }

        var toolbarX = body.X + UiScale.S(4);
        var layout = MailToolbarLayout.Compute(toolbarX, toolbarY, world.Mails.Count, UiBtnH);
        _mailClearReadRect = layout.ClearRead;
        _mailClearAllRect = layout.ClearAll;

        // A frame without a click returns here and keeps any pending confirmation. A click
        // anywhere other than the two buttons reaches the reset at the end, so the confirming
        // click must be the very next click.
        if (!_hit.Clicked)
            return false;

        if (_hit.Click(_mailClearReadRect))
        {
            // RemoveAll returns how many mails were removed. A status appears only when that
            // number is positive, but the click counts as handled either way.
            var removed = world.Mails.RemoveAll(m => m.IsRead);
            _pendingMailClearAll = false;
            if (removed > 0)
                SetStatus($"已删除 {removed} 封已读邮件。", 4f);
            return true;
        }

        if (_hit.Click(_mailClearAllRect))
        {
            // The first click only arms the confirmation and deletes nothing. For example, click
            // once to see the prompt, then click again to clear everything.
            if (!_pendingMailClearAll)
            {
                _pendingMailClearAll = true;
                SetStatus("再次点击「确认?」将删除全部邮件。", 4f);
                return true;
            }

            // The count is read before Clear so the status can report it. The selection is cleared
            // and the reader closed because no mail can still match them.
            var count = world.Mails.Count;
            world.Mails.Clear();
            _pendingMailClearAll = false;
            _selectedMailId = null;
            _mailReader.Close();
            SetStatus($"已删除全部 {count} 封邮件。", 4f);
            return true;
        }

        _pendingMailClearAll = false;
        return false;
    }

    /// <summary>
    /// Tab and row rectangles are offset by _scrollOffset. Every control checks IsVisible before
    /// hit-testing, so rows scrolled out of the body ignore clicks.
    /// </summary>
    private void UpdatePersonnel(Rectangle body, GameWorld world)
    {
        var y = body.Y + 4 - _scrollOffset;
        // The two tabs share the width minus one scaled 8 gap. For example, if S(8) is 8 and
        // body.Width is 408, each tab is 200 wide and the MTF tab starts at body.X + 208.
        var tabW = (body.Width - UiScale.S(8)) / 2;
        var manageTab = new Rectangle(body.X, y, tabW, UiScale.S(30));
        var mtfTab = new Rectangle(body.X + tabW + UiScale.S(8), y, tabW, UiScale.S(30));
        if (IsVisible(body, manageTab) && _hit.Click(manageTab))
            _personnelMtfMode = false;
        if (IsVisible(body, mtfTab) && _hit.Click(mtfTab))
            _personnelMtfMode = true;
        y += UiScale.S(38);

        // In MTF mode the panel handles its own controls and the management rows below are skipped
        // entirely.
        if (_personnelMtfMode)
        {
            UpdateMtfPanel(body, world, ref y);
            return;
        }

        // Only the recruit row and the hire buttons use px, which is shifted by _personnelScrollX.
        // Everything from the policy tabs down is placed from the unshifted body.X.
        var px = body.X - _personnelScrollX;
        var recruitW = UiScale.S(96);
        for (var i = 0; i < world.HrDeep.RecruitmentPool.Count; i++)
        {
            var candidate = world.HrDeep.RecruitmentPool[i];
            // Candidate cards sit side by side: card i starts i times (96 + 4) scaled units to the
            // right of px, and each card is 56 tall.
            var rect = new Rectangle(px + i * (recruitW + UiScale.S(4)), y, recruitW, UiScale.S(56));
            if (IsVisible(body, rect) && _hit.Click(rect))
            {
                if (PersonnelCommands.TryHireCandidate(world, candidate.Id))
                    SetStatus($"已招聘 {candidate.Name}。", 4f);
                else
                    SetStatus("无法招聘（预算不足或宿舍已满）。", 4f);
            }
        }

        y += UiScale.S(60);
        var hireD = new Rectangle(px, y, UiScale.S(68), UiScale.S(30));
        if (IsVisible(body, hireD) && _hit.Click(hireD))
        {
            if (PersonnelCommands.Hire(world, PersonnelType.DClass))
                SetStatus("已招聘 D级。", 4f);
            else
                SetStatus("无法招聘（预算不足或宿舍已满）。", 4f);
        }

        // The contractor button shares the D-class button's row, starting 72 scaled units right of
        // it, just past its 68-wide button.
        var laborX = px + UiScale.S(72);
        var hireCo = new Rectangle(laborX, y, UiScale.S(80), UiScale.S(30));
        if (IsVisible(body, hireCo) && _hit.Click(hireCo))
        {
            if (ContractorLaborSystem.TryHire(world))
                SetStatus("已雇佣编外契约工程师。", 4f);
            else
                SetStatus("无法雇佣契约工（预算不足或已达上限）。", 4f);
        }

        var laborY = y + UiScale.S(34);
        // The policy tabs are placed 258 scaled units below the contractor row. No input is
        // handled in the space between.
        var familyY = laborY + UiScale.S(258);
        var policies = new[]
        {
            FamilyHousingPolicy.Prohibited,
            FamilyHousingPolicy.Restricted,
            FamilyHousingPolicy.Permitted
        };
        // Three tabs each take a third of the width minus 8 and are spaced by width plus 4, so the
        // two 4-unit gaps use up the 8 subtracted.
        var policyTabW = (body.Width - UiScale.S(8)) / 3;
        for (var i = 0; i < policies.Length; i++)
        {
            var policy = policies[i];
            var tabZone = new Rectangle(body.X + i * (policyTabW + UiScale.S(4)), familyY, policyTabW, UiScale.S(30));
            if (IsVisible(body, tabZone) && _hit.Click(tabZone))
            {
                // Only a successful policy change shows a status; a refused change is silent.
                if (FamilyHousingPolicySystem.TrySetPolicy(world, policy))
                    SetStatus($"家属区政策：{FamilyHousingPolicySystem.GetLabel(policy)}", 4f);
            }
        }

        familyY += UiScale.S(34);
        // The consultant row takes space only while CanAccept holds. Otherwise the refresh row
        // moves up by 34.
        if (ExpertConsultantSystem.CanAccept(world))
        {
            var consultantZone = new Rectangle(body.X, familyY, body.Width, UiScale.S(30));
            if (IsVisible(body, consultantZone) && _hit.Click(consultantZone))
            {
                if (ExpertConsultantSystem.TryAccept(world))
                    SetStatus("外聘模因顾问已驻站。", 4f);
                else
                    SetStatus("无法申请顾问（预算不足或条件未满足）。", 4f);
            }

            familyY += UiScale.S(34);
        }

        var refreshZone = new Rectangle(body.X, familyY, body.Width, UiScale.S(30));
        if (IsVisible(body, refreshZone) && _hit.Click(refreshZone))
        {
            if (RecruitmentPoolSystem.TryManualRefresh(world))
                SetStatus("招募池已刷新。", 4f);
            else
                SetStatus("无法刷新（预算不足或冷却中）。", 4f);
        }

        // The auto-rotation toggle sits 64 scaled units below the refresh row, and staff rows
        // start 30 below that.
        var shiftY = familyY + UiScale.S(64);
        var autoShiftZone = new Rectangle(body.X, shiftY, body.Width, UiScale.S(26));
        if (IsVisible(body, autoShiftZone) && _hit.Click(autoShiftZone))
        {
            world.AutoShiftRotation = !world.AutoShiftRotation;
            SetStatus(world.AutoShiftRotation ? "已开启七日自动轮班。" : "已关闭自动轮班。", 4f);
        }

        var staffY = shiftY + UiScale.S(30);
        // Each staff row is 84 tall with a step of 88, leaving a 4-unit gap between rows.
        foreach (var member in world.Personnel)
        {
            var row = new Rectangle(body.X, staffY, body.Width, UiScale.S(84));
            // Types from DClass through Mtf have no shift to cycle, and their rows ignore
            // clicks. The check depends on the enum declaring these types next to each other in
            // that order.
            if (IsVisible(body, row) && _hit.Click(row) && member.Type is not (>= PersonnelType.DClass
                    and <= PersonnelType.Mtf))
            {
                ShiftScheduleSystem.CycleShift(member);
                SetStatus($"{member.Name} 轮班已调整为 {ShiftScheduleSystem.ShiftLabel(member.AssignedShift)}。", 4f);
            }

            staffY += UiScale.S(88);
        }
    }

    /// <summary>
    /// The reason variables are declared once, outside the squad loop, and filled through out
    /// parameters whenever a row's check runs.
    /// </summary>
    private void UpdateMtfPanel(Rectangle body, GameWorld world, ref int y)
    {
        string? replacementReason = null;
        string? drillReason = null;
        string? reconReason = null;
        string? radiationReason = null;
        string? trainingReason = null;

        var createZone = new Rectangle(body.X, y, body.Width, UiScale.S(32));
        if (IsVisible(body, createZone) && _hit.Click(createZone))
        {
            var (ok, reason) = MtfSquadSystem.TryCreateStandardSquad(world);
            // A failed creation with a null reason falls back to a generic message.
            SetStatus(ok ? "已组建标准特遣编队。" : reason ?? "无法组建。", 4f);
        }

        y += UiScale.S(36);
        var promoteZone = new Rectangle(body.X, y, body.Width, UiScale.S(32));
        if (IsVisible(body, promoteZone) && _hit.Click(promoteZone))
        {
            // Picks the security member with the highest SecurityRank. OrderByDescending is
            // stable, so ties go to whoever comes first in world.Personnel.
            var candidate = world.Personnel
                .Where(p => p.Type == PersonnelType.Security)
                .OrderByDescending(p => p.SecurityRank)
                .FirstOrDefault();
            if (candidate is null)
                SetStatus("无可用安保人员。", 4f);
            else if (MtfPromotionSystem.TryPromote(world, candidate.Id))
                SetStatus($"已提拔 {candidate.Name} 为特遣候选。", 4f);
            else
                SetStatus(
                    MtfPromotionSystem.CanPromote(world, candidate, out var why)
                        ? "提拔失败。"
                        : why ?? "无法提拔。",
                    4f);
        }

        y += UiScale.S(28);
        var supplyZone = new Rectangle(body.X, y, body.Width, UiScale.S(32));
        if (IsVisible(body, supplyZone) && _hit.Click(supplyZone))
        {
            // Same pattern as promotion: try the action, and if it fails, ask the matching Can
            // method why, falling back to a generic text.
            if (MtfSupplySystem.TryEmergencyResupply(world))
                SetStatus("紧急弹药补给已入库。", 4f);
            else if (MtfSupplySystem.CanEmergencyResupply(world, out var reason))
                SetStatus("补给失败。", 4f);
            else
                SetStatus(reason ?? "无法补给。", 4f);
        }

        y += UiScale.S(36);
        var jointZone = new Rectangle(body.X, y, body.Width, UiScale.S(32));
        if (IsVisible(body, jointZone) && _hit.Click(jointZone))
        {
            if (MtfJointExerciseSystem.TrySchedule(world))
                SetStatus("联合 MTF 演习已开始。", 4f);
            else
                SetStatus(MtfJointExerciseSystem.GetUnavailableReason(world), 4f);
        }

        y += UiScale.S(36);
        // Each active deployment reserves a 26-unit row with no click handling, so the squad rows
        // start below the deployment list.
        foreach (var active in world.ActiveMtfDeployments)
        {
            var squad = MtfHelper.GetSquad(world, active.SquadId);
            var r = new Rectangle(body.X, y, body.Width, UiScale.S(24));
            if (IsVisible(body, r))
            {
            }

            y += UiScale.S(26);
        }

        // Clicking a squad row selects it. Only the selected squad gets the expanded controls
        // below and the height they add.
        foreach (var squad in world.MtfSquads)
        {
            var row = new Rectangle(body.X, y, body.Width, UiScale.S(88));
            if (IsVisible(body, row) && _hit.Click(row))
                _selectedMtfSquadId = squad.Id;
            y += UiScale.S(92);

            if (_selectedMtfSquadId != squad.Id)
                continue;

            var addOp = new Rectangle(body.X + UiScale.S(8), y, body.Width - UiScale.S(16), UiScale.S(28));
            if (IsVisible(body, addOp) && _hit.Click(addOp))
            {
                // Picks the first MTF member not already in this squad, which can be a member of
                // another squad.
                var officer = world.Personnel.FirstOrDefault(p =>
                    p.Type == PersonnelType.Mtf && p.MtfSquadId != squad.Id);
                if (officer is null)
                {
                    SetStatus("无可编入的 MTF 队员。", 4f);
                }
                else
                {
                    var (ok, reason) = MtfSquadSystem.TryAssignOperative(world, squad.Id, officer.Id);
                    SetStatus(ok ? $"已将 {officer.Name} 编入 {squad.Designation}。" : reason ?? "编入失败。", 4f);
                }
            }

            y += UiScale.S(32);
            // The replacement row appears only while the squad has open replacement slots.
            if (squad.PendingReplacementSlots > 0)
            {
                var repZone = new Rectangle(body.X + UiScale.S(8), y, body.Width - UiScale.S(16), UiScale.S(28));
                if (IsVisible(body, repZone) && _hit.Click(repZone))
                {
                    if (MtfReplacementSystem.TryRequestReplacement(world, squad.Id))
                        SetStatus($"已为 {squad.Designation} 申请替补训练。", 4f);
                    else if (MtfReplacementSystem.CanRequestReplacement(world, squad, out replacementReason))
                        SetStatus("替补申请失败。", 4f);
                    else
                        SetStatus(replacementReason ?? "无法申请替补。", 4f);
                }

                y += UiScale.S(32);
            }

            if (MtfEquipmentSystem.IsLoadoutUnlocked(world))
            {
                // One row per loadout in this fixed order. A status appears only when
                // TrySetLoadout succeeds.
                foreach (var loadout in new[]
                         {
                             MtfEquipmentLoadout.Breach,
                             MtfEquipmentLoadout.Contain,
                             MtfEquipmentLoadout.Memetic
                         })
                {
                    var zone = new Rectangle(body.X + UiScale.S(8), y, body.Width - UiScale.S(16), UiScale.S(26));
                    if (IsVisible(body, zone) && _hit.Click(zone)
                                              && MtfEquipmentSystem.TrySetLoadout(world, squad, loadout))
                    {
                        SetStatus($"{squad.Designation} → {MtfEquipmentSystem.GetLoadoutLabel(loadout)}", 4f);
                    }

                    y += UiScale.S(30);
                }
            }

            if (MtfCommanderSystem.IsUnlocked(world))
            {
                var commanderZone = new Rectangle(body.X + UiScale.S(8), y, body.Width - UiScale.S(16), UiScale.S(28));
                if (IsVisible(body, commanderZone) && _hit.Click(commanderZone)
                                                   && MtfCommanderSystem.TryCycleCommander(world, squad))
                {
                    // The commander is read again after cycling so the status shows the new one
                    // and their trait, with a generic message when none is returned.
                    var commander = MtfCommanderSystem.GetCommander(world, squad);
                    SetStatus(commander is not null
                        ? $"指挥官：{commander.Name}（{MtfCommanderSystem.TraitLabel(commander.MtfCommanderTrait)}）"
                        : "已轮换指挥官。", 4f);
                }

                y += UiScale.S(32);
            }

            if (MtfVehicleSystem.HasVehicleInfrastructure(world))
            {
                var vehicleZone = new Rectangle(body.X + UiScale.S(8), y, body.Width - UiScale.S(16), UiScale.S(26));
                // Toggles the squad's default vehicle use with no status message.
                if (IsVisible(body, vehicleZone) && _hit.Click(vehicleZone))
                    squad.UseVehicleByDefault = !squad.UseVehicleByDefault;

                y += UiScale.S(30);
            }

            // Insignia options form a two-column grid. Option i goes in column i % 2 and row i /
            // 2, each cell being half of the width minus 24, with 8 between columns.
            var insignia = MtfInsigniaRegistry.All;
            for (var i = 0; i < insignia.Count; i++)
            {
                var option = insignia[i];
                var col = i % 2;
                var rowIndex = i / 2;
                var zone = new Rectangle(
                    body.X + UiScale.S(8) + col * ((body.Width - UiScale.S(24)) / 2 + UiScale.S(8)),
                    y + rowIndex * UiScale.S(28),
                    (body.Width - UiScale.S(24)) / 2,
                    UiScale.S(24));
                if (IsVisible(body, zone) && _hit.Click(zone))
                    MtfInsigniaSystem.TrySetInsignia(world, squad, option.Id);
            }

            // Adds one 28-unit row per pair of options, rounded up. For example, 5 options give (5
            // + 1) / 2 = 3 rows, which is 84 before scaling.
            y += UiScale.S(28 * ((insignia.Count + 1) / 2));

            var drillTargets = MtfTacticalDrillSystem.GetDrillTargetScps(world).ToList();
            if (drillTargets.Count > 0)
            {
                var drillZone = new Rectangle(body.X + UiScale.S(8), y, body.Width - UiScale.S(16), UiScale.S(28));
                if (IsVisible(body, drillZone) && _hit.Click(drillZone))
                {
                    // Each click moves the stored index to the next target before using it,
                    // wrapping with the modulo. That keeps it in range if the list shrinks. The
                    // index is shared by all squads.
                    _mtfDrillTargetIndex = (_mtfDrillTargetIndex + 1) % drillTargets.Count;
                    var target = drillTargets[_mtfDrillTargetIndex];
                    if (MtfTacticalDrillSystem.TryStartDrill(world, squad, target.Id))
                        SetStatus($"已安排针对 {target.Name} 的战术预演。", 4f);
                    else if (MtfTacticalDrillSystem.CanStartDrill(world, squad, target.Id, out drillReason))
                        SetStatus("预演安排失败。", 4f);
                    else
                        SetStatus(drillReason ?? "无法安排预演。", 4f);
                }

                y += UiScale.S(32);
            }

            var reconTargets = MtfReconSystem.GetReconTargetScps(world).ToList();
            if (reconTargets.Count > 0)
            {
                var reconZone = new Rectangle(body.X + UiScale.S(8), y, body.Width - UiScale.S(16), UiScale.S(28));
                if (IsVisible(body, reconZone) && _hit.Click(reconZone))
                {
                    // Recon target cycling works the same way, with its own index shared by all
                    // squads.
                    _mtfReconTargetIndex = (_mtfReconTargetIndex + 1) % reconTargets.Count;
                    var recon = reconTargets[_mtfReconTargetIndex];
                    if (MtfReconSystem.TryStartRecon(world, squad, recon.Id))
                        SetStatus($"已派遣侦察：{recon.Name}。", 4f);
                    else if (MtfReconSystem.CanStartRecon(world, squad, recon.Id, out reconReason))
                        SetStatus("侦察派遣失败。", 4f);
                    else
                        SetStatus(reconReason ?? "无法派遣侦察。", 4f);
                }

                y += UiScale.S(32);
            }

            // The radiation recon row shows while any recon is pending, or for the squad currently
            // running one.
            if (MtfRadiationReconSystem.HasPendingRecon(world)
                || world.RadiationRecon.ActiveSquadId == squad.Id)
            {
                var radZone = new Rectangle(body.X + UiScale.S(8), y, body.Width - UiScale.S(16), UiScale.S(28));
                if (IsVisible(body, radZone) && _hit.Click(radZone))
                {
                    if (MtfRadiationReconSystem.TryStartRecon(world, squad))
                        SetStatus("已派遣辐射区 hazmat 侦察。", 4f);
                    else if (MtfRadiationReconSystem.CanStartRecon(world, squad, out radiationReason))
                        SetStatus("辐射侦察派遣失败。", 4f);
                    else
                        SetStatus(radiationReason ?? "无法派遣辐射侦察。", 4f);
                }

                y += UiScale.S(32);
            }

            // One training row per operative. Operatives missing from world.Personnel, or all of
            // them while memetic combat is locked, are skipped and take no space.
            foreach (var opId in squad.OperativeIds)
            {
                var member = world.Personnel.FirstOrDefault(p => p.Id == opId);
                if (member is null || !MtfMemeticCombatSystem.IsUnlocked(world))
                    continue;
                var trainZone = new Rectangle(body.X + UiScale.S(8), y, body.Width - UiScale.S(16), UiScale.S(26));
                if (IsVisible(body, trainZone) && _hit.Click(trainZone))
                {
                    if (MtfMemeticCombatSystem.TryStartTraining(world, member))
                        SetStatus($"{member.Name} 已开始模因战训。", 4f);
                    else if (MtfMemeticCombatSystem.CanStartTraining(world, member, out trainingReason))
                        SetStatus("模因战训失败。", 4f);
                    else
                        SetStatus(trainingReason ?? "无法开始模因战训。", 4f);
                }

                y += UiScale.S(30);
            }

            // Rows for creating unlocked special forces are listed under the selected squad, and
            // each disappears once its type reaches MaxSquadsPerSite.
            foreach (var extra in MtfTaskForceRegistry.GetUnlockedSpecialForces(world))
            {
                if (MtfHelper.CountSquadsOfType(world, extra.Id) >= extra.MaxSquadsPerSite)
                    continue;
                var createZoneEx = new Rectangle(body.X + UiScale.S(8), y, body.Width - UiScale.S(16), UiScale.S(28));
                if (IsVisible(body, createZoneEx) && _hit.Click(createZoneEx))
                {
                    var (ok, reason) = MtfSquadSystem.TryCreateSpecialSquad(world, extra.Id);
                    SetStatus(ok ? $"已组建 {extra.DisplayName}。" : reason ?? "无法组建。", 4f);
                }

                y += UiScale.S(32);
            }
        }
    }
}
