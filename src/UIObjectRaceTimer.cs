/*
 * Shows the timer only near the end: a time of 6 or more hides the whole object, and lower times
 * show it and pass through to UIObjectTimer.
 */
using UnityEngine;

public class UIObjectRaceTimer : UIObjectTimer 
{
    #region Variable
    const float VIEW_TIME = 6f;
    GameObject m_objSelf;
    #endregion

    #region Unity Method
    void Awake()
    {
        m_objSelf = gameObject;
    }
    #endregion

    #region Public Method
    public override void SetTime(float time, float rate)
    {
        if (time >= VIEW_TIME)
        {
            m_objSelf.SetActive(false);
        }
        else
        {
            m_objSelf.SetActive(true);

            base.SetTime(time, rate);
        }
    }
    #endregion
}
