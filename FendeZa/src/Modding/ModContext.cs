/*
 * Gives one mod a handle onto a GameWorld. Each Register method passes the content kind and id to
 * the shared ModRegistrationTracker together with a callback that does the actual registry insert.
 * Rooms, corridors, SCPs, technologies, containment measures and event packages are stamped with
 * this context's ModId on the way in; events and SCP behaviors are passed through unchanged.
 * Declarative content goes through ModContentLoader with a manifest built from this context, and
 * its errors collect in LoadErrors. Cassie announcements are routed by priority.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Containment;
using FendeZa.Core.Modding;
using FendeZa.Core.Modding.Declarative;
using FendeZa.Core.Cassie;
using FendeZa.Core.Events;
using FendeZa.Core.Research;
using FendeZa.Core.Simulation;

namespace FendeZa.Modding;

public sealed class ModContext : IModContext
{
    private readonly GameWorld _world;
    private readonly ModRegistrationTracker _tracker;
    private readonly List<string> _loadErrors = new();

    public ModContext(GameWorld world, string modId, string modDirectory, ModRegistrationTracker tracker, string uiLocale = "zh")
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

    public void RegisterRoom(RoomDefinition room)
    {
        _tracker.TryRegister(ModId, ModContentKind.Room, room.Id, () =>
        {
            _world.RoomRegistry.RegisterRoom(room with { ModId = ModId });
            // The icon is set up inside the same callback, so it is registered only when the room
            // registration itself runs.
            RegisterRoomIcon(room.Id, room.TexturePath);
        });
    }

    /// <summary>
    /// Tries the room's own texture path first, then the mod's assets/room_icon.png. If neither
    /// resolves, no icon is registered. For example, with a null texture path and no default file
    /// present, nothing happens.
    /// </summary>
    private void RegisterRoomIcon(string roomId, string? texturePath)
    {
        if (!string.IsNullOrEmpty(texturePath))
        {
            var resolved = Assets.GetAssetPath(texturePath);
            if (resolved is not null)
            {
                _world.ModAssets.RegisterRoomIcon(roomId, resolved);
                return;
            }
        }

        var defaultIcon = Assets.GetAssetPath("assets/room_icon.png");
        if (defaultIcon is not null)
            _world.ModAssets.RegisterRoomIcon(roomId, defaultIcon);
    }

    public void RegisterCorridor(CorridorDefinition corridor)
    {
        _tracker.TryRegister(ModId, ModContentKind.Corridor, corridor.Id, () =>
            _world.RoomRegistry.RegisterCorridor(corridor with { ModId = ModId }));
    }

    public void RegisterScp(ScpDefinition scp)
    {
        _tracker.TryRegister(ModId, ModContentKind.Scp, scp.Id, () =>
            _world.ScpRegistry.Register(scp with { ModId = ModId }));
    }

    public void RegisterTechnology(TechDefinition tech)
    {
        _tracker.TryRegister(ModId, ModContentKind.Tech, tech.Id, () =>
            _world.TechRegistry.Register(tech with { ModId = ModId }));
    }

    public void RegisterEvent(IEventDefinition evt)
    {
        _tracker.TryRegister(ModId, ModContentKind.Event, evt.Id, () => _world.EventRegistry.Register(evt));
    }

    public void RegisterEventPackage(EventPackageDefinition package)
    {
        // Builds a new instance carrying only Id, Title, InitialPhase and Phases plus this ModId,
        // so any other property on the input keeps its default.
        _tracker.TryRegister(ModId, ModContentKind.EventPackage, package.Id, () =>
            _world.EventPackageRegistry.Register(new EventPackageDefinition
            {
                Id = package.Id,
                Title = package.Title,
                InitialPhase = package.InitialPhase,
                ModId = ModId,
                Phases = package.Phases
            }));
    }

    public void RegisterScpBehavior(IScpBehavior behavior)
    {
        // Behaviors are tracked under the SCP id they attach to, not under an id of their own.
        _tracker.TryRegister(ModId, ModContentKind.ScpBehavior, behavior.ScpId, () => _world.ScpBehaviors.Register(behavior));
    }

    public void RegisterContainmentMeasure(ContainmentMeasureDefinition measure)
    {
        _tracker.TryRegister(ModId, ModContentKind.ContainmentMeasure, measure.Id, () =>
            _world.ContainmentMeasures.Register(measure with { ModId = ModId }));
    }

    /// <summary>
    /// The manifest is synthesized: Name repeats the id, Version is "0", and the entry fields are
    /// empty. Loader errors are appended to _loadErrors, which LoadErrors exposes.
    /// </summary>
    public void LoadDeclarativeContent() =>
        ModContentLoader.Load(
            new ModManifest
            {
                Id = ModId,
                Name = ModId,
                Version = "0",
                EntryAssembly = "",
                EntryType = "",
                Directory = ModDirectory
            },
            this,
            _tracker,
            _world.LocaleRegistry,
            UiLocale,
            _loadErrors);

    public void EnqueueCassie(
        string code,
        string headline,
        string message,
        CassiePriority priority,
        float holdSeconds = 4f,
        string? cooldownKey = null,
        int cooldownMinutes = 0)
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
        // Without an explicit key, cooldown is scoped per mod and code. For mod "foo" and code
        // "C1", the key is "mod:foo:C1".
        var key = cooldownKey ?? $"mod:{ModId}:{code}";
        // Emergency and any higher priority bypass the queue and its cooldown entirely, so
        // cooldownKey and cooldownMinutes are ignored for them.
        if ((int)priority >= (int)CassiePriority.Emergency)
            _world.Cassie.EnqueueImmediate(announcement);
        else
            _world.Cassie.Enqueue(announcement, key, cooldownMinutes);
    }
}
