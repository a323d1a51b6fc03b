/*
 * Offers a Facebook login or guest play; opening it records the server time in PlayerPrefs, and a
 * failed account-attach result from the server shows an error popup.
 */
using UnityEngine;
using NetworkCommon;

public class PanelPopupFacebookGift : UINetPopupPanel
{
    [SerializeField] private GameObject btnLoginFacebook;
    [SerializeField] private GameObject btnPlayGuest;

    protected override void OnAwake()
    {
        base.OnAwake();

        UIEventListener.Get(btnLoginFacebook).onClick = OnClickBtn;
        UIEventListener.Get(btnPlayGuest).onClick = OnClickBtn;
    }

    protected override void OnIn(bool isFirstCall)
    {
        base.OnIn(isFirstCall);

        // Stored as the server time's tick count in decimal text.
        PlayerPrefs.SetString("faceboook_login_popup", Singleton<GlobalData>.Instance.GetServerTime().Ticks.ToString());

        MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.UI_POPUP);
    }

    protected override void OnOut()
    {
        base.OnOut();
    }

    private void OnClickBtn(GameObject btn)
    {
        MonoSingleton<SoundManager>.Instance.PlayBtnSE();
        if (btn == btnLoginFacebook)
        {
            Singleton<FacebookInterface>.Instance.Login(null);
        }
        else if (btn == btnPlayGuest)
        {
            // Guest play just closes the popup.
            Out();
        }
    }

    /// <summary>
    /// Registered for the server's AccountAttachResult message; only failures are handled here,
    /// showing the error code's name in a network message popup above other popups.
    /// </summary>
    [ProtocolMethod(GS2CProtocol.AccountAttachResult, eMethodSequence.Second)]
    void OnAccountAttachResult(Pack_AttachResult packet)
    {
        if (packet.code != ErrCode.Success)
        {
            PanelPopupMessage popup = Singleton<PopupUI>.Instance.GetPanel<PanelPopupMessage>("PanelPopupNetMsg");
            popup.SetData(
                CommonDefines.MessageType.OK,
                I2.Loc.LocalizationManager.GetTermTranslation("MessageBox_FacebookLoginError"),
                string.Format(packet.code.ToString()),
                (Callback)null
                );
            UIPopupPanelManager.PlayTopPopup(popup, 20);
            MonoSingleton<SoundManager>.Instance.PlayClip(AttachedSoundData.UI_NOTIFICATION);
        }
    }

}
