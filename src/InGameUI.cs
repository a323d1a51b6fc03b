/*
 * Drives the in-game HUD as a per-scene singleton. Load picks the game panel from the tutorial
 * type or, failing that, the play rule; it also hooks the press handler onto the common panel and
 * subscribes to wind changes. Play shows both panels, the per-turn methods forward to the chosen
 * panel and UIEffectManager, and Clear unsubscribes, hides and drops both panels. Load must come
 * before Play and the forwarding methods, which use the panel it sets without checking for null.
 * ScoreUpdateData is a plain record built by GetData.
 */
using UnityEngine;

public class ScoreUpdateData
{
    public long shoot_id;
    public int score;
    public CommonDefines.ScoreUpdateArgument arg;
    public bool is_gained;
    public bool is_extratime;
    public Vector3 hit_pos;
    public TargetObject target_obj;

    /// <summary>
    /// Copies each argument into its field; is_extra comes last in the parameter list but fills
    /// is_extratime.
    /// </summary>
    public static ScoreUpdateData GetData(long shooter, int gained_score, CommonDefines.ScoreUpdateArgument argument, bool gained, Vector3 hit_position, TargetObject target, bool is_extra)
    {
        return new ScoreUpdateData()
        {
            shoot_id = shooter,
            score = gained_score,
            arg = argument,
            is_gained = gained,
            hit_pos = hit_position,
            target_obj = target,
            is_extratime = is_extra
        };
    }
}

public class InGameUI : VolatileMonoSingleton<InGameUI>
{
    private UIPopupPanel scriptGameUICommon = null;
    private PanelInGameCommon scriptGameUI = null;
    /// <summary>
    /// Static, so it is shared by every instance; it is reset here on awakening.
    /// </summary>
    public static int PopupState = 0;
	/// <summary>
	/// True only between ReadyToShot and ShotInputEnd or Clear; it gates wind updates in
	/// OnWindChange.
	/// </summary>
	private bool m_bShowWindData = false;
	/// <summary>
	/// The last wind vector shown, used to skip repeated identical updates.
	/// </summary>
	private Vector3 m_currWindPower = Vector3.zero;

    /// <summary>
    /// True while the common panel's input area is pressed; OnInputAreaPress sets it, and Load and
    /// Clear reset it.
    /// </summary>
    public bool IsValidDragging { get; private set; }

    protected override void OnAwaken()
    {
        base.OnAwaken();
        PopupState = 0;
    }

    public void Load(IngameData data, float check_round_time, bool apply_extra_score_voice)
    {
        UIPopupPanel inCommonUI = Singleton<PopupUI>.Instance.GetPanel<UIPopupPanel> ("IngameCommon");
		GameObject gObj = inCommonUI.gameObject;
        scriptGameUICommon = inCommonUI;
        // UIEffectManager is bound to the common panel's object; Clear releases it with
        // ClearInstance.
        UIEffectManager.LoadInstance(gObj);

        IsValidDragging = false;
        // Plain assignment replaces any earlier onPress handler rather than adding one.
        UIEventListener.Get(gObj).onPress = OnInputAreaPress;

        // Tutorials take priority: rule_type is read only when the tutorial type is None, and
        // tutorial panels skip SetNotiReset.
        if (data.tuto_type != CommonDefines.TutorialType.None)
        {
            PanelInGameTutorialNew scrnTuto = Singleton<PopupUI>.Instance.GetPanel<PanelInGameTutorialNew>("IngameTutorialNew");
            if (data.tuto_type == CommonDefines.TutorialType.MultiTouch) scrnTuto.TutoMultiTouch();
            else scrnTuto.TutoControl();
            scriptGameUI = scrnTuto;
        }
        else
        {
            switch (data.rule_type)
            {
                // Stage and Saga share one panel, and SetRule tells it which rule applies.
                case CommonDefines.PlayRules.Stage:
                case CommonDefines.PlayRules.Saga:
                    {
                        PanelInGameStage scrnIGS = Singleton<PopupUI>.Instance.GetPanel<PanelInGameStage>("InGameStage");
                        scriptGameUI = scrnIGS;
                        scriptGameUI.SetRule(data.rule_type);
                    }
                    break;
                case CommonDefines.PlayRules.Bingo:
                    {
                        PanelInGamePvPBingo scrnPVPBingo = Singleton<PopupUI>.Instance.GetPanel<PanelInGamePvPBingo>("InGamePvPBingo");
                        scriptGameUI = scrnPVPBingo;
                    }
                    break;
                case CommonDefines.PlayRules.MatchPoints:
                    {
                        PanelInGamePvPSet scrnPVPSet = Singleton<PopupUI>.Instance.GetPanel<PanelInGamePvPSet>("InGamePvPSet");
                        scriptGameUI = scrnPVPSet;
                    }
                    break;
                case CommonDefines.PlayRules.ShootingRace:
                    {
                        PanelInGamePvPRush scrnPVPRush = Singleton<PopupUI>.Instance.GetPanel<PanelInGamePvPRush>("IngamePvpRush");
                        scriptGameUI = scrnPVPRush;
                    }
                    break;
            }
            scriptGameUI.SetNotiReset();
        }
        // Whichever panel was chosen receives the round count, arrows per turn, round time and the
        // extra-score voice flag.
        scriptGameUI.SetData(data.max_round, data.fire_per_turn, check_round_time, apply_extra_score_voice);

        // Clear passes false to remove this same subscription.
        EventManager.SetChangeWind(OnWindChange, true);
    }

    public void Play()
    {
        // The IsIn checks keep an already shown panel from being played again.
        if (scriptGameUICommon != null && scriptGameUICommon.IsIn == false)
        {
            UIPopupPanelManager.PlayPopup(scriptGameUICommon);
        }
        if (scriptGameUI != null && scriptGameUI.IsIn == false)
        {
            UIPopupPanelManager.PlayPopup(scriptGameUI);
        }

        scriptGameUI.SetProfileData();

        // Any timeout warning is reset to None when play starts.
        EventManager.ExecuteEvent_TimeoutWarning(CommonDefines.TimeoutWarningLevel.None);
    }

    public void UpdateEnvs(int max_fire_count)
    {
        scriptGameUI.UpdateEnv(max_fire_count);
    }

    public void Clear()
    {
        EventManager.SetChangeWind(OnWindChange, false);
        // Instance_noneCreate is checked first, so Instance is only touched when a SoundManager
        // already exists.
        if ((MonoSingleton<SoundManager>.Instance_noneCreate != null) && MonoSingleton<SoundManager>.Instance.IsPlayBGM())
        {
            MonoSingleton<SoundManager>.Instance.StopBGM();
        }

        IsValidDragging = false;

		m_bShowWindData = false;
		// Resetting to zero means any non-zero wind arriving after the next ReadyToShot is
		// forwarded.
		m_currWindPower = Vector3.zero;

        if (scriptGameUICommon != null)
        {
            // The press handler is detached before the panel goes out.
            UIEventListener.Get(scriptGameUICommon.gameObject).onPress = null;
            scriptGameUICommon.Out();
            scriptGameUICommon = null;
        }

        if (scriptGameUI != null)
        {
            scriptGameUI.Out();
            scriptGameUI = null;
        }
        UIEffectManager.ClearInstance();
    }

    public void PlayModeBGM(int type)
    {
        if (null == MonoSingleton<SoundManager>.Instance_noneCreate)
        {
            return;
        }

        // Type 1 plays BGM_LASTSET with 1f; every other value only stops music that is playing.
        switch (type)
        {
            case 1:
                MonoSingleton<SoundManager>.Instance.PlayBGM(AttachedSoundData.BGM_LASTSET, 1f);
                break;
            default:
                if (MonoSingleton<SoundManager>.Instance.IsPlayBGM())
                {
                    MonoSingleton<SoundManager>.Instance.StopBGM();
                }
                break;
        }
    }

    public void Activate(PlayRule.RoundInfo roundInfo, Player next_player)
    {
        scriptGameUI.ActivateData(roundInfo, next_player);
    }

    public void ShowScope(Transform trans)
    {
        // A null transform skips the panel reset but is still passed on to
        // UIEffectManager.ShowScope.
        if (trans != null)
        {
            scriptGameUI.ResetPlayData();
        }

        if (UIEffectManager.Instance != null)
        {
            UIEffectManager.Instance.ShowScope(trans);
        }
    }

    public bool CheckShootCancel()
    {
        // Returns false when no UIEffectManager exists; otherwise it reports whether the
        // pull-cancel button is activated.
        if (UIEffectManager.Instance == null) return false;
        return UIEffectManager.Instance.BtnPullCancel.IsCancelActivated;
    }

    public void ResetAiming()
    {
        if (UIEffectManager.Instance == null) return;
        UIEffectManager.Instance.BtnPullCancel.Clear();
    }

    public void ReadyToShot()
    {
        UIEffectManager.Instance.ReadyToShot();
        scriptGameUI.ReadyToShot();

		// Wind display starts with the shot and stops in ShotInputEnd.
		m_bShowWindData = true;
    }

	public void ShotInputEnd()
	{
		m_bShowWindData = false;
	}

    public void UpdateTimer(float time, float rate, bool is_turn = false)
    {
        scriptGameUI.UpdateTime(time, rate, is_turn);
        // The panel and the effect layer receive the same time, rate and turn flag.
        UIEffectManager.Instance.UpdateTime(time, rate, is_turn);
    }

    public void SetItemButtonClear()
    {
        scriptGameUI.SetItemButtonClear();
    }

    public void SetArrowCount()
    {
        scriptGameUI.SetArrowCount();
    }

    public void ReadyToShootGauge(Vector3 aim_pos)
    {
        UIEffectManager.Instance.ReadyToShoot(aim_pos);
    }

    public void PlayEmoticon(long id, int emoticon_value)
    {
        // Nothing happens when the current panel is not a PanelInGamePvP or is not shown; the int
        // is cast straight to Enum_Emoticon.
        PanelInGamePvP scrn = scriptGameUI as PanelInGamePvP;
        if (scrn == null || scrn.IsIn == false) return;

        scrn.PlayEmoticon(id, (TableHeader.Enum_Emoticon)emoticon_value);
    }

    void OnWindChange(Vector3 wind_power)
    {
        // Example: with display on and (1,0,0) already shown, another (1,0,0) is dropped and
        // (2,0,0) updates the effect; while display is off, changes are neither shown nor stored.
        if (m_bShowWindData && m_currWindPower != wind_power)
        {
            m_currWindPower = wind_power;
            UIEffectManager.Instance.UpdateWind(wind_power);
        }
    }

    void OnInputAreaPress(GameObject obj, bool pressed)
    {
        // The press state is mirrored to IsValidDragging, the panel and the effect layer.
        IsValidDragging = pressed;
        scriptGameUI.SetInputed(pressed);
        UIEffectManager.Instance.SetPressUI(pressed);
    }

    public void ChallengeStart()
    {
        scriptGameUI.PlayStageIntro();
    }

    public void ShowLastItem(TableHeader.Enum_ItemType type)
    {
        scriptGameUI.ShowLastItem(type);
    }
}
