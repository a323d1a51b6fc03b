/*
 * Fills a PvP stage card from a stage table row and flips the card between a default face and an
 * info face. Activate keeps the row for the PvPStageInfo getter. It shows the entry fee plus the
 * rent fee, the background icon of the field shape, a rule text chosen by turn type, and a player
 * count read from the network frame. The detail and back buttons both go to OnClickBtn, which
 * calls ChangeState to play the flip and record which face is showing. Clear rewinds the flip
 * animation and drops the row, so the card can be activated again.
 */
using UnityEngine;

public class UIObjectBasePvPStageItem : MonoBehaviour {
	protected enum InfoTextType {
		SubTitle1,
		SubText1,
		SubTitle2,
		SubText2,
	}

	[SerializeField]
	private GameObject btnDetail;
	[SerializeField]
	private GameObject btnBack;
	[SerializeField]
	Animation       aniCtrl;

	[SerializeField]
	private UILabel     labelEntryFee;
	[SerializeField]
	AssetImageLoader    loaderIconBG;
	[SerializeField]
	UILabel	labelDesc;
	[SerializeField]
	UILabel labelPlayerCount;

	protected bool	m_bDetailState = false;

	protected TableHeader.TableHeader_PvPStageInfo	m_targetData = null;

	/// <summary>
	/// Index 0 flips to the info face and index 1 flips back; ChangeState picks the index from
	/// to_detail, and Clear rewinds to index 0.
	/// </summary>
	static string[] ITEM_ANI = new string[] {
		"FlipToInfo",
		"FlipToDefault",
	};

	void Awake() {
		UIEventListener.Get(this.btnDetail).onClick = this.OnClickBtn;
		UIEventListener.Get(this.btnBack).onClick = this.OnClickBtn;
	}

	public virtual void Activate(TableHeader.TableHeader_PvPStageInfo data) {
		m_targetData = data;

		// The n0 format adds group separators and no decimals, so an entry fee of 1000 with a rent
		// fee of 500 shows as 1,500 with the culture's separator.
		labelEntryFee.text = string.Format("{0:n0}", data.EntryFee + data.RentFee);

		TableHeader.TableHeader_FieldShapeData fieldShapeData = Singleton<TableManager>.Instance.GetFieldShapeData(data.FieldDataID);
		if (fieldShapeData != null) {
			// ICON
			loaderIconBG.SetUIImage(ResourceManager.ObjType.BgIcon, fieldShapeData.BGIconName);
		}
		// RULES
		if(data.TurnType == TableHeader.Enum_TurnType.Single) {
			labelDesc.text = I2.Loc.LocalizationManager.GetTermTranslation("StageSelect_RuleInfo");// "Single-Turn Lineup";
		} else if(data.TurnType == TableHeader.Enum_TurnType.Concurrent) {
			labelDesc.text = I2.Loc.LocalizationManager.GetTermTranslation("StageSelect_RuleInfo2");// "Simultaneous Lineup";
		}
		//Player count
		int playerCount = 0;
		// Each entry whose tableID equals this stage's ID overwrites playerCount with its playing
		// plus waiting users, so when IDs repeat the last match wins.
		for(int i = 0, count = Singleton<GameObjectNetworkFrame>.Instance.GetUserCount().Count; i < count; ++i) {
			if(Singleton<GameObjectNetworkFrame>.Instance.GetUserCount()[i].tableID != data.ID)
				continue;
			playerCount = Singleton<GameObjectNetworkFrame>.Instance.GetUserCount()[i].playUserCount + Singleton<GameObjectNetworkFrame>.Instance.GetUserCount()[i].waitUserCount;
		}
		// Unity's integer Random.Range excludes its maximum, so a minimum of 10 and a range value
		// of 20 shows a number from 10 to 19.
		if(playerCount < data.MinPlayersOnline)	//if for some reason the user count has not updated yet
			playerCount = UnityEngine.Random.Range(data.MinPlayersOnline, data.RangeForMinPlayersOnline);
		labelPlayerCount.text = playerCount.ToString();
	}

	public virtual void Clear() {
		AniUtility.Reset(aniCtrl, ITEM_ANI[0]);

		loaderIconBG.Clear();
		m_targetData = null;
		m_bDetailState = false;
	}

	/// <summary>
	/// True while the default face is showing.
	/// </summary>
	public virtual bool IsSelected() {
		return !m_bDetailState;
	}

	public virtual bool IsActivated() {
		return true;
	}

	public TableHeader.TableHeader_PvPStageInfo PvPStageInfo {
		get { return m_targetData; }
	}

	/// <summary>
	/// A request for the face already shown returns early, so the sound and the animation are not
	/// played again.
	/// </summary>
	public void ChangeState(bool to_detail) {
		if(m_bDetailState == to_detail) {
			return;
		}
		MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.UI_STAGE_INFO);

		// Going to detail plays FlipToInfo (index 0), and going back plays FlipToDefault (index
		// 1).
		var idx = (to_detail ? 0 : 1);

		AniUtility.ResetPlay(aniCtrl, ITEM_ANI[idx]);
		m_bDetailState = to_detail;
	}

	void OnClickBtn(GameObject obj) {
		if (obj == this.btnDetail) {
			// The base IsActivated always returns true, so a subclass that overrides it can block
			// the flip to detail; the back button is never blocked.
			if(IsActivated()) {
				ChangeState(true);
			}
		} else if( obj == this.btnBack) {
			ChangeState(false);
		}
	}
}
