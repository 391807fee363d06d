/*
 * A base driver entity for the Crestron driver SDK that builds configuration prompts, reads the
 * configured values back into device settings, publishes status properties and runs polling. The
 * constructor creates empty registries and registers the DO and SETPROP command executors.
 * beginExtension creates the CPLLCIO helper `nd`. standardPromptsExtension and pollingExtension
 * add prompts to it, and endExtension wraps it in a configuration controller. When configuration
 * is applied, ApplyConfigurationItems feeds the values into `nd` and pulls settings back into
 * Settings and Device. Three shared flags, `initializing`, `isInitialized` and `_hasError`, gate
 * work through onBegin, onEnd, onUpdate, doNotUpdate and onError.
 */
namespace SOLNOTEC.SDK.Extension
{
    using SOLNOTEC.BaseClass;
    using SOLNOTEC.Support;
    using Crestron.DeviceDrivers.EntityModel;
    using Crestron.DeviceDrivers.EntityModel.Data;
    using Crestron.DeviceDrivers.SDK;
    using Crestron.DeviceDrivers.SDK.EntityModel;
    using Crestron.SimplSharp;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// Subclasses supply the device, settings and hook overrides (onInitialize, insertAttributes,
    /// extensionLink, licenseStateChanged). This class keeps the call order between prompt
    /// building, configuration apply and status display.
    /// </summary>
    public class CPLLCSDKExtensionBase : ReflectedAttributeDriverEntity, ICPLLCOwner, ICPLLCConfigurable
    {
        /// <summary>
        /// Read through isTesting; it decides whether onConsole hands out the console callback.
        /// </summary>
        private bool m_isTesting;
        /// <summary>
        /// Starts true in the constructor, so doNotUpdate does not block updates until something
        /// clears it.
        /// </summary>
        private bool m_isLicensed;
        private bool m_isEnabled;
        private bool m_isInitialized;
        /// <summary>
        /// True from onBegin or ApplyConfigurationItems until onEnd; while set, onUpdate does
        /// nothing and doNotUpdate returns true.
        /// </summary>
        private bool m_initializing;
        private CPLLCIO m_nd;
        private DriverControllerCreationArgs m_args;
        private DriverImplementationResources m_resources;
        private DataDrivenConfigurationController m_configurationController;
        private DataDrivenConfigurationControllerArgs m_cfgArgs;
        private IComponentLogger m_logger;
        private DriverEntityTransportTxChannel m_transport;
        private ReflectedAttributeDriverEntity m_entity;
        private CPLLCSDKExtensionBase m_base;
        private SOLNOTECBaseDevice m_device;
        private CPLLCSDKDeviceSettings m_settings;
        private Dictionary<string, ICPLLCAttribute> m_attributes;
        private Dictionary<string, ICPLLCProperty> m_properties;
        private Dictionary<string, ICPLLCTypeDefinition> m_typeDefinitions;
        private Dictionary<string, SOLNOTECEvent> m_events;
        private Dictionary<string, SOLNOTECAction> m_actions;
        /// <summary>
        /// Collects per-step error messages for the current apply; ApplyConfigurationItems replaces
        /// it on every call.
        /// </summary>
        private Dictionary<string, string> m_eDict;
        private string m_module;
        private string m_licenseKey;
        /// <summary>
        /// Stored already clamped to the device's polling range by ApplyConfigurationItems.
        /// </summary>
        private int m_pollingSeconds;
        private bool m_hasPolling;
        private string m_name;
        private SOLNOTECTimer m_pollingTimer;
        /// <summary>
        /// Shared store behind both toConsole and onConsole.
        /// </summary>
        private Action<string> m_console;
        /// <summary>
        /// Latch for a displayed error; while set, onError ignores further messages until
        /// onEnd(true) clears it.
        /// </summary>
        private bool m_hasError;
        protected CPLLCSDKExtensionBase(DriverControllerCreationArgs args, DriverImplementationResources resources, string id) : base(id)
        {
            // The registries are created before the try block, so they exist even if the SDK setup
            // below throws.
            m_isLicensed = true;
            m_settings = new CPLLCSDKDeviceSettings();
            m_attributes = new Dictionary<string, ICPLLCAttribute>();
            m_properties = new Dictionary<string, ICPLLCProperty>();
            m_typeDefinitions = new Dictionary<string, ICPLLCTypeDefinition>();
            m_events = new Dictionary<string, SOLNOTECEvent>();
            m_actions = new Dictionary<string, SOLNOTECAction>();
            try
            {
                Args = args;
                Resources = resources;
                onConsole?.Invoke(string.Format("isTesting {0}", isTesting));
                // Built here because beginExtension passes it to CPLLCIO when the driver runs as
                // an extension.
                cfgArgs = DataDrivenConfigurationControllerArgs.FromResources(args, resources, base.ControllerId);
                // Both executors get base.GetCommand as a lookup delegate, together with the SDK
                // logger from the resources.
                base.AddCommand(this, "DO", new ExtensionDoCommandExecutor(base.GetCommand, resources.Logger));
                base.AddCommand(this, "SETPROP", new ExtensionSetPropertyValueExecutor(base.GetCommand, resources.Logger));
            }
            catch (Exception ex)
            {
                // Setup failures are logged under area CSEX and not rethrown, so construction
                // still completes.
                onException("CSEX", ex);
            }
        }

        public bool isTesting
        {
            get
            {
                return m_isTesting;
            }
            set
            {
                m_isTesting = value;
            }
        }

        public bool isLicensed
        {
            get
            {
                return m_isLicensed;
            }
            set
            {
                m_isLicensed = value;
            }
        }

        public bool isEnabled
        {
            get
            {
                return m_isEnabled;
            }
            set
            {
                m_isEnabled = value;
            }
        }

        /// <summary>
        /// Cleared by initializeUISettings, initializeFields, ApplyConfigurationItems and onEnd;
        /// while false, the next onUpdate outside initialization calls onInitialize.
        /// </summary>
        public bool isInitialized
        {
            get
            {
                return m_isInitialized;
            }
            set
            {
                m_isInitialized = value;
            }
        }

        public bool initializing
        {
            get
            {
                return m_initializing;
            }
            set
            {
                m_initializing = value;
            }
        }

        /// <summary>
        /// Assigned by beginExtension; almost every other method reads prompts through it, so
        /// beginExtension has to run first.
        /// </summary>
        public CPLLCIO nd
        {
            get
            {
                return m_nd;
            }
            set
            {
                m_nd = value;
            }
        }

        public DriverControllerCreationArgs Args
        {
            get
            {
                return m_args;
            }
            set
            {
                m_args = value;
            }
        }

        public DriverImplementationResources Resources
        {
            get
            {
                return m_resources;
            }
            set
            {
                m_resources = value;
            }
        }

        public DataDrivenConfigurationController ConfigurationController
        {
            get
            {
                return m_configurationController;
            }
            set
            {
                m_configurationController = value;
            }
        }

        public DataDrivenConfigurationControllerArgs cfgArgs
        {
            get
            {
                return m_cfgArgs;
            }
            set
            {
                m_cfgArgs = value;
            }
        }

        /// <summary>
        /// Used only when beginExtension builds `nd` for a non-extension device.
        /// </summary>
        public IComponentLogger Logger
        {
            get
            {
                return m_logger;
            }
            set
            {
                m_logger = value;
            }
        }

        /// <summary>
        /// Set only by endExtension for serial devices; its set and unset methods are handed to the
        /// configuration controller.
        /// </summary>
        public DriverEntityTransportTxChannel Transport
        {
            get
            {
                return m_transport;
            }
            set
            {
                m_transport = value;
            }
        }

        public ReflectedAttributeDriverEntity Entity
        {
            get
            {
                return m_entity;
            }
            set
            {
                m_entity = value;
            }
        }

        public CPLLCSDKExtensionBase Base
        {
            get
            {
                return m_base;
            }
            set
            {
                m_base = value;
            }
        }

        public SOLNOTECBaseDevice Device
        {
            get
            {
                return m_device;
            }
            set
            {
                m_device = value;
            }
        }

        public CPLLCSDKDeviceSettings Settings
        {
            get
            {
                return m_settings;
            }
            set
            {
                m_settings = value;
            }
        }

        public Dictionary<string, ICPLLCAttribute> Attributes
        {
            get
            {
                return m_attributes;
            }
            set
            {
                m_attributes = value;
            }
        }

        public Dictionary<string, ICPLLCProperty> Properties
        {
            get
            {
                return m_properties;
            }
            set
            {
                m_properties = value;
            }
        }

        public Dictionary<string, ICPLLCTypeDefinition> TypeDefinitions
        {
            get
            {
                return m_typeDefinitions;
            }
            set
            {
                m_typeDefinitions = value;
            }
        }

        public Dictionary<string, SOLNOTECEvent> Events
        {
            get
            {
                return m_events;
            }
            set
            {
                m_events = value;
            }
        }

        public Dictionary<string, SOLNOTECAction> Actions
        {
            get
            {
                return m_actions;
            }
            set
            {
                m_actions = value;
            }
        }

        public Dictionary<string, string> eDict
        {
            get
            {
                return m_eDict;
            }
            set
            {
                m_eDict = value;
            }
        }

        /// <summary>
        /// Inserted into every ErrorLog line written by onErrorLog.
        /// </summary>
        public string _module
        {
            get
            {
                return m_module;
            }
            set
            {
                m_module = value;
            }
        }

        /// <summary>
        /// Empty hook for subclasses to override.
        /// </summary>
        public virtual void licenseStateChanged(bool state)
        {
            return;
        }

        protected string _licenseKey
        {
            get
            {
                return m_licenseKey;
            }
            set
            {
                m_licenseKey = value;
            }
        }

        /// <summary>
        /// Written by ApplyConfigurationItems and read by startPolling as the timer period.
        /// </summary>
        protected int _pollingSeconds
        {
            get
            {
                return m_pollingSeconds;
            }
            set
            {
                m_pollingSeconds = value;
            }
        }

        /// <summary>
        /// True only when a positive polling value is configured and communication is not turned
        /// off.
        /// </summary>
        protected bool _hasPolling
        {
            get
            {
                return m_hasPolling;
            }
            set
            {
                m_hasPolling = value;
            }
        }

        protected string _name
        {
            get
            {
                return m_name;
            }
            set
            {
                m_name = value;
            }
        }

        /// <summary>
        /// Empty hook for subclasses to override.
        /// </summary>
        public virtual void extensionLink()
        {
            return;
        }

        public static double ConvertToDouble<T>(T value)
        {
            return Convert.ToDouble(value);
        }

        /// <summary>
        /// Each call replaces `nd`, so earlier prompts and handler subscriptions are not carried
        /// over. With establishSOLNOTEC false, only the helper and its links are set up.
        /// </summary>
        public void beginExtension(bool establishSOLNOTEC = false, bool link = true)
        {
            onConsole?.Invoke(string.Format("{0} | isTesting {1}", Settings.isExtension, isTesting));
            // Extensions build the helper from the configuration args. Standalone devices build it
            // from the device model, ID and logger, so Device must already be set.
            if (Settings.isExtension)
            {
                nd = new CPLLCIO(Attributes, cfgArgs);
            }
            else
            {
                nd = new CPLLCIO(Attributes, Device.Model, Device.ID, Logger);
            }
            if (link)
            {
                // The console callback is passed on only in testing mode; the exception handler is
                // hooked whenever link is true.
                if (isTesting)
                {
                    nd.onConsole = toConsole;
                }
                nd.onException += onException;
            }
            if (!establishSOLNOTEC)
            {
                return;
            }
            // TCP with login passes credentials as well. TCP and serial are checked independently,
            // so both can be set up.
            if (Settings.isTcp && Settings.hasLogin)
            {
                nd.establishIP(Settings.defHost, Settings.defPort, Settings.defUsername, Settings.defPassword);
            }
            else if (Settings.isTcp)
            {
                nd.establishIP(Settings.defHost, Settings.defPort);
            }
            if (Settings.isSerial)
            {
                // Serial settings are fixed at 9600 baud, 8 data bits, 1 stop bit and no parity.
                nd.establishSerial(9600L, 8L, 1L, "N");
            }
            // The GENERAL step is added after the transport prompts, followed by the LM prompt for
            // extensions.
            nd.addStep("GENERAL");
            if (Settings.isExtension)
            {
                nd.addLM(Device.URL);
            }
        }

        /// <summary>
        /// Call this after all prompts are added; it finishes the prompt definition and builds the
        /// controller around `func`, the caller's apply callback.
        /// </summary>
        public void endExtension(Crestron.DeviceDrivers.SDK.EntityModel.DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func)
        {
            onConsole?.Invoke(string.Format("{0} | isSerial {1}", Settings.isExtension, Settings.isSerial));
            if (Settings.promptIcons)
            {
                nd.addCrestronIcons();
            }
            if (Settings.isExtension)
            {
                nd.establishLMRequired();
                // Runs on the definition items that `nd.Args` holds at this point, so prompts
                // added later are not included.
                CPLLCIO.fillIn(nd.Args.Definition.Items);
            }
            if (Settings.isSerial)
            {
                Transport = new DriverEntityTransportTxChannel();
                ConfigurationController = new DelegateDataDrivenConfigurationController(nd.Args, func, new DelegateDataDrivenConfigurationController.SetTransportImplementationFunc(Transport.SetTransportImplementation), new Action(Transport.UnsetTransportImplementation));
            }
            else
            {
                ConfigurationController = new DelegateDataDrivenConfigurationController(nd.Args, func, null, null);
            }
            // Gives `nd` a reference to the same controller this entity holds.
            nd.ConfigurationController = ConfigurationController;
        }

        /// <summary>
        /// Copies UI prompt values into Settings by prompt key. Clearing isInitialized makes the
        /// next onUpdate reinitialize.
        /// </summary>
        public void initializeUISettings()
        {
            onConsole?.Invoke("initializeUISettings");
            Settings.hasHome = nd.getBool("Home");
            Settings.hasRoom = nd.getBool("Rooms");
            Settings.hasClick = nd.getBool("ClickFeedback");
            Settings.useOnlyFeedback = nd.getBool("Feedback");
            Settings.hasTileOnly = nd.getBool("TileOnly");
            Settings.hasAuto = nd.getBool("Auto");
            Settings.pinExpire = nd.getLong("pinExpire");
            // Tri-state devices are left out. For others, forceStop turns Stop on whatever the
            // prompt says.
            if (Device is SOLNOTECBaseDeviceOpenCloseStop && !(Device is SOLNOTECTriStateDevice))
            {
                (Device as SOLNOTECBaseDeviceOpenCloseStop).hasStop = nd.getBool("Stop") || Settings.forceStop;
            }
            isInitialized = false;
        }

        /// <summary>
        /// Reads the custom title, icon and UI strings; only open/close/stop devices with field
        /// prompts enabled are affected.
        /// </summary>
        public void initializeFields()
        {
            onConsole?.Invoke("initializeFields");
            if (!Settings.promptFields)
            {
                return;
            }
            if (!(Device is SOLNOTECBaseDeviceOpenCloseStop))
            {
                return;
            }
            Settings.coverType = nd.getString("ControlsTitle");
            Settings.iconClose = nd.getString("CloseIcon");
            Settings.uiClose = nd.getString("CloseUI");
            Settings.uiCloseFeedback = nd.getString("CloseFeedback");
            Settings.iconOpen = nd.getString("OpenIcon");
            Settings.uiOpen = nd.getString("OpenUI");
            Settings.uiOpenFeedback = nd.getString("OpenFeedback");
            isInitialized = false;
        }

        /// <summary>
        /// For non-open/close/stop devices this returns false and leaves Settings.hasAuto and units
        /// as they were.
        /// </summary>
        public bool initializeHasAuto()
        {
            onConsole?.Invoke("initializeHasAuto");
            if (!(Device is SOLNOTECBaseDeviceOpenCloseStop))
            {
                return false;
            }
            Settings.hasAuto = nd.getBool("Auto");
            Settings.units = nd.getLong("AutoClose");
            return Settings.hasAuto;
        }

        public bool initializeFeedbackOnly()
        {
            onConsole?.Invoke("initializeFeedbackOnly");
            // forceFeedback turns feedback-only on even when the prompt is off.
            Settings.useOnlyFeedback = nd.getBool("Feedback") || Settings.forceFeedback;
            return Settings.useOnlyFeedback;
        }

        public void updateState()
        {
            onConsole?.Invoke(string.Format("updateState | {0}", Settings.useSaveState));
            // The current isOn value is passed as the second argument to getSaved; nothing changes
            // when saved state is disabled.
            if (Settings.useSaveState)
            {
                Device.isOn = nd.getSaved("AdvState", Device.isOn);
            }
        }

        /// <summary>
        /// Same reads as initializeFields, but without the promptFields check and without resetting
        /// isInitialized.
        /// </summary>
        public void updateFieldsSettings()
        {
            onConsole?.Invoke("updateFieldsSettings");
            if (!(Device is SOLNOTECBaseDeviceOpenCloseStop))
            {
                return;
            }
            Settings.coverType = nd.getString("ControlsTitle");
            Settings.iconClose = nd.getString("CloseIcon");
            Settings.uiClose = nd.getString("CloseUI");
            Settings.uiCloseFeedback = nd.getString("CloseFeedback");
            Settings.iconOpen = nd.getString("OpenIcon");
            Settings.uiOpen = nd.getString("OpenUI");
            Settings.uiOpenFeedback = nd.getString("OpenFeedback");
        }

        public void updateTransition()
        {
            onConsole?.Invoke("updateTransition");
            SOLNOTECBaseDeviceOpenCloseStop openCloseStop = Device as SOLNOTECBaseDeviceOpenCloseStop;
            if (openCloseStop == null)
            {
                return;
            }
            // Prompts are in seconds and the device keeps milliseconds; for example, an OpenTime
            // of 5 becomes 5000.
            openCloseStop.transitionOpen = nd.getLong("OpenTime") * 1000L;
            openCloseStop.transitionClose = nd.getLong("CloseTime") * 1000L;
        }

        /// <summary>
        /// Adds the standard prompt set in a fixed order. The UI prompts are added only when
        /// Settings.hasUi is set, while addMissingUI runs either way with the default values.
        /// </summary>
        public void standardPromptsExtension()
        {
            onConsole?.Invoke(string.Format("standardPromptsExtension | {0} | {1}", Settings.isExtension, Settings.hasUi));
            if (Settings.isExtension)
            {
                nd.addLM(Device.URL);
            }
            if (Settings.hasUi)
            {
                if (Settings.promptScreen)
                {
                    nd.addScreen(Settings.defHome, Settings.defRoom, false);
                }
                if (Settings.promptClick)
                {
                    nd.addClick(Settings.defClick);
                }
                if (Settings.promptTileOnly)
                {
                    nd.addTileOnly(Settings.defTileOnly);
                }
                if (Settings.promptAuto)
                {
                    nd.addAuto(Settings.defAuto, false);
                }
                // The Stop prompt is skipped when Stop is forced or the device is tri-state,
                // matching the override in initializeUISettings.
                if (Settings.promptStop && !Settings.forceStop && !(Device is SOLNOTECTriStateDevice))
                {
                    nd.addStop(Settings.defStop);
                }
                if (Settings.promptFeedback)
                {
                    nd.addFeedback(false);
                }
                if (Settings.promptPin)
                {
                    nd.addPinCode(Settings.forcePin);
                }
            }
            nd.addMissingUI(Settings.defHome, Settings.defRoom, Settings.defClick, Settings.defFeedback, Settings.defTileOnly);
            if (Settings.promptPolling)
            {
                nd.addPolling(Device);
            }
            if (Settings.promptTransition)
            {
                // The transition prompt is given the fixed values 5 and 5.
                nd.addTransition(5, 5);
            }
            if (Settings.promptFields)
            {
                nd.addControlsTitle(Settings.uiTitle);
                nd.addControlsClose(Settings.iconClose, Settings.textClose, Settings.uiClose, Settings.uiCloseFeedback);
                nd.addControlsOpen(Settings.iconOpen, Settings.textOpen, Settings.uiOpen, Settings.uiOpenFeedback);
            }
        }

        /// <summary>
        /// Adds the polling prompt only for devices that report polling. standardPromptsExtension
        /// can also add it when promptPolling is set.
        /// </summary>
        public void pollingExtension()
        {
            if (!Device.hasPolling)
            {
                return;
            }
            nd.addPolling(Device);
        }

        private SOLNOTECTimer pollingTimer
        {
            get
            {
                return m_pollingTimer;
            }
            set
            {
                m_pollingTimer = value;
            }
        }

        /// <summary>
        /// Any existing timer is disposed first, so repeated calls replace the timer rather than
        /// add another. Call this after ApplyConfigurationItems has set `_hasPolling` and
        /// `_pollingSeconds`.
        /// </summary>
        public void startPolling()
        {
            onConsole?.Invoke(string.Format("startPolling | {0} | pollingSeconds {1}", _hasPolling, _pollingSeconds));
            pollingTimer?.Dispose();
            pollingTimer = null;
            if (!_hasPolling)
            {
                return;
            }
            pollingTimer = new SOLNOTECTimer(_pollingSeconds, true, false);
            // Each timeout calls Device.pollingUpdate directly.
            pollingTimer.onTimedout += Device.pollingUpdate;
        }

        public void stopPolling()
        {
            onConsole?.Invoke("stopPolling");
            // The field keeps the disposed timer; startPolling disposes it again before replacing
            // it.
            pollingTimer?.Dispose();
        }

        /// <summary>
        /// Empty hook for subclasses to override.
        /// </summary>
        public virtual void insertAttributes()
        {
            return;
        }

        /// <summary>
        /// The main status properties are created before the ui property; the item argument only
        /// appears in the console message.
        /// </summary>
        public void beginProperties(string item = "")
        {
            onConsole?.Invoke(string.Format("beginProperties {0} | name {1} | hasPin {2}", item, Device.Name, Settings.promptPin));
            establishPropertiesMain();
            establishPropertiesUI();
        }

        public void establishPropertiesUI()
        {
            // Assigning through the indexer replaces any existing "ui" entry instead of throwing
            // on a duplicate key.
            Properties["ui"] = new SOLNOTECProperty<string>(this, "ui", null, null, null, null, false, true, false, null, null);
        }

        /// <summary>
        /// Once "ui" is gone, onError, enableUIDefinition and disableUIDefinition skip their
        /// property writes.
        /// </summary>
        public void removePropertiesUI()
        {
            if (!Properties.ContainsKey("ui"))
            {
                return;
            }
            Properties["ui"].Remove();
            Properties.Remove("ui");
        }

        public void establishPropertiesMain()
        {
            Properties["icon"] = new SOLNOTECProperty<string>(this, "icon", null, null, null, null, false, true, false, null, null);
            Properties["copyright"] = new SOLNOTECProperty<string>(this, "copyright", null, null, null, null, false, true, false, null, null);
            Properties["state"] = new SOLNOTECProperty<string>(this, "state", null, null, null, null, false, true, false, null, null);
            Properties["message"] = new SOLNOTECProperty<string>(this, "message", null, null, null, null, false, true, false, null, null);
            Properties["error"] = new SOLNOTECProperty<string>(this, "error", null, null, null, null, false, true, false, null, null);
            Properties["hasPin"] = new SOLNOTECProperty<bool>(this, "hasPin", null, null, null, null, false, true, false, null, null);
        }

        /// <summary>
        /// Only writes a console line.
        /// </summary>
        public void beginActions(string item = "")
        {
            onConsole?.Invoke(string.Format("beginActions {0} | name {1} | hasActions {2}", item, Device.Name, Settings.hasActions));
        }

        /// <summary>
        /// Only writes a console line.
        /// </summary>
        public void beginEvents(string item = "")
        {
            onConsole?.Invoke(string.Format("beginEvents {0} | name {1} | hasEvents {2}", item, Device.Name, Settings.hasEvents));
        }

        /// <summary>
        /// Resets the error map and marks initialization as in progress before anything else, so
        /// even the early returns leave `initializing` set until onEnd. A null result tells the SDK
        /// the step has no errors.
        /// </summary>
        protected virtual Crestron.DeviceDrivers.SDK.EntityModel.ConfigurationItemErrors ApplyConfigurationItems(Crestron.DeviceDrivers.SDK.EntityModel.DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            onConsole?.Invoke(string.Format("ApplyConfigurationItems {0} | StepId {1}", action, stepId));
            eDict = new Dictionary<string, string>();
            initializing = true;
            isInitialized = false;
            // The PIN step and SaveValues return success without reading any values.
            if (stepId == "PINSTEP")
            {
                return null;
            }
            if (action == DataDrivenConfigurationController.ApplyConfigurationAction.SaveValues)
            {
                return null;
            }
            try
            {
                // The new values must reach `nd` before any of the getters below, or they would
                // read stale prompts.
                nd.Update(values);
                _hasPolling = false;
                if (Attributes.ContainsKey("Polling"))
                {
                    // Polling is off when a "useCommunication" prompt exists and is false; without
                    // that prompt, communication counts as on.
                    bool b = !Attributes.ContainsKey("useCommunication") || nd.getBool("useCommunication");
                    // The long is cast to int unchecked, so values above int range wrap around.
                    _pollingSeconds = (int)nd.getLong("Polling");
                    _hasPolling = (b && _pollingSeconds > 0);
                    if (_hasPolling)
                    {
                        // The value is clamped to [max(1, pollingMin), max(pollingMin,
                        // pollingMax)]. With min 5 and max 60: 2 becomes 5 and 120 becomes 60.
                        // With min 10 and max 0, the upper bound becomes 10, so any value ends at
                        // 10.
                        _pollingSeconds = Math.Min(Math.Max(_pollingSeconds, Math.Max(1, Device.pollingMin)), Math.Max(Device.pollingMin, Device.pollingMax));
                    }
                }
                // Each of these reads the just-updated `nd`; none of them swallows exceptions, so
                // a failure skips the rest and falls into the catch.
                initializeHasAuto();
                initializeFeedbackOnly();
                initializeFields();
                updateTransition();
                updateState();
                onConsole?.Invoke(string.Format("initializing {0}", isEnabled));
                return handleApplyConfigurationItemsReturn();
            }
            catch (Exception ex)
            {
                onException("CSSD08", ex);
                // The message is filed under the step ID, or under an empty key when there is
                // none, and the return below reports it.
                eDict[stepId ?? string.Empty] = ex.Message;
            }
            return handleApplyConfigurationItemsReturn();
        }

        /// <summary>
        /// Returns null when there are no errors. Otherwise it passes the whole map, with the first
        /// value in enumeration order as the summary message.
        /// </summary>
        public Crestron.DeviceDrivers.SDK.EntityModel.ConfigurationItemErrors handleApplyConfigurationItemsReturn()
        {
            onConsole?.Invoke(string.Format("handle configItemCount {0}", eDict.Count));
            if (eDict.Count <= 0)
            {
                return null;
            }
            return new Crestron.DeviceDrivers.SDK.EntityModel.ConfigurationItemErrors(eDict, eDict.Values.ToList<string>()[0]);
        }

        /// <summary>
        /// Restores the click and tile-only flags from the configured prompts and rebuilds the UI
        /// text; the error properties are not cleared.
        /// </summary>
        public virtual void enableUIDefinition()
        {
            onConsole?.Invoke(string.Format("enableUIDefinition HasUI {0}", Properties.ContainsKey("ui")));
            if (!Properties.ContainsKey("ui"))
            {
                return;
            }
            Settings.hasClick = nd.getBool("ClickFeedback");
            Settings.hasTileOnly = nd.getBool("TileOnly");
            updateUiDefinition();
        }

        /// <summary>
        /// The defaults give tile-only with click feedback off, which is what onError uses; the
        /// message argument is not read.
        /// </summary>
        public virtual void disableUIDefinition(string message = "", bool click = false, bool tile = true)
        {
            onConsole?.Invoke(string.Format("disableUIDefinition hasUI {0}", Properties.ContainsKey("ui")));
            if (!Properties.ContainsKey("ui"))
            {
                return;
            }
            Settings.hasClick = click;
            Settings.hasTileOnly = tile;
            updateUiDefinition();
        }

        public virtual void updateUiDefinition()
        {
            try
            {
                onConsole?.Invoke("updateUiDefinition");
                string path = Args.DriverDataDirectoryPath + "\\ui\\" + Settings.ui + "UI.json";
                onConsole?.Invoke(string.Format("hasClick {0} | hasTileOnly {1} | hasHome {2} | hasRoom {3} | filePath {4}", new object[]
                {
                    Settings.hasClick,
                    Settings.hasTileOnly,
                    Settings.hasHome,
                    Settings.hasRoom,
                    path
                }));
                if (!File.Exists(path))
                {
                    return;
                }
                string originalValue = File.ReadAllText(path);
                // These are plain text replacements across the whole file. Tile-only removes every
                // "Click"; with neither click nor tile-only, every "Tile" is removed instead.
                string value = Settings.hasTileOnly ? originalValue.Replace("Click", string.Empty) : originalValue;
                string value2 = !Settings.hasClick && !Settings.hasTileOnly ? value.Replace("Tile", string.Empty) : value;
                // Home and room buttons are switched on by removing the "-disabled" suffix from
                // their class names.
                string value3 = Settings.hasHome ? value2.Replace("solnotec-button-home-disabled", "solnotec-button-home") : value2;
                string value4 = Settings.hasRoom ? value3.Replace("solnotec-button-room-disabled", "solnotec-button-room") : value3;
                ((SOLNOTECProperty<string>)Properties["ui"]).Value = value4;
            }
            catch (Exception ex)
            {
                // Read or cast failures are logged under area CSSDUID and leave the property as it
                // was.
                onException("CSSDUID", ex);
            }
        }

        /// <summary>
        /// Callers use this to skip updates while an error is latched, during initialization, or
        /// when unlicensed.
        /// </summary>
        public virtual bool doNotUpdate()
        {
            onConsole?.Invoke(string.Format("doNotUpdate {0} | initializing {1} | license {2}", _hasError, initializing, isLicensed));
            return _hasError || initializing || !isLicensed;
        }

        /// <summary>
        /// Returns the callback whatever the testing mode, unlike onConsole.
        /// </summary>
        public Action<string> toConsole
        {
            get
            {
                return m_console;
            }
        }

        /// <summary>
        /// Returns null unless testing, so each `onConsole?.Invoke` call does nothing in normal
        /// operation.
        /// </summary>
        public Action<string> onConsole
        {
            get
            {
                if (!isTesting)
                {
                    return null;
                }
                return m_console;
            }
            set
            {
                m_console = value;
            }
        }

        /// <summary>
        /// The startup message goes through onError with hasError false, so it is shown without
        /// latching. It is skipped if an error is already latched.
        /// </summary>
        public virtual void onBegin()
        {
            onConsole?.Invoke("onBegin");
            initializing = true;
            onError("APP: Initializing...", "icAlertRegular", false);
        }

        public virtual void onEnd()
        {
            onEnd(false);
        }

        /// <summary>
        /// After resetting the flags, onUpdate sees `initializing` false and `isInitialized` false
        /// and calls onInitialize, unless a subclass overrides onUpdate.
        /// </summary>
        public virtual void onEnd(bool reset)
        {
            onConsole?.Invoke(string.Format("onEnd | clear error {0}", reset));
            if (reset)
            {
                _hasError = false;
            }
            initializing = false;
            isInitialized = false;
            onUpdate();
        }

        /// <summary>
        /// Writes a formatted line through onErrorLog and also passes the exception itself to
        /// ErrorLog.Exception.
        /// </summary>
        public virtual void onException(string area, Exception ex)
        {
            onErrorLog(area + " ERROR: " + ex.Message);
            ErrorLog.Exception(area, ex);
        }

        /// <summary>
        /// The UI is restored first, then onEnd(true) clears the error latch and reinitializes.
        /// </summary>
        public virtual void onIsLicensed()
        {
            enableUIDefinition();
            onEnd(true);
        }

        public virtual void onLicenseExpired()
        {
            // This and the three handlers below latch an error with a lock icon, so the first one
            // shown stays until onEnd(true).
            onError("License Expired", "icSecurityLocked", true);
        }

        public virtual void onInvalidLogin()
        {
            onError("Invalid Username or Password", "icSecurityLocked", true);
        }

        public virtual void onInvalidURL()
        {
            onError("Invalid Server URL", "icSecurityLocked", true);
        }

        public virtual void onDuplicatePort()
        {
            onError("IP Port Already Claimed", "icSecurityLocked", true);
        }

        public bool _hasError
        {
            get
            {
                return m_hasError;
            }
            set
            {
                m_hasError = value;
            }
        }

        /// <summary>
        /// The first latched error wins: later calls return early. The latch is set even when there
        /// is no "ui" property to show the message on.
        /// </summary>
        public virtual void onError(string message, string icon = "icAlertRegular", bool hasError = true)
        {
            onConsole?.Invoke(string.Format("onError {0} | icon {1} | hasError {2} | showOnly {3}", new object[]
            {
                message,
                icon,
                hasError,
                Properties.ContainsKey("ui")
            }));
            if (_hasError)
            {
                return;
            }
            _hasError = hasError;
            if (!Properties.ContainsKey("ui"))
            {
                return;
            }
            // The four property writes go inside one batched update scope, then the UI switches to
            // tile-only with clicks off.
            using (PropertyChangeTracker.StartBatchedUpdate(false))
            {
                ((SOLNOTECProperty<string>)Properties["icon"]).Value = icon;
                ((SOLNOTECProperty<string>)Properties["copyright"]).Value = string.Empty;
                ((SOLNOTECProperty<string>)Properties["message"]).Value = message;
                ((SOLNOTECProperty<string>)Properties["error"]).Value = message;
            }
            disableUIDefinition(message, false, true);
        }

        /// <summary>
        /// Always writes a three-line block to ErrorLog; the console copy appears only in testing
        /// mode.
        /// </summary>
        public void onErrorLog(string message)
        {
            ErrorLog.Error("APP\\DRIVER " + _module + ": ");
            ErrorLog.Error("APP\\DRIVER " + _module + " ERROR: " + message);
            ErrorLog.Error("APP\\DRIVER " + _module + ": ");
            if (!isTesting)
            {
                return;
            }
            onConsole?.Invoke("APP\\DRIVER " + _module + "----------");
            onConsole?.Invoke("APP\\DRIVER " + _module + " ERROR: " + message);
            onConsole?.Invoke("APP\\DRIVER " + _module + "----------");
        }

        /// <summary>
        /// Empty hook for subclasses to override.
        /// </summary>
        public virtual void onClear(string message)
        {
            return;
        }

        /// <summary>
        /// Empty hook for subclasses to override; onUpdate calls it when `isInitialized` is false
        /// outside initialization.
        /// </summary>
        public virtual void onInitialize()
        {
            return;
        }

        /// <summary>
        /// Only checks the flags; setting `isInitialized` is left to the onInitialize
        /// implementation.
        /// </summary>
        public virtual void onUpdate()
        {
            onConsole?.Invoke(string.Format("onUpdate | isInitialized {0} | initializing {1}", isInitialized, initializing));
            if (initializing)
            {
                return;
            }
            if (!isInitialized)
            {
                onInitialize();
            }
        }

        /// <summary>
        /// Public pass-throughs to the base entity's value builders, for single objects, sequences
        /// and key/value entries.
        /// </summary>
        public DriverEntityValue getDriverEntityObject(object value)
        {
            return CreateValueForObject(value);
        }

        public DriverEntityValue getDriverEntityObjects<T>(IEnumerable<T> value)
        {
            return CreateValueForObjects(value);
        }

        public DriverEntityValue getDriverEntity<T>(IEnumerable<KeyValuePair<string, T>> value)
        {
            return CreateValueForEntries(value);
        }

        /// <summary>
        /// Public pass-through to the base entity's type lookup.
        /// </summary>
        public EntityTypeInstance getTypeInstance(string typeName)
        {
            return TypeLookup(typeName);
        }
    }
}
