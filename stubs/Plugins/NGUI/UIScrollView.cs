// Stand-in replacement for NGUI: the scroll view and centring on a child. The content (the scroll
// view's children) moves by moving the scroll view's transform and shifting its panel's clip the
// other way, so the view slides over the content. Drags move the content at once and, when it is
// restricted, never past its ends: there is no momentum or spring, so Stop has nothing to stop.
using System;
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
    public enum Movement { Horizontal, Vertical, Unrestricted, Custom }

    public Movement movement = Movement.Horizontal;
    public UIWidget.Pivot contentPivot = UIWidget.Pivot.TopLeft;
    public bool restrictWithinPanel = true;
    // Told each time a drag moves the content.
    public Action onMomentumDragging;

    // Kept as plain object references so that a new scroll view gets no placeholder scroll bars.
    [SerializeField] UnityEngine.Object mHorizontalScrollBar, mVerticalScrollBar;
    public UIProgressBar horizontalScrollBar { get => mHorizontalScrollBar as UIProgressBar; set => mHorizontalScrollBar = value; }
    public UIProgressBar verticalScrollBar { get => mVerticalScrollBar as UIProgressBar; set => mVerticalScrollBar = value; }

    protected UIPanel mPanel;
    protected bool mCalculatedBounds, mIgnoreCallbacks, mShouldMove, mPressed;
    protected Bounds mBounds;

    protected virtual void Awake() { mPanel = GetComponent<UIPanel>(); }
    protected virtual void Start()
    {
        if (mPanel == null) mPanel = GetComponent<UIPanel>();  // a panel added after the scroll view
        UpdateScrollbars(true);
    }

    // The content's bounds in the panel's space.
    public Bounds bounds
    {
        get
        {
            if (!mCalculatedBounds)
            {
                mCalculatedBounds = true;
                mBounds = NGUIMath.CalculateRelativeWidgetBounds(transform, transform);
            }
            return mBounds;
        }
    }

    bool Moves(int axis) => movement == Movement.Unrestricted || (axis == 0 ? movement == Movement.Horizontal : movement == Movement.Vertical);

    // The view's rectangle in the panel's space: centre and half size, less the soft edge.
    void View(out Vector2 center, out Vector2 half)
    {
        Vector4 clip = mPanel.finalClipRegion;
        center = new Vector2(clip.x, clip.y);
        half = new Vector2(clip.z * 0.5f, clip.w * 0.5f);
        if (mPanel.clipping == UIDrawCall.Clipping.SoftClip) half -= mPanel.clipSoftness;
    }

    // Whether the content is larger than the view along a direction it moves in.
    public bool shouldMove
    {
        get
        {
            if (mPanel == null) return false;
            View(out _, out Vector2 half);
            Bounds b = bounds;
            return (Moves(0) && b.extents.x > half.x + 0.001f) || (Moves(1) && b.extents.y > half.y + 0.001f);
        }
    }

    // Where the view centre lies when it shows the given fraction of the content: 0 shows the left
    // (top) end, 1 the right (bottom) end.
    float ViewCenter(int axis, float amount, Bounds b, float half)
    {
        float min = axis == 0 ? b.min.x : b.min.y, max = axis == 0 ? b.max.x : b.max.y;
        return axis == 0 ? Mathf.Lerp(min + half, max - half, amount) : Mathf.Lerp(max - half, min + half, amount);
    }

    void MoveViewTo(Vector2 target)
    {
        View(out Vector2 center, out _);
        Vector3 relative = new Vector3(Moves(0) ? center.x - target.x : 0f, Moves(1) ? center.y - target.y : 0f);
        if (relative.x != 0f || relative.y != 0f) MoveRelative(relative);
    }

    // Places the view over the content by fractions (0 to 1) along x and y.
    public void SetDragAmount(float x, float y)
    {
        if (mPanel == null) return;
        Bounds b = bounds;
        if (b.extents.x == 0f && b.extents.y == 0f) return;
        View(out _, out Vector2 half);
        MoveViewTo(new Vector2(ViewCenter(0, x, b, half.x), ViewCenter(1, y, b, half.y)));
    }

    // Shows the content's start, as its pivot names it.
    public void ResetPosition()
    {
        mCalculatedBounds = false;
        Vector2 pv = NGUIMath.GetPivotOffset(contentPivot);
        SetDragAmount(pv.x, 1f - pv.y);
        UpdateScrollbars(false);
    }

    // Places the view as the scroll bars show (without any it stays where it is).
    public void UpdatePosition()
    {
        if (mIgnoreCallbacks || horizontalScrollBar == null && verticalScrollBar == null) return;
        mCalculatedBounds = false;
        Vector2 pv = NGUIMath.GetPivotOffset(contentPivot);
        SetDragAmount(horizontalScrollBar != null ? horizontalScrollBar.value : pv.x, verticalScrollBar != null ? verticalScrollBar.value : 1f - pv.y);
        UpdateScrollbars(false);
    }

    // Keeps the view inside a larger content, or shows the content's start when it is smaller.
    public void RestrictWithinBounds()
    {
        if (mPanel == null) return;
        Bounds b = bounds;
        if (b.extents.x == 0f && b.extents.y == 0f) return;
        View(out Vector2 center, out Vector2 half);
        Vector2 pv = NGUIMath.GetPivotOffset(contentPivot);
        float x = b.extents.x > half.x ? Mathf.Clamp(center.x, b.min.x + half.x, b.max.x - half.x) : ViewCenter(0, pv.x, b, half.x);
        float y = b.extents.y > half.y ? Mathf.Clamp(center.y, b.min.y + half.y, b.max.y - half.y) : ViewCenter(1, 1f - pv.y, b, half.y);
        MoveViewTo(new Vector2(x, y));
    }

    // Moves the content by the offset (in the parent's space); the view stays where it is on screen.
    public void MoveRelative(Vector3 relative)
    {
        transform.localPosition += relative;
        if (mPanel != null) mPanel.clipOffset -= new Vector2(relative.x, relative.y);
        mCalculatedBounds = false;  // onClipMove may have rearranged the content
        UpdateScrollbars(false);
    }

    public void Press(bool pressed)
    {
        mPressed = pressed;
        mCalculatedBounds = false;
        if (!pressed && restrictWithinPanel) RestrictWithinBounds();
    }

    // Moves the content with the current touch's movement, along the directions it moves in.
    public void Drag()
    {
        if (!mPressed || UICamera.currentTouch == null) return;
        Vector2 d = UICamera.currentTouch.delta;
        MoveRelative(new Vector3(Moves(0) ? d.x : 0f, Moves(1) ? d.y : 0f));
        if (restrictWithinPanel) RestrictWithinBounds();
        onMomentumDragging?.Invoke();
    }

    // A wheel step moves the content by a quarter of the view.
    public void Scroll(float delta)
    {
        if (mPanel == null) return;
        View(out _, out Vector2 half);
        MoveRelative(new Vector3(Moves(0) ? delta * half.x * 0.5f : 0f, Moves(1) ? -delta * half.y * 0.5f : 0f));
        if (restrictWithinPanel) RestrictWithinBounds();
    }

    public void Stop() { }

    // Shows on the scroll bars how far the view is along the content and how much of it shows.
    public virtual void UpdateScrollbars(bool recalculateBounds)
    {
        if (mPanel == null) return;
        if (recalculateBounds) { mCalculatedBounds = false; mShouldMove = shouldMove; }
        if (horizontalScrollBar == null && verticalScrollBar == null) return;
        Bounds b = bounds;
        View(out Vector2 center, out Vector2 half);
        mIgnoreCallbacks = true;
        if (horizontalScrollBar != null) SetBar(horizontalScrollBar, b.max.x - b.min.x, 2f * half.x, center.x - half.x - b.min.x);
        if (verticalScrollBar != null) SetBar(verticalScrollBar, b.max.y - b.min.y, 2f * half.y, b.max.y - center.y - half.y);
        mIgnoreCallbacks = false;
    }

    static void SetBar(UIProgressBar bar, float content, float view, float scrolled)
    {
        bar.value = content > view ? Mathf.Clamp01(scrolled / (content - view)) : 0f;
        if (bar is UIScrollBar sb) sb.barSize = content > view ? view / content : 1f;
    }
}

public class UICenterOnChild : MonoBehaviour
{
    // Centres the active child nearest to the view's centre.
    public void Recenter()
    {
        UIPanel panel = NGUITools.FindInParents<UIPanel>(gameObject);
        if (panel == null) return;
        Vector3[] corners = panel.worldCorners;
        Vector3 center = (corners[0] + corners[2]) * 0.5f;
        Transform closest = null;
        float best = float.MaxValue;
        foreach (Transform child in transform)
        {
            if (!child.gameObject.activeInHierarchy) continue;
            float d = (child.position - center).sqrMagnitude;
            if (d < best) { best = d; closest = child; }
        }
        if (closest != null) CenterOn(closest);
    }

    // Moves the scroll view so that the target sits at the view's centre.
    public void CenterOn(Transform target)
    {
        UIScrollView sv = NGUITools.FindInParents<UIScrollView>(gameObject);
        UIPanel panel = sv != null ? sv.GetComponent<UIPanel>() : null;
        if (panel == null || target == null) return;
        Vector4 clip = panel.finalClipRegion;
        Vector3 offset = panel.transform.InverseTransformPoint(target.position) - new Vector3(clip.x, clip.y);
        if (sv.movement == UIScrollView.Movement.Horizontal) offset.y = 0f;
        else if (sv.movement == UIScrollView.Movement.Vertical) offset.x = 0f;
        offset.z = 0f;
        sv.MoveRelative(-offset);
    }
}
