/*
 * Shows one challenge time-attack stage slot as playable, cleared or locked, based on the local
 * user's challenge play history, and opens the stage info popup for a slot that is not locked.
 * SetData must run first: it stores the table data, stage index and period that are later passed
 * to the popup, and it sets m_lock, which ShowInfo checks before opening anything.
 */
using UnityEngine;
using NetworkCommon;
using TableHeader;
using Nettention.Proud;

public class UIObjectChallengeTimeAttack : MonoBehaviour
{
	[SerializeField] private GameObject objEnable;
	[SerializeField] private GameObject objClear;
	[SerializeField] private GameObject objLock;
	[SerializeField] private GameObject btnEnable;
	[SerializeField] private GameObject btnClear;

	[SerializeField] private UILabel labelStageClear;
	[SerializeField] private UILabel labelStageEnable;

	private TableHeader_ChallengeData m_challengeData;
	private int m_stageIndex;
	private int m_period;
	/// <summary>
	/// Starts locked, so ShowInfo does nothing until SetData has run.
	/// </summary>
	private bool m_lock = true;

	#region Mono
	void Awake ()
	{
	}
	#endregion

	public void SetData(TableHeader_ChallengeData _challenge_data, int index, int period)
	{
		m_challengeData = _challenge_data;

		m_stageIndex = index;
		m_period = period;

		// All three state objects are hidden and the lock cleared first, so a reused slot never
		// keeps a state from an earlier SetData call.
		objEnable.SetActive(false);
		objClear.SetActive(false);
		objLock.SetActive(false);
		m_lock = false;

		//--------------------------------------------------
		// 챌린지 싱글 플레이 데이터를 가져옵니다.
		//--------------------------------------------------
		SingleHistory data = Singleton<UserManager>.Instance.LocalUser.SingleHistories.Find
			( (r) =>{ return r.Type == Enum_SinglePlayType.Challenge;} );

		//--------------------------------------------------
		// 스테이지 오픈 여부를 검사하여 보여줄 오브젝트를 정하고, 터치 막기
		//--------------------------------------------------
		// 처음 하는 유저
		if(data == null)
		{
			// With no challenge history only the first stage (index 0) is playable and every other
			// slot is locked.
			if(index == 0)
			{
				objEnable.SetActive(true);
				// Labels show the 1-based stage number, e.g. index 0 shows "1".
				labelStageEnable.text = (index + 1).ToString();
			}
			else
			{
				objLock.SetActive(true);
				m_lock = true;
			}
		}
		else
		{
			// 현재 플레이해야 할 스테이지
			if(data.GetChallengeCurrentStage(m_stageIndex + 1))
			{
				// History lookups take the 1-based stage number. The current-stage check runs
				// before the cleared check, so a stage that passes both is shown as playable.
				objEnable.SetActive(true);
				labelStageEnable.text = (m_stageIndex + 1).ToString();
			}
			// 클리어한 스테이지
			else if (data.GetChallengeClear(m_stageIndex + 1) == true)
			{
				objClear.SetActive(true);
				labelStageClear.text = (m_stageIndex + 1).ToString();
			}
			// 잠금 스테이지
			else
			{
				objLock.SetActive(true);
				m_lock = true;
			}
		}
	}

	//----------------------------------------------------------
	// callback update event
	//----------------------------------------------------------
	private void OnClickBtn(GameObject btn)
	{
		MonoSingleton<SoundManager>.Instance.PlayBtnSE(null);
		// The playable and cleared buttons open the same popup; any other object only plays the
		// click sound.
		if (btn == btnEnable || btn == btnClear)
		{
			PanelPopupChallengeTimeAttackInfo panel = Singleton<PopupUI>.Instance.GetPanel<PanelPopupChallengeTimeAttackInfo>("PanelPopupTimeAttackInfo");
			UIPopupPanelManager.PlayPopup(panel);
			panel.SetData(m_challengeData, m_stageIndex, m_period);
		}
	}

	public void ShowInfo()
	{
		// A locked slot ignores the request entirely, including the click sound.
		if(m_lock == false)
		{
			MonoSingleton<SoundManager>.Instance.PlayBtnSE(null);
			PanelPopupChallengeTimeAttackInfo panel = Singleton<PopupUI>.Instance.GetPanel<PanelPopupChallengeTimeAttackInfo>("PanelPopupTimeAttackInfo");
			UIPopupPanelManager.PlayPopup(panel);
			panel.SetData(m_challengeData, m_stageIndex, m_period);
		}
	}
}
