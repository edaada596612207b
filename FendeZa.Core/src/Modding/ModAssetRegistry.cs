/*
 * Keeps one icon path per room id, so registering an id again replaces the earlier path and
 * lookups of unknown ids give null.
 */
using System.Collections.Generic;

namespace FendeZa.Core.Modding;

/// <summary>Registered UI assets from declarative and code-first content.</summary>
public sealed class ModAssetRegistry
{
    private readonly Dictionary<string, string> _roomIcons = new();

    public void RegisterRoomIcon(string roomId, string absolutePath) =>
        _roomIcons[roomId] = absolutePath;

    public string? GetRoomIconPath(string roomId) =>
        _roomIcons.TryGetValue(roomId, out var path) ? path : null;

    /// <summary>
    /// Ids that were never registered are passed over without error.
    /// </summary>
    public void UnregisterRooms(IEnumerable<string> roomIds)
    {
        foreach (var id in roomIds)
            _roomIcons.Remove(id);
    }

    public void Clear() => _roomIcons.Clear();
}
