/*
 * Tracks psychological trauma for non-D-class staff: trauma is applied on demand or after
 * sustained proximity to a loose scp-106 entity, treated while the person rests or is in medical
 * care, escalated from acute to chronic when neglected, and reported as an ethics case when
 * chronic trauma stays untreated. Update is the per-tick entry point: it runs the daily ethics
 * check on exact day boundaries, then exposure tracking, then treatment followed by escalation for
 * every traumatised person. Cross-tick exposure time lives in one static dictionary. Trauma state
 * lives on each StaffMember.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;

namespace FendeZa.Core.Simulation;

/// <summary>创伤传导、康复与慢性伦理。</summary>
public static class TraumaChainSystem
{
    /// <summary>
    /// Day thresholds are compared against whole days elapsed since TraumaOnsetMinute, which
    /// escalation and downgrade never reset.
    /// </summary>
    private const int AcuteEscalateDays = 5;
    private const int ChronicEthicsDays = 10;
    private const int ChronicTreatmentDays = 14;
    private const int MinutesPerDay = 1440;
    private const float CorrosiveProximityRange = 280f;
    private const int CorrosiveExposureMinutes = 120;

    /// <summary>
    /// Accumulated minutes of close exposure per staff id; an entry survives only while the person
    /// stays in range on consecutive ticks.
    /// </summary>
    private static readonly Dictionary<Guid, int> CorrosiveExposure = new();

    /// <summary>
    /// Overwrites the person's trauma with the given severity and restarts onset time and treatment
    /// progress, except that an acute hit never replaces chronic trauma. The HR event and CASSIE
    /// notice fire only when the person had no trauma before.
    /// </summary>
    public static void ApplyTrauma(GameWorld world, StaffMember person, string scpId, TraumaSeverity severity)
    {
        if (person.Type == PersonnelType.DClass)
            return;
        if (severity == TraumaSeverity.None)
            return;
        if (person.Trauma == TraumaSeverity.Chronic && severity == TraumaSeverity.Acute)
            return;

        // True when the person already carried some trauma, so the announcement block below runs
        // only on a first onset.
        var wasUntrauma = person.Trauma != TraumaSeverity.None;
        person.Trauma = severity;
        person.TraumaSourceScpId = scpId;
        person.TraumaOnsetMinute = world.GameMinute;
        person.TraumaTreatmentProgress = 0;
        // Only acute trauma forces leave; applying chronic directly clears any leave flag.
        person.OnMandatoryLeave = severity == TraumaSeverity.Acute;
        if (severity == TraumaSeverity.Acute)
            person.LeaveReason = MandatoryLeaveReason.Trauma;
        person.ObservationDutyRoomId = null;
        // Mental state drops by 35 and is clamped at 0, so 20 becomes 0.
        person.MentalState = Math.Max(0, person.MentalState - 35);

        if (!wasUntrauma)
        {
            var scpName = world.ScpRegistry.Get(scpId)?.Name ?? scpId;
            world.AddEvent("创伤反应",
                $"{person.Name} 因 {scpName} 相关事件出现急性创伤，已下达强制休假令。",
                GameEventSeverity.Warning, GameEventCategory.Unknown);
            world.Cassie.Enqueue(new CassieAnnouncement
            {
                Code = "HR-TRM-01",
                Headline = "人事通告",
                Message = $"{person.Name} 因高危异常接触须强制休假并接受心理评估。",
                Priority = CassiePriority.Warning,
                GameMinute = world.GameMinute
            }, cooldownKey: $"hr.trm.{person.Id}", cooldownMinutes: 720);
        }
    }

    /// <summary>
    /// Daily ethics runs before treatment, so it sees progress as it stood before this tick.
    /// </summary>
    public static void Update(GameWorld world, int deltaMinutes)
    {
        // Fires only on a tick whose game minute is an exact multiple of 1440.
        if (world.GameMinute % MinutesPerDay == 0)
            CheckChronicEthics(world);

        UpdateCorrosiveProximity(world, deltaMinutes);

        foreach (var person in world.Personnel)
        {
            if (person.Trauma == TraumaSeverity.None)
                continue;

            ProcessTreatment(world, person, deltaMinutes);
            ProcessEscalation(world, person);
        }
    }

    /// <summary>有效工作效率（基础 1.0）。</summary>
    public static float GetEfficiencyMultiplier(StaffMember person)
    {
        // Acute trauma without leave (the state left after a chronic downgrade) keeps full
        // efficiency.
        if (person.Trauma == TraumaSeverity.Acute && person.OnMandatoryLeave)
            return 0f;
        if (person.Trauma == TraumaSeverity.Chronic)
            return 0.85f;
        return 1f;
    }

    /// <summary>
    /// Any acute trauma blocks duty even once leave is lifted; chronic trauma alone does not.
    /// </summary>
    public static bool BlocksDuty(StaffMember person) =>
        person.OnMandatoryLeave || person.Trauma == TraumaSeverity.Acute;

    public static string TraumaLabel(StaffMember person) => person.Trauma switch
    {
        TraumaSeverity.Acute => person.OnMandatoryLeave ? "急性·强制休假" : "急性·康复中",
        TraumaSeverity.Chronic => "慢性创伤",
        _ => ""
    };

    private static void UpdateCorrosiveProximity(GameWorld world, int deltaMinutes)
    {
        // Only loose entities defined as scp-106 count as corrosive sources.
        var looseOrganic = world.ScpEntities
            .Where(e => e.IsLoose && e.ScpDefinitionId == "scp-106")
            .ToList();
        if (looseOrganic.Count == 0)
        {
            // With no source loose, all accumulated exposure is forgotten.
            CorrosiveExposure.Clear();
            return;
        }

        var present = new HashSet<Guid>();
        foreach (var person in world.Personnel)
        {
            if (person.Type == PersonnelType.DClass || person.Evacuated)
                continue;
            foreach (var entity in looseOrganic)
            {
                if (person.Floor != entity.Floor)
                    continue;
                if (Distance(person.PosX, person.PosY, entity.PosX, entity.PosY) > CorrosiveProximityRange)
                    continue;
                present.Add(person.Id);
                // Each person gains at most deltaMinutes per tick, because the loop breaks after
                // the first source in range. With 30-minute ticks, four consecutive ticks in range
                // reach 120 and trigger acute trauma.
                var acc = CorrosiveExposure.GetValueOrDefault(person.Id) + deltaMinutes;
                CorrosiveExposure[person.Id] = acc;
                // While the person stays in range past the threshold, this repeats every tick and
                // restarts onset and progress each time.
                if (acc >= CorrosiveExposureMinutes)
                    ApplyTrauma(world, person, "scp-106", TraumaSeverity.Acute);
                break;
            }
        }

        // Anyone not in range this tick loses their total, so exposure must be continuous.
        foreach (var gone in CorrosiveExposure.Keys.Where(k => !present.Contains(k)).ToList())
            CorrosiveExposure.Remove(gone);
    }

    /// <summary>
    /// Treatment advances only while Resting or Medical, and only when a powered home housing room
    /// or a qualifying powered medical room exists.
    /// </summary>
    private static void ProcessTreatment(GameWorld world, StaffMember person, int deltaMinutes)
    {
        if (person.State != PersonnelState.Resting && person.State != PersonnelState.Medical)
            return;

        var hasRest = world.GetAllRooms().Any(r => r.Powered &&
            world.RoomRegistry.GetRoom(r.DefinitionId) is { } rd &&
            rd.Tags.HasFlag(RoomTags.Housing) &&
            person.HomeRoomId == r.InstanceId);
        // A person in Medical state qualifies with any powered medical room; otherwise the medical
        // room must be their assigned room.
        var hasMedical = world.GetAllRooms().Any(r => r.Powered &&
            world.RoomRegistry.GetRoom(r.DefinitionId) is { } rd &&
            rd.Tags.HasFlag(RoomTags.Medical) &&
            (person.AssignedRoomId == r.InstanceId || person.State == PersonnelState.Medical));

        if (!hasRest && !hasMedical)
            return;

        // A nearby medic can drive treatment even when only the housing condition holds.
        var medicNearby = world.Personnel.Any(p =>
            p.Type == PersonnelType.Medic && p.Floor == person.Floor &&
            !p.OnMandatoryLeave && Distance(p.PosX, p.PosY, person.PosX, person.PosY) < 180f);
        // A medic within 180 units on the same floor, with supplies in stock, gives 25 progress
        // per full day. Fractions carry over between ticks, measured against the game clock.
        if (medicNearby && world.Logistics.MedicalSupplies > 0)
        {
            LogisticsSystem.TryConsumeMedicalSupplies(world, LogisticsSystem.MedicalConsumptionPerTick);
            person.TraumaTreatmentProgress = Math.Min(100,
                person.TraumaTreatmentProgress + DailyGain(world, 25, deltaMinutes));
        }
        else if (hasMedical)
        {
            // Without a medic or supplies, only the medical-room path gives 10 per day; rest alone
            // gives nothing.
            person.TraumaTreatmentProgress = Math.Min(100,
                person.TraumaTreatmentProgress + DailyGain(world, 10, deltaMinutes));
        }

        if (person.TraumaTreatmentProgress < 100)
            return;

        // Full chronic recovery only downgrades to acute at 50 progress. Since escalation needs
        // progress below 50, the person does not slide straight back to chronic.
        if (person.Trauma == TraumaSeverity.Chronic)
        {
            person.Trauma = TraumaSeverity.Acute;
            person.TraumaTreatmentProgress = 50;
            person.OnMandatoryLeave = false;
            world.AddEvent("创伤康复", $"{person.Name} 慢性创伤已降级，继续观察。",
                GameEventSeverity.Info, GameEventCategory.Unknown);
            return;
        }

        person.Trauma = TraumaSeverity.None;
        person.OnMandatoryLeave = false;
        person.TraumaSourceScpId = null;
        world.AddEvent("创伤康复", $"{person.Name} 已完成心理评估，获准返岗。",
            GameEventSeverity.Info, GameEventCategory.Unknown);
    }

    private static void ProcessEscalation(GameWorld world, StaffMember person)
    {
        if (person.Trauma != TraumaSeverity.Acute)
            return;

        // Integer division gives whole days, so 7199 minutes after onset is 4 days and does not
        // yet escalate.
        var daysSinceOnset = (world.GameMinute - person.TraumaOnsetMinute) / MinutesPerDay;
        if (daysSinceOnset < AcuteEscalateDays || person.TraumaTreatmentProgress >= 50)
            return;

        // Progress is kept, so chronic treatment continues from the acute-phase value.
        person.Trauma = TraumaSeverity.Chronic;
        person.OnMandatoryLeave = false;
        world.AddEvent("创伤恶化", $"{person.Name} 急性创伤未及时处理，已转为慢性状态。",
            GameEventSeverity.Warning, GameEventCategory.Unknown);
        world.Cassie.Enqueue(new CassieAnnouncement
        {
            Code = "HR-TRM-02",
            Headline = "人事警告",
            Message = $"{person.Name} 慢性创伤未处置，须立即安排医护干预。",
            Priority = CassiePriority.Warning,
            GameMinute = world.GameMinute
        }, cooldownKey: $"hr.trm.chronic.{person.Id}", cooldownMinutes: MinutesPerDay);
    }

    public static void CheckChronicEthics(GameWorld world)
    {
        foreach (var person in world.Personnel)
        {
            if (person.Trauma != TraumaSeverity.Chronic)
                continue;

            // Days count from the original onset, which includes the acute phase.
            var days = (world.GameMinute - person.TraumaOnsetMinute) / MinutesPerDay;
            if (days < ChronicEthicsDays)
                continue;
            // Any treatment progress at all, including progress carried over from the acute phase,
            // prevents a neglect case.
            if (person.TraumaTreatmentProgress > 0)
                continue;

            var key = $"trauma.neglect.{person.Id}";
            // The per-person key stops duplicate open cases; once a case is resolved, a later
            // check can open a new one and apply the rating penalty again.
            var openCase = world.EthicsCases.Any(c => !c.IsResolved && c.SourceEvent == key);
            if (openCase)
                continue;

            EthicsSystem.OpenTraumaNeglectCase(world, person.Name, key);
            AuditSystem.AdjustRating(world, -3, "创伤处置延误");
        }
    }

    /// <summary>
    /// Returns the integer units of a per-day rate that fall between the previous and current game
    /// minute. Summed over ticks it gives exactly perDay per day. For perDay 25, delta 60 at minute
    /// 1440: 36000/1440=25 minus 34500/1440=23, so the gain is 2.
    /// </summary>
    private static int DailyGain(GameWorld world, int perDay, int deltaMinutes)
    {
        // Long arithmetic keeps minute × rate from overflowing int.
        long end = world.GameMinute;
        long start = end - deltaMinutes;
        return (int)(end * perDay / MinutesPerDay - start * perDay / MinutesPerDay);
    }

    private static float Distance(float ax, float ay, float bx, float by)
    {
        var dx = ax - bx;
        var dy = ay - by;
        return MathF.Sqrt(dx * dx + dy * dy);
    }
}
