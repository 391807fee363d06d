/*
 * Converts between native CLR values and the entity model's DriverEntityValue in both directions,
 * using reflection. toValue dispatches on the runtime type: scalars map directly, enums become
 * item identifiers, and dictionaries and enumerables are converted element by element. Registered
 * model types use their own conversion, and other user classes are walked member by member through
 * toObjectValue. fromValue reverses this from a requested Type, building lists, arrays,
 * dictionaries and instances and assigning members by reflection. A per-type member list is cached
 * under a lock, and an optional EntityTypeLookup, obtained through lookupFor, resolves type
 * identifiers to registered definitions; a failing lookup counts as no definition.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.SDK.EntityModel.Attributes;

namespace SOLNOTEC.SDK
{
    /// <summary>
    /// Every member is static; the member cache below is the only state shared between calls and
    /// threads.
    /// </summary>
    public static class SOLNOTECEntityConvert
    {
        /// <summary>
        /// Cache of each type's member list, filled on first use by members() and never cleared; it
        /// is read and written only while _member_lock is held.
        /// </summary>
        static readonly Dictionary<Type, List<KeyValuePair<string, MemberInfo>>> _members =
            new Dictionary<Type, List<KeyValuePair<string, MemberInfo>>>();
        static readonly object _member_lock = new object();

        /// <summary>
        /// Lower-cases only the first character with the invariant culture, so "PowerState" becomes
        /// "powerState" and "ID" becomes "iD"; a null or empty name is returned unchanged.
        /// </summary>
        public static string camelCase(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return name;
            }
            return char.ToLowerInvariant(name[0]) + name.Substring(1);
        }

        /**
         * Identifier for an entity type or model: the EntityDataTypeAttribute id
         * when specified, else the class (or enum) name unchanged.
         */
        public static string typeId(Type type)
        {
            EntityDataTypeAttribute attribute =
                Attribute.GetCustomAttribute(type, typeof(EntityDataTypeAttribute)) as EntityDataTypeAttribute;
            // An attribute with an empty id counts as absent; the fallback is Type.Name, the short
            // name without namespace.
            if (attribute != null && !string.IsNullOrEmpty(attribute.Id))
            {
                return attribute.Id;
            }
            return type.Name;
        }

        /**
         * Identifier for an entity value or method: the EntityValueAttribute id
         * when specified, else the member name with its leading character lower-cased.
         */
        public static string memberId(MemberInfo member)
        {
            EntityValueAttribute attribute =
                Attribute.GetCustomAttribute(member, typeof(EntityValueAttribute)) as EntityValueAttribute;
            if (attribute != null && !string.IsNullOrEmpty(attribute.Id))
            {
                return attribute.Id;
            }
            return camelCase(member.Name);
        }

        /**
         * The enumeration item identifier for an enum value — resolved against the
         * entity type definition made available by lookup when its authored
         * available values name a match, else camelCase.
         */
        public static string enumValue(object value, EntityTypeLookup lookup = null)
        {
            // value must be non-null because ToString is called on it; toValue checks for null
            // before reaching here. For Mode.HeatCool the name is "HeatCool"; if the definition
            // lists "heatcool", that authored spelling is returned, otherwise "heatCool".
            string name = value.ToString();
            // With no lookup, or an unregistered id, find returns null and the null-conditional
            // chain falls through to camelCase.
            EntityTypeInstance type = find(lookup, typeId(value.GetType()));
            DriverEntityAvailableValue item =
                type?.Definition?.AvailableValues?.FirstOrDefault(v => string.Equals(v.Value, name, StringComparison.OrdinalIgnoreCase));
            return item != null ? item.Value : camelCase(name);
        }

        /// <summary> WHETHER a type carries integer values. </summary>
        public static bool isInteger(Type t) =>
            t == typeof(long) || t == typeof(int) || t == typeof(short) || t == typeof(byte)
            || t == typeof(ulong) || t == typeof(uint) || t == typeof(ushort) || t == typeof(sbyte);

        /// <summary> WHETHER a type carries numeric (floating point or decimal) values. </summary>
        public static bool isNumber(Type t) =>
            t == typeof(double) || t == typeof(float) || t == typeof(decimal);

        /**
         * The element Type of a homogeneous collection — the element type of an array
         * or of a generic enumerable, else null.
         */
        public static Type itemType(Type t)
        {
            // Strings are excluded because they enumerate chars, and dictionaries because they
            // enumerate key/value pairs; both are handled as their own kinds.
            if (t == null || t == typeof(string) || isDictionary(t))
            {
                return null;
            }
            if (t.IsArray)
            {
                return t.GetElementType();
            }
            // Needed when t is itself IEnumerable<X>, because GetInterfaces on an interface type
            // does not report the interface itself.
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IEnumerable<>))
            {
                return t.GetGenericArguments()[0];
            }
            // Takes the first IEnumerable<> that GetInterfaces reports; a List<int> yields int.
            Type listType = t.GetInterfaces()
                .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));
            return listType == null ? null : listType.GetGenericArguments()[0];
        }

        /// <summary> WHETHER a type carries a dictionary of entries — a generic dictionary or its non-generic base. </summary>
        public static bool isDictionary(Type t)
        {
            if (t == null)
            {
                return false;
            }
            // Catches non-generic dictionaries such as Hashtable as well as generic classes that
            // also implement IDictionary.
            if (typeof(IDictionary).IsAssignableFrom(t))
            {
                return true;
            }
            return keyValueType(t) != null;
        }

        /// <summary> The value type of the IDictionary`2 interface a type is or implements, else null. </summary>
        public static Type keyValueType(Type t)
        {
            if (t == null)
            {
                return null;
            }
            // t is included alongside its interfaces so that a declared IDictionary<string, int>
            // matches; only the value type is returned and the key type is ignored.
            return new[] { t }
                .Concat(t.GetInterfaces())
                .Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IDictionary<,>))
                .Select(i => i.GetGenericArguments()[1])
                .FirstOrDefault(v => v != null);
        }

        /// <summary> WHETHER a type is a user class or struct walked member by member. </summary>
        public static bool isObject(Type t)
        {
            // object is excluded so that a member declared as object is never walked as a class
            // with no members.
            if (t == null || t == typeof(string) || t == typeof(object))
            {
                return false;
            }
            if (t.IsPrimitive || t.IsEnum || isDictionary(t))
            {
                return false;
            }
            if (isNumber(t) || itemType(t) != null)
            {
                return false;
            }
            // A plain prefix test, so every type in System or its sub-namespaces, such as DateTime
            // or Guid, is treated as a scalar rather than walked.
            if (t.Namespace != null && t.Namespace.StartsWith("System"))
            {
                return false;
            }
            // Interfaces are neither classes nor value types, so they are rejected here.
            return t.IsClass || t.IsValueType;
        }

        /**
         * The entity model data classification of a CLR type: the data Type of
         * its scalar, range, enumeration, item list or dictionary forms.
         * typeRef and itemTypeRef carry the model type's registered identifier
         * when the value is described by a named entity type.
         */
        public static void describe(Type type,
            out DriverEntityValueType valueType,
            out DriverEntityValueType itemValueType,
            out string typeRef,
            out string itemTypeRef)
        {
            // Unwraps Nullable<T> first, so int? is described exactly like int.
            Type t = Nullable.GetUnderlyingType(type) ?? type;
            valueType = DriverEntityValueType.Unknown;
            itemValueType = DriverEntityValueType.Unknown;
            typeRef = null;
            itemTypeRef = null;

            // The order matters: string is checked before the collection test because it is
            // enumerable, and dictionaries are checked before collections for the same reason.
            if (t == typeof(string))
            {
                valueType = DriverEntityValueType.String;
            }
            else if (t == typeof(bool))
            {
                valueType = DriverEntityValueType.Boolean;
            }
            else if (isInteger(t))
            {
                valueType = DriverEntityValueType.Integer;
            }
            else if (isNumber(t))
            {
                valueType = DriverEntityValueType.Double;
            }
            else if (t == typeof(DriverEntityValueRange))
            {
                valueType = DriverEntityValueType.IntegerRange;
            }
            else if (t == typeof(DriverEntityValueRelativeRange))
            {
                valueType = DriverEntityValueType.DoubleRange;
            }
            else if (t == typeof(DriverEntityAvailableValue))
            {
                valueType = DriverEntityValueType.AvailableValue;
            }
            else if (t.IsEnum)
            {
                valueType = DriverEntityValueType.String;
                // Enums travel as strings (see enumValue), and typeRef names the enum's entity
                // type so its available values can be found.
                typeRef = typeId(t);
            }
            else if (isDictionary(t))
            {
                valueType = DriverEntityValueType.KeyValueComposition;
            }
            else if (itemType(t) != null)
            {
                // The element type is described recursively: its value type becomes itemValueType
                // and its typeRef becomes itemTypeRef. For example, List<Mode> gives Composition,
                // String and "Mode".
                valueType = DriverEntityValueType.Composition;
                DriverEntityValueType itemDataType;
                string unusedRef;
                describe(itemType(t), out itemValueType, out itemDataType, out itemTypeRef, out unusedRef);
            }
            else if (isObject(t))
            {
                // User classes become keyed compositions that carry their type id; a type matching
                // no branch, such as object or DateTime, stays Unknown.
                valueType = DriverEntityValueType.KeyValueComposition;
                typeRef = typeId(t);
            }
        }

        /**
         * The data member mapping of a user class: its instance properties and
         * fields, keyed by their camelCase identifier.
         */
        public static List<KeyValuePair<string, MemberInfo>> members(Type type)
        {
            // The lock covers both lookup and build, so concurrent first calls for a type build
            // its list only once.
            lock (_member_lock)
            {
                List<KeyValuePair<string, MemberInfo>> cached;
                if (_members.TryGetValue(type, out cached))
                {
                    return cached;
                }
                // Properties come before fields, both public and non-public, instance only; this
                // order is the order in which toObjectValue emits entries.
                List<MemberInfo> ordered = type.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                    .Cast<MemberInfo>()
                    .Concat(type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
                    .Where(m => m.MetadataToken != 0)
                    .ToList();
                // If the full scan finds nothing, the scan is retried with public instance
                // properties only.
                if (ordered.Count == 0)
                {
                    ordered = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                        .Where(p => p.MetadataToken != 0)
                        .Cast<MemberInfo>()
                        .ToList();
                }
                // Keys are camelCase(Name) and do not consult EntityValueAttribute, so "Value" and
                // "value" would share the key "value".
                cached = ordered.Select(m => new KeyValuePair<string, MemberInfo>(camelCase(m.Name), m)).ToList();
                // The same list instance is handed to every caller, so callers must not modify it.
                _members[type] = cached;
                return cached;
            }
        }

        public static Type memberType(MemberInfo member)
        {
            PropertyInfo property = member as PropertyInfo;
            // Anything that is not a property is cast to FieldInfo, so this expects only the
            // members members() produces.
            return property != null ? property.PropertyType : ((FieldInfo)member).FieldType;
        }

        static object memberValue(MemberInfo member, object instance)
        {
            PropertyInfo property = member as PropertyInfo;
            if (property != null)
            {
                return property.GetValue(instance, null);
            }
            return ((FieldInfo)member).GetValue(instance);
        }

        static void memberValue(MemberInfo member, object instance, object value)
        {
            PropertyInfo property = member as PropertyInfo;
            if (property == null)
            {
                ((FieldInfo)member).SetValue(instance, value);
                return;
            }
            // A read-only automatic property stores through its backing field.
            MethodInfo setter = property.GetSetMethod(true);
            // GetSetMethod(true) also returns private setters, so a private set is used before
            // falling back to the backing field.
            if (setter != null)
            {
                setter.Invoke(instance, new object[] { value });
                return;
            }
            FieldInfo backing = property.DeclaringType?.GetField(
                "<" + property.Name + ">k__BackingField",
                BindingFlags.Instance | BindingFlags.NonPublic);
            // When a property has neither a setter nor a backing field of that name, such as a
            // computed getter, the value is silently discarded.
            backing?.SetValue(instance, value);
        }

        public static EntityTypeInstance find(EntityTypeLookup lookup, string id)
        {
            if (lookup == null || string.IsNullOrEmpty(id))
            {
                return null;
            }
            // Any exception from the lookup delegate is swallowed, and the id is treated as
            // unregistered.
            try
            {
                return lookup(id);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static EntityTypeLookup lookupFor(ICPLLCOwner owner)
        {
            if (owner == null || owner.Base == null)
            {
                return null;
            }
            // The delegate is bound to the Base instance present at this call.
            return new EntityTypeLookup(owner.Base.getTypeInstance);
        }

        /**
         * Native CLR data to a unified data value.
         */
        public static DriverEntityValue toValue(object value, EntityTypeLookup lookup = null)
        {
            // Null becomes an empty DriverEntityValue, built with the parameterless constructor.
            if (value == null)
            {
                return new DriverEntityValue();
            }
            // The checks run in order: existing values pass through, and string is tested before
            // the IEnumerable branch that would otherwise split it into chars.
            if (value is DriverEntityValue)
            {
                return (DriverEntityValue)value;
            }
            if (value is string)
            {
                return new DriverEntityValue((string)value);
            }
            if (value is bool)
            {
                return new DriverEntityValue((bool)value);
            }
            if (value is DriverEntityValueRange)
            {
                return new DriverEntityValue((DriverEntityValueRange)value);
            }
            if (value is DriverEntityAvailableValue)
            {
                return new DriverEntityValue((DriverEntityAvailableValue)value);
            }
            Type type = value.GetType();
            if (type.IsEnum)
            {
                return new DriverEntityValue(enumValue(value, lookup));
            }
            if (isInteger(type))
            {
                // Every integer width is widened to Int64. A ulong above long.MaxValue makes
                // Convert.ToInt64 throw OverflowException.
                return new DriverEntityValue(Convert.ToInt64(value));
            }
            if (isNumber(type))
            {
                // float and decimal are widened to double; decimal can lose precision here, for
                // example 0.1m becomes the nearest double.
                return new DriverEntityValue(Convert.ToDouble(value));
            }
            // Dictionaries are tested before the generic IEnumerable branch, which would otherwise
            // treat them as lists of pairs.
            if (isDictionary(type))
            {
                return toDictionaryValue(value, lookup);
            }
            IEnumerable items = value as IEnumerable;
            if (items != null)
            {
                List<DriverEntityValue> entries = new List<DriverEntityValue>();
                foreach (object item in items)
                {
                    // Items are converted recursively, so a null item becomes an empty value
                    // rather than being skipped.
                    entries.Add(toValue(item, lookup));
                }
                return new DriverEntityValue(entries.ToArray());
            }
            // Only reached for values that match none of the kinds above; the type's id is
            // resolved through the lookup.
            EntityTypeInstance definition = find(lookup, typeId(type));
            if (definition != null
                && !(definition is CPLLCSDKEntityTypeInstance)
                && definition.CorrespondingType != null)
            {
                // a registered model type owns its own conversion
                return definition.ToValue(value, lookup);
            }
            // a date, time span, GUID or char is neither walked nor converted: its invariant text
            return isObject(type) ? toObjectValue(value, type, lookup) : new DriverEntityValue(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
        }

        /**
         * A user class instance as a module dictionary value: every member the
         * instance carries, keyed by its camelCase identifier.  A Null member
         * is ignored.
         */
        public static DriverEntityValue toObjectValue(object value, Type type, EntityTypeLookup lookup = null)
        {
            if (value == null || type == null)
            {
                return new DriverEntityValue();
            }
            // A type that is not walkable is sent back through toValue's general dispatch.
            if (!isObject(type))
            {
                return toValue(value, lookup);
            }
            List<KeyValuePair<string, DriverEntityValue>> pairs = new List<KeyValuePair<string, DriverEntityValue>>();
            foreach (KeyValuePair<string, MemberInfo> member in members(type))
            {
                // Property getters run here, so a getter that throws surfaces as a reflection
                // invocation exception.
                object item = memberValue(member.Value, value);
                // Null members are omitted, and fromDictionary then leaves them at the new
                // instance's defaults.
                if (item != null)
                {
                    pairs.Add(new KeyValuePair<string, DriverEntityValue>(member.Key, toValue(item, lookup)));
                }
            }
            return new DriverEntityValue(pairs.ToArray());
        }

        /**
         * Any collection or mapping of named entries as a module dictionary
         * value.  A Null value is ignored.
         */
        public static DriverEntityValue toDictionaryValue(object value, EntityTypeLookup lookup = null)
        {
            if (value == null)
            {
                return new DriverEntityValue();
            }
            List<KeyValuePair<string, DriverEntityValue>> pairs = new List<KeyValuePair<string, DriverEntityValue>>();
            IDictionary dictionaryValue = value as IDictionary;
            // Non-generic dictionaries are read as DictionaryEntry; keys go through
            // Convert.ToString, so an int key 3 becomes "3".
            if (dictionaryValue != null)
            {
                foreach (DictionaryEntry entry in dictionaryValue)
                {
                    if (entry.Value != null)
                    {
                        pairs.Add(new KeyValuePair<string, DriverEntityValue>(Convert.ToString(entry.Key),
                            toValue(entry.Value, lookup)));
                    }
                }
            }
            else
            {
                // Generic dictionaries that do not implement IDictionary are read pair by pair,
                // taking Key and Value by reflection; a non-string key makes the cast throw
                // InvalidCastException.
                foreach (object item in (IEnumerable)value)
                {
                    Type t = item.GetType();
                    string key = (string)t.GetProperty("Key").GetValue(item, null);
                    object entryValue = t.GetProperty("Value").GetValue(item, null);
                    if (entryValue != null)
                    {
                        pairs.Add(new KeyValuePair<string, DriverEntityValue>(key,
                            toValue(entryValue, lookup)));
                    }
                }
            }
            return new DriverEntityValue(pairs.ToArray());
        }

        /**
         * A unified data value as a native data value of the establishing type —
         * the declared data type of a scalar or composition member, or any type
         * when Object is specified.
         */
        public static T fromValue<T>(DriverEntityValue value, EntityTypeLookup lookup = null)
        {
            object item = fromValue(value, typeof(T), lookup);
            // A null result becomes default(T); a non-null result of another type throws
            // InvalidCastException on the cast.
            return item != null ? (T)item : default(T);
        }

        /// <summary> fromValue untyped reference. </summary>
        public static object fromValue(DriverEntityValue value, Type type, EntityTypeLookup lookup = null)
        {
            // These two checks use the requested type unwrapped: DriverEntityValue is returned as
            // is, and object gets toNative's natural form.
            if (type == typeof(DriverEntityValue))
            {
                return value;
            }
            if (type == typeof(object))
            {
                return toNative(value);
            }
            Type t = Nullable.GetUnderlyingType(type) ?? type;
            if (isDictionary(t))
            {
                return fromDictionaryValue(value, t, lookup);
            }
            if (t == typeof(string))
            {
                string text = null;
                // A value that holds no string yields null, not an empty string.
                return value.TryGetValue(ref text) ? text : null;
            }
            if (t == typeof(bool))
            {
                bool flag = false;
                // defaultFor receives the original type, so a failed read gives false for bool and
                // null for bool?.
                return value.TryGetValue(ref flag) ? (object)flag : defaultFor(type);
            }
            if (t.IsEnum)
            {
                string name = null;
                if (!value.TryGetValue(ref name) || string.IsNullOrEmpty(name))
                {
                    return defaultFor(type);
                }
                // The case-insensitive match lets "heatCool", as written by enumValue, parse back
                // to HeatCool; an unmatched name gives the zero value, or null for a nullable
                // enum.
                string match = Enum.GetNames(t)
                    .FirstOrDefault(item => string.Equals(item, name, StringComparison.OrdinalIgnoreCase));
                return match != null ? Enum.Parse(t, match) : defaultFor(type);
            }
            if (isInteger(t) || isNumber(t))
            {
                long integer = 0;
                // The integer form is tried before the double form. Convert.ChangeType rounds, so
                // 3.7 requested as int becomes 4, and 300 requested as byte throws
                // OverflowException.
                if (value.TryGetValue(ref integer))
                {
                    return Convert.ChangeType(integer, t);
                }
                double number = 0;
                if (value.TryGetValue(ref number))
                {
                    return Convert.ChangeType(number, t);
                }
                return defaultFor(type);
            }
            if (t == typeof(DriverEntityValueRange))
            {
                DriverEntityValueRange range = default(DriverEntityValueRange);
                // Returns null rather than a default range when the value holds none, even for a
                // non-nullable target; fromValue<T> then maps it to default(T).
                return value.TryGetValue(ref range) ? (object)range : null;
            }
            if (t == typeof(DriverEntityAvailableValue))
            {
                DriverEntityAvailableValue item = default(DriverEntityAvailableValue);
                return value.TryGetValue(ref item) ? (object)item : null;
            }
            Type itemDataType = itemType(t);
            if (itemDataType != null)
            {
                DriverEntityValueList list = null;
                if (!value.TryGetValue(ref list) || list == null)
                {
                    return null;
                }
                // Elements are gathered in a List<> of the element type; non-array targets receive
                // that List<> itself.
                IList items = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(itemDataType));
                foreach (DriverEntityValue entry in list)
                {
                    // Each element is converted with the element type, so nested collections and
                    // classes recurse.
                    items.Add(fromValue(entry, itemDataType, lookup));
                }
                if (t.IsArray)
                {
                    // Arrays are copied out of the list at its exact count.
                    Array array = Array.CreateInstance(itemDataType, items.Count);
                    items.CopyTo(array, 0);
                    return array;
                }
                return items;
            }
            if (isObject(t))
            {
                // A user class requires a dictionary value; any other value gives null.
                DriverEntityValueDictionary dictionary = null;
                if (!value.TryGetValue(ref dictionary) || dictionary == null)
                {
                    return null;
                }
                return fromDictionary(dictionary, t, lookup);
            }
            // Types no branch accepts, such as DateTime or Guid, give null.
            return null;
        }

        /**
         * Dictionary entries as an instance of a user class, establishing any
         * member that the entries carry a value for.
         */
        public static object fromDictionary(IDictionary<string, DriverEntityValue> entries, Type type, EntityTypeLookup lookup = null)
        {
            // The instance is created before any entries are read, so members without an entry
            // keep their constructor or zero values.
            object instance = createInstance(type);
            foreach (KeyValuePair<string, MemberInfo> member in members(type))
            {
                DriverEntityValue item;
                // Entries are matched by exact key against members()' camelCase keys; entries with
                // no matching member are ignored.
                if (!entries.TryGetValue(member.Key, out item))
                {
                    continue;
                }
                // Each entry is converted to the member's declared type and then assigned through
                // a setter, a field or a backing field. For a struct the instance is a box, so the
                // returned box carries the assignments.
                memberValue(member.Value, instance, fromValue(item, memberType(member.Value), lookup));
            }
            return instance;
        }

        /**
         * A dictionary value as a mapping of the given type, or as a string-keyed
         * Dictionary when the type is an interface or abstract.
         */
        public static object fromDictionaryValue(DriverEntityValue value, Type type, EntityTypeLookup lookup = null)
        {
            DriverEntityValueDictionary dictionary = null;
            if (!value.TryGetValue(ref dictionary) || dictionary == null)
            {
                return null;
            }
            // A non-generic target such as Hashtable gets object values, which fromValue turns
            // into toNative's forms.
            Type valueType = keyValueType(type) ?? typeof(object);
            // An interface or abstract type such as IDictionary<string, int> gets a
            // Dictionary<string, int>; a concrete type must have a public parameterless
            // constructor and must accept string keys.
            IDictionary result = (IDictionary)Activator.CreateInstance(
                (type.IsInterface || type.IsAbstract)
                    ? typeof(Dictionary<,>).MakeGenericType(typeof(string), valueType)
                    : type);
            foreach (KeyValuePair<string, DriverEntityValue> pair in dictionary)
            {
                // Keys are assigned through the indexer, so a repeated key overwrites the earlier
                // value.
                result[pair.Key] = fromValue(pair.Value, valueType, lookup);
            }
            return result;
        }

        /**
         * A unified data value as its most natural native CLR equivalent: a
         * dictionary value becomes a Dictionary, a list value becomes a List,
         * a range value the range, and a scalar value the intrinsic scalar.
         */
        public static object toNative(DriverEntityValue value)
        {
            string text = null;
            bool flag = false;
            long integer = 0;
            double number = 0;
            DriverEntityValueDictionary dictionary = null;
            DriverEntityValueList list = null;
            DriverEntityValueRange range = default(DriverEntityValueRange);
            // The probes run in a fixed order: text, flag, Int64, double, dictionary, list, range;
            // the first that succeeds decides the form.
            if (value.TryGetValue(ref text))
            {
                return text;
            }
            if (value.TryGetValue(ref flag))
            {
                return flag;
            }
            if (value.TryGetValue(ref integer))
            {
                return integer;
            }
            if (value.TryGetValue(ref number))
            {
                return number;
            }
            if (value.TryGetValue(ref dictionary) && dictionary != null)
            {
                Dictionary<string, object> result = new Dictionary<string, object>();
                foreach (KeyValuePair<string, DriverEntityValue> pair in dictionary)
                {
                    // Nested values convert recursively, so a dictionary of lists becomes
                    // Dictionary<string, object> holding List<object>.
                    result[pair.Key] = toNative(pair.Value);
                }
                return result;
            }
            if (value.TryGetValue(ref list) && list != null)
            {
                List<object> result = new List<object>();
                foreach (DriverEntityValue item in list)
                {
                    result.Add(toNative(item));
                }
                return result;
            }
            if (value.TryGetValue(ref range))
            {
                return range;
            }
            // An empty value, or one holding none of the probed kinds, yields null.
            return null;
        }

        static object defaultFor(Type t)
        {
            // Reference types and Nullable<> give null; other value types give their zeroed
            // instance, so int gives 0 and an enum its zero value.
            if (!t.IsValueType || Nullable.GetUnderlyingType(t) != null)
            {
                return null;
            }
            return Activator.CreateInstance(t);
        }

        static object createInstance(Type t)
        {
            if (t.IsValueType)
            {
                return Activator.CreateInstance(t);
            }
            // A parameterless constructor is preferred even when it is private.
            ConstructorInfo constructor = t.GetConstructor(BindingFlags.Public
                | BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null);
            // Without such a constructor the object is created with no constructor call, so field
            // initializers do not run and every field starts zeroed.
            return constructor != null ? constructor.Invoke(null) : FormatterServices.GetUninitializedObject(t);
        }
    }

    /// <summary>
    /// The driver assembly entry point — creates the driver entity of type T
    /// and hosts it, with its configuration controller, in a dispatching
    /// device controller.
    /// </summary>
    public sealed class SOLNOTECEntryPoint<T> : DriverAssemblyEntryPoint
        where T : ReflectedAttributeDriverEntity, ICPLLCConfigurable
    {
        /// <summary> Driver entry point call. </summary>
        public override DriverController CreateDriverControllerInstance(DriverControllerCreationArgs args)
        {
            // Builds the driver's resources from the creation args and the concrete type T.
            DriverImplementationResources resources = DriverImplementationResources.FromCreationArgs(args, typeof(T));
            // Activator.CreateInstance with arguments looks for a public constructor of T taking
            // the args and resources; without one it throws MissingMethodException.
            T module = (T)Activator.CreateInstance(typeof(T), args, resources);
            // The module is wrapped together with its ControllerId and ConfigurationController,
            // and the dispatching controller is returned to the host.
            return new DispatchingDeviceController(
                new ConfigurableDriverEntity(module.ControllerId,
                    module, module.ConfigurationController),
                args, null);
        }
    }
}
