/*
 * Shows the end-of-set result panel. Show writes both players' scores for the set, displays one
 * result text, plays a win, lose or draw clip and schedules IvkDelay for the clip's length.
 * IvkDelay hides the panel and passes the extend flag to the callback. While the clip plays, its
 * animation events award trophies on the round score profiles and play sounds.
 */
using System;
using UnityEngine;

public class UIObjectSetEndEff : MonoBehaviour
{
	[SerializeField]
	private Animation aniSetEnd;

	[SerializeField]
	private UILabel labelSetCount;

	[SerializeField]
	private GameObject[] objResultText;

	[SerializeField]
	private UIObjectSetEndEff.PlayerData[] playerData;

	private byte m_setIndex;

	private bool m_bisExtend;

	private Action<bool> m_callback;

	private static string[] SETEND_ANI_NAMES = new string[]
	{
		"RoundResultWin",
		"RoundResultLose",
		"RoundResultDraw"
	};

	public void Clear()
	{
		// Cancels a pending IvkDelay, so a cleared panel does not call back later.
		base.CancelInvoke("IvkDelay");
		for (int i = 0; i < this.objResultText.Length; i++)
		{
			this.objResultText[i].SetActive(false);
		}
		this.m_setIndex = 0;
		this.m_callback = null;
		this.m_bisExtend = false;
		base.gameObject.SetActive(false);
	}

	private void UpdateData(Player player, byte target_set)
	{
		// The label is chosen by TeamIndex, so the playerData slots must be ordered by team index.
		this.playerData[player.TeamIndex].labelScore.text = player.GetScore(target_set).ToString();
	}

	public void Show(int type, byte set_index, Action<bool> callback, bool ready_to_extend)
	{
		this.m_setIndex = set_index;
		this.m_callback = callback;
		this.m_bisExtend = ready_to_extend;
		this.UpdateData(Singleton<UserManager>.Instance.LocalUser.playerData, set_index);
		this.UpdateData(Singleton<UserManager>.Instance.RivalUser.playerData, set_index);
		// The 0-based index is shown 1-based: index 0 shows "SET 1".
		this.labelSetCount.text = string.Format("SET {0}", set_index + 1);
		base.gameObject.SetActive(true);
		for (int i = 0; i < this.objResultText.Length; i++)
		{
			this.objResultText[i].SetActive(false);
		}
		// The result text and sound use the unchanged type. Only the clip choice below is swapped
		// when the local player is not team 0, so a local win on team 1 plays the lose clip.
		this.objResultText[type].SetActive(true);
		switch (type)
		{
		case 0:
			MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.SE_FINALWIN);
			if (Singleton<UserManager>.Instance.LocalUser.playerData.TeamIndex != 0)
			{
				type = 1;
			}
			break;
		case 1:
			MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.SE_FINALLOSE);
			if (Singleton<UserManager>.Instance.LocalUser.playerData.TeamIndex != 0)
			{
				type = 0;
			}
			break;
		}
		string name = UIObjectSetEndEff.SETEND_ANI_NAMES[type];
		AniUtility.ResetPlay(this.aniSetEnd, name);
		// The delay equals the clip length; a 2.5 s clip calls back after 2.5 s.
		float time = this.aniSetEnd[name].length;
		base.Invoke("IvkDelay", time);
	}

	private void IvkDelay()
	{
		base.gameObject.SetActive(false);
		// Passes the extend flag given to Show.
		Utility.SafeInvoke<bool>(this.m_callback, this.m_bisExtend);
	}

	/// <summary>
	/// Animation event handlers. The Update* pair gives one slot the trophy and marks the other
	/// slot as failed; the Draw* pair awards one slot only.
	/// </summary>
	private void OnAniEvent_UpdateMine()
	{
		this.playerData[0].profileScore.PlayGainSetScoreAni(this.m_setIndex, UIObjectRoundScoreProfile.TrophyData.GainState.GainTrophy);
		this.playerData[1].profileScore.PlayGainSetScoreAni(this.m_setIndex, UIObjectRoundScoreProfile.TrophyData.GainState.GainFail);
	}

	private void OnAniEvent_UpdateRival()
	{
		this.playerData[1].profileScore.PlayGainSetScoreAni(this.m_setIndex, UIObjectRoundScoreProfile.TrophyData.GainState.GainTrophy);
		this.playerData[0].profileScore.PlayGainSetScoreAni(this.m_setIndex, UIObjectRoundScoreProfile.TrophyData.GainState.GainFail);
	}

	private void OnAniEvent_DrawMine()
	{
		this.playerData[0].profileScore.PlayGainSetScoreAni(this.m_setIndex, UIObjectRoundScoreProfile.TrophyData.GainState.GainTrophy);
	}

	private void OnAniEvent_DrawRival()
	{
		this.playerData[1].profileScore.PlayGainSetScoreAni(this.m_setIndex, UIObjectRoundScoreProfile.TrophyData.GainState.GainTrophy);
	}

	private void OnAniEvent_AppearTrophy()
	{
		MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.SE_SETRESULT_TROPHY_APPEAR);
	}

	private void OnAniEvent_GetTrophySE()
	{
		MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.SE_SETRESULT_TROPHY_GET);
	}

	/// <summary>
	/// Serializable so each slot's label and profile can be assigned in the inspector.
	/// </summary>
	[Serializable]
	private class PlayerData
	{
		public UILabel labelScore;

		public UIObjectRoundScoreProfile profileScore;
	}
}
