/*
 * Runs SCP-1162's object extrusions, which must be vaulted within 48 game hours or they count as
 * incidents. On each update, every secure room holding SCP-1162 may add an entry to a site-wide
 * pending list and then settles entries past their deadline. All such rooms share the single
 * world.Scp1162 state. TryVaultAll clears the list once the vault measure is unlocked, and
 * OnObjectRecovery resets the state and fits the vault measure to the room.
 */
using System;
using System.Linq;
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;

namespace FendeZa.Core.Simulation;

public static class Scp1162MirrorSystem
{
    private const string Scp1162Id = "scp-1162";
    private const string VaultMeasureId = "measure.scp-1162.object-vault";
    private const long VaultWindowMinutes = 2880; // 48h
    private const long MinutesPerDay = 1440;

    /// <summary>
    /// An entry is picked uniformly at random. The last three of the six entries are flagged
    /// dangerous and carry the harsher overdue penalty.
    /// </summary>
    private static readonly (string Label, bool Dangerous)[] ExtrusionTable =
    {
        ("生锈钥匙", false),
        ("玻璃弹珠", false),
        ("未知金属片", false),
        ("带血布条", true),
        ("微型装置", true),
        ("未识别有机体", true)
    };

    public static void Update(GameWorld world, int deltaMinutes, Random rng)
    {
        foreach (var room in world.GetAllRooms())
        {
            if (room.AssignedScpId != Scp1162Id ||
                room.ContainmentStatus != ContainmentStatus.Secure)
                continue;

            TryDailyExtrusion(world, room, rng);
            CheckOverdueExtrusions(world, room, rng);
        }
    }

    public static bool Is1162Contained(GameWorld world) =>
        world.GetAllRooms().Any(r =>
            r.AssignedScpId == Scp1162Id &&
            r.ContainmentStatus == ContainmentStatus.Secure &&
            !r.IsUnderConstruction);

    public static bool TryVaultAll(GameWorld world)
    {
        if (!Is1162Contained(world))
            return false;
        // Vaulting depends on the measure being unlocked for the site, not on it being active in
        // the room.
        if (!IsVaultActive(world))
            return false;

        var pending = world.Scp1162.PendingExtrusions.Where(e => !e.Vaulted).ToList();
        if (pending.Count == 0)
            return false;

        foreach (var e in pending)
            e.Vaulted = true;

        world.AddEvent("1162 vault", $"已将 {pending.Count} 件伸出物收入 object vault。",
            GameEventSeverity.Info, GameEventCategory.Unknown);
        return true;
    }

    public static string GetStatusLabel(GameWorld world)
    {
        int unvaulted = world.Scp1162.PendingExtrusions.Count(e => !e.Vaulted);
        if (unvaulted <= 0)
            return "取物口空闲";
        return $"待收容物件：{unvaulted}";
    }

    private static void TryDailyExtrusion(GameWorld world, PlacedStructure room, Random rng)
    {
        int today = (int)(world.GameMinute / MinutesPerDay);
        // A negative LastExtrusionDay means there has been no extrusion yet. Otherwise the
        // required gap is re-rolled between 3 and 5 days on every call.
        if (world.Scp1162.LastExtrusionDay >= 0 && today - world.Scp1162.LastExtrusionDay < rng.Next(3, 6))
            return;

        // Once the gap is met, this 35% roll repeats on each update until it succeeds.
        if (rng.NextDouble() > 0.35)
            return;

        world.Scp1162.LastExtrusionDay = today;
        var pick = ExtrusionTable[rng.Next(ExtrusionTable.Length)];
        world.Scp1162.PendingExtrusions.Add(new Scp1162ExtrusionEntry
        {
            Label = pick.Label,
            IsDangerous = pick.Dangerous,
            ExtrudedMinute = world.GameMinute,
            VaultDeadlineMinute = world.GameMinute + VaultWindowMinutes
        });

        world.AddEvent("1162 伸出", $"SCP-1162 取物口伸出「{pick.Label}」，须在 48 小时内收入 vault。",
            GameEventSeverity.Warning, GameEventCategory.Unknown);
    }

    private static void CheckOverdueExtrusions(GameWorld world, PlacedStructure room, Random rng)
    {
        foreach (var e in world.Scp1162.PendingExtrusions.Where(e => !e.Vaulted).ToList())
        {
            if (world.GameMinute < e.VaultDeadlineMinute)
                continue;

            // Overdue entries are marked vaulted below, so each one is counted as an incident only
            // once.
            world.Scp1162.UnvaultedIncidentCount++;

            if (e.IsDangerous)
            {
                AuditSystem.AdjustRating(world, -5, "SCP-1162 危险伸出物未收容");
                // A dangerous overdue entry also costs 5 rating and drains 8 mental state from
                // each non-evacuated person, floored at zero.
                foreach (var p in world.Personnel.Where(p => !p.Evacuated))
                    p.MentalState = Math.Max(0f, p.MentalState - 8f);
            }

            e.Vaulted = true;
            world.AddEvent("1162 超时", $"SCP-1162 伸出物「{e.Label}」超时未 vault。",
                GameEventSeverity.Critical, GameEventCategory.Unknown);
        }

        // This needs at least two incidents, no entry still waiting for the vault, and at least
        // two entries on record. Settled entries stay in the list and the counter clears only
        // through Reset, so the condition keeps holding on later updates until OnObjectRecovery.
        if (world.Scp1162.UnvaultedIncidentCount >= 2 &&
            !world.Scp1162.PendingExtrusions.Any(e => !e.Vaulted) &&
            world.Scp1162.PendingExtrusions.Count >= 2)
        {
            ScpBreachRouter.TriggerBreach(world, room, Scp1162Id, "SCP-1162 多次未 vault 伸出物，装置失控。");
            CassieAlertHelper.Broadcast(world, "OBJ-1162-01", CassiePriority.Critical,
                "SCP-1162 mirror extrusion breach. Vault all objects immediately.",
                "obj:1162:01", cooldownMinutes: 360, holdSeconds: 5f);
        }
    }

    private static bool IsVaultActive(GameWorld world) =>
        world.UnlockedContainmentMeasures.Contains(VaultMeasureId);

    public static void OnObjectRecovery(GameWorld world, PlacedStructure room)
    {
        // The measure is added only if it is not already listed, so repeated recoveries add no
        // duplicate.
        world.Scp1162.Reset();
        if (!room.ActiveMeasureIds.Contains(VaultMeasureId))
            room.ActiveMeasureIds.Add(VaultMeasureId);
    }
}
