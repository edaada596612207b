/*
 * Moves staff and SCP map entities around the site floors: it picks where each one should go,
 * builds and caches a route for each, advances positions every tick and rebuilds routes that stop
 * making progress. AssignStaffTargets decides staff destinations and then calls UpdateScpTargets,
 * while UpdateMovement steps everyone along the cached routes. Both share static dictionaries of
 * routes, random streams and stuck timers that live for the whole process, keyed by staff Id, SCP
 * InstanceId or, for random streams, SCP definition id. SyncScpEntities rebuilds the SCP list from
 * containment rooms, the Spawn methods create loose entities, and the Order methods apply commands
 * through SetStaffTarget or SetScpTarget. RestoreRoutesAfterLoad and
 * InvalidateRoutesAfterTopologyChange rebuild the cached routes against the current map.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Containment;
using FendeZa.Core.Personnel;
using FendeZa.Core.Mtf;
using FendeZa.Core.World;

namespace FendeZa.Core.Simulation;

/// <summary>
/// All state is static, so every GameWorld in the process shares it; RestoreRoutesAfterLoad clears
/// routes and stuck timers, but nothing in this class ever clears the two random-stream caches.
/// </summary>
public static class EntityPositionSystem
{
    /// <summary>
    /// One Random per staff member, created lazily by StaffRng with a seed derived from the Guid,
    /// so all of a person's draws (spawn, targets, pauses, speed jitter) come from one continuing,
    /// reproducible stream.
    /// </summary>
    private static readonly Dictionary<Guid, Random> StaffRngs = [];
    /// <summary>
    /// Keyed by SCP definition id rather than instance, so every entity of one definition, such as
    /// all members of a pack, draws from one shared stream.
    /// </summary>
    private static readonly Dictionary<string, Random> ScpRngs = [];
    /// <summary>
    /// Cached route per staff Id; a missing entry is rebuilt on demand by GetStaffRoute, while
    /// arrival checks fall back to a direct route without caching one.
    /// </summary>
    private static readonly Dictionary<Guid, EntityRoute> StaffRoutes = [];
    /// <summary>
    /// Cached route per SCP InstanceId, with the same lazy rebuild through GetScpRoute.
    /// </summary>
    private static readonly Dictionary<Guid, EntityRoute> ScpRoutes = [];
    /// <summary>
    /// Seconds each staff member has gone without measurable progress; reset on arrival, while
    /// legitimately waiting, on any real movement and on every route refresh.
    /// </summary>
    private static readonly Dictionary<Guid, float> StaffStuckSeconds = [];
    /// <summary>
    /// Same stuck timer for SCP entities, maintained by TrackScpStuck and reset by RefreshScpRoute.
    /// </summary>
    private static readonly Dictionary<Guid, float> ScpStuckSeconds = [];

    /// <summary>
    /// Motionless time after which a route is rebuilt; IsStaffRouteStalled reports a stall earlier,
    /// at 60% of this, which is 2.4 seconds.
    /// </summary>
    private const float StuckRebuildSeconds = 4.0f;
    /// <summary>
    /// Per-axis distance one tick must cover to count as progress; a step of 0.5 on X and 0.7 on Y
    /// still counts as standing still.
    /// </summary>
    private const float StuckMoveEpsilon = 0.75f;
    /// <summary>
    /// Pause given to a staff member who finds a lower-ordered colleague already waiting at the
    /// same checkpoint passage.
    /// </summary>
    private const float CheckpointQueueYieldSeconds = 0.35f;

    /// <summary>
    /// Spawns every staff member on the middle floor at a random corridor point, or at grid cell
    /// (30, 20) when the floor has no corridors, and clears room assignments. Only staff routes are
    /// cleared here; stuck timers are left as they were.
    /// </summary>
    public static void InitializePositions(GameWorld world)
    {
        var map = world.Site.GetMap(SiteFloor.Middle);
        var corridors = MapEntityHelper.GetCorridorCenters(map);
        var fallback = MapEntityHelper.GridCenter(map, 30, 20);

        StaffRoutes.Clear();
        foreach (var person in world.Personnel)
        {
            var rng = StaffRng(person.Id);
            var spawn = corridors.Count > 0 ? MapEntityHelper.RandomCorridorPoint(map, rng) : fallback;
            person.Floor = SiteFloor.Middle;
            person.PosX = spawn.X;
            person.PosY = spawn.Y;
            person.TargetX = person.PosX;
            person.TargetY = person.PosY;
            person.AssignedRoomId = null;
            // A direct route to the spawn point itself is already complete, so the next
            // AssignStaffTargets call treats the person as arrived and picks a real destination.
            StaffRoutes[person.Id] = EntityRoute.Direct(person.TargetX, person.TargetY, SiteFloor.Middle);
        }

        // SCP entities are rebuilt after staff, which also clears every SCP route.
        SyncScpEntities(world);
    }

    /// <summary>
    /// Rebuilds the SCP entity list from rooms that hold an assigned SCP. A contained entity of the
    /// same definition from before lends its identity and, when still inside the chamber, its
    /// position; loose entities carry over only under the rules further down. All SCP routes are
    /// discarded first and rebuilt for each entity that is kept.
    /// </summary>
    public static void SyncScpEntities(GameWorld world)
    {
        var existing = world.ScpEntities.ToList();
        var byScp = new Dictionary<string, ScpMapEntity>();
        // Only contained entities are indexed; if two share a definition, the first in list order
        // is the one reused.
        foreach (var entity in existing.Where(e => !e.IsLoose))
            byScp.TryAdd(entity.ScpDefinitionId, entity);

        // Loose entities are set aside before the list is cleared and filtered again after the
        // contained entities are rebuilt.
        var looseDocile = existing.Where(e => e.IsLoose).ToList();
        world.ScpEntities.Clear();
        ScpRoutes.Clear();
        var activeScpIds = new HashSet<string>();
        foreach (var (room, floor) in world.GetAllRoomsWithFloor())
        {
            if (string.IsNullOrEmpty(room.AssignedScpId))
                continue;

            var roomDef = world.RoomRegistry.GetRoom(room.DefinitionId);
            // Rooms whose definition is missing or lacks the Containment tag are skipped but keep
            // their assignment.
            if (roomDef is null || !roomDef.Tags.HasFlag(RoomTags.Containment))
                continue;

            // A second room assigned the same SCP loses the assignment and becomes Empty, so each
            // definition ends with at most one contained entity. For example, if rooms A and B
            // both hold the same id, A keeps it and B is emptied.
            if (!activeScpIds.Add(room.AssignedScpId))
            {
                room.AssignedScpId = null;
                room.ContainmentStatus = ContainmentStatus.Empty;
                continue;
            }

            var map = world.Site.GetMap(floor);
            var rng = ScpRng(room.AssignedScpId);
            if (byScp.TryGetValue(room.AssignedScpId, out var previous))
            {
                var point = MapEntityHelper.RandomPointInRoom(map, room, rng);
                // The old position survives only when the entity is on the same floor and still
                // inside this chamber; otherwise it is placed on the newly drawn point, which is
                // its target either way.
                var inChamber = previous.Floor == floor && MapEntityHelper.IsPointInRoom(map, room, previous.PosX, previous.PosY);
                var entity = new ScpMapEntity
                {
                    InstanceId = previous.InstanceId,
                    PackId = previous.PackId,
                    ScpDefinitionId = room.AssignedScpId,
                    PosX = inChamber ? previous.PosX : point.X,
                    PosY = inChamber ? previous.PosY : point.Y,
                    TargetX = point.X,
                    TargetY = point.Y,
                    Floor = floor,
                    IsLoose = false,
                    LooseSinceMinute = 0,
                    EscalationStage = 0,
                    ContainmentRoomId = room.InstanceId
                };
                world.ScpEntities.Add(entity);
                // Routes toward the TargetX and TargetY that were just set from the drawn point.
                SetScpRoute(world, entity, room, floor);
            }
            else
            {
                var point = MapEntityHelper.RandomPointInRoom(map, room, rng);
                var entity = new ScpMapEntity
                {
                    ScpDefinitionId = room.AssignedScpId,
                    PosX = point.X,
                    PosY = point.Y,
                    TargetX = point.X,
                    TargetY = point.Y,
                    Floor = floor,
                    IsLoose = false,
                    LooseSinceMinute = 0,
                    EscalationStage = 0,
                    ContainmentRoomId = room.InstanceId
                };
                world.ScpEntities.Add(entity);
                // A new entity already stands on its target, so the direct route is complete and
                // UpdateScpTargets draws its next point.
                ScpRoutes[entity.InstanceId] = EntityRoute.Direct(point.X, point.Y, floor);
            }
        }

        foreach (var loose in looseDocile)
        {
            var def = world.ScpRegistry.Get(loose.ScpDefinitionId);
            // A loose entity with a known non-Entity definition is dropped. An entity whose
            // definition is unknown (null) still falls through to the checks below.
            if (def is not null && def.EntityKind != ScpEntityKind.Entity)
                continue;

            // A loose entity survives only if it is in a pack, carries HordeMinion, or no
            // contained entity of its definition was rebuilt above. For example, a lone loose
            // entity whose chamber still holds its definition is dropped, because the contained
            // copy now stands for it.
            var ephemeral = loose.PackId is not null
                || (def?.BehaviorFlags.HasFlag(ScpBehaviorFlags.HordeMinion) == true)
                || world.ScpEntities.All(e => e.ScpDefinitionId != loose.ScpDefinitionId);
            if (!ephemeral)
                continue;

            // Prevents adding the same instance twice when two carried-over entities share an
            // InstanceId.
            if (world.ScpEntities.Any(e => e.InstanceId == loose.InstanceId))
                continue;

            world.ScpEntities.Add(loose);
            // Keeps its current target; the route has to be rebuilt because ScpRoutes was cleared
            // above.
            RebuildScpRoute(world, loose);
        }
    }

    /// <summary>
    /// Places one staff member the same way InitializePositions does. The spawn point comes from a
    /// fresh Random seeded with Guid.GetHashCode instead of the cached StaffRng stream, so that
    /// stream is not advanced.
    /// </summary>
    public static void InitializeSingleStaff(GameWorld world, StaffMember person)
    {
        var map = world.Site.GetMap(SiteFloor.Middle);
        var corridors = MapEntityHelper.GetCorridorCenters(map);
        var fallback = MapEntityHelper.GridCenter(map, 30, 20);
        var rng = new Random(person.Id.GetHashCode());
        var spawn = corridors.Count > 0 ? MapEntityHelper.RandomCorridorPoint(map, rng) : fallback;
        person.Floor = SiteFloor.Middle;
        person.PosX = spawn.X;
        person.PosY = spawn.Y;
        person.TargetX = person.PosX;
        person.TargetY = person.PosY;
        person.AssignedRoomId = null;
        StaffRoutes[person.Id] = EntityRoute.Direct(person.TargetX, person.TargetY, SiteFloor.Middle);
    }

    /// <summary>
    /// Decides each staff member's destination in priority order: manual orders, observation duty,
    /// Cassie directives, home room, busy engineers, then a room chosen by State. Most branches
    /// leave the current route alone until the person arrives or stalls, so frequent calls do not
    /// rebuild routes needlessly. SCP targets are updated at the end of every call.
    /// </summary>
    public static void AssignStaffTargets(GameWorld world)
    {
        // Canteens, security and power rooms come from every floor, and the other pools only from
        // the middle floor. Only powered rooms with a known definition enter any pool.
        var canteens = GetRooms(world, RoomTags.Food);
        var dorms = GetRoomsOnFloor(world, SiteFloor.Middle, RoomTags.Housing);
        // Housing is split by the "room.housing.dclass" definition id; when either half is empty,
        // the selections below fall back to all dorms.
        var dclassDorms = dorms.Where(r => r.DefinitionId == "room.housing.dclass").ToList();
        var staffDorms = dorms.Where(r => r.DefinitionId != "room.housing.dclass").ToList();
        var clinics = GetRoomsOnFloor(world, SiteFloor.Middle, RoomTags.Medical);
        var security = GetRooms(world, RoomTags.Security);
        var labs = GetRoomsOnFloor(world, SiteFloor.Middle, RoomTags.Research);
        var offices = GetRoomsOnFloor(world, SiteFloor.Middle, RoomTags.Management);
        var power = GetRooms(world, RoomTags.PowerSource);
        var productionSites = GetRoomsOnFloor(world, SiteFloor.Middle, RoomTags.Production);
        var map = world.Site.GetMap(SiteFloor.Middle);
        var corridors = MapEntityHelper.GetCorridorCenters(map);

        foreach (var staff in world.Personnel)
        {
            // Manually ordered staff keep whatever target their order set.
            if (staff.HasManualOrder)
                continue;

            if (staff.ObservationDutyRoomId is { } observeRoom && ObservationStaffSystem.ShouldSkipAutoTarget(staff))
                continue;

            if (staff.CassieDirective == CassieDirective.InterceptScp)
            {
                // An intercept needs an explicit target id that is still loose. When that target
                // is gone, the directive is dropped and the person gets a normal target on the
                // next call. Otherwise the chase point is the entity's position at that moment,
                // refreshed only on arrival or after a 2.4 second stall.
                var intercept = ResolveInterceptTarget(world, staff);
                if (intercept is null)
                {
                    staff.CassieDirective = CassieDirective.None;
                    staff.InterceptTargetInstanceId = null;
                }
                else if (HasReachedStaffTarget(staff) || IsStaffRouteStalled(staff))
                    SetStaffTarget(world, staff, new Vector2F(intercept.PosX, intercept.PosY), null, intercept.Floor);

                continue;
            }

            if (staff.CassieDirective == CassieDirective.RecontainScp)
            {
                // An active recontainment operation takes precedence over the person's own squad
                // deployment; in both cases the first loose entity of that definition is chased.
                var op = world.ActiveRecontainment;
                ScpMapEntity? looseTarget = null;
                if (op is not null)
                {
                    looseTarget = world.ScpEntities.FirstOrDefault(e =>
                        e.IsLoose && e.ScpDefinitionId == op.ScpDefinitionId);
                }
                else if (staff.MtfSquadId is Guid sid)
                {
                    var mtfOp = world.ActiveMtfDeployments.FirstOrDefault(d => d.SquadId == sid);
                    if (mtfOp is not null)
                    {
                        looseTarget = world.ScpEntities.FirstOrDefault(e =>
                            e.IsLoose && e.ScpDefinitionId == mtfOp.ScpDefinitionId);
                    }
                }

                // With nothing to chase, the directive ends and ordinary targeting resumes on the
                // next call.
                if (looseTarget is null)
                    staff.CassieDirective = CassieDirective.None;
                else if (HasReachedStaffTarget(staff) || IsStaffRouteStalled(staff))
                    SetStaffTarget(world, staff, new Vector2F(looseTarget.PosX, looseTarget.PosY), null, looseTarget.Floor);

                continue;
            }

            if (staff.CassieDirective == CassieDirective.ShelterInPlace)
            {
                // Staff on observation duty ignore shelter orders entirely.
                if (staff.ObservationDutyRoomId is not null)
                    continue;
                HandleShelterDirective(world, staff);
                continue;
            }

            if (staff.CassieDirective == CassieDirective.EvacuateToSurface)
            {
                // Observation duty also overrides evacuation.
                if (staff.ObservationDutyRoomId is not null)
                    continue;
                HandleEvacuateToSurfaceDirective(world, staff);
                continue;
            }

            if (staff.CassieDirective == CassieDirective.RepairPower)
            {
                // Unlike intercept, the route is refreshed only when it stalls before arrival.
                if (!HasReachedStaffTarget(staff) && IsStaffRouteStalled(staff))
                    RefreshStaffRoute(world, staff);
                continue;
            }

            if (staff.CassieDirective == CassieDirective.MedicalSupport)
            {
                // Like repair, only a route that stalls before arrival is rebuilt, toward the
                // existing target.
                if (!HasReachedStaffTarget(staff) && IsStaffRouteStalled(staff))
                    RefreshStaffRoute(world, staff);
                continue;
            }

            if (staff.CassieDirective == CassieDirective.ObservationPost)
            {
                // On arrival, the assigned room becomes the observation post and the directive
                // ends; with no assigned room, the directive ends without a post.
                if (HasReachedStaffTarget(staff))
                {
                    if (staff.AssignedRoomId is { } post)
                        staff.ObservationDutyRoomId = post;
                    staff.CassieDirective = CassieDirective.None;
                }
                else if (IsStaffRouteStalled(staff))
                    RefreshStaffRoute(world, staff);

                continue;
            }

            // A home room applies only to working staff with no directive and no observation duty.
            if (staff.HomeRoomId is { } homeId
                && staff.CassieDirective == CassieDirective.None
                && staff.State == PersonnelState.Working
                && staff.ObservationDutyRoomId is null)
            {
                var home = world.FindStructure(homeId);
                if (home is null)
                {
                    // A home that no longer exists is forgotten, and the person falls through to
                    // the usual room choice below.
                    staff.HomeRoomId = null;
                }
                else
                {
                    // A person already in their home with a progressing route stays. Otherwise a
                    // new point inside the home is drawn, which also replaces a stalled route.
                    if (HasReachedStaffTarget(staff) && staff.AssignedRoomId == homeId && !IsStaffRouteStalled(staff))
                        continue;

                    var homeFloor = world.GetStructureFloor(homeId);
                    var rng = StaffRng(staff.Id);
                    var point = MapEntityHelper.RandomPointInRoom(world.Site.GetMap(homeFloor), home, rng);
                    SetStaffTarget(world, staff, point, homeId, homeFloor);
                    continue;
                }
            }

            // Working engineers assigned to a structure with pending work stay put unless their
            // route stalls, so re-targeting does not pull them away from the job.
            if (staff.Type == PersonnelType.Engineer
                && staff.State == PersonnelState.Working
                && staff.CassieDirective != CassieDirective.RepairPower
                && staff.AssignedRoomId is { } constructCheck
                && world.FindStructure(constructCheck) is { HasPendingWork: true }
                && !IsStaffRouteStalled(staff))
                continue;

            var rngTarget = StaffRng(staff.Id);
            // Until the current target is reached, nothing below runs for this person.
            if (!HasReachedStaffTarget(staff))
                continue;

            // Staff eating, resting or in medical care who are already assigned to a room in the
            // matching pool keep it, for example a resting D-class in any D-class dorm.
            if (IsGoalState(staff.State) && staff.AssignedRoomId is { } goalId && IsRoomInPools(goalId, GetGoalRoomPool(staff, canteens, dclassDorms, staffDorms, dorms, clinics)))
                continue;

            PlacedStructure? target = null;
            SiteFloor targetFloor = SiteFloor.Middle;

            switch (staff.State)
            {
                case PersonnelState.Eating:
                    // Picks the nearest canteen by estimated travel cost; the random pick is only
                    // reached when no cost is below float.MaxValue.
                    target = PickNearestRoom(world, staff, canteens) ?? PickRandomRoom(canteens, rngTarget);
                    break;
                case PersonnelState.Resting:
                    target = staff.Type == PersonnelType.DClass
                        ? PickRandomRoom(dclassDorms.Count > 0 ? dclassDorms : dorms, rngTarget)
                        : PickRandomRoom(staffDorms.Count > 0 ? staffDorms : dorms, rngTarget);
                    break;
                case PersonnelState.Medical:
                    target = PickRandomRoom(clinics, rngTarget);
                    break;
                case PersonnelState.Patrolling:
                    // Patrolling staff on the middle floor walk random corridor points; elsewhere,
                    // or without corridors, a random security room is used.
                    if (corridors.Count > 0 && staff.Floor == SiteFloor.Middle)
                    {
                        var patrol = MapEntityHelper.RandomCorridorPoint(map, rngTarget);
                        SetStaffTarget(world, staff, patrol, null, SiteFloor.Middle);
                        continue;
                    }

                    target = PickRandomRoom(security, rngTarget);
                    targetFloor = target is not null ? world.GetStructureFloor(target.InstanceId) : SiteFloor.Middle;
                    break;
                case PersonnelState.Working:
                    // The working target depends on type. A scientist on observation duty gets
                    // null, and the corridor fallback below also excludes them, so they stay where
                    // they are. Engineers prefer a construction target, then power rooms (or
                    // production when there are none), then production.
                    target = staff.Type switch
                    {
                        PersonnelType.Scientist when staff.ObservationDutyRoomId is null =>
                            PickRandomRoom(labs, rngTarget) ?? PickRandomRoom(offices, rngTarget),
                        PersonnelType.Scientist => null,
                        PersonnelType.Engineer =>
                            ConstructionSystem.PickConstructionTarget(world, staff)
                            ?? (PickRandomRoom(power.Count > 0 ? power : productionSites, rngTarget) ?? PickRandomRoom(productionSites, rngTarget)),
                        PersonnelType.Security => PickRandomRoom(security, rngTarget),
                        PersonnelType.Medic => PickRandomRoom(clinics, rngTarget),
                        PersonnelType.DClass => PickRandomRoom(dclassDorms.Count > 0 ? dclassDorms : dorms, rngTarget),
                        _ => PickRandomRoom(offices, rngTarget)
                    };
                    break;
                default:
                    // Every other state wanders middle-floor corridors, falling back to a random
                    // office.
                    if (corridors.Count > 0 && staff.Floor == SiteFloor.Middle)
                    {
                        var spot = MapEntityHelper.RandomCorridorPoint(map, rngTarget);
                        SetStaffTarget(world, staff, spot, null, SiteFloor.Middle);
                        continue;
                    }

                    target = PickRandomRoom(offices, rngTarget);
                    break;
            }

            if (target is not null)
            {
                // A chosen room yields a random point inside it on the room's own floor, replacing
                // any floor worked out earlier.
                targetFloor = world.GetStructureFloor(target.InstanceId);
                var point = MapEntityHelper.RandomPointInRoom(world.Site.GetMap(targetFloor), target, rngTarget);
                SetStaffTarget(world, staff, point, target.InstanceId, targetFloor);
            }
            else if (staff.ObservationDutyRoomId is null && corridors.Count > 0 && staff.Floor == SiteFloor.Middle)
            {
                // With no room found, middle-floor staff not on observation duty wander to a
                // corridor point; everyone else keeps their current target.
                SetStaffTarget(world, staff, MapEntityHelper.RandomCorridorPoint(map, rngTarget), null, SiteFloor.Middle);
            }
        }

        UpdateScpTargets(world);
    }

    /// <summary>
    /// Sends a sheltering person to the nearest shelter found by ShelterRouting or, failing that,
    /// to a random powered middle-floor dorm. facilityRisk (an active warhead or evacuation) makes
    /// retargeting more aggressive.
    /// </summary>
    private static void HandleShelterDirective(GameWorld world, StaffMember person)
    {
        var rng = StaffRng(person.Id);
        var facilityRisk = world.WarheadProtocol.Active || world.FacilityProtocol.EvacuationActive;

        if (ShelterRouting.TryFindNearestShelter(world, person, rng, out var shelter, out var shelterFloor, out var shelterPoint))
        {
            // Without facility risk, being assigned to the shelter and not stalled is enough to
            // leave the route alone. Under risk, only actual arrival stops retargeting, so a
            // person on the way gets a fresh point inside the shelter on every call.
            if ((person.AssignedRoomId == shelter.InstanceId && HasReachedStaffTarget(person))
                || (!facilityRisk
                    && person.AssignedRoomId == shelter.InstanceId
                    && !IsStaffRouteStalled(person)))
                return;

            // Under risk, a person not yet assigned to this shelter is sent to the point
            // ShelterRouting returned; otherwise to a random point inside the shelter.
            var target = facilityRisk && person.AssignedRoomId != shelter.InstanceId
                ? shelterPoint
                : MapEntityHelper.RandomPointInRoom(world.Site.GetMap(shelterFloor), shelter, rng);

            SetStaffTarget(world, person, target, shelter.InstanceId, shelterFloor);
            return;
        }

        var dormRooms = GetRoomsOnFloor(world, SiteFloor.Middle, RoomTags.Housing);
        // With no shelter available, a person already standing in any middle-floor dorm stays
        // there.
        if (HasReachedStaffTarget(person) && person.AssignedRoomId is { } dormId
            && dormRooms.Any(r => r.InstanceId == dormId))
            return;

        var dorm = PickRandomRoom(dormRooms, rng);
        // If there is no dorm either, the target is left unchanged.
        if (dorm is null)
            return;

        var point = MapEntityHelper.RandomPointInRoom(world.Site.GetMap(SiteFloor.Middle), dorm, rng);
        SetStaffTarget(world, person, point, dorm.InstanceId, SiteFloor.Middle);
    }

    /// <summary>
    /// Routes a person to the nearest evacuation exit or, when there is none, to a random surface
    /// corridor point. Staff already marked Evacuated are ignored.
    /// </summary>
    public static void HandleEvacuateToSurfaceDirective(GameWorld world, StaffMember person)
    {
        if (person.Evacuated)
            return;

        var rng = StaffRng(person.Id);
        if (ShelterRouting.TryFindNearestEvacuation(world, person, rng, out var exit, out var exitFloor, out var exitPoint))
        {
            if (person.AssignedRoomId == exit.InstanceId && HasReachedStaffTarget(person))
                return;

            // While the chemical seal or facility evacuation is active, the route to the exit is
            // rebuilt on every call until arrival; otherwise only a new assignment or a stall
            // triggers it.
            if (person.AssignedRoomId != exit.InstanceId
                || IsStaffRouteStalled(person)
                || world.ChemicalSeal.Active
                || world.FacilityProtocol.EvacuationActive)
                SetStaffTarget(world, person, exitPoint, exit.InstanceId, exitFloor);
            return;
        }

        // Without an exit, a person who has reached a surface target is left alone.
        if (person.Floor == SiteFloor.Surface && HasReachedStaffTarget(person))
            return;

        var surfaceMap = world.Site.GetMap(SiteFloor.Surface);
        // A surface floor with no corridors leaves the target unchanged.
        if (MapEntityHelper.GetCorridorCenters(surfaceMap).Count == 0)
            return;

        // The point is drawn before the test below, so the person's stream advances even when the
        // point is not used. A person on the surface who has not arrived still passes the test and
        // is given a new surface point on each call.
        var surfacePoint = MapEntityHelper.RandomCorridorPoint(surfaceMap, rng);
        if (person.Floor != SiteFloor.Surface
            || IsStaffRouteStalled(person)
            || !HasReachedStaffTarget(person))
            SetStaffTarget(world, person, surfacePoint, null, SiteFloor.Surface);
    }

    /// <summary>
    /// Only an explicitly stored target is resolved; it must still exist and be loose, and any
    /// other case returns null, which ends the intercept.
    /// </summary>
    private static ScpMapEntity? ResolveInterceptTarget(GameWorld world, StaffMember person)
    {
        if (person.InterceptTargetInstanceId is { } targetId)
        {
            var target = world.ScpEntities.FirstOrDefault(e => e.InstanceId == targetId && e.IsLoose);
            if (target is not null)
                return target;
        }

        return null;
    }

    /// <summary>
    /// Gives each SCP entity its next target once it reaches the current one. Entities whose
    /// definition is under an active transfer are left untouched.
    /// </summary>
    public static void UpdateScpTargets(GameWorld world)
    {
        foreach (var entity in world.ScpEntities)
        {
            if (world.ActiveScpTransfer?.ScpId == entity.ScpDefinitionId)
                continue;

            var rng = ScpRng(entity.ScpDefinitionId);

            if (entity.IsLoose)
            {
                // Frozen loose entities keep their target even after arriving.
                if (entity.MovementPhase != Containment.ScpMovementPhase.Frozen
                    && HasReachedScpTarget(entity))
                    PickLooseTarget(world, entity, rng);
                continue;
            }

            // A contained entity without a chamber id is never given a new target.
            if (entity.ContainmentRoomId is not { } chamberId)
                continue;

            var room = world.FindStructure(chamberId);
            // If the chamber is gone or its assignment was cleared, the entity breaks out
            // immediately (MarkLoose starts chaos) and gets a loose target without waiting for
            // arrival.
            if (room is null || string.IsNullOrEmpty(room.AssignedScpId))
            {
                MarkLoose(world, entity);
                PickLooseTarget(world, entity, rng);
                continue;
            }

            if (!HasReachedScpTarget(entity))
                continue;

            var floor = world.GetStructureFloor(chamberId);
            // Contained entities pace between random points inside their chamber.
            var point = MapEntityHelper.RandomPointInRoom(world.Site.GetMap(floor), room, rng);
            SetScpTarget(world, entity, point, room, floor);
        }
    }

    /// <summary>
    /// Releases one SCP from a room. The "scp-939" id is diverted to pack spawning. Otherwise a
    /// contained entity of that definition is reused and moved to the room center, and only when
    /// none exists is a new loose entity created; loose entities of the same definition are never
    /// reused.
    /// </summary>
    public static void SpawnLooseScp(GameWorld world, string scpId, PlacedStructure fromRoom)
    {
        if (scpId == "scp-939")
        {
            SpawnLooseScpPack(world, scpId, fromRoom, Scp939PackSystem.GetPackSize(world));
            return;
        }

        var floor = world.Site.GetStructureFloor(fromRoom);
        var map = world.Site.GetMap(floor);
        var center = MapEntityHelper.RoomCenter(map, fromRoom);
        var rng = ScpRng(scpId);

        var existing = world.ScpEntities.FirstOrDefault(e => e.ScpDefinitionId == scpId && !e.IsLoose);
        if (existing is not null)
        {
            // Because the entity was contained, MarkLoose stamps LooseSinceMinute, resets
            // escalation and starts chaos.
            MarkLoose(world, existing);
            existing.ContainmentRoomId = fromRoom.InstanceId;
            existing.Floor = floor;
            existing.PosX = center.X;
            existing.PosY = center.Y;
            PickLooseTarget(world, existing, rng);
            return;
        }

        var entity = new ScpMapEntity
        {
            ScpDefinitionId = scpId,
            PosX = center.X,
            PosY = center.Y,
            Floor = floor,
            IsLoose = true,
            LooseSinceMinute = world.GameMinute,
            EscalationStage = 0,
            ContainmentRoomId = fromRoom.InstanceId
        };
        // Chaos starts and the target is picked before the entity is added to world.ScpEntities.
        BreachChaosSystem.BeginEntityChaos(world, entity);
        PickLooseTarget(world, entity, rng);
        world.ScpEntities.Add(entity);
    }

    /// <summary>
    /// Creates count new loose entities around the room center and never reuses a contained one.
    /// The first member sits on the center and the others at a random angle and a radius of 15 to
    /// 50; a draw of 0.4 gives 15 + 0.4 × 35 = 29. All members draw from the definition's shared
    /// stream. A count of zero or less returns an empty list, and for "scp-939" OnBreach is still
    /// called with that empty list.
    /// </summary>
    public static IReadOnlyList<ScpMapEntity> SpawnLooseScpPack(GameWorld world, string scpId, PlacedStructure fromRoom, int count)
    {
        var floor = world.Site.GetStructureFloor(fromRoom);
        var map = world.Site.GetMap(floor);
        var center = MapEntityHelper.RoomCenter(map, fromRoom);
        var rng = ScpRng(scpId);
        var spawned = new List<ScpMapEntity>();

        for (var i = 0; i < count; i++)
        {
            var angle = (float)(rng.NextDouble() * Math.PI * 2);
            var radius = i == 0 ? 0f : 15f + (float)rng.NextDouble() * 35f;
            var entity = new ScpMapEntity
            {
                ScpDefinitionId = scpId,
                PosX = center.X + MathF.Cos(angle) * radius,
                PosY = center.Y + MathF.Sin(angle) * radius,
                Floor = floor,
                IsLoose = true,
                LooseSinceMinute = world.GameMinute,
                EscalationStage = 0,
                ContainmentRoomId = fromRoom.InstanceId
            };
            BreachChaosSystem.BeginEntityChaos(world, entity);
            PickLooseTarget(world, entity, rng);
            world.ScpEntities.Add(entity);
            spawned.Add(entity);
        }

        if (scpId == "scp-939")
            Scp939PackSystem.OnBreach(world, fromRoom, spawned);
        return spawned;
    }

    /// <summary>
    /// Does nothing if any entity of the definition already exists, loose or contained. Otherwise
    /// it spawns at a middle-floor corridor point or the fallback cell, with no containment room,
    /// so route building uses the entity's own floor.
    /// </summary>
    public static void SpawnLooseScpFromOverdue(GameWorld world, string scpId)
    {
        if (world.ScpEntities.Any(e => e.ScpDefinitionId == scpId))
            return;

        var map = world.Site.GetMap(SiteFloor.Middle);
        var corridors = MapEntityHelper.GetCorridorCenters(map);
        var rng = ScpRng(scpId);
        var point = corridors.Count > 0
            ? MapEntityHelper.RandomCorridorPoint(map, rng)
            : MapEntityHelper.GridCenter(map, 30, 20);

        var entity = new ScpMapEntity
        {
            ScpDefinitionId = scpId,
            PosX = point.X,
            PosY = point.Y,
            Floor = SiteFloor.Middle,
            IsLoose = true,
            LooseSinceMinute = world.GameMinute,
            EscalationStage = 0
        };
        BreachChaosSystem.BeginEntityChaos(world, entity);
        PickLooseTarget(world, entity, rng);
        world.ScpEntities.Add(entity);
    }

    /// <summary>
    /// Advances one tick: all staff first, then all SCP entities, each stepping along its cached
    /// route and updating its stuck timer.
    /// </summary>
    public static void UpdateMovement(GameWorld world, float deltaSeconds)
    {
        var lockdown = world.Cassie.IsLockdownActive;

        foreach (var person in world.Personnel)
        {
            // Urgent movement turns off random pauses and sway.
            var urgent = person.CassieDirective is CassieDirective.InterceptScp or CassieDirective.ShelterInPlace
                or CassieDirective.EvacuateToSurface
                || world.WarheadProtocol.Active
                || lockdown;
            // Speed is 65 times a fixed per-person factor between 0.72 and 1.28, then the vehicle,
            // vitals and broadcast factors, an extra 1.1 for shelter or evacuation under lockdown,
            // and per-tick jitter within ±6%. A factor of 1.0 with a draw of 0.9 gives 65 × 1.048
            // ≈ 68.1.
            var speed = 65f * StaffSpeedMultiplier(person.Id);
            speed *= MtfVehicleSystem.GetStaffSpeedMultiplier(world, person.Id);
            speed *= PersonnelVitalsSystem.GetMovementSpeedMultiplier(person);
            speed *= CassieBroadcastAckSystem.GetNavigationSpeedMultiplier(world);
            if (lockdown && person.CassieDirective is CassieDirective.ShelterInPlace or CassieDirective.EvacuateToSurface)
                speed *= 1.1f;
            speed *= 1f + ((float)StaffRng(person.Id).NextDouble() - 0.5f) * 0.12f;
            // A paused person does not move, but stuck tracking still runs against the current
            // position, so the pause counts toward stuck time unless the route reports waiting.
            // The jitter draw above has already consumed a random value.
            if (person.NavigationPauseTimer > 0f)
            {
                person.NavigationPauseTimer -= deltaSeconds;
                TrackStaffStuck(world, person, new Vector2F(person.PosX, person.PosY), deltaSeconds);
                continue;
            }

            // The chance of a random stop scales with frame length: 0.0022 for a 1/60 second tick,
            // about 0.066 for a 0.5 second tick. A stop lasts 0.15 to 0.6 seconds.
            if (!urgent && StaffRng(person.Id).NextDouble() < 0.0022f * deltaSeconds * 60f)
                person.NavigationPauseTimer = 0.15f + (float)StaffRng(person.Id).NextDouble() * 0.45f;

            var route = GetStaffRoute(world, person);
            // A yield sets the pause timer, which the pause branch above consumes on the following
            // ticks.
            if (TryYieldAtCheckpointQueue(world, person, route))
            {
                TrackStaffStuck(world, person, new Vector2F(person.PosX, person.PosY), deltaSeconds);
                continue;
            }

            speed *= FloorNavigator.GetMovementSpeedMultiplier(world, route);
            // pace and sway are per-person values passed into AdvanceAlongRoute; sway ranges from
            // 2.4 to 4.36 (seed & 7 = 5 gives 3.8) and is 0 when urgent.
            var pace = world.GameMinute * 0.42f + SeedFrom(person.Id) * 0.0013f;
            var sway = urgent ? 0f : 2.4f + (SeedFrom(person.Id) & 7) * 0.28f;
            var floor = person.Floor;
            var x = person.PosX;
            var y = person.PosY;
            var beforeStep = new Vector2F(x, y);
            // Floor and position are copied into locals because AdvanceAlongRoute updates them by
            // reference; the results are written back afterwards.
            FloorNavigator.AdvanceAlongRoute(ref floor, ref x, ref y, route, speed, deltaSeconds, world, person.Id.ToString(), false, pace, sway);
            person.Floor = floor;
            person.PosX = x;
            person.PosY = y;
            TrackStaffStuck(world, person, beforeStep, deltaSeconds);
        }

        foreach (var entity in world.ScpEntities)
        {
            var def = world.ScpRegistry.Get(entity.ScpDefinitionId);
            // Unknown definitions and entities in chemical stasis neither move nor accumulate
            // stuck time.
            if (def is null || entity.IsChemStasis)
                continue;

            ScpMovementSystem.UpdatePhases(world, entity, def, deltaSeconds);

            // The base speed is 58 when loose and 42 when contained, times a fixed per-definition
            // factor between 0.68 and 1.32.
            var speed = (entity.IsLoose ? 58f : 42f) * ScpSpeedMultiplier(entity.ScpDefinitionId);
            speed *= ScpMovementSystem.GetSpeedMultiplier(world, entity, def);
            // The route is fetched, and built if missing, even when movement is skipped below.
            var route = GetScpRoute(world, entity);
            var floor = entity.Floor;
            var x = entity.PosX;
            var y = entity.PosY;
            var beforeStep = new Vector2F(x, y);

            if (ScpMovementSystem.ShouldSkipMovement(entity, def))
            {
                TrackScpStuck(world, entity, beforeStep, deltaSeconds);
                continue;
            }

            // Special movement replaces the route step whenever it returns true.
            if (!ScpMovementSystem.TrySpecialMovement(world, entity, def, deltaSeconds, ref floor, ref x, ref y))
                FloorNavigator.AdvanceAlongRoute(ref floor, ref x, ref y, route, speed, deltaSeconds, world, entity.ScpDefinitionId, entity.IsLoose, 0f, 0f, entity);

            // Network-bound entities are clamped after moving; contained ones are then kept inside
            // their room.
            if (def.MovementKind == ScpMovementKind.NetworkBound)
                ScpMovementSystem.ClampNetworkBound(world, entity, ref x, ref y);
            if (!entity.IsLoose)
                ScpMovementSystem.ClampContainedInRoom(world, entity, ref x, ref y);

            if (entity.IsLoose)
            {
                // A trail point is recorded only for moves of more than 2 units on either axis,
                // measured against the position at the start of the tick.
                var dx = x - entity.PosX;
                var dy = y - entity.PosY;
                if (MathF.Abs(dx) > 2f || MathF.Abs(dy) > 2f)
                {
                    entity.RecordTrailPosition();
                    Scp106CorrosionTrailSystem.OnLooseMove(world, entity, floor, x, y);
                }
            }

            // The new floor and position are committed only after clamping.
            entity.Floor = floor;
            entity.PosX = x;
            entity.PosY = y;

            TrackScpStuck(world, entity, beforeStep, deltaSeconds);
        }
    }

    /// <summary>
    /// The next GetStaffRoute rebuilds toward the stored target; until then, arrival checks use a
    /// direct route.
    /// </summary>
    public static void ClearStaffRoute(Guid staffId) => StaffRoutes.Remove(staffId);

    /// <summary>
    /// Rebuilds every route against the changed map: evacuated staff are skipped, all SCPs are
    /// included, and each refresh resets that entity's stuck timer.
    /// </summary>
    public static void InvalidateRoutesAfterTopologyChange(GameWorld world)
    {
        foreach (var person in world.Personnel)
        {
            if (person.Evacuated)
                continue;
            RefreshStaffRoute(world, person);
        }

        foreach (var scp in world.ScpEntities)
            RefreshScpRoute(world, scp);
    }

    /// <summary>Security guards return to their duty assignment patrol when threat subsides.</summary>
    public static void ReleaseSecurityToPatrol(StaffMember person)
    {
        // Only Security and Mtf staff are affected. Idle becomes Patrolling while other states are
        // kept. Clearing the route makes GetStaffRoute rebuild toward the old TargetX and TargetY
        // on the current floor, since no room is assigned.
        if (person.Type is not (PersonnelType.Security or PersonnelType.Mtf))
            return;

        person.HasManualOrder = false;
        person.AssignedRoomId = null;
        person.InterceptTargetInstanceId = null;
        if (person.State == PersonnelState.Idle)
            person.State = PersonnelState.Patrolling;
        ClearStaffRoute(person.Id);
    }

    /// <summary>
    /// Clears cached routes and stuck timers (not the random streams) so no route from the previous
    /// state survives, then rebuilds them. Evacuated staff get no stored route.
    /// </summary>
    public static void RestoreRoutesAfterLoad(GameWorld world)
    {
        StaffRoutes.Clear();
        ScpRoutes.Clear();
        StaffStuckSeconds.Clear();
        ScpStuckSeconds.Clear();

        foreach (var person in world.Personnel)
        {
            if (person.Evacuated)
                continue;
            RefreshStaffRoute(world, person);
        }

        foreach (var scp in world.ScpEntities)
            RefreshScpRoute(world, scp);
    }

    /// <summary>
    /// Player move order: clears the directive, intercept target and observation duty, and sets
    /// HasManualOrder so AssignStaffTargets leaves the person alone. SpreadOffset with radius 16
    /// shifts each group member by slot index so they do not stack.
    /// </summary>
    public static void OrderStaffToPoint(GameWorld world, StaffMember person, Vector2F target, SiteFloor floor, int spreadIndex = 0)
    {
        person.CassieDirective = CassieDirective.None;
        person.InterceptTargetInstanceId = null;
        var spread = MapEntityHelper.SpreadOffset(spreadIndex, 16f);
        var slot = new Vector2F(target.X + spread.X, target.Y + spread.Y);
        person.HasManualOrder = true;
        person.State = PersonnelState.Idle;
        person.AssignedRoomId = null;
        person.ObservationDutyRoomId = null;
        SetStaffTarget(world, person, slot, null, floor);
    }

    /// <summary>
    /// Marks the entity contained and sets its floor without changing X or Y, then routes from
    /// there to the room center. LooseSinceMinute and EscalationStage are left as they are.
    /// </summary>
    public static void OrderScpToRoom(GameWorld world, ScpMapEntity entity, PlacedStructure room, SiteFloor floor)
    {
        entity.IsLoose = false;
        entity.ContainmentRoomId = room.InstanceId;
        entity.Floor = floor;
        var point = MapEntityHelper.RoomCenter(world.Site.GetMap(floor), room);
        SetScpTarget(world, entity, point, room, floor);
    }

    /// <summary>
    /// Same as OrderStaffToPoint but reports whether the route succeeded; a failed route is still
    /// stored and the target kept.
    /// </summary>
    public static bool OrderStaffMove(GameWorld world, StaffMember person, float worldX, float worldY, SiteFloor destFloor, int spreadIndex = 0)
    {
        person.CassieDirective = CassieDirective.None;
        person.InterceptTargetInstanceId = null;
        var spread = MapEntityHelper.SpreadOffset(spreadIndex, 16f);
        var slot = new Vector2F(worldX + spread.X, worldY + spread.Y);
        person.HasManualOrder = true;
        person.State = PersonnelState.Idle;
        person.AssignedRoomId = null;
        person.ObservationDutyRoomId = null;
        return SetStaffTarget(world, person, slot, null, destFloor);
    }

    /// <summary>
    /// A Cassie move keeps the directive and sets no manual order, so AssignStaffTargets' directive
    /// handling can replace this target on a later call.
    /// </summary>
    public static void OrderStaffCassieMove(GameWorld world, StaffMember person, float worldX, float worldY, SiteFloor destFloor, int spreadIndex = 0)
    {
        var spread = MapEntityHelper.SpreadOffset(spreadIndex, 16f);
        var slot = new Vector2F(worldX + spread.X, worldY + spread.Y);
        person.HasManualOrder = false;
        person.AssignedRoomId = null;
        person.ObservationDutyRoomId = null;
        SetStaffTarget(world, person, slot, null, destFloor);
    }

    /// <summary>
    /// Targets a random point in the room offset by spread radius 14. Setting AssignedRoomId lets
    /// RefreshStaffRoute keep the room's floor; observation duty is not cleared here.
    /// </summary>
    public static void OrderStaffCassieMoveToRoom(GameWorld world, StaffMember person, PlacedStructure room, int spreadIndex = 0)
    {
        var floor = world.GetStructureFloor(room.InstanceId);
        var map = world.Site.GetMap(floor);
        var rng = StaffRng(person.Id);
        var anchor = MapEntityHelper.RandomPointInRoom(map, room, rng);
        var spread = MapEntityHelper.SpreadOffset(spreadIndex, 14f);
        person.HasManualOrder = false;
        person.AssignedRoomId = room.InstanceId;
        SetStaffTarget(world, person, new Vector2F(anchor.X + spread.X, anchor.Y + spread.Y), room.InstanceId, floor);
    }

    public static void SetStaffTargetPublic(GameWorld world, StaffMember person, Vector2F target, Guid? roomId, SiteFloor destFloor)
        => SetStaffTarget(world, person, target, roomId, destFloor);

    /// <summary>
    /// Central staff retargeting. The route is stored even when it looks failed, so TrackStaffStuck
    /// can retry it after half a second. TargetFloor is recorded for RefreshStaffRoute to use when
    /// no room is assigned. Returns true when the route is not flagged failed.
    /// </summary>
    private static bool SetStaffTarget(GameWorld world, StaffMember person, Vector2F target, Guid? roomId, SiteFloor destFloor)
    {
        person.TargetX = target.X;
        person.TargetY = target.Y;
        person.AssignedRoomId = roomId;
        var destRoom = roomId is { } dr ? world.FindStructure(dr) : null;
        var route = FloorNavigator.BuildRoute(
            world,
            person.Floor,
            person.PosX,
            person.PosY,
            destFloor,
            target.X,
            target.Y,
            destRoom,
            GetCorridorBlocker(world, null, person),
            PreferBackupRoutes(world, person));
        route.IsFailedRoute = EntityRoute.LooksLikeFailedRoute(
            route,
            person.Floor,
            person.PosX,
            person.PosY,
            destFloor,
            target.X,
            target.Y);
        route.TargetFloor = destFloor;
        StaffRoutes[person.Id] = route;
        return !route.IsFailedRoute;
    }

    /// <summary>
    /// Unlike SetStaffTarget, it does not flag failed routes, record TargetFloor or prefer backup
    /// routes.
    /// </summary>
    private static void SetScpTarget(GameWorld world, ScpMapEntity entity, Vector2F target, PlacedStructure? room, SiteFloor destFloor)
    {
        entity.TargetX = target.X;
        entity.TargetY = target.Y;
        ScpRoutes[entity.InstanceId] = FloorNavigator.BuildRoute(
            world,
            entity.Floor,
            entity.PosX,
            entity.PosY,
            destFloor,
            target.X,
            target.Y,
            room,
            GetCorridorBlocker(world, entity, null));
    }

    /// <summary>
    /// Keeps the target and rebuilds the route. The destination floor and room come from
    /// ContainmentRoomId when that structure exists, even for a loose entity, and from the entity's
    /// current floor otherwise.
    /// </summary>
    private static void RebuildScpRoute(GameWorld world, ScpMapEntity entity)
    {
        var room = entity.ContainmentRoomId is { } cid ? world.FindStructure(cid) : null;
        var destFloor = room is not null ? world.GetStructureFloor(room.InstanceId) : entity.Floor;
        ScpRoutes[entity.InstanceId] = FloorNavigator.BuildRoute(
            world,
            entity.Floor,
            entity.PosX,
            entity.PosY,
            destFloor,
            entity.TargetX,
            entity.TargetY,
            room,
            GetCorridorBlocker(world, entity, null));
    }

    /// <summary>
    /// Re-routes to the target already stored on the entity.
    /// </summary>
    private static void SetScpRoute(GameWorld world, ScpMapEntity entity, PlacedStructure room, SiteFloor floor) =>
        SetScpTarget(world, entity, new Vector2F(entity.TargetX, entity.TargetY), room, floor);

    /// <summary>
    /// Builds and caches a route lazily. Without an assigned room it uses the current floor, unlike
    /// RefreshStaffRoute, which reads the route's TargetFloor.
    /// </summary>
    private static EntityRoute GetStaffRoute(GameWorld world, StaffMember person)
    {
        if (StaffRoutes.TryGetValue(person.Id, out var route))
            return route;

        var destRoom = person.AssignedRoomId is { } rid ? world.FindStructure(rid) : null;
        var destFloor = destRoom is not null ? world.GetStructureFloor(destRoom.InstanceId) : person.Floor;
        route = FloorNavigator.BuildRoute(world, person.Floor, person.PosX, person.PosY, destFloor, person.TargetX, person.TargetY, destRoom, GetCorridorBlocker(world, null, person), PreferBackupRoutes(world, person));
        StaffRoutes[person.Id] = route;
        return route;
    }

    private static EntityRoute GetScpRoute(GameWorld world, ScpMapEntity entity)
    {
        if (ScpRoutes.TryGetValue(entity.InstanceId, out var route))
            return route;

        var room = entity.ContainmentRoomId is { } cid ? world.FindStructure(cid) : null;
        var destFloor = room is not null ? world.GetStructureFloor(room.InstanceId) : entity.Floor;
        route = FloorNavigator.BuildRoute(world, entity.Floor, entity.PosX, entity.PosY, destFloor, entity.TargetX, entity.TargetY, room, GetCorridorBlocker(world, entity, null));
        ScpRoutes[entity.InstanceId] = route;
        return route;
    }

    /// <summary>
    /// Arrival is judged by the route's IsComplete, so it depends on the stored route as well as
    /// the position.
    /// </summary>
    private static bool HasReachedStaffTarget(StaffMember person)
    {
        var route = GetStaffRouteForCheck(person);
        return route.IsComplete(person.PosX, person.PosY, person.Floor);
    }

    private static bool HasReachedScpTarget(ScpMapEntity entity)
    {
        var route = GetScpRouteForCheck(entity);
        return route.IsComplete(entity.PosX, entity.PosY, entity.Floor);
    }

    /// <summary>
    /// Falls back to a direct route without caching it, so checks never build or store routes.
    /// </summary>
    private static EntityRoute GetStaffRouteForCheck(StaffMember person) =>
        StaffRoutes.GetValueOrDefault(person.Id) ?? EntityRoute.Direct(person.TargetX, person.TargetY, person.Floor);

    private static EntityRoute GetScpRouteForCheck(ScpMapEntity entity) =>
        ScpRoutes.GetValueOrDefault(entity.InstanceId) ?? EntityRoute.Direct(entity.TargetX, entity.TargetY, entity.Floor);

    private static bool IsGoalState(PersonnelState state) =>
        state is PersonnelState.Eating or PersonnelState.Resting or PersonnelState.Medical;

    /// <summary>
    /// Mirrors the pool choice in AssignStaffTargets' switch; if the two drift apart, staff in a
    /// room picked by the switch are no longer recognised and get re-targeted after each arrival.
    /// </summary>
    private static List<PlacedStructure> GetGoalRoomPool(
        StaffMember person,
        List<PlacedStructure> canteens,
        List<PlacedStructure> dclassDorms,
        List<PlacedStructure> staffDorms,
        List<PlacedStructure> dorms,
        List<PlacedStructure> clinics) =>
        person.State switch
        {
            PersonnelState.Eating => canteens,
            PersonnelState.Resting => person.Type == PersonnelType.DClass
                ? (dclassDorms.Count > 0 ? dclassDorms : dorms)
                : (staffDorms.Count > 0 ? staffDorms : dorms),
            PersonnelState.Medical => clinics,
            _ => []
        };

    private static bool IsRoomInPools(Guid roomId, List<PlacedStructure> pool) =>
        pool.Any(r => r.InstanceId == roomId);

    /// <summary>
    /// Loose targets in priority order: a point in the target room of an active recontainment of
    /// this definition, then the current position of a living, non-evacuated hunt target, then a
    /// random corridor cell on the entity's own floor.
    /// </summary>
    private static void PickLooseTarget(GameWorld world, ScpMapEntity entity, Random rng)
    {
        var op = world.ActiveRecontainment;
        if (op?.ScpDefinitionId == entity.ScpDefinitionId)
        {
            var opRoom = world.FindStructure(op.TargetRoomId);
            if (opRoom is not null)
            {
                var opFloor = world.GetStructureFloor(opRoom.InstanceId);
                var opPoint = MapEntityHelper.RandomPointInRoom(world.Site.GetMap(opFloor), opRoom, rng);
                SetScpTarget(world, entity, opPoint, opRoom, opFloor);
                return;
            }
        }

        if (entity.HuntTargetPersonId is { } targetId)
        {
            var person = world.Personnel.FirstOrDefault(p => p.Id == targetId && p.Health > 0 && !p.Evacuated);
            if (person is not null)
            {
                // The hunted person's position is a snapshot; it is refreshed only when the entity
                // reaches it and UpdateScpTargets calls this again.
                SetScpTarget(world, entity, new Vector2F(person.PosX, person.PosY), null, person.Floor);
                return;
            }
        }

        var map = world.Site.GetMap(entity.Floor);
        // When Cassie is enabled, corridor cells closed by isolation are excluded.
        var corridors = map.GetCorridorCells()
            .Where(c => !world.Cassie.Enabled || CassieIsolationResponse.IsCorridorPassable(
                world.Cassie, (int)entity.Floor, c.x, c.y))
            .ToList();
        // With no usable corridor, the target and route stay unchanged.
        if (corridors.Count == 0)
            return;
        var cell = corridors[rng.Next(corridors.Count)];
        var point = MapEntityHelper.GridCenter(map, cell.x, cell.y);
        SetScpTarget(world, entity, point, null, entity.Floor);
    }

    public static void SetScpTargetPublic(GameWorld world, ScpMapEntity entity, Vector2F target, PlacedStructure? room, SiteFloor destFloor)
        => SetScpTarget(world, entity, target, room, destFloor);

    /// <summary>
    /// Shelter and evacuation always prefer backup routes; other staff do so only during corridor
    /// disruption and when not on an emergency directive.
    /// </summary>
    private static bool PreferBackupRoutes(GameWorld world, StaffMember person)
    {
        if (person.CassieDirective is CassieDirective.ShelterInPlace or CassieDirective.EvacuateToSurface)
            return true;
        return CorridorRoutingPolicy.HasActiveCorridorDisruption(world)
               && person.CassieDirective is not (CassieDirective.InterceptScp or CassieDirective.RepairPower or CassieDirective.MedicalSupport or CassieDirective.RecontainScp);
    }

    /// <summary>
    /// Returns a closure that route building calls per cell and that reads the world state at that
    /// moment; true means blocked. Cassie isolation and power-line cells block everyone before any
    /// door rule is checked.
    /// </summary>
    private static Func<SiteFloor, int, int, bool>? GetCorridorBlocker(GameWorld world, ScpMapEntity? entity = null, StaffMember? person = null)
    {
        var def = entity is null ? null : world.ScpRegistry.Get(entity.ScpDefinitionId);
        var phaseThrough = def is not null && ScpMovementSystem.PhasesThroughClosedDoors(def);
        // ShelterInPlace is not among the directives allowed through gate doors.
        var allowEmergency = person?.CassieDirective is CassieDirective.InterceptScp or CassieDirective.RepairPower or CassieDirective.MedicalSupport or CassieDirective.RecontainScp or CassieDirective.EvacuateToSurface;
        return (floor, x, y) =>
        {
            if (world.Cassie.Enabled && !CassieIsolationResponse.IsCorridorPassable(
                    world.Cassie, (int)floor, x, y))
                return true;
            if (PowerLineHelper.IsNonTraversableCorridor(world.Site.GetMap(floor), world.RoomRegistry, x, y))
                return true;
            // Entities that phase through closed doors are blocked only by sealed doors and skip
            // the checkpoint and throttle checks.
            if (phaseThrough)
                return GateDoorSystem.IsDoorSealedOnly(world, floor, x, y);
            // Emergency directives may pass gate doors; Cassie isolation is checked first.
            if (GateDoorSystem.IsDoorCellBlocked(world, floor, x, y, allowEmergency)
                || CheckpointDoorSystem.IsCellBlockedForRouting(world, floor, x, y))
                return true;
            return CorridorThrottleSystem.IsCellBlocked(world, floor, x, y);
        };
    }

    /// <summary>
    /// Rebuilds the route toward the same target and resets the stuck timer.
    /// </summary>
    private static void RefreshStaffRoute(GameWorld world, StaffMember person)
    {
        var destRoom = person.AssignedRoomId is { } rid ? world.FindStructure(rid) : null;
        // With no room, the floor that the current route was built for is kept.
        var destFloor = destRoom is not null
            ? world.GetStructureFloor(destRoom.InstanceId)
            : StaffRoutes.GetValueOrDefault(person.Id)?.TargetFloor ?? person.Floor;
        SetStaffTarget(world, person, new Vector2F(person.TargetX, person.TargetY), person.AssignedRoomId, destFloor);
        StaffStuckSeconds[person.Id] = 0f;
    }

    /// <summary>
    /// SCP counterpart of RefreshStaffRoute; destination room and floor are chosen as in
    /// RebuildScpRoute.
    /// </summary>
    private static void RefreshScpRoute(GameWorld world, ScpMapEntity entity)
    {
        var room = entity.ContainmentRoomId is { } cid ? world.FindStructure(cid) : null;
        var destFloor = room is not null ? world.GetStructureFloor(room.InstanceId) : entity.Floor;
        SetScpTarget(world, entity, new Vector2F(entity.TargetX, entity.TargetY), room, destFloor);
        ScpStuckSeconds[entity.InstanceId] = 0f;
    }

    /// <summary>When another staff member is already waiting at the same checkpoint, yield briefly so traffic flows.</summary>
    private static bool TryYieldAtCheckpointQueue(GameWorld world, StaffMember person, EntityRoute route)
    {
        // Applies only while the route still has a pending gate passage.
        if (route.GatePassageIndex >= route.GatePassages.Count)
            return false;

        var (waypointIndex, passageId, passageFloor) = route.GatePassages[route.GatePassageIndex];
        if (passageFloor != person.Floor)
            return false;

        if (route.Waypoints.Count == 0 || waypointIndex >= route.Waypoints.Count)
            return false;

        var passageAnchor = route.Waypoints[waypointIndex];
        // Being at the anchor means having passed its waypoint or being within 20 units of it.
        var atPassageAnchor = route.Index > waypointIndex
            || (route.Index == waypointIndex && MapEntityHelper.HasArrived(person.PosX, person.PosY, passageAnchor.X, passageAnchor.Y, 20f));
        if (!atPassageAnchor)
            return false;

        var passage = world.FindStructure(passageId);
        // Only checkpoints queue; other gate passages never cause a yield.
        if (passage is null || !CheckpointPlacementHelper.IsCheckpoint(passage))
            return false;

        foreach (var other in world.Personnel)
        {
            if (other.Id == person.Id || other.Evacuated || other.Floor != person.Floor)
                continue;
            // A person yields only to staff whose Id compares lower, so two people waiting at one
            // checkpoint never both yield: the lower Id goes first.
            if (other.Id.CompareTo(person.Id) > 0)
                continue;

            var otherRoute = GetStaffRouteForCheck(other);
            if (otherRoute.GatePassageIndex >= otherRoute.GatePassages.Count)
                continue;

            var (_, otherPassageId, _) = otherRoute.GatePassages[otherRoute.GatePassageIndex];
            if (otherPassageId != passageId)
                continue;

            // The other person must actually be held at the passage, not merely heading for it.
            if (!IsWaitingOnRoute(world, other.Floor, other.PosX, other.PosY, otherRoute))
                continue;

            person.NavigationPauseTimer = CheckpointQueueYieldSeconds;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Accumulates time without progress and refreshes the route once the limit is reached.
    /// Arrival, legitimate waiting or a step larger than StuckMoveEpsilon resets the timer. At 60
    /// ticks per second, 240 motionless ticks trigger a rebuild.
    /// </summary>
    private static void TrackStaffStuck(GameWorld world, StaffMember person, Vector2F before, float deltaSeconds)
    {
        if (HasReachedStaffTarget(person))
        {
            StaffStuckSeconds[person.Id] = 0f;
            return;
        }

        var route = GetStaffRouteForCheck(person);
        if (IsWaitingOnRoute(world, person.Floor, person.PosX, person.PosY, route))
        {
            StaffStuckSeconds[person.Id] = 0f;
            return;
        }

        var dx = MathF.Abs(person.PosX - before.X);
        var dy = MathF.Abs(person.PosY - before.Y);
        if (dx > StuckMoveEpsilon || dy > StuckMoveEpsilon)
        {
            StaffStuckSeconds[person.Id] = 0f;
            return;
        }

        var elapsed = StaffStuckSeconds.TryGetValue(person.Id, out var prev)
            ? prev + deltaSeconds
            : deltaSeconds;
        StaffStuckSeconds[person.Id] = elapsed;
        // A route flagged failed is retried after only 0.5 seconds instead of four.
        if (route.IsFailedRoute)
        {
            if (elapsed >= 0.5f)
                RefreshStaffRoute(world, person);
            return;
        }

        if (elapsed >= StuckRebuildSeconds)
            RefreshStaffRoute(world, person);
    }

    /// <summary>
    /// SCP counterpart of TrackStaffStuck, without the faster retry for failed routes.
    /// </summary>
    private static void TrackScpStuck(GameWorld world, ScpMapEntity entity, Vector2F before, float deltaSeconds)
    {
        if (HasReachedScpTarget(entity))
        {
            ScpStuckSeconds[entity.InstanceId] = 0f;
            return;
        }

        var route = GetScpRouteForCheck(entity);
        if (IsWaitingOnRoute(world, entity.Floor, entity.PosX, entity.PosY, route))
        {
            ScpStuckSeconds[entity.InstanceId] = 0f;
            return;
        }

        var dx = MathF.Abs(entity.PosX - before.X);
        var dy = MathF.Abs(entity.PosY - before.Y);
        if (dx > StuckMoveEpsilon || dy > StuckMoveEpsilon)
        {
            ScpStuckSeconds[entity.InstanceId] = 0f;
            return;
        }

        var elapsed = ScpStuckSeconds.TryGetValue(entity.InstanceId, out var prev)
            ? prev + deltaSeconds
            : deltaSeconds;
        ScpStuckSeconds[entity.InstanceId] = elapsed;

        if (elapsed >= StuckRebuildSeconds)
            RefreshScpRoute(world, entity);
    }

    /// <summary>
    /// Waiting means standing at a floor-transition waypoint before its minimum duration has
    /// passed, or at the anchor of a powered gate passage that is not yet passable. A missing or
    /// unpowered passage counts as not waiting, so stuck time accrues and eventually forces a
    /// rebuild.
    /// </summary>
    private static bool IsWaitingOnRoute(GameWorld world, SiteFloor floor, float x, float y, EntityRoute route)
    {
        if (route.TransitionIndex < route.FloorTransitions.Count)
        {
            var (waypointIndex, targetFloor, minDuration) = route.FloorTransitions[route.TransitionIndex];
            var atTransitionWaypoint = route.Index > waypointIndex
                || (route.Index == waypointIndex
                    && route.Waypoints.Count > waypointIndex
                    && MapEntityHelper.HasArrived(x, y, route.Waypoints[waypointIndex].X, route.Waypoints[waypointIndex].Y, 20f));
            if (atTransitionWaypoint && route.TransitionTimer < minDuration)
                return true;
        }

        if (route.GatePassageIndex < route.GatePassages.Count)
        {
            var (waypointIndex, passageId, passageFloor) = route.GatePassages[route.GatePassageIndex];
            // A pending passage on another floor ends the check without waiting.
            if (passageFloor != floor)
                return false;

            if (route.Waypoints.Count == 0 || waypointIndex >= route.Waypoints.Count)
                return false;

            var passageAnchor = route.Waypoints[waypointIndex];
            var atPassageAnchor = route.Index > waypointIndex
                || (route.Index == waypointIndex && MapEntityHelper.HasArrived(x, y, passageAnchor.X, passageAnchor.Y, 20f));
            if (!atPassageAnchor)
                return false;

            var passage = world.FindStructure(passageId);
            if (passage is null || !passage.Powered)
                return false;
            if (!IsPassageReady(world, passageId, passage))
                return true;
        }

        return false;
    }

    /// <summary>
    /// Checkpoints and gate doors keep separate passability state.
    /// </summary>
    private static bool IsPassageReady(GameWorld world, Guid passageId, PlacedStructure room)
    {
        if (CheckpointPlacementHelper.IsCheckpoint(room))
            return CheckpointDoorSystem.IsPassable(world, passageId);
        return GateDoorSystem.IsPassable(world, passageId);
    }

    private static bool IsStaffRouteStalled(StaffMember person)
    {
        // 4 × 0.6 = 2.4 seconds of stuck time counts as stalled.
        return StaffStuckSeconds.TryGetValue(person.Id, out var elapsed) && elapsed >= StuckRebuildSeconds * 0.6f;
    }

    internal static bool IsStaffRouteStalledPublic(StaffMember person) => IsStaffRouteStalled(person);

    internal static bool HasReachedStaffTargetPublic(StaffMember person) => HasReachedStaffTarget(person);

    private static List<PlacedStructure> GetRooms(GameWorld world, RoomTags tag) =>
        world.GetAllRooms().Where(r => r.Powered && world.RoomRegistry.GetRoom(r.DefinitionId) is { } d && d.Tags.HasFlag(tag)).ToList();

    private static List<PlacedStructure> GetRoomsOnFloor(GameWorld world, SiteFloor floor, RoomTags tag) =>
        world.Site.GetMap(floor).GetRooms().Where(r => r.Powered && world.RoomRegistry.GetRoom(r.DefinitionId) is { } d && d.Tags.HasFlag(tag)).ToList();

    private static PlacedStructure? PickRandomRoom(List<PlacedStructure> rooms, Random rng) =>
        rooms.Count == 0 ? null : rooms[rng.Next(rooms.Count)];

    /// <summary>
    /// Returns the room with the lowest estimated travel cost, discounting same-floor rooms to 65%.
    /// A same-floor cost of 100 becomes 65 and beats an off-floor cost of 70; on a tie the earlier
    /// room wins.
    /// </summary>
    private static PlacedStructure? PickNearestRoom(GameWorld world, StaffMember person, List<PlacedStructure> rooms)
    {
        if (rooms.Count == 0)
            return null;

        PlacedStructure? best = null;
        var bestCost = float.MaxValue;
        foreach (var room in rooms)
        {
            var floor = world.GetStructureFloor(room.InstanceId);
            var cost = ShelterRouting.EstimateTravelCost(world, person, floor, room);
            if (floor == person.Floor)
                cost *= 0.65f;
            if (cost < bestCost)
            {
                bestCost = cost;
                best = room;
            }
        }

        return best;
    }

    /// <summary>
    /// Creates and caches the stream on first use, so later calls continue the same sequence.
    /// </summary>
    private static Random StaffRng(Guid id)
    {
        if (!StaffRngs.TryGetValue(id, out var rng))
            StaffRngs[id] = rng = new Random(SeedFrom(id));
        return rng;
    }

    /// <summary>
    /// One stream per definition id, shared by all instances of it.
    /// </summary>
    private static Random ScpRng(string scpId)
    {
        if (!ScpRngs.TryGetValue(scpId, out var rng))
            ScpRngs[scpId] = rng = new Random(SeedFrom(scpId));
        return rng;
    }

    /// <summary>
    /// XORs the first twelve bytes as three 32-bit integers; the last four bytes of the Guid do not
    /// affect the seed.
    /// </summary>
    private static int SeedFrom(Guid id)
    {
        var bytes = id.ToByteArray();
        return BitConverter.ToInt32(bytes, 0) ^ BitConverter.ToInt32(bytes, 4) ^ BitConverter.ToInt32(bytes, 8);
    }

    /// <summary>
    /// Polynomial hash starting at 17 with multiplier 31; unlike string.GetHashCode, which .NET
    /// randomises per process, it gives the same seed on every run.
    /// </summary>
    private static int SeedFrom(string text) =>
        text.Aggregate(17, (hash, c) => hash * 31 + c);

    private static float StaffSpeedMultiplier(Guid id)
    {
        var seed = SeedFrom(id);
        // The low 16 bits map onto 0.72 to 1.28: 0 gives 0.72, 0xFFFF gives 1.28, and 0x8000 gives
        // about 1.0.
        return 0.72f + ((seed & 0xFFFF) / 65535f) * 0.56f;
    }

    private static float ScpSpeedMultiplier(string scpId)
    {
        var seed = SeedFrom(scpId);
        // The same mapping onto 0.68 to 1.32.
        return 0.68f + ((seed & 0xFFFF) / 65535f) * 0.64f;
    }

    /// <summary>
    /// Only the first transition to loose stamps LooseSinceMinute, resets escalation and starts
    /// chaos; calling it on an entity that is already loose changes nothing.
    /// </summary>
    private static void MarkLoose(GameWorld world, ScpMapEntity entity)
    {
        if (!entity.IsLoose)
        {
            entity.LooseSinceMinute = world.GameMinute;
            entity.EscalationStage = 0;
            BreachChaosSystem.BeginEntityChaos(world, entity);
        }

        entity.IsLoose = true;
    }
}
