/*
 * Represents the ceiling fan of one RensaNo device on top of the generic fan device. synchronize
 * copies each field the connection's Properties has reported and leaves unreported ones as they
 * were. It then derives the preset from the eco and auto flags. The set methods change local state
 * first, then send one attribute through the owning connection, so the next status message
 * confirms or overwrites them. The base class's open/close pair is used as off/on, with the
 * closing state meaning the fan is running.
 */
using System.Collections.Generic;
using SOLNOTEC.BaseClass;

namespace SOLNOTEC.Devices
{
    /// <summary>
    /// The ceiling fan of a RensaNo device.
    /// </summary>
    public class RensaNoFan : SOLNOTECFanDevice
    {
        // preset names
        public const string presetNone = "None";
        public const string presetAuto = "Auto";
        public const string presetEco = "Eco";

        // device attributes
        private const int attrFanMode = 43;
        /// <summary>
        /// Attribute numbers passed to the connection's send, one for each setting.
        /// </summary>
        private const int attrReverse = 44;
        private const int attrFanSpeed = 46;
        private const int attrAutoComfort = 47;
        private const int attrMotionSense = 52;
        private const int attrReturnToAuto = 54;
        private const int attrWhoosh = 58;
        private const int attrEco = 65;
        private const int attrLedIndicators = 134;
        private const int attrFanBeep = 135;

        // mode values
        private const long modeOff = 0;
        private const long modeOn = 1;
        private const long modeAuto = 2;

        private RensaNoConnection owner;

        private bool autoMode_ = false;           // auto mode
        private bool eco_ = false;                // eco mode
        private bool hasAutoComfort_ = false;     // auto comfort capability
        private bool autoComfort_ = false;        // auto comfort
        private bool motionSense_ = false;        // motion sense
        private bool returnToAuto_ = false;       // return to auto
        private bool occupancy_ = false;          // occupancy
        /// <summary>
        /// Only the device sets this value. ToString leaves it out, so a change in rpm alone raises
        /// no update.
        /// </summary>
        private int rpm_ = 0;                     // current rpm
        private double? temperature_ = null;      // c
        private double? humidity_ = null;         // %
        private bool ledIndicators_ = false;      // led indicators
        private bool beep_ = false;               // key beep


        public RensaNoFan(RensaNoConnection owner)
        {
            this.owner = owner;

            // Uses the MAC when known, otherwise the UUID, plus a suffix, so the fan and light of
            // one device share a prefix. For example, MAC "aa" gives "aa-fan".
            ID = (string.IsNullOrEmpty(owner.MAC) ? owner.Uuid : owner.MAC) + "-fan";

            Name = owner.Name;
            Address = owner.Address;
            Manufacturer = "RensaNo";
            Model = owner.Model;
            SerialNumber = owner.MAC;

            hasSetSpeed = true;
            // Speed is a step count from 1 to 7, not a percentage, and setFanSpeed sends it
            // unchanged.
            speed.min = 1.0;           // 1 to 7
            speed.max = 7.0;
            speed.step = 1.0;

            hasDirection = true;
            hasBreeze = true;
            hasBreezeSpeed = false;

            hasSleepTimer = false;

            hasPresets = true;
            presets = new List<string>() { presetNone, presetAuto, presetEco };
            preset = presetNone;

            isInitialized = true;
        }

        public RensaNoConnection Owner
        {
            get { return owner; }
        }

        // auto mode
        public bool autoMode
        {
            get { return autoMode_; }
        }

        // eco mode
        public bool eco
        {
            get { return eco_; }
        }

        // auto comfort capability
        public bool hasAutoComfort
        {
            get { return hasAutoComfort_; }
        }

        // auto comfort
        public bool autoComfort
        {
            get { return autoComfort_; }
        }

        // motion sense
        public bool motionSense
        {
            get { return motionSense_; }
        }

        // return to auto
        public bool returnToAuto
        {
            get { return returnToAuto_; }
        }

        // occupancy
        public bool occupancy
        {
            get { return occupancy_; }
        }

        // current rpm
        public int rpm
        {
            get { return rpm_; }
        }

        // c
        public double? temperature
        {
            get { return temperature_; }
        }

        // %
        public double? humidity
        {
            get { return humidity_; }
        }

        // led indicators
        public bool ledIndicators
        {
            get { return ledIndicators_; }
        }

        // key beep
        public bool beep
        {
            get { return beep_; }
        }

        // apply device attributes
        internal void synchronize(RensaNoProperties p)
        {
            onConsole?.Invoke("synchronize fan " + ID);

            // Availability follows the connection's link state on every sync, so the first status
            // message after a reconnect marks the fan available again.
            isAvailable = Owner.isOnline;

            if (p.name != null)
                Name = p.name;

            // Only reported fields are applied. A null keeps the last known value, so a partial
            // event message does not reset the others.
            if (p.fanMode != null)
            {
                isOn = p.fanMode != RensaNoMode.off;
                autoMode_ = p.fanMode == RensaNoMode.auto;
                // On maps to closing and off maps to opening, matching setClose turning the fan on
                // and setOpen turning it off.
                state = isOn ? SOLNOTECMoveState.closing : SOLNOTECMoveState.opening;
            }

            // A speed of 0 is skipped, so speed.value keeps the last running speed while the fan
            // is off.
            if (p.speed != null && p.speed.Value > 0)
                speed.value = p.speed.Value;

            if (p.reverse != null)
                isReverse = p.reverse.Value;

            if (p.whoosh != null)
                breeze = p.whoosh.Value;

            if (p.eco != null)
                eco_ = p.eco.Value;

            if (p.autoComfort != null)
                autoComfort_ = p.autoComfort.Value;

            if (p.motionSense != null)
                motionSense_ = p.motionSense.Value;

            if (p.returnToAuto != null)
                returnToAuto_ = p.returnToAuto.Value;

            if (p.fanOccupancy != null)
                occupancy_ = p.fanOccupancy.Value;

            if (p.currentRpm != null)
                rpm_ = p.currentRpm.Value;

            if (p.ledIndicators != null)
                ledIndicators_ = p.ledIndicators.Value;

            if (p.fanBeep != null)
                beep_ = p.fanBeep.Value;

            if (p.temperature != null)
                temperature_ = p.temperature;

            if (p.humidity != null)
                humidity_ = p.humidity;

            // auto comfort capability from comfort 1 or comfort 3
            if (p.hasComfort1 != null || p.hasComfort3 != null)
                hasAutoComfort_ = (p.hasComfort1 == true || p.hasComfort3 == true);

            // Done last so the preset reflects the eco and auto values just applied.
            preset = presetName();
        }

        // preset name from the eco and auto flags
        private string presetName()
        {
            // Eco outranks auto, so with both set the preset reads Eco. This is why setFanPreset
            // clears eco before choosing Auto.
            if (eco)
                return presetEco;
            if (autoMode)
                return presetAuto;
            return presetNone;
        }

        public override string ToString()
        {
            // The connection compares this string to detect changes, so only the fields printed
            // here can trigger onUpdate.
            return string.Format(
                "available {0} on-off {1} auto {2} speed {3} reverse {4} breeze {5} eco {6} auto comfort {7} motion sense {8} return to auto {9} occupancy {10}"
                    + " temperature {11:F1} humidity {12:F1} led {13} beep {14}",
                isAvailable,
                isOn,
                autoMode,
                speed.value,
                isReverse,
                breeze,
                eco,
                autoComfort,
                motionSense,
                returnToAuto,
                occupancy,
                temperature,
                humidity,
                ledIndicators,
                beep);
        }

        // fan is on
        public override void setClose()
        {
            onConsole?.Invoke("set fan close " + ID);

            // Leaves auto for plain on, then sends mode on.
            isOn = true;
            autoMode_ = false;
            Owner.send(attrFanMode, modeOn);
        }

        // fan is off
        public override void setOpen()
        {
            onConsole?.Invoke("set fan open " + ID);

            isOn = false;
            autoMode_ = false;
            Owner.send(attrFanMode, modeOff);
        }

        public void setToggle()
        {
            onConsole?.Invoke("set fan toggle " + ID);

            if (isOn == true)
                setOpen();
            else
                setClose();
        }

        public override void setFanSpeed(long value)
        {
            onConsole?.Invoke(string.Format("set fan speed {0} {1}", ID, value));

            // Zero or a negative value turns the fan off instead of sending a speed.
            if (value <= 0)
            {
                setOpen();
                return;
            }

            // Clamped at the top only, e.g. 9 becomes 7. Any value from 1 up passes through, since
            // zero and below were handled above.
            speed.value = System.Math.Min(value, (long)speed.max);

            // When the fan is off or in auto, the mode-on message goes first, so the device
            // receives mode and then speed as two messages.
            if (!isOn || autoMode)
                setClose();

            Owner.send(attrFanSpeed, (long)speed.value);
        }

        public void incrementFanSpeed()
        {
            onConsole?.Invoke("set fan speed increment " + ID);

            // Saturates at the top: at 7, min(8, 7) keeps 7, and setFanSpeed sends 7 again.
            setFanSpeed((long)System.Math.Min(speed.value + 1.0, speed.max));
        }

        public void decrementFanSpeed()
        {
            onConsole?.Invoke("set fan speed decrement " + ID);

            // Stops at the minimum: at 1, max(0, 1) keeps 1, so decrementing never turns the fan
            // off.
            setFanSpeed((long)System.Math.Max(speed.value - 1.0, speed.min));
        }

        public override void setFanDirection(bool reverse)
        {
            onConsole?.Invoke(string.Format("set fan direction {0} {1}", ID, reverse));

            isReverse = reverse;
            Owner.send(attrReverse, reverse ? 1 : 0);
        }

        public override void setFanBreeze(bool on)
        {
            onConsole?.Invoke(string.Format("set fan breeze {0} {1}", ID, on));

            breeze = on;
            Owner.send(attrWhoosh, on ? 1 : 0);
        }

        // set fan preset
        public override void setFanPreset(string name)
        {
            onConsole?.Invoke("set fan preset " + ID + " " + name);

            // An unknown name falls through to the last branch and acts as None.
            if (name == presetAuto)
            {
                if (eco)
                    setEco(false);
                setAuto(true);  // also turns the fan on
            }
            else if (name == presetEco)
            {
                setEco(true);
            }
            // presetNone
            else
            {
                // None clears auto and eco. The fan keeps running, because setAuto(false) sends
                // mode on.
                if (autoMode)
                    setAuto(false);
                if (eco)
                    setEco(false);
            }
        }

        public void setAuto(bool on)
        {
            onConsole?.Invoke(string.Format("set fan auto {0} {1}", ID, on));

            // Turning auto off sends mode on rather than off, so the fan keeps running.
            autoMode_ = on;
            isOn = true;
            preset = presetName();
            Owner.send(attrFanMode, on ? modeAuto : modeOn);
        }

        public void setEco(bool on)
        {
            onConsole?.Invoke(string.Format("set fan eco {0} {1}", ID, on));

            // Eco is a separate attribute and does not change the fan mode.
            eco_ = on;
            preset = presetName();
            Owner.send(attrEco, on ? 1 : 0);
        }

        public void setAutoComfort(bool on)
        {
            onConsole?.Invoke(string.Format("set fan auto comfort {0} {1}", ID, on));

            autoComfort_ = on;
            Owner.send(attrAutoComfort, on ? 1 : 0);
        }

        public void setMotionSense(bool on)
        {
            onConsole?.Invoke(string.Format("set fan motion sense {0} {1}", ID, on));

            motionSense_ = on;
            Owner.send(attrMotionSense, on ? 1 : 0);
        }

        public void setReturnToAuto(bool on)
        {
            onConsole?.Invoke(string.Format("set fan return to auto {0} {1}", ID, on));

            returnToAuto_ = on;
            Owner.send(attrReturnToAuto, on ? 1 : 0);
        }

        public void setLedIndicators(bool on)
        {
            onConsole?.Invoke(string.Format("set fan led indicators {0} {1}", ID, on));

            ledIndicators_ = on;
            Owner.send(attrLedIndicators, on ? 1 : 0);
        }

        public void setBeep(bool on)
        {
            onConsole?.Invoke(string.Format("set fan beep {0} {1}", ID, on));

            beep_ = on;
            Owner.send(attrFanBeep, on ? 1 : 0);
        }
    }
}
