// Stand-in replacement for the ProudNet library: one TCP connection and its frames, used by both
// NetClient and NetServer. A frame is an int32 little-endian length, then that many bytes: one
// kind byte and the payload.
//   Join      client -> server: 16-byte protocol GUID, int32 HostID to recover (0 for a new join),
//             1 byte: the client recovers a lost link
//   JoinReply server -> client: int32 ErrorType, int32 the client's HostID
//   Rmi       either way: the message bytes, starting with the RmiID as a ushort
//   Leave     client -> server: the client disconnects on purpose
using System;
using System.Buffers.Binary;
using System.Net.Sockets;

namespace Nettention.Proud
{
    internal sealed class Link
    {
        public const byte Join = 1, JoinReply = 2, Rmi = 3, Leave = 4;

        readonly TcpClient _tcp;
        readonly NetworkStream _stream;
        readonly object _sendLock = new object();

        public Link(TcpClient tcp)
        {
            _tcp = tcp;
            _tcp.NoDelay = true;
            _stream = tcp.GetStream();
        }

        public bool Send(byte kind, byte[] payload)
        {
            var frame = new byte[5 + payload.Length];
            BinaryPrimitives.WriteInt32LittleEndian(frame, payload.Length + 1);
            frame[4] = kind;
            payload.CopyTo(frame, 5);
            try
            {
                lock (_sendLock)
                    _stream.Write(frame, 0, frame.Length);
                return true;
            }
            catch (Exception e) when (e is System.IO.IOException || e is ObjectDisposedException)
            {
                return false;
            }
        }

        /// <summary>Blocks for the next frame; false once the link is closed, broken or past the
        /// timeout (milliseconds, 0 for none).</summary>
        public bool Receive(out byte kind, out byte[] payload, int timeout = 0)
        {
            kind = 0;
            payload = null;
            try
            {
                _tcp.ReceiveTimeout = timeout;
                var header = new byte[5];
                _stream.ReadExactly(header, 0, 5);
                kind = header[4];
                payload = new byte[BinaryPrimitives.ReadInt32LittleEndian(header) - 1];
                _stream.ReadExactly(payload, 0, payload.Length);
                return true;
            }
            catch (Exception e) when (e is System.IO.IOException || e is ObjectDisposedException)
            {
                return false;
            }
        }

        public void Close()
        {
            _tcp.Close();
        }
    }
}
