using System.Collections;
using System.Collections.Generic;
using TableHeader;
using UnityEngine;

/// <summary>
/// One archer on the field: its bow, arm and crosshair, its aim and draw, and the flight of its
/// shots. The local player's shooter aims from the drag input; an AI shooter flies the hit the
/// server decided; any other shooter only shows the pulls and shots that reach it.
/// The aim is a turn (degrees, within the bow's range) from the line to the nearest target's
/// centre. The bow is sighted for that target: in calm air an unturned shot lands on its centre.
/// In flight the arrow falls under gravity and drifts with the wind at WIND_CORRECTION times the
/// wind's speed, so its path is a parabola; it is flown in small steps against the targets' faces
/// and the field's bounds.
/// </summary>
public class Shooter : MonoBehaviour
{
    const float GRAVITY = 9.81f;
    const float DEFAULT_ARROW_LENGTH = 0.8f;
    /// <summary>
    /// How far ahead the aim is sighted when no target stands.
    /// </summary>
    const float DEFAULT_AIM_DISTANCE = 30.0f;
    const float DEFAULT_AIM_RANGE = 1.0f;
    const float MAX_FLIGHT_TIME = 5.0f;
    const float FLIGHT_STEP = 1.0f / 240.0f;
    const string MOTION_IDLE = "idle";
    const string MOTION_PULL = "pull";
    const string MOTION_SHOOT = "shoot";
    /// <summary>
    /// The nock of a drawn arrow, from the shooter's feet.
    /// </summary>
    static readonly Vector3 NOCK_OFFSET = new Vector3(0.0f, 1.5f, 0.3f);

    private ShooterManager m_manager;
    private Player m_player;
    private AimController m_aim;
    private Transform m_trans;
    private Transform m_transAim;

    private AssetLoaderBow m_loaderBow = new AssetLoaderBow();
    private AssetLoaderArm m_loaderArm = new AssetLoaderArm();
    private AssetLoaderCrosshair m_loaderCrosshair = new AssetLoaderCrosshair();
    private GameObject m_objBow;
    private GameObject m_objArm;
    private GameObject m_objCrosshair;
    private Animation m_aniArm;
    private TableHeader_BowResource m_bowData;

    private Vector2 m_aimAngle;
    private Vector3 m_lastDragPos;
    private bool m_isPulling;
    private bool m_isPullComplete;
    private float m_pullStartTime;
    private float m_arrowLength = DEFAULT_ARROW_LENGTH;

    public Player Owner { get { return m_player; } }
    public bool IsActivated { get; private set; }
    public float CurrArrowLength { get { return m_arrowLength; } }
    public Vector3 FireStartPos { get { return m_trans.TransformPoint(NOCK_OFFSET); } }
    /// <summary>
    /// Follows the point the shot would land on in calm air; the scope shows it.
    /// </summary>
    public Transform AimTrans { get { return m_transAim; } }

    void Awake()
    {
        m_trans = transform;
        m_aim = gameObject.AddComponent<AimController>();
        m_transAim = new GameObject("Aim").transform;
        m_transAim.parent = m_trans;
    }

    public void Init(ShooterManager manager, Player player)
    {
        m_manager = manager;
        m_player = player;
        gameObject.name = "Shooter_" + player.SessionID;
        // A rival whose equipment never came is shown with the starting equipment.
        IEnumerator<GameItem> items = player.GetEquipGameItemEnumerable().GetEnumerator();
        if (!items.MoveNext())
        {
            player.SetDefaultGameItem();
        }
        UpdateEquipment();
    }

    #region Equipment
    int GetEquipID(Enum_EquipType type)
    {
        GameItem item = m_player.GetEquipGameItem(type);
        return (item == null) ? 0 : item.TableID;
    }

    public void UpdateEquipment()
    {
        int bow_id = GetEquipID(Enum_EquipType.Bow);
        m_bowData = (bow_id == 0) ? null : Singleton<TableManager>.Instance.GetItemShapeData<TableHeader_BowResource>(bow_id);
        if (m_bowData != null)
        {
            m_loaderBow.Clear();
            m_loaderBow.GetData(m_bowData, (table, obj) => m_objBow = SetModel(m_objBow, obj), 2);
        }
        int arm_id = GetEquipID(Enum_EquipType.Arm);
        TableHeader_ArmResource arm = (arm_id == 0) ? null : Singleton<TableManager>.Instance.GetItemShapeData<TableHeader_ArmResource>(arm_id);
        if (arm != null)
        {
            m_loaderArm.Clear();
            m_loaderArm.GetData(arm, (table, obj) =>
            {
                m_objArm = SetModel(m_objArm, obj);
                m_aniArm = (m_objArm != null) ? m_objArm.GetComponent<Animation>() : null;
            }, 2);
        }
        int crosshair_id = GetEquipID(Enum_EquipType.Crosshair);
        TableHeader_CrosshairResource crosshair = (crosshair_id == 0) ? null : Singleton<TableManager>.Instance.GetItemShapeData<TableHeader_CrosshairResource>(crosshair_id);
        if (crosshair != null)
        {
            m_loaderCrosshair.Clear();
            m_loaderCrosshair.GetData(crosshair, (table, obj) => m_objCrosshair = SetModel(m_objCrosshair, obj), 2);
        }
    }

    GameObject SetModel(GameObject old_obj, GameObject new_obj)
    {
        if (old_obj != null && old_obj != new_obj)
        {
            Destroy(old_obj);
        }
        if (new_obj != null)
        {
            new_obj.transform.parent = m_trans;
            new_obj.transform.localPosition = Vector3.zero;
            new_obj.transform.localRotation = Quaternion.identity;
            new_obj.SetActive(true);
        }
        return new_obj;
    }

    /// <summary>
    /// How far the aim may turn each way, in degrees: the bow's zoomed (Fps) range while drawing
    /// zooms the view, its Move range otherwise.
    /// </summary>
    void GetAimRange(out Vector2 min, out Vector2 max)
    {
        if (m_bowData == null)
        {
            min = new Vector2(-DEFAULT_AIM_RANGE, -DEFAULT_AIM_RANGE);
            max = new Vector2(DEFAULT_AIM_RANGE, DEFAULT_AIM_RANGE);
        }
        else if (CameraManager.IsZoomMode)
        {
            min = new Vector2(m_bowData.FpsMinX, m_bowData.FpsMinY);
            max = new Vector2(m_bowData.FpsMaxX, m_bowData.FpsMaxY);
        }
        else
        {
            min = new Vector2(m_bowData.MoveMinX, m_bowData.MoveMinY);
            max = new Vector2(m_bowData.MoveMaxX, m_bowData.MoveMaxY);
        }
    }

    public void SetPos(Vector3 pos)
    {
        m_trans.position = pos;
        UpdateAimTrans();
    }
    #endregion

    #region Shot cycle
    public void Activate()
    {
        m_isPulling = false;
        m_isPullComplete = false;
        IsActivated = true;
        UpdateAimTrans();
    }

    /// <summary>
    /// Back to an unturned aim for the next shot.
    /// </summary>
    public void ResetData()
    {
        m_aimAngle = Vector2.zero;
        m_isPulling = false;
        m_isPullComplete = false;
        UpdateAimTrans();
    }

    public void ClearShootEvent()
    {
        StopCoroutine("coAIShoot");
        IsActivated = false;
        if (m_isPulling)
        {
            m_isPulling = false;
            Pull(false);
        }
        m_isPullComplete = false;
    }

    public float GetBowShootDelay()
    {
        return m_aim.PullTime + m_aim.HoldTime;
    }

    /// <summary>
    /// The draw or its release as everyone sees and hears it.
    /// </summary>
    public void Pull(bool is_pull)
    {
        AniUtility.SafePlay(m_aniArm, (is_pull ? MOTION_PULL : MOTION_IDLE) + AimHelper.str_ext_motion);
        if (MonoSingleton<SoundManager>.Instance_noneCreate == null)
        {
            return;
        }
        if (is_pull)
        {
            MonoSingleton<SoundManager>.Instance.PlayLoopClip(AttachedSoundData.UI_LAUNCH_CHARGE);
        }
        else
        {
            MonoSingleton<SoundManager>.Instance.StopLoopClip(AttachedSoundData.UI_LAUNCH_CHARGE);
        }
    }

    public void Release()
    {
        AniUtility.SafePlay(m_aniArm, MOTION_SHOOT + AimHelper.str_ext_motion);
        ResetSound();
        if (MonoSingleton<SoundManager>.Instance_noneCreate != null)
        {
            MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.UI_LAUNCH_ARROW);
        }
    }

    public void ResetSound()
    {
        if (MonoSingleton<SoundManager>.Instance_noneCreate != null)
        {
            MonoSingleton<SoundManager>.Instance.StopLoopClip(AttachedSoundData.UI_LAUNCH_CHARGE);
        }
    }

    public void SetArrowLength(float length)
    {
        m_arrowLength = (length > 0.0f) ? length : DEFAULT_ARROW_LENGTH;
    }
    #endregion

    #region Local input
    public void OnInputStart(Vector3 pos)
    {
        if (!IsActivated || m_isPulling || InGameUI.PopupState != 0)
        {
            return;
        }
        m_lastDragPos = pos;
        m_isPulling = true;
        m_isPullComplete = false;
        m_pullStartTime = Time.time;
        m_manager.SetLocalPull(this, true);
        EventManager.ExecuteEvent_Pull(m_player.SessionID, true);
    }

    public void OnInputIng(Vector3 pos)
    {
        if (!m_isPulling)
        {
            return;
        }
        // Aiming items turn the aim faster than the base speed.
        float speed = m_player.AimingSpeed / CommonDefines.AIMING_SPEED;
        Vector2 min, max;
        GetAimRange(out min, out max);
        m_aimAngle.x = Mathf.Clamp(m_aimAngle.x + (pos.x - m_lastDragPos.x) * m_aim.AimRateX * speed, min.x, max.x);
        m_aimAngle.y = Mathf.Clamp(m_aimAngle.y + (pos.y - m_lastDragPos.y) * m_aim.AimRateY * speed, min.y, max.y);
        m_lastDragPos = pos;
        UpdateAimTrans();
    }

    /// <summary>
    /// Letting go of a full draw shoots, unless the finger ended on the cancel button; letting go
    /// earlier lets the string back.
    /// </summary>
    public void OnInputEnd(Vector3 pos)
    {
        if (!m_isPulling)
        {
            return;
        }
        m_isPulling = false;
        InGameUI ui = VolatileMonoSingleton<InGameUI>.Instance_noneCreate;
        m_manager.SetLocalPull(this, false);
        if (!m_isPullComplete || (ui != null && ui.CheckShootCancel()))
        {
            m_isPullComplete = false;
            if (ui != null)
            {
                ui.ResetAiming();
            }
            EventManager.ExecuteEvent_Pull(m_player.SessionID, false);
            return;
        }
        IsActivated = false;
        m_isPullComplete = false;
        ShootData data = Simulate(GetAimPoint());
        m_player.SavedShootData = data;
        m_manager.SetLocalShot(this);
        EventManager.ExecuteEvent_Shoot(m_player.SessionID, data);
    }

    void Update()
    {
        // The sighted target may move, and the aim with it.
        if (IsActivated)
        {
            UpdateAimTrans();
        }
        if (!m_isPulling)
        {
            return;
        }
        float rate = (m_aim.PullTime > 0.0f) ? Mathf.Clamp01((Time.time - m_pullStartTime) / m_aim.PullTime) : 1.0f;
        m_manager.SetGauge(rate);
        if (rate >= 1.0f && !m_isPullComplete)
        {
            m_isPullComplete = true;
            m_manager.SetLocalPullComplete(this);
            EventManager.ExecuteEvent_PullComplete();
        }
    }
    #endregion

    #region AI
    /// <summary>
    /// Draws, holds and lets go so that the arrow lands where the server's result put it.
    /// </summary>
    public void SetAIShoot(AIShootData data)
    {
        StopCoroutine("coAIShoot");
        StartCoroutine("coAIShoot", data);
    }

    IEnumerator coAIShoot(AIShootData data)
    {
        Pull(true);
        yield return new WaitForSeconds(GetBowShootDelay());
        if (!IsActivated)
        {
            yield break;
        }
        IsActivated = false;
        Vector3 fire_pos = FireStartPos;
        float time = (data.pos - fire_pos).magnitude / m_player.ArrowSpeed;
        Vector3 velocity = (data.pos - fire_pos - Vector3.down * (0.5f * GRAVITY * time * time)) / time;
        ShootData shoot;
        if (data.target_obj != null && data.score_index >= 0)
        {
            shoot = new ShootData { firePos = fire_pos };
            shoot.listResults.Add(new ShootResult
            {
                id = data.target_obj.ID,
                hitScoreIndex = data.score_index,
                hitLocalPos = data.target_obj.transCenter.InverseTransformPoint(data.pos),
                hitTime = time
            });
            SetPath(shoot, velocity, time);
        }
        else
        {
            shoot = Fly(fire_pos, velocity, false);
        }
        shoot.shotKey = data.shot_key;
        EventManager.ExecuteEvent_Shoot(m_player.SessionID, shoot);
    }
    #endregion

    #region Simulation
    /// <summary>
    /// The point the shot lands on in calm air: the nearest target's centre turned by the aim.
    /// </summary>
    public Vector3 GetAimPoint()
    {
        Vector3 fire_pos = FireStartPos;
        FieldManager field = VolatileMonoSingleton<FieldManager>.Instance_noneCreate;
        Transform center = (field != null && m_player != null) ? field.GetNearestTargetCenter(m_player.TeamIndex, fire_pos) : null;
        Vector3 line = (center != null) ? center.position - fire_pos : m_trans.forward * DEFAULT_AIM_DISTANCE;
        Quaternion turn = Quaternion.LookRotation(line) * Quaternion.Euler(-m_aimAngle.y, m_aimAngle.x, 0.0f);
        return fire_pos + turn * Vector3.forward * line.magnitude;
    }

    void UpdateAimTrans()
    {
        if (m_player != null)
        {
            m_transAim.position = GetAimPoint();
        }
    }

    /// <summary>
    /// The shot at aim_point in the wind blowing on this shooter now.
    /// </summary>
    public ShootData Simulate(Vector3 aim_point)
    {
        Vector3 fire_pos = FireStartPos;
        float time = Mathf.Max((aim_point - fire_pos).magnitude / m_player.ArrowSpeed, FLIGHT_STEP);
        // Launched to land on the aim point in calm air; the wind then carries it.
        Vector3 launch = (aim_point - fire_pos - Vector3.down * (0.5f * GRAVITY * time * time)) / time;
        Vector3 wind = Singleton<WindManager>.Instance.GetActivatedWind(m_player.WindPowerRate);
        return Fly(fire_pos, launch + wind * CommonDefines.WIND_CORRECTION, true);
    }

    /// <summary>
    /// Points the current aim would score (the tutorial checks the aim with it).
    /// </summary>
    public int GetShootScoreSimulation()
    {
        ShootData data = Simulate(GetAimPoint());
        FieldManager field = VolatileMonoSingleton<FieldManager>.Instance_noneCreate;
        int score = 0;
        for (int i = 0, max = data.listResults.Count; i < max; ++i)
        {
            TargetObject target = (field != null) ? field.FindObject(data.listResults[i].id) : null;
            if (target != null)
            {
                score += target.GetScore(data.listResults[i].hitScoreIndex);
            }
        }
        return score;
    }

    static Vector3 GetFlightPos(Vector3 fire_pos, Vector3 velocity, float time)
    {
        return fire_pos + velocity * time + Vector3.down * (0.5f * GRAVITY * time * time);
    }

    /// <summary>
    /// Flies the arrow from fire_pos step by step. Each target face it crosses inside a score area
    /// is a hit; a target that stops arrows, the ground or the backstop ends the flight.
    /// </summary>
    ShootData Fly(Vector3 fire_pos, Vector3 velocity, bool hit_targets)
    {
        ShootData data = new ShootData { firePos = fire_pos };
        TargetObject[] targets = hit_targets ? FindObjectsOfType<TargetObject>() : new TargetObject[0];
        List<KeyValuePair<TargetObject, ShootResult>> crossed = new List<KeyValuePair<TargetObject, ShootResult>>();
        Vector3 prev = fire_pos;
        float time = 0.0f;
        float end_time = MAX_FLIGHT_TIME;
        while (time < MAX_FLIGHT_TIME)
        {
            float next_time = time + FLIGHT_STEP;
            Vector3 next = GetFlightPos(fire_pos, velocity, next_time);
            float rate;
            CommonDefines.EnvMaterials mat;
            bool bound = ColliderCtrl.CheckHit(prev, next, out rate, out mat);
            float bound_time = bound ? time + rate * FLIGHT_STEP : float.MaxValue;

            crossed.Clear();
            for (int i = 0; i < targets.Length; ++i)
            {
                TargetObject target = targets[i];
                if (!target.IsActivated())
                {
                    continue;
                }
                Vector3 from = target.transCenter.InverseTransformPoint(prev);
                Vector3 to = target.transCenter.InverseTransformPoint(next);
                if ((from.z < 0.0f) == (to.z < 0.0f))
                {
                    continue;
                }
                float face_rate = from.z / (from.z - to.z);
                float hit_time = time + face_rate * FLIGHT_STEP;
                Vector3 local = Vector3.Lerp(from, to, face_rate);
                local.z = 0.0f;
                int score_index = target.GetScoreIndex(local);
                if (score_index < 0 || hit_time > bound_time)
                {
                    continue;
                }
                crossed.Add(new KeyValuePair<TargetObject, ShootResult>(target, new ShootResult { id = target.ID, hitScoreIndex = score_index, hitLocalPos = local, hitTime = hit_time }));
            }
            crossed.Sort((l, r) => l.Value.hitTime.CompareTo(r.Value.hitTime));
            for (int i = 0; i < crossed.Count; ++i)
            {
                data.listResults.Add(crossed[i].Value);
                if (crossed[i].Key.IsStopArrowMoving())
                {
                    SetPath(data, velocity, crossed[i].Value.hitTime);
                    return data;
                }
            }
            if (bound)
            {
                data.matIndex = (byte)mat;
                end_time = bound_time;
                break;
            }
            prev = next;
            time = next_time;
        }
        SetPath(data, velocity, end_time);
        return data;
    }

    /// <summary>
    /// The flight as the curve ArrowObject draws: the parabola over [0, time] is the quadratic
    /// curve whose control point lies half the flight along the launch line.
    /// </summary>
    static void SetPath(ShootData data, Vector3 velocity, float time)
    {
        data.lifeTime = time;
        data.fireDirectDestPos = data.firePos + velocity * (time * 0.5f);
        data.fireDestPos = GetFlightPos(data.firePos, velocity, time);
    }
    #endregion

    void OnDestroy()
    {
        m_loaderBow.Clear();
        m_loaderArm.Clear();
        m_loaderCrosshair.Clear();
    }
}
