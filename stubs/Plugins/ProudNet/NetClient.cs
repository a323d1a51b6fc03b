// Stand-in replacement for the ProudNet library: the client end of one server connection. Connect
// returns at once; the connection and the join are made on a worker thread and every outcome,
// like each received message, is raised from FrameMove on the caller's thread.
using System;
using System.Buffers.Binary;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Nettention.Proud
{
    public class NetClient : RmiHost
    {
        const int ConnectTimeout = 10000;

        public Action<ErrorInfo, ByteArray> JoinServerCompleteHandler;
        public Action<ErrorInfo> LeaveServerHandler;
        public Action<RemoteOnlineEventArgs> ServerOnlineHandler;
        public Action<RemoteOfflineEventArgs> ServerOfflineHandler;
        public Action<ErrorInfo> ErrorHandler;

        readonly object _gate = new object();
        NetConnectionParam _param;
        ConnectionState _state = ConnectionState.Disconnected;
        Link _link;
        HostID _localID;
        int _generation; // bumped by Connect and Disconnect, so older workers' results are dropped

        public bool Connect(NetConnectionParam param)
        {
            int generation;
            lock (_gate)
            {
                if (_state != ConnectionState.Disconnected)
                    return false;
                _state = ConnectionState.Connecting;
                _param = param;
                generation = ++_generation;
            }
            Task.Run(() =>
            {
                Link link;
                ErrorInfo result = Join(HostID.HostID_None, out link);
                lock (_gate)
                {
                    if (generation != _generation)
                    {
                        link?.Close();
                        return;
                    }
                    _state = link != null ? ConnectionState.Connected : ConnectionState.Disconnected;
                    Post(() => JoinServerCompleteHandler?.Invoke(result, new ByteArray()));
                    if (link != null)
                        StartReading(link, generation);
                }
            });
            return true;
        }

        public void Disconnect()
        {
            lock (_gate)
            {
                ++_generation;
                if (_link != null)
                {
                    _link.Send(Link.Leave, new byte[0]);
                    _link.Close();
                }
                _link = null;
                _state = ConnectionState.Disconnected;
            }
        }

        /// <summary>
        /// The argument is ignored in this stub and only the state is returned; ProudNet's own
        /// client also fills the given ServerConnectionState with details of the connection.
        /// </summary>
        public ConnectionState GetServerConnectionState(ServerConnectionState state)
        {
            return _state;
        }

        internal override bool Send(HostID[] remotes, Message msg)
        {
            // The remotes are ignored in this stub and every message goes to the server over the
            // one link; ProudNet's client can also send to peers by their HostIDs, which nothing
            // here supports.
            Link link = _link;
            return link != null && link.Send(Link.Rmi, msg.ToArray());
        }

        // Connects and joins; on success returns Ok and the link, else the error and no link.
        ErrorInfo Join(HostID recover, out Link link)
        {
            link = null;
            var tcp = new TcpClient();
            try
            {
                if (!tcp.ConnectAsync(_param.serverIP, _param.serverPort).Wait(ConnectTimeout))
                {
                    tcp.Close();
                    return new ErrorInfo(ErrorType.ConnectServerTimeout);
                }
            }
            catch (AggregateException e)
            {
                tcp.Close();
                return new ErrorInfo(ErrorType.TCPConnectFailure, e.InnerException.Message);
            }

            var joined = new Link(tcp);
            var request = new byte[21];
            (_param.protocolVersion?.value ?? System.Guid.Empty).TryWriteBytes(request);
            BinaryPrimitives.WriteInt32LittleEndian(request.AsSpan(16), (int)recover);
            request[20] = (byte)(_param.enableAutoConnectionRecovery ? 1 : 0);
            byte kind;
            byte[] reply;
            if (!joined.Send(Link.Join, request) || !joined.Receive(out kind, out reply, ConnectTimeout) || kind != Link.JoinReply)
            {
                joined.Close();
                return new ErrorInfo(ErrorType.ConnectServerTimeout);
            }
            var error = (ErrorType)BinaryPrimitives.ReadInt32LittleEndian(reply);
            if (error != ErrorType.Ok)
            {
                joined.Close();
                return new ErrorInfo(error);
            }
            _localID = (HostID)BinaryPrimitives.ReadInt32LittleEndian(reply.AsSpan(4));
            link = joined;
            return new ErrorInfo(ErrorType.Ok);
        }

        // Called under _gate.
        void StartReading(Link link, int generation)
        {
            _link = link;
            new Thread(() =>
            {
                byte kind;
                byte[] payload;
                while (link.Receive(out kind, out payload))
                {
                    if (kind == Link.Rmi)
                        PostMessage(HostID.HostID_Server, payload);
                    else
                        Post(() => ErrorHandler?.Invoke(new ErrorInfo(ErrorType.InvalidPacketFormat, "frame kind " + kind)));
                }
                Lost(link, generation);
            }) { IsBackground = true }.Start();
        }

        // The server link broke: recover it once if asked to, else leave.
        void Lost(Link link, int generation)
        {
            lock (_gate)
            {
                if (generation != _generation || _link != link)
                    return;
                _link = null;
                link.Close();
                if (!_param.enableAutoConnectionRecovery)
                {
                    _state = ConnectionState.Disconnected;
                    Post(() => LeaveServerHandler?.Invoke(new ErrorInfo(ErrorType.DisconnectFromRemote)));
                    return;
                }
                _state = ConnectionState.Connecting;
                Post(() => ServerOfflineHandler?.Invoke(new RemoteOfflineEventArgs()));
            }
            Link recovered;
            ErrorInfo result = Join(_localID, out recovered);
            lock (_gate)
            {
                if (generation != _generation)
                {
                    recovered?.Close();
                    return;
                }
                if (recovered == null)
                {
                    _state = ConnectionState.Disconnected;
                    Post(() => LeaveServerHandler?.Invoke(new ErrorInfo(ErrorType.DisconnectFromRemote, "recovery failed: " + result)));
                    return;
                }
                _state = ConnectionState.Connected;
                Post(() => ServerOnlineHandler?.Invoke(new RemoteOnlineEventArgs()));
                StartReading(recovered, generation);
            }
        }
    }
}
