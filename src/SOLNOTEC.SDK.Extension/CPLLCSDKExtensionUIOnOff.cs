/*
 * Drives a two-button on/off trigger on a smart object, with On using the given id and Off using
 * id + 1. The state is saved as a "true"/"false" string under the ioSave name and read back in
 * retrieveAttributes. Presses from either button or the Toggle sequence action go through
 * handleState. handleState stores the value, refreshes both buttons, notifies onValueChanged and
 * then raises the matching button's event; setValue only stores and refreshes.
 */
using System;
using SOLNOTEC.BaseClass;
using Crestron.DeviceDrivers.SDK.EntityModel;

namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKExtensionUIOnOff : CPLLCSDKExtensionUIBase
    {
        /// <summary>
        /// Consecutive smart object ids used: id for On, id + 1 for Off.
        /// </summary>
        public const int totalIDs = 2;
        
        /// <summary>
        /// Called with the new state after each handled press, but not after setValue.
        /// </summary>
        public Action<bool> onValueChanged;
        
        private bool mValue { get; set; }
        private CPLLCSDKUIXButton On { get; set; }
        private CPLLCSDKUIXButton Off { get; set; }
        private CPLLCSDKExtensionUIButton bOn { get; set; }
        private CPLLCSDKExtensionUIButton bOff { get; set; }

        /// <summary>
        /// The UI On/Off state `(false=Off, true=On)`
        /// </summary>
        public bool Value
        {
            get => mValue;
        }
        private void assignValue(bool b) => mValue = b;
        
        /// <summary>
        /// Supporting UI On/Off with standard feedback in ECS
        /// </summary>
        /// <param name="owner">The device wrapper</param>
        /// <param name="device">The device</param>
        /// <param name="settings">The SDK settings interface</param>
        /// <param name="id">The smart object id index</param>
        /// <param name="on">Disabled UI On Button</param>
        /// <param name="off">Disabled UI Off Button</param>
        public CPLLCSDKExtensionUIOnOff(ICPLLCOwner owner, SOLNOTECBaseDevice device, CPLLCSDKDeviceSettings settings, int id, CPLLCSDKUIXButton on, CPLLCSDKUIXButton off) : base()
        {
            Owner = owner;
            Device = device;
            Settings = settings;
            setType(Settings.coverType);
            instanceIndex = id;
            Prefix = "trigger";
            this.On = on;
            this.Off = off;
            bOn = new CPLLCSDKExtensionUIButton(Owner, Name, id, this.On);
            bOff = new CPLLCSDKExtensionUIButton(Owner, Name, (id + 1), this.Off);
        }
        
        /// <summary>
        /// Saved-attribute name: Name passed through CPLLCSDKUIX.uiRemoveSpaces, wrapped as
        /// "trigger…IO".
        /// </summary>
        public string ioSave
        {
            get => $"trigger{CPLLCSDKUIX.uiRemoveSpaces(Name)}IO";
        }
        
        /// <summary>
        /// Same string as ioSave, so the Toggle sequence action and the saved state share one name.
        /// </summary>
        private string actionName()
        {
            return $"trigger{CPLLCSDKUIX.uiRemoveSpaces(Name)}IO";
        }

        public override void Dispose()
        {
            onConsole?.Invoke($"{Id}:{Name}:Dispose");
            bOn?.Dispose();
            bOff?.Dispose();
        }

        /// <summary>
        /// Link the Attribute SOLNOTEC Device
        /// </summary>
        public override void Link(bool isTesting = false)
        {
            onConsole?.Invoke($"{Id}:{Name}:Link(isTesting={isTesting})");
            base.Link(isTesting);
            bOn.onConsole = forwardConsole;
            bOn.onException = onException;
            bOn.onButtonPressed = pressOn;
            
            bOff.onConsole = forwardConsole;
            bOff.onException = onException;
            bOff.onButtonPressed = pressOff;
        }

        /// <summary>
        /// Smart Object Attributes
        /// </summary>
        public override void establishAttributes()
        {
            onConsole?.Invoke($"{Id}:{Name}:establishAttributes");
            // The parameterless form defaults the saved state to "false" (off).
            establishAttributes("false");
        }
        
        /// <summary>
        /// Smart Object Attributes
        /// </summary>
        public void establishAttributes(string value)
        {
            onConsole?.Invoke($"{Id}:{Name}:establishAttributes:Value={value}");
            // Callers choose the saved default; retrieveAttributes treats any value other than
            // "true" as off.
            this.addSaved<string>(ioSave, value);
        }
        
        /// <summary>
        /// Retrieve Smart Object Attributes
        /// </summary>
        public override void retrieveAttributes()
        {
            assignValue(getSaved<string>(ioSave, "false") == "true");
            onConsole?.Invoke($"{Id}:{Name}:retrieveAttributes(Value={Value})");
        }

        /// <summary>
        /// Smart Object Properties
        /// </summary>
        public override void establishProperties()
        {
            onConsole?.Invoke($"{Id}:{Name}:establishProperties");
            bOn.establishProperties();
            bOff.establishProperties();
        }
        
        /// <summary>
        /// Smart Object Actions
        /// </summary>
        public override void establishActions()
        {
            onConsole?.Invoke($"{Id}:{Name}:establishActions");
            bOn.usePress = false;
            // The buttons get no press actions of their own here; a Toggle sequence action is
            // added below.
            bOn.triggerOnPress = false;
            bOn.establishActions();
            
            bOff.usePress = false;
            bOff.triggerOnPress = false;
            bOff.establishActions();

            addSequenceAction(actionName(),
                CPLLCSDKExtensionUIBase.friendlyName(Name, "Toggle"), pressToggle);
        }

        /// <summary>
        /// Handle a UI Button Press
        /// </summary>
        protected virtual void handleState(bool state)
        {
            try
            {
                onConsole?.Invoke($"{Id}:{Name}:handleState({state})");
                // An inactive control ignores state changes entirely, including the save.
                if (!isActive) return;
                using (Owner.Base.PropertyChangeTracker.StartBatchedUpdate(false))
                {
                    storeValue(state);
                    updateUI(true, true);
                    onValueChanged?.Invoke(Value);
                }
                
                // The event is raised after the batched update, from the button that matches the
                // new state, even when the state did not change.
                if (Value) bOn.triggerEvent(); else bOff.triggerEvent();
            }
            catch (Exception e)
            {
                onException?.Invoke($"{Id}:{Name}:handleState()", e);
            }
        }
        
        /// <summary>
        /// Display the UI On/Off Buttons based on a Saved State
        /// </summary>
        /// <param name="state">The UI State to show, on being true</param>
        public void setValue(bool state)
        {
            onConsole?.Invoke($"{Id}:{Name}:setValue({state})");
            // Updates the state without onValueChanged or button events.
            storeValue(state);
            updateUI(true, true);
        }

        /// <summary>
        /// Set and save the UI On/Off State
        /// </summary>
        private void storeValue(bool b)
        {
            onConsole?.Invoke($"{Id}:{Name}:storeValue({b})");
            assignValue(b);
            this.storeSaved<string>(ioSave, Value ? "true" : "false");
        }
        
        /// <summary>
        /// Smart Object Events
        /// </summary>
        public override void establishEvents()
        {
            onConsole?.Invoke($"{Id}:{Name}:establishEvents");
            bOn.establishEvents();
            bOff.establishEvents();
        }
        
        /// <summary>
        /// Create ECS UI for On/Off
        /// </summary>
        public override string createUI(int indent = 15)
        {
            onConsole?.Invoke($"{Id}:{Name}:createUI(indent={indent})");
            return (CPLLCSDKUIX.uiButtonGroupBegin(indent) +
                    bOn.createUI(indent + 3) +
                    bOff.createUI(indent + 3) +
                    CPLLCSDKUIX.uiButtonGroupEnd(indent));
        }
        
        /// <summary>
        /// Initialize ECS UI
        /// </summary>
        public override void initializeUI()
        {
            onConsole?.Invoke($"{Id}:{Name}:initializeUI(Value={Value})");
            // The second argument is "On" or "Off" and flips with Value, and the Off button always
            // gets the opposite of the On button.
            bOn.setButton(On.text, Value ? "On" : "Off");
            bOff.setButton(Off.text, Value ? "Off" : "On");
        }
        
        /// <summary>
        /// Update ECS UI with current state
        /// </summary>
        public override void updateUI(bool visible = true, bool enabled = true)
        {
            onConsole?.Invoke($"{Id}:{Name}:updateUI(Value={Value})");
            // Only the button that would change the state is enabled: On while off, Off while on.
            bOn.updateUI(On.text, Value ? "On" : "Off", visible, !Value);
            bOff.updateUI(Off.text, Value ? "Off" : "On", visible, Value);
        }

        private void pressOn()
        {
            handleState(true);
        }

        private void pressOff()
        {
            handleState(false);
        }
        
        private void pressToggle()
        {
            handleState(!Value);
        }
    }
}
