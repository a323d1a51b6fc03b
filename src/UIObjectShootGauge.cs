/*
 * Drives a shot gauge whose fill amount and bar height follow one rate from 0 to 1. Awaken caches
 * the bar's starting local y, and SetData uses it as the top of the bar's travel. SetGauge shows
 * the gauge and restarts the UpdateGauge coroutine only when the target changes noticeably. That
 * coroutine animates from the current fill to the target. ReadytoShoot cancels the animation,
 * fills the gauge and plays its animation, and Clear resets everything and hides the object.
 */
using System;
using System.Collections;
using UnityEngine;

public class UIObjectShootGauge: MonoBehaviour
{
	#region Member variable

	[SerializeField]
	private Animation 	aniCtrl;
	[SerializeField]
	private Transform 	transBar;
	[SerializeField]
	private UISprite	sprGauge;

	private float		m_fTargetRate = 0f;
	/// <summary>
	/// Bar's local y at wake-up; SetData treats it as the top of the bar's travel and its negation
	/// as the bottom.
	/// </summary>
	private float 		m_fMaxYValue = 0f;
	private GameObject	m_objSelf;

	private bool		m_isAwaken = false;

	#endregion

	#region Unity events

	private void Awake()
	{
		this.Awaken();
	}

	#endregion

	#region Private methods

	private void Awaken()
	{
		if( m_isAwaken ) return;

		m_fMaxYValue 	= this.transBar.localPosition.y;
		m_objSelf 		= this.gameObject;

		m_isAwaken = true;
	}

	#endregion

	#region Public methods

	public void Clear()
	{
		this.Awaken();

		this.ResetAni();
		this.SetData( 0f );
		
		m_fTargetRate = 0f;

		this.StopCoroutine( "UpdateGauge" );

		m_objSelf.SetActive(false);
	}

	public void SetGauge( float rate )
	{
		m_objSelf.SetActive( true );

		// Changes of 0.01 or less are ignored, so repeated calls with almost the same rate don't
		// restart the animation.
		if( Mathf.Abs( rate - m_fTargetRate ) > 0.01f )
		{
			m_fTargetRate = rate;

			this.StopCoroutine( "UpdateGauge" );
			this.StartCoroutine( "UpdateGauge" );	
		}
	}

	public void ReadytoShoot()
	{
		this.StopCoroutine( "UpdateGauge" );
		
		this.SetData(1f );
		
		this.aniCtrl.Play();
	}
	
	private IEnumerator UpdateGauge()
	{
		var _start_rate 	= this.sprGauge.fillAmount;
		// Animation length in seconds: 0.01 above a target of 0.8, else 0.2. For example, going
		// from 0 to a target of 0.5, after 0.1 s _time_rate is 0.5 and the fill is 0.25.
		var _rate_diff		= m_fTargetRate > 0.8f ? 0.01f : 0.20f;
		var _start_time		= DateTime.Now; 
		
		while( true )
		{
			var _time_rate			= (float)(DateTime.Now - _start_time).TotalSeconds / _rate_diff;
			var _rate				= Mathf.Lerp( _start_rate, m_fTargetRate, _time_rate );

			this.SetData( _rate );
			
			if( _time_rate >= 1f ) yield break;

			yield return null;
		}
	}

	private void SetData( float rate )
	{
		this.sprGauge.fillAmount = rate;

		var _pos = this.transBar.localPosition;
		// A rate of 0 puts the bar at minus the cached y, a rate of 1 at the cached y, and 0.5 at
		// 0.
		_pos.y = Mathf.Lerp( -m_fMaxYValue, m_fMaxYValue, rate );
		this.transBar.localPosition = _pos;
	}

	private void ResetAni()
	{
		AniUtility.Reset( this.aniCtrl );
	}

	#endregion
}
