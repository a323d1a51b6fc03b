/*
 * Plays one emoticon bubble. Activate shows only the root whose type matches, and for Type0 it
 * also loads the emoticon atlas and the data's sound. It then schedules Clear after the object's
 * animation clip length. Clear hides the object, releases both loaders and cancels the pending end
 * call. Activate runs Clear first, so a new emoticon replaces one that is still playing.
 */
using UnityEngine;
using System;

using TableHeader;

public class UIObjectEmoticon : MonoBehaviour
{

	[SerializeField] private EmoticonData[] dataEmoticons;
	[SerializeField] private UISprite sprBase;

	//------------------------------------------------------
	// 캐싱용
	//------------------------------------------------------
	private GameObject m_objSelf;
	/// <summary>
	/// Makes Awaken run once. Clear calls Awaken itself, so m_objSelf is set even if Awake has not
	/// run yet.
	/// </summary>
	private bool m_isAwaken;
	/// <summary>
	/// Length of the object's default clip. It stays 0 when there is no Animation, and then no end
	/// call is scheduled.
	/// </summary>
	private float m_fPlayTime;

	private TableHeader_EmoticonData m_targetData;
	private AssetLoaderSound m_loaderSound = new AssetLoaderSound();
	private AssetLoaderAtlas m_loaderAtlas = new AssetLoaderAtlas();

	[Serializable]
	private class EmoticonData
	{
		public CommonDefines.EmoticonStateType type;
		public GameObject objRoot;
	}

	#region Mono
	void Awake ()
	{
		Awaken();
	}
	#endregion

	private void Awaken()
	{
		if(m_isAwaken == true)
		{
			return;
		}
		m_isAwaken = true;

		m_objSelf = this.gameObject;

		Animation ani = m_objSelf.GetComponent<Animation>();
		if (ani != null)
		{
			m_fPlayTime = ani.clip.length;
		}
	}

	public void Clear()
	{
		Awaken();

		m_objSelf.SetActive(false);

		m_loaderSound.Clear();
		m_loaderAtlas.Clear();

		m_targetData = null;

		CancelInvoke("IvkPlayEnd");
	}

	public void Activate( CommonDefines.EmoticonStateType type, TableHeader.TableHeader_EmoticonData data )
	{
		// The enum's integer value is checked against the entry count; types at or beyond it are
		// ignored before anything is cleared.
		if(dataEmoticons.Length <= (int)type)
		{
			return;
		}

		Clear();

		m_targetData = data;

		for(int i = 0, max = dataEmoticons.Length; i < max; ++i)
		{
			dataEmoticons[i].objRoot.SetActive(dataEmoticons[i].type == type);
		}

		m_objSelf.SetActive(true);

		if (type == CommonDefines.EmoticonStateType.Type0)
		{
			m_loaderAtlas.GetData(ResourceManager.GetEmoticonAtlasName(), OnResCallbackAtlas, 1);
			m_loaderSound.GetData(data.PlaySoundName, OnResCallback, 1);
		}

		if(m_fPlayTime > 0f)
		{
			Invoke("IvkPlayEnd", m_fPlayTime);
		}
	}

	//----------------------------------------------------------
	// callback update event
	//----------------------------------------------------------
	private void OnResCallbackAtlas(UIAtlas atlas)
	{
		sprBase.atlas = atlas;
		// The sprite name comes from the data passed to the latest Activate.
		sprBase.spriteName = m_targetData.PlayImgName1;
	}

	private void OnResCallback(AudioClip clip)
	{
		if(clip == null)
		{
			return;
		}

		MonoSingleton<SoundManager>.Instance.PlaySE(clip);
	}

	private void IvkPlayEnd()
	{
		Clear();
	}
}
