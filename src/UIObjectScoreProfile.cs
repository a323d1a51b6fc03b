/*
 * Shows one player's row in a per-round table: a total label, one label per round, and a cursor
 * object moved to the active round's column. Awake blanks the round labels and records the
 * cursor's starting position. ActivateRound shifts the cursor from that position by set_count ×
 * CursorWidth.
 */
using UnityEngine;

public class UIObjectScoreProfile : MonoBehaviour
{
	[SerializeField]
	private UILabel labellTotalScore;

	[SerializeField]
	private UILabel[] labelScores;

	[SerializeField]
	private GameObject objActive;

	private Player m_activatedPlayer;

	private Vector3 m_initCursorPos;

	public float CursorWidth = 40f;

	private void Awake()
	{
		for (int i = 0; i < this.labelScores.Length; i++)
		{
			this.labelScores[i].text = string.Empty;
		}
		this.m_initCursorPos = this.objActive.transform.localPosition;
	}

	public void Load(Player data, int max_round)
	{
		this.labellTotalScore.text = "0";
		// Blanks labels from index max_round-1 onward, and leaves earlier labels unchanged. For
		// example, max_round 3 with 5 labels blanks indices 2 to 4. max_round must be at least 1
		// for the first index to be valid.
		for (int i = max_round - 1; i < this.labelScores.Length; i++)
		{
			this.labelScores[i].text = string.Empty;
		}
	}

	public void Clear()
	{
		this.labellTotalScore.text = string.Empty;
		for (int i = 0; i < this.labelScores.Length; i++)
		{
			this.labelScores[i].text = string.Empty;
		}
		this.objActive.SetActive(false);
	}

	public void ActivateRound(byte set_count, int round_score)
	{
		// set_count must be below labelScores.Length, because there is no range check here.
		this.labelScores[(int)set_count].text = round_score.ToString();
		Vector3 localPosition = this.objActive.transform.localPosition;
		// Example: set 2 with width 40 puts the cursor 80 units right of its starting x.
		localPosition.x = this.m_initCursorPos.x + (float)set_count * this.CursorWidth;
		this.objActive.transform.localPosition = localPosition;
		this.objActive.SetActive(true);
	}

	public void InactivateRound()
	{
		this.objActive.SetActive(false);
	}

	public void UpdateScore(byte set_num, int round_score, int total_score)
	{
		// An out-of-range set number is ignored, and the total is not updated either.
		if ((int)set_num >= this.labelScores.Length)
		{
			return;
		}
		this.labelScores[(int)set_num].text = round_score.ToString();
		this.labellTotalScore.text = total_score.ToString();
	}
}
