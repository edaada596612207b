/*
 * Serves as the API a loading mod registers content through: each Register call hands the content
 * kind and id to the shared ModRegistrationTracker along with a callback that does the real
 * world-registry registration. Rooms, corridors, SCPs, techs, containment measures and event
 * packages are stamped with this mod's id before storing, while events and SCP behaviors are
 * passed on as given. Declarative files load through this same context, and announcements go to
 * the world's Cassie queue.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;
using FendeZa.Core.Modding.Declarative;
using FendeZa.Core.Research;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Modding;

public sealed class ServerModContext : IModContext
{
    private readonly GameWorld _world;
    private readonly ModRegistrationTracker _tracker;
    /// <summary>
    /// Collects errors from LoadDeclarativeContent; ServerModRuntime turns each one into a warning
    /// event.
    /// </summary>
    private readonly List<string> _loadErrors = [];

    public ServerModContext(GameWorld world, string modId, string modDirectory, ModRegistrationTracker tracker, string uiLocale = "zh")
    {
        _world = world;
        ModId = modId;
        ModDirectory = modDirectory;
        UiLocale = uiLocale;
        Assets = new ModAssetProvider(modDirectory);
        _tracker = tracker;
    }

    public string ModId { get; }
    public string ModDirectory { get; }
    public string UiLocale { get; }
    public IModAssetProvider Assets { get; }
    public IReadOnlyList<string> LoadErrors => _loadErrors;

    /// <summary>
    /// The with expression stores a copy carrying this ModId and leaves the caller's record
    /// unchanged.
    /// </summary>
    public void RegisterRoom(RoomDefinition room) =>
        _tracker.TryRegister(ModId, ModContentKind.Room, room.Id, () =>
            _world.RoomRegistry.RegisterRoom(room with { ModId = ModId }));

    public void RegisterCorridor(CorridorDefinition corridor) =>
        _tracker.TryRegister(ModId, ModContentKind.Corridor, corridor.Id, () =>
            _world.RoomRegistry.RegisterCorridor(corridor with { ModId = ModId }));

    public void RegisterScp(ScpDefinition scp) =>
        _tracker.TryRegister(ModId, ModContentKind.Scp, scp.Id, () =>
            _world.ScpRegistry.Register(scp with { ModId = ModId }));

    public void RegisterTechnology(TechDefinition tech) =>
        _tracker.TryRegister(ModId, ModContentKind.Tech, tech.Id, () =>
            _world.TechRegistry.Register(tech with { ModId = ModId }));

    public void RegisterEvent(IEventDefinition evt) =>
        _tracker.TryRegister(ModId, ModContentKind.Event, evt.Id, () => _world.EventRegistry.Register(evt));

    /// <summary>
    /// Rebuilt through an initializer: Id, Title, InitialPhase and Phases are carried over and
    /// ModId is set to this mod, while any other property keeps its default.
    /// </summary>
    public void RegisterEventPackage(EventPackageDefinition package) =>
        _tracker.TryRegister(ModId, ModContentKind.EventPackage, package.Id, () =>
            _world.EventPackageRegistry.Register(new EventPackageDefinition
            {
                Id = package.Id,
                Title = package.Title,
                InitialPhase = package.InitialPhase,
                ModId = ModId,
                Phases = package.Phases
            }));

    public void RegisterScpBehavior(IScpBehavior behavior) =>
        _tracker.TryRegister(ModId, ModContentKind.ScpBehavior, behavior.ScpId, () => _world.ScpBehaviors.Register(behavior));

    public void RegisterContainmentMeasure(ContainmentMeasureDefinition measure) =>
        _tracker.TryRegister(ModId, ModContentKind.ContainmentMeasure, measure.Id, () =>
            _world.ContainmentMeasures.Register(measure with { ModId = ModId }));

    /// <summary>
    /// Builds a minimal manifest from this mod's id and directory, reusing the id as the name, so
    /// ModContentLoader can read the directory; its errors accumulate in LoadErrors.
    /// </summary>
    public void LoadDeclarativeContent() =>
        ModContentLoader.Load(
            new ModManifest { Id = ModId, Name = ModId, Version = "0", EntryAssembly = "", EntryType = "", Directory = ModDirectory },
            this, _tracker, _world.LocaleRegistry, UiLocale, _loadErrors);

    public void EnqueueCassie(string code, string headline, string message, CassiePriority priority, float holdSeconds = 4f, string? cooldownKey = null, int cooldownMinutes = 0)
    {
        var announcement = new CassieAnnouncement
        {
            Code = code,
            Headline = headline,
            Message = message,
            Priority = priority,
            GameMinute = _world.GameMinute,
            HoldSeconds = holdSeconds
        };

        // The default key is scoped by mod and code: mod abc with code X1 gives mod:abc:X1, so two
        // mods using the same code cool down separately.
        var key = cooldownKey ?? $"mod:{ModId}:{code}";
        // Emergency or above skips the queue and cooldown entirely; cooldownKey and cooldownMinutes are
        // ignored on that path.
        if (priority >= CassiePriority.Emergency)
        {
            _world.Cassie.EnqueueImmediate(announcement);
        }
        else
        {
            _world.Cassie.Enqueue(announcement, key, cooldownMinutes);
        }
    }
}
