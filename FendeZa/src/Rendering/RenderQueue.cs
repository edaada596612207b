using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FendeZa.Rendering;

/// <summary>
/// Collects draw commands from components (map tilemap, staff, SCP, rooms, UI contributors, etc.)
/// and flushes them in layer order.
/// </summary>
public sealed class RenderQueue
{
    private readonly List<RenderCommand> _commands = new();

    /// <summary>
    /// Enqueues a draw command at the given layer. The optional order param controls
    /// sub-ordering within the same layer (lower = drawn first).
    /// </summary>
    public void Enqueue(RenderLayer layer, Action<SpriteBatch> draw, int order = 0)
    {
        // Commands are kept until Flush or Clear. Enqueueing never sorts.
        _commands.Add(new RenderCommand(layer, order, draw));
    }

    /// <summary>
    /// Sorts by (Layer, Order) then calls each draw delegate with the SpriteBatch.
    /// The queue is cleared after flush.
    /// </summary>
    public void Flush(SpriteBatch sb)
    {
        // An empty queue returns early without sorting.
        if (_commands.Count == 0)
        {
            return;
        }

        // List.Sort is unstable, so commands with equal layer and order may not keep their enqueue
        // order. Use distinct order values where sequence matters.
        _commands.Sort((a, b) =>
        {
            var layerCompare = a.Layer.CompareTo(b.Layer);
            return layerCompare != 0 ? layerCompare : a.Order.CompareTo(b.Order);
        });

        foreach (var cmd in _commands)
        {
            cmd.Draw(sb);
        }

        // Clearing after drawing means each command runs once per flush. Callers re-enqueue every
        // frame.
        _commands.Clear();
    }

    public void Clear()
    {
        _commands.Clear();
    }

    public int Count => _commands.Count;

    private readonly record struct RenderCommand(
        RenderLayer Layer,
        int Order,
        Action<SpriteBatch> Draw);
}
