/*
 * Tracks SCP-207 bottle stock, a two-signature approval for test drinking, and per-person
 * intoxication entries that build heart stress over time. Update does nothing unless a secure,
 * built 207 room exists. It then advances intoxications on every call. On day boundaries it has a
 * 4% chance to give a random non-medic an accidental dose, unless a test bottle is open.
 * Accidental doses and approved tests both go through ApplyMisdrink. OnObjectRecovery clears the
 * open bottle and both signatures, so a further test needs fresh approvals.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;
using FendeZa.Core.Personnel;
using System;
using System.Linq;

namespace FendeZa.Core.Simulation;

/// <summary>
/// SCP-207 cola strongbox inventory and dual-sign test protocol.
/// </summary>
public static class Scp207ColaSystem
{
    private const string Scp207Id = "scp-207";
    /// <summary>
    /// 4320 minutes is three days, the point after which an intoxication entry is dropped.
    /// </summary>
    private const long HeartStressDurationMinutes = 4320;

    public static void Update(GameWorld world, int deltaMinutes, Random rng)
    {
        if (!Is207Contained(world))
            return;

        // Ticking happens before the day-boundary check, so heart stress advances on every Update
        // call.
        TickIntoxications(world);

        if (world.GameMinute % 1440 != 0)
            return;

        // Only a 4% chance per day boundary reaches the rest of this method.
        if (rng.NextDouble() > 0.04)
            return;

        // While a test bottle is open, no accidental dose happens.
        if (world.Scp207.ActiveTestBottleOpen)
            return;

        var victim = world.Personnel
            .Where(p => !p.Evacuated && p.Type != PersonnelType.Medic)
            .OrderBy(_ => rng.Next())
            .FirstOrDefault();

        if (victim is null)
            return;

        ApplyMisdrink(world, victim, "口粮配给误配 SCP-207-1");
    }

    public static bool Is207Contained(GameWorld world) =>
        world.GetAllRooms().Any(r => r.AssignedScpId == Scp207Id && r.ContainmentStatus == ContainmentStatus.Secure && !r.IsUnderConstruction);

    public static bool TrySignResearch(GameWorld world)
    {
        if (!Is207Contained(world))
            return false;

        world.Scp207.ResearchSigned = true;
        return true;
    }

    public static bool TrySignEthics(GameWorld world)
    {
        if (!Is207Contained(world))
            return false;

        world.Scp207.EthicsSigned = true;
        return true;
    }

    public static bool TryOpenTestBottle(GameWorld world, StaffMember subject)
    {
        if (!Is207Contained(world))
            return false;

        if (world.Scp207.RemainingBottles <= 0)
            return false;

        if (world.Scp207.ActiveTestBottleOpen)
            return false;

        // Both signatures must be present. They are not cleared when a bottle opens, only in
        // OnObjectRecovery.
        if (!world.Scp207.ResearchSigned || !world.Scp207.EthicsSigned)
            return false;

        // The open flag stays set until OnObjectRecovery, so only one test can run per recovery
        // cycle.
        world.Scp207.ActiveTestBottleOpen = true;
        world.Scp207.RemainingBottles--;

        ApplyMisdrink(world, subject, "受控测试摄取 SCP-207-1");
        world.AddEvent("207 测试", $"{subject.Name} 在双签批准下开始 SCP-207-1 测试。", GameEventSeverity.Info, GameEventCategory.Unknown);
        return true;
    }

    public static void TriggerUnauthorizedOpen(GameWorld world, PlacedStructure room)
    {
        // Stock is clamped at 0. This path does not check containment or signatures.
        world.Scp207.RemainingBottles = Math.Max(0, world.Scp207.RemainingBottles - 1);
        ScpBreachRouter.TriggerBreach(world, room, Scp207Id, "SCP-207 可乐箱未授权开启，库存异常。");

        CassieAlertHelper.Broadcast(
            world,
            "BIO-207-01",
            CassiePriority.Critical,
            "SCP-207 cola inventory breach. Lock down bio-containment.",
            "bio:207:01",
            cooldownMinutes: 360);
    }

    public static void ApplyMisdrink(GameWorld world, StaffMember person, string reason)
    {
        // The count rises for controlled tests too. A person can hold several entries, and each
        // one ticks separately.
        world.Scp207.MisuseIncidents++;

        world.Scp207.Intoxications.Add(new Scp207IntoxicationEntry
        {
            PersonId = person.Id,
            IntoxicatedSinceMinute = world.GameMinute,
            HeartStress = 15f,
        });

        person.MentalState = Math.Max(0f, person.MentalState - 5f);
        world.AddEvent("207 误饮", $"{person.Name} {reason}，出现速度异常与心脏负荷上升。", GameEventSeverity.Warning, GameEventCategory.Unknown);
    }

    private static void TickIntoxications(GameWorld world)
    {
        foreach (var entry in world.Scp207.Intoxications.ToList())
        {
            var person = world.Personnel.FirstOrDefault(p => p.Id == entry.PersonId);
            if (person is null)
            {
                // Entries for people no longer on the roster are dropped. Removing is allowed
                // because the loop walks a ToList copy.
                world.Scp207.Intoxications.Remove(entry);
                continue;
            }

            // Adds 0.08 per Update call, regardless of deltaMinutes. Starting from 15, it takes
            // 376 calls to pass 45 and 813 to pass 80.
            entry.HeartStress += 0.08f;
            // Every 360th minute the person loses 0.15 times the current stress: a stress of 40
            // costs 6 health.
            if (world.GameMinute % 360 == 0)
                person.Health = Math.Max(0f, person.Health - entry.HeartStress * 0.15f);

            // Neither branch lowers an injury or state again once it has been raised.
            if (entry.HeartStress > 80f)
            {
                person.Injury = InjuryLevel.Critical;
                person.State = PersonnelState.Medical;
            }
            else if (entry.HeartStress > 45f)
            {
                person.Injury = InjuryLevel.Serious;
            }

            // An entry expires once more than 4320 minutes have passed since it began.
            if (world.GameMinute - entry.IntoxicatedSinceMinute > HeartStressDurationMinutes)
                world.Scp207.Intoxications.Remove(entry);
        }
    }

    public static string GetStatusLabel(GameWorld world) =>
        $"库存 {world.Scp207.RemainingBottles}/24 瓶" +
        (world.Scp207.ActiveTestBottleOpen ? " · 测试瓶开启" : "") +
        (world.Scp207.Intoxications.Count > 0 ? $" · {world.Scp207.Intoxications.Count} 人中毒" : "");

    public static void OnObjectRecovery(GameWorld world)
    {
        // Stock and intoxication entries are left untouched.
        world.Scp207.ActiveTestBottleOpen = false;
        world.Scp207.ResearchSigned = false;
        world.Scp207.EthicsSigned = false;
    }
}
