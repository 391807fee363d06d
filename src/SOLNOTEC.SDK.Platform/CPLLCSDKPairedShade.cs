/*
 * Presents a three-state device as a shade tile with raise, lower and stop controls and an auto
 * value with minute and second labels. The constructor fills the settings and creates a tri-state
 * driver. Link wires logging and links the driver. Each configuration pass that leaves eDict empty
 * rebuilds the driver's definitions and raises the definition-changed event. Update and the UI
 * hooks forward to the driver.
 */
using System.Collections.Generic;

using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Device;

using Crestron.DeviceDrivers.SDK.EntityModel;

using Crestron.DeviceDrivers.EntityModel.Data;

namespace SOLNOTEC.SDK.Platform
{
    public class CPLLCSDKPairedShade : CPLLCSDKPlatformExtension
    {
        private SOLNOTECTriStateDevice device;
        private CPLLCSDKDeviceTriState platformDriver;

        #region Constructor
        /// <summary>
        /// base.Device and the typed Device are both set to the same device. The driver is created
        /// only after all Settings are filled, and it receives this object as Base.
        /// </summary>
        public CPLLCSDKPairedShade(CPLLCSDKPlatform owner, SOLNOTECTriStateDevice device, bool testing = false) : base(owner, device.ID) {
            base.Device = device;
            Device = device;
            Base = this;

            Entity = this;
            _module = "SOLNOTEC.SDK.Platform.Shade";
            isTesting = testing;

            Settings.isTesting = testing;

            UxCategory = Definitions.DeviceUxCategory.Shade;

            Settings.ui = "shadetile";
            Settings.hasAuto = true;
            Settings.coverType = "shade";

            Settings.uiTitle = "Shade";
            Settings.isDevice = true;
            Settings.iconClose = "arrowdown";
            Settings.textClose = "Lower";
            Settings.uiClose = "Lower";
            Settings.uiCloseFeedback = "Closing";
            // uiClosing and uiOpening give in-motion labels, separate from the feedback labels
            // Closing and Opening.
            Settings.uiClosing = "Lowering";
            Settings.hasClose = true;

            Settings.iconStop = "pause";
            Settings.textStop = "Stop";
            Settings.uiStop = "Stop";

            Settings.uiOpening = "Raising";
            Settings.iconOpen = "arrowup";
            Settings.textOpen = "Raise";
            Settings.uiOpen = "Raise";
            Settings.uiOpenFeedback = "Opening";
            Settings.hasOpen = true;
            
            Settings.uiAutoMinutes = "Min";
            Settings.uiAutoSeconds = "Sec";

            Settings.promptScreen = true;
            Settings.promptFields = true;
            Settings.promptAuto = true;
            Settings.promptAutoSeconds = true;
            // The stop prompt is offered only when the device reports hasStop. This reads the
            // constructor parameter, which is the same object as Device.
            Settings.promptStop = device.hasStop;
            Settings.promptTransition = true;
            Settings.promptIcons = true;

            // The default auto value is "5 Min", and the minute label is "Min" above.
            Settings.defAuto = "5 Min";

            Platform = new CPLLCSDKDeviceTriState(Base, Device);

            // Default Init
            Platform.establishAttributes(ApplyConfigurationItems);
            Platform.establishProperties();
        }
        #endregion

        #region Get and Set
        private SOLNOTECTriStateDevice Device {
            get { return device; }
            set { device = value; }
        }

        private CPLLCSDKDeviceTriState Platform
        {
            get { return platformDriver; }
            set { platformDriver = value; }
        }
        #endregion

        public override string ToString() {
            return $"Shade: {Device.Name}";
        }

        public override void updateDevice(SOLNOTECBaseDevice device)
        {
            onConsole?.Invoke($"Shade: {Device.Name} {nameof(updateDevice)}");
            // The cast throws InvalidCastException when a non-tri-state device is passed. Only the
            // typed reference held here is replaced.
            Device = (SOLNOTECTriStateDevice)device;
        }

        public override void Link() {
            onConsole?.Invoke($"SOLNOTEC.SDK.Platform.Shade: { Device.Name} {nameof(Link)} Testing: {isTesting}");

            _name = Device.Name;

            // Handlers are wired before Platform.Link so output raised during linking is not lost.
            Platform.onConsole = toConsole;
            Platform.onException = onException;
            Platform.Link();
        }

        /// <summary>
        /// This method is called after each ApplyConfiguration invocation once it is determined that all
        /// attributes without configurable defaults have values assigned.
        /// </summary>
        protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            onConsole?.Invoke($"SOLNOTEC.SDK.Platform.Shade: { Device.Name} {nameof(ApplyConfigurationItems)}: {action} {stepId}");

            // This is just so it does not tell me about the access_token
            if (stepId == "CPLLCSDKPairedToken") { return null; }

            // The token step never gets here, because it returned null above. eDict is read right
            // after this call.
            base.ApplyConfigurationItems(action, stepId, values);

            // Only call the update methods after all invalid values have been corrected
            if (eDict.Count == 0)
            {
                // The rebuild order is attributes, actions, events, then initialization. Unlike
                // the relay-based tiles, no driver update runs inside this pass. The
                // definition-changed event is raised after initialization, and polling runs last.
                Platform.RetrieveAttributes();
                Platform.establishActions();
                Platform.establishEvents();
                Platform.handleInitialization();

                RaiseDefinitionChangedEvent();

                // Set errors on controller
                onEnd();

                if (Device.hasPolling)
                {
                    Device.pollingUpdate();
                }
            }

            // The result is taken from the base helper even when errors blocked the rebuild.
            return handleApplyConfigurationItemsReturn();
        }

        public override void Update()
        {
            // Update calls the driver's lowercase update method.
            Platform.update();
        }

        public override void onInitialize()
        {
            // updateUIInitialize is used for the first UI state, and onUpdate then uses updateUI.
            Platform.updateUIInitialize();
        }

        public override void onUpdate()
        {
            Platform.updateUI();
        }
    }
}
