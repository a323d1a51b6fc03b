/*
 * Adds one recommendation effect per score value to the base target indicator, and hides all of
 * them on Clear.
 */
using UnityEngine;

public class UIObjectBingoTargetIndicator : UIObjectTargetIndicator {
	[SerializeField]
	GameObject[] objRecommandEffs;

	public override void Clear() {
		base.Clear();

		ClearEffs();
	}

	public override void Activate() {
		base.Activate();
	}

	void ClearEffs() {
		for(int i=0, count=objRecommandEffs.Length; i<count; ++i) {
			objRecommandEffs[i].SetActive(false);
		}
	}

	public void SetRecommandScore(int score) {
		// Score s shows effect s-1 and leaves the others as they are; a score above the array
		// length is ignored, and zero or less hides all of them. Switching the effect off before
		// on makes Unity run its disable and enable again.
		if(objRecommandEffs.Length <= score - 1) {
			return;
		}
		if(score > 0) {
			objRecommandEffs[score-1].SetActive(false);
			objRecommandEffs[score-1].SetActive(true);
		} else {
			ClearEffs();
		}
	}
}
