// 인게임 UI 관련 처리 스크립트
using UnityEngine;
using NetworkCommon;


/// <summary>
/// Extends the shared in-game panel with three child UIs: a target indicator, the item panel and a
/// durability notice. Each override runs the base behaviour and then updates these children.
/// </summary>
public class PanelInGame : PanelInGameCommon
{	
	[SerializeField]
	protected UIObjectTargetIndicator	scriptTarget;		// 과녁 인디케이터
	[SerializeField]
	protected UIObjectIngameItem		scriptIngameItem;	// 인게임 아이템 모음
	[SerializeField]
	protected UIObjectIngameNoti		scriptIngameNoti;	// 아이템들의 내구도 보여주는 인게임 알림
	
	
	/// <summary>
	/// The manager is read without creating it, so nothing happens when no InGameManager exists.
	/// Otherwise the item panel's back state follows whether a game is in progress.
	/// </summary>
	protected override void OnEventEscape()
	{
		if(VolatileMonoSingleton<InGameManager>.Instance_noneCreate != null)
			 scriptIngameItem.SetBackState(VolatileMonoSingleton<InGameManager>.Instance_noneCreate.IsGamePlaying());
	}
	
	/// <summary>
	/// The base call stores max_fire first, and only then is the item panel refreshed.
	/// </summary>
	public override void UpdateEnv(int max_fire)
	{
		base.UpdateEnv (max_fire);

		scriptIngameItem.SetData();

	}

	public override void SetNotiReset ()
	{
		scriptIngameNoti.ResetBowNoti();	
	}

	/// <summary>
	/// The item buttons are set before their effects are applied.
	/// </summary>
	public override void ReadyToShot ()
	{
		scriptIngameItem.SetItemButton();
		scriptIngameItem.SetItemEffect();
	}

	public override void SetItemButtonClear ()
	{
		scriptIngameItem.Clear();
	}

	public override void ResetPlayData()
	{
		base.ResetPlayData();
		// After the base reset, the item panel goes back to its pulled-true state.
		scriptIngameItem.SetPull(true);
	}

	/// <summary>
	/// Pull events for the rival are ignored. For the local player the flag is inverted: starting
	/// to pull (is_pull true) calls SetPull(false), and releasing calls SetPull(true).
	/// </summary>
	protected override void OnPull(long id, bool is_pull)
	{
		if(Singleton<UserManager>.Instance.IsLocalPlayer(id) == false)
			return;

		scriptIngameItem.SetPull(!is_pull);
	}

	protected override void OnRoundEnd(byte set_index, bool show_round_result, Player winner, bool ready_to_extend)
	{
		// The target indicator is cleared before the base method shows the round result effect.
		if(scriptTarget != null)
			scriptTarget.Clear();

		base.OnRoundEnd(set_index, show_round_result, winner, ready_to_extend);
	}

	protected override void OnUpdateDurability()
	{
		base.OnUpdateDurability ();

		if(scriptIngameNoti != null)
			scriptIngameNoti.Show();
	}

	protected override void Shoot(bool is_mine)
	{
		base.Shoot (is_mine);
	}

	protected override void Clear()
	{
		// The base call zeroes max fire, the round check time and the extra voice flag. The item
		// panel and the notice are not reset here.
		base.Clear();

		// 타겟 초기화
		if(scriptTarget != null)
			scriptTarget.Clear();
	}

	protected override void UpdateArrow(int curr, int max, PlayRule.RoundInfo roundInfo, Player next_player)
	{
		// curr is the number of arrows left, computed by callers as max minus fire count.
		// roundInfo and next_player are null when the call comes from the next-arrow event.
		base.UpdateArrow(curr, max, roundInfo, next_player);

		// 타겟 데이터 갱신
		if(scriptTarget != null)
			scriptTarget.UpdateData(curr, max, roundInfo, next_player);
	}

	protected override void AddHit(bool my_team, float rate_x, float rate_y)
	{
		// The rates are the arrow head's offset from the target centre times 2 divided by the
		// target size, so about -1 to 1 across the face. For example, x 0.25 on width 1 gives 0.5.
		base.AddHit(my_team, rate_x, rate_y);

		// 타겟에 히트 표시
		if(scriptTarget != null)
			scriptTarget.AddHit(my_team, rate_x, rate_y);
	}





	/// <summary>
	/// Server result for message 1403. Only ErrCode.None updates the UI: the bow notice is reset,
	/// then shown, and the arrow count is refreshed. Any other code is ignored.
	/// </summary>
	[ProtocolMethod((Nettention.Proud.RmiID)1403, NetworkCommon.eMethodSequence.Third)]
	protected void OnEquipResult(NetworkCommon.Pack_ErrCode packet)
	{
		// 장착 결과
		if(packet.errCode == NetworkCommon.ErrCode.None)
		{
			scriptIngameNoti.ResetBowNoti(); 
			scriptIngameNoti.Show();
			scriptIngameItem.SetArrowCount();
		}
	}

	[ProtocolMethod((Nettention.Proud.RmiID)1402, NetworkCommon.eMethodSequence.Third)]
	protected void OnRecoverItemResult(NetworkCommon.Pack_ErroCodeInt32 packet)
	{
		// 회복 결과
		if(packet.errCode == NetworkCommon.ErrCode.None)
		{
			scriptIngameNoti.ResetBowNoti(); 
			scriptIngameNoti.Show();
			scriptIngameItem.SetArrowCount();
		}
	}





	/// <summary>
	/// A successful purchase refreshes the item buttons and the arrow count.
	/// </summary>
	[ProtocolMethod((Nettention.Proud.RmiID)1400, NetworkCommon.eMethodSequence.Third)]
	protected void OnPurchaseItemResult(NetworkCommon.Pack_PurchaseItems packet)
	{
		// 아이템 구매 결과
		if( packet.errCode == NetworkCommon.ErrCode.None )
		{
			scriptIngameItem.SetItemButton();
			scriptIngameItem.SetArrowCount();
		}
	}

	/// <summary>
	/// Both a success and a ReservedUseItem code light the item's icon on the profile of whichever
	/// player sent it. Only the local player's buttons change: a use button on success, or the
	/// reserve button on a reservation.
	/// </summary>
	[ProtocolMethod((Nettention.Proud.RmiID)1401, NetworkCommon.eMethodSequence.Third)]
	protected void OnUseItemResult(NetworkCommon.Pack_UseItem packet)
	{
		// 아이템 사용 결과(예약도 포함됨)
		if( packet.errCode == NetworkCommon.ErrCode.None )
		{
			bool is_local = Singleton<UserManager>.Instance.IsLocalPlayer(packet.sessionID);
			scriptIngameItem.SetProfileIcon(packet.sessionID, packet.tableID, true);

			if(is_local)
				scriptIngameItem.SetUseBtn(packet.tableID);
		}
		else if(packet.errCode == NetworkCommon.ErrCode.ReservedUseItem)
		{
			bool is_local = Singleton<UserManager>.Instance.IsLocalPlayer(packet.sessionID);
			scriptIngameItem.SetProfileIcon(packet.sessionID, packet.tableID, true);

			if(is_local)
				scriptIngameItem.SetReserveBtn(packet.tableID, true);
		}
	}

	/// <summary>
	/// A successful cancel turns the profile icon off for any player. For the local player it also
	/// turns off the reserve button.
	/// </summary>
	[ProtocolMethod((Nettention.Proud.RmiID)1405, NetworkCommon.eMethodSequence.Third)]
	protected void OnUseItemCancelResult(NetworkCommon.Pack_UseItem packet)
	{
		// 아이템 사용 취소 결과
		if( packet.errCode == NetworkCommon.ErrCode.None )
		{
			bool is_local = Singleton<UserManager>.Instance.IsLocalPlayer(packet.sessionID);
			scriptIngameItem.SetProfileIcon(packet.sessionID, packet.tableID, false);

			if( is_local )
				scriptIngameItem.SetReserveBtn(packet.tableID, false);
		}
	}
}
