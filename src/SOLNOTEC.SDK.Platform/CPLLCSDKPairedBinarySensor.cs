using System.Collections.Generic;

using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;

using SOLNOTEC.SDK.Definitions;
using SOLNOTEC.SDK.Extension;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Device;

namespace SOLNOTEC.SDK.Platform
{ // open namespace SOLNOTEC.SDK.Platform
    // CPLLCSDKPairedBinarySensor
    public class CPLLCSDKPairedBinarySensor : CPLLCSDKPlatformExtension
    { // open class CPLLCSDKPairedBinarySensor

        // private class variables
        private SOLNOTECRelayDevice _device;
        private CPLLCSDKDeviceRelay _sensor;

        // constructor with device
        public CPLLCSDKPairedBinarySensor(CPLLCSDKPlatform owner, SOLNOTECRelayDevice device, bool testing = default)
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
            _module = kMODSEN;
            // how we set this depends on testing
            this.isTesting = testing;
            // The extension and its Settings each carry the testing flag, and both must be set
            // together.
            Settings.isTesting = testing;
            // set up the UI category
            UxCategory = Definitions.DeviceUxCategory.Sensor;

            // simulate settings from the database
            Settings.ui = kDEFCOL;
            // A binary sensor has no auto mode and shows only open and closed states.
            Settings.hasAuto = false;
            Settings.coverType = kDEFSEN;
  
            // One constant serves as text, ui text and feedback for each state. openButton and
            // closeButton pass the ui values through cleanIt, so none may be null.
            Settings.uiTitle = kTTLSEN;
            Settings.iconClose = kICLSEN;
            Settings.textClose = kTCLSEN;
            Settings.uiClose = kTCLSEN;
            Settings.uiCloseFeedback = kTCLSEN;
            Settings.hasClose = true;
            Settings.iconOpen = kICNSEN;
            Settings.textOpen = kTOPSEN;
            Settings.uiOpen = kTOPSEN;
            Settings.uiOpenFeedback = kTOPSEN;
            Settings.hasOpen = true;
            // an on / off type device
            Settings.promptScreen = true;
            // Only the screen, fields, auto with seconds, and icons prompts are offered. Click,
            // pin, feedback, tile-only and polling are not.
            Settings.promptClick = false;
            Settings.promptFields = true;
            Settings.promptPin = false;
            Settings.promptAuto = true;
            Settings.promptAutoSeconds = true;
            Settings.promptFeedback = false;
            Settings.promptTileOnly = false;
            Settings.promptPolling = false;
            Settings.promptIcons = true;
            // defaults for click page
            Settings.defClick = false;
            // The defaults start on the room page as tile-only, with auto at kDEFOFF.
            Settings.defFeedback = false;
            Settings.defHome = false;
            Settings.defRoom = true;
            Settings.defTileOnly = true;
            Settings.defAuto = kDEFOFF;

            // call the new device class with the entiy items
            // capture the entity
            deviceSensor = new CPLLCSDKDeviceRelay(Base, device);
            // ApplyConfigurationItems is handed over here as the callback for configuration steps.
            // Every Settings value above has to be in place before this call.
            deviceSensor.establishAttributes(ApplyConfigurationItems);
            // CPLLCSDKModule.establishAttributes needs to be called after specific settings are set for the extension
            deviceSensor.establishProperties();

        } // close constructor

        // return the sensor object - internal
        private SOLNOTECRelayDevice device { get { return _device; } set { _device = value; } }
        // return the sensor device object - internal
        private CPLLCSDKDeviceRelay deviceSensor { get { return _sensor; } set { _sensor = value; } }
        // ToString
        public override string ToString() { return kTSSEN + device.Name; }

        // update device
        public override void updateDevice(SOLNOTECBaseDevice device)
        { // open updateDevice
            // capture the parent device
            onConsole?.Invoke(kTSSEN + this.device.Name + kUPD);
            // The cast throws InvalidCastException for any other device type. The name logged
            // above belongs to the previous device.
            this.device = (SOLNOTECRelayDevice)device;
        } // close updateDevice

        // link device to extension - internal or override set debug, capture and call this
        public override void Link()
        { // open Link
            // activity
            onConsole?.Invoke(string.Format(PLATFORM_MODULE_LINK, kMODSEN, this.device.Name, isTesting));
            // simple for a single entity attached to the device
            _name = this.device.Name;
            // handle the callbacks
            deviceSensor.onConsole = toConsole;
            // The callbacks are set before deviceSensor.Link so anything Link reports reaches the
            // console and exception handlers.
            deviceSensor.onException = onException;
            // complete the make module operation of the device module
            deviceSensor.Link();
        } // close Link

        // apply configuration items 
        protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        { // open ApplyConfigurationItems

            // activity
            onConsole?.Invoke(string.Format(PMOD_CCA, kMODSEN, this.device.Name, action, stepId));  // open
            // nothing to do for the init step
            if (stepId == CID_SOLNOTEC_INIT) { return null; } 
            // standard items
            base.ApplyConfigurationItems(action, stepId, values);
            // do entity specific items here for rows set to 0 in the speciofication on the 1st pass
            if (eDict.Count == 0)
            { // open 1stpass
                // retrieve attribute data items from configuration rows
                deviceSensor.RetrieveAttributes();
                // establish events from the device
                deviceSensor.establishActions();
                // An empty eDict marks the first pass. Attributes are read from the configuration
                // rows first, then actions and events are established, then initialization and an
                // update run before the definition change is raised.
                deviceSensor.establishEvents();
                // handle the device specific initialization code
                deviceSensor.handleInitialization();
                // update
                deviceSensor.update();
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

        // Update 3.18
        public override void Update()
        { // open Update
            // Refreshes only the device module. UI changes are made in onUpdate.
            deviceSensor.update();
        } // close Update

        // initialize the device with UI
        public override void onInitialize()
        { // open onInitialize
            //call the entity on initialize
            deviceSensor.updateUIInitialize();
        } // close onInitialize

        // onUpdate - do the UI actually change here
        public override void onUpdate()
        { // open onUpdate
            // call the specific on update method
            deviceSensor.updateUI();
        } // close onUpdate

    } // close class
} // close namespace SOLNOTEC.SDK.Platform
