/*
 * Sets up and runs one play field. Load builds the target list from the field and round-factor
 * tables and loads the background's sounds and particles. After that, the query methods, event
 * handlers and coroutines all read or drive the shared m_listTargets. Init subscribes the
 * round-start, time-scale, factor and wind handlers and Clear unsubscribes them, so each Init
 * pairs with one Clear, which also frees team effects, unloads the field scene and stops sounds.
 * Depending on the field's FactorApplyType, round factors switch either per round (OnRoundStart)
 * or by elapsed time (CheckTimeFactor), and each switch is broadcast through EventManager back
 * into OnChangeFactor.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TableHeader;
using static PlayRule;
using System;
using UnityEngine.SceneManagement;

public class FieldManager : VolatileMonoSingleton<FieldManager>
{
    //--------------------------------------------------------------
    const float TARGET_END_DISTANCE = 20.0f;
    const string TEAM_TARGET_RES_NAME = "TeamTarget";
    /// <summary>
    /// Tag of the scene object whose AudioSource clip LoadBG starts as environment BGM.
    /// </summary>
    const string SCENE_AMBIENT_SOUND_TAG = "ambsound";

    [SerializeField]
    Transform transTarget;
    [SerializeField]
    ColliderCtrl scriptCollider;

    [SerializeField]
    private GameObject IntroCamera;
    [SerializeField]
    private Animation animIntro;

    [SerializeField]
    private GameObject MainCamera;
    //--------------------------------------------------------------
    protected override void OnAwaken()
    {
        base.OnAwaken();

        // Starts on the main camera; ShowIntroCamera swaps the two and ShowMainCamera swaps them
        // back.
        IntroCamera.SetActive(false);
        MainCamera.SetActive(true);
    }
    //--------------------------------------------------------------
    List<TargetObject> m_listTargets = new List<TargetObject>();

    /// <summary>
    /// Field row passed to Load; AddTarget, both factor checks and the consumable-item getters
    /// dereference it, so they rely on Load having run and Clear not yet.
    /// </summary>
    TableHeader_FieldData m_activatedFieldData = null;
    /// <summary>
    /// Round-factor rows for the field's group; null before Load, after Clear, or when the table
    /// has none, and then both factor checks return early.
    /// </summary>
    List<TableHeader_RoundFactorGroup> m_listRoundFactors = null;
    /// <summary>
    /// Factor currently in effect; reset to null at each round start and chosen again by
    /// CheckRoundFactor or CheckTimeFactor.
    /// </summary>
    TableHeader_RoundFactorGroup m_activatedRoundFactor = null;

    AudioClip m_envBgmClip = null;
    /// <summary>
    /// Wind ambience currently playing, tracked so OnChangeWind can tell whether to fade between
    /// clips or start one fresh.
    /// </summary>
    AudioClip m_envWindClip = null;
    AudioClip m_envWeatherClip = null;
    /// <summary>
    /// scene file name string
    /// </summary>
    string m_fieldShapeName = null;
    /// <summary>
    /// Pooled particle objects named by the field shape; destroyed and nulled in Clear.
    /// </summary>
    GameObject[] m_objEnvParticles = null;

    /// <summary>
    /// Team-marker effects taken from the pool, returned to it before each rebuild and in Clear.
    /// </summary>
    List<GameObject> m_listTeamEffect = new List<GameObject>();
    //--------------------------------------------------------------
    List<KeyValuePair<int, float>> m_listSimulationStartTime = new List<KeyValuePair<int, float>>();
    //--------------------------------------------------------------
    void LateUpdate()
    {
        // Runs after every Update so each target's event animation check sees that frame's state.
        for (int i = 0, cnt = m_listTargets.Count; i < cnt; ++i)
            m_listTargets[i].CheckEventAniCtrl();
    }
    //--------------------------------------------------------------
    public void Init()
    {
        AddEvent();
    }
    //--------------------------------------------------------------
    public int Load(int seed, TableHeader_FieldData data)
    {
        // 2. 등장오브젝트 설정값 로드
        m_activatedFieldData = data;
        // 1. 배경 설정값 로드
        if(!LoadBG(data))
            return -1;

        // The seeded generator feeds only the target-group choice below; random target positions
        // and delays use UnityEngine.Random and so differ between runs with the same seed.
        RandomGenerator randomNums = new RandomGenerator();
        randomNums.Init(seed,5);//param2:Field TargetGroup Count
        float maxPosZ = 0.0f;
        // Stays -1 when the factor list is missing, so callers get -1 both for a failed background
        // and for a field without round factors.
        int max_score = -1;
        m_listRoundFactors = Singleton<TableManager>.Instance.GetRoundsFactors(data.RoundFactorGroupID);

        if (m_listRoundFactors == null)
            return max_score;

        for (int i = 0, cnt = m_listRoundFactors.Count; i < cnt; ++i)
        {
            // Each factor row picks its targets from its own group, with its index i passed
            // alongside the generator.
            List<int> target_ids = Singleton<TableManager>.Instance.GetTargetIDs(m_listRoundFactors[i].TargetGroupID, randomNums, i);
            if (target_ids == null)
                continue;

            int round_index = m_listRoundFactors[i].Round;
            for (int j = 0, cnt_j = target_ids.Count; j < cnt_j; ++j)
            {
                TableHeader_TargetData tg_data = TableManager.GetData<TableHeader_TargetData>(TableManager.TableType.TargetData, target_ids[j]);
                if (tg_data == null)
                    continue;

                {
                    int start = 0;
                    int end = 0;
                    // Keeps the highest score any target's score-area group can give; e.g. ranges
                    // ending at 9 and 10 leave 10.
                    Singleton<TableManager>.Instance.GetScoreRange(tg_data.TargetScoreAreaGroupID, ref start, ref end);
                    max_score = Mathf.Max(end, max_score);
                }

                // Fixed targets go through AddTarget, which returns 0 for duplicates or failures
                // so those leave maxPosZ unchanged.
                if (tg_data.IsRandomTarget == 0)
                {
                    float posZ = AddTarget(round_index, tg_data);

                    if (0.0f < posZ)
                        maxPosZ = Mathf.Max(maxPosZ, posZ);
                }
                else
                {
                    //랜덤 타겟은 애니메이션이 항상 동작하도록.
                    tg_data.CtrlAniStartDelay = 1.0f;

                    // Random targets are created on every pass, with no duplicate-ID check.
                    TargetObject target = TargetObject.GetTarget(tg_data, transTarget);
                    if (target != null)
                    {
                        target.UpdateRoundFactorValue(round_index);
                        // Scatters the target within x in [-6, 6] and z in [30, 80], keeping its
                        // own center height.
                        float pos_x = UnityEngine.Random.Range(-6.0f, 6.0f);
                        float pos_z = UnityEngine.Random.Range(30.0f, 80.0f);
                        target.SetPos(pos_x, target.transCenter.transform.localPosition.y, pos_z);

                        // 간혹 가만히 있는거 섞어 놓자.
                        float n = UnityEngine.Random.Range(0f, 60f);
                        // A delay drawn from [0, 60] staggers when each random target starts
                        // animating.
                        target.SetCtrlAniStartDelay(n);

                        m_listTargets.Add(target);

                        maxPosZ = Mathf.Max(maxPosZ, pos_z);

                        // Targets that stop arrows skip the bump below; any other random target
                        // raises the max score to at least 11.
                        if (target.IsStopArrowMoving())
                            continue;

                        max_score = Mathf.Max(11, max_score);
                    }
                }
            }
        }

        // The collider range reaches 10 past the farthest target; e.g. targets at z 70 and 45 give
        // 80.
        scriptCollider.SetEnvs(maxPosZ + 10.0f, TARGET_END_DISTANCE);

        return max_score;
    }

    bool LoadBG(TableHeader_FieldData data)
    {
        // A false result here makes Load return -1 before any target is created.
        if (data == null)
            return false;

        TableHeader_FieldShapeData fh_data = TableManager.GetData<TableHeader_FieldShapeData>(TableManager.TableType.FieldShapeData, data.FieldShapeID);
        if (fh_data == null)
            return false;

        // Kept so Clear can unload the scene of this name.
        m_fieldShapeName = fh_data.ResourceName;

        //sound
        // 게임씬의 앰비언트 사운드는 배경과 함께 초기화 마무리(준비) 되어있어야 한다.
        // 배경씬에서 지정한 앰비언트 사운드는 배경씬을 로딩한 후, 사운드 매니저가 몬스터가 등장하기 전
        // 초기화 과정에서 재생을 시작하기 때문에 배경씬 로딩 이후에만 검색이나 초기화를 가능하게 한다.

        // 날씨 소리
        if (!CommonDefines.IsEmptyString(fh_data.EnvSoundName))
        {
            m_envWeatherClip = ResourceManager.Instance.GetPoolObject<AudioClip>(fh_data.EnvSoundName);
            if ((UnityEngine.Object)m_envWeatherClip != (UnityEngine.Object)null)
            {
                // bgm에만 필드 사운드를 따로 추가한다.( 타 씬들은 태그 자체가 없으니 영향을 받지 않는다. )
                SoundManager.Instance.PlayEnvBGM(m_envWeatherClip);
            }
        }

        // Looks up the scene's tagged ambient object, which can only be found once the background
        // scene has loaded.
        GameObject objAmbsound = GameObject.FindWithTag(SCENE_AMBIENT_SOUND_TAG);
        if (objAmbsound != null)
        {
            AudioSource source = objAmbsound.GetComponent<AudioSource>();
            if (source != null)
            {
                m_envBgmClip = source.clip;
                SoundManager.Instance.PlayEnvBGM(m_envBgmClip);
            }
        }

        // 특수효과(파티클) 셋업
        if (!CommonDefines.IsEmptyString(fh_data.EnvParticleName))
        {
            // Comma-separated list; each name gets one slot in the array, filled from the pool in
            // order.
            string[] particle_name_list = fh_data.EnvParticleName.Split(char.Parse(","));

            if (particle_name_list != null && particle_name_list.Length > 0)
            {
                m_objEnvParticles = new GameObject[particle_name_list.Length];
                for (int i = 0, cnt = particle_name_list.Length; i < cnt; ++i)
                {
                    m_objEnvParticles[i] = ResourceManager.Instance.GetPoolObject<GameObject>(particle_name_list[i]);
                }
            }
        }

        // 경기가 시작될 때, BGM이 약간 작게 조절되도록 만든다.
        SoundManager.Instance.SetEvnBGMVolume(0.0f);
        return true;
    }

    /// <summary>
    /// Adds one fixed target and returns its table PosZ, or 0 when nothing new was added. Under
    /// FrameIndex a repeated ID instead pushes the new round value to every existing target with
    /// that ID, so one object carries several rounds' settings; under any other type a repeat is
    /// simply ignored.
    /// </summary>
    float AddTarget(int factor_value, TableHeader_TargetData data)
    {
        TargetObject target = null;

        // 타입에 따라 찾는 방식이 다르다.
        if (m_activatedFieldData.FactorApplyType == Enum_RoundFactorType.FrameIndex)
        {
            if (m_listTargets.Exists(r => r.ID == data.ID))
            {
                List<TargetObject> find_list = m_listTargets.FindAll(r => r.ID == data.ID);
                for (int i = 0, cnt = find_list.Count; i < cnt; ++i)
                    find_list[i].UpdateRoundFactorValue(factor_value);

                return 0.0f;
            }

            target = TargetObject.GetTarget(data, transTarget);
            if (target == null)
                return 0.0f;

            target.UpdateRoundFactorValue(factor_value);
        }
        else
        {
            // 증가 예정인 값이 아니면 이전부터 존재하는지만 확인한다.
            if (m_listTargets.Exists(r => r.ID == data.ID))
                return 0.0f;

            target = TargetObject.GetTarget(data, transTarget);
            if (target == null)
                return 0.0f;
        }

        m_listTargets.Add(target);

        return data.PosZ;
    }
    public TableHeader.TableHeader_RoundFactorGroup ActivatedFactor { get { return m_activatedRoundFactor; } }
    //--------------------------------------------------------------
    public void ResetAllTargetObjects()
    {
        // Calls Activate on every target regardless of team.
        for (int i = 0, cnt = m_listTargets.Count; i < cnt; ++i)
            m_listTargets[i].Activate();
    }
    //--------------------------------------------------------------
    public void ResetTargetPosition(int teamIndex)
    {
        // "현재는 각 TargetObject가 움직인 위치를 유지합니다".
        // 새로운 요청이 들어와 보류하고 다른 방식으로 처리합니다.
        for (int i = 0, cnt = m_listTargets.Count; i < cnt; ++i)
        {
            // Only this team's targets go back to their start positions.
            if (m_listTargets[i].CheckTeam(teamIndex))
                m_listTargets[i].ResetPosition();
        }
    }

    /// <summary>
    /// Starts one movement coroutine per target of the team; calling again while earlier ones run
    /// starts more coroutines driving the same targets.
    /// </summary>
    public void BringTargetClose(int teamIndex, float rate)
    {
        for (int i = 0, cnt = m_listTargets.Count; i < cnt; ++i)
        {
            if (m_listTargets[i].CheckTeam(teamIndex))
                StartCoroutine(UpdateTargetPosition(m_listTargets[i], rate));
        }
    }

    /// <summary>
    /// Eases a target from its origin z toward origin × rate. Each frame it closes (current − goal)
    /// × deltaTime × accel and accel grows by one, so movement speeds up; the timer drains by
    /// deltaTime × accel and the coroutine ends once it reaches zero. E.g. origin 50, rate 0.5:
    /// goal 25; a 0.02 s first frame moves 0.5 to 49.5 and leaves 0.98 on the timer.
    /// </summary>
    IEnumerator UpdateTargetPosition(TargetObject _target, float rate)
    {
        float cur_pos_z = _target.GetOriginPosZ();
        float target_pos_z = cur_pos_z * rate;
        float target_move_timer = 1.0f;
        int accel = 1;

        while (true)
        {
            yield return null;

            float set_pos = cur_pos_z - target_pos_z;

            // Movement and the timer only advance while the goal is not beyond the current z.
            if (target_pos_z <= cur_pos_z)
            {
                target_move_timer -= Time.deltaTime * accel;
                cur_pos_z -= set_pos * Time.deltaTime * accel;
                // Clamps so a large late step never passes the goal.
                cur_pos_z = Mathf.Max(cur_pos_z, target_pos_z);
                _target.SetChangePos(cur_pos_z);
                ++accel;
            }

            if (target_move_timer <= 0.0f)
                yield break;
        }
    }
    // -------------------------------------------------------------
    public void ClearEnvSounds()
    {
        // 사운드
        if (m_envBgmClip != null)
        {
            // Stops the clip only when Instance_noneCreate reports a manager; the field is nulled
            // either way.
            if(SoundManager.Instance_noneCreate != null)
                SoundManager.Instance.StopEnvBGM(m_envBgmClip);
            m_envBgmClip = null;
        }

        if (m_envWeatherClip != null)
        {
            if (SoundManager.Instance_noneCreate != null)
                SoundManager.Instance.StopEnvBGM(m_envWeatherClip);
            m_envWeatherClip = null;
        }

        if (m_envWindClip != null)
        {
            if (SoundManager.Instance_noneCreate != null)
                SoundManager.Instance.StopEnvBGM(m_envWindClip);
            m_envWindClip = null;
        }
        //-----------------
    }
    // -------------------------------------------------------------
    public void Clear()
    {
        m_listSimulationStartTime.Clear();

        m_activatedFieldData = null;
        m_listRoundFactors = null;
        m_activatedRoundFactor = null;

        // Pooled effects are returned only when a resource manager exists; the list is emptied
        // regardless.
        if (ResourceManager.Instance_noneCreate != null)
        {
   
            for (int i = 0, cnt = m_listTeamEffect.Count; i < cnt; ++i)
                ResourceManager.Instance.FreeObject<GameObject>(ResourceManager.TEAMEFFECT_RES_NAME, m_listTeamEffect[i]);
        }
        m_listTeamEffect.Clear();

        // Each target clears itself before the list drops it.
        for (int i = 0, cnt = m_listTargets.Count; i < cnt; ++i)
            m_listTargets[i].Clear();
        m_listTargets.Clear();


        if (!string.IsNullOrEmpty(m_fieldShapeName))
        {
            // Unloads the field scene whose name LoadBG recorded.
            SceneManager.UnloadScene(m_fieldShapeName);
            m_fieldShapeName = null;
        }
        
        ClearEnvSounds();

        if (m_objEnvParticles != null)
        {
            int cnt = m_objEnvParticles.Length;
            for (int i = 0; i < cnt; ++i)
            {
                Destroy(m_objEnvParticles[i]);
                m_objEnvParticles[i] = null;
            }
            m_objEnvParticles = null;
        }
        // Unsubscribes the handlers Init registered.
        ClearEvent();
    }
    //--------------------------------------------------------------
    const int trajectory_sample_count = 50;
    /// <summary>
    /// Samples the flight path at 50 evenly spaced times and casts a ray straight down from each
    /// sample, returning the highest ground point hit, or float.MinValue when no ray hits. With two
    /// points the path is a line from pos[1] to pos[0]; with three or more it is a Bezier through
    /// the first three and the rest are ignored; fewer than two returns 0. Sampling starts one step
    /// in, so the start point is never tested and the last sample sits at the end.
    /// </summary>
    public float GetMaxHeight(float total_time, params Vector3[] pos)
    {
        int pos_count = pos.Length;
        if (pos_count < 2)
            return 0.0f;

        if (pos_count == 2)
        {
            float max_y = float.MinValue;
            float sample_time = total_time / trajectory_sample_count;

            float rate = 1.0f / total_time;
            RaycastHit hit;
            float cur_pos = 0.0f;
            float target_pos;
            for (int i = 0; i < trajectory_sample_count; ++i)
            {
                target_pos = cur_pos + sample_time;
                
                // E.g. total_time 2 gives steps of 0.04 and rates 0.02, 0.04 … 1.0; Min keeps
                // float drift from passing 1.
                float lerp_rate = Mathf.Min(1.0f, rate * target_pos);
                Vector3 sample = Vector3.Lerp(pos[1], pos[0], lerp_rate);
                if (Physics.Raycast(sample, Vector3.down, out hit))
                    max_y = Mathf.Max(hit.point.y, max_y);

                cur_pos = target_pos;
            }

            return max_y;
        }

        float max_y2 = float.MinValue;
        float sample_time2 = total_time / trajectory_sample_count;

        float rate2 = 1.0f / total_time;
        Bezier bezier = new Bezier(pos[0], pos[1], pos[2]);
        RaycastHit hit2;
        float cur_pos2 = 0.0f;
        float target_pos2;
        for (int i = 0; i < trajectory_sample_count; ++i)
        {
            target_pos2 = cur_pos2 + sample_time2;
            float lerp_rate = Mathf.Min(1.0f, rate2 * target_pos2);
            Vector3 sample = bezier.GetPointAtTime(lerp_rate);
            if (Physics.Raycast(sample, Vector3.down, out hit2))
                max_y2 = Mathf.Max(hit2.point.y, max_y2);

            cur_pos2 = target_pos2;
        }

        return max_y2;
    }
    //--------------------------------------------------------------
    public Transform GetNearestTargetCenter(int team_index, Vector3 pos)
    {
        // Squared distances keep the same order as real distances without square roots.
        float min_sqr_distance = float.MaxValue;
        int min_index = -1;
        for (int i = 0, cnt = m_listTargets.Count; i < cnt; ++i)
        {
            // Inactive and other-team targets are skipped, so null comes back when the team has
            // none left.
            if (!m_listTargets[i].IsActivated())
                continue;

            // team index가 많거나 target이 부족하다면 내가 쏘는 대상이 없을 수 있다.
            if (!m_listTargets[i].CheckTeam(team_index))
                continue;

            float sqr_distance = (m_listTargets[i].transCenter.position - pos).sqrMagnitude;
            if (sqr_distance < min_sqr_distance)
            {
                min_index = i;
                min_sqr_distance = sqr_distance;
            }
        }

        if (min_index == -1)
            return null;

        return m_listTargets[min_index].transCenter;
    }
    //--------------------------------------------------------------
    public ushort GetLengthToTargetCenter(int team_index, Vector3 pos, TargetObject target)
    {
        // Returns the x-y distance to the target's center in thousandths of a unit, or
        // ushort.MaxValue for another team's target or a distance too large to fit. E.g. a 1.5
        // unit gap gives 1500.
        ushort ulength = ushort.MaxValue;

        // team index가 많거나 target이 부족하다면 내가 쏘는 대상이 없을 수 있다.
        if(!target.CheckTeam(team_index))
            return ulength;

        Vector3 target_pos = target.transCenter.position;
        // Zeroing z on both points leaves only the x and y offset.
        target_pos.z = 0;
        Vector3 shooter_pos = pos;
        shooter_pos.z = 0;

        float distance = (target_pos - shooter_pos).magnitude * 1000.0f;
        if (distance < ulength)
            ulength = (ushort)distance;

        return ulength;
    }
    //--------------------------------------------------------------
    public float GetMaxTargetDistance()
    {
        // Returns float.MinValue when no target is active.
        float max = float.MinValue;
        for (int i = 0, cnt = m_listTargets.Count; i < cnt; ++i)
        {
            if (!m_listTargets[i].IsActivated())
                continue;
            max = Mathf.Max(max, m_listTargets[i].GetOriginPosZ());
        }

        return max;
    }

    public bool IsExistCommonTarget()
    {
        for (int i = 0, cnt = m_listTargets.Count; i < cnt; ++i)
        {
			// Returns true at the first common target, so this is false when none is common,
			// and also when there are no targets.
			if (m_listTargets[i].IsCommonTarget)
				return true;
        } 

        return false;
    }
    //--------------------------------------------------------------
    public TargetObject FindObject(Collider collider)
    {
        TargetObject found = null;
        for (int i = 0, cnt = m_listTargets.Count; i < cnt; ++i)
        {
            // Each target searches its own colliders; the first target in list order that claims
            // the collider wins.
            found = m_listTargets[i].FindObject(collider);
            if (found != null)
                return found;
        }

        return null;
    }
    //--------------------------------------------------------------
    public TargetObject FindObject(int id)
    {
        // Returns the first match; fixed targets keep unique IDs through AddTarget, while random
        // targets may share one.
        for (int i = 0, cnt = m_listTargets.Count; i < cnt; ++i)
        {
            if (m_listTargets[i].ID == id)
                return m_listTargets[i];
        }

        return null;
    }
    //--------------------------------------------------------------
    public TargetObject GetActivatedObject()
    {
        // First activated target in list order, or null.
        for (int i = 0, cnt = m_listTargets.Count; i < cnt; ++i)
        {
            if (!m_listTargets[i].IsActivated())
                continue; 

            return m_listTargets[i];
        }
        return null;
   }
    //--------------------------------------------------------------
    public NetworkCommon.HitInfo GetNetHitInfo(int team_index, ShootResult data)
    {
        // A missing target yields null rather than an empty hit record.
        TargetObject target = FindObject(data.id);
        if (target == null)
            return null;

        NetworkCommon.HitInfo info = new NetworkCommon.HitInfo();
        info.targetId = target.ID;
        // Hitting another team's target scores 0; the table score is narrowed to short.
        if (target.CheckTeam(team_index))
            info.point = (short)target.GetScore(data.hitScoreIndex);
        else
            info.point = 0;

        return info;
    }
    //--------------------------------------------------------------
    // AI전용 메소드.
    public AIShootData CalcRandomPos(int target_id, Vector3 fire_pos, float arrow_length, int target_score, float shoot_delay, ushort distance, bool shootoff)
    {
        // target_id는 각 팀의 인덱스이다.(0~N) 실제 고유ID가 아니다.
        // 그래서 target 없는 팀의 경우 activate된 보이지 않는 target을 찾을 수 있다.
        TargetObject target = m_listTargets.Find(r => r.ID == target_id);
        if (target == null)
            return null;

        // The pair holds the chosen collider and point; its key picks the score index below.
        var pos = new KeyValuePair<MeshCollider, Vector3>();
        // Shoot-off aims by distance and score, otherwise by score alone.
        if (!shootoff)
            pos = target.GetRandomPosFromScore(target_score);
        else
            pos = target.GetRandomPosFromDistance(distance, target_score);
        
        return new AIShootData{target_obj = target, pos = pos.Value, score_index = target.GetScoreIndex(pos.Key)};
    }
    //--------------------------------------------------------------
    public void CheckTeamTargetEffect(int team_index)
    {
        // Previous markers go back to the pool before new ones are placed, so repeated calls never
        // stack them.
        if (ResourceManager.Instance_noneCreate != null)
        {
            for (int i = 0, cnt = m_listTeamEffect.Count; i < cnt; ++i)
                ResourceManager.Instance.FreeObject<GameObject>(ResourceManager.TEAMEFFECT_RES_NAME, m_listTeamEffect[i]);
        }
        m_listTeamEffect.Clear();

        // A negative team index only clears the markers.
        if (team_index < 0)
            return;

        for (int i = 0, cnt_i = m_listTargets.Count; i < cnt_i; ++i)
        {
            if (!m_listTargets[i].IsActivated())
                continue;

            // Marks each active target that does not belong to the given team.
            if (!m_listTargets[i].CheckTeam(team_index))
            {
                GameObject obj = ResourceManager.Instance.GetPoolObject<GameObject>(ResourceManager.TEAMEFFECT_RES_NAME);
                m_listTargets[i].AttachTeamTargetEffect(obj);
                m_listTeamEffect.Add(obj);
            }
        }
    }
    //--------------------------------------------------------------
    void CheckRoundFactor(int round)
    {
        if (m_listRoundFactors == null)
            return;

        // value가 round에 의한 것이 아닐 경우에는 이 함수에 도달하지 않아도 된다.
        if (m_activatedFieldData.FactorApplyType != Enum_RoundFactorType.FrameIndex)
            return;

        // Walks the rows in table order; the first row whose Round is 0 or equals the round
        // becomes active and is broadcast, and later matches are skipped because a factor is then
        // set. E.g. rows with Round 0 and 2 in round 2 activate the Round 0 row.
        for (int i = 0, cnt = m_listRoundFactors.Count; i < cnt; ++i)
        {
            int compare = m_listRoundFactors[i].Round;

            // round가 0일 때  : round와 상관없이 일정시간에 적용
            // round가 N일 때  : round가 N인 라운드 시작과 동시에 변경시작
            if (compare == 0 || compare == round)
            {
                if (m_activatedRoundFactor != null)
                    continue;

                m_activatedRoundFactor = m_listRoundFactors[i];

                EventManager.ExeucteEvent_ChangeFactor(m_activatedRoundFactor);
            }
        }
    }
    //--------------------------------------------------------------
    public void CheckTimeFactor(float elapsed_time)
    {
        if (m_listRoundFactors == null)
            return;

        // value가 time에 의한 것이 아닐 경우에는 이 함수에 도달하지 않아도 된다.(round에 의한것)
        if (m_activatedFieldData.FactorApplyType != Enum_RoundFactorType.RoundTime)
            return;
    
        // Starts from the current factor and keeps the row with the largest Round not above the
        // rounded elapsed seconds, so the factor never moves back. E.g. Rounds 0, 10 and 20 at
        // 12.4 s round to 12 and pick the Round 10 row.
        TableHeader_RoundFactorGroup old_data = m_activatedRoundFactor;
        int current_time = Mathf.RoundToInt(elapsed_time);
        for (int i = 0, cnt = m_listRoundFactors.Count; i < cnt; ++i)
        {
            int compare = m_listRoundFactors[i].Round;
            if (compare <= current_time)
            {
                if (old_data == null || (old_data != null && old_data.Round < compare))
                    old_data = m_listRoundFactors[i];
            }
        }

        // Broadcasts only on change, so calling this every frame fires the event once per switch.
        if (old_data != m_activatedRoundFactor)
        {
            m_activatedRoundFactor = old_data;
            EventManager.ExeucteEvent_ChangeFactor(m_activatedRoundFactor);
        }        
    }
    //--------------------------------------------------------------
    public void SetHitProcess(HitData data)
    {
        ArrowObject arrow = data.arrow;
        if (data.target != null)
        {
            data.target.Hit();
            // Read before the effects so the arrow stops only when the target holds it.
            bool is_stop_arrow_moving = data.target.IsStopArrowMoving();
            int index = data.target.GetScore(data.scoreIndex);
            // The table score for the hit index drives both the blink and the vibration.
            StartCoroutine(coHitEffect(data.target, index));

            EffectManager.Instance_noneCreate.Play(EffectManager.Type.ArrowHit, data.hitWorldPos);

            if (is_stop_arrow_moving)
                arrow.SetStop(data);            

            StartCoroutine(coHitVibration(arrow.ShooterID, index));
        }
        else
        {
            // A miss always tells the camera and stops the arrow.
            CameraManager.Instance_noneCreate.OnMiss();
            arrow.SetStop(data);
        }

        // Plays the surface sound for hits and misses alike; materials other than ground, rock and
        // wood stay silent.
        PlayMaterialSE((CommonDefines.EnvMaterials)data.material);
    }

    public void PlayMaterialSE(CommonDefines.EnvMaterials mat_type)
    {
        switch (mat_type)
        {
            case CommonDefines.EnvMaterials.ground:
                SoundManager.Instance.PlaySE(AttachedSoundData.SE_MISSGROUND);
                break;
            case CommonDefines.EnvMaterials.rock:
                SoundManager.Instance.PlaySE(AttachedSoundData.SE_MISS_ROCKS);
                break;
            case CommonDefines.EnvMaterials.wood:
                SoundManager.Instance.PlaySE(AttachedSoundData.SE_MISS_WOOD);
                break;
        }
    }

    IEnumerator coHitEffect(TargetObject target, int score)
    {
        // Waits 0.75 s, then blinks the score highlight on and off three times at 0.125 s steps,
        // ending off 1.375 s after the start.
        yield return new WaitForSeconds(0.75f);
        target.SetScoreHitEffect(score, true);
        yield return new WaitForSeconds(0.125f);
        target.SetScoreHitEffect(score, false);
        yield return new WaitForSeconds(0.125f);
        target.SetScoreHitEffect(score, true);
        yield return new WaitForSeconds(0.125f);
        target.SetScoreHitEffect(score, false);
        yield return new WaitForSeconds(0.125f);
        target.SetScoreHitEffect(score, true);
        yield return new WaitForSeconds(0.125f);
        target.SetScoreHitEffect(score, false);
    }
    //--------------------------------------------------------------
    IEnumerator coHitVibration(long shooterid, int score)
    {
        yield return new WaitForSeconds(0.05f);

        // Only the local shooter's device vibrates: strong for 10 or more, short for 1 to 9, none
        // below 1.
        if (Singleton<UserManager>.Instance.IsLocalPlayer(shooterid))
        {
            if (10 <= score)
                VibratorAndroid.Instance.StrongVibrate();
            else if (1 <= score)
                VibratorAndroid.Instance.OnShortVibrate();
        }
    }
    //--------------------------------------------------------------
    public string GetConsumableItemIds()
    {
        // Reads the field row from Load, so a field must be loaded.
        return m_activatedFieldData.VisibleConsumableItemIDs;
    }

    public string GetConsumableItemIdsSub()
    {
        return m_activatedFieldData.VisibleConsumableItemIDsSUB;
    }
    //--------------------------------------------------------------
    public void ShowIntroCamera(CommonDefines.GameMode game_mode)
    {
        // The global flag mirrors which camera is live so other code can check it.
        Singleton<GlobalData>.Instance.show_intro_camera = true;

        IntroCamera.SetActive(true);
        MainCamera.SetActive(false);

        // Saga and Stage read the preview animation from different tables by the selected stage
        // index; any other mode swaps cameras without playing one.
        if (game_mode == CommonDefines.GameMode.Saga)
        {
            TableHeader_ChallengeSagaData data = TableManager.GetData<TableHeader_ChallengeSagaData>(TableManager.TableType.ChallengeSagaData, Singleton<GlobalData>.Instance.selected_stage_index);
            if (data != null)
            {
                AniUtility.ResetPlay(animIntro, data.PreveiwCamera);
                SoundManager.Instance.PlaySE(AttachedSoundData.SE_START);
            }
        }
        else if (game_mode == CommonDefines.GameMode.Stage)
        {
            TableHeader_ChallengeData data = TableManager.GetData<TableHeader_ChallengeData>(TableManager.TableType.ChallengeData, Singleton<GlobalData>.Instance.selected_stage_index);
            if (data != null)
            {
                AniUtility.ResetPlay(animIntro, data.PreveiwCamera);
                SoundManager.Instance.PlaySE(AttachedSoundData.SE_START);
            }
        }
    }

    public void ShowIntroFadeOut()
    {
        InGameUI.Instance_noneCreate.ChallengeStart();
        ShowMainCamera();
    }

    public void ShowMainCamera()
    {
        Singleton<GlobalData>.Instance.show_intro_camera = false;

        IntroCamera.SetActive(false);
        MainCamera.SetActive(true);
    }

    public Camera GetMainCamera()
    {
        // Returns null during the intro so callers never get the inactive main camera.
        if (IntroCamera.activeSelf)
            return null;

        return MainCamera.GetComponent<Camera>();
    }
    //--------------------------------------------------------------
    void AddEvent()
    {
        // Each registration is reversed by ClearEvent with the same handler.
        EventManager.SetRoundStartEvent(OnRoundStart, true);
        EventManager.SetChangePlayTimeScale(OnTimeScaleChanged, true);
        EventManager.SetFactorChangeEvent(OnChangeFactor, true);
        EventManager.SetChangeWind(OnChangeWind, true);
    }
    //--------------------------------------------------------------
    void ClearEvent()
    {
        EventManager.SetRoundStartEvent(OnRoundStart, false);
        EventManager.SetChangePlayTimeScale(OnTimeScaleChanged, false);
        EventManager.SetFactorChangeEvent(OnChangeFactor, false);
        EventManager.SetChangeWind(OnChangeWind, false);
    }
    //--------------------------------------------------------------

    // Target뿐만 아니라 배경(장해물)의 시간에 따른 애니메이션 담당 팩토리 변경점을 발생시킨다.
    void OnChangeFactor(TableHeader_RoundFactorGroup factor)
    {
        // Rows whose group list starts with "0" change nothing; otherwise every target applies the
        // row's Round.
        string[] targetGroup = factor.TargetGroupID.Split(char.Parse(","));
        if (targetGroup.Length == 0 || targetGroup[0] == "0")
            return;

        for (int i = 0, cnt = m_listTargets.Count; i < cnt; ++i)
        {
            m_listTargets[i].CheckSetConditions(factor.Round);
        }
    }

    // Wind에 변화가 있을 때마다 바람 소리의 크기를 조절한다.
    void OnChangeWind(Vector3 windForce)
    {
        // A change between Weak and Strong fades the old clip out over one second and the new one
        // in, and the same strength again changes nothing. None fades out and forgets the clip.
        CommonDefines.WindPower power = WindManager.GetWindPower(windForce);
        switch (power)
        {
            case CommonDefines.WindPower.None:
                // 소리를 페이드 아웃
                if (m_envWindClip != null)
                {
                    SoundManager.Instance.FadeOutEnvBGM(m_envWindClip,0.0f,1.0f);
                    m_envWindClip = null;
                }
                break;
            case CommonDefines.WindPower.Weak:
                // 이전 소리 페이드 아웃, 약한 바람 소리 페이드 인
                if (m_envWindClip != null)
                {
                    AudioClip clip = SoundManager.Instance.GetAudioClip(AttachedSoundData.INGAME_AMB_WEEKWIND);
                    if (m_envWindClip != clip)
                    {
                        SoundManager.Instance.FadeOutEnvBGM(m_envWindClip,0.0f,1.0f);
                        m_envWindClip = clip;
                        SoundManager.Instance.FadeInEnvBGM(m_envWindClip, 0.0f, 1.0f, 1.0f);
                    }
                }
                else
                {
                    m_envWindClip = SoundManager.Instance.GetAudioClip(AttachedSoundData.INGAME_AMB_WEEKWIND);
                    SoundManager.Instance.PlayEnvBGM(m_envWindClip);
                }
                break;
            case CommonDefines.WindPower.Strong:
                // 이전 소리 페이드 아웃, 강한 바람 소리 페이드 인
                if (m_envWindClip != null)
                {
                    AudioClip clip = SoundManager.Instance.GetAudioClip(AttachedSoundData.INGAME_AMB_HARDWIND);
                    if (m_envWindClip != clip)
                    {
                        SoundManager.Instance.FadeOutEnvBGM(m_envWindClip,0.0f,1.0f);
                        m_envWindClip = clip;
                        SoundManager.Instance.FadeInEnvBGM(m_envWindClip, 0.0f, 1.0f, 1.0f);
                    }
                }
                else
                {
                    m_envWindClip = SoundManager.Instance.GetAudioClip(AttachedSoundData.INGAME_AMB_HARDWIND);
                    SoundManager.Instance.PlayEnvBGM(m_envWindClip);
                }
                break;
        }
    }
    //--------------------------------------------------------------
    void OnRoundStart(RoundInfo info)
    {
        //-----------------------
        m_activatedRoundFactor = null;
        // Clearing first lets CheckRoundFactor choose again; set_count + 1 is the value compared
        // with each row's Round.
        CheckRoundFactor(info.set_count + 1);
        //-----------------------
    }
    //--------------------------------------------------------------
    void OnTimeScaleChanged(float scale)
    {
        for (int i = 0, cnt = m_listTargets.Count; i < cnt; ++i)
        {
            // Forwards the play time scale so target animations follow it.
            m_listTargets[i].SetAniCtrlSpeed(scale);
        }
    }
    //--------------------------------------------------------------
    public void CheckDeadObjects(Player target_player)
    {
        for (int i = 0, cnt = m_listTargets.Count; i < cnt; ++i)
        {
            m_listTargets[i].CheckDeath(target_player);
        }
    }
    //--------------------------------------------------------------
    public void SetSimulateMode(bool enable)
    {
        for (int i = 0, cnt = m_listTargets.Count; i < cnt; ++i)
        {
            // target_prefab은 SetPosition 스크립트에 의해 타겟 숨김/활성화가 제어된다.
            // 또한 '저 멀리' 보이지 않는 곳까지 ColliderCtrl_ 에서 쫓아가며 타겟을 설정한다. (race, shootoff도 )
            if (!m_listTargets[i].IsActivated())
                continue;

            // Inactive targets are left alone, keeping their colliders as they were.
            m_listTargets[i].SetColliders(enable);
        }
    }
    //--------------------------------------------------------------

    public void SamplingTargetAni(float time)
    {
        // Each entry pairs a target ID with a start offset that is added to time; an empty list
        // returns at once.
        if (m_listSimulationStartTime.Count == 0)
            return;

        for (int i = 0, cnt = m_listSimulationStartTime.Count; i < cnt; ++i)
        {
            TargetObject target = m_listTargets.Find(r => r.ID == m_listSimulationStartTime[i].Key);
            if (target == null)
                continue;
            target.SetAniCtrl(m_listSimulationStartTime[i].Value + time);
        }
    }

    public void SetTargetEventAniTime(float game_time)
    {
        for (int i = 0, cnt = m_listTargets.Count; i < cnt; ++i)
        {
            if (!m_listTargets[i].IsActivated())
                continue;

            m_listTargets[i].ForceAniCtrlTime(game_time);
        }
    }
}
