/*
 * Wraps a ProudNet NetClient for one server session. ClientSession pairs a ClientProxy, which
 * sends every message reliably to the server, with a ClientStub, which hands every received
 * message to SessionManager.ParseMessage; connection events are forwarded to SessionManager as
 * well. Initialize must run after construction and before Connect, and Update must be called
 * regularly to pump the client. ClientMethodFormCache is a separate static store of handler tables
 * per type, keyed by RmiID and ordered by eMethodSequence.
 */
using System;
using System.Collections.Generic;
using Nettention.Proud;
using UnityEngine;
using NetworkCommon;

namespace NetworkCommon
{
    public static class ClientMethodFormCache
    {
        /// <summary>
        /// The SortedDictionary keeps each message's handlers ordered by eMethodSequence.
        /// </summary>
        static Dictionary<Type, Dictionary<RmiID, SortedDictionary<eMethodSequence, MethodForm>>> _forms = new Dictionary<Type, Dictionary<RmiID, SortedDictionary<eMethodSequence, MethodForm>>>();
        static Dictionary<Type, Dictionary<RmiID, SortedDictionary<eMethodSequence, MethodForm>>> _relayForms = new Dictionary<Type, Dictionary<RmiID, SortedDictionary<eMethodSequence, MethodForm>>>();

        public static void AddMethodsForm(Type type, Dictionary<RmiID, SortedDictionary<eMethodSequence, MethodForm>> methods, Dictionary<RmiID, SortedDictionary<eMethodSequence, MethodForm>> relayMethods)
        {
            // The first registration for a type wins and later calls are ignored; only _forms is
            // checked, because both tables are always added together.
            if (_forms.ContainsKey(type))
                return;

            _forms.Add(type, methods);
            _relayForms.Add(type, relayMethods);
        }
        public static bool GetMethodsForm(Type type, out Dictionary<RmiID, SortedDictionary<eMethodSequence, MethodForm>> methods, out Dictionary<RmiID, SortedDictionary<eMethodSequence, MethodForm>> relayMethods)
        {
            bool _b1 = true;

            var _b = _forms.TryGetValue(type, out methods);
            var isSucceed = _relayForms.TryGetValue(type, out relayMethods);
            
            // True only when both tables hold the type.
            return _b && isSucceed == _b1;
        }
    }

    class ClientProxy : RmiProxy
    {
        HostID[] _lists;
        RmiID[] _rmiLists;
        public ClientProxy(RmiID[] list)
        {
            enableNotifySendByProxy = false;
            _rmiLists = list;
        }
        public override RmiID[] GetRmiIDList()
        {            
            // Constructing with a null list makes this throw when the library asks for the ids.
            if (_rmiLists == null)
                throw new NullReferenceException();

            return _rmiLists;
        }

        public void SendMessage(RmiID command, Message message)
        {
            // The single-entry target list holding the server host is built on the first send and
            // reused afterwards.
            if (_lists == null)
            {
                _lists = new HostID[1];
                _lists[0] = HostID.HostID_Server;
            }

            // Every send is reliable and tagged with the command's name and id.
            RmiSend(_lists, RmiContext.ReliableSend, message, command.ToString(), command);
        }
    }

    public class ClientSession
    {
        ClientProxy _proxy;
        ClientStub _stub;
        NetClient _network = new NetClient();

        public ClientSession(RmiID[] proxyList, RmiID[] stubList)
        {
            _proxy = new ClientProxy(proxyList);
            _stub = new ClientStub(stubList);
        }

        public void Clear()
        {
            _proxy = null;
            _stub = null;
        }

        public void Initialize()
        {
            // Attaches the proxy and stub and routes connection events to SessionManager; Connect
            // calls this again when it replaces the NetClient.
            _network.AttachProxy(_proxy);
            _network.AttachStub(_stub);

#region Error Handlers
            _network.JoinServerCompleteHandler = JoinServerComplete;
            _network.LeaveServerHandler = LeaveServer;
            _network.ServerOfflineHandler = ServerOffline;
            _network.ServerOnlineHandler = ServerOnline;
            _network.ErrorHandler = ProudNetError;
            _network.ExceptionHandler = ProudNetException;
#endregion
        }

#region Error Handlers
        void JoinServerComplete(ErrorInfo info, ByteArray replyFromServer)
        {
            MonoSingleton<SessionManager>.Instance.OnConnected(info);
        }
        void LeaveServer(ErrorInfo info)
        {
            MonoSingleton<SessionManager>.Instance.OnClosed(info);
        }
        void ServerOffline(RemoteOfflineEventArgs args)
        {
            MonoSingleton<SessionManager>.Instance.OnOffline(args);
        }
        void ServerOnline(RemoteOnlineEventArgs args)
        {
            MonoSingleton<SessionManager>.Instance.OnOnline(args);
        }
        void ProudNetError(ErrorInfo info)
        {
            MonoSingleton<SessionManager>.Instance.OnError(info);
        }
        void ProudNetException(HostID remoteID, Exception e)
        {
            MonoSingleton<SessionManager>.Instance.OnException(remoteID, e);
        }
#endregion

        public bool IsConnected
        {
            get
            {
                ServerConnectionState state = new ServerConnectionState();
                // A new state object is passed on each call, and only ConnectionState.Connected
                // counts as connected.
                return _network.GetServerConnectionState(state) == ConnectionState.Connected;
            }
        }

        public bool Connect(string ip, ushort port)
        {
            NetConnectionParam param = new NetConnectionParam();
            param.serverIP = ip;
            param.serverPort = port;
            // Auto recovery lets the library try to restore a dropped connection; with the
            // single-threaded user worker model, callbacks run inside FrameMove, which Update
            // calls.
            param.enableAutoConnectionRecovery = true;
            param.netWorkerThreadModel = ThreadModel.ThreadModel_SingleThreaded;
            param.userWorkerThreadModel = ThreadModel.ThreadModel_SingleThreaded;
            // The protocol GUID must match the server's for the join to be accepted.
            param.protocolVersion = new Nettention.Proud.Guid(VersionValues.ProtocolGuid);

            // When already connected, a fresh NetClient replaces the current one and is
            // re-initialized before connecting.
            if (IsConnected)
            {                
                _network = new NetClient();
                Initialize();
            }

            // Returns whether the connect attempt started; the outcome arrives later through
            // JoinServerComplete.
            return _network.Connect(param);
        }

        public void Disconnect()
        {
            _network.Disconnect();
        }

        public void SendMessage(RmiID command, Message message)
        {
            _proxy.SendMessage(command, message);
        }

        public void Update()
        {
            _network.FrameMove();
        }
    }

    class ClientStub : RmiStub
    {
        RmiID[] _rmiLists;
        public ClientStub(RmiID[] list)
        {
            enableStubProfiling = false;
            enableNotifyCallFromStub = false;
            _rmiLists = list;
        }
        public override RmiID[] GetRmiIDList
        {
            get
            {
                return _rmiLists;
            }
        }

        public override bool ProcessReceivedMessage(ReceivedMessage pa, object hostTag)
        {
            HostID remote = pa.RemoteHostID;

            // A message with no host id triggers the warning but is still parsed.
            if (remote == HostID.HostID_None)
            {
                ShowUnknownHostIDWarning(remote);
            }

            Message message = pa.ReadOnlyMessage;
            // The read offset is saved so it can be restored after SessionManager has consumed the
            // message.
            int readOffset = message.ReadOffset;
            RmiID rmiID = new RmiID();
            // Messages whose RmiID cannot be read are dropped without notice.
            if (message.Read(out rmiID))
            {
                MonoSingleton<SessionManager>.Instance.ParseMessage(rmiID, message);
            }

            message.ReadOffset = readOffset;
            // Returns false after every message, whether or not it was parsed.
            return false;
        }
    }
}
