/*
 * Builds one named entity type for the driver, collecting property definitions and available
 * values, then registering the result on the owner's entity. The intended order is: construct with
 * an owner, call the AddProperty and Add*AvailableValues methods, then call Create. Create turns
 * the collected lists into a DriverEntityTypeDefinition whose value type comes from the type
 * argument T. Remove unregisters the type by the same Name. Console logging goes through
 * onConsole, which is active only while the owner reports testing.
 */
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SOLNOTEC.SDK
{
    public class SOLNOTECTypeDefinition<T> : ICPLLCTypeDefinition
    {
        /// <summary>
        /// Returns the logger only when the owner is testing; with no owner the null-coalescing
        /// default of true keeps logging on, and otherwise it returns null, which silences every
        /// `?.Invoke` below.
        /// </summary>
        public Action<string> onConsole { get { return (_driver?.isTesting ?? true) ? this._onConsole : null; } set { _onConsole = value; } }
        public Action<string, Exception> onException;
        public Action<string, IDictionary<string, DriverEntityValue>> onExecuted;
        private Action<string> _onConsole;

        public string Name { get { return _name; } set { _name = value; } }
        private string _name;

        private ReflectedAttributeDriverEntity _entity { get; set; }

        private ICPLLCOwner _driver { get; set; }

        private DelegateCommandInstance _definition { get; set; }

        private Type _type { get; set; }

        public List<KeyValuePair<string, DriverEntityPropertyDefinition>> _properties { get; set; }

        public List<DriverEntityAvailableValue> _availableValues { get; set; }
      

        /// <summary>
        /// Leaves the owner, entity and lists unset, so Create and Remove cannot work on an
        /// instance built this way.
        /// </summary>
        public SOLNOTECTypeDefinition() { }

        public SOLNOTECTypeDefinition(ICPLLCOwner owner, string name)
            : this(owner, name, null) { }

        public SOLNOTECTypeDefinition(ICPLLCOwner owner, string name, Type type)
        {
            _driver = owner;
            Name = name;
            // Caches the owner's entity here, so Create and Remove register on the entity the
            // owner had at construction time.
            _entity = _driver.Entity;
            _type = type;
            _properties = new List<KeyValuePair<string, DriverEntityPropertyDefinition>>();
            _availableValues = new List<DriverEntityAvailableValue>();
           
        }

        public override string ToString() => "CPL -> Type " + Name + " ";

        public void AddEnumAvailableValues<T1>()
        {
            onConsole?.Invoke("CPL -> Type " + Name + "> Adding Enums");
            this.AddEnumAvailableValues(typeof(T1));
        }

        public void AddEnumAvailableValues(Type enumType)
        {
            onConsole?.Invoke("CPL -> Type " + Name + "> Adding Enums Type: " + enumType.Name);
            // Uses the enum's declared names, in the order Enum.GetNames returns them, as the
            // available values.
            this.AddAvailableValues(Enum.GetNames(enumType).ToList());
        }

        public void AddAvailableValues(List<string> availableValues)
        {
            onConsole?.Invoke("CPL -> Type " + Name + "> Adding Enum Values");
            // Each name becomes a camel-cased id with the original name as its label; repeated
            // names are added again, with no duplicate check.
            foreach (var name in availableValues)
            {
                var id = SOLNOTECEntityConvert.camelCase(name);
                var localized = new DriverEntityLocalizedString(name);
                var value = new DriverEntityAvailableValue(id, localized);
                _availableValues.Add(value);
            }
        }

        /// <summary>
        /// Adds a property that only points to an already registered type by reference, with no
        /// inline type definition.
        /// </summary>
        public void AddProperty(string name, string typeRef)
        {
            onConsole?.Invoke("CPL -> Type " + Name + "> Adding Property: " + name + " (" + typeRef);
            if (_properties == null)
            {
                _properties = new List<KeyValuePair<string, DriverEntityPropertyDefinition>>();
            }


            var propT = new DriverEntityPropertyDefinition(default(DriverEntityLocalizedString), typeRef);
            _properties.Add(new KeyValuePair<string, DriverEntityPropertyDefinition>(name, propT));
        }

        public void AddProperty<T1>(string name, string typeRef = null, string itemTypeRef = null, string rangeProperty = null, string relativeRange = null, string availableValues = null, string units = null)
        {
            AddProperty(name, typeof(T1), typeRef, itemTypeRef, rangeProperty, relativeRange, availableValues, units);
        }

        public void AddProperty(string name, Type type, string typeRef = null, string itemTypeRef = null, string rangeProperty = null, string relativeRange = null, string availableValues = null, string units = null)
        {
            onConsole?.Invoke("CPL -> Type " + Name + "> Adding Property: " + name + " (" + type.Name);

            if (_properties == null)
            {
                _properties = new List<KeyValuePair<string, DriverEntityPropertyDefinition>>();
            }

            // Derives value, item type and references from the CLR type; the explicit typeRef and
            // itemTypeRef arguments below override whatever this produces.
            SOLNOTECEntityConvert.describe(type, out DriverEntityValueType valueType, out DriverEntityValueType itemType,
                out string typeReference, out string itemTypeReference);

            typeReference = typeRef ?? typeReference;
            itemTypeReference = itemTypeRef ?? itemTypeReference;

            // A property only requires a type definition if
            // it doesn't have a typeReference

            DriverEntityTypeDefinition propType =
                typeReference == null ?
                new DriverEntityTypeDefinition(valueType, itemType, itemTypeReference, null, units, null, null) :
                null;

            // Define the property

            var propN = default(DriverEntityLocalizedString);
            // The units value goes both to the inline type definition, when there is one, and to
            // the property definition.
            var propP = new DriverEntityPropertyDefinition(propN, typeReference, propType, rangeProperty, relativeRange, units, availableValues);
            _properties.Add(new KeyValuePair<string, DriverEntityPropertyDefinition>(name, propP));
            onConsole?.Invoke(string.Format("CPL -> Type {0}> Adding Property: {1} Vtype:{2} IType:{3} TypeRef:{4} ItemTypeRef: {5}", Name, name, valueType, itemType, typeReference, itemTypeReference));
        }

        public void Create()
        {
            onConsole?.Invoke("CPL -> Type " + Name + "> Creating Type Reference");
        
            // Empty collections are passed on as null rather than as empty containers;
            // ToDictionary throws if two properties share a name.
            Dictionary<String, DriverEntityPropertyDefinition> properties = (_properties.Count == 0) ? null : (_properties?.ToDictionary(x => x.Key, x => x.Value));
            var availableValues = _availableValues.Count == 0 ? null : _availableValues?.ToList();

            // The value type comes from T, not from the constructor's Type argument, which is only
            // attached to the wrapper instance.
            var propertyType = SOLNOTECGetType.getPropertyType<T>();
            var vType = new DriverEntityValueType();
            var typeDef = new CPLLCSDKEntityTypeInstance(new DriverEntityTypeDefinition(SOLNOTECGetType.getDriverEntityValueType<T>(_driver, propertyType), vType, null, null, null, availableValues, properties), _type);
            // Registers the finished definition under Name, the same key Remove uses.
            _entity.AddTypeReference(Name, typeDef);

            onConsole?.Invoke("CPL -> Type " + Name + "> Created Type");
        }

        public void Remove()
        {
            onConsole?.Invoke("CPL -> Type " + Name + "> Removing Property");
            // Removes whatever type reference is registered under Name on the cached entity.
            _entity.RemoveTypeReference(Name);
        }

    }
}
