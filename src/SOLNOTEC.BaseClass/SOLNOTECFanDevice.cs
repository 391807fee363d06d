using System.Collections.Generic; 
using Crestron.SimplSharp; 

namespace SOLNOTEC.BaseClass
{
    /// <summary>
    /// Each optional feature follows one pattern: a has* flag saying the device supports it, a
    /// show* flag saying whether to offer the control, and the value itself. has* flags start false
    /// while show* flags start true, so a true show* alone does not mean the feature exists. The
    /// set* methods below are empty hooks, and calling them here changes none of these properties.
    /// </summary>
    public class SOLNOTECFanDevice : SOLNOTECRelayLightsDevice
    {
        /// <summary>
        /// hasSetSpeed is the capability flag, and speed holds the current value. Setting speed
        /// does not tell the device anything; use setFanSpeed for that.
        /// </summary>
        bool _hasSetSpeed = false;
        bool _showSpeed = true;
        /// <summary>
        /// Speed and breeze speed each start with their own fresh SOLNOTECRange, so neither is null
        /// until a caller assigns null.
        /// </summary>
        SOLNOTECRange _speed = new SOLNOTECRange();
        
        bool _hasDirection = false;
        /// <summary>
        /// false means forward. setFanDirection uses the same sense, with true for reverse.
        /// </summary>
        bool _isReverse = false;
        bool _showDirection = true;

        bool _hasBreeze = false;
        bool _breeze = false;
        bool _showBreeze = true;
        
        /// <summary>
        /// Breeze speed is a separate capability from breeze itself and has its own has* flag, so a
        /// device may support breeze without a settable breeze speed.
        /// </summary>
        bool _hasBreezeSpeed = false;
        SOLNOTECRange _breezeSpeed = new SOLNOTECRange();
        bool _showBreezeSpeed = true;

        bool _hasOscillate = false;
        bool _oscillate = false;
        bool _showOscillate = true;
        
        bool _hasSleepTimer = false;
        /// <summary>
        /// Measured in seconds and starts at 0. For example, 1800 is thirty minutes.
        /// </summary>
        long _sleepTimer = 0;
        bool _showSleepTimer = true;

        bool _hasPresets = false;
        /// <summary>
        /// Presets start as an empty list, and the current preset starts as an empty name. Nothing
        /// here checks that preset matches an entry in presets.
        /// </summary>
        List<string> _presets = new List<string>();
        string _preset = string.Empty;
        bool _showPresets = true;
       

        /// <summary>
        /// gets or sets whether this device has speed
        /// </summary>
        public bool hasSetSpeed
        {
            get { return _hasSetSpeed; }
            set { _hasSetSpeed = value; }
        }

        /// <summary>
        /// gets or sets the speed
        /// </summary>
        public SOLNOTECRange speed
        {
            get { return _speed; }
            set { _speed = value; }
        }

        /// <summary>
        /// gets or sets whether to show the speed control
        /// </summary>
        public bool showSpeed
        {
            get { return _showSpeed; }
            set { _showSpeed = value; }
        }

        /// <summary>
        /// gets or sets whether this device has direction
        /// </summary>
        public bool hasDirection
        {
            get { return _hasDirection; }
            set { _hasDirection = value; }
        }

        /// <summary>
        /// gets or sets whether this device is reversed
        /// </summary>
        public bool isReverse
        {
            get { return _isReverse; }
            set { _isReverse = value; }
        }

        /// <summary>
        /// gets or sets whether to show the direction control
        /// </summary>
        public bool showDirection
        {
            get { return _showDirection; }
            set { _showDirection = value; }
        }

        /// <summary>
        /// gets or sets whether this device has breeze
        /// </summary>
        public bool hasBreeze
        {
            get { return _hasBreeze; }
            set { _hasBreeze = value; }
        }

        /// <summary>
        /// gets or sets whether the device is in
        /// breeze mode
        /// </summary>
        public bool breeze
        {
            get { return _breeze; }
            set { _breeze = value; }
        }

        /// <summary>
        /// gets or sets whether to show the breeze control
        /// </summary>
        public bool showBreeze
        {
            get { return _showBreeze; }
            set { _showBreeze = value; }
        }

        /// <summary>
        /// gets or sets whether this device has breeze speed
        /// </summary>
        public bool hasBreezeSpeed
        {
            get { return _hasBreezeSpeed; }
            set { _hasBreezeSpeed = value; }
        }

        /// <summary>
        /// gets or sets the breeze speed
        /// </summary>
        public SOLNOTECRange breezeSpeed
        {
            get { return _breezeSpeed; }
            set { _breezeSpeed = value; }
        }       

        /// <summary>
        /// gets or sets whether to show the breeze speed control
        /// </summary>
        public bool showBreezeSpeed
        {
            get { return _showBreezeSpeed; }
            set { _showBreezeSpeed = value; }
        }

        /// <summary>
        /// gets or sets whether this device has oscillate
        /// </summary>
        public bool hasOscillate
        {
            get { return _hasOscillate; }
            set { _hasOscillate = value; }
        }

        /// <summary>
        /// gets or sets whether the device is in
        /// oscillate mode
        /// </summary>
        public bool oscillate
        {
            get { return _oscillate; }
            set { _oscillate = value; }
        }

        /// <summary>
        /// gets or sets whether to show the oscillate control
        /// </summary>
        public bool showOscillate
        {
            get { return _showOscillate; }
            set { _showOscillate = value; }
        }

        /// <summary>
        /// gets or sets whether this device has sleep timer
        /// </summary>
        public bool hasSleepTimer
        {
            get { return _hasSleepTimer; }
            set { _hasSleepTimer = value; }
        } 

        /// <summary>
        /// gets or sets the sleep timer value in seconds
        /// </summary>
        public long sleepTimer
        {
            get { return _sleepTimer; }
            set { _sleepTimer = value; }
        }
        
        /// <summary>
        /// gets or sets whether to show the sleep timer control
        /// </summary>
        public bool showSleepTimer
        {
            get { return _showSleepTimer; }
            set { _showSleepTimer = value; }
        }

        /// <summary>
        /// gets or sets whether this device has presets
        /// </summary>
        public bool hasPresets
        {
            get { return _hasPresets; }
            set { _hasPresets = value; }
        }

        /// <summary>
        /// gets or sets the list of presets
        /// </summary>
        public List<string> presets
        {
            // The getter returns the stored list itself, so adding to or clearing it changes this
            // device's presets directly.
            get { return _presets; }
            set { _presets = value; }
        }

        /// <summary>
        /// gets or sets the current preset by name
        /// </summary>
        public string preset
        {
            get { return _preset; }
            set { _preset = value; }
        }

        /// <summary>
        /// gets or sets whether to show the presets control
        /// </summary>
        public bool showPresets
        {
            get { return _showPresets; }
            set { _showPresets = value; }
        }

        /// <summary>
        /// tells the device to change speed to the given value
        /// </summary>
        public virtual void setFanSpeed(long value) {  }

        /// <summary>
        /// tells the device to change direction to the given value
        /// </summary>
        public virtual void setFanDirection(bool reverse) {  }

        /// <summary>
        /// tells the device to turn on or off breeze
        /// </summary>
        public virtual void setFanBreeze(bool on) {  }

        /// <summary>
        /// tells the device to change breeze speed to the given value
        /// </summary>
        public virtual void setFanBreezeSpeed(long value) {  }

        /// <summary>
        /// tells the device to turn on or off oscillate
        /// </summary>
        public virtual void setFanOscillate(bool on) {  }

        /// <summary>
        /// tells the device to start the sleep timer at the given seconds
        /// </summary>
        public virtual void setFanSleepTimer(long seconds) {  }

        /// <summary>
        /// tells the device to change the preset by name
        /// </summary>
        public virtual void setFanPreset(string name) {  }    
    }
}
