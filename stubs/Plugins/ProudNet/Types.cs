// Stand-in replacement for the ProudNet library: the small value types, enums and parameters that
// the game's network code uses.
namespace Nettention.Proud
{
    /// <summary>
    /// RMI message id. Written to the wire as a ushort; backed by int because the game's
    /// ProtocolMethod attribute unboxes a boxed RmiID as an int.
    /// </summary>
    public enum RmiID
    {
    }

    /// <summary>Peer id: the server is HostID_Server, clients get ids from 2 up.</summary>
    public enum HostID
    {
        HostID_None = 0,
        HostID_Server = 1,
    }

    public enum ErrorType
    {
        Ok,
        TCPConnectFailure,
        ConnectServerTimeout,
        TimeOut,
        PermissionDenied,
        ProtocolVersionMismatch,
        DisconnectFromRemote,
        DisconnectFromLocal,
        InvalidPacketFormat,
    }

    public class ErrorInfo
    {
        public ErrorType errorType;
        public string comment;

        public ErrorInfo(ErrorType type, string comment = null)
        {
            errorType = type;
            this.comment = comment;
        }

        public override string ToString()
        {
            return comment == null ? errorType.ToString() : errorType + ": " + comment;
        }
    }

    /// <summary>Every send goes over TCP, so reliable is the only kind.</summary>
    public class RmiContext
    {
        public static RmiContext ReliableSend = new RmiContext();
    }

    /// <summary>Protocol version id; client and server must hold the same one.</summary>
    public class Guid
    {
        internal readonly System.Guid value;

        public Guid(System.Guid value)
        {
            this.value = value;
        }
    }

    /// <summary>Reply data the server attaches to a join; this server sends none.</summary>
    public class ByteArray
    {
    }

    public enum ThreadModel
    {
        ThreadModel_SingleThreaded,
    }

    public class NetConnectionParam
    {
        public string serverIP;
        public ushort serverPort;
        public Guid protocolVersion;
        public bool enableAutoConnectionRecovery;
        public ThreadModel netWorkerThreadModel;
        public ThreadModel userWorkerThreadModel;
    }

    public enum ConnectionState
    {
        Disconnected,
        Connecting,
        Connected,
    }

    public class ServerConnectionState
    {
    }

    public class RemoteOnlineEventArgs
    {
    }

    public class RemoteOfflineEventArgs
    {
    }
}
