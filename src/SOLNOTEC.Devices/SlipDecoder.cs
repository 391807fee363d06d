/*
 * Turns a byte stream arriving in arbitrary chunks into SLIP frames, undoing the escaping that
 * RensaNoProtocol's Frame applies. State carries across Process calls, so a frame split between
 * chunks is joined back together. Each complete non-empty frame goes to onFrame as a new array,
 * synchronously within Process; Reset discards any partial frame.
 */
using System;
using System.Collections.Generic;

namespace SOLNOTEC.Devices
{
    /// <summary>
    /// splits an incoming byte stream into SLIP framed messages
    /// </summary>
    internal sealed class SlipDecoder
    {
        internal const byte FrameEnd = 192;
        internal const byte FrameEscape = 219;
        internal const byte EscapedEnd = 220;
        internal const byte EscapedEscape = 221;
        /// <summary>
        /// Frames longer than this are dropped rather than buffered without bound.
        /// </summary>
        const int MaxFrameLength = 4096;

        /// <summary>
        /// called with every complete frame
        /// </summary>
        internal Action<byte[]> onFrame;

        bool _inFrame;
        bool _escaping;
        readonly List<byte> _buffer = new List<byte>();

        /// <summary>
        /// feeds received bytes into the decoder
        /// </summary>
        internal void Process(byte[] data)
        {
            foreach (byte value in data)
            {
                // FrameEnd both closes the current frame and opens the next, so back-to-back
                // frames can share one delimiter; an empty frame between two delimiters is not
                // delivered.
                if (value == FrameEnd)
                {
                    if (_inFrame && _buffer.Count > 0)
                    {
                        if (onFrame != null)
                            onFrame(_buffer.ToArray());
                    }
                    _buffer.Clear();
                    // Bytes before the first FrameEnd, or after a dropped frame, are ignored until
                    // the next FrameEnd.
                    _inFrame = true;
                    _escaping = false;
                }
                else if (_inFrame)
                {
                    if (_escaping)
                    {
                        _escaping = false;
                        if (value == EscapedEnd)
                        {
                            _buffer.Add(FrameEnd);
                        }
                        else if (value == EscapedEscape)
                        {
                            _buffer.Add(FrameEscape);
                        }
                        else
                        {
                            // An escape followed by anything other than the two escape codes drops
                            // the whole frame.
                            _buffer.Clear();
                            _inFrame = false;
                        }
                    }
                    else if (value == FrameEscape)
                    {
                        _escaping = true;
                    }
                    else
                    {
                        _buffer.Add(value);
                    }

                    // Checked after each byte, so a frame of 4097 unescaped bytes is dropped, and
                    // its tail is ignored until the next FrameEnd.
                    if (_buffer.Count > MaxFrameLength)
                    {
                        _buffer.Clear();
                        _inFrame = false;
                    }
                }
            }
        }

        /// <summary>
        /// drops any partial frame
        /// </summary>
        internal void Reset()
        {
            _buffer.Clear();
            _inFrame = false;
            _escaping = false;
        }
    }
}
