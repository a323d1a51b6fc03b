/*
 * Turn indicator showing the rival's localized name and profile photo. SetData drops the cached
 * photo when the user ID changes, shows a bundled default image, and starts a download for non-AI
 * players who have an ID. OnCallbackDownload applies the result or retries, matching each response
 * against m_targetUrl.
 */
using UnityEngine;

public class UIObjectTurnPvP : UIObjectTurn
{
    private Texture2D profilePic = null;

    [SerializeField]
    private UITexture texPhoto;

    [SerializeField]
    private UILabel	labelName;

	string m_targetUrl;
	int m_nTryCount;

	const int TRY_MAX_COUNT = 3;
	string m_fbUserID = string.Empty;

    public override void SetData( UserData data )
    {
        base.SetData(data);

        Player player = data.playerData;

        if (labelName != null)
        {
            string locTurnName;
            // The translated term is used as a format string with the nickname as argument 0;
            // without a translation the bare nickname is shown.
            if (I2.Loc.LocalizationManager.TryGetTermTranslation("Ingame_TurnRivalName", out locTurnName))
            {
                labelName.text = string.Format(locTurnName, data.playerData.NickName);
            }
            else
            {
                labelName.text = data.playerData.NickName;
            }
        }

        if (texPhoto != null)
        {
			// Keeps the cached picture only when the player has an ID equal to the one last
			// downloaded for.
			if(string.IsNullOrEmpty(player.FBUserID) ||
				string.Compare(m_fbUserID, player.FBUserID) != 0)
			{
				m_fbUserID = string.Empty;// 違うIDなので判定を無を入れていおく
				profilePic = null;
				m_targetUrl = null;
			}

            if (profilePic != null)
            {
                texPhoto.mainTexture = profilePic;
            }
            else
            {
                texPhoto.mainTexture = MonoSingleton<ResourceManager>.Instance.GetDefaultProfileImg(player.NickName, player.AILevel > 0);
                // AI players never download; with an ID they get default image 2 for an
                // even-length ID and image 1 for an odd one, e.g. length 9 gives 1.
                if(player.AILevel > 0)
                {
					// 0の場合の対応
                    if (!string.IsNullOrEmpty(player.FBUserID))
                    {
						int nImageNo = 1;
						if(0 == player.FBUserID.Length % 2)
						{
							nImageNo = 2;
						}

                        texPhoto.mainTexture = MonoSingleton<ResourceManager>.Instance.GetDefaultImage(ResourceManager.ObjType.Profile, nImageNo);

                    }

                    return;
                }

                if (!string.IsNullOrEmpty(player.FBUserID))
                {
					m_fbUserID = player.FBUserID;

					// m_fbUserID is recorded even when the component is disabled, but the request
					// is sent only while it is enabled.
					if(enabled)
					{
	                    m_nTryCount = 0;
						m_targetUrl = "http://graph.facebook.com/v2.7/" + player.FBUserID + "/picture?g&width=128&height=128";
	                    MonoSingleton<WWWManager>.Instance.LoadWWWAsync(m_targetUrl, OnCallbackDownload);
					}
                }
            }
        }
    }

    void OnCallbackDownload(WWWManager.WWWObject data)
    {
        // A download asked for an earlier player is dropped.
        if (data.path != m_targetUrl)
        {
            return;
        }

        if( MonoSingleton<WWWManager>.Instance.IsSuccess(data) )
        {
            // Only the first successful texture is kept.
            if (profilePic == null)
            {
                profilePic = (Texture2D)data.www.texture;
            }

            if (texPhoto != null)
            {
                texPhoto.mainTexture = profilePic;
            }
        }
        else
        {
            // TRY_MAX_COUNT bounds the retries, so one URL gets at most four requests in total.
            if (m_nTryCount < TRY_MAX_COUNT)
            {
                ++m_nTryCount;

                MonoSingleton<WWWManager>.Instance.LoadWWWAsync(m_targetUrl, OnCallbackDownload);
            } // if
        } // if - else  
    } // OnCallbackDownload
} // class
