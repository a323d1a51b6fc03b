/*
 * Runs the client's login handshake as a singleton that persists across scenes. WWWCallback parses
 * a downloaded server list and connects to a server that matches the build version. After the
 * version check, OnVersionResult loads resources, OnResLoadCompleted sends the authorization, and
 * OnAuth stores the returned keys and connects to the server address it names. RegistFrontServer
 * then sends those keys, OnRegistResult syncs the server clock, and Login marks the session
 * connected and starts a 10-second ping loop. Server replies arrive through the
 * ProtocolMethod-marked handlers, and every request goes out through SessionManager.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Linq;
using System.Collections.Generic;
using NetworkCommon;
using TableHeader;

public class Authenticator : MonoSingleton<Authenticator>, IMessageListener
{
    /// <summary>
    /// Set only by Login, so it stays false until the first completed login.
    /// </summary>
    private bool _init = false;

    public bool IsInit { get { return _init;} }

    public NetworkCommon.MessageListener Listener { get; private set; }
    /// <summary>
    /// Per-session key taken from the auth result; RegistFrontServer sends it as the guid, so it
    /// stays empty until OnAuth runs.
    /// </summary>
    public string IntantGUIDKey { get; private set; }
    public string GUIDKey { get; private set; }
    public int DatabaseID { get; private set; }
    public string BuildVersion { get; private set; }
    public string ResourceVersion { get; private set; }

    public class NetErrorEventArgs : EventArgs
    {
        public NetErrorEventArgs(){}
        public NetworkCommon.ErrCode Error{ get;set; }
        public string ErrorString { get; set; }
    }

    private class ConInfo
    {
        public ConInfo() { }
        public string version { get; set; }
        public string ip { get; set; }
        public int port { get; set; }
    }

    /// <summary>
    /// Raised by OnAuth for every auth result, success or failure, carrying the result code and an
    /// empty ErrorString.
    /// </summary>
    public System.EventHandler<NetErrorEventArgs> ChekVersionEvent;

    protected override void OnAwake()
    {
        base.OnAwake();
        // Keeps this object alive across scene loads, so the protocol handlers and the ping
        // coroutine survive scene changes.
        DontDestroyOnLoad(this);

        Listener = new NetworkCommon.MessageListener(this);
        BuildVersion = string.Empty;
        ResourceVersion = string.Empty;
        IntantGUIDKey = string.Empty;

        Singleton<FacebookInterface>.Instance.Init();
    }
    public bool DoNotReconnect { get; private set; }

    public void DisconnectNotify()
    {
        // Only sets the flag; nothing in this class clears it.
        DoNotReconnect = true;
    }

    public void StopPing()
    {
        // Stopping by name only reaches coroutines started by name, which is why Login uses the
        // string form of StartCoroutine.
        StopCoroutine("SendPing");
    }

    public void WWWCallback(WWWManager.WWWObject data)
    {
        if (MonoSingleton<WWWManager>.Instance.IsSuccess(data))
        {
            // The payload is decoded as UTF-16 text of comma-separated "version:ip:port" entries;
            // tokens with fewer than three colon parts are skipped and any extra parts are
            // ignored.
            var AddressList = System.Text.Encoding.Unicode.GetString(data.www.bytes).Split(',');

            var connections = new List<ConInfo>();
            foreach(var token in AddressList)
            {
                var tins = token.Split(':');
                if (Enumerable.Count(tins) < 3)
                    continue;

                var conInfo = new ConInfo();
                conInfo.version = tins[0];
                conInfo.ip = tins[1];
                conInfo.port = Convert.ToInt32(tins[2]);
                connections.Add(conInfo);
            }

            // Only the first two dotted parts of the local build version are compared; the third
            // part of each server version is used to pick the newest.
            var buildVersions = VersionValues.BuildVersion.Split('.');
            var preVersion = Convert.ToInt32(buildVersions[0]);
            var majorVersion = Convert.ToInt32(buildVersions[1]);

            var _versions = connections.Where(p => Convert.ToInt32(p.version.Split('.')[0]) == preVersion &&
                                                   Convert.ToInt32(p.version.Split('.')[1]) == majorVersion);

            var runningVersions = 
                new List<int>(_versions.Select(p => Convert.ToInt32(p.version.Split('.')[2])));

            // Example: build "1.2.x" with entries "1.2.3:hostA:5000" and "1.2.5:hostB:5001" gives
            // runningVersions [3, 5] and a Max of 5, so only the hostB entry remains.
            var __versions =
                connections.Where(p => Convert.ToInt32(p.version.Split('.')[0]) == preVersion &&
                                       Convert.ToInt32(p.version.Split('.')[1]) == majorVersion &&
                                       Convert.ToInt32(p.version.Split('.')[2]) == runningVersions.Max());

            if (Enumerable.Count(__versions) > 0)
                _versions = __versions;

            if(Enumerable.Count(_versions) > 0)
            {
                var ipPortList = _versions.ToList();
                var rnd = new System.Random();
                // One entry is chosen at random among the newest matching servers, so repeated
                // starts may land on different ones; Next() % count yields an index from 0 to
                // count-1.
                var addr = ipPortList[rnd.Next() % Enumerable.Count(ipPortList)];
                // The port is parsed as an int and then narrowed to ushort; Convert throws if it
                // exceeds 65535.
                Connect(addr.ip, Convert.ToUInt16(addr.port));
            }
        }
    }

    public void Connect(string ip, ushort port)
    {
        MonoSingleton<SessionManager>.Instance.Connect(ip, port, false);
    }

    public void CheckVersion(string buildfileVersion, string resVersion)
    {
        var packet = new Pack_CheckVersion();
        packet.buildVersion = buildfileVersion;
        packet.resourceVersion = resVersion;

        // The reply to this request is handled by OnVersionResult.
        MonoSingleton<SessionManager>.Instance.SendMessage(C2VSProtocol.VersionRequest, packet);
    }

    [ProtocolMethod(VS2CProtocol.VersionResult, eMethodSequence.First)]
    void OnVersionResult(Pack_VersionResult packet)
    {
        // On success, the resource and asset URLs in the reply drive the resource load, which
        // calls back OnResLoadCompleted; any other code shows an error with the code's name.
        if (packet.errCode == ErrCode.Success)
        {
            Singleton<VersionManager>.Instance.LoadResourceData(packet.resUrl, packet.assetUrl, OnResLoadCompleted);
        }
        else
        {
            BasePhase.ProcessError("Version Error", packet.errCode.ToString());
        }
    }

    void OnResLoadCompleted(bool is_success)
    {
        if (is_success)
        {
            MonoSingleton<SessionManager>.Instance.VersionChecked();
            // Without a Facebook login the request goes out at once with default arguments;
            // otherwise FacebookInterface.Login receives LoginRequest as its callback.
            if (false == Facebook.Unity.FB.IsLoggedIn)
            {
                LoginRequest();
            }
            else
            {
                Singleton<FacebookInterface>.Instance.Login(LoginRequest);
            }
        }
        else
        {
            BasePhase.ProcessError("Resource Error", "Error Load Resource");
        }
    }
    
    void LoginRequest(string fbKey = "", string fbNick = "")
    {
        var packet = new Pack_Authorization();

        // Id and key are the ones saved by an earlier successful OnAuth, and both are empty on
        // first run; the language is sent as the enum name.
        packet.id = Singleton<LocalData>.Instance.LoadString(LocalData.DataType.PlayerID, string.Empty);
        packet.key = Singleton<LocalData>.Instance.LoadString(LocalData.DataType.PlayerKey, string.Empty);
        packet.platformType = CommonDefines.MarketType();
        packet.language = Application.systemLanguage.ToString();

        MonoSingleton<SessionManager>.Instance.SendMessage(C2VSProtocol.AuthRequest, packet);
    }

    [ProtocolMethod(VS2CProtocol.AuthResult, eMethodSequence.First)]
    void OnAuth(Pack_Authorization_Result packet)
    {
        // The keys are stored before the result code is checked, so they are overwritten even on
        // failure.
        IntantGUIDKey = packet.instantGUIDKey;

        GUIDKey = packet.key;
        DatabaseID = packet.databaseID;

        if (ChekVersionEvent != null)
            ChekVersionEvent(this, new NetErrorEventArgs() { Error = packet.code, ErrorString = string.Empty });

        // On success, the id and key are saved for the next LoginRequest, and the client then
        // connects to the ip and port named in the reply.
        if (packet.code == ErrCode.Success)
        {
            Singleton<LocalData>.Instance.SaveString(LocalData.DataType.PlayerID, packet.id);
            Singleton<LocalData>.Instance.SaveString(LocalData.DataType.PlayerKey, packet.key);

            ConnectServer(packet);
        }
        else
        {
            var caption = I2.Loc.LocalizationManager.GetTermTranslation("Archeryking");
            string message = string.Empty;

            // Only the invalid-user and default cases fall through to ProcessError; the
            // update-needed and duplicate-login cases show their own screens and return. Example:
            // a code named X in the default case yields the TryReconnection text followed by "_X".
            switch (packet.code)
            {
                case ErrCode.ID_OR_Key_MisMatch:
                    message = I2.Loc.LocalizationManager.GetTermTranslation("MessageBox_InvalidUser");
					break;
				case ErrCode.NotFound_Matched_Version_GameServer:
					message = I2.Loc.LocalizationManager.GetTermTranslation("MessageBox_UpdateNeeded");
                    BasePhase.ToUpdateLandingPage(caption, message);
					return;
				case ErrCode.AnotherUser_Auth_TryLater:
                    BasePhase.PopupQuit(CommonDefines.MessageType.OK
                                                      , I2.Loc.LocalizationManager.GetTermTranslation("Noti_LoginOverlappedTitle")
                                                      , I2.Loc.LocalizationManager.GetTermTranslation("Network_LoginDuplicated"));
                    return;
                default:
					message = I2.Loc.LocalizationManager.GetTermTranslation("MessageBox_TryReconnection") + "_" + packet.code.ToString();
					break;
			}

            BasePhase.ProcessError(caption, message);
        }
    }

    void ConnectServer(Pack_Authorization_Result packet)
    {
        Connect(packet.ip, Convert.ToUInt16(packet.port));
    }

    public void RegistFrontServer()
    {
        var packet = new Pack_FrontServerRegist();
        // Registration carries the saved player id, the instant key and database id from OnAuth,
        // and the current bundle and resource versions, so it relies on a prior successful OnAuth.
        packet.playerID = Singleton<LocalData>.Instance.LoadString(LocalData.DataType.PlayerID, string.Empty);
        packet.guid = IntantGUIDKey;
        packet.databaseID = DatabaseID;
        packet.buildVersion = Singleton<VersionManager>.Instance.GetBundleVersion();
        packet.resVersion = Singleton<VersionManager>.Instance.GetResourceVersion();

        MonoSingleton<SessionManager>.Instance.SendMessage(C2GSProtocol.RegistRequest, packet);
    }
    [ProtocolMethod(GS2CProtocol.MatchVerifyConnection, eMethodSequence.First)]
    void OnVerifyConnection()
    {
        // Answers the server's connection check with an empty reply.
        MonoSingleton<SessionManager>.Instance.SendMessage(C2GSProtocol.MatchVerifyConnectionOK, null);
    }

    [ProtocolMethod(GS2CProtocol.RegistResult, eMethodSequence.First)]
    void OnRegistResult(Pack_FrontServerRegistResult packet)
    {        
        // packet.ticks is read as a DateTime tick count in 100-nanosecond units and handed to
        // GlobalData to compute the clock offset; session start is stamped in UTC.
        var unity_dt = new DateTime(packet.ticks);
        Singleton<GlobalData>.Instance.SetTimeDiff(unity_dt);
        Singleton<GlobalData>.Instance.session_start = DateTime.UtcNow;

        Singleton<PopupUI>.Instance.StopTouchDefence(PopupUI.TOUCH_DEFENCE_TYPE.ALL);

        // Login runs here only when an earlier Login has stored the already_login preference;
        // otherwise this handler does not call it.
        string state = PlayerPrefs.GetString("already_login");
        if (string.IsNullOrEmpty(state) == false)
            Login();
    }

    public void Login()
    {
        PlayerPrefs.SetString("already_login", "true");
        this._init = true;

        // Order: build the equip list, mark the session Connected, send one ping at once, then
        // restart the loop. StopCoroutine comes first so a repeated Login never runs two ping
        // loops.
        Singleton<UserManager>.Instance.LocalUser.playerData.MakeEquipGameList(Singleton<UserManager>.Instance.LocalUser.Items);

        MonoSingleton<SessionManager>.Instance.SetSessionState(SessionManager.eSessionState.Connected);
        MonoSingleton<SessionManager>.Instance.SendMessage(C2GSProtocol.PingRequest, null);

        StopCoroutine("SendPing");
        StartCoroutine("SendPing");

        MonoSingleton<MCGoliathManager>.Instance.EventLoad();

        Singleton<GameObjectNetworkFrame>.Instance.RequestPvPUserCount(true);
    }

    System.Collections.IEnumerator SendPing()
    {
        // The connection is checked before each wait, so after a disconnect the loop sends at most
        // one more ping and then ends.
        while (MonoSingleton<SessionManager>.Instance.IsConnected())
        {
            yield return new WaitForSeconds(10f);
            MonoSingleton<SessionManager>.Instance.SendMessage(C2GSProtocol.PingRequest, null);
        }
    }

    [ProtocolMethod(GS2CProtocol.PongRequest, eMethodSequence.First)]
    void PongRequest()
    {
        // Every pong triggers another ping immediately, in addition to the timed loop.
        MonoSingleton<SessionManager>.Instance.SendMessage(C2GSProtocol.PingRequest, null);
    }
}
