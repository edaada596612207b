/*
 * Department tabs that can be selected in the main game UI.
 */
namespace FendeZa.UI;

public enum DepartmentTab
{
    Briefing,
    Finance,
    Ethics,
    Build,
    Personnel,
    Research,
    Containment,
    Cassie,
    Settings,
    Mods
}
