namespace SOLNOTEC.SDK.Platform
{
    /// <summary>
    /// Extension Enbedding Class: the names and notes its paired devices share
    /// (CPLLCSDKPairedBinarySensor, CPLLCSDKPairedButton, CPLLCSDKPairedButtonList).
    /// </summary>
    public partial class CPLLCSDKPlatformExtension
    {
        #region Steps

        /// <summary>
        /// The token step the paired extensions leave alone (CPLLCSDKPairedOutlet ... skip the same id).
        /// </summary>
        protected const string CID_SOLNOTEC_INIT = "CPLLCSDKPairedToken";

        #endregion

        #region Modules (the _module root of each paired device)

        /// <summary>
        /// One module root per paired device kind: binary sensor, button and button list.
        /// </summary>
        protected const string kMODSEN = "SOLNOTEC.SDK.Platform.BinarySensor";
        protected const string kMODBUT = "SOLNOTEC.SDK.Platform.Button";
        protected const string kMODLST = "SOLNOTEC.SDK.Platform.ButtonList";

        #endregion

        #region Notes

        // ToString and the device notes: "<kind>: <device name>"
        protected const string kTSSEN = "BinarySensor: ";
        protected const string kTSBUT = "Button: ";
        protected const string kTSLST = "ButtonList: ";
        /// <summary>
        /// kUPD and kTRIG follow the device name in a note, so each starts with a space.
        /// </summary>
        protected const string kUPD = " updateDevice";
        protected const string kTRIG = " Trigger ";

        // {0} module, {1} device name, {2} testing
        protected const string PLATFORM_MODULE_LINK = "{0}: {1} Link Testing: {2}";
        // {0} module, {1} device name, {2} action, {3} step
        protected const string PMOD_CCA = "{0}: {1} ApplyConfigurationItems: {2} {3}";
        // {0} module, {1} device name, {2} button index
        protected const string PDEV_BTN = "{0}: {1} button pressed {2}";
        /// <summary>
        /// Same arguments as PDEV_BTN: {0} module, {1} device name, {2} what was pressed.
        /// </summary>
        protected const string PMOD_PSB = "{0}: {1} press {2}";

        #endregion

        #region Settings (the defaults each paired device simulates)

        // binary sensor: an on / off relay read back
        protected const string kDEFCOL = "CoverShade";
        /// <summary>
        /// The sensor's default name and shown title, then its two icons and its closed and open
        /// texts, which pair up by state.
        /// </summary>
        protected const string kDEFSEN = "BinarySensor";
        protected const string kTTLSEN = "Binary Sensor";
        protected const string kICLSEN = "circle";
        protected const string kICNSEN = "circle-dot";
        protected const string kTCLSEN = "Closed";
        protected const string kTOPSEN = "Open";
        protected const string kDEFOFF = "Off";

        // button: its ui, cover type and the item a button list is made of (never empty)
        protected const string kDEFBUT = "Button";

        // button list
        protected const string kDEFBTL = "ButtonList";
        /// <summary>
        /// kDEFBTL names the device kind, and kDEFLST and kTTLLST name the list and title it.
        /// </summary>
        protected const string kDEFLST = "Buttons";
        protected const string kTTLLST = "Button List";
        protected const string kICNLST = "list";

        #endregion
    }
}
