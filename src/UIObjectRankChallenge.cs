/*
 * Fills one row of the challenge ranking: rank, top-three medal, level, name, clear time, flag,
 * own-row marker and profile photo. When the row shows the same FB user again, the photo comes
 * from a cached texture. Otherwise the default image is set and, if the row is active and enabled,
 * the FB picture is downloaded, with OnCallbackDownload retrying failures.
 */
using UnityEngine;

public class UIObjectRankChallenge : MonoBehaviour
{
    #region Variable
    const int TRY_MAX_COUNT = 3;

    [SerializeField] UILabel labelRank;
    [SerializeField] GameObject objTop3;
    [SerializeField] UISprite sprTop3;
    [SerializeField] UILabel labelLv;
    [SerializeField] UILabel labelName;
    [SerializeField] UILabel labelTime;
    [SerializeField] UITexture texPhoto;
    [SerializeField] GameObject objMyRank;
    [SerializeField] AssetImageLoader loaderFlag;

    Texture2D profilePic;
    string m_targetUrl;
    string m_fbUserID = string.Empty;
    /// <summary>
    /// Counts retries for the current URL; with TRY_MAX_COUNT 3, one request makes at most four
    /// attempts.
    /// </summary>
    int m_nTryCount;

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
    public void Activate(RankUserItem user, int rank, bool isMine)
    {
        // rank is zero-based, and -1 means unranked: -1 shows "-" and 0 shows "1".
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
        labelTime.text = ClearTime(user.GetCallengeClearTicks());

        // With no Nation the flag loader is not called, so this call leaves the flag image as it
        // was.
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
            }
            else
            {
                objMyRank.SetActive(false);
            }
        }

        if (texPhoto != null)
        {
            // Drops the cached picture and URL when the new user has no FB ID or a different one.
            // This keeps a reused row from showing the previous player's photo, and a late
            // callback for the old URL then fails the path check.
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

                    // When the row is inactive, m_fbUserID is stored but no request starts and
                    // m_targetUrl stays null, so a later Activate for the same user tries the
                    // download again.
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
    private string ClearTime(long time)
    {
        // Zero ticks mean no record and show a dash placeholder; any other value is read as
        // TimeSpan ticks of 100 ns.
        if (time == 0)
        {
            return string.Format("-D -H -M -S");
        }
        else
        {
            System.TimeSpan timespan = new System.TimeSpan(time);
            // 순서대로 days , hour , minute , second 출력
            return Singleton<GlobalData>.Instance.GetChallengeRecordTime(timespan);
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

        if (MonoSingleton<WWWManager>.Instance.IsSuccess(data))
        {
            // A texture already held is kept, so a second success for the same URL does not
            // replace it.
            if (profilePic == null)
            {
                profilePic = data.www.texture;
            }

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
