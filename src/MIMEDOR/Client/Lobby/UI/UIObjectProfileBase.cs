/*
 * Shared profile display for a nickname label, a national flag taken from the player's Country,
 * and a photo texture. SetData takes the photo from a cached downloaded texture or a default
 * image, or starts an asynchronous download keyed by FBUserID. OnCallbackDownload applies the
 * download result or retries it. Subclasses hook in through OnAwake, which Awake calls.
 */
using System;
using UnityEngine;

namespace MIMEDOR.Client.Lobby.UI
{
	public class UIObjectProfileBase : MonoBehaviour
	{
		/// <summary>
		/// Number of retries allowed after the first failed download, so at most 4 requests are
		/// made per target.
		/// </summary>
		private const int TRY_MAX_COUNT = 3;

		[SerializeField]
		private UITexture texPhoto;

		[SerializeField]
		private UILabel labelName;

		[SerializeField]
		private AssetImageLoader loaderFlag;

		private Texture2D profilePic;

		/// <summary>
		/// URL of the current request; callbacks for any other path are ignored.
		/// </summary>
		private string m_targetUrl;

		private int m_nTryCount;

		/// <summary>
		/// The FBUserID that the cached profilePic belongs to.
		/// </summary>
		private string m_fbUserID = string.Empty;

		private void Awake()
		{
			this.OnAwake();
		}

		protected virtual void OnAwake()
		{
		}

		protected virtual void OnIn()
		{
		}

		public virtual void SetData(UserData data)
		{
			Player playerData = data.playerData;
			if (!string.IsNullOrEmpty(playerData.Country) && this.loaderFlag != null)
			{
				string flagResName = ResourceManager.GetFlagResName(playerData.Country);
				this.loaderFlag.SetUIImage(ResourceManager.ObjType.NationalFlag, flagResName, 1, true, false, 0);
			}
			if (this.labelName != null)
			{
				this.labelName.text = data.playerData.NickName;
			}
			if (this.texPhoto != null)
			{
				// A missing or changed FBUserID drops the cached picture and URL; the same ID
				// keeps the cache.
				if (string.IsNullOrEmpty(playerData.FBUserID) || string.Compare(this.m_fbUserID, playerData.FBUserID) != 0)
				{
					this.m_fbUserID = string.Empty;
					this.profilePic = null;
					this.m_targetUrl = null;
				}
				if (this.profilePic != null)
				{
					this.texPhoto.mainTexture = this.profilePic;
				}
				else
				{
					this.texPhoto.mainTexture = MonoSingleton<ResourceManager>.Instance.GetDefaultProfileImg(playerData.NickName, playerData.AILevel > 0);
					// AI players never download. When they have an FBUserID, they get default
					// image 2 for an even-length ID and image 1 for an odd one, so a length of 10
					// gives 2.
					if (playerData.AILevel > 0)
					{
						if (!string.IsNullOrEmpty(playerData.FBUserID))
						{
							int nDefaultImgIndex = 1;
							if (playerData.FBUserID.Length % 2 == 0)
							{
								nDefaultImgIndex = 2;
							}
							this.texPhoto.mainTexture = MonoSingleton<ResourceManager>.Instance.GetDefaultImage(ResourceManager.ObjType.Profile, nDefaultImgIndex);
						}
					}
					else if (!string.IsNullOrEmpty(playerData.FBUserID))
					{
						this.m_fbUserID = playerData.FBUserID;
						// The download starts only on an active and enabled component; otherwise
						// the default image stays until a later SetData.
						if (base.isActiveAndEnabled)
						{
							this.m_nTryCount = 0;
							this.m_targetUrl = "http://graph.facebook.com/v2.7/" + playerData.FBUserID + "/picture?g&width=128&height=128";
							MonoSingleton<WWWManager>.Instance.LoadWWWAsync(this.m_targetUrl, new Action<WWWManager.WWWObject>(this.OnCallbackDownload));
						}
					}
				}
			}
		}

		/// <summary>
		/// The photo and cached texture are kept, so a later SetData for the same FBUserID reuses
		/// the picture.
		/// </summary>
		public virtual void Clear()
		{
			if (this.labelName != null)
			{
				this.labelName.text = string.Empty;
			}
			// loaderFlag is null-checked here as in SetData.
			if (this.loaderFlag != null)
			{
				this.loaderFlag.Clear();
			}
		}

		private void OnCallbackDownload(WWWManager.WWWObject data)
		{
			// A download asked for an earlier player is dropped.
			if (!string.Equals(data.path, this.m_targetUrl))
			{
				return;
			}
			if (MonoSingleton<WWWManager>.Instance.IsSuccess(data))
			{
				// Only the first texture received is kept.
				if (this.profilePic == null)
				{
					this.profilePic = data.www.texture;
				}
				if (this.texPhoto != null)
				{
					this.texPhoto.mainTexture = this.profilePic;
				}
			}
			else if (this.m_nTryCount < TRY_MAX_COUNT)
			{
				// After a failure with tries left, the same URL is requested again through this
				// callback: the count goes 0, 1, 2, 3 and then retrying stops.
				this.m_nTryCount++;
				MonoSingleton<WWWManager>.Instance.LoadWWWAsync(this.m_targetUrl, new Action<WWWManager.WWWObject>(this.OnCallbackDownload));
			}
		}
	}
}
