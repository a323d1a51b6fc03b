/*
 * Result screen for a rush match. Play shows the root and fills both profiles from UserManager,
 * each placed by TeamIndex with a blue background for the local user and red for the rival. It
 * plays popup sounds, stores the end type and winner, picks the result bar and starts the
 * "RushResult" clip. The clip's OnAniEvent_* handlers read the stored m_endtype and m_winner to
 * play sounds, set the bar's subtext and reveal the winner's profile sprite, so they depend on
 * Play having run. Clear drops that state and hides everything. resultData 0 is the local win bar,
 * 1 the draw or no-play bar, 2 the local loss bar.
 */
using UnityEngine;
using System.Collections;

public class UIObjectRushGameResult : MonoBehaviour {
    /// <summary>
    /// Index 0 is used for the local user's profile, 1 for the rival's.
    /// </summary>
    private string[]                PROFILE_BG_NAME = new string[] { "ProfileBackBlue", "ProfileBackRed" };

    [SerializeField]
    private GameObject              objSelf;

    [SerializeField]
    private Animation               aniCtrl;

    [SerializeField]
    private UISprite[]              sprScoreLight;

    [SerializeField]
    private UILabel[]               labelScore;

    [SerializeField]
    private ResultData[]            resultData;

    [SerializeField]
    private PlayerData[]            playerData;

    /// <summary>
    /// Stored by Play and read later by the animation event handlers.
    /// </summary>
    private Player                  m_winner;

    private CommonDefines.MatchEndType      m_endtype;
    
    //--------------------------------------------------------------------------------
    [System.Serializable]
    private class ResultData {
        public GameObject[]         objs;
        public UILabel              labelSub;
        public Transform            transBG;

        /// <summary>
        /// team_index -1 leaves the background untouched; sub_data defaults to an empty subtext.
        /// </summary>
        public void SetActive(bool is_active, int team_index = -1, string sub_data = "") {
            for (int i=0, loop=objs.Length; i<loop; i++) {
                objs[i].SetActive(is_active);
            }

            if (is_active) {
                // Text and background change only when activating; hiding touches just the
                // objects.
                labelSub.text       = sub_data;

                if (transBG != null && team_index >= 0) {
                    Vector3 scale = transBG.localScale;
                    // Team 0 keeps the background as drawn and any other team mirrors it
                    // horizontally; the x scale becomes exactly 1 or -1 whatever it was before.
                    scale.x         = (team_index == 0) ? 1.0f : -1.0f;
                    transBG.localScale = scale;
                }
            }
        }
    }

    //--------------------------------------------------------------------------------
    [System.Serializable]
    private class PlayerData {
        public UITexture            texPhoto;

        public AssetImageLoader     loaderFlag;

        public UILabel              labelName;

        public UISprite             sprProfile;

        public Animation            aniPhotoScale;

        public Animation            aniTrophy;

        public UILabel              labelScore;
    }

    //--------------------------------------------------------------------------------
    public void Play(CommonDefines.MatchEndType end_type, Player winner, Player loser) {
        objSelf.SetActive(true);

        SetPlayerData();

        MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.SE_RESULT_POPUP);
        MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.SE_BRONZEMEDALCROWD);

        m_endtype = end_type;
        m_winner = winner;

        if (m_winner != null) {
            // The rush win achievement counts only when the local user is the winner.
            if (Singleton<UserManager>.Instance.IsLocalPlayer(m_winner)) {
                PlayGameManager.Instance.AchievementIncrement(PlayGameManager.eAchievementEvent.WinRush);
            }
        }

        // SetBar reads m_endtype and m_winner, so it must come after they are stored.
        SetBar();
		// The event handlers below are driven from this clip.
		AniUtility.ResetPlay(aniCtrl, "RushResult");
    }

    //--------------------------------------------------------------------------------
    private void SetPlayerData() {
        for (int i=0, loop=sprScoreLight.Length; i<loop; i++) {
            // Score lights and score colours are reset on every Play.
            sprScoreLight[i].color      = Color.black;
        }

        for (int i=0, loop=labelScore.Length; i<loop; i++) {
            labelScore[i].color         = Color.white;
        }

        Player player                   = Singleton<UserManager>.Instance.LocalUser.playerData;
        // TeamIndex picks the playerData slot, so it must be a valid index; local and rival need
        // different teams or the rival overwrites the local entry.
        playerData[player.TeamIndex].labelName.text = player.NickName;
        playerData[player.TeamIndex].sprProfile.spriteName = PROFILE_BG_NAME[0];
        playerData[player.TeamIndex].labelScore.text = player.GetTotalScore().ToString();
        string flag_name                = ResourceManager.GetFlagResName(player.Country);
        playerData[player.TeamIndex].loaderFlag.SetUIImage(ResourceManager.ObjType.NationalFlag, flag_name, 1, true, false, 0);
        // A default image is set first and replaced below only when a better one is available.
        playerData[player.TeamIndex].texPhoto.mainTexture = MonoSingleton<ResourceManager>.Instance.GetDefaultProfileImg(player.NickName, player.AILevel > 0);
        // AI players with an FB id get one of two stock images by the parity of the id's length:
        // length 10 picks image 2, length 9 picks image 1. Non-AI players with an FB id fetch
        // their photo asynchronously instead.
        if (player.AILevel > 0) {
            if (!string.IsNullOrEmpty(player.FBUserID)) {
                int num = 1;
                if (player.FBUserID.Length % 2 == 0) {
                    num = 2;
                }
                playerData[player.TeamIndex].texPhoto.mainTexture = MonoSingleton<ResourceManager>.Instance.GetDefaultImage(ResourceManager.ObjType.Profile, num);
            }
        } else if (!string.IsNullOrEmpty(player.FBUserID)) {
            // The coroutine replaces the texture only on success, so the default stays if the
            // download fails.
            StartCoroutine(doLoad(playerData[player.TeamIndex].texPhoto, player));
        }
        // Same steps for the rival, with the red background.
        player = Singleton<UserManager>.Instance.RivalUser.playerData;
        playerData[player.TeamIndex].labelName.text = player.NickName;
        playerData[player.TeamIndex].sprProfile.spriteName = PROFILE_BG_NAME[1];
        playerData[player.TeamIndex].labelScore.text = player.GetTotalScore().ToString();
        flag_name = ResourceManager.GetFlagResName(player.Country);
        playerData[player.TeamIndex].loaderFlag.SetUIImage(ResourceManager.ObjType.NationalFlag, flag_name, 1, true, false, 0);
        playerData[player.TeamIndex].texPhoto.mainTexture = MonoSingleton<ResourceManager>.Instance.GetDefaultProfileImg(player.NickName, player.AILevel > 0);
        if (player.AILevel > 0) {
            if (!string.IsNullOrEmpty(player.FBUserID)) {
                int num2 = 1;
                if (player.FBUserID.Length % 2 == 0) {
                    num2 = 2;
                }
                playerData[player.TeamIndex].texPhoto.mainTexture = MonoSingleton<ResourceManager>.Instance.GetDefaultImage(ResourceManager.ObjType.Profile, num2);
            }
        } else if (!string.IsNullOrEmpty(player.FBUserID)) {
            StartCoroutine(doLoad(playerData[player.TeamIndex].texPhoto, player));
        }
    }

    //--------------------------------------------------------------------------------
    private void SetBar() {
        switch(m_endtype) {
            case CommonDefines.MatchEndType.Draw: {
                // Draw and no-play share bar 1, oriented by the local user's team.
                resultData[1].SetActive(true, Singleton<UserManager>.Instance.LocalUser.playerData.TeamIndex); 
            } break;

            case CommonDefines.MatchEndType.NoPlay: {
                resultData[1].SetActive(true, Singleton<UserManager>.Instance.LocalUser.playerData.TeamIndex);
            } break;

            case CommonDefines.MatchEndType.HasWinner: {
                if (m_winner == null) {
                    // A winner end type without a winner shows no bar.
                    return;
                }

                if (Singleton<UserManager>.Instance.IsLocalPlayer(m_winner)) {
                    resultData[0].SetActive(true, m_winner.TeamIndex);
                }
                else {
                    // The loss bar is oriented by the other team index; a winner on team 1 gives
                    // 0.
                    resultData[2].SetActive(true, 1 - m_winner.TeamIndex);
                }
            } break;
        }
    }

    IEnumerator doLoad(UITexture target_tex, Player target)
    {
        // Polls once per frame until the cache system is ready before starting the download.
        while (Caching.ready == false) {
            yield return null;
        }

        // Requests the player's 128×128 profile picture from the Facebook Graph API by FB user id.
        WWW www = new WWW("http://graph.facebook.com/v2.7/" + target.FBUserID + "/picture?g&width=128&height=128");
        yield return www;
        // On error the texture is left as it was.
        if (string.IsNullOrEmpty(www.error) == true)
        {
            target_tex.mainTexture = www.texture;
        }
    }

    //--------------------------------------------------------------------------------
    public void Clear() {
        // Resetting the end type to None makes any later winner events return without effect.
        m_winner = null;
        m_endtype = CommonDefines.MatchEndType.None;
        aniCtrl.Stop();

        for (int i=0, loop=resultData.Length; i<loop; i++) {
            resultData[i].SetActive(false);
        }

        for (int i=0, loop=playerData.Length; i<loop; i++) {
            // Profile sprites stay hidden until OnAniEvent_ShowResultText reveals the winner's.
            playerData[i].sprProfile.gameObject.SetActive(false);
            playerData[i].loaderFlag.Clear();
        }

        objSelf.SetActive(false);
    }

    private void PlayPhotoScaleAni() {
        // With no winner there is no photo to scale.
        if (m_winner == null) {
            return;
        }

        AniUtility.ResetPlay(playerData[m_winner.TeamIndex].aniPhotoScale);
    }

    private void OnAniEvent_WinnerEffect() {
        // Runs only for a decided match with a stored winner.
        if(m_endtype != CommonDefines.MatchEndType.HasWinner || m_winner == null) {
            return;
        }

        AniUtility.ResetPlay(playerData[m_winner.TeamIndex].aniTrophy);
        MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.UI_RUSH_POINT);
    }

    private void OnAniEvent_Score() {
        MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.UI_CHALLENGERESULT);
    }

    private void OnAniEvent_WinSnd() {
        // The win sound plays only when the local user is the winner.
        if (m_endtype != CommonDefines.MatchEndType.HasWinner) {
            return;
        }

        if (Singleton<UserManager>.Instance.IsLocalPlayer(m_winner)) {
            MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.SE_CLASSIC_RESULT_WIN);
        }
    }

    private void OnAniEvent_ShowResultText() {
        switch(m_endtype) {
            // A draw keeps the subtext SetBar left, the empty default.
            case CommonDefines.MatchEndType.Draw: {
            } break;

            case CommonDefines.MatchEndType.NoPlay: {
                resultData[1].labelSub.text = "NO PLAY";
            } break;

            case CommonDefines.MatchEndType.HasWinner: {
                if (m_winner == null) {
                    return;
                }

                if (Singleton<UserManager>.Instance.IsLocalPlayer(m_winner)) {
                    string message                  = string.Empty;
                    // Quitting by the rival is checked before extended mode; a plain win leaves
                    // the subtext empty.
                    if(VolatileMonoSingleton<InGameManager>.Instance_noneCreate.IsUnearnedWin())
                        message                         = "YOUR RIVAL HAS QUIT THE GAME";
                    else if(VolatileMonoSingleton<InGameManager>.Instance_noneCreate.IsExtendedMode()) {
                        message                         = "You've shot an arrow much closer than your rival!";
                    }

                    resultData[0].labelSub.text     = message;

                    MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.VO_YOUWIN);
                    MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.SE_GOLDMEDALCROWD);
                    MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.SE_RESULT_WIN);
                }
                else {
                    string message                  = string.Empty;
                    // Only an extended-mode loss gets an explanatory subtext.
                    if (VolatileMonoSingleton<InGameManager>.Instance_noneCreate.IsExtendedMode()) {
                        message                         = "Your rival has shot an arrow much closer than you";
                    }

                    resultData[2].labelSub.text     = message;

                    MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.VO_YOULOSE);

                    MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.SE_SET_CROWD_DRAW);
                    MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.SE_RESULT_LOSE);
                }

                // A winner exists here, as checked at the start of this case.
                playerData[m_winner.TeamIndex].sprProfile.gameObject.SetActive(true);
            } break;
        }
    }

    /// <summary>
    /// Same as PlayPhotoScaleAni, triggered from the result clip.
    /// </summary>
    private void OnAniEvent_PhotoScale() {
        if (m_winner == null) {
            return;
        }

        AniUtility.ResetPlay(playerData[m_winner.TeamIndex].aniPhotoScale);
    }
}
