/*
 * Keeps the single client connection and routes its traffic. Connect builds a ClientSession with
 * either the version-server or the game-server protocol lists, chosen by the _versioned flag, and
 * the On* callbacks move the session state and raise NetworkEvent for phases. ParseMessage finds
 * every registered IMessageListener handler for an incoming command, caches them by command and
 * sequence, decodes the packet once and calls each handler. Outgoing messages go straight to the
 * session, or wait in a queue while the state is Offline, Online or Closed, and Update sends that
 * queue out one message per frame. Update also pumps the session and fires a delayed reconnect
 * scheduled by OnError.
 */
using Nettention.Proud;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using UnityEngine;

namespace NetworkCommon
{
    internal class SessionManager : MonoSingleton<SessionManager>
    {
        /// <summary>
        /// The order matters, because IsConnected and OnError compare states by their integer
        /// values. None through Connecting count as not yet connected, and anything below Connected
        /// counts as not fully connected.
        /// </summary>
        public enum eSessionState
        {
            None,
            Closed,
            ReConnecting,
            Connecting,
            JustConnected,
            Connected,
            Offline,
            Online,
        }

        /// <summary>
        /// Stored by Connect so the delayed reconnect in Update can reuse them.
        /// </summary>
        public string LastConnectIP { get; private set; }
        public ushort LastConnectPort { get; private set; }
        public ClientSession Session { get { return _session; } }

        /// <summary>
        /// Set when the state first becomes Connected and never cleared here. OnError uses it to
        /// choose between a quiet retry and a reset.
        /// </summary>
        public bool WasConnected { get; private set; }

        /// <summary>
        /// Seconds since the last tracked send, in unscaled time, before IvkkNetworkTimeOut shows
        /// the offline notice.
        /// </summary>
        private const float NETWORK_SLOW_TIME = 5f;
        private float m_lastSendTime;
        private ClientSession _session;

        /// <summary>
        /// Public delegate field raised by OnClosed, OnOffline and OnOnline; BasePhase adds its
        /// handler in Enter and removes it in Leave.
        /// </summary>
        public EventHandler<NetworkStateEventArgs> NetworkEvent;

        private eSessionState _sessionState = eSessionState.Closed;
        private List<IMessageListener> _listener = new List<IMessageListener>();
        /// <summary>
        /// Handler cache: for each RmiID, the listener methods grouped by eMethodSequence in
        /// ascending enum order. ParseMessage fills it on demand, and it is emptied whenever a
        /// listener is added or removed.
        /// </summary>
        private SortedDictionary<RmiID, SortedDictionary<eMethodSequence, List<KeyValuePair<IMessageListener, MethodForm>>>> _sortedMethod = new SortedDictionary<RmiID, SortedDictionary<eMethodSequence, List<KeyValuePair<IMessageListener, MethodForm>>>>();
        /// <summary>
        /// Same cache for relay messages, keyed by the inner relay id rather than the outer
        /// command.
        /// </summary>
        private SortedDictionary<RmiID, SortedDictionary<eMethodSequence, List<KeyValuePair<IMessageListener, MethodForm>>>> _relaySortedMethod = new SortedDictionary<RmiID, SortedDictionary<eMethodSequence, List<KeyValuePair<IMessageListener, MethodForm>>>>();

        /// <summary>
        /// Concurrent queue that ParseMessage fills with messages arriving before IsConnected is
        /// true.
        /// </summary>
        private ConcurrentQueue<KeyValuePair<RmiID, Message>> _receivequeue = new ConcurrentQueue<KeyValuePair<RmiID, Message>>();

        /// <summary>
        /// Messages held while the state is Offline, Online or Closed. Update sends at most one per
        /// frame, and Connect empties the queue on a reconnect.
        /// </summary>
        private Queue<KeyValuePair<RmiID, Message>> _sendQueue = new Queue<KeyValuePair<RmiID, Message>>();

        /// <summary>
        /// False selects the version-server protocols in Connect and a version check in
        /// OnConnected. True selects the game-server protocols and front-server registration.
        /// </summary>
        private bool _versioned;

        /// <summary>
        /// default(DateTime) means no reconnect is pending. OnError sets a time five seconds ahead,
        /// and Update reconnects once that time has passed.
        /// </summary>
        private DateTime ReConnectTime { get; set; }

        /// <summary>
        /// Sets the flag so the next Connect uses the game-server protocol lists.
        /// </summary>
        public void VersionChecked()
        {
            this._versioned = true;
        }

        /// <summary>
        /// Cleared by OnClosed and by ResetApplication, so the next Connect starts again at the
        /// version server.
        /// </summary>
        public void VersionFlush()
        {
            this._versioned = false;
        }

        protected override void OnAwake()
        {
            base.OnAwake();
            // Kept across scene loads, so the Splash reload in ResetApplication does not destroy
            // the connection.
            DontDestroyOnLoad(this);
            this.ReConnectTime = default(DateTime);
        }

        public bool Connect(string ip, ushort port, bool reConnect = false)
        {
            // A connect already in progress counts as success, and no second session is started.
            if (this.CompareSessionState(eSessionState.Connecting) || this.CompareSessionState(eSessionState.ReConnecting))
            {
                return true;
            }

            // While reconnects are forbidden, nothing is attempted and false is returned.
            if (MonoSingleton<Authenticator>.Instance.DoNotReconnect)
            {
                return false;
            }

            if (reConnect)
            {
                // A reconnect drops the messages queued for the earlier session.
                this._sendQueue.Clear();
            }

            RmiID[] sendProtocolList = null;
            RmiID[] recvProtocolList = null;

            if (this._versioned == false)
            {
                sendProtocolList = C2VSProtocol.RmiIDList;
                recvProtocolList = VS2CProtocol.RmiIDList;
            }
            else
            {
                sendProtocolList = C2GSProtocol.RmiIDList;
                recvProtocolList = GS2CProtocol.RmiIDList;
            }

            // Every call builds a new session from the lists picked above and replaces _session.
            this._session = new ClientSession(sendProtocolList, recvProtocolList);
            this._session.Initialize();

            this.LastConnectIP = ip;
            this.LastConnectPort = port;

            bool result = this._session.Connect(ip, port);
            // The state moves to Connecting or ReConnecting only when the session's Connect
            // returns true.
            if (result)
            {
                this.SetSessionState((reConnect ? eSessionState.ReConnecting : eSessionState.Connecting));
            }

            return result;
        }

        public bool IsConnected()
        {
            if (this._session == null)
            {
                return false;
            }

            // Example: Closed (1) and Connecting (3) are both at most 3, so they return false;
            // JustConnected (4) or Online (7) fall through to the session's own flag.
            if (Convert.ToInt32(this._sessionState) <= Convert.ToInt32(eSessionState.Connecting))
            {
                return false;
            }

            return this._session.IsConnected;
        }

        public void OnConnected(ErrorInfo info)
        {
            if (info.errorType == ErrorType.Ok)
            {
                this.SetSessionState(eSessionState.JustConnected);

                // On the version server the app versions are checked. On the game server the flag
                // is cleared and the client registers with the front server, so a later Connect
                // without another VersionChecked goes back to the version server.
                if (this._versioned == false)
                {
                    MonoSingleton<Authenticator>.Instance.CheckVersion(Singleton<VersionManager>.Instance.GetBundleVersion(), Singleton<VersionManager>.Instance.GetResourceVersion());
                }
                else
                {
                    this._versioned = false;
                    MonoSingleton<Authenticator>.Instance.RegistFrontServer();
                }
            }
            else
            {
                // On failure, the state becomes Closed unless IsConnected still reports a
                // connection, and then the error popup is shown.
                if (!this.IsConnected())
                {
                    this.SetSessionState(eSessionState.Closed);
                }

                BasePhase.ProcessNetError(info);
            }
        }

        /// <summary>
        /// Empties queued sends and both handler caches. Listeners stay registered, so the caches
        /// are rebuilt from them on the next message.
        /// </summary>
        public void Clear()
        {
            if (this._session != null)
            {
                this._session.Clear();
            }
            this._sendQueue.Clear();
            this._sortedMethod.Clear();
            this._relaySortedMethod.Clear();
        }

        public void Disconnect()
        {
            if (this._session == null)
            {
                return;
            }

            this._session.Disconnect();

            // The slow-network check is stopped as well, since no reply is expected after
            // disconnecting.
            this.CancelInvoke("IvkkNetworkTimeOut");
        }

        public void DelayDisConnect()
        {
            // Disconnects one frame later: the coroutine yields null once and then calls
            // Disconnect.
            this.StartCoroutine(this.coDisconnect());
        }

        private IEnumerator<SessionManager> coDisconnect()
        {
            yield return null;
            this.Disconnect();
        }

        public void OnClosed(ErrorInfo info)
        {
            // VersionFlush makes the next Connect start again at the version server, and phases
            // then receive Close through NetworkEvent.
            this.SetSessionState(eSessionState.Closed);

            this.CancelInvoke("IvkkNetworkTimeOut");

            this.VersionFlush();

            if (this.NetworkEvent != null)
            {
                NetworkStateEventArgs eventArgs = new NetworkStateEventArgs();
                eventArgs.NetState = NetworkState.Close;

                this.NetworkEvent(this, eventArgs);
            }
        }

        public void OnOffline(RemoteOfflineEventArgs args)
        {
            this.SetSessionState(eSessionState.Offline);

            if (this.NetworkEvent != null)
            {
                NetworkStateEventArgs eventArgs = new NetworkStateEventArgs();
                eventArgs.NetState = NetworkState.Offline;

                this.NetworkEvent(this, eventArgs);
            }
        }

        public void OnOnline(RemoteOnlineEventArgs args)
        {
            this.SetSessionState(eSessionState.Online);

            if (this.NetworkEvent != null)
            {
                NetworkStateEventArgs eventArgs = new NetworkStateEventArgs();
                eventArgs.NetState = NetworkState.Online;

                this.NetworkEvent(this, eventArgs);
            }

            // Removes the connection touch blocker once the connection is back.
            Singleton<PopupUI>.Instance.StopTouchDefence(PopupUI.TOUCH_DEFENCE_TYPE.CONNECTION);
        }

        public void OnError(ErrorInfo info)
        {
            // Real errors show the error popup at once and skip the rest.
            if (info.errorType != ErrorType.Ok)
            {
                BasePhase.ProcessNetError(info);
                return;
            }

            // An Ok report before Connected disconnects the session. If the client was never
            // connected, a retry is scheduled five seconds later; otherwise ProcessNetError runs
            // with an Offline type, and since that is not Close it always resets the app.
            if (Convert.ToInt32(this._sessionState) < Convert.ToInt32(eSessionState.Connected))
            {
                if (this._session != null)
                {
                    this._session.Disconnect();
                }

                if (!this.WasConnected)
                {
                    // Example: an error at time T sets ReConnectTime to T plus 5 s. The first
                    // Update after that clears it and calls Connect with the last IP and port and
                    // reConnect set.
                    this.ReConnectTime = DateTime.UtcNow + new TimeSpan(0, 0, 5);
                }
                else
                {
                    string title = I2.Loc.LocalizationManager.GetTermTranslation("Network_Cutoff");
                    string data = I2.Loc.LocalizationManager.GetTermTranslation("Network_Slow");
                    BasePhase.ProcessNetError(NetworkState.Offline, title, data);
                }
            }
        }

        public void OnException(HostID hostid, Exception e)
        {
        }

        public void SetSessionState(eSessionState state)
        {
            this._sessionState = state;

            // Only the Connected state marks WasConnected; JustConnected does not.
            if (this._sessionState == eSessionState.Connected)
            {
                this.WasConnected = true;
            }
        }

        public bool CompareSessionState(eSessionState state)
        {
            // object.Equals boxes both enum values and compares them by value.
            return object.Equals(this._sessionState, state);
        }

        #region message parse, send

        public bool AddListener(IMessageListener listener)
        {
            // A listener that is already registered is refused, and false is returned.
            if (this._listener.Contains(listener))
            {
                return false;
            }

            this._listener.Add(listener);
            // Any change to the listener set empties both caches, because cached handler lists
            // would otherwise leave out the new listener.
            this._sortedMethod.Clear();
            this._relaySortedMethod.Clear();

            return true;
        }

        public bool RemoveListener(IMessageListener listener)
        {
            // The caches are emptied only when something was actually removed.
            bool removed = this._listener.Remove(listener);
            if (removed)
            {
                this._sortedMethod.Clear();
                this._relaySortedMethod.Clear();
            }
            return removed;
        }

        /// <summary>
        /// Removes the first cached handler entry for the listener, searching the plain cache
        /// before the relay cache. It returns right after Remove, so the foreach never continues
        /// over a list it has just changed.
        /// </summary>
        private bool RemoveListenerFromSorted(IMessageListener listener)
        {
            foreach (var pair in this._sortedMethod)
            {
                foreach (var inPair in pair.Value)
                {
                    foreach (var inPairEx in inPair.Value)
                    {
                        if (inPairEx.Key == listener)
                        {
                            inPair.Value.Remove(inPairEx);
                            return true;
                        }
                    }
                }
            }

            foreach (var pair in this._relaySortedMethod)
            {
                foreach (var inPair in pair.Value)
                {
                    foreach (var inPairEx in inPair.Value)
                    {
                        if (inPairEx.Key == listener)
                        {
                            inPair.Value.Remove(inPairEx);
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        public void ParseMessage(RmiID cmd, Message message)
        {
            // Incoming messages are dropped entirely while reconnects are forbidden.
            if (MonoSingleton<Authenticator>.Instance.DoNotReconnect)
            {
                return;
            }

            // Until the connection counts as up, messages are only queued and not dispatched.
            if (!this.IsConnected())
            {
                this._receivequeue.Enqueue(new KeyValuePair<RmiID, Message>(cmd, message));
                return;
            }

            // Relay Version Check 
            // byte 이므로 byte 타입에 대한 등록이 안되어있음.
            RmiID __cmd = cmd;
            SortedDictionary<eMethodSequence, List<KeyValuePair<IMessageListener, MethodForm>>> methods;
            bool receivInfo = false;
            byte id = 0;
            // A relay message carries a one-byte inner id after the relay command, and that id
            // replaces the command for handler lookup. Example: a relay message with inner byte 7
            // is looked up as RmiID 7 in the relay cache.
            if (__cmd == (RmiID)CommonDefines.RelayProtocol.Relay)
            {
                message.Read(out id);
                __cmd = (RmiID)id;
            }

            receivInfo = (cmd == (RmiID)CommonDefines.RelayProtocol.Relay) ? this._relaySortedMethod.TryGetValue(__cmd, out methods) : this._sortedMethod.TryGetValue(__cmd, out methods);
            // On a cache miss, each listener's MessageListener is asked for its methods for this
            // command, and these are merged by sequence value in listener registration order. The
            // result is cached even when it is empty.
            if (receivInfo == false)
            {
                methods = new SortedDictionary<eMethodSequence, List<KeyValuePair<IMessageListener, MethodForm>>>();
                foreach (var listener in this._listener)
                {
                    SortedDictionary<eMethodSequence, MethodForm> methodForms;
                    bool ret = false;
                    var receiverListener = listener.Listener;

                    ret = (cmd == (RmiID)CommonDefines.RelayProtocol.Relay) ? receiverListener.GetRelayMethodList(__cmd, out methodForms) : receiverListener.GetMethodList(__cmd, out methodForms);
                    if (ret == true)
                    {
                        List<KeyValuePair<IMessageListener, MethodForm>> subMethods;
                        foreach (var pair in methodForms)
                        {
                            if (methods.TryGetValue(pair.Key, out subMethods) == false)
                            {
                                subMethods = new List<KeyValuePair<IMessageListener, MethodForm>>();
                                methods.Add(pair.Key, subMethods);
                            }

                            subMethods.Add(new KeyValuePair<IMessageListener, MethodForm>(listener, pair.Value));
                        }
                    }
                }

                if (cmd == (RmiID)CommonDefines.RelayProtocol.Relay)
                {
                    this._relaySortedMethod.Add(__cmd, methods);
                }
                else
                {
                    this._sortedMethod.Add(__cmd, methods);
                }
            }

            int p = 0;
            object[] objPacket = null;
            try
            {
                foreach (var rmiPair in methods)
                {
                    foreach (var pair in rmiPair.Value)
                    {
                        try
                        {
                            // Before each handler, the read position is reset to offset 2, or to 3
                            // for relay messages, which counts the extra inner-id byte, so every
                            // handler reads the same body.
                            p = Convert.ToInt32(pair.Value.Key);

                            // Protocol Number
                            message.ReadOffset = (cmd == (RmiID)CommonDefines.RelayProtocol.Relay) ? 3 : 2;

                            // on received packet was null
                            if (objPacket == null && pair.Value.ParamTypes != null)
                            {
                                // The packet is decoded only once, by the first handler that
                                // declares parameter types, and the same object array is passed to
                                // every later handler.
                                objPacket = PacketHelper.ToPacket(pair.Value.ParamTypes, message);
                            }

                            // Each handler has its own try, so a failing handler is logged and the
                            // rest still run. A TargetInvocationException from reflection is
                            // unwrapped so the handler's own exception is logged.
                            pair.Key.Listener.Invoke(pair.Value.Key, pair.Value, message, objPacket);
                        }
                        catch (System.Reflection.TargetInvocationException e)
                        {
                            Debug.LogException(e.InnerException);
                        }
                        catch (Exception e)
                        {
                            Debug.LogException(e);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public void SendMessage(RmiID command, IPacket packet = null)
        {
            Message message = null;

            // Without a packet, the message holds only the command id.
            if (packet == null)
            {
                message = new Message();
                message.Write(command);
            }
            else
            {
                message = packet.GetMessage(command);
            }

            // While the state is Offline, Online or Closed, the message waits in _sendQueue;
            // otherwise it goes straight to the current session.
            if (this.CompareSessionState(eSessionState.Offline) || this.CompareSessionState(eSessionState.Online) || this.CompareSessionState(eSessionState.Closed))
            {
                this._sendQueue.Enqueue(new KeyValuePair<RmiID, Message>(command, message));
                return;
            }

            this._session.SendMessage(command, message);
        }

        public void SendRelayMessage(CommonDefines.RelayProtocol command, params object[] objects)
        {
            Message message = new Message();
            // Relay layout: the relay command, then the inner command as one byte, then each
            // object converted in order. ParseMessage reads it back in the same order.
            message.Write((RmiID)CommonDefines.RelayProtocol.Relay);// Real Relay Command
            message.Write(Convert.ToByte(command)); // Inner Command

            foreach (var obj in objects)
            {
                PacketConverter.ToMessage(obj, message);
            }

            // Relay sends are queued only while Offline or Online, so in the Closed state they go
            // to the session directly.
            if (this.CompareSessionState(eSessionState.Offline) || this.CompareSessionState(eSessionState.Online))
            {
                this._sendQueue.Enqueue(new KeyValuePair<RmiID, Message>((RmiID)CommonDefines.RelayProtocol.Relay, message));
                return;
            }

            this._session.SendMessage((RmiID)CommonDefines.RelayProtocol.Relay, message);
        }

        #endregion

        #region unity event

        private void Update()
        {
            // Nothing is pumped before the first Connect or while reconnects are forbidden.
            if (this._session == null || MonoSingleton<Authenticator>.Instance.DoNotReconnect)
            {
                return;
            }

            // At most one queued message is sent per frame. It is dequeued before sending, so a
            // message whose send throws is not queued again.
            if (this._sendQueue.Count > 0)
            {
                try
                {
                    KeyValuePair<RmiID, Message> pair = this._sendQueue.Dequeue();
                    this._session.SendMessage(pair.Key, pair.Value);
                }
                catch (Exception)
                {
                }
            }

            this._session.Update();

            // A pending reconnect fires only once: the time is cleared before Connect, so a failed
            // attempt does not repeat every frame.
            if (this.ReConnectTime != default(DateTime) &&
                this.ReConnectTime < DateTime.UtcNow)
            {
                this.ReConnectTime = default(DateTime);
                this.Connect(this.LastConnectIP, this.LastConnectPort, true);
            }
        }
        #endregion

        #region send network

        /// <summary>
        /// Ping requests are left out of slow-network tracking, and every other command counts.
        /// </summary>
        private bool IsC2GSPairRmi(RmiID command)
        {
            switch (command)
            {
                case C2GSProtocol.PingRequest:
                    return false;
            }
            return true;
        }

        public void SendNetworkTime(RmiID command)
        {
            if (!IsC2GSPairRmi(command))
            {
                return;
            }

            // Each tracked send restarts a once-per-second check and records the send time in
            // unscaled time, so Time.timeScale does not affect the check.
            this.CancelInvoke("IvkkNetworkTimeOut");
            this.InvokeRepeating("IvkkNetworkTimeOut", 0.0f, 1.0f);
            this.m_lastSendTime = Time.unscaledTime;
        }

        private void IvkkNetworkTimeOut()
        {
            // Example: a send at 10.0 s and a check at 15.0 s give 5.0 >= 5, so the offline notice
            // is shown and further checks stop.
            if (NETWORK_SLOW_TIME <= Time.unscaledTime - this.m_lastSendTime)
            {
                this.CancelInvoke("IvkkNetworkTimeOut");
                Singleton<PopupUI>.Instance.NetworkOffline();
            }
        }

        private void RecvNetwork(RmiID command)
        {
            // A reply stops the check and restores the online indicator.
            this.CancelInvoke("IvkkNetworkTimeOut");
            Singleton<PopupUI>.Instance.NetworkOnline();
        }
        #endregion
    }
}
