using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Crestron.SimplSharp;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.SDK.EntityModel.Attributes;
using SOLNOTEC.SDK.Extension;
using SOLNOTEC.SDK.Platform.Interfaces;
using SOLNOTEC.BaseClass;
using SOLNOTEC.License;
using SOLNOTEC.SDK.Definitions;
using SOLNOTEC.Support;

namespace SOLNOTEC.SDK.Platform
{
    /// <summary>
    /// This is the Platform Driver Manager in the SDK for Managing linkages to Third Party devices.
    /// </summary>
    public partial class CPLLCSDKPlatform : ReflectedAttributeDriverEntity, IPlatform, ICPLLCConfigurable
    {
        #region Events

        /// <summary>
        /// Event for license state
        /// </summary>
        public event sendBool onPlatformLicense;

        /// <summary>
        /// Event for debugging state
        /// </summary>
        public event sendBool onPlatformDebug;

        /// <summary>
        /// Event for Disconnects
        /// </summary>
        public event sendNothing onPlatformDisconnect;

        #endregion

        #region Members

        /// <summary>
        /// License Key
        /// </summary>
        internal LicenseKey licensekey { get; set; } = new LicenseKey(Assembly.GetExecutingAssembly(), 7200);

        /// <summary>
        /// SOLNOTEC Logging File
        /// </summary>
        internal SOLNOTECLogger msClassLogs { get; set; } = new SOLNOTECLogger();

        /// <summary>
        /// Debugging
        /// </summary>
        internal bool testing { get; set; } = false;

        /// <summary>
        /// Controllers
        /// </summary>
        internal List<ConfigurableDriverEntity> _controllers { get; set; } = new List<ConfigurableDriverEntity>();

        /// <summary>
        /// Removed Controllers
        /// </summary>
        internal List<string> _removed { get; set; } = new List<string>();

        /// <summary>
        /// Paired Platform Devices
        /// </summary>
        internal Dictionary<string, IPlatformExtension> _paired { get; set; } = new Dictionary<string, IPlatformExtension>();

        /// <summary>
        /// Configuration Controller
        /// </summary>
        public DataDrivenConfigurationController ConfigurationController { get; set; }

        /// <summary>
        /// Module Prefix
        /// </summary>
        internal string _prefix { get; set; }

        /// <summary>
        /// License ID
        /// </summary>
        internal string _licenseid { get; set; }

        /// <summary>
        /// Boxname
        /// </summary>
        internal string _boxname { get; set; }

        /// <summary>
        /// Configurations
        /// </summary>
        internal Dictionary<string, ICPLLCAttribute> _cplconfigs { get; set; } = new Dictionary<string, ICPLLCAttribute>();

        /// <summary>
        /// Driver Creation Arguments
        /// </summary>
        internal DriverControllerCreationArgs _creationArgs { get; set; }

        /// <summary>
        /// Implementation Resources
        /// </summary>
        internal DriverImplementationResources _driverResources { get; set; }

        /// <summary>
        /// Configuration Arguments
        /// </summary>
        internal DataDrivenConfigurationControllerArgs _dataArgs { get; set; }

        /// <summary>
        /// Configuration IO Handler
        /// </summary>
        internal CPLLCIO _config { get; set; }

        /// <summary>
        /// Configuration Errors
        /// </summary>
        internal Dictionary<string, string> _configErrors { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// Debugging File
        /// </summary>
        internal SOLNOTECFileFlag _debug { get; set; }

        /// <summary>
        /// Suppress File
        /// </summary>
        internal SOLNOTECFileFlag _suppress { get; set; }

        /// <summary>
        /// File Debugging State
        /// </summary>
        internal bool _debugFile { get; set; } = false;

        /// <summary>
        /// Driver Version
        /// </summary>
        internal string _driverversion { get; set; } = "1.0.0";

        /// <summary>
        /// Base Device
        /// </summary>
        public SOLNOTECBaseDevice Device { get; set; }

        /// <summary>
        /// Driver Directory
        /// </summary>
        public string Directory { get; set; }

        /// <summary>
        /// Type
        /// </summary>
        public DriverEntityTransportTxChannel Transport { get; private set; }

        /// <summary>
        /// Managed Devices
        /// </summary>
        private IDictionary<string, PlatformManagedDevice> _currentManagedDevices =
            new Dictionary<string, PlatformManagedDevice>();

        /// <summary>
        /// Managed Devices
        /// </summary>
        [EntityProperty(Id = "platform:managedDevices")]
        public IDictionary<string, PlatformManagedDevice> ManagedDevices
        {
            // Setting this replaces the whole map. establishPairedDevice adds entries with Add, so
            // a repeated ControllerId throws.
            get { return _currentManagedDevices; }
            set { _currentManagedDevices = value; }
        }

        #endregion

        /// <summary>
        /// Starts the Platform Driver
        /// </summary>
        public CPLLCSDKPlatform(DriverControllerCreationArgs args, DriverImplementationResources resources,
            SOLNOTECBaseDevice device, string module, string licenseID) : base("platform")
        {
            // Creation Arguments
            _creationArgs = args;

            // Driver Resources
            _driverResources = resources;

            // Software Device
            this.Device = device;

            // Module
            _prefix = module;

            // License
            _licenseid = licenseID;

            // Handlers
            toConsole = x => msClassLogs.Log(x);

            // State
            testing = CPLLCIO.isTesting();

            // Debugging
            if (this.testing)
            {
                // Logging starts here only if testing is on at construction; handleDebug can start
                // it later.
                msClassLogs.Start();

                // handleDebug keeps this handler, because it assigns one only when displayMessage
                // is null.
                msClassLogs.displayMessage = x =>
                {
                    CrestronConsole.PrintLine(_prefix + "[" + x);
                };
            }

            // Notification
            onConsole?.Invoke("[solnotec][driver] Testing " + testing);

            // Establish Licensing
            establishLicense();

            // Establish Debugging
            establishDebugging();

            // Establish Controller
            _dataArgs = DataDrivenConfigurationControllerArgs.FromResources(_creationArgs,
                _driverResources, base.ControllerId);

            // Store Directory
            Directory = args.DriverDataDirectoryPath;
        }

        #region Management

        /// <summary>
        /// Handles debugging on the driver
        /// </summary>
        protected void establishDebugging()
        {
            // Module Name
            var driverName = Assembly.GetExecutingAssembly().GetName().Name;

            // File Debugging
            _debugFile = testing;

            // Debugging
            _driverversion = SOLNOTECLicenseFiles.driverVersion(Assembly.GetExecutingAssembly());

            // Set Version
            if (_driverversion == string.Empty)
                _driverversion = "1.0.0";

            // Notification
            onConsole?.Invoke("[solnotec] Driver: " + driverName);

            // Notification
            if (_debugFile)
                CrestronConsole.PrintLine(_prefix + "[" + _driverversion + "][Debugging] Enabled");

            // Setup
            _debug = new SOLNOTECFileFlag("general", driverName);
            // The debug flag is named after this assembly, while the suppress flag has one fixed
            // name. A change to either flag reruns handleDebug. It enables debugging when the
            // testing state or the debug flag is set and the suppress flag is not, and acts only
            // on a real change. For example, testing off, debug flag set and suppress flag set
            // gives disabled.
            _suppress = new SOLNOTECFileFlag("general", "SuppressSOLNOTECDebugging");

            // Observe both flags
            foreach (var flag in new SOLNOTECFileFlag[]
            {
                _debug,
                _suppress
            })
            {
                // Errors
                flag.onException = onException;

                // On Change
                flag.onChanged = (state) => handleDebug();

                // Start
                flag.Start();
            }
        }

        /// <summary>
        /// Handle multiple flags for debugging
        /// </summary>
        protected virtual void handleDebug()
        {
            // Notification
            onConsole?.Invoke("[solnotec] Debugging");

            // Establish State
            var state = (_debugFile || _debug?.isSet == true) && _suppress?.isSet != true;

            // Check State
            if (state == testing)
                return;

            // Notification
            CrestronConsole.PrintLine(_prefix + "[" + _driverversion + "][Platform][Debugging] State " +
            (state == true ? "Enabled" : "Disabled"));

            // Store State
            testing = state;

            // Set State
            if (state == true)
            {
                // Logging
                msClassLogs.Start();

                // Handler
                if (msClassLogs.displayMessage == null)
                    msClassLogs.displayMessage = x => CrestronConsole.PrintLine(_prefix + "[" + x);
            }

            // Update
            if (_config != null)
                _config.onConsole = (state == true ? toConsole : null);

            // Send
            if (onPlatformDebug != null)
                onPlatformDebug(state);
        }

        /// <summary>
        /// Handles a platform disconnect
        /// </summary>
        protected virtual void handleDisconnect()
        {
            // Notification
            onConsole?.Invoke("[solnotec] Platform Disconnect");

            // Send
            if (onPlatformDisconnect != null)
                onPlatformDisconnect();
        }

        /// <summary>
        /// Disposes Driver
        /// </summary>
        public override void Dispose()
        {
            // Notification
            onConsole?.Invoke("[solnotec] Driver Unload");

            // Dispose
            licensekey?.Dispose();

            // Every member here is null-conditional, so Dispose does not throw on flags that were
            // never created.
            _debug?.Dispose();
            _suppress?.Dispose();

            msClassLogs?.Stop();

            // Dispose Base
            base.Dispose();
        }

        #endregion

        #region Licensing

        /// <summary>
        /// Establishes Licensing on the driver.
        /// </summary>
        protected void establishLicense()
        {
            // Notification
            onConsole?.Invoke("[solnotec] Availability " + licensekey.isLicensed);

            // Set ID
            licensekey.setID(_licenseid);

            // State
            licensekey.onLicensed = onLicensed;
        }

        /// <summary>
        /// On License
        /// </summary>
        private void onLicensed()
        {
            // Notification
            onConsole?.Invoke("[solnotec] Availability " + licensekey.isLicensed);

            // Send
            if (onPlatformLicense != null)
                onPlatformLicense(licensekey.isLicensed);

            // Notification
            if (licensekey.isLicensed) onConsole?.Invoke("[solnotec][" + _prefix +
                "] Available");
            else onError("[solnotec][" + _prefix + "] Unavailable Contact Support");

            // Loop
            foreach (var paired in _paired)
            {
                // Assign State
                paired.Value.isLicensed = licensekey.isLicensed;

                // Send
                paired.Value.onLicenseStateChanged(licensekey.isLicensed);
            }
        }

        #endregion

        #region Module Configuration

        /// <summary>
        /// Applys Configuration
        /// </summary>
        protected virtual ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, 
            IDictionary<string, DriverEntityValue?> values)
        {
            // Notification
            onConsole?.Invoke("[solnotec][Platform] " + stepId + ":" + action);

            // Store Configs
            _configErrors = new Dictionary<string, string>();

            // Skip Step
            if (stepId == "transport")
                return null;

            // Create Package
            _config.Update(values);

            // Check Licensing
            if (_cplconfigs.ContainsKey("boxName"))
            {
                // Changed
                if (_cplconfigs["boxName"].Changed == true)
                {
                    // Assign
                    _boxname = _config.getString("boxName");

                    // Update License
                    licensekey.Changed(_boxname);
                }
            }

            // Ignore License
            else licensekey.ignoreLicense();

            // Return
            return null;
        }

        /// <summary>
        /// Filter Based on Paired Key
        /// </summary>
        protected bool filterPairedDevice(SOLNOTECBaseDevice device)
        {
            // Notification
            onConsole?.Invoke("[Platform][ID] " + device.ID);

            // Check Paired ID
            return _paired.ContainsKey(device.ID);
        }

        /// <summary>
        /// Establish Paired Device
        /// </summary>
        protected void establishPairedDevice(IPlatformExtension paired, SOLNOTECBaseDevice device, DeviceUxCategory ux)
        {
            // Notification
            onConsole?.Invoke("[solnotec][context] Subscribed " + device.ID + ":" + ux);

            // Send Events
            onPlatformLicense += paired.onLicenseStateChanged;
            // Nothing ever unsubscribes these handlers. onLicensed also calls
            // onLicenseStateChanged directly on every paired device, so each one is notified twice
            // per license change: once through onPlatformLicense and once in that loop.
            onPlatformDebug += paired.onDebuggingStateChange;
            onPlatformDisconnect += paired.onPlatformDisconnect;

            // Create Controller
            var crcontroller = (ReflectedAttributeDriverEntity)paired;
            // Both casts throw InvalidCastException unless the extension is also a
            // ReflectedAttributeDriverEntity and an IPlatformDevice.
            var cplcontroller = (IPlatformDevice)paired;

            // These entries reach the host only when onEnd calls UpdateSubControllers and notifies
            // managedDevices.
            _controllers.Add(new ConfigurableDriverEntity(crcontroller.ControllerId, crcontroller, cplcontroller.ConfigurationController));
            // Add throws on a repeated ControllerId, after the event subscriptions and the
            // controller entry above have already been made.
            ManagedDevices.Add(crcontroller.ControllerId, new PlatformManagedDevice(ux, device.Name, device.Manufacturer,
            device.Model, device.SerialNumber));

            // Add
            paired.onExtensionConsole += onExtensionConsole;
            // Extension exceptions go through onException, so they reach ErrorLog even when
            // testing is off.
            paired.onExtensionException += onException;
            // Testing and license state are copied once here. Later changes reach the extension
            // only through the events and the onLicensed loop.
            paired.isTesting = testing;
            // Link runs before the device is stored in _paired. While it links, onUpdate and the
            // onLicensed loop still skip it, and filterPairedDevice returns false for it. A
            // repeated device ID makes that final Add throw after Link has already run.
            paired.isLicensed = licensekey.isLicensed;

            // Link
            paired.Link();

            // Add
            _paired.Add(device.ID, paired);
        }

        #endregion

        #region Events

        /// <summary>
        /// On End
        /// </summary>
        protected void onEnd()
        {
            // Notification
            onConsole?.Invoke("[solnotec][driver] On End " + _controllers.Count);

            // Update
            UpdateSubControllers(_controllers, _removed);

            // Notify
            NotifyPropertyChanged("platform:managedDevices", CreateValueForEntries(ManagedDevices));
        }

        /// <summary>
        /// On Update
        /// </summary>
        protected void onUpdate(SOLNOTECBaseDevice device)
        {
            // Updates reach only paired devices, and only while licensed. An exception from an
            // extension's Update is logged instead of being thrown to the caller.
            try
            {
                // Notification
                onConsole?.Invoke("[solnotec][driver] On End/Licensing: " + licensekey.isLicensed + " ID:" + device.ID);

                // Update
                if (licensekey.isLicensed)
                    if (_paired.ContainsKey(device.ID))
                        _paired[device.ID].Update();
            }
            catch (Exception ex)
            {
                // Notify
                onException("[solnotec][driver] On Update", ex);
            }
        }

        #endregion

        #region Serial

        /// <summary>
        /// Starts Serial
        /// </summary>
        protected void establishSerial(long baud = 9600, long databits = 8, long stopbits = 1, string parity = "None")
        {
            // Notification
            onConsole?.Invoke("[solnotec][driver] Establishing Serial " + baud + "/" + databits + "/" + stopbits + "/" + parity);

            // Settings
            _config.establishSerial(baud, databits, stopbits, parity);

            // Transport
            Transport = new DriverEntityTransportTxChannel();
        }

        /// <summary>
        /// Establishes Controller
        /// </summary>
        protected void establishController()
        {
            // Notification
            onConsole?.Invoke("[solnotec][driver] Establishing Controller " + (Transport != null));

            // Controller
            if (Transport != null)
                ConfigurationController = new DelegateDataDrivenConfigurationController(_config.Args, 
                ApplyConfigurationItems, Transport.SetTransportImplementation, Transport.UnsetTransportImplementation);
            else ConfigurationController = new DelegateDataDrivenConfigurationController(_config.Args,
                ApplyConfigurationItems, null, null);

            // Update
            _config.ConfigurationController = ConfigurationController;
        }

        /// <summary>
        /// Checks for the Serial Step
        /// </summary>
        protected bool isSerialStep(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId)
        {
            // Notification
            onConsole?.Invoke("[solnotec][serial] " + action + ":" + stepId);

            // Serial Configuration
            return (action == DataDrivenConfigurationController.ApplyConfigurationAction.Create ||
            action == DataDrivenConfigurationController.ApplyConfigurationAction.Update) &&
            stepId == "serialChannel";
        }

        /// <summary>
        /// Stored Serial Channel
        /// </summary>
        string _serialChannel = string.Empty;

        /// <summary>
        /// Sets Serial Channel
        /// </summary>
        protected bool setSerialChannel()
        {
            // Channel
            string channel = (_config.getString("serialChannel") ?? string.Empty).Trim();

            // Notification
            onConsole?.Invoke("[solnotec][platform][serial] channel " + channel + "|" + _serialChannel + "|");

            // Check
            if (Transport == null || channel == string.Empty)
                return false;

            // Check
            if (channel == _serialChannel)
                return true;

            // Update
            Transport.SetChannelId(channel);

            // Store
            _serialChannel = channel;

            // Return
            return true;
        }

        /// <summary>
        /// Sends Serial
        /// </summary>
        protected bool sendSerial(string payload)
        {
            // Notification
            onConsole?.Invoke("[solnotec][serial][tx] " + SOLNOTECDump.Hex(string.Empty, payload));

            // Check
            if (Transport == null || _serialChannel == string.Empty)
            {
                // Notification
                onConsole?.Invoke("[solnotec][serial][error] no transport");

                // Return
                return false;
            }

            // Transmit
            try
            {
                // Send
                Transport.Send(payload);
                // True means only that Send returned without throwing. Sending also needs
                // setSerialChannel to have stored a channel first, otherwise the check above
                // returns false.
                return true;
            }
            catch (Exception ex)
            {
                // Notification
                onException("[solnotec][serial] send", ex);
            }

            // Return
            return false;
        }

        #endregion

        #region Apply Configuration

        /// <summary>
        /// Starts Error
        /// </summary>
        protected void invalidIPAddress()
        {
            // Notification
            onConsole?.Invoke("[solnotec][platform][config][error] IP");

            // Check
            if (_configErrors.ContainsKey("IPAddress") == true)
                return;

            // Add Error
            _configErrors.Add("IPAddress", "Invalid Machine/Hostname");
        }

        /// <summary>
        /// Starts Error
        /// </summary>
        protected void invalidUsernamePassword()
        {
            // Notification
            onConsole?.Invoke("[solnotec][platform][config][error] Username/Password");

            // Check
            if (_configErrors.ContainsKey("Username") == true)
                return;

            // Add Error
            _configErrors.Add("Username", "Invalid Username/Password");
        }

        /// <summary>
        /// Starts Error
        /// </summary>
        protected void invalidToken()
        {
            // Notification
            onConsole?.Invoke("[solnotec][platform][config][error] Token");

            // Check
            if (_configErrors.ContainsKey("HouseholdToken") == true)
                return;

            // Add Error
            _configErrors.Add("HouseholdToken", "Invalid Token");
        }

        /// <summary>
        /// Starts Error
        /// </summary>
        protected void invalidURL()
        {
            // Notification
            onConsole?.Invoke("[solnotec][platform][config][error] URL");

            // Check
            if (_configErrors.ContainsKey("URL") == true)
                return;

            // Add Error
            _configErrors.Add("URL", "Invalid URL");
        }

        /// <summary>
        /// Returns Configuration Errors
        /// </summary>
        protected ConfigurationItemErrors handleApplyConfigurationItemsReturn()
        {
            // Notification
            onConsole?.Invoke("[solnotec][platform][config][errors] " + _configErrors.Count);

            // Check
            if (_configErrors.Count <= 0)
                return null;

            // Return Error
            return new ConfigurationItemErrors(_configErrors, _configErrors.Values.ToList()[0]);
        }

        #endregion

        #region Debugging

        /// <summary>
        /// Console Handler
        /// </summary>
        protected Action<string> toConsole { get; }

        /// <summary>
        /// Gets Console
        /// </summary>
        protected Action<string> onConsole
        {
            // Null while testing is off. Every onConsole?.Invoke call then skips both the call and
            // the building of its message string.
            get
            {
                // Determine if conditions are met
                if (testing == false)
                    return null;

                // Return
                return toConsole;
            }
        }

        /// <summary>
        /// On Exception
        /// </summary>
        protected void onException(string area, Exception ex)
        {
            // Notification
            onError(area + "[" + ex.Message);

            // Error
            ErrorLog.Error(area + "[" + ex.Message);
        }

        /// <summary>
        /// On Error
        /// </summary>
        protected void onError(string message)
        {
            // Notification
            onConsole?.Invoke("[solnotec][" + _prefix + "] Error");
            // The message is wrapped in two marker lines. Like every onConsole call, all three
            // lines appear only while testing.
            onConsole?.Invoke("[solnotec][" + _prefix + "[" + message);
            onConsole?.Invoke("[solnotec][" + _prefix + "] Error");
        }

        /// <summary>
        /// On Extension Console
        /// </summary>
        private void onExtensionConsole(string message)
        {
            // Notification
            onConsole?.Invoke(message);
        }

        #endregion
    }
}
