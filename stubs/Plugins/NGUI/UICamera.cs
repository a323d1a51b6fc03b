// Stand-in replacement for NGUI: input. Nothing is ray-cast: the host (or a test) names the object
// a touch lands on, and UICamera sends it NGUI's messages (OnPress, OnClick, OnDrag, OnDragOver,
// OnDragOut) by SendMessage, so they reach its UIEventListener and any script on it with those
// methods. Click(go) is a press, a release and a click on go.
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour
{
    public class MouseOrTouch
    {
        public GameObject current;  // the object under the touch
        public GameObject last;     // the object under it before
        public GameObject pressed;  // the object the touch went down on
        public Vector2 delta;       // the last drag's movement, in the UI's units
    }

    static readonly List<UICamera> cameras = new List<UICamera>();
    static readonly HashSet<GameObject> pressedObjects = new HashSet<GameObject>();

    public static MouseOrTouch currentTouch = new MouseOrTouch();

    void OnEnable() => cameras.Add(this);
    void OnDisable() => cameras.Remove(this);

    // The UI camera on an object of that layer, else the first one.
    public static UICamera FindCameraForLayer(int layer)
    {
        cameras.RemoveAll(c => c == null);
        return cameras.Find(c => c.gameObject.layer == layer) ?? (cameras.Count > 0 ? cameras[0] : null);
    }

    public static bool IsPressed(GameObject go) => go != null && pressedObjects.Contains(go);

    // Sends the message (with its argument, if any) to the object's scripts.
    public static void Notify(GameObject go, string funcName, object obj)
    {
        if (go != null) go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
    }

    // A touch going down on (true) or up from (false) the object.
    public static void Press(GameObject go, bool pressed)
    {
        currentTouch.last = currentTouch.current;
        currentTouch.current = go;
        if (pressed) { currentTouch.pressed = go; pressedObjects.Add(go); }
        else { pressedObjects.Remove(go); currentTouch.pressed = null; }
        Notify(go, "OnPress", pressed);
    }

    // A tap: press, release and click, as NGUI gives a touch released where it went down.
    public static void Click(GameObject go)
    {
        Press(go, true);
        Press(go, false);
        Notify(go, "OnClick", null);
    }

    // The pressed touch moving by delta; when it moves onto another object (over), the object it
    // leaves gets OnDragOut and the new one OnDragOver.
    public static void Drag(Vector2 delta, GameObject over = null)
    {
        GameObject dragged = currentTouch.pressed;
        currentTouch.delta = delta;
        if (over != null && over != currentTouch.current)
        {
            currentTouch.last = currentTouch.current;
            currentTouch.current = over;
            Notify(currentTouch.last, "OnDragOut", dragged);
            Notify(over, "OnDragOver", dragged);
        }
        Notify(dragged, "OnDrag", delta);
    }
}

public class UIEventListener : MonoBehaviour
{
    public delegate void VoidDelegate(GameObject go);
    public delegate void BoolDelegate(GameObject go, bool state);

    public VoidDelegate onClick, onDragOver, onDragOut;
    public BoolDelegate onPress;

    void OnClick() => onClick?.Invoke(gameObject);
    void OnPress(bool isPressed) => onPress?.Invoke(gameObject, isPressed);
    void OnDragOver(GameObject draggedObject) => onDragOver?.Invoke(gameObject);
    void OnDragOut(GameObject draggedObject) => onDragOut?.Invoke(gameObject);

    public static UIEventListener Get(GameObject go)
    {
        UIEventListener listener = go.GetComponent<UIEventListener>();
        if (listener == null) listener = go.AddComponent<UIEventListener>();
        return listener;
    }
}
