/*
 * Quit confirmation message whose Escape key also runs the cancel action.
 */
using UnityEngine;

public class PanelPopupQuit : PanelPopupMessage
{
	protected override void OnEventEscape()
	{
		base.OnEventEscape();
		this.SetCancel();
	}
}
