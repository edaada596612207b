/*
 * Six small enums for MTF deployment phase, loadout, mission, squad status, classification and
 * kind. Each gives explicit values starting at zero, so the first member of each is its default.
 */
namespace FendeZa.Core.Mtf;

public enum MtfDeploymentPhase
{
    Staging = 0,
    Transit = 1,
    Engagement = 2,
}

public enum MtfEquipmentLoadout
{
    Breach = 0,
    Contain = 1,
    Memetic = 2,
}

public enum MtfMissionKind
{
    Recall = 0,
    PersonnelRescue = 1,
    AntiTheft = 2,
}

public enum MtfSquadStatus
{
    Idle = 0,
    Training = 1,
    FieldDeploy = 2,
    OnSiteDeploy = 3,
    Recovering = 4,
    TacticalDrill = 5,
    JointExercise = 6,
}

public enum MtfTaskForceClassification
{
    Combat = 0,
    Containment = 1,
    Engineering = 2,
    Esoteric = 3,
    Tracking = 4,
    Undercover = 5,
}

public enum MtfTaskForceKind
{
    Standard = 0,
    Special = 1,
}
