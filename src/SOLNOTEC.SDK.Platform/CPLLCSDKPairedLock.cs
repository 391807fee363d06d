/*
 * Wraps a lock device as a paired extension of a platform owner and hands its attributes, actions,
 * events and updates to a lock driver object. The constructor sets the settings and builds that
 * driver. Link copies the name, wires logging and then links the driver. Each configuration pass
 * rebuilds the driver's definitions only after the base step leaves eDict empty. Trigger fires a
 * stored event chosen by a user key.
 */
using System.Collections.Generic;

using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Device;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;

namespace SOLNOTEC.SDK.Platform
{
    public class CPLLCSDKPairedLock : CPLLCSDKPlatformExtension
    {
        private SOLNOTECLockDevice device;
        private CPLLCSDKDeviceLock platformLock;

        #region Constructor
        /// <summary>
        /// base.Device and the typed private Device are both set so base-class code and this class
        /// refer to the same object. The driver is created last, once all settings are in place,
        /// and establishAttributes receives this class's ApplyConfigurationItems as its callback.
        /// </summary>
        public CPLLCSDKPairedLock(CPLLCSDKPlatform owner, SOLNOTECLockDevice device, bool testing = false) : base(owner, device.ID) {
            base.Device = device;
            Device = device;
            Base = this;

            Entity = this;
            _module = "SOLNOTEC.SDK.Platform.Lock";
            isTesting = testing;

            Settings.isTesting = testing;
            UxCategory = Definitions.DeviceUxCategory.Lock;

            Settings.hasUi = false;
            Settings.hasActions = true;
            Settings.hasEvents = true;

            // The lock is marked as having no stop command on the device itself, not only in
            // Settings.
            Device.hasStop = false;

            removePropertiesUI();
            platformLock = new CPLLCSDKDeviceLock(Base, Device);

            // Default Init
            platformLock.establishAttributes(ApplyConfigurationItems);
            platformLock.establishProperties();
        }
        #endregion

        #region Get and Set
        private SOLNOTECLockDevice Device {
            get { return device; }
            set { device = value; }
        }

        private CPLLCSDKDeviceLock Platform
        {
            get { return platformLock; }
            set { platformLock = value; }
        }
        #endregion

        public override string ToString() {
            return $"Lock: {Device.Name}";
        }

        public override void updateDevice(SOLNOTECBaseDevice device)
        {
            onConsole?.Invoke($"Lock: {Device.Name} {nameof(updateDevice)}");
            // The cast throws InvalidCastException if any other device type is passed. Only the
            // typed reference held by this class is replaced.
            Device = (SOLNOTECLockDevice)device;
        }

        public override void Link() {
            onConsole?.Invoke($"SOLNOTEC.SDK.Platform.Lock: { Device.Name} {nameof(Link)} Testing: {isTesting}");

            _name = Device.Name;

            // The driver's console and exception callbacks are set before Platform.Link, so output
            // or exceptions raised while linking reach this object's handlers.
            Platform.onConsole = toConsole;
            Platform.onException = onException;
            Platform.Link();
        }

        public override void Update()
        {
            Platform.Update();
        }

        public override void Trigger(string user)
        {
            onConsole?.Invoke($"Lock: {Device.Name} {nameof(Trigger)} {user}");
            // A user key with no entry in Events is ignored apart from the console line. For
            // example, Trigger("guest") with no "guest" key fires nothing.
            if (Events.ContainsKey(user))
            {
                Events[user].Trigger();
            }
        }

        /// <summary>
        /// This method is called after each ApplyConfiguration invocation once it is determined that all
        /// attributes without configurable defaults have values assigned.
        /// </summary>
        protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            onConsole?.Invoke($"SOLNOTEC.SDK.Platform.Lock: { Device.Name} {nameof(ApplyConfigurationItems)}: {action} {stepId}");

            // This is just so it does not tell me about the access_token
            if (stepId == "CPLLCSDKPairedToken") { return null; }

            // The token step returns null above, before this base call, so none of the rebuild
            // below runs for it. eDict is checked right after this call returns.
            base.ApplyConfigurationItems(action, stepId, values);

            // Only call the update methods after all invalid values have been corrected
            if (eDict.Count == 0)
            {
                // The driver first reads its attributes back, then builds actions and events, then
                // initializes. The definition-changed event is raised after that, so it follows
                // the rebuilt definitions, and polling starts last.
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

            // The returned errors come from the base helper whether or not the rebuild ran.
            return handleApplyConfigurationItemsReturn();
        }
    }
}
