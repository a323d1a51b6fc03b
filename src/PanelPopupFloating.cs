/*
 * Shows an offline warning animation: SetData records the connection state and Play shows or hides
 * the animation to match.
 */
using UnityEngine;

public class PanelPopupFloating : UIPopupPanel
{
    [SerializeField] private Animation anim;

    private bool m_isOffline;

    private void Awake()
    {
        // Starts as offline, so Play shows the warning unless SetData reported online first.
        m_isOffline = true;
        anim.gameObject.SetActive(false);
    }

    protected override void OnIn(bool isFirstCall)
    {
        base.OnIn(isFirstCall);
        Play();
    }

    public void SetData( bool isOnline )
    {
        // With the tutorial net-warning skip set, offline reports are ignored and the previous
        // state is kept.
        if (Singleton<TutorialManager>.Instance.IsSkipNetWarning
            && isOnline == false  )
            return;

        m_isOffline = !isOnline;

    }

    public void Play()
    {
        if (m_isOffline && !anim.gameObject.activeSelf)
        {
            anim.gameObject.SetActive(true);
            AniUtility.ResetPlay(anim, "FloatingIntro");
        }
        else if (!m_isOffline)
        {
            anim.gameObject.SetActive(false);
        }
    }
}
