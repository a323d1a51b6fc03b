/*
 * An on-off effect that, when activated with shot data, also shows the shot distance, or "-" when
 * the data is 65535. Clear empties the distance label.
 */
using UnityEngine;

public class UIObjectScoreInMatchEff : UIObjectOnOffEff
{
	[SerializeField]
	private UILabel labelDistance;

	public override void Activate(string name, int score, ushort data, bool is_x10)
	{
		if (this.labelDistance != null)
		{
			this.labelDistance.text = ((data != 65535) ? string.Format("{0:F2}", CommonDefines.GetShootoffDistance(data)) : "-");
		}
		base.Activate(name, score, data, is_x10);
	}

	public override void Clear()
	{
		this.labelDistance.text = string.Empty;
		base.Clear();
	}
}
