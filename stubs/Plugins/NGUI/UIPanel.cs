// Stand-in replacement for NGUI: the panel and its clip region. Nothing is drawn; the panel keeps its
// depth, alpha and clipping, and moving the clip (clipOffset) tells onClipMove as NGUI does.
using UnityEngine;

public class UIDrawCall : MonoBehaviour
{
    public enum Clipping { None, TextureMask, SoftClip, ConstrainButDontClip }
}

public class UIPanel : UIRect
{
    public delegate void OnClippingMoved(UIPanel panel);

    public OnClippingMoved onClipMove;

    [SerializeField] float mAlpha = 1f;
    [SerializeField] int mDepth;
    [SerializeField] UIDrawCall.Clipping mClipping = UIDrawCall.Clipping.None;
    // Centre x, y and size z (width), w (height), in the panel's space.
    [SerializeField] Vector4 mClipRange = new Vector4(0f, 0f, 300f, 200f);
    [SerializeField] Vector2 mClipOffset = Vector2.zero;
    [SerializeField] Vector2 mClipSoftness = new Vector2(4f, 4f);

    public override float alpha { get => mAlpha; set => mAlpha = Mathf.Clamp01(value); }
    public int depth { get => mDepth; set => mDepth = value; }
    public UIDrawCall.Clipping clipping { get => mClipping; set => mClipping = value; }
    public Vector4 baseClipRegion { get => mClipRange; set => mClipRange = value; }
    public Vector2 clipSoftness { get => mClipSoftness; set => mClipSoftness = value; }

    public Vector2 clipOffset
    {
        get => mClipOffset;
        set
        {
            if (mClipOffset.x == value.x && mClipOffset.y == value.y) return;
            mClipOffset = value;
            onClipMove?.Invoke(this);
        }
    }

    // The clip region moved by the offset; a panel that does not clip sees the whole screen.
    public Vector4 finalClipRegion =>
        mClipping == UIDrawCall.Clipping.None
            ? new Vector4(mClipOffset.x, mClipOffset.y, Screen.width, Screen.height)
            : new Vector4(mClipRange.x + mClipOffset.x, mClipRange.y + mClipOffset.y, mClipRange.z, mClipRange.w);

    // The clip region's corners in world space: bottom-left, top-left, top-right, bottom-right.
    public Vector3[] worldCorners
    {
        get
        {
            Vector4 r = finalClipRegion;
            float x0 = r.x - r.z * 0.5f, y0 = r.y - r.w * 0.5f, x1 = x0 + r.z, y1 = y0 + r.w;
            return new[] { transform.TransformPoint(new Vector3(x0, y0)), transform.TransformPoint(new Vector3(x0, y1)),
                transform.TransformPoint(new Vector3(x1, y1)), transform.TransformPoint(new Vector3(x1, y0)) };
        }
    }
}
