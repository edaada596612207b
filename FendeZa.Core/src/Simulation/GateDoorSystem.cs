/*
 * Runs a door state machine for every gate room, kept in static tables keyed by gate instance id,
 * plus an index from door cells to their gate. SyncFromWorld rebuilds the door slots and the cell
 * index from the site's gate rooms but keeps existing runtimes. Update then advances each door
 * from Opening to Open, and to Closing once the auto-close delay runs out with no pending
 * passengers, then to Closed. RequestOpen and ReleasePassenger hold a door open for movers, and
 * the query methods read the resulting phase together with power, lockdown and the gate D seal.
 * Reset is the only call that clears the runtimes.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Personnel;
namespace FendeZa.Core.Simulation;
/// <summary>
/// PendingPassengers holds the ids that requested passage and haven't been released; while any
/// remain, an Open door keeps resetting its auto-close timer.
/// </summary>
public sealed class GateDoorRuntime
{
    public HashSet<string> PendingPassengers { get; } = [];
    public GateDoorPhase Phase { get; set; }
    public float OpenProgress { get; set; } // 0 closed - 1 open
    /// <summary>
    /// Counts down in seconds only while the phase is Open and no passengers are pending.
    /// </summary>
    public float AutoCloseTimer { get; set; }
}
public sealed class GateDoorSlot
{
    public required Guid GateInstanceId { get; init; }
    public required SiteFloor Floor { get; init; }
    public required int DoorX { get; init; }
    public required int DoorY { get; init; }
    public required GateDoorEdge Edge { get; init; }
}
public static class GateDoorSystem
{
    private const float AutoCloseDelaySeconds = 2.5f;
    /// <summary>
    /// Runtimes outlive SyncFromWorld so door phases persist across rebuilds; a runtime whose gate
    /// is gone is skipped by Update because FindStructure no longer returns a gate room.
    /// </summary>
    private static readonly Dictionary<Guid, GateDoorRuntime> Runtimes = [];
    private static readonly List<GateDoorSlot> DoorSlots = [];
    /// <summary>
    /// When two gates list the same cell, the gate written last in SyncFromWorld owns it.
    /// </summary>
    private static readonly Dictionary<(SiteFloor floor, int x, int y), Guid> DoorCellIndex = [];
    public static void Reset()
    {
        Runtimes.Clear();
        DoorSlots.Clear();
        DoorCellIndex.Clear();
    }
    public static void SyncFromWorld(GameWorld world)
    {
        DoorSlots.Clear();
        DoorCellIndex.Clear();
        foreach (var (room, floor) in world.Site.AllRooms())
        {
            if (!IsGateRoom(room))
                continue;
            if (!Runtimes.ContainsKey(room.InstanceId))
                Runtimes[room.InstanceId] = new GateDoorRuntime();
            var cells = MapDoorHelper.GetDoorCells(world.Site.GetMap(floor), room);
            foreach (var c in cells)
            {
                var edge = ResolveEdge(room, c);
                DoorSlots.Add(new GateDoorSlot
                {
                    GateInstanceId = room.InstanceId,
                    Floor = floor,
                    DoorX = c.X,
                    DoorY = c.Y,
                    Edge = edge
                });
                DoorCellIndex[(floor, c.X, c.Y)] = room.InstanceId;
            }
        }
        // Applied right away so a newly created gate D runtime picks up an active seal before the
        // next Update.
        ApplySealedState(world);
    }
    public static void Update(GameWorld world, float deltaSeconds)
    {
        // The seal is applied before advancing, so a gate sealed this tick skips its normal
        // movement.
        ApplySealedState(world);
        foreach (var (gateId, rt) in Runtimes)
        {
            var room = world.FindStructure(gateId);
            if (room is null || !IsGateRoom(room))
                continue;
            // These values act as durations in seconds, since progress grows by deltaSeconds /
            // value. Example: gate C opens in 0.8 s, so a 0.1 s tick adds 0.125.
            var open = GetOpenSpeed(room.DefinitionId);
            var close = GetCloseSpeed(room.DefinitionId);
            switch (rt.Phase)
            {
                case GateDoorPhase.Opening:
                    rt.OpenProgress = Math.Min(1f, rt.OpenProgress + deltaSeconds / open);
                    if (rt.OpenProgress >= 1f)
                    {
                        rt.Phase = GateDoorPhase.Open;
                        // The auto-close timer is armed only when the door first reaches full
                        // open.
                        rt.AutoCloseTimer = AutoCloseDelaySeconds;
                    }
                    break;
                case GateDoorPhase.Open:
                    // Any pending passenger resets the timer each tick, so the door can't close
                    // while someone is still passing.
                    if (rt.PendingPassengers.Count == 0)
                    {
                        rt.AutoCloseTimer -= deltaSeconds;
                        if (rt.AutoCloseTimer <= 0f)
                            rt.Phase = GateDoorPhase.Closing;
                    }
                    else
                        rt.AutoCloseTimer = AutoCloseDelaySeconds;
                    break;
                case GateDoorPhase.Closing:
                    // Closed has no case of its own, so a closed door stays idle until RequestOpen
                    // or ManualOpen moves it to Opening.
                    rt.OpenProgress = Math.Max(0f, rt.OpenProgress - deltaSeconds / close);
                    if (rt.OpenProgress <= 0f)
                    {
                        rt.OpenProgress = 0f;
                        rt.Phase = GateDoorPhase.Closed;
                    }
                    break;
                case GateDoorPhase.Sealed:
                    rt.OpenProgress = 0f;
                    break;
            }
        }
    }
    /// <summary>
    /// Requires a runtime created by SyncFromWorld or RestoreState, an existing gate and
    /// CanRequestOpen. The passenger is added even when the door is already opening or open, and
    /// since PendingPassengers is a set, repeated ids don't stack. The call returns true in those
    /// cases too, but only Closed or Closing is switched to Opening.
    /// </summary>
    public static bool RequestOpen(GameWorld world, Guid gateId, string passengerId, bool isLooseScp = false)
    {
        if (!Runtimes.TryGetValue(gateId, out var rt))
            return false;
        var gate = world.FindStructure(gateId);
        if (gate is null)
            return false;
        if (!CanRequestOpen(world, gate, isLooseScp, passengerId))
            return false;
        rt.PendingPassengers.Add(passengerId);
        if (rt.Phase is GateDoorPhase.Closed or GateDoorPhase.Closing)
            rt.Phase = GateDoorPhase.Opening;
        return true;
    }
    public static void ReleasePassenger(Guid gateId, string passengerId)
    {
        if (!Runtimes.TryGetValue(gateId, out var rt))
            return;
        rt.PendingPassengers.Remove(passengerId);
    }
    public static bool IsPassable(GameWorld world, Guid gateId)
    {
        if (!Runtimes.TryGetValue(gateId, out var rt))
            return false;
        var gate = world.FindStructure(gateId);
        if (gate is null || !gate.Powered)
            return false;
        if (rt.Phase == GateDoorPhase.Sealed)
            return false;
        // Only the Open phase counts, and only at 0.95 progress or more; Opening is never passable
        // however far along it is.
        return rt.Phase == GateDoorPhase.Open && rt.OpenProgress >= 0.95f;
    }
    /// <summary>
    /// Checks run in order: power, runtime, seal, then a loose SCP at gate A, then lockdown. During
    /// lockdown only gate C or an emergency passenger may open.
    /// </summary>
    public static bool CanRequestOpen(GameWorld world, PlacedStructure gate, bool isLooseScp, string? passengerId = null)
    {
        if (!gate.Powered)
            return false;
        if (!Runtimes.TryGetValue(gate.InstanceId, out var rt))
            return false;
        if (rt.Phase == GateDoorPhase.Sealed)
            return false;
        // A loose SCP can never request gate A, even outside lockdown.
        if (isLooseScp && gate.DefinitionId == "room.gate.a")
            return false;
        if (world.Cassie.IsLockdownActive)
        {
            if (gate.DefinitionId == "room.gate.c")
                return true;
            // ManualOpen's passenger id "manual:{gateId}" fails Guid.TryParse here, so during
            // lockdown a manual open succeeds only on gate C.
            if (IsEmergencyPassenger(world, passengerId))
                return true;
            return false;
        }
        return true;
    }
    /// <summary>
    /// Cells outside the index never block, and a missing or unpowered gate blocks. During lockdown
    /// a gate other than C blocks unless allowEmergency is set, and then it blocks only if it has
    /// no runtime or is sealed. Otherwise Sealed is the only phase that blocks, and IsPassable
    /// answers whether the leaf itself is open.
    /// </summary>
    public static bool IsDoorCellBlocked(GameWorld world, SiteFloor floor, int x, int y, bool allowEmergency = false)
    {
        if (!DoorCellIndex.TryGetValue((floor, x, y), out var gateId))
            return false;
        var gate = world.FindStructure(gateId);
        if (gate is null || !gate.Powered)
            return true;
        if (world.Cassie.IsLockdownActive && gate.DefinitionId != "room.gate.c")
        {
            if (allowEmergency)
                return !Runtimes.TryGetValue(gateId, out var emrt) || emrt.Phase == GateDoorPhase.Sealed;
            return true;
        }
        if (!Runtimes.TryGetValue(gateId, out var rt))
            return false;
        return rt.Phase == GateDoorPhase.Sealed;
    }
    public static Guid? TryGetGateAtDoorCell(SiteFloor floor, int x, int y)
    {
        return DoorCellIndex.TryGetValue((floor, x, y), out var id) ? id : null;
    }
    public static GateDoorRuntime? GetRuntime(Guid gateId) =>
        Runtimes.TryGetValue(gateId, out var rt) ? rt : null;
    public static IReadOnlyList<GateDoorSlot> GetDoorSlots(SiteFloor floor) =>
        DoorSlots.Where(s => s.Floor == floor).ToList();
    /// <summary>SCP 突门：直接打开该闸门。</summary>
    public static void ForceBreakOpen(Guid gateId)
    {
        // A runtime is created even for an id that SyncFromWorld never saw.
        if (!Runtimes.TryGetValue(gateId, out var rt))
        {
            Runtimes[gateId] = new GateDoorRuntime();
            rt = Runtimes[gateId];
        }
        // Power, lockdown and the seal are ignored here, but a sealed and powered gate D is
        // re-sealed by the next ApplySealedState. The armed timer lets the door close by itself
        // after the delay.
        rt.Phase = GateDoorPhase.Open;
        rt.OpenProgress = 1f;
        rt.PendingPassengers.Clear();
        rt.AutoCloseTimer = AutoCloseDelaySeconds;
    }
    /// <summary>门格被协议密封（不受 Lockdown 影响）。</summary>
    public static bool IsDoorSealedOnly(GameWorld world, SiteFloor floor, int x, int y)
    {
        if (!DoorCellIndex.TryGetValue((floor, x, y), out var gateId))
            return false;
        // Reads only the Sealed phase, with no power or lockdown check.
        return Runtimes.TryGetValue(gateId, out var rt) && rt.Phase == GateDoorPhase.Sealed;
    }
    /// <summary>控制界面手动开门。</summary>
    public static bool ManualOpen(GameWorld world, Guid gateId)
    {
        var gate = world.FindStructure(gateId);
        if (gate is null || !CanRequestOpen(world, gate, false))
            return false;
        // The manual passenger stays pending until it is released under the same id or ManualClose
        // clears it, so the door holds open.
        return RequestOpen(world, gateId, $"manual:{gateId}", false);
    }
    /// <summary>控制界面手动关门。</summary>
    public static bool ManualClose(Guid gateId)
    {
        if (!Runtimes.TryGetValue(gateId, out var rt) || rt.Phase == GateDoorPhase.Sealed)
            return false;
        // Any phase other than Sealed is moved to Closing, even Closed; from Closed the next
        // Update finds progress at 0 and returns the door to Closed.
        rt.PendingPassengers.Clear();
        rt.Phase = GateDoorPhase.Closing;
        return true;
    }
    public static string GetPhaseLabel(GateDoorPhase phase) => phase switch
    {
        GateDoorPhase.Closed => "关闭",
        GateDoorPhase.Opening => "开启中",
        GateDoorPhase.Open => "开启",
        GateDoorPhase.Closing => "关闭中",
        GateDoorPhase.Sealed => "协议密封",
        _ => "—"
    };
    /// <summary>读档恢复闸门门扇状态。</summary>
    public static void RestoreState(Guid gateId, GateDoorPhase phase, float openProgress)
    {
        if (!Runtimes.ContainsKey(gateId))
            Runtimes[gateId] = new GateDoorRuntime();
        var rt = Runtimes[gateId];
        rt.Phase = phase;
        // Passengers aren't part of the restored state, so they are cleared and the timer starts
        // from the full delay. A restored Sealed phase on gate D is turned back to Closed by
        // ApplySealedState if the seal no longer applies.
        rt.OpenProgress = Math.Clamp(openProgress, 0f, 1f);
        rt.PendingPassengers.Clear();
        rt.AutoCloseTimer = AutoCloseDelaySeconds;
    }
    public static IReadOnlyDictionary<Guid, GateDoorRuntime> AllRuntimes => Runtimes;
    private static bool IsEmergencyPassenger(GameWorld world, string? passengerId)
    {
        // Only ids that parse as a Guid can match personnel; such a person qualifies when their
        // CASSIE directive is InterceptScp or EvacuateToSurface.
        if (string.IsNullOrEmpty(passengerId) || !Guid.TryParse(passengerId, out var id))
            return false;
        var directive = world.Personnel.FirstOrDefault(p => p.Id == id)?.CassieDirective;
        return directive is CassieDirective.InterceptScp or CassieDirective.EvacuateToSurface;
    }
    private static void ApplySealedState(GameWorld world)
    {
        // Affects only "room.gate.d" rooms that already have a runtime.
        foreach (var (room, _) in world.Site.AllRooms())
        {
            if (room.DefinitionId != "room.gate.d")
                continue;
            if (!Runtimes.TryGetValue(room.InstanceId, out var rt))
                continue;
            // Sealing needs both the GateSystem seal and power, so losing power unseals the gate.
            if (GateSystem.IsGateDSealed(world) && room.Powered)
            {
                rt.Phase = GateDoorPhase.Sealed;
                rt.OpenProgress = 0f;
                rt.PendingPassengers.Clear();
            }
            else if (rt.Phase == GateDoorPhase.Sealed)
            {
                // An unsealed door always restarts from Closed at zero progress, not from the
                // phase it had before the seal.
                rt.Phase = GateDoorPhase.Closed;
                rt.OpenProgress = 0f;
            }
        }
    }
    private static bool IsGateRoom(PlacedStructure room) =>
        room.DefinitionId.StartsWith("room.gate.", StringComparison.Ordinal);
    private static GateDoorEdge ResolveEdge(PlacedStructure room, (int x, int y) door)
    {
        // A door cell lies one cell outside the room footprint, with y growing southward. Example:
        // GridY 10 and Height 4 put a door at y 14 on the South edge and one at y 9 on the North
        // edge. Any cell matching none of the checks is treated as West.
        if (door.y == room.GridY + room.Height) return GateDoorEdge.South;
        if (door.y == room.GridY - 1) return GateDoorEdge.North;
        if (door.x == room.GridX + room.Width) return GateDoorEdge.East;
        return GateDoorEdge.West;
    }
    /// <summary>
    /// Gate D takes the longest to open, at 1.6 s; gate C takes the longest to close (see below),
    /// at 0.7 s against 0.9 s by default.
    /// </summary>
    private static float GetOpenSpeed(string definitionId) => definitionId switch
    {
        "room.gate.a" => 1.4f,
        "room.gate.b" => 1.2f,
        "room.gate.c" => 0.8f,
        "room.gate.d" => 1.6f,
        _ => 1.2f
    };
    private static float GetCloseSpeed(string definitionId) => definitionId switch
    {
        "room.gate.a" => 1.0f,
        "room.gate.b" => 0.9f,
        "room.gate.c" => 0.7f,
        "room.gate.d" => 1.2f,
        _ => 0.9f
    };
}
