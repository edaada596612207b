/*
 * Actions a main menu interaction can request; None means no action.
 */
namespace FendeZa.UI;

public enum MainMenuAction
{
    None,
    OpenNewGameOptions,
    StartNewGameWithProfile,
    StartDailyChallenge,
    StartSinglePlayer,
    ContinueGame,
    OpenLoadMenu,
    LoadSlot,
    Back,
    Quit,
    StartMultiplayerCoop
}
