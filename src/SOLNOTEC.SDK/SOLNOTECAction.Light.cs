/*
 * Gives the light commands and the raise and lower action values names on SOLNOTECAction; each
 * name only copies a SOLNOTECCons constant, so it changes whenever that constant changes.
 */
namespace SOLNOTEC.SDK
{
    public partial class SOLNOTECAction
    {
        // Light commands (standard Crestron light entity)
        public const string actActionLightOn = SOLNOTECCons.clOn;
        public const string actActionLightOff = SOLNOTECCons.clOff;
        public const string actActionRamp = SOLNOTECCons.clLDSet;
        public const string actActionLightUp = SOLNOTECCons.clLDRaise;
        public const string actActionLightDown = SOLNOTECCons.clLDLower;
        public const string actActionHueSet = SOLNOTECCons.clHueSet;
        public const string actActionSaturationSet = SOLNOTECCons.clSatSet;
        public const string actActionColorSet = SOLNOTECCons.clSetLevels;
        /// <summary>
        /// The kelvin set, raise and lower commands use the clEM level constants, not the clLD
        /// light-level constants used by ramp, raise and lower.
        /// </summary>
        public const string actActionKelvinSet = SOLNOTECCons.clEMLevelSet;
        public const string actActionKelvinUP = SOLNOTECCons.clEMLevelRaise;
        public const string actActionKelvinDOWN = SOLNOTECCons.clEMLevelLower;

        // CommandFunction values of the raise / lower "action" parameter
        public const string valIncrease = SOLNOTECCons.clPulse;
        /// <summary>
        /// Start is the high constant and stop is the low one; increase, above, is the pulse
        /// constant.
        /// </summary>
        public const string valStart = SOLNOTECCons.clHigh;
        public const string valStop = SOLNOTECCons.clLow;
    }
}
