using System.Collections.Generic;

using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;

using SOLNOTEC.SDK.Definitions;
using SOLNOTEC.SDK.Extension;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Device;
using System.Collections;

namespace SOLNOTEC.SDK.Platform
{ // open namespace SOLNOTEC.SDK.Platform
    // CPLLCSDKPairedButtonList
    public class CPLLCSDKPairedButtonList : CPLLCSDKPlatformExtension
    { // open class CPLLCSDKPairedButtonList

        // private class variables
        private SOLNOTECListButtonsDevice _device;
        private CPLLCSDKDeviceButtonList _buttons;

        // constructor with device
        public CPLLCSDKPairedButtonList(CPLLCSDKPlatform owner, SOLNOTECListButtonsDevice device, bool testing = default)
            : this(owner, device, kDEFBUT, null, null, 10, testing)
        { } // close constructor
        /// <summary>
        /// CPLLCSDKPairedButtonList, extension of platform specifically for uiPairPushButtons which uses SOLNOTECListButtonsDevice 
        /// </summary>
        public CPLLCSDKPairedButtonList(CPLLCSDKPlatform owner, SOLNOTECListButtonsDevice device, string item, string[] parameters = default, string example = default, int number = 10, bool testing = default)
            : base(owner, device.ID) // open constructor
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
            _module = kMODLST;
            // how we set this depends on testing
            this.isTesting = testing;
            Settings.isTesting = testing;
            // set up the UI category
            UxCategory = Definitions.DeviceUxCategory.Other;
            // simulate settings from the database
            Settings.ui = kDEFBTL;
            Settings.coverType = kDEFLST;
            Settings.uiTitle = kTTLLST;
            Settings.iconClose = kICNLST;
            Settings.isDevice = true;
            // Saved state is on for this list; the Fan and HVAC extensions turn it off.
            Settings.useSaveState = true;
            // default prompt screen
            Settings.promptScreen = true;
            // Of the prompts, only screen, pin and icons are shown.
            Settings.promptClick = false;
            Settings.promptFields = false;
            Settings.promptPin = true;
            Settings.promptAuto = false;
            Settings.promptFeedback = false;
            Settings.promptTileOnly = false;
            Settings.promptPolling = false;
            Settings.promptIcons = true;
            // defaults for click page
            Settings.defClick = false;
            Settings.defFeedback = false;
            Settings.defHome = false;
            Settings.defRoom = true;
            Settings.defTileOnly = false;
            Settings.hasActions = true;
            Settings.hasEvents = true;

            // call the new device class with the entiy items
            // capture the entity
            deviceButtonList = new CPLLCSDKDeviceButtonList(Base, device, item, number);
            // special configuration instructions for this class if any
            if (parameters != null) { deviceButtonList.Parameters = parameters; }
            // A null argument leaves Parameters and Example as the button list already has them.
            // The short constructor passes null for both, with kDEFBUT as item and 10 as number.
            if (example != null) { deviceButtonList.Example = example; }
            // Registers ApplyConfigurationItems as the callback the button list uses during
            // configuration. Every Settings value above is already set by this point.
            deviceButtonList.establishAttributes(ApplyConfigurationItems);
            // CPLLCSDKModule.establishAttributes needs to be called after specific settings are set for the extension
            deviceButtonList.establishProperties();

        } // close constructor

        // return the switch object - internal
        private SOLNOTECListButtonsDevice device { get { return _device; } set { _device = value; } }
        // return the switch object - internal
        private CPLLCSDKDeviceButtonList deviceButtonList { get { return _buttons; } set { _buttons = value; } }

        // ToString
        public override string ToString() { return kTSLST + device.Name; }

        // update device
        public override void updateDevice(SOLNOTECBaseDevice device)
        { // open updateDevice
            // capture the parent device
            onConsole?.Invoke(kTSLST + this.device.Name + kUPD);
            // The cast throws InvalidCastException for any device that is not a
            // SOLNOTECListButtonsDevice. The log line above still shows the old name because it
            // runs first. Only this class's reference is swapped; deviceButtonList keeps the
            // device it was built with.
            this.device = (SOLNOTECListButtonsDevice)device;
        } // close updateDevice

        // link device to extension - internal or override set debug, capture and call this
        public override void Link()
        { // open Link
            // activity
            onConsole?.Invoke(string.Format(PLATFORM_MODULE_LINK, kMODLST, this.device.Name, isTesting));
            // simple for a single entity attached to the device
            _name = this.device.Name;
            // set console and exception
            deviceButtonList.onConsole = toConsole;
            // These handlers are only wired here, so any calls the button list makes from the
            // constructor run without them.
            deviceButtonList.onException = onException;
            // callback for custom press
            deviceButtonList.onButtonPressed = handlePressButton;
            // complete the make module operation of the device module
            // also this calls the entities extended Make module
            deviceButtonList.Link();
        } // close Link

        // the press event from the entity, extend if required
        private void handlePressButton(int index)
        { // open handlePressButton
            onConsole?.Invoke(string.Format(PDEV_BTN, kMODLST, device.Name, index));
            // Runs when the button list raises onButtonPressed. The device receives the index
            // together with the list's current values for that same index.
            device.setPress(index, deviceButtonList.getValues(index));
        } // close handlePressButton

        // the press event from the extension - Set from Initialize.
        public void press(int index)
        { // open press
            // External presses go through the button list rather than straight to the device.
            onConsole?.Invoke(string.Format(PMOD_PSB, kMODLST, device.Name, index));
            // press the button
            deviceButtonList.press(index);
        } // close press

        // in this method add the attributes that you require
        // gets called first pass then during updates
        protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        { // open ApplyConfigurationItems
            // activity
            onConsole?.Invoke(string.Format(PMOD_CCA, kMODLST, this.device.Name, action, stepId));  // open
            // nothing to do for the init step
            if (stepId == CID_SOLNOTEC_INIT) { return null; }
            // standard items
            base.ApplyConfigurationItems(action, stepId, values);
            // dp entity specific items here for rows set to 0 in the speciofication
            if (eDict.Count == 0)
            { // open 1stpass
                // retrieve attribute data items from configuration rows
                deviceButtonList.RetrieveAttributes();
                // establish events from the device
                deviceButtonList.establishActions();
                // Actions and events are built after RetrieveAttributes, and this block runs only
                // when eDict is empty after the base pass. The init step returns before the base
                // call, so the base never sees it.
                deviceButtonList.establishEvents();
                // handle the device specific initialization code
                deviceButtonList.handleInitialization();
                // raise definition changed event
                RaiseDefinitionChangedEvent();
                // finish off
                onEnd();
            } // close 1stpass
            // return
            return handleApplyConfigurationItemsReturn();
        } // close ApplyConfigurationItems

        // initialize the device with UI
        public override void onInitialize()
        { // open onInitialize
            //call the entity on initialize
            deviceButtonList.updateUIInitialize();
        } // close onInitialize

        // onUpdate - do the UI actually change here
        public override void onUpdate()
        { // open onUpdate
            // call the specific on update method
            deviceButtonList.updateUI();
        } // close onUpdate

    } // close class

} // close namespace SOLNOTEC.SDK.Platform
