using System;
using System.Collections.Generic;
using System.Threading;

namespace SOLNOTEC.Support
{
    /// <summary>
    /// Fires named events at given times (minute granularity) on a background
    /// timer thread:
    ///
    ///   * events are kept in time order, and only those still in the future
    ///     when the scheduler starts (or when added while running) are queued;
    ///   * an event that only came due long after its time (a sleep or a clock
    ///     jump) is skipped rather than fired late;
    ///   * safe under concurrency and teardown - handlers run outside the lock,
    ///     and nothing fires after <see cref="Dispose"/>;
    ///   * console logging and exception shielding, so a throwing handler can
    ///     never silently kill the timer.
    /// </summary>
    public class SOLNOTECScheduler : IDisposable
    {
        /// <summary>Diagnostic logging, e.g. <code>scheduler.onConsole += CrestronConsole.PrintLine;</code></summary>
        public Action<string> onConsole = null;

        /// <summary>Called with a caught exception and a short description of what was being done, iff set.</summary>
        public Action<string, Exception> onException = null;

        /// <summary>
        /// Fired for each event that comes due, before <see cref="onEventFired"/>,
        /// with the event's time truncated to the minute (seconds/milliseconds
        /// zeroed, <see cref="DateTime.Kind"/> preserved), iff set. Handlers that
        /// throw are caught and reported, so a bad handler can't kill the timer.
        /// </summary>
        public Action<DateTime> onEventTriggered = null;

        /// <summary>
        /// Fired for each schedule time that comes due, iff set.
        /// </summary>
        public Action<SOLNOTECScheduleEvent> onEventFired = null;

        /// <summary>
        /// _lock guards every field below. _events is the full schedule and _upcoming the queue of
        /// future events, both sorted by UTC time.
        /// </summary>
        private readonly object _lock = new object();
        private readonly List<SOLNOTECScheduleEvent> _events = new List<SOLNOTECScheduleEvent>();
        private readonly List<SOLNOTECScheduleEvent> _upcoming = new List<SOLNOTECScheduleEvent>();
        private Timer _timer = null;
        private bool _running = false;
        private bool _disposed = false;
        /// <summary>
        /// Bumped by clear, reset, start and dispose. A callback holding an older value neither
        /// finishes its batch nor re-arms, so a stale timer callback can't resume an old queue.
        /// </summary>
        private int _generation = 0;

        /// <summary>
        /// Longest the timer sleeps before taking a fresh look at the
        /// soonest-due event, so a change of the wall clock is noticed
        /// without waiting the whole way.
        /// </summary>
        private static readonly TimeSpan _REFRESH_INTERVAL = TimeSpan.FromSeconds(30);

        /// <summary>
        /// An event whose time only came round once this far after it was due -
        /// a sleep, or the clock jumping via NTP - is dropped rather than
        /// replayed.
        /// </summary>
        private static readonly TimeSpan _MAX_LATE = TimeSpan.FromMinutes(2);

        /// <summary>
        /// Clears the schedule out and stops scheduling.
        /// </summary>
        public void scheduleClear()
        {
            if (onConsole != null) { onConsole("Schedule cleared"); }
            lock (_lock)
            {
                // The timer object is kept and reused by a later scheduleStart.
                _events.Clear();
                _upcoming.Clear();
                _running = false;
                _generation++;

                if (_timer != null)
                {
                    // take effect immediately, mirroring scheduleStart/Dispose, rather than
                    // being left to run out its current interval over a queue that's now empty
                    _timer.Change(Timeout.Infinite, Timeout.Infinite);
                }
            }
        }

        /// <summary>
        /// Clears every scheduled event while leaving the scheduler running, so
        /// a fresh set of events can be added. A no-op once disposed.
        /// </summary>
        public void scheduleReset()
        {
            if (onConsole != null) { onConsole("Schedule: Resetting"); }
            try
            {
                lock (_lock)
                {
                    // _running is left as it is; before scheduleStart, _arm returns because there
                    // is no timer.
                    if (_disposed) { return; }      // already stopped
                    _events.Clear();
                    _upcoming.Clear();
                    _generation++;
                    _arm();
                }
            }
            catch (Exception ex)
            {
                if (onException != null) { onException("Schedule: Reset", ex); }
            }
        }

        /// <summary>
        /// Adds an event to fire at the given time (minute granularity), keeping
        /// the lists ordered. Before <see cref="scheduleStart"/> the event is only
        /// recorded; while running, an event time that's already in the past is
        /// recorded but not queued. Ignored once disposed.
        /// </summary>
        public void scheduleEvent(string name, DateTime datetime)
        {
            if (onConsole != null) { onConsole(String.Format("Schedule: Event: {0} @ {1}", name, datetime)); }
            try
            {
                lock (_lock)
                {
                    if (_disposed == true) { return; }

                    SOLNOTECScheduleEvent tmp = new SOLNOTECScheduleEvent() { name = name, datetime = datetime };
                    // Past events are recorded too, so a later scheduleStart judges them against
                    // the clock at that time. Adding the same name and time twice fires twice.
                    _insert(_events, tmp);          // full list for when it needs to be restarted

                    if (_running == false) { return; }

                    // A time of Unspecified kind is treated as local by ToUniversalTime.
                    if (datetime.ToUniversalTime() <= DateTime.UtcNow)
                    {
                        if (onConsole != null) { onConsole("event:" + name + " is in the past and will be ignored"); }
                    }
                    else
                    {
                        _insert(_upcoming, tmp);    // and the queue
                        _arm();
                    }
                }
            }
            catch (Exception ex)
            {
                if (onException != null) { onException("Schedule: Event", ex); }
            }
        }

        /// <summary>
        /// Starts scheduling the clock. The queue is rebuilt from the full
        /// schedule, skipping any times already in the past. A no-op once
        /// disposed.
        /// </summary>
        public void scheduleStart()
        {
            try
            {
                lock (_lock)
                {
                    if (_disposed) { return; }      // disposed - can't be restarted

                    // The generation bump stops a callback already working on the old queue from
                    // finishing its batch or re-arming.
                    _generation++;
                    _upcoming.Clear();

                    int ignored;
                    DateTime now = DateTime.UtcNow;       // times of either kind compare in UTC
                    ignored = 0;
                    foreach (SOLNOTECScheduleEvent e in _events)
                    {
                        // The comparison is strict, so an event due exactly now counts as past.
                        if (e.datetime.ToUniversalTime() > now) { _upcoming.Add(e); }
                        else { ignored++; }
                    }

                    if (onConsole != null) { onConsole(String.Format("Schedule: Start: {0} queued, {1} in the past ignored", _upcoming.Count, ignored)); }

                    _running = true;
                    if (_timer == null)
                    {
                        // The timer is created parked, and _arm gives it one-shot due times.
                        _timer = new Timer(_refreshCallback, null, Timeout.Infinite, Timeout.Infinite);
                    }

                    _arm();
                }
            }
            catch (Exception ex)
            {
                if (onException != null) { onException("Schedule: Start", ex); }
            }
        }

        /// <summary>
        /// Stops the timer and releases it. After Dispose the scheduler can't be
        /// restarted - <see cref="scheduleStart"/> will no-op. Safe to call more than once.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (onConsole != null) { onConsole("Schedule: Dispose"); }
                lock (_lock)
                {
                    if (_disposed) { return; }      // already disposed
                    _disposed = true;               // no further tick can be queued
                    _running = false;
                    _generation++;

                    // A handler already running finishes; the generation bump and _disposed stop
                    // the rest of its batch and any re-arm.
                    _timer?.Dispose();
                    _timer = null;
                }
            }
            catch (Exception)
            {
            }
        }

        // Works out how long until the next scheduled time and arms the timer to
        // fire when it's due, never sleeping longer than the refresh interval;
        // with nothing upcoming, parks the timer.
        private void _arm()
        {
            // caller must hold _lock
            if (_timer == null) { return; }

            if (_upcoming.Count == 0)
            {
                _timer.Change(Timeout.Infinite, Timeout.Infinite);
                if (onConsole != null) { onConsole("Schedule: Nothing pending; idle until an event is added"); }
                return;
            }

            // An event 10 minutes away re-arms every 30 s; in the last 30 s the exact remainder is
            // used.
            TimeSpan wait = _upcoming[0].datetime.ToUniversalTime() - DateTime.UtcNow;
            if (wait < TimeSpan.Zero) { wait = TimeSpan.Zero; }     // already due; fire now

            // Never sleep longer than the refresh interval, so a wall clock
            // change is picked up on the next look at the queue.
            if (wait > _REFRESH_INTERVAL) { wait = _REFRESH_INTERVAL; }

            // One-shot: each callback re-arms at its end, so callbacks never overlap.
            _timer.Change(wait, Timeout.InfiniteTimeSpan);
        }

        private void _refreshCallback(object state)
        {
            try
            {
                // Collect the due events under the lock (dropping any badly
                // late) but run them after releasing it, so a handler that
                // re-enters the scheduler can't deadlock.
                List<SOLNOTECScheduleEvent> due = null;
                int gen;
                lock (_lock)
                {
                    if (_disposed || _running == false) { return; }     // disposed or stopped in the meantime
                    gen = _generation;

                    DateTime now = DateTime.UtcNow;
                    // The queue is sorted, so the loop stops at the first future event.
                    while (_upcoming.Count > 0 && _upcoming[0].datetime.ToUniversalTime() <= now)
                    {
                        SOLNOTECScheduleEvent e = _upcoming[0];
                        _upcoming.RemoveAt(0);

                        // Due at 10:00 and seen at 10:05, the event is skipped; seen at 10:01:30,
                        // it fires.
                        if (now - e.datetime.ToUniversalTime() > _MAX_LATE)
                        {
                            if (onConsole != null) { onConsole(String.Format("Schedule: '{0}' @ {1:HH:mm} was too late and was skipped", e.name, e.datetime)); }
                            continue;
                        }
                        (due ?? (due = new List<SOLNOTECScheduleEvent>())).Add(e);
                    }
                }

                if (due != null)
                {
                    foreach (SOLNOTECScheduleEvent e in due)
                    {
                        // Read without the lock; a clear or reset during a handler drops the rest
                        // of the batch.
                        if (gen != Volatile.Read(ref _generation)) { break; }      // User stopped/reset mid-batch; the rest are stale

                        _fire(e);
                    }
                }

                lock (_lock)
                {
                    // If a start or reset happened meanwhile, that path has already armed the
                    // timer with the new queue.
                    if (!_disposed && _running && gen == _generation) { _arm(); }
                }
            }
            catch (Exception ex)
            {
                if (onException != null) { onException("Schedule: Refresh", ex); }
            }
        }

        private void _fire(SOLNOTECScheduleEvent e)
        {
            if (onConsole != null) { onConsole(String.Format("Schedule: Firing '{0}' @ {1:HH:mm}", e.name, e.datetime)); }

            // Truncate the event's time to the minute for the reported event,
            // preserving its Kind (local or UTC) - the seconds are meaningless
            // at this granularity
            DateTime time = e.datetime;
            // 14:37:52 Local is reported as 14:37:00 Local.
            try { onEventTriggered?.Invoke(new DateTime(time.Year, time.Month, time.Day, time.Hour, time.Minute, 0, time.Kind)); }
            catch (Exception ex) { if (onException != null) { onException("Schedule: onEventTriggered: " + e.name, ex); } }

            try { onEventFired?.Invoke(e); }
            catch (Exception ex) { if (onException != null) { onException("Schedule: onEventFired: " + e.name, ex); } }
        }

        // Keeps the given list ordered by event time (stable for ties)
        private static void _insert(List<SOLNOTECScheduleEvent> list, SOLNOTECScheduleEvent e)
        {
            int i = list.Count;
            // Scanning from the end keeps equal times in insertion order, and appending in time
            // order costs one comparison.
            while (i > 0 && list[i - 1].datetime.ToUniversalTime() > e.datetime.ToUniversalTime()) { i--; }
            list.Insert(i, e);
        }
    }
}
