/*
 * Shows a per-round score table for two players. SetData loads the two profile rows and maps each
 * player to one of them. UpdateCursor highlights the current player's round cell and turns off the
 * previously highlighted one. UpdateScore writes the round score and the total. Clear must run
 * before SetData is called again, because adding a player key that already exists throws.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIObjectScoreBoard : MonoBehaviour
{
	[SerializeField]
	private UIObjectScoreProfile[] scores;

	private bool m_isAwaken;

	private UIObjectScoreProfile m_activatedProfile;

	private Dictionary<Player, UIObjectScoreProfile> m_dicScores = new Dictionary<Player, UIObjectScoreProfile>();

	private void Awake()
	{
		this.Awaken();
	}

	private void Awaken()
	{
		// Runs once whether triggered by Awake or by an earlier SetData call, so the round cursors
		// are hidden a single time.
		if (this.m_isAwaken)
		{
			return;
		}
		this.m_isAwaken = true;
		int i = 0;
		int num = this.scores.Length;
		while (i < num)
		{
			this.scores[i].InactivateRound();
			i++;
		}
	}

	public void SetData(int max_round, Player player1, Player player2)
	{
		this.Awaken();
		this.scores[0].Load(player1, max_round);
		this.m_dicScores.Add(player1, this.scores[0]);
		this.scores[1].Load(player2, max_round);
		this.m_dicScores.Add(player2, this.scores[1]);
	}

	public void UpdateCursor(byte set_count, Player player)
	{
		if (!this.m_dicScores.ContainsKey(player))
		{
			return;
		}
		// Only one profile shows its cursor at a time.
		if (this.m_activatedProfile != null)
		{
			this.m_activatedProfile.InactivateRound();
		}
		this.m_activatedProfile = this.m_dicScores[player];
		this.m_activatedProfile.ActivateRound(set_count, player.GetScore(set_count));
	}

	public void UpdateScore(byte set_num, Player player)
	{
		if (!this.m_dicScores.ContainsKey(player))
		{
			return;
		}
		this.m_dicScores[player].UpdateScore(set_num, player.GetScore(set_num), player.GetTotalScore());
	}

	public virtual void Clear()
	{
		this.m_activatedProfile = null;
		this.m_dicScores.Clear();
		int i = 0;
		int num = this.scores.Length;
		while (i < num)
		{
			this.scores[i].Clear();
			i++;
		}
	}
}
