using UnityEngine;

public class UIEffectManager : MonoBehaviour
{
    public enum WindIndicatorPos
    {
        left = 0,
        right,
        center
    }

    [SerializeField]
    private Transform transParent;

	[SerializeField]
    private UIObjectScopeIndicator scriptScope;
    
	[SerializeField]
	private UIObjectWindIndicator[] scriptWind;

    [SerializeField]
    private Animation aniEffTimeOutWarning;

    [SerializeField]
    private GameObject objEffRivalTouch;

    [SerializeField]
    private GameObject objEffReadyToShot;

    [SerializeField]
    private UIObjectPullCancel scriptCancel;
    
    [SerializeField]
    private GameObject objWindEffect;

    private bool m_isMyTurn;
    private Camera m_UICamera;

    private CommonDefines.TimeoutWarningLevel m_warningLevel;

    private static UIEffectManager _instance = null;
    public UIObjectPullCancel BtnPullCancel { get { return scriptCancel; } }
    public static UIEffectManager Instance { get { return _instance; } }

    public static void ClearInstance()
    {
        if (_instance == null) { return; }
        _instance.Clear();
        _instance = null;
    }

    public static void LoadInstance(GameObject obj)
    {
        obj.SetActive(true);
        _instance = obj.GetComponent<UIEffectManager>();
        _instance.Clear();
    }

	private void Awake()
    {
		m_isMyTurn = true;
		m_warningLevel = CommonDefines.TimeoutWarningLevel.None;
	}
    public void Clear()
    {
        if (MonoSingleton<SoundManager>.Instance_noneCreate != null)
        {
            MonoSingleton<SoundManager>.Instance.StopLoopClip(AttachedSoundData.SE_HEART_01);
            MonoSingleton<SoundManager>.Instance.StopLoopClip(AttachedSoundData.SE_HEART_02);
        }

        for (int i = 0, max = scriptWind.Length; i < max; i++)
        {
            scriptWind[i].UpdateWindData(Vector3.zero, 0);
        }

        m_isMyTurn = false;
        m_UICamera = null;

        objEffRivalTouch.SetActive(false);
        scriptScope.Clear();
        ShowTimeoutWarning(CommonDefines.TimeoutWarningLevel.None, true);
        ShowScope(null);
    }

    public void SetPressUI(bool pressed)
    {
        if (m_isMyTurn) { return; }

        if (m_UICamera == null) { return; }

#if !UNITY_EDITOR
        if (Singleton<GlobalData>.Instance.game_mode == CommonDefines.GameMode.Saga
        || Singleton<GlobalData>.Instance.game_mode == CommonDefines.GameMode.Stage)
        { return; }
#endif

        Vector3 mouse_pos = InputHelper.TouchPos;
        if (pressed == true)
        {
            Vector3 position = m_UICamera.ScreenToWorldPoint(mouse_pos);
            objEffRivalTouch.transform.position = position;
            PlaySound(AudioClipList.audioRivalTurn);
			objEffRivalTouch.SetActive(false);
            objEffRivalTouch.SetActive(true);
        }
    }

    public void SetMyTurn(bool enable)
    {
        m_isMyTurn = enable;

        for (int i = 0, max = scriptWind.Length; i < max; i++)
        {
            scriptWind[i].UpdateWindData(Vector3.zero, 0);
        }
    }

    public void SetUICamera(Camera ui_camera)
    {
        m_UICamera = ui_camera;
    }

    public void ShowScope(Transform trans)
    {
        scriptScope.Activate(m_isMyTurn ? trans : null);
        if (trans == null)
        {
            objEffReadyToShot.SetActive(false);
        }
        scriptCancel.Clear();
    }

    public void ReadyToShot()
    {
        objEffRivalTouch.SetActive(false);
    }

    public void UpdateWind(Vector3 wind)
    {
        if (m_isMyTurn)
        {
            scriptWind[(int)WindIndicatorPos.right].UpdateWindData(wind, 0);
			scriptWind[(int)WindIndicatorPos.center].UpdateWindData(wind, 1);
        }
        else
        {
            scriptWind[(int)WindIndicatorPos.right].UpdateWindData(wind, 0);
        }
    }

    public void SetWindEffects(bool enable)
    {
        if (null == objWindEffect) { return; }

        if (enable == false)
        {
            objWindEffect.SetActive(false);
        }
        else
        {
            objWindEffect.SetActive(false);
            objWindEffect.SetActive(true);
        }
    }

    public void UpdateTime(float time, float rate, bool is_turn)
    {
        if (is_turn == true)
        {
            scriptScope.UpdateTurnTime(rate);
        }
    }

    public void ClearTimer()
    {
        if (scriptScope != null)
        {
            scriptScope.ClearTimer();
        }
    }

    public enum AudioClipList
    {
        audioWinEff,
        audioLoseEff,
        audioRoundEnd,
        audioRivalTurn,
        audioGaugeComplete,
        audioTimeOutWarning
    }

    public void ShowTimeoutWarning(CommonDefines.TimeoutWarningLevel level, bool set_force = false)
    {
        if (set_force == false && m_warningLevel == level) { return; }
        m_warningLevel = level;

        switch(level)
        {
            case CommonDefines.TimeoutWarningLevel.None:
                AniUtility.Reset(aniEffTimeOutWarning);
				MonoSingleton<SoundManager>.Instance.StopLoopClip(AttachedSoundData.SE_HEART_01);
				MonoSingleton<SoundManager>.Instance.StopLoopClip(AttachedSoundData.SE_HEART_02);
				break;

            case CommonDefines.TimeoutWarningLevel.Level1:
                AniUtility.ResetPlay(aniEffTimeOutWarning, "TImeWarning10sec");
				if(m_isMyTurn == true) Singleton<HapticManager>.Instance.Play(HapticManager.Type.Notification_warning);
                if (false == MonoSingleton<SoundManager>.Instance.IsPlayingLoopClip(AttachedSoundData.SE_HEART_01))
                {
                    MonoSingleton<SoundManager>.Instance.PlayLoopClip(AttachedSoundData.SE_HEART_01);
                }
                break;

			case CommonDefines.TimeoutWarningLevel.Level2:
				AniUtility.ResetPlay(aniEffTimeOutWarning, "TImeWarning5sec");
				MonoSingleton<SoundManager>.Instance.StopLoopClip(AttachedSoundData.SE_HEART_01);
                if (false == MonoSingleton<SoundManager>.Instance.IsPlayingLoopClip(AttachedSoundData.SE_HEART_02))
                {
                    MonoSingleton<SoundManager>.Instance.PlayLoopClip(AttachedSoundData.SE_HEART_02);
                }
                break;

			case CommonDefines.TimeoutWarningLevel.Level3:
				AniUtility.ResetPlay(aniEffTimeOutWarning, "TImeWarning10sec");
                if (m_isMyTurn == true) Singleton<HapticManager>.Instance.Play(HapticManager.Type.Notification_warning);
				MonoSingleton<SoundManager>.Instance.StopLoopClip(AttachedSoundData.SE_HEART_01);
                MonoSingleton<SoundManager>.Instance.PlayClip(AttachedSoundData.VO_COUNT0);
				break;

			case CommonDefines.TimeoutWarningLevel.Level4:
				AniUtility.ResetPlay(aniEffTimeOutWarning, "TImeWarning5sec");
				MonoSingleton<SoundManager>.Instance.StopLoopClip(AttachedSoundData.SE_HEART_01);
				MonoSingleton<SoundManager>.Instance.StopLoopClip(AttachedSoundData.SE_HEART_02);
                MonoSingleton<SoundManager>.Instance.PlayClip(AttachedSoundData.VO_COUNT0);

				break;
        }
    }

    public void ReadyToShoot(Vector3 aim_pos)
    {
        PlaySound(AudioClipList.audioGaugeComplete);
		Vector3 position = m_UICamera.ScreenToWorldPoint(aim_pos);
        objEffReadyToShot.transform.position = position;
        objEffReadyToShot.SetActive(false);
        objEffReadyToShot.SetActive(true);
    }

    public void PlaySound(AudioClipList clip)
    {
        AttachedSoundData sound = AttachedSoundData.None;
        switch (clip)
        {
            case AudioClipList.audioWinEff:
                sound = AttachedSoundData.SE_ClapBig;
                break;

            case AudioClipList.audioLoseEff:
                sound = AttachedSoundData.SE_ClapSmall;
				break;

            case AudioClipList.audioRoundEnd:
                sound = AttachedSoundData.UI_SETEND;
				break;
			
            case AudioClipList.audioRivalTurn:
                sound = AttachedSoundData.UI_RIVALTURN;
				break;

            case AudioClipList.audioGaugeComplete:
                sound = AttachedSoundData.SE_GAUGE;
				break;

            case AudioClipList.audioTimeOutWarning:
                sound = AttachedSoundData.SE_HEART_01;
                break;
        }

        MonoSingleton<SoundManager>.Instance.PlaySE(sound);
    }
}
