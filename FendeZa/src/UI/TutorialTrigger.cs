/*
 * Events that can move a tutorial step forward.
 */
namespace FendeZa.UI;

public enum TutorialTrigger { NextButton, OpenTab, BuildPlaced, PauseToggled, MailOpened, ResearchStarted, QuickSaved }
