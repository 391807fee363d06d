namespace SOLNOTEC.SDK
{
    using SOLNOTEC.BaseClass;
    using SOLNOTEC.Support;
    using Crestron.DeviceDrivers.EntityModel.Data;
    using Crestron.DeviceDrivers.SDK;
    using Crestron.DeviceDrivers.SDK.EntityModel;
    using Crestron.SimplSharp;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;

    /// <summary>
    /// Standard set of properties for SOLNOTEC drivers
    /// </summary>
    public class CPLLCIO
    {
        /// <summary>
        /// Standard one time setup
        /// </summary>
        /// <param name="attributes">List of attributes</param>
        /// <param name="model">Driver/Model name</param>
        /// <param name="id">Device id</param>
        /// <param name="logger">Logger</param>
        public CPLLCIO(Dictionary<string, ICPLLCAttribute> attributes, string model, string id, IComponentLogger logger)
        {
            // If construction throws, the exception is swallowed and Args stays null.
            try
            {   // make sure nothing is already loaded
                SourceArgs = null;
                Attributes = attributes;
                // Marked restored at once, so storeSaved notifies the controller as soon as one is
                // set, without waiting for a first Update.
                isRestored = true;
                StepDefinition = new ConfigurationStepsDefinition
                { 
                    Items = new List<ConfigurationItemDefinition>(),
                    Steps = new List<ConfigurationStepDefinition>(),
                    FirstStep = null
                };
                ArgsTemp = new DataDrivenConfigurationControllerArgs(model, id, StepDefinition, null, null, null, logger);
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Setup based on existing driver arguments
        /// </summary>
        /// <param name="attributes">List of attributes</param>
        /// <param name="cfg">Existing driver arguments</param>
        public CPLLCIO(Dictionary<string, ICPLLCAttribute> attributes, DataDrivenConfigurationControllerArgs cfg)
        {
            // cfg must not be null. The model, id, transport items, lookups and logger are taken
            // from it, but the step list starts empty and is rebuilt by the add methods.
            SourceArgs = cfg;
            Attributes = attributes;
            StepDefinition = new ConfigurationStepsDefinition
            {
                Items = new List<ConfigurationItemDefinition>(),
                Steps = new List<ConfigurationStepDefinition>(),
                FirstStep = null
            };
            ArgsTemp = new DataDrivenConfigurationControllerArgs(SourceArgs.DeviceModel, SourceArgs.ControllerId, StepDefinition, SourceArgs.TransportConfigurationItems, SourceArgs.ConditionLookup, SourceArgs.TransformationLookup, SourceArgs.Logger);
        }

        private static readonly string[] ControlModeValues = { "Pulse", "Sustained", "Schedule" };
        private static readonly string[] baudRates = { "300", "600", "1200", "1800", "2400", "3600", "4800", "7200", "9600", "14400", "19200", "28800", "38400", "57600", "115200" };
        private static readonly string[] dataBits = { "7", "8" };
        private static readonly string[] stopBits = { "1", "2" };
        private static readonly string[] parityBits = { "None", "Odd", "Even", "Mark" };
        private static readonly string[] FeedbackTypes = new string[]{};
        private static readonly string[] FlowMode = new string[] { "None", "External Flow Control (handled by driver)", "Internal Flow Control (leave to system)", "RS-485" };
        private static readonly string[] Timeout = new string[] { "None", "2000", "5000", "15000" };

        private static string developedBy = "Developed By Example Integrations";
        private static string developedByLink = "https://vendor.example/";
        private static List<ConfigurationItemDefinition> fillIns = null;
        /// <summary>
        /// Containers
        /// </summary>
        private DataDrivenConfigurationControllerArgs SourceArgs { get; set; }
        private DataDrivenConfigurationControllerArgs ArgsTemp { get; set; }
        /// <summary>
        /// Standard driver arguments
        /// </summary>
        public DataDrivenConfigurationControllerArgs Args
        {
            get { return ArgsTemp; }
        }

        private ConfigurationStepsDefinition StepDefinition { get; set; }
        /// <summary>
        /// Attribute List
        /// </summary>
        private Dictionary<string, ICPLLCAttribute> Attributes { get; set; }

        public Action<string> onConsole;
        public Action<string, Exception> onException;

        /// <summary>
        /// Controller for callbacks
        /// </summary>
        public DataDrivenConfigurationController ConfigurationController { get; set; }

        /// <summary>
        /// Do every poll
        /// </summary>
        /// <param name="values">Incoming collection of values to update</param>
        public void Update(IDictionary<string, DriverEntityValue?> values)
        {
            try
            {
                // Flags are cleared on every attribute before the batch is applied, so only
                // entries present in this poll can be marked changed.
                foreach (var pair in Attributes)
                { // reset the flag
                    pair.Value.Changed = false;
                }
                foreach (var pair in values)
                {   // set the flag
                    // Keys not registered through the add methods are ignored, as are property
                    // types not listed in the switch.
                    if (Attributes.ContainsKey(pair.Key))
                    {   // its there to deal with
                        switch (Attributes[pair.Key].Type)
                        {   // based on type
                            case PropertyTypes.String:
                                set<string>(pair.Key, pair.Value);
                                break;
                            case PropertyTypes.Double:
                                set<double>(pair.Key, pair.Value);
                                break;
                            case PropertyTypes.Int16:
                            case PropertyTypes.Int32:
                            case PropertyTypes.Int64:
                                set<long>(pair.Key, pair.Value);
                                break;
                            case PropertyTypes.Boolean:
                                set<bool>(pair.Key, pair.Value);
                                break;
                        }
                    }
                }
                isRestored = true;   // first update = all were restored
                // Every attribute is logged in key order on each poll, even when the batch is
                // empty.
                foreach (var entry in Attributes.Keys.OrderBy(s => s))
                {
                    onConsole?.Invoke($"{Attributes[entry]}");
                }
            }
            catch (Exception ex)
            {
                onException?.Invoke($"CPLLCIO::Update", ex);
            }
        }

        /// <summary>
        /// The attribute registered under key must be a SOLNOTECAttribute&lt;T&gt; of exactly this
        /// T, or the cast throws before the try block. Update maps all three integer property types
        /// to long, so integer attributes must be registered as long, as every addNumber overload
        /// does.
        /// </summary>
        private void set<T>(string key, DriverEntityValue? value)
        {
            SOLNOTECAttribute<T> attribute = (SOLNOTECAttribute<T>)Attributes[key];   // grab as correct type
            // A null entry blanks a string attribute to empty. Attributes of any other type keep
            // their previous value.
            if (value == null)
            { if (typeof(T) == typeof(string))
                { attribute.Value = (T)Convert.ChangeType(string.Empty, typeof(T), CultureInfo.InvariantCulture); }
                return;
            }
            try
            {
                // Conversion is tried in order: a value already of type T, then its text, then its
                // number. The invariant culture is used so "1.5" parses the same on every locale.
                // If none of the three reads succeed, the attribute is left unchanged.
                if (value.Value.TryGetValue(out T typed))
                {   // matches
                    attribute.Value = typed;
                }
                else if (value.Value.TryGetValue(out string text) && (text != null))
                {   // try converting
                    attribute.Value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
                }
                else if (value.Value.TryGetValue(out double number))
                {   // try converting
                    attribute.Value = (T)Convert.ChangeType(number, typeof(T), CultureInfo.InvariantCulture);
                }
            }
            catch (Exception)
            {
                // A failed conversion, such as "abc" into long, is only logged. The attribute
                // keeps its old value and Update carries on with the next key.
                onConsole?.Invoke($"*ERROR: Failed to convert value {key} MS:{value.Value} To:{typeof(T).Name}");
            }
        }

        /// <summary>
        /// Dump all handled attributes
        /// </summary>
        public void Dump()
        {
            foreach (var entry in Attributes.Keys.OrderBy(s => s))
            {
                onConsole?.Invoke($"{Attributes[entry]}");
            }
        }

        /// <summary>
        /// Add a step for ConfigurationItemDefinition
        /// </summary>
        /// <param name="step"></param>
        /// <returns></returns>
        public ConfigurationStepDefinition addStep(string step)
        {
            if (StepDefinition.Steps.Count == 0)
            {
                StepDefinition.FirstStep = step;
            }
            var stepThis = new ConfigurationStepDefinition
            {
                Items = new List<string>(),
                StepId = step,
                NextStep = null
            };
            StepDefinition.Steps.Add(stepThis);
            // Steps form a chain in call order. The first becomes FirstStep, each new step becomes
            // NextStep of the one before it, and the newest step ends the chain.
            int at = StepDefinition.Steps.Count;
            if (at == 1)
            {   // first one
                StepDefinition.FirstStep = step;
            }
            else
            {   // update previous one
                StepDefinition.Steps[at - 2].NextStep = step;
            }
            return stepThis;
        }

        /// <summary>
        /// Add IP
        /// </summary>
        /// <param name="ipAddress">default IP Address field</param>
        /// <param name="ipPort">default port</param>
        public void establishIP(string ipAddress, int ipPort)
        {
            // Opens its own IP step, so the IP items and any login added after them belong to that
            // step.
            addStep("IP");
            addString("IP", "IP Address", "IP Address", ipAddress, "IP");
            var port = addNumber("Port", "TCP/IP Port", "TCP/IP Port", ipPort, "IP");
            // Limited to valid TCP ports, 1 to 65535.
            port.MaxValue = 65535;
            port.MinValue = 1;
        }

        /// <summary>
        /// IP With Login specifics
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <param name="ipPort"></param>
        /// <param name="username"></param>
        /// <param name="password"></param>
        public void establishIP(string ipAddress, int ipPort, string username, string password)
        {
            // Runs first so the IP step exists and is last. Username and Password then join it,
            // with the password masked.
            establishIP(ipAddress, ipPort);
            addString("Username", "Username", "Username", username, "IP");
            addString("Password", "Password", "Password", password, "IP", true);
        }

        /// <summary>
        /// Setup Serial
        /// </summary>
        /// <param name="baud"> Default serial settings</param>
        /// <param name="databits"></param>
        /// <param name="stopbits"></param>
        /// <param name="parity"></param>
        public void establishSerial(long baud = 9600, long databits = 8, long stopbits = 1, string parity = "None")
        {
            addStep("SERIAL");
            // In these calls the fourth argument lands in UsageContext, the Description repeats
            // the title, and the show flag sets both Persistent and Required. Only Serial
            // Information is shown and editable; the rest are read-only and not required.
            CreateUIItem("Serial Information", "Serial Information", string.Empty, "Need Example to set up", true, false, FeedbackTypes);
            CreateUIItem("Possible Cable Extension", "Possible Cable Extension", "Pulse", "None", false, true, ControlModeValues);
            // The long overload is chosen here, so Baud Rate, Databits and StopBits become Number
            // items registered as long, while their available values stay strings.
            CreateUIItem("Baud Rate", "Serial Baud Rate", baud, "Serial Baud Rate to use", false, true, baudRates);
            CreateUIItem("Databits", "Serial Databits", databits, "Serial Databits to use", false, true, dataBits);
            CreateUIItem("StopBits", "Serial Stop Bits", stopbits, "Serial Stop Bits to use", false, true, stopBits);
            CreateUIItem("Parity", "Serial Parity", parity, "Serial Parity to use", false, true, parityBits);
            CreateUIItem("FlowControlTimeout", "Flow Control Timeout", "None", "", false, true, Timeout);
            CreateUIItem("FlowControl", "Flow Control", "None", "Flow Control to use", false, true, FlowMode);
        }

        /// <summary>
        /// Add LM requirements
        /// </summary>
        /// <param name="url"></param>
        public void establishLM(string url = "https://license.example")
        {   // dealers will need to specify the URL in the advanced config menu
            addStep("LM");
            addLM(url);
        }

        private bool LMed { get; set; }
        /// <summary>
        /// Handle the LM but allow more than one to be in the code
        /// </summary>
        /// <param name="URL"></param>
        public void addLM(string URL = "https://license.example")
        {
            onConsole?.Invoke($"*addLM url: {URL} already {LMed}");
            // Repeat calls, from establishLM and direct addLM calls alike, do nothing, so LlcLink
            // and CloudToken are registered only once. The log line runs before the check so
            // repeats still show.
            if (LMed)
            {   // already defined
                return;
            }
            LMed = true;    // only once
            addURL("LlcLink", "LLC Link", "LLCNetLink with Cloud", URL, "http");
            addString("CloudToken", "Cloud Token", "Data to set", string.Empty, false, false);
        }

        /// <summary>
        /// Add standard icons
        /// </summary>
        public void addCrestronIcons()
        {
            addURL("CrestronIcons", "Crestron Icons", "Provides SVG Icon Support", "https://icons.example/releases/download/v7.0.9/CrestronIcons.zip", "http");
        }

        /// <summary>
        /// Add screen control
        /// </summary>
        /// <param name="home">Default to false</param>
        /// <param name="room">Default to true</param>
        /// <param name="dummy">Default to false - removed</param>
        public void addScreen(bool home = false, bool room = true, bool dummy = false)
        {
            addBoolean("Home", "Home", "Add to Home Screen", home, true, false);
            addBoolean("Rooms", "Rooms", "Add to Room Screen", room, true, false);
        }

        /// <summary>
        /// Feedback type
        /// </summary>
        public void addClick(bool click = true)
        {
            addBoolean("ClickFeedback", "One Click (simple)", "Provides a simple interface", click, true);
        }

        public void addTileOnly(bool onlyTile = false)
        {
            addBoolean("TileOnly", "Only Show Tile", "Skips The Popup Screen", onlyTile, true, false);
        }

        /// <summary>
        /// Feedback type
        /// </summary>
        public void addFeedback(bool click = false)
        {
            addBoolean("Feedback", "Show Live Feedback", "Provides live feedback", click, true);
        }

        /// <summary>
        /// Add auto creation
        /// </summary>
        /// <param name="text">Only named items are allowed</param>
        /// <param name="auto">Default to false</param>
        public void addAuto(string text, bool auto = false)
        {
            // text must not be null because of ToLower. This also registers the AutoClose saved
            // value with a default of 5.
            addBoolean("Auto", "Auto Create " + text, "Automatically add " + text.ToLower() + " tile", auto, true);
            addSaveAutoClose();
        }

        /// <summary>
        /// Add transition options -- for shades and such
        /// </summary>
        /// <param name="open">Default to 5 seconds</param>
        /// <param name="close">Default to 5 seconds</param>
        public void addTransition(int open = 5, int close = 5)
        {
            addNumber("OpenTime", "Open transition time", "Number of seconds", open);
            addNumber("CloseTime", "Close transition time", "Number of seconds", close);
        }

        /// <summary>
        /// Stop icon for shades -- and other items
        /// </summary>
        /// <param name="stop"></param>
        public void addStop(bool stop = false)
        {
            addBoolean("Stop", "Stop", "Need Stop Icons", stop, true);
        }

        /// <summary>
        /// Title for the UI elements
        /// </summary>
        /// <param name="title"></param>
        public void addControlsTitle(string title)
        {
            var iTitle = checkTranslation(title);
            if (!string.IsNullOrEmpty(iTitle))
                addString("ControlsTitle", "Control Title", "Assigned title for the UI elements", iTitle, true);
        }

        /// <summary>
        /// Open UI element labels and icon
        /// </summary>
        /// <param name="icon"></param>
        public void addControlsOpen(string icon, string text, string ui, string uiFeedback)
        {
            // Each label is added only when its input is non-empty after the caret is stripped.
            // Skipped ids stay unregistered, so getString returns empty for them.
            var oIcon = checkTranslation(icon);
            var oUI = checkTranslation(ui);
            var oFeedback = checkTranslation(uiFeedback);
            if (!string.IsNullOrEmpty(oIcon))
                addString("OpenIcon", text + " SVG Icon", "Assigned icon for " + text, oIcon, true);
            if (!string.IsNullOrEmpty(oUI))
                addString("OpenUI", text + " UI Label", "Assigned UI label for the " + text + " UI element", oUI, true);
            if (!string.IsNullOrEmpty(oFeedback))
                addString("OpenFeedback", text + " Feedback Label", "Assigned state label for " + text, oFeedback, true);
        }

        /// <summary>
        /// Close UI element labels and icon
        /// </summary>
        /// <param name="icon"></param>
        public void addControlsClose(string icon, string text, string ui, string uiFeedback)
        {
            var cIcon = checkTranslation(icon);
            var cUI = checkTranslation(ui);
            var cFeedback = checkTranslation(uiFeedback);
            if (!string.IsNullOrEmpty(cIcon))
                addString("CloseIcon", text + " SVG Icon", "Assigned icon for " + text, cIcon, true);
            if (!string.IsNullOrEmpty(cUI))
                addString("CloseUI", text + " UI Label", "Assigned UI label for the " + text + " UI element", cUI, true);
            if (!string.IsNullOrEmpty(cFeedback))
                addString("CloseFeedback", text + " Feedback Label", "Assigned state label for " + text, cFeedback, true);
        }

        /// <summary>
        /// Stop UI element labels and icon
        /// </summary>
        /// <param name="icon"></param>
        public void addControlsStop(string icon, string text, string ui, string uiFeedback)
        {
            var sIcon = checkTranslation(icon);
            var sUI = checkTranslation(ui);
            var sFeedback = checkTranslation(uiFeedback);
            if (!string.IsNullOrEmpty(sIcon))
                addString("StopIcon", text + " SVG Icon", "Assigned icon for " + text, sIcon, true);
            if (!string.IsNullOrEmpty(sUI))
                addString("StopUI", text + " UI Label", "Assigned UI label for the " + text + " UI element", sUI, true);
            if (!string.IsNullOrEmpty(sFeedback))
                addString("StopFeedback", text + " Feedback Label", "Assigned state label for " + text, sFeedback, true);
        }

        /// <summary>
        /// for handling the translation of a common string marked with a leading ^
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string checkTranslation(string data)
        {
            if (string.IsNullOrEmpty(data))
                return string.Empty;
            // Only one leading caret is removed, so "^^x" becomes "^x". Null or empty returns
            // empty, which the addControls methods use to skip that item.
            if (data[0] != '^')
                return data;
            return data.Substring(1);
        }

        /// <summary>
        /// Add polling into the system with defaults
        /// </summary>
        /// <param name="seconds">Default to 0 seconds</param>
        /// <param name="min">Default to 0 seconds</param>
        /// <param name="max">Default to 0 seconds</param>
        public void addPolling(int seconds = 0, int min = 0, int max = 0)
        {
            addBoolean("PollNow", "Poll now", "Trigger a full poll of the system now", false, true);
            addNumber("Polling", "Polling Seconds", "Polling Seconds to use", seconds, min, max, true);
        }

        /// <summary>
        /// Pull from driver objects
        /// </summary>
        /// <param name="device"></param>
        public void addPolling(SOLNOTECBaseDevice device)
        {
            onConsole?.Invoke($"*Setup polling data {device.pollingSeconds} {device.pollingMin} {device.pollingMax}");
            var _setMin = Math.Max(1, device.pollingMin);
            var _setMax = Math.Max(_setMin, device.pollingMax);
            // Example: pollingMin 0, pollingMax 0 and pollingSeconds 30 give min 1, max 1 and
            // value 1, since 30 is out of range. With min 5, max 60 and seconds 2 the value
            // becomes 5. The minimum is never below 1 and the maximum never below the minimum.
            var _setV = (device.pollingSeconds < _setMin || device.pollingSeconds > _setMax) ? _setMin : device.pollingSeconds;
            addPolling(_setV, _setMin, _setMax);
        }

        /// <summary>
        /// Update PIN data
        /// </summary>
        public void addPinCode(bool isRequired = false)
        {
            // The PIN code is plain text, not masked. Its digit limit defaults to 10.
            addString("PinCode", "PIN Code to Control", "PIN Code Needed to Access System", string.Empty, isRequired, false);
            addNumber("PinCodeMax", "Max digits", "Maximum number of PIN code digits to accept", 10, true);
        }

        public bool isRestored { get; private set; } = false;

        /// <summary>
        /// Add a saved entry into the mix -- definition
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key"></param>
        /// <param name="start"></param>
        public void addSaved<T>(string key, T start)
        {
            // addData registers a fresh attribute, so calling addSaved again for the same key
            // discards any stored value and resets it to start.
            this.addData<T>(key, start);
            ((SOLNOTECAttribute<T>)Attributes[key]).Value = start;
        }

        /// <summary>
        /// Get value from storage - NOT user friendly
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public T getSaved<T>(string key, T value)
        {
            return getValue(key, value);
        }

        /// <summary>
        /// Called to update live values
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="controller"></param>
        public void storeSaved<T>(string key, T value, DataDrivenConfigurationController controller = null)
        {
            try
            {
                // The local copy is updated only when the key exists with a matching type. An
                // equal value returns early, so no change notification is sent. A missing key or a
                // type mismatch skips the local update but still goes on to notify.
                if (Attributes.TryGetValue(key, out var attribute) && attribute is SOLNOTECAttribute<T> saved)
                {
                    if (object.Equals(saved.Value, value))
                    { return; }
                    saved.Value = value;
                }

                onConsole?.Invoke($"*Save below {key} :: {value} -- isRestored {isRestored}");
                // Before the first Update the value is kept locally but not pushed, so startup
                // defaults are not sent over values the system is about to restore. The second
                // constructor leaves isRestored false; the first sets it true at once.
                if (!isRestored)
                { return; }
                // Falls back to the shared controller. With neither set, the change stays local
                // only.
                if (controller == null)
                { controller = ConfigurationController; }
                if (controller == null)
                { return; }
                var changed = new List<KeyValuePair<string, DriverEntityValue?>>
                {
                    new KeyValuePair<string, DriverEntityValue?>(key, SOLNOTECEntityConvert.toValue(value))
                };
                controller.NotifyValuesChanged(changed);
            }
            catch (Exception ex)
            {
                onException?.Invoke($"Failure of storeValue {key}", ex);
            }
        }

        /// <summary>
        /// Saved Enabled bool
        /// </summary>
        public void addSaveEnabled()
        {
            this.addSaved<bool>("AdvEnabled", true);
        }

        /// <summary>
        /// Saved Pincode
        /// </summary>
        public void addSavePinCode()
        {
            this.addSaved<string>("AdvPinCode", string.Empty);
        }

        /// <summary>
        /// Saved State bool
        /// </summary>
        public void addSaveState()
        {
            this.addSaved<bool>("AdvState", false);
        }

        /// <summary>
        /// AutoclOse value long
        /// </summary>
        public void addSaveAutoClose()
        {
            this.addSaved<long>("AutoClose", 5);
        }

        /// <summary>
        /// Save to the variables through the system for allowing changes
        /// </summary>
        /// <param name="state"></param>
        public void updateSaveEnabled(bool state)
        {
            // These update methods go through storeSaved, so the system is told of a change only
            // after restore and only when the value differs.
            storeSaved<bool>("AdvEnabled", state);
        }

        /// <summary>
        /// Save to the variables through the system for allowing changes
        /// </summary>
        /// <param name="code"></param>
        public void updateSavePinCode(string code)
        {
            storeSaved<string>("AdvPinCode", code);
        }

        /// <summary>
        /// Save to the variables through the system for allowing changes
        /// </summary>
        /// <param name="state"></param>
        public void updateSaveState(bool state)
        {
            storeSaved<bool>("AdvState", state);
        }

        /// <summary>
        /// Save to the variables through the system for allowing changes
        /// </summary>
        /// <param name="units"></param>
        public void updateSaveAutoClose(long units)
        {
            storeSaved<long>("AutoClose", units);
        }

        /// <summary>
        /// Default the impacted UI values if missing
        /// </summary>
        /// <param name="home"></param>
        /// <param name="room"></param>
        /// <param name="click"></param>
        /// <param name="feedback"></param>
        public void addMissingUI(bool home = false, bool room = true, bool click = false, bool feedback = false, bool tile = false)
        {
            addMissingCriticalUI<bool>("Home", home);
            addMissingCriticalUI<bool>("Rooms", room);
            addMissingCriticalUI<bool>("ClickFeedback", click);
            addMissingCriticalUI<bool>("Feedback", feedback);
            addMissingCriticalUI<bool>("TileOnly", tile);
       }

        /// <summary>
        /// tagged version -- maintenance
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key"></param>
        /// <param name="current"></param>
        private void addMissingCriticalUI<T>(string key, T current)
        {   // if the key is missing then set it up
            // Existing entries are left alone, so an item already defined by addScreen, addClick,
            // addFeedback or addTileOnly keeps its configured default.
            if (Attributes.ContainsKey(key) == false)
            {
                this.addData<T>(key, current);
            }
        }

        /// <summary>
        /// Adds a standard Username and Password for login
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="udesc"></param>
        /// <param name="pdesc"></param>
        /// <param name="required"></param>
        public void addLogin(string username = "", string password = "", string udesc = "Username", string pdesc = "Password", bool required = true)
        {
            addString("Username", "Username", udesc, username, required);
            addString("Password", "Password", pdesc, password, required, true);
        }

        /// <summary>
        /// Adds the LM required message to be in place
        /// </summary>
        public void establishLMRequired()
        {
            addStep("LMNOTSET");
            addMessageBox("LMNOTSET", "*LMNOTSET", "*LMNOTSET Needed for CPS Resource");
        }

        /// <summary>
        /// Add the by line
        /// </summary>
        public void establishDevelopedBy()
        {
            addStep("Developed");
            addDevelopedBy();
        }

        public void addDevelopedBy()
        {
            addURL("Developed", "Developed by", developedBy, developedByLink, "http");
        }

        /// <summary>
        /// Add Boolean UI item
        /// </summary>
        /// <param name="id"></param>
        /// <param name="title"></param>
        /// <param name="description"></param>
        /// <param name="value"></param>
        /// <param name="required"></param>
        /// <param name="masked"></param>
        public ConfigurationItemDefinition addBoolean(string id, string title, string description, bool value, bool required = true, bool masked = false)
        {
            // Booleans are stored in the definition as the strings "True" and "False".
            Attributes[id] = new SOLNOTECAttribute<bool>(id);
            return CreateUIItem(id, title, description, value ? "True" : "False", "Boolean", "CrestronAppMenu", required, masked);
        }

        /// <summary>
        /// Same with upper and lower bounds
        /// </summary>
        /// <param name="id"></param>
        /// <param name="title"></param>
        /// <param name="description"></param>
        /// <param name="value"></param>
        /// <param name="required"></param>
        /// <param name="masked"></param>
        public ConfigurationItemDefinition addNumber(string id, string title, string description, int value, int min, int max, bool required = true, bool masked = false)
        {
            Attributes[id] = new SOLNOTECAttribute<long>(id);
            var def = addNumber(id, title, description, value, required, masked);
            // Zero means no bound, so a range cannot be pinned to zero at either end.
            if (max != 0)
            { def.MaxValue = max; }
            if (min != 0)
            { def.MinValue = min; }
            return def;
        }

        /// <summary>
        /// Add up down UI item
        /// </summary>
        /// <param name="id"></param>
        /// <param name="title"></param>
        /// <param name="description"></param>
        /// <param name="value"></param>
        /// <param name="required"></param>
        /// <param name="masked"></param>
        public ConfigurationItemDefinition addNumber(string id, string title, string description, int value, bool required = true, bool masked = false)
        {
            Attributes[id] = new SOLNOTECAttribute<long>(id);
            return CreateUIItem(id, title, description, $"{value}", "Number", "CrestronAppMenu", required, masked);
        }

        /// <summary>
        /// hidden to the UI option
        /// </summary>
        /// <param name="id"></param>
        /// <param name="title"></param>
        /// <param name="description"></param>
        /// <param name="value"></param>
        /// <param name="usage"></param>
        public ConfigurationItemDefinition addNumber(string id, string title, string description, int value, string usage)
        {
            Attributes[id] = new SOLNOTECAttribute<long>(id);
            return CreateUIItem(id, title, description, $"{value}", "Number", usage, true, false);
        }

        /// <summary>
        /// Required up down UI item
        /// </summary>
        /// <param name="id"></param>
        /// <param name="title"></param>
        /// <param name="description"></param>
        /// <param name="value"></param>
        public ConfigurationItemDefinition addNumber(string id, string title, string description, int value)
        {
            Attributes[id] = new SOLNOTECAttribute<long>(id);
            return CreateUIItem(id, title, description, $"{value}", "Number", "CrestronAppMenu", true, false);
        }

        /// <summary>
        /// String optioin with USage type selection
        /// </summary>
        /// <param name="id"></param>
        /// <param name="title"></param>
        /// <param name="description"></param>
        /// <param name="value"></param>
        /// <param name="usage"></param>
        public ConfigurationItemDefinition addString(string id, string title, string description, string value, string usage, bool secret = false)
        {
            Attributes[id] = new SOLNOTECAttribute<string>(id) { isMasked = secret };
            return CreateUIItem(id, title, description, value, "Text", usage, true, secret);
        }

        /// <summary>
        /// String without a usage - labeled as base
        /// </summary>
        /// <param name="id"></param>
        /// <param name="title"></param>
        /// <param name="description"></param>
        /// <param name="value"></param>
        /// <param name="required"></param>
        /// <param name="secret"></param>
        public ConfigurationItemDefinition addString(string id, string title, string description, string value, bool required = true, bool secret = false)
        {
            Attributes[id] = new SOLNOTECAttribute<string>(id)
            { isMasked = secret };
            return CreateUIItem(id, title, description, value, "Text", "CrestronAppMenu", required, secret);
        }

        /// <summary>
        /// Special format usagetype using pipes for parameters
        /// </summary>
        /// <param name="id"></param>
        /// <param name="title"></param>
        /// <param name="names"></param>
        /// <param name="value"></param>
        /// <param name="required"></param>
        public ConfigurationItemDefinition addParameters(string id, string title, string[] names, string example, string value = "", bool required = false)
        {
            onConsole?.Invoke($"*addParameters {id} with count {names?.Length}");
            Attributes[id] = new SOLNOTECAttribute<string>(id);             // set up SOLNOTECAttribute
            return CreateUIItem(id, title, describeParameters(names, example), value, "Text", "CrestronAppMenu", required, false);
        }

        /// <summary>
        /// build the string
        /// </summary>
        /// <param name="names"></param>
        /// <param name="example"></param>
        /// <returns></returns>
        public static string describeParameters(string[] names, string example)
        {
            int count = names?.Length ?? 0;
            string joins = string.Join("|", Enumerable.Range(1, count).Select(i => $"Item-{i}"));
            string desc = string.Join("<br />", Enumerable.Range(1, count).Select(i => $"Item-{i}: {names[i - 1]}"));
            string ex = string.IsNullOrEmpty(example) ? string.Empty : "<br />Example: " + example + "<br />";
            // Example: names {"Host", "Port"} with example "h|1" gives "Item-1|Item-2<br />Item-1:
            // Host<br />Item-2: Port<br />Example: h|1<br /><br />". A null names array counts as
            // zero and, with no example, yields "<br /><br />".
            return $"{joins}<br />{desc}{ex}<br />";
        }

        /// <summary>
        /// get the list of parameters
        /// </summary>
        /// <param name="id"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public string[] getParameters(string id, int count)
        {
            onConsole?.Invoke($"*getParameters {id} with count {count}");
            var fullEntry = getString(id);
            // The split count caps the number of pieces, so extra pipes stay in the last one:
            // "a|b|c|d" with count 3 gives "a", "b", "c|d". Math.Max keeps the count at least 1,
            // since a negative count throws.
            var match = fullEntry?.Split(new char[] { '|' }, Math.Max(1, count)) ?? new string[] { };
            List<string> items = new List<string>();
            // The result always has exactly count entries, trimmed and padded with empty strings.
            // A count of zero or less gives an empty array.
            for (int i = 0; i < Math.Max(0, count); i++)
            { items.Add(i < match.Length ? match[i].Trim() : string.Empty); }
            return items.ToArray();
        }

        /// <summary>
        /// hidden, data item only
        /// </summary>
        /// <param name="id"></param>
        /// <param name="value"></param>
        public ConfigurationItemDefinition addData<T>(string id, T value)
        {
            Attributes[id] = new SOLNOTECAttribute<T>(id);
            var valtype = "Text";
            string typeName = typeof(T).Name;
            switch (typeName)
            {
                case "Int16":
                case "Int32":
                case "Int64":
                    valtype = "Number";
                    break;

                case "Boolean":
                    valtype = "Boolean";
                    break;

                case "Double":
                    valtype = "Number";
                    break;

                default:
                    valtype = "Text";
                    break;
            }
            return CreateUIDataItem<T>(id, value, valtype);
        }

        /// <summary>
        /// A link item for display
        /// </summary>
        /// <param name="id"></param>
        /// <param name="title"></param>
        /// <param name="value"></param>
        /// <param name="display"></param>
        public ConfigurationItemDefinition addURL(string id, string title, string description, string value, string display)
        {
            onConsole?.Invoke($"***ID {id}");
            // Links are optional and use the license manager usage context. The display text is
            // shown in place of the stored value.
            var item = CreateUIItem(id, title, description, value, "Text", "ConfigurationUpdateToSystemLicenseManager", false, false);
            item.CurrentValueDisplayOverride = display;
            return item;
        }

        /// <summary>
        /// Adds a message box
        /// </summary>
        /// <param name="id"></param>
        /// <param name="title"></param>
        /// <param name="description"></param>
        public ConfigurationItemDefinition addMessageBox(string id, string title, string description)
        {
            // A message box carries no value, type or required flag, and is still attached to the
            // last step.
            var item = new ConfigurationItemDefinition
            {
                Id = id,
                Title = title,
                Description = description,
                UsageContext = "CrestronAppMenu",
            };
            return CreateUIItem(item);
        }

        /// <summary>
        /// Low level create for user friendly features
        /// </summary>
        /// <param name="id">Name of the parameter</param>
        /// <param name="title">Shows as UI name</param>
        /// <param name="description">Description to the UI</param>
        /// <param name="value">Default or current value</param>
        /// <param name="valtype">Defined type - usually text or number</param>
        /// <param name="usage">Defined usage - visible or now</param>
        /// <returns></returns>
        private ConfigurationItemDefinition CreateUIItem(string id, string title, string description, string value, string valtype, string usage, bool required = false, bool masked = false)
        {
            var item = new ConfigurationItemDefinition
            {
                Id = id,
                Title = title,
                Description = description,
                Persistent = true,
                Required = required,
                DefaultValue = value,
                CurrentValue = value,
                UsageContext = usage,
                ValueType = valtype,
                Masked = masked,
            };
            return CreateUIItem(item);
        }

        private ConfigurationItemDefinition CreateUIDataItem<T>(string id, T value, string valtype)
        {
            Attributes[id] = new SOLNOTECAttribute<T>(id);
            var item = new ConfigurationItemDefinition
            {
                Id = id,
                Title = string.Empty,
                Description = string.Empty,
                Persistent = true,
                Required = false,
                DefaultValue = $"{value}",
                CurrentValue = $"{value}",
                UsageContext = "ConfigurationUpdateToSystemLicenseManager",
                ValueType = valtype
            };
            return CreateUIItem(item);
        }

        private ConfigurationItemDefinition CreateUIItem(string id, string title, long value, string usage, bool show, bool ro, string[] availableValues)
        {
            Attributes[id] = new SOLNOTECAttribute<long>(id);
            var item = new ConfigurationItemDefinition
            {
                Id = id,
                Title = title,
                Description = title,
                Persistent = show,
                Required = show,
                DefaultValue = $"{value}",
                CurrentValue = $"{value}",
                ReadOnly = ro,
                UsageContext = usage,
                ValueType = "Number",
                AvailableValues = availableValues
            };
            return CreateUIItem(item);
        }

        private ConfigurationItemDefinition CreateUIItem(string id, string title, string value, string usage, bool show, bool ro, string[] availableValues)
        {
            Attributes[id] = new SOLNOTECAttribute<string>(id);
            var item = new ConfigurationItemDefinition
            {
                Id = id,
                Title = title,
                Description = title,
                Persistent = show,
                Required = show,
                DefaultValue = value,
                CurrentValue = value,
                ReadOnly = ro,
                UsageContext = usage,
                ValueType = "Text",
                AvailableValues = availableValues
            };
            return CreateUIItem(item);
        }

        private ConfigurationItemDefinition CreateUIItem(ConfigurationItemDefinition item)
        {
            StepDefinition.Items.Add(item);
            // Every item is attached to the most recently added step, so addStep must run before
            // any add or establish method that creates an item. With no step yet, indexing
            // Steps[Count - 1] throws. Items created after a later addStep land in that later
            // step.
            StepDefinition.Steps[StepDefinition.Steps.Count - 1].Items.Add(item.Id);   // last definition is being updated
            return item;
        }

        /// <summary>
        /// fillins provide a way to do some programming and have the dealer set the
        /// values. This trams to the Support.FillIns library for parsing.
        /// </summary>
        /// <param name="items">list to change</param>
        public static void fillIn(List<ConfigurationItemDefinition> items)
        {
            try
            {
                // The static field is replaced on every call and shared by all instances.
                fillIns = items;
                var me = Assembly.GetExecutingAssembly();
                var fillin = new FillIns(me, string.Empty);
                // A non-empty fill-in value replaces both the default and the current value. An
                // empty or missing one leaves the item as defined. If items share an id, Find
                // returns the first, so only that one is updated. An exception stops the loop, and
                // items already processed keep their new values.
                foreach (var item in items)
                {
                    var value = fillin.getParameter(item.Id, String.Empty);
                    if (String.IsNullOrEmpty(value) == false)
                    {
                        var def = items.Find((entry) => { return (entry.Id == item.Id); });
                        def.DefaultValue = value;
                        def.CurrentValue = value;
                    }
                }
            }
            catch (Exception ex)
            {
                CrestronConsole.PrintLine($"FillIn::Failed{ex.Message}");
                CrestronConsole.PrintLine($"FillIn::Failed{ex.StackTrace}");
            }
        }

        /// <summary>
        /// Force describing value into the mix
        /// </summary>
        /// <param name="items"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public static void ForceValue(List<ConfigurationItemDefinition> items, string key, string value)
        {
            var def = items.Find((entry) => { return (entry.Id == key); });
            // An unknown key is silently ignored.
            if (def == null) return;
            def.CurrentValue = value;
            def.DefaultValue = value;
        }

        /// <summary>
        /// Save settings into the system
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public static void SaveValue(DataDrivenConfigurationController controller, string key, string value = "")
        {
            try
            {
                var changed = new List<KeyValuePair<string, DriverEntityValue?>>
                {
                    new KeyValuePair<string, DriverEntityValue?>(key, new DriverEntityValue(value))
                };
                controller.NotifyValuesChanged(changed);
            }
            catch (Exception)    // happens at program start -- not critical
            {
                CrestronConsole.PrintLine($"SaveValue::Issue with Reference? keys {key}:{value}");
            }
        }

        /// <summary>
        /// below helps with the Driver Entity Settings file format
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static DriverEntityAvailableValue CreateAvailableValue(string key, string value)
        {
            var labelName = new DriverEntityLocalizedString(value, value);
            return new DriverEntityAvailableValue(key, labelName, false);
        }

        /// <summary>
        /// used to check if we are in the testbed of modules - used for fillins to know what
        /// to load for debugging and seeing code issues without having to upload the driver
        /// module into the processor
        /// </summary>
        /// <returns></returns>
        public static bool isTesting()
        {
            try
            {
                String[] assyA = Assembly.GetExecutingAssembly().FullName.Split(new char[] { ',' });
                // FullName begins with the simple assembly name before the first comma. Any
                // exception is reported on the console and treated as not testing.
                return new FileInfo($"sssmt::{assyA[0]}").Exists;
            }
            catch (Exception ex)
            {
                CrestronConsole.PrintLine($"ERROR: Issue checking if in testing{ex.Message}");
                CrestronConsole.PrintLine($"ERROR: Issue checking if in testing{ex.StackTrace}");
            }
            return false;
        }

        #region Value Functions

        /// <summary>
        /// Return a value based on key and type defaulting
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key"></param>
        /// <param name="defaultTo"></param>
        /// <returns></returns>
        public T getValue<T>(string key, T defaultTo)
        {
            // The default is used only when the key is absent. A key registered with another type
            // throws on the cast instead of falling back.
            if (Attributes.ContainsKey(key))
            {
                return (T)Convert.ChangeType(((SOLNOTECAttribute<T>)Attributes[key]).Value, typeof(T));
            }
            return (T)Convert.ChangeType(defaultTo, typeof(T));
        }

        /// <summary>
        /// Return a value based on key
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public string getString(string key)
        {
            // Missing keys give empty string, 0, false or 0 from these getters. A key registered
            // under another type throws InvalidCastException rather than returning the default.
            if (Attributes.ContainsKey(key) == false)
            {
                return string.Empty;
            }
            return ((SOLNOTECAttribute<string>)Attributes[key]).Value;
        }

        /// <summary>
        /// Return a value based on key
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public long getLong(string key)
        {
            if (Attributes.ContainsKey(key) == false)
            {
                return 0;
            }
            return ((SOLNOTECAttribute<long>)Attributes[key]).Value;
        }

        /// <summary>
        /// Return a value based on key
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool getBool(string key)
        {
            if (Attributes.ContainsKey(key) == false)
            {
                return false;
            }
            return ((SOLNOTECAttribute<bool>)Attributes[key]).Value;
        }

        /// <summary>
        /// Return a value based on key
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public double getDouble(string key)
        {
            if (Attributes.ContainsKey(key) == false)
            {
                return 0;
            }
            return ((SOLNOTECAttribute<double>)Attributes[key]).Value;
        }

        #endregion Value Functions
    }
}
