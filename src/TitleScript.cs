using UnityEngine;

/// <summary>
/// The title screen ("Title") that InitScene drives: a waiting mark, the download progress, and
/// the login button that starts the login once the server has registered the client.
/// </summary>
public class TitleScript : UIPopupPanel
{
    [SerializeField]
    private GameObject objWait;

    [SerializeField]
    private GameObject btnLogin;

    [SerializeField]
    private UILabel labelDownload;

    protected override void OnAwake()
    {
        base.OnAwake();
        UIEventListener.Get(btnLogin).onClick = OnClickLogin;
    }

    public void Wait(bool wait)
    {
        objWait.SetActive(wait);
    }

    public void LoginBtn(bool show)
    {
        btnLogin.SetActive(show);
    }

    // VersionManager reports each download's progress from 0 to 1, and None once they end.
    public void UpdateDownloadState(VersionManager.VersionType type, float rate)
    {
        labelDownload.text = type == VersionManager.VersionType.None ? string.Empty : string.Format("{0} {1:0}%", type, rate * 100f);
    }

    private void OnClickLogin(GameObject obj)
    {
        MonoSingleton<SoundManager>.Instance.PlayBtnSE(obj);
        LoginBtn(false);
        MonoSingleton<Authenticator>.Instance.Login();
    }
}
