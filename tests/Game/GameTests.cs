using System.Diagnostics;
using System.Net;
using FendeZa.Audio;
using FendeZa.Core;
using FendeZa.Core.Cassie;
using FendeZa.Core.Save;
using FendeZa.Core.Simulation;
using FendeZa.Input;
using FendeZa.Modding;
using FendeZa.Platform;
using FendeZa.Platform.Account;
using FendeZa.Settings;
using FendeZa.UI;
using FendeZa.UI.Desktop;
using FendeZa.UI.Markdown;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace FendeZa.Tests;

/// <summary>The game's own classes that need no window: CASSIE voice, settings, build controller, the build list's clicks.</summary>
public class GameTests
{
    static GameTests() => GamePlatform.Initialize(new DesktopLikePlatform());

    private static string NewTempRoot()
    {
        var root = Path.Combine(Path.GetTempPath(), "fendeza-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(root);
        return root;
    }

    [Fact]
    public async Task CassieAnnouncement_IsQueuedAndSynthesizedToSamples()
    {
        // The README's start step lays out voices/<locale>/ for the TTS stand-in.
        var root = NewTempRoot();
        var script = FindUp("stubs/SherpaOnnx/make-voices.sh");
        using (var make = Process.Start("sh", [script, root]))
        {
            make.WaitForExit();
            Assert.Equal(0, make.ExitCode);
        }

        var settings = new GameSettings { CassieSyntheticVoiceEnabled = true, CassieVoiceLocale = "zh" };
        using var voice = new CassieVoiceService();
        voice.Configure(root, settings);
        Assert.True(voice.IsSherpaAvailable, voice.InitError);
        Assert.True(voice.IsLocaleModelReady("en"));

        var spoken = new TaskCompletionSource<(float[] Samples, int Rate)>();
        voice.Synthesized += (samples, rate) => spoken.TrySetResult((samples, rate));
        voice.Enqueue(new CassieAnnouncement
        {
            Code = "TEST", Headline = "收容失效", Message = "注意。全站封锁协议已启动。",
            Priority = CassiePriority.Warning,
        }, settings);

        var (samples, rate) = await spoken.Task.WaitAsync(TimeSpan.FromSeconds(20));
        Assert.Equal(22050, rate);
        Assert.True(samples.Length > rate / 2, $"only {samples.Length} samples");
        Assert.Contains(samples, s => Math.Abs(s) > 0.05f);
    }

    [Fact]
    public void CassieVoice_WithoutVoicesFolder_IsUnavailable()
    {
        using var voice = new CassieVoiceService();
        voice.Configure(NewTempRoot(), new GameSettings { CassieSyntheticVoiceEnabled = true });

        Assert.False(voice.IsSherpaAvailable);
        Assert.Equal("未找到 voices 目录", voice.InitError);
    }

    [Fact]
    public void KeyBinding_IsReadBackFromSavedSettings()
    {
        var root = NewTempRoot();
        var settings = GameSettings.CreateDefault();
        settings.KeyBindings.Pause = "P";
        settings.KeyBindings.RotateBuild = "NoSuchKey";
        GameSettingsStore.Save(root, settings);

        var bindings = GameSettingsStore.Load(root).KeyBindings;
        Assert.Equal("P", bindings.Pause);
        Assert.Equal("F3", bindings.MonitoringWall);

        var up = new KeyboardState();
        var down = new KeyboardState(Keys.P, Keys.R);
        Assert.True(bindings.IsPressed(down, up, bindings.Pause));
        // Held from the last frame: not a new press.
        Assert.False(bindings.IsPressed(down, down, bindings.Pause));
        // An unparseable binding never fires.
        Assert.False(bindings.IsPressed(down, up, bindings.RotateBuild));
    }

    [Fact]
    public void CorruptSettingsFile_LoadsDefaultBindings()
    {
        var root = NewTempRoot();
        File.WriteAllText(GameSettingsStore.GetPath(root), "{ not json");

        Assert.Equal("Space", GameSettingsStore.Load(root).KeyBindings.Pause);
    }

    [Fact]
    public void BuildController_PlacesARoomThroughTheMap_AndRefusesTheSameCells()
    {
        var world = new GameWorld();
        world.Bootstrap();
        world.StartNewGame();
        var build = new BuildController();

        build.SelectBuild("corridor.standard", isCorridor: true);
        Assert.Null(build.TryPlace(world, 44, 21).Error);
        build.SelectBuild("room.housing.dorm", isCorridor: false);
        Assert.True(build.GetPreview(world, 44, 22)!.IsValid);

        var balance = world.Balance;
        var (error, _) = build.TryPlace(world, 44, 22);
        Assert.Null(error);
        Assert.Equal("room.housing.dorm", world.Map.GetStructureAt(45, 23)?.DefinitionId);
        Assert.True(world.Balance < balance);

        Assert.False(build.GetPreview(world, 44, 22)!.IsValid);
        Assert.NotNull(build.TryPlace(world, 44, 22).Error);

        Assert.True(build.TryDemolish(world, 45, 23, out var refund));
        Assert.True(refund > 0);
        Assert.Null(world.Map.GetStructureAt(45, 23));

        // The start site already has its only C.A.S.S.I.E 中枢, and the preview names that rule.
        build.SelectBuild("room.system.cassie", isCorridor: false);
        Assert.Equal("全站仅可建造 1 个C.A.S.S.I.E 中枢。", build.GetPreview(world, 44, 22)!.ErrorMessage);
    }

    [Fact]
    public void BuildList_ClickSelectsOnlyTheRowDrawnUnderIt()
    {
        var world = new GameWorld();
        world.Bootstrap();
        world.StartNewGame();
        var build = new BuildController();
        var ui = new GameUi();
        ui.SetActiveTab(DepartmentTab.Build);
        var body = LeftPanelBody();
        void Click(int x, int y) => ClickGameUi(ui, world, build, x, y);

        // 行政办公 (second chip row) lists the C.A.S.S.I.E 中枢 first: the start site has its only one.
        Click(body.X + 20, body.Y + 49);
        Click(body.X + 100, body.Y + 160);
        Assert.False(build.IsBuildMode);
        Assert.Equal("全站仅可建造 1 个C.A.S.S.I.E 中枢。", ui.StatusMessage);

        // 取消 sits over the lower part of the fourth row, which lies below the list area.
        build.SelectBuild("room.management.hr", isCorridor: false);
        Click(body.X + 240, body.Bottom - 27);
        Assert.False(build.IsBuildMode);
        Assert.Equal("已取消建造。", ui.StatusMessage);
    }

    [Fact]
    public void ContainmentTab_ClickNearARowsTopHitsTheRowDrawnThere()
    {
        var (world, build, ui, body) = ContainmentTabWithScp999Selected();

        // Selected, its card (128 high with no font loaded, then 8) comes first and the catalog row under
        // it; then 8 and 收容室 (18) head the containment rooms: its own cell, then the empty heavy cell.
        var roomsTop = body.Y + 40 + 128 + 8 + 18 + 44 + 8 + 18;
        ClickGameUi(ui, world, build, body.X + 100, roomsTop + 44 + 5);
        Assert.Equal("该 SCP 已收容于其他单元。", ui.StatusMessage);
    }

    /// <summary>
    /// With SCP-999 moved to the heavy cell, a click on its old, now empty cell is refused, and the
    /// heavy cell's row below is not hit-tested at the refused row's place.
    /// </summary>
    [Fact]
    public void ContainmentTab_RefusedRoomClick_LeavesTheRowBelowAlone()
    {
        var (world, build, ui, body) = ContainmentTabWithScp999Selected();
        var rooms = world.GetAllRooms().Where(r => world.RoomRegistry.GetRoom(r.DefinitionId)?.Tags.HasFlag(FendeZa.Core.Build.RoomTags.Containment) == true).ToList();
        (rooms[0].AssignedScpId, rooms[1].AssignedScpId) = (null, "scp-999");

        var roomsTop = body.Y + 40 + 128 + 8 + 18 + 44 + 8 + 18;
        ClickGameUi(ui, world, build, body.X + 100, roomsTop + 5);
        Assert.Equal("该 SCP 已收容于其他单元。", ui.StatusMessage);
    }

    /// <summary>
    /// A roaming breach frees SCP-999's room; 部署临时封锁圈 finds it from the loose entity and deploys
    /// around it with two guards there.
    /// </summary>
    [Fact]
    public void ContainmentTab_CordonAroundARoamingScpsRoom_Deploys()
    {
        var (world, build, ui, body) = ContainmentTabWithScp999Selected();
        var room = world.GetAllRooms().First(r => r.AssignedScpId == "scp-999");
        ScpBreachRouter.TriggerBreach(world, room, "scp-999", "测试");
        Assert.Null(room.AssignedScpId);
        var floor = world.GetStructureFloor(room.InstanceId);
        var center = FendeZa.Core.World.MapEntityHelper.RoomCenter(world.Site.GetMap(floor), room);
        foreach (var guard in world.Personnel.Where(p => p.Type == FendeZa.Core.Personnel.PersonnelType.Security).Take(2))
            (guard.PosX, guard.PosY, guard.Floor) = (center.X, center.Y, floor);

        // The button's rectangle, inside the card under 导出 SOP 摘要, is where DrawContainment (which
        // needs a graphics device) last drew it.
        var cordon = new Rectangle(body.X + 12, body.Y + 100, 200, 28);
        typeof(GameUi).GetField("_scpCordonBtnRect", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!.SetValue(ui, cordon);
        ClickGameUi(ui, world, build, cordon.Center.X, cordon.Center.Y);

        Assert.Equal("临时封锁圈部署已开始。", ui.StatusMessage);
        Assert.Single(world.ActiveIsolationZones);
    }

    [Fact]
    public void ShippedChangelog_HasAPageForTheGamesVersion()
    {
        // The launcher's build copies CHANGELOG.md beside it, and so beside these tests.
        Assert.True(ChangelogLoader.TryRead(out var markdown, out var path), path);
        var sections = MarkdownParser.SplitVersionSections(MarkdownParser.ParseBlocks(markdown));
        Assert.Contains(sections, s => s.Title == $"[{GameMetadata.Version}]" && s.Blocks.Any(b => b.Kind == MarkdownBlockKind.Bullet));
    }

    [Fact]
    public void LoadPanel_ListsEverySave_AndBackGoesBack()
    {
        var root = NewTempRoot();
        var world = new GameWorld();
        world.Bootstrap();
        world.StartNewGame();
        SaveManager.Save(world, SavePaths.Manual(root));
        SaveManager.Save(world, SavePaths.Quicksave(root));
        // Each autosave is also rotated into 自动备份 #001, #002: the fourth and fifth rows.
        SaveManager.Save(world, SavePaths.Autosave(root));
        SaveManager.Save(world, SavePaths.Autosave(root));
        var menu = new MainMenuScreen();
        menu.RefreshSlots(root);
        var paths = SaveManager.ListSlots(root).Select(slot => slot.Path).ToList();

        Assert.Equal(MainMenuAction.OpenLoadMenu, Click(menu, MainMenuMainLayout.Compute(ScreenWidth, ScreenHeight, true, true).Load.Center));
        // The centred 520-wide panel, 380 high for three rows and 80 more for each further one, here
        // 540 from its top clamp at 108: the rows from 56 below its top, 80 apart.
        for (var row = 0; row < 5; row++)
        {
            Assert.Equal(MainMenuAction.LoadSlot, Click(menu, new Point(640, 108 + 56 + 80 * row + 36)));
            Assert.Equal(paths[row], menu.PendingLoadPath);
        }

        // 返回 sits 20 in from the panel's left, 16 + 28 up from its bottom.
        Assert.Equal(MainMenuAction.Back, Click(menu, new Point(460, 108 + 540 - 30)));
    }

    [Fact]
    public void ImportExportPanel_ClickOnTheImportButtonsLowerPart_ImportsAndDoesNotExport()
    {
        var root = NewTempRoot();
        var world = new GameWorld();
        world.Bootstrap();
        world.StartNewGame();
        SaveManager.Save(world, SavePaths.Manual(root));
        var menu = new MainMenuScreen();
        menu.ConfigureSettings(root, GameSettings.CreateDefault(), () => { });
        menu.RefreshSlots(root);
        Click(menu, MainMenuMainLayout.Compute(ScreenWidth, ScreenHeight, true, true).Footer.ImportExport.Center);

        // 从 Import/ 导入 is drawn 96 to 136 below the top (220) of the centred 480 x 280 panel.
        Click(menu, new Point(640, 220 + 134));
        Assert.True(Directory.Exists(SaveImportExportHelper.GetImportDirectory(root)));
        Assert.False(Directory.Exists(SaveImportExportHelper.GetExportDirectory(root)));
    }

    [Fact]
    public void MobileLayout_ExpandedSheetOnAShortScreen_FitsAboveTheNav()
    {
        // 250 high leaves 186 above the 64 nav; its 85% (158) is less than the 180 minimum.
        var layout = FendeZa.UI.Mobile.MobileScreenLayout.Compute(800, 250, true, 0.5f, true);
        Assert.Equal(layout.BottomNav.Top, layout.BottomSheet.Bottom);
        Assert.Equal((int)(layout.BottomNav.Top * 0.85f), layout.BottomSheet.Height);
    }

    [Fact]
    public async Task AccountFields_BackspaceErasesAndTabMovesToPassword()
    {
        var root = NewTempRoot();
        var port = UpdateCheckTests.FreePort();
        Directory.CreateDirectory(Path.Combine(root, "meta"));
        File.WriteAllText(Path.Combine(root, "meta", "site_config.json"), $$"""{"siteBaseUrl": "http://127.0.0.1:{{port}}"}""");
        using var site = new HttpListener();
        site.Prefixes.Add($"http://127.0.0.1:{port}/");
        site.Start();
        var menu = new MainMenuScreen();
        menu.ConfigureAccount(new FoundationAccountService(root));
        Click(menu, MainMenuMainLayout.Compute(ScreenWidth, ScreenHeight, false, true).Footer.Account.Center);

        foreach (var character in "alicex\b\tsecret")
            menu.HandleTextInput(character);
        // 用户名密码登录 sits 180 below the top of the centred 480 x 540 account panel.
        Click(menu, new Point(640, 90 + 200));

        var login = (await site.GetContextAsync().WaitAsync(TimeSpan.FromSeconds(10))).Request;
        Assert.Equal("/api/user/login", login.Url!.AbsolutePath);
        var body = await new StreamReader(login.InputStream).ReadToEndAsync();
        Assert.Contains("\"username\":\"alice\"", body);
        Assert.Contains("\"password\":\"secret\"", body);
    }

    /// <summary>A new game's 收容 tab with the start site's SCP-999 selected by a click on its row.</summary>
    private static (GameWorld World, BuildController Build, GameUi Ui, Rectangle Body) ContainmentTabWithScp999Selected()
    {
        var world = new GameWorld();
        world.Bootstrap();
        world.StartNewGame();
        var build = new BuildController();
        var ui = new GameUi();
        ui.SetActiveTab(DepartmentTab.Containment);
        var body = LeftPanelBody();

        // The start site's SCP-999, the only catalog row, is drawn under 导出 SOP 摘要 (4 + 36) and SCP 目录 (18).
        ClickGameUi(ui, world, build, body.X + 100, body.Y + 58 + 5);
        Assert.Equal("已选择 SCP-999", ui.StatusMessage);
        return (world, build, ui, body);
    }

    private static Rectangle LeftPanelBody()
    {
        var shell = new DesktopUiShell();
        shell.RebuildLayout(1920, 1080);
        return shell.Layout.LeftTopContentBody;
    }

    /// <summary>A mod loader over an empty folder, which GameUi.Update takes.</summary>
    private static readonly ModLoader NoMods = new(NewTempRoot());

    /// <summary>A held click at (x, y) on the 1920 x 1080 game screen, over the frames in which GameUi sees it.</summary>
    private static void ClickGameUi(GameUi ui, GameWorld world, BuildController build, int x, int y)
    {
        var up = new MouseState(x, y, 0, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released);
        var down = new MouseState(x, y, 0, ButtonState.Pressed, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released);
        foreach (var (now, before) in new[] { (down, up), (up, down), (up, up) })
            ui.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1 / 60.0)), new FontSet(), 1920, 1080, now, before,
                world, build, NoMods, Rectangle.Empty, Matrix.Identity, () => { }, () => { }, () => { });
    }

    /// <summary>
    /// A password sign-in in the menu keeps the password as the cloud passphrase, so the session that
    /// a restarted game restores (it has no password) opens a save that was uploaded encrypted.
    /// </summary>
    [Fact]
    public async Task CloudSave_UploadedEncrypted_DownloadsAfterARestart()
    {
        var root = NewTempRoot();
        var plaintext = """{"version":1,"gameMinute":2880}""";
        // What an encrypted upload from alice (user u1, the site's salt) with password secret sends.
        var uploaded = CloudSaveCrypto.Encrypt(plaintext, CloudSaveCrypto.DeriveKey("u1", "salt", "secret"));
        using var site = AccountTests.WithSite(root, request => request switch
        {
            "POST /api/user/login" => $$"""{"id":"u1","username":"alice","sessionToken":"tok","expiresAt":"{{DateTime.UtcNow.AddHours(1):O}}"}""",
            "GET /api/game/cloud-key-salt" => """{"cloudKeySalt":"salt"}""",
            "GET /api/game/cloud/slots/0/download" => System.Text.Json.JsonSerializer.Serialize(new { content = uploaded }),
            _ => "{}",
        }, out _);
        var menu = new MainMenuScreen();
        menu.ConfigureAccount(new FoundationAccountService(root));
        menu.ConfigureSettings(root, GameSettings.CreateDefault(), () => { });
        Click(menu, MainMenuMainLayout.Compute(ScreenWidth, ScreenHeight, false, true).Footer.Account.Center);
        foreach (var character in "alice\tsecret")
            menu.HandleTextInput(character);
        Click(menu, new Point(640, 90 + 200));
        await AccountTests.WaitFor(() => new AccountSessionStore(root).Load() != null);

        var restarted = new RemoteCloudSaveProvider(new FoundationAccountService(root), root, encryptionEnabled: true);
        Assert.True(restarted.TryDownload("0", SavePaths.Manual(root)));
        Assert.Equal(plaintext, SaveFileWriter.ReadGameSave(SavePaths.Manual(root)));
    }

    /// <summary>
    /// Signed out, with three OAuth platforms listed, a click on the left part of 发送魔法链接 sends the
    /// link and leaves the panel open: neither 返回 nor an OAuth row lies under it.
    /// </summary>
    [Fact]
    public async Task AccountPanel_SendLinkClickedOnItsLeftPart_SendsTheLinkAndStaysOpen()
    {
        var root = NewTempRoot();
        using var site = AccountTests.WithSite(root, request => request == "GET /api/game/oauth/providers"
            ? """{"providers":[{"id":"a","label":"A"},{"id":"b","label":"B"},{"id":"c","label":"C"}]}"""
            : "{}", out var requests);
        var config = Path.Combine(root, "meta", "site_config.json");
        File.WriteAllText(config, File.ReadAllText(config).Replace("}", ", \"gameAuthSecret\": \"secret\"}"));
        var account = new FoundationAccountService(root);
        await account.RefreshOAuthProvidersAsync();
        Assert.Equal(3, account.OAuthProviders.Count);
        var menu = new MainMenuScreen();
        menu.ConfigureAccount(account);
        Click(menu, MainMenuMainLayout.Compute(ScreenWidth, ScreenHeight, false, true).Footer.Account.Center);
        foreach (var character in "\t\ta@b.c")
            menu.HandleTextInput(character);

        // 发送魔法链接 spans 340 to 372 below the top (90) of the centred 480 x 540 panel, from 20 in from its left (400).
        Assert.Equal(MainMenuAction.None, Click(menu, new Point(400 + 30, 90 + 356)));
        await AccountTests.WaitFor(() => { lock (requests) return requests.Contains("POST /api/game/magic-link/request"); });
        lock (requests)
            Assert.Contains("POST /api/game/magic-link/request", requests);
    }

    /// <summary>
    /// A signed-in start with no local save and no cached cloud copy, whose active slot holds a save,
    /// opens 云存档冲突 as FendeZaGame does; 使用云端 downloads the cloud save to the manual save path.
    /// </summary>
    [Fact]
    public void StartupConflict_WithNoLocalSave_OpensAndUseRemoteDownloads()
    {
        var root = NewTempRoot();
        var cloud = """{"version":1,"gameMinute":2880}""";
        using var site = AccountTests.SignedInWithSite(root, request => request switch
        {
            "GET /api/game/cloud/slots" => """{"slots":[{"slotIndex":0,"occupied":true}]}""",
            "GET /api/game/cloud/slots/0/download" => System.Text.Json.JsonSerializer.Serialize(new { content = cloud }),
            _ => "{}",
        }, out _);
        FendeZa.Core.Platform.CloudSaveProviderRegistry.Register(new RemoteCloudSaveProvider(new FoundationAccountService(root), root, encryptionEnabled: false));
        var menu = new MainMenuScreen();

        menu.SaveConflict.Open(FendeZa.Core.Platform.CloudSaveSyncHelper.TryDetectStartupConflict(root)!);
        // 使用云端: the second 140-wide button, 20 + 150 in from the centred 640 x 360 panel's left, 52 up from its bottom.
        Click(menu, new Point(320 + 170 + 70, 180 + 360 - 52 + 18));
        menu.ResolveConflict(menu.SaveConflict.PendingChoice, root);

        Assert.False(menu.SaveConflict.IsOpen);
        Assert.Equal(cloud, SaveFileWriter.ReadGameSave(SavePaths.Manual(root)));
    }

    private const int ScreenWidth = 1280;
    private const int ScreenHeight = 720;

    /// <summary>One menu frame in which the left button goes down at the point, as FendeZaGame updates it.</summary>
    private static MainMenuAction Click(MainMenuScreen menu, Point at) => menu.Update(new GameTime(), default, default,
        new MouseState(at.X, at.Y, 0, ButtonState.Pressed, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released),
        default, ScreenWidth, ScreenHeight);

    private static string FindUp(string relativePath)
    {
        for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir is not null; dir = dir.Parent)
        {
            var candidate = Path.Combine(dir.FullName, relativePath);
            if (File.Exists(candidate))
                return candidate;
        }

        throw new FileNotFoundException(relativePath);
    }

    /// <summary>Desktop answers for the few platform questions settings ask.</summary>
    private sealed class DesktopLikePlatform : IPlatformServices
    {
        public bool IsMobile => false;
        public bool SupportsExternalMods => true;
        public bool UseStaticMods => false;
        public bool SkipAutoUpdate => true;
        public string GameDataRoot => Path.GetTempPath();
        public Task RunStartupSequenceAsync(Action<string> reportStatus, CancellationToken cancellationToken = default) => Task.CompletedTask;
        public (int X, int Y, int Right, int Bottom) GetSafeAreaInsets() => (0, 0, 0, 0);
        public (int Width, int Height)? TryGetDisplaySize() => null;
        public void OpenUrl(string url) { }
        public PlatformAlertResult ShowAlert(string message, string title, bool yesNo = false) => default;
        public byte[]? TryLoadBundledFont(string fileName) => null;
    }
}
