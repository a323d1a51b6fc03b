// Stand-in replacement for NGUI: the controls built from widgets (progress and scroll bars, toggles)
// and the grid's child order. Each keeps its value; a click flips a toggle, or turns on a grouped
// one and turns off the rest of its group.
using UnityEngine;

public class UIWidgetContainer : MonoBehaviour { }

public class UIProgressBar : UIWidgetContainer
{
    [SerializeField] protected float mValue = 1f;

    public float value { get => mValue; set => mValue = Mathf.Clamp01(value); }
}

public class UIScrollBar : UIProgressBar
{
    [SerializeField] protected float mSize = 1f;

    public float barSize { get => mSize; set => mSize = Mathf.Clamp01(value); }
}

public class UIToggle : UIWidgetContainer
{
    // Toggles of one group other than 0 are exclusive.
    public int group;
    [SerializeField] bool mValue;

    public bool value
    {
        get => mValue;
        set
        {
            mValue = value;
            if (!value || group == 0) return;
            foreach (UIToggle other in FindObjectsOfType<UIToggle>())
                if (other != this && other.group == group) other.mValue = false;
        }
    }

    void OnClick()
    {
        if (enabled) value = group != 0 || !mValue;
    }
}

public class UIGrid : UIWidgetContainer
{
    // Child orders: left to right, and top to bottom.
    public static int SortHorizontal(Transform a, Transform b) => a.localPosition.x.CompareTo(b.localPosition.x);
    public static int SortVertical(Transform a, Transform b) => b.localPosition.y.CompareTo(a.localPosition.y);
}
