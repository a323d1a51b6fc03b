// Stand-in replacement for the ProudNet library: the message buffer that RMI calls are written to
// and read from. Values are little-endian; a string is an int byte count then its UTF-8 bytes.
using System;
using System.Buffers.Binary;
using System.Text;

namespace Nettention.Proud
{
    public class Message
    {
        byte[] _data;
        int _length;

        public Message()
        {
            _data = new byte[64];
        }

        internal Message(byte[] data)
        {
            _data = data;
            _length = data.Length;
        }

        /// <summary>Byte position of the next Read.</summary>
        public int ReadOffset { get; set; }

        internal byte[] ToArray()
        {
            return _data.AsSpan(0, _length).ToArray();
        }

        Span<byte> Grow(int count)
        {
            if (_length + count > _data.Length)
                Array.Resize(ref _data, Math.Max(_data.Length * 2, _length + count));
            _length += count;
            return _data.AsSpan(_length - count, count);
        }

        // False when fewer than count bytes are left; the offset moves only on success.
        bool Take(int count, out ReadOnlySpan<byte> span)
        {
            if (count < 0 || ReadOffset + count > _length)
            {
                span = default;
                return false;
            }
            span = _data.AsSpan(ReadOffset, count);
            ReadOffset += count;
            return true;
        }

        public void Write(bool value) { Grow(1)[0] = (byte)(value ? 1 : 0); }
        public void Write(byte value) { Grow(1)[0] = value; }
        public void Write(sbyte value) { Grow(1)[0] = (byte)value; }
        public void Write(short value) { BinaryPrimitives.WriteInt16LittleEndian(Grow(2), value); }
        public void Write(ushort value) { BinaryPrimitives.WriteUInt16LittleEndian(Grow(2), value); }
        public void Write(int value) { BinaryPrimitives.WriteInt32LittleEndian(Grow(4), value); }
        public void Write(uint value) { BinaryPrimitives.WriteUInt32LittleEndian(Grow(4), value); }
        public void Write(long value) { BinaryPrimitives.WriteInt64LittleEndian(Grow(8), value); }
        public void Write(ulong value) { BinaryPrimitives.WriteUInt64LittleEndian(Grow(8), value); }
        public void Write(float value) { BinaryPrimitives.WriteSingleLittleEndian(Grow(4), value); }
        public void Write(double value) { BinaryPrimitives.WriteDoubleLittleEndian(Grow(8), value); }
        public void Write(RmiID value) { Write((ushort)value); }

        public void Write(string value)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            Write(bytes.Length);
            bytes.CopyTo(Grow(bytes.Length));
        }

        public bool Read(out bool value) { bool ok = Take(1, out var s); value = ok && s[0] != 0; return ok; }
        public bool Read(out byte value) { bool ok = Take(1, out var s); value = ok ? s[0] : (byte)0; return ok; }
        public bool Read(out sbyte value) { bool ok = Take(1, out var s); value = ok ? (sbyte)s[0] : (sbyte)0; return ok; }
        public bool Read(out short value) { bool ok = Take(2, out var s); value = ok ? BinaryPrimitives.ReadInt16LittleEndian(s) : (short)0; return ok; }
        public bool Read(out ushort value) { bool ok = Take(2, out var s); value = ok ? BinaryPrimitives.ReadUInt16LittleEndian(s) : (ushort)0; return ok; }
        public bool Read(out int value) { bool ok = Take(4, out var s); value = ok ? BinaryPrimitives.ReadInt32LittleEndian(s) : 0; return ok; }
        public bool Read(out uint value) { bool ok = Take(4, out var s); value = ok ? BinaryPrimitives.ReadUInt32LittleEndian(s) : 0; return ok; }
        public bool Read(out long value) { bool ok = Take(8, out var s); value = ok ? BinaryPrimitives.ReadInt64LittleEndian(s) : 0; return ok; }
        public bool Read(out ulong value) { bool ok = Take(8, out var s); value = ok ? BinaryPrimitives.ReadUInt64LittleEndian(s) : 0; return ok; }
        public bool Read(out float value) { bool ok = Take(4, out var s); value = ok ? BinaryPrimitives.ReadSingleLittleEndian(s) : 0; return ok; }
        public bool Read(out double value) { bool ok = Take(8, out var s); value = ok ? BinaryPrimitives.ReadDoubleLittleEndian(s) : 0; return ok; }
        public bool Read(out RmiID value) { bool ok = Read(out ushort id); value = (RmiID)id; return ok; }

        public bool Read(out string value)
        {
            int start = ReadOffset;
            value = null;
            if (!Read(out int count) || !Take(count, out var s))
            {
                ReadOffset = start;
                return false;
            }
            value = Encoding.UTF8.GetString(s);
            return true;
        }
    }
}
