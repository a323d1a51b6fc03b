/*
 * An on-off effect that fills in its score labels before handing off to the base Activate. Each
 * overload chooses between the numeric score label and the x10 object. The overload that takes
 * shot data also shows a distance sub-label. Clear hides all of these and empties the sub-label.
 */
using UnityEngine;

public class UIObjectScoreEff : UIObjectOnOffEff
{
	[SerializeField]
	private UILabel labelScore;

	[SerializeField]
	private GameObject objScoreLabel;

	[SerializeField]
	private GameObject objScoreX10;

	[SerializeField]
	private UILabel labelSubScore;

	[SerializeField]
	private GameObject objSubScore;

	public override void Activate(int score)
	{
		if (this.labelScore != null)
		{
			this.labelScore.text = score.ToString();
		}
		if (this.labelSubScore != null)
		{
			this.labelSubScore.text = string.Empty;
		}
		if (this.objSubScore != null)
		{
			this.objSubScore.SetActive(false);
		}
		base.Activate(score);
	}

	public override void Activate(string name, int score)
	{
		this.objScoreLabel.SetActive(true);
		this.objScoreX10.SetActive(false);
		if (this.labelScore != null)
		{
			this.labelScore.text = score.ToString();
		}
		if (this.labelSubScore != null)
		{
			this.labelSubScore.text = string.Empty;
		}
		if (this.objSubScore != null)
		{
			this.objSubScore.SetActive(false);
		}
		base.Activate(name, score);
	}

	/// <summary>
	/// The name-only overload shows the x10 object in place of a number and leaves labelScore
	/// unchanged.
	/// </summary>
	public override void Activate(string name)
	{
		this.objScoreLabel.SetActive(false);
		this.objScoreX10.SetActive(true);
		if (this.objSubScore != null)
		{
			this.objSubScore.SetActive(false);
		}
		base.Activate(name);
	}

	public override void Activate(string name, int score, ushort data, bool is_x10)
	{
		if (is_x10)
		{
			this.objScoreLabel.SetActive(false);
			this.objScoreX10.SetActive(true);
		}
		else
		{
			this.objScoreLabel.SetActive(true);
			this.objScoreX10.SetActive(false);
			if (this.labelScore != null)
			{
				this.labelScore.text = score.ToString();
			}
		}
		if (this.labelSubScore != null)
		{
			// A value of 65535 shows "-". Any other value is converted to a distance and shown
			// with two decimals; for example, 3.456 shows as "3.46".
			this.labelSubScore.text = ((data != 65535) ? string.Format("{0:F2}", CommonDefines.GetShootoffDistance(data)) : "-");
		}
		if (this.objSubScore != null)
		{
			// Turning the object off and back on makes its OnDisable/OnEnable handlers run again,
			// even if it was already active.
			this.objSubScore.SetActive(false);
			this.objSubScore.SetActive(true);
		}
		base.Activate(name, score, data, is_x10);
	}

	public override void Clear()
	{
		if (this.objScoreLabel != null)
		{
			this.objScoreLabel.SetActive(false);
		}
		if (this.objScoreX10 != null)
		{
			this.objScoreX10.SetActive(false);
		}
		if (this.objSubScore != null)
		{
			this.objSubScore.SetActive(false);
		}
		if (this.labelSubScore != null)
		{
			this.labelSubScore.text = string.Empty;
		}
		base.Clear();
	}

	/// <summary>
	/// Receives animation events named AnimEvent and does nothing with them.
	/// </summary>
	private void AnimEvent()
	{
	}
}
