/*
 * Loading popup whose SetMessage writes text into its serialized label.
 */
using UnityEngine;
using TableHeader;

public class LoadingUI : UIPopupPanel {

    [SerializeField]
    private UILabel message;

    public void SetMessage(string str)
    {
        message.text = str;
    }
}
