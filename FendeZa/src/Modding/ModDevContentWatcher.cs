/*
 * In mod dev mode, watches the "content" folder of each enabled mod and reloads that mod's
 * declarative content after YAML or JSON changes, then calls onReloaded. Start, Stop and
 * RefreshWatchers rebuild the watchers under _gate. RefreshWatchers does nothing unless the
 * watcher has been started, so it has to be called again after settings or the set of enabled mods
 * change. File events arrive on background threads. Each event replaces that mod's debounce timer,
 * so a burst of saves yields one reload, and the reload runs on a timer thread rather than the
 * caller's.
 */
using FendeZa.Core.Modding;
using FendeZa.Core.Simulation;
using FendeZa.Settings;

namespace FendeZa.Modding;

public sealed class ModDevContentWatcher : IDisposable
{
    private readonly ModLoader _modLoader;
    private readonly Func<GameWorld?> _worldProvider;
    private readonly Func<GameSettings> _settingsProvider;
    private readonly Action _onReloaded;
    private readonly Dictionary<string, FileSystemWatcher> _watchers = new(StringComparer.Ordinal);
    private readonly Dictionary<string, Timer> _debounceTimers = new(StringComparer.Ordinal);
    private readonly object _gate = new();
    private bool _started;

    public ModDevContentWatcher(
        ModLoader modLoader,
        Func<GameWorld?> worldProvider,
        Func<GameSettings> settingsProvider,
        Action onReloaded)
    {
        _modLoader = modLoader;
        _worldProvider = worldProvider;
        _settingsProvider = settingsProvider;
        _onReloaded = onReloaded;
    }

    public void Start()
    {
        lock (_gate)
        {
            if (_started)
                return;

            _started = true;
            // Watchers are built while the lock is still held, so a concurrent Stop cannot
            // interleave with the build.
            RefreshWatchers();
        }
    }

    public void Stop()
    {
        lock (_gate)
        {
            if (!_started)
                return;

            _started = false;
            DisposeWatchers();
        }
    }

    public void RefreshWatchers()
    {
        lock (_gate)
        {
            if (!_started)
                return;

            // Old watchers and pending timers are always torn down first, so turning dev mode off
            // and refreshing stops all watching.
            DisposeWatchers();
            if (!_settingsProvider().ModDevMode)
                return;

            // Enablement is read from freshly loaded state, not from a cached copy.
            var state = _modLoader.LoadState();
            foreach (var manifest in _modLoader.DiscoveredMods)
            {
                if (!_modLoader.IsEnabled(manifest, state))
                    continue;

                var contentDir = Path.Combine(manifest.Directory, "content");
                if (!Directory.Exists(contentDir))
                    continue;

                var watcher = new FileSystemWatcher(contentDir)
                {
                    IncludeSubdirectories = true,
                    NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite | NotifyFilters.CreationTime
                };
                watcher.Changed += (_, e) => ScheduleReload(manifest.Id, e.FullPath);
                watcher.Created += (_, e) => ScheduleReload(manifest.Id, e.FullPath);
                watcher.Renamed += (_, e) => ScheduleReload(manifest.Id, e.FullPath);
                watcher.Deleted += (_, e) => ScheduleReload(manifest.Id, e.FullPath);
                watcher.EnableRaisingEvents = true;
                _watchers[manifest.Id] = watcher;
            }
        }
    }

    private void ScheduleReload(string modId, string path)
    {
        // Dev mode is checked before the lock, so events ignored here never touch the timers.
        if (!_settingsProvider().ModDevMode)
            return;

        if (!IsContentFile(path))
            return;

        lock (_gate)
        {
            // Replacing the timer restarts the delay. For example, events at 0 ms and 300 ms
            // dispose the first timer, and the reload fires at about 700 ms.
            if (_debounceTimers.TryGetValue(modId, out var existing))
                existing.Dispose();

            // The Timeout.Infinite period makes this a one-shot timer that fires once after 400
            // ms.
            _debounceTimers[modId] = new Timer(_ => ExecuteReload(modId), null, 400, Timeout.Infinite);
        }
    }

    private void ExecuteReload(string modId)
    {
        try
        {
            // Checked again because dev mode may have been switched off during the delay.
            if (!_settingsProvider().ModDevMode)
                return;

            // The world provider may return null, and that null is passed straight to the loader.
            var world = _worldProvider();
            var locale = _settingsProvider().UiLocale;
            _modLoader.ReloadDeclarativeMod(modId, world, locale);
            _onReloaded();
        }
        catch
        {
            // Watcher must not crash the game loop when YAML is temporarily invalid.
        }
    }

    private static bool IsContentFile(string path)
    {
        return path.EndsWith(".yaml", StringComparison.OrdinalIgnoreCase) ||
               path.EndsWith(".yml", StringComparison.OrdinalIgnoreCase) ||
               path.EndsWith(".json", StringComparison.OrdinalIgnoreCase);
    }

    private void DisposeWatchers()
    {
        // Timers are disposed before the watchers, so reloads that are still pending are cancelled
        // as well.
        foreach (var timer in _debounceTimers.Values)
            timer.Dispose();
        _debounceTimers.Clear();

        foreach (var watcher in _watchers.Values)
        {
            watcher.EnableRaisingEvents = false;
            watcher.Dispose();
        }

        _watchers.Clear();
    }

    /// <summary>
    /// Disposing only stops the watcher, so a later Start can rebuild it.
    /// </summary>
    public void Dispose() => Stop();
}
