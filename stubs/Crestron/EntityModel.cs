// Stand-in for Crestron's driver SDK (Crestron Home is the host program; it is not rebuilt).
// Driver entities keep their properties, commands, events and type references; the host reads and drives them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel.Attributes;

namespace Crestron.DeviceDrivers.SDK.EntityModel
{
    public delegate EntityTypeInstance EntityTypeLookup(string id);

    public abstract class EntityTypeInstance
    {
        protected EntityTypeInstance(DriverEntityTypeDefinition definition) { Definition = definition; }
        public DriverEntityTypeDefinition Definition { get; }
        public virtual Type CorrespondingType => null;
        public abstract DriverEntityValue ToValue(object o, EntityTypeLookup typeLookup);
        public abstract object InstanceFromValue(DriverEntityValue value, EntityTypeLookup typeLookup);
        public abstract object InstanceDictionaryFromValueDictionary(IDictionary<string, DriverEntityValue> value, EntityTypeLookup typeLookup);
        public abstract object InstanceCollectionFromValueCollection(ICollection<DriverEntityValue> value, EntityTypeLookup typeLookup);
    }

    public abstract class PropertyInstance
    {
        public abstract DriverEntityValue? GetValue(object owner, EntityTypeLookup typeLookup);
    }

    public class DelegatePropertyInstance : PropertyInstance
    {
        readonly Func<object, EntityTypeLookup, DriverEntityValue?> _getter;

        public DelegatePropertyInstance(DriverEntityPropertyDefinition definition, DriverEntityPropertyMetadata metadata,
            Func<object, EntityTypeLookup, DriverEntityValue?> getter)
        {
            Definition = definition;
            Metadata = metadata;
            _getter = getter;
        }
        public DriverEntityPropertyDefinition Definition { get; }
        public DriverEntityPropertyMetadata Metadata { get; }
        public override DriverEntityValue? GetValue(object owner, EntityTypeLookup typeLookup) => _getter?.Invoke(owner, typeLookup);
    }

    public abstract class CommandInstance
    {
        public abstract void Execute(string name, IDictionary<string, DriverEntityValue> parameters, EntityTypeLookup typeLookup,
            Action<DriverEntityCommandResult> done);
    }

    public class DelegateCommandInstance : CommandInstance
    {
        public delegate void ExecuteFunc(string name, object owner, IDictionary<string, DriverEntityValue> parameters,
            EntityTypeLookup typeLookup, Action<DriverEntityCommandResult> done);

        readonly ExecuteFunc _execute;

        public DelegateCommandInstance(string name, DriverEntityCommandDefinition definition, DriverEntityCommandMetadata metadata,
            ExecuteFunc execute, IEnumerable<string> parameterNames)
        {
            Name = name;
            Definition = definition;
            Metadata = metadata;
            _execute = execute;
            ParameterNames = parameterNames?.ToList() ?? new List<string>();
        }
        public string Name { get; }
        public DriverEntityCommandDefinition Definition { get; }
        public DriverEntityCommandMetadata Metadata { get; }
        public IList<string> ParameterNames { get; }

        public override void Execute(string name, IDictionary<string, DriverEntityValue> parameters, EntityTypeLookup typeLookup,
            Action<DriverEntityCommandResult> done)
        {
            _execute(name, null, parameters ?? new Dictionary<string, DriverEntityValue>(), typeLookup, done);
        }
    }

    /// <summary> A command that finds another of the entity's commands by name and runs it. </summary>
    public abstract class ExtensionCommandExecutor : CommandInstance
    {
        protected readonly Func<string, CommandInstance> _getCommand;
        protected readonly IComponentLogger _logger;

        protected ExtensionCommandExecutor(Func<string, CommandInstance> getCommand, IComponentLogger logger)
        {
            _getCommand = getCommand;
            _logger = logger;
        }
    }

    /// <summary> "DO": runs the entity command named by the "command" parameter with the other parameters. </summary>
    public class ExtensionDoCommandExecutor : ExtensionCommandExecutor
    {
        public ExtensionDoCommandExecutor(Func<string, CommandInstance> getCommand, IComponentLogger logger) : base(getCommand, logger)
        {
        }

        public override void Execute(string name, IDictionary<string, DriverEntityValue> parameters, EntityTypeLookup typeLookup,
            Action<DriverEntityCommandResult> done)
        {
            string command = null;
            CommandInstance target = parameters != null && parameters.TryGetValue("command", out DriverEntityValue value)
                && value.TryGetValue(ref command) ? _getCommand(command) : null;
            if (target == null)
            {
                _logger?.Log("DO: no command " + command);
                done?.Invoke(DriverEntityCommandResult.Failure);
                return;
            }
            Dictionary<string, DriverEntityValue> rest = parameters.Where(p => p.Key != "command").ToDictionary(p => p.Key, p => p.Value);
            target.Execute(command, rest, typeLookup, done);
        }
    }

    /// <summary> "SETPROP": sets the property named by "property" to "value" through its set command. </summary>
    public class ExtensionSetPropertyValueExecutor : ExtensionCommandExecutor
    {
        public ExtensionSetPropertyValueExecutor(Func<string, CommandInstance> getCommand, IComponentLogger logger) : base(getCommand, logger)
        {
        }

        public override void Execute(string name, IDictionary<string, DriverEntityValue> parameters, EntityTypeLookup typeLookup,
            Action<DriverEntityCommandResult> done)
        {
            string property = null;
            DriverEntityValue value = default(DriverEntityValue);
            CommandInstance setter = parameters != null && parameters.TryGetValue("property", out DriverEntityValue id)
                && id.TryGetValue(ref property) && parameters.TryGetValue("value", out value) ? _getCommand(property) : null;
            if (setter == null)
            {
                _logger?.Log("SETPROP: no setter for " + property);
                done?.Invoke(DriverEntityCommandResult.Failure);
                return;
            }
            setter.Execute(property, new Dictionary<string, DriverEntityValue> { { "value", value } }, typeLookup, done);
        }
    }

    public abstract class EventInstance
    {
    }

    /// <summary> An event the driver raises itself; each raise is recorded. </summary>
    public class ManuallyRaisedEventInstance : EventInstance
    {
        public ManuallyRaisedEventInstance(string name, DriverEntityEventDefinition definition, DriverEntityEventMetadata metadata)
        {
            Name = name;
            Definition = definition;
            Metadata = metadata;
        }
        public string Name { get; }
        public DriverEntityEventDefinition Definition { get; }
        public DriverEntityEventMetadata Metadata { get; }
        public int RaiseCount { get; private set; }
        public event Action<string> Raised;

        /// <summary>
        /// In this stub, raising an event only adds to RaiseCount and calls the local Raised
        /// handlers; in the Crestron SDK, raising an event sends it to the host.
        /// </summary>
        public void RaiseEvent()
        {
            RaiseCount++;
            Raised?.Invoke(Name);
        }
    }

    public class EntityState
    {
        public EntityState(IDictionary<string, DriverEntityValue> values) { PropertyValues = values; }
        public IDictionary<string, DriverEntityValue> PropertyValues { get; }
    }

    public class PropertyChangeTracker
    {
        public int Batches { get; private set; }

        /// <summary>
        /// In this stub the notify argument is ignored, the call only adds to Batches, and
        /// disposing the batch does nothing; in the Crestron SDK, property changes made inside a
        /// batch are gathered and reported to the host when the batch is disposed.
        /// </summary>
        public IDisposable StartBatchedUpdate(bool notify = true)
        {
            Batches++;
            return new Batch();
        }

        sealed class Batch : IDisposable
        {
            public void Dispose() { }
        }
    }

    /// <summary> A driver entity: properties, commands, events and type references kept by id. </summary>
    public abstract class BaseDriverEntity : IDisposable
    {
        readonly object _sync = new object();
        readonly Dictionary<string, PropertyInstance> _properties = new Dictionary<string, PropertyInstance>();
        readonly Dictionary<string, DriverEntityValue> _values = new Dictionary<string, DriverEntityValue>();
        readonly Dictionary<string, CommandInstance> _commands = new Dictionary<string, CommandInstance>();
        readonly Dictionary<string, EventInstance> _events = new Dictionary<string, EventInstance>();
        readonly Dictionary<string, EntityTypeInstance> _types = new Dictionary<string, EntityTypeInstance>();

        protected BaseDriverEntity(string controllerId) { ControllerId = controllerId; }

        public string ControllerId { get; }
        public PropertyChangeTracker PropertyChangeTracker { get; } = new PropertyChangeTracker();
        public int DefinitionChanges { get; private set; }

        public void AddProperty(object owner, string id, PropertyInstance property) { lock (_sync) _properties[id] = property; }
        public void RemoveProperty(string id) { lock (_sync) { _properties.Remove(id); _values.Remove(id); } }
        public void AddCommand(object owner, string id, CommandInstance command) { lock (_sync) _commands[id] = command; }
        public void RemoveCommand(string id) { lock (_sync) _commands.Remove(id); }
        public void AddEvent(object owner, string id, EventInstance evt) { lock (_sync) _events[id] = evt; }
        public void RemoveEvent(string id) { lock (_sync) _events.Remove(id); }
        public void AddTypeReference(string id, EntityTypeInstance type) { lock (_sync) _types[id] = type; }
        public void RemoveTypeReference(string id) { lock (_sync) _types.Remove(id); }

        public CommandInstance GetCommand(string id) { lock (_sync) return _commands.TryGetValue(id, out CommandInstance c) ? c : null; }
        public EventInstance GetEvent(string id) { lock (_sync) return _events.TryGetValue(id, out EventInstance e) ? e : null; }
        public EntityTypeInstance TypeLookup(string id) { lock (_sync) return _types.TryGetValue(id, out EntityTypeInstance t) ? t : null; }
        public IList<string> CommandNames { get { lock (_sync) return _commands.Keys.ToList(); } }
        public IList<string> EventNames { get { lock (_sync) return _events.Keys.ToList(); } }

        /// <summary>
        /// In this stub the value is only stored, for GetState to read; in the Crestron SDK,
        /// NotifyPropertyChanged also reports the change to the host.
        /// </summary>
        public void NotifyPropertyChanged(string id, DriverEntityValue value) { lock (_sync) _values[id] = value; }

        public void NotifyPropertyChanged(string id, DriverEntityValueUpdate update)
        {
            lock (_sync)
            {
                _values.TryGetValue(id, out DriverEntityValue current);
                _values[id] = update.ApplyTo(current);
            }
        }

        /// <summary>
        /// In this stub the call only adds to DefinitionChanges; in the Crestron SDK, it tells the
        /// host that the entity's definition has changed.
        /// </summary>
        public void RaiseDefinitionChangedEvent() { DefinitionChanges++; }

        /// <summary> Every property's value: what the driver last notified, else what its getter answers. </summary>
        public EntityState GetState()
        {
            Dictionary<string, DriverEntityValue> values;
            List<KeyValuePair<string, PropertyInstance>> properties;
            lock (_sync)
            {
                values = new Dictionary<string, DriverEntityValue>(_values);
                properties = _properties.ToList();
            }
            foreach (KeyValuePair<string, PropertyInstance> property in properties)
            {
                if (values.ContainsKey(property.Key))
                    continue;
                DriverEntityValue? value = property.Value.GetValue(this, TypeLookup);
                if (value.HasValue)
                    values[property.Key] = value.Value;
            }
            return new EntityState(values);
        }

        public DriverEntityValue CreateValueForObject(object value) => EntityValues.From(value, TypeLookup);
        public DriverEntityValue CreateValueForObjects<T>(IEnumerable<T> values) => EntityValues.From(values, TypeLookup);
        public DriverEntityValue CreateValueForEntries<T>(IEnumerable<KeyValuePair<string, T>> entries) =>
            new DriverEntityValue(entries.Select(e => new KeyValuePair<string, DriverEntityValue>(e.Key, EntityValues.From(e.Value, TypeLookup))));

        public virtual void Dispose() { }
    }

    /// <summary> An entity whose [EntityProperty] members are properties too; it can publish sub-controllers. </summary>
    public abstract class ReflectedAttributeDriverEntity : BaseDriverEntity
    {
        protected ReflectedAttributeDriverEntity(string controllerId) : base(controllerId)
        {
            foreach (PropertyInfo member in GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                EntityPropertyAttribute attribute = member.GetCustomAttribute<EntityPropertyAttribute>();
                if (attribute != null)
                    AddProperty(this, attribute.Id ?? member.Name, new ReflectedPropertyInstance(member));
            }
        }

        public IList<ConfigurableDriverEntity> SubControllers { get; private set; } = new List<ConfigurableDriverEntity>();
        public IList<string> RemovedSubControllers { get; private set; } = new List<string>();
        public event Action SubControllersUpdated;

        public void UpdateSubControllers(IEnumerable<ConfigurableDriverEntity> controllers, IEnumerable<string> removed)
        {
            SubControllers = controllers.ToList();
            RemovedSubControllers = removed?.ToList() ?? new List<string>();
            SubControllersUpdated?.Invoke();
        }

        sealed class ReflectedPropertyInstance : PropertyInstance
        {
            readonly PropertyInfo _member;
            public ReflectedPropertyInstance(PropertyInfo member) { _member = member; }
            public override DriverEntityValue? GetValue(object owner, EntityTypeLookup typeLookup) =>
                EntityValues.From(_member.GetValue(owner), typeLookup);
        }
    }

    /// <summary> CLR values as entity values: scalars, enums by their camelCase name, lists, dictionaries and [EntityProperty] objects. </summary>
    public static class EntityValues
    {
        public static DriverEntityValue From(object value, EntityTypeLookup typeLookup = null)
        {
            switch (value)
            {
                case null: return new DriverEntityValue();
                case DriverEntityValue entity: return entity;
                case string text: return new DriverEntityValue(text);
                case bool flag: return new DriverEntityValue(flag);
                case DriverEntityValueRange range: return new DriverEntityValue(range);
                case DriverEntityValueRelativeRange relative: return new DriverEntityValue(relative);
                case DriverEntityAvailableValue available: return new DriverEntityValue(available);
                case Enum item:
                    string name = item.ToString();
                    return new DriverEntityValue(char.ToLowerInvariant(name[0]) + name.Substring(1));
                case double _: case float _: case decimal _: return new DriverEntityValue(Convert.ToDouble(value));
                case IDictionary dictionary:
                    return new DriverEntityValue(dictionary.Keys.Cast<object>().Select(k =>
                        new KeyValuePair<string, DriverEntityValue>(Convert.ToString(k), From(dictionary[k], typeLookup))));
                case IEnumerable items: return new DriverEntityValue(items.Cast<object>().Select(i => From(i, typeLookup)).ToList());
            }
            if (value.GetType().IsPrimitive)
                return new DriverEntityValue(Convert.ToInt64(value));
            EntityTypeInstance type = typeLookup?.Invoke(EntityDataTypeAttribute.IdOf(value.GetType()));
            if (type != null && type.CorrespondingType != null)
                return type.ToValue(value, typeLookup);
            List<KeyValuePair<string, DriverEntityValue>> members = new List<KeyValuePair<string, DriverEntityValue>>();
            foreach (PropertyInfo member in value.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                EntityPropertyAttribute attribute = member.GetCustomAttribute<EntityPropertyAttribute>();
                if (attribute == null)
                    continue;
                string id = attribute.Id ?? char.ToLowerInvariant(member.Name[0]) + member.Name.Substring(1);
                members.Add(new KeyValuePair<string, DriverEntityValue>(id, From(member.GetValue(value), typeLookup)));
            }
            return new DriverEntityValue(members);
        }
    }

    public class ConfigurationItemErrors
    {
        public ConfigurationItemErrors(IDictionary<string, string> itemErrors, string message)
        {
            ItemErrors = itemErrors;
            Message = message;
        }
        public IDictionary<string, string> ItemErrors { get; }
        public string Message { get; }
        public override string ToString() => Message;
    }

    /// <summary> Keeps the steps and items a driver defines; the host applies the installer's values through it. </summary>
    public abstract class DataDrivenConfigurationController
    {
        public enum ApplyConfigurationAction { Create, Update, SaveValues, StepFinished, SaveFinished }

        readonly Dictionary<string, DriverEntityValue?> _saved = new Dictionary<string, DriverEntityValue?>();

        protected DataDrivenConfigurationController(DataDrivenConfigurationControllerArgs args) { Args = args; }

        public DataDrivenConfigurationControllerArgs Args { get; }
        public ConfigurationStepsDefinition Definition => Args?.Definition;

        public IDictionary<string, DriverEntityValue?> SavedValues { get { lock (_saved) return new Dictionary<string, DriverEntityValue?>(_saved); } }

        public void NotifyValuesChanged(IEnumerable<KeyValuePair<string, DriverEntityValue?>> values)
        {
            lock (_saved)
            {
                foreach (KeyValuePair<string, DriverEntityValue?> value in values)
                    _saved[value.Key] = value.Value;
            }
        }

        public abstract ConfigurationItemErrors ApplyValues(ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values);
    }

    public class DelegateDataDrivenConfigurationController : DataDrivenConfigurationController
    {
        public delegate ConfigurationItemErrors ApplyConfigurationItemValuesFunc(ApplyConfigurationAction action, string stepId,
            IDictionary<string, DriverEntityValue?> values);
        public delegate void SetTransportImplementationFunc(Action<string> transmit);

        readonly ApplyConfigurationItemValuesFunc _apply;

        public DelegateDataDrivenConfigurationController(DataDrivenConfigurationControllerArgs args, ApplyConfigurationItemValuesFunc apply,
            SetTransportImplementationFunc setTransport, Action unsetTransport) : base(args)
        {
            _apply = apply;
            SetTransport = setTransport;
            UnsetTransport = unsetTransport;
        }

        public SetTransportImplementationFunc SetTransport { get; }
        public Action UnsetTransport { get; }

        public override ConfigurationItemErrors ApplyValues(ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values) =>
            _apply(action, stepId, values);
    }

    /// <summary> An entity with its configuration controller, as the host holds it. </summary>
    public class ConfigurableDriverEntity
    {
        public ConfigurableDriverEntity(string controllerId, ReflectedAttributeDriverEntity entity, DataDrivenConfigurationController configurationController)
        {
            ControllerId = controllerId;
            Entity = entity;
            ConfigurationController = configurationController;
        }
        public string ControllerId { get; }
        public ReflectedAttributeDriverEntity Entity { get; }
        public DataDrivenConfigurationController ConfigurationController { get; }
    }

    /// <summary> The device controller the entry point hands the host: the root entity and its configuration. </summary>
    public class DispatchingDeviceController : DriverController
    {
        public DispatchingDeviceController(ConfigurableDriverEntity root, DriverControllerCreationArgs args, object options)
        {
            Root = root;
            Args = args;
        }
        public ConfigurableDriverEntity Root { get; }
        public DriverControllerCreationArgs Args { get; }
    }
}
