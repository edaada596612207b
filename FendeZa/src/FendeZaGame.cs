/*
 * Runs the game's MonoGame loop as a four-phase state machine (Startup, MainMenu, Loading,
 * Playing), driven from Update and Draw over one shared GameWorld. Initialize creates the account,
 * cloud and mod services and loads settings. LoadContent then builds the GPU resources, audio and
 * UI callbacks that depend on those services, so it must run after Initialize. Startup and session
 * loading run on background tasks that report through volatile fields, and the main thread polls
 * those fields each frame, switching phase only once a task has flagged that it is done. In
 * Playing, input passes through a fixed priority chain (co-op overlay, confirm dialog, Escape, key
 * bindings, UI chrome, map) before the simulation and the per-system updates run.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FendeZa;
using FendeZa.Audio;
using FendeZa.Core;
using FendeZa.Core.Build;
using FendeZa.Core.Containment;
using FendeZa.Core.Events;
using FendeZa.Core.Modding;
using FendeZa.Core.Mtf;
using FendeZa.Modding;
using FendeZa.Core.Save;
using FendeZa.Core.Simulation;
using FendeZa.Input;
using FendeZa.Rendering;
using FendeZa.Settings;
using FendeZa.Core.Platform;
using FendeZa.Platform;
using FendeZa.Platform.Account;
using FendeZa.Platform.Multiplayer.Coop;
using FendeZa.Platform.Multiplayer;
using FendeZa.UI;
using FendeZa.UI.Layout;
using FendeZa.Multiplayer;

namespace FendeZa;

/// <summary>
/// Owns every long-lived subsystem of a running game. All of them are created once and reused
/// across sessions, so returning to the menu and starting again resets their state by hand rather
/// than recreating them.
/// </summary>
public sealed class FendeZaGame : Game
{
    /// <summary>
    /// Minimum gap in game days between autosaves. TryAutoSave fires when GameDay reaches
    /// _lastAutoSavedDay + 2, so a game last autosaved on day 4 saves again on day 6.
    /// </summary>
    private const int AutoSaveIntervalDays = 2;

    private readonly GraphicsDeviceManager _graphics;
    private SpriteBatch? _spriteBatch;
    private Texture2D? _pixel;
    private FontSet _fonts = new FontSet();
    private readonly GameWorld _world = new GameWorld();
    private readonly SimulationEngine _simulation = new SimulationEngine();
    private readonly GridCamera _camera = new GridCamera();
    private readonly BuildController _buildController = new BuildController();
    private readonly ZonePaintController _zonePaint = new ZonePaintController();
    private readonly GameUi _ui = new GameUi();
    private readonly MainMenuScreen _mainMenu = new MainMenuScreen();
    private readonly StartupScreen _startupScreen = new StartupScreen();
    private readonly ConfirmDialog _returnMenuConfirm = new ConfirmDialog();
    private readonly TutorialOverlay _tutorial = new TutorialOverlay();
    /// <summary>
    /// Assigned in LoadContent. Update and the tutorial callbacks only use it after content has
    /// loaded.
    /// </summary>
    private TutorialHostActions _tutorialActions = default!;
    private readonly MapInteractionController _mapInteraction = new MapInteractionController();
    private readonly VisualSettings _visualSettings = new VisualSettings();
    private GameSettings _gameSettings = GameSettings.CreateDefault();
    /// <summary>
    /// The map renderer and the other nullable GPU-backed helpers below are created in LoadContent.
    /// Update and Draw dereference them with ! on the assumption that LoadContent has already run.
    /// </summary>
    private MapRenderer? _mapRenderer;
    private ModLoader? _modLoader;
    private ModDevContentWatcher? _modDevWatcher;
    private MarkerTextureCache? _markerTextures;
    private ScreenEffects? _screenEffects;
    private RenderPipeline? _renderPipeline;
    private Matrix _mapTransform = Matrix.Identity;
    private string _gameRoot = string.Empty;
    /// <summary>
    /// Starts at -1 so that the first positive effective scale differs from it by more than the
    /// 0.01 threshold in UpdateVisualScale.
    /// </summary>
    private float _lastFontScale = -1f;
    /// <summary>
    /// Keyboard and mouse states from the previous frame, used for edge detection (pressed now,
    /// released before). Every branch of Update stores them at the end of the frame.
    /// </summary>
    private KeyboardState _prevKeyboard;
    private MouseState _prevMouse;
    private GamePhase _phase = GamePhase.MainMenu;
    /// <summary>
    /// Mouse state after mobile touch translation. Draw receives no input of its own, so it reads
    /// this for the cursor position and the build preview.
    /// </summary>
    private MouseState _lastMouse;
    private bool _startupWorkStarted;
    /// <summary>
    /// Volatile because the background startup task sets it and the main thread polls it in
    /// UpdateStartup.
    /// </summary>
    private volatile bool _startupComplete;
    private string _startupStatus = "正在启动…";
    /// <summary>
    /// This field and the session-load fields after it are written by RunSessionLoadWork on a
    /// thread-pool thread. The Loading phase reads them on the main thread for the progress bar and
    /// for the phase switch.
    /// </summary>
    private volatile float _sessionLoadProgress;
    private volatile bool _sessionLoadComplete;
    private volatile bool _sessionLoadFailed;
    private volatile string _sessionLoadStatus = "正在准备…";
    private bool _sessionLoadWorkStarted;
    /// <summary>
    /// Seconds the loading screen must still stay visible. BeginSessionLoad sets it to 0.75 and
    /// BeginMultiplayerSession to 0.5, and UpdateLoading counts it down by the frame time.
    /// </summary>
    private float _sessionLoadMinDisplayRemaining;
    private SessionLoadKind _sessionLoadKind;
    private string? _sessionLoadPath;
    /// <summary>
    /// Difficulty for the next new game. It is copied from the menu only when a profile or
    /// daily-challenge start is chosen; a plain single-player start reuses whatever value it
    /// already holds.
    /// </summary>
    private DifficultyProfile _pendingDifficultyProfile = DifficultyProfile.CreateDefault();
    private bool _pendingScp001Campaign;
    /// <summary>
    /// Mods are loaded into the world once per process. This flag keeps RunSessionLoadWork from
    /// loading them again on later sessions.
    /// </summary>
    private bool _modsLoaded;
    /// <summary>
    /// Game day of the last autosave, or of session start. FinishSessionLoad sets it to the loaded
    /// or new world's current day, so a fresh session waits a full interval before its first
    /// autosave.
    /// </summary>
    private int _lastAutoSavedDay;
    /// <summary>
    /// Pause state recorded when the return-to-menu dialog opens, so that cancelling restores it
    /// instead of leaving the game paused.
    /// </summary>
    private bool _wasPausedBeforeConfirm;
    private readonly MapLabelCollector _mapLabels = new MapLabelCollector();
    private readonly MobileInputRouter _mobileInput = new();
    /// <summary>
    /// Last cell painted during a zone-paint drag. The (-1,-1) sentinel matches no real cell, so
    /// the first cell under the pointer always paints.
    /// </summary>
    private Point _lastZonePaintCell = new(-1, -1);
    /// <summary>
    /// Floor that was in view on the previous frame. SyncMapSelectionToViewFloor compares it with
    /// the current floor to drop selections that belong to a floor no longer shown.
    /// </summary>
    private SiteFloor? _trackedViewFloor;
    private ModTextureCache? _modTextures;
    private CassieAudio? _cassieAudio;
    private CassieVoiceService? _cassieVoice;
    private AtmosphereAudioService? _atmosphereAudio;
    private GateDoorAudioService? _gateDoorAudio;
    private CloudSyncService? _cloudSync;
    private GameStatsSyncService? _statsSync;
    private FendeZa.Settings.GameSettingsSyncService? _settingsSync;
    /// <summary>
    /// Makes the cloud bootstrap in PumpDeferredCloudBootstrap run at most once per process.
    /// </summary>
    private bool _cloudBootstrapScheduled;
    /// <summary>
    /// Set by the background settings pull. The settings are then applied on the main thread in the
    /// next frame, because ApplyGameSettings touches the graphics device.
    /// </summary>
    private volatile bool _pendingApplySettingsFromCloud;
    /// <summary>
    /// Conflict found by the background cloud check, handed to the main thread through
    /// _pendingCloudConflictLock. It is read and cleared in one locked step.
    /// </summary>
    private CloudSaveConflict? _pendingCloudConflict;
    private readonly object _pendingCloudConflictLock = new();
    private readonly CassieQuickPadOverlay _cassieQuickPad = new();
    private readonly UiHitTest _quickPadHit = new UiHitTest();
    private readonly CoopSessionHud _coopHud = new();
    private MultiplayerSession? _multiplayerSession;
    private MultiplayerWorldBridge? _multiplayerBridge;
    private CoopActionGate? _coopGate;
    private ServerListEntry? _multiplayerServer;

    public FendeZaGame()
    {
        // GraphicsDeviceManager must be created in the constructor so that the base Game can
        // create the device before Initialize. The preferred 1920x1080 back buffer is later
        // overridden by GraphicsSettingsApplier.
        _graphics = new GraphicsDeviceManager(this);
        Content.RootDirectory = "Content";
        IsMouseVisible = true;
        Window.Title = GameMetadata.DisplayTitle;
        _graphics.PreferredBackBufferWidth = 1920;
        _graphics.PreferredBackBufferHeight = 1080;
        // On exit the handler copies the sync services into locals and starts a fire-and-forget
        // task that tries a cloud sync and then a stats sync. Each sync has its own catch, so a
        // failed cloud sync does not stop the stats sync. The handler does not wait for the task,
        // so NotifyGameExiting runs as soon as the task is queued.
        Exiting += (_, _) =>
        {
            var cloud = _cloudSync;
            var stats = _statsSync;
            Task.Run(() =>
            {
                try
                {
                    cloud?.TrySyncNow(CloudSyncService.SyncReason.Exit);
                }
                catch
                {
                    // exit sync is best-effort
                }

                try
                {
                    stats?.TrySyncNow();
                }
                catch
                {
                    // stats sync is best-effort
                }
            });
            GamePlatform.NotifyGameExiting();
        };
    }

    /// <summary>
    /// Builds the non-GPU services in dependency order. The mod loader must exist before the dev
    /// watcher, and settings and the account must be loaded before the sync services, whose lambdas
    /// read them. ApplyGameSettings runs before base.Initialize, so GetScreenSize has to handle a
    /// device that is not yet usable.
    /// </summary>
    protected override void Initialize()
    {
        _gameRoot = GamePlatform.GameDataRoot;
        GamePlatform.NotifyGameStarting();
        // Only mobile starts in the Startup phase. On desktop _phase keeps its MainMenu default,
        // so the platform startup sequence in UpdateStartup runs on mobile only.
        if (GamePlatform.IsMobile)
        {
            _phase = GamePhase.Startup;
            MobileLayout.SidebarExpanded = false;
        }

        BuiltInModBootstrap.EnsureModsDirectory(_gameRoot);
        _modLoader = new ModLoader(_gameRoot);
        _modLoader.Discover();
        // The watcher receives lambdas rather than values. Because _gameSettings is replaced a few
        // lines below by the stored settings, the watcher always reads the current instance.
        _modDevWatcher = new ModDevContentWatcher(
            _modLoader,
            () => _world,
            () => _gameSettings,
            OnModContentReloaded);
        _ui.ConfigureModDev(ReloadMods, () => _modDevWatcher?.RefreshWatchers());
        _world.Bootstrap();
        // Replaces the default settings created at field initialisation. Everything configured
        // after this line sees the stored values.
        _gameSettings = GameSettingsStore.Load(_gameRoot);
        var account = AccountServices.Initialize(_gameRoot);
        AccountUrlOpener.Open = GamePlatform.OpenUrl;
        _statsSync = new GameStatsSyncService(_gameRoot, () => account.IsLoggedIn, account);
        _settingsSync = new FendeZa.Settings.GameSettingsSyncService(
            _gameRoot,
            () => account.IsLoggedIn,
            account,
            () => _gameSettings,
            ApplyGameSettings);
        // The third callback runs the stats and settings syncs whenever a cloud sync triggers it.
        // Both services are assigned just above, so the lambda never sees them null.
        _cloudSync = new CloudSyncService(_gameRoot, () => account.IsLoggedIn, () => _gameSettings.CloudSyncEnabled, () =>
        {
            _statsSync.TrySyncNow();
            _settingsSync.TrySyncNow();
        });
        _mainMenu.ConfigureAccount(account);
        _mainMenu.ConfigureStatsSync(_statsSync);
        _mainMenu.ConfigureSettingsSync(_settingsSync);
        _mainMenu.RefreshAccountProviders();
        // Relayed callbacks are first moved into the queue, and one is handled here so that a
        // login that launched the game is processed before the menu shows. Any others are drained
        // each frame by ProcessPendingAuthCallbacks.
        AuthCallbackQueue.DrainRelayed();
        if (AuthCallbackQueue.TryDequeue(out var pendingAuthCallback))
        {
            _mainMenu.TryHandleAuthCallback(pendingAuthCallback);
        }

        if (account.IsLoggedIn)
        {
            account.RefreshProfileAsync();
            // The remote save provider is registered only if the account is already logged in at
            // launch. The encryption flag is read once, from the settings loaded above.
            CloudSaveProviderRegistry.Register(
                new Platform.Account.RemoteCloudSaveProvider(account, _gameRoot, _gameSettings.CloudEncryptionEnabled));
        }

        if (GamePlatform.IsMobile)
        {
            // On mobile, achievements go to a no-op service, so tracking calls have no platform
            // effect.
            SteamAchievementTracker.Initialize(_gameRoot, NoOpAchievementService.Instance);
        }
        Window.ClientSizeChanged += OnClientSizeChanged;
        // Applies the loaded resolution and display mode once and subscribes to resize events just
        // before, so any later window change rescales the UI.
        ApplyGameSettings();
        _mainMenu.ConfigureSettings(_gameRoot, _gameSettings, ApplyGameSettings);
        _mainMenu.RefreshSlots(_gameRoot);
        Window.TextInput += OnWindowTextInput;
        base.Initialize();
    }

    /// <summary>
    /// Typed characters reach only the main menu (for its text fields). The Playing phase gets
    /// keyboard input through polled state instead.
    /// </summary>
    private void OnWindowTextInput(object? sender, TextInputEventArgs e)
    {
        if (_phase == GamePhase.MainMenu)
        {
            _mainMenu.HandleTextInput(e.Character);
        }
    }

    /// <summary>
    /// On mobile a resize re-applies all graphics settings, which also re-measures the size. On
    /// desktop only the UI scale and fonts are refreshed.
    /// </summary>
    private void OnClientSizeChanged(object? sender, EventArgs e)
    {
        if (GamePlatform.IsMobile)
        {
            ApplyGameSettings();
            return;
        }

        UpdateVisualScale(forceFontRefresh: true);
    }

    /// <summary>
    /// Resolves the usable screen size through three fallbacks. First the live back buffer if both
    /// sides are positive; then, on mobile, the preferred size; otherwise the size derived from
    /// settings. For example, a 0x0 back buffer on desktop falls through to
    /// GraphicsSettingsApplier.ResolveBackBufferSize.
    /// </summary>
    private (int Width, int Height) GetScreenSize()
    {
        if (GraphicsDevice is { } gd)
        {
            var pp = gd.PresentationParameters;
            if (pp.BackBufferWidth > 0 && pp.BackBufferHeight > 0)
            {
                return (pp.BackBufferWidth, pp.BackBufferHeight);
            }
        }

        if (GamePlatform.IsMobile && _graphics.PreferredBackBufferWidth > 0 && _graphics.PreferredBackBufferHeight > 0)
        {
            return (_graphics.PreferredBackBufferWidth, _graphics.PreferredBackBufferHeight);
        }

        return GraphicsSettingsApplier.ResolveBackBufferSize(_gameSettings);
    }

    /// <summary>
    /// Pushes settings to the graphics device and then refreshes the UI scale. It is called at
    /// startup, on mobile resizes, after a cloud settings pull and by the settings sync service.
    /// </summary>
    private void ApplyGameSettings()
    {
        GraphicsSettingsApplier.Apply(this, _graphics, _gameSettings);
        // In borderless fullscreen the real size comes from the display, so the measured size is
        // written back into settings. If the settings say 1920x1080 and the back buffer reports
        // 2560x1440, Width and Height become 2560 and 1440.
        if (_gameSettings.DisplayMode == FendeZa.Settings.DisplayMode.BorderlessFullscreen)
        {
            var (measuredW, measuredH) = GetScreenSize();
            _gameSettings.Width = measuredW;
            _gameSettings.Height = measuredH;
        }

        UpdateVisualScale(forceFontRefresh: true);
    }

    /// <summary>
    /// Called at the start of every phase's Update and of the non-playing Draw branches. It keeps
    /// UiScale and the mobile safe area current each frame, but rebuilds fonts only when forced or
    /// when the effective scale moves by more than 0.01, because a rebuild is costly.
    /// </summary>
    private void UpdateVisualScale(bool forceFontRefresh = false)
    {
        var (sw, sh) = GetScreenSize();
        if (GamePlatform.IsMobile)
        {
            MobileSafeArea.UpdateFromPlatform(sw, sh);
        }

        UiScale.Update(sw, sh, _gameSettings.UiScalePercent);

        if (forceFontRefresh || MathF.Abs(_lastFontScale - UiScale.Effective) > 0.01f)
        {
            _lastFontScale = UiScale.Effective;
            _fonts = FontManager.Refresh();
            if (GraphicsDevice is not null)
            {
                // Masks depend on the device, so they are skipped when the device is not yet
                // there, such as during the ApplyGameSettings call inside Initialize.
                UiRenderer.EnsureMasks(GraphicsDevice);
            }
        }
    }

    /// <summary>
    /// Creates everything that needs the GraphicsDevice and wires UI callbacks back into this
    /// class. The 1x1 white pixel made here is shared by every screen, dialog and overlay for
    /// drawing solid rectangles.
    /// </summary>
    protected override void LoadContent()
    {
        _spriteBatch = new SpriteBatch(GraphicsDevice);
        _pixel = new Texture2D(GraphicsDevice, 1, 1);
        _pixel.SetData(new[] { Color.White });
        UpdateVisualScale(forceFontRefresh: true);
        UiRenderer.EnsureMasks(GraphicsDevice);
        _ui.Initialize(_pixel!);
        _ui.InitializeRendering(GraphicsDevice);
        _ui.SetGameSettings(_gameSettings);
        _ui.OnFocusRoom = FocusRoom;
        _ui.OnFocusGrid = FocusGrid;
        // After a settings change in game, the settings are persisted, the new values and voice
        // locale are pushed to the CASSIE voice, the voice is re-registered with the UI, and fonts
        // are rebuilt for a possibly new UI scale.
        _ui.OnSettingsChanged = () =>
        {
            GameSettingsStore.Save(_gameRoot, _gameSettings);
            _cassieVoice?.UpdateSettings(_gameSettings);
            _cassieVoice?.ReinitializeLocale(_gameSettings.CassieVoiceLocale);
            _ui.SetCassieVoice(_cassieVoice, _gameSettings);
            UpdateVisualScale(forceFontRefresh: true);
        };
        _ui.OnMobileQuickSave = QuickSave;
        _ui.OnMobileExit = OpenReturnMenuConfirm;
        _mainMenu.Initialize(_pixel!);
        _startupScreen.Initialize(_pixel!);
        _returnMenuConfirm.Initialize(_pixel!);
        _tutorial.Initialize(_pixel!);
        // Lets tutorial steps drive the host: switch the UI tab, or arm the build controller with
        // the standard corridor so that the player can place it straight away.
        _tutorialActions = new TutorialHostActions
        {
            SwitchTab = tab => _ui.SetActiveTab(tab),
            PrepareCorridorBuild = () => _buildController.SelectBuild("corridor.standard", isCorridor: true),
        };
        _ui.SetTutorial(_tutorial, _tutorialActions);
        _mapInteraction.Initialize(_pixel!);
        _mapRenderer = new MapRenderer(GraphicsDevice!);
        _markerTextures = new MarkerTextureCache();
        _markerTextures.Initialize(GraphicsDevice!);
        _screenEffects = new ScreenEffects(_pixel!);
        _screenEffects.Initialize(GraphicsDevice!);
        _renderPipeline = new RenderPipeline(GraphicsDevice!, _spriteBatch, _pixel!);
        _renderPipeline.Initialize();
        _modTextures = new ModTextureCache(GraphicsDevice!);
        _cassieAudio = new CassieAudio();
        _cassieAudio.Initialize();
        _cassieVoice = new CassieVoiceService();
        _cassieVoice.Configure(_gameRoot, _gameSettings);
        _atmosphereAudio = new AtmosphereAudioService();
        _atmosphereAudio.Initialize();
        // Lets the atmosphere mix react to CASSIE alerts, so the CASSIE audio must be initialised
        // first.
        _atmosphereAudio.SetAlertMixSource(_cassieAudio);
        _gateDoorAudio = new GateDoorAudioService();
        _gateDoorAudio.Initialize();
        _ui.SetModTextures(_modTextures);
        _ui.SetMarkerTextures(_markerTextures);
        _ui.SetVisualSettings(_visualSettings);
        _ui.SetCassieAudio(_cassieAudio);
        _ui.SetCassieVoice(_cassieVoice, _gameSettings);
        _ui.SetAtmosphereAudio(_atmosphereAudio);
        _ui.SetZonePaintController(_zonePaint);

        // Mobile re-applies settings here because the back buffer has a real size only once the
        // device exists, which lets the borderless measurement and the safe area use true
        // dimensions.
        if (GamePlatform.IsMobile)
        {
            ApplyGameSettings();
        }
    }

    /// <summary>
    /// Releases the account services and audio before base cleanup. Atmosphere audio is stopped
    /// before it is disposed.
    /// </summary>
    protected override void UnloadContent()
    {
        AccountServices.Shutdown();
        _atmosphereAudio?.Stop();
        _atmosphereAudio?.Dispose();
        _gateDoorAudio?.Dispose();
        _cassieAudio?.Dispose();
        _cassieVoice?.Dispose();
        _renderPipeline?.Dispose();
        base.UnloadContent();
    }

    /// <summary>
    /// Each frame runs the tasks shared by all phases first (platform tick, auth callbacks,
    /// deferred cloud work, input read and mobile translation), then the update for the current
    /// phase. Every branch stores the current input as previous before returning, so edge detection
    /// compares consecutive frames.
    /// </summary>
    protected override void Update(GameTime gameTime)
    {
        GamePlatform.NotifyGameTick();
        ProcessPendingAuthCallbacks();
        PumpDeferredCloudBootstrap();
        var kb = Keyboard.GetState();
        var mouse = Mouse.GetState();
        // On mobile, touch input is turned into a synthetic mouse state, so all later code can
        // treat taps as clicks. The keyboard state is passed by ref but not replaced here.
        ApplyMobileInput(gameTime, ref kb, ref mouse);
        _lastMouse = mouse;

        if (_phase is GamePhase.Startup)
        {
            UpdateStartup();
            _prevKeyboard = kb;
            _prevMouse = mouse;
            base.Update(gameTime);
            return;
        }

        if (_phase is GamePhase.MainMenu)
        {
            UpdateMainMenu(gameTime, kb, mouse);
            _prevKeyboard = kb;
            _prevMouse = mouse;
            base.Update(gameTime);
            return;
        }

        if (_phase is GamePhase.Loading)
        {
            UpdateLoading(gameTime);
            _prevKeyboard = kb;
            _prevMouse = mouse;
            base.Update(gameTime);
            return;
        }

        UpdatePlaying(gameTime, kb, mouse);
        _prevKeyboard = kb;
        _prevMouse = mouse;
        base.Update(gameTime);
    }

    /// <summary>
    /// Starts the platform startup sequence once on a thread-pool task, then waits frame by frame
    /// for it to finish. The finally block sets the completion flag even when the sequence throws
    /// (the catch only swaps the status text), so the game always moves on to the main menu.
    /// </summary>
    private void UpdateStartup()
    {
        UpdateVisualScale();
        if (!_startupWorkStarted)
        {
            _startupWorkStarted = true;
            _ = Task.Run(async () =>
            {
                try
                {
                    await GamePlatform.RunStartupSequenceAsync(
                        status => _startupStatus = status).ConfigureAwait(false);
                }
                catch (Exception)
                {
                    _startupStatus = "正在进入游戏…";
                }
                finally
                {
                    _startupComplete = true;
                }
            });
        }

        if (!_startupComplete)
        {
            return;
        }

        // The mobile layout is prepared once, on the frame that leaves Startup, before the menu
        // first draws.
        if (GamePlatform.IsMobile)
        {
            _ui.PrepareMobileLayout();
        }

        _phase = GamePhase.MainMenu;
    }

    /// <summary>
    /// Drains every queued auth callback into the menu, so several callbacks arriving in one frame
    /// are all handled in that frame.
    /// </summary>
    private void ProcessPendingAuthCallbacks()
    {
        while (AuthCallbackQueue.TryDequeue(out var uri))
        {
            _mainMenu.TryHandleAuthCallback(uri);
        }
    }

    /// <summary>
    /// Runs every frame. It applies settings the background pull fetched, opens any save conflict
    /// it found, and on its first call starts that background work. Graphics and UI changes stay on
    /// the main thread; the worker only sets a volatile flag or a lock-guarded field.
    /// </summary>
    private void PumpDeferredCloudBootstrap()
    {
        if (_pendingApplySettingsFromCloud)
        {
            _pendingApplySettingsFromCloud = false;
            ApplyGameSettings();
        }

        // The conflict is taken and cleared in one locked step, so the worker cannot write between
        // read and clear and the dialog opens only once per conflict.
        CloudSaveConflict? conflict;
        lock (_pendingCloudConflictLock)
        {
            conflict = _pendingCloudConflict;
            _pendingCloudConflict = null;
        }

        if (conflict is not null)
        {
            _mainMenu.SaveConflict.Open(conflict);
        }

        // The bootstrap is scheduled only once and only after Initialize has created the settings
        // sync service.
        if (_cloudBootstrapScheduled || _settingsSync is null)
        {
            return;
        }

        _cloudBootstrapScheduled = true;
        var root = _gameRoot;
        var settingsSync = _settingsSync;
        // The settings pull and the conflict check have separate catches, so a failed settings
        // pull still lets the conflict check run. The game root and sync service are copied into
        // locals before the task is queued.
        _ = Task.Run(() =>
        {
            try
            {
                if (settingsSync.TryPullRemoteIfNewer())
                {
                    _pendingApplySettingsFromCloud = true;
                }
            }
            catch
            {
                // startup settings pull is best-effort
            }

            try
            {
                var found = CloudSaveSyncHelper.TryDetectStartupConflict(root);
                if (found is not null)
                {
                    lock (_pendingCloudConflictLock)
                    {
                        _pendingCloudConflict = found;
                    }
                }
            }
            catch
            {
                // startup cloud pull is best-effort
            }
        });
    }

    /// <summary>
    /// Escape works in layers: it closes an open overlay first, then steps back from a sub-view,
    /// and quits the game only from the top view.
    /// </summary>
    private void UpdateMainMenu(GameTime gameTime, KeyboardState kb, MouseState mouse)
    {
        UpdateVisualScale();
        if (kb.IsKeyDown(Keys.Escape) && _prevKeyboard.IsKeyUp(Keys.Escape))
        {
            if (_mainMenu.TryCloseOverlay())
            {
                return;
            }

            if (_mainMenu.IsOnSubView)
            {
                _mainMenu.GoBack();
            }
            else
            {
                Exit();
            }
        }

        var (screenWidth, screenHeight) = GetScreenSize();
        var action = _mainMenu.Update(gameTime, kb, _prevKeyboard, mouse, _prevMouse, screenWidth, screenHeight);
        // Cloud and stats sync timers are ticked only here, so, within this class, their periodic
        // work advances only while the main menu is up.
        _cloudSync?.Tick(gameTime.ElapsedGameTime);
        _statsSync?.Tick(gameTime.ElapsedGameTime);
        // A conflict choice made in the dialog is resolved here, against the local saves in the
        // game root.
        var resolution = _mainMenu.SaveConflict.PendingChoice;
        if (resolution != SaveConflictChoice.None)
        {
            _mainMenu.ResolveConflict(resolution, _gameRoot);
        }
        switch (action)
        {
            case MainMenuAction.StartNewGameWithProfile:
            case MainMenuAction.StartDailyChallenge:
                // The profile is cloned so that later edits in the menu cannot change the
                // difficulty of the game being loaded.
                _pendingDifficultyProfile = _mainMenu.PendingDifficultyProfile.Clone();
                BeginSessionLoad(SessionLoadKind.NewGame, path: null);
                break;
            case MainMenuAction.StartSinglePlayer:
                BeginSessionLoad(SessionLoadKind.NewGame, path: null);
                break;
            case MainMenuAction.ContinueGame:
                // If no slot qualifies, the action does nothing and the menu stays up.
                var continueSlot = SaveManager.FindBestContinueSlot(_gameRoot);
                if (continueSlot is not null)
                {
                    BeginSessionLoad(SessionLoadKind.LoadFromMenu, continueSlot.Path);
                }
                break;
            case MainMenuAction.LoadSlot:
                if (_mainMenu.PendingLoadPath is { } loadPath)
                {
                    BeginSessionLoad(SessionLoadKind.LoadFromMenu, loadPath);
                }
                break;
            case MainMenuAction.Quit:
                Exit();
                break;
            case MainMenuAction.StartMultiplayerCoop:
                BeginMultiplayerSession();
                break;
        }
    }

    /// <summary>
    /// Order matters: co-op polling, then the disconnect overlay (which blocks everything else),
    /// votes, the confirm dialog, Escape, key bindings, saves, camera, UI input, map input, UI
    /// update, tutorial, and finally simulation and world systems.
    /// </summary>
    private void UpdatePlaying(GameTime gameTime, KeyboardState kb, MouseState mouse)
    {
        UpdateVisualScale();
        _multiplayerBridge?.Poll();
        // Once the session reports it is disconnected, the overlay takes over the whole frame, so
        // neither the simulation nor any input other than Escape runs until the player leaves.
        if (_multiplayerSession is not null && !_multiplayerSession.IsConnected)
        {
            _coopHud.ShowDisconnectOverlay = true;
        }
        if (_coopHud.ShowDisconnectOverlay)
        {
            if (kb.IsKeyDown(Keys.Escape) && _prevKeyboard.IsKeyUp(Keys.Escape))
            {
                TeardownMultiplayerSession();
                _phase = GamePhase.MainMenu;
                _mainMenu.LeaveMultiplayerAndReturn();
            }

            return;
        }
        // Vote keys are read before the confirm-dialog check, so a vote can still be cast while
        // the return dialog is open.
        if (_coopHud.ActiveVote is not null && _coopGate is not null)
        {
            if (kb.IsKeyDown(Keys.Y) && _prevKeyboard.IsKeyUp(Keys.Y))
            {
                _coopGate.CastVote(_coopHud.ActiveVote.VoteId, yes: true);
            }

            if (kb.IsKeyDown(Keys.N) && _prevKeyboard.IsKeyUp(Keys.N))
            {
                _coopGate.CastVote(_coopHud.ActiveVote.VoteId, yes: false);
            }
        }
        if (_returnMenuConfirm.IsOpen)
        {
            UpdateReturnMenuConfirm(kb, mouse);
            return;
        }

        // Escape, or the mobile back button, closes the top-most transient layer first (mail
        // reader, expanded mobile sheet, context menu). It opens the return dialog only when none
        // of them was open.
        if (_mobileInput.BackPressed || (kb.IsKeyDown(Keys.Escape) && _prevKeyboard.IsKeyUp(Keys.Escape)))
        {
            if (_ui.TryCloseMailReader(_world))
            {
                return;
            }

            if (GamePlatform.IsMobile && _ui.MobileShell.BottomSheet.IsExpanded)
            {
                _ui.MobileShell.BottomSheet.Close();
                _ui.MobileShell.BottomNav.CloseMoreMenu();
                return;
            }

            if (_mapInteraction.ContextMenu.IsOpen)
            {
                _mapInteraction.ContextMenu.Close();
                return;
            }

            OpenReturnMenuConfirm();
            return;
        }

        // In co-op, pausing is a request sent to the session rather than a local toggle, and the
        // tutorial is not told. Solo play flips the pause flag directly.
        if (_gameSettings.KeyBindings.IsPressed(kb, _prevKeyboard, _gameSettings.KeyBindings.Pause))
        {
            if (_coopGate is not null)
            {
                _coopGate.SubmitCommand("pause_request", payload: null);
            }
            else
            {
                _world.IsPaused = !_world.IsPaused;
                _tutorial.OnPauseToggled(_world, _tutorialActions);
            }
        }

        if (_gameSettings.KeyBindings.IsPressed(kb, _prevKeyboard, _gameSettings.KeyBindings.RotateBuild))
        {
            _buildController.Rotate();
        }

        if (_gameSettings.KeyBindings.IsPressed(kb, _prevKeyboard, _gameSettings.KeyBindings.MonitoringWall))
        {
            _ui.ToggleMonitoringWall(_world);
        }

        if (_gameSettings.KeyBindings.IsPressed(kb, _prevKeyboard, _gameSettings.KeyBindings.MapLayer))
        {
            _ui.CycleMapLayer(_world);
        }

        if (_gameSettings.KeyBindings.IsPressed(kb, _prevKeyboard, _gameSettings.KeyBindings.IncidentTimeline))
        {
            _ui.ToggleIncidentTimeline(_world);
        }

        if (_gameSettings.KeyBindings.IsPressed(kb, _prevKeyboard, _gameSettings.KeyBindings.RoomRiskPanel))
        {
            _ui.SetActiveTab(DepartmentTab.Briefing);
            _ui.ToggleRoomRiskPanel();
        }

        if (_gameSettings.KeyBindings.IsPressed(kb, _prevKeyboard, _gameSettings.KeyBindings.ResearchGraph))
        {
            _ui.SetActiveTab(DepartmentTab.Research);
            _ui.ToggleResearchDependencyOverlay(_world);
        }

        if (_gameSettings.KeyBindings.IsPressed(kb, _prevKeyboard, _gameSettings.KeyBindings.MapBookmarks))
        {
            _ui.SetActiveTab(DepartmentTab.Briefing);
            _ui.ToggleMapBookmarkPanel();
        }

        // The hot reload key works only in ModDev mode; ReloadMods checks the same setting again.
        if (_gameSettings.ModDevMode &&
            _gameSettings.KeyBindings.IsPressed(kb, _prevKeyboard, _gameSettings.KeyBindings.ModDevReload))
        {
            ReloadMods();
            _ui.SetStatus("ModDev：已热重载全部模组（F9）", duration: 4f);
        }

        // Both save paths run before the camera and simulation updates, so they store the world as
        // it stood at the end of the previous frame.
        HandleQuickSave(kb);
        TryAutoSave();

        var (screenWidth, screenHeight) = GetScreenSize();
        var mapViewport = GetMapViewport();
        var mobile = GamePlatform.IsMobile ? _mobileInput : null;
        // True when the pointer is over UI that consumes the wheel, so scrolling a panel does not
        // also zoom the map.
        var blocksZoom = _ui.BlocksMapScrollWheel(screenWidth, screenHeight, mouse.Position);
        // A pan delta is passed only while a touch pan is in progress. Pinch zoom defaults to 1
        // (no change) on desktop or with no pinch.
        _camera.Update(
            gameTime,
            kb,
            _prevKeyboard,
            mouse,
            _prevMouse,
            _world.Map.CellSize,
            mapViewport,
            mobile?.IsPanning == true ? mobile.PanDelta : null,
            mobile?.PinchZoomFactor ?? 1f,
            blocksZoom);
        // The map transform is rebuilt every frame after the camera moves, and all later
        // hit-testing in this frame uses it.
        _mapTransform = _camera.GetTransform(mapViewport.Width, mapViewport.Height);
        UpdateMapViewCenterForBookmarks(mapViewport);
        _ui.SetCassieCameraCenter(_camera.Position.X);
        _cassieAudio?.SetPriorityMixEnabled(_gameSettings.AlertPriorityMixEnabled);
        _atmosphereAudio?.Update(gameTime, _world, _gameSettings, _camera.Position.X, _camera.Position.Y);
        // The tutorial may hide the mouse from the UI. When it hides a held left button, the
        // previous state is replaced with all buttons released, so the UI sees neither a press
        // edge nor a release edge and cannot count it as a click.
        var uiMouse = _tutorial.FilterMouse(mouse, _world, screenWidth, screenHeight, _ui);
        var uiPrevMouse = _prevMouse;
        if (uiMouse.LeftButton == ButtonState.Released && mouse.LeftButton == ButtonState.Pressed)
        {
            uiPrevMouse = new MouseState(
                _prevMouse.X,
                _prevMouse.Y,
                _prevMouse.ScrollWheelValue,
                ButtonState.Released,
                ButtonState.Released,
                ButtonState.Released,
                ButtonState.Released,
                ButtonState.Released);
        }

        _ui.BeginInputFrame(uiMouse, uiPrevMouse);

        // On mobile a two-finger tap can open the CASSIE quick pad. While the pad is open it takes
        // all input and the method returns early, so map input, the UI update, the tutorial and
        // the simulation are all skipped on those frames.
        if (GamePlatform.IsMobile)
        {
            if (_gameSettings.CassieTwoFingerGestureEnabled && _mobileInput.TwoFingerTap && !_cassieQuickPad.IsOpen)
            {
                _cassieQuickPad.Toggle();
            }

            if (_cassieQuickPad.IsOpen)
            {
                _quickPadHit.BeginFrame(mouse, _prevMouse);
                _cassieQuickPad.Update(_quickPadHit, screenWidth, screenHeight, _world);
                _prevKeyboard = kb;
                _prevMouse = mouse;
                return;
            }

            // The mail reader is checked again after TryHandleMobileChrome, so map input does not
            // run when the reader is open once chrome handling has run.
            if (!_ui.IsMailReaderOpen
                && !_ui.TryHandleMobileChrome(_world, _buildController, screenWidth, screenHeight, uiMouse, uiPrevMouse)
                && !_ui.IsMailReaderOpen
                && !_ui.TryHandleMapOverlayInput(screenWidth, screenHeight))
            {
                HandleMapInput(uiMouse, mapViewport, screenWidth, screenHeight);
            }
        }
        else if (!_ui.IsMailReaderOpen
                 && !_ui.TryHandleMapOverlayInput(screenWidth, screenHeight)
                 && !_ui.TryHandleDesktopChrome(screenWidth, screenHeight)
                 && !_ui.IsMonitoringWallOpen)
        {
            HandleMapInput(uiMouse, mapViewport, screenWidth, screenHeight);
        }

        // The UI updates after map input with the same filtered mouse state and gets save, load
        // and open-mods-folder callbacks.
        _ui.Update(gameTime, _fonts, screenWidth, screenHeight, uiMouse, uiPrevMouse,
            _world, _buildController, _modLoader!, mapViewport, _mapTransform,
            SaveManual, LoadManual, OpenModsFolder);
        // Runs after the UI update because the UI can change the viewed floor in this frame.
        SyncMapSelectionToViewFloor();
        _tutorial.Update(
            gameTime,
            _world,
            mouse,
            _prevMouse,
            screenWidth,
            screenHeight,
            GamePlatform.IsMobile ? CreateMobileTutorialLayout(screenWidth, screenHeight) : SidebarLayout.Create(screenWidth, screenHeight),
            _tutorialActions,
            _fonts,
            _ui);

        // A lost game is paused again every frame, so unpausing by key has no lasting effect.
        if (_world.Outcome == GameOutcome.Lost)
        {
            _world.IsPaused = true;
        }

        // The simulation receives the real frame time and scales it itself. The renderer, screen
        // effects and lighting receive the scaled delta from the world.
        var realDeltaSeconds = (float)gameTime.ElapsedGameTime.TotalSeconds;
        var deltaSeconds = _world.GetScaledDeltaSeconds(realDeltaSeconds);
        _world.CassieBroadcastLocale = _gameSettings.CassieVoiceLocale;
        _simulation.Update(_world, realDeltaSeconds);
        _mapRenderer!.Update(deltaSeconds);
        _screenEffects!.Update(_world, deltaSeconds, _visualSettings);
        _renderPipeline!.UpdateLighting(deltaSeconds, _world, _visualSettings);
        // Door, movement, recontainment, MTF, breach and threat systems advance only when
        // unpaused. The threat recalculation runs last so that it sees this frame's changes.
        if (!_world.IsPaused)
        {
            GateDoorSystem.Update(_world, deltaSeconds);
            CheckpointDoorSystem.Update(_world, deltaSeconds);
            _gateDoorAudio?.Update(_world, _camera.Position, _camera.Zoom, mapViewport.Width, mapViewport.Height, _gameSettings);
            EntityPositionSystem.UpdateMovement(_world, deltaSeconds);
            ScpTransferSystem.UpdateMovement(_world);
            ManualRecontainmentSystem.Update(_world, deltaSeconds);
            MtfOnSiteDeploymentSystem.Update(_world, deltaSeconds);
            ScpRecontainFailureSystem.UpdateTimeouts(_world);
            BreachEscalationSystem.Update(_world);
            SiteThreatSystem.Recalculate(_world);
        }
    }

    /// <summary>
    /// A quick save needs the modifier held and a fresh press of the quick-save key. Holding both
    /// keys saves once, not every frame.
    /// </summary>
    private void HandleQuickSave(KeyboardState kb)
    {
        var bindings = _gameSettings.KeyBindings;
        if (!bindings.IsModifierDown(kb, bindings.QuickSaveModifier))
        {
            return;
        }

        if (!bindings.IsPressed(kb, _prevKeyboard, bindings.QuickSave))
        {
            return;
        }

        QuickSave();
    }

    /// <summary>
    /// Writes to the quicksave path using the configured rotation count, then tells the tutorial,
    /// which may be waiting for this step.
    /// </summary>
    private void QuickSave()
    {
        SaveManager.Save(_world, SavePaths.Quicksave(_gameRoot), "快速存档", _gameSettings.AutosaveRotationCount);
        _ui.SetStatus("快速存档完成。", duration: 4f);
        _tutorial.OnQuickSaved(_world, _tutorialActions);
    }

    /// <summary>
    /// Skipped for co-op sessions. Otherwise it saves once GameDay is at least _lastAutoSavedDay +
    /// 2: a session loaded on day 7 autosaves on day 9, and then again on day 11.
    /// </summary>
    private void TryAutoSave()
    {
        if (_world.IsMultiplayerSession)
        {
            return;
        }

        if (_world.GameDay < _lastAutoSavedDay + AutoSaveIntervalDays)
        {
            return;
        }

        _lastAutoSavedDay = _world.GameDay;
        SaveManager.Save(_world, SavePaths.Autosave(_gameRoot), "自动存档", _gameSettings.AutosaveRotationCount);
        _ui.SetStatus($"已自动存档（第 {_world.GameDay} 天）。", duration: 4f);
    }

    /// <summary>
    /// Takes the connected session from the menu. If the session or the chosen server is missing,
    /// it returns and stays in the menu. Otherwise it resets every load flag and enters Loading
    /// with a 0.5 s minimum display.
    /// </summary>
    private void BeginMultiplayerSession()
    {
        _multiplayerSession = _mainMenu.ReleaseMultiplayerSession();
        _multiplayerServer = _mainMenu.PendingMultiplayerServer;
        if (_multiplayerSession is null || _multiplayerServer is null)
        {
            return;
        }

        _sessionLoadKind = SessionLoadKind.MultiplayerJoin;
        _sessionLoadPath = null;
        _sessionLoadStatus = "正在进入合作局…";
        _sessionLoadProgress = 0f;
        _sessionLoadComplete = false;
        _sessionLoadFailed = false;
        _sessionLoadWorkStarted = false;
        _sessionLoadMinDisplayRemaining = 0.5f;
        _phase = GamePhase.Loading;
    }

    /// <summary>
    /// For the two file loads, a missing path or file aborts before the phase changes. A menu load
    /// refreshes the slot list so the stale entry disappears; an in-game load only shows a status.
    /// </summary>
    private void BeginSessionLoad(SessionLoadKind kind, string? path)
    {
        if (kind != SessionLoadKind.NewGame)
        {
            if (path is null || !File.Exists(path))
            {
                if (kind == SessionLoadKind.LoadFromMenu)
                {
                    _mainMenu.RefreshSlots(_gameRoot);
                }
                else
                {
                    _ui.SetStatus("找不到存档。", duration: 4f);
                }

                return;
            }
        }

        _sessionLoadKind = kind;
        _sessionLoadPath = path;
        // The SCP-001 campaign flag applies only to new games; loads take the campaign state from
        // the save.
        _pendingScp001Campaign = kind == SessionLoadKind.NewGame && _mainMenu.Scp001CampaignEnabled;
        _sessionLoadStatus = kind == SessionLoadKind.NewGame
            ? "正在创建新游戏…"
            : "正在加载存档…";
        // All load flags are reset before the phase switch, because UpdateLoading starts the
        // worker only when _sessionLoadWorkStarted is false.
        _sessionLoadProgress = 0f;
        _sessionLoadComplete = false;
        _sessionLoadFailed = false;
        _sessionLoadWorkStarted = false;
        _sessionLoadMinDisplayRemaining = 0.75f;
        _phase = GamePhase.Loading;
    }

    /// <summary>
    /// Starts the load worker on the first Loading frame, then waits until the worker is done and
    /// the minimum display time has passed. A load that finishes in 0.2 s still shows its screen
    /// for 0.75 s.
    /// </summary>
    private void UpdateLoading(GameTime gameTime)
    {
        UpdateVisualScale();
        if (!_sessionLoadWorkStarted)
        {
            _sessionLoadWorkStarted = true;
            _ = Task.Run(RunSessionLoadWork);
        }

        _sessionLoadMinDisplayRemaining -= (float)gameTime.ElapsedGameTime.TotalSeconds;
        if (!_sessionLoadComplete || _sessionLoadMinDisplayRemaining > 0f)
        {
            return;
        }

        // A failed in-game load returns to play with a status message. Failed menu, new-game or
        // co-op loads go back to the main menu, whose slot list is then refreshed.
        if (_sessionLoadFailed)
        {
            if (_sessionLoadKind == SessionLoadKind.LoadInGame)
            {
                _phase = GamePhase.Playing;
                _ui.SetStatus("读取存档失败。", duration: 4f);
            }
            else
            {
                _phase = GamePhase.MainMenu;
                _mainMenu.RefreshSlots(_gameRoot);
            }

            return;
        }

        // Mod textures are rebuilt here on the main thread, not in the worker, because the cache
        // was created with the GraphicsDevice.
        _modTextures?.ReloadFromWorld(_world);
        FinishSessionLoad();
    }

    /// <summary>
    /// Runs on a thread-pool thread and changes _world directly. Neither Update nor Draw reads
    /// _world during Loading. Progress and status flow out through ReportSessionLoad, and the
    /// finally block sets the completion flag on success or failure.
    /// </summary>
    private void RunSessionLoadWork()
    {
        try
        {
            ReportSessionLoad("正在加载模组…", 0.04f);
            // Mods are loaded into the world only once for the whole process. Later sessions reuse
            // them, and changes come only through the ModDev reload path. The events the load
            // adds (such as 模组加载失败) are added again once the session below has set the log.
            var modLoadEvents = new List<GameEvent>();
            if (!_modsLoaded)
            {
                _modLoader!.LoadEnabledMods(_world, _gameSettings.UiLocale);
                _modsLoaded = true;
                modLoadEvents.AddRange(_world.EventLog);
            }

            if (_sessionLoadKind == SessionLoadKind.NewGame)
            {
                // The autosave counter and the replay buffer are reset before the new world is
                // built. FinishSessionLoad later sets the counter to the new world's day.
                _lastAutoSavedDay = 0;
                ReplayRingBuffer.ResetSession();
                _world.StartNewGame(ReportSessionLoad, scp001Campaign: _pendingScp001Campaign,
                    difficulty: _pendingDifficultyProfile);
            }
            else if (_sessionLoadKind == SessionLoadKind.MultiplayerJoin)
            {
                // A co-op join builds the world from the compressed snapshot the session received.
                // A missing snapshot is thrown as an error, so it fails like a corrupt save.
                var payload = _multiplayerSession?.SyncedWorldPayload;
                if (payload is null)
                {
                    throw new InvalidOperationException("缺少世界同步数据。");
                }

                SaveManager.LoadFromGzipBytes(_world, payload, ReportSessionLoad);
                // Marks the world as co-op, which turns off autosave, and skips the tutorial for
                // joined players.
                _world.IsMultiplayerSession = true;
                _world.TutorialFinished = true;
            }
            else
            {
                SaveManager.Load(_world, _sessionLoadPath!, ReportSessionLoad);
            }

            // The mod-load events captured above are added back to the new session's log, in
            // reverse of the order EventLog listed them.
            foreach (var gameEvent in Enumerable.Reverse(modLoadEvents))
                _world.AddEvent(gameEvent.Title, gameEvent.Message, gameEvent.Severity);
        }
        catch (Exception ex)
        {
            TryWriteSessionLoadLog(ex);
            var message = ex.Message;
            if (message.Length > 80)
            {
                message = message[..80] + "…";
            }

            _sessionLoadStatus = "加载失败：" + message;
            _sessionLoadFailed = true;
        }
        finally
        {
            _sessionLoadComplete = true;
        }
    }

    /// <summary>
    /// Overwrites session-load.log in the game root on each failure with a UTC ISO-8601 time, the
    /// load kind and the full exception text. A failure to write is swallowed so that logging
    /// cannot mask the load error.
    /// </summary>
    private void TryWriteSessionLoadLog(Exception ex)
    {
        try
        {
            var logPath = Path.Combine(_gameRoot, "session-load.log");
            File.WriteAllText(logPath, $"[{DateTime.UtcNow:O}] {_sessionLoadKind}\n{ex}");
        }
        catch
        {
            // ignore
        }
    }

    /// <summary>
    /// Progress callback handed to the world and save loaders. It is called on the worker thread
    /// and only writes the volatile status and progress fields that Draw reads.
    /// </summary>
    private void ReportSessionLoad(string message, float progress)
    {
        _sessionLoadStatus = message;
        _sessionLoadProgress = progress;
    }

    /// <summary>
    /// Completes a load on the main thread. It resets the autosave counter, picks the save path,
    /// centres the camera on grid (30,20), clears selections and build or paint modes left from the
    /// previous session, and switches to Playing. For co-op joins it then attaches the world bridge
    /// and action gate.
    /// </summary>
    private void FinishSessionLoad()
    {
        _lastAutoSavedDay = _world.GameDay;
        // New games save to the Ironman path when Ironman is on, otherwise to the manual path.
        // Loaded games keep saving to the file they came from.
        _world.ActiveSavePath = _sessionLoadKind == SessionLoadKind.NewGame
            ? (_world.Difficulty.IronmanEnabled ? SavePaths.Ironman(_gameRoot) : SavePaths.Manual(_gameRoot))
            : _sessionLoadPath!;
        _camera.FocusOnGrid(30, 20, _world.Map.CellSize);
        _mapInteraction.Selection.Clear();
        _mapInteraction.ContextMenu.Close();
        _buildController.Cancel();
        _zonePaint.Exit();
        _ui.ClearEntitySelection();
        _ui.ClearRoomSelection();
        // The floor is recorded here, so the first SyncMapSelectionToViewFloor of the session does
        // not treat the loaded floor as a change.
        _trackedViewFloor = _world.Site.ViewFloor;
        _tutorial.ResetStepEntry();
        _phase = GamePhase.Playing;
        // Only loaded worlds carry a mod snapshot to compare, so new games skip the compatibility
        // check.
        if (_sessionLoadKind != SessionLoadKind.NewGame)
        {
            ReportModSaveCompatibility();
        }

        _ui.SetStatus(_sessionLoadKind switch
        {
            SessionLoadKind.NewGame => "新游戏已开始。",
            SessionLoadKind.MultiplayerJoin => "已进入合作经营局。",
            SessionLoadKind.LoadInGame => "游戏已读取。",
            _ => "游戏已读取。",
        }, duration: 4f);
        if (_sessionLoadKind == SessionLoadKind.MultiplayerJoin && _multiplayerSession is not null)
        {
            _multiplayerBridge = new MultiplayerWorldBridge(_world, _multiplayerSession);
            // The gate reads the local player id through a lambda, so it always uses the session's
            // current state rather than a copy.
            _coopGate = new CoopActionGate(_multiplayerSession, () => _multiplayerSession.State.LocalPlayerId);
            _ui.CoopGate = _coopGate;
            // Unsubscribed in TeardownMultiplayerSession before the session is disposed.
            _multiplayerSession.CoopEventReceived += OnCoopEvent;
        }

        if (_gameSettings.ModDevMode)
        {
            _modDevWatcher?.Start();
        }
    }

    /// <summary>
    /// Every co-op event goes to the world bridge first. A vote_start with a payload replaces the
    /// active vote shown in the HUD; a payload that fails to deserialise is ignored and leaves the
    /// previous vote in place. A lock_denied event shows its body as a banner.
    /// </summary>
    private void OnCoopEvent(FendeZa.Platform.Multiplayer.Coop.CoopEventMessage evt)
    {
        _multiplayerBridge?.HandleCoopEvent(evt);
        if (evt.EventType == "vote_start" && !string.IsNullOrWhiteSpace(evt.JsonPayload))
        {
            try
            {
                _coopHud.ActiveVote = System.Text.Json.JsonSerializer.Deserialize<FendeZa.Platform.Multiplayer.Coop.CoopVoteState>(evt.JsonPayload);
            }
            catch
            {
                // ignore
            }
        }

        if (evt.EventType == "lock_denied")
        {
            _coopHud.LockBanner = evt.Body;
        }
    }

    /// <summary>
    /// Detaches all co-op wiring and clears the co-op flag on the world. Each step is null-checked,
    /// so it also runs when no session exists, as ReturnToMainMenu relies on for solo games.
    /// </summary>
    private void TeardownMultiplayerSession()
    {
        if (_multiplayerSession is not null)
        {
            _multiplayerSession.CoopEventReceived -= OnCoopEvent;
        }

        _multiplayerBridge?.Detach();
        _multiplayerBridge = null;
        _coopGate = null;
        _ui.CoopGate = null;
        _coopHud.ShowDisconnectOverlay = false;
        _multiplayerSession?.Dispose();
        _multiplayerSession = null;
        _multiplayerServer = null;
        _world.IsMultiplayerSession = false;
    }

    /// <summary>
    /// ModDev-only reload of declarative mod content: all mods when no id is given, otherwise a
    /// single mod. Textures are rebuilt afterwards so the map shows the new art.
    /// </summary>
    private void ReloadMods(string? modId = null)
    {
        if (!_gameSettings.ModDevMode)
        {
            return;
        }

        if (modId is null)
        {
            _modLoader!.ReloadAllDeclarative(_world, _gameSettings.UiLocale);
        }
        else
        {
            _modLoader!.ReloadDeclarativeMod(modId, _world, _gameSettings.UiLocale);
        }

        OnModContentReloaded();
    }

    private void OnModContentReloaded()
    {
        _modTextures?.ReloadFromWorld(_world);
    }

    /// <summary>
    /// Compares the mods recorded in the save with those discovered and loaded now. Each mismatch
    /// becomes a world event, with warnings raised as warning events and the rest as info events.
    /// </summary>
    private void ReportModSaveCompatibility()
    {
        var report = ModSaveCompatibilityChecker.Check(
            _world.SaveModSnapshot,
            _modLoader!.DiscoveredMods,
            _world.LoadedModSnapshots,
            _modLoader.LoadState());
        foreach (var mismatch in report.Mismatches)
        {
            _world.AddEvent(
                mismatch.Severity == ModSaveMismatchSeverity.Warning ? "模组存档警告" : "模组存档提示",
                mismatch.Message,
                mismatch.Severity == ModSaveMismatchSeverity.Warning ? GameEventSeverity.Warning : GameEventSeverity.Info);
        }

        if (report.HasWarnings)
        {
            _ui.SetStatus("游戏已读取。模组配置与存档不一致，请查看事件日志。", duration: 4f);
        }
    }

    /// <summary>
    /// Remembers the pause state before pausing, so Cancel can restore it exactly.
    /// </summary>
    private void OpenReturnMenuConfirm()
    {
        _wasPausedBeforeConfirm = _world.IsPaused;
        _world.IsPaused = true;
        _returnMenuConfirm.Open("返回主菜单", "确定要返回主菜单吗？未保存的进度将丢失。");
    }

    /// <summary>
    /// While the dialog is open it takes all input; UpdatePlaying returns right after this call.
    /// Escape cancels, just like the Cancel button.
    /// </summary>
    private void UpdateReturnMenuConfirm(KeyboardState kb, MouseState mouse)
    {
        if (kb.IsKeyDown(Keys.Escape) && _prevKeyboard.IsKeyUp(Keys.Escape))
        {
            CancelReturnMenuConfirm();
            return;
        }

        var (screenWidth, screenHeight) = GetScreenSize();
        var result = _returnMenuConfirm.Update(mouse, _prevMouse, screenWidth, screenHeight, _fonts);
        switch (result)
        {
            case ConfirmDialogResult.Confirmed:
                ReturnToMainMenu();
                break;
            case ConfirmDialogResult.Cancelled:
                CancelReturnMenuConfirm();
                break;
        }
    }

    private void CancelReturnMenuConfirm()
    {
        _returnMenuConfirm.Close();
        _world.IsPaused = _wasPausedBeforeConfirm;
    }

    /// <summary>
    /// Ends the session. It stops the mod watcher, writes the narrative timeline and the
    /// daily-challenge result, stops ambient audio, tears down co-op, and clears selection and
    /// build state. The world is unpaused so that the next session does not start paused.
    /// </summary>
    private void ReturnToMainMenu()
    {
        _modDevWatcher?.Stop();
        NarrativeTimelineRecorder.TryFlushToDisk(_world);
        DailyChallengeSystem.RecordResult(_gameRoot, _world);
        _returnMenuConfirm.Close();
        _atmosphereAudio?.Stop();
        // A co-op session also leaves the menu's multiplayer view, as a disconnect does.
        if (_multiplayerSession is not null)
            _mainMenu.LeaveMultiplayerAndReturn();
        TeardownMultiplayerSession();
        _phase = GamePhase.MainMenu;
        _world.IsPaused = false;
        _mainMenu.RefreshSlots(_gameRoot);
        _mapInteraction.Selection.Clear();
        _mapInteraction.ContextMenu.Close();
        _buildController.Cancel();
        _ui.ClearEntitySelection();
        _ui.ClearRoomSelection();
    }

    /// <summary>
    /// Ironman games always save to the Ironman slot. After the write, cloud and stats syncs are
    /// tried straight away.
    /// </summary>
    private void SaveManual()
    {
        var path = _world.Difficulty.IronmanEnabled ? SavePaths.Ironman(_gameRoot) : SavePaths.Manual(_gameRoot);
        SaveManager.Save(_world, path, _world.Difficulty.IronmanEnabled ? "Ironman" : "手动存档", _gameSettings.AutosaveRotationCount);
        _cloudSync?.TrySyncNow(CloudSyncService.SyncReason.Manual);
        _statsSync?.TrySyncNow();
    }

    /// <summary>
    /// Loading is refused when the difficulty rules forbid manual loads. Otherwise it always reads
    /// the manual slot, and the actual load happens asynchronously through the Loading phase.
    /// </summary>
    private void LoadManual()
    {
        if (!DifficultyModifierSystem.CanManualLoad(_world))
        {
            _ui.SetStatus("Ironman 模式：禁止读档回溯。", duration: 4f);
            return;
        }

        var path = SavePaths.Manual(_gameRoot);
        if (!File.Exists(path))
        {
            _ui.SetStatus("找不到存档。", duration: 4f);
            return;
        }

        BeginSessionLoad(SessionLoadKind.LoadInGame, path);
    }

    /// <summary>
    /// The map viewport is the area of the screen left by the shell chrome. Map input, the camera
    /// and drawing all work in coordinates relative to it.
    /// </summary>
    private Rectangle GetMapViewport()
    {
        var (screenWidth, screenHeight) = GetScreenSize();
        if (GamePlatform.IsMobile)
        {
            return _ui.MobileShell.GetMapViewport(screenWidth, screenHeight);
        }

        return _ui.DesktopShell.GetMapViewport(screenWidth, screenHeight);
    }

    /// <summary>
    /// Rebuilds the mobile shell layout as a side effect before returning a sidebar layout, so the
    /// tutorial highlights match the current mobile layout.
    /// </summary>
    private SidebarLayout CreateMobileTutorialLayout(int screenWidth, int screenHeight)
    {
        _ui.MobileShell.RebuildLayout(screenWidth, screenHeight);
        return SidebarLayout.Create(screenWidth, screenHeight);
    }

    private void ApplyMobileInput(GameTime gameTime, ref KeyboardState kb, ref MouseState mouse)
    {
        if (!GamePlatform.IsMobile)
        {
            return;
        }

        var (sw, sh) = GetScreenSize();
        mouse = _mobileInput.Update(gameTime, _ui.MobileShell, sw, sh);
    }

    /// <summary>
    /// Does nothing on platforms without external mods. With UseShellExecute the Mods directory
    /// opens in the system file browser.
    /// </summary>
    private void OpenModsFolder()
    {
        if (!GamePlatform.SupportsExternalMods)
        {
            return;
        }

        Process.Start(new ProcessStartInfo
        {
            FileName = Path.Combine(_gameRoot, "Mods"),
            UseShellExecute = true,
        });
    }
    /// <summary>
    /// Staff selections and the context menu belong to one floor, so they are cleared when the
    /// viewed floor changes between frames.
    /// </summary>
    private void SyncMapSelectionToViewFloor()
    {
        var viewFloor = _world.Site.ViewFloor;
        if (_trackedViewFloor is { } previous && previous != viewFloor)
        {
            _mapInteraction.Selection.Clear();
            _mapInteraction.ContextMenu.Close();
        }

        _trackedViewFloor = viewFloor;
    }

    /// <summary>
    /// Handles map clicks in priority order: legend, context menu, off-map cancels, right-click
    /// modes, warhead targeting, zone painting, then build, demolish, move or selection. Each
    /// branch returns, so a single click triggers at most one of them.
    /// </summary>
    private void HandleMapInput(
        MouseState mouse,
        Rectangle mapViewport,
        int screenWidth,
        int screenHeight)
    {
        var selection = _mapInteraction.Selection;
        var menu = _mapInteraction.ContextMenu;
        if (_ui.IsPointOnMapLegend(mouse.Position, screenWidth, screenHeight))
        {
            // A release over the legend cancels any drag in progress, so a box selection does not
            // stay stuck open.
            if (mouse.LeftButton == ButtonState.Released && _prevMouse.LeftButton == ButtonState.Pressed)
            {
                selection.CancelDrag();
            }

            return;
        }

        // Returns true when an item was clicked. While the menu is open, any other click is
        // swallowed by the check below.
        if (menu.Update(mouse, _prevMouse, out var clickedItem))
        {
            HandleContextMenuItem(clickedItem, selection, menu);
            return;
        }

        if (menu.IsOpen)
        {
            return;
        }

        // Right-clicking outside the map while in move mode cancels the move orders, as the
        // move-mode status text tells the player.
        if (mouse.RightButton == ButtonState.Pressed
            && _prevMouse.RightButton == ButtonState.Released
            && selection.IsMoveModeActive
            && !mapViewport.Contains(mouse.Position))
        {
            CancelManualMoveMode();
            return;
        }

        if (!mapViewport.Contains(mouse.Position))
        {
            if (mouse.LeftButton == ButtonState.Released && _prevMouse.LeftButton == ButtonState.Pressed)
            {
                selection.CancelDrag();
            }

            return;
        }

        // Grid coordinates come from the pointer relative to the viewport, undone through the
        // inverse map transform. The world position comes from EntityHitTest using the absolute
        // screen position and the viewport.
        var mapMouse = new Point(mouse.X - mapViewport.X, mouse.Y - mapViewport.Y);
        var invMap = Matrix.Invert(_mapTransform);
        var gridPos = _camera.ScreenToGrid(mapMouse.ToVector2(), invMap, _world.Map.CellSize);
        var worldPos = EntityHitTest.ScreenToWorld(mouse.Position, mapViewport, _mapTransform);

        // Right-click exits the active mode, in the order warhead targeting, zone paint, and only
        // then ordinary right-click handling.
        if (mouse.RightButton == ButtonState.Pressed && _prevMouse.RightButton == ButtonState.Released)
        {
            if (_ui.IsWarheadTargetModeActive)
            {
                _ui.CancelWarheadTargetMode();
                _ui.SetStatus("已取消扇区选择。", duration: 4f);
                return;
            }

            if (_zonePaint.IsActive)
            {
                _zonePaint.Exit();
                _lastZonePaintCell = new Point(-1, -1);
                _ui.SetStatus("已退出区域划分。", duration: 4f);
                return;
            }

            HandleMapRightClick(mouse, gridPos, worldPos);
            return;
        }

        if (_ui.IsWarheadTargetModeActive)
        {
            if (mouse.LeftButton == ButtonState.Pressed && _prevMouse.LeftButton == ButtonState.Released)
            {
                _ui.TryHandleWarheadSectorPick(_world, _world.Site.ViewFloor, gridPos.X, gridPos.Y);
            }

            return;
        }

        // Painting runs every frame while the button is held, but only once per cell. Dragging
        // within one cell paints once, and releasing resets the sentinel so that pressing the same
        // cell again repaints it.
        if (_zonePaint.IsActive)
        {
            if (mouse.LeftButton == ButtonState.Pressed)
            {
                if (gridPos != _lastZonePaintCell)
                {
                    _zonePaint.Paint(_world, gridPos.X, gridPos.Y);
                    _lastZonePaintCell = gridPos;
                }
            }
            else
            {
                _lastZonePaintCell = new Point(-1, -1);
            }

            return;
        }

        // A fresh left press is handled by demolish, then build, then move mode, and otherwise
        // starts a pointer gesture that may become a click or a box selection on release.
        if (mouse.LeftButton == ButtonState.Pressed && _prevMouse.LeftButton == ButtonState.Released)
        {
            if (_buildController.IsDemolishMode)
            {
                if (!_buildController.TryDemolish(_world, gridPos.X, gridPos.Y, out var refund))
                {
                    _ui.SetStatus("无法拆除。", duration: 4f);
                }
                else
                {
                    // The refund is formatted with N0, so 1500 shows as 1,500 under an
                    // invariant-style culture.
                    _ui.SetStatus(refund > 0m ? $"设施已拆除，回收 ¥{refund:N0}。" : "设施已拆除。", duration: 4f);
                }

                return;
            }

            if (_buildController.IsBuildMode)
            {
                // In co-op the gate must allow Build for this player's role before a placement is
                // attempted.
                if (_coopGate is not null && !_coopGate.CanPerform(CoopActionKind.Build))
                {
                    _ui.SetStatus("当前角色无权建造。", duration: 4f);
                    return;
                }

                var (error, message) = _buildController.TryPlace(_world, gridPos.X, gridPos.Y);
                if (error is null)
                {
                    _tutorial.OnBuildPlaced(success: true, _world, _tutorialActions);
                }

                // Shows the error if there is one, otherwise the controller's message, otherwise a
                // default success text.
                _ui.SetStatus(error ?? message ?? "建造成功。", duration: 4f);
                return;
            }

            if (selection.IsMoveModeActive)
            {
                IssueMoveOrder(worldPos.X, worldPos.Y);
                return;
            }

            selection.BeginPointer(mouse.Position);
            return;
        }

        if (mouse.LeftButton == ButtonState.Pressed)
        {
            selection.UpdatePointer(mouse.Position, leftHeld: true);
        }

        // On release, build, demolish and move modes ignore the release because they acted on the
        // press. Otherwise EndPointer decides whether the gesture was a box drag or a click.
        if (mouse.LeftButton == ButtonState.Released && _prevMouse.LeftButton == ButtonState.Pressed)
        {
            if (_buildController.IsBuildMode || _buildController.IsDemolishMode)
            {
                return;
            }

            if (selection.IsMoveModeActive)
            {
                return;
            }

            selection.EndPointer(mouse.Position, out var isBoxSelect);

            if (isBoxSelect)
            {
                HandleBoxSelect(mouse, mapViewport);
                return;
            }

            HandleMapLeftClick(mouse, gridPos, worldPos);
        }
    }

    /// <summary>
    /// A Move or Dismiss item applies to the whole current selection, or to the single staff member
    /// the menu was opened on when nothing is selected.
    /// </summary>
    private void HandleContextMenuItem(int? clickedItem, MapStaffSelection selection, StaffContextMenu menu)
    {
        if (clickedItem is null)
        {
            return;
        }

        var targetIds = selection.HasSelection
            ? selection.SelectedIds.ToList()
            : new List<Guid> { menu.TargetStaffId };
        switch (clickedItem.Value)
        {
            case (int)StaffContextMenu.MenuAction.Move:
                // The menu targets are selected again before move mode starts, so the targets and
                // the selection match even when the menu was opened on an unselected person.
                selection.SetSelection(targetIds);
                selection.BeginMoveMode();
                _ui.SetStatus("移动模式：左键点击地图指定位置，右键点击其他区域取消。", duration: 4f);
                break;
            case (int)StaffContextMenu.MenuAction.Dismiss:
                // Move mode and any manual orders are released before the selection is cleared,
                // because CancelManualMoveMode reads the selected ids.
                var dismissed = PersonnelCommands.DismissMany(_world, targetIds);
                CancelManualMoveMode();
                selection.Clear();
                _ui.ClearEntitySelection();
                _ui.SetStatus(dismissed > 0 ? $"已解雇 {dismissed} 人。" : "无法解雇。", duration: 4f);
                break;
        }
    }

    /// <summary>
    /// Right-click cancels build or demolish first. On a staff member it keeps an existing
    /// multi-selection that includes that person, or else selects them alone, then opens the
    /// context menu.
    /// </summary>
    private void HandleMapRightClick(MouseState mouse, Point gridPos, Vector2 worldPos)
    {
        var selection = _mapInteraction.Selection;
        if (_buildController.IsBuildMode || _buildController.IsDemolishMode)
        {
            _ui.ClearRoomSelection();
            _buildController.Cancel();
            _ui.SetStatus("已取消建造。", duration: 4f);
            return;
        }

        var clickedStaff = EntityHitTest.FindStaff(_world, worldPos.X, worldPos.Y);
        if (clickedStaff is not null)
        {
            if (!selection.IsSelected(clickedStaff.Id))
            {
                selection.SelectSingle(clickedStaff.Id);
            }

            _ui.SelectStaff(clickedStaff, mouse.Position);
            _ui.ClearRoomSelection();
            _mapInteraction.ContextMenu.Open(mouse.Position, clickedStaff.Id);
            return;
        }

        if (selection.IsMoveModeActive)
        {
            CancelManualMoveMode();
            return;
        }

        _ui.ClearRoomSelection();
    }

    /// <summary>
    /// Does nothing unless move mode is on or some selected person still has a manual order.
    /// Otherwise those people return to automatic behaviour and move mode ends.
    /// </summary>
    private void CancelManualMoveMode()
    {
        var selection = _mapInteraction.Selection;
        if (!selection.IsMoveModeActive
            && !selection.SelectedIds.Any(id => _world.Personnel.Any(p => p.Id == id && p.HasManualOrder)))
        {
            return;
        }

        PersonnelCommands.ReleaseManualControl(_world, selection.SelectedIds);
        selection.CancelMoveMode();
        _ui.SetStatus("已取消移动指派，恢复自动行动。", duration: 4f);
    }

    /// <summary>
    /// Orders all selected staff to the world point on the viewed floor. Move mode stays on, so
    /// further clicks re-target. The return value counts people with no reachable path.
    /// </summary>
    private void IssueMoveOrder(float worldX, float worldY)
    {
        var selection = _mapInteraction.Selection;
        if (!selection.HasSelection)
        {
            return;
        }

        var blocked = PersonnelCommands.MoveTo(_world, selection.SelectedIds, worldX, worldY, _world.Site.ViewFloor);
        if (blocked > 0)
        {
            _ui.SetStatus($"已指定 {selection.Count} 人移动，{blocked} 人无法到达目标（路径被阻断或未连通）。", duration: 4f);
            return;
        }

        _ui.SetStatus($"已指定 {selection.Count} 人移动，可继续点击地图重指定位置。", duration: 4f);
    }

    /// <summary>
    /// Selects every staff member inside the dragged screen rectangle. Exactly one hit also opens
    /// that person's details; zero or several clear the entity panel.
    /// </summary>
    private void HandleBoxSelect(MouseState mouse, Rectangle mapViewport)
    {
        var rect = _mapInteraction.Selection.SelectionRect;
        var staff = EntityHitTest.FindStaffInScreenRect(_world, rect, mapViewport, _mapTransform).ToList();
        _mapInteraction.Selection.SetSelection(staff.Select(s => s.Id));
        _ui.ClearRoomSelection();
        if (staff.Count == 1)
        {
            _ui.SelectStaff(staff[0], mouse.Position);
        }
        else
        {
            _ui.ClearEntitySelection();
        }

        _ui.SetStatus(staff.Count > 0 ? $"已选中 {staff.Count} 人。" : "未选中人员。", duration: 4f);
    }

    /// <summary>
    /// A plain click picks in order: staff, then SCP, then room, then empty ground, which clears
    /// every selection.
    /// </summary>
    private void HandleMapLeftClick(MouseState mouse, Point gridPos, Vector2 worldPos)
    {
        var selection = _mapInteraction.Selection;

        if (selection.IsMoveModeActive)
        {
            return;
        }

        var staff = EntityHitTest.FindStaff(_world, worldPos.X, worldPos.Y);
        if (staff is not null)
        {
            selection.SelectSingle(staff.Id);
            _ui.SelectStaff(staff, mouse.Position);
            _ui.ClearRoomSelection();
            return;
        }

        var scp = EntityHitTest.FindScp(_world, worldPos.X, worldPos.Y);
        if (scp is not null)
        {
            selection.Clear();
            _ui.SelectScpEntity(scp.ScpDefinitionId, mouse.Position);
            return;
        }

        var room = EntityHitTest.FindRoom(_world, gridPos.X, gridPos.Y);
        if (room is not null)
        {
            selection.Clear();
            // When a staff assignment is pending, clicking a room completes it instead of
            // selecting the room.
            if (_ui.TryCompleteStaffAssignment(_world, room))
            {
                return;
            }

            _ui.SelectRoom(room);
            return;
        }

        selection.Clear();
        _ui.ClearEntitySelection();
        _ui.ClearRoomSelection();
    }

    /// <summary>
    /// Draw mirrors the phases of Update. Startup and Loading share the startup screen (Loading
    /// adds a progress value), MainMenu draws the menu, and Playing hands a full context to the
    /// render pipeline. Non-playing phases refresh the UI scale here too, because Draw can run
    /// before the matching Update has.
    /// </summary>
    protected override void Draw(GameTime gameTime)
    {
        GraphicsDevice.Clear(UiTheme.BgDeep);

        if (_phase == GamePhase.Startup)
        {
            UpdateVisualScale();
            var (sw, sh) = GetScreenSize();
            _spriteBatch!.Begin(SpriteSortMode.Deferred, null, SamplerState.PointClamp);
            _startupScreen.Draw(_spriteBatch, _fonts, sw, sh, _startupStatus, (float)gameTime.TotalGameTime.TotalSeconds);
            _spriteBatch.End();
            base.Draw(gameTime);
            return;
        }

        if (_phase == GamePhase.MainMenu)
        {
            UpdateVisualScale();
            var (screenWidth, screenHeight) = GetScreenSize();
            _spriteBatch!.Begin(SpriteSortMode.Deferred, null, SamplerState.PointClamp);
            _mainMenu.Draw(_spriteBatch, _fonts, screenWidth, screenHeight);
            
            DrawLayoutDebugOverlay();

            _spriteBatch.End();
            base.Draw(gameTime);
            return;
        }

        if (_phase == GamePhase.Loading)
        {
            UpdateVisualScale();
            var (loadScreenWidth, loadScreenHeight) = GetScreenSize();
            _spriteBatch!.Begin(SpriteSortMode.Deferred, null, SamplerState.PointClamp);
            _startupScreen.Draw(
                _spriteBatch,
                _fonts,
                loadScreenWidth,
                loadScreenHeight,
                _sessionLoadStatus,
                (float)gameTime.TotalGameTime.TotalSeconds,
                _sessionLoadProgress);
            _spriteBatch.End();
            base.Draw(gameTime);
            return;
        }

        var (screenW, screenH) = GetScreenSize();
        var mapViewport = GetMapViewport();
        var mapSelection = _mapInteraction.Selection;
        var staffSelection = mapSelection.SelectedIds;
        // The build preview uses the grid cell under the last mouse position, or (0,0) when the
        // pointer is outside the map.
        var brushGridPos = GetGridUnderMouse(mapViewport);
        var preview = _buildController.GetPreview(_world, brushGridPos.X, brushGridPos.Y);
        _renderPipeline!.DrawPlayingPhase(new PlayingDrawContext
        {
            World = _world,
            BuildController = _buildController,
            ModLoader = _modLoader!,
            MapRenderer = _mapRenderer!,
            MapLabels = _mapLabels,
            ModTextures = _modTextures,
            MarkerTextures = _markerTextures,
            VisualSettings = _visualSettings,
            GameSettings = _gameSettings,
            Ui = _ui,
            Fonts = _fonts,
            ScreenEffects = _screenEffects!,
            MapInteraction = _mapInteraction,
            Tutorial = _tutorial,
            ReturnMenuConfirm = _returnMenuConfirm,
            CassieQuickPad = _cassieQuickPad,
            QuickPadHit = _quickPadHit,
            Pixel = _pixel!,
            MapTransform = _mapTransform,
            MapViewport = mapViewport,
            ScreenWidth = screenW,
            ScreenHeight = screenH,
            MousePosition = _lastMouse.Position,
            Preview = preview,
            StaffSelection = staffSelection,
            BrushGridX = brushGridPos.X,
            BrushGridY = brushGridPos.Y,
            CreateMobileTutorialLayout = CreateMobileTutorialLayout,
            CassieQuickPadOpen = _cassieQuickPad.IsOpen,
        }, UiTheme.BgDeep);

        // The co-op HUD is drawn in its own batch after the pipeline, so it sits above the whole
        // map and UI.
        if (_multiplayerSession is not null)
        {
            _spriteBatch!.Begin(SpriteSortMode.Deferred, null, SamplerState.PointClamp);
            _coopHud.Draw(_spriteBatch!, _fonts, _pixel!, _multiplayerSession, screenW, screenH);
            _spriteBatch.End();
        }

        if (UiLayoutScope.DebugOverlayEnabled)
        {
            _spriteBatch!.Begin(SpriteSortMode.Deferred, null, SamplerState.PointClamp);
            DrawLayoutDebugOverlay();
            _spriteBatch.End();
        }

        base.Draw(gameTime);
    }

    /// <summary>
    /// Creates a UiRenderer each time it runs and must be called inside an active sprite batch, as
    /// both Draw call sites do.
    /// </summary>
    private void DrawLayoutDebugOverlay()
    {
        if (!UiLayoutScope.DebugOverlayEnabled)
        {
            return;
        }

        var renderer = new UiRenderer(_pixel!);
        UiLayoutScope.Shared.DrawDebugOverlay(_spriteBatch!, renderer);
    }

    /// <summary>
    /// Returns Point.Zero outside the viewport, so a zero result cannot tell cell (0,0) apart from
    /// "no cell".
    /// </summary>
    private Point GetGridUnderMouse(Rectangle mapViewport)
    {
        var mouse = _lastMouse;
        if (!mapViewport.Contains(mouse.Position))
        {
            return Point.Zero;
        }

        var mapMouse = new Point(mouse.X - mapViewport.X, mouse.Y - mapViewport.Y);
        var inv = Matrix.Invert(_mapTransform);
        return _camera.ScreenToGrid(mapMouse.ToVector2(), inv, _world.Map.CellSize);
    }

    /// <summary>
    /// Centres on the room's middle cell with integer division: a room at x=10 with width 5 centres
    /// on x=12. Unknown ids do nothing.
    /// </summary>
    private void FocusRoom(Guid roomId, SiteFloor floor)
    {
        var room = _world.FindStructure(roomId);
        if (room is null)
        {
            return;
        }

        _world.Site.ViewFloor = floor;
        _camera.FocusOnGrid(room.GridX + room.Width / 2, room.GridY + room.Height / 2, _world.Map.CellSize);
    }

    private void FocusGrid(SiteFloor floor, int gridX, int gridY)
    {
        _world.Site.ViewFloor = floor;
        _camera.FocusOnGrid(gridX, gridY, _world.Map.CellSize);
    }

    /// <summary>
    /// Gives the bookmark UI the grid cell at the centre of the viewport: half the viewport size
    /// passed through the inverse map transform.
    /// </summary>
    private void UpdateMapViewCenterForBookmarks(Rectangle mapViewport)
    {
        var inv = Matrix.Invert(_mapTransform);
        var center = new Vector2(mapViewport.Width / 2f, mapViewport.Height / 2f);
        var grid = _camera.ScreenToGrid(center, inv, _world.Map.CellSize);
        _ui.SetMapViewCenterGrid(grid);
    }

    /// <summary>
    /// How the current load was started. It picks the data source, the save path kept afterwards,
    /// where a failure goes, and the status text.
    /// </summary>
    private enum SessionLoadKind
    {
        NewGame,
        LoadFromMenu,
        LoadInGame,
        MultiplayerJoin,
    }

    /// <summary>
    /// Top-level screen state. Update and Draw branch on it, and only Playing runs the simulation.
    /// </summary>
    private enum GamePhase
    {
        Startup,
        MainMenu,
        Loading,
        Playing,
    }
}
