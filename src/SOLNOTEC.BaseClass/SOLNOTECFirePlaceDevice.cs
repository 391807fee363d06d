using Crestron.SimplSharp; 

namespace SOLNOTEC.BaseClass
{
    /// <summary>
    /// Adds a flame level and an optional fan to the relay lights device. Unlike the fan device, it
    /// has no show* flags.
    /// </summary>
    public class SOLNOTECFirePlaceDevice : SOLNOTECRelayLightsDevice
    {
        bool _hasSetFlame = false;
        /// <summary>
        /// Flame and fan speed each start with their own fresh SOLNOTECRange.
        /// </summary>
        SOLNOTECRange _flame = new SOLNOTECRange();

        /// <summary>
        /// hasFan says a fan exists, and hasSetFan says its speed can be set. A fan can be present
        /// yet only switch on and off.
        /// </summary>
        bool _hasFan = false;
        bool _fanIsOn = false;
        bool _hasSetFan = false;
        /// <summary>
        /// The set* hooks below do nothing here and leave flame, fanIsOn and fanSpeed unchanged
        /// unless a subclass updates them.
        /// </summary>
        SOLNOTECRange _fanSpeed = new SOLNOTECRange();

        /// <summary>
        /// gets or sets whether this device has set flame
        /// </summary>
        public bool hasSetFlame
        {
            get { return _hasSetFlame; }
            set { _hasSetFlame = value; }
        }

        /// <summary>
        /// gets or sets the flame
        /// </summary>
        public SOLNOTECRange flame
        {
            get { return _flame; }
            set { _flame = value; }
        }

        /// <summary>
        /// gets or sets whether this device has fan
        /// </summary>
        public bool hasFan
        {
            get { return _hasFan; }
            set { _hasFan = value; }
        }

        /// <summary>
        /// gets or sets whether the fan is on
        /// </summary>
        public bool fanIsOn
        {
            get { return _fanIsOn; }
            set { _fanIsOn = value; }
        }

        /// <summary>
        /// gets or sets whether the device has set fan
        /// </summary>
        public bool hasSetFan
        {
            get { return _hasSetFan; }
            set { _hasSetFan = value; }
        }

        /// <summary>
        /// gets or sets the fan speed
        /// </summary>
        public SOLNOTECRange fanSpeed
        {
            get { return _fanSpeed; }
            set { _fanSpeed = value; }
        }

        /// <summary>
        /// sets the flame value of the firepit
        /// </summary>
        public virtual void setFlame(long value) { }

        /// <summary>
        /// tells the device to turn the fan on
        /// </summary>
        public virtual void setFanOn() { }

        /// <summary>
        /// tells the device to turn the fan off
        /// </summary>
        public virtual void setFanOff() { }

        /// <summary>
        /// tells the device to set the fan speed to the given value
        /// </summary>
        public virtual void setFanSpeed(long value) { }

    }
}
