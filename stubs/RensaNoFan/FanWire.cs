// Stand-in for a RensaNo fan, written from the driver's RensaNoProtocol: SLIP framing and protobuf fields.
using System;
using System.Collections.Generic;
using System.Text;

namespace FanStandIn
{
    /// <summary>
    /// writes protobuf fields and SLIP frames as RensaNoProtocol reads them
    /// </summary>
    internal static class FanWire
    {
        internal const byte FrameEnd = 192;
        internal const byte FrameEscape = 219;
        internal const byte EscapedEnd = 220;
        internal const byte EscapedEscape = 221;

        internal static void WriteTag(List<byte> target, int field, int wireType)
        {
            WriteVarint(target, (ulong)(uint)field << 3 | (uint)wireType);
        }

        internal static void WriteVarint(List<byte> target, ulong value)
        {
            for (; value >= 128ul; value >>= 7)
                target.Add((byte)(value | 128ul));
            target.Add((byte)value);
        }

        internal static void WriteNumber(List<byte> target, int field, long value)
        {
            WriteTag(target, field, 0);
            WriteVarint(target, (ulong)value);
        }

        internal static void WriteBytes(List<byte> target, int field, IList<byte> content)
        {
            WriteTag(target, field, 2);
            WriteVarint(target, (ulong)content.Count);
            foreach (byte value in content)
                target.Add(value);
        }

        internal static void WriteString(List<byte> target, int field, string value)
        {
            WriteBytes(target, field, Encoding.UTF8.GetBytes(value ?? string.Empty));
        }

        internal static List<byte> Wrap(int field, List<byte> content)
        {
            List<byte> result = new List<byte>();
            WriteBytes(result, field, content);
            return result;
        }

        internal static byte[] Frame(List<byte> content)
        {
            List<byte> result = new List<byte>(content.Count + 8) { FrameEnd };
            foreach (byte value in content)
            {
                if (value == FrameEnd)
                {
                    result.Add(FrameEscape);
                    result.Add(EscapedEnd);
                }
                else if (value == FrameEscape)
                {
                    result.Add(FrameEscape);
                    result.Add(EscapedEscape);
                }
                else
                {
                    result.Add(value);
                }
            }
            result.Add(FrameEnd);
            return result.ToArray();
        }
    }

    /// <summary>
    /// splits a received byte stream into SLIP frames
    /// </summary>
    internal sealed class SlipReader
    {
        readonly List<byte> _buffer = new List<byte>();
        bool _escaping;

        internal void Process(byte[] data, int count, Action<byte[]> onFrame)
        {
            for (int i = 0; i < count; i++)
            {
                byte value = data[i];
                if (value == FanWire.FrameEnd)
                {
                    if (_buffer.Count > 0)
                        onFrame(_buffer.ToArray());
                    _buffer.Clear();
                    _escaping = false;
                }
                else if (_escaping)
                {
                    _escaping = false;
                    _buffer.Add(value == FanWire.EscapedEnd ? FanWire.FrameEnd : value == FanWire.EscapedEscape ? FanWire.FrameEscape : value);
                }
                else if (value == FanWire.FrameEscape)
                {
                    _escaping = true;
                }
                else
                {
                    _buffer.Add(value);
                }
            }
        }
    }

    /// <summary>
    /// reads protobuf fields from a slice of a buffer
    /// </summary>
    internal sealed class ProtoReader
    {
        readonly byte[] _data;
        readonly int _limit;
        int _position;

        internal ProtoReader(byte[] data, int position, int limit)
        {
            _data = data;
            _position = position;
            _limit = limit;
        }

        internal bool Next(out int field, out int wireType)
        {
            field = 0;
            wireType = 0;
            if (_position >= _limit)
                return false;
            ulong tag = Varint();
            field = (int)(tag >> 3);
            wireType = (int)(tag & 7ul);
            return true;
        }

        internal ulong Varint()
        {
            ulong result = 0ul;
            for (int shift = 0; shift < 64; shift += 7)
            {
                if (_position >= _limit)
                    throw new FormatException("varint runs past the end");
                byte value = _data[_position++];
                result |= (ulong)(value & 127) << shift;
                if (value < 128)
                    return result;
            }
            throw new FormatException("varint too long");
        }

        internal ProtoReader Message()
        {
            int length = Length();
            ProtoReader result = new ProtoReader(_data, _position, _position + length);
            _position += length;
            return result;
        }

        internal string String()
        {
            int length = Length();
            string result = Encoding.UTF8.GetString(_data, _position, length);
            _position += length;
            return result;
        }

        /// <summary>
        /// Wire types 3 and 4, which are protobuf's start and end group, throw here, whereas
        /// protobuf parsers skip over a whole group.
        /// </summary>
        internal void Skip(int wireType)
        {
            switch (wireType)
            {
                case 0: Varint(); break;
                case 1: Advance(8); break;
                case 2: Advance(Length()); break;
                case 5: Advance(4); break;
                default: throw new FormatException("unknown wire type " + wireType);
            }
        }

        int Length()
        {
            ulong length = Varint();
            if (length > (ulong)(_limit - _position))
                throw new FormatException("length runs past the end");
            return (int)length;
        }

        void Advance(int count)
        {
            if (count > _limit - _position)
                throw new FormatException("field runs past the end");
            _position += count;
        }
    }
}
