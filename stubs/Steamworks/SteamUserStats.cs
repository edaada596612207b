// Stand-in for the Steamworks API's SteamUserStats and Steamworks.Data.Achievement: achievements
// and stats are kept in memory; StoreStats moves pending changes to the stored set. As the Steam
// overlay would show them, a new achievement and each store of changed stats write one line to
// standard error.
using Steamworks.Data;

namespace Steamworks
{
    public static class SteamUserStats
    {
        private static readonly Dictionary<string, int> Pending = new();
        private static readonly Dictionary<string, int> Stored = new();
        internal static readonly HashSet<string> Achieved = new();

        public static bool RequestCurrentStats()
        {
            SteamClient.EnsureValid();
            return true;
        }

        public static bool IndicateAchievementProgress(string achName, int curProg, int maxProg)
        {
            SteamClient.EnsureValid();
            if (curProg >= maxProg)
                new Achievement(achName).Trigger(true);
            return true;
        }

        public static bool SetStat(string name, int value)
        {
            SteamClient.EnsureValid();
            Pending[name] = value;
            return true;
        }

        public static bool AddStat(string name, int amount = 1)
        {
            SteamClient.EnsureValid();
            return SetStat(name, GetStatInt(name) + amount);
        }

        /// <summary>The stat's current value, pending changes included; 0 when never set.</summary>
        public static int GetStatInt(string name)
            => Pending.TryGetValue(name, out var v) || Stored.TryGetValue(name, out v) ? v : 0;

        public static bool StoreStats()
        {
            SteamClient.EnsureValid();
            if (Pending.Count > 0)
                Console.Error.WriteLine($"Steam: stats stored: {string.Join(", ", Pending.Select(p => $"{p.Key}={p.Value}"))}");
            foreach (var (name, value) in Pending)
                Stored[name] = value;
            Pending.Clear();
            return true;
        }
    }
}

namespace Steamworks.Data
{
    public readonly struct Achievement
    {
        private readonly string _name;

        public Achievement(string name) => _name = name;

        public bool State => SteamUserStats.Achieved.Contains(_name);

        public bool Trigger(bool apply = true)
        {
            SteamClient.EnsureValid();
            if (!SteamUserStats.Achieved.Add(_name))
                return false;
            Console.Error.WriteLine($"Steam: achievement unlocked: {_name}");
            return true;
        }
    }
}
