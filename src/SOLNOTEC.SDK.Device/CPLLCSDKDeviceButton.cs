/*
 * Runs a single button device inside a Crestron driver SDK extension by composing a screen helper,
 * an optional enable/disable helper and a button helper, and forwarding each lifecycle call to
 * them. The constructor builds the helpers from the owner's settings. The establish methods
 * register attributes, properties, actions and events with the owner, and Link wires the logging
 * and exception callbacks before pushing the first UI. Property writes go through the owner's
 * batched change tracker. The string properties cast in enableDisableUI and updateUIInitialize are
 * created in establishProperties, so that method must run before Link or any UI update.
 */
using System;
using System.Collections.Generic;

using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.SDK.View;
using Crestron.DeviceDrivers.SDK.EntityModel.Controller;
using Crestron.DeviceDrivers.EntityModel.Data;

using SOLNOTEC.Standard.Extension;
using SOLNOTEC.SDK.Extension;
using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.Device
{
    public class CPLLCSDKDeviceButton : ICPLLCDevice, ICPLLCDeviceExtension, IDisposable
    {
        /// <summary>
        /// Backing store for onConsole; it is handed straight to the helpers in Link, so they
        /// receive it even when the getter would return null.
        /// </summary>
        Action<string> _onConsole;
        public Action<string, Exception> onException;
        /// <summary>
        /// Invoked inside establishAttributes after the helpers, between beginExtension and
        /// endExtension, so a caller's extra attributes join the same configuration batch.
        /// </summary>
        public Action addAttributes;

        internal CPLLCSDKExtensionUIScreen uiScreen;
        internal CPLLCSDKExtensionUIEnableDisable uiEnableDisable;
        internal CPLLCSDKExtensionUIButton uiButton;

        internal CPLLCSDKUIXButton settings;
        internal SOLNOTECButtonDevice Device;
        internal ICPLLCOwner owner { get; set; }
        internal CPLLCSDKDeviceSettings settingsDevice { get; set; }

        bool _isInitialized = false;

        public CPLLCSDKDeviceButton(ICPLLCOwner owner, SOLNOTECButtonDevice device)
        {
            try
            {
                this.Device = device;
                this.owner = owner;
                this.settingsDevice = owner.Settings;

                this.settings = CPLLCSDKUIX.closeButton(this.settingsDevice);
                this.settings.id = String.Empty;

                // The enable/disable helper exists only when the settings ask for it; every later
                // use is null-conditional or null-checked.
                if(this.settingsDevice.hasEnableDisable)
                {
                    this.uiEnableDisable = new CPLLCSDKExtensionUIEnableDisable(this.owner, "0", 0);
                }

                this.uiScreen = new CPLLCSDKExtensionUIScreen(this.owner, this.Device, this.settingsDevice, 10);
                this.uiButton = new CPLLCSDKExtensionUIButton(this.owner, null, 30, this.settings);
            }
            catch (Exception e)
            {
                onException?.Invoke("CPLLCSDKDeviceButton(" + Device.Name + ") Constructor Exception", e);
            }
        }

        public Action<string> onConsole
        {
            get
            {
                // Logging is suppressed only when an owner exists and is not testing. With a null
                // owner, owner?.isTesting is null, "?? true" yields true and the negation is
                // false, so _onConsole is still returned.
                if (!(this.owner?.isTesting ?? true))
                    return null;

                return _onConsole;
            }
            set
            {
                _onConsole = value;
            }
        }

        /// <summary>
        /// Helpers are disposed null-conditionally because uiEnableDisable may never have been
        /// created; event subscriptions made in Link are not removed here.
        /// </summary>
        public void Dispose()
        {
            this.uiEnableDisable?.Dispose();
            this.uiScreen?.Dispose();
            this.uiButton?.Dispose();
        }

        public void Link()
        {
            try
            {
                onConsole?.Invoke($"SOLNOTECDeviceButton({this.Device.Name}) - {nameof(Link)} isTesting = {this.settingsDevice.isTesting}");

                if(this.uiEnableDisable != null)
                {
                    this.uiEnableDisable.onConsole = this._onConsole;
                    // "+=" combines the delegate's value at this moment, so an onException handler
                    // assigned after Link is not seen by the helpers.
                    this.uiEnableDisable.onException += this.onException;
                    this.uiEnableDisable.onValueChanged += this.uiEnableDisable_onValueChanged;
                }
                else
                {
                    // Without an enable/disable helper the UI is permanently in the enabled state,
                    // showing the full markup and the button text.
                    this.enableDisableUI(true);
                }

                this.uiScreen.onConsole = this._onConsole;
                this.uiScreen.onException += this.onException;

                this.uiButton.onConsole = this._onConsole;
                this.uiButton.onException += this.onException;
                this.uiButton.Link(this.settingsDevice.isTesting);

                // Initialization runs first so that icon, cover type and helper state are set, and
                // owner.isInitialized becomes true, before updateUI's gate is evaluated.
                updateUIInitialize();
                updateUI();
            }
            catch (Exception e)
            {
                onException?.Invoke("CPLLCSDKDeviceButton(" + Device.Name + ") Link Exception", e);
            }
        }

        public void licenseStateChanged(bool state)
        {
            
        }

        public void establishAttributes(DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func)
        {
            try
            {
                onConsole?.Invoke($"SOLNOTECDeviceButton({this.Device.Name}) - {nameof(establishAttributes)} isTesting = {this.owner.isTesting} hasUi = {this.settingsDevice.hasUi}");
                // Helpers add their attributes only between beginExtension and endExtension;
                // endExtension then applies the collected values through func.
                this.owner.beginExtension(true, false);
                this.uiScreen?.establishAttributes();
                this.uiButton?.establishAttributes();
                this.uiEnableDisable?.establishAttributes();
                addAttributes?.Invoke();
                this.owner.endExtension(func);
            }
            catch (Exception e)
            {
                onException?.Invoke("CPLLCSDKDeviceButton(" + Device.Name + ") establishAttributes Exception", e);
            }
        }

        public void RetrieveAttributes()
        {
            onConsole?.Invoke("CPLLCSDKDeviceButton(" + Device.Name + ") - " + $"{nameof(RetrieveAttributes)}");

            this.uiScreen?.retrieveAttributes();
            this.uiButton?.retrieveAttributes();
            this.uiEnableDisable?.retrieveAttributes();

            // After the stored values are read back, the saved enable/disable state is applied, so
            // a device stored as disabled comes up hidden.
            if(this.uiEnableDisable != null)
            {
                this.enableDisableUI(this.uiEnableDisable.State);
            }
        }

        public void establishProperties()
        {
            try
            {
                onConsole?.Invoke("CPLLCSDKDeviceButton(" + Device.Name + ") - " + $"{nameof(establishProperties)}");

                // Base UI and main properties are registered before the button-specific ones
                // below.
                this.owner.Base.establishPropertiesUI();
                this.owner.Base.establishPropertiesMain();
                // These string properties start with null values and are filled later by
                // enableDisableUI and updateUIInitialize, which cast them back to
                // SOLNOTECProperty<string>.
                foreach (string name in new[] { SOLNOTECDriverProperty.UI, SOLNOTECDriverProperty.VISIBLE, SOLNOTECDriverProperty.CURRENTTEXT, SOLNOTECDriverProperty.PARENT_CURRENTTEXT, SOLNOTECDriverProperty.ICONCLOSE, SOLNOTECDriverProperty.COVERTYPE })
                    this.owner.Properties[name] = new SOLNOTECProperty<string>(this.owner, name, null, null, null, null, false, true, false, null, null);

                // The bool visibility property is the only one given an initial value here,
                // starting as true.
                this.owner.Properties[SOLNOTECDriverProperty.CPLLCSDK_VISIBLE] = new SOLNOTECProperty<bool>(this.owner, SOLNOTECDriverProperty.CPLLCSDK_VISIBLE, null, null, null, null, false, true, false, null, null)
                {
                    Value = true
                };

                this.uiEnableDisable?.establishProperties();
                this.uiButton?.establishProperties();
            }
            catch (Exception e)
            {
                onException?.Invoke("CPLLCSDKDeviceButton(" + Device.Name + ") - " + $"{nameof(establishProperties)}", e);
            }
        }

        public void establishActions()
        {
            onConsole?.Invoke("CPLLCSDKDeviceButton(" + Device.Name + ") - " + $"{nameof(establishActions)}");

            this.uiEnableDisable?.establishActions();
            this.uiButton?.establishActions();

            // Any execution of the "Trigger" UI action ends in uiButton.triggerEvent through
            // TriggerUI_onExecuted.
            SOLNOTECAction.UI(this.owner, "Trigger").onExecuted += TriggerUI_onExecuted;
        }

        public void establishEvents()
        {
            try
            {
                onConsole?.Invoke("CPLLCSDKDeviceButton(" + Device.Name + ") - " + $"{nameof(establishEvents)}");

                this.uiEnableDisable?.establishEvents();

                // When events are off, the enable/disable helper's events are still registered;
                // only the button's events are skipped.
                if (!this.settingsDevice.hasEvents)
                    return;

                this.uiButton?.establishEvents();
            }
            catch (Exception e)
            {
                onException?.Invoke("CPLLCSDKDeviceButton(" + Device.Name + ") - " + $"{nameof(establishEvents)}", e);
            }
        }

        public void triggerEvent()
        {
            onConsole?.Invoke("CPLLCSDKDeviceButton(" + Device.Name + ") - " + $"{nameof(triggerEvent)}");

            this.uiButton?.triggerEvent();
        }

        public void handleInitialization()
        {
            try
            {
                onConsole?.Invoke("CPLLCSDKDeviceButton(" + Device.Name + ") - " + $"{nameof(handleInitialization)}");
            }
            catch (Exception e)
            {
                onException?.Invoke("CPLLCSDKDeviceButton(" + Device.Name + ") - " + $"{nameof(handleInitialization)}", e);
            }
        }

        /// <summary>
        /// Not wrapped in try, so a missing or wrongly typed property surfaces to the caller. For
        /// example, state false writes uiColor() markup, aria-hidden="true" and "--" as both texts,
        /// while state true writes combinedUI() markup, an empty visibility string and the button's
        /// current text.
        /// </summary>
        public void enableDisableUI(bool state)
        {
            onConsole?.Invoke("CPLLCSDKDeviceButton(" + Device.Name + ") - " + $"{nameof(enableDisableUI)}");

            string ui = state ? combinedUI() : uiColor();
            string visible = state ? String.Empty : "aria-hidden=\"true\"";
            // Reads uiButton without a null check, unlike the other uses of that helper.
            string text = state ? this.uiButton.Value.text : "--";
            
            // All four writes share one batched update, so listeners see the enabled or disabled
            // state change as one set.
            using (owner.Base.PropertyChangeTracker.StartBatchedUpdate(false))
            {
                ((SOLNOTECProperty<string>)owner.Properties[SOLNOTECDriverProperty.UI]).Value = ui;
                ((SOLNOTECProperty<string>)owner.Properties[SOLNOTECDriverProperty.VISIBLE]).Value = visible;
                ((SOLNOTECProperty<string>)owner.Properties[SOLNOTECDriverProperty.CURRENTTEXT]).Value = text;
                ((SOLNOTECProperty<string>)owner.Properties[SOLNOTECDriverProperty.PARENT_CURRENTTEXT]).Value = text;
            }

            onConsole?.Invoke($"{nameof(enableDisableUI)}(" + ui + ")");
        }

        /// <summary>
        /// Builds the enabled page: a header shaped by the home, room, click, tile-only and pin
        /// flags, then a page holding one control group that wraps the button's markup. If uiButton
        /// is null, the "?." yields null, which C# string concatenation treats as empty, leaving an
        /// empty group.
        /// </summary>
        string combinedUI()
        {
            onConsole?.Invoke($"CPLLCSDKDeviceButton({this.Device.Name}) - {nameof(combinedUI)} settingsPage = {this.settingsDevice.hasHome}, settingsRoom = {this.settingsDevice.hasRoom}, settingsClick = {this.settingsDevice.hasClick}, settingTileOnly = {this.settingsDevice.hasTileOnly}, hasPin = {this.settingsDevice.hasPin}");

            return CPLLCSDKUIX.uiHeader(this.settingsDevice.hasHome, this.settingsDevice.hasRoom, this.settingsDevice.hasClick, this.settingsDevice.hasTileOnly, this.settingsDevice.hasPin)
                + CPLLCSDKUIX.uiPageBegin("UxContent hasPulseEffect", true)
                + CPLLCSDKUIX.uiControlGroupBegin("flexContainer flexJustifyCenter flexAlignMiddle UxSpinout", 12)
                + this.uiButton?.createUI(15)
                + CPLLCSDKUIX.uiControlGroupEnd(12)
                + CPLLCSDKUIX.uiPageEnd()
                + CPLLCSDKUIX.uiFooter(String.Empty);
        }

        /// <summary>
        /// Builds the disabled page: a header using only the home and room flags and an empty
        /// content page with no control group.
        /// </summary>
        string uiColor()
        {
            onConsole?.Invoke("CPLLCSDKDeviceButton(" + Device.Name + ") - " + $"{nameof(uiColor)}");

            return CPLLCSDKUIX.uiHeader(this.settingsDevice.hasHome, this.settingsDevice.hasRoom)
                + CPLLCSDKUIX.uiPageBegin("UxContent hasPulseEffect", true)
                + CPLLCSDKUIX.uiPageEnd()
                + CPLLCSDKUIX.uiFooter(String.Empty);
        }

        public void update()
        {
            try
            {
                onConsole?.Invoke("CPLLCSDKDeviceButton(" + Device.Name + ") - " + $"{nameof(update)}");

                updateUI();
            }
            catch (Exception e)
            {
                onException?.Invoke("CPLLCSDKDeviceButton(" + Device.Name + ") - " + $"{nameof(update)}", e);
            }
        }

        /// <summary>
        /// Sets the close icon and cover type, and lets the helpers initialize inside the same
        /// batch. The owner is marked initialized only after the batch closes.
        /// </summary>
        public void updateUIInitialize()
        {
            using (owner.Base.PropertyChangeTracker.StartBatchedUpdate(false))
            {
                ((SOLNOTECProperty<string>)owner.Properties[SOLNOTECDriverProperty.ICONCLOSE]).Value = this.settingsDevice.iconClose;
                ((SOLNOTECProperty<string>)owner.Properties[SOLNOTECDriverProperty.COVERTYPE]).Value = this.settingsDevice.coverType;

                this.uiEnableDisable?.initializeUI();
                this.uiButton?.initializeUI();
            }

            this.owner.isInitialized = true;
        }

        public void updateUI()
        {
            try
            {
                onConsole?.Invoke($"CPLLCSDKDeviceButton({this.Device.Name}) _hasError = {this.owner.Base._hasError} initializing = {this.owner.initializing} isLicensed = {this.owner.isLicensed} isEnabled = {this.owner.isEnabled} isOn = {this.Device.isOn}");

                // No UI is pushed while the base reports an error, the owner is still initializing
                // or the license is missing; isEnabled is logged but does not gate anything.
                if (this.owner.Base._hasError || this.owner.initializing || !this.owner.isLicensed)
                    return;

                // Covers a call that arrives before updateUIInitialize has marked the owner
                // initialized, such as an update issued before Link.
                if (!this.owner.isInitialized)
                {
                    updateUIInitialize();
                }

                onConsole?.Invoke("CPLLCSDKDeviceButton(" + Device.Name + ") - " + $"{nameof(updateUI)}(" + this.settingsDevice.uiCloseFeedback + ", " + this.settingsDevice.uiOpenFeedback);

                using (owner.Base.PropertyChangeTracker.StartBatchedUpdate(false))
                {
                    // Only the button helper refreshes here; the screen and enable/disable helpers
                    // are not touched on a routine update.
                    this.uiButton?.updateUI(true, true);
                }
            }
            catch (Exception e)
            {
                onException?.Invoke("CPLLCSDKDeviceButton(" + Device.Name + ") - " + $"{nameof(update)} Exception", e);
            }
        }

        /// <summary>
        /// Raised by the enable/disable helper, subscribed in Link; it re-renders the four UI
        /// properties for the new state.
        /// </summary>
        private void uiEnableDisable_onValueChanged(bool state)
        {
            onConsole?.Invoke("CPLLCSDKDeviceButton(" + Device.Name + ") - " + $"{nameof(uiEnableDisable_onValueChanged)}(" + state + ")");

            enableDisableUI(state);
        }

        /// <summary>
        /// The action name and parameters are ignored, so every execution fires the button event.
        /// </summary>
        private void TriggerUI_onExecuted(string action, IDictionary<string, DriverEntityValue> parameters)
        {
            onConsole?.Invoke("CPLLCSDKDeviceButton(" + Device.Name + ") - " + $"{nameof(TriggerUI_onExecuted)}");

            triggerEvent();
        }
    }
}
