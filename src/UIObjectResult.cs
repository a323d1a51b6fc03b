/*
 * Shows or hides the result button and its content root together with a single call.
 */
using UnityEngine;

public class UIObjectResult : MonoBehaviour
{
    #region Variable
    [SerializeField] GameObject objContentRoot;
    [SerializeField] GameObject objBtn;
    #endregion

    #region Public Method
    public void SetActive(bool active)
    {
        objBtn.SetActive(active);
        objContentRoot.SetActive(active);
    }
    #endregion
}
