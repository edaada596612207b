/*
 * Declares the main menu's nested state enums (top-level views, account and platform sub-views,
 * multiplayer phase and sort mode) and a record of the screen rectangles that lay out the new-game
 * options panel.
 */
using Microsoft.Xna.Framework;

namespace FendeZa.UI;

public sealed partial class MainMenuScreen {
    private enum AccountView { None, Panel, CloudSyncPrompt, LogoutConfirm }
    private enum MpSortMode { Latency, Players, Name }
    /// <summary>
    /// Stages of the multiplayer flow: browsing the list, a mod prompt, connecting, and being in a
    /// session.
    /// </summary>
    private enum MultiplayerPhase {
        List,
        ModPrompt,
        Connecting,
        InSession
    }

    private enum AccountViewExtended { None, Sessions, ShareCodeResult, CloudVersions }

    private enum PlatformView { None, SaveLibrary, ImportExport, Replays, CloudSaves }

    private enum View { Main, NewGameOptions, LoadSlots, Settings, Multiplayer }

    private sealed partial record NewGameOptionsLayout(
            Rectangle Panel,
            Rectangle PresetLeft,
            Rectangle PresetValue,
            Rectangle PresetRight,
            Rectangle ThreatRow,
            Rectangle ThreatLeft,
            Rectangle ThreatValue,
            Rectangle ThreatRight,
            Rectangle FinanceRow,
            Rectangle FinanceLeft,
            Rectangle FinanceValue,
            Rectangle FinanceRight,
            Rectangle EthicsRow,
            Rectangle EthicsLeft,
            Rectangle EthicsValue,
            Rectangle EthicsRight,
            Rectangle IronmanToggle,
            Rectangle StartRect,
            Rectangle BackRect
        );
}
