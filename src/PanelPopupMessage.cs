/*
 * Generic confirmation popup with two layouts: one with a title and one without. Each layout has
 * an OK-only button set and an OK/Cancel button set. A SetData overload picks the layout and
 * stores either a bool callback or a parameterless callback. A button press then closes the panel
 * and reports true for OK or false for Cancel. SetAutoClose can close the panel after a delay, and
 * SetCancel presses whichever Cancel button is visible.
 */
using System.Collections;
using System.Collections.Generic;
using TableHeader;
using UnityEngine.Events;
using UnityEngine;

public class PanelPopupMessage : UIPopupPanel
{
	[SerializeField] private GameObject objTitle = default;
	[SerializeField] private GameObject objTitleNone = default;
	[SerializeField] private GameObject objTitleOk = default;
	[SerializeField] private GameObject objTitleOkCancel = default;
	[SerializeField] private GameObject objTitleNoneOk = default;
	[SerializeField] private GameObject objTitleNoneOkCacnel = default;

	[SerializeField] private GameObject btnTitleOk = default;
	[SerializeField] private GameObject[] btnTitleOkCancel = default;
	[SerializeField] private GameObject btnTitleNoneOk = default;
	[SerializeField] private GameObject[] btnTitleNoneOkCancel = default;

	[SerializeField] private UILabel labelTitle = default;
	[SerializeField] private UILabel labelTitleMessage = default;
	[SerializeField] private UILabel labelTitleNoneMessage = default;

	Callback m_callback = null;
	CallbackVoid m_voidcallback = null;

	void Awake()
	{
		UIEventListener.Get(btnTitleOk).onClick = OnClickBtn;
		UIEventListener.Get(btnTitleOkCancel[0]).onClick = OnClickBtn;
		UIEventListener.Get(btnTitleOkCancel[1]).onClick = OnClickBtn;
		UIEventListener.Get(btnTitleNoneOk).onClick = OnClickBtn;
		UIEventListener.Get(btnTitleNoneOkCancel[0]).onClick = OnClickBtn;
		UIEventListener.Get(btnTitleNoneOkCancel[1]).onClick = OnClickBtn;
	}

	protected override void OnIn(bool isFirstCall)
	{
		base.OnIn(isFirstCall);
	}

	protected override void OnOut()
	{
		base.OnOut();
		StopCoroutine("AutoClose");
		Clear();
	}

	/// <summary>
	/// Hides every layout so that SetMsg can enable exactly one.
	/// </summary>
	void Clear()
	{
		objTitle.SetActive(false);
		objTitleOk.SetActive(false);
		objTitleOkCancel.SetActive(false);
		objTitleNone.SetActive(false);
		objTitleNoneOk.SetActive(false);
		objTitleNoneOkCacnel.SetActive(false);
	}

	void SetMsg(CommonDefines.MessageType type, string message)
	{
		Clear();

		objTitleNone.SetActive(true);
		labelTitleNoneMessage.text = message;

		// A message type other than OK or OKCANCEL shows the text with no button group.
		switch (type)
		{
			case CommonDefines.MessageType.OK:
				objTitleNoneOk.SetActive(true);
				break;
			case CommonDefines.MessageType.OKCANCEL:
				objTitleNoneOkCacnel.SetActive(true);
				break;
		}
	}

	void SetMsg(CommonDefines.MessageType type, string title, string message)
	{
		Clear();

		objTitle.SetActive(true);
		labelTitle.text = title;
		labelTitleMessage.text = message;

		switch (type)
		{
			case CommonDefines.MessageType.OK:
				objTitleOk.SetActive(true);
				break;
			case CommonDefines.MessageType.OKCANCEL:
				objTitleOkCancel.SetActive(true);
				break;
		}
	}

	/// <summary>
	/// The Callback overloads leave m_voidcallback as it was, and the CallbackVoid overloads leave
	/// m_callback. Only the overload without a callback clears both.
	/// </summary>
	public void SetData(CommonDefines.MessageType type, string title, string message, Callback callback)
	{
		m_callback = callback;
		SetMsg(type, title, message);
	}

	public void SetData(CommonDefines.MessageType type, string message, Callback callback)
	{
		m_callback = callback;
		SetMsg(type, message);
	}

	public void SetData(CommonDefines.MessageType type, string title, string message, CallbackVoid callback)
	{
		m_voidcallback = callback;
		SetMsg(type, title, message);
	}

	public void SetData(CommonDefines.MessageType type, string message, CallbackVoid callback)
	{
		m_voidcallback = callback;
		SetMsg(type, message);
	}

	public void SetData(CommonDefines.MessageType type, string message)
	{
		m_callback = null;
		m_voidcallback = null;
		SetMsg(type, message);
	}

	public void SetAutoClose(float time)
	{
		// Started by name so that OnOut can cancel a pending close with
		// StopCoroutine("AutoClose").
		StartCoroutine("AutoClose", time);
	}

	IEnumerator AutoClose(float time)
	{
		yield return new WaitForSeconds(time);
		Out();
	}

	/// <summary>
	/// Each callback is cleared before it runs, so it fires at most once per SetData call.
	/// </summary>
	void ExecuteCallback(bool enabled)
	{
		// Copying to locals before clearing lets a callback call SetData again without its new
		// callback being wiped.
		Callback callback = m_callback;
		CallbackVoid voidcallback = m_voidcallback;
		m_callback = null;
		m_voidcallback = null;
		if (callback != null)
		{
			callback(enabled);
		}
		if (voidcallback != null)
		{
			voidcallback();
		}
	}

	void OnClickBtn(GameObject obj)
	{
		MonoSingleton<SoundManager>.Instance.PlayBtnSE(obj);

		// The panel is closed before the callback runs. Index 0 of each pair is OK, which reports
		// true, and index 1 is Cancel, which reports false.
		if (obj == btnTitleOk)
		{
			Out();
			ExecuteCallback(true);
		}
		else if (obj == btnTitleOkCancel[0])
		{
			Out();
			ExecuteCallback(true);
		}
		else if (obj == btnTitleOkCancel[1])
		{
			Out();
			ExecuteCallback(false);
		}
		else if (obj == btnTitleNoneOk)
		{
			Out();
			ExecuteCallback(true);
		}
		else if (obj == btnTitleNoneOkCancel[0])
		{
			Out();
			ExecuteCallback(true);
		}
		else if (obj == btnTitleNoneOkCancel[1])
		{
			Out();
			ExecuteCallback(false);
		}
	}

	protected void SetCancel()
	{
		// The titled layout's Cancel button is checked first; if neither Cancel button is active,
		// nothing happens.
		if (btnTitleOkCancel[1] != null && btnTitleOkCancel[1].activeInHierarchy)
		{
			OnClickBtn(btnTitleOkCancel[1]);
			return;
		}

		if (btnTitleNoneOkCancel[1] != null && btnTitleNoneOkCancel[1].activeInHierarchy)
		{
			OnClickBtn(btnTitleNoneOkCancel[1]);
		}
	}

}
