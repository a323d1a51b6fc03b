/*
 * Shows one player's total in a label and plays a gain animation each time it changes. Awake
 * clears it so the label starts at "0".
 */
using UnityEngine;

public class UIObjectRushScoreProfile : MonoBehaviour
{
	[SerializeField]
	private UILabel labelTotalPoints;

	[SerializeField]
	private Animation aniScoreEff;

	[SerializeField]
	private Animation aniGainScore;

	private void Awake()
	{
		this.Clear();
	}

	/// <summary>
	/// Ignores the player argument and returns the label's world position, which is the landing
	/// point for the flying score sprite.
	/// </summary>
	public Vector3 GetEffDestPos(Player player)
	{
		return this.labelTotalPoints.transform.position;
	}

	public void UpdateScore(int score, string gain_ani)
	{
		this.labelTotalPoints.text = score.ToString();
		AniUtility.ResetPlay(this.aniGainScore, gain_ani);
	}

	public void Clear()
	{
		this.labelTotalPoints.text = "0";
		this.aniScoreEff.Stop();
		this.aniGainScore.Stop();
	}
}
