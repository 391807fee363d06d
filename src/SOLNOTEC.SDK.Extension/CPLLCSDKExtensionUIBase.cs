/*
 * Shared base for UI extensions hosted by an ICPLLCOwner: each instance builds an Id from Prefix
 * and instanceIndex, and names its properties, actions and events by adding suffixes to that Id.
 * The protected helpers register entries in the owner's Properties, Actions and Events
 * dictionaries. They wrap every action handler so its exceptions go to onException instead of
 * escaping. Subclasses override the virtual establish, retrieve, initialize and create steps.
 * establishProperties, uiCommon and updateUI all read hasVisible and hasEnable, so the bindings
 * match the properties that were created.
 */
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;
using System;
using System.Collections.Generic;
using System.Linq;

using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.Extension
{
    public partial class CPLLCSDKExtensionUIBase : IDisposable
    {
        public const string sfLabel = "L";
        public const string sfSecondary = "S";
        public const string sfStatusIcon = "SI";
        public const string sfIcon = "I";
        public const string sfValue = "N";
        public const string sfToggle = "T";
        public const string sfRange = "R";
        public const string sfAvailable = "A";
        public const string sfButtonLabel = "BL";
        public const string sfFormat = "F";
        public const string sfError = "ER";
        public const string sfColor = "C";
        public const string sfLine1 = "1";
        public const string sfLine2 = "2";
        public const string sfLine3 = "3";
        public const string sfVisible = "V";
        public const string sfEnable = "E";
        public const string cArgs = "args";

        internal Action<string> consoleHandler;
        private Action<string, Exception> exceptionHandler;

        internal ICPLLCOwner owner;
        internal SOLNOTECBaseDevice device;
        internal CPLLCSDKDeviceSettings settings;
        internal int instanceIndex;
        internal string instanceName;
        internal bool hasBeenEstablished;
        internal int requestedIndex;
        internal bool testing;
        internal bool hasBeenRetrieved;
        internal bool hasActions;
        internal bool hasProperties;
        internal bool hasEvent;
        internal bool hasBeenInitialized;

        public Action<string> onConsole
        {
            get
            {
                // Tracing is hidden only when an owner exists and reports isTesting false; with no
                // owner the ?? falls back to true, so the handler is returned. Callers use
                // onConsole?.Invoke, so a null result just skips the message.
                if (!(owner?.isTesting ?? true)) return null;
                return consoleHandler;
            }
            set { consoleHandler = value; }
        }

        public Action<string, Exception> onException
        {
            get { return exceptionHandler; }
            set { exceptionHandler = value; }
        }

        private string prefix = "Ext";
        public string Prefix
        {
            get { return prefix; }
            protected set { prefix = value; }
        }

        private bool useVisible = true;
        private bool useEnable = true;

        public bool hasVisible
        {
            get { return useVisible; }
            set { useVisible = value; }
        }

        public bool hasEnable
        {
            get { return useEnable; }
            set { useEnable = value; }
        }

        public string Id
        {
            // For example, Prefix "Ext" and instanceIndex 3 give "Ext3"; every name this instance
            // registers starts with it, so two instances with the same prefix and index would
            // overwrite each other's dictionary entries.
            get { return $"{Prefix}{instanceIndex}"; }
        }

        public string prVisible
        {
            get { return pr("Visible"); }
        }

        public string prEnable
        {
            get { return pr("Enabled"); }
        }

        /// <summary>
        /// The trace is gated by the owner's testing state through onConsole, not by the flag
        /// stored here.
        /// </summary>
        public virtual void Link(bool isTesting = false)
        {
            onConsole?.Invoke($"{Id} {instanceName} {isTesting}");
            testing = isTesting;
        }

        public virtual string Name
        {
            get { return instanceName; }
            set { instanceName = value; }
        }

        public virtual void Dispose()
        {
        }

        /// <summary>
        /// The base versions of these six lifecycle hooks do nothing; subclasses override the ones
        /// they use.
        /// </summary>
        public virtual void establishAttributes()
        {
        }

        public virtual void retrieveAttributes()
        {
        }

        public virtual void establishActions()
        {
        }

        public virtual void establishEvents()
        {
        }

        public virtual void initializeUI()
        {
        }

        public virtual void updateDeviceValues()
        {
        }

        /// <summary>
        /// For example, Id "But2" and "Label" give "But2Label".
        /// </summary>
        public string pr(string suffix)
        {
            return Id + suffix;
        }

        /// <summary>
        /// Trims both inputs and treats null as empty. ("Source", "HDMI") gives "Source-HDMI";
        /// ("Source", "source") gives "Source"; ("Source", "source-HDMI") returns the text
        /// unchanged so the prefix is not doubled; ("", "HDMI") gives "HDMI".
        /// </summary>
        public static string friendlyName(string type, string text)
        {
            type = type?.Trim() ?? string.Empty;
            text = text?.Trim() ?? string.Empty;

            if (type.Length == 0) return text;
            if (text.Length == 0 || string.Equals(type, text, StringComparison.OrdinalIgnoreCase)) return type;
            if (text.StartsWith(type + "-", StringComparison.OrdinalIgnoreCase)) return text;

            return type + "-" + text;
        }

        /// <summary>
        /// "volume" gives "SetVolume" and "But2" gives "SetBut2"; null and empty come back
        /// unchanged.
        /// </summary>
        public static string setCommand(string property)
        {
            if (string.IsNullOrEmpty(property)) return property;
            return $"Set{char.ToUpper(property[0])}{property.Substring(1)}";
        }

        /// <summary>
        /// False when there is no owner, or when the owner is not both licensed and enabled.
        /// </summary>
        protected bool isActive
        {
            get { return owner != null && owner.isLicensed && owner.isEnabled; }
        }

        /// <summary>
        /// Assigning through the indexer replaces any entry already stored under name; owner must
        /// be non-null.
        /// </summary>
        protected SOLNOTECProperty<T> addProperty<T>(string name, string range = null, string avail = null)
        {
            onConsole?.Invoke(Id + " " + instanceName + " addProperty " + name);

            var prop = new SOLNOTECProperty<T>(owner, name, range, avail, null, null, false, true);
            owner.Properties[name] = prop;
            return prop;
        }

        protected void setProperty<T>(string name, T value)
        {
            onConsole?.Invoke($"{Id} {instanceName} setProperty {name} = {value}");
            // Unknown names are ignored. The cast requires T to match the type used in
            // addProperty, otherwise it throws InvalidCastException.
            if (!owner.Properties.ContainsKey(name)) return;

            ((SOLNOTECProperty<T>)owner.Properties[name]).Value = value;
        }

        protected T getProperty<T>(string name)
        {
            onConsole?.Invoke(Id + " " + instanceName + " getProperty " + name);
            // Returns default(T) for an unknown name, for example false for bool, so a missing
            // property looks the same as one holding that default.
            if (!owner.Properties.ContainsKey(name)) return default(T);

            return ((SOLNOTECProperty<T>)owner.Properties[name]).Value;
        }

        /// <summary>
        /// The wrapper runs handler and reports any exception through onException, tagged with Id,
        /// instance name and action name. It then swallows the exception, so nothing reaches the
        /// action's caller.
        /// </summary>
        protected SOLNOTECAction addUIAction(string name, Action handler)
        {
            onConsole?.Invoke(Id + " " + instanceName + " addUIAction " + name);
            SOLNOTECAction.Remove(owner, name);
            var action = SOLNOTECAction.UI(owner, name);
            action.onExecuted += (action_name, args) =>
            {
                try
                {
                    onConsole?.Invoke($"{Id} {instanceName} ui {name}");
                    handler?.Invoke();
                }
                catch (Exception e)
                {
                    onException?.Invoke($"{Id} {instanceName} {name}", e);
                }
            };

            return action;
        }

        /// <summary>
        /// The single string[] parameter is named "Args", the key getArgs reads.
        /// </summary>
        protected SOLNOTECAction addUIArgsAction(string name, Action<List<string>> handler)
        {
            onConsole?.Invoke(Id + " " + instanceName + " addUIArgsAction " + name);
            SOLNOTECAction.Remove(owner, name);
            owner.Actions[name] = new SOLNOTECAction(owner, name, name);
            owner.Actions[name].AddParameter<string[]>("Args");
            owner.Actions[name].Create();
            owner.Actions[name].onExecuted += (action, args) =>
            {
                // Feedback and argument parsing happen outside the try block, so an exception from
                // them is not routed to onException.
                owner.Actions[name].triggerFeedback();
                var list = getArgs(args);

                try
                {
                    onConsole?.Invoke($"{Id} {instanceName} args {name} {string.Join(", ", list)}");
                    handler?.Invoke(list);
                }
                catch (Exception e)
                {
                    onException?.Invoke($"{Id} {instanceName} {name}", e);
                }
            };

            return owner.Actions[name];
        }

        /// <summary>
        /// The value is read from the "value" argument; a missing key or a failed conversion to T
        /// throws inside the try, so the handler is skipped and onException is called.
        /// </summary>
        protected SOLNOTECAction addSetAction<T>(string property, Action<T> handler)
        {
            onConsole?.Invoke(Id + " " + instanceName + " addSetAction " + property);

            var command = setCommand(property);
            SOLNOTECAction.Remove(owner, command);
            var action = SOLNOTECAction.set<T>(owner, command);
            action.onExecuted += (def, args) =>
            {
                try
                {
                    var value = args["value"].GetValue<T>();
                    onConsole?.Invoke($"{Id} {instanceName} set {property} {value}");
                    handler?.Invoke(value);
                }
                catch (Exception e)
                {
                    onException?.Invoke(Id + " " + instanceName + " set " + property, e);
                }
            };

            return action;
        }

        protected SOLNOTECAction addSequenceAction(string name, string friendly, Action handler)
        {
            onConsole?.Invoke(Id + " " + instanceName + " addSequenceAction " + name + " " + friendly);
            SOLNOTECAction.Remove(owner, name);
            var sequence = SOLNOTECAction.SQ(owner, name, friendly);
            sequence.onExecuted += (def, args) =>
            {
                try
                {
                    onConsole?.Invoke($"{Id} {instanceName} sequence {name} {friendly}");
                    handler?.Invoke();
                }
                catch (Exception e)
                {
                    onException?.Invoke($"{Id} {instanceName} {name}", e);
                }
            };

            return sequence;
        }

        /// <summary>
        /// At run time the value is read from args under parameter; if that argument is absent, the
        /// lookup throws and the error goes to onException instead.
        /// </summary>
        protected SOLNOTECAction addSequenceAction<T>(string name, string friendly, string parameter, Action<T> handler, string units = null, string range = null, string available = null)
        {
            onConsole?.Invoke($"{Id} {instanceName} addSequenceAction {name} {friendly} {parameter}");
            SOLNOTECAction.Remove(owner, name);
            var sequence = SOLNOTECAction.get<T>(owner, name, friendly, parameter, units, range, available);
            sequence.onExecuted += (def, args) =>
            {
                try
                {
                    var value = args[parameter].GetValue<T>();
                    onConsole?.Invoke($"{Id} {instanceName} sequence {name} {value}");
                    handler?.Invoke(value);
                }
                catch (Exception e)
                {
                    onException?.Invoke($"{Id} {instanceName} {name}", e);
                }
            };

            return sequence;
        }

        /// <summary>
        /// When an execution omits parameter2, missing is passed in its place; with missing 0, for
        /// example, the handler receives (value1, 0). parameter1 has no such fallback.
        /// </summary>
        protected SOLNOTECAction addSequenceAction<T1, T2>(string name, string friendly, string parameter1, string parameter2, Action<T1, T2> handler, T2 missing, string available1 = null, string range2 = null)
        {
            onConsole?.Invoke($"{Id} {instanceName} addSequenceAction {name} {friendly} {parameter1} {parameter2}");
            SOLNOTECAction.Remove(owner, name);
            var sequence = new SOLNOTECAction(owner, name, friendly);
            owner.Actions[name] = sequence;
            sequence.AddParameter<T1>(parameter1, null, null, available1);
            sequence.AddParameter<T2>(parameter2, range2, null, null, false, true);
            sequence.Create(true);
            sequence.onExecuted += (def, args) =>
            {
                try
                {
                    var value1 = args[parameter1].GetValue<T1>();
                    var value2 = args.ContainsKey(parameter2) ? args[parameter2].GetValue<T2>() : missing;
                    onConsole?.Invoke($"{Id} {instanceName} sequence {name} {value1} {value2}");
                    handler?.Invoke(value1, value2);
                }
                catch (Exception e)
                {
                    onException?.Invoke($"{Id} {instanceName} {name}", e);
                }
            };

            return sequence;
        }

        protected void removeAction(string name)
        {
            onConsole?.Invoke($"{Id} {instanceName} removeAction {name}");
            SOLNOTECAction.Remove(owner, name);
        }

        /// <summary>
        /// Does nothing for unknown names; otherwise it calls the property's own Remove, then drops
        /// the key.
        /// </summary>
        protected void removeProperty(string name)
        {
            onConsole?.Invoke($"{Id} {instanceName} removeProperty {name}");
            if (!owner.Properties.ContainsKey(name)) return;

            owner.Properties[name].Remove();
            owner.Properties.Remove(name);
        }

        protected SOLNOTECEvent addEvent(string name, string friendly)
        {
            onConsole?.Invoke($"{Id} {instanceName} addEvent {name} {friendly}");
            SOLNOTECEvent.Remove(owner, name);
            owner.Events[name] = new SOLNOTECEvent(owner, name, friendly, true);

            return owner.Events[name];
        }

        protected void removeEvent(string name)
        {
            onConsole?.Invoke($"{Id} {instanceName} removeEvent {name}");
            SOLNOTECEvent.Remove(owner, name);
        }

        protected void raiseEvent(string name)
        {
            onConsole?.Invoke($"{Id} {instanceName} raiseEvent {name}");
            // Raising an event that was never added does nothing.
            if (!owner.Events.ContainsKey(name)) return;

            owner.Events[name].Trigger();
        }

        protected void addSaved<T>(string name, T start)
        {
            onConsole?.Invoke($"{Id} {instanceName} addSaved {name} = {start}");
            owner.nd.addSaved(name, start);
        }

        protected T getSaved<T>(string name, T value)
        {
            onConsole?.Invoke($"{Id} {instanceName} getSaved {name}");
            return owner.nd.getSaved(name, value);
        }

        protected void storeSaved<T>(string name, T value)
        {
            onConsole?.Invoke($"{Id} {instanceName} storeSaved {name} = {value}");
            // Uses the owner's ConfigurationController, falling back to the one on owner.Base when
            // the first is null.
            owner.nd.storeSaved(name, value, owner.ConfigurationController ?? owner.Base?.ConfigurationController);
        }

        protected void addParameters(string id, string title, string[] names, string example, string value = "", bool required = false)
        {
            onConsole?.Invoke(Id + " " + instanceName + " addParameters " + id);
            owner.nd.addParameters(id, title, names, example, value, required);
        }

        protected string[] getParameters(string id, int count)
        {
            onConsole?.Invoke($"{Id} {instanceName} getParameters {id} {count}");
            return owner.nd.getParameters(id, count);
        }

        /// <summary>
        /// Tries, in order, a string list, a long list, a single string and a single long; if none
        /// succeeds, it uses ToString, and the first conversion that works decides the result. A
        /// null dictionary, or one without "Args", yields an empty list rather than null. A string
        /// list is returned as the same object.
        /// </summary>
        public static List<string> getArgs(IDictionary<string, DriverEntityValue> args)
        {
            var results = new List<string>();
            if (args == null || !args.ContainsKey("Args")) return results;

            List<string> list;
            List<long> intList;
            string text;
            long number;

            var value = args["Args"];
            if (value.TryGetValueAsList(out list) && list != null) return list;
            if (value.TryGetValueAsList(out intList) && intList != null)
            {
                foreach (var item in intList)
                {
                    results.Add($"{item}");
                }

                return results;
            }

            if (value.TryGetValue(out text) && text != null)
            {
                results.Add(text);
                return results;
            }

            if (value.TryGetValue(out number))
            {
                results.Add($"{number}");
                return results;
            }

            results.Add(value.ToString());
            return results;
        }

        /// <summary>
        /// With both flags off this returns an empty string.
        /// </summary>
        protected string uiCommon()
        {
            onConsole?.Invoke(Id + " " + instanceName + " uiCommon " + hasVisible + " " + hasEnable);
            return
                (hasVisible ? CPLLCSDKUIX.uiVisible(prVisible) : string.Empty) +
                (hasEnable ? CPLLCSDKUIX.uiEnabled(prEnable) : string.Empty);
        }

        /// <summary>
        /// Each flag property starts true and is created only when its flag is set.
        /// </summary>
        public virtual void establishProperties()
        {
            onConsole?.Invoke($"{Id} {instanceName} establishProperties {hasVisible} {hasEnable}");

            if (hasVisible)
            {
                var visible = addProperty<bool>(prVisible);
                visible.Value = true;
            }

            if (hasEnable)
            {
                var enable = addProperty<bool>(prEnable);
                enable.Value = true;
            }
        }

        public virtual string createUI(int indent)
        {
            onConsole?.Invoke($"{Id} {instanceName} createUI {indent}");
            return string.Empty;
        }

        /// <summary>
        /// A flag that is off skips its property; setProperty would ignore the name anyway if it
        /// was never created.
        /// </summary>
        public virtual void updateUI(bool visible = true, bool enabled = true)
        {
            onConsole?.Invoke($"{Id} {instanceName} update {visible} {enabled}");
            if (hasVisible)
            {
                setProperty<bool>(prVisible, visible);
            }

            if (hasEnable)
            {
                setProperty<bool>(prEnable, enabled);
            }
        }
    }
}
