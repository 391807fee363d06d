using System;
using SOLNOTEC.SDK.Extension;
using SOLNOTEC.SDK.Extension.Constants.Required;

namespace SOLNOTEC.SDK.Device
{
    /// <summary>
    /// The names CPLLCSDKDeviceLogic uses: its notes, configuration items, action, events, properties and values.
    /// The tile properties are the ones the CPLLCSDKUIX header binds (icon {UITileOnly}, status {Label_ST}),
    /// under the names CPLLCSDKDeviceFan gives the same parts.
    /// </summary>
    public partial class CPLLCSDKDeviceLogic
    {
        // notes
        private const String _className = nameof(CPLLCSDKDeviceLogic);

        // the enable / disable extension's type and the licence flag (true until the licence changes)
        private const String _nameEnableProperty = CPLLCSDKConstantsRequired.PROPERTY_NAME_ENABLE;
        /// <summary>
        /// Written by licenseStateChanged and set to true in establishProperties.
        /// </summary>
        private const String _nameInitializedProperty = CPLLCSDKConstantsRequired.PROPERTY_NAME_LICENSED;

        // configuration items: the icons of the active / inactive output (the settings' iconOpen / iconClose by default)
        private const String _nameOpenIconProperty = SOLNOTECCons.cUiOpenIcon;
        private const String _nameCloseIconProperty = SOLNOTECCons.cUiCloseIcon;

        // the tile's click (CPLLCSDKUIX: action command:toggle)
        private const String _nameSetShowScreenAction = CPLLCSDKUIX.Action_Toggle;

        // raised when the output turns true / false
        private const String _NameEventTrueEvent = "outputTrue";
        /// <summary>
        /// establishEvents removes and re-adds both events; triggerFinalEvents fires the one that
        /// matches Active.
        /// </summary>
        private const String _NameEventFalseEvent = "outputFalse";

        // properties: the tile's markup, icon, status and feedback texts, the title and the hiding flag
        private const String _nameUIProperty = CPLLCSDKConstantsRequired.PROPERTY_NAME_UI;
        private const String _nameIconProperty = CPLLCSDKConstantsRequired.PROPERTY_NAME_ICON;
        private const String _nameStatusProperty = CPLLCSDKConstantsRequired.PROPERTY_NAME_FEEDBACK_BUTTON;
        private const String _nameFeedbackProperty = CPLLCSDKConstantsRequired.PROPERTY_NAME_CONTROL_BUTTON_FEEDBACK;
        private const String _nameTitleProperty = "Title";
        /// <summary>
        /// Holds "true" while the device is disabled and an empty string otherwise.
        /// </summary>
        private const String _nameHideProperty = "Hide";

        // the status text of the output
        private const String _valueActiveState = "Active";
        /// <summary>
        /// Written to both the status and the feedback property.
        /// </summary>
        private const String _valueInactiveState = "Inactive";

        // the page and the (visible) property of its signal group
        private const String _resourceHomePage = "home";
        /// <summary>
        /// The group is used only when more than one signal is listed.
        /// </summary>
        private const String _resourceSignalGroupVisible = "SecuritySensors";
    }
}
