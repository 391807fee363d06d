/*
 * Checks the RensaNo wire format with hand-built messages: SLIP framing and escaping through
 * SlipDecoder, command framing from BuildCommand, and Parse on nested length-delimited fields. The
 * helpers encode a field tag as field << 3 | wire type, written as a varint, so tests can build
 * state messages byte by byte and wrap them in the nesting StateMessage describes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SOLNOTEC.Devices;
using Xunit;

namespace SOLNOTEC.SDK.RensaNo.Tests
{
    public class RensaNoProtocolTests
    {
        // field 2 { field 4 { field 2 { properties } } }, as the fan reports its state
        static byte[] StateMessage(params byte[] properties)
        {
            return Wrap(2, Wrap(4, Wrap(2, properties)));
        }

        static byte[] Wrap(int field, byte[] content)
        {
            // Writes the length as a single byte, so this helper suits content shorter than 128
            // bytes.
            return Tag(field, 2).Concat(new[] { (byte)content.Length }).Concat(content).ToArray();
        }

        static byte[] Text(int field, string text)
        {
            return Wrap(field, Encoding.UTF8.GetBytes(text));
        }

        static byte[] Varint(int field, byte value)
        {
            return Tag(field, 0).Concat(new[] { value }).ToArray();
        }

        static byte[] Tag(int field, int wireType)
        {
            int tag = field << 3 | wireType;
            // Tags of 128 or more take two varint bytes: field 46 with wire type 0 gives 368,
            // written as 240 then 2; this helper covers tags below 16384.
            return tag < 128 ? new[] { (byte)tag } : new[] { (byte)(tag | 128), (byte)(tag >> 7) };
        }

        [Fact]
        public void SlipDecoderJoinsChunksAndUnescapes()
        {
            List<byte[]> frames = new List<byte[]>();
            SlipDecoder decoder = new SlipDecoder { onFrame = frames.Add };

            // Bytes before the first 192 belong to no frame and are dropped; 219, 220 and 219, 221
            // decode to 192 and 219, the frame begun in the first call ends in the second, and the
            // empty frame between two 192s yields nothing.
            decoder.Process(new byte[] { 1, 2, 192, 5, 219, 220 });
            decoder.Process(new byte[] { 219, 221, 6, 192, 192, 7, 192 });

            Assert.Equal(2, frames.Count);
            Assert.Equal(new byte[] { 5, 192, 219, 6 }, frames[0]);
            Assert.Equal(new byte[] { 7 }, frames[1]);
        }

        [Fact]
        public void SlipDecoderResetDropsPartialFrame()
        {
            List<byte[]> frames = new List<byte[]>();
            SlipDecoder decoder = new SlipDecoder { onFrame = frames.Add };

            // After Reset nothing is open, so 3 is dropped like the leading bytes of a new stream,
            // and only 4, between two 192s, comes out.
            decoder.Process(new byte[] { 192, 1, 2 });
            decoder.Reset();
            decoder.Process(new byte[] { 3, 192, 4, 192 });

            Assert.Single(frames);
            Assert.Equal(new byte[] { 4 }, frames[0]);
        }

        [Fact]
        public void CommandIsFramedAndEscaped()
        {
            List<byte[]> frames = new List<byte[]>();
            SlipDecoder decoder = new SlipDecoder { onFrame = frames.Add };

            // speed 192 needs an escape in the varint's low byte
            decoder.Process(RensaNoProtocol.BuildCommand(46, 192));

            // The decoded frame holds length-delimited fields 2, 2 and 3 around field 46, whose
            // tag is 240, 2 and whose value 192 is the varint 192, 1; the raw 192 can appear here
            // only because the encoder escaped it.
            Assert.Equal(new byte[] { 18, 8, 18, 6, 26, 4, 240, 2, 192, 1 }, frames.Single());
        }

        [Fact]
        public void ParseReadsStateAndSkipsUnknownFields()
        {
            // Field 5 with wire type 5 is followed by four bytes that Parse must skip, while a
            // nested field 17 holding field 4 set to 1 is what gives hasCapabilities and hasLight.
            byte[] properties = Text(1, "Living Room")
                .Concat(Varint(46, 3))
                .Concat(new byte[] { 5 << 3 | 5, 1, 2, 3, 4 })
                .Concat(Wrap(17, Varint(4, 1)))
                .ToArray();
            RensaNoProperties state = new RensaNoProperties();

            RensaNoProtocol.Parse(StateMessage(properties), state);

            Assert.Equal("Living Room", state.name);
            Assert.Equal(3, state.speed);
            Assert.True(state.hasCapabilities);
            Assert.True(state.hasLight);
        }

        [Fact]
        public void ParseRejectsTruncatedInput()
        {
            byte[] message = StateMessage(Text(1, "Fan"));
            RensaNoProperties state = new RensaNoProperties();

            // Three ways to run short are tried: a length-delimited field cut off, a varint whose
            // last byte still has the 128 bit set, and a tag with wire type 3; Parse must reject
            // each with FormatException.
            Assert.Throws<FormatException>(() => RensaNoProtocol.Parse(message.Take(message.Length - 2).ToArray(), state));
            Assert.Throws<FormatException>(() => RensaNoProtocol.Parse(new byte[] { 8, 128 }, state));
            Assert.Throws<FormatException>(() => RensaNoProtocol.Parse(new byte[] { 3 << 3 | 3 }, state));
        }
    }
}
