/*
 * Plays a one-shot effect: each Activate restarts objSelf by toggling it off and on, plays an
 * animation, and schedules IvkPlayEnd, which calls Clear to hide it.
 */
using UnityEngine;

public class UIObjectOnOffEff : MonoBehaviour
{
	[SerializeField]
	private GameObject objSelf;
	[SerializeField]
	protected Animation aniSelf;
	public virtual void Activate(int score = 0)
	{
		objSelf.SetActive(false);
		objSelf.SetActive(true);
		// Waits for the default clip's length; the Invoke string must match the name IvkPlayEnd.
		this.Invoke("IvkPlayEnd", aniSelf.clip.length);
	}
	public virtual void Activate(string name, int score)
	{
		objSelf.SetActive(false);
		objSelf.SetActive(true);
		float num = AniUtility.SafePlay(aniSelf, name);
		this.Invoke("IvkPlayEnd", num);
	}
	public virtual void Activate(string name)
	{
		objSelf.SetActive(false);
		objSelf.SetActive(true);
		float num = AniUtility.SafePlay(aniSelf, name);
		this.Invoke("IvkPlayEnd", num);
	}
	public virtual void Activate(string name, int score, ushort data, bool is_x10)
	{
		objSelf.SetActive(false);
		objSelf.SetActive(true);
		float num = AniUtility.SafePlay(aniSelf, name);
		this.Invoke("IvkPlayEnd", num);
	}
	private void IvkPlayEnd()
	{
		this.Clear();
	}
	public virtual void Clear()
	{
		// Cancels any pending end call before hiding.
		base.CancelInvoke("IvkPlayEnd");
		objSelf.SetActive(false);
	}
	private void OnAnimEvent()
	{
	}
}
