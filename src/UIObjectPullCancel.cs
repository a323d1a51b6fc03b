/*
 * Tracks whether the player cancels a pull through a collider object, and exposes the result as
 * IsCancelActivated. Activate arms it and shows its image. Drag and click events on the collider
 * then set or clear the cancel flag, and Clear disarms it. PlayEffect only shows the effect root.
 */
using UnityEngine;

public class UIObjectPullCancel : MonoBehaviour
{
    #region Variable
    [SerializeField] GameObject objCollider;
    [SerializeField] GameObject objImageRoot;
    [SerializeField] GameObject objEffectRoot;

    /// <summary>
    /// Gates every event handler: until Activate runs, drags and clicks leave m_isCancel unchanged.
    /// </summary>
    bool m_isActivated;
    bool m_isCancel;
    #endregion

    #region Property
    public bool IsCancelActivated
    {
        get { return m_isCancel; }
    }
    #endregion

    #region Unity Method
    void Awake()
    {
        // 이벤트 리스너는 콜리더 오브젝트에 단다
        // UIEventListener.Get 을 호출 시 해당 오브젝트에 이벤트 리스너가 없으면 새롭게 붙여진다
        UIEventListener.Get(objCollider).onDragOver = OnDragOver;
        UIEventListener.Get(objCollider).onDragOut = OnDragOut;
        UIEventListener.Get(objCollider).onClick = OnClicked;

        objEffectRoot.SetActive(false);
    }
    /// <summary>
    /// Each time the object is enabled, both visuals start hidden, whatever state Clear or Activate
    /// left.
    /// </summary>
    void OnEnable()
    {
        objImageRoot.SetActive(false);
        objEffectRoot.SetActive(false);
    }
    #endregion

    #region Public Method
    /// <summary>
    /// Unlike Activate, this leaves objEffectRoot as it is.
    /// </summary>
    public void Clear()
    {
        m_isCancel = false;
        m_isActivated = false;
        objImageRoot.SetActive(false);
    }
    public void Activate()
    {
        m_isActivated = true;
        m_isCancel = false;
        objImageRoot.SetActive(true);
        objEffectRoot.SetActive(false);
    }
    public void PlayEffect()
    {
        objEffectRoot.SetActive(true);
    }
    #endregion

    #region Event Delegate
    void OnDragOver(GameObject obj)
    {
        if (!m_isActivated)
        {
            return;
        }

        // 멀티 터치 예외처리 => 취소
        if (IsMultiTouchCheck())
        {
            m_isCancel = true;
        }
    }
    void OnDragOut(GameObject obj)
    {
        if (!m_isActivated)
        {
            return;
        }

        // 멀티터치 예외처리 했으면 => 발사
        if (UICamera.currentTouch.current != UICamera.currentTouch.last)
        {
            m_isCancel = false;
        }
    }
    /// <summary>
    /// While armed, a click always marks a cancel and sends a force-touch event with 1f.
    /// </summary>
    void OnClicked(GameObject go)
    {
        if (!m_isActivated)
        {
            return;
        }

        m_isCancel = true;
        
        EventManager.ExecuteEvent_ForceTouch(1f);
    }
    #endregion

    #region Private Method
    bool IsMultiTouchCheck()
    {
        return Input.touchCount <= 1;
    }
    #endregion
}
