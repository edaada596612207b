/*
 * Loads small declarative mod documents from a temporary mod folder through ServerModContext, then
 * checks what the content index lists and what ends up registered in GameWorld. LoadMod writes
 * each (path, text) pair under content/, builds a fresh world and registration tracker, and runs
 * LoadDeclarativeContent with the "zh" language. One test covers one document of each kind and the
 * values the loader fills in. The other checks that a malformed file only adds an entry to
 * LoadErrors while the remaining files still load.
 */
using FendeZa.Core.Build;
using FendeZa.Core.Containment;
using FendeZa.Core.Modding;
using FendeZa.Core.Modding.Declarative;
using FendeZa.Core.Simulation;

namespace FendeZa.Tests;

public class DeclarativeModTests
{
    private const string ModId = "mod.test";

    /// <summary>Writes the documents into a mod folder's content/ and loads it the way ModContext does.</summary>
    private static (GameWorld World, ServerModContext Context, ModRegistrationTracker Tracker, string Dir) LoadMod(
        params (string Path, string Text)[] files)
    {
        // Each call gets its own temporary directory, so documents from different tests never
        // share a content folder.
        var dir = Directory.CreateTempSubdirectory().FullName;
        foreach (var (path, text) in files)
        {
            var full = Path.Combine(dir, "content", path);
            Directory.CreateDirectory(Path.GetDirectoryName(full)!);
            File.WriteAllText(full, text);
        }
        var world = new GameWorld();
        var tracker = new ModRegistrationTracker();
        // The mod id given here is the owner the tracker records and the prefix of each load
        // error, and "zh" selects the locale file that resolves name keys.
        var context = new ServerModContext(world, ModId, dir, tracker, "zh");
        context.LoadDeclarativeContent();
        return (world, context, tracker, dir);
    }

    [Fact]
    public void OneDocumentOfEachKind_IsIndexed_AndCompiledIntoWorldContent()
    {
        var (world, context, _, dir) = LoadMod(
            ("locale/zh.yaml", "keys:\n  scp.name: 低语石像\n"),
            ("rooms/lab.yaml", "id: room.cell\nzone: HCZ\ntags: [Containment, NoSuchTag]\ncost: 1500\n"),
            ("tech/t.yml", "id: tech.x\nname: 静默协议\nresearchCost: 40\nprerequisiteIds: [tech.research]\n"),
            ("measures/m.json", "{\n\t\"id\": \"scp-x.cage\",\n\t\"scpId\": \"scp-x\",\n\t\"satisfiesFlags\": [\"FaceSensitive\"]\n}\n"),
            ("packages/p.yaml", """
                id: pkg.wave
                initialPhase: start
                phases:
                  start:
                    onEnter:
                      - setVar: { name: wave, value: 2 }
                    onTick:
                      - when: { ticksInPhase: { gte: 60 } }
                        do: [ { setPhase: end } ]
                  end:
                """),
            ("scp/x.yaml", """
                scp:
                  id: scp-x
                  nameKey: scp.name
                  entityKind: object
                  movementKind: stationary
                  threatLevel: 4
                graph:
                  initial: idle
                  states:
                    idle:
                      onTick:
                        - when: { ticksInState: 30 }
                          do: [ { transition: active } ]
                    active:
                """),
            ("events/e.yaml", "id: evt.x\nmessage: 测试\nwhen: { minGameDay: 3 }\nthen: [ { addAudit: -5 } ]\noncePerDay: true\n"));

        // With no errors, the nested flow maps, the .yml extension and the tab-indented JSON were
        // all accepted.
        Assert.Empty(context.LoadErrors);
        // The index is read from the folder on disk, apart from the world. The SCP document yields
        // two entries with one id, a Scp and a ScpBehavior, and the locale file is indexed by its
        // file name.
        var indexed = ModContentIndex.Scan(ModId, dir).Entries.Select(e => (e.Kind, e.ContentId)).ToHashSet();
        Assert.Equal(
            new HashSet<(ModContentKind, string)>
            {
                (ModContentKind.Locale, "zh"), (ModContentKind.Room, "room.cell"), (ModContentKind.Tech, "tech.x"),
                (ModContentKind.ContainmentMeasure, "scp-x.cage"), (ModContentKind.EventPackage, "pkg.wave"),
                (ModContentKind.Scp, "scp-x"), (ModContentKind.ScpBehavior, "scp-x"), (ModContentKind.Event, "evt.x"),
            },
            indexed);

        // A containment room takes the containment defaults; the unknown tag is ignored.
        var room = world.RoomRegistry.GetRoom("room.cell")!;
        // Only zone, tags and cost are in the document. The loader fills in the width of 2, the
        // power draw of 20 and the category, and maps the code HCZ to HeavyContainment.
        Assert.Equal((SiteZone.HeavyContainment, RoomTags.Containment, 1500, 2, 20, "重收容区"),
            (room.Zone, room.Tags, room.Cost, room.DefaultWidth, room.PowerDraw, room.Category));

        var tech = world.TechRegistry.Get("tech.x")!;
        // The document's name field ends up in Description.
        Assert.Equal(("静默协议", 40), (tech.Description, tech.ResearchCost));
        Assert.Equal(new[] { "tech.research" }, tech.PrerequisiteIds);

        var measure = world.ContainmentMeasures.Get("scp-x.cage")!;
        // Only SatisfiesFlags is given, so 0.35 is the multiplier the loader fills in.
        Assert.Equal((ScpBehaviorFlags.FaceSensitive, 0.35f), (measure.SatisfiesFlags, measure.BreachRiskMultiplier));

        var scp = world.ScpRegistry.Get("scp-x")!;
        // Name is looked up through nameKey in the zh locale, and ObjectClass is absent from the
        // document but comes back as Euclid.
        Assert.Equal(("低语石像", 4, "Euclid"), (scp.Name, scp.ThreatLevel, scp.ObjectClass));
        Assert.NotNull(world.ScpBehaviors.Get("scp-x"));
        Assert.Contains(world.EventRegistry.All, e => e.Id == "evt.x");

        // Nested maps in effect lists reach the executor: onEnter sets the package variable.
        Assert.True(world.EventPackageRegistry.TryGet("pkg.wave", out var package));
        // The end phase has no body yet still becomes a phase; Order sorts the keys so the check
        // does not depend on dictionary order.
        Assert.Equal(new[] { "end", "start" }, package.Phases.Keys.Order());
        // Reading Vars right after GetOrCreate shows that creating the runtime enters initialPhase
        // start and runs its onEnter list.
        Assert.Equal(2, EventPackageRuntime.GetOrCreate(world, package).Vars["wave"]);
    }

    [Fact]
    public void MalformedDocuments_AreReportedPerFile_AndTheRestStillLoads()
    {
        var (world, context, tracker, dir) = LoadMod(
            ("rooms/bad.yaml", "id: room.bad\n  cost: 3\n"),
            ("scp/nomove.yaml", "scp:\n  id: scp-y\n  entityKind: entity\ngraph:\n  initial: idle\n"),
            ("rooms/good.yaml", "id: room.good\n"));

        // bad.yaml indents cost under a scalar, which is not valid YAML, and nomove.yaml omits
        // movementKind; each gives one error, so there are exactly two.
        Assert.Equal(2, context.LoadErrors.Count);
        // Errors name the file without its folder, prefixed with the mod id.
        Assert.Contains(context.LoadErrors, e => e.StartsWith($"{ModId}: bad.yaml — "));
        Assert.Contains($"{ModId}: nomove.yaml — SCP 'scp-y' 必须显式声明 entityKind 与 movementKind。", context.LoadErrors);
        // A rejected SCP document registers nothing.
        Assert.Null(world.ScpRegistry.Get("scp-y"));
        // room.good is read after the failing files and is still recorded as owned by this mod.
        Assert.Equal(ModId, tracker.GetOwner(ModContentKind.Room, "room.good"));
        // The index skips the unreadable file but still lists the SCP by its id.
        Assert.Equal(new[] { "room.good", "scp-y", "scp-y" }, ModContentIndex.Scan(ModId, dir).Entries.Select(e => e.ContentId).Order());
    }
}
