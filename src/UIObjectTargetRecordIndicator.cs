/*
 * Marks hit positions on a target with pooled dot sprites and shows a fired/total counter. Records
 * move between a queue of idle sprites and a list of shown ones. AddHit takes one from the queue,
 * cloning the template when the queue is empty, and Clear hides every shown dot and returns it to
 * the queue.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UIObjectTargetRecordIndicator : UIObjectTargetIndicator
{
	#region Member variables

	/// <summary>
	/// Hit rates are multiplied by this radius in local units, so a rate of 1 lands at the target's
	/// edge.
	/// </summary>
	private const float TARGET_RADIUS = 66f;

	[SerializeField]
	private UILabel labelCurrArrow;
	[SerializeField]
	private UISprite sprCurrArrow;

	[SerializeField]
	private GameObject objHitRecord;

	private Queue<UISprite>		m_queueRecords 		= new Queue<UISprite>();
	private List<UISprite> 		m_listActivated 	= new List<UISprite>();
	

	#endregion

	#region Unity client methods

	protected override void Awaken ()
	{
		if( this.objHitRecord != null )
		{
			// Three records are created up front; further ones are cloned on demand.
			for( int i = 0; i < 3; ++i )
			{
				CreateRecord();
			}
		}
	}

	private GameObject CreateRecord()
	{
		var rec = GameObject.Instantiate( this.objHitRecord ) as GameObject;
		rec.SetActive(false);

		var trans = rec.transform;
		trans.parent = this.transform;
		trans.localPosition = Vector3.zero;
		trans.localRotation = Quaternion.identity;
		trans.localScale = Vector3.one;

		rec.layer = this.objHitRecord.layer;

		m_queueRecords.Enqueue( rec.GetComponent<UISprite>() );

		return rec;
	}

	public override void Activate ()
	{
		base.Activate ();
	}

	public override void Clear ()
	{
		base.Clear ();

		this.ClearRecords();
	}

	private void ClearRecords()
	{
		for( int i = 0, max_i = m_listActivated.Count; i < max_i; ++i )
		{
			m_listActivated[ i ].gameObject.SetActive( false );

			m_queueRecords.Enqueue( m_listActivated[ i ] );
		}

		m_listActivated.Clear();
	}

	public override void AddHit (bool my_team, float rate_x, float rate_y)
	{
		var rec = this.GetNewRecord();
		// Null when the template has no UISprite component.
		if( rec == null ) return;

		var pos =  rec.transform.localPosition;
		 // Dividing by the dot's own scale: rate_x 0.5 with scale 1 gives x = 33, and a scale of 2
		 // halves it to 16.5.
		 pos.x = rate_x * TARGET_RADIUS / rec.transform.localScale.x;
		pos.y = rate_y * TARGET_RADIUS / rec.transform.localScale.y;
		rec.transform.localPosition = pos;

		rec.spriteName = my_team ? "PointDotMe" : "PointDotEnemy";
		rec.gameObject.SetActive( true );

		m_listActivated.Add( rec );
	}

	private UISprite GetNewRecord()
	{
		// An empty pool grows by one clone, which is dequeued right away.
		if( m_queueRecords.Count == 0 ) CreateRecord();

		return m_queueRecords.Dequeue();
	}

	public override void UpdateData( int fire_count, int total_count, PlayRule.RoundInfo roundInfo, Player next_player )
	{
		if( this.labelCurrArrow == null ) return;

		if( total_count > 0 )
		{
			this.labelCurrArrow.text = string.Format( "{0}/{1}", fire_count, total_count );

			// Colour by shot count: above 2, exactly 2, and 0 or 1 each get their own colour.
			if( fire_count > 2 ) this.labelCurrArrow.color = new Color32( 8, 47, 114, 255 );
			else if( fire_count == 2 ) this.labelCurrArrow.color = new Color32( 227, 98, 42, 255 );
			else this.labelCurrArrow.color = new Color32( 184, 4, 0, 255 );
		}
		else
		{
			this.labelCurrArrow.text = string.Empty;
		}
	}

	#endregion
}
