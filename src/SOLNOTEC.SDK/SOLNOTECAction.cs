/*
 * Wraps one named command on a device entity. A caller builds an action for an owner, describes
 * its parameters and optional return type, then calls Create, which reads those settings once and
 * registers a delegate command on the owner's entity, so AddParameter and AddReturn must come
 * before Create. When the command runs, _commandExecute calls _execute, which takes its result
 * either from onExecute or from returnedValue after onExecuted; _returned turns that into a
 * command result. Static helpers build common action shapes, store them in the owner's Actions
 * map, and read typed arguments back out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;

namespace SOLNOTEC.SDK
{
    public partial class SOLNOTECAction
    {
        /// <summary>
        /// The getter hands out the console callback only while the owner reports testing, or when
        /// there is no owner at all, so every onConsole?.Invoke in this class is silent on a
        /// non-testing device.
        /// </summary>
        public Action<string> onConsole { get => (_device?.isTesting ?? true) ? _onConsole : null; set => _onConsole = value; } private Action<string> _onConsole;
        public Action<string, Exception> onException;
        public Action<string, IDictionary<string, DriverEntityValue>> onExecuted;

        public string Name { get => _name; set => _name = value; }             private string _name;
        public string Friendly { get => _friendly; set => _friendly = value; } private string _friendly;

        internal ReflectedAttributeDriverEntity _entity                { get; set; }
        internal ICPLLCOwner _device                                   { get; set; }
        internal DelegateCommandInstance _commandInstance              { get; set; }
        public List<KeyValuePair<string, DriverEntityParameterDefinition>> _parameters { get; set; }

        public SOLNOTECAction()
        { }

        public SOLNOTECAction(ICPLLCOwner owner, string name, string friendly = null)
        {
            _device = owner;
            Name = name;
            Friendly = friendly;
            _entity = _device.Entity;

            _parameters = new List<KeyValuePair<string, DriverEntityParameterDefinition>>();
        }
        public override string ToString() => "Action:" + Name + "->ICPLLCOwner";

        /// <summary>
        /// Passing typeRef means AddParameter neither calls FromType nor builds an inline type, so
        /// the parameter refers to the named type only.
        /// </summary>
        public void AddEnumParameter<T>(string name, string typeRef) => AddParameter<T>(name, null, null, null, false, false, null, typeRef); // used for enums
        public void AddParameter<T>(string name, string rangeProperty = null, string relativeRange = null, string availableValues = null, bool optFeat = false, bool optParam = false, string units = null, string typeRef = null)
        {
            onConsole?.Invoke("Action:" + Name + " AddParameter:" + name + " -> " + typeof(T).Name);
            if (_parameters == null)
                _parameters = new List<KeyValuePair<string, DriverEntityParameterDefinition>>();

            DriverEntityLocalizedString paramName = default(DriverEntityLocalizedString);
            DriverEntityValueType _valType, paramItemType; string paramTypeRef, paramItemRef; DriverEntityTypeDefinition paramType;
            DriverEntityParameterDefinition param;

            // Splits T into its value type, item type, and the type references for the value and
            // for its items.
            SOLNOTECEntityConvert.describe(typeof(T), out _valType, out paramItemType, out paramTypeRef, out paramItemRef);

            // With no explicit reference and a known owner, FromType is called for T; its result
            // is not used here.
            if ((typeRef == null) && (_device != null))
                SOLNOTECTypeDefinition.FromType(_device, typeof(T), null);
            // An explicit typeRef overrides the reference derived from T, and an inline definition
            // carrying units is built only when neither exists. For example units "dB" with a T
            // that yields no reference gives an inline definition, while typeRef "Mode" gives
            // paramType null.
            paramTypeRef = (typeRef ?? paramTypeRef);
            paramType = ((paramTypeRef == null) ? new DriverEntityTypeDefinition(_valType, paramItemType, paramItemRef, null, units, null, null) : null);

            param = new DriverEntityParameterDefinition(paramName, paramTypeRef, paramType, rangeProperty, relativeRange, null, availableValues, optFeat, optParam);
            _parameters.Add(new KeyValuePair<string, DriverEntityParameterDefinition>(name, param));
            onConsole?.Invoke(string.Format(
                "Add Parameter {0} {1}[{2},{3}({4})]",
                Name, name,
                _valType, paramItemType, paramTypeRef, paramItemRef));
        }

        bool _return { get; set; }
        string _returnId { get; set; }
        DriverEntityTypeDefinition _returnDef { get; set; }
        /// <summary>
        /// Result slot for the onExecuted path: _execute clears it, raises onExecuted, then reads
        /// it back under _semExecute.
        /// </summary>
        public object returnedValue { get; set; }
        public void AddReturn<T>(string typeRef = null)
        {
            onConsole?.Invoke("Action:" + Name + " AddReturn -> " + typeof(T).Name + "|" + typeRef);
            AddReturn(typeof(T), typeRef);
        }
        public void AddReturn(Type type, string typeRef = null)
        {
            onConsole?.Invoke("Action:" + Name + " AddReturn -> " + type.Name + "|" + typeRef);

            string returnId; DriverEntityTypeDefinition returnDef;
            returnDefinition(_device, type, typeRef, out returnId, out returnDef);
            _return = true; _returnId = returnId; _returnDef = returnDef;
        }
        /// <summary>
        /// Lists always get an inline definition whose items use typeRef or the derived item
        /// reference, and id stays null. Other types get id = typeRef or the derived reference,
        /// with an inline definition only when both are null; for example a non-list with typeRef
        /// "Preset" yields id "Preset" and def null.
        /// </summary>
        public static void returnDefinition(ICPLLCOwner owner, Type type, string typeRef, out string id, out DriverEntityTypeDefinition def)
        {
            DriverEntityValueType _valType, itemValueType;
            string valueTypeRef, itemTypeRef;
            SOLNOTECEntityConvert.describe(type, out _valType, out itemValueType, out valueTypeRef, out itemTypeRef);

            if ((owner != null) && (typeRef == null))
                SOLNOTECTypeDefinition.FromType(owner, type, null);

            id = null; def = null;
            if (_valType == DriverEntityValueType.List)
                def = new DriverEntityTypeDefinition(_valType, itemValueType, typeRef ?? itemTypeRef);
            else
            {
                id = typeRef ?? valueTypeRef;
                if (id == null)
                    def = new DriverEntityTypeDefinition(_valType);
            }
        }

        /// <summary>
        /// prog goes into the command metadata; translate decides whether Name is passed as the
        /// second argument of the friendly name.
        /// </summary>
        public void Create(bool prog = true, bool translate = false)
        {
            onConsole?.Invoke(string.Format(
                "Action:{0} Create:{1}->{2}",
                Name, _returnId, _returnDef?.Type));

            var friendlyName = new DriverEntityLocalizedString(Friendly, translate ? Name : null);

            // An empty or missing parameter list becomes null rather than an empty dictionary; two
            // parameters with the same name make ToDictionary throw ArgumentException.
            var parameters = (_parameters == null || _parameters.Count == 0) ? null : (_parameters?.ToDictionary(p => p.Key, p => p.Value));
            var command = new DriverEntityCommandDefinition(parameters, _returnDef, _returnId, friendlyName);
            var commandInfo = new DriverEntityCommandMetadata(prog);
            _commandInstance = new DelegateCommandInstance(Name, command, commandInfo, _commandExecute, _parameters?.Select(p => p.Key));

            // With a null entity, as after the parameterless constructor, the command instance is
            // built but not registered anywhere.
            _entity?.AddCommand(_entity, Name, _commandInstance);

            onConsole?.Invoke("Action:" + Name + " Create->Completed");
        }

        public void Remove()
        {
            onConsole?.Invoke("Action:" + Name + " Remove");
            _entity.RemoveCommand(Name);
        }

        /// <summary>
        /// No exception escapes: a failure inside _execute becomes
        /// DriverEntityCommandResult.Failure, and an exception from the completion callback a is
        /// only reported through onException.
        /// </summary>
        internal void _commandExecute(string n, object d, IDictionary<string, DriverEntityValue> p, EntityTypeLookup l, Action<DriverEntityCommandResult> a)
        {
            DriverEntityCommandResult _result;
            try
            {
                onConsole?.Invoke(string.Format("Action:{0} exe:{1} hnd:{2}", Name, _return, onExecute != null));
                // When the platform supplies no type lookup, one is built from the owner for
                // converting the returned value.
                _result = _execute(n, p, l ?? SOLNOTECEntityConvert.lookupFor(_device));
            }
            catch (Exception ex)
            {
                onException?.Invoke("Action:" + Name + " Executed->EXCEPTION->", ex);
                _result = DriverEntityCommandResult.Failure;
            }
            try
            {
                a?.Invoke(_result);
            }
            catch (Exception e)
            {
                onException?.Invoke("Action:" + Name + " Executed->Called ACTION->EXCEPTION->", e);
            }
        }
        public Func<string, IDictionary<string, DriverEntityValue>, object> onExecute;
        readonly object _semExecute = new object();
        /// <summary>
        /// Three paths in priority order: onExecute supplies the result directly; an action without
        /// a declared return raises onExecuted and completes; otherwise onExecuted runs under
        /// _semExecute and returnedValue becomes the result. The lock stops concurrent executions
        /// from clearing or reading each other's returnedValue between reset and read.
        /// </summary>
        private DriverEntityCommandResult _execute(string name, IDictionary<string, DriverEntityValue> arguments, EntityTypeLookup typeLookup)
        {
            onConsole?.Invoke("Action:" + Name + " Executed");
            if (onExecute != null)
            {
                onExecuted?.Invoke(name, arguments);
                return _returned(onExecute(name, arguments), typeLookup);
            }
            if (!_return)
            {
                onExecuted?.Invoke(name, arguments);
                return DriverEntityCommandResult.Completed;
            }
            lock (_semExecute)
            {
                returnedValue = null;
                onExecuted?.Invoke(name, arguments);
                onConsole?.Invoke(string.Format("Action:{0} returned:{1}", Name, returnedValue));

                return _returned(returnedValue, typeLookup);
            }
        }
        /// <summary>
        /// A DriverEntityCommandResult passes through unchanged, so a handler can return Failure
        /// itself. Without a declared return any other value, null included, yields Completed; with
        /// one, the value is converted through the lookup and wrapped by FromResult.
        /// </summary>
        private DriverEntityCommandResult _returned(object result, EntityTypeLookup typeLookup)
        {
            onConsole?.Invoke("Action:" + Name + " result.GetType->" + result?.GetType().Name);
            if (result is DriverEntityCommandResult)
                return (DriverEntityCommandResult)result;

            if (!_return)
                return DriverEntityCommandResult.Completed;

            var value = SOLNOTECEntityConvert.toValue(result, typeLookup);
            return DriverEntityCommandResult.FromResult(value);
        }

        /// <summary>
        /// A missing key yields default(T) instead of throwing; present values convert without a
        /// type lookup.
        /// </summary>
        public static T getType<T>(IDictionary<string, DriverEntityValue> args, string key)
        {
            if (!args.ContainsKey(key)) return default(T);
            return SOLNOTECEntityConvert.fromValue<T>(args[key], null);
        }
        /// <summary>
        /// These three index directly, so a missing key throws KeyNotFoundException; the Null
        /// variants below return null instead.
        /// </summary>
        public static long getLong(IDictionary<string, DriverEntityValue> args, string key) => args[key].GetValue<long>();
        public static double getDouble(IDictionary<string, DriverEntityValue> args, string key) => args[key].GetValue<double>();
        public static bool getBool(IDictionary<string, DriverEntityValue> args, string key) => args[key].GetValue<bool>();

        public static long? getLongNull(IDictionary<string, DriverEntityValue> args, string key) => (args.ContainsKey(key) ? (long?)args[key].GetValue<long>() : null);
        public static string getString(IDictionary<string, DriverEntityValue> args, string key) => (args.ContainsKey(key) ? args[key].GetValue<string>() : null);
        public static double? getDoubleNull(IDictionary<string, DriverEntityValue> args, string key) => (args.ContainsKey(key) ? (double?)args[key].GetValue<double>() : null);
        public static bool? getBoolNull(IDictionary<string, DriverEntityValue> args, string key) => (args.ContainsKey(key) ? (bool?)args[key].GetValue<bool>() : null);

        /// <summary>
        /// A missing value displays as "Invalid!"; others format with the current culture, so 1.5
        /// may appear as "1,5".
        /// </summary>
        public static string getLongDisplay(long? value) { if (!value.HasValue) return "Invalid!"; else return string.Format("{0}", value); }
        public static string getDoubleDisplay(double? value) { if (!value.HasValue) return "Invalid!"; else return string.Format("{0}", value); }
        public static string getBoolDisplay(bool? value) { if (!value.HasValue) return "Invalid!"; else return string.Format("{0}", value); }

        public static SOLNOTECAction SQ(ICPLLCOwner owner, string name, string friendly) => newAction(owner, name, friendly, true);  // standard quick action
        public static SOLNOTECAction UI(ICPLLCOwner owner, string name) => newAction(owner, name, null, false);                    // UI action

        /// <summary>
        /// Indexer assignment replaces any action already stored under the name. Create runs at
        /// once, so parameters or a return added to the returned action afterwards are not part of
        /// its command.
        /// </summary>
        public static SOLNOTECAction newAction(ICPLLCOwner owner, string name, string friendly = null, bool prog = false)
        {
            owner.Actions[name] = new SOLNOTECAction(owner, name, friendly);
            owner.Actions[name].Create(prog);
            return owner.Actions[name];
        }
        public static SOLNOTECAction set<T>(ICPLLCOwner owner, string name)
        {
            owner.Actions[name] = new SOLNOTECAction(owner, name);
            owner.Actions[name].AddParameter<T>("value");
            owner.Actions[name].Create(false);
            return owner.Actions[name];
        }
        /// <summary>
        /// Registers a programmable action with one required parameter named by param, with
        /// optional units, range property and available values.
        /// </summary>
        public static SOLNOTECAction get<T>(ICPLLCOwner owner, string name, string friendlyName, string param, string units = null, string range = null, string availableValues = null)
        {
            owner.Actions[name] = new SOLNOTECAction(owner, name, friendlyName);
            owner.Actions[name].AddParameter<T>(param, range, null, availableValues, optParam: false, units: units);
            owner.Actions[name].Create();
            return owner.Actions[name];
        }

        /// <summary>
        /// Unknown names are ignored; otherwise the command leaves the entity before the entry
        /// leaves Actions.
        /// </summary>
        public static void Remove(ICPLLCOwner owner, string name)
        {
            if (!owner.Actions.ContainsKey(name)) return;
            owner.Entity.RemoveCommand(name);
            owner.Actions.Remove(name);
        }
    }

}
