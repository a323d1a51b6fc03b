using UnityEngine;

/// <summary>
/// The shot cameras of the field: while the local player draws, the game camera zooms to
/// ZoomFov; after the release of a turn shot, one shot camera shows the flight (the first in the
/// list follows the arrow, the second zooms from the shooter) until the next shot or Off.
/// </summary>
public class CameraManager : VolatileMonoSingleton<CameraManager>
{
    [SerializeField]
    private IGameCamera[] listCameras;

    private IGameCamera m_activatedCamera = null;
    private ArrowObject m_followedArrow = null;

    /// <summary>
    /// Whether drawing the bow zooms the view (and aims in the bow's zoomed range).
    /// </summary>
    public static bool IsZoomMode { get; set; }

    /// <summary>
    /// Field of view of the zoomed view; the turn player's zoom item sets it.
    /// </summary>
    public float ZoomFov { get; set; }

    protected override void OnAwaken()
    {
        base.OnAwaken();
        ZoomFov = CommonDefines.CAM_ZOOM_FOV;
        EventManager.SetHitEvent(OnArrowHit, true);
    }

    protected override void OnDestroyed()
    {
        EventManager.SetHitEvent(OnArrowHit, false);
        base.OnDestroyed();
    }

    public void SetZoom(Camera game_camera, bool zoom)
    {
        if (game_camera != null && IsZoomMode)
        {
            game_camera.fieldOfView = zoom ? ZoomFov : CommonDefines.CAM_IDLE_FOV;
        }
    }

    public void On(bool follow_arrow, long id, CommonDefines.FireType fire_type, float velocity, ArrowObject arrow, Vector3 start_pos, Vector3 dest_pos, Vector3 near_target_pos, float ground_height, bool use_slow_cam, bool is_enough_far)
    {
        Off();
        int index = follow_arrow ? 0 : 1;
        if (listCameras == null || listCameras.Length <= index || listCameras[index] == null)
        {
            return;
        }
        m_activatedCamera = listCameras[index];
        m_followedArrow = arrow;
        m_activatedCamera.OnModeSet();
        m_activatedCamera.GroundMaxHeight = ground_height;
        m_activatedCamera.On(id, fire_type, velocity, arrow.HeadTrans, start_pos, dest_pos, near_target_pos, use_slow_cam, is_enough_far);
    }

    public void OnMiss()
    {
        if (m_activatedCamera != null)
        {
            m_activatedCamera.OnMiss();
        }
    }

    public void Off()
    {
        if (m_activatedCamera != null)
        {
            m_activatedCamera.Off();
        }
        m_activatedCamera = null;
        m_followedArrow = null;
    }

    void OnArrowHit(HitData data)
    {
        if (m_activatedCamera != null && data.target != null && data.arrow == m_followedArrow)
        {
            m_activatedCamera.OnCollision(data.target, data.arrow);
        }
    }
}
