/*
 * Builds the two-player PvP in-game panel on top of the item panel. It adds per-team profile
 * widgets, an emoticon menu, per-team emoticon displays and a timeout warning animation. SetData
 * first runs the base setup, which registers the events and stores max fire. It then sets the
 * scope, the UI camera and the round check time, and calls Init last. Init needs an existing
 * InGameManager and seeds the turn display, the entry fees and the emoticons. Server messages 1301
 * and 2002 refresh the local and the rival profile.
 */
using Nettention.Proud;
using NetworkCommon;
using UnityEngine;
using MIMEDOR.Client.Lobby.UI;

public class PanelInGamePvP : PanelInGame 
{
	[SerializeField]
	protected UIObjectProfileIngame[]	scriptProfile;		// 유저 프로필 UI
	[SerializeField]
	private	UIObjectEmoticonMenu		scriptEmoticonMenu;
	[SerializeField]
	protected UIObjectEmoticon[]		scriptEmoticon;

	[SerializeField]
	private Animation		aniTimeoutWarning;

	protected int				m_maxRound;
	protected bool				m_bRoundStarted;



	public override void SetData(
		int				max_round
		, int			max_fire
		, float			check_round_time
		, bool			apply_extra_score_voice)

	{
		base.SetData(
			max_round
			, max_fire
			, check_round_time
			, apply_extra_score_voice);
		UIEffectManager.Instance.ShowScope(null);
		UIEffectManager.Instance.SetUICamera(GetUICam());
		// The round check time is the threshold UpdateTime uses for timeout warnings when it is
		// not the local player's turn.
		SetCheckRoundTime(check_round_time);
		Init (max_round);
	}

	/// <summary>
	/// 배틀 패널에 유저/경쟁자 정보 갱신하는 메서드
	/// </summary>
	protected override void Init(int max_round)
	{
		base.Init (max_round);

		// InGameManager must already exist here, because the non-creating instance is used without
		// a null check.
		VolatileMonoSingleton<InGameManager>.Instance_noneCreate.SetGameTimer(true);

		m_maxRound = max_round;
		m_bRoundStarted = false;

		// 최초 턴 셋팅
		UserData user = Singleton<UserManager>.Instance.LocalUser;
		UserData competitor = Singleton<UserManager>.Instance.RivalUser;
		UserData firstTurn = Singleton<UserManager>.Instance.GetFirstTurnUser();

		// The scope turn is on only when the first-turn user is the same object as the local user.
		UIEffectManager.Instance.SetMyTurn(firstTurn == user);

		// 게임 참가비
		int fee = Singleton<GlobalData>.Instance.entry_fee + Singleton<GlobalData>.Instance.rent_fee;

		// Both players show the same chip amount, which is the entry fee plus the rent fee.
		user.playerData.SetDisplayChip(fee);
		competitor.playerData.SetDisplayChip(fee);

		// 감정표현
		scriptEmoticonMenu.Init( OnClickEmoticonMenu, competitor.playerData.TeamIndex);
		for(int i = 0, max = scriptEmoticon.Length; i < max; ++i)
			scriptEmoticon[i].Clear();
	}

	public override void SetProfileData()
	{
		UserData user = Singleton<UserManager>.Instance.LocalUser;
		UserData competitor = Singleton<UserManager>.Instance.RivalUser;

		UpdateProfileData(user);
		UpdateProfileData(competitor);
	}

	/// <summary>
	/// 유저의 프로필 속성값 갱신하는 메서드
	/// </summary>
	/// <param name="data">유저의 데이터</param>
	protected virtual void UpdateProfileData(UserData data)
	{
		// Profiles are indexed by team index. A data entry whose index is outside the array, such
		// as 2 with two profiles, is skipped.
		if(data.playerData.TeamIndex < 0 || data.playerData.TeamIndex >= scriptProfile.Length)
			return;

		scriptProfile[data.playerData.TeamIndex].SetData(data);
	}

	protected override void Clear()
	{
		m_bRoundStarted = false;

		base.Clear();
		
		for(int i = 0, max = scriptProfile.Length; i < max; ++i)
			scriptProfile[i].Clear();

		scriptEmoticonMenu.Clear(true);
		for(int i = 0, max = scriptEmoticon.Length; i < max; ++i)
			scriptEmoticon[i].Clear();
	}

	protected override void ResetTeamData(PlayRule.RoundInfo roundInfo, Player next_player, int argument)
	{
		base.ResetTeamData(roundInfo, next_player, argument);

		// 프로필 UI에 차례 표시
		for(int i = 0, max = scriptProfile.Length; i < max; ++i)
			scriptProfile[i].SetTurn(next_player);

		m_bRoundStarted = false;
	}

	/// <summary>
	/// 감정 표현 이모션 재생
	/// </summary>
	/// <param name="srl"></param>
	/// <param name="type"></param>
	public virtual void PlayEmoticon(long srl, TableHeader.Enum_Emoticon type)
	{
		// Returns early when the emoticon type has no table row or the serial matches no player.
		// The display slot is chosen by the player's TeamIndex.
		TableHeader.TableHeader_EmoticonData emoticon = Singleton<TableManager>.Instance.GetEmoticonData( type );

		if(emoticon == null)
			return;

		Player player = Singleton<UserManager>.Instance.GetPlayerData(srl);
		if(player == null)
			return;

		CommonDefines.EmoticonStateType state_type = Singleton<UserManager>.Instance.GetEmotionState(srl);

		scriptEmoticon[player.TeamIndex].Activate( state_type, emoticon );
	}


	protected override void OnTimeoutWarning(CommonDefines.TimeoutWarningLevel level)
	{
		base.OnTimeoutWarning(level);

		if( aniTimeoutWarning != null )
		{
			// A None level resets the warning animation. Any other level starts it only if it is
			// not already playing, so repeated warnings don't restart it mid-play.
			if( level == CommonDefines.TimeoutWarningLevel.None )
			{
				AniUtility.Reset( aniTimeoutWarning );
			}
			else
			{
				if( aniTimeoutWarning.isPlaying == false )
				{
					AniUtility.ResetPlay(aniTimeoutWarning);
				}
			}
		}
	}

	void OnClickEmoticonMenu(int type)
	{
		// The emoticon is played locally even when sending is not available. It is sent to the
		// server only in a network game and only when sending is available.
		bool	is_available = Singleton<UserManager>.Instance.IsAvailableSendEmoticon();

		VolatileMonoSingleton<InGameUI>.Instance_noneCreate.PlayEmoticon( Singleton<UserManager>.Instance.LocalUser.ID, type);

		if(VolatileMonoSingleton<InGameManager>.Instance_noneCreate.IsNetPlay()
			&& is_available == true)
		{
			Singleton<MatchNetworkFrame>.Instance.RequestPlayEmoticon(Singleton<UserManager>.Instance.LocalUser.ID, type);
		}
	}


	///////////////////////////////////////////////////////
	/// Server Message 수신처리
	[ProtocolMethod((Nettention.Proud.RmiID)1301, NetworkCommon.eMethodSequence.Third)]
	protected void OnPlayerData()
	{
		// Message 1301 refreshes the local player's profile, and message 2002 refreshes the
		// rival's.
		UpdateProfileData(Singleton<UserManager>.Instance.LocalUser);
	}

	[ProtocolMethod((Nettention.Proud.RmiID)2002, NetworkCommon.eMethodSequence.Third)]
	protected void OnCompetitorData()
	{
		UpdateProfileData(Singleton<UserManager>.Instance.RivalUser);
	}

}
