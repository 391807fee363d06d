#region	Using Statement
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.SDK.EntityModel.Events;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;
using SOLNOTEC.SDK;
using System;
using System.Linq;
using System.Linq.Expressions;
#endregion

namespace SOLNOTEC.SDK.Extension
{
    #region	Using CPLLCSDKExtensionUIBase
    /// <summary>
    /// PIN lock for the device UI. It uses five consecutive ids from id (keypad, View, Cancel,
    /// Update, Clear), matching totalIDs of 5.
    /// </summary>
    public class CPLLCSDKExtensionUIPinCode : CPLLCSDKExtensionUIBase
    {
        #region	Constants
        public const int totalIDs = 5;
        #endregion

        public Action onPinUnLocked;
        public Action onPinLocked;

        #region	Constructors
        public CPLLCSDKExtensionUIPinCode(ICPLLCOwner owner, SOLNOTECBaseDevice device, CPLLCSDKDeviceSettings settings, int id)
        {
            this.Owner = owner;
            this.Device = device;
            this.Settings = settings;
            this.setType(settings.coverType);
            this.instanceIndex = id;

            this.Prefix = "PC";

            // Root UI
            this._keypad = new CPLLCSDKExtensionUIKeypad(this.Owner, "Entry", id + 0, "Enter PIN Code", "Save PIN Code");
            // Child ids are offsets from id. For example, id 10 gives keypad 10, View 11, Cancel
            // 12, Update 13 and Clear 14.
            this._buttonView = this.uiButton("View PIN Code", id + 1);
            this._buttonCancel = this.uiButton("Cancel", id + 2);
            this._buttonUpdate = this.uiButton("Update", id + 3);
            this._buttonClear = this.uiButton("Clear", id + 4);
        }
        #endregion

        #region	Properties
        bool _hasPinCode;
        public bool hasPinCode
        {
            get
            {
                return this._hasPinCode;
            }
        }
        void setHasPinCode(bool b) { this._hasPinCode = b; }
        public string prPCVisible
        {
            // Root UI
            get
            {
                return String.Format("Type{0}PC", this.Type);
            }
        }

        public string prPCCVisible
        {
            get
            {
                return String.Format("Type{0}PCC", this.Type);
            }
        }

        public string prPCUVisible
        {
            get
            {
                return String.Format("Type{0}PCU", this.Type);
            }
        }

        /// <summary>
        /// Keys embed Type. For example, Type 2 gives "Type2PC". PC holds the saved PIN, PPC the
        /// device default it was saved against, MPC the device default and UN the viewable seconds.
        /// </summary>
        string attrPC()
        {
            return string.Format("Type{0}PC", this.Type);
        }

        string attrPPC()
        {
            return string.Format("Type{0}PPC", this.Type);
        }

        string attrMPC()
        {
            return string.Format("Type{0}MPC", this.Type);
        }

        string attrUN()
        {
            return string.Format("Type{0}UN", this.Type);
        }

        #region	Object Access
        private CPLLCSDKExtensionUIKeypad _keypad;
        CPLLCSDKExtensionUIKeypad _Keypad()
        {
            return this._keypad;
        }
        void _Keypad(CPLLCSDKExtensionUIKeypad b) { this._keypad = b; }

        private CPLLCSDKExtensionUIButton _buttonView;
        CPLLCSDKExtensionUIButton _ButtonView()
        {
            return this._buttonView;
        }
        void _ButtonView(CPLLCSDKExtensionUIButton b) { this._buttonView = b; }

        private CPLLCSDKExtensionUIButton _buttonCancel;
        CPLLCSDKExtensionUIButton _ButtonCancel()
        {
            return this._buttonCancel;
        }
        void _ButtonCancel(CPLLCSDKExtensionUIButton b) { this._buttonCancel = b; }

        private CPLLCSDKExtensionUIButton _buttonUpdate;
        CPLLCSDKExtensionUIButton _ButtonUpdate()
        {
            return this._buttonUpdate;
        }
        void _ButtonUpdate(CPLLCSDKExtensionUIButton b) { this._buttonUpdate = b; }

        private CPLLCSDKExtensionUIButton _buttonClear;
        CPLLCSDKExtensionUIButton _ButtonClear()
        {
            return this._buttonClear;
        }
        void _ButtonClear(CPLLCSDKExtensionUIButton b) { this._buttonClear = b; }
        #endregion
        #endregion

        #region	Variables

        SOLNOTECTimer _timer;
        SOLNOTECTimer _TimerPC()
        {
            return this._timer;
        }
        void _TimerPC(SOLNOTECTimer b) { this._timer = b; }

        bool _pantryCheckPCEnabled;
        bool _PantryCheckPCEnabled()
        {
            return this._pantryCheckPCEnabled;
        }
        void _PantryCheckPCEnabled(bool b) { this._pantryCheckPCEnabled = b; }

        string _pinCode;
        string _PinCode()
        {
            return this._pinCode;
        }
        void _PinCode(string b) { this._pinCode = b; }

        string _pinCodeEntry;
        string _PinCodeEntry()
        {
            return this._pinCodeEntry;
        }
        void _PinCodeEntry(string b) { this._pinCodeEntry = b; }

        string _pinCodeDef;
        string _PinCodeDef()
        {
            return this._pinCodeDef;
        }
        void _PinCodeDef(string b) { this._pinCodeDef = b; }

        long _pinCodeSeconds;
        long _PinCodeSeconds()
        {
            return this._pinCodeSeconds;
        }
        void _PinCodeSeconds(long b) { this._pinCodeSeconds = b; }
        #endregion

        CPLLCSDKExtensionUIButton uiButton(string label, int idChild)
        {
            return new CPLLCSDKExtensionUIButton(this.Owner, label, idChild, new CPLLCSDKUIXButton()) { hasSequence = false, usePress = false, hasVisible = false, hasEnable = false };
        }

        #region	PRIVATE / PUBLIC Methods

        // Called when unloading the extension.
        public override void Dispose()
        {
            this.onConsole?.Invoke(this.Id + this.Name + " is being disposed.");

            // The timer is disposed before the children that its showPinCode call would update.
            this._TimerPC()?.Dispose();

            // Root UI
            this._Keypad()?.Dispose();
            this._ButtonView()?.Dispose();
            this._ButtonCancel()?.Dispose();
            this._ButtonUpdate()?.Dispose();
            this._ButtonClear()?.Dispose();
            
        }

        // Called from extension constructor.  Provides access to initalized device class and child extensions.
        public override void Link(bool isTesting = false)
        {
            this.onConsole?.Invoke($"UI {this.Id} {this.Name} UI Link({isTesting}).");

            base.Link(isTesting);

            this._Keypad().onConsole = this.Device.onConsole;
            this._Keypad().onException = this.onException;
            this._Keypad().onValueChanged = this._uiPinCodeChanged;

            this._ButtonView().onConsole = this.Device.onConsole;
            this._ButtonView().onException = this.onException;
            this._ButtonView().onButtonPressed = this._uiButtonViewPressed;
            this._ButtonCancel().onConsole = this.Device.onConsole;
            this._ButtonCancel().onException = this.onException;
            this._ButtonCancel().onButtonPressed = this._uiButtonCancelPressed;
            this._ButtonUpdate().onConsole = this.Device.onConsole;
            this._ButtonUpdate().onException = this.onException;
            this._ButtonUpdate().onButtonPressed = this._uiButtonUpdatePressed;
            this._ButtonClear().onConsole = this.Device.onConsole;
            this._ButtonClear().onException = this.onException;
            this._ButtonClear().onButtonPressed = this._uiButtonClearPressed;
        }

        // Called from extension constructor.  Establishes available attributes.  Should only have one per attribute connect to the panel.  Do not store.  Reuse the function for retrieving the value by reference.  Attribute setter / getter; use extension's "Prefix" to define group as a property or function.
        public override void establishAttributes()
        {
            this.onConsole?.Invoke($"UI {this.Id} {this.Name} UI establishAttributes hasUi({this.Settings.hasUi}) promptPin({this.Settings.promptPin}).");

            // Authenticated attributes; use this.getSaved<variable_type>() for persistance

            this.addSaved<string>(this.attrPC(), string.Empty);   
            // PPC records the device default in force when the PIN was saved. retrieveAttributes
            // compares it with the current default to decide whether the saved PIN still applies.
            this.addSaved<string>(this.attrPPC(), string.Empty);

            // Device attributes; use this.Device.nd.<variable_type>() for persistance.

            if (this.Settings.hasUi && this.Settings.promptPin)
            {
                // Device-level PIN settings exist only when both hasUi and promptPin are set. A
                // null defPin is registered as an empty string.
                this.Owner.nd.addString(this.attrMPC(), "PRIVILEGE", "Disable PIN Code.", this.Settings.defPin == null ? string.Empty : this.Settings.defPin, this.Settings.forcePin, false);
                this.Owner.nd.addNumber(this.attrUN(), "PRIVILEGE", "Seconds PIN Code is viewable.", 10, true, false);
            }
        }

        // Called from extension constructor.  Retrieves updated attributes from cldbServer. Use once per board per attribute.  Use variables; attribute setter / getter; use extension's "Prefix" to define group as a property or function.
        public override void retrieveAttributes()
        {

            this.onConsole?.Invoke($"UI {this.Id} {this.Name} UI retrieveAttributes hasUi({this.Settings.hasUi}) promptPin({this.Settings.promptPin}).");

            // Authenticated attributes; use this.getSaved<variable_type>() for persistance

            this._PinCode( this.getSaved<string>(this.attrPC(), string.Empty));

            // Device attributes; use this.Device.nd.<variable_type>() for persistance.

            this._PinCodeDef(this.Owner.nd.getString(this.attrMPC()));
            this._PinCodeSeconds(this.Owner.nd.getLong(this.attrUN()));

            // The lock depends only on the device default being non-empty. With an empty default,
            // hasPinCode is false even if a PIN was saved.
            this.setHasPinCode(!string.IsNullOrEmpty(this._PinCodeDef()));
            // Zero or negative seconds fall back to 10.
            if (this._PinCodeSeconds() <= 0) { this._PinCodeSeconds(10); }

            string oldDefPinCode = this.getSaved<string>(this.attrPPC(), string.Empty);
            // If a saved PIN exists but no default was recorded, the current default is recorded.
            // If the recorded default differs from the current one, the saved PIN is discarded.
            if (!string.IsNullOrEmpty(this._PinCode()))
            {
                // Initialization case after program is compiled or updated.
                if (string.IsNullOrEmpty(oldDefPinCode))	// Update previous version of program; no pin code, either still default or all new pin code.
                {
                    this.storeSaved<string>(this.attrPPC(), this._PinCodeDef() == null ? string.Empty : this._PinCodeDef());
                }
                else if (oldDefPinCode != this._PinCodeDef()) // User pin code changed after program is loaded.
                {
                    this._PinCode(string.Empty);	// Clear pin code so user has to re-enter the pin code.
                    this.storeSaved<string>(this.attrPC(), this._PinCode());
                }
            }
            // With no saved PIN, the device default becomes the PIN to match.
            if (string.IsNullOrEmpty(this._PinCode()))
            {
                this._PinCode(this._PinCodeDef());
            }

        }

        // Called by panel notification of join value changed form the user.
        void _uiPinCodeChanged(string s)
        {
            this.onConsole?.Invoke(this.Id + this.Name + " UI _uiPinCodeChanged.");

            this._PinCodeEntry(s);
            // Every keypad change is echoed to RootPropertyUIPCVisible as typed.
            this.setProperty<string>("RootPropertyUIPCVisible", this._PinCodeEntry());
        }

        bool pinCodeIsValid()
        {
            // Case is ignored under the current culture. Two empty strings compare equal, so an
            // empty entry matches an empty PIN.
            return string.Equals(this._PinCodeEntry(), this._PinCode(), StringComparison.CurrentCultureIgnoreCase);
        }

        // Called by panel notification of join being pressed form the user.
        void _uiButtonViewPressed()
        {
            this.onConsole?.Invoke(this.Id + this.Name + " UI _uiButtonViewPressed.");
            // Without a matching entry, View does nothing. With one, it swaps the View/Cancel
            // group for the Update/Clear group.
            if (!this.pinCodeIsValid()) { return; }

            using (this.Owner.Base.PropertyChangeTracker.StartBatchedUpdate(false))
            {
                this.setProperty<bool>(this.prPCCVisible, false);
                this.setProperty<bool>(this.prPCUVisible, true);
            }
        }

        // Called by panel notification of join being pressed form the user.
        void _uiButtonCancelPressed()
        {
            this.onConsole?.Invoke(this.Id + this.Name + " UI _uiButtonCancelPressed.");
            // Cancel unlocks only when the entry matches the PIN.
            if (this.pinCodeIsValid()) { this.hidePinCode(); }
        }

        // Called by panel notification of join being pressed form the user.
        void _uiButtonUpdatePressed()
        {
            this.onConsole?.Invoke(this.Id + this.Name + " UI _uiButtonUpdatePressed.");

            // No PIN check here: this returns from the Update/Clear group to View/Cancel, and the
            // group is reachable only after a valid View.
            using (this.Owner.Base.PropertyChangeTracker.StartBatchedUpdate(false))
            {
                this.setProperty<bool>(this.prPCCVisible, true);
                this.setProperty<bool>(this.prPCUVisible, false);
            }
        }

        // Called by panel notification of join being pressed form the user.
        void _uiButtonClearPressed()
        {
            this.onConsole?.Invoke(this.Id + this.Name + " UI _uiButtonClearPressed.");

            // An empty entry is ignored. Otherwise the entry becomes the new PIN and the UI
            // unlocks.
            if (string.IsNullOrEmpty(this._PinCodeEntry())) { return; }

            this._PinCode(this._PinCodeEntry());

            this.storeSaved<string>(this.attrPC(), this._PinCode());
            // Saving the current default with the PIN keeps retrieveAttributes from discarding it
            // while the device default is unchanged.
            this.storeSaved<string>(this.attrPPC(), this._PinCodeDef() == null ? string.Empty : this._PinCodeDef());

            this.hidePinCode();
        }

        // Called to show pin code, using the seconds timer value.
        public void showPinCode()
        {
            this.onConsole?.Invoke(this.Id + this.Name + " UI showPinCode.");

            // The entry is cleared on locking so earlier keystrokes do not count toward the next
            // unlock.
            this._PinCodeEntry(string.Empty);

            this._Keypad().setValue(this._PinCodeEntry());

            using (this.Owner.Base.PropertyChangeTracker.StartBatchedUpdate(false))
            {
                this.setProperty<string>("RootPropertyUIPCVisible", this._PinCodeEntry());
                this.setProperty<bool>(this.prPCVisible, true);
                this.setProperty<bool>(this.prPCCVisible, true);
                this.setProperty<bool>(this.prPCUVisible, false);

                this.setProperty<bool>("RootPropertyUIENVisible", false);

                this.onPinLocked?.Invoke();
            }
            // Raised after the batch closes, once the lock properties have been applied.
            this.raiseEvent("EventPinLocked");
        }

        // Called to Hide pin code, using the seconds timer value.
        public void hidePinCode()
        {
            this.onConsole?.Invoke(this.Id + this.Name + " UI hidePinCode.");

            this._PinCodeEntry(string.Empty);

            this._Keypad().setValue(this._PinCodeEntry());

            using (this.Owner.Base.PropertyChangeTracker.StartBatchedUpdate(false))
            {
                this.setProperty<string>("RootPropertyUIPCVisible", this._PinCodeEntry());
                this.setProperty<bool>(this.prPCVisible, false);
                this.setProperty<bool>(this.prPCCVisible, false);
                this.setProperty<bool>(this.prPCUVisible, false);

                this.setProperty<bool>("RootPropertyUIENVisible", true);

                this.onPinUnLocked?.Invoke();
            }
            this.raiseEvent("EventPinUnlocked");
            
            // Unlocking starts the relock timer. When it elapses, timerStop calls showPinCode and
            // the UI locks again.
            this.timerStart();
        }

        // Called to enable Pantry Check PIN Code visible.
        public void timerStart()
        {
            this.onConsole?.Invoke($"UI {this.Id} {this.Name} UI timerStart hasPinCode {this.hasPinCode}.");

            // Without a device default PIN no timer starts, so the UI stays unlocked.
            if (!this.hasPinCode) { return; }

            // The previous timer is disposed before replacement so at most one relock is pending.
            this._TimerPC()?.Dispose();
            this._TimerPC(new SOLNOTECTimer(this.timerStop, (int)this._PinCodeSeconds(), false, false));
            this._PantryCheckPCEnabled(true);
        }

        // Called to reset the timer of Pantry Check PIN Code visible.
        public void timerExtend()
        {
            this.onConsole?.Invoke($"UI {this.Id} {this.Name} UI timerExtend hasPinCode {this.hasPinCode} hasPinCodeTimer {this._PantryCheckPCEnabled()}.");

            // Extends only while a timer from timerStart is pending. After timerStop has run the
            // flag is false and this does nothing.
            if (!this.hasPinCode || !this._PantryCheckPCEnabled()) { return; }

            this._TimerPC()?.Dispose();
            this._TimerPC(new SOLNOTECTimer(this.timerStop, (int)this._PinCodeSeconds(), false, false));
        }

        // Called by timer initiated elapsed cycle for enable Pantry Check PIN Code visible.
        public void timerStop()
        {
            this.onConsole?.Invoke(this.Id + this.Name + " UI timerStop.");

            // The flag is cleared first so a timerExtend during relock cannot start a new timer.
            this._PantryCheckPCEnabled(false);
            this._TimerPC()?.Dispose();
            this.showPinCode();
        }

        // Called to remove any existing event and resets them, while providing the ability to replace the event name.
        // Devices should always use the default events, usecase is character devices like a receiver to 0001Solnotec01, 0001Solnotec02, 0001Solnotec03, etc.
        public override void establishEvents()
        {
            this.establishEvents("Device");
        }

        // Called to remove any existing event and resets them, while providing the ability to replace the event name.
        // Devices should always use the default events, usecase is character devices like a receiver to 0001Solnotec01, 0001Solnotec02, 0001Solnotec03, etc.
        public void establishEvents(string name)
        {
            this.onConsole?.Invoke($"UI {this.Id} {this.Name} UI establishEvents {name}");

            // These names must match the strings passed to raiseEvent in showPinCode and
            // hidePinCode.
            this.addEvent("EventPinLocked", name + " PIN Code.");
            this.addEvent("EventPinUnlocked", name + " PIN Code is unlocked.");
            this.hasEvent = true;
        }

        // Called from extension constructor.  Establishes available properties.  Define variables and functions as a property in Crestron Neo; use extension's "Prefix" to define group as a property or function.
        public override void establishProperties()
        {
            this.onConsole?.Invoke(this.Id + this.Name + " UI establishProperties.");
            // Root UI
            base.addProperty<bool>(this.prPCVisible);
            base.addProperty<bool>(this.prPCCVisible);
            base.addProperty<bool>(this.prPCUVisible);
            this._Keypad().establishProperties();
            this._ButtonView().establishProperties();
            this._ButtonCancel().establishProperties();
            this._ButtonUpdate().establishProperties();
            this._ButtonClear().establishProperties();
        }

        // Called from extension constructor.  Establishes available actions.  Define functions as a verb, something the device can do, in Crestron Neo; use extension's "Prefix" to define group as a property or function.
        public override void establishActions()
        {
            this.onConsole?.Invoke(this.Id + this.Name + " UI establishActions.");
            // Root
            this._Keypad().establishActions();
            this._ButtonView().establishActions();
            this._ButtonCancel().establishActions();
            this._ButtonUpdate().establishActions();
            this._ButtonClear().establishActions();
        }
        #endregion

        #region User Interface

        // Called by UI join from console to populate pin code entered.
        public override string createUI(int indent = 15)
        {
            this.onConsole?.Invoke($"UI {this.Id} {this.Name} UI createUI ({indent}).");

            // The outer group, shown by prPCVisible, holds the keypad and two button groups shown
            // by prPCCVisible and prPCUVisible. Group indents are fixed at 12 and 15 whatever
            // indent is passed.
            return CPLLCSDKUIX.uiControlGroupBegin(this.prPCVisible, 12) +
                this._Keypad().createUI(indent) +

                CPLLCSDKUIX.uiButtonGroupBegin(this.prPCCVisible, 15) +
                    this._ButtonView().createUI(indent + 3) +
                    this._ButtonCancel().createUI(indent + 3) +
                CPLLCSDKUIX.uiButtonGroupEnd(15) +

                CPLLCSDKUIX.uiButtonGroupBegin(this.prPCUVisible, 15) +
                    this._ButtonUpdate().createUI(indent + 3) +
                    this._ButtonClear().createUI(indent + 3) +
                CPLLCSDKUIX.uiButtonGroupEnd(15) +
                CPLLCSDKUIX.uiControlGroupEnd(12);
        }

        // Called to set join value.
        public override void initializeUI()
        {
            this.onConsole?.Invoke($"UI {this.Id} {this.Name} UI initializeUI hasPinCode({this.hasPinCode}).");

            // The first state is locked when a default PIN exists, otherwise unlocked. hidePinCode
            // then calls timerStart, which returns at once without a PIN.
            if (this.hasPinCode) { this.showPinCode(); }
            else { this.hidePinCode(); }

            this._Keypad().initializeUI();
            this._ButtonView().setButton("View", "ViewSingle");
            this._ButtonCancel().setButton("Cancel", "Error");
            this._ButtonUpdate().setButton("Clear", "Mode");
            this._ButtonClear().setButton("Delete", "Delete");

            this.uiInitialized = true;
        }

        // Called from panelCommmonSigChange to update join value with initialized variable when a change occures.  Reset flag after all devices call ui sigInitialized has changed.
        public override void updateUI(bool visible = true, bool enabled = true)
        {
            this.onConsole?.Invoke($"UI {this.Id} {this.Name} UI updateUI({visible}, {enabled}) is initilaized by child ({this.uiInitialized}).");

            // The first updateUI runs initializeUI, which can lock the UI through showPinCode.
            if (!this.uiInitialized) { this.initializeUI(); }

            this._Keypad().updateUI();
            this._ButtonView().updateUI();
            this._ButtonCancel().updateUI();
            this._ButtonUpdate().updateUI();
            this._ButtonClear().updateUI();
        }
        #endregion
    }
    #endregion
}
