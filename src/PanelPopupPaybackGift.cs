/*
 * Popup that lists payback gifts. It shows either a single item view or a scrolling wrap list
 * built from the data given to SetData. OnAwaken wires things up once and records the wrap
 * children, so OnOut can clear the data and every child view.
 */
using NetworkCommon;
using System;
using System.Collections.Generic;
using UnityEngine;
using MIMEDOR.Client.Lobby.UI;

public class PanelPopupPaybackGift : UIPopupPanel
{
	[SerializeField]
	private GameObject btnClose;

	[SerializeField]
	private CustomUIWrapContent wrapContent;

	[SerializeField]
	private UIObjectPaybackGiftItem scriptItemInfo;

	private List<PaybackInfo> m_listData;

	private List<UIObjectPaybackGiftItem> m_listChilds = new List<UIObjectPaybackGiftItem>();

	private bool m_isAwaken;

	private void Awake()
	{
		this.OnAwaken();
	}

	/// <summary>
	/// Guarded by m_isAwaken so it runs once, whether Awake or SetData reaches it first.
	/// </summary>
	private void OnAwaken()
	{
		if (this.m_isAwaken)
		{
			return;
		}
		if (this.wrapContent != null)
		{
			this.wrapContent.onInitializeItem = new CustomUIWrapContent.OnInitializeItem(this.OnUpdateItem);
			Transform transform = this.wrapContent.transform;
			int i = 0;
			int childCount = transform.childCount;
			while (i < childCount)
			{
				// Stores every child's item component so OnOut can clear them all.
				this.m_listChilds.Add(transform.GetChild(i).GetComponent<UIObjectPaybackGiftItem>());
				i++;
			}
		}
		UIEventListener.Get(this.btnClose).onClick = new UIEventListener.VoidDelegate(this.OnClickBtn);
		this.m_isAwaken = true;
	}

	/// <summary>
	/// Calling OnAwaken here lets SetData work before Unity has run Awake. In single-item mode only
	/// data[0] is shown, so the list needs at least one entry then.
	/// </summary>
	public void SetData(List<PaybackInfo> data)
	{
		this.OnAwaken();
		this.m_listData = data;
		if (this.scriptItemInfo != null)
		{
			this.scriptItemInfo.Activate(data[0]);
		}
		else if (this.wrapContent != null)
		{
			this.wrapContent.ResetContents(this.m_listData.Count);
		}
	}

	protected override void OnOut()
	{
		base.OnOut();
		if (this.m_listData != null)
		{
			// Clear empties the list object the caller passed in, not a copy.
			this.m_listData.Clear();
			this.m_listData = null;
		}
		for (int i = 0; i < this.m_listChilds.Count; i++)
		{
			this.m_listChilds[i].Clear();
		}
	}

	protected override void OnEventEscape()
	{
		if (this.btnClose.activeInHierarchy)
		{
			this.OnClickBtn(this.btnClose);
		}
	}

	/// <summary>
	/// Maps the wrap's unbounded realIndex onto the data so the list repeats. With 3 entries,
	/// realIndex -1 gives 1, then (3-1)%3 = 2, which is the last entry. realIndex 4 gives 1. An
	/// empty m_listData would make the modulo divide by zero.
	/// </summary>
	private void OnUpdateItem(GameObject go, int wrapIndex, int realIndex)
	{
		int index = 0;
		if (realIndex < 0)
		{
			index = -realIndex % this.m_listData.Count;
			index = (this.m_listData.Count - index) % this.m_listData.Count;
		}
		else
		{
			index = realIndex % this.m_listData.Count;
		}
		UIObjectPaybackGiftItem component = go.GetComponent<UIObjectPaybackGiftItem>();
		if (component != null)
		{
			component.Clear();
			component.Activate(this.m_listData[index]);
		}
	}

	private void OnClickBtn(GameObject obj)
	{
		MonoSingleton<SoundManager>.Instance.PlayBtnSE(obj);
		if (obj == this.btnClose)
		{
			this.Out();
		}
	}
}
