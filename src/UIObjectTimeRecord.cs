/*
 * Shows the player's challenge time-attack status: no record, a run in progress, cleared with a
 * rank, or cleared without one, plus a countdown to the ranking reset. SetData picks the state
 * from the local challenge history and the ranking data. It then finds the latest challenge
 * period's end time and starts a per-frame coroutine. That coroutine updates the reset countdown
 * and, while a run is in progress, the elapsed run time. SetData overwrites the stored coroutine
 * handle without stopping a running one, so calling Clear before each SetData keeps a single timer
 * running.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using TableHeader;
using I2.Loc;
using NetworkCommon;

public class UIObjectTimeRecord : MonoBehaviour
{
	#region Member variables

	[SerializeField]
	private GameObject objRecordNone;
	[SerializeField]
	private GameObject objRecording;
	[SerializeField]
	private GameObject objRecordClear;
	[SerializeField]
	private GameObject objRecordClearNoneRank;

	[SerializeField]
	private UILabel labelResetAfter;
	[SerializeField]
	private UILabel labelRanking;
	[SerializeField]
	private UILabel labelNonRanking;
	[SerializeField]
	private UILabel labelTimer;
	[SerializeField]
	private UILabel labelBestRecording;

	/// <summary>
	/// True only in the in-progress state; it gates the elapsed-time display in StatusTimer.
	/// </summary>
	private bool m_bRanking = false;

	/// <summary>
	/// End of the latest challenge ranking period; it stays default when no period is found, which
	/// turns off the reset countdown.
	/// </summary>
	private DateTime m_date;
	private int m_period;

	private Coroutine m_coStatusTimer;

	#endregion

	#region Unity event/method

	void Awake()
	{
	}

	public void Clear()
	{
		if( m_coStatusTimer != null )
		{
			StopCoroutine( m_coStatusTimer );
			m_coStatusTimer = null;
		}
	}

	public void SetData()
	{
		// All four state objects are hidden first, so only the branch below decides what shows.
		objRecordNone.SetActive( false );
		objRecording.SetActive( false );
		objRecordClear.SetActive( false );
		objRecordClearNoneRank.SetActive(false);

		var data = Singleton<UserManager>.Instance.LocalUser.SingleHistories.Find( r=>r.Type == Enum_SinglePlayType.Challenge );
		if( data == null )
		{
			m_bRanking = false;

			objRecordNone.SetActive(true);
		}
		else if( data.GetChallengeAllClear() == true )
		{
			m_bRanking = false;
			
			var user_list = Singleton<RankingManager>.Instance.GetRankData(Enum_RankingType.Challenge);
			
			var _isFound = false;
			// Scans the challenge ranking for the local session; the list index plus one is the
			// displayed rank, for example index 0 shows "# 1".
			for (int i = 0, max_i = user_list.Count; i < max_i; ++i)
			{
				if (user_list[i].SessionID == Singleton<UserManager>.Instance.LocalUser.playerData.SessionID)
				{
					objRecordClear.SetActive(true);
					
					_isFound = true;

					if( labelRanking != null ) labelRanking.text = string.Format("[FE9D72]{0}[-] # {1}", LocalizationManager.GetTermTranslation("TimeAttackInfo_MyRank"), i + 1);
				}
			}

			if (_isFound == false)
			{
				objRecordClearNoneRank.SetActive(true);

				var my_data = Singleton<RankingManager>.Instance.GetMyItem( Enum_RankingType.Challenge, Singleton<RankingManager>.Instance.GetPeriodKeyFromProperty( Enum_RankingType.Challenge ) );
				// The record label is only set when the player's ranking item exists.
				if( my_data != null )
				{
					// The clear time is stored in ticks and formatted through a TimeSpan.
					var	ts = new TimeSpan( my_data.GetCallengeClearTicks() );
					if( labelNonRanking != null ) labelNonRanking.text = string.Format( "{0} {1}", LocalizationManager.GetTermTranslation("TimeAttackInfo_MyRecord"), Singleton<GlobalData>.Instance.GetChallengeRecordTime( ts ) );
				}
			}
		}
		else if( data.GetChallengeNoneClear() == true )
		{
			m_bRanking = false;

			objRecordNone.SetActive( true );
		}
		else
		{
			m_bRanking = true;

			objRecording.SetActive( true );
		}

		this.SetMDate();

		m_coStatusTimer = this.StartCoroutine( StatusTimer() );
	}

	public void SetBestRecoring()
	{
		if( labelBestRecording == null ) return;

		var my_data = Singleton<RankingManager>.Instance.GetMyItem( Enum_RankingType.Challenge, Singleton<RankingManager>.Instance.GetPeriodKeyFromProperty( Enum_RankingType.Challenge ) );

		// A stored tick count of 0 or less counts as no best record.
		if( my_data != null && my_data.PreviousClearTick > 0 )
		{
			var ts = new TimeSpan( my_data.PreviousClearTick );
			
			labelBestRecording.text = string.Format( "[FE9D72]{0}[-] {1}", LocalizationManager.GetTermTranslation("TimeAttack_BestRecord"), Singleton<GlobalData>.Instance.GetChallengeRecordTime( ts ) );
		}
		else
		{
			labelBestRecording.text = LocalizationManager.GetTermTranslation("TImeAttack_RecordNone");
		}
	}

	private void SetMDate()
	{
		var rank_property = Singleton<RankingManager>.Instance.GetRankProperty();
		m_period = 0;

		for( int i = 0, max_i = rank_property.Count; i < max_i; ++i )
		{
			if( rank_property[ i ].rankType != Enum_RankingType.Challenge ) continue;
			// Keeps the challenge entry with the highest period number; for example, with periods
			// 3 and 5 the end date of period 5 is used. Entries with period 0 or below are never
			// chosen.
			if( rank_property[ i ].periodNumber <= m_period ) continue;

			{
				var data = rank_property[i];
				m_period = data.periodNumber;
				m_date = new DateTime( data.endDateTicks );
			}
		}
	}

	private IEnumerator StatusTimer()
	{
		// The ranking item is fetched once when the coroutine starts, so later ranking changes are
		// only seen after SetData runs again.
		var my_data = Singleton<RankingManager>.Instance.GetMyItem( Enum_RankingType.Challenge, Singleton<RankingManager>.Instance.GetPeriodKeyFromProperty( Enum_RankingType.Challenge ) );

		while( true )
		{
			// Reset
			if( m_date != default(DateTime) && labelResetAfter != null )
			{
				var ts = new TimeSpan( m_date.Ticks - Singleton<GlobalData>.Instance.GetServerTime().Ticks );

				// Past the end time the countdown shows zero instead of a negative span.
				if( ts.TotalSeconds <= 0 )
				{
					labelResetAfter.text = LocalizationManager.GetTermTranslation("RankingChallenge_Popup_ResetAfter") + " " + Singleton<GlobalData>.Instance.GetChallengeRecordTime( new TimeSpan(0) );
				}
				else
				{
					labelResetAfter.text = LocalizationManager.GetTermTranslation("RankingChallenge_Popup_ResetAfter") + " " + Singleton<GlobalData>.Instance.GetChallengeRecordTime( ts );
				}
			}

			// Ranking Timer
			if( m_bRanking == true && my_data != null )
			{
				var ts = new TimeSpan( Singleton<GlobalData>.Instance.GetServerTime().Ticks - my_data.GetStartTimeTicks() );

				// A missing start time, or a start after the current server time, falls back to
				// the no-record view.
				if( my_data.GetStartTimeTicks() <= 0 || ts.TotalSeconds <= 0 )
				{
					objRecordNone.SetActive(true);
					objRecording.SetActive(false);
				}
				else
				{
					objRecordNone.SetActive(false);
					objRecording.SetActive(true);
					
					if( labelTimer != null ) labelTimer.text = string.Format( "[FE9D72]{0}[-] {1}", LocalizationManager.GetTermTranslation("TimeAttackInfo_MyStatus"), Singleton<GlobalData>.Instance.GetChallengeRecordTime( ts ) );
				}
			}

			// Runs once per frame until Clear stops it or the object is deactivated.
			yield return null;
		}
	}
	#endregion
}
