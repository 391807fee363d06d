/*
 * Lets the HVAC extension treat a thermostat control the same way whatever its value type: callers
 * read the value through getDouble or getLong, set console, exception and setpoint-change
 * callbacks, and call the establish, createUI, initializeUI and update methods on it.
 */
#region

using System;
using SOLNOTEC.BaseClass;

#endregion

namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// The thermostat control as CPLLCSDKExtensionUIHVAC uses it, whatever its value type
    /// (CPLLCSDKExtensionUIThermostat&lt;double&gt; in centigrade, &lt;long&gt; otherwise).
    /// </summary>
    public interface IThermostat : IDisposable
    {
        int totalIDs { get; }
        Action<string> onConsole { get; set; }
        Action<string, Exception> onException { get; set; }
        Action onHeatSetpointChanged { get; set; }
        Action onCoolSetpointChanged { get; set; }
        Action onAutoSetpointChanged { get; set; }

        string getLabel();
        string getIcon();
        double getDouble();
        long getLong();
        void setMode(string mode, bool trigger = true);

        void establishAttributes();
        void retrieveAttributes();
        /// <summary>
        /// The heat and cool ranges come from the caller as arguments.
        /// </summary>
        void establishProperties(SOLNOTECRange heat, SOLNOTECRange cool);
        void establishActions();
        void establishEvents();
        /// <summary>
        /// The default indent of 15 matches the element level inside a control group in the
        /// CPLLCSDKUIX layout.
        /// </summary>
        string createUI(int indent = 15);
        void initializeUI();
        void updateDeviceValues();
        /// <summary>
        /// Both flags default to true.
        /// </summary>
        void updateUI(bool visible = true, bool enabled = true);
    }
}
