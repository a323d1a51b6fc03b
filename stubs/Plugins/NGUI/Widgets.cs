// Stand-in replacement for NGUI: the widgets. Nothing is drawn; each widget keeps the state the game
// sets and reads (text, sprite name, atlas, texture, colour, alpha, depth, size, pivot, fill) in
// serialized fields, so that it survives Instantiate as in a scene.
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
    public abstract float alpha { get; set; }

    // No anchors are kept: positions are the transforms' own.
    public virtual void UpdateAnchors() { }
}

public class UIWidget : UIRect
{
    public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

    [SerializeField] protected Color mColor = Color.white;
    [SerializeField] protected Pivot mPivot = Pivot.Center;
    [SerializeField] protected int mWidth = 100;
    [SerializeField] protected int mHeight = 100;
    [SerializeField] protected int mDepth;

    public Color color { get => mColor; set => mColor = value; }
    public override float alpha { get => mColor.a; set => mColor.a = value; }
    public int depth { get => mDepth; set => mDepth = value; }
    public int width { get => mWidth; set => mWidth = Mathf.Max(2, value); }
    public int height { get => mHeight; set => mHeight = Mathf.Max(2, value); }
    public Pivot pivot { get => mPivot; set => mPivot = value; }
    public virtual Texture mainTexture { get => null; set { } }

    public void SetDimensions(int w, int h) { width = w; height = h; }

    // Sizes come from art the stand-in does not have, so the widget keeps its size.
    public virtual void MakePixelPerfect() { }

    // The widget's rectangle in its own space: (0,0) at the pivot.
    public Vector3[] localCorners
    {
        get
        {
            Vector2 p = NGUIMath.GetPivotOffset(mPivot);
            float x0 = -p.x * mWidth, y0 = -p.y * mHeight, x1 = x0 + mWidth, y1 = y0 + mHeight;
            return new[] { new Vector3(x0, y0), new Vector3(x0, y1), new Vector3(x1, y1), new Vector3(x1, y0) };
        }
    }
}

public class UILabel : UIWidget
{
    [SerializeField] string mText = "";

    public string text { get => mText; set => mText = value ?? ""; }
}

public class UIBasicSprite : UIWidget
{
    public enum Type { Simple, Sliced, Tiled, Filled, Advanced }

    [SerializeField] protected Type mType = Type.Simple;
    [SerializeField] protected float mFillAmount = 1f;

    public Type type { get => mType; set => mType = value; }
    public float fillAmount { get => mFillAmount; set => mFillAmount = Mathf.Clamp01(value); }
}

public class UISprite : UIBasicSprite
{
    [SerializeField] string mSpriteName = "";
    // Kept as a plain object reference so that a new sprite gets no placeholder atlas object.
    [SerializeField] Object mAtlas;

    public string spriteName { get => mSpriteName; set => mSpriteName = value ?? ""; }
    public UIAtlas atlas { get => mAtlas as UIAtlas; set => mAtlas = value; }
}

public class UITexture : UIBasicSprite
{
    [SerializeField] Texture mTexture;
    [SerializeField] Rect mRect = new Rect(0f, 0f, 1f, 1f);

    public override Texture mainTexture { get => mTexture; set => mTexture = value; }
    public Rect uvRect { get => mRect; set => mRect = value; }
}

// A sprite atlas asset; the stand-in has no sprite data.
public class UIAtlas : MonoBehaviour { }
