using System;
using System.Threading;
using System.Timers;
using Timer = System.Timers.Timer;

namespace SOLNOTEC.Support
{

    /// <summary>
    /// Holds a ushort value that can be stepped between Min and Max by a held raise or lower, set
    /// directly, or ramped to a target over about two seconds. Changes are reported through
    /// onAnalog.
    /// </summary>
    public class SOLNOTECAnalog : IDisposable
    {

        #region Delegates and events

        private SOLNOTECAnalogChanged _onAnalog;

        /// <summary>
        /// Raised when the analog value changes
        /// </summary>
        public event SOLNOTECAnalogChanged onAnalog
        {
            // Lock-free add. If another thread swapped the delegate between the read and the
            // exchange, CompareExchange returns that newer delegate and the combine is retried on
            // it, so no subscriber is lost.
            add
            {
                var handler = _onAnalog;
                var assumed = default(SOLNOTECAnalogChanged);
                do
                {
                    assumed = handler;
                    var combined = (SOLNOTECAnalogChanged)Delegate.Combine(assumed, value);
                    handler = Interlocked.CompareExchange(ref _onAnalog, combined, assumed);
                }
                while (handler != assumed);
            }
            // Same retry loop as add, so a concurrent add is not undone by this removal.
            remove
            {
                var handler = _onAnalog;
                var assumed = default(SOLNOTECAnalogChanged);
                do
                {
                    assumed = handler;
                    var removed = (SOLNOTECAnalogChanged)Delegate.Remove(assumed, value);
                    handler = Interlocked.CompareExchange(ref _onAnalog, removed, assumed);
                }
                while (handler != assumed);
            }
        }

        /// <summary>
        /// Exception output
        /// </summary>
        public Action<string, Exception> onException;

        #endregion

        #region Constants

        /// <summary>
        /// Converts the crestron analog value to 0%
        /// </summary>
        public const ushort Crestron0Percent = 0;

        /// <summary>
        /// Converts the crestron analog value to 1%
        /// </summary>
        public const ushort Crestron1Percent = 658;

        /// <summary>
        /// Converts the crestron analog value to 99%
        /// </summary>
        public const ushort Crestron99Percent = 65142;

        /// <summary>
        /// Converts the crestron analog value to 100%
        /// </summary>
        public const ushort Crestron100Percent = 65535;

        #endregion

        #region Constructors

        /// <summary>
        /// Main constructor
        /// </summary>
        public SOLNOTECAnalog()
        {
            // By default the value steps in whole percent from 0 to 100. It waits 250 ms before
            // the first repeat and 100 ms between later repeats.
            Min = 0;
            Max = 100;
            incrementTimer = 100;
            startTimer = 250;
        }

        #endregion

        #region Private vars

        /// <summary>
        /// Asynchronous ramp timer object
        /// </summary>
        private Timer _ramp;

        /// <summary>
        /// Used to support asynchronous operation
        /// </summary>
        private int _operation;

        /// <summary>
        /// Used to send updates
        /// </summary>
        private int _sent;

        /// <summary>
        /// Value changed.
        /// We avoid updates being raised if a direct set occurs and then an
        /// exising running ramp ends afterwards and doesn't reach its target.
        /// </summary>
        private int _updated;

        /// <summary>
        /// Sync object
        /// </summary>
        private readonly object _sync = new object();

        #endregion

        #region Public vars

        /// <summary>
        /// Used to prevent update re-entrancy
        /// </summary>
        private int _pumping;

        /// <summary>
        /// Minimum value (in percent)
        /// </summary>
        public ushort Min { get; set; }

        /// <summary>
        /// Maximum value (in percent)
        /// </summary>
        public ushort Max { get; set; }

        /// <summary>
        /// The incremental timer between click and release events, in ms
        /// </summary>
        public ushort incrementTimer {get;set;}

        /// <summary>
        /// The incremental timer between click and start of ramp, in ms
        /// </summary>
        public ushort startTimer { get; set; }

        /// <summary>
        /// Current value
        /// </summary>
        public ushort uShortValue
        {
            get
            {
                lock (_sync)
                {
                    return m_uShortValue;
                }
            }
            set
            {
                lock (_sync)
                {
                    m_uShortValue = value;
                }
            }
        }

        /// <summary>
        /// Current value
        /// </summary>
        private ushort m_uShortValue;

        #endregion

        #region ToString

        /// <summary>
        /// Handy string conversion
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return string.Format("{0} {1}", base.ToString(), uShortValue);
        }

        #endregion

        #region Raise / lower / updateAnalog / stop

        /// <summary>
        /// Digital or analog raise
        /// </summary>
        public void Raise(bool press)
        {
            if (press)
            {
                Increment(true);
            }
            else
            {
                Stop();
            }
        }

        /// <summary>
        /// Digital or analog lower
        /// </summary>
        public void Lower(bool press)
        {
            if (press)
            {
                Increment(false);

            }
            else
            {
                Stop();
            }
        }

        /// <summary>
        /// Update analog
        /// </summary>
        /// <param name="analog"></param>
        public void updateAnalog(ushort analog)
        {
            lock (_sync)
            {
                // Set does not cancel a running ramp or held button, and does not clamp to Min or
                // Max. A running operation continues from this value.
                Set(analog);
            }
            // Notification runs after the lock is released so handlers don't hold _sync.
            Update();
        }

        /// <summary>
        /// Stop raising or lowering
        /// </summary>
        public void Stop()
        {
            lock (_sync)
            {
                // Stop sends no update because the value does not change.
                Kill();
            }
        }

        /// <summary>
        /// Cancel any operation.
        /// Does not update the values - you can do that for yourself.
        /// </summary>
        public void Dispose()
        {
            Stop();
        }

        #endregion

        #region Public functions

        /// <summary>
        /// Ramp the value to a target
        /// </summary>
        /// <param name="target"></param> 
        public void Ramp(ushort target)
        {
            var done = false;
            lock (_sync)
            {
                Kill();

                // Current value
                var value = m_uShortValue;

                // Maybe that was it
                if (target == value)
                {
                    // Set even when equal so the change counter moves and Update still reports the
                    // value once.
                    Set(target);
                    done = true;
                }
                else
                {
                    // If we're here, we need to do one or more increment/decrements
                    var deltams = 2000d / Math.Abs(target - value);

                    // Our multiplier if the delta is too small, 100 is fast enough to avoid feedback from ramp messages, so lets say 150ms
                    var step = 1;
                    // Ticks are spaced to finish in about 2000 ms but never closer than 150 ms;
                    // closer spacing is traded for several units per tick. From 0 to 100: 2000/100
                    // = 20 ms, so step = Math.Round(7.5) + 1 = 9 at 150 ms, which is 12 ticks or
                    // about 1.8 s.
                    if (deltams < 150)
                    {
                        step = (int)(Math.Round(150d / deltams) + 1);
                        deltams = 150;
                    }

                    // Should we raise or lower?
                    var raise = target > value;

                    // Get operation ID
                    var operation = _operation;

                    // Start ramp
                    _ramp = new Timer(deltams)
                    {
                        AutoReset = true
                    };

                    // Raise an event on the elapsed of this timer
                    _ramp.Elapsed += (o, e) =>
                    {
                        // Ramp operation
                        lock (_sync)
                        {
                            // Abort if a new operation has now been issued
                            if (operation != _operation)
                            {

                                // A stale tick from a timer that Kill already stopped, queued
                                // before the stop took effect.
                                return;
                            }

                            var complete = false;
                            var current = m_uShortValue;

                            // If we're raising
                            if (raise)
                            {
                                for (int j = 0; j < step; j++)
                                {
                                    // Increment
                                    current++;

                                    // Rolled over?
                                    if (current >= target)
                                    {
                                        // Clamping keeps a multi-unit step from overshooting the
                                        // target. Since the target lies beyond current, the ushort
                                        // cannot wrap before reaching it.
                                        current = target;
                                        complete = true;
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                for (int j = 0; j < step; j++)
                                {
                                    // Decrement
                                    current--;

                                    // Rolled over?
                                    if (current <= target)
                                    {
                                        current = target;
                                        complete = true;
                                        break;
                                    }
                                }
                            }

                            // Update the value
                            Set(current);

                            // Complete?
                            if (complete)
                            {
                                // Kill disposes this same timer from inside its own callback and
                                // bumps _operation, so any tick already queued returns early.
                                Kill();
                            }
                        }

                        // Update the slider
                        Update();

                    };

                    // Start the ramp
                    _ramp.Start();
                }
            }

            // Update if we're done
            if (done)
            {
                Update();
            }
        }

        #endregion

        #region Utilities

        /// <summary>
        /// Convert a percentage to a crestron 16-bit analog value
        /// </summary>
        /// <param name="percentage"></param>
        /// <returns></returns>
        public static ushort ToCrestron(int percentage)
        {
            if (percentage <= 0)
            {
                return Crestron0Percent;
            }
            if (percentage >= 100)
            {
                return Crestron100Percent;
            }
            // Each percent is 658 units, so 50 gives 32900 and 99 gives 65142 (Crestron99Percent).
            // 100 would be 65800, past the ushort range, hence the clamp above.
            return (ushort)(percentage * Crestron1Percent);
        }

        /// <summary>
        /// Convert a crestron 16-bit analog value to a percentage
        /// </summary>
        /// <param name="analog"></param>
        /// <returns></returns>
        public static ushort FromCrestron(ushort analog)
        {
            if (analog == Crestron100Percent)
            {
                return 100;
            }
            // Adding 0.5 before truncation rounds to nearest: 32900 gives 50 and 65000 gives 99.
            return (ushort)(analog / (float)Crestron1Percent + 0.5f);
        }

        #endregion

        #region Utilities

        /// <summary>
        /// Scale a value
        /// </summary>
        /// <returns></returns>
        public static short Scale(short value, short inLow, short inHigh, short outLow, short outHigh)
        {
            if (inHigh == inLow)
            {
                return outLow;
            }
            // Linear map truncated toward zero: Scale(5, 0, 10, 0, 100) gives 50. The equal-bounds
            // check above avoids a division by zero.
            return (short)(((float)(value - inLow) / (float)(inHigh - inLow)) * (outHigh - outLow) + outLow);
        }

        /// <summary>
        /// Increment a Crestron-scaled number
        /// </summary>
        public ushort IncrementCrestron(ushort percentage)
        {
            if (percentage < Max)
            {
                percentage++;
            }
            return percentage;
        }

        /// <summary>
        /// Decrement a Crestron-scaled number
        /// </summary>
        public ushort DecrementCrestron(ushort percentage)
        {
            if (percentage > Min)
            {
                percentage--;
            }
            return percentage;
        }

        #endregion

        #region Private functions (raise, lower, stop, update)

        /// <summary>
        /// Analog clicked - raise or lower
        /// </summary>
        /// <param name="b">Raise or lower</param>
        /// <param name="repeat">A repeat of the held button: waits the increment timer, not the start timer</param>
        private void Increment(bool b, bool repeat = false)
        {
            // Killing first means pressing lower during a held raise cancels the raise chain.
            lock (_sync)
            {
                // Immediately kill the timer
                Kill();

                // Increment or decrement the value
                if (Step(b))
                {
                    // The first step is taken at once, the next after startTimer, and later ones
                    // every incrementTimer. The interval is kept at 1 or more because
                    // System.Timers.Timer rejects zero.
                    _ramp = new Timer(Math.Max((int)(repeat ? incrementTimer : startTimer), 1))
                    {
                        // One-shot timer: each firing calls Increment again, which creates the
                        // next timer. The chain ends once Step reaches Min or Max.
                        AutoReset = false
                    };
                    var operation = _operation;
                    _ramp.Elapsed += (o, e) =>
                    {
                        // The nested Increment below calls Update while this lock is still held,
                        // so on repeats the handlers run under _sync.
                        lock (_sync)
                        {
                            // Kill the increment operation if we're no longer the latest operation
                            if (operation != _operation)
                            {
                                return;
                            }

                            // Increment/decrement the value again
                            Increment(b, true);
                        }

                        // Update
                        Update();
                    };
                    _ramp.Start();
                }
            }
            // Update anyway
            Update();
        }

        /// <summary>
        /// Increment or decrement the value once.
        /// </summary>
        /// <param name="b">Increment (true) or decrement (false)</param>
        /// <returns>True if the incrementor should continue, false if at extremity</returns>
        private bool Step(bool b)
        {
            // Our value
            var value = m_uShortValue;

            // Increment or decrement
            if (b)
            {
                // With Max 100, 99 becomes 100 and the flag returned below is false, so no further
                // timer is started.
                value = value < Max ? (ushort)(value + 1) : Max;
            }
            else
            {
                value = value > Min ? (ushort)(value - 1) : Min;
            }

            // Set it
            Set(value);

            // Return a continuation flag
            return b ? value < Max : value > Min;
        }

        /// <summary>
        /// Sets a value quietly
        /// </summary>
        /// <param name="value"></param>
        private void Set(ushort value)
        {
            // _updated counts changes, and Update compares it with _sent. In the default unchecked
            // context overflow wraps, which the equality test tolerates. Callers must call Update
            // after releasing the lock.
            m_uShortValue = value;
            _updated++;
        }

        /// <summary>
        /// Kills the current operation
        /// </summary>
        private void Kill()
        {
            // Bumping the id invalidates the operation captured by every pending callback,
            // including one already waiting on _sync.
            _operation++;
            if (_ramp != null)
            {
                _ramp.Stop();
                _ramp.Dispose();
                _ramp = null;
            }
        }

        /// <summary>
        /// Update from current values. This has to be assured to take place.
        /// </summary>
        private void Update()
        {
            // Only one thread pumps at a time. A thread that finds _pumping set returns and leaves
            // delivery to the pumping thread. Several Sets between passes coalesce into one
            // callback carrying the latest value.
            while (Interlocked.CompareExchange(ref _pumping, 1, 0) == 0)
            {
                try
                {
                    while (true)
                    {
                        // Update value
                        ushort u;

                        lock (_sync)
                        {
                            if (_updated == _sent)
                            {
                                break;
                            }
                            _sent = _updated;
                            u = m_uShortValue;
                        }

                        try
                        {
                            // The handler runs outside the lock. Its exceptions are reported and
                            // the loop continues.
                            _onAnalog?.Invoke(u);
                        }
                        catch (Exception exception)
                        {
                            onException?.Invoke("SOLNOTECAnalog.OnAnalog", exception);
                        }
                    }
                }
                finally
                {
                    Volatile.Write(ref _pumping, 0);
                }

                // A change made after the inner check but before the flag was cleared would have
                // been dropped by its own caller's failed CompareExchange. So check again and pump
                // once more.
                lock (_sync)
                {
                    if (_updated == _sent)
                    {
                        break;
                    }
                }
            }
        }

        #endregion

    }

}
