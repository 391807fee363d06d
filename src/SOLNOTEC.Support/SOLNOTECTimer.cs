/*
 * Wraps a System.Timers.Timer that starts as soon as it is constructed and fires once, or
 * repeatedly when autoReset is true. On each tick it calls the delegate given to the constructor,
 * or onTimedout if there is none. Exceptions from that callback go to onException instead of
 * escaping the timer thread. Dispose stops the timer and drops any tick that arrives later.
 */
using System;
using System.Timers;

namespace SOLNOTEC.Support
{
    public class SOLNOTECTimer : IDisposable
    {
        public Action onTimedout;
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        Timer localTimer;
        public delegate void onElapsed();
        onElapsed localElapsed;
        
        private volatile bool disposed;

        public SOLNOTECTimer(SOLNOTECTimer.onElapsed callback, double seconds, bool autoReset = false, bool ms = false)
        {
            this.localElapsed = callback;
            InitTimer(seconds, autoReset, ms);
        }

        public SOLNOTECTimer(double seconds, bool autoReset = false, bool ms = false)
        {
            InitTimer(seconds, autoReset, ms);
        }

        public void Dispose()
        {
            if (disposed)
            {
                return;
            }

            disposed = true;

            onConsole?.Invoke("SOLNOTECTimer is disposing...");

            Timer tempTimer = localTimer;
            localTimer = null;

            if (tempTimer == null)
            {
                return;
            }

            tempTimer.Enabled = false;
            tempTimer.Dispose();
        }

        private void InitTimer(double seconds, bool autoReset, bool ms)
        {
            // With ms false the value is in seconds, so 2.5 becomes 2500 ms; with ms true it is
            // already in milliseconds and is passed through unchanged.
            double interval = ms ? seconds : seconds * 1000;
            // The negated comparison also rejects NaN, along with zero and negatives. localTimer
            // then stays null, so nothing ever fires and Dispose returns early.
            if (!(interval > 0))
            {
                return;
            }

            // System.Timers.Timer rejects intervals above int.MaxValue milliseconds, so longer
            // values are capped at about 24.8 days.
            if (interval > int.MaxValue)
            {
                interval = int.MaxValue;
            }

            localTimer = new Timer(interval)
            {
                AutoReset = autoReset
            };
            localTimer.Elapsed += EventTimedOut;
            localTimer.Enabled = true;
        }
        
        private void EventTimedOut(object sender, ElapsedEventArgs e)
        {
            // A tick already queued when Dispose runs can still arrive; this flag drops it.
            if (disposed)
            {
                return;
            }

            try
            {
                // The constructor delegate takes precedence, so onTimedout is only raised on
                // timers built without one.
                if(localElapsed != null)
                {
                    localElapsed.Invoke();
                }
                else
                {
                    onTimedout?.Invoke();
                }
            }
            catch(Exception ex)
            {
                onException?.Invoke("SOLNOTECTimer callback error", ex);
            }
        }

    }
}
