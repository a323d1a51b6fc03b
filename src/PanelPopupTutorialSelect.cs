/*
 * Lets the player choose the normal or multi-touch tutorial. A choice stores the tutorial type and
 * starts preloading the tutorial environment through the panel's own loader. When loading
 * completes, a coroutine waits 0.1 s and switches the phase to Tutorial with the stored type.
 * Close clears the loader and closes the popup, and OnOut resets the choice to None.
 */
using UnityEngine;
using System.Collections;

public class PanelPopupTutorialSelect : UIPopupPanel
{
    // EDIT
    // ================================================================
    [SerializeField]
    GameObject btnDefault;
    [SerializeField]
    GameObject btnMulti;

    [SerializeField]
    GameObject btnClose;
    
    // MEMBER
    // ================================================================
    CommonDefines.TutorialType m_target = CommonDefines.TutorialType.None;

    /// <summary>
    /// One loader per panel, reused for every preload and emptied by Close.
    /// </summary>
    AssetSceneLoader m_loader = new AssetSceneLoader();

    void Awake()
    {
        UIEventListener.Get(btnDefault).onClick = OnClickBtn;
        UIEventListener.Get(btnMulti).onClick = OnClickBtn;

        UIEventListener.Get(btnClose).onClick = OnClickBtn;
    }

    protected override void OnIn( bool isFirstCall )
    {
        base.OnIn( isFirstCall );
    }
    protected override void OnOut()
    {
        base.OnOut();

        m_target = CommonDefines.TutorialType.None;
    }

    protected override void OnEventEscape()
    {
        if (btnClose.activeInHierarchy)
        {
            OnClickBtn(btnClose);
        }
    }

    void OnClickBtn(GameObject obj)
    {
        if (btnDefault == obj)
        {
            // Only the stored type differs between the two buttons; both start the same preload.
            m_target = CommonDefines.TutorialType.Normal;            
            PhaseTutorial.PreloadEnv(m_loader, OnLoadComplete);
        }
        else if (btnMulti == obj)
        {
            m_target = CommonDefines.TutorialType.MultiTouch;            
            PhaseTutorial.PreloadEnv(m_loader, OnLoadComplete);
        }

        else if (btnClose == obj)
        {
            m_loader.Clear();

            Out();
        }

       // The click sound plays for every object routed here, including unmatched ones, and
       // receives the clicked object.
       MonoSingleton<SoundManager>.Instance.PlayBtnSE(obj);
    }

    void OnLoadComplete()
    {
        StartCoroutine(DelayedPlay(0.1f));
    }

    /// <summary>
    /// Delays the phase change by the given number of seconds; m_target is read only after the
    /// wait.
    /// </summary>
    IEnumerator DelayedPlay(float value)
    {
        yield return new WaitForSeconds(value);

        // The type passed is whatever m_target holds after the wait, so the last selection made
        // before this point is used.
        VolatileMonoSingleton<PhaseManager>.Instance_noneCreate.ChangePhase( CommonDefines.Phase.Tutorial, m_target );
    }
}
