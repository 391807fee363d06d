/*
 * Gives the light entity's property, command-parameter and unit names local ids, each bound to a
 * SOLNOTECCons value. Because these are const strings, their values are copied into callers at
 * compile time, so changing SOLNOTECCons requires rebuilding the code that reads these ids.
 */
namespace SOLNOTEC.SDK.Device
{
    /// <summary>
    /// Property, parameter and unit ids of the standard Crestron light entity, as CPLLCSDKDeviceLight uses them
    /// (the light block of SOLNOTECCons).
    /// </summary>
    public static class SOLNOTECProperties
    {
        #region Properties
        /// <summary>
        /// Availability and online state map to the same SOLNOTECCons values that
        /// SOLNOTECDefinition uses for PropertyIsEnabled and PropertyIsAvailable.
        /// </summary>
        public const string propAvailable = SOLNOTECCons.cIsReady;
        public const string propOnline = SOLNOTECCons.cIsOnline;
        public const string propLightVariant = SOLNOTECCons.clVariant;
        public const string propState = SOLNOTECCons.clIsOn;
        public const string propTuningMode = SOLNOTECCons.clColorMode;

        /// <summary>
        /// Intensity, hue, saturation and temperature each have three ids: the value property, its
        /// ramping property and its transition property.
        /// </summary>
        public const string propIntensity = SOLNOTECCons.clLDRange;
        public const string propIntensityRamping = SOLNOTECCons.clLDLevel;
        public const string propIntensityTransition = SOLNOTECCons.clLDTransition;

        public const string propHue = SOLNOTECCons.clHueRange;
        public const string propHueRamping = SOLNOTECCons.clHueLight;
        public const string propHueTransition = SOLNOTECCons.clHueTransition;

        public const string propSaturation = SOLNOTECCons.clSatRange;
        public const string propSaturationRamping = SOLNOTECCons.clSatLight;
        public const string propSaturationTransition = SOLNOTECCons.clSatTransition;

        public const string propTemperature = SOLNOTECCons.clEmTempRange;
        public const string propTemperatureRamping = SOLNOTECCons.clEMLevel;
        public const string propTemperatureTransition = SOLNOTECCons.clEMTransition;
        #endregion

        #region Command parameters
        /// <summary>
        /// These name the parameters of a light command, as distinct from the state properties
        /// above. Each channel (hue, saturation, intensity, temperature) has its own parameter
        /// name.
        /// </summary>
        public const string propNewLevel = SOLNOTECCons.clLevel;
        public const string propTime = SOLNOTECCons.clTransitionTime;
        public const string propCommand = SOLNOTECCons.clAction;
        public const string propHueName = SOLNOTECCons.clHue;
        public const string propSaturationName = SOLNOTECCons.clSat;
        public const string propIntensityName = SOLNOTECCons.clInt;
        public const string propTemperatureName = SOLNOTECCons.clTemp;
        public const string paramCommandDescr = SOLNOTECCons.clEnumCmdFunc;
        #endregion

        #region Units
        /// <summary>
        /// Units attached to values: temperature in kelvins and transition time in milliseconds.
        /// </summary>
        public const string unitKelvins = SOLNOTECCons.clKelvin;
        public const string unitMilliseconds = SOLNOTECCons.clMilliseconds;
        #endregion
    }
}
