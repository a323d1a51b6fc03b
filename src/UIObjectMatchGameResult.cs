/*
 * Plays the end-of-match result popup. Play fills both player cards and the per-set score table,
 * then shows a win, draw or lose banner and starts one of three result animations. The OnAniEvent_
 * handlers and OnTrophyEvent then work from the state Play leaves behind: each ScoreEffs call
 * steps m_aniCount one set forward and adds to the trophy tallies, and OnTrophyEvent writes those
 * tallies to the labels. Clear resets the counters and hides everything so the popup can be played
 * again.
 */
using System;
using System.Collections;
using UnityEngine;

public class UIObjectMatchGameResult : MonoBehaviour
{
	[Serializable]
	private class ResultData
	{
		public GameObject[] objs;

		public UILabel labelSub;

		public Transform transBG;

		/// <summary>
		/// On activation, the background is mirrored by team: team 0 gets scale.x 1 and any other
		/// team gets -1. The default team_index of -1 leaves the scale unchanged. Deactivating
		/// leaves labelSub untouched.
		/// </summary>
		public void SetActive(bool is_active, int team_index = -1, string sub_data = "")
		{
			for (int i = 0; i < objs.Length; i++)
			{
				objs[i].SetActive(is_active);
			}
			if (is_active)
			{
				labelSub.text = sub_data;
				if (transBG != null && team_index >= 0)
				{
					Vector3 localScale = transBG.localScale;
					localScale.x = (team_index == 0) ? 1f : -1f;
					transBG.localScale = localScale;
				}
			}
		}
	}

	[Serializable]
	private class PlayerData
	{
		public UITexture texPhoto;

		public AssetImageLoader loaderFlag;

		public UILabel labelName;

		public UISprite sprProfile;

		public Animation aniPhotoScale;

		public Animation aniTrophy;

		public UILabel labelTrophy;

		public UILabel labelShootoffDistance;
	}

	[Serializable]
	private class SetResult
	{
		public UILabel labelScoreMe;

		public UILabel labelScoreRival;
	}

	[SerializeField]
	private GameObject objSelf;

	[SerializeField]
	private Animation aniCtrl;

	[SerializeField]
	private ResultData[] resultData;

	[SerializeField]
	private PlayerData[] playerData;

	[SerializeField]
	private SetResult[] setResult;

	[SerializeField]
	private Animation aniShootOffResult;

	private Player m_winner;

	private int m_aniCount;

	private int m_playedSetCount;

	private bool m_isExtendMode;

	private int m_summedTrophy1;

	private int m_summedTrophy2;

	/// <summary>
	/// Indexed as 0 and 1 for a normal win depending on how many sets were played, and 2 for draws,
	/// no-play results and unearned wins.
	/// </summary>
	private string[] ANI_NAME = new string[3] { "SetResult", "SetResult2", "SetResultNoTrophy" };

	private string[] PROFILE_BG_NAME = new string[2] { "ProfileBackBlue", "ProfileBackRed" };

	private string[] ANI_SHOOTOFF_NAME = new string[2] { "ShootOffResultInfoWin", "ShootOffResultInfoLose" };

	private Color WINNER_COLOR = new Color(247f / 255f, 203f / 255f, 0f);

	private Color LOSER_COLOR = Color.white;

	public void Play(CommonDefines.MatchEndType end_type, Player winner, Player loser, bool is_extendmode)
	{
		m_isExtendMode = is_extendmode;
		objSelf.SetActive(true);
		aniShootOffResult.gameObject.SetActive(false);

	    // With no winner, -1 makes SetSetScores show every set as "-".
	    if (winner == null)
	        m_playedSetCount = -1;
        else
	        m_playedSetCount = winner.GetLastSetIndex();

		// Cards and set scores are filled before any animation starts, because the animation
		// handlers read the same players' scores.
		SetPlayerData();
		SetSetScores();
		if (winner != null && Singleton<UserManager>.Instance.IsLocalPlayer(winner))
		{
			PlayGameManager.Instance.AchievementIncrement(PlayGameManager.eAchievementEvent.WinClassic);
		}
		MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.SE_RESULT_POPUP);
		switch (end_type)
		{
		case CommonDefines.MatchEndType.Draw:
			MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.SE_ClapSmall);
			// resultData[1] is the banner for draw and no-play. resultData[0] is shown when the
			// local player wins and resultData[2] when the local player loses.
			resultData[1].SetActive(true, Singleton<UserManager>.Instance.LocalUser.playerData.TeamIndex);
			AniUtility.ResetPlay(aniCtrl, ANI_NAME[2]);
			break;
		case CommonDefines.MatchEndType.NoPlay:
			MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.SE_ClapSmall);
			resultData[1].SetActive(true, Singleton<UserManager>.Instance.LocalUser.playerData.TeamIndex, I2.Loc.LocalizationManager.GetTermTranslation("IngameResult_NoPlay"));
			AniUtility.ResetPlay(aniCtrl, ANI_NAME[2]);
			break;
		// This branch dereferences winner, so HasWinner needs a non-null winner. m_winner is set
		// only here; Draw and NoPlay keep whatever value was stored before, and Clear resets it to
		// null.
		case CommonDefines.MatchEndType.HasWinner:
		{
			MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.SE_BRONZEMEDALCROWD);
			m_winner = winner;
			if (Singleton<UserManager>.Instance.IsLocalPlayer(winner))
			{
				string sub_data = string.Empty;
				if (VolatileMonoSingleton<InGameManager>.Instance_noneCreate.IsUnearnedWin())
				{
					sub_data = I2.Loc.LocalizationManager.GetTermTranslation("IngameResult_Quit");
				}
				else if (VolatileMonoSingleton<InGameManager>.Instance_noneCreate.IsExtendedMode())
				{
					sub_data = I2.Loc.LocalizationManager.GetTermTranslation("IngameResult_ShootOffWin");
				}
				resultData[0].SetActive(true, winner.TeamIndex, sub_data);
			}
			else
			{
				string sub_data2 = string.Empty;
				if (VolatileMonoSingleton<InGameManager>.Instance_noneCreate.IsExtendedMode())
				{
					sub_data2 = I2.Loc.LocalizationManager.GetTermTranslation("IngameResult_ShootOffLose");
				}
				// With teams 0 and 1, 1 - winner.TeamIndex gives the loser's team, so the banner
				// faces the local player's side.
				resultData[2].SetActive(true, 1 - winner.TeamIndex, sub_data2);
			}
			playerData[winner.TeamIndex].sprProfile.gameObject.SetActive(true);
			if (VolatileMonoSingleton<InGameManager>.Instance_noneCreate.IsUnearnedWin())
			{
				AniUtility.ResetPlay(aniCtrl, ANI_NAME[2]);
			}
			else
			{
				// A last set index below 2 selects ANI_NAME[1]; otherwise ANI_NAME[0] is used. For
				// example, a last index of 1 gives "SetResult2" and a last index of 2 gives
				// "SetResult".
				int num = (m_playedSetCount < 2) ? 1 : 0;
				AniUtility.ResetPlay(aniCtrl, ANI_NAME[num]);
			}
			break;
		}
		}
		VolatileMonoSingleton<InGameManager>.Instance_noneCreate.GetFieldManger.ClearEnvSounds();
	}

	private void SetPlayerData()
	{
		// Trophy labels start at zero; OnTrophyEvent later writes the tallies.
		this.playerData[0].labelTrophy.text = "0";
		this.playerData[1].labelTrophy.text = "0";
		Player playerData = Singleton<UserManager>.Instance.LocalUser.playerData;
		// The card is picked by TeamIndex, not by local or rival. The local player always gets the
		// first background name and the rival the second.
		PlayerData playerData2 = this.playerData[playerData.TeamIndex];
		playerData2.labelName.text = playerData.NickName;
		playerData2.sprProfile.spriteName = PROFILE_BG_NAME[0];
		string flagResName = ResourceManager.GetFlagResName(playerData.Country);
		playerData2.loaderFlag.SetUIImage(ResourceManager.ObjType.NationalFlag, flagResName);
		// A default image is set first so the card has a photo even if the branches below change
		// nothing.
		playerData2.texPhoto.mainTexture = MonoSingleton<ResourceManager>.Instance.GetDefaultProfileImg(playerData.NickName, playerData.AILevel > 0);
		if (playerData.AILevel > 0)
		{
			if (!string.IsNullOrEmpty(playerData.FBUserID))
			{
				int index = 1;
				// AI players with an id get default profile image 1 or 2 based on the id length's
				// parity. For example, a length of 10 gives 2 and a length of 7 gives 1.
				if (playerData.FBUserID.Length % 2 == 0)
				{
					index = 2;
				}
				playerData2.texPhoto.mainTexture = MonoSingleton<ResourceManager>.Instance.GetDefaultImage(ResourceManager.ObjType.Profile, index);
			}
		}
		else if (!string.IsNullOrEmpty(playerData.FBUserID))
		{
			// Human players with an id have their photo downloaded asynchronously, and it replaces
			// the default when it arrives.
			StartCoroutine(doLoad(playerData2, playerData));
		}
		ushort lastShootoffDistance = playerData.LastShootoffDistance;
		// ushort.MaxValue marks a player with no shootoff distance, which is shown as "-". Any
		// other value is converted and shown with two decimals.
		if (lastShootoffDistance != ushort.MaxValue)
		{
			playerData2.labelShootoffDistance.text = $"{CommonDefines.GetShootoffDistance(lastShootoffDistance):F2}";
		}
		else
		{
			playerData2.labelShootoffDistance.text = "-";
		}
		playerData = Singleton<UserManager>.Instance.RivalUser.playerData;
		playerData2 = this.playerData[playerData.TeamIndex];
		playerData2.labelName.text = playerData.NickName;
		playerData2.sprProfile.spriteName = PROFILE_BG_NAME[1];
		flagResName = ResourceManager.GetFlagResName(playerData.Country);
		playerData2.loaderFlag.SetUIImage(ResourceManager.ObjType.NationalFlag, flagResName);
		playerData2.texPhoto.mainTexture = MonoSingleton<ResourceManager>.Instance.GetDefaultProfileImg(playerData.NickName, playerData.AILevel > 0);
		if (playerData.AILevel > 0)
		{
			if (!string.IsNullOrEmpty(playerData.FBUserID))
			{
				int index2 = 1;
				if (playerData.FBUserID.Length % 2 == 0)
				{
					index2 = 2;
				}
				playerData2.texPhoto.mainTexture = MonoSingleton<ResourceManager>.Instance.GetDefaultImage(ResourceManager.ObjType.Profile, index2);
			}
		}
		else if (!string.IsNullOrEmpty(playerData.FBUserID))
		{
			StartCoroutine(doLoad(playerData2, playerData));
		}
		lastShootoffDistance = playerData.LastShootoffDistance;
		if (lastShootoffDistance != ushort.MaxValue)
		{
			playerData2.labelShootoffDistance.text = $"{CommonDefines.GetShootoffDistance(lastShootoffDistance):F2}";
		}
		else
		{
			playerData2.labelShootoffDistance.text = "-";
		}
	}

	private IEnumerator doLoad(PlayerData targetData, Player target)
	{
		// Waits one frame at a time until the cache is ready before starting the download.
		while (!Caching.ready)
		{
			yield return null;
		}
		WWW www = new WWW("http://graph.facebook.com/v2.7/" + target.FBUserID + "/picture?g&width=128&height=128");
		yield return www;
		// On a download error, the default photo set earlier stays.
		if (string.IsNullOrEmpty(www.error))
		{
			targetData.texPhoto.mainTexture = www.texture;
		}
	}

	private void SetSetScores()
	{
		Player player;
		Player player2;
		// player is always team 0 and player2 team 1, so labelScoreMe shows team 0's column and
		// labelScoreRival team 1's, whichever side is local.
		if (Singleton<UserManager>.Instance.LocalUser.playerData.TeamIndex == 0)
		{
			player = Singleton<UserManager>.Instance.LocalUser.playerData;
			player2 = Singleton<UserManager>.Instance.RivalUser.playerData;
		}
		else
		{
			player = Singleton<UserManager>.Instance.RivalUser.playerData;
			player2 = Singleton<UserManager>.Instance.LocalUser.playerData;
		}
		for (int i = 0; i < setResult.Length; i++)
		{
			int score = player.GetScore((byte)i);
			int score2 = player2.GetScore((byte)i);
			// Only sets up to the last played index show numbers. With m_playedSetCount 1, sets 0
			// and 1 show scores and later sets show "-".
			if (i <= m_playedSetCount)
			{
				setResult[i].labelScoreMe.text = score.ToString();
				setResult[i].labelScoreRival.text = score2.ToString();
				// A tied set colors both scores as winners.
				if (score == score2)
				{
					setResult[i].labelScoreMe.color = WINNER_COLOR;
					setResult[i].labelScoreRival.color = WINNER_COLOR;
				}
				else if (score > score2)
				{
					setResult[i].labelScoreMe.color = WINNER_COLOR;
					setResult[i].labelScoreRival.color = LOSER_COLOR;
				}
				else
				{
					setResult[i].labelScoreMe.color = LOSER_COLOR;
					setResult[i].labelScoreRival.color = WINNER_COLOR;
				}
			}
			else
			{
				setResult[i].labelScoreMe.text = "-";
				setResult[i].labelScoreRival.text = "-";
				setResult[i].labelScoreMe.color = LOSER_COLOR;
				setResult[i].labelScoreRival.color = LOSER_COLOR;
			}
		}
	}

	public void Clear()
	{
		m_aniCount = 0;
		m_winner = null;
		m_isExtendMode = false;
		// Both tallies must restart at zero because ScoreEffs only ever increments them.
		m_summedTrophy1 = (m_summedTrophy2 = 0);
		aniCtrl.Stop();
		for (int i = 0; i < resultData.Length; i++)
		{
			resultData[i].SetActive(false);
		}
		for (int j = 0; j < playerData.Length; j++)
		{
			playerData[j].sprProfile.gameObject.SetActive(false);
			playerData[j].loaderFlag.Clear();
		}
		aniShootOffResult.Stop();
		aniShootOffResult.gameObject.SetActive(false);
		objSelf.SetActive(false);
		StopCoroutine("doLoad");
	}

	/// <summary>
	/// Does nothing after a draw or no-play, when m_winner is null.
	/// </summary>
	private void PlayPhotoScaleAni()
	{
		if (!(m_winner == null))
		{
			AniUtility.ResetPlay(playerData[m_winner.TeamIndex].aniPhotoScale);
		}
	}

	private void OnAniEvent_Ready()
	{
	}

	private void OnAniEvent_ScoreEffs()
	{
		// Each call handles the next set in order. Calls beyond the last played set only advance
		// m_aniCount.
		if (m_aniCount <= m_playedSetCount)
		{
			Player player;
			Player player2;
			if (Singleton<UserManager>.Instance.LocalUser.playerData.TeamIndex == 0)
			{
				player = Singleton<UserManager>.Instance.LocalUser.playerData;
				player2 = Singleton<UserManager>.Instance.RivalUser.playerData;
			}
			else
			{
				player = Singleton<UserManager>.Instance.RivalUser.playerData;
				player2 = Singleton<UserManager>.Instance.LocalUser.playerData;
			}
			int score = player.GetScore((byte)m_aniCount);
			int score2 = player2.GetScore((byte)m_aniCount);
			// A tie gives a trophy to both teams. Otherwise the higher score wins it;
			// m_summedTrophy1 and playerData[0] belong to team 0. For example, 30 against 28 in
			// set 0 gives m_summedTrophy1 = 1.
			if (score == score2)
			{
				m_summedTrophy1++;
				m_summedTrophy2++;
				AniUtility.ResetPlay(playerData[0].aniTrophy);
				AniUtility.ResetPlay(playerData[1].aniTrophy);
			}
			else if (score > score2)
			{
				m_summedTrophy1++;
				AniUtility.ResetPlay(playerData[0].aniTrophy);
			}
			else
			{
				m_summedTrophy2++;
				AniUtility.ResetPlay(playerData[1].aniTrophy);
			}
			// The grade sound is indexed by set number, so SOUND_GRADE_SE needs an entry for every
			// set that can be played.
			MonoSingleton<SoundManager>.Instance.PlaySE(CommonDefines.SOUND_GRADE_SE[m_aniCount]);
			MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.SE_RESULT_TROPHY);
		}
		m_aniCount++;
	}

	private void OnAniEvent_ShowShootOffResult()
	{
		// Only acts in extended mode and then reads m_winner.TeamIndex, so a winner must have been
		// set. Team 0 plays the first name and team 1 the second.
		if (m_isExtendMode)
		{
			aniShootOffResult.gameObject.SetActive(true);
			int teamIndex = m_winner.TeamIndex;
			AniUtility.ResetPlay(aniShootOffResult, ANI_SHOOTOFF_NAME[teamIndex]);
		}
	}

	private void OnAniEvent_ShowResultText()
	{
		if (m_winner == null)
		{
			MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.VO_DRAW);
		}
		else if (Singleton<UserManager>.Instance.IsLocalPlayer(m_winner))
		{
			MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.VO_YOUWIN);
			MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.SE_RESULT_WIN);
			MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.SE_GOLDMEDALCROWD);
		}
		else
		{
			MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.VO_YOULOSE);
			MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.SE_RESULT_LOSE);
			MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.SE_SET_CROWD_DRAW);
		}
	}

	private void OnAniEvent_PhotoScale()
	{
		if (!(m_winner == null))
		{
			AniUtility.ResetPlay(playerData[m_winner.TeamIndex].aniPhotoScale);
		}
	}

	/// <summary>
	/// Shows the running tallies; this is the only place after Play where the trophy labels change.
	/// </summary>
	private void OnTrophyEvent()
	{
		playerData[0].labelTrophy.text = m_summedTrophy1.ToString();
		playerData[1].labelTrophy.text = m_summedTrophy2.ToString();
	}
}
