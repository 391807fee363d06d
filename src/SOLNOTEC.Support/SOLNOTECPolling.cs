/*
 * Calls onTimedout from a SOLNOTECTimer whose interval backs off as failures are reported. Start
 * sets the base interval and clears failures. Failed and Succeeded change the failure count and
 * rebuild the timer when the interval changes, and PollNow fires the callback at once while
 * restarting the timer. Each cancel bumps a generation id that timer callbacks carry, so callbacks
 * from replaced timers are ignored. A busy latch stops onTimedout from overlapping itself.
 */
using System;
using System.Threading;

namespace SOLNOTEC.Support {
    public class SOLNOTECPolling : IDisposable {
        public Action           onTimedout;
        public Action<string>   onConsole;
        public Action<string,Exception> onException;

        private          SOLNOTECTimer     timer   = null;
        /// <summary>
        /// Generation counter that each Cancel increments; a callback whose captured value differs
        /// is stale and returns.
        /// </summary>
        private          int            id      = 0;
        private          int            busy    = 0;                       // Mutex latch for currently running callback

        private          int            seconds = 0;
        private          int            current = 0;
        private          int            failed  = 0;
        /// <summary>
        /// Upper bound on backed-off intervals, unless the base interval is larger.
        /// </summary>
        public           int            backoffMaximum = 300;
        private readonly object         mutex   = new object();

        public SOLNOTECPolling() {
        }

        public void Start(int seconds) {
            onConsole?.Invoke($"SOLNOTECPolling::Start <seconds:{seconds}>...");

            lock ( mutex ) {
                this.seconds    = seconds;
                this.failed     = 0;
                Backoff(seconds);
            }
        }

        public void Stop() {
            onConsole?.Invoke($"SOLNOTECPolling::Stop...");
            lock ( mutex ) {
                Cancel();
            }
        }

        public void Dispose() {
            onConsole?.Invoke($"SOLNOTECPolling::Dispose...");
            Stop();
        }

        /// <summary>
        /// Does nothing while stopped. Otherwise it restarts the timer at the current interval and
        /// queues an immediate callback under the new generation, so the replaced timer cannot also
        /// fire.
        /// </summary>
        public void PollNow() {
            int liveId;
            onConsole?.Invoke($"SOLNOTECPolling::PollNow...");
            lock ( mutex ) {
                if ( timer == null ) {
                    return;
                }
                liveId = Backoff(current);
            }
            System.Threading.ThreadPool.QueueUserWorkItem((object input) => HandleElapsed(liveId));
        }

        public void Failed() {
            onConsole?.Invoke($"SOLNOTECPolling::Failed...");
            lock ( mutex ) {
                // Capped at 16 so repeated failures cannot overflow the count.
                if ( failed < 16 ) {
                    failed++;
                }
                AdjustPolling();
            }
        }

        public void Succeeded() {
            onConsole?.Invoke($"SOLNOTECPolling::Succeeded...");
            lock ( mutex ) {
                failed = 0;
                AdjustPolling();
            }
        }

        private void AdjustPolling() {
            onConsole?.Invoke($"SOLNOTECPolling::AdjustPolling...");
            if ( timer == null ) {                                                      // Ignore adjustments while stopped...
                return;
            }
            int replacement = CalculateBackoff();
            if ( replacement == current ) {
                return;
            }
            onConsole?.Invoke($"SOLNOTECPolling::AdjustPolling  <replacement:{replacement}>...");
            Backoff(replacement);
        }

        /// <summary>
        /// Doubles the base interval once for each failure beyond the first, capped at the larger
        /// of the base and backoffMaximum. With 10 seconds and the default 300, 0 or 1 failures
        /// give 10, 3 give 40, and 6 or more give 300. A base above the cap is used unchanged.
        /// </summary>
        private int CalculateBackoff() {
            onConsole?.Invoke($"SOLNOTECPolling::CalculateBackoff...");
            // Cap result at backOffMaximum...
            int backOff    = Math.Max(seconds,backoffMaximum);

            // Start poll rate matching user supplied polling interval...
            int result     = seconds;

            // Back off by failure count...
            for ( int i=1 ; i < failed && result < backOff  ; result=Math.Min(backOff,result*2) , i++ ) {
            }
            return(result);
        }

        /// <summary>
        /// Replaces the timer with one at the given interval and returns the generation its
        /// callbacks carry; an interval of 0 or less leaves no timer running.
        /// </summary>
        private int Backoff(int seconds) {
            onConsole?.Invoke($"SOLNOTECPolling::CalculateBackoff <seconds:{seconds}>...");

            Cancel();
            current     = seconds;
            if ( seconds <= 0 ) {
                return(id);
            }

            int liveId  = id;
            timer       = new SOLNOTECTimer(() => HandleElapsed(liveId), seconds,true,false);
            return(liveId);
        }

        private void Cancel() {
            id++;
            timer?.Dispose();
            timer = null;
        }

        /// <summary>
        /// The Exchange latch skips a tick that arrives while an earlier onTimedout is still
        /// running, rather than queueing it.
        /// </summary>
        private void HandleElapsed(int id) {
            // It's possible that our timer was cancelled moments before this called back...
            if ( id != Volatile.Read(ref this.id) ) {
                return;
            }
            if ( Interlocked.Exchange(ref busy,1) == 1 ) {
                onConsole?.Invoke($"SOLNOTECPolling::HandleElapsed :: <locked> !!");
                return;
            }

            try {
                onConsole?.Invoke($"SOLNOTECPolling::HandleElapsed...");
                // The entire point of this exercise is to call back to the caller...
                onTimedout?.Invoke();
            }
            catch ( Exception exception ) {
                onException?.Invoke($"SOLNOTECPolling::HandleElapsed !!", exception);
            }
            finally {
                Volatile.Write(ref busy,0);
            }
        }
    }
}
