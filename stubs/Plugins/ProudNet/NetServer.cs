// Stand-in replacement for the ProudNet library: the server end, for the stand-in game server.
// It listens on one TCP port, gives each joined client a HostID from 2 up, and raises joins,
// leaves and received messages from FrameMove on the caller's thread. A client that asked for
// recovery keeps its HostID for RecoverySeconds after its link breaks, and may join again under it.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Nettention.Proud
{
    public class NetServer : RmiHost
    {
        const double RecoverySeconds = 10;

        public Action<HostID> ClientJoinHandler;
        public Action<HostID, ErrorInfo> ClientLeaveHandler;

        readonly object _gate = new object();
        readonly Dictionary<HostID, Link> _clients = new Dictionary<HostID, Link>();
        readonly Dictionary<HostID, DateTime> _waiting = new Dictionary<HostID, DateTime>();
        TcpListener _listener;
        Guid _protocolVersion;
        int _nextID = 2;

        /// <summary>The port listened on (the one picked by the system when started on port 0).</summary>
        public int Port { get; private set; }

        /// <summary>Listens on address:port; a client whose protocol version differs from a given
        /// one is refused.</summary>
        public void Start(int port, Guid protocolVersion = null, string address = "127.0.0.1")
        {
            _protocolVersion = protocolVersion;
            // Only a TCP listener is opened in this stub; ProudNet's server also carries traffic
            // over UDP, which is not served here.
            _listener = new TcpListener(IPAddress.Parse(address), port);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            TcpListener listener = _listener;
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var link = new Link(listener.AcceptTcpClient());
                        new Thread(() => Serve(link)) { IsBackground = true }.Start();
                    }
                }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
                {
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            lock (_gate)
            {
                _listener?.Stop();
                _listener = null;
                foreach (var link in _clients.Values)
                    link.Close();
                _clients.Clear();
                _waiting.Clear();
            }
        }

        /// <summary>Drops one client; it can't recover, and its leave is raised.</summary>
        public bool CloseConnection(HostID client)
        {
            lock (_gate)
            {
                Link link;
                if (!_clients.Remove(client, out link))
                    return false;
                link.Close();
                Post(() => ClientLeaveHandler?.Invoke(client, new ErrorInfo(ErrorType.DisconnectFromLocal)));
                return true;
            }
        }

        public override void FrameMove()
        {
            lock (_gate)
            {
                foreach (var pair in new List<KeyValuePair<HostID, DateTime>>(_waiting))
                {
                    if (pair.Value > DateTime.UtcNow)
                        continue;
                    _waiting.Remove(pair.Key);
                    Post(() => ClientLeaveHandler?.Invoke(pair.Key, new ErrorInfo(ErrorType.DisconnectFromRemote)));
                }
            }
            base.FrameMove();
        }

        internal override bool Send(HostID[] remotes, Message msg)
        {
            byte[] data = msg.ToArray();
            bool sent = true;
            foreach (var remote in remotes)
            {
                // Each remote has to be a joined client's own HostID; ProudNet's server also takes
                // a P2P group's HostID and sends to its members, but in this stub such an ID finds
                // no link and makes the result false.
                Link link;
                lock (_gate)
                    _clients.TryGetValue(remote, out link);
                sent &= link != null && link.Send(Link.Rmi, data);
            }
            return sent;
        }

        void Serve(Link link)
        {
            byte kind;
            byte[] payload;
            if (!link.Receive(out kind, out payload) || kind != Link.Join)
            {
                link.Close();
                return;
            }
            var recover = (HostID)BinaryPrimitives.ReadInt32LittleEndian(payload.AsSpan(16));
            bool recoverable = payload[20] != 0;
            ErrorType result = ErrorType.Ok;
            HostID id = recover;
            lock (_gate)
            {
                if (_protocolVersion != null && new System.Guid(payload.AsSpan(0, 16)) != _protocolVersion.value)
                    result = ErrorType.ProtocolVersionMismatch;
                else if (recover != HostID.HostID_None && !_waiting.Remove(recover) && !_clients.ContainsKey(recover))
                    result = ErrorType.DisconnectFromRemote;
                else
                {
                    Link old;
                    if (recover == HostID.HostID_None)
                    {
                        id = (HostID)_nextID++;
                        Post(() => ClientJoinHandler?.Invoke(id));
                    }
                    else if (_clients.TryGetValue(id, out old))
                        old.Close(); // the client saw the break before this side did
                    _clients[id] = link;
                }
            }
            var reply = new byte[8];
            BinaryPrimitives.WriteInt32LittleEndian(reply, (int)result);
            BinaryPrimitives.WriteInt32LittleEndian(reply.AsSpan(4), (int)id);
            link.Send(Link.JoinReply, reply);
            if (result != ErrorType.Ok)
            {
                link.Close();
                return;
            }

            while (link.Receive(out kind, out payload) && kind != Link.Leave)
            {
                if (kind == Link.Rmi)
                    PostMessage(id, payload);
            }
            link.Close();
            lock (_gate)
            {
                Link current;
                if (!_clients.TryGetValue(id, out current) || current != link)
                    return;
                _clients.Remove(id);
                if (recoverable && kind != Link.Leave)
                    _waiting[id] = DateTime.UtcNow.AddSeconds(RecoverySeconds);
                else
                    Post(() => ClientLeaveHandler?.Invoke(id, new ErrorInfo(ErrorType.DisconnectFromRemote)));
            }
        }
    }
}
