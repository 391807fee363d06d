/*
 * Presents a relay device as an on/off outlet tile. Close is labelled and iconed as Off and open
 * as On. The constructor fills the UI labels, prompt flags and defaults, then builds a relay
 * driver. Link wires logging and links the driver. Each configuration pass that leaves eDict empty
 * rebuilds the driver's definitions, runs a driver update and announces the changed definition.
 * Update, onInitialize and onUpdate forward straight to the driver.
 */
using System.Collections.Generic;

using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Device;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;

namespace SOLNOTEC.SDK.Platform
{
    public class CPLLCSDKPairedOutlet : CPLLCSDKPlatformExtension
    {
        private SOLNOTECRelayDevice device;
        private CPLLCSDKDeviceRelay platformRelay;

        #region Constructor
        public CPLLCSDKPairedOutlet(CPLLCSDKPlatform owner, SOLNOTECRelayDevice device, bool testing = false) : base(owner, device.ID) {
            base.Device = device;
            Device = device;
            Base = this;

            Entity = this;
            _module = "SOLNOTEC.SDK.Platform.Outlet";
            isTesting = testing;

            Settings.isTesting = testing;

            UxCategory = Definitions.DeviceUxCategory.Outlet;

            Settings.ui = "shadetile";
            Settings.coverType = "";
            Settings.uiTitle = "Outlet";
            Settings.isDevice = true;
            Settings.iconClose = "power-off";
            Settings.textClose = "Off";
            Settings.uiClose = "Off";
            Settings.uiCloseFeedback = "Off";
            Settings.hasClose = true;

            Settings.iconOpen = "power";
            Settings.textOpen = "On";
            Settings.uiOpen = "On";
            Settings.uiOpenFeedback = "On";
            Settings.hasOpen = true;

            Settings.promptScreen = true;
            Settings.promptClick = true;
            Settings.promptFields = true;
            Settings.promptPin = true;
            Settings.promptAuto = true;
            Settings.promptAutoSeconds = true;
            Settings.promptFeedback = false;
            Settings.promptTileOnly = true;
            // The polling prompt follows the device as it is at construction: it is offered only
            // if Device.hasPolling is already true here. A later change on the device does not
            // update this flag.
            Settings.promptPolling = Device.hasPolling;
            Settings.promptIcons = true;

            Settings.defClick = true;
            Settings.defFeedback = false;
            Settings.defHome = false;
            Settings.defRoom = true;
            Settings.defTileOnly = true;
            // The default auto value is "On", matching the open label set above.
            Settings.defAuto = "On";

            Settings.useOnlyFeedback = false;
            Settings.forceFeedback = false;

            Settings.hasActions = true;
            Settings.hasEvents = true;

            // ApplyConfigurationItems is passed to establishAttributes as its callback, so
            // configuration results route back through this class.
            Platform = new CPLLCSDKDeviceRelay(Base, Device);

            // Default Init
            Platform.establishAttributes(ApplyConfigurationItems);
            Platform.establishProperties();
        }
        #endregion

        #region Get and Set
        private SOLNOTECRelayDevice Device {
            get { return device; }
            set { device = value; }
        }

        private CPLLCSDKDeviceRelay Platform
        {
            get { return platformRelay; }
            set { platformRelay = value; }
        }
        #endregion

        public override string ToString() {
            return $"Outlet: {Device.Name}";
        }

        public override void updateDevice(SOLNOTECBaseDevice device)
        {
            onConsole?.Invoke($"Outlet: {Device.Name} {nameof(updateDevice)}");
            // The cast throws InvalidCastException for a non-relay device. Only this class's typed
            // reference changes, not base.Device.
            Device = (SOLNOTECRelayDevice)device;
        }

        public override void Link() {
            onConsole?.Invoke($"SOLNOTEC.SDK.Platform.Outlet: { Device.Name} {nameof(Link)} Testing: {isTesting}");

            _name = Device.Name;

            // Logging and exception handlers are attached before Platform.Link so that anything
            // raised during linking is reported.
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
            onConsole?.Invoke($"SOLNOTEC.SDK.Platform.Outlet: { Device.Name} {nameof(ApplyConfigurationItems)}: {action} {stepId}");

            // This is just so it does not tell me about the access_token
            if (stepId == "CPLLCSDKPairedToken") { return null; }

            // This base call runs for every step except the token step, which returned null above.
            base.ApplyConfigurationItems(action, stepId, values);

            // Only call the update methods after all invalid values have been corrected
            if (eDict.Count == 0)
            {
                Platform.RetrieveAttributes();
                Platform.establishActions();
                Platform.establishEvents();
                Platform.handleInitialization();

                // After initialization, the outlet runs a driver update before
                // RaiseDefinitionChangedEvent, so the update happens ahead of the announcement.
                Platform.update();

                RaiseDefinitionChangedEvent();

                // Set errors on controller
                onEnd();

                if (Device.hasPolling)
                {
                    Device.pollingUpdate();
                }
            }

            // The return value comes from the base helper even when errors skipped the rebuild.
            return handleApplyConfigurationItemsReturn();
        }

        public override void Update()
        {
            Platform.update();
        }

        public override void onInitialize()
        {
            // The first UI refresh uses updateUIInitialize. onUpdate below uses updateUI for later
            // refreshes.
            Platform.updateUIInitialize();
        }

        public override void onUpdate()
        {
            Platform.updateUI();
        }
    }
}
