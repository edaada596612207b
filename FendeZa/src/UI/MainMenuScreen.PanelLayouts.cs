/*
 * Holds the main menu's shared state: the multiplayer server browser's list, latency and caches,
 * the save library and replay lists, account form fields, cloud save data, and the current share
 * code. Static tables pair filter and sort values with their on-screen labels. Three readonly
 * record structs hold precomputed rectangles and sizes for the settings and load panels.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FendeZa.Core.Platform;
using FendeZa.Core.Save;
using FendeZa.Core.Simulation;
using FendeZa.Platform.Account;
using FendeZa.Platform.Multiplayer;
using FendeZa.Platform.Multiplayer.Coop;

namespace FendeZa.UI;

public sealed partial class MainMenuScreen
{
    /// <summary>Difficulty profile for a new game; starts from
    /// <see cref="DifficultyProfile.CreateDefault"/>.</summary>
    public DifficultyProfile PendingDifficultyProfile { get; private set; } = DifficultyProfile.CreateDefault();

    private List<ServerListEntry> _mpServers = new();
    /// <summary>
    /// Starting at DateTime.MinValue puts this deadline before any real time, so no admin message
    /// counts as current until a later time is stored.
    /// </summary>
    private DateTime _mpAdminMessageUntil = DateTime.MinValue;
    /// <summary>
    /// The values are nullable, so a server can have an entry here without a latency number. Keys
    /// are compared ordinally, so they are case-sensitive.
    /// </summary>
    private readonly Dictionary<string, int?> _mpLatency = new(StringComparer.Ordinal);
    /// <summary>
    /// Keys ignore case, so "Coop" and "coop" share one cached manifest, unlike the ordinal latency
    /// and readiness caches.
    /// </summary>
    private readonly Dictionary<string, ModeManifest> _mpManifestCache = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, ClientJoinReadiness> _mpReadinessCache = new(StringComparer.Ordinal);
    private string _mpSearchText = "";
    /// <summary>
    /// Starts true, so the session counts as validated until something sets it false.
    /// </summary>
    private bool _mpSessionValidated = true;

    // Co-Op host role selection
    private CoopRole _mpSelectedRole = CoopRole.FendeZa;

    /// <summary>
    /// Each entry pairs a slot's metadata with its SaveSlotInfo snapshot, so both stay together
    /// when the list is filtered or sorted.
    /// </summary>
    private List<(SaveSlotMeta Meta, SaveSlotInfo Snapshot)> _librarySlots = new();
    private List<ReplaySessionMeta> _replayMetas = new();

    /// <summary>Magic-link 邮件发送时间（UTC）。</summary>
    private DateTime _magicLinkSentUtc = DateTime.MinValue;
    private string _librarySearch = "";
    private string _accountUsername = "";
    private string _accountPassword = "";
    private string _accountEmail = "";
    private string _accountError = "";
    /// <summary>
    /// Defaults to true, so logging out clears the cloud cache unless the option is turned off.
    /// </summary>
    private bool _logoutClearCloudCache = true;
    private List<SessionManagementService.RemoteSession> _remoteSessions = new();
    private readonly SaveConflictOverlay _saveConflict = new();
    private string _lastShareCode = "";
    private string _lastShareExpires = "";
    private readonly UiHitTest _hit = new();

    private readonly ChangelogOverlay _changelog = new();
    private readonly TimelineArchiveOverlay _timeline = new();

    private List<SaveSlotInfo> _slots = new();
    private List<CloudSaveMetadata> _cloudSlots = new();
    private CloudQuotaInfo _cloudQuota = CloudQuotaInfo.DefaultFree;
    private List<CloudSaveVersionInfo> _cloudVersions = new();

    /// <summary>
    /// Value is nullable so that the first entry can carry no region key. Array order gives the
    /// order in which the options appear.
    /// </summary>
    private static readonly (string? Value, string Label)[] MpRegionFilters =
    {
        (null, "全部区域"),
        ("cn-east", "华东"),
        ("cn-north", "华北"),
        ("cn-south", "华南"),
        ("cn-central", "华中"),
        ("cn-west", "西部"),
        ("cn-northeast", "东北"),
        ("overseas", "海外"),
    };

    /// <summary>
    /// Follows the same pattern as the region table: a null first Value paired with the catch-all
    /// label, then mode keys.
    /// </summary>
    private static readonly (string? Value, string Label)[] MpModeFilters =
    {
        (null,           "全部模式"),
        ("coop",         "合作经营"),
        ("faction",      "阵营对抗"),
        ("custom",       "自定义"),
    };

    private static readonly (MpSortMode Value, string Label)[] MpSortModes =
    {
        (MpSortMode.Latency, "延迟"),
        (MpSortMode.Players, "人数"),
        (MpSortMode.Name,    "名称"),
    };

    private readonly record struct SettingRowLayout(
        Rectangle RowRect,
        Rectangle LeftBtn,
        Rectangle RightBtn,
        Rectangle ValueRect);

    /// <summary>
    /// Exactly seven setting rows, held as fixed fields Row0 to Row6, so adding a row means adding
    /// a field.
    /// </summary>
    private readonly record struct SettingsPanelLayout(
        Rectangle PanelRect,
        Rectangle BackRect,
        SettingRowLayout Row0,
        SettingRowLayout Row1,
        SettingRowLayout Row2,
        SettingRowLayout Row3,
        SettingRowLayout Row4,
        SettingRowLayout Row5,
        SettingRowLayout Row6);

    /// <summary>
    /// Stores the panel geometry as plain ints, with a row height and gap for laying out the list
    /// from ListStartY. Only the back button is kept as a Rectangle.
    /// </summary>
    private readonly record struct LoadPanelLayout(
        int PanelX,
        int PanelY,
        int PanelW,
        int PanelH,
        int RowH,
        int Gap,
        int ListStartY,
        Rectangle BackRect);

    private sealed partial record NewGameOptionsLayout;
}
