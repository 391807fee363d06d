/*
 * Plain data holder pairing a name with a date and time.
 */
using System;

namespace SOLNOTEC.Support {
    public class SOLNOTECScheduleEvent {
        public string   name;
        public DateTime datetime;

        public SOLNOTECScheduleEvent() { }
    }
}
