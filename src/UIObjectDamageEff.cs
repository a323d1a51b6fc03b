/*
 * Floating damage effect. Play sets the damage text and position, picks the hit or kill clip,
 * activates through the base on/off effect, and sets the gauge fill one frame later.
 */
using UnityEngine;
using System.Collections;

public class UIObjectDamageEff : UIObjectOnOffEff
{

	private const string ANI_DAMGE = "HuntDamage";
	private const string ANI_KILL = "HuntDamageKill";

	[SerializeField] private UILabel labelDamage;
	[SerializeField] private UISprite sprGauge;

	public void Play(int damage, float rate, Vector3 pos)
	{
		// Zero damage shows nothing.
		if(0 == damage)
		{
			return;
		}

		if(labelDamage != null)
		{
			labelDamage.text = string.Format("-{0}", damage);
		}

		this.transform.position = pos;

		// A rate of zero or less picks the kill clip.
		aniSelf.clip = aniSelf.GetClip((rate > 0f) ? ANI_DAMGE : ANI_KILL);

		this.Activate(damage);

		StopCoroutine("UpdateGauge");
		StartCoroutine("UpdateGauge", rate);
	}

	IEnumerator UpdateGauge(float target)
	{
		yield return null;
		sprGauge.fillAmount = target;
	}

	public override void Clear()
	{
		StopCoroutine("UpdateGauge");
		base.Clear();
	}
}
