using UnityEngine;

/// <summary>
/// The first touch's state: IsPressed on the frame it begins, IsPress while it is held, TouchPos
/// its screen position.
/// </summary>
public static class InputHelper
{
    public static Vector3 TouchPos
    {
        get
        {
            if (Input.touchCount == 0)
            {
                return Vector3.zero;
            }
            Vector2 pos = Input.GetTouch(0).position;
            return new Vector3(pos.x, pos.y, 0f);
        }
    }

    public static bool IsPress
    {
        get
        {
            if (Input.touchCount == 0)
            {
                return false;
            }
            TouchPhase phase = Input.GetTouch(0).phase;
            return phase != TouchPhase.Ended && phase != TouchPhase.Canceled;
        }
    }

    public static bool IsPressed
    {
        get
        {
            return Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Began;
        }
    }
};
