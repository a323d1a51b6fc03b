using UnityEngine;
using System;
using NetworkCommon;
using TableHeader;

/// <summary>
/// PanelInGame, PanelInGamePVE, PanelInGamePVP
/// 인게임에서 사용하는 UI의 공통 처리 클래스
/// </summary>
public class PanelInGameCommon : UINetPopupPanel 
{
	protected Camera m_UICamera;

	protected int m_nMaxFire;				// 유저/경쟁자가 쏠 수 있는 총 수

	/// <summary>
	/// Zero after Clear, so with no SetCheckRoundTime call an idle turn warns only at time 0 or
	/// below, which still gives None.
	/// </summary>
	float		  m_fCheckRoundTime = 0f;	// 30초 타임 라운드 체크 시간
	private bool  m_bUseExtraScoreVoice	= false;




	/// <summary>
	/// 제어 패널 설정 처리
	/// </summary>
	/// <param name="max_round">최대 세트 수</param>
	/// <param name="max_fire">유저/경쟁자가 쏠 수 있는 총 수</param>
	public virtual void SetData(
		int			max_round
		, int		max_fire
		, float		check_round_time
		, bool		apply_extra_score_voice)

	{
		// 10점 과녁 보이스 추가 이면
		m_bUseExtraScoreVoice = apply_extra_score_voice;

		// 이벤트 설정
		AddEvent();

		// 환경 설정
		UpdateEnv(max_fire);
	}

	/// <summary>
	/// 규칙 업데이트 처리
	/// </summary>
	/// <param name="rule"></param>
	public virtual void SetRule(CommonDefines.PlayRules rule)
	{

	}
	public virtual void SetProfileData()
	{

	}

	protected void SetCheckRoundTime(float time)
	{
		m_fCheckRoundTime = time;
	}
	
	/// <summary>
	/// 타임 워닝 체크
	/// </summary>
	/// <param name="time"></param>
	/// <param name="check_time"></param>
	private void CheckTimeoutWarning(float time, float check_time)
	{
		if(time > check_time) {
			EventManager.ExecuteEvent_TimeoutWarning(CommonDefines.TimeoutWarningLevel.None);
		}
		else {
			if (time <= 0f) {
				EventManager.ExecuteEvent_TimeoutWarning(CommonDefines.TimeoutWarningLevel.None);
				return;
			}

			CommonDefines.TimeoutWarningLevel level = CommonDefines.TimeoutWarningLevel.Level1;

			if (time <= CommonDefines.GetTimeoutWarningDeepRate()) {
				if (Singleton<GlobalData>.Instance.game_mode == CommonDefines.GameMode.PvP_ShootingRace) {
					var data      = TableManager.GetData<TableHeader.TableHeader_CommonConfig>(TableManager.TableType.CommonConfig, "RushCountSoundLevel");
					// int.Parse throws if the RushCountSoundLevel config value is not an integer.
					var sound_min = int.Parse(data.Value1);

					if (Singleton<UserManager>.Instance.LocalUser.playerData.Level < sound_min) {
						level = CommonDefines.TimeoutWarningLevel.Level2;
					}

					if (time <= 1.0f) {			
						if (Singleton<UserManager>.Instance.LocalUser.playerData.Level < sound_min) {
							level = CommonDefines.TimeoutWarningLevel.Level4;
						}
						else {
							level = CommonDefines.TimeoutWarningLevel.Level3;
						}
					}
				}
				else {
					level = CommonDefines.TimeoutWarningLevel.Level2;
				}
			}

			EventManager.ExecuteEvent_TimeoutWarning(level);
		}
	}


	/// <summary>
	/// 환경 정보 갱신하는 메서드
	/// </summary>
	/// <param name="max_fire">유저/경쟁자가 쏠 수 있는 총 수</param>
	public virtual void UpdateEnv(int max_fire)
	{
		m_nMaxFire = max_fire;
	}


	/// <summary>
	/// 화살개수/타임/스코어/설정 '보드 판넬' 의 UI 카메라 처리
	/// UI 객체들이 Row Sprite로 깨졌을 때 UI카메라 설정이 되어 있지 않으면 ,
	/// Row Sprite는 백 프레임 버퍼에 그려지기 때문에 레이어링 순서가 USER 다음에 나오게 됨
	/// 따라서 보드 판넬의 레이어를 기반으로 UI카메라를 찾아서 처리해주도록 함
	/// (Front Frame Buffer에 그려지게 처리)
	/// </summary>
	/// <returns></returns>
	protected Camera GetUICam()
	{
		if(m_UICamera == null)
			m_UICamera = NGUITools.FindCameraForLayer(gameObject.layer);
		
		return m_UICamera;
	}
	



	/// <summary>
	/// Clear runs before ClearEvent, so no event handlers touch fields mid reset; the handlers are
	/// detached after fields reset.
	/// </summary>
	protected override void OnOut()
	{
		base.OnOut ();

		Clear();

		ClearEvent();
	}

	/// <summary>
	/// 현재 라운드, 점수 등 플레이 정보를 보여주고 갱신함
	/// </summary>
	/// <param name="roundInfo"></param>
	/// <param name="next_player"></param>
	public void ActivateData(PlayRule.RoundInfo roundInfo, Player next_player)
	{
		// 팀데이터 셋팅
		ResetTeamData(roundInfo, next_player, m_nMaxFire);

		// 화살 수 설정
		UpdateArrow(m_nMaxFire - next_player.GetFireCount(), m_nMaxFire, roundInfo, next_player);

		// 스코프 활성화 설정
		UIEffectManager.Instance.SetMyTurn(Singleton<UserManager>.Instance.IsLocalPlayer(next_player));

		// 종료 위험 경고(Timer)
		EventManager.ExecuteEvent_TimeoutWarning(CommonDefines.TimeoutWarningLevel.None);
	}

	/// <summary>
	/// 타임 정보 갱신 처리
	/// </summary>
	public virtual void UpdateTime(float time, float rate, bool is_turn) 
	{
		// Outside the player's turn the round timer threshold applies; in the turn the shared
		// warning time applies.
		if(is_turn == false)
			CheckTimeoutWarning(time, m_fCheckRoundTime);
		else
			CheckTimeoutWarning(time, CommonDefines.GetTimeoutWarningTime());
	}


	public virtual void ResetPlayData()
	{

	}


	/// <summary>
	/// score_random_value above 5000 picks the point voice set, otherwise the plain one. Scores of
	/// 10 or more extend the combo, and other positive scores reset it. Combos from 2 up pick a
	/// combo voice first.
	/// </summary>
	protected void PlayScoreSound( ScoreUpdateData data
								 , int             score_random_value )
	{
		// A null data plays nothing at all, not even a clap.
		if( null == data )
			return; 

		// 플레이 유저 정보 가져오기
		Player userData;
		if( Singleton<UserManager>.Instance.IsLocalPlayer(data.shoot_id ) )
			userData = Singleton<UserManager>.Instance.LocalUser.playerData;
		else
			userData = Singleton<UserManager>.Instance.RivalUser.playerData;

		// 타겟이 없으면 효과X
		if( null == data.target_obj )
		{
			userData.ClearComboCount();
		}
		// 0점일 때.
		else if( 0 >= data.score )
		{
			userData.ClearComboCount();
		}
		else
		{
			// The chosen array is indexed by score, so a score of 1 relies on the array having at
			// least two entries.
			AttachedSoundData[] chck_se_datas
				= (5000 < score_random_value)
				? CommonDefines.SOUND_POINTSCORE_SE 
				: CommonDefines.SOUND_SCORE_SE;

			if( 1 < data.score )
			{
				// 가산점 획득 콤보 체크.
				if( 10 <= data.score )
					userData.IncreaseComboCount();
				else
					userData.ClearComboCount();

				// Checked before the plain 10 point case, so a combo voice replaces the X10 wow
				// sound.
				if( 5 <= userData.GetComboCount() )
					MonoSingleton<SoundManager>.Instance.PlaySE( AttachedSoundData.VO_X10POINT_04 );
				else if( 4 == userData.GetComboCount() )
					MonoSingleton<SoundManager>.Instance.PlaySE( AttachedSoundData.VO_X10POINT_03 );
				else if( 3 == userData.GetComboCount() )
					MonoSingleton<SoundManager>.Instance.PlaySE( AttachedSoundData.VO_X10POINT_02 );
				else if( 2 == userData.GetComboCount() )
					MonoSingleton<SoundManager>.Instance.PlaySE( AttachedSoundData.VO_X10POINT_01 );
				else if( 10 == data.score
					&&    CommonDefines.ScoreUpdateArgument.X10 == data.arg )
				{
					// X10만 맞출 경우 '기본 wow' 사운드
					MonoSingleton<SoundManager>.Instance.PlaySE( AttachedSoundData.VO_X10POINT_00 );
				}
				// 점수 숫자 범위 체크. (기본 점수 값으로 간주함.)
				else if( data.score < chck_se_datas.Length )
				{
					if( !m_bUseExtraScoreVoice )
						MonoSingleton<SoundManager>.Instance.PlaySE( chck_se_datas[ data.score ] );
					else
					{
						#region 방지 : 1.중복 사용자 음성파일 참조 2.소스 주석 처리 시, 리소스 참조 연결 끊김.
						// 추가 보이스 사용 시 기존 사운드 대체
						AttachedSoundData      attachedSoundData = chck_se_datas[ data.score ];
						

						switch( attachedSoundData )
						{
						case AttachedSoundData.VO_8POINT:	attachedSoundData = AttachedSoundData.VO_8POINT_EX;		break;	// [ 8점 ]
						case AttachedSoundData.VO_8:		attachedSoundData = AttachedSoundData.VO_8_EX;			break;	// [ Tamat ]
						case AttachedSoundData.VO_9POINT:	attachedSoundData = AttachedSoundData.VO_9POINT_EX;		break;	// [ 9점 ]
						case AttachedSoundData.VO_9:		attachedSoundData = AttachedSoundData.VO_9_EX;			break;	// [ 9점 !! ]
						case AttachedSoundData.VO_10POINT:	attachedSoundData = AttachedSoundData.VO_10POINT_EX;	break;	// [ !! 10점 ]
						case AttachedSoundData.VO_10:		attachedSoundData = AttachedSoundData.VO_10_EX;			break;	// [ 10점. vol 62],

						default : break;
						}
		
						MonoSingleton<SoundManager>.Instance.PlaySE( attachedSoundData );
						#endregion						
					}
				}
				else
					MonoSingleton<SoundManager>.Instance.PlaySE( AttachedSoundData.VO_X10POINT_03 );
			}
			else
			{
				MonoSingleton<SoundManager>.Instance.PlaySE( chck_se_datas[ data.score ] );
			}
		}

		// Claps also play for a miss or a null target, because score 0 or below counts under 5.
		if( 5 >= data.score )
		{
			MonoSingleton<SoundManager>.Instance.PlaySE( AttachedSoundData.SE_ClapSmall );
		}
		else if( 7 >= data.score )
		{
			MonoSingleton<SoundManager>.Instance.PlaySE( AttachedSoundData.SE_ClapNormal );
		}
		else if( 9 >= data.score )
		{
			MonoSingleton<SoundManager>.Instance.PlaySE( AttachedSoundData.SE_ClapMiddle );
		}
		else if( 10 <= data.score )
		{
			MonoSingleton<SoundManager>.Instance.PlaySE( AttachedSoundData.SE_ClapBig );
		}		
	}

	




	/// <summary>
	/// 화살 개수와, 과녁판 Drawing 후 Event Rect 활성화 고려필요.
	/// </summary>
	private void AddEvent()
	{
		EventManager.SetShootEvent( new System.Action<long, ShootData>(  OnShoot), true);
		EventManager.SetHitEvent( new System.Action<HitData>(OnArrowHit), true);
		EventManager.SetScoreEvent( new System.Action<PlayRule.RoundInfo, Player, ScoreUpdateData>(OnUpdateScore), true);
		EventManager.SetRoundScoreEvent( new System.Action<PlayRule.RoundInfo, Player>(OnUpdateRoundScore), true);
		EventManager.SetRoundStartEvent( new System.Action<PlayRule.RoundInfo>(OnRoundStart), true);
		EventManager.SetRoundEndEvent( new System.Action<byte, bool, Player, bool>(OnRoundEnd), true);
		EventManager.SetNextArrowEvent( new System.Action<int>(OnUpdateArrow), true);
		EventManager.SetUpdateDurability( new System.Action(OnUpdateDurability), true);
		EventManager.SetPlayEndEvent( new System.Action<bool, CommonDefines.MatchEndType, Player, Player>(OnPlayEnd), true);
		EventManager.SetPlayStartEvent( new System.Action(OnPlayStart), true);
		EventManager.SetPullEvent( new System.Action<long, bool>(OnPull), true );
		EventManager.SetTimeoutWarning( new System.Action< CommonDefines.TimeoutWarningLevel >( OnTimeoutWarning ), true );
	}

	private void ClearEvent()
	{	
		EventManager.SetShootEvent( new System.Action<long, ShootData>(  OnShoot), false );
		EventManager.SetHitEvent( new System.Action<HitData>(OnArrowHit), false);
		EventManager.SetScoreEvent( new System.Action<PlayRule.RoundInfo, Player, ScoreUpdateData>(OnUpdateScore), false);
		EventManager.SetRoundScoreEvent( new System.Action<PlayRule.RoundInfo, Player>(OnUpdateRoundScore), false);
		EventManager.SetRoundStartEvent( new System.Action<PlayRule.RoundInfo>(OnRoundStart), false);
		EventManager.SetRoundEndEvent( new System.Action<byte, bool, Player, bool>(OnRoundEnd), false);
		EventManager.SetNextArrowEvent( new System.Action<int>(OnUpdateArrow), false);
		EventManager.SetUpdateDurability( new System.Action(OnUpdateDurability), false);
		EventManager.SetPlayEndEvent( new System.Action<bool, CommonDefines.MatchEndType, Player, Player>(OnPlayEnd), false);
		EventManager.SetPlayStartEvent( new System.Action(OnPlayStart), false);
		EventManager.SetPullEvent( new System.Action<long, bool>(OnPull), false );
		EventManager.SetTimeoutWarning( new System.Action< CommonDefines.TimeoutWarningLevel >( OnTimeoutWarning ), false );
	}
	
	protected virtual void OnTimeoutWarning(CommonDefines.TimeoutWarningLevel level)
	{
		UIEffectManager.Instance.ShowTimeoutWarning( level, false );
	}
	
	protected virtual void OnPull(long id, bool is_pull)
	{
	}

	/// <summary>
	/// 화살 발사 이벤트 발생시
	/// </summary>
	/// <param name="shoot_id"></param>
	/// <param name="data"></param>
	private void OnShoot(long shoot_id, ShootData data)
	{
		bool is_mine = Singleton<UserManager>.Instance.IsLocalPlayer(shoot_id);
		Shoot(is_mine);
	}

	/// <summary>
	/// 화살 명중 이벤트 발생시
	/// </summary>
	/// <param name="data"></param>
	void OnArrowHit(HitData data)
	{
		if(data.target != null) {
			Vector3 arrowPos;

			// Without a center transform the raw head position is used as the offset.
			if(data.target.transCenter == null)	// Transform 을 지정 안한경우 화살촉으로 가정
				arrowPos = data.arrow.HeadTrans.position;
			else
				arrowPos = data.arrow.HeadTrans.position - data.target.transCenter.position;

			Player player = Singleton<UserManager>.Instance.GetPlayerData(data.arrow.ShooterID);
			// 팀원의 타겟에 명중했는지 채크하여 포인트 삽입
			if(data.target.CheckTeam(player.TeamIndex)) {
				bool	is_mine = Singleton<UserManager>.Instance.IsLocalPlayer(data.arrow.ShooterID);
				// Offsets are scaled by 2 over size into about -1..1, e.g. x 25 on width 100 gives
				// 0.5.
				AddHit(is_mine, arrowPos.x * 2f / data.target.width, arrowPos.y * 2f / data.target.height );
			}
		}	
	}

	protected virtual void OnUpdateScore(PlayRule.RoundInfo info, Player player, ScoreUpdateData data)
	{
		if( null != player )
		{
			if( null != data )
			{
				if(    Singleton<UserManager>.Instance.IsLocalPlayer( player ) 
					&& 0 == data.score )
				{
					// 진동 : 0점
					Singleton<HapticManager>.Instance.Play( HapticManager.Type.Notification_error );
				}				
			}
		}
	}
	private void OnUpdateRoundScore(PlayRule.RoundInfo info, Player player) 
	{
		// Round score updates carry no shot data, so no haptic plays for them.
		OnUpdateScore( info, player, null );
	}
	protected virtual void OnRoundStart(PlayRule.RoundInfo info)
	{

	}
	protected virtual void OnRoundEnd(byte set_index, bool show_round_result, Player winner, bool ready_to_extend)
	{
		if(show_round_result)
		{
			// 라운드 승리 표시
			CommonDefines.ResultType result_type = CommonDefines.ResultType.Draw;
			if(winner != null) {
				if(Singleton<UserManager>.Instance.IsLocalPlayer(winner) == true)
					result_type = CommonDefines.ResultType.Win;
				else
					result_type = CommonDefines.ResultType.Lose;
			}

			ShowRoundEndEff((int)result_type, set_index, ready_to_extend);
			
			// 사운드 재생
			if(result_type != CommonDefines.ResultType.Draw && result_type != CommonDefines.ResultType.Lose)
				UIEffectManager.Instance.PlaySound(UIEffectManager.AudioClipList.audioRoundEnd);
		}
	}
	protected virtual void ShowRoundEndEff(int type, byte set_index, bool ready_to_extend)
	{

	}

	void OnPlayStart()
	{
		PlayStart();				// PvP, PvE 라운드 시작 처리 호출
	}

	protected virtual void OnPlayEnd(bool show_result, CommonDefines.MatchEndType end_type, Player winner, Player loser)
	{		
		ShowPlayResult(end_type, winner, loser);
	}
	

	void OnUpdateArrow(int count)
	{
		// count is arrows fired; with no round info or next player, overrides must accept nulls.
		UpdateArrow(m_nMaxFire - count, m_nMaxFire, null, null);
	}

	protected virtual void OnUpdateDurability()
	{

	}

	//////////////////////////////////////////////////////////////////////////
	protected virtual void Init(int max_round)
	{
		// PVE에서 사용하는 초기화 처리
	}


	/// <summary>
	/// 인게임 플레이 준비 시작. PvP, PvE 나뉩니다.
	/// </summary>
	protected virtual void PlayStart()
	{
		// PVE에서 사용하는 플레이 시작 처리
	}

	/// <summary>
	/// 화살 발사하면.
	/// </summary>
	/// <param name="is_mine"></param>
	protected virtual void Shoot(bool is_mine)
	{

	}

	/// <summary>
	/// 초기화
	/// </summary>
	protected virtual void Clear()
	{
		m_nMaxFire = 0;
		m_fCheckRoundTime = 0f;

		m_bUseExtraScoreVoice = false;
	}

	/// <summary>
	/// 결과창 팝업 연출
	/// </summary>
	/// <param name="isSuccess"></param>
	protected virtual void PlayFinishAnimation(bool isSuccess)
	{
	

	}

#region Info Update
	protected virtual void ResetTeamData(PlayRule.RoundInfo roundInfo, Player next_player, int argument)
	{

	}

	protected virtual void ShowPlayResult(CommonDefines.MatchEndType end_type, Player winner, Player loser)
	{
		
	}

	protected virtual void UpdateArrow(int curr, int max, PlayRule.RoundInfo roundInfo, Player next_player)
	{

	}

	/// <summary>
	/// 과녁판 이미지 변경에 의한 레이아웃 변경시 마우스 좌표영역 확인하도록 한다.
	/// (보드 이미지의 크기 변경을 해당 도메인 처리에서 고려해줄 필요가 있음.)
	/// </summary>
	/// <param name="my_team"></param>
	/// <param name="rate_x"></param>
	/// <param name="rate_y"></param>
	virtual protected void AddHit(bool my_team, float rate_x, float rate_y)
	{
	}
	
#endregion
	public virtual void SetInputed(bool pressed)
	{

	}

	public virtual void PlayStageIntro()
	{

	}

#region Item Wish
	public virtual void ReadyToShot()
	{

	}

	public virtual void SetNotiReset()
	{

	}

	public virtual void SetItemButtonClear()
	{

	}

	public virtual void SetArrowCount()
	{

	}

	public virtual void ShowLastItem( TableHeader.Enum_ItemType type )
	{
	}
#endregion

}
