/*
 * In-match scoreboard that maps each Player to the profile slot at its TeamIndex. An animated
 * score change holds back the new total until the effect calls OnScoreEffEnd, which SetData
 * registers, or until UpdateRound flushes it. In shootoff mode the slot shows the last shootoff
 * distance and is updated at once. UpdateScore ignores players not registered by SetData.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIObjectMatchRoundScoreBoard : MonoBehaviour
{
	[SerializeField]
	private UIObjectRoundScoreProfile[] scores;

	[SerializeField]
	private UILabel labelRound;

	[SerializeField]
	private UISprite sprTimer;

	[SerializeField]
	private UIObjectScoreMoveEff scriptScoreEff;

	[SerializeField]
	private GameObject objNormalState;

	[SerializeField]
	private GameObject objShootoffState;

	/// <summary>
	/// Holds at most one pending score; a newer animated update replaces it. The default pair means
	/// nothing is pending.
	/// </summary>
	private KeyValuePair<Player, int> m_reservedData;

	private Dictionary<Player, UIObjectRoundScoreProfile> m_dicScores = new Dictionary<Player, UIObjectRoundScoreProfile>();

	private static string[,] ANI_NAMES = new string[2, 2]
	{
		{
			"PvPBoardScoreActive",
			"PvPBoardScoreInactive"
		},
		{
			"PvPBoardScoreActiveRival",
			"PvPBoardScoreInactiveRival"
		}
	};

	public void SetData(Player player1, Player player2)
	{
		// Clears first so the Add calls do not throw for players left from a previous match.
		// Passing the same Player twice still throws.
		Clear();
		m_dicScores.Add(player1, scores[player1.TeamIndex]);
		m_dicScores.Add(player2, scores[player2.TeamIndex]);
		scriptScoreEff.Init(OnScoreEffEnd);
		for (int i = 0; i < scores.Length; i++)
		{
			scores[i].SetPlayState(is_extended_mode: false);
		}
	}

	public void UpdateScore(byte set_count, Player player, ScoreUpdateData data)
	{
		if (!m_dicScores.ContainsKey(player))
		{
			return;
		}
		if (data != null)
		{
			if (!data.is_extratime)
			{
				// A combo of 2 or more, or an X10 hit, uses the combo effect; anything else uses
				// the plain one.
				if (player.GetComboCount() >= 2 || data.arg == CommonDefines.ScoreUpdateArgument.X10)
				{
					scriptScoreEff.PlayCombo(data.score, player.GetComboCount(), data.arg, m_dicScores[player].GetEffDestPos(player));
					// The total is not written yet. OnScoreEffEnd writes it when the effect
					// finishes.
					m_reservedData = new KeyValuePair<Player, int>(player, player.GetScore(set_count));
				}
				else
				{
					scriptScoreEff.Play(data.score, data.arg, m_dicScores[player].GetEffDestPos(player), "CountNumDefault");
					m_reservedData = new KeyValuePair<Player, int>(player, player.GetScore(set_count));
				}
			}
			else
			{
				if (player.GetComboCount() >= 2 || data.arg == CommonDefines.ScoreUpdateArgument.X10)
				{
					scriptScoreEff.PlayCombo(data.score, player.GetComboCount(), data.arg, default(Vector3), player.LastShootoffDistance);
				}
				else
				{
					scriptScoreEff.Play(data.score, data.arg, "CountNumShootOff", player.LastShootoffDistance);
				}
				// Extra-time updates are written at once instead of waiting for the effect.
				SetScore(player, player.GetScore(set_count));
			}
		}
		else
		{
			SetScore(player, player.GetScore(set_count));
		}
	}

	public void UpdateRound(byte set_index, bool is_extra)
	{
		// set_index is zero-based, so 0 is shown as "1 SET".
		int num = set_index + 1;
		labelRound.text = $"{num} SET";
		SetShootoffState(is_extra);
		// Writes any pending score before the slots move to the new round.
		OnScoreEffEnd();
		for (int i = 0; i < scores.Length; i++)
		{
			scores[i].UpdateRound();
		}
	}

	public void UpdateTimer(float rate)
	{
		sprTimer.fillAmount = rate;
	}

	public void UpdateTurn(Player player)
	{
		int num = 0;
		using (Dictionary<Player, UIObjectRoundScoreProfile>.Enumerator enumerator = m_dicScores.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				// The row in ANI_NAMES is the entry's position in the dictionary's enumeration,
				// not its team. The column is 0 for the player whose turn it is and 1 for the
				// other.
				int num2 = (!(enumerator.Current.Key == player)) ? 1 : 0;
				enumerator.Current.Value.PlayTurnAni(ANI_NAMES[num++, num2]);
			}
		}
	}

	public void PlayShootoffStartEff()
	{
		for (int i = 0; i < scores.Length; i++)
		{
			scores[i].PlayShootoffStartEffects();
		}
	}

	public void Clear()
	{
		for (int i = 0; i < scores.Length; i++)
		{
			scores[i].Clear();
		}
		m_dicScores.Clear();
		scriptScoreEff.Clear();
		m_reservedData = default(KeyValuePair<Player, int>);
		labelRound.text = "1 SET";
		sprTimer.fillAmount = 1f;
		SetShootoffState(is_shootoff: false);
	}

	private void SetShootoffState(bool is_shootoff)
	{
		objShootoffState.SetActive(is_shootoff);
		objNormalState.SetActive(!is_shootoff);
		// Leaving shootoff only swaps the visible objects. Slots go back to normal play state in
		// SetData.
		if (is_shootoff)
		{
			for (int i = 0; i < scores.Length; i++)
			{
				scores[i].SetPlayState(is_extended_mode: true);
			}
		}
	}

	private void SetScore(Player target_player, int score)
	{
		// The choice follows the game manager's extended-mode flag, not the update's extra-time
		// flag.
		if (!VolatileMonoSingleton<InGameManager>.Instance_noneCreate.IsExtendedMode())
		{
			m_dicScores[target_player].UpdateScore(score);
		}
		else
		{
			m_dicScores[target_player].UpdateScore(target_player.LastShootoffDistance);
		}
	}

	private void OnScoreEffEnd()
	{
		if (!m_reservedData.Equals(default(KeyValuePair<Player, int>)))
		{
			SetScore(m_reservedData.Key, m_reservedData.Value);
			m_reservedData = default(KeyValuePair<Player, int>);
		}
	}
}
