/*
 * Drives a scrollable stage map for the saga challenge mode: it builds named stage anchors from a
 * JSON resource, keeps per-stage progress in list_saga, places the player's picture on the current
 * stage and attaches pooled road-line and stage-icon objects only to anchors near the visible clip
 * region. Entering the panel (OnIn, then SetIn) reloads progress from locally saved saga data,
 * optionally animates the picture to the next stage with the MoveNext coroutine, scrolls the map
 * to the current stage and starts the EndinTimer coroutine that recovers stamina over time.
 * Scrolling raises m_scrollmoveCount, which LateUpdate consumes to recompute which anchors hold
 * pooled objects. OnAwake must have built the anchors and pools before SetIn or
 * ComputeAreaMemoryPool run.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Prime31;
using TableHeader;
using NetworkCommon;
using MIMEDOR.Client.Lobby.UI;

public class PanelSagaSelect : UIPopupPanelAttach
{
    /// <summary>
    /// Layout of one road-line sprite, read from the SagaInfo JSON: x and y become local position,
    /// z the Z rotation in degrees, sx and sy the local scale, dw and dh the sprite size, pivot is
    /// cast to UIWidget.Pivot and enable sets whether the road object is active.
    /// </summary>
    struct iRoad
    {
        public float x;
        public float y;
        public float z;
        public float sx;
        public float sy;
        public int dw;
        public int dh;
        public int pivot;
        public string spritename;

        public bool enable;
    }

    /// <summary>
    /// Retries after a failed picture download; with the first attempt, at most four requests are
    /// made per fetch.
    /// </summary>
    private const int TRY_MAX_COUNT = 3;
    /// <summary>
    /// MoveLastStage clamps its target up to this stage, so with stage 1 current the map still
    /// scrolls to anchor "3".
    /// </summary>
    private const int SAGA_KEEP_MAP = 3;
    /// <summary>
    /// World-space distance the picture moves per frame on each axis in MoveNext.
    /// </summary>
    private const float DELTA_POSITION = 0.0035f;


    /// <summary>
    /// User ID the cached profilePic was fetched for; a different ID in SetIn drops the cache.
    /// </summary>
    private string m_fbUserID = string.Empty;
    /// <summary>
    /// One entry per saga table row; index i is stage i+1, and a value above zero counts that stage
    /// as cleared in GetCurStage.
    /// </summary>
    private List<int> list_saga = new List<int>();
    /// <summary>
    /// Stage anchors named by the JSON keys and looked up by comparing their names with stage
    /// numbers as strings; ComputeAreaMemoryPool treats position i as stage i+1.
    /// </summary>
    private List<Transform> m_list_stage = new List<Transform>();
    /// <summary>
    /// Filled in step with m_list_stage, so the same index gives the road layout for that anchor.
    /// </summary>
    private List<iRoad> m_list_roadinfo = new List<iRoad>();


    [SerializeField]
    UIScrollView scrollViewMap;
    [SerializeField]
    GameObject objMyPic;
    [SerializeField]
    UITexture texMyPic;
    [SerializeField]
    GameObject objCover;
    [SerializeField]
    GameObject btnClassic;

    [SerializeField]
    Transform m_obInfoChild;

    /// <summary>
    /// Downloaded picture, reused by later SetIn calls while the user ID stays the same.
    /// </summary>
    Texture profilePic;
    /// <summary>
    /// Kept so OnCallbackDownload can retry the same request.
    /// </summary>
    string m_targetUrl;
    int m_nTryCount = 0;
    /// <summary>
    /// Pending pool recomputations; MoveLastStage and onScrollViewMovement raise it and LateUpdate
    /// lowers it by one per frame.
    /// </summary>
    int m_scrollmoveCount = 0;
    /// <summary>
    /// When true, the stage info popup opens after entry, or after the MoveNext animation if one
    /// runs.
    /// </summary>
    bool m_bPopupNextStage = false;

    /// <summary>
    /// Inactive objects parked under the EffectManager transform; GetMemPool takes from the front
    /// and ComputeAreaMemoryPool returns released objects to the back.
    /// </summary>
    List<GameObject> m_mempool_road = new List<GameObject>();
    List<GameObject> m_mempool_challenge = new List<GameObject>();

    /// <summary>
    /// Handed to the bottom menu in OnIn; m_actionStart is handed to every stage icon when it is
    /// filled.
    /// </summary>
    System.Func<UIObjectMenu.ActType, bool> m_callback = null;
    System.Action m_actionStart = null;

    /// <summary>
    /// Runs once: configures the two bars, hides the cover and classic button, hooks scroll
    /// momentum and builds pools and anchors.
    /// </summary>
    protected override void OnAwake()
    {
        base.OnAwake();

        GetAttachedScript<UIObjectProfile>("ItemBarMain").SetVisualSet(UIObjectProfile.VisualSet.StaminaSet);
        GetAttachedScript<UIObjectMenu>("ItemBarBottom").SetActType(UIObjectMenu.ActType.All);
        objCover.SetActive(false);

        UIEventListener.Get(btnClassic).onClick = OnClickBtn;

        btnClassic.SetActive(false);

        // Momentum drags only schedule a recompute; the work happens in LateUpdate.
        scrollViewMap.onMomentumDragging = onScrollViewMovement;

        // Must run here because SetIn, MoveLastStage and ComputeAreaMemoryPool all search
        // m_list_stage.
        CreateChallengeSagaInfo();
    }

    protected override void OnFocus()
    {
        base.OnFocus();

        if (InGameManager.Instance_noneCreate.IsNetPlay())
        {
            GetAttachedScript<UIObjectProfile>("ItemBarMain").SetNetMode(true);
            GetAttachedScript<UIObjectMenu>("ItemBarBottom").SetGiftboxBadge();
        }
        else
        {
            GetAttachedScript<UIObjectProfile>("ItemBarMain").SetNetMode(false);
        }

        GetAttachedScript<UIObjectProfile>("ItemBarMain").SetData(UserManager.Instance.LocalUser);

        // Recomputing also calls SetDate on every visible icon, so progress changed elsewhere
        // shows on return.
        ComputeAreaMemoryPool();
    }

    /// <summary>
    /// Call before the panel's OnIn: OnIn passes m_callback to the menu and SetIn reads
    /// m_bPopupNextStage.
    /// </summary>
    public void SetData(System.Func<UIObjectMenu.ActType, bool> action, System.Action actionStart, bool bNextStage)
    {
        m_actionStart = actionStart;
        m_bPopupNextStage = bNextStage;
        m_callback = action;
    }

    protected override void OnIn(bool isFirstCall)
    {
        base.OnIn(isFirstCall);
        objCover.SetActive(false);

        GetAttachedScript<UIObjectMenu>("ItemBarBottom").SetMenuClickEvent(m_callback);
        GetAttachedScript<UIObjectMenu>("ItemBarBottom").SetGiftboxBadge();

        // Any mode other than Offline is switched to Saga and the top bar runs in net mode.
        if (GlobalData.Instance.game_mode != CommonDefines.GameMode.Offline)
        {
            GlobalData.Instance.game_mode = CommonDefines.GameMode.Saga;
            GetAttachedScript<UIObjectProfile>("ItemBarMain").SetNetMode(true);
        }
        else
        {
            GetAttachedScript<UIObjectProfile>("ItemBarMain").SetNetMode(false);
        }

        SetIn();
    }

    protected override void OnOut()
    {
        base.OnOut();

        if (InGameManager.Instance_noneCreate.IsNetPlay())
        {
            GetAttachedScript<UIObjectProfile>("ItemBarMain").Clear();
        }

        // Both coroutines were started by name, which is what lets StopCoroutine with a string
        // stop them.
        StopCoroutine("EndinTimer");
        StopCoroutine("MoveNext");
    }

    protected override void OnEventEscape()
    {
        GetAttachedScript<UIObjectMenu>("ItemBarBottom").SetBackState();
    }

    /// <summary>
    /// Only btnClassic is handled; it switches to PvP matching and changes phase.
    /// </summary>
    void OnClickBtn(GameObject btn)
    {
        MonoSingleton<SoundManager>.Instance.PlayBtnSE();

        if (btn == btnClassic)
        {
            GlobalData.Instance.game_mode = CommonDefines.GameMode.PvP_Match;
            PhaseManager.Instance_noneCreate.ChangePhase(CommonDefines.Phase.PvPSelect);
        }
    }

    /// <summary>
    /// Returns the icon whose parent is named with the stage number, or null; FindObjectsOfType
    /// only returns active objects, so parked pool icons are never matched.
    /// </summary>
    UIObjectChallenge FindCurrentChallengeIcon(UIObjectChallenge[] objIcon, int cur_stage)
    {
        for (int i = 0; i < objIcon.Length; ++i)
        {
            if (objIcon[i].transform.parent.name == cur_stage.ToString())
            {
                return objIcon[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Reloads progress, places the picture, refreshes the profile image, runs or skips the move
    /// animation, scrolls the map and starts or hides the stamina timer, in that order.
    /// </summary>
    void SetIn()
    {
        SetStageData();

        int cur_stage = GetCurStage();

        UIObjectChallenge[] objIcon = GameObject.FindObjectsOfType<UIObjectChallenge>();
        // With four stages cleared the current stage is 5; when a move event is pending the
        // picture starts on anchor "4" so MoveNext can walk it to "5".
        Transform spr = m_list_stage.Find(x => 0 == x.name.CompareTo(cur_stage.ToString()));
        if (GlobalData.Instance.challenge_move_event)
        {            
            spr = m_list_stage.Find(x => 0 == x.name.CompareTo((cur_stage - 1).ToString()));
        }

        if (spr != (Transform)null)
        {
            // The 0.12 y offset matches the target MoveNext steps toward.
            objMyPic.transform.position = new Vector3(spr.position.x, spr.position.y + 0.12f, spr.position.z);

            if (GlobalData.Instance.challenge_move_event)
            {
                UIObjectChallenge clear = FindCurrentChallengeIcon(objIcon, cur_stage);
                if (clear != (UIObjectChallenge)null)
                {
                    clear.SetClear();
                }
            }

            if (string.IsNullOrEmpty(UserManager.Instance.LocalUser.playerData.FBUserID) == false)
            {
                // A changed user ID invalidates the cached picture so the new user's image is
                // fetched.
                if (string.Compare(m_fbUserID, UserManager.Instance.LocalUser.playerData.FBUserID) != 0)
                {                    
                    profilePic = null;
                }

                if (profilePic != (Texture)null)
                {
                    texMyPic.mainTexture = profilePic;
                }
                else
                {
                    // A nickname-based default image is shown until the download finishes.
                    texMyPic.mainTexture = MonoSingleton<ResourceManager>.Instance.GetDefaultProfileImg(UserManager.Instance.LocalUser.playerData.NickName, false);
                    
                    if (string.IsNullOrEmpty(UserManager.Instance.LocalUser.playerData.FBUserID) == false)
                    {
                        m_fbUserID = UserManager.Instance.LocalUser.playerData.FBUserID;

                        // The download only starts while the component is active and enabled, and
                        // each new fetch resets the retry count.
                        if (isActiveAndEnabled)
                        {
                            m_nTryCount = 0;
                            m_targetUrl = "http://graph.facebook.com/v2.7/" + UserManager.Instance.LocalUser.playerData.FBUserID + "/picture?g&width=128&height=128";
                            MonoSingleton<WWWManager>.Instance.LoadWWWAsync(m_targetUrl, OnCallbackDownload);
                        }
                    }
                }
            }

            GetAttachedScript<UIObjectProfile>("ItemBarMain").SetData(UserManager.Instance.LocalUser);
        }

        if (GlobalData.Instance.challenge_move_event)
        {
            // The event is consumed once; icons stay locked until MoveNext unlocks them, and
            // MoveNext then opens the popup instead of this method.
            GlobalData.Instance.challenge_move_event = false;

            for (int i = 0; i < objIcon.Length; ++i)
            {
                objIcon[i].SetLock(true);
            }

            StartCoroutine("MoveNext");
        }
        else if (m_bPopupNextStage)
        {
            PopupSagaInfo();
        }

        // MoveLastStage also raises m_scrollmoveCount, so the next LateUpdate refills anchors for
        // the new scroll position.
        MoveLastStage();

        // Only when IsChallengeABTest is 0 does the stamina timer run; otherwise the countdown is
        // hidden.
        if (GlobalData.Instance.IsChallengeABTest == 0)
        {
            StartCoroutine("EndinTimer");
        }
        else
        {
            GetAttachedScript<UIObjectProfile>("ItemBarMain").SetStaminaTimer(false, new System.TimeSpan());
        }
    }

    /// <summary>
    /// Sizes list_saga to the saga table's row count, all zero, then copies values from the saved
    /// comma-separated string and saves it back normalized to that length with a fresh time.
    /// </summary>
    void SetStageData()
    {
        list_saga.Clear();

        IEnumerable<KeyValuePair<int, TableHeader_ChallengeSagaData>> iter = TableDataManager.Instance.GetEnumerable<int, TableHeader_ChallengeSagaData>();
        if (iter != (IEnumerable<KeyValuePair<int, TableHeader_ChallengeSagaData>>)null)
        {
            IEnumerator<KeyValuePair<int, TableHeader_ChallengeSagaData>> enumerator = iter.GetEnumerator();
            while (enumerator.MoveNext())
            {
                list_saga.Add(0);
            }
        }

        JSONSaga sagaData = GlobalData.Instance.GetSagaDataInLocal();
        if (sagaData != (JSONSaga)null)
        {
            // With five rows and saved "2,1,0", list_saga becomes [2,1,0,0,0] and the saved string
            // "2,1,0,0,0"; saved entries beyond the row count are dropped.
            string[] info = sagaData.sagadata.Split(',');
            string tmp = info[0];
            // The first entry is parsed unconditionally, so the table is expected to have at least
            // one row.
            list_saga[0] = int.Parse(info[0]);
            for (int i = 1, Max = list_saga.Count; i < Max; ++i)
            {
                if (info.Length > i)
                {
                    tmp += "," + info[i];
                    list_saga[i] = int.Parse(info[i]);
                }
                else
                {
                    tmp += ",0";
                    list_saga[i] = 0;
                }                
            }

            sagaData.sagadata = tmp;
            sagaData.time = System.DateTime.UtcNow.Ticks;
            GlobalData.Instance.SaveSagaDataInLocal(sagaData);
        }
        else
        {
            // No saved data yet: a new record is made with one zero per stage and full stamina.
            sagaData = new JSONSaga();

            TableHeader_CommonConfig config_table_saga_stamina_max = TableManager.GetData<TableHeader_CommonConfig>(TableManager.TableType.CommonConfig, "ChallengeSaga_Stamina_Max");
            string info = "0";

            IEnumerable<KeyValuePair<int, TableHeader_ChallengeSagaData>> sageDataEnumerable = TableDataManager.Instance.GetEnumerable<int, TableHeader_ChallengeSagaData>();
            if (sageDataEnumerable != (IEnumerable<KeyValuePair<int, TableHeader_ChallengeSagaData>>)null)
            {
                IEnumerator<KeyValuePair<int, TableHeader_ChallengeSagaData>> enumerator = iter.GetEnumerator();
                // Starting from "0" and skipping the first element yields one entry per row, so
                // three rows give "0,0,0".
                enumerator.MoveNext();

                while (enumerator.MoveNext())
                {
                    info += ",0";
                }
            }

            sagaData.pid = UserManager.Instance.LocalUser.playerData.SessionID;
            sagaData.sagadata = info;
            sagaData.stamina = int.Parse( config_table_saga_stamina_max.Value1);
            // A recovertime of zero means no recovery is pending; EndinTimer and NeedStaminaUpdate
            // both require it to be above zero.
            sagaData.recovertime = 0;
            sagaData.time = System.DateTime.UtcNow.Ticks;
            GlobalData.Instance.SaveSagaDataInLocal(sagaData);
        }
    }

    /// <summary>
    /// Counts cleared stages, which need not be contiguous, adds one and caps at the stage count:
    /// [3,1,0,0] gives 3, all four cleared gives min(5,4)=4, and an empty list gives 0.
    /// </summary>
    int GetCurStage()
    {
        int cur_stage = 0;
        for (int i = 0, Max = list_saga.Count; i < Max; ++i)
        {
            if (list_saga[i] > 0)
            {
                ++cur_stage;
            }
        }
        return Mathf.Min(cur_stage + 1, list_saga.Count);
    }

    /// <summary>
    /// Tests local x against the clip edges with a band that is twice as wide on the right: with
    /// margin 100 and clip 0 to 1000, x=-150 is hidden, x=1150 visible and x=1250 hidden.
    /// </summary>
    bool isVisibleArea(GameObject go, float margin, float offx1, float offx2)
    {        
        if (go.transform.localPosition.x + margin < offx1 || go.transform.localPosition.x - margin * 2.0f > offx2)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Preloads 30 objects of each pool type, then turns each SagaInfo JSON entry into an anchor
    /// under m_obInfoChild at (tx, ty) plus one iRoad; every field is parsed from its string form,
    /// so a missing or malformed field throws.
    /// </summary>
    void CreateChallengeSagaInfo()
    {
        GameObject loadline_data = (GameObject)Resources.Load(MakeResourcesPath("ItemChallengeLoadLine"));
        GameObject challenge_data = (GameObject)Resources.Load(MakeResourcesPath("ItemChallengeStage"));

        for (int i = 0; i < 30; ++i)
        {
            CreateMemPool(loadline_data, 0);
            CreateMemPool(challenge_data, 1);
        }

        TextAsset txt = Resources.Load("Default/SagaInfo") as TextAsset;
        if ( null != txt )
        {            
            Dictionary<string, object> dic = Json.decode(txt.text) as Dictionary<string, object>;            
            foreach (var v in dic)
            {
                // The anchor is named by the JSON key, which the name lookups treat as its stage
                // number.
                GameObject go = new GameObject(v.Key);
                go.transform.parent = m_obInfoChild;
                go.transform.localScale = Vector3.one;

                Dictionary<string, object> info = v.Value as Dictionary<string, object>;
                
                iRoad road;
                road = new iRoad();
                float tx = float.Parse(info["tx"].ToString());
                float ty = float.Parse(info["ty"].ToString());
                go.transform.localPosition = new Vector3(tx, ty, 0.0f);                
                road.x = float.Parse(info["x"].ToString());
                road.y = float.Parse(info["y"].ToString());
                road.z = float.Parse(info["z"].ToString());
                road.sx = float.Parse(info["sx"].ToString());
                road.sy = float.Parse(info["sy"].ToString());
                road.dw = int.Parse(info["dw"].ToString());
                road.dh = int.Parse(info["dh"].ToString());
                road.spritename = info["spritename"].ToString();

                road.enable = bool.Parse(info["enable"].ToString());
                road.pivot = int.Parse(info["pivot"].ToString());
                
                m_list_stage.Add(go.transform);
                m_list_roadinfo.Add(road);
            }            
        }
    }

    /// <summary>
    /// Scrolls so the target anchor sits at the scroll view's origin by resetting and then moving
    /// by the anchor's negated local x.
    /// </summary>
    void MoveLastStage()
    {
        int cur_stage = GetCurStage();

        Transform spr = null;
        cur_stage = Mathf.Clamp(cur_stage, SAGA_KEEP_MAP, list_saga.Count);
        spr = m_list_stage.Find(x => 0 == x.name.CompareTo(cur_stage.ToString()));
        if (spr != (Transform)null)
        {
            float to = -spr.localPosition.x;
            scrollViewMap.ResetPosition();
            scrollViewMap.MoveRelative(new Vector3(to, 0.0f));            
        }

        m_scrollmoveCount++;
    }

    /// <summary>
    /// Reads a zero-based stage index from the PlayerPrefs key "cur_stage" (0 if never set) and
    /// looks up table row index + 1; a stored 4 opens stage 5.
    /// </summary>
    void PopupSagaInfo()
    {
        int cur_stage = PlayerPrefs.GetInt("cur_stage");

        TableHeader_ChallengeSagaData stage_info = TableManager.GetData<TableHeader_ChallengeSagaData>(TableManager.TableType.ChallengeSagaData, cur_stage + 1);

        // Player level is treated as at least 1 for the unlock comparison.
        var playerLevel = System.Math.Max(UserManager.Instance.LocalUser.playerData.Level, 1);

        // Below the unlock level the lock popup shows the required level; otherwise the stage info
        // popup gets the stage number and progress list.
        if (playerLevel < stage_info.UnlockLevel)
        {
            PanelPopupSagaLock popupsaga_lock = PopupUI.Instance.GetPanel<PanelPopupSagaLock>("PanelPopupSagaLock");
            popupsaga_lock.SetData(stage_info.UnlockLevel);
            UIPopupPanelManager.PlayPopup(popupsaga_lock);
        }
        else
        {
            PanelPopupStageInfo popupstageinfo = PopupUI.Instance.GetPanel<PanelPopupStageInfo>("PanelPopupStageInfo");
            popupstageinfo.SetData(cur_stage + 1, list_saga);

            UIPopupPanelManager.PlayPopup(popupstageinfo);
        }
    }

    /// <summary>
    /// Yields paths such as "UI/ItemChallengeStage" for Resources.Load.
    /// </summary>
    string MakeResourcesPath(string panelName)
	{
		return string.Format("{0}/{1}", "UI", panelName);
	}

    // MapScroll panel은 자동적으로 clipping 된다. 이를 활용하기 위해서 LateUpdate에서 숨김/복원 처리를 한다.
    void LateUpdate()
    {
        // Only one recompute runs per frame, and onScrollViewMovement keeps the count at one while
        // dragging, so continuous scrolling costs at most one pass per frame.
        if (m_scrollmoveCount > 0)
        {
            --m_scrollmoveCount;            
            ComputeAreaMemoryPool();
        }
    }

    /// <summary>
    /// Every frame it reloads saved saga data, grants at most one stamina point when a cycle has
    /// elapsed, and updates the countdown in the top bar; several overdue cycles are caught up one
    /// per frame.
    /// </summary>
    IEnumerator EndinTimer()
    {
        TableHeader_CommonConfig config_table_saga_stamina_max = TableManager.GetData<TableHeader_CommonConfig>( TableManager.TableType.CommonConfig, "ChallengeSaga_Stamina_Max" );
        TableHeader_CommonConfig config_table_saga_stamina_cycle_time = TableManager.GetData<TableHeader_CommonConfig>(TableManager.TableType.CommonConfig, "ChallengeSaga_Stamina_Cycle_Time");

        while (true)
        {
            JSONSaga tempSagaData = GlobalData.Instance.GetSagaDataInLocal();

            if (tempSagaData != (JSONSaga)null)            
            {
                // Enery 회복 체크
                if (NeedStaminaUpdate(tempSagaData))
                {
                    tempSagaData.stamina++;

                    // 스테미나 최대치가 되었을때
                    if (tempSagaData.stamina == int.Parse(config_table_saga_stamina_max.Value1))
                    {
                        tempSagaData.recovertime = 0;
                    }
                    else
                    {
                        // Advancing by one cycle rather than resetting to now keeps leftover time,
                        // so the next point is due exactly one cycle later.
                        tempSagaData.recovertime += StaticUtil.StringToTimeSpan(config_table_saga_stamina_cycle_time.Value1).Ticks;
                    }

                    GlobalData.Instance.SaveSagaDataInLocal(tempSagaData);

                    // After each granted point the data is saved locally and sent through
                    // WWWManager before the bar is refreshed.
                    WWWManager.Instance.RequestUpdateSaga(UserManager.Instance.LocalUser.playerData.SessionID, tempSagaData);
                    GetAttachedScript<UIObjectProfile>("ItemBarMain").SetData(UserManager.Instance.LocalUser);
                }

                
                if( tempSagaData.recovertime > 0 && tempSagaData.stamina < int.Parse(config_table_saga_stamina_max.Value1) )
                {                                        
                    System.TimeSpan recoverTime = StaticUtil.StringToTimeSpan(config_table_saga_stamina_cycle_time.Value1);

                    // Remaining time is cycle minus time since recovertime: with a 10-minute cycle
                    // and recovertime 3 minutes ago, 7 minutes are shown.
                    System.TimeSpan staminaTime = new System.TimeSpan(recoverTime.Ticks - (System.DateTime.UtcNow.Ticks - tempSagaData.recovertime));

                    GetAttachedScript<UIObjectProfile>("ItemBarMain").SetStaminaTimer(true, staminaTime);
                }
                else
                {
                    GetAttachedScript<UIObjectProfile>("ItemBarMain").SetStaminaTimer(false, new System.TimeSpan());
                }
            }

            yield return null;
        }
    }

    /// <summary>
    /// On success only the first texture is kept and shown; on failure the same URL is retried
    /// until m_nTryCount reaches TRY_MAX_COUNT.
    /// </summary>
    void OnCallbackDownload(WWWManager.WWWObject data)
    {
        if (MonoSingleton<WWWManager>.Instance.IsSuccess(data))
        {
            if (profilePic == (Texture)null)
            {
                profilePic = data.www.texture;
            }

            if (texMyPic != (UITexture)null)
            {
                texMyPic.mainTexture = profilePic;
            }
        }
        else
        {
            if (m_nTryCount < TRY_MAX_COUNT)
            {
                m_nTryCount++;
                MonoSingleton<WWWManager>.Instance.LoadWWWAsync(m_targetUrl, OnCallbackDownload);
            }
        }
    }

    /// <summary>
    /// Blocks input with objCover and walks the picture toward the current stage's anchor (stage 1
    /// if list_saga is empty), then plays that stage's clear animation, unlocks the icons,
    /// optionally opens the popup and removes the cover.
    /// </summary>
    IEnumerator MoveNext()
    {
        UIObjectChallenge[] objIcon = GameObject.FindObjectsOfType<UIObjectChallenge>();
        int next_stage = 1 ;
        if( list_saga.Count > 0 )
        {
            next_stage = GetCurStage();
        }
        Transform nextCallengeTrans = m_list_stage.Find(x => 0 == x.name.CompareTo(next_stage.ToString()));

        objCover.SetActive(true);

        while (true)
        {
            // Arrival is tested on x and y with Vector2's approximate equality, because stepping
            // with Max and Min lands on the target. The 0.12 picture offset is added to the
            // target y for the comparison.
            if ((Vector2)objMyPic.transform.position == new Vector2(nextCallengeTrans.position.x, nextCallengeTrans.position.y + 0.12f))
            {
                UIObjectChallenge next = FindCurrentChallengeIcon( objIcon , int.Parse(nextCallengeTrans.name));
                if ( null != next )
                {
                    next.PlayClearAnimation();
                    // The road line is looked up as a sibling under the icon's parent.
                    Transform roadLine = next.transform.parent.FindChild("RoadLine");
                    if ( null != roadLine )
                    {
                        UISprite sprLine = roadLine.GetComponent<UISprite>();
                        if ( null != sprLine )
                        {
                            // Same color ComputeAreaMemoryPool gives road lines of reached stages.
                            sprLine.color = new Color( 0.258f , 0.870f , 0.925f ) ;
                        }
                    }
                    // Unlocking waits until the clear animation's reported duration has passed.
                    yield return new WaitForSeconds(next.GetAnimationTime());
                }

                for ( int i = 0 ; i < objIcon.Length; ++i )
                {
                    objIcon[i].SetLock(false);
                }
                
                if ( m_bPopupNextStage )
                {
                    PopupSagaInfo();
                }

                objCover.SetActive(false);
                break;
            }

            float pos_x = nextCallengeTrans.position.x;
            float pos_y = nextCallengeTrans.position.y;
            // Each axis is clamped to the target, so a 0.01 gap closes in three frames: 0.0035,
            // 0.0035, then 0.003; when equal, the first branch keeps the target.
            if (objMyPic.transform.position.x >= nextCallengeTrans.position.x)
            {
                pos_x = Mathf.Max(objMyPic.transform.position.x - DELTA_POSITION, nextCallengeTrans.position.x);
            }
            else if (objMyPic.transform.position.x <= nextCallengeTrans.position.x)
            {
                pos_x = Mathf.Min(objMyPic.transform.position.x + DELTA_POSITION, nextCallengeTrans.position.x);
            }

            if (objMyPic.transform.position.y >= nextCallengeTrans.position.y + 0.12f)
            {
                pos_y = Mathf.Max(objMyPic.transform.position.y - DELTA_POSITION, nextCallengeTrans.position.y + 0.12f);
            }
            else if (objMyPic.transform.position.y <= nextCallengeTrans.position.y + 0.12f)
            {
                pos_y = Mathf.Min(objMyPic.transform.position.y + DELTA_POSITION, nextCallengeTrans.position.y + 0.12f);
            }

            // Z snaps to the target at once; only x and y are stepped.
            objMyPic.transform.position = new Vector3(pos_x, pos_y, nextCallengeTrans.position.z);

            yield return null;
        }              
    }


    /// <summary>
    /// True only when recovery is pending, stamina is below the configured maximum and at least one
    /// cycle has passed since recovertime, all in UTC ticks.
    /// </summary>
    bool NeedStaminaUpdate(JSONSaga client_data)
    {
        TableHeader_CommonConfig config_saga_cycle_time = TableManager.GetData<TableHeader_CommonConfig>( TableManager.TableType.CommonConfig, "ChallengeSaga_Stamina_Cycle_Time" );
        TableHeader_CommonConfig config_saga_max = TableManager.GetData<TableHeader_CommonConfig>(TableManager.TableType.CommonConfig, "ChallengeSaga_Stamina_Max");

        System.TimeSpan stamina_cycle_time = StaticUtil.StringToTimeSpan(config_saga_cycle_time.Value1);

        if (client_data.recovertime > 0 && client_data.stamina < int.Parse( config_saga_max.Value1)  )
        {
            if (System.DateTime.UtcNow.Ticks >= (client_data.recovertime + stamina_cycle_time.Ticks ))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Type 0 makes road lines and type 1 stage icons; the names are set so FindChild in
    /// ComputeAreaMemoryPool finds them once they sit under an anchor.
    /// </summary>
    void CreateMemPool(GameObject source, int type)
    {
        GameObject go = GameObject.Instantiate(source) as GameObject;

        if (type == 0)
        {
            go.name = "RoadLine";
            m_mempool_road.Add(go);
        }
        else if (type == 1)
        {
            go.name = "ItemChallengeStage";
            m_mempool_challenge.Add(go);
        }

        // Parked inactive under the EffectManager transform until GetMemPool hands it out.
        go.transform.parent = EffectManager.Instance_noneCreate.transform;

        go.gameObject.SetActive(false);
    }

    /// <summary>
    /// Takes the first parked object of the type, first adding ten more when that pool is empty,
    /// then reparents it under the anchor and activates it.
    /// </summary>
    GameObject GetMemPool(int type, Transform parent)
    {
        GameObject go = null;

        if (type == 0)
        {
            if (m_mempool_road.Count == 0)
            {
                GameObject source = (GameObject)Resources.Load(MakeResourcesPath("ItemChallengeLoadLine"));
                for (int i = 0; i < 10; ++i)
                {
                    CreateMemPool(source, type);
                }
            }

            go = m_mempool_road[0];
            m_mempool_road.RemoveAt(0);
        }
        else if (type == 1)
        {
            if (m_mempool_challenge.Count == 0)
            {
                GameObject source = (GameObject)Resources.Load(MakeResourcesPath("ItemChallengeStage"));
                for (int i = 0; i < 10; ++i)
                {
                    CreateMemPool(source, type);
                }
            }
            go = m_mempool_challenge[0];
            m_mempool_challenge.RemoveAt(0);
        }
                
        go.transform.parent = parent;
        go.SetActive(true);

        return go;
    }

    /// <summary>
    /// Returns 250 for stage names "31", "41", "51", "78" and "89" and 100 otherwise;
    /// ComputeAreaMemoryPool uses it as the attach margin for isVisibleArea.
    /// </summary>
    float GetMagin(string n)
    {
        if(n == "31"
            || n == "41"
            || n == "51"
            || n == "78"
            || n == "89")
        {
            return 250.0f;
        }
      return 100.0f;

    }



    // 왼쪽 끝과 오른쪽 끝에 좌표가 안나오서 clip 되가는 것 들중 실제 필요한 물품만 살려놓는다. 
    void ComputeAreaMemoryPool()
    {

        // idx counts every anchor, skipped ones too, so it stays aligned with m_list_roadinfo and
        // stage number idx + 1.
        int idx = 0;
        foreach (Transform sp in m_list_stage)
        {
            GameObject go = sp.gameObject;
            UIPanel p = scrollViewMap.GetComponent<UIPanel>();
            // Clip edges come from the panel's clip offset and final clip width, the same local
            // space as the anchors' x.
            float clipLeft = p.clipOffset.x - p.finalClipRegion.z * 0.5f;
            float clipRight = clipLeft + p.finalClipRegion.z;
            // Anchors outside the wide 340 band are left as they are; only anchors inside it get
            // objects attached or released.
            if (isVisibleArea(go, 340f, clipLeft, clipRight) == false)
            {
                idx++;
                continue;
            }
            
            Transform roadLine = go.transform.FindChild("RoadLine");
            Transform challenge = go.transform.FindChild("ItemChallengeStage");

            // Inside the 340 band but outside this margin band, the anchor's objects go back to
            // the pools; an anchor 150 left of clipLeft with margin 100 is released.
            bool bVisible = isVisibleArea(go, GetMagin(go.name), clipLeft, clipRight);
            
            if (bVisible)
            {                
                if (roadLine == null)
                {
                    
                    iRoad p_node = m_list_roadinfo[idx];
                    GameObject load_line = GetMemPool(0, go.transform);
                    // GetMemPool activated the road, but the JSON enable flag decides whether it
                    // stays shown.
                    load_line.SetActive(p_node.enable);

                    UISprite subject = load_line.GetComponent<UISprite>();
                    subject.pivot = (UIWidget.Pivot)p_node.pivot;
                    subject.spriteName = p_node.spritename;
                    subject.type = UIBasicSprite.Type.Sliced;
                    subject.SetDimensions(p_node.dw, p_node.dh);
                    load_line.transform.localPosition = new Vector3(p_node.x, p_node.y, 0);
                    load_line.transform.localScale = new Vector3(p_node.sx, p_node.sy, 1.0f);
                    load_line.transform.localEulerAngles = new Vector3( 0.0f, 0.0f , p_node.z );
                                        
                    // A road counts as reached when its stage number is at most the current stage,
                    // so with stage 5 current roads 1 to 5 get the bright color.
                    if( (idx + 1) <= GetCurStage() )
                    {
                        subject.color = new Color(0.258f, 0.870f, 0.925f);
                    }
                    else
                    {
                        subject.color = new Color(0.117f, 0.117f, 0.121f);
                    }
                }

                UIObjectChallenge challenge_icon;
                if (challenge == null)
                {
                    GameObject icon = GetMemPool(1, go.transform);
                    icon.SetActive(true);

                    challenge_icon = icon.GetComponentInChildren<UIObjectChallenge>();
                }
                else
                {
                    challenge_icon = challenge.GetComponentInChildren<UIObjectChallenge>();
                }
                
                challenge_icon.transform.localScale = Vector3.one;
                challenge_icon.transform.localPosition = Vector3.zero;
                // Refreshed on every pass, new or reused, so the icon always reflects current
                // progress.
                challenge_icon.SetDate(idx + 1,  list_saga);
                challenge_icon.SetStartAction(m_actionStart);                
            }
            else
            {
                if (roadLine != null)
                {
                    // Released objects are reparented, deactivated and appended to their pool for
                    // reuse.
                    roadLine.transform.parent = EffectManager.Instance_noneCreate.transform;
                    roadLine.gameObject.SetActive(false);
                    m_mempool_road.Add(roadLine.gameObject);
                }

                if (challenge != null)
                {
                    challenge.transform.parent = EffectManager.Instance_noneCreate.transform;
                    challenge.gameObject.SetActive(false);
                    m_mempool_challenge.Add(challenge.gameObject);
                }
            }



            idx++;
        }
    }
    
    /// <summary>
    /// Raises the pending count only from zero to one, so repeated momentum callbacks do not queue
    /// extra passes.
    /// </summary>
    void onScrollViewMovement()
    {
        if (m_scrollmoveCount <= 0)
        {
            ++m_scrollmoveCount;
        }
    }
    
    #region network
    /// <summary>
    /// A successful purchase refreshes the top bar with the local user's data.
    /// </summary>
    [ProtocolMethod(GS2CProtocol.PurchaseItemResult, eMethodSequence.Fourth)]
    void OnPurchaseItemResult(Pack_PurchaseItems packet)
    {
	    if( packet.errCode == ErrCode.None )
        {
            GetAttachedScript<UIObjectProfile>("ItemBarMain").SetData( UserManager.Instance.LocalUser );
        }
    }

    /// <summary>
    /// New gift info refreshes the gift box badge on the bottom menu.
    /// </summary>
    [ProtocolMethod(GS2CProtocol.GiftInfos, eMethodSequence.Second)]
    void OnRewardGiftInfos(Pack_Gift packet)
    {
        GetAttachedScript<UIObjectMenu>("ItemBarBottom").SetGiftboxBadge();
    }
    #endregion
}
