namespace SOLNOTEC.SDK.Extension
{
    public partial class CPLLCSDKExtensionUIButton
    {
        // =================================================================================

        /// <summary>
        /// Whether the button is in use: its label was entered (retrieveAttributes sets the button's active),
        /// the test CPLLCSDKExtensionUIButtonList makes on each button's Value.active.
        /// </summary>
        public bool isValid()
        {
            onConsole?.Invoke($"{Id} {instanceName} isValid {btn.active}");
            // Reports the flag as last set by retrieveAttributes or through Value; nothing here
            // recomputes it.
            return btn.active;
        }
    }
}
