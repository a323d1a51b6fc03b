using System;
using System.Collections.Generic;
using TableHeader;
using UnityEngine;

/// <summary>
/// The match's shooters, one per player, and what they share: the drag input and the shoot gauge
/// of the local player, the game camera behind the shooter in play, and the arrows they fire.
/// </summary>
public class ShooterManager : VolatileMonoSingleton<ShooterManager>
{
    /// <summary>
    /// The game camera's place behind the shooter in play.
    /// </summary>
    static readonly Vector3 CAMERA_OFFSET = new Vector3(0.0f, 1.8f, -1.5f);

    [SerializeField]
    private Camera cameraGame;
    [SerializeField]
    private InputManager scriptInput;
    [SerializeField]
    private UIObjectShootGauge scriptGauge;

    private Dictionary<long, Shooter> m_dicShooters = new Dictionary<long, Shooter>();
    private bool m_isFollowingCamera;
    private bool m_isSlowingCamera;

    public Camera GameCamera { get { return cameraGame; } }

    public void Init(bool following_camera, bool slowing_camera, List<Player> players, Vector3[] positions)
    {
        Clear();
        m_isFollowingCamera = following_camera;
        m_isSlowingCamera = slowing_camera;
        for (int i = 0, max = players.Count; i < max; ++i)
        {
            GameObject obj = new GameObject();
            obj.transform.parent = transform;
            Shooter shooter = obj.AddComponent<Shooter>();
            shooter.Init(this, players[i]);
            shooter.SetPos(positions[i]);
            m_dicShooters[players[i].SessionID] = shooter;
        }
    }

    public void Clear()
    {
        ClearShootEvent();
        foreach (Shooter shooter in m_dicShooters.Values)
        {
            Destroy(shooter.gameObject);
        }
        m_dicShooters.Clear();
        if (VolatileMonoSingleton<CameraManager>.Instance_noneCreate != null)
        {
            VolatileMonoSingleton<CameraManager>.Instance_noneCreate.Off();
        }
    }

    public Shooter GetShooter(Player player)
    {
        Shooter shooter = null;
        if (player != null)
        {
            m_dicShooters.TryGetValue(player.SessionID, out shooter);
        }
        return shooter;
    }

    /// <summary>
    /// Places the players of the coming turn; the others stay in view only when players keep
    /// their places (show_others).
    /// </summary>
    public void Activate(bool show_others, List<Player> players, Vector3[] positions)
    {
        foreach (Shooter shooter in m_dicShooters.Values)
        {
            int index = players.IndexOf(shooter.Owner);
            shooter.gameObject.SetActive(index >= 0 || show_others);
            if (index >= 0)
            {
                shooter.SetPos(positions[index]);
            }
        }
    }

    /// <summary>
    /// target_setters: the turn player steps up to the shooting place, and the view goes with it.
    /// </summary>
    public void SetShooterPos(Player player, Vector3 pos, bool target_setters)
    {
        Shooter shooter = GetShooter(player);
        if (shooter == null)
        {
            return;
        }
        shooter.SetPos(pos);
        if (target_setters || Singleton<UserManager>.Instance.IsLocalPlayer(player))
        {
            PlaceCamera(shooter);
        }
    }

    void PlaceCamera(Shooter shooter)
    {
        if (cameraGame == null)
        {
            return;
        }
        cameraGame.transform.position = shooter.transform.TransformPoint(CAMERA_OFFSET);
        cameraGame.transform.LookAt(shooter.GetAimPoint());
    }

    public void ActivateShooter(Player player, CommonDefines.FireType fire_type)
    {
        Shooter shooter = GetShooter(player);
        if (shooter == null)
        {
            return;
        }
        if (VolatileMonoSingleton<CameraManager>.Instance_noneCreate != null)
        {
            VolatileMonoSingleton<CameraManager>.Instance_noneCreate.Off();
        }
        shooter.Activate();
        if (Singleton<UserManager>.Instance.IsLocalPlayer(player))
        {
            scriptInput.SetEvent(shooter.OnInputStart, shooter.OnInputIng, shooter.OnInputEnd);
            scriptGauge.Clear();
            if (VolatileMonoSingleton<InGameUI>.Instance_noneCreate != null)
            {
                VolatileMonoSingleton<InGameUI>.Instance_noneCreate.ShowScope(shooter.AimTrans);
            }
        }
    }

    /// <summary>
    /// Without a player, every shooter stops; a player of null stops them all as well.
    /// </summary>
    public void ClearShootEvent(Player player = null)
    {
        foreach (Shooter shooter in m_dicShooters.Values)
        {
            if (player != null && shooter.Owner != player)
            {
                continue;
            }
            shooter.ClearShootEvent();
            if (Singleton<UserManager>.Instance.IsLocalPlayer(shooter.Owner))
            {
                SetLocalShot(shooter);
            }
        }
    }

    public void ResetData(Player player)
    {
        Shooter shooter = GetShooter(player);
        if (shooter != null)
        {
            shooter.ResetData();
        }
    }

    public void ResetSound(Player player)
    {
        Shooter shooter = GetShooter(player);
        if (shooter != null)
        {
            shooter.ResetSound();
        }
    }

    public void UpdateEquipment(Player player)
    {
        Shooter shooter = GetShooter(player);
        if (shooter != null)
        {
            shooter.UpdateEquipment();
        }
    }

    public void PullBow(long id, bool is_pull)
    {
        Shooter shooter = GetShooter(Singleton<UserManager>.Instance.GetPlayerData(id));
        if (shooter != null)
        {
            shooter.Pull(is_pull);
        }
    }

    #region Local player's draw
    public void SetGauge(float rate)
    {
        scriptGauge.SetGauge(rate);
    }

    public void SetLocalPull(Shooter shooter, bool is_pull)
    {
        if (VolatileMonoSingleton<CameraManager>.Instance_noneCreate != null)
        {
            VolatileMonoSingleton<CameraManager>.Instance_noneCreate.SetZoom(cameraGame, is_pull);
        }
        if (!is_pull)
        {
            scriptGauge.Clear();
        }
    }

    /// <summary>
    /// A full draw: the gauge is ready, the ready mark shows at the aim and the cancel button
    /// comes up.
    /// </summary>
    public void SetLocalPullComplete(Shooter shooter)
    {
        scriptGauge.ReadytoShoot();
        InGameUI ui = VolatileMonoSingleton<InGameUI>.Instance_noneCreate;
        if (ui == null || UIEffectManager.Instance == null)
        {
            return;
        }
        Vector3 aim_pos = (cameraGame != null) ? cameraGame.WorldToScreenPoint(shooter.AimTrans.position) : InputHelper.TouchPos;
        ui.ReadyToShootGauge(aim_pos);
        UIEffectManager.Instance.BtnPullCancel.Activate();
    }

    /// <summary>
    /// The local shooter has shot or stopped: its input, gauge, zoom and scope go.
    /// </summary>
    public void SetLocalShot(Shooter shooter)
    {
        scriptInput.Clear();
        scriptGauge.Clear();
        if (VolatileMonoSingleton<CameraManager>.Instance_noneCreate != null)
        {
            VolatileMonoSingleton<CameraManager>.Instance_noneCreate.SetZoom(cameraGame, false);
        }
        if (VolatileMonoSingleton<InGameUI>.Instance_noneCreate != null && UIEffectManager.Instance != null)
        {
            VolatileMonoSingleton<InGameUI>.Instance_noneCreate.ShowScope(null);
        }
    }
    #endregion

    #region Arrows
    /// <summary>
    /// Takes an arrow of the shooter's equipment from the pool; the callback then gets the game
    /// time, the shot and the shooter. The model (or its default) comes in before GetArrow
    /// returns, but the arrow is active only after, so the callback waits for it.
    /// </summary>
    public void MakeArrow(Action<float, ShootData, Player> callback, KeyValuePair<Player, ShootData> data)
    {
        Player player = data.Key;
        GameItem item = player.GetEquipGameItem(Enum_EquipType.Arrow);
        ArrowManager arrows = VolatileMonoSingleton<ArrowManager>.Instance_noneCreate;
        ArrowObject arrow = (item == null || arrows == null) ? null : arrows.GetArrow(item.TableID, false);
        if (arrow == null)
        {
            return;
        }
        player.FiredArrow = arrow;
        Shooter shooter = GetShooter(player);
        if (shooter != null)
        {
            shooter.SetArrowLength(arrow.Length);
        }
        Utility.SafeInvoke(callback, MonoSingleton<Timer>.Instance.GetGameTime(), data.Value, player);
    }

    /// <summary>
    /// Lets the shooter's arrow fly the shot. ArrowObject times its curve by the control point,
    /// which lies half the flight along the launch line, so it gets half the launch speed; the
    /// turn's shot camera gets the whole.
    /// </summary>
    public void ShootArrow(Player player, CommonDefines.FireType fire_type, ShootData data, bool is_turn)
    {
        Shooter shooter = GetShooter(player);
        if (shooter != null)
        {
            shooter.Release();
        }
        ArrowObject arrow = player.FiredArrow;
        if (arrow == null)
        {
            return;
        }
        float velocity = (data.lifeTime > 0.0f) ? (data.fireDirectDestPos - data.firePos).magnitude / data.lifeTime : player.ArrowSpeed * 0.5f;
        arrow.Shoot(player.SessionID, data, velocity);
        if (VolatileMonoSingleton<EffectManager>.Instance_noneCreate != null)
        {
            VolatileMonoSingleton<EffectManager>.Instance_noneCreate.Play(EffectManager.Type.Fire, data.firePos);
        }

        CameraManager cameras = VolatileMonoSingleton<CameraManager>.Instance_noneCreate;
        FieldManager field = VolatileMonoSingleton<FieldManager>.Instance_noneCreate;
        if (!is_turn || cameras == null || field == null)
        {
            return;
        }
        Transform near_target = field.GetNearestTargetCenter(player.TeamIndex, data.fireDestPos);
        bool use_slow_cam = m_isSlowingCamera && (fire_type == CommonDefines.FireType.SetEnd || fire_type == CommonDefines.FireType.GameEnd);
        cameras.On(m_isFollowingCamera, player.SessionID, fire_type, velocity * 2.0f, arrow, data.firePos, data.fireDestPos,
            (near_target != null) ? near_target.position : data.fireDestPos,
            field.GetMaxHeight(data.lifeTime, data.firePos, data.fireDirectDestPos, data.fireDestPos),
            use_slow_cam, data.listResults.Count == 0);
    }
    #endregion
}
