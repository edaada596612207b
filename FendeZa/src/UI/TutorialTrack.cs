/*
 * Tutorial tracks: one basic track and two advanced topic tracks.
 */
namespace FendeZa.UI;

public enum TutorialTrack { Basic, MtfAdvanced, EthicsAdvanced }
