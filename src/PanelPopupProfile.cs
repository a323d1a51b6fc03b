/*
 * Profile popup that shows either the local user's full profile or the rival's short profile. Show
 * stores which one and opens the popup, and OnIn then shows the matching view, fills it and
 * requests two rank records. Server replies for player data, competitor data, my record and rank
 * records refresh the visible view, each only if it is the one that reply concerns.
 */
using I2.Loc;
using Nettention.Proud;
using NetworkCommon;
using UnityEngine;
using MIMEDOR.Client.Lobby.UI;

public class PanelPopupProfile : UINetPopupPanel
{
	[SerializeField]
	private GameObject btnClose;

	[SerializeField]
	private GameObject btnClose2;

	[SerializeField]
	private GameObject btnGoogleAchievement;

	[SerializeField]
	private UIObjectProfileData scriptMine;

	[SerializeField]
	private UIObjectProfileSimpleData scriptRival;

	private Animation m_animation;

	private bool m_isShowMine;

	protected override void OnAwake()
	{
		base.OnAwake();
		this.m_animation = base.GetComponent<Animation>();
		UIEventListener.Get(this.btnClose).onClick = new UIEventListener.VoidDelegate(this.OnBtnClick);
		UIEventListener.Get(this.btnClose2).onClick = new UIEventListener.VoidDelegate(this.OnBtnClick);
		UIEventListener.Get(this.btnGoogleAchievement).onClick = new UIEventListener.VoidDelegate(this.OnBtnClick);
		// The achievement button is always shown when the panel is created.
		this.btnGoogleAchievement.SetActive(true);
	}

	protected override void OnIn(bool isFirstCall)
	{
		base.OnIn(isFirstCall);
		// Requests the league and challenge rank records. Their replies arrive in OnRankRecords
		// and OnMyRecord, which refill the local view.
		Singleton<RankingManager>.Instance.RequestRankRecord(TableHeader.Enum_RankingType.WinningChipsMyLeague);
		Singleton<RankingManager>.Instance.RequestRankRecord(TableHeader.Enum_RankingType.Challenge);
		this.scriptMine.gameObject.SetActive(this.m_isShowMine);
		this.scriptRival.gameObject.SetActive(!this.m_isShowMine);
		if (this.m_isShowMine)
		{
			this.scriptMine.SetData(Singleton<UserManager>.Instance.LocalUser);
		}
		else
		{
			this.scriptRival.SetData(Singleton<UserManager>.Instance.RivalUser);
		}
		MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.UI_POPUP);
		base.StartCoroutine(AnimationPlayIgnoreTimeScale.Play(this.m_animation, this.m_animation.clip.name, true, null));
	}

	protected override void OnOut()
	{
		base.OnOut();
	}

	protected override void OnEventEscape()
	{
		// Either close button being visible lets Escape close. Both close buttons take the same
		// path, so passing btnClose covers both.
		if (this.btnClose.activeInHierarchy || this.btnClose2.activeInHierarchy)
		{
			this.OnBtnClick(this.btnClose);
		}
	}

	/// <summary>
	/// m_isShowMine must be set before PlayPopup, because OnIn reads it to choose the view.
	/// </summary>
	public void Show(bool show_mine)
	{
		this.m_isShowMine = show_mine;
		UIPopupPanelManager.PlayPopup(this);
	}

	private void OnBtnClick(GameObject obj)
	{
		if (obj == this.btnClose || obj == this.btnClose2)
		{
			MonoSingleton<SoundManager>.Instance.PlayBtnSE(obj);
			this.Out();
		}
		else if (obj == this.btnGoogleAchievement)
		{
			// Opens the achievements screen with no button sound and leaves the popup open.
			PlayGameManager.Instance.ShowAchievementUI();
		}
	}

	/// <summary>
	/// Player data only refreshes the local view. A reply that arrives while the rival is shown is
	/// ignored.
	/// </summary>
	[ProtocolMethod((RmiID)1301, eMethodSequence.Third)]
	private void OnPlayerData()
	{
		if (this.m_isShowMine)
		{
			this.scriptMine.SetData(Singleton<UserManager>.Instance.LocalUser);
		}
	}

	/// <summary>
	/// Competitor data only refreshes the rival view.
	/// </summary>
	[ProtocolMethod((RmiID)2002, eMethodSequence.Third)]
	private void OnCompetitorData()
	{
		if (!this.m_isShowMine)
		{
			this.scriptRival.SetData(Singleton<UserManager>.Instance.RivalUser);
		}
	}

	[ProtocolMethod((RmiID)2502, eMethodSequence.Third)]
	private void OnMyRecord(Pack_MyRecord packet)
	{
		if (this.m_isShowMine)
		{
			this.scriptMine.SetData(Singleton<UserManager>.Instance.LocalUser);
		}
	}

	[ProtocolMethod((RmiID)2501, eMethodSequence.Third)]
	private void OnRankRecords(Pack_RankRecord packet)
	{
		if (this.m_isShowMine)
		{
			this.scriptMine.SetData(Singleton<UserManager>.Instance.LocalUser);
		}
	}
}
