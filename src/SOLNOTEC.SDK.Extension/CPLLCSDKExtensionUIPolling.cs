#region	Using Statement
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
    /// Exposes the feedback polling interval as a device attribute and runs a SOLNOTECPolling timer
    /// whose timeouts are forwarded to onPollingTriggered.
    /// </summary>
    public class CPLLCSDKExtensionUIPolling : CPLLCSDKExtensionUIBase
    {
        #region	Constants
        public const int totalIDs = 1;
        #endregion

        #region	Constructors
        public CPLLCSDKExtensionUIPolling(ICPLLCOwner owner, SOLNOTECBaseDevice device, CPLLCSDKDeviceSettings settings, int id)
        {
            this.Owner = owner;
            this.Device = device;
            this.Settings = settings;
            // Settings may be null here because of the null-conditional; the prompts extension
            // instead requires a non-null settings.
            this.setType(settings?.coverType);
            this.instanceIndex = id;

            this.Prefix = "PL";
        }
        #endregion

        #region	Properties
        #region	Object Access
        /// <summary>
        /// Created with the instance so Link, startPolling and stopPolling always find a timer;
        /// Dispose still guards with a null check.
        /// </summary>
        private SOLNOTECPolling _pollingDevice = new SOLNOTECPolling();
        SOLNOTECPolling _PollingDevice()
        {
            return this._pollingDevice;
        }
        void _PollingDevice(SOLNOTECPolling b) { this._pollingDevice = b; }
        #endregion
        #endregion

        #region	Variables

        /// <summary>
        /// Attribute name keyed on Type; for a Type of "A" it is "DeviceATime".
        /// </summary>
        string attrT()
        {
            return string.Format("Device{0}Time", this.Type);
        }
        #endregion

        #region	PRIVATE / PUBLIC Methods

        // Called when unloading the extension.
        public override void Dispose()
        {
            this.onConsole?.Invoke(this.Id + this.Name + " is being disposed.");

            this._PollingDevice()?.Dispose();
        }

        // Called from extension constructor.  Provides access to initalized device class and child extensions.
        public override void Link(bool isTesting = false)
        {
            this.onConsole?.Invoke($"UI {this.Id} {this.Name} UI Link({isTesting}).");

            base.Link(isTesting);

            // Handlers are assigned, not chained, so a second Link replaces them, and Link must
            // run before startPolling for timeouts to reach _pollingTriggered.
            this._PollingDevice().onException = this.onException;
            this._PollingDevice().onTimedout = this._pollingTriggered;
        }

        // Called from extension constructor.  Establishes available attributes.  Should only have one per attribute connect to the panel.  Do not store.  Reuse the function for retrieving the value by reference.  Attribute setter / getter; use extension's "Prefix" to define group as a property or function.
        public override void establishAttributes()
        {
            this.onConsole?.Invoke($"UI {this.Id} {this.Name} UI establishAttributes poll_seconds({this.Device.pollingSeconds}) poll_min({this.Device.pollingMin}) poll_max({this.Device.pollingMax}).");

            // Device attributes; use this.Device.nd.<variable_type>() for persistance.

            this.Owner.nd.addNumber(this.attrT(), "VIDEO", "Rate in seconds between feedback polling.", this.Device.pollingSeconds, this.Device.pollingMin, this.Device.pollingMax, true, false);
        }

        // Called from extension constructor.  Retrieves updated attributes from cldbServer. Use once per board per attribute.  Use variables; attribute setter / getter; use extension's "Prefix" to define group as a property or function.
        public override void retrieveAttributes()
        {
            this.onConsole?.Invoke(this.Id + this.Name + " UI retrieveAttributes.");

            // Device attributes; use this.Device.nd.<variable_type>() for persistance.

            this.Device.pollingSeconds = (int)this.Owner.nd.getLong(this.attrT());

        }

        // Called from extension constructor.  Establishes available properties.  Define variables and functions as a property in Crestron Neo; use extension's "Prefix" to define group as a property or function.
        public override void establishProperties()
        {
            this.onConsole?.Invoke(this.Id + this.Name + " UI establishProperties.");
            // Do not add action to the default property category.
        }

        public void startPolling()
        {
            this.onConsole?.Invoke($"UI {this.Id} {this.Name} Start Polling {this.Device.pollingSeconds}.");
            // Stopping first makes a repeated call restart with the current interval; an interval
            // of zero or less leaves polling stopped.
            this._PollingDevice().Stop();
            if (this.Device.pollingSeconds > 0) { this._PollingDevice().Start(this.Device.pollingSeconds); }
        }

        public void stopPolling()
        {
            this.onConsole?.Invoke(this.Id + this.Name + " Stop Polling.");
            this._PollingDevice().Stop();
        }

        /// <summary>
        /// Raised on every timer timeout; it may be left null.
        /// </summary>
        public Action onPollingTriggered;
        private void _pollingTriggered()
        {
            this.onConsole?.Invoke(this.Id + this.Name + " Polling Triggered.");
            this.onPollingTriggered?.Invoke();
        }
        #endregion
    }
    #endregion
}
