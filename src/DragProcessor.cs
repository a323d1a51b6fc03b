/*
 * Turns InputHelper press state into drag start, dragging and end events, raised only while the
 * static IsActivated is true. The events and DragStartPos are static, so every instance of this
 * component raises and updates the same ones.
 */
using UnityEngine;
using System;

public class DragProcessor : MonoBehaviour
{
    static public Vector3 DragStartPos = Vector3.zero;
    public static bool IsActivated = false;

    /// <summary>
    /// Empty default handlers let the events be invoked without a null check.
    /// </summary>
    [HideInInspector]
    static public event Action<Vector3> OnDragStart = (a) => { };
    [HideInInspector]
    static public event Action<Vector3> OnDragEnd = (a) => { };
    [HideInInspector]
    static public event Action<Vector3> OnDragging = (a) => { };

    private bool is_dragging;
    private Vector3 last_pos = Vector3.zero;

    private void Update()
    {
        if (!IsActivated)
        {
            return;
        }

        if (is_dragging)
        {
            if (InputHelper.IsPress)
            {
                var pos = InputHelper.TouchPos;
                OnDragging(pos);
                last_pos = pos;
            }
            else
            {
                // The end event reports the last position seen while pressed, not one read after
                // release.
                OnDragEnd(last_pos);
                is_dragging = false;
                DragStartPos = Vector3.zero;
            }
        }
        else if (InputHelper.IsPressed)
        {
            is_dragging = true;
            DragStartPos = InputHelper.TouchPos;
            last_pos = DragStartPos;
            OnDragStart(InputHelper.TouchPos);
        }
    }
};
