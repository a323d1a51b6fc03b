using UnityEngine;

/// <summary>
/// Passes the number list to the score marker before running the inherited activation, and clears
/// the marker before the inherited Clear.
/// </summary>
public class UIObjectBingoIntroEff : UIObjectOnOffEff {

	[SerializeField]
	UIObjectScoreMarker scriptMarker;


	public void Show(System.Collections.Generic.List<short> list) {
		scriptMarker.SetData(list);
		Activate();
	}

	public override void Clear() {
		scriptMarker.Clear();

		base.Clear();
	}
}
