/*
 * Shows a sideways-scrolling list of PvP stages filtered by game mode and centred on a stage the
 * player can afford. A tap on the selected stage sends the player to matchmaking if they have
 * enough chips. OnAwake wires the buttons and item cells once. OnIn reloads the stage table, may
 * show a level-up popup and starts the EndinTimer coroutine; OnOut stops that coroutine and clears
 * the cells. The wrap content calls OnUpdateItem to bind recycled cells to stages. The arrow
 * buttons read the centred cell's name as a stage index, and network handlers refresh the profile,
 * ranking end date and gift badge.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MIMEDOR.Client.Lobby.UI;

/// <summary>
/// Panel pv p select.
/// </summary>
public class PanelPvPSelect : UIPopupPanelAttach {
	[SerializeField]
	private CustomUIWrapContent			wrapContent;
	[SerializeField]
	private UICenterOnChild				scriptCenter;
	[SerializeField]
	private GameObject					btnLeft;
	[SerializeField]
	private GameObject					btnRight;
	[SerializeField]
	private GameObject					btnRanking;
	[SerializeField]
	private UILabel						labelRankingResetTime;
	[SerializeField]
	private GameObject					btnFreeChip;
	[SerializeField]
	private GameObject					objFreeChip;
	[SerializeField]
	private UIObjectConstraintCtrler	scriptConstraintLevel;

	/// <summary>
	/// Stages for the current game mode, sorted by ID; positions in this list are the indexes used
	/// by the wrap content, cell names and the arrow buttons.
	/// </summary>
	private List<TableHeader.TableHeader_PvPStageInfo>	m_listData = new List<TableHeader.TableHeader_PvPStageInfo>();
	/// <summary>
	/// Child cells of the wrap content, cached once in OnAwake and reused for every stage as the
	/// list scrolls.
	/// </summary>
	private List<Transform>								m_listItems = new List<Transform>();
	/// <summary>
	/// End of the current ranking period; EndinTimer only updates the countdown while this differs
	/// from the default DateTime.
	/// </summary>
	private System.DateTime								m_date;

	/// <summary>
	/// Time the free chips can next be collected, held as ticks since zero; starting at zero makes
	/// the first EndinTimer pass call SetFreeChipBtn to fetch the real value.
	/// </summary>
	private System.TimeSpan	tsCollectIn = new System.TimeSpan(0);
	/// <summary>
	/// ID of the last stage OnCheckBtnState saw activated; 0 means none yet, which suppresses the
	/// haptic on the first selection.
	/// </summary>
	private int				m_prevSelectedID;
	

	//-----------------------------------------------------------------------------
	// MonoBehaviour
	//-----------------------------------------------------------------------------
	protected override void OnAwake() {
		base.OnAwake();

		UIEventListener.Get(btnLeft).onClick				= OnClickBtn;
		UIEventListener.Get(btnRight).onClick				= OnClickBtn;
		UIEventListener.Get(btnRanking).onClick				= OnClickBtn;
		UIEventListener.Get(btnFreeChip).onClick			= OnClickBtn;
		wrapContent.onInitializeItem			= OnUpdateItem;

		Transform parentTransform = wrapContent.transform;

		// Every child is a stage cell; each gets the same click handler, which tells them apart by
		// their UIObjectPvPStageItem component.
		for(int i = 0, max = parentTransform.childCount; i < max; ++i) {
			Transform child = parentTransform.GetChild(i);
			m_listItems.Add(child);
			
			UIEventListener.Get(child.gameObject).onClick = OnClickItem;
		}
		scriptConstraintLevel.Activate(Singleton< TutorialManager >.Instance.IsInitTutorialLevel);

		this.GetAttachedScript<UIObjectProfile>("ItemBarMain").SetVisualSet( UIObjectProfile.VisualSet.DefaultSet );
		this.GetAttachedScript<UIObjectMenu>("ItemBarBottom").SetActType( UIObjectMenu.ActType.All );

		Singleton < RankingManager >.Instance.SetRankProperty(false);
	}

	protected override void OnIn( bool isFirstCall ) {
		base.OnIn( isFirstCall );		
		Singleton<GameObjectNetworkFrame>.Instance.RequestPvPUserCount( false );

		// Hands the scroll area's parent and this panel to the stage item class statically; OnOut
		// clears it with nulls.
		UIObjectPvPStageItem.SetParentTransform( wrapContent.transform.parent, this.gameObject);
		
		this.GetAttachedScript<UIObjectProfile>("ItemBarMain").SetData(Singleton< UserManager >.Instance.LocalUser);
		this.GetAttachedScript<UIObjectMenu>("ItemBarBottom").SetMenuClickEvent( ClickBottomMenu );
		this.GetAttachedScript<UIObjectMenu>("ItemBarBottom").SetGiftboxBadge();

		LoadData();

		// Reset after LoadData so the next selection reported to OnCheckBtnState counts as the
		// first and plays no haptic.
		m_prevSelectedID = 0;

		// A pre_level above 0 and below the current level means the player levelled up since it
		// was recorded. For example, pre_level 4 and level 6 shows a popup from 4 and stores 6, so
		// the popup shows only once.
		if(Singleton< GlobalData >.Instance.pre_level > 0 && Singleton< GlobalData >.Instance.pre_level < Singleton< UserManager >.Instance.LocalUser.playerData.Level) {
			// A non-empty unlock list picks the unlock popup; otherwise the list is rebuilt and
			// the plain level-up popup is shown.
			if( Singleton< GlobalData >.Instance.GetUnlockItemList().Count > 0 ) {
				PanelPopupLevelupUnlock popupLevelupUnlock	= Singleton< PopupUI >.Instance.GetPanel< PanelPopupLevelupUnlock >("PanelPopupLevelupUnlock");
				popupLevelupUnlock.SetData(Singleton< GlobalData >.Instance.pre_level);
				Singleton< GlobalData >.Instance.pre_level	= Singleton< UserManager >.Instance.LocalUser.playerData.Level;
				
				UIPopupPanelManager.PlayPopup( popupLevelupUnlock, true );
			}else {
				Singleton< GlobalData >.Instance.SetUnlockItemList();
				PanelPopupLevelup popupLevelup	= Singleton< PopupUI >.Instance.GetPanel< PanelPopupLevelup >("PanelPopupLevelup");
				popupLevelup.SetData(Singleton< GlobalData >.Instance.pre_level);
				Singleton< GlobalData >.Instance.pre_level	= Singleton< UserManager >.Instance.LocalUser.playerData.Level;
				
				UIPopupPanelManager.PlayPopup( popupLevelup, true );
			}
		}
		scriptConstraintLevel.ExecuteConstraint( Singleton< UserManager >.Instance.LocalUser.playerData.Level );
		Singleton<GameObjectNetworkFrame>.Instance.RequestPvPUserCount( false );
	}

	protected override void OnFocus() {
		base.OnFocus();

		this.GetAttachedScript<UIObjectProfile>("ItemBarMain").	SetData(Singleton< UserManager >.Instance.LocalUser);
		this.GetAttachedScript<UIObjectMenu>("ItemBarBottom").SetGiftboxBadge();

		UpdateChallengeRecord();
	}

	protected override void OnOut() {
		// Cells are cleared before the static parent is nulled, and the base call runs last.
		Clear();
		UIObjectPvPStageItem.SetParentTransform( null, null );
		
		base.OnOut();
	}

	/// <summary>
	/// The escape key is routed to the bottom menu's back behaviour.
	/// </summary>
	protected override void OnEventEscape() {
		this.GetAttachedScript<UIObjectMenu>("ItemBarBottom").SetBackState();
	}

	//-----------------------------------------------------------------------------
	// Method
	//-----------------------------------------------------------------------------
	private void LoadData()
	{
		IEnumerable< KeyValuePair< int, TableHeader.TableHeader_PvPStageInfo > >	enumerable	= Singleton< TableHeader.TableDataManager >.Instance.GetEnumerable< int, TableHeader.TableHeader_PvPStageInfo >();
		IEnumerator< KeyValuePair< int, TableHeader.TableHeader_PvPStageInfo >	>	iter		= enumerable.GetEnumerator();
		
		m_listData.Clear();
		
		while(iter.MoveNext()) {
			TableHeader.TableHeader_PvPStageInfo	pvpStageInfo	= iter.Current.Value;
			
			// Shooting-race mode keeps only Concurrent stages, and every other mode keeps all
			// stages except Concurrent ones.
			if( Singleton< GlobalData >.Instance.game_mode == CommonDefines.GameMode.PvP_ShootingRace) {
				// Stores the flag only while the pref is empty, so later rows and visits leave it
				// unchanged.
				if(string.IsNullOrEmpty(PlayerPrefs.GetString("unlock_rush"))) {
					PlayerPrefs.SetString("unlock_rush", "true");
				}
				
				if(pvpStageInfo.TurnType != TableHeader.Enum_TurnType.Concurrent ) {
					continue;
				}
			}else {
				if(pvpStageInfo.TurnType == TableHeader.Enum_TurnType.Concurrent ) {
					continue;
				}
			}

			m_listData.Add( pvpStageInfo );
		}

		// Sorting by ID gives a fixed index order whatever order the table enumerates in;
		// MyBenuIndex must run after this because it returns a list index.
		m_listData.Sort( delegate(TableHeader.TableHeader_PvPStageInfo left, TableHeader.TableHeader_PvPStageInfo right) {
			return left.ID.CompareTo(right.ID);
		});

		wrapContent.SetCenter(m_listData.Count, MyBenuIndex(), true );

		UIScrollViewSmooth scrollViewSmooth = scriptCenter.GetComponentInParent< UIScrollViewSmooth>();
		if( scrollViewSmooth != null ) {
			scrollViewSmooth.Initialize(m_listItems, m_listData.Count);
		}

		UpdateChallengeRecord();
		SetMDate();
		// Started by name because Clear stops it by the same string.
		StartCoroutine( "EndinTimer" );
	}

	private void SetMDate() {
		NetworkCommon.RankProperty	rank	= Singleton< RankingManager >.Instance.GetRankProperty( TableHeader.Enum_RankingType.WinningChipsMyLeague );
		
		// A missing rank property is replaced by a fresh one, so reading endDateTicks cannot fail
		// on null.
		if( rank == null ) {
			rank	= new NetworkCommon.RankProperty();
		}
		
		m_date	= new System.DateTime(rank.endDateTicks);
	}

	private void UpdateChallengeRecord() {		
		NetworkCommon.RankProperty	rank	= Singleton< RankingManager >.Instance.GetRankProperty( TableHeader.Enum_RankingType.WinningChipsMyLeague );
		
		if( rank == null ) {
			rank	= new NetworkCommon.RankProperty();
		}
		
		// Remaining time is the period end minus server time, and is negative once the period has
		// passed; GetEndinTime formats it.
		System.TimeSpan	timeSpan	= new System.TimeSpan( rank.endDateTicks - Singleton< GlobalData >.Instance.GetServerTime().Ticks );
		
		labelRankingResetTime.text		= Singleton< GlobalData >.Instance.GetEndinTime( timeSpan );
	}

	private void SetFreeChipBtn() {
		// Server time is turned into a TimeSpan so it can be compared with the collect time; the
		// indicator shows once server time reaches it.
		System.TimeSpan serverTs	= new System.TimeSpan( Singleton< GlobalData >.Instance.GetServerTime( ).Ticks );
		tsCollectIn	= Singleton< GameObjectNetworkFrame>.Instance_noneCreate.GetCollectionIn();
		
		if(serverTs >= tsCollectIn) {
			objFreeChip.SetActive(true);
		}else {
			objFreeChip.SetActive(false);
		}
	}

	/// <summary>
	/// Runs once per frame until Clear stops it. It keeps the ranking countdown live and rechecks
	/// the free-chip indicator once the collect time has passed.
	/// </summary>
	private IEnumerator EndinTimer() {
		while(true) {
			if( m_date != default( System.DateTime) ) {
				// Past the period end, SetRankProperty(false) is called again on each frame until
				// m_date moves forward.
				if(m_date.Ticks - Singleton< GlobalData >.Instance.GetServerTime().Ticks < 0) {
					Singleton<RankingManager>.Instance.SetRankProperty( false );
				}
				labelRankingResetTime.text = Singleton<GlobalData>.Instance.GetEndinTime(new System.TimeSpan( m_date.Ticks - Singleton< GlobalData >.Instance.GetServerTime().Ticks ));
			}
			// Negative once server time passes the collect time; SetFreeChipBtn then refetches the
			// time and updates the indicator.
			System.TimeSpan	ts	= new System.TimeSpan( tsCollectIn.Ticks - Singleton< GlobalData >.Instance.GetServerTime().Ticks );
			if( ts.TotalSeconds < 0) {
				SetFreeChipBtn ();
			}
			yield return null;
		}
	}

	private int MyBenuIndex() {
		// In the init tutorial, returns the tutorial stage's index, or -1 if that ID is not in the
		// list.
		if( Singleton< TutorialManager >.Instance.IsInTutorial( TutorialManager.Type.Init)) {
			int myPvPIndex = m_listData.FindIndex(r => r.ID == Singleton< TutorialManager >.Instance.GetTutorialPvPID());
			return myPvPIndex;
		}

		// Picks the most expensive stage whose entry plus rent fee the chips cover, and ties go to
		// the later index. With costs 100, 500 and 2000 and 800 chips, the result is 1; with no
		// affordable stage, it is 0.
		int	benuIndex	= 0;		
		int	max			= 0;

		for(int i = 0, iMax = m_listData.Count; i < iMax; ++i) {
			if( m_listData[i].EntryFee + m_listData[i].RentFee >= max && m_listData[i].EntryFee + m_listData[i].RentFee <= Singleton< UserManager >.Instance.LocalUser.playerData.Chip ) {
				benuIndex	= i;
				max			= m_listData[i].EntryFee + m_listData[i].RentFee;
			}
		}
		return benuIndex;
	}

	private void Clear() {
		for(int i = 0, max = m_listItems.Count; i < max; ++i) {
			// DontRequireReceiver lets cells without a Clear method pass silently.
			m_listItems[i].gameObject.SendMessage( "Clear", SendMessageOptions.DontRequireReceiver );
		}
		
		m_listData.Clear();
		
		StopCoroutine( "EndinTimer" );
		
		this.GetAttachedScript<UIObjectProfile>("ItemBarMain").Clear();
		m_prevSelectedID	= 0;
	}

	private bool ClickBottomMenu( UIObjectMenu.ActType type ) {

		// Only MainMenu is handled here; the method returns true for every type.
		if( type == UIObjectMenu.ActType.MainMenu ) {
			VolatileMonoSingleton< PhaseManager >.Instance_noneCreate.ChangePhase( CommonDefines.Phase.MainMenu );
		}

		return true;
	}

	//-----------------------------------------------------------------------------
	// Message
	//-----------------------------------------------------------------------------
	private void OnClickBtn(GameObject obj) {
		if(obj == btnLeft) {
			MonoSingleton< SoundManager >.Instance.PlayBtnSE();
			GameObject	centerItem	= wrapContent.GetCenterItem();
			if( centerItem != null ) {
				// The centred cell's name is parsed as its stage index; left stops at index 0 and
				// right at the last index.
				int	beforeIndex	= System.Convert.ToInt32(centerItem.name );
				if( beforeIndex > 0 ) {
					SetItemCenter( beforeIndex - 1 );
				}
			}
		}else if(obj == btnRight) {
			MonoSingleton< SoundManager >.Instance.PlayBtnSE();
			GameObject	centerItem	= wrapContent.GetCenterItem();
			if( centerItem != null ) {
				int	afterIndex	= System.Convert.ToInt32(centerItem.name );
				if( afterIndex + 1 < m_listData.Count ) {
					SetItemCenter( afterIndex + 1 );
				}
			}
		} else if( obj == btnRanking ) {
			MonoSingleton< SoundManager >.Instance.PlayBtnSE();
			
			if( Singleton< GlobalData >.Instance.IsAvailableRankInThisVersion ) {
				PanelPopupRankingChip	popup	= Singleton< PopupUI >.Instance.GetPanel< PanelPopupRankingChip >("PanelPopupRankingChip");
				UIPopupPanelManager.PlayPopup(popup);
			}else {
				PanelPopupNewVersion	panel	= Singleton< PopupUI >.Instance.GetPanel<PanelPopupNewVersion>( "PanelPopupNewVersion" );
				panel.SetData( TableHeader.Enum_RankingType.WinningChipsMyLeague );
				
				UIPopupPanelManager.PlayPopup( panel );
			}
		}else if( obj == btnFreeChip ) {
			MonoSingleton< SoundManager >.Instance.PlaySE( AttachedSoundData.UI_POPUP );

			PanelPopupRewardCenter panel = Singleton< PopupUI >.Instance.GetPanel<PanelPopupRewardCenter>("PanelPopupRewardCenter");
			UIPopupPanelManager.PlayPopup(panel);
		}
	}
	
	private void SetItemCenter(int index) {
		string _target_name	= index.ToString();
		
		// Only an active cell whose name equals the index string can be centred; if none matches,
		// nothing happens.
		Transform	item	= m_listItems.Find( delegate( Transform r ) {
			bool isAction = true;
			
			return r.name == _target_name && r.gameObject.activeSelf == isAction;
		});
		
		if( item == null ) {
			return;
		}
		
		scriptCenter.CenterOn(item);
	}
	
	private void OnClickItem(GameObject obj) {
		UIObjectPvPStageItem	script	= obj.GetComponent< UIObjectPvPStageItem>();
		
		if( script == null ) {
			return;
		}
		
		// Tapping an unselected cell only calls ChangeState, and the button sound plays only if
		// the cell is not activated. Tapping the selected cell tries to enter the stage.
		if( script.IsSelected() ) {
			TableHeader.TableHeader_PvPStageInfo	pvpStageInfo	= script.PvPStageInfo;
			
			bool isAction = true;
			// During the init tutorial, only the tutorial stage may be entered.
			if(Singleton< TutorialManager >.Instance.IsInTutorial( TutorialManager.Type.Init ) ) {
				isAction = Singleton< TutorialManager >.Instance.IsInitTutorialStage( TableManager.GetDataID( pvpStageInfo ) );
			}
			
			if( isAction ) {
				MonoSingleton< SoundManager >.Instance.PlayBtnSE();
				
				// Too few chips for rent plus entry opens the chip shop. Otherwise the fees,
				// reward and stage ID are stored in GlobalData before the phase changes to
				// matchmaking.
				if( Singleton< UserManager >.Instance.LocalUser.playerData.Chip < TableManager.GetRentFee( pvpStageInfo ) + TableManager.GetEntyFee( pvpStageInfo ) ) {
					OpenShopChip();
				}else {
					Singleton< GlobalData >.Instance.reward_chip				= TableManager.GetRewardChip( pvpStageInfo );
					Singleton< GlobalData >.Instance.rent_fee					= TableManager.GetRentFee( pvpStageInfo );
					Singleton< GlobalData >.Instance.entry_fee					= TableManager.GetEntyFee( pvpStageInfo );
					Singleton< GlobalData >.Instance.selected_pvp_id			= TableManager.GetDataID( pvpStageInfo );
					
					VolatileMonoSingleton< PhaseManager >.Instance_noneCreate.ChangePhase( CommonDefines.Phase.PvPMatcting );
				}
			}
		}else {
			if( !script.IsActivated() ) {
				MonoSingleton< SoundManager >.Instance.PlayBtnSE();
			}
			
			script.ChangeState(false);
		}
	}

	private void OnUpdateItem(GameObject go, int wrapIndex, int realIndex ) {
		// Returning early on an empty list avoids a modulo by zero.
		if( m_listData.Count == 0 ) {
			return;
		}

		int	index		= 0;
		
		// Maps any real index, even a negative one, into 0 to count-1. With 5 stages, -2 gives 2
		// then (5-2)%5 = 3; -5 gives 0; 7 gives 2.
		if( realIndex < 0)	{
			index	= (-realIndex) % m_listData.Count;
			index	= (m_listData.Count - index) % m_listData.Count;
		}else {
			index	= realIndex % m_listData.Count;
		}

		UIObjectPvPStageItem	pvp	= go.GetComponent< UIObjectPvPStageItem>();
		
		if( pvp != null ) {		
			pvp.Clear();
			pvp.Activate( m_listData[index] );
		}
	}

	private void OnCheckBtnState( UIObjectPvPStageItem item ) {
		
		if( !item.IsActivated() ) {
			return;
			
		}
		TableHeader.TableHeader_PvPStageInfo	pvpStageInfo	= item.PvPStageInfo;
		
		// 진동 : 선택
		if( m_prevSelectedID != pvpStageInfo.ID ) {

			// A haptic plays only when the selection moves from one stage to another, not on the
			// first selection.
			if( m_prevSelectedID != 0 ) {
				Singleton< HapticManager >.Instance.Play( HapticManager.Type.Selection );
			}
			
			m_prevSelectedID	= pvpStageInfo.ID;
		}
		
		if( m_listData.Count < 1 ) {
			btnLeft.SetActive( false );
			btnRight.SetActive( false );
		}else {
			int index = m_listData.FindIndex(r => r.ID == TableManager.GetDataID(item.PvPStageInfo));
			
			if(index < 0) {
				return;
			}
			
			// The bit tests hide the left arrow at index 0 and the right arrow at the last index.
			// With 4 stages and index 3, check is 8 and 1<<3 is 8, so the right arrow is hidden.
			int check = 1 << index;
			btnLeft.SetActive(true);
			btnRight.SetActive(true);
			if( (check & 1 ) > 0 ) {
				btnLeft.SetActive(false);
			}
			
			if( (check & 1 << m_listData.Count -1 ) > 0 ) {
				btnRight.SetActive(false);
			}		
		}
	}

	private void OpenShopChip() {
		// Opens the shop straight on its chip category.
		PanelPopupShop	panel	= Singleton< PopupUI >.Instance.GetPanel< PanelPopupShop >( "PanelShopBack" );
		panel.Show( TableHeader.Enum_ShopCategoryType.Chip, true );
	}
	
	//-----------------------------------------------------------------------------
	// Network
	//-----------------------------------------------------------------------------
	[NetworkCommon.ProtocolMethod( (Nettention.Proud.RmiID)1301, NetworkCommon.eMethodSequence.Third )]
	private void OnLocalPlayerData() {
		// When local player data arrives, the profile is refreshed and the level constraint is
		// reapplied with the new level.
		this.GetAttachedScript<UIObjectProfile>("ItemBarMain").SetData(Singleton< UserManager >.Instance.LocalUser);
		int level	= Singleton< UserManager >.Instance.LocalUser.playerData.Level;
		scriptConstraintLevel.ExecuteConstraint( level );
	}
	
	/// <summary>
	/// Handles new rank properties by refreshing the countdown label and m_date, which lets
	/// EndinTimer count to the new period end.
	/// </summary>
	[NetworkCommon.ProtocolMethod( (Nettention.Proud.RmiID)2500, NetworkCommon.eMethodSequence.Third )]
	private void OnRankProperties( NetworkCommon.Pack_RankProperty packet ) {
		
		// Touch blocking is lifted before the error code is checked, so input unlocks even on
		// failure.
		Singleton < PopupUI >.Instance.StopTouchDefence(PopupUI.TOUCH_DEFENCE_TYPE.PACKET);
		
		if( packet.errCode == NetworkCommon.ErrCode.Success ) {
			UpdateChallengeRecord();
			SetMDate();
		}
	}

	/// <summary>
	/// Gift info updates only refresh the gift box badge on the bottom menu.
	/// </summary>
	[NetworkCommon.ProtocolMethod( (Nettention.Proud.RmiID)1501, NetworkCommon.eMethodSequence.Second )]
	private void OnRewardGiftInfos( NetworkCommon.Pack_Gift packet ) {
		this.GetAttachedScript<UIObjectMenu>("ItemBarBottom").SetGiftboxBadge();
	}
}
