/*
 * Works out how far each scrollable GameUi page may scroll by adding up the same scaled row,
 * header and gap heights that page's drawing code uses, then subtracting the viewport and clamping
 * at zero. It also holds colour and label lookups, builds the build-menu item list, and wires the
 * information-control widgets: incident timeline, alert popup, research overlay and high-contrast
 * alert bar. The heights must stay in step with the matching draw code, or the last rows become
 * unreachable or blank space appears. _timelineBtnRect is written when the log header is drawn and
 * read later when clicks are handled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Simulation;
using FendeZa.Platform.Account;
using FendeZa.Platform.Steam;
using FendeZa.Platform.Multiplayer;
using FendeZa.Rendering;
using FendeZa.Modding;
using FendeZa.Settings;

namespace FendeZa.UI;

public sealed partial class GameUi
{
    #region 高度计算辅助（滚动边界用）

    /// <summary>
    /// Returns 0 when the protocol is inactive and its manual cooldown has ended. Otherwise it
    /// counts one line for an active protocol, plus one for evacuation, or one line for a
    /// cooldown-only state.
    /// </summary>
    private static int GetBriefingFacilityProtocolBlockHeight(GameWorld world)
    {
        var protocol = world.FacilityProtocol;
        if (!protocol.Active && world.GameMinute >= protocol.ManualCooldownUntil)
            return 0;
        int lines = 0;
        if (protocol.Active)
        {
            lines += 1;
            // The evacuation line is only counted while the protocol itself is active; an
            // evacuation flag without an active protocol adds nothing.
            if (protocol.EvacuationActive)
                lines += 1;
        }
        else if (world.GameMinute < protocol.ManualCooldownUntil)
            lines = 1;
        if (lines == 0)
            return 0;
        // For example, an active protocol with evacuation gives BriefPanelHeight(2, S(18)) plus an
        // S(12) gap below the panel.
        return BriefPanelHeight(lines, UiScale.S(18)) + UiScale.S(12);
    }

    /// <summary>
    /// The vertical-link block always has four rows, so its height does not depend on world state.
    /// </summary>
    private static int GetBriefingVerticalLinkBlockHeight()
        => BriefPanelHeight(4, UiScale.S(18)) + UiScale.S(12);

    /// <summary>
    /// Also four rows, but it uses the zone-row step estimate instead of S(18), so it follows the
    /// zone rows' own spacing.
    /// </summary>
    private static int GetBriefingZoneStatusBlockHeight()
        => BriefPanelHeight(4, BriefZoneRowStepEstimate()) + UiScale.S(12);

    /// <summary>
    /// 简报页「广播 / 应急电力状态」区块高度。按 CASSIE 失能 / 警戒广播 / 减载 /
    /// 应急电力 / 隔离走廊 / 稳定房间 + 强制静默兜底逐行计数，
    /// 保证内容条数变化后滚动边界同步生长。
    /// </summary>
    private static int GetBriefingCassieStatusBlockHeight(GameWorld world)
    {
        var cassie = world.Cassie;
        var response = cassie.ResponseState;
        long now = world.GameMinute;

        int lines = 0;
        // With CASSIE disabled only the single disabled line is counted, whatever the response
        // flags say.
        if (!cassie.Enabled)
        {
            lines = 1;
        }
        else
        {
            if (cassie.IsLockdownActive) lines++;
            if (response.LoadSheddingActive) lines++;
            // Active emergency power and emergency power on cooldown share one line, so having
            // both still adds only 1.
            if (response.IsEmergencyPowerActive(now) || response.IsEmergencyPowerOnCooldown(now)) lines++;
            if (response.SealedCorridorCells.Count > 0) lines++;
            if (response.StabilizedRooms.Count > 0) lines++;
            if (lines == 0) lines = 1;                          // 强制静默兜底
        }

        // For example, lockdown plus load shedding gives 2 lines, so the result is
        // BriefPanelHeight(2, S(18)) + S(12).
        return BriefPanelHeight(lines, UiScale.S(18)) + UiScale.S(12);
    }

    /// <summary>人员管理页的总 Content 高度 - 视口，用作 <c>_ui.EndContent</c> 的 maxScroll。</summary>
    private static int GetPersonnelMaxScroll(Rectangle body, GameWorld world)
    {
        // The header starts at S(198) and grows by S(34) when the expert consultant can be
        // accepted, matching the extra row drawn in that case.
        int headerH = UiScale.S(198);
        if (ExpertConsultantSystem.CanAccept(world)) headerH += UiScale.S(34);
        // These are the fixed sections above the roster. If S returns its argument unchanged, they
        // add up to 214.
        int contentH = UiScale.S(4)
            + UiScale.S(38)
            + UiScale.S(60)
            + UiScale.S(38)
            + UiScale.S(18)
            + UiScale.S(22)
            + UiScale.S(16)
            + UiScale.S(18);
        contentH += headerH;
        contentH += UiScale.S(30);
        // Each staff member adds one S(88) row. At unit scale, 10 staff give 214 + 198 + 30 + 880
        // = 1322, so a 700-high viewport allows 622 of scroll.
        contentH += world.Personnel.Count * UiScale.S(88);
        return Math.Max(0, contentH - body.Height);
    }

    /// <summary>人员管理 · 候选池横向可滚最大 X。</summary>
    private int GetPersonnelMaxScrollX(Rectangle body, GameWorld world)
    {
        // Each recruitment column is a S(96) card plus a S(4) gap.
        int colW = UiScale.S(96) + UiScale.S(4);
        // S(152) of fixed width is added after the columns. At unit scale, 8 candidates give 952,
        // which is measured against body.Width for horizontal scroll.
        int totalW = world.HrDeep.RecruitmentPool.Count * colW + UiScale.S(152);
        return Math.Max(0, totalW - body.Width);
    }

    /// <summary>研究页可滚最大值。</summary>
    private int GetResearchMaxScroll(Rectangle body, GameWorld world) => 0;

    /// <summary>收容页总 Content 高度 - 视口。</summary>
    private int GetContainmentMaxScroll(Rectangle body, GameWorld world)
    {
        // Top padding plus the header row are always present.
        int height = UiScale.S(4) + UiScale.S(36);

        if (_selectedScpId != null)
        {
            var def = world.ScpRegistry.Get(_selectedScpId);
            // An id that the registry cannot resolve adds no procedure block, but the sections
            // below are still measured.
            if (def != null)
            {
                bool hasEntity = world.ScpEntities.Any(e => e.ScpDefinitionId == _selectedScpId);
                bool hasRoom = world.GetAllRooms().Any(r => r.AssignedScpId == _selectedScpId);
                // The width is clamped to at least 1 so text measurement never gets a zero or
                // negative width on a very narrow body.
                int panelWidth = Math.Max(1, body.Width - UiScale.S(24));
                // Tiny is preferred and Primary is the fallback. If _currentFonts is null, a null
                // font is passed to the measurement.
                height += MeasureScpProcedureBlockHeight(_currentFonts?.Tiny ?? _currentFonts?.Primary, def, panelWidth, world, hasRoom || hasEntity, hasEntity) + UiScale.S(8);
            }
        }

        height += UiScale.S(18);
        // ToList materialises the roaming query once, so the count check and the loop see the same
        // entities.
        var roaming = ScpBreachQuery.GetRoamingEntities(world).ToList();
        if (roaming.Count > 0)
        {
            // The roaming section's header and gap are only added when at least one entity is
            // roaming.
            height += UiScale.S(18) + UiScale.S(8);
            foreach (var ent in roaming)
            {
                height += UiScale.S(44);
                // The selected roaming entity's row expands by S(32) for its detail strip.
                if (_selectedScpId == ent.ScpDefinitionId)
                    height += UiScale.S(32);
            }
        }

        int inPlaceCount = ScpBreachQuery.CountInPlaceFailures(world);
        if (inPlaceCount > 0)
        {
            height += UiScale.S(18) + UiScale.S(8);
            height += inPlaceCount * UiScale.S(44);
            // At most one S(32) expansion is added here, even if several failed rooms carry the
            // selected SCP.
            if (_selectedScpId != null && ScpBreachQuery.GetInPlaceFailures(world).Any(r => r.AssignedScpId == _selectedScpId))
                height += UiScale.S(32);
        }

        // Newly reported SCPs get their own header, rows and gap only when the count is above
        // zero.
        int reportedCount = GetNewlyReportedScpIds(world).Count();
        if (reportedCount > 0)
            height += UiScale.S(18) + (reportedCount * UiScale.S(44)) + UiScale.S(8);

        // Pending and contained rows are added without a section header of their own in this sum.
        height += world.PendingScpIds.Count() * UiScale.S(44);        // 待转移
        height += world.ScpRegistry.All.Values.Count(d => world.IsScpContained(d.Id)) * UiScale.S(44); // 已收容

        height += UiScale.S(8);
        // An active transfer adds one S(40) status bar.
        if (world.ActiveScpTransfer != null)
            height += UiScale.S(40);

        height += UiScale.S(18);
        // Rooms with a null or empty AssignedScpId are listed as free rows at the end.
        height += world.GetAllRooms().Count(r => string.IsNullOrEmpty(r.AssignedScpId)) * UiScale.S(44);

        return Math.Max(0, height - body.Height);
    }

    /// <summary>CASSIE 页总 Content 高度 - 视口，用作 <c>_ui.EndContent</c> 的 maxScroll。</summary>
    private int GetCassieMaxScroll(Rectangle body, GameWorld world)
    {
        // The status-line count drives statusH. For example, 3 lines give S(22) + 3·S(16) + S(8).
        var lines = BuildCassieStatusLines(world);
        int statusH = UiScale.S(22) + lines.Count * UiScale.S(16) + UiScale.S(8);
        // The panel heights come from their own helpers, so those helpers must grow whenever their
        // panels draw more content.
        int height = UiScale.S(4)
            + UiScale.S(44)                                // 标题行
            + statusH
            + UiScale.S(8)
            + GetPowerNetworkPanelHeight(world)            // 电力诊断
            + UiScale.S(8)
            + GetProtocolScriptPanelHeight(world)
            + UiScale.S(8)
            + GetCassieWaveBPanelHeight(world)
            + UiScale.S(8)
            + GetCassieWaveCPanelHeight(world)
            + UiScale.S(8);
        // A category header is added whenever a command's category differs from the previous one.
        // For example, commands in categories A, A, B give 2 headers and 3 rows: at unit scale
        // 2·28 + 3·52 = 212.
        string? currentCategory = null;
        foreach (var cmd in CassieManualCommandSystem.GetCommands())
        {
            if (cmd.Category != currentCategory)
            {
                currentCategory = cmd.Category;
                height += UiScale.S(8) + UiScale.S(20);
            }
            height += UiScale.S(52);
        }
        return Math.Max(0, height - body.Height);
    }

    private static int GetModsMaxScroll(Rectangle body, ModLoader modLoader)
    {
        // No discovered mods means no scrolling, and the height sum is skipped.
        if (modLoader.DiscoveredMods.Count == 0)
            return 0;
        // A S(48) header plus S(68) per mod.
        int height = UiScale.S(48) + modLoader.DiscoveredMods.Count * UiScale.S(68);
        return Math.Max(0, height - body.Height);
    }

    /// <summary>尚未进入收容页的上报 SCP。</summary>
    private static IEnumerable<string> GetNewlyReportedScpIds(GameWorld world) =>
        world.ReportedScpIds.Where(id =>
            world.IsScpReported(id) && !world.IsScpContained(id) && !world.PendingScpIds.Contains(id));

    /// <summary>SCP 是否在收容页留有位置（房间、实体、待转移或上报流程中）。</summary>
    private static bool IsScpListedInContainment(GameWorld world, string scpId) =>
        GameMenuFilter.ShowScpInCatalog(world.GameMenu, scpId);

    #endregion

    // ===== 绘制辅助 =====

    private static bool IsVisible(Rectangle body, Rectangle row) =>
        row.Bottom > body.Y && row.Y < body.Bottom;

    /// <summary>
    /// Levels up to 4 are green, 5 to 7 amber, and 8 and above red, so 0 and negative levels are
    /// green too.
    /// </summary>
    private static Color ThreatColor(int level) => level <= 4 ? UiTheme.AccentGreen : level <= 7 ? UiTheme.AccentAmber : UiTheme.AccentRed;

    /// <summary>
    /// Exact, case-sensitive match; any other class string, including an unknown one, is shown
    /// green.
    /// </summary>
    private static Color ClassColor(string cls) => cls switch
    {
        "Keter" => UiTheme.AccentRed,
        "Euclid" => UiTheme.AccentAmber,
        _ => UiTheme.AccentGreen
    };

    /// <summary>
    /// MtfCandidate uses a literal RGB colour instead of a theme colour. Types not listed, such as
    /// Medic, fall through to AccentBlue.
    /// </summary>
    private static Color TypeColor(FendeZa.Core.Personnel.PersonnelType type) => type switch
    {
        FendeZa.Core.Personnel.PersonnelType.Security => UiTheme.AccentRed,
        FendeZa.Core.Personnel.PersonnelType.Scientist => UiTheme.AccentPurple,
        FendeZa.Core.Personnel.PersonnelType.Engineer => UiTheme.AccentAmber,
        FendeZa.Core.Personnel.PersonnelType.DClass => UiTheme.TextMuted,
        FendeZa.Core.Personnel.PersonnelType.MtfCandidate => new Color(99, 179, 237),
        FendeZa.Core.Personnel.PersonnelType.Mtf => UiTheme.AccentBlue,
        _ => UiTheme.AccentBlue
    };

    /// <summary>
    /// Types without a label fall back to the enum member name.
    /// </summary>
    private static string TypeLabel(FendeZa.Core.Personnel.PersonnelType type) => type switch
    {
        FendeZa.Core.Personnel.PersonnelType.Scientist => "科研",
        FendeZa.Core.Personnel.PersonnelType.Security => "安保",
        FendeZa.Core.Personnel.PersonnelType.Engineer => "工程",
        FendeZa.Core.Personnel.PersonnelType.DClass => "D级",
        FendeZa.Core.Personnel.PersonnelType.Medic => "医疗",
        FendeZa.Core.Personnel.PersonnelType.MtfCandidate => "特遣候选",
        FendeZa.Core.Personnel.PersonnelType.Mtf => "MTF",
        _ => type.ToString()
    };

    /// <summary>
    /// Any state not matched, including future states, shows the standby label.
    /// </summary>
    private static string StateLabel(FendeZa.Core.Personnel.PersonnelState state) => state switch
    {
        FendeZa.Core.Personnel.PersonnelState.Working => "工作中",
        FendeZa.Core.Personnel.PersonnelState.Eating => "用餐",
        FendeZa.Core.Personnel.PersonnelState.Resting => "休息",
        FendeZa.Core.Personnel.PersonnelState.Medical => "医疗",
        FendeZa.Core.Personnel.PersonnelState.Patrolling => "巡逻",
        _ => "待命",
    };

    /// <summary>
    /// The room definition is looked up first, then the corridor, then a fixed fallback hex, so the
    /// colour is never null.
    /// </summary>
    private static Color ParseRoomColor(string id, GameWorld world)
    {
        string? hex = world.RoomRegistry.GetDefinition(id, false)?.ColorHex
            ?? world.RoomRegistry.GetCorridor(id)?.ColorHex ?? "#4A5568";
        // Only the six-digit form is parsed. Other lengths return AccentBlue, and non-hex
        // characters make Convert.ToInt32 throw FormatException.
        string h = hex.TrimStart('#');
        if (h.Length == 6)
            return new Color(
                Convert.ToInt32(h[..2], 16),
                Convert.ToInt32(h.Substring(2, 2), 16),
                Convert.ToInt32(h.Substring(4, 2), 16));
        return UiTheme.AccentBlue;
    }

    // ===== 建设菜单数据 =====

    private static List<BuildItem> GetBuildItems(GameWorld world, string category)
    {
        var items = new List<BuildItem>();

        // Corridors are listed without a tech filter here; their UnlockTechId is passed on in the
        // BuildItem.
        if (category == "走廊")
        {
            foreach (var c in world.RoomRegistry.Corridors.Values)
            {
                // An explicit build duration above zero wins; otherwise the required work minutes
                // are computed for the corridor.
                string dur = c.BuildDurationMinutes > 0
                    ? ConstructionSystem.FormatDuration(c.BuildDurationMinutes)
                    : ConstructionSystem.FormatDuration(ConstructionSystem.GetRequiredWorkMinutes(world, c.Id, true));
                // A corridor that blocks movement gets a profile prefix ahead of its cost text.
                string profile = c.BlocksMovement ? "传电 · 不可通行 · " : "";
                items.Add(new BuildItem(c.Id, c.Name, c.Cost, IsCorridor: true, c.UnlockTechId, $"{profile}¥{c.Cost:N0} · 施工 {dur}"));
            }
        }
        else
        {
            // Some menu tabs map to a differently named registry category and one tab merges two
            // categories. Any other tab name is matched against the registry category directly.
            IEnumerable<RoomDefinition> candidates = category switch
            {
                "地表设施" => world.RoomRegistry.Rooms.Values.Where(r => r.Category == "地表设施"),
                "垂直交通" => world.RoomRegistry.Rooms.Values.Where(r => r.Category == "垂直交通"),
                "行政办公" => world.RoomRegistry.Rooms.Values.Where(r => r.Category == "管理"),
                "轻收容区" => world.RoomRegistry.Rooms.Values.Where(r => r.Category == "轻收容区"),
                "重收容区" => world.RoomRegistry.Rooms.Values.Where(r => r.Category == "重收容区"),
                "后勤支援" => world.RoomRegistry.Rooms.Values.Where(r => r.Category == "后勤"),
                "基础设施" => world.RoomRegistry.Rooms.Values.Where(r => r.Category == "基础设施"),
                "生产科研" => world.RoomRegistry.Rooms.Values.Where(r => r.Category is "生产" or "科研"),
                _ => world.RoomRegistry.Rooms.Values.Where(r => r.Category == category)
            };
            // Hidden rooms and rooms whose unlock tech is not researched are dropped. Rooms for a
            // pending SCP sort first, then by name. `?? ""` keeps a null AllowedScpId out of the
            // Contains call.
            foreach (var r in candidates
                         .Where(r => !r.HiddenFromBuildMenu)
                         .Where(r => string.IsNullOrEmpty(r.UnlockTechId) || world.IsTechUnlocked(r.UnlockTechId))
                         .OrderByDescending(r => world.PendingScpIds.Contains(r.AllowedScpId ?? ""))
                         .ThenBy(r => r.Name))
            {
                // The availability reason travels with the item so the menu can show why a room
                // cannot be placed.
                var availability = BuildAvailability.GetRoomAvailability(world, r);
                string availabilityReason = availability.Reason;

                var scp    = r.AllowedScpId != null
                    ? world.ScpRegistry.Get(r.AllowedScpId) : null;
                string scpInfo = scp != null ? $"{scp.Name} · {scp.ObjectClass} · {r.DefaultWidth}×{r.DefaultHeight} · " : "";
                string floorInfo = r.RequiredFloor is { } floor ? $"{SiteFloorHelper.GetDisplayName(floor)} · " : "";
                string dur = r.BuildDurationMinutes > 0
                    ? ConstructionSystem.FormatDuration(r.BuildDurationMinutes)
                    : ConstructionSystem.FormatDuration(ConstructionSystem.GetRequiredWorkMinutes(world, r.Id, false));
                // There are three formats. SCP rooms show floor, SCP info and duration but no
                // cost. Zone-limited rooms list short zone names with cost. Other rooms show
                // floor, cost and duration.
                string zoneInfo = scp != null
                    ? $"{floorInfo}{scpInfo}施工 {dur}"
                    : r.AllowedZones is { Length: > 0 }
                        ? $"{floorInfo}限 {string.Join("/", r.AllowedZones.Select(SiteZoneHelper.GetShortName))} · ¥{r.Cost:N0} · 施工 {dur}"
                        : $"{floorInfo}¥{r.Cost:N0} · 施工 {dur}";

                // isScpLocked is set when the room's SCP is currently in the pending list.
                bool isScpLocked = r.AllowedScpId != null && world.PendingScpIds.Contains(r.AllowedScpId);

                items.Add(new BuildItem(
                    r.Id, r.Name, r.Cost, IsCorridor: false, r.UnlockTechId, zoneInfo, isScpLocked, availabilityReason));
            }
        }

        return items;
    }

    public bool IsIncidentTimelineOpen => _incidentTimeline.IsOpen;
    public bool IsResearchDependencyOverlayOpen => _researchDependencyOverlay.IsOpen;
    public bool IsMapBookmarkPanelExpanded => _mapBookmarkPanel.IsExpanded;

    public void ToggleIncidentTimeline(GameWorld world) => _incidentTimeline.Toggle(world);

    public void ToggleRoomRiskPanel() => _roomRiskPanelExpanded = !_roomRiskPanelExpanded;

    public void ToggleResearchDependencyOverlay(GameWorld world)
        => _researchDependencyOverlay.Toggle(world, _researchTree.PinnedNodeId);

    public void ToggleMapBookmarkPanel() => _mapBookmarkPanel.Toggle();

    /// <summary>
    /// Does nothing when no OnFocusGrid handler is set.
    /// </summary>
    public void FocusGrid(SiteFloor floor, int gridX, int gridY)
        => OnFocusGrid?.Invoke(floor, gridX, gridY);

    public Action<SiteFloor, int, int>? OnFocusGrid { get; set; }

    public void CycleMapLayer(GameWorld world)
    {
        // Without visual settings there is no layer state to cycle, so the call is skipped.
        if (_visualSettings == null) return;
        // The layer change is reported through the status line with a duration argument of 4f.
        MapLegendPanel.CycleMapLayer(_visualSettings,
            msg => SetStatus(msg, 4f), world);
    }

    private void InitializeInformationControl(Texture2D pixel)
    {
        _incidentTimeline.Initialize(pixel);
        // Room focus is forwarded to OnFocusRoom. The ethics-case request ignores its argument and
        // just opens the Ethics tab.
        _incidentTimeline.RequestFocusRoom = (id, floor) => OnFocusRoom?.Invoke(id, floor);
        _incidentTimeline.RequestFocusEthicsCase = _ => SetActiveTab(DepartmentTab.Ethics);
        _alertPopup.Initialize(pixel);
        // Opening the briefing from the alert popup switches the active tab.
        _alertPopup.RequestOpenBriefing = () => SetActiveTab(DepartmentTab.Briefing);
    }

    private void TickInformationControl(GameWorld world)
    {
        // Accessibility state is refreshed every tick, before alert rules are checked.
        _accessibility.Update(world);
        var rule = AlertRuleEvaluator.GetPendingRule(world);
        // The popup is shown only when the game setting and the per-world flag are both on; null
        // game settings count as off.
        if (rule != null
            && (_gameSettings?.CustomAlertRulesEnabled ?? false)
            && world.CustomAlertRulesEnabled)
        {
            _alertPopup.Show(rule);
        }
    }

    private void DrawInformationControlOverlays(SpriteBatch sb, FontSet fonts, GameWorld world,
        int screenWidth, int screenHeight)
    {
        // The high-contrast bar needs the setting turned on and either an entity breach emergency
        // or at least one active breach incident.
        if (_visualSettings?.HighContrastAlertsEnabled == true
            && (ScpBreachQuery.HasEntityBreachEmergency(world) || world.ActiveBreachIncidents.Count > 0))
        {
            DrawHighContrastAlertBar(sb, fonts, world, screenWidth);
        }

        // The overlays are drawn in this order, with the alert popup last.
        _incidentTimeline.Draw(sb, fonts, screenWidth, screenHeight);
        _researchDependencyOverlay.Draw(sb, fonts, _ui, screenWidth, screenHeight, world);
        _alertPopup.Draw(sb, fonts, screenWidth, screenHeight);
    }

    private void DrawHighContrastAlertBar(SpriteBatch sb, FontSet fonts, GameWorld world, int screenWidth)
    {
        int h = UiScale.S(40);
        // The bar sits directly under the top bar, spans the full screen width, and has a
        // 3-pixel-scaled yellow strip along its bottom edge.
        var bar = new Rectangle(0, UiTheme.TopBarHeight, screenWidth, h);
        _ui.DrawPanel(sb, bar, Color.Black);
        _ui.DrawPanel(sb, new Rectangle(0, bar.Bottom - UiScale.S(3), screenWidth, UiScale.S(3)), Color.Yellow);
        var f = fonts.Small ?? fonts.Primary;
        // The bar's text is the accessibility tracker's latest plain-text message.
        f?.DrawText(sb, _accessibility.LatestPlainText,
            new Vector2(UiScale.S(12), bar.Y + UiScale.S(10)), Color.Yellow);
    }

    private void DrawThreatRadarStatus(SpriteBatch sb, FontSet fonts, Rectangle body, GameWorld world, ref int y)
    {
        var f = fonts.Tiny ?? fonts.Primary;
        int roaming = ThreatRadarQuery.CountRoamingEntities(world);
        float peak = ThreatRadarQuery.GetPeakIntensity(world, world.Site.ViewFloor);
        // The peak is multiplied by 10 and truncated. For example, 4.25 is shown as 42.
        f?.DrawText(sb, $"威胁雷达: {roaming} 个游荡 · 峰值热力 {(int)(peak * 10)}% · F4 切换图层",
            new Vector2(body.X + UiScale.S(14), y), UiTheme.TextSecondary);
        // The caller's y advances by one S(16) line so the next block starts below this one.
        y += UiScale.S(16);
    }

    private void DrawPersonnelVitalsSummary(SpriteBatch sb, FontSet fonts, Rectangle body, GameWorld world, ref int y)
    {
        // The summary is drawn as a label line, which advances y by S(16), then a counts line,
        // which advances it by S(18).
        var v = PersonnelVitalsMapQuery.GetSiteSummary(world);
        var f = fonts.Tiny ?? fonts.Primary;
        f?.DrawText(sb, "人员态势",
            new Vector2(body.X + UiScale.S(14), y), UiTheme.TextSecondary);
        y += UiScale.S(16);
        f?.DrawText(sb, $"低 mental {v.LowMentalCount} · 负伤 {v.InjuredCount} · 最高压力 {v.HighestStressSector}",
            new Vector2(body.X + UiScale.S(14), y), UiTheme.TextMuted);
        y += UiScale.S(18);
    }

    private void UpdateRightBottomLogButtons(GameWorld world)
    {
        // The rect stays empty until the log header has been drawn once, so clicks are tested
        // against the rect from the latest draw.
        if (!_timelineBtnRect.IsEmpty && _hit.Click(_timelineBtnRect))
            ToggleIncidentTimeline(world);
    }

    private void DrawRightBottomLogHeader(SpriteBatch sb, FontSet fonts, Rectangle body, int padX, ref int y)
    {
        var f = fonts.Tiny ?? fonts.Primary;
        f?.DrawText(sb, "事件日志", new Vector2(padX, y), UiTheme.TextSecondary);
        // The button rect is stored in the field for hit testing on the next update, offset S(72)
        // right of the label.
        _timelineBtnRect = new Rectangle(padX + UiScale.S(72), y - UiScale.S(2), UiScale.S(110), UiScale.S(22));
        _ui.DrawButton(sb, fonts, _timelineBtnRect, "完整时间线 (F5)",
            _hit.Hover(_timelineBtnRect), _incidentTimeline.IsOpen, accent: UiTheme.AccentBlue);
        y += UiScale.S(20);
    }
}
