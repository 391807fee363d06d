// Stand-in for Crestron's driver SDK (Crestron Home is the host program; it is not rebuilt).
// Entity values and the definitions that describe properties, commands, events and configuration.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Crestron.DeviceDrivers.EntityModel.Data
{
    public enum DriverEntityValueType
    {
        Unknown, Null, String, Boolean, Integer, Number, Double, Decimal,
        Range, IntegerRange, DoubleRange, RelativeRange, DriverEntityValueRange, DriverEntityValueRelativeRange,
        AvailableValue, RangeSet, List, Array, Composition, KeyValueComposition, Object
    }

    public class DriverEntityValueRange
    {
        public DriverEntityValueRange(double? minimum, double? maximum, double? stepSize)
        {
            Minimum = minimum;
            Maximum = maximum;
            StepSize = stepSize;
        }
        public double? Minimum { get; }
        public double? Maximum { get; }
        public double? StepSize { get; }
        public override string ToString() => $"{Minimum}..{Maximum} step {StepSize}";
    }

    public class DriverEntityValueRelativeRange
    {
        public DriverEntityValueRelativeRange(double stepSize) { StepSize = stepSize; }
        public double StepSize { get; }
        public override string ToString() => $"relative step {StepSize}";
    }

    public struct DriverEntityLocalizedString
    {
        public DriverEntityLocalizedString(string text, string translationKey = null)
        {
            Text = text;
            TranslationKey = translationKey;
        }
        public string Text { get; }
        public string TranslationKey { get; }
        public override string ToString() => Text;
    }

    public class DriverEntityAvailableValue
    {
        public DriverEntityAvailableValue(string value, DriverEntityLocalizedString label, bool translate = true)
        {
            Value = value;
            Label = label;
            Translate = translate;
        }
        public string Value { get; }
        public DriverEntityLocalizedString Label { get; }
        public bool Translate { get; }
        public override string ToString() => Value;
    }

    public class DriverEntityValueList : List<DriverEntityValue>
    {
        public DriverEntityValueList() { }
        public DriverEntityValueList(IEnumerable<DriverEntityValue> items) : base(items) { }
    }

    public class DriverEntityValueDictionary : Dictionary<string, DriverEntityValue>
    {
    }

    /// <summary> One value of the entity model: null, scalar, range, available value, list or dictionary. </summary>
    public struct DriverEntityValue
    {
        readonly object _value;

        public DriverEntityValue(string value) { _value = value; }
        public DriverEntityValue(bool value) { _value = value; }
        public DriverEntityValue(long value) { _value = value; }
        public DriverEntityValue(double value) { _value = value; }
        public DriverEntityValue(DriverEntityValueRange value) { _value = value; }
        public DriverEntityValue(DriverEntityValueRelativeRange value) { _value = value; }
        public DriverEntityValue(DriverEntityAvailableValue value) { _value = value; }
        public DriverEntityValue(IEnumerable<DriverEntityValue> items) { _value = items == null ? null : new DriverEntityValueList(items); }
        public DriverEntityValue(IEnumerable<DriverEntityAvailableValue> items)
        {
            _value = items == null ? null : new DriverEntityValueList(items.Select(i => new DriverEntityValue(i)));
        }
        public DriverEntityValue(IEnumerable<KeyValuePair<string, DriverEntityValue>> entries)
        {
            DriverEntityValueDictionary dictionary = null;
            if (entries != null)
            {
                dictionary = new DriverEntityValueDictionary();
                foreach (KeyValuePair<string, DriverEntityValue> entry in entries)
                    dictionary[entry.Key] = entry.Value;
            }
            _value = dictionary;
        }

        public bool IsNull => _value == null;

        public DriverEntityValueType Type
        {
            get
            {
                if (_value == null) return DriverEntityValueType.Null;
                if (_value is string) return DriverEntityValueType.String;
                if (_value is bool) return DriverEntityValueType.Boolean;
                if (_value is long) return DriverEntityValueType.Integer;
                if (_value is double) return DriverEntityValueType.Double;
                if (_value is DriverEntityValueRange) return DriverEntityValueType.Range;
                if (_value is DriverEntityValueRelativeRange) return DriverEntityValueType.RelativeRange;
                if (_value is DriverEntityAvailableValue) return DriverEntityValueType.AvailableValue;
                if (_value is DriverEntityValueList) return DriverEntityValueType.List;
                return DriverEntityValueType.KeyValueComposition;
            }
        }

        bool take<T>(ref T target)
        {
            if (_value is T typed)
            {
                target = typed;
                return true;
            }
            return false;
        }

        public bool TryGetValue(ref string value) => take(ref value);
        public bool TryGetValue(ref bool value) => take(ref value);
        public bool TryGetValue(ref long value) => take(ref value);
        public bool TryGetValue(ref double value) => take(ref value);
        public bool TryGetValue(ref DriverEntityValueRange value) => take(ref value);
        public bool TryGetValue(ref DriverEntityAvailableValue value) => take(ref value);
        public bool TryGetValue(ref DriverEntityValueList value) => take(ref value);
        public bool TryGetValue(ref DriverEntityValueDictionary value) => take(ref value);

        /// <summary> The value as T: the stored value itself, or a number converted to another numeric T. </summary>
        public bool TryGetValue<T>(out T value)
        {
            value = default(T);
            if (_value is T typed)
            {
                value = typed;
                return true;
            }
            Type target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if ((_value is long || _value is double) && target.IsPrimitive && target != typeof(bool) && target != typeof(char))
            {
                double number = Convert.ToDouble(_value);
                if (!(target == typeof(double) || target == typeof(float)) && number != Math.Floor(number))
                    return false;
                value = (T)Convert.ChangeType(number, target);
                return true;
            }
            return false;
        }

        public T GetValue<T>()
        {
            if (TryGetValue(out T value))
                return value;
            throw new InvalidCastException($"value '{this}' is not a {typeof(T).Name}");
        }

        public T GetValueAs<T>() => GetValue<T>();

        public bool TryGetValueAsList<T>(out List<T> list)
        {
            list = null;
            if (!(_value is DriverEntityValueList items))
                return false;
            List<T> result = new List<T>();
            foreach (DriverEntityValue item in items)
            {
                if (!item.TryGetValue(out T entry))
                    return false;
                result.Add(entry);
            }
            list = result;
            return true;
        }

        public ICollection<T> GetValueAsList<T>()
        {
            if (TryGetValueAsList(out List<T> list))
                return list;
            throw new InvalidCastException($"value '{this}' is not a list of {typeof(T).Name}");
        }

        public override string ToString()
        {
            if (_value == null) return string.Empty;
            if (_value is bool flag) return flag ? "true" : "false";
            if (_value is double number) return number.ToString(System.Globalization.CultureInfo.InvariantCulture);
            if (_value is DriverEntityValueList list) return "[" + string.Join(", ", list.Select(i => i.ToString())) + "]";
            if (_value is DriverEntityValueDictionary dictionary)
                return "{" + string.Join(", ", dictionary.Select(e => e.Key + ": " + e.Value)) + "}";
            return _value.ToString();
        }
    }

    /// <summary> A change to a list value: a whole value, a replacement, an insertion, a deletion, or a batch of these. </summary>
    public class DriverEntityValueUpdate
    {
        public enum UpdateKind { Replace, Insert, Delete, Batch }

        DriverEntityValueUpdate(UpdateKind kind, int index, DriverEntityValue value, DriverEntityValueUpdate[] updates)
        {
            Kind = kind;
            Index = index;
            Value = value;
            Updates = updates;
        }
        public UpdateKind Kind { get; }
        public int Index { get; }
        public DriverEntityValue Value { get; }
        public DriverEntityValueUpdate[] Updates { get; }

        public static DriverEntityValueUpdate Create(int index, DriverEntityValue value) => new DriverEntityValueUpdate(UpdateKind.Replace, index, value, null);
        public static DriverEntityValueUpdate CreateListInsertion(int index, DriverEntityValue value) => new DriverEntityValueUpdate(UpdateKind.Insert, index, value, null);
        public static DriverEntityValueUpdate CreateDeletion(int index) => new DriverEntityValueUpdate(UpdateKind.Delete, index, default(DriverEntityValue), null);
        public static DriverEntityValueUpdate Create(DriverEntityValueUpdate[] updates) => new DriverEntityValueUpdate(UpdateKind.Batch, 0, default(DriverEntityValue), updates);

        /// <summary> Applies the change to a list value. </summary>
        public DriverEntityValue ApplyTo(DriverEntityValue current)
        {
            DriverEntityValueList list = null;
            List<DriverEntityValue> items = current.TryGetValue(ref list) ? new List<DriverEntityValue>(list) : new List<DriverEntityValue>();
            Apply(items);
            return new DriverEntityValue(items);
        }

        void Apply(List<DriverEntityValue> items)
        {
            switch (Kind)
            {
                case UpdateKind.Replace: items[Index] = Value; break;
                case UpdateKind.Insert: items.Insert(Index, Value); break;
                case UpdateKind.Delete: items.RemoveAt(Index); break;
                default:
                    foreach (DriverEntityValueUpdate update in Updates)
                        update.Apply(items);
                    break;
            }
        }
    }

    public class DriverEntityCommandResult
    {
        DriverEntityCommandResult(bool success, DriverEntityValue? value)
        {
            Success = success;
            Value = value;
        }
        public bool Success { get; }
        public DriverEntityValue? Value { get; }

        public static DriverEntityCommandResult Completed => new DriverEntityCommandResult(true, null);
        public static DriverEntityCommandResult Failure => new DriverEntityCommandResult(false, null);
        public static DriverEntityCommandResult FromResult(DriverEntityValue value) => new DriverEntityCommandResult(true, value);

        public override string ToString() => Success ? (Value.HasValue ? "Completed: " + Value.Value : "Completed") : "Failure";
    }

    public class DriverEntityTypeDefinition
    {
        public DriverEntityTypeDefinition(DriverEntityValueType type, DriverEntityValueType itemType = DriverEntityValueType.Unknown,
            string itemTypeRef = null, DriverEntityValueRange range = null, string units = null,
            ICollection<DriverEntityAvailableValue> availableValues = null,
            IDictionary<string, DriverEntityPropertyDefinition> properties = null)
        {
            Type = type;
            ItemType = itemType;
            ItemTypeRef = itemTypeRef;
            Range = range;
            Units = units;
            AvailableValues = availableValues;
            Properties = properties;
        }
        public DriverEntityValueType Type { get; }
        public DriverEntityValueType ItemType { get; }
        public string ItemTypeRef { get; }
        public DriverEntityValueRange Range { get; }
        public string Units { get; }
        public ICollection<DriverEntityAvailableValue> AvailableValues { get; }
        public IDictionary<string, DriverEntityPropertyDefinition> Properties { get; }
    }

    public class DriverEntityPropertyDefinition
    {
        public DriverEntityPropertyDefinition(DriverEntityLocalizedString name, string typeRef, DriverEntityTypeDefinition type = null,
            string rangeProperty = null, string relativeRangeProperty = null, string units = null, string availableValuesProperty = null)
        {
            Name = name;
            TypeRef = typeRef;
            Type = type;
            RangeProperty = rangeProperty;
            RelativeRangeProperty = relativeRangeProperty;
            Units = units;
            AvailableValuesProperty = availableValuesProperty;
        }
        public DriverEntityLocalizedString Name { get; }
        public string TypeRef { get; }
        public DriverEntityTypeDefinition Type { get; }
        public string RangeProperty { get; }
        public string RelativeRangeProperty { get; }
        public string Units { get; }
        public string AvailableValuesProperty { get; }
    }

    public class DriverEntityPropertyMetadata
    {
        public DriverEntityPropertyMetadata(bool programmable = false, bool userInterface = false, bool refreshOnSave = false)
        {
            Programmable = programmable;
            UserInterface = userInterface;
            RefreshOnSave = refreshOnSave;
        }
        public bool Programmable { get; }
        public bool UserInterface { get; }
        public bool RefreshOnSave { get; }
    }

    /// <summary> A command's or event's parameter: described as a property is, and maybe optional. </summary>
    public class DriverEntityParameterDefinition : DriverEntityPropertyDefinition
    {
        public DriverEntityParameterDefinition(DriverEntityLocalizedString name, string typeRef, DriverEntityTypeDefinition type,
            string rangeProperty, string relativeRangeProperty, string units, string availableValuesProperty,
            bool isOptionalFeature, bool isOptional)
            : base(name, typeRef, type, rangeProperty, relativeRangeProperty, units, availableValuesProperty)
        {
            IsOptionalFeature = isOptionalFeature;
            IsOptional = isOptional;
        }
        public bool IsOptionalFeature { get; }
        public bool IsOptional { get; }
    }

    public class DriverEntityCommandDefinition
    {
        public DriverEntityCommandDefinition(IDictionary<string, DriverEntityParameterDefinition> parameters,
            DriverEntityTypeDefinition returnType, string returnTypeRef, DriverEntityLocalizedString name)
        {
            Parameters = parameters;
            ReturnType = returnType;
            ReturnTypeRef = returnTypeRef;
            Name = name;
        }
        public IDictionary<string, DriverEntityParameterDefinition> Parameters { get; }
        public DriverEntityTypeDefinition ReturnType { get; }
        public string ReturnTypeRef { get; }
        public DriverEntityLocalizedString Name { get; }
    }

    public class DriverEntityCommandMetadata
    {
        public DriverEntityCommandMetadata(bool programmable) { Programmable = programmable; }
        public bool Programmable { get; }
    }

    public class DriverEntityEventDefinition
    {
        public DriverEntityEventDefinition(IDictionary<string, DriverEntityParameterDefinition> parameters, DriverEntityLocalizedString name)
        {
            Parameters = parameters;
            Name = name;
        }
        public IDictionary<string, DriverEntityParameterDefinition> Parameters { get; }
        public DriverEntityLocalizedString Name { get; }
    }

    public class DriverEntityEventMetadata
    {
        public DriverEntityEventMetadata(bool programmable, IList<string> groups)
        {
            Programmable = programmable;
            Groups = groups;
        }
        public bool Programmable { get; }
        public IList<string> Groups { get; }
    }

    /// <summary> One item the installer fills in during configuration. </summary>
    public class ConfigurationItemDefinition
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public bool Persistent { get; set; }
        public bool Required { get; set; }
        public bool ReadOnly { get; set; }
        public bool Masked { get; set; }
        public string DefaultValue { get; set; }
        public string CurrentValue { get; set; }
        public string CurrentValueDisplayOverride { get; set; }
        public string UsageContext { get; set; }
        public string ValueType { get; set; }
        public long? MinValue { get; set; }
        public long? MaxValue { get; set; }
        public string[] AvailableValues { get; set; }
    }

    public class ConfigurationStepDefinition
    {
        public string StepId { get; set; }
        public List<string> Items { get; set; }
        public string NextStep { get; set; }
    }

    public class ConfigurationStepsDefinition
    {
        public List<ConfigurationItemDefinition> Items { get; set; }
        public List<ConfigurationStepDefinition> Steps { get; set; }
        public string FirstStep { get; set; }
    }
}
