namespace SOLNOTEC.SDK.Extension
{
    public partial class CPLLCSDKExtensionUIHVAC
    {
        // The drop downs' choices (keys of the device's mode dictionaries) go to the device.

        void handleMode(string value)
        {
            hvac.sendModeCommand(value);
        }

        void handleFanMode(string value)
        {
            hvac.sendFanCommand(value);
        }

        void handleSwingMode(string value)
        {
            hvac.sendSwingCommand(value);
        }

        void handleSmartMode(string value)
        {
            hvac.sendSmartCommand(value);
        }
    }
}
