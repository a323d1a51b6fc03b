/*
 * Shows the bingo match result popup. Play turns on the root, fills names and boards for the local
 * player in slot 0 and the rival in slot 1, and lights a bingo-line marker for each completed
 * line. It then shows a result panel and plays an animation chosen by the end type. Animation
 * events call the OnAniEvent methods later: they play a grade sound for each lit local marker in
 * turn, play the win or lose voice, and scale up the winner's photo. Clear resets the event
 * counters and the winner, so it has to run before Play is used again.
 */
using UnityEngine;

public class UIObjectBingoGameResult : MonoBehaviour {
	[System.Serializable]
	class ResultData	{
		public GameObject[]	objs;
		public UILabel	labelSub;

		/// <summary>
		/// The label is written only when the panel is switched on; switching a panel off leaves
		/// its old text in place.
		/// </summary>
		public void SetActive(bool is_active, string sub_data = "") {
			for(int i=0, count=objs.Length; i<count; ++i) {
				objs[i].SetActive(is_active);
			}
			if(is_active) {
				labelSub.text = sub_data;
			}
		}
	}

	[System.Serializable]
	class PlayerData {
		public UITexture	texPhoto;
		public UILabel		labelName;
		public Animation	aniPhotoScale;

		public UIObjectBingoScoreProfile 	scriptBingoscore;
	}

	[System.Serializable]
	class BingoResult {
		public GameObject	objBingoLineMe;
		public GameObject 	objBingoLineRival;
	}


	[SerializeField]
	GameObject objSelf;

	[SerializeField]
	Animation aniCtrl;

	[SerializeField]
	ResultData[]	resultData;

	[SerializeField]
	PlayerData[] playerData;

	[SerializeField]
	BingoResult[] bingoResult;


	Player		m_winner = null;
	PlayerData  m_winnerData = null;

	/// <summary>
	/// Index 0 is the full result animation; index 1 is used for draws, no-play endings and
	/// unearned wins.
	/// </summary>
	string[]	ANI_NAME = { "BingoResult", "SetResultNoTrophy" };

	int 		m_nAniEvent = 0;
	int			m_nwincount = 0;

	public void Play(CommonDefines.MatchEndType end_type, Player winner, Player loser) {
		objSelf.SetActive(true);

		SetPlayerData();

		SetSetScores();

		MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.SE_RESULT_POPUP);

		// Slot 0 of resultData is a local win, slot 1 a draw or no play, and slot 2 a rival win;
		// an end type not listed here shows no panel and plays no animation.
		switch(end_type) {
		case CommonDefines.MatchEndType.Draw:
			{
				resultData[1].SetActive(true , "Both of you have used all opportunities.");//Tie
				AniUtility.ResetPlay(aniCtrl, ANI_NAME[1]);
			}
			break;
		case CommonDefines.MatchEndType.NoPlay:
			{
				resultData[1].SetActive(true, "NO PLAY");
				AniUtility.ResetPlay(aniCtrl, ANI_NAME[1]);
			}
			break;
		case CommonDefines.MatchEndType.HasWinner:
			{
				m_winner = winner;

				if(Singleton<UserManager>.Instance.IsLocalPlayer(winner))	{
					m_winnerData = playerData[0];
					
					string sub_value = string.Empty;
					// When the win is unearned, the local winner's panel also shows a quit
					// message.
					if(VolatileMonoSingleton<InGameManager>.Instance_noneCreate.IsUnearnedWin())	{
						sub_value = "YOUR RIVAL HAS QUIT THE GAME";
					}

					resultData[0].SetActive(true, sub_value);
				} else {
					m_winnerData = playerData[1];

					string sub_value = string.Empty;
					resultData[2].SetActive(true, sub_value);
				}
				// An unearned win plays the short animation whichever side won.
				if (VolatileMonoSingleton<InGameManager>.Instance_noneCreate.IsUnearnedWin ()) {
					AniUtility.ResetPlay (aniCtrl, ANI_NAME [1]);
				} else {
					AniUtility.ResetPlay (aniCtrl, ANI_NAME [0]);
				}
			}
			break;
		}
	}


	void SetPlayerData() {
		Player myInfo = Singleton<UserManager>.Instance.LocalUser.playerData;
		playerData[0].labelName.text = myInfo.NickName;
		playerData[0].scriptBingoscore.Load(myInfo);
		playerData[0].scriptBingoscore.UpdateScores(myInfo);

		Player riInfo = Singleton<UserManager>.Instance.RivalUser.playerData;
		playerData[1].labelName.text = riInfo.NickName;
		playerData[1].scriptBingoscore.Load(riInfo);
		playerData[1].scriptBingoscore.UpdateScores(riInfo);
	}

	void SetSetScores() {
		Player myInfo = Singleton<UserManager>.Instance.LocalUser.playerData;
		Player riInfo = Singleton<UserManager>.Instance.RivalUser.playerData;

		int myBingoCount = RulesBingo.GetBingoCount(myInfo);
		int riBingoCount = RulesBingo.GetBingoCount(riInfo);

		// With a bingo count of 2 and five markers, markers 0 and 1 are shown and markers 2 to 4
		// are hidden.
		for(int i=0, count=bingoResult.Length; i < count; ++i) {
			bingoResult[i].objBingoLineMe.SetActive(i < myBingoCount);
			bingoResult[i].objBingoLineRival.SetActive(i < riBingoCount);
		}
	}

	public void Clear() {
		m_winner = null;
		m_winnerData = null;
		m_nAniEvent = 0;
		m_nwincount = 0;

		aniCtrl.Stop();

		for(int i=0, count = resultData.Length; i < count; ++i) {
			resultData[i].SetActive(false, string.Empty);
		}

		for(int i=0, count = playerData.Length; i < count; ++i) {
			playerData[i].scriptBingoscore.Clear();

			AniUtility.Reset(playerData[i].aniPhotoScale);
		}

		objSelf.SetActive(false);
	}



	void OnAniEvent_Ready() {

	}

	void OnAniEvent_ScoreEffs() {
		MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.SE_RESULT_TROPHY);
		// Each event call moves to the next local marker. Only lit markers play a grade sound, and
		// m_nwincount picks that sound in order. With markers 0 and 1 lit, the first two calls
		// play grade sounds 0 and 1, and a third call plays only the trophy sound.
		if(m_nAniEvent < bingoResult.Length && bingoResult[m_nAniEvent].objBingoLineMe.activeSelf){
			MonoSingleton<SoundManager>.Instance.PlaySE(CommonDefines.SOUND_GRADE_SE[m_nwincount]);
			m_nwincount ++;
		}

		++ m_nAniEvent;
	}


	void OnAniEvent_ShowResultText() {
		// The winner is null after a draw or a no-play ending, so no win or lose voice plays.
		if(m_winner == null) {
			return;
		}
		if(Singleton<UserManager>.Instance.IsLocalPlayer(m_winner)) {
			MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.VO_YOUWIN);
			MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.SE_RESULT_WIN);
		} else {
			MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.VO_YOULOSE);
            MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.SE_RESULT_LOSE);
		}
	}

	void OnAniEvent_PhotoScale() {
		// Only a match with a winner sets m_winnerData, so no photo is scaled for other endings.
		if(m_winnerData == null) {
			return;
		}

		AniUtility.ResetPlay(m_winnerData.aniPhotoScale);
	}
}
