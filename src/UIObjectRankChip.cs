/*
 * Fills one row of the chip ranking: rank, top-three medal, level, name, chip count, flag, own-row
 * marker and profile photo. It reuses the cached FB picture when the same user is shown again, and
 * otherwise downloads it, with retries in OnCallbackDownload.
 */
using UnityEngine;

public class UIObjectRankChip : MonoBehaviour
{
    #region Variable
    const int TRY_MAX_COUNT = 3;

    [SerializeField] UILabel labelRank;
    [SerializeField] GameObject objTop3;
    [SerializeField] UISprite sprTop3;
    [SerializeField] UILabel labelLv;
    [SerializeField] UILabel labelName;
    [SerializeField] UILabel labelChip;
    [SerializeField] UITexture texPhoto;
    [SerializeField] GameObject objMyRank;
    [SerializeField] AssetImageLoader loaderFlag;

    Texture2D profilePic;
    string m_targetUrl;
    /// <summary>
    /// Reset to 0 each time a download starts.
    /// </summary>
    int m_nTryCount;
    string m_fbUserID = string.Empty;

    static string rank1st = "Ranking1st";
    static string rank2nd = "Ranking2nd";
    static string rank3rd = "Ranking3rd";
    #endregion

    #region Unity Method
    void Awake()
    {
    }
    #endregion

    #region Public Method
    /// <summary>
    /// Passes the current download URL to WWWManager.Clear; the URL is null when no FB picture was
    /// requested.
    /// </summary>
    public void Clear()
    {
        MonoSingleton<WWWManager>.Instance.Clear(m_targetUrl);
    }
    public void Activate(RankUserItem user, int rank, bool isMine)
    {
        // rank is zero-based and -1 means unranked, so -1 shows "-" and 2 shows "3" with the
        // third-place sprite.
        labelRank.text = (rank == -1) ? "-" : (rank + 1).ToString();

        if ((rank >= 0) && (rank < 3))
        {
            objTop3.SetActive(true);
            if (rank == 0)
            {
                sprTop3.spriteName = rank1st;
            }
            else if (rank == 1)
            {
                sprTop3.spriteName = rank2nd;
            }
            else if (rank == 2)
            {
                sprTop3.spriteName = rank3rd;
            }
        }
        else
        {
            objTop3.SetActive(false);
        }

        labelLv.text = user.Level.ToString();
        labelName.text = string.IsNullOrEmpty(user.NickName) ? "Guest" : user.NickName;
        // The #,0 format adds group separators: 1234567 chips show as "1,234,567".
        labelChip.text = string.Format("{0:#,0}", user.Chip);

        // An empty Nation skips the flag loader, which leaves its previous image in place.
        if (!string.IsNullOrEmpty(user.Nation))
        {
            string officialNationType = ResourceManager.GetFlagResName(user.Nation);
            loaderFlag.SetUIImage(ResourceManager.ObjType.NationalFlag, officialNationType, 1, true, false, 0);
        }

        if (objMyRank != null)
        {
            if (isMine)
            {
                objMyRank.SetActive(true);
                // 서버에서 순위를 받아오고 내 순위라면 레벨 업데이트 해줌
                labelLv.text = Singleton<UserManager>.Instance.LocalUser.playerData.Level.ToString();
            }
            else
            {
                objMyRank.SetActive(false);
            }
        }

        if (texPhoto != null)
        {
            // A missing or different FB ID clears the cached picture and URL. A reused row then
            // never keeps the previous player's photo, and late callbacks for the old URL fail the
            // path check.
            if (string.IsNullOrEmpty(user.FBUserID) || string.Compare(m_fbUserID, user.FBUserID) != 0)
            {
                profilePic = null;
                m_targetUrl = null;
            }

            if (profilePic != null)
            {
                texPhoto.mainTexture = profilePic;
            }
            else
            {
                texPhoto.mainTexture = MonoSingleton<ResourceManager>.Instance.GetDefaultProfileImg(user.NickName, false);

                // 페북유저 아이디가 없다면 절대로 페북유저 아이디를 다운 받아서는 안된다.
                if (!string.IsNullOrEmpty(user.FBUserID))
                {
                    // 페북 이미지 다운 url을 저장해 둔다.
                    m_fbUserID = user.FBUserID;

                    // If the row is not active and enabled, no request starts and m_targetUrl
                    // stays null, so the next Activate for the same user tries again.
                    if (isActiveAndEnabled)
                    {
                        m_nTryCount = 0;
                        m_targetUrl = "http://graph.facebook.com/v2.7/" + user.FBUserID + "/picture?g&width=128&height=128";
                        MonoSingleton<WWWManager>.Instance.LoadWWWAsync(m_targetUrl, OnCallbackDownload);
                    }
                }
            }
        }
    }
    #endregion

    #region Private Method
    void OnCallbackDownload(WWWManager.WWWObject data)
    {
        // A download asked for an earlier player is dropped.
        if (data.path != m_targetUrl)
        {
            return;
        }

        // On failure the same URL is requested again while m_nTryCount is below 3, giving at most
        // four attempts per Activate.
        if (MonoSingleton<WWWManager>.Instance.IsSuccess(data))
        {
            // 기존 이미지가 없다면 클래스 맴버에 할당
            if (profilePic == null)
            {
                profilePic = data.www.texture;
            }

            // 이미지 적용
            if (texPhoto != null)
            {
                texPhoto.mainTexture = profilePic;
            }
        }
        else if (m_nTryCount < TRY_MAX_COUNT)
        {
            // Error
            ++m_nTryCount;

            MonoSingleton<WWWManager>.Instance.LoadWWWAsync(m_targetUrl, OnCallbackDownload);
        }
    }
    #endregion
}
