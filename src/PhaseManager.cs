/*
 * Manages the game's screen phases, which are configured in the inspector as PhaseInfo entries.
 * Start initializes each phase, indexes it by type, and then enters either the tutorial or the
 * main menu. Moving between phases always follows the same order: the old phase leaves, popups
 * close, the new phase enters, and then its background music, back panel and optional Play Games
 * login start. Only one previous phase is remembered, so RestorePhase steps back a single level.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Phase를 관리하는 매니져.
/// </summary>
public class PhaseManager : VolatileMonoSingleton<PhaseManager>
{ 
	/// <summary>
	/// One inspector entry: which phase value it answers to, the component that runs it, and an
	/// optional popup panel to show behind it.
	/// </summary>
	[System.Serializable]
	public class PhaseInfo
	{
		public CommonDefines.Phase type;
		public BasePhase phase;
		public string backPanelName;
	};

	[SerializeField]
	private PhaseInfo[] phaseInfos;

	/// <summary>
	/// m_prevPhase holds one step of history. ChangePhase sets it to the phase being left, and
	/// RestorePhase clears it after use.
	/// </summary>
	private CommonDefines.Phase m_currentPhase = CommonDefines.Phase.None;
	private CommonDefines.Phase m_prevPhase = CommonDefines.Phase.None;
	private Dictionary<CommonDefines.Phase, PhaseInfo> m_dicPhase = new Dictionary<CommonDefines.Phase, PhaseInfo>();

	protected override void OnAwaken()
	{
		base.OnAwaken();
		// Forces the lowest quality level and, when an ExceptionHandler already exists, hooks up
		// its iOS crash report.
		QualitySettings.currentLevel = QualityLevel.Fastest;
		if (MonoSingleton<ExceptionHandler>.Instance_noneCreate != null) 
		{
			MonoSingleton<ExceptionHandler>.Instance_noneCreate.CrashReport_IOS ();
		}
	}
	
	protected override void OnDestroyed()
	{
		// Clear runs before the base teardown so the current phase can still Leave while the
		// singleton is valid.
		Clear();
		base.OnDestroyed();
	}

	void Start()
	{
		InitPhase();

		// The tutorial path uses SetPhase directly because there is no current phase yet to leave
		// or popups to close.
		bool isNeedCall = Singleton<TutorialManager>.Instance.IsNeedPlayTutorial(TutorialManager.Type.Init);
		if (isNeedCall)
		{
			SetPhase(CommonDefines.Phase.Tutorial);			
		}
		else
		{
			ChangePhase (CommonDefines.Phase.MainMenu);
		}
	}

	/// <summary>
	/// 각 Phase들을 초기화.
	/// </summary>
	private void InitPhase()
	{
		int count = phaseInfos.Length;
		for(int i = 0; i < count; ++i)
		{
			BasePhase phase = phaseInfos[i].phase;
			phase.Init();
			// Dictionary.Add throws on a repeated type, so each phase value may appear only once
			// in phaseInfos. A null phase throws at Init first.
			m_dicPhase.Add(phaseInfos[i].type, phaseInfos[i]);
		}
	}

	/// <summary>
	/// 초기화할때만 사용하는 비공개함수. 외부에서는 ChangePhase를 사용.
	/// </summary>
	/// <param name="phase">변경할 Phase 정보.</param>
	private void SetPhase(CommonDefines.Phase phase, object arg = null)
	{
		// before info
		m_prevPhase = m_currentPhase;

		// current info
		m_currentPhase = phase;
		// The menu state is reset before Enter, so the new phase starts from a clean menu.
		UIObjectMenu.ResetState();
		
		BasePhase current = GetPhase(phase);
		// Enter runs before PlayPhase, so a phase's music and back panel start only after it has
		// set itself up. The target phase must be configured, or GetPhase returns null and Enter
		// throws.
		current.Enter(arg);
		PlayPhase(phase);
	}

	/// <summary>
	/// Phase 변경.
	/// </summary>
	/// <param name="phase">변경할 Phase 정보.</param>
	public void ChangePhase(CommonDefines.Phase phase, object arg = null)
	{
		// The leaving phase is told its successor. If the current phase is None and not
		// configured, the leave step is skipped.
		BasePhase beforePhase = GetPhase(m_currentPhase);
		if (beforePhase != null)
		{
			beforePhase.Leave(phase);
		}
		// Popups are closed before SetPhase, so panels opened by the new phase's Enter survive.
		UIPopupPanelManager.CloseAll();
		SetPhase(phase, arg);
		Singleton<PopupUI>.Instance.RestoreTouchDefence();
	}

	/// <summary>
	/// 이전 Phase로 변경.
	/// </summary>
	public void RestorePhase( object arg = null )
	{
		if (m_prevPhase == CommonDefines.Phase.None)
		{
			return;
		}

		ChangePhase(m_prevPhase, arg);
		// Clearing after ChangePhase overwrites the history it just set. For example, going from
		// MainMenu to Shop and restoring returns to MainMenu, and a second restore does nothing.
		m_prevPhase = CommonDefines.Phase.None;
	}

	/// <summary>
	/// Phase Manager가 가지는 정보들을 초기화.
	/// </summary>
	public void Clear()
	{
		UIPopupPanelManager.CloseAll();

		BasePhase beforePhase = GetPhase(m_currentPhase);
		if( beforePhase != null )
		{
			// Leave receives None, so a phase can tell teardown apart from a normal change.
			beforePhase.Leave(CommonDefines.Phase.None);
		}
		
		m_prevPhase = CommonDefines.Phase.None;
		m_currentPhase = CommonDefines.Phase.None;
		UIObjectMenu.ResetState();

		if( MonoSingleton<SoundManager>.Instance_noneCreate != null )
		{
			MonoSingleton<SoundManager>.Instance.StopBGM();
		}
	}

	/// <summary>
	/// 현재 Phase를 리턴.
	/// </summary>
	/// <returns> 현재 Phase.</returns>
	public CommonDefines.Phase CurrentPhase()
	{
		return m_currentPhase;
	}

	public bool IsCurrentPhase(CommonDefines.Phase phase)
	{
		return m_currentPhase == phase;
	}

	public PhaseInfo GetCurrentPhaseInfo()
	{
		// The indexer throws KeyNotFoundException while the current phase is None, unless None has
		// an entry of its own.
		return m_dicPhase[CurrentPhase()];
	}

	/// <summary>
	/// 특정 Phase 인스턴스를 리턴.
	/// </summary>
	/// <param name="phase">특정 Phase.</param>
	/// <returns> 특정 Phase의 인스턴스.</returns>
	private BasePhase GetPhase(CommonDefines.Phase phase)
	{
		if (!m_dicPhase.ContainsKey(phase))
		{
			return null;
		}

		return m_dicPhase[phase].phase;
	}

	/// <summary>
	/// Phase에 맞는 BGM을 실행.
	/// </summary>
	/// <param name="phase">플레이할 BGM을 가진 Phase</param>
	private void PlayPhase(CommonDefines.Phase phase)
	{
		// An unconfigured phase throws here before the null check is reached.
		PhaseInfo pinfo = m_dicPhase[phase];
		if(pinfo == null)
		{
			return;
		}

		BasePhase.PhaseEnvInfo envInfo = pinfo.phase.EnvInfo;
        if (string.IsNullOrEmpty(envInfo.bgmAudioClipName) == false)
		{
            // Enum.Parse needs the exact AttachedSoundData member name and throws
            // ArgumentException on a mismatch. An empty name stops the music instead.
            AttachedSoundData clipIndex = (AttachedSoundData)System.Enum.Parse(typeof(AttachedSoundData), envInfo.bgmAudioClipName);
			MonoSingleton<SoundManager>.Instance.PlayBGM(clipIndex, envInfo.bgmVolume );
		}
        else
        {
            MonoSingleton<SoundManager>.Instance.StopBGM(); 
        }
		
		if( string.IsNullOrEmpty( pinfo.backPanelName ) == false )
		{
			UIPopupPanel backPanel = Singleton<PopupUI>.Instance.GetPanel(pinfo.backPanelName);
			UIPopupPanelManager.Play(backPanel);
		}
		
		// The Play Games login is attempted on every phase change once the PlayerPrefs key exists,
		// not just at startup.
		if( PlayerPrefs.HasKey("PlayGameServicesLogin") )
		{
			PlayGameManager.Instance.LoginPlayGame();
		}
	}

	public void PlayBGM()
	{
		// Always uses MainMenu's music settings, whatever the current phase is, and starts the
		// clip through FadeInBGM rather than PlayBGM.
		PhaseInfo pinfo = m_dicPhase[CommonDefines.Phase.MainMenu];
		if(pinfo == null)
		{
			return;
		}
		
		BasePhase.PhaseEnvInfo envInfo = pinfo.phase.EnvInfo;
		if (string.IsNullOrEmpty(envInfo.bgmAudioClipName) == false)
		{
			AttachedSoundData clipIndex = (AttachedSoundData)System.Enum.Parse(typeof(AttachedSoundData), envInfo.bgmAudioClipName);
			AudioClip clip = MonoSingleton<SoundManager>.Instance.GetAudioClip( clipIndex );
			MonoSingleton<SoundManager>.Instance.FadeInBGM( clip, 0.0f, envInfo.bgmVolume, 2.0f);
		}
		else
		{
			MonoSingleton<SoundManager>.Instance.StopBGM(); 
		}
	}
}
