/*
 * Decodes Protocol Buffers wire data from the bytes of _data between _position and _limit. A
 * caller loops on ReadTag to get each field number and wire type, then reads the value with
 * ReadVarint, ReadString or ReadMessage, or steps over it with Skip. Every read moves _position
 * forward and checks it against _limit, throwing FormatException instead of reading past the
 * slice. ReadMessage returns a child reader over the nested bytes of the same array, while the
 * parent jumps past those bytes.
 */
using System;
using System.Text;

namespace SOLNOTEC.Devices
{
    internal static partial class RensaNoProtocol
    {
        /// <summary>
        /// DNS-SD service type of the RensaNo API
        /// </summary>
        internal const string mdnsService = "_api._tcp";

        sealed partial class MessageReader
        {
            /// <summary>
            /// reads the next field tag, false at the end of the slice
            /// </summary>
            internal bool ReadTag(out int field, out int wireType)
            {
                // Both out values are zeroed so they are assigned even when false is returned at
                // the end of the slice.
                field = 0;
                wireType = 0;
                if (_position >= _limit)
                    return false;

                ulong tag = ReadVarint();
                // The low three bits hold the wire type and the rest hold the field number. For
                // example, tag byte 0x1A (26) gives field 3 and wire type 2.
                field = (int)(tag >> 3);
                wireType = (int)(tag & 7ul);
                return true;
            }

            /// <summary>
            /// steps over a field of the given wire type
            /// </summary>
            internal void Skip(int wireType)
            {
                // Wire type 0 is a varint, 1 is a fixed 8 bytes, 2 is length-prefixed and 5 is a
                // fixed 4 bytes; group types 3 and 4 and any other value throw.
                switch (wireType)
                {
                    case 0: ReadVarint(); break;
                    case 1: Advance(8); break;
                    case 2: Advance(ReadLength()); break;
                    case 5: Advance(4); break;
                    default: throw new FormatException("unknown wire type " + wireType);
                }
            }

            /// <summary>
            /// reads a length-delimited sub-message and steps over it
            /// </summary>
            internal MessageReader ReadMessage()
            {
                int length = ReadLength();
                // The child's limit is _position + length, which ReadLength has already kept
                // within this reader's limit.
                MessageReader reader = new MessageReader(_data, _position, _position + length);
                _position += length;
                return reader;
            }

            internal ulong ReadVarint()
            {
                ulong result = 0ul;
                // Each byte adds its low 7 bits and a set high bit means another byte follows, so
                // at most 10 bytes are read. For example, 0xAC 0x02 gives 44 | (2 << 7) = 300.
                for (int shift = 0; shift < 64; shift += 7)
                {
                    if (_position >= _limit)
                        throw new FormatException("varint runs past the message");

                    byte value = _data[_position++];
                    result |= (ulong)(value & 127) << shift;
                    if (value < 128)
                        return result;
                }
                throw new FormatException("varint too long");
            }

            internal string ReadString()
            {
                int length = ReadLength();
                string result = Encoding.UTF8.GetString(_data, _position, length);
                _position += length;
                return result;
            }

            int ReadLength()
            {
                ulong length = ReadVarint();
                // The comparison is done as ulong before the cast, so an oversized length cannot
                // wrap into a negative int.
                if (length > (ulong)(_limit - _position))
                    throw new FormatException("length runs past the message");
                return (int)length;
            }

            void Advance(int count)
            {
                // On failure _position is left where it was.
                if (count > _limit - _position)
                    throw new FormatException("field runs past the message");
                _position += count;
            }
        }
    }
}
