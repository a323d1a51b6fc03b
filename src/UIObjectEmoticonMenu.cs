/*
 * Emoticon picker menu. The activate button opens the icon list. Picking an icon passes that
 * emoticon type as an int to the callback given to Init and closes the menu. A mute toggle flips
 * the user manager's emoticon-block flag. Init resets the menu, stores the callback, loads the
 * emoticon atlas to fill the icons, and shows only the mute button at the rival's position.
 * Clear(false) only closes the menu; Clear(true) also releases the atlas and drops the callback.
 */
using UnityEngine;
using System;
using TableHeader;

public class UIObjectEmoticonMenu : MonoBehaviour
{

	[SerializeField] private GameObject btnActivate;
	[SerializeField] private GameObject btnClose;
	[SerializeField] private GameObject objMenu;
	/// <summary>
	/// Indexed by player position; entries without a btnRoot are skipped in every loop.
	/// </summary>
	[SerializeField] private MuteData[] muteData;

	[SerializeField] private IconData[] iconDatas;

	private Action<int> m_clickCallback;

	private AssetLoaderAtlas m_loaderAtlas = new AssetLoaderAtlas();


	[Serializable]
	private class MuteData
	{
		public GameObject btnRoot;
		public GameObject objBlockChecked;
	}

	[Serializable]
	private class IconData
	{
		public GameObject objIcon;
		public UISprite sprIcon;

		/// <summary>
		/// Set in OnResCallback from table data and reported to the click callback when the icon is
		/// picked.
		/// </summary>
		public TableHeader.Enum_Emoticon Type { get; set; }
	}

	#region Mono
	void Awake ()
	{
		UIEventListener.Get(btnActivate).onClick = OnClickBtn;
		UIEventListener.Get(btnClose).onClick = OnClickBtn;

		for (int i = 0, max=iconDatas.Length; i < max; ++i)
		{
			UIEventListener.Get(iconDatas[i].objIcon).onClick = OnClickEmoticons;
		}

		for (int i = 0, max=muteData.Length; i < max; ++i)
		{
			if(muteData[i].btnRoot == null)
			{
				continue;
			}
		
			UIEventListener.Get(muteData[i].btnRoot).onClick = OnClickMute;
		}
	}
	#endregion

	public void Init(Action<int> callback, int rival_pos)
	{
		Clear(false);

		m_clickCallback = callback;

		m_loaderAtlas.GetData(ResourceManager.GetEmoticonAtlasName(), OnResCallback, 1);

		for(int i = 0, max = muteData.Length; i < max; ++i)
		{
			if(muteData[i].btnRoot == null)
			{
				continue;
			}

			if(i == rival_pos)
			{
				muteData[i].btnRoot.SetActive(true);
				// The checkbox mirrors the shared block flag, so each Init shows the current mute
				// state.
				muteData[i].objBlockChecked.SetActive(Singleton<UserManager>.Instance.IsBlockedEmoticon);
			}
			else
			{
				muteData[i].btnRoot.SetActive(false);
			}
		}
	}

	private void OnResCallback(UIAtlas atlas)
	{
		int index = 0;
		// Walks the first six emoticon enum values, skips any without a table row, and fills icon
		// slots in order. For example, if value 2 has no row, value 3 goes into slot 2. The loop
		// stops when the slots run out, and unfilled slots keep their earlier settings.
		for (int i = 0, max = 6; i < max; ++i)
		{
			TableHeader_EmoticonData data = Singleton<TableManager>.Instance.GetEmoticonData((TableHeader.Enum_Emoticon)i);
			if(data == null)
			{
				continue;
			}

			if(index >= iconDatas.Length)
			{
				break;
			}

			IconData icon_data = iconDatas[index++];
			icon_data.sprIcon.atlas = atlas;
			icon_data.sprIcon.spriteName = data.BtnImgName;
			icon_data.Type = data.Type;
		}
	}

	public void Clear(bool clear_all)
	{
		btnActivate.SetActive(true);
		objMenu.SetActive(false);

		if (clear_all == true)
		{
			m_loaderAtlas.Clear();
			m_clickCallback = null;
		}
	}

	public void SetButtonEnabled(bool enabled)
	{
		btnActivate.SetActive(enabled);
	}

	//----------------------------------------------------------
	// callback update event
	//----------------------------------------------------------
	private void OnClickMute(GameObject obj)
	{
		for (int i = 0, max = muteData.Length; i < max; ++i)
		{
			if (muteData[i].btnRoot == obj)
			{
				bool val = !Singleton<UserManager>.Instance.IsBlockedEmoticon;

				Singleton<UserManager>.Instance.IsBlockedEmoticon = val;
				muteData[i].objBlockChecked.SetActive(val);
				break;
			}
		}
	}

	private void OnClickBtn(GameObject obj)
	{
		if (btnActivate == obj)
		{
			// Deactivating and then reactivating makes the menu's enable-time behaviour run again
			// even if it was already open.
			objMenu.SetActive(false);
			objMenu.SetActive(true);

			btnActivate.SetActive(false);

			MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.UI_BUTTON_EMOJ);
		}
		else if (btnClose == obj)
		{
			MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.UI_BUTTON_EMOJ);
			Clear(false);
		}
	}

	
	private void OnClickEmoticons(GameObject obj)
	{
		for (int i = 0, max = iconDatas.Length; i < max; ++i)
		{
			if(obj == iconDatas[i].objIcon)
			{
				// Reports the enum value of the picked icon, then closes the menu.
				Utility.SafeInvoke(m_clickCallback, (int) iconDatas[i].Type);
				Clear(false);
				break;
			}
		}
	}
}
