/*
 * Tracks one doomsday countdown per SCP-2700 room, starting at 90 days. Once per game day, Update
 * subtracts days based on containment measures, the Deep Heavy Containment assessment, a nearby
 * geothermal plant and plant efficiency. It also nags for an engineer inspection and warns during
 * the final two weeks. When the countdown reaches zero, TriggerYkSoftLose runs once: it penalises
 * the site, offers a reorganisation and breaches the room, after which Update skips that room.
 */
namespace FendeZa.Core.Simulation;

using FendeZa.Core.Build;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;
using FendeZa.Core.World;

public static class Scp2700DeepVaultSystem
{
    private const long MinutesPerDay = 1440;
    private const int InitialCountdownDays = 90;
    private const float EngineerProximity = 200f;

    /// <summary>
    /// States are keyed by the room's InstanceId string, so a countdown persists between calls. It
    /// is created lazily by whichever of OnScpAssigned or Update reaches it first.
    /// </summary>
    public static Scp2700VaultState GetOrCreate(GameWorld world, PlacedStructure room)
    {
        var key = room.InstanceId.ToString();
        if (!world.Scp2700Vaults.TryGetValue(key, out var state))
        {
            state = new Scp2700VaultState
            {
                RoomId = room.InstanceId,
                AssignedAtMinute = world.GameMinute,
                CountdownDaysRemaining = InitialCountdownDays,
            };
            world.Scp2700Vaults[key] = state;
        }

        return state;
    }

    public static void OnScpAssigned(GameWorld world, PlacedStructure room)
    {
        if (room.AssignedScpId != "scp-2700")
        {
            return;
        }

        GetOrCreate(world, room);
    }

    /// <summary>
    /// Only geothermal rooms on the same floor count, and only within 600 units centre to centre.
    /// Comparing squared distances avoids a square root; a plant 500 units away passes, while one
    /// exactly 600 away fails.
    /// </summary>
    public static bool HasGeothermalNearby(GameWorld world, PlacedStructure room, SiteFloor floor)
    {
        var map = world.Site.GetMap(floor);
        var center = MapEntityHelper.RoomCenter(map, room);

        foreach (var (other, otherFloor) in world.GetAllRoomsWithFloor())
        {
            if (other.DefinitionId != "room.power.geothermal" || otherFloor != floor)
            {
                continue;
            }

            var otherMap = world.Site.GetMap(otherFloor);
            var otherCenter = MapEntityHelper.RoomCenter(otherMap, other);
            var dx = center.X - otherCenter.X;
            var dy = center.Y - otherCenter.Y;
            if (dx * dx + dy * dy < 600f * 600f)
            {
                return true;
            }
        }

        return false;
    }

    public static void Update(GameWorld world, int deltaMinutes, System.Random rng)
    {
        // Runs only on ticks where GameMinute is an exact multiple of 1440, so every day-based
        // effect here happens on those ticks alone.
        if (world.GameMinute % MinutesPerDay != 0)
        {
            return;
        }

        foreach (var (room, floor) in world.GetAllRoomsWithFloor())
        {
            if (room.AssignedScpId != "scp-2700" || room.ContainmentStatus == ContainmentStatus.Breach)
            {
                continue;
            }

            var state = GetOrCreate(world, room);
            if (state.YkEventTriggered)
            {
                continue;
            }

            var measuresOk = Containment.ContainmentMeasureHelper.AreAllMeasuresActive(world, room, "scp-2700");
            // The assessment checked is always the Deep floor's Heavy Containment zone, whichever
            // floor this room is on.
            var assessed = DeepStructuralAssessmentSystem.IsAssessed(world, SiteFloor.Deep, SiteZone.HeavyContainment);
            var geo = HasGeothermalNearby(world, room, floor);

            var engineerPresent = CountEngineersNear(world, room, floor) > 0;
            // The overdue warning is checked before an engineer's presence is recorded, so a day
            // with an engineer within 200 units never warns. The cooldown of 1440 limits the
            // broadcast to once a day.
            if (!engineerPresent && state.LastInspectionDay != world.GameDay)
            {
                Cassie.CassieAlertHelper.Broadcast(
                    world,
                    "DEP-2700-01",
                    Cassie.CassiePriority.Warning,
                    "SCP-2700 vault inspection overdue. Deploy engineer to Deep HCZ.",
                    "dep:2700:01",
                    cooldownMinutes: 1440);
            }

            if (engineerPresent)
            {
                state.LastInspectionDay = world.GameDay;
            }

            // Depletion starts at one day and adds one for each missing condition. It adds two
            // more for every geothermal efficiency entry below 0.5, but only when a plant is
            // nearby. Example: measures active, assessed, a plant nearby and one entry at 0.4 give
            // 3 days. With nothing in place the rate is 4, so 90 days run out on the 23rd update.
            var depletion = 1;
            if (!measuresOk)
            {
                depletion++;
            }

            if (!assessed)
            {
                depletion++;
            }

            if (!geo)
            {
                depletion++;
            }

            foreach (var kvp in world.PowerNetwork.GeothermalEfficiency)
            {
                if (kvp.Value < 0.5f && geo)
                {
                    depletion += 2;
                }
            }

            // Clamped at zero, so the countdown never goes negative.
            state.CountdownDaysRemaining = Math.Max(0, state.CountdownDaysRemaining - depletion);

            // Remaining days 1 to 14 broadcast a critical alert on each daily update. The zero
            // case is left to the YK trigger.
            if (state.CountdownDaysRemaining <= 14 && state.CountdownDaysRemaining > 0)
            {
                Cassie.CassieAlertHelper.Broadcast(
                    world,
                    "DEP-2700-02",
                    Cassie.CassiePriority.Critical,
                    $"SCP-2700 countdown critical: {state.CountdownDaysRemaining} days remaining.",
                    "dep:2700:02",
                    cooldownMinutes: 720);
            }

            if (state.CountdownDaysRemaining <= 0)
            {
                TriggerYkSoftLose(world, room, state);
            }
        }
    }

    private static void TriggerYkSoftLose(GameWorld world, PlacedStructure room, Scp2700VaultState state)
    {
        // The flag is set before any effect, and Update also skips flagged rooms, so the penalties
        // apply once per vault. They are: audit rating down 25, threat up 3, morale down 20
        // floored at zero, a mail whose id is unique per minute, and a reorganisation offer only
        // if none was used or is pending. The breach comes last.
        if (state.YkEventTriggered)
        {
            return;
        }

        state.YkEventTriggered = true;
        AuditSystem.AdjustRating(world, -25, "SCP-2700 YK 级事件");
        world.SiteThreatBonus += 3;
        world.SiteMorale = Math.Max(0f, world.SiteMorale - 20f);
        world.Mails.Add(new MailMessage
        {
            Id = $"mail.scp2700.yk.{world.GameMinute}",
            Sender = "O5 议会",
            Subject = "YK 级事件通报 — SCP-2700",
            Body = NarrativeCatalog.FormatScp2700YkMail(),
            GameMinute = world.GameMinute,
        });
        Cassie.CassieAlertHelper.Broadcast(
            world,
            "DEP-2700-03",
            Cassie.CassiePriority.Critical,
            "SCP-2700 YK-class event. Site reorganization protocol available.",
            "dep:2700:03",
            cooldownMinutes: 1440);
        world.AddEvent(
            "YK 级事件",
            "SCP-2700 倒计时归零，深层 vault 现实稳定度崩溃。站点遭受重创，可申请缩编续命。",
            GameEventSeverity.Critical);
        if (!world.Finance.ReorganizationUsed && !world.Finance.ReorganizationOfferPending)
        {
            world.Finance.ReorganizationOfferPending = true;
        }

        ScpBreachRouter.TriggerBreach(world, room, "scp-2700", "SCP-2700 装置失控，深层 vault 失效。");
    }

    private static int CountEngineersNear(GameWorld world, PlacedStructure structure, SiteFloor floor)
    {
        var map = world.Site.GetMap(floor);
        var center = MapEntityHelper.RoomCenter(map, structure);
        return world.Personnel.Count(p =>
            p.Type == PersonnelType.Engineer
            && p.State == PersonnelState.Working
            && !p.Evacuated
            && p.Floor == floor
            && Distance(p.PosX, p.PosY, center.X, center.Y) < EngineerProximity);
    }

    /// <summary>
    /// Euclidean distance in map units, compared against EngineerProximity.
    /// </summary>
    private static float Distance(float ax, float ay, float bx, float by)
    {
        var dx = ax - bx;
        var dy = ay - by;
        return MathF.Sqrt(dx * dx + dy * dy);
    }
}
