/*
 * Plays a one-shot effect whose animation drives blink objects and countdown voice clips through
 * animation events. Show runs once until Clear is called. It re-activates the object and returns
 * the clip length so the caller can wait for it. Clear hides the effect and every blink target.
 */
using UnityEngine;

public class UIObjectShootOffEff : MonoBehaviour
{
	#region Member variables

	[SerializeField]
	private GameObject[] targetBlink;

	private bool m_isAwaken = false;

	private GameObject m_objSelf = null;
	private Animation m_anictrl = null;
	private bool m_isActivated = false;

	#endregion

	#region Unity events

	private void Awake()
	{
		this.OnAwaken();
	}

	#endregion

	#region Private methods

	private void OnAwaken()
	{
		if( m_isAwaken ) return;

		m_isAwaken = true;

		m_objSelf = this.gameObject;
		m_anictrl = this.GetComponent<Animation>();
	}

	#endregion

	#region Public methods

	public float Show() 
	{
		// Returns 0 when already shown, so a second call adds no wait.
		if( m_isActivated ) return 0f;

		// Turning the object off before on forces a fresh activation even if it was already
		// active.
		m_objSelf.SetActive(false);
		m_objSelf.SetActive(true);

		m_isActivated = true;
		
		return m_anictrl.clip.length;
	}

	public void Clear() 
	{
		this.OnAwaken();

		m_objSelf.SetActive(false);
		m_isActivated = false;

		for( int i = 0, max_i = targetBlink.Length; i < max_i; ++i )
		{
			targetBlink[i].SetActive( false );
		}
	}

	#endregion

	#region Event of Ani

	private void OnAniEvent_ShowBlink()
	{
		for( int i = 0, max_i = targetBlink.Length; i < max_i; ++i )
		{
			targetBlink[i].SetActive( false );
			// The same off/on toggle re-triggers each blink object on every event.
			targetBlink[i].SetActive( true );
		}
	}

 	private void OnAniEvent_ShowCountNumber( int num )
	{
		// Only 3, 2 and 1 play a count voice; any other number plays nothing.
		switch( num )
		{
		case 3: MonoSingleton<SoundManager>.Instance.PlaySE( AttachedSoundData.VO_COUNT3 ); break;
		case 2: MonoSingleton<SoundManager>.Instance.PlaySE( AttachedSoundData.VO_COUNT2 ); break;
		case 1: MonoSingleton<SoundManager>.Instance.PlaySE( AttachedSoundData.VO_COUNT1 ); break;
		}
	}

	#endregion
}
