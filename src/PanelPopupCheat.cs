/*
 * Holds inspector references for a popup's input object, text labels, and close and OK buttons,
 * with no behaviour beyond its UIPopupPanel base.
 */
using UnityEngine;

public class PanelPopupCheat : UIPopupPanel
{
	[SerializeField]
	GameObject objInput = null;
	[SerializeField]
	UILabel labelText = null;
	[SerializeField]
	GameObject btnClose = null;
	[SerializeField]
	GameObject btnOk = null;

	[SerializeField]
	UILabel labelTestText = null;
}
