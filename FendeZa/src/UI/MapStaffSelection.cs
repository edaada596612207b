/*
 * Tracks a set of selected staff ids and turns left-button press, move and release on the map into
 * either a click or a drag-box selection. BeginPointer, UpdatePointer and EndPointer must be
 * called in that order for each press. The caller reads SelectionRect after a box select and
 * passes the resolved ids to SetSelection. While move mode is active, pointer input and selection
 * changes are ignored. Clear and CancelMoveMode end that state.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace FendeZa.UI;

/// <summary>
/// 地图框选 + 移动模式：收集需整体移动的员工集合。
/// </summary>
public sealed class MapStaffSelection
{
    /// <summary>
    /// Screen pixels on either axis that the pointer must move before a press counts as a drag.
    /// </summary>
    private const int DragThreshold = 6;

    private readonly HashSet<System.Guid> _selectedIds = new();
    private Point? _dragStart;
    private Rectangle _dragRect;
    private bool _isDragging;
    private bool _pointerDown;
    private bool _moveModeActive;

    public bool IsBoxSelecting => _isDragging;
    public Rectangle SelectionRect => _dragRect;
    public bool IsMoveModeActive => _moveModeActive;
    public bool IsSelectionLocked => _moveModeActive;
    public IReadOnlyCollection<System.Guid> SelectedIds => _selectedIds;
    public int Count => _selectedIds.Count;
    public bool HasSelection => _selectedIds.Count > 0;

    public bool IsSelected(System.Guid id) => _selectedIds.Contains(id);

    public void BeginPointer(Point screenPos)
    {
        if (_moveModeActive)
            return;
        _pointerDown = true;
        _isDragging = false;
        _dragStart = screenPos;
        _dragRect = new Rectangle(screenPos.X, screenPos.Y, 0, 0);
    }

    public void UpdatePointer(Point screenPos, bool leftHeld)
    {
        // Ignores moves without a prior BeginPointer, after the button is released, or during move
        // mode.
        if (_moveModeActive || !_pointerDown || !leftHeld || _dragStart is not Point start)
            return;

        int ddx = screenPos.X - start.X;
        int ddy = screenPos.Y - start.Y;
        // Once past the threshold, dragging stays on until release even if the pointer comes back.
        if (!_isDragging && (System.Math.Abs(ddx) > DragThreshold || System.Math.Abs(ddy) > DragThreshold))
            _isDragging = true;

        // The box is normalised so it is valid whichever direction the drag went.
        if (_isDragging)
            _dragRect = NormalizeRect(start, screenPos);
    }

    /// <summary>松开左键收束框选；区域足够大时报告为框选。</summary>
    public bool EndPointer(Point screenPos, out bool wasBoxSelect)
    {
        wasBoxSelect = false;
        // Returns false only when the release is ignored. Otherwise it returns true, with
        // wasBoxSelect telling a box from a click.
        if (_moveModeActive || !_pointerDown)
            return false;

        _pointerDown = false;
        if (_isDragging)
        {
            _isDragging = false;
            if (_dragRect.Width > DragThreshold || _dragRect.Height > DragThreshold)
            {
                wasBoxSelect = true;
                // Leaves _dragStart and _dragRect in place, so the caller can still read
                // SelectionRect for this box.
                return true;
            }
        }

        _isDragging = false;
        _dragStart = null;
        return true;
    }

    public void SetSelection(IEnumerable<System.Guid> ids)
    {
        if (_moveModeActive)
            return;
        // Copies the ids before clearing, so an input built from the current selection is read
        // before it empties.
        var list = ids.ToList();
        _selectedIds.Clear();
        foreach (var id in list)
            _selectedIds.Add(id);
    }

    public void SelectSingle(System.Guid id)
    {
        if (_moveModeActive)
            return;
        _selectedIds.Clear();
        _selectedIds.Add(id);
    }

    public void Clear()
    {
        // Also leaves move mode, unlike the other setters, which refuse to run during it.
        _selectedIds.Clear();
        _moveModeActive = false;
        CancelDrag();
    }

    public void CancelDrag()
    {
        _pointerDown = false;
        _isDragging = false;
        _dragStart = null;
        _dragRect = Rectangle.Empty;
    }

    public void BeginMoveMode() => _moveModeActive = true;
    public void CancelMoveMode() => _moveModeActive = false;

    /// <summary>
    /// Works during move mode, so staff can drop out of a locked group.
    /// </summary>
    public void Remove(System.Guid id) => _selectedIds.Remove(id);

    /// <summary>
    /// Example: (10,20) and (4,30) give (4, 20, 6, 10).
    /// </summary>
    private static Rectangle NormalizeRect(Point a, Point b)
    {
        int x = System.Math.Min(a.X, b.X);
        int y = System.Math.Min(a.Y, b.Y);
        return new Rectangle(x, y, System.Math.Abs(a.X - b.X), System.Math.Abs(a.Y - b.Y));
    }
}
