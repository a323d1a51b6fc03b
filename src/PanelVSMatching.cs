/*
 * Runs the versus-matching popup, from the search intro to the pot count-up. When shown, it resets
 * the chip counters and plays the intro with a looping search sound. SetIntro fills in the local
 * profile, half of the reward chip pool for each side, and the stage emblem and background icons.
 * PlayOutro1 fills in both profiles, swaps the search loop for a done sound, and starts PlayChip,
 * which raises the shared pot while lowering each player's half. PlayOutro2 plays the closing
 * clip, and both outro methods return clip lengths so callers can time the next step.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Nettention.Proud;
using I2.Loc;
using System.Collections;
using NetworkCommon;
using TableHeader;

/// <summary>
/// Panel vs matching.
/// </summary>
public class PanelVSMatching : UIPopupPanel
{
    /* private */
    #region private - field

    [SerializeField] private UIObjectProfileRecord scriptProfileMe; 
    [SerializeField] private UIObjectProfileRecord scriptProfileOther;
    [SerializeField] private UITexture texRolling;
    [SerializeField] private Texture texRes;
    [SerializeField] private GameObject btnBack;
    [SerializeField] private Animation aniCtrl;
    [SerializeField] private UILabel labelMyChip;
    [SerializeField] private UILabel labelRivalChip;
    [SerializeField] private UILabel labelRivalChipBackground;
    [SerializeField] private UILabel labelChip;
    [SerializeField] private UILabel labelChipBackground;
    [SerializeField] private AssetImageLoader loaderIconEmblem;
    [SerializeField] private AssetImageLoader loaderIconBG;

    /// <summary>
    /// Clip names played on aniCtrl; OnOutroAnimEvent also checks OUTRO1 to decide which sound an
    /// animation event plays.
    /// </summary>
    string INTRO = "VsMatchingIntro";
    string OUTRO1 = "VsMatchingOutro1";
    string OUTRO2 = "VsMatchingOutro2";

    /// <summary>
    /// Set by SetIntro and invoked on each back click through Utility.SafeInvoke; OnOut does not
    /// clear it, so it stays in place until the next SetIntro.
    /// </summary>
    System.Action m_eventBack;

    /// <summary>
    /// Countdown that PlayChip sets to 1.3 seconds once its delay ends; the coroutine exits on the
    /// first frame it is at or below zero.
    /// </summary>
    float m_playChip_timer;
    /// <summary>
    /// Pot amount shown so far, counted up by PlayChip from zero toward reward_chip and reset to
    /// zero in OnIn.
    /// </summary>
    float m_reward_chip;

    /// <summary>
    /// Starting halves captured in PlayOutro1; on each frame PlayChip shows each side as its half
    /// minus half of the pot counted so far.
    /// </summary>
    int m_player1_chip;
    int m_player2_chip;

    #endregion

    /* public */
    #region public - method

    void Awake()
    {
        // The click handler is registered once here, not on each showing, so repeated OnIn calls
        // do not add listeners.
        UIEventListener.Get(btnBack).onClick = OnClickBtn;
    }

    /// <summary>
    /// Ins the specified isFirstCall.
    /// </summary>
    /// <param name="isFirstCall">If set to <c>true</c> is first call.</param>
    protected override void OnIn(bool isFirstCall)
    {
        // Clears counters from an earlier showing so a new count-up starts from zero.
        m_playChip_timer = 0f;
        m_reward_chip = 0f;
        labelChip.text = string.Empty;
        // The background label shows the full pool at once, while labelChip stays empty until
        // PlayChip writes the running value.
        labelChipBackground.text = string.Format("{0:#,0}", Singleton<GlobalData>.Instance.reward_chip);

        // texRolling may be left unassigned, so the texture is applied only when it exists.
        if (texRolling != null)
        {
            texRolling.mainTexture = texRes;
        }

        PlayIntroAni();
    }

    protected override void OnOut()
    {
        loaderIconBG.Clear();
        loaderIconEmblem.Clear();
        scriptProfileMe.Clear();
        scriptProfileOther.Clear();
        aniCtrl.Stop();
        // StopCoroutine with a string only stops coroutines started with the string overload,
        // which is how PlayOutro1 starts PlayChip.
        StopCoroutine("PlayChip");
        // Stops the search loop from PlayIntroAni in case the panel closes before PlayOutro1 has
        // stopped it.
        MonoSingleton<SoundManager>.Instance.StopLoopClip(AttachedSoundData.UI_MULTI_SEARCHING);
    }

    /// <summary>
    /// Escape runs the same path as a click, but only while the back button is visible, so hiding
    /// it on the first click also blocks escape.
    /// </summary>
    protected override void OnEventEscape()
    {
        if (btnBack.activeInHierarchy)
        {
            OnClickBtn(btnBack);
        }
    }

    void OnClickBtn(GameObject obj)
    {
        MonoSingleton<SoundManager>.Instance.PlayBtnSE(obj);
        if (obj == btnBack)
        {
            // The button hides itself before the callback runs, and OnEventEscape checks
            // activeInHierarchy, so the callback cannot fire again until BackBtnActivate or
            // PlayIntroAni shows the button.
            btnBack.SetActive(false);
            Utility.SafeInvoke(m_eventBack);
        }
    }

    /// <summary>
    /// Lets the owner show the back button again after a click has hidden it.
    /// </summary>
    public void BackBtnActivate()
    {
        if (btnBack != null)
        {
            btnBack.SetActive(true);
        }
    }

    /// <summary>
    /// Stops the count-up and then closes the panel through Out.
    /// </summary>
    public void BackOut()
    {
        StopCoroutine("PlayChip");
        Out();
    }

    /// <summary>
    /// Plaies the intro ani.
    /// </summary>
    void PlayIntroAni()
    {
        // The back button is shown for the whole searching phase and hidden by its own click.
        btnBack.SetActive(true);
        AniUtility.ResetPlay(aniCtrl, INTRO);
        MonoSingleton<SoundManager>.Instance.PlayLoopClip(AttachedSoundData.UI_MULTI_SEARCHING);
    }

    /// <summary>
    /// Sets the intro.
    /// </summary>
    public void SetIntro(int pvp_id, System.Action eventBack)
    {
        m_eventBack = eventBack;
        scriptProfileMe.SetData(Singleton<UserManager>.Instance.LocalUser);
        scriptProfileMe.HideLevel();
        // Each side shows half the pool by integer division, so an odd pool drops one chip: 101
        // gives 50 and 50.
        labelMyChip.text = string.Format("{0:#,0}", Singleton<GlobalData>.Instance.reward_chip / 2);
        labelRivalChipBackground.text = string.Format("{0:#,0}", Singleton<GlobalData>.Instance.reward_chip / 2);

        // A missing stage row or field shape leaves both icon loaders unchanged.
        var data = TableManager.GetData<TableHeader_PvPStageInfo>(TableManager.TableType.PvPStageInfo, pvp_id);
        if (data != null)
        {
            var field_data = Singleton<TableManager>.Instance.GetFieldShapeData(data.FieldDataID);
            if (field_data != null)
            {
                loaderIconEmblem.SetUIImage(ResourceManager.ObjType.BgIcon, field_data.EmblemIconName, 1, false, true);
                loaderIconBG.SetUIImage(ResourceManager.ObjType.BgIcon, field_data.BGIconName, 1, false, false);
            }
        }
    }

    /// <summary>
    /// Plaies the outro1 ani.
    /// </summary>
    public float PlayOutro1()
    {
        // Activates the object first because Unity does not start coroutines or play animations on
        // an inactive GameObject.
        if (!_activeSelf)
        {
            _gameObject.SetActive(true);
        }

        // The rival's chip label is set here because the rival is only known by this point.
        labelRivalChip.text = string.Format("{0:#,0}", Singleton<GlobalData>.Instance.reward_chip / 2);

        // Both halves are snapshots of the pool at outro time and serve as the base that PlayChip
        // subtracts from.
        m_player1_chip = Singleton<GlobalData>.Instance.reward_chip / 2;
        m_player2_chip = Singleton<GlobalData>.Instance.reward_chip / 2;

        AniUtility.ResetPlay(aniCtrl, OUTRO1);
        scriptProfileMe.SetData(Singleton<UserManager>.Instance.LocalUser);
        scriptProfileOther.SetData(Singleton<UserManager>.Instance.RivalUser);
        scriptProfileMe.HideLevel();
        scriptProfileOther.HideLevel();
        // The search loop and the background music stop before the done sound, so the sound plays
        // alone.
        MonoSingleton<SoundManager>.Instance.StopLoopClip(AttachedSoundData.UI_MULTI_SEARCHING);
        MonoSingleton<SoundManager>.Instance.StopBGM();
        MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.UI_MULTI_SEARCHING_DONE);
        // Started by name so that OnOut and BackOut can stop it by name.
        StartCoroutine("PlayChip");

        // Returns the OUTRO1 length in seconds. PlayChip keeps its own schedule of 0.583 seconds
        // plus its countdown and is not tied to this value.
        return aniCtrl[OUTRO1].length;
    }

    /// <summary>
    /// Plaies the outro2 ani.
    /// </summary>
    public float PlayOutro2()
    {
        // Same activation guard as PlayOutro1, so the clip can play even if the panel was hidden.
        if (!_activeSelf)
        {
            _gameObject.SetActive(true);
        }

        AniUtility.ResetPlay(aniCtrl, OUTRO2);
        MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.UI_START_1ON1);
        // Returns the OUTRO2 length so the caller can wait for the clip to end.
        return aniCtrl[OUTRO2].length;
    }

    /// <summary>
    /// Chooses the sound for an animation event by the clip that is playing: the coin sound during
    /// OUTRO1 and the cut-in sound otherwise.
    /// </summary>
    void OnOutroAnimEvent()
    {
        if(aniCtrl.IsPlaying(OUTRO1))
        {
            MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.SE_COINGET);
        }
        else
        {
            MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.UI_MULTI_CUTIN);
        }
    }

    IEnumerator PlayChip()
    {
        // Waits before counting so the pot starts rising in step with the outro animation.
        yield return new WaitForSeconds(0.583f);
        m_playChip_timer = 1.3f;
        while (true)
        {
            yield return null;

            // The pool is read again on every frame, so a change to reward_chip during the
            // count-up is picked up.
            int total_fee = Singleton<GlobalData>.Instance.reward_chip;

            if (m_reward_chip < total_fee)
            {
                // The countdown only decreases on frames where the pot is still below the pool.
                m_playChip_timer -= Time.deltaTime;
                m_reward_chip += total_fee * Time.deltaTime;
                // The int cast drops fractions on each frame. With a pool of 100 at 60 fps, each
                // frame adds 1.66 and the cast keeps 1, so the pot grows by whole chips.
                m_reward_chip = (int)Mathf.Min(m_reward_chip, total_fee);

                labelChip.text = string.Format("{0:#,0}", (int)m_reward_chip);
                // With a pool of 200, each half starts at 100; when the pot reaches 60, both
                // players show 100 − 30 = 70.
                labelMyChip.text = string.Format("{0:#,0}", m_player1_chip - (int)(m_reward_chip / 2));
                labelRivalChip.text = string.Format("{0:#,0}", m_player2_chip - (int)(m_reward_chip / 2));
            }

            // 일정 시간 지나면
            if(m_playChip_timer <= 0f)
            {
                yield break;
            }
        }
    }

    #endregion

}
