/*
 * Tracks a mandatory ethics-training period for newly hired staff and uses it to gate entry to the
 * heavy containment zone. EnrollOnHire stamps a completion minute two or four game days ahead,
 * depending on whether an ethics office exists, and sets the person to Working. Update clears that
 * stamp once the game clock reaches it, returns the person to Idle and queues a Cassie
 * announcement. A stamp of zero means no training is pending, and IsInTraining, CanEnterHcz and
 * TrainingLabel all compare the stamp with the current game minute.
 */
using FendeZa.Core.Cassie;
using FendeZa.Core.Personnel;
using FendeZa.Core.World;

namespace FendeZa.Core.Simulation;

public static class EthicsTrainingSystem
{
    public const int TrainingDaysWithOffice = 2;
    public const int TrainingDaysWithoutOffice = 4;
    private const int MinutesPerDay = 1440;
    private const int CassieCooldownMinutes = 720;

    public static void EnrollOnHire(GameWorld world, StaffMember person)
    {
        // D-class, site admins and scientists skip training, and their existing stamp and state
        // are left untouched.
        if (person.Type is PersonnelType.DClass or PersonnelType.SiteAdmin or PersonnelType.Scientist)
            return;

        var days = EthicsSystem.HasEthicsOffice(world) ? TrainingDaysWithOffice : TrainingDaysWithoutOffice;
        // For example, a hire at minute 3000 with an ethics office finishes at 3000 + 2 * 1440 =
        // 5880.
        person.EthicsTrainingCompleteAtMinute = world.GameMinute + days * MinutesPerDay;
        person.State = PersonnelState.Working;
    }

    public static void Update(GameWorld world, int deltaMinutes)
    {
        if (deltaMinutes <= 0)
            return;

        foreach (var person in world.Personnel)
        {
            // A stamp of zero or less means the person is not enrolled, and a stamp still in the
            // future means training continues.
            if (person.EthicsTrainingCompleteAtMinute <= 0 || world.GameMinute < person.EthicsTrainingCompleteAtMinute)
                continue;

            // Zeroing the stamp makes completion fire only once per enrollment.
            person.EthicsTrainingCompleteAtMinute = 0;
            person.State = PersonnelState.Idle;

            // The cooldown key includes the person's id, so each trainee has their own 720-minute
            // cooldown.
            world.Cassie.Enqueue(new CassieAnnouncement
            {
                Code = "ETH-TRN-01",
                Headline = "伦理通告",
                Message = $"{person.Name} 已完成伦理必修培训，获准进入 HCZ。",
                Priority = CassiePriority.Routine,
                GameMinute = world.GameMinute
            }, $"eth.trn.{person.Id}", CassieCooldownMinutes);
        }
    }

    public static bool IsInTraining(StaffMember person, GameWorld world) =>
        person.EthicsTrainingCompleteAtMinute > world.GameMinute;

    public static bool CanEnterHcz(GameWorld world, StaffMember person)
    {
        // D-class and MTF personnel may enter whatever their training stamp says.
        if (person.Type is PersonnelType.DClass or PersonnelType.Mtf)
            return true;
        return !IsInTraining(person, world);
    }

    public static string TrainingLabel(StaffMember person, GameWorld world)
    {
        if (!IsInTraining(person, world))
            return "";
        // Remaining time is rounded up to whole days, so 1441 minutes left shows as 2 days.
        var daysLeft = (int)Math.Ceiling((person.EthicsTrainingCompleteAtMinute - world.GameMinute) / (float)MinutesPerDay);
        return $"伦理必修中（剩余 {daysLeft} 日）";
    }
}
