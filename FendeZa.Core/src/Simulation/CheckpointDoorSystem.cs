/*
 * Runs a door state machine for each checkpoint structure and answers collision and routing
 * queries against it. SyncFromWorld rebuilds the cell-to-checkpoint index from the site's rooms
 * and adds a runtime for each new checkpoint without touching existing ones. Update then moves
 * each runtime through Opening, Open, Closing and Closed by elapsed seconds. RequestOpen,
 * ManualOpen, ManualClose, ForceBreakOpen and RestoreState set runtimes into a phase, and
 * ReleasePassenger lets an open door start its auto-close countdown. Both dictionaries are static,
 * so door state carries over between worlds until Reset clears it.
 */
using FendeZa.Core.Build;

namespace FendeZa.Core.Simulation;

public static class CheckpointDoorSystem
{
    /// <summary>
    /// Seconds an open door stays open after its last pending passenger is gone; while any
    /// passenger is pending the timer is refilled to this value on every tick.
    /// </summary>
    private const float AutoCloseDelaySeconds = 2.5f;
    /// <summary>
    /// OpenProgress rises by deltaSeconds divided by this, so a full open from 0 takes 0.9 seconds;
    /// for example, a 0.3 s tick adds about 0.333.
    /// </summary>
    private const float OpenSpeedSeconds = 0.9f;
    private const float CloseSpeedSeconds = 0.75f;

    /// <summary>
    /// Runtime per checkpoint instance id. Only Reset removes entries, so runtimes of checkpoints
    /// that no longer exist stay here, and Update skips them when FindStructure returns null.
    /// </summary>
    private static readonly Dictionary<Guid, GateDoorRuntime> Runtimes = new();
    /// <summary>
    /// Maps every grid cell covered by a checkpoint to its id. It is rebuilt from scratch on each
    /// SyncFromWorld, so cells of a removed checkpoint drop out at the next sync.
    /// </summary>
    private static readonly Dictionary<(SiteFloor Floor, int X, int Y), Guid> CellIndex = new();

    public static void Reset()
    {
        Runtimes.Clear();
        CellIndex.Clear();
    }

    public static void SyncFromWorld(GameWorld world)
    {
        // Only the cell index is cleared; runtimes survive, so a door keeps its phase and progress
        // across syncs.
        CellIndex.Clear();
        foreach (var (instance, floor) in world.Site.AllRooms())
        {
            if (!CheckpointPlacementHelper.IsCheckpoint(instance))
                continue;
            if (!Runtimes.ContainsKey(instance.InstanceId))
                Runtimes[instance.InstanceId] = new GateDoorRuntime();
            // Indexes every cell of the footprint. For example, a 2x1 checkpoint at (5,3) claims
            // (5,3) and (6,3). Where footprints overlap on a floor, the room visited later wins
            // the cell.
            for (var dy = 0; dy < instance.Height; dy++)
            for (var dx = 0; dx < instance.Width; dx++)
                CellIndex[(floor, instance.GridX + dx, instance.GridY + dy)] = instance.InstanceId;
        }
    }

    public static void Update(GameWorld world, float deltaSeconds)
    {
        foreach (var (id, rt) in Runtimes)
        {
            var instance = world.FindStructure(id);
            // Stale ids, and structures that are no longer checkpoints, keep their runtime but are
            // not advanced.
            if (instance == null || !CheckpointPlacementHelper.IsCheckpoint(instance))
                continue;

            switch (rt.Phase)
            {
                case GateDoorPhase.Opening:
                    rt.OpenProgress = Math.Min(1f, rt.OpenProgress + deltaSeconds / OpenSpeedSeconds);
                    if (rt.OpenProgress >= 1f)
                    {
                        rt.Phase = GateDoorPhase.Open;
                        // Reaching full open arms the auto-close timer.
                        rt.AutoCloseTimer = AutoCloseDelaySeconds;
                    }
                    break;
                case GateDoorPhase.Open:
                    // The countdown runs only while no passenger is pending. Any pending passenger
                    // resets it to the full 2.5 s each tick, which holds the door open.
                    if (rt.PendingPassengers.Count == 0)
                    {
                        rt.AutoCloseTimer -= deltaSeconds;
                        if (rt.AutoCloseTimer <= 0f)
                            rt.Phase = GateDoorPhase.Closing;
                    }
                    else
                    {
                        rt.AutoCloseTimer = AutoCloseDelaySeconds;
                    }
                    break;
                case GateDoorPhase.Closing:
                    // Closing from full takes 0.75 s. A RequestOpen during Closing switches back
                    // to Opening from the current progress, not from zero.
                    rt.OpenProgress = Math.Max(0f, rt.OpenProgress - deltaSeconds / CloseSpeedSeconds);
                    if (rt.OpenProgress <= 0f)
                    {
                        rt.OpenProgress = 0f;
                        rt.Phase = GateDoorPhase.Closed;
                    }
                    break;
            }
        }
    }

    /// <summary>强制破门。</summary>
    public static void ForceBreakOpen(Guid checkpointId)
    {
        // Unlike RequestOpen, this creates a runtime for an unknown id and does not check power.
        if (!Runtimes.TryGetValue(checkpointId, out var rt))
        {
            Runtimes[checkpointId] = new GateDoorRuntime();
            rt = Runtimes[checkpointId];
        }
        rt.Phase = GateDoorPhase.Open;
        rt.OpenProgress = 1f;
        // Pending passengers are dropped, so the door starts closing 2.5 s later unless someone
        // requests it again.
        rt.PendingPassengers.Clear();
        rt.AutoCloseTimer = AutoCloseDelaySeconds;
    }

    public static bool RequestOpen(GameWorld world, Guid checkpointId, string passengerId, bool isLooseScp = false)
    {
        // Refuses ids that SyncFromWorld has not registered, as well as missing or unpowered
        // structures. The passenger is recorded before the phase change so that the Open-phase
        // timer sees them.
        if (!Runtimes.TryGetValue(checkpointId, out var rt))
            return false;
        var instance = world.FindStructure(checkpointId);
        if (instance == null || !instance.Powered)
            return false;
        rt.PendingPassengers.Add(passengerId);
        // An Open or Opening door keeps its phase; only the passenger is added.
        if (rt.Phase is GateDoorPhase.Closed or GateDoorPhase.Closing)
            rt.Phase = GateDoorPhase.Opening;
        return true;
    }

    public static void ReleasePassenger(Guid checkpointId, string passengerId)
    {
        if (!Runtimes.TryGetValue(checkpointId, out var rt))
            return;
        rt.PendingPassengers.Remove(passengerId);
    }

    public static bool IsPassable(GameWorld world, Guid checkpointId)
    {
        if (!Runtimes.TryGetValue(checkpointId, out var rt))
            return false;
        var instance = world.FindStructure(checkpointId);
        if (instance == null || !instance.Powered)
            return false;
        // Requires both the Open phase and at least 95% progress. Update enters Open only at
        // progress 1, but RestoreState can set Open with any progress.
        return rt.Phase == GateDoorPhase.Open && rt.OpenProgress >= 0.95f;
    }

    public static bool IsCellBlocked(GameWorld world, SiteFloor floor, int x, int y)
    {
        // Cells without a checkpoint never block. On a checkpoint cell, a missing or unpowered
        // structure or a missing runtime counts as blocked, which is the opposite of the routing
        // query below.
        if (!CellIndex.TryGetValue((floor, x, y), out var checkpointId))
            return false;
        var instance = world.FindStructure(checkpointId);
        if (instance == null || !instance.Powered)
            return true;
        if (!Runtimes.TryGetValue(checkpointId, out var rt))
            return true;
        if (rt.Phase != GateDoorPhase.Open)
            return true;
        return rt.OpenProgress < 0.95f;
    }

    /// <summary>
    /// 路径搜索专用：关门阴影/关门中的检查点视为可通行（物理碰撞仍用 <see cref="IsCellBlocked"/>）。
    /// </summary>
    public static bool IsCellBlockedForRouting(GameWorld world, SiteFloor floor, int x, int y)
    {
        // Only a missing or unpowered structure blocks here; the door phase and runtime are
        // ignored.
        if (!CellIndex.TryGetValue((floor, x, y), out var checkpointId))
            return false;
        var instance = world.FindStructure(checkpointId);
        return instance == null || !instance.Powered;
    }

    public static Guid? TryGetCheckpointAtCell(SiteFloor floor, int x, int y)
    {
        return CellIndex.TryGetValue((floor, x, y), out var checkpointId) ? checkpointId : null;
    }

    public static GateDoorRuntime? GetRuntime(Guid checkpointId)
    {
        return Runtimes.TryGetValue(checkpointId, out var rt) ? rt : null;
    }

    public static IReadOnlyDictionary<Guid, GateDoorRuntime> AllRuntimes => Runtimes;

    public static bool ManualOpen(GameWorld world, Guid checkpointId)
    {
        var instance = world.FindStructure(checkpointId);
        if (instance == null || !instance.Powered)
            return false;
        // The manual passenger id stays pending until it is released or cleared by ManualClose,
        // ForceBreakOpen or RestoreState, so a manually opened door does not start its auto-close
        // countdown.
        return RequestOpen(world, checkpointId, "manual:" + checkpointId.ToString());
    }

    public static bool ManualClose(Guid checkpointId)
    {
        if (!Runtimes.TryGetValue(checkpointId, out var rt))
            return false;
        rt.PendingPassengers.Clear();
        // Sets Closing from any phase, including Closed, and does not check power; from Closed,
        // Update clamps progress at 0 and returns to Closed on the next tick.
        rt.Phase = GateDoorPhase.Closing;
        return true;
    }

    public static void RestoreState(Guid checkpointId, GateDoorPhase phase, float openProgress)
    {
        if (!Runtimes.ContainsKey(checkpointId))
            Runtimes[checkpointId] = new GateDoorRuntime();
        var rt = Runtimes[checkpointId];
        rt.Phase = phase;
        // Progress is clamped to 0..1 and the phase is taken as given. Pending passengers are not
        // restored, so a restored Open door begins a fresh 2.5 s auto-close.
        rt.OpenProgress = Math.Clamp(openProgress, 0f, 1f);
        rt.PendingPassengers.Clear();
        rt.AutoCloseTimer = AutoCloseDelaySeconds;
    }
}
