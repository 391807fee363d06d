using System;

using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// The accessors the UI extensions call, each under one name.
    /// Every name hands on to one of the fields of CPLLCSDKExtensionUIBase.
    /// </summary>
    public partial class CPLLCSDKExtensionUIBase
    {
        // The type the extension was created for (cover type, control type). It keys the saved values and the
        // configuration items, so it stays when the extension is renamed (Relay: Name is set after its attributes).
        internal string instanceType;
        // Whether the extension is an item of a list (no title of its own).
        internal bool instanceList;
        // The number of items a list extension was asked for (one id each).
        internal int instanceCount;

        /// <summary>
        /// Aliases of the short suffixes in CPLLCSDKExtensionUIBase, so their values must stay
        /// equal to them.
        /// </summary>
        public const string kPropLabel = sfLabel;
        public const string kPropStatus = sfSecondary;
        public const string kPropStatusIcon = sfStatusIcon;
        public const string kPropButtonLabel = sfButtonLabel;
        public const string kPropError = sfError;
        public const string kPropLine1 = sfLine1;
        public const string kPropLine2 = sfLine2;
        public const string kPropLine3 = sfLine3;

        // =================================================================================
        // Owner

        public ICPLLCOwner Owner
        {
            get { return owner; }
            set { owner = value; }
        }

        /// <summary>
        /// A null argument keeps the current owner rather than clearing it. The overloads below
        /// behave the same way.
        /// </summary>
        protected void _notNull(ICPLLCOwner value) { if (value != null) owner = value; }

        // =================================================================================
        // Device

        public SOLNOTECBaseDevice Device
        {
            get { return device; }
            set { device = value; }
        }

        protected void _notNull(SOLNOTECBaseDevice value) { if (value != null) device = value; }

        // =================================================================================
        // Settings

        public CPLLCSDKDeviceSettings Settings
        {
            get { return settings; }
            set { settings = value; }
        }

        protected void _notNull(CPLLCSDKDeviceSettings value) { if (value != null) settings = value; }

        /// <summary>Whether the device shows a UI (the settings' hasUi).</summary>
        protected bool hasUi
        {
            get { return settings?.hasUi ?? false; }
            // Ignored when there are no settings; the getter then reports false.
            set { if (settings != null) settings.hasUi = value; }
        }

        protected bool isDevice
        {
            get { return settings?.isDevice ?? false; }
        }

        // =================================================================================
        // Type: setting it names the extension too (the name starts as the type).

        protected void setType(string value)
        {
            // Also resets Name to the type, so a custom Name must be set after this.
            instanceType = value;
            instanceName = value;
        }

        public string Type
        {
            get { return instanceType; }
        }

        /// <summary>
        /// Example: type "Relay" with "On" gives "Relay-On".
        /// </summary>
        protected string subType(string sub) { return friendlyName(instanceType, sub); }
        /// <summary>
        /// Null keeps both the type and the name.
        /// </summary>
        protected void _notNull(string value) { if (value != null) setType(value); }

        // =================================================================================
        // UI initialized

        protected bool uiInitialized
        {
            get { return hasBeenInitialized; }
            set { hasBeenInitialized = value; }
        }

        // =================================================================================
        // Console handed on to the child extensions

        protected void forwardConsole(string message)
        {
            // Goes through the onConsole getter, so child messages are dropped when the owner is
            // not testing.
            onConsole?.Invoke(message);
        }
    }
}
