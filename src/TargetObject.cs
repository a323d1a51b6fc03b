using System.Collections.Generic;
using TableHeader;
using UnityEngine;

/// <summary>
/// One target on the field, built from its table rows: a face of the TargetData radius at the
/// centre node, split into the score areas of its TargetScoreAreaGroup. Areas listed from the top
/// score down are rings from the centre out; areas listed from the lowest score up are the cells
/// of a square board, row by row (the bingo board). Each area carries a MeshCollider so hits and
/// AI points can name the area they fall in. Random targets pop up, let the arrow fly on and die
/// from one hit; the others stop it and stand.
/// </summary>
public class TargetObject : MonoBehaviour
{
    /// <summary>
    /// Height of the face's centre above the ground. The target's own node is that centre.
    /// </summary>
    const float CENTER_HEIGHT = 1.3f;
    const string AREA_NODE_NAME = "ScoreArea_";
    const string SCORE_EFFECT_NODE_NAME = "ScoreEff_";

    TableHeader_TargetData m_data;
    TableHeader_TargetEffectData m_effectData;
    string m_shapeName;
    GameObject m_objShape;
    Animation m_aniCtrl;
    string m_aniName;
    float m_aniStartDelay;

    List<int> m_listScores = new List<int>();
    List<MeshCollider> m_listColliders = new List<MeshCollider>();
    List<int> m_listRounds = new List<int>();
    bool m_isGrid;
    int m_gridSide;

    Vector3 m_originPos;
    bool m_isActivated;
    bool m_isDead;
    int m_teamIndex = -1;

    public int ID { get { return m_data.ID; } }
    public Transform transCenter { get; private set; }
    /// <summary>
    /// A target of no team, which every team may score on. The tables give targets no team, so
    /// all targets are common.
    /// </summary>
    public bool IsCommonTarget { get { return m_teamIndex < 0; } }
    public float width { get { return m_data.Radius * 2.0f; } }
    public float height { get { return m_data.Radius * 2.0f; } }

    #region Build
    public static TargetObject GetTarget(TableHeader_TargetData data, Transform parent)
    {
        if (data == null)
        {
            return null;
        }
        TableHeader_TargetShapeData shape = TableManager.GetData<TableHeader_TargetShapeData>(TableManager.TableType.TargetShapeData, data.ShapeID);
        GameObject obj = new GameObject("Target_" + data.ID);
        obj.transform.parent = parent;
        obj.transform.localPosition = new Vector3(0.0f, CENTER_HEIGHT, data.PosZ);
        obj.transform.localRotation = Quaternion.identity;
        TargetObject target = obj.AddComponent<TargetObject>();
        target.Build(data, shape);
        return target;
    }

    void Build(TableHeader_TargetData data, TableHeader_TargetShapeData shape)
    {
        m_data = data;
        m_effectData = TableManager.GetData<TableHeader_TargetEffectData>(TableManager.TableType.TargetEffectData, data.TargetEffectID);
        m_originPos = transform.localPosition;
        transCenter = transform;

        // The model is only shown; hits are worked out from the table values.
        if (shape != null && MonoSingleton<ResourceManager>.Instance_noneCreate != null)
        {
            m_shapeName = shape.ResourceName;
            m_objShape = MonoSingleton<ResourceManager>.Instance.GetPoolObject<GameObject>(m_shapeName);
            if (m_objShape != null)
            {
                m_objShape.transform.parent = transform;
                m_objShape.transform.localPosition = new Vector3(0.0f, -CENTER_HEIGHT, 0.0f);
                m_objShape.transform.localRotation = Quaternion.identity;
                m_objShape.SetActive(true);
            }
        }

        IEnumerable<KeyValuePair<int, TableHeader_TargetScoreAreaGroup>> areas = Singleton<TableDataManager>.Instance.GetEnumerable<int, TableHeader_TargetScoreAreaGroup>();
        if (areas != null)
        {
            foreach (KeyValuePair<int, TableHeader_TargetScoreAreaGroup> area in areas)
            {
                if (area.Value.GroupID == data.TargetScoreAreaGroupID)
                {
                    m_listScores.Add(area.Value.Score);
                }
            }
        }
        m_isGrid = m_listScores.Count > 1 && m_listScores[0] < m_listScores[m_listScores.Count - 1];
        m_gridSide = (int)System.Math.Ceiling(System.Math.Sqrt(m_listScores.Count));
        for (int i = 0, max = m_listScores.Count; i < max; ++i)
        {
            GameObject area = new GameObject(AREA_NODE_NAME + i);
            area.tag = CommonDefines.TARGET_COL_TAG;
            area.transform.parent = transCenter;
            area.transform.localPosition = Vector3.zero;
            m_listColliders.Add(area.AddComponent<MeshCollider>());
        }

        if (!CommonDefines.IsEmptyString(data.CtrlAniFileName) && MonoSingleton<ResourceManager>.Instance_noneCreate != null)
        {
            AnimationClip clip = MonoSingleton<ResourceManager>.Instance.GetPoolObject<AnimationClip>(data.CtrlAniFileName);
            if (clip != null)
            {
                m_aniName = clip.name;
                m_aniCtrl = gameObject.AddComponent<Animation>();
                m_aniCtrl.playAutomatically = false;
                m_aniCtrl.wrapMode = WrapMode.Loop;
                m_aniCtrl.AddClip(clip, m_aniName);
                m_aniCtrl.clip = clip;
            }
        }

        m_isActivated = true;
        m_isDead = false;
    }

    public void Clear()
    {
        AniUtility.SafeStop(m_aniCtrl);
        if (m_objShape != null && MonoSingleton<ResourceManager>.Instance_noneCreate != null)
        {
            MonoSingleton<ResourceManager>.Instance.FreeObject<GameObject>(m_shapeName, m_objShape);
        }
        m_objShape = null;
        m_isActivated = false;
        Destroy(gameObject);
    }
    #endregion

    #region State
    public void Activate()
    {
        m_isDead = false;
        m_isActivated = true;
        gameObject.SetActive(true);
        PlayEffect(EffectManager.TargetEffGroupType.Activate);
    }

    void Deactivate()
    {
        m_isActivated = false;
        gameObject.SetActive(false);
    }

    public bool IsActivated()
    {
        return m_isActivated;
    }

    /// <summary>
    /// A random target is one of the field's pop-up targets.
    /// </summary>
    public bool GetRandomTarget()
    {
        return m_data.IsRandomTarget != 0;
    }

    public bool IsStopArrowMoving()
    {
        return !GetRandomTarget();
    }

    public bool CheckTeam(int team_index)
    {
        return IsCommonTarget || m_teamIndex == team_index;
    }

    /// <summary>
    /// Records a round (or second, per the field's FactorApplyType) in which this target stands.
    /// </summary>
    public void UpdateRoundFactorValue(int round)
    {
        if (!m_listRounds.Contains(round))
        {
            m_listRounds.Add(round);
        }
    }

    /// <summary>
    /// A new round factor brings out the targets recorded for it (or for every round, 0) and
    /// takes away the others that were recorded for some round. Targets never recorded stay.
    /// </summary>
    public void CheckSetConditions(int round)
    {
        if (m_listRounds.Count == 0)
        {
            return;
        }
        bool stands = m_listRounds.Contains(round) || m_listRounds.Contains(0);
        if (stands && !m_isActivated)
        {
            Activate();
        }
        else if (!stands && m_isActivated)
        {
            Deactivate();
        }
    }

    /// <summary>
    /// Only random targets take damage: one hit kills them.
    /// </summary>
    public void SetDamage(ArrowObject arrow, int point)
    {
        if (GetRandomTarget() && m_isActivated)
        {
            m_isDead = true;
        }
    }

    public void CheckDeath(Player shooter)
    {
        if (!m_isDead || !m_isActivated)
        {
            return;
        }
        PlayEffect(EffectManager.TargetEffGroupType.Death);
        Deactivate();
        if (shooter != null)
        {
            shooter.AddKillMark(ID);
        }
    }
    #endregion

    #region Position
    public void SetPos(float x, float y, float z)
    {
        m_originPos = new Vector3(x, y, z);
        transform.localPosition = m_originPos;
    }

    public void SetChangePos(float z)
    {
        Vector3 pos = transform.localPosition;
        pos.z = z;
        transform.localPosition = pos;
    }

    public float GetOriginPosZ()
    {
        return m_originPos.z;
    }

    public void ResetPosition()
    {
        transform.localPosition = m_originPos;
    }

    /// <summary>
    /// A point in the centre node's space (a ShootResult's hitLocalPos) in world space, as the
    /// target now stands; with is_world false it is left local.
    /// </summary>
    public Vector3 GetAttachPos(Vector3 local_pos, bool is_world)
    {
        return is_world ? transCenter.TransformPoint(local_pos) : local_pos;
    }

    public void AttachArrow(ArrowObject arrow)
    {
        arrow.SetParent(transCenter);
    }

    public void AttachTeamTargetEffect(GameObject obj)
    {
        if (obj == null)
        {
            return;
        }
        obj.transform.parent = transCenter;
        obj.transform.localPosition = Vector3.zero;
        obj.SetActive(true);
    }
    #endregion

    #region Score
    public int GetScore(int score_index)
    {
        return (score_index >= 0 && score_index < m_listScores.Count) ? m_listScores[score_index] : 0;
    }

    public int GetScore(int score_index, ref bool is_score_10)
    {
        int score = GetScore(score_index);
        is_score_10 = (score == 10);
        return score;
    }

    /// <summary>
    /// The score area of a point in the centre node's space, or -1 off the face.
    /// </summary>
    public int GetScoreIndex(Vector3 local_pos)
    {
        int count = m_listScores.Count;
        float radius = m_data.Radius;
        if (count == 0 || radius <= 0.0f)
        {
            return -1;
        }
        if (!m_isGrid)
        {
            float distance = new Vector2(local_pos.x, local_pos.y).magnitude;
            if (distance > radius)
            {
                return -1;
            }
            return Mathf.Min(count - 1, (int)(distance / (radius / count)));
        }
        float cell = radius * 2.0f / m_gridSide;
        if (Mathf.Abs(local_pos.x) > radius || Mathf.Abs(local_pos.y) > radius)
        {
            return -1;
        }
        int col = Mathf.Min(m_gridSide - 1, (int)((local_pos.x + radius) / cell));
        int row = Mathf.Min(m_gridSide - 1, (int)((radius - local_pos.y) / cell));
        int index = row * m_gridSide + col;
        return index < count ? index : -1;
    }

    public int GetScoreIndex(MeshCollider collider)
    {
        return (collider == null) ? -1 : m_listColliders.IndexOf(collider);
    }

    public TargetObject FindObject(Collider collider)
    {
        MeshCollider mesh = collider as MeshCollider;
        return (mesh != null && m_listColliders.Contains(mesh)) ? this : null;
    }

    /// <summary>
    /// Hits on the score areas make no surface sound of their own (the target's hit sound
    /// plays); the frame around them is wood.
    /// </summary>
    public byte GetColliderMaterial(int score_index)
    {
        return (byte)((score_index >= 0) ? CommonDefines.EnvMaterials.None : CommonDefines.EnvMaterials.wood);
    }

    /// <summary>
    /// A random world point in a random area of the given score, with that area's collider; for a
    /// score no area gives, a point just beside the face and no collider.
    /// </summary>
    public KeyValuePair<MeshCollider, Vector3> GetRandomPosFromScore(int score)
    {
        List<int> indexes = new List<int>();
        for (int i = 0, max = m_listScores.Count; i < max; ++i)
        {
            if (m_listScores[i] == score)
            {
                indexes.Add(i);
            }
        }
        if (indexes.Count == 0)
        {
            return GetAreaPos(GetRandomDir() * (m_data.Radius * 1.2f));
        }
        int index = indexes[Random.Range(0, indexes.Count)];
        Vector3 local;
        if (m_isGrid)
        {
            float cell = m_data.Radius * 2.0f / m_gridSide;
            local = new Vector3(-m_data.Radius + cell * ((index % m_gridSide) + Random.Range(0.2f, 0.8f)),
                m_data.Radius - cell * ((index / m_gridSide) + Random.Range(0.2f, 0.8f)), 0.0f);
        }
        else
        {
            local = GetRandomDir() * (m_data.Radius / m_listScores.Count * (index + Random.Range(0.2f, 0.8f)));
        }
        return GetAreaPos(local);
    }

    /// <summary>
    /// A random world point at the given distance from the centre, in thousandths as
    /// FieldManager.GetLengthToTargetCenter measures it; without a distance, one of the score.
    /// </summary>
    public KeyValuePair<MeshCollider, Vector3> GetRandomPosFromDistance(ushort distance, int score)
    {
        if (distance == ushort.MaxValue)
        {
            return GetRandomPosFromScore(score);
        }
        return GetAreaPos(GetRandomDir() * (distance * 0.001f));
    }

    KeyValuePair<MeshCollider, Vector3> GetAreaPos(Vector3 local_pos)
    {
        int index = GetScoreIndex(local_pos);
        MeshCollider collider = (index >= 0) ? m_listColliders[index] : null;
        return new KeyValuePair<MeshCollider, Vector3>(collider, transCenter.TransformPoint(local_pos));
    }

    static Vector3 GetRandomDir()
    {
        double angle = Random.Range(0.0f, 360.0f) * Mathf.Deg2Rad;
        return new Vector3((float)System.Math.Cos(angle), (float)System.Math.Sin(angle), 0.0f);
    }

    public void SetColliders(bool enable)
    {
        for (int i = 0, max = m_listColliders.Count; i < max; ++i)
        {
            m_listColliders[i].gameObject.SetActive(enable);
        }
    }
    #endregion

    #region Effect
    public void Hit()
    {
        PlayEffect(EffectManager.TargetEffGroupType.Hit);
    }

    void PlayEffect(EffectManager.TargetEffGroupType type)
    {
        if (VolatileMonoSingleton<EffectManager>.Instance_noneCreate != null)
        {
            VolatileMonoSingleton<EffectManager>.Instance_noneCreate.PlayEffect(type, transCenter.position, m_effectData);
        }
    }

    /// <summary>
    /// Blinks the model's highlight of the areas of a score (its "ScoreEff_[score]" node).
    /// </summary>
    public void SetScoreHitEffect(int score, bool enable)
    {
        if (m_objShape == null)
        {
            return;
        }
        Transform eff = Utility.FindChild(m_objShape.transform, SCORE_EFFECT_NODE_NAME + score);
        if (eff != null)
        {
            eff.gameObject.SetActive(enable);
        }
    }
    #endregion

    #region Animation
    /// <summary>
    /// The control animation (a moving target's path) starts this many seconds of game time in.
    /// </summary>
    public void SetCtrlAniStartDelay(float delay)
    {
        m_aniStartDelay = delay;
    }

    public void CheckEventAniCtrl()
    {
        if (m_aniCtrl == null || !m_isActivated || m_aniCtrl.IsPlaying(m_aniName))
        {
            return;
        }
        if (MonoSingleton<Timer>.Instance.GetGameTime() >= m_aniStartDelay)
        {
            m_aniCtrl.Play(m_aniName);
        }
    }

    /// <summary>
    /// Targets whose table start delay is set keep moving whatever the play speed; the others
    /// stop while a shot flies (speed 0) and move on after.
    /// </summary>
    public void SetAniCtrlSpeed(float speed)
    {
        if (m_aniCtrl == null || m_data.CtrlAniStartDelay > 0.0f)
        {
            return;
        }
        m_aniCtrl[m_aniName].speed = speed;
    }

    public void SetAniCtrl(float time)
    {
        if (m_aniCtrl == null)
        {
            return;
        }
        m_aniCtrl[m_aniName].time = time;
        m_aniCtrl.Sample();
    }

    public void ForceAniCtrlTime(float game_time)
    {
        SetAniCtrl(Mathf.Max(0.0f, game_time - m_aniStartDelay));
    }
    #endregion
}
