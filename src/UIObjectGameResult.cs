/*
 * Shows the end-of-match result: the local player's and rival's names, trophy counts, a
 * special-case banner, a result animation, and win or lose sounds, all chosen from the match end
 * type and who won. Clear hides every banner, empties names and trophies, stops the animation and
 * hides the panel. Play only turns banners and trophies on, so those from an earlier Play remain
 * until Clear runs.
 */
using UnityEngine;

public class UIObjectGameResult : MonoBehaviour
{
	[SerializeField] private GameObject objSelf;
	[SerializeField] private Animation aniCtrl;
	[SerializeField] private AudioClip audioWin;
	[SerializeField] private AudioClip audioLose;
	[SerializeField] private AudioClip audioWinSE;
	[SerializeField] private AudioClip audioLoseSE;

	[SerializeField] private GameObject[] objDrawDisplay;
	[SerializeField] private PlayerData[] playerData;

	/// <summary>
	/// Clip names are picked by fixed index in Play: 0 normal win, 1 rival-out win (also used for
	/// an extended-mode win), 2 normal loss, 3 draw, 4 no-play draw, 5 shootoff loss.
	/// </summary>
	private static string[] ANI_NAME = {"SetResultWin", "SetResultWinRivalOut", "SetResultLose", "SetResultDraw", "SetResultDrawNoplay", "SetResultWinShootoffLose"};
	/// <summary>
	/// These values index objDrawDisplay, so the banners must be assigned in this order.
	/// </summary>
	private enum DrawDisplayType
	{
		QuitUser = 0,
		NoPlay,
		ShootoffWin,
		ShootoffLose,
	}

	[System.Serializable]
	private class PlayerData
	{
		public UILabel labelName;
		public GameObject[] objTrophy;

		public void Clear()
		{
			labelName.text = string.Empty;
			for (int i = 0, max = objTrophy.Length; i < max; ++i)
			{
				objTrophy[i].SetActive(false);
			}	
		}

		/// <summary>
		/// Turns on the first score trophies. For example, score 2 with five trophies shows
		/// trophies 0 and 1; a score at or above the trophy count shows all of them.
		/// </summary>
		public void SetScore(int score)
		{
			for (int i = 0, max = objTrophy.Length; i < max; ++i)
			{
				objTrophy[i].SetActive(i < score ? true : false);
			}
		}
	}

	public void Play(CommonDefines.MatchEndType end_type, Player winner, Player loser)
	{
		objSelf.SetActive(true);
		// Row 0 is always the local player and row 1 the rival.
		playerData[0].labelName.text = Singleton<UserManager>.Instance.LocalUser.playerData.NickName;
		playerData[1].labelName.text = Singleton<UserManager>.Instance.RivalUser.playerData.NickName;

		// End types not handled here only set the names.
		switch (end_type)
		{
		case CommonDefines.MatchEndType.Draw:
			// In a draw the winner argument fills row 0 and the loser row 1, whichever of them is
			// local.
			playerData[0].SetScore(winner.GetTotalScore());
			playerData[1].SetScore(loser.GetTotalScore());
			AniUtility.ResetPlay(aniCtrl, ANI_NAME[3]);
			break;
		case CommonDefines.MatchEndType.NoPlay:
			objDrawDisplay[1].SetActive(true);
			AniUtility.ResetPlay(aniCtrl, ANI_NAME[4]);
			break;
		case CommonDefines.MatchEndType.HasWinner:
			// For a local win, an unearned win is checked before extended mode. A normal win shows
			// five trophies for the local player and none for the rival.
			if(Singleton<UserManager>.Instance.IsLocalPlayer(winner) == true)
			{
				if(VolatileMonoSingleton<InGameManager>.Instance_noneCreate.IsUnearnedWin() == true)
				{
					objDrawDisplay[(int)DrawDisplayType.QuitUser].SetActive(true);
					AniUtility.ResetPlay(aniCtrl, ANI_NAME[1]);
				}
				else
				{
					if(VolatileMonoSingleton<InGameManager>.Instance_noneCreate.IsExtendedMode() == false)
					{
						playerData[0].SetScore(5);
						playerData[1].SetScore(0);

						AniUtility.ResetPlay(aniCtrl, ANI_NAME[0]);
					}
					else
					{
						objDrawDisplay[(int)DrawDisplayType.ShootoffWin].SetActive(true);
						// An extended-mode win reuses the rival-out clip together with the
						// shootoff-win banner.
						AniUtility.ResetPlay(aniCtrl, ANI_NAME[1]);
					}
				}

				MonoSingleton<SoundManager>.Instance.PlaySE(audioWinSE);
				MonoSingleton<SoundManager>.Instance.PlaySE(audioWin);
			}
			else
			{
				if(VolatileMonoSingleton<InGameManager>.Instance_noneCreate.IsExtendedMode() == false)
				{
					playerData[0].SetScore(0);
					playerData[1].SetScore(5);
					AniUtility.ResetPlay(aniCtrl, ANI_NAME[2]);
				}
				else
				{
					objDrawDisplay[(int)DrawDisplayType.ShootoffLose].SetActive(true);
					AniUtility.ResetPlay(aniCtrl, ANI_NAME[5]);
				}

				MonoSingleton<SoundManager>.Instance.PlaySE(audioLoseSE);
				MonoSingleton<SoundManager>.Instance.PlaySE(audioLose);
			}
			break;
		}
	}

	public void Clear()
	{
		for (int i = 0, max = objDrawDisplay.Length; i < max; ++i)
		{
			objDrawDisplay[i].SetActive(false);
		}

		for (int i = 0, max = playerData.Length; i < max; ++i)
		{
			playerData[i].Clear();
		}

		aniCtrl.Stop();
		objSelf.SetActive(false);
	}
}
