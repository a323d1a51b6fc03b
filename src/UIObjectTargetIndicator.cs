/*
 * Base class for target indicators. Whichever of Awake or Activate runs first calls the
 * overridable Awaken, once only. The other hooks are empty virtuals that subclasses fill in.
 */
using UnityEngine;

public class UIObjectTargetIndicator : MonoBehaviour
{
	#region Member variables

	private bool m_isAwaken = false;

	#endregion

	#region Unity client methods

	void Awake()
	{
		this.Awaked();
	}

	private void Awaked()
	{
		// The guard lets Activate run before Awake without doing the setup twice.
		if( m_isAwaken ) return;

		m_isAwaken = true;

		this.Awaken();
	}

	protected virtual void Awaken()
	{

	}

	public virtual void Activate()
	{
		this.Awaked();
	}

	public virtual void Clear()
	{

	}

	public virtual void AddHit( bool my_team, float rate_x, float rate_y ) {}
	public virtual void UpdateData( int fire_count, int total_count, PlayRule.RoundInfo roundInfo, Player next_player ) {}

	#endregion
}
