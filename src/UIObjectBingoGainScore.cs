using UnityEngine;

/// <summary>
/// Score popup that picks its clip before activating, because Activate plays whatever clip is set.
/// </summary>
public class UIObjectBingoGainScore : UIObjectScoreEff {
	[SerializeField]
	AnimationClip aniScore;
	[SerializeField]
	AnimationClip aniGainedScore;


	public void Show(int score, bool is_gained) {
		aniSelf.clip = (is_gained)? aniGainedScore : aniScore;
		
		Activate(score);
	}
}
