using System;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.SDK.EntityModel.Attributes;
using SOLNOTEC.SDK.Extension;
using SOLNOTEC.SDK.Platform.Interfaces;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;
using SOLNOTEC.SDK.Definitions;

namespace SOLNOTEC.SDK.Platform
{
    /// <summary>
    /// Extension Enbedding Class.
    /// </summary>
    public partial class CPLLCSDKPlatformExtension : CPLLCSDKExtensionBase, IPlatformDevice, IPlatformExtension, IDisposable
    {
        #region Instantance

        /// <summary>
        /// Event for Console
        /// </summary>
        public event sendString onExtensionConsole;

        /// <summary>
        /// Event for Exceptions
        /// </summary>
        public event sendException onExtensionException;

        /// <summary>
        /// Parent
        /// </summary>
        internal CPLLCSDKPlatform owner { get; set; }

        /// <summary>
        /// Inherit CPLLCSDKExtensionBase base class for preconfigured use.
        /// </summary>
        protected CPLLCSDKPlatformExtension(CPLLCSDKPlatform owner, string id) : 
            base(owner._creationArgs, owner._driverResources, id)
        {
            // Error Catch
            try
            {
                // Parent
                this.owner = owner;

                // Notification
                onConsole = x => onExtensionConsole?.Invoke(x);

                // Settings
                Settings.isExtension = false;

                // License
                base.isLicensed = true;

                // State
                isEnabled = true;
            }
            catch (Exception ex)
            {
                // Exception
                onException("[solnotec][platform][construct]", ex);
            }
        }

        /// <summary>
        /// Which Category we are representing for UX.
        /// This drives the UX visibility on the User App.
        /// </summary>
        public DeviceUxCategory UxCategory { get; set; }

        #endregion

        #region Overrides

        /// <summary>
        /// On Exception
        /// </summary>
        public override void onException(string area, Exception ex)
        {
            // Notify
            onExtensionException?.Invoke(area, ex);
        }

        /// <summary>
        /// Updates Entity
        /// </summary>
        public virtual void Update()
        {
            // Update
            onUpdate();
        }

        /// <summary>
        /// Establish Platform Linkage to the local driver
        /// </summary>
        public virtual void Link()
        {
        }

        /// <summary>
        /// Comand/Interaction
        /// </summary>
        public virtual void Trigger(string user)
        {
        }

        /// <summary>
        /// Command Driver
        /// </summary>
        public virtual void updateDevice(SOLNOTECBaseDevice device)
        {
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// On Debuggging State Change
        /// </summary>
        public virtual void onDebuggingStateChange(bool state)
        {
            // Override Testing
            isTesting = state;
            // Both the extension's own flag and the Settings copy are set, so code reading either
            // sees the same debugging state. Setting only one would leave them out of step.
            // Overrides that skip the base call must set both themselves.
            Settings.isTesting = state;
        }

        /// <summary>
        /// On Platform Disconnect
        /// </summary>
        public virtual void onPlatformDisconnect()
        {
            // Polling stops when the platform disconnects. An override that replaces this without
            // calling the base keeps polling after the disconnect.
            stopPolling();
        }

        /// <summary>
        /// On License State Change
        /// </summary>
        public void onLicenseStateChanged(bool state)
        {
            // Notification
            onConsole?.Invoke("[solnotec][extension] license changed: " + state);

            // Store
            isLicensed = state;

            // Check
            if (isLicensed == false)
                onLicenseExpired();

            // Licensed
            else onIsLicensed();
        }

        #endregion
    }
}
