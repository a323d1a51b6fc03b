/*
 * Base class for the game's screens, called phases. Init prepares a phase and hides it, and Enter
 * and Leave then switch it on and off. Each of these drives the subclass hooks OnInit, OnEnter and
 * OnLeave. While entered, a phase gets protocol messages through its MessageListener and
 * connection changes through SessionManager.NetworkEvent, so purchase results and disconnects
 * reach it. The static helpers handle failures for the whole app: they show popups, and on serious
 * network loss, or when an error popup is confirmed, they clear the singleton managers and reload
 * the Splash scene through ResetApplication.
 */
using Nettention.Proud;
using NetworkCommon;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public abstract class BasePhase : MonoBehaviourObject, IMessageListener
{
    /// <summary>
    /// Created in Init. Enter and Leave call methods on it, so Init must run first or they fail on
    /// a null Listener.
    /// </summary>
    public MessageListener Listener { get; private set; }

    /// <summary>
    /// Filled in through the Unity inspector and exposed read-only through EnvInfo.
    /// </summary>
    [SerializeField]
    private PhaseEnvInfo defaultInfo;
    public PhaseEnvInfo EnvInfo
    {
        get
        {
            return defaultInfo;
        }
    }

    /// <summary>
    /// Marked Serializable so Unity can store and edit it as part of defaultInfo.
    /// </summary>
    [Serializable]
    public class PhaseEnvInfo
    {
        public string bgmAudioClipName;
        public float bgmVolume;
    }

    public void Init()
    {
        // RemoveListener is called on the fresh listener before OnInit, as the counterpart of the
        // AddListener call in Enter.
        this.Listener = new MessageListener(this);
        this.Listener.RemoveListener();

        this.OnInit();

        // Every phase ends Init hidden, and only Enter shows it.
        this.SetActive(false);
    }

    public void Enter(object arg)
    {
        // The object is activated before OnEnter runs, so the hook always works on an active
        // phase.
        this.SetActive(true);

        this.Listener.AddListener();
        // Each Enter adds one handler. Entering twice without a Leave in between subscribes it
        // twice, and C# then calls OnNetEvent twice per event.
        MonoSingleton<SessionManager>.Instance.NetworkEvent += this.OnNetEvent;

        this.OnEnter(arg);
    }

    public void Leave(CommonDefines.Phase next_phase)
    {
        // Leave undoes Enter in reverse order. OnLeave runs first, while the phase still receives
        // messages and network events, and only then are both detached and the object hidden.
        this.OnLeave(next_phase);

        MonoSingleton<SessionManager>.Instance.NetworkEvent -= this.OnNetEvent;
        this.Listener.RemoveListener();

        this.SetActive(false);
    }

    /// <summary>
    /// Called by SessionManager.ParseMessage within the Second sequence group for this command;
    /// groups run in ascending order of their eMethodSequence values.
    /// </summary>
    [ProtocolMethod(GS2CProtocol.PurchaseItemResult, eMethodSequence.Second)]
    protected void OnPurchaseItemResult(Pack_PurchaseItems packet)
    {
        if (packet.errCode == ErrCode.Success)
        {
            // IsBuySoundDisable mutes one result. It is reset to false after every successful
            // result, muted or not, so it only affects the next one.
            if (InAppManager.Instance.IsBuySoundDisable == false)
            {
                var storeData = TableManager.GetData<TableHeader.TableHeader_Store>(TableManager.TableType.Store, packet.shopID);
                TableHeader.TableHeader_ItemBase itemData = Singleton<TableManager>.Instance.GetItemDetailData<TableHeader.TableHeader_ItemBase>(storeData.ItemTableID);
                // Arrow items bought during the Play phase get their own sound, and any other
                // successful purchase plays the ordinary buy sound.
                if ((itemData.EquipType == TableHeader.Enum_EquipType.Arrow) && VolatileMonoSingleton<PhaseManager>.Instance_noneCreate.CurrentPhase() == CommonDefines.Phase.Play)
                {
                    MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.SE_BUYTIMEARROW);
                }
                else 
                {
                    MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.UI_BUY);
                
                }
            }
            InAppManager.Instance.IsBuySoundDisable = false;
        }
        else
        {
            // Any non-Success code shows one OK popup with the localized purchase-error text and
            // no callback.
            PanelPopupMessage ppm = Singleton<PopupUI>.Instance.GetPanel<PanelPopupMessage>("PanelPopupMessage");
            ppm.SetData(CommonDefines.MessageType.OK, I2.Loc.LocalizationManager.GetTermTranslation("MessageBox_PurchaseError"), (Callback)null);
            UIPopupPanelManager.PlayPopup(ppm);
        }
    }

    /// <summary>
    /// Close leads to a full reset unless Authenticator.DoNotReconnect is set. Offline and Online
    /// only toggle the PopupUI network indicator, and any other state is ignored.
    /// </summary>
    protected virtual void OnNetEvent(object sender, NetworkStateEventArgs arg)
    {
        if (arg.NetState == NetworkState.Close)
        {
            if (MonoSingleton<Authenticator>.Instance.DoNotReconnect == false)
            {
                BasePhase.ProcessNetError(arg.NetState, "Network Disconnected!", "Your network is unstable.Please check your network setting.");
            }
        }
        else if (arg.NetState == NetworkState.Offline)
        {
            Singleton<PopupUI>.Instance.NetworkOffline();
        }
        else if (arg.NetState == NetworkState.Online)
        {
            Singleton<PopupUI>.Instance.NetworkOnline();
        }
    }

    /// <summary>
    /// 꽤나 큰 네트워크 문제 발생. title로 돌려야함
    /// </summary>
    public static void ProcessNetError(NetworkState type, string title, string data)
    {
        // A closed connection is ignored while TutorialManager.IsSkipNetWarning is true. Every
        // other case goes straight to ResetApplication, which reloads the Splash scene.
        if (type == NetworkState.Close &&
            Singleton<TutorialManager>.Instance.IsSkipNetWarning == true)
        {
            return; // 튜토리얼이 스킵된 상태면 경고창 끔
        }

        BasePhase.ResetApplication();
    }

    public static void ProcessNetError(ErrorInfo info)
    {
        // Timeouts, TCP connect failures and permission denial show the localized reconnect
        // message, and any other error type shows its enum name as the text. In every case the
        // popup comes from ProcessError, and confirming it resets the app.
        switch (info.errorType)
        {
            case ErrorType.ConnectServerTimeout:
            case ErrorType.TimeOut:
                string errTitle = I2.Loc.LocalizationManager.GetTermTranslation("Archeryking");
                string errStr = I2.Loc.LocalizationManager.GetTermTranslation("MessageBox_TryReconnection");
                BasePhase.ProcessError(errTitle, errStr);
                break;
            case ErrorType.TCPConnectFailure:
                string errTitle2 = I2.Loc.LocalizationManager.GetTermTranslation("Archeryking");
                string errStr2 = I2.Loc.LocalizationManager.GetTermTranslation("MessageBox_TryReconnection");
                BasePhase.ProcessError(errTitle2, errStr2);
                break;
            case ErrorType.PermissionDenied:
                string errTitle3 = I2.Loc.LocalizationManager.GetTermTranslation("Archeryking");
                string errStr3 = I2.Loc.LocalizationManager.GetTermTranslation("MessageBox_TryReconnection");
                BasePhase.ProcessError(errTitle3, errStr3);
                break;
            default:
                string errTitle5 = I2.Loc.LocalizationManager.GetTermTranslation("Archeryking");
                string errStr5 = info.errorType.ToString();
                BasePhase.ProcessError(errTitle5, errStr5);
                break;
        }
    }

    /// <summary>
    /// 타이틀로 돌려보내지 않고 팝업만 띄움
    /// </summary>
    public static void ProcessError(string title, string data)
    {
        Singleton<HapticManager>.Instance.Play(HapticManager.Type.Notification_error);
        PanelPopupMessage ppm = Singleton<PopupUI>.Instance.GetPanel<PanelPopupMessage>("PanelPopupNetMsg");
        // If the popup is already showing, its text and callback are kept and it is only played
        // again, so a burst of errors yields one popup and one reset.
        if (ppm.IsIn == false)
        {
            ppm.SetData(CommonDefines.MessageType.OK, title, data, ResetApplication);
        }
        UIPopupPanelManager.PlayTopPopup(ppm, 20);
        MonoSingleton<SoundManager>.Instance.PlayClip(AttachedSoundData.UI_NOTIFICATION);
    }

    private static void MoveModeSelect()
    {
        VolatileMonoSingleton<PhaseManager>.Instance_noneCreate.ChangePhase(CommonDefines.Phase.MainMenu, null);
    }

    /// <summary>
    /// 앱 데이터 초기화.
    /// </summary>
    public static void ResetApplication()
    {
        // Every manager is checked through Instance_noneCreate and skipped when that gives null,
        // so a reset early in startup does not need all managers to exist.
        if(Singleton<TutorialManager>.Instance_noneCreate != null)
        {
            Singleton<TutorialManager>.Instance.Clear();
        }

        if (VolatileMonoSingleton<PhaseManager>.Instance_noneCreate != null)
        {
            VolatileMonoSingleton<PhaseManager>.Instance_noneCreate.Clear();
        }

        if (Singleton<UserManager>.Instance_noneCreate != null)
        {
            Singleton<UserManager>.Instance_noneCreate.ClearAll();
        }

        if (Singleton<GlobalData>.Instance_noneCreate != null)
        {
            Singleton<GlobalData>.Instance_noneCreate.Clear();
        }

        if (MonoSingleton<ResourceManager>.Instance_noneCreate != null)
        {
            MonoSingleton<ResourceManager>.Instance_noneCreate.Clear();
        }

        if (MonoSingleton<SoundManager>.Instance_noneCreate != null)
        {
            MonoSingleton<SoundManager>.Instance_noneCreate.StopAll();
        }

        if (InAppManager.Instance_noneCreate != null)
        {
            InAppManager.Instance_noneCreate.Clear();
        }

        if (Singleton<PopupUI>.Instance_noneCreate != null)
        {
            Singleton<PopupUI>.Instance_noneCreate.Clear();
        }

        if (MonoSingleton<WWWManager>.Instance_noneCreate != null)
        {
            MonoSingleton<WWWManager>.Instance_noneCreate.ClearAll();
        }

        if (Singleton<VersionManager>.Instance_noneCreate != null)
        {
            Singleton<VersionManager>.Instance_noneCreate.Clear();
        }

        // A reset before the game server was reached (e.g. a refused login) must connect to the
        // version server again.
        if (MonoSingleton<SessionManager>.Instance_noneCreate != null)
        {
            MonoSingleton<SessionManager>.Instance_noneCreate.VersionFlush();
        }
        Singleton<GlobalData>.Instance.game_mode = CommonDefines.GameMode.None;
        // Loading Splash by the enum's name replaces the current scene. Objects kept with
        // DontDestroyOnLoad, such as SessionManager, survive the load.
        SceneManager.LoadScene(CommonDefines.Scenes.Splash.ToString());
    }

    public static void ToUpdateLandingPage(string title, string data)
    {
        PanelPopupMessage ppm = Singleton<PopupUI>.Instance.GetPanel<PanelPopupMessage>("PanelPopupNetMsg");
        // Same guard as in ProcessError: a popup already showing keeps its text and callback.
        if (ppm.IsIn == false)
        {
            // Confirming opens the update page in the default browser and then quits the app.
            ppm.SetData(CommonDefines.MessageType.OK, title, data, () =>
                {
                    Application.OpenURL("http://www.updates.example/version.htm");
                    QuitApplication();
                });
        }
        UIPopupPanelManager.PlayTopPopup(ppm, 20);
        MonoSingleton<SoundManager>.Instance.PlayClip(AttachedSoundData.UI_NOTIFICATION);
    }

    public static void PopupQuit(CommonDefines.MessageType type, string title, string data)
    {
        PanelPopupQuit ppm = Singleton<PopupUI>.Instance.GetPanel<PanelPopupQuit>("PanelPopupQuit");

        // Quit-type popups take a parameterless callback that always quits. Other types get a
        // callback with a bool and quit only when it is true.
        if (type == global::CommonDefines.MessageType.Quit)
        {
            ppm.SetData(type, title, data, delegate()
            {
                QuitApplication();
            });
        }
        else
        {
            ppm.SetData(type, title, data, (bool exit) =>
            {
                if (exit) QuitApplication();
            });
        }
        UIPopupPanelManager.PlayPopup(ppm);
        MonoSingleton<SoundManager>.Instance.PlayClip(AttachedSoundData.UI_NOTIFICATION);
    }

    /// <summary>
    /// Clears user, global and resource data before Application.Quit. Unlike ResetApplication, it
    /// leaves the other managers and the session alone.
    /// </summary>
    private static void QuitApplication()
    {
        if (Singleton<UserManager>.Instance_noneCreate != null)
        {
            Singleton<UserManager>.Instance_noneCreate.ClearAll();
        }

        if (Singleton<GlobalData>.Instance_noneCreate != null)
        {
            Singleton<GlobalData>.Instance_noneCreate.Clear();
        }

        if (MonoSingleton<ResourceManager>.Instance_noneCreate != null)
        {
            MonoSingleton<ResourceManager>.Instance_noneCreate.Clear();
        }

        Application.Quit();
    }

    #region  virtual method

    /// <summary>
    /// Called once from Init, before the phase is hidden.
    /// </summary>
    protected abstract void OnInit();

    /// <summary>
    /// Called from Enter after the phase is shown and registered; arg is passed through unchanged.
    /// </summary>
    protected abstract void OnEnter(object arg);

    /// <summary>
    /// Called from Leave before listeners are removed, with the phase that is coming next.
    /// </summary>
    protected abstract void OnLeave(CommonDefines.Phase next_phase);

    #endregion
}
