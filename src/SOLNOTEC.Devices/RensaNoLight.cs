/*
 * Represents the main light or uplight of one RensaNo device on top of the generic light device.
 * synchronize maps the reported mode, brightness and color range onto the base-class fields. The
 * set methods update local state and send one attribute through the owning connection. savedLevel
 * holds the last non-zero brightness, so turning the light on restores it without sending a level.
 */
using SOLNOTEC.BaseClass;

namespace SOLNOTEC.Devices
{
    /// <summary>
    /// The light of a RensaNo device, main light or uplight.
    /// </summary>
    public class RensaNoLight : SOLNOTECLightDevice
    {
        // device attributes
        private const int attrLightMode = 68;
        private const int attrLightLevel = 69;
        private const int attrColorTemperature = 71;

        // mode values
        private const long modeOff = 0;
        private const long modeOn = 1;
        private const long modeAuto = 2;

        private RensaNoConnection owner;

        private bool uplight_ = false;     // this device is the uplight
        private bool autoMode_ = false;    // auto mode
        /// <summary>
        /// Starts at 1.0 and is replaced only by a non-zero brightness, either from the device or
        /// from setI.
        /// </summary>
        private double savedLevel = 1.0;   // technical, remember the brightness of the last on


        public RensaNoLight(RensaNoConnection owner, bool uplight)
        {
            this.owner = owner;
            uplight_ = uplight;

            // Same prefix rule as the fan, with a "-light" suffix. A connection holds at most one
            // light, so IDs within a device never collide.
            ID = (string.IsNullOrEmpty(owner.MAC) ? owner.Uuid : owner.MAC) + "-light";

            Name = owner.Name + " " + (uplight ? "uplight" : "main light");
            Address = owner.Address;
            Manufacturer = "RensaNo";
            Model = owner.Model + " " + (uplight ? "uplight" : "main light");
            SerialNumber = owner.MAC;

            isDimmable = true;
            IScale.deviceMin = 0.0;
            // The device reports brightness as 0 to 100 percent, and IScale converts between that
            // and I.
            IScale.deviceMax = 100.0;

            isInitialized = true;
        }

        public RensaNoConnection Owner
        {
            get { return owner; }
        }

        // this device is the uplight
        public bool isUplight
        {
            get { return uplight_; }
        }

        // auto mode
        public bool lightAuto
        {
            get { return autoMode_; }
        }

        // apply device attributes
        internal void synchronize(RensaNoProperties p)
        {
            onConsole?.Invoke("synchronize light " + ID);

            isAvailable = Owner.isOnline;

            if (p.name != null)
                Name = p.name + " " + (isUplight ? "uplight" : "main light");

            if (p.lightMode != null)
            {
                isOn = p.lightMode != RensaNoMode.off;
                autoMode_ = p.lightMode == RensaNoMode.auto;
            }

            // Zero brightness is ignored so that savedLevel survives the light being off.
            if (p.lightBrightnessPercent != null && p.lightBrightnessPercent.Value > 0)
                savedLevel = IScale.fromDevice(p.lightBrightnessPercent.Value);

            I = isOn ? savedLevel : 0.0;

            if (p.lightWarmestColorTemperature != null)
                cct.min = p.lightWarmestColorTemperature.Value;
            if (p.lightCoolestColorTemperature != null)
                cct.max = p.lightCoolestColorTemperature.Value;

            // CCT tunable when both ends are reported, and a span to tune on
            isCCT = (p.lightWarmestColorTemperature != null && p.lightCoolestColorTemperature != null && cct.max > cct.min);

            if (isCCT && p.lightColorTemperature != null)
                T = p.lightColorTemperature.Value;
        }

        public override string ToString()
        {
            return string.Format(
                "available {0} on-off {1} intensity {2} auto {3} cct {4}",
                isAvailable,
                isOn,
                I,
                lightAuto,
                isCCT ? T : 0);
        }

        public override void setOn()
        {
            onConsole?.Invoke("set light on " + ID);

            isOn = true;
            autoMode_ = false;
            I = savedLevel;
            Owner.send(attrLightMode, modeOn);
        }

        public override void setOff()
        {
            onConsole?.Invoke("set light off " + ID);

            isOn = false;
            autoMode_ = false;
            I = 0;
            Owner.send(attrLightMode, modeOff);
        }

        public void setToggle()
        {
            onConsole?.Invoke("set light toggle " + ID);

            if (isOn == true)
                setOff();
            else
                setOn();
        }

        // set i value in device scale
        public override void setI()
        {
            onConsole?.Invoke(string.Format("set light intensity {0} {1}", ID, I));

            long deviceLevel = IScale.toDevice(I);

            // A level that converts to 0 on the device scale turns the light off instead of
            // sending level 0.
            if (deviceLevel <= 0)
                setOff();
            else
            {
                // Stored through a round trip, so savedLevel matches the whole-number level the
                // device was actually sent.
                savedLevel = IScale.fromDevice(deviceLevel);
                Owner.send(attrLightLevel, deviceLevel);

                // The level is sent before mode on, so a light that was off or in auto comes on at
                // the new level.
                if (!isOn || lightAuto == true)
                    setOn();
            }
        }

        // set color temperature in Kelvin
        public override void setT()
        {
            onConsole?.Invoke(string.Format("set light cct {0} {1}", ID, T));

            if (isCCT == false)
                return;

            // Clamped into the reported range and written back to T, e.g. 6500 with a range of
            // 2700 to 5000 sends 5000.
            T = (int)System.Math.Min(System.Math.Max(T, cct.min), cct.max);

            Owner.send(attrColorTemperature, T);
        }

        // set both merged
        public override void setTV()
        {
            onConsole?.Invoke(string.Format("set light cct and intensity {0} {1} {2}", ID, T, I));

            // Color goes first, then intensity, which may also switch the light on or off.
            setT();
            setI();
        }

        public void setAuto(bool on)
        {
            onConsole?.Invoke(string.Format("set light auto {0} {1}", ID, on));

            autoMode_ = on;
            isOn = true;
            I = savedLevel;
            // Turning auto off sends mode on, so the light stays lit at the saved level.
            Owner.send(attrLightMode, on ? modeAuto : modeOn);
        }
    }
}
