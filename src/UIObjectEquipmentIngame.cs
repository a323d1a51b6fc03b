/*
 * In-game equipment panel header. It shows the local user's chip and cash, and when the close
 * button is clicked it sends the MainMenu action to the callback set by SetBackButton. The labels
 * refresh on OnFocus and in OnLocalPlayerData, which the ProtocolMethod attribute ties to a
 * network protocol message.
 */
using UnityEngine;
using System.IO.IsolatedStorage;

using NetworkCommon;
using TableHeader;
using Nettention.Proud;

public class UIObjectEquipmentIngame : MonoBehaviour
{

	[SerializeField] private GameObject btnClose;

	[SerializeField] private UILabel labelChip;
	[SerializeField] private UILabel labelCash;

	private System.Action<UIObjectMenu.ActType> m_callbackBack;


	#region Mono
	void Awake()
	{
		UIEventListener.Get(btnClose).onClick = OnClickBtn;
	}

	void OnFocus()
	{
		SetLabel();
	}

	#endregion

	public void SetBackButton(System.Action<UIObjectMenu.ActType> action)
	{
		m_callbackBack = action;
	}

	public void SetLabel()
	{
		labelChip.text = Singleton<UserManager>.Instance_noneCreate.LocalUser.playerData.GetDisplayChip();
		labelCash.text = Singleton<UserManager>.Instance_noneCreate.LocalUser.playerData.GetDisplayCash();
	}

	//----------------------------------------------------------
	// callback update event
	//----------------------------------------------------------
	private void OnClickBtn(GameObject btn)
	{
		MonoSingleton<SoundManager>.Instance.PlayBtnSE(btn);
		if(btn == btnClose)
		{
			Utility.SafeInvoke(m_callbackBack, UIObjectMenu.ActType.MainMenu);
		}
	}

	/// <summary>
	/// Runs SetLabel when the network layer dispatches the marked message, so the amounts follow
	/// player-data updates.
	/// </summary>
	[NetworkCommon.ProtocolMethod((RmiID)1301, eMethodSequence.Third)]
	private void OnLocalPlayerData()
	{
		SetLabel();
	}
}
