namespace SOLNOTEC.Devices
{
    /// <summary>
    /// Latest known state of a RensaNo device.
    /// Fan and light snapshots are assembled from it.
    /// </summary>
    public class RensaNoProperties
    {
        // device identification
        public string name;
        public string model;
        public string firmwareVersion;
        public string macAddress;
        public string dnsSdUuid;
        public string apiVersion;
        public string ipAddress;
        public string ssid;

        // the device reported its configuration
        public bool hasCapabilities;

        // - - - - fan

        // supported features
        public bool? hasComfort1;
        public bool? hasComfort3;
        public bool? hasLight;             // main light
        public bool? hasUplight;           // uplight

        public RensaNoMode? fanMode;    // off, on or auto
        public bool? reverse;
        public int? speedPercent;
        public int? speed;                 // 1 to 7
        public bool? whoosh;
        public bool? eco;
        public bool? autoComfort;
        public double? comfortIdealTemperature;   // c
        public int? comfortMinSpeed;
        public int? comfortMaxSpeed;
        public bool? motionSense;
        public int? motionSenseTimeout;           // minutes
        public bool? returnToAuto;
        public int? returnToAutoTimeout;          // minutes
        public int? targetRpm;
        public int? currentRpm;
        public bool? fanOccupancy;

        // - - - - light

        public RensaNoMode? lightMode;
        /// <summary>
        /// Same 0 to 100 range as the light's IScale device scale; synchronize stores only values
        /// above 0.
        /// </summary>
        public int? lightBrightnessPercent;        // 0 to 100
        public int? lightBrightnessLevel;
        public int? lightColorTemperature;         // k
        public bool? lightDimToWarm;
        public int? lightAutoMotionTimeout;        // minutes
        public bool? lightReturnToAuto;
        public int? lightReturnToAutoTimeout;      // minutes
        /// <summary>
        /// Warmest is the lower Kelvin value and becomes cct.min; coolest becomes cct.max.
        /// </summary>
        public int? lightWarmestColorTemperature;  // k
        public int? lightCoolestColorTemperature;  // k
        public bool? lightOccupancy;

        // - - - - shared

        public double? temperature;        // c
        public double? humidity;           // %
        public bool? ledIndicators;
        public bool? fanBeep;
        public bool? legacyIrRemote;
    }
}
