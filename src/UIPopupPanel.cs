using System.Collections;
using UnityEngine;

/// <summary>
/// Base of every popup and screen: shown by In with its NGUI panels at the given depth and hidden
/// by Out, after the out animation if the panel has one. UIPopupPanelManager drives the layering.
/// </summary>
public abstract class UIPopupPanel : MonoBehaviourObject
{
    // Plays its clip on In; a clip whose name ends with "out" plays on Out.
    [SerializeField]
    protected Animation _animation;

    private UIPanel[] m_panels;
    private int[] m_depthOffsets;
    private float[] m_alphas;

    private bool m_isAwake = false;
    private bool m_isIn = false;
    private bool m_isFirstIn = true;
    private bool m_isFirstOut = false;
    private bool m_isFocus = false;
    private bool m_isForceHide = false;

    public bool IsIn
    {
        get
        {
            return m_isIn;
        }
    }

    // Out has started; the out animation may still be playing.
    public bool IsFirstOut
    {
        get
        {
            return m_isFirstOut;
        }
    }

    // Set by UIPopupPanelManager on a panel that stays open into the next popup set.
    public bool SetRecycle { get; set; }

    private void Awake()
    {
        Initialize();

        if (m_isIn == false)
        {
            SetActive(false);
        }
    }

    /// <summary>
    /// Runs OnAwake once, from Awake or from the first In when a subclass declares its own Awake.
    /// The panels' authored depths are kept as offsets from the lowest one.
    /// </summary>
    private void Initialize()
    {
        if (m_isAwake) return;
        m_isAwake = true;

        if (_animation == null) _animation = GetComponent<Animation>();
        OnAwake();

        m_panels = GetComponentsInChildren<UIPanel>(true);
        m_depthOffsets = new int[m_panels.Length];
        m_alphas = new float[m_panels.Length];
        int min = int.MaxValue;
        for (int i = 0; i < m_panels.Length; ++i)
        {
            min = Mathf.Min(min, m_panels[i].depth);
        }
        for (int i = 0; i < m_panels.Length; ++i)
        {
            m_depthOffsets[i] = m_panels[i].depth - min;
        }
    }

    public void In(int depth)
    {
        Initialize();

        m_isIn = true;
        m_isFirstOut = false;
        m_isFocus = true;
        ShowPanels(true);
        SetActive(true);
        RebuildDepth(depth);

        if (_animation != null && _animation.clip != null)
        {
            _animation.Play(_animation.clip.name);
        }

        bool isFirstCall = m_isFirstIn;
        m_isFirstIn = false;
        OnIn(isFirstCall);
    }

    // Hides the panel when the out clip ends, or at once without one or without is_animation.
    public void Out(bool is_animation = true)
    {
        if (m_isIn == false) return;

        m_isIn = false;
        m_isFirstOut = true;
        OnOut();
        if (m_isIn) return;

        string clipName = is_animation ? GetOutClipName() : null;
        if (clipName != null && _activeSelf)
        {
            _animation.Play(clipName);
            StartCoroutine(WaitOut(clipName));
        }
        else
        {
            SetActive(false);
        }
    }

    public void OutNow()
    {
        if (m_isIn)
        {
            m_isIn = false;
            m_isFirstOut = true;
            OnOut();
            if (m_isIn) return;
        }

        if (_animation != null) _animation.Stop();
        SetActive(false);
    }

    private string GetOutClipName()
    {
        if (_animation == null) return null;

        foreach (AnimationState state in _animation)
        {
            if (state.name.ToLower().EndsWith("out")) return state.name;
        }
        return null;
    }

    private IEnumerator WaitOut(string clipName)
    {
        while (m_isIn == false && _animation.IsPlaying(clipName))
        {
            yield return null;
        }

        // An In during the out animation keeps the panel shown.
        if (m_isIn == false)
        {
            SetActive(false);
        }
    }

    public void Focus()
    {
        ShowPanels(true);

        if (m_isFocus) return;
        m_isFocus = true;
        OnFocus();
    }

    public void LostFocus()
    {
        m_isFocus = false;
    }

    public void RebuildDepth(int depth)
    {
        Initialize();

        for (int i = 0; i < m_panels.Length; ++i)
        {
            if (m_panels[i] != null) m_panels[i].depth = depth + m_depthOffsets[i];
        }
    }

    public void SetEscape()
    {
        if (m_isIn) OnEventEscape();
    }

    // Hides the panel under a popup opened with hide_prev; it stays in, and Focus shows it again.
    public void SetForceHide()
    {
        ShowPanels(false);
    }

    // Hiding keeps each panel's alpha, and showing gives it back.
    private void ShowPanels(bool show)
    {
        if (m_panels == null || m_isForceHide == !show) return;
        m_isForceHide = !show;

        for (int i = 0; i < m_panels.Length; ++i)
        {
            if (m_panels[i] == null) continue;
            if (!show) m_alphas[i] = m_panels[i].alpha;
            m_panels[i].alpha = show ? m_alphas[i] : 0f;
        }
    }

    #region virtual method

    protected virtual void OnAwake() { }

    protected virtual void OnIn(bool isFirstCall) { }

    protected virtual void OnOut() { }

    protected virtual void OnFocus() { }

    protected virtual void OnEventEscape() { }

    #endregion
}
