using Crestron.SimplSharp; 

namespace SOLNOTEC.BaseClass
{
    /// <summary>
    /// Adds a move state and end-to-end travel times to the base device. Nothing here runs timers
    /// or updates state on its own.
    /// </summary>
    public class SOLNOTECBaseDeviceOpenCloseStop : SOLNOTECBaseDevice
    {
        /// <summary>
        /// Until set, the state holds the enum's default zero value.
        /// </summary>
        SOLNOTECMoveState _state;
        bool _hasStop = false;
        bool _hasEntry = false;
        /// <summary>
        /// Transition defaults to true, unlike the other capability flags, which start false.
        /// </summary>
        bool _hasTransition = true;
        /// <summary>
        /// Times are in milliseconds. For example, 5000 means five seconds from fully closed to
        /// fully open, and the same for closing.
        /// </summary>
        long _transitionOpen = 5000;
        long _transitionClose = 5000;
     
        /// <summary>
        /// gets or sets the move state
        /// </summary>
        public SOLNOTECMoveState state
        {
            get { return _state; }
            set { _state = value; }
        }

        /// <summary>
        /// gets or sets whether the device has a stop function
        /// </summary>
        public bool hasStop
        {
            get { return _hasStop; }
            set { _hasStop = value; }
        }

        /// <summary>
        /// gets or sets whether the device has a set open/close value function
        /// </summary>
        public bool hasEntry
        {
            get { return _hasEntry; }
            set { _hasEntry = value; }
        }

        /// <summary>
        /// gets or sets whether the device transitions from ends
        /// </summary>
        public bool hasTransition
        {
            get { return _hasTransition; }
            set { _hasTransition = value; }
        }

        /// <summary>
        /// gets or sets how many ms it takes to open from closed
        /// </summary>
        public long transitionOpen
        {
            get { return _transitionOpen; }
            set { _transitionOpen = value; }
        }

        /// <summary>
        /// gets or sets how many ms it takes to close from open
        /// </summary>
        public long transitionClose
        {
            get { return _transitionClose; }
            set { _transitionClose = value; }
        }

        /// <summary>
        /// returns whether inert (false) or opening or closing (true)
        /// </summary>
        public bool isMoving
        {
            // Only opening and closing count as moving. Any other state reads false.
            get { return (state == SOLNOTECMoveState.opening ||
                state == SOLNOTECMoveState.closing); }
        }
    }
}
