/*
 * Encodes outgoing requests to the fan as protobuf fields inside nested length-delimited messages,
 * SLIP-framed with the SlipDecoder byte constants, and decodes incoming frames into a
 * RensaNoProperties object. Builders assemble the innermost body first, wrap it outward with Wrap,
 * then escape and frame it. Parsing follows a fixed field path, root field 2, then field 4, then
 * field 2, and hands that message to ParseProperties, which branches into the nested firmware,
 * capability and wifi messages. Parse expects a frame whose SLIP escaping has already been
 * removed.
 */
using System;
using System.Collections.Generic;

namespace SOLNOTEC.Devices
{
    /// <summary>
    /// builds and reads the fan's framed protobuf messages
    /// </summary>
    internal static partial class RensaNoProtocol
    {
        /// <summary>
        /// builds the message that asks the fan for its state
        /// </summary>
        internal static byte[] BuildQuery()
        {
            // Worked example: the body is tag byte 8 (field 1, varint) and value 0; wrapping in
            // field 3 gives 26, 2, 8, 0; wrapping in field 2 gives 18, 4, 26, 2, 8, 0; framing
            // then adds 192 at both ends.
            List<byte> body = new List<byte>();
            WriteTag(body, 1, 0);
            WriteVarint(body, 0ul);
            return Frame(Wrap(2, Wrap(3, body)));
        }

        /// <summary>
        /// builds the message that sets a property to the given value
        /// </summary>
        internal static byte[] BuildCommand(int field, long value)
        {
            // The property number becomes a varint field. A negative value cast to ulong keeps all
            // 64 bits, so it encodes as ten varint bytes. Commands nest one level deeper than the
            // query: fields 2, 2 and 3 from the outside in.
            List<byte> body = new List<byte>();
            WriteTag(body, field, 0);
            WriteVarint(body, (ulong)value);
            return Frame(Wrap(2, Wrap(2, Wrap(3, body))));
        }

        /// <summary>
        /// Builds a length-delimited field: the tag with wire type 2, the content's byte count as a
        /// varint, then the content. The length must be known before it is written, which is why
        /// the builders work from the inside out.
        /// </summary>
        static List<byte> Wrap(int field, List<byte> content)
        {
            List<byte> result = new List<byte>();
            WriteTag(result, field, 2);
            WriteVarint(result, (ulong)content.Count);
            result.AddRange(content);
            return result;
        }

        /// <summary>
        /// Protobuf key: the field number shifted left three bits, OR the wire type, so field 3
        /// with wire type 2 gives 26. The uint cast keeps a negative field from sign-extending into
        /// the ulong.
        /// </summary>
        static void WriteTag(List<byte> target, int field, int wireType)
        {
            WriteVarint(target, (ulong)(uint)field << 3 | (uint)wireType);
        }

        /// <summary>
        /// Base-128 varint, low seven bits first, with the high bit set on every byte but the last;
        /// 300 becomes 172, then 2. The byte cast keeps only the low eight bits of each step.
        /// </summary>
        static void WriteVarint(List<byte> target, ulong value)
        {
            for (; value >= 128ul; value >>= 7)
            {
                target.Add((byte)(value | 128ul));
            }
            target.Add((byte)value);
        }

        /// <summary>
        /// Any FrameEnd or FrameEscape byte inside the content is replaced by FrameEscape followed
        /// by EscapedEnd or EscapedEscape, so a FrameEnd on the wire only ever marks a boundary.
        /// </summary>
        static byte[] Frame(List<byte> content)
        {
            // The leading FrameEnd lets a receiver start a fresh frame, since SlipDecoder only
            // captures bytes after it has seen a FrameEnd.
            List<byte> result = new List<byte>(content.Count + 8) { SlipDecoder.FrameEnd };
            foreach (byte value in content)
            {
                if (value == SlipDecoder.FrameEnd)
                {
                    result.Add(SlipDecoder.FrameEscape);
                    result.Add(SlipDecoder.EscapedEnd);
                }
                else if (value == SlipDecoder.FrameEscape)
                {
                    result.Add(SlipDecoder.FrameEscape);
                    result.Add(SlipDecoder.EscapedEscape);
                }
                else
                {
                    result.Add(value);
                }
            }
            result.Add(SlipDecoder.FrameEnd);
            return result.ToArray();
        }

        /// <summary>
        /// reads a decoded frame into the given properties
        /// </summary>
        internal static void Parse(byte[] data, RensaNoProperties properties)
        {
            // At each level any field other than the expected number with wire type 2 is skipped,
            // so unknown fields and other message kinds leave properties unchanged; repeated
            // matching fields are each processed in order.
            MessageReader root = new MessageReader(data, 0, data.Length);
            int field, wireType;
            while (root.ReadTag(out field, out wireType))
            {
                if (field != 2 || wireType != 2)
                {
                    root.Skip(wireType);
                    continue;
                }

                MessageReader outer = root.ReadMessage();
                while (outer.ReadTag(out field, out wireType))
                {
                    if (field != 4 || wireType != 2)
                    {
                        outer.Skip(wireType);
                        continue;
                    }

                    MessageReader inner = outer.ReadMessage();
                    // Several property messages in one frame are merged into the same object,
                    // later values overwriting earlier ones.
                    while (inner.ReadTag(out field, out wireType))
                    {
                        if (field == 2 && wireType == 2)
                            ParseProperties(inner.ReadMessage(), properties);
                        else
                            inner.Skip(wireType);
                    }
                }
            }
        }

        /// <summary>
        /// Fields absent from a message leave existing values untouched, so successive parses into
        /// one properties object accumulate state.
        /// </summary>
        static void ParseProperties(MessageReader reader, RensaNoProperties properties)
        {
            int field, wireType;
            while (reader.ReadTag(out field, out wireType))
            {
                if (wireType == 0)
                {
                    // The int cast keeps the low 32 bits of the varint, and any nonzero value
                    // reads as true for flag fields. The varint is already consumed here, so
                    // unlisted field numbers need no Skip.
                    ulong raw = reader.ReadVarint();
                    int number = (int)raw;
                    bool flag = raw != 0ul;
                    switch (field)
                    {
                        case 43: properties.fanMode = (RensaNoMode)number; break;
                        case 44: properties.reverse = flag; break;
                        case 45: properties.speedPercent = number; break;
                        case 46: properties.speed = number; break;
                        case 47: properties.autoComfort = flag; break;
                        case 48: properties.comfortIdealTemperature = number / 100d; break;
                        case 50: properties.comfortMinSpeed = number; break;
                        case 51: properties.comfortMaxSpeed = number; break;
                        case 52: properties.motionSense = flag; break;
                        case 53: properties.motionSenseTimeout = number; break;
                        case 54: properties.returnToAuto = flag; break;
                        case 55: properties.returnToAutoTimeout = number; break;
                        case 58: properties.whoosh = flag; break;
                        case 63: properties.targetRpm = number; break;
                        case 64: properties.currentRpm = number; break;
                        case 65: properties.eco = flag; break;
                        case 66: properties.fanOccupancy = flag; break;
                        case 68: properties.lightMode = (RensaNoMode)number; break;
                        case 69: properties.lightBrightnessPercent = number; break;
                        case 70: properties.lightBrightnessLevel = number; break;
                        case 71: properties.lightColorTemperature = number; break;
                        case 73: properties.lightAutoMotionTimeout = number; break;
                        case 74: properties.lightReturnToAuto = flag; break;
                        case 75: properties.lightReturnToAutoTimeout = number; break;
                        case 77: properties.lightDimToWarm = flag; break;
                        case 78: properties.lightWarmestColorTemperature = number; break;
                        case 79: properties.lightCoolestColorTemperature = number; break;
                        case 85: properties.lightOccupancy = flag; break;
                        // Scaled by 100: a raw 2150 becomes 21.5, as with fields 48 and 87.
                        case 86: properties.temperature = number / 100d; break;
                        case 87: properties.humidity = number / 100d; break;
                        case 134: properties.ledIndicators = flag; break;
                        case 135: properties.fanBeep = flag; break;
                        case 136: properties.legacyIrRemote = flag; break;
                        default: break;
                    }
                    continue;
                }

                // Every branch either reads or skips the payload, which keeps the reader aligned
                // on the next tag.
                if (wireType == 2)
                {
                    switch (field)
                    {
                        case 1: properties.name = reader.ReadString(); break;
                        case 2: properties.model = reader.ReadString(); break;
                        case 7: properties.firmwareVersion = reader.ReadString(); break;
                        case 8: properties.macAddress = reader.ReadString(); break;
                        case 10: properties.dnsSdUuid = reader.ReadString(); break;
                        case 13: properties.apiVersion = reader.ReadString(); break;
                        case 120: properties.ipAddress = reader.ReadString(); break;
                        // Firmware, capability and wifi data arrive as nested messages, each read
                        // by its own helper.
                        case 16: ParseFirmware(reader.ReadMessage(), properties); break;
                        case 17: ParseCapabilities(reader.ReadMessage(), properties); break;
                        case 124: ParseWifi(reader.ReadMessage(), properties); break;
                        default: reader.Skip(wireType); break;
                    }
                    continue;
                }

                // Other wire types, such as fixed 32- or 64-bit values, are skipped.
                reader.Skip(wireType);
            }
        }

        static void ParseFirmware(MessageReader reader, RensaNoProperties properties)
        {
            int field, wireType;
            while (reader.ReadTag(out field, out wireType))
            {
                if (wireType == 2 && field == 2)
                {
                    string firmware = reader.ReadString();
                    // Nested firmware and MAC values only fill in when nothing is set yet.
                    // Top-level fields 7 and 8 assign unconditionally, so they win whichever order
                    // the fields arrive in, and once a value is set these nested ones never
                    // replace it on later parses.
                    if (properties.firmwareVersion == null)
                        properties.firmwareVersion = firmware;
                }
                else if (wireType == 2 && field == 4)
                {
                    string mac = reader.ReadString();
                    if (properties.macAddress == null)
                        properties.macAddress = mac;
                }
                else
                {
                    reader.Skip(wireType);
                }
            }
        }

        static void ParseCapabilities(MessageReader reader, RensaNoProperties properties)
        {
            // Set before reading, so even an empty capabilities message marks capabilities as
            // received; flags it does not carry keep their prior values.
            properties.hasCapabilities = true;
            int field, wireType;
            while (reader.ReadTag(out field, out wireType))
            {
                // Only varint fields carry capability flags; any other field is skipped.
                if (wireType != 0)
                {
                    reader.Skip(wireType);
                    continue;
                }

                bool flag = reader.ReadVarint() != 0ul;
                switch (field)
                {
                    case 1: properties.hasComfort1 = flag; break;
                    case 3: properties.hasComfort3 = flag; break;
                    case 4: properties.hasLight = flag; break;
                    case 6: properties.hasUplight = flag; break;
                    default: break;
                }
            }
        }

        /// <summary>
        /// Only the SSID is taken from the wifi message.
        /// </summary>
        static void ParseWifi(MessageReader reader, RensaNoProperties properties)
        {
            int field, wireType;
            while (reader.ReadTag(out field, out wireType))
            {
                if (wireType == 2 && field == 1)
                    properties.ssid = reader.ReadString();
                else
                    reader.Skip(wireType);
            }
        }

        /// <summary>
        /// reads protobuf fields from a slice of a buffer
        /// </summary>
        sealed partial class MessageReader
        {
            readonly byte[] _data;
            readonly int _limit;
            int _position;

            /// <summary>
            /// Keeps the given buffer reference, start position and limit; the read methods in the
            /// rest of this partial class work within them.
            /// </summary>
            internal MessageReader(byte[] data, int position, int limit)
            {
                _data = data;
                _position = position;
                _limit = limit;
            }
        }
    }
}
