/*
 * Keeps a UI marker positioned over a world-space transform and shows a turn-time gauge on it.
 * Activate with a transform starts a repeating update every 0.02 s. Each update projects the
 * target through the field's main camera into viewport space, then back out through the UI camera.
 * Activate with null hides the marker. UpdateTurnTime sets the gauge fill and scrubs the colour
 * animation to match it. Clear stops the repeating update and resets the timer visuals.
 */
using UnityEngine;

public class UIObjectScopeIndicator : MonoBehaviour
{
	[SerializeField]
	private UISprite sprTurnGauge;

	[SerializeField]
	private Animation aniScopeColor;

	[SerializeField]
	private GameObject objScopeBack;

	private Transform m_trans;

	private Transform m_chaseTrans;

	private Camera m_UICamera;

	private AnimationState m_aniState;

	private GameObject m_objSelf;

	private void Awake()
	{
		this.m_trans = base.transform;
		this.m_UICamera = NGUITools.FindCameraForLayer(base.gameObject.layer);
		this.m_objSelf = base.gameObject;
		// Caches the state of the default clip so UpdateTurnTime can scrub it by normalized time.
		this.m_aniState = this.aniScopeColor[this.aniScopeColor.clip.name];
	}

	public void Activate(Transform trans)
	{
		this.m_chaseTrans = trans;
		// Clearing first cancels any earlier repeat, so two position updates never run at once.
		this.Clear();
		if (this.m_chaseTrans == null)
		{
			AniUtility.Reset(this.aniScopeColor);
			this.m_objSelf.SetActive(false);
		}
		else
		{
			this.m_objSelf.SetActive(true);
			AniUtility.ResetPlay(this.aniScopeColor);
			base.InvokeRepeating("IvkUpdatePos", 0f, 0.02f);
		}
	}

	public void Clear()
	{
		base.CancelInvoke("IvkUpdatePos");
		this.ClearTimer();
	}

	private void IvkUpdatePos()
	{
		if (this.m_chaseTrans == null || VolatileMonoSingleton<FieldManager>.Instance_noneCreate == null)
		{
			return;
		}
		Camera mainCamera = VolatileMonoSingleton<FieldManager>.Instance_noneCreate.GetMainCamera();
		// With no main camera the marker is hidden. A later tick that finds a camera shows it
		// again.
		if (mainCamera == null)
		{
			this.m_objSelf.SetActive(false);
			return;
		}
		this.m_objSelf.SetActive(true);
		Vector3 position = mainCamera.WorldToViewportPoint(this.m_chaseTrans.position);
		position = this.m_UICamera.ViewportToWorldPoint(position);
		// z is zeroed to keep the marker on the UI plane.
		position.z = 0f;
		this.m_trans.position = position;
	}

	public void UpdateTurnTime(float rate)
	{
		this.sprTurnGauge.fillAmount = rate;
		// The clip runs opposite to the gauge. Rate 1 samples the clip start; rate 0.25 samples
		// normalizedTime 0.75. Sample applies that pose without playing the clip.
		this.m_aniState.normalizedTime = 1f - rate;
		this.aniScopeColor.Sample();
		// This only ever turns the backdrop on; ClearTimer is what turns it off.
		if (!this.objScopeBack.activeInHierarchy && 0f < this.sprTurnGauge.fillAmount)
		{
			this.objScopeBack.SetActive(true);
		}
	}

	public void ClearTimer()
	{
		if (this.sprTurnGauge != null)
		{
			this.sprTurnGauge.fillAmount = 0f;
		}
		if (this.m_aniState != null)
		{
			this.m_aniState.time = 0f;
		}
		if (this.aniScopeColor != null)
		{
			AniUtility.Reset(this.aniScopeColor);
		}
		if (this.objScopeBack != null)
		{
			this.objScopeBack.SetActive(false);
		}
	}
}
