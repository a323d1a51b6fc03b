/*
 * Sends a score update to one of three effects: the time-out effect, the missed effect for a score
 * of zero, or otherwise the score popup with its gained or plain animation.
 */
using UnityEngine;

public class UIObjectBingoScoreEff : MonoBehaviour {
	[SerializeField]
	UIObjectBingoGainScore scoreEff;

	[SerializeField]
	UIObjectOnOffEff scoreTimeOutEff;

	[SerializeField]
	UIObjectOnOffEff scoreMissedEff;


	public void UpdateScore(ScoreUpdateData data) {
		// Time-out is checked first, so a timed-out update shows the time-out effect even when it
		// carries a score.
		if(data.arg == CommonDefines.ScoreUpdateArgument.TimeOut) {
			scoreTimeOutEff.Activate();
		} else if(data.score == 0) {
			scoreMissedEff.Activate();
		} else {
			scoreEff.Show(data.score, data.is_gained);
		}
	}

	public void Clear() {
		scoreEff.Clear();
		scoreTimeOutEff.Clear();
		scoreMissedEff.Clear();
	}
}
