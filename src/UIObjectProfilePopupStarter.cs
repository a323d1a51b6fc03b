/*
 * Opens the profile popup when the assigned button is clicked, fetching the panel from the PopupUI
 * singleton and passing it the serialized isShowMine flag.
 */
using UnityEngine;

public class UIObjectProfilePopupStarter : MonoBehaviour
{
    #region Variable
    [SerializeField] GameObject btnProfile;
    [SerializeField] bool isShowMine = true;
    #endregion

    #region Unity Method
    void Awake()
    {
        // Assigning with = replaces any earlier onClick handler on that button's listener.
        UIEventListener.Get(btnProfile).onClick = OnClickBtn;
    }
    #endregion

    #region Private Method
    void OnClickBtn(GameObject obj)
    {
        if (obj == btnProfile)
        {
            PanelPopupProfile panel = Singleton<PopupUI>.Instance.GetPanel<PanelPopupProfile>("PanelPopupProfile");
            panel.Show(isShowMine);
        }
    }
    #endregion
}
