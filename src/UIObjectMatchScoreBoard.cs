/*
 * Adds per-round win marks for each side on top of the base scoreboard. Clear hides them all.
 */
using UnityEngine;

public class UIObjectMatchScoreBoard : UIObjectScoreBoard
{
	[SerializeField]
	private GameObject[] objWins;

	[SerializeField]
	private GameObject[] objRivalWins;

    public override void Clear()
    {
	    base.Clear();
        for (int i = 0; i < objWins.Length; i++)
        {
            objWins[i].SetActive(false);
        }
        for (int j = 0; j < objRivalWins.Length; j++)
        {
            objRivalWins[j].SetActive(false);
        }
    }

    public void ShowWinMark(int round, bool is_win)
	{
		// round is 1-based, so round 1 lights index 0. Only objWins' length is checked, so
		// objRivalWins must be at least as long.
		if (round <= objWins.Length)
		{
			if (is_win)
			{
				objWins[round - 1].SetActive(true);
			}
			else
			{
				objRivalWins[round - 1].SetActive(true);
			}
		}
	}
}
