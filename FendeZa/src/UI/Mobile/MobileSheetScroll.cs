/*
 * Turns a vertical drag in the sheet body into a scroll offset, using the current and previous
 * mouse states each frame. Tracking starts only on a fresh press inside the body. Each later frame
 * subtracts the Y movement from the offset and clamps it to between 0 and maxScroll. Tracking
 * resets on release or when the pointer leaves the body. IsScrolling separates a drag from a tap
 * once the total drag passes 6 scaled px.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace FendeZa.UI.Mobile;

/// <summary>Sheet 内拖拽滚动 + 跨帧偏移管理。</summary>
public sealed class MobileSheetScroll
{
    private bool _tracking;
    private int _lastY;
    private int _totalDrag;

    /// <summary>判断当前是否处于滚动（跟踪中且拖拽距离超过阈值）。</summary>
    public bool IsScrolling => _tracking && System.Math.Abs(_totalDrag) > UiScale.S(6);

    public void Reset()
    {
        _tracking = false;
        _totalDrag = 0;
    }

    /// <summary>每帧调用：按拖拽更新 scrollOffset。</summary>
    public void Update(Rectangle body, MouseState mouse, MouseState prevMouse, ref int scrollOffset, int maxScroll)
    {
        // Content with no scroll range pins the offset to 0.
        if (maxScroll <= 0) { scrollOffset = 0; Reset(); return; }

        // 无按键且未跟踪时复位
        bool isPressed = mouse.LeftButton == ButtonState.Pressed;
        bool wasPressed = prevMouse.LeftButton == ButtonState.Pressed;
        if (!isPressed && !wasPressed && !_tracking) { Reset(); return; }

        // 新按下：只有按在内容区才开始跟踪
        if (!_tracking && isPressed && !wasPressed && body.Contains(mouse.Position))
        {
            _tracking = true;
            _lastY = mouse.Y;
            _totalDrag = 0;
            return;
        }
        if (!_tracking) return;

        // 抬起或移出内容区时复位
        if (!isPressed && !wasPressed) { Reset(); return; }
        if (!body.Contains(mouse.Position) && !body.Contains(prevMouse.Position)) { Reset(); return; }

        int dy = mouse.Y - _lastY;
        _lastY = mouse.Y;
        if (dy == 0) return;

        _totalDrag += dy;
        // Dragging down (a positive dy) lowers the offset and shows earlier content.
        scrollOffset = System.Math.Clamp(scrollOffset - dy, 0, maxScroll);
    }
}
