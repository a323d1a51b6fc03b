/*
 * Runs a staged in-game archery tutorial as a state machine over StepType, where each step shows
 * the GameObject in objSteps at the step's integer value. Bow-pull events, input release, shots,
 * resolved shot results and timers started with Invoke all feed the current step and may call
 * ChangeStep. ChangeStep is the only place that switches the step, and it also plays sounds and
 * manages the touch-defense bit in InGameUI.PopupState. TutoControl starts the full run at
 * Step1_1, and each stage's Complete button leads to the next stage. TutoMultiTouch runs only the
 * two-finger stage.
 */
using UnityEngine;
using System;
using I2.Loc;
public class PanelInGameTutorialNew : PanelInGameCommon
{
	/// <summary>
	/// Bit set in InGameUI.PopupState while a shot is in flight or a result is showing, and cleared
	/// with &amp;= ~ when a step accepts input again.
	/// </summary>
	private const int TOUCH_DEFENSE_VALUE = 0x10;
	private const int STEP3_SUB_COUNT = 3;
	/// <summary>
	/// MultiTouchTutorialFail pre-increments its counter, so the first and second failures retry
	/// the stage and the third jumps to m_forceCompleteStepType.
	/// </summary>
	private const int IGNORE_MULTI_TOUCH_FAIL_COUNT = 2;
	/// <summary>
	/// Order matters: IsStep1 tests a value range, and ChangeStep and ShowStep index objSteps by
	/// the integer value, so objSteps must hold an entry for every step reached, at least up to
	/// Step4_Complete.
	/// </summary>
	public enum StepType
	{
		Step1_1,
		Step1_2,
		Step1_3,
		Step1_Complete,
		Step2_1,
		Step2_2,
		Step2_3,
		Step2_Complete,
		Step3_1,
		Step3_2,
		Step3_Complete,
		Step4_1,
		Step4_2,
		Step4_3,
		Step4_4,
		Step4_Complete,
		Complete,
		Total,
	}
	[SerializeField] private UIObjectScoreEff scriptEffScore;
	[SerializeField] private UIObjectOnOffEff scriptEffMiss;
	
	[SerializeField] private GameObject[] objSteps;
	[SerializeField] private GameObject[] objComplets;
	[SerializeField] private GameObject objWindTuto;
	/// <summary>
	/// Indexed by m_subStepCount during Step3_2, with one badge shown per successful wind shot.
	/// </summary>
	[SerializeField] private GameObject[] objWindTutoSubSteps;
	
	[SerializeField] private GameObject objHold;
	[SerializeField] private GameObject objRelease;

	private Shooter	m_activatedShooter;
	private StepType m_stepType;
	/// <summary>
	/// Where a failure restarts the stage. It is set by SetType and moved on to the next stage when
	/// a stage's Complete step is entered.
	/// </summary>
	private StepType m_retryStepType;
	/// <summary>
	/// Where the third failure jumps, skipping the rest of the stage.
	/// </summary>
	private StepType m_forceCompleteStepType;
	/// <summary>
	/// Score of the latest resolved shot, read by ReadyToShot.
	/// </summary>
	private int m_score;
	private int m_subStepCount;
	/// <summary>
	/// Shots taken since the last reported stage completion. It is reset after each EventTutorial
	/// call.
	/// </summary>
	private int m_shotCount;
	/// <summary>
	/// fingerId of the finger that was alone on screen in the multi-touch stage, or -1 after Clear.
	/// </summary>
	private int m_multiTouchFirstId;
	private int m_multiTouchFailCount;
	/// <summary>
	/// Zero selects the first tutorial wind power and any later call selects the second. It is
	/// reset when Step2_Complete is entered.
	/// </summary>
	private int m_windTutoCount;
	private bool m_isControlTuto;
	
	public	StepType	tutorialStep			{	get{ return m_stepType;					}	}
	
	public bool IsStep1()
	{
		if (this.m_stepType >= StepType.Step1_1 && this.m_stepType <= StepType.Step1_Complete) {
			return true;
		} else {
			return false;
		}
	}
	
	protected override void OnAwake()
	{
		base.OnAwake();

		m_UICamera = NGUITools.FindCameraForLayer(this.gameObject.layer);

		// All complete buttons share one handler, which picks the next stage from m_stepType and
		// not from the button clicked.
		foreach(GameObject complete in objComplets){
			UIEventListener.Get(complete).onClick += this.OnClickComplete;
		}
		UIEventListener.Get(objWindTuto).onClick += this.OnClickWindTuto;
	}
	
	private void OnEnable()
	{
		// Subscribed here and removed in OnDisable, so a disabled panel gets no pull-complete or
		// pull-cancel callbacks.
		EventManager.SetPullCompleteEvent(this.OnBowPullComplete, true);
		EventManager.SetForceTouch(this.OnPullCancel, true);
	}
	
	private void OnDisable()
	{
		EventManager.SetPullCompleteEvent(this.OnBowPullComplete, false);
		EventManager.SetForceTouch(this.OnPullCancel, false);
	}
	
	private void OnClickComplete(GameObject go)
	{
		switch(m_stepType){
		case StepType.Step1_Complete:
			ChangeStep(StepType.Step2_1);
			break;
		case StepType.Step2_Complete:
			ChangeStep(StepType.Step3_1);
			break;
		case StepType.Step3_Complete:
			ChangeStep(StepType.Step4_1);
			break;
		// The last stage clears the touch bit and marks the tutorial complete. It leaves the game
		// only while the session is connected and otherwise shows a reconnection error.
		case StepType.Step4_Complete:
			InGameUI.PopupState &= ~TOUCH_DEFENSE_VALUE;
			Singleton<TutorialManager>.Instance.CompleteTutorial(TutorialManager.Type.Init);
			if (MonoSingleton<NetworkCommon.SessionManager>.Instance_noneCreate.IsConnected())
			{
				VolatileMonoSingleton<InGameManager>.Instance_noneCreate.ExitInGame(false);
			}
			else
			{
				string title = LocalizationManager.GetTermTranslation("Archeryking");
				string desc = LocalizationManager.GetTermTranslation("MessageBox_TryReconnection");
				BasePhase.ProcessError(title, desc);
			}
			break;
		}
	}
	/// <summary>
	/// Failures retry from Step4_1, and the third failure jumps straight to Step4_Complete.
	/// </summary>
	public void TutoMultiTouch()
	{
		m_isControlTuto = false;
		SetType(StepType.Step4_1, StepType.Step4_1, StepType.Step4_Complete);
	}
	public void TutoControl()
	{
		m_isControlTuto = true;
		SetType(StepType.Step1_1, StepType.Step1_1, StepType.Step1_Complete);
	}
	
	private void SetType(StepType toType, StepType retryType, StepType completeType)
	{
		m_multiTouchFailCount = 0;
		m_retryStepType = retryType;
		m_forceCompleteStepType = completeType;
		ChangeStep(toType);
	}
	
	private void OnClickWindTuto(GameObject go)
	{
		ChangeStep(StepType.Step3_2);
		EventManager.ExecuteEvent_RoundStart(new PlayRule.RoundInfo{count=1});
		CalcWind();
	}
	
	/// <summary>
	/// Wind always blows along Vector3.left. The first call uses GetTutorialWindPower and every
	/// later call uses GetTutorialWindPower2.
	/// </summary>
	private void CalcWind()
	{
		if(m_windTutoCount==0){
			Singleton<WindManager>.Instance.SetWind(Vector3.left * Singleton<TutorialManager>.Instance.GetTutorialWindPower());
		}else{
			Singleton<WindManager>.Instance.SetWind(Vector3.left * Singleton<TutorialManager>.Instance.GetTutorialWindPower2());
		}
		++m_windTutoCount;
		UIEffectManager.Instance.SetWindEffects(true);
	}
	
	protected override void OnIn (bool isFirstCall)
	{
		base.OnIn (isFirstCall);
	}

	protected override void OnOut ()
	{
		base.OnOut();
	}

	protected override void PlayStart ()
	{
		m_activatedShooter = VolatileMonoSingleton<ShooterManager>.Instance_noneCreate.GetShooter(Singleton<UserManager>.Instance.LocalUser.playerData);
	}

	/// <summary>
	/// Resets PopupState to 0 entirely, not just the touch bit, and stops the aim polling that
	/// Step1_1 starts.
	/// </summary>
	protected override void Clear ()
	{
		base.Clear();
		for(int i=0; i<objSteps.Length;++i)
			objSteps[i].SetActive(false);
		for(int i=0; i<objWindTutoSubSteps.Length;++i)
			objWindTutoSubSteps[i].SetActive(false);
		CancelInvoke("IvkCheckAimScore");
		m_activatedShooter = null;
		m_score = 0;
		InGameUI.PopupState = 0;
		m_subStepCount = 0;
		m_multiTouchFirstId = -1;
		objHold.SetActive(false);
		objRelease.SetActive(false);
	}

	public override void SetData (int max_round, int max_fire, float check_round_time, bool apply_extra_score_voice)
	{
		base.SetData (max_round, max_fire, check_round_time, apply_extra_score_voice);
		UIEffectManager.Instance.ShowScope(null);
		UIEffectManager.Instance.SetUICamera(GetUICam());
		SetCheckRoundTime(check_round_time);	//☆타임오버..
	}

	protected override void OnUpdateScore (PlayRule.RoundInfo info, Player player, ScoreUpdateData data)
	{
		base.OnUpdateScore(info, player, data);

		// m_score is stored even when target_obj is null. So a shot with score 5 and no target
		// shows the miss effect, yet ReadyToShot still treats it as a hit.
		if(data==null){
			return;
		}
		if(data.target_obj!=null && IsScoreOk(data.score)) {
			scriptEffScore.Activate(data.score);
		}
		else {
			scriptEffMiss.Activate(0);
		}
		
		m_score = data.score;
		PlayScoreSound(data, UnityEngine.Random.Range(0, 10000));
	}
	/// <summary>
	/// Runs once a shot has resolved. Wind is zeroed first, then the current step decides whether
	/// to advance or count a failure.
	/// </summary>
	public override void ReadyToShot()
	{
		Singleton<WindManager>.Instance.SetWind(UnityEngine.Vector3.zero);
		base.ReadyToShot();
		switch(m_stepType){
		case StepType.Step1_2:
		case StepType.Step1_3:
			if (IsScoreOk(m_score)){
				CancelInvoke("IvkCheckAimScore");
				ChangeStep(StepType.Step1_Complete);
			}else{
				MultiTouchTutorialFail();
			}
			break;
		case StepType.Step2_2:
			MultiTouchTutorialFail();
			break;
		// First hit: badge 0 is shown, the count becomes 1, and the wind is reapplied. Second hit:
		// badge 1 is shown, the count becomes 2, and after 1 second IvkDelayEvent moves to
		// Step4_Complete. A miss clears the touch bit and, while the count is at most 1, re-rolls
		// the wind.
		case StepType.Step3_2:
			if (IsScoreOk(m_score))
			{
				objWindTutoSubSteps[m_subStepCount].SetActive(true);
				switch(m_subStepCount)
				{
				case 0:
					MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.SE_MISSION_SILVER);
					InGameUI.PopupState &= ~TOUCH_DEFENSE_VALUE;
					break;
				case 1:
					MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.SE_MISSION_GOLD);
					Invoke("IvkDelayEvent", 1f);
					break;
				}
				++m_subStepCount;
			} else {
				InGameUI.PopupState &= ~TOUCH_DEFENSE_VALUE;
			}
			if(m_subStepCount <= 1)
			{
				CalcWind();
			}
			break;
		// Firing before the two-finger sequence reaches Step4_4 counts as a failure.
		case StepType.Step4_2:
		case StepType.Step4_3:
			MultiTouchTutorialFail();
			break;
		case StepType.Step4_4:
			if(IsScoreOk(m_score))
			{
				ChangeStep(StepType.Step4_Complete);
			}
			else
			{
				MultiTouchTutorialFail();
			}
			break;
		}
	}
	/// <summary>
	/// Only the release edge matters. In Steps 1 and 4, a release that InGameUI reports as a shoot
	/// cancel counts as a failure.
	/// </summary>
	public override void SetInputed(bool pressed)
	{
		base.SetInputed(pressed);
		if(!pressed){
			switch(m_stepType){
			case StepType.Step1_1:
				break;
			case StepType.Step1_2:
			case StepType.Step1_3:
				bool isCancel1 = VolatileMonoSingleton<InGameUI>.Instance_noneCreate.CheckShootCancel();
				if (isCancel1)
				{
					MultiTouchTutorialFail();
				}
				break;
			case StepType.Step2_2:
				CancelTutorialCheck();
				break;
			case StepType.Step4_2:
			case StepType.Step4_3:
			case StepType.Step4_4:
				bool isCancel2 = VolatileMonoSingleton<InGameUI>.Instance_noneCreate.CheckShootCancel();
				if (isCancel2)
				{
					MultiTouchTutorialFail();
				}
				objHold.SetActive(false);
				objRelease.SetActive(false);
				break;
			}
		}
	}
	
	/// <summary>
	/// Step2_2 is passed by cancelling the pull. Step2_3 then plays its animation with the touch
	/// bit set, and IvkDelayEvent moves on to Step2_Complete.
	/// </summary>
	private void CancelTutorialCheck()
	{
		bool isCancel = VolatileMonoSingleton<InGameUI>.Instance_noneCreate.CheckShootCancel();
		if (isCancel)
		{
			ChangeStep(StepType.Step2_3, true);
			InGameUI.PopupState |= TOUCH_DEFENSE_VALUE;
		}
	}
	
	/// <summary>
	/// Hides the current step's object for shooting steps. It stays hidden until ChangeStep shows a
	/// step again.
	/// </summary>
	protected override void Shoot(bool is_mine)
	{
		base.Shoot (is_mine);
		CancelInvoke("IvkCheckAimScore");
		InGameUI.PopupState |= TOUCH_DEFENSE_VALUE;
		++m_shotCount;
		switch(m_stepType){
		case StepType.Step1_1:
		case StepType.Step1_2:
		case StepType.Step1_3:
		case StepType.Step2_2:
		case StepType.Step4_2:
		case StepType.Step4_3:
		case StepType.Step4_4:
			ShowStep(false);
			break;
		}
	}

	/// <summary>
	/// The old step's object must be hidden before m_stepType changes, or it would stay visible.
	/// With apply_callback_delay, IvkDelayEvent runs after the new step's animation clip ends, or
	/// at once if there is no Animation.
	/// </summary>
	private void ChangeStep(StepType _type, bool apply_callback_delay = false)
	{
		objSteps[(int)m_stepType].SetActive(false);
		m_stepType = _type;
		objSteps[(int)m_stepType].SetActive(true);
		if(apply_callback_delay)
		{
			Animation ani = objSteps[(int)m_stepType].GetComponent<Animation>();
			if(ani != null)
				Invoke("IvkDelayEvent", ani.clip.length);
			else
				IvkDelayEvent();
		}
		switch(m_stepType){
		case StepType.Step1_1:
		case StepType.Step2_1:
			InGameUI.PopupState &= ~TOUCH_DEFENSE_VALUE;
			MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.SE_BINGOBOARD);
			break;
		case StepType.Step3_1:
			MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.SE_BINGOBOARD);
			break;
		case StepType.Step3_2:
			InGameUI.PopupState &= ~TOUCH_DEFENSE_VALUE;
			break;
		case StepType.Step4_1:
			InGameUI.PopupState &= ~TOUCH_DEFENSE_VALUE;
			MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.SE_BINGOBOARD);
			objHold.SetActive(false);
			objRelease.SetActive(false);
			break;
		case StepType.Step4_4:
			objHold.SetActive(false);
			objRelease.SetActive(false);
			break;
		case StepType.Step1_Complete:
			break;
		case StepType.Step2_Complete:
			break;
		case StepType.Step3_Complete:
			break;
		case StepType.Step4_Complete:
			MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.SE_FINISH);
			MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.SE_ClapBig);
			break;
		}
		// Entering a stage's Complete step resets the failure count, moves retry and
		// force-complete to the next stage, and reports the stage with its shot count. The control
		// run reaches Step4_Complete straight from Step3_2, so it reports stage 3 there.
		int stepNumber = 0;
		switch(m_stepType)
		{
		case StepType.Step1_Complete: stepNumber = 1;m_multiTouchFailCount = 0;m_retryStepType = StepType.Step2_1;m_forceCompleteStepType = StepType.Step2_Complete;	break;
		case StepType.Step2_Complete: stepNumber = 2;m_multiTouchFailCount = 0;m_retryStepType = StepType.Step3_1;m_forceCompleteStepType = StepType.Step3_Complete;m_windTutoCount = 0;	break;
		case StepType.Step3_Complete: stepNumber = 3;m_multiTouchFailCount = 0;m_retryStepType = StepType.Step4_1;m_forceCompleteStepType = StepType.Step4_Complete;	break;
		case StepType.Step4_Complete: stepNumber = 4;	break;
		}
		if(stepNumber > 0)
		{
			if(m_stepType == StepType.Step4_Complete && m_isControlTuto)
				stepNumber = 3;
			MonoSingleton<MCGoliathManager>.Instance.EventTutorial("gameplay", stepNumber, m_shotCount);
			m_shotCount = 0;
		}
	}
	
	/// <summary>
	/// Timer target. It only advances if the step is still the one that scheduled it.
	/// </summary>
	private void IvkDelayEvent()
	{
		switch(m_stepType)
		{
		case StepType.Step2_3:	ChangeStep(StepType.Step2_Complete, false);	break;
		case StepType.Step3_2:	ChangeStep(StepType.Step4_Complete, false);	break;
		}
	}
	
	private void ShowStep(bool isShow)
	{
		objSteps[(int)m_stepType].SetActive(isShow);
	}
	
	/// <summary>
	/// Polled every 0.1 s after the Step1_1 pull. It simulates the score of the current aim and
	/// switches between Step1_2 (would miss) and Step1_3 (would hit).
	/// </summary>
	private void IvkCheckAimScore()
	{
		switch(m_stepType){
		case StepType.Step1_2:
			int score1 = m_activatedShooter.GetShootScoreSimulation();
			bool isOk1 = IsScoreOk(score1);
			if (isOk1){
				ChangeStep(StepType.Step1_3);
			}
			break;
		case StepType.Step1_3:
			int score2 = m_activatedShooter.GetShootScoreSimulation();
			bool isOk2 = IsScoreOk(score2);
			if (!isOk2){
				ChangeStep(StepType.Step1_2);
			}
			break;
		}
	}
	
	/// <summary>
	/// Any score of 1 or more is a hit, and 0 is a miss.
	/// </summary>
	private bool IsScoreOk(int score)
	{
		return score >= 1;
	}

	private void SetTutoEnd()
	{
		// A zero delay still defers the exit to a later Update instead of running it inside the
		// current call.
		Invoke("IvkTutoEnd", 0);
	}

	private void IvkTutoEnd()
	{
		Singleton<TutorialManager>.Instance.CompleteTutorial(TutorialManager.Type.Init);
		VolatileMonoSingleton<InGameManager>.Instance_noneCreate.ExitInGame(false);
	}

	/// <summary>
	/// Each stage starts when the bow pull completes. Step1_1 starts aim polling, and Step4_1
	/// starts touch polling every 0.01 s.
	/// </summary>
	private void OnBowPullComplete()
	{
		switch(m_stepType){
		case StepType.Step1_1:
			ChangeStep(StepType.Step1_2);
			CancelInvoke("IvkCheckAimScore");
			InvokeRepeating("IvkCheckAimScore",0,0.1f);
			UIEffectManager.Instance.BtnPullCancel.Clear();
			break;
		case StepType.Step2_1:
			ChangeStep(StepType.Step2_2, false);
			break;
		case StepType.Step4_1:
			ChangeStep(StepType.Step4_2);
			CancelInvoke("IvkTouchCheck");
			InvokeRepeating("IvkTouchCheck", 0, 0.01f);
			break;
		}
	}

	/// <summary>
	/// With two or more touches in Step4_2, LIMIT starts at 2 and drops once for each released
	/// touch among the first two. Only if both are still down does the step advance to Step4_3.
	/// With one touch, that finger becomes the first finger and the hold guide follows it.
	/// </summary>
	private void IvkTouchCheck()
	{
		int touchCount = Input.touchCount;
		if(1 < touchCount)
		{
			switch(m_stepType)
			{
			case StepType.Step4_2:
				int LIMIT = 2;
				for (int i = 0, imax = Mathf.Min(LIMIT, Input.touchCount); i < imax; ++i)
				{
					UnityEngine.Touch touch = UnityEngine.Input.GetTouch(i);
					if (IsTouchRelease(touch))
						--LIMIT;
				}
				if (LIMIT == 2)
				{
					ChangeStep(StepType.Step4_3);
				}
				break;
			case StepType.Step4_3:
				MultiTouchUI();
				break;
			}
		}
		else if(0 < touchCount)
		{
			m_multiTouchFirstId = Input.GetTouch(0).fingerId;
			switch(m_stepType)
			{
			case StepType.Step4_2:
				UiToTouchPos(objHold, InputHelper.TouchPos);
				break;
			}
		}
	}

	/// <summary>
	/// Only the first two touches are examined. The release guide follows the first finger and the
	/// hold guide follows the other. Lifting the first finger finishes the sequence at Step4_4 and
	/// stops polling, while lifting the other finger drops back to Step4_2.
	/// </summary>
	private void MultiTouchUI()
	{
		int LIMIT = 2;
		for(int i = 0, imax = Mathf.Min(LIMIT, Input.touchCount); i < imax; ++i)
		{
			UnityEngine.Touch touch = UnityEngine.Input.GetTouch(i);
			if(IsTouchPress(touch))
			{
				if(m_multiTouchFirstId == touch.fingerId)
				{
					UiToTouchPos(objRelease, touch.position);
				}
				else
				{
					UiToTouchPos(objHold, touch.position);
				}
			}
			else if(IsTouchRelease(touch))
			{
				if(m_multiTouchFirstId == touch.fingerId)
				{
					CancelInvoke("IvkTouchCheck");
					ChangeStep(StepType.Step4_4);
				}
				else
				{
					ChangeStep(StepType.Step4_2);
				}
			}
		}
	}

	/// <summary>
	/// Converts the screen point through the UI camera, then shifts the guide 100 local units up so
	/// it sits above the finger.
	/// </summary>
	private void UiToTouchPos(GameObject goUI, Vector3 touchPos)
	{
		Vector3 uiPos = m_UICamera.ScreenToWorldPoint(touchPos);
		if(!goUI.activeInHierarchy)
			goUI.SetActive(true);
		goUI.transform.position = uiPos;
		uiPos = goUI.transform.localPosition;
		uiPos.y += 100f;
		goUI.transform.localPosition = uiPos;
	}

	private bool IsTouchRelease(UnityEngine.Touch touch)
	{
		return touch.phase == UnityEngine.TouchPhase.Ended || touch.phase == UnityEngine.TouchPhase.Canceled;
	}

	private bool IsTouchPress(UnityEngine.Touch touch)
	{
		return touch.phase == UnityEngine.TouchPhase.Moved || touch.phase == UnityEngine.TouchPhase.Stationary;
	}

	/// <summary>
	/// Used by every stage, not only the multi-touch one. With retry Step2_1, failures 1 and 2
	/// return to Step2_1 and failure 3 goes to Step2_Complete.
	/// </summary>
	private void MultiTouchTutorialFail()
	{
		if(++m_multiTouchFailCount > IGNORE_MULTI_TOUCH_FAIL_COUNT)
		{
			ChangeStep(m_forceCompleteStepType, false);
		}
		else
		{
			ChangeStep(m_retryStepType);
		}
	}

	/// <summary>
	/// Only Step2_2 reacts to a pull cancel, and the rate is not used.
	/// </summary>
	private void OnPullCancel(float rate)
	{
		switch(m_stepType){
		case StepType.Step2_2:
			CancelTutorialCheck();
			break;
			
		}
	}
}
