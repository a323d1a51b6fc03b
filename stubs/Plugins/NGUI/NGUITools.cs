// Stand-in replacement for NGUI: the helper functions the game and the other stand-in classes use.
using UnityEngine;

public static class NGUITools
{
    // The camera that draws the layer: the UI camera's, else any camera on an object of that layer.
    public static Camera FindCameraForLayer(int layer)
    {
        UICamera ui = UICamera.FindCameraForLayer(layer);
        Camera cam = ui != null ? ui.GetComponent<Camera>() : null;
        if (cam != null) return cam;
        foreach (Camera c in Object.FindObjectsOfType<Camera>())
            if (c.gameObject.layer == layer) return c;
        return null;
    }

    public static void SetActive(GameObject go, bool state) => SetActive(go, state, true);
    public static void SetActive(GameObject go, bool state, bool compatibilityMode)
    {
        if (go != null) go.SetActive(state);
    }

    public static bool GetActive(Behaviour mb) => mb != null && mb.enabled && mb.gameObject.activeInHierarchy;
    public static bool GetActive(GameObject go) => go != null && go.activeInHierarchy;

    // The nearest component of the type on the object or its parents, active or not.
    public static T FindInParents<T>(GameObject go) where T : Component => go != null ? FindInParents<T>(go.transform) : null;
    public static T FindInParents<T>(Transform trans) where T : Component
    {
        for (Transform t = trans; t != null; t = t.parent)
        {
            T found = t.GetComponent<T>();
            if (found != null) return found;
        }
        return null;
    }
}

public static class NGUIMath
{
    // Where the pivot lies in a rectangle: (0,0) bottom-left to (1,1) top-right.
    public static Vector2 GetPivotOffset(UIWidget.Pivot pv)
    {
        string name = pv.ToString();
        float x = name.EndsWith("Left") ? 0f : name.EndsWith("Right") ? 1f : 0.5f;
        float y = name.StartsWith("Top") ? 1f : name.StartsWith("Bottom") ? 0f : 0.5f;
        return new Vector2(x, y);
    }

    // The bounds of the enabled widgets under content (active ones), in relativeTo's space.
    public static Bounds CalculateRelativeWidgetBounds(Transform relativeTo, Transform content)
    {
        bool any = false;
        Vector3 min = Vector3.zero, max = Vector3.zero;
        foreach (UIWidget w in content.GetComponentsInChildren<UIWidget>())
        {
            if (!w.enabled) continue;
            foreach (Vector3 corner in w.localCorners)
            {
                Vector3 v = relativeTo.InverseTransformPoint(w.transform.TransformPoint(corner));
                if (!any) { min = max = v; any = true; continue; }
                min = new Vector3(Mathf.Min(min.x, v.x), Mathf.Min(min.y, v.y), Mathf.Min(min.z, v.z));
                max = new Vector3(Mathf.Max(max.x, v.x), Mathf.Max(max.y, v.y), Mathf.Max(max.z, v.z));
            }
        }
        return new Bounds((min + max) * 0.5f, max - min);
    }
}
