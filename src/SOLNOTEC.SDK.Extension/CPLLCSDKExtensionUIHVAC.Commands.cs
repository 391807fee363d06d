/*
 * Each of the four drop-down handlers writes a console note and then passes the chosen value
 * unchanged to the matching send command of hvac; for example, Id 5, name Lounge and value cool
 * give the note "5 Lounge handleMode cool", because XUI.identifier is a single space.
 */
using SOLNOTEC.SDK.UI;

namespace SOLNOTEC.SDK.Extension
{
    public partial class CPLLCSDKExtensionUIHVAC
    {
        // The drop downs' choices (keys of the device's mode dictionaries) go to the device.

        void handleMode(string value)
        {
            onConsole?.Invoke(Id + XUI.identifier + Name + XUI.identifier + "handleMode " + value);
            // No check is made here that the value is one of the device's modes.
            hvac.sendModeCommand(value);
        }

        void handleFanMode(string value)
        {
            onConsole?.Invoke(Id + XUI.identifier + Name + XUI.identifier + "handleFanMode " + value);
            hvac.sendFanCommand(value);
        }

        void handleSwingMode(string value)
        {
            onConsole?.Invoke(Id + XUI.identifier + Name + XUI.identifier + "handleSwingMode " + value);
            hvac.sendSwingCommand(value);
        }

        void handleSmartMode(string value)
        {
            onConsole?.Invoke(Id + XUI.identifier + Name + XUI.identifier + "handleSmartMode " + value);
            hvac.sendSmartCommand(value);
        }
    }
}
