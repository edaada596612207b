/*
 * Owns the map's staff box selection and right-click menu and draws their overlays. Initialize
 * must run before Draw, because Draw uses the renderer whenever a box is being dragged. The drag
 * rectangle is drawn first with a translucent fill and border, then the menu on top of it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FendeZa.Core.Simulation;
using FendeZa.Rendering;
using FendeZa.UI;

namespace FendeZa.Input;

/// <summary>
/// 地图交互：框选 / 上下文菜单。
/// </summary>
public sealed class MapInteractionController
{
    private readonly MapStaffSelection _selection = new();
    private readonly StaffContextMenu _contextMenu = new();
    private UiRenderer? _ui;

    public MapStaffSelection Selection => _selection;
    public StaffContextMenu ContextMenu => _contextMenu;

    public void Initialize(Texture2D pixel)
    {
        _ui = new UiRenderer(pixel);
        _contextMenu.Initialize(pixel);
    }

    public void Draw(SpriteBatch sb, FontSet fonts, Point mouse)
    {
        if (_selection.IsBoxSelecting && _selection.SelectionRect.Width > 0)
        {
            var r = _selection.SelectionRect;
            _ui!.Fill(sb, r, new Color(80, 160, 255, 40));
            _ui.Border(sb, r, new Color(120, 190, 255, 180));
        }

        _contextMenu.Draw(sb, fonts, mouse);
    }
}
