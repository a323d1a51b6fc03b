/*
 * Shows a turn timer. SetTime writes the whole seconds and sets the optional fill sprite to rate,
 * Clear blanks the text, and ChangePlayer is an empty hook for subclasses.
 */
using UnityEngine;

public class UIObjectTimer : MonoBehaviour
{
	#region Member variables

	[SerializeField]
	private UILabel	labelTimer;
	[SerializeField]
	private UISprite sprTimer;

	#endregion

	#region Custom event handles

	public virtual void ChangePlayer( bool is_mine ) 
	{
	}

	public virtual void SetTime( float time, float rate ) 
	{
		// The cast truncates, so 4.9 shows as 4.
		labelTimer.text = string.Format( "{0}", (int)time );

		if( sprTimer != null ) sprTimer.fillAmount = rate;
	}

	public virtual void Clear()
	{
		labelTimer.text = string.Empty;
	}

	#endregion
}
