/*
 * Shows both players' scores and the round timer during a rush round. SetData links each player to
 * one of the two profile widgets and registers OnScoreEffEnd as the end callback of the flying
 * score effect. UpdateScore handles a non-combo shot by the local shooter differently from other
 * updates. It starts the flying effect and keeps the new score in m_reservedData until the effect
 * ends, when OnScoreEffEnd writes it to the label. All other updates are written at once.
 * UpdateScore also tracks which player leads and plays a cheer or groan sound when the lead
 * changes, at most once every 4 seconds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIObjectRushRoundScoreBoard : MonoBehaviour
{
	[SerializeField]
	private UIObjectRushScoreProfile[] scores;

	[SerializeField]
	private UISprite sprTimer;

	[SerializeField]
	private UILabel labelTimer;

	[SerializeField]
	private UILabel labelTotalTarget;

	[SerializeField]
	private UILabel labelCurrTarget;

	[SerializeField]
	private UIObjectScoreMoveEff scriptScoreEff;

	private Dictionary<Player, UIObjectRushScoreProfile> m_dicScores = new Dictionary<Player, UIObjectRushScoreProfile>();

	/// <summary>
	/// Holds the player and score to show once the flying effect ends. The default pair (null
	/// player, 0) means nothing is pending.
	/// </summary>
	private KeyValuePair<Player, int> m_reservedData;

	private Player m_winnerPlayer;

	/// <summary>
	/// Real time of the last lead-change sound, used to allow at most one such sound every 4
	/// seconds.
	/// </summary>
	private float m_lastSndTime;

	private static string[] ANI_NAMES = new string[]
	{
		"RushGetScoreMe",
		"RushGetScoreRival"
	};

	public void SetData(Player player1, Player player2)
	{
		// Clearing first empties the dictionary, so the Add calls below don't throw for players
		// from an earlier round.
		this.Clear();
		this.m_dicScores.Add(player1, this.scores[0]);
		this.m_dicScores.Add(player2, this.scores[1]);
		// Any play call that interrupts a running effect also fires this callback, so a pending
		// score is still written to its label.
		this.scriptScoreEff.Init(new Action(this.OnScoreEffEnd));
	}

	public void UpdateScore(byte set_count, Player player, ScoreUpdateData data)
	{
		if (!this.m_dicScores.ContainsKey(player))
		{
			return;
		}
		if (data != null)
		{
			if (Singleton<UserManager>.Instance.IsLocalPlayer(data.shoot_id))
			{
				// During a combo of 2 or more, the label updates right away while the combo effect
				// plays.
				if (player.GetComboCount() >= 2)
				{
					this.scriptScoreEff.PlayCombo(data.score, player.GetComboCount(), data.arg, this.m_dicScores[player].GetEffDestPos(player));
					this.m_dicScores[player].UpdateScore(player.GetScore(set_count), UIObjectRushRoundScoreBoard.ANI_NAMES[1]);
				}
				else
				{
					this.scriptScoreEff.Play(data.score, data.arg, this.m_dicScores[player].GetEffDestPos(player));
					// Deferred: OnScoreEffEnd writes this score when the flight finishes.
					this.m_reservedData = new KeyValuePair<Player, int>(player, player.GetScore(set_count));
				}
			}
			else
			{
				this.m_dicScores[player].UpdateScore(player.GetScore(set_count), UIObjectRushRoundScoreBoard.ANI_NAMES[1]);
			}
			// The first player to score becomes the leader. After that the lead passes only when
			// the other player's total is strictly higher, so a tie keeps the current leader.
			if (this.m_winnerPlayer == null)
			{
				this.m_winnerPlayer = player;
			}
			else
			{
				Player otherPlayer = Singleton<UserManager>.Instance.GetOtherPlayer(this.m_winnerPlayer);
				if (this.m_winnerPlayer.GetTotalScore() < otherPlayer.GetTotalScore())
				{
					this.m_winnerPlayer = otherPlayer;
					if (Singleton<UserManager>.Instance.IsLocalPlayer(otherPlayer))
					{
						// Throttle example: a sound at 10.0 s means a lead change at 12.5 s stays
						// silent, because 2.5 < 4.
						if (Time.realtimeSinceStartup - this.m_lastSndTime >= 4f)
						{
							this.m_lastSndTime = Time.realtimeSinceStartup;
							MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.SE_FASCINATING);
						}
					}
					else if (Time.realtimeSinceStartup - this.m_lastSndTime >= 4f)
					{
						this.m_lastSndTime = Time.realtimeSinceStartup;
						MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.SE_DISAPPOINTED);
					}
				}
			}
		}
		else
		{
			// With no update data, the local player's row uses the "Me" animation (index 0) and
			// the rival's row uses index 1.
			int num = (!Singleton<UserManager>.Instance.IsLocalPlayer(player)) ? 1 : 0;
			this.m_dicScores[player].UpdateScore(player.GetScore(set_count), UIObjectRushRoundScoreBoard.ANI_NAMES[num]);
		}
	}

	public void UpdateRound(byte set_index)
	{
	}

	public void UpdateTimer(float time, float rate)
	{
		this.sprTimer.fillAmount = rate;
		// The cast truncates toward zero, so 9.8 seconds shows as "9".
		this.labelTimer.text = ((int)time).ToString();
	}

	public void Clear()
	{
		for (int j = 0; j < this.scores.Length; j++)
		{
			this.scores[j].Clear();
		}
		this.m_dicScores.Clear();
		this.scriptScoreEff.Clear();
		this.m_reservedData = default(KeyValuePair<Player, int>);
		this.sprTimer.fillAmount = 1f;
		this.m_winnerPlayer = null;
	}

	private void OnScoreEffEnd()
	{
		// Skipped when nothing is pending. Resetting to default afterwards means a later callback
		// does not write the same score twice.
		if (!this.m_reservedData.Equals(default(KeyValuePair<Player, int>)))
		{
			this.m_dicScores[this.m_reservedData.Key].UpdateScore(this.m_reservedData.Value, UIObjectRushRoundScoreBoard.ANI_NAMES[0]);
			this.m_reservedData = default(KeyValuePair<Player, int>);
		}
	}
}
