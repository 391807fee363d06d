using System;
using System.Collections.Generic;

using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;

using SOLNOTEC.SDK.Definitions;
using SOLNOTEC.SDK.Extension;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Device;

namespace SOLNOTEC.SDK.Platform
{ // open namespace SOLNOTEC.SDK.Platform
  // CPLLCSDKPairedButton
    public class CPLLCSDKPairedButton : CPLLCSDKPlatformExtension
    { // open class CPLLCSDKPairedButton

        // private class variables
        private SOLNOTECButtonDevice _device;
        private CPLLCSDKDeviceButton _button;

        // constructor with device
        public CPLLCSDKPairedButton(CPLLCSDKPlatform owner, SOLNOTECButtonDevice device, bool testing = default)
            : base(owner, device.ID)
        { // open constructor
          // set the device
            this.Device = device;
            // capture to private variable
            _device = device;
            // make the base accessible
            Base = this;
            // make the entity accessible
            Entity = this;
            // set up the module root (cannot be changed)
            _module = kMODBUT;
            // how we set this depends on testing
            this.isTesting = testing;
            // The extension and its Settings each carry the testing flag, and both must be set
            // together.
            Settings.isTesting = testing;
            // set up the UI category
            UxCategory = Definitions.DeviceUxCategory.Sensor;

            // simulate settings from the database
            Settings.ui = kDEFBUT;
            // coverType keeps any value already present and falls back to kDEFBUT only when it is
            // null or empty. ui, by contrast, is always overwritten.
            Settings.coverType = string.IsNullOrEmpty(Settings.coverType) ? kDEFBUT : Settings.coverType;
            // prompts
            Settings.promptScreen = true;
            // A button offers only the screen prompt, and every other prompt is off.
            Settings.promptClick = false;
            Settings.promptFields = false;
            Settings.promptPin = false;
            Settings.promptAuto = false;
            Settings.promptFeedback = false;
            Settings.promptTileOnly = false;
            Settings.promptPolling = false;
            Settings.promptIcons = false;
            // defaults for click page
            Settings.defClick = true;
            // Click defaults to on here, unlike the binary sensor. hasClick and hasTileOnly allow
            // both modes, while pin is not offered.
            Settings.defFeedback = false;
            Settings.defHome = false;
            Settings.defRoom = true;
            Settings.defTileOnly = true;
            Settings.defAuto = kDEFOFF;
            // Actions and events are both enabled so establishActions and establishEvents in the
            // first pass have something to set up.
            Settings.hasActions = true;
            Settings.hasEvents = true;
            Settings.hasClick = true;
            Settings.hasTileOnly = true;
            Settings.hasPin = false;

            // call the new device class with the entiy items
            // capture the entity
            deviceButton = new CPLLCSDKDeviceButton(Base, device);

            // Initialization complete - Establish Attributes
            // this will CreateProperty and reverse Update MonitoredDejiceProperties to match the config rows
            // if you pass in a function the controller will allow you to manage the Attributes and Actions
            // You need to call the CreateProperty("Name", default(type), "Not Defined") so you 
            // can control whether to enable as Action or Event - do not combine in Simpl+ as you will be over writing the type.
            deviceButton.establishAttributes(ApplyConfigurationItems);
            // CPLLCSDKModule.establishAttributes needs to be called after specific settings are set for the extension
            deviceButton.establishProperties();

        } // close constructor

        // return the switch object - internal
        private SOLNOTECButtonDevice device { get { return _device; } set { _device = value; } }
        // return the switch object - internal
        private CPLLCSDKDeviceButton deviceButton { get { return _button; } set { _button = value; } }

        // ToString
        public override string ToString() { return kTSBUT + device.Name; }

        // update device
        public override void updateDevice(SOLNOTECBaseDevice device)
        { // open updateDevice
            // capture the parent device
            onConsole?.Invoke(kTSBUT + this.device.Name + kUPD);
            // The cast throws InvalidCastException for any other device type. The name logged
            // above belongs to the previous device.
            this.device = (SOLNOTECButtonDevice)device;
        } // close updateDevice

        // link device to extension - internal or override set debug, capture and call this
        public override void Link()
        { // open Link
            // activity
            onConsole?.Invoke(string.Format(PLATFORM_MODULE_LINK, kMODBUT, this.device.Name, isTesting));
            // simple for a single entity attached to the device
            _name = this.device.Name;
            // set console and exception
            deviceButton.onConsole = toConsole;
            // The callbacks are set before deviceButton.Link so anything Link reports reaches the
            // console and exception handlers.
            deviceButton.onException = onException;
            // complete the make module operation of the device module
            // also this calls the entities extended Make module
            deviceButton.Link();
        } // close Link

        // extend this method as required devices - Update / hasSubscribe is rolled into this
        public override void Trigger(string user)
        { // open Trigger
            // trigger the event source
            onConsole?.Invoke(kTSBUT + device.Name + kTRIG + user);
            // update
            deviceButton.triggerEvent();
        } // close Trigger

        // in this method add the attributes that you require
        protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        { // open ApplyConfigurationItems
            // activity

            onConsole?.Invoke(string.Format(PMOD_CCA, kMODBUT, this.device.Name, action, stepId));  // open
            // nothing to do for the init step
            if (stepId == CID_SOLNOTEC_INIT) { return null; }
            // standard items
            base.ApplyConfigurationItems(action, stepId, values);
            // do entity specific items here for rows set to 0 in the speciofication on the 1st pass
            if (eDict.Count == 0)
            { // open 1stpass
                // retrieve attribute data items from configuration rows
                deviceButton.RetrieveAttributes();
                // establish events from the device
                deviceButton.establishActions();
                // Events come after actions. Unlike the binary sensor, this first pass makes no
                // update call before the definition change is raised.
                deviceButton.establishEvents();
                // handle the device specific initialization code
                deviceButton.handleInitialization();
                // raise definition changed event
                RaiseDefinitionChangedEvent();
                // finish off
                onEnd();
                // start the polling if enabled
                if (device.hasPolling) { device.pollingUpdate(); }
            } // close 1stpass
            // return
            return handleApplyConfigurationItemsReturn();
        } // close ApplyConfigurationItems

        // initialize the device with UI
        public override void onInitialize()
        { // open onInitialize
            //call the entity on initialize
            deviceButton.updateUIInitialize();
        } // close onInitialize

        // onUpdate - do the UI actually change here
        public override void onUpdate()
        { // open onUpdate
            // call the specific on update method
            deviceButton.updateUI();
        } // close onUpdate

    } // close class

} // close namespace SOLNOTEC.SDK.Platform
