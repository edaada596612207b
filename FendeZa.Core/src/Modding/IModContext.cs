using FendeZa.Core.Build;
using FendeZa.Core.Cassie;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;
using FendeZa.Core.Research;

namespace FendeZa.Core.Modding;

/// <summary>
/// Per-mod registration surface handed to <see cref="IMod.OnLoad"/>. The platform controls
/// which methods exist; mods can only use what's exposed here.
/// </summary>
public interface IModContext
{
    /// <summary>This mod's stable identifier (from its <c>mod.json</c>), for log attribution.</summary>
    string ModId { get; }

    /// <summary>
    /// Safe file access rooted in this mod's own asset directory (its <c>mod.json</c>'s
    /// folder). See <see cref="IModAssetProvider"/> — there is no arbitrary-path API.
    /// </summary>
    IModAssetProvider Assets { get; }

    /// <summary>This mod's root directory; prefer <see cref="Assets"/> for file access.</summary>
    string ModDirectory { get; }

    /// <summary>
    /// Each Register call adds one definition. The kinds match ModContentKind except ModId and
    /// Locale, which have no Register method. A declarative entry with the same id replaces vanilla
    /// content wholesale.
    /// </summary>
    void RegisterRoom(RoomDefinition room);
    void RegisterCorridor(CorridorDefinition corridor);
    void RegisterScp(ScpDefinition scp);
    void RegisterTechnology(TechDefinition tech);
    void RegisterEvent(IEventDefinition evt);
    /// <summary>
    /// Fully qualified because the Declarative namespace is not imported in this file.
    /// </summary>
    void RegisterEventPackage(FendeZa.Core.Modding.Declarative.EventPackageDefinition package);
    /// <summary>
    /// The behavior binds to the SCP whose id equals its ScpId.
    /// </summary>
    void RegisterScpBehavior(IScpBehavior behavior);
    void RegisterContainmentMeasure(ContainmentMeasureDefinition measure);

    /// <summary>
    /// Register this mod's declarative content (rooms, corridors, SCPs, technologies;
    /// JSON files under <c>assets/catalog/{rooms,corridors,scps,technologies}/</c>).
    /// Same-id new content overrides vanilla wholesale; same-id <c>StarterRoomIds</c>
    /// replace; <c>ConflictsWithModIds</c> on rooms/technologies blocks co-activation.
    /// Must be called inside <see cref="IMod.OnLoad"/>.
    /// </summary>
    void LoadDeclarativeContent();

    /// <summary>
    /// Enqueue a Cassie announcement for the mod to use from its event callbacks and its
    /// <see cref="IEventDefinition.Execute"/>. <paramref name="code"/> is a
    /// modded-var / authored shape (<c>pitch_X_g18_0.8 ...</c> / a data-loaded descriptor);
    /// never an unchecked static pitch.
    /// </summary>
    void EnqueueCassie(
        string code,
        string headline,
        string message,
        CassiePriority priority,
        float holdSeconds = 4f,
        string cooldownKey = null,
        int cooldownMinutes = 0);
}
