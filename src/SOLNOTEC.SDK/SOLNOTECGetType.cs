/*
 * Maps a generic C# type to a PropertyTypes member and turns values of that type into driver
 * entity values and value types. getPropertyType picks the member from the type's name, then falls
 * back to enum, dictionary and collection checks built on determineIEnumerable and
 * getCollectionType. getDriverEntityValue and getDriverEntityValueType switch on that member to
 * build a DriverEntityValue or choose its DriverEntityValueType, handing enum, object and
 * collection values to SOLNOTECEntityConvert. convertToIEnumerable turns any input into a sequence
 * of objects.
 */
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.SimplSharp;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SOLNOTEC.SDK {
    public static class SOLNOTECGetType
    {
        /*Get a guess at what the intended enumeration is for this item greated with SOLNOTECProperty.
         *   This way we don't even need to use the enumeration.  We can just build SOLNOTECProperty<double> or whatever, and look up the
         *   driver entity value of that type.
         */
        public static PropertyTypes getPropertyType<T>()
        {
            var ttype = typeof(T);

            // The CLR short name is parsed case-sensitively as a member name, so double gives
            // "Double" and int gives "Int32"; a name with no matching member throws and falls to
            // the checks below.
            try
            {
                return (PropertyTypes)Enum.Parse(typeof(PropertyTypes), typeof(T).Name);
            }
            catch (Exception e)
            {
                if (ttype.IsEnum)
                { //it is a c# programmer preferred data structure. something that it always going to convert to a string
                    return PropertyTypes.Enum;
                }
                else if (SOLNOTECEntityConvert.isDictionary(ttype))
                {
                    // Dictionaries are tested before the collection checks because they are
                    // enumerable too and would otherwise be classed as Objects.
                    return PropertyTypes.Object;
                }
                else if (!determineIEnumerable<T>())
                {
                    // A non-enumerable type whose name matches no member, such as a plain class,
                    // is treated as a single object.
                    return PropertyTypes.Object;
                }
                else if (getCollectionType<T>() == "DriverEntityAvailableValue")
                {
                    // Only an array, ICollection, IEnumerable or List of
                    // DriverEntityAvailableValue reaches here; other element types fall through to
                    // Objects.
                    return PropertyTypes.DriverEntityAvailableValue;
                }
                else
                {
                    return PropertyTypes.Objects;
                }
            }
        }

        public static bool determineIEnumerable<T>()
        {
            // Matches by interface name, so any type implementing an interface whose name contains
            // IEnumerable counts, including arrays, strings and List<T>.
            return typeof(T).GetInterfaces().Any(b => b.Name.Contains("IEnumerable"));
        }

        public static string getCollectionType<T>()
        {
            var ttype = typeof(T);

            if (ttype.IsArray)
            {
                return ttype.GetElementType()?.Name;
            }
            if (ttype.IsGenericType)
            {
                // use Type.GetGenericArguments() and Type.GetGenericTypeDefinition() to extract the collection element type etc.
                // you may support only common predefined container types like Collection<T>, IEnumerable<T>, List<T> or others
                // or you can develop more generic algorithm which you tune up to your needs
                var collectionType = ttype.GetGenericTypeDefinition();
                // Only these three generic definitions are recognised, so a HashSet<X> or
                // Dictionary<K,V> falls through and returns null.
                if (collectionType == typeof(ICollection<>) || collectionType == typeof(IEnumerable<>) || collectionType == typeof(List<>))
                {
                    return ttype.GetGenericArguments()[0]?.Name;
                }
            }
            // Non-array types that are not one of those generics give null, which simply fails the
            // name comparison in getPropertyType.
            return null;
        }

        public static DriverEntityValue getDriverEntityValue<T>(ICPLLCOwner owner, PropertyTypes pt, T value, string name = "", bool isTesting = false)
        {
            if (isTesting)
            {
                CrestronConsole.PrintLine($"getDriverEntityValue for {name} {pt}");
            }

            // This default is returned when a conversion throws or pt matches no case below.
            DriverEntityValue dev = new DriverEntityValue();

            try
            {
                switch (pt)
                {
                    case PropertyTypes.String:
                        dev = new DriverEntityValue(Convert.ToString(value));
                        break;

                    case PropertyTypes.Double:
                        dev = new DriverEntityValue(Convert.ToDouble(value));
                        break;

                    case PropertyTypes.Int16:
                        // Out-of-range input, such as 40000 for Int16, throws OverflowException;
                        // the catch logs it and the default value is returned.
                        dev = new DriverEntityValue(Convert.ToInt16(value));
                        break;

                    case PropertyTypes.Int32:
                        dev = new DriverEntityValue(Convert.ToInt32(value));
                        break;

                    case PropertyTypes.Int64:
                        dev = new DriverEntityValue(Convert.ToInt64(value));
                        break;

                    case PropertyTypes.Boolean:
                        dev = new DriverEntityValue(Convert.ToBoolean(value));
                        break;

                    case PropertyTypes.Enum:
                        dev = SOLNOTECEntityConvert.toValue(value, SOLNOTECEntityConvert.lookupFor(owner));

                        break;

                    case PropertyTypes.DriverEntityValueRange:
                        // Convert.ChangeType needs the value to already be this type or be
                        // convertible to it; otherwise the cast exception is caught and logged.
                        DriverEntityValueRange range = (DriverEntityValueRange)Convert.ChangeType(value, typeof(DriverEntityValueRange));
                        dev = new DriverEntityValue(range);
                        break;

                    case PropertyTypes.DriverEntityValueRelativeRange:
                        DriverEntityValueRelativeRange relrange = (DriverEntityValueRelativeRange)Convert.ChangeType(value, typeof(DriverEntityValueRelativeRange));
                        dev = new DriverEntityValue(relrange);
                        break;

                    case PropertyTypes.DriverEntityAvailableValue:
                        // A direct cast, so the value must implement
                        // IEnumerable<DriverEntityAvailableValue>.
                        dev = new DriverEntityValue((IEnumerable<DriverEntityAvailableValue>)value);
                        break;

                    case PropertyTypes.Object:
                    case PropertyTypes.Objects:
                        dev = SOLNOTECEntityConvert.toValue(value, SOLNOTECEntityConvert.lookupFor(owner));
                        break;
                    case PropertyTypes.Entries:
                        // Each element is read dynamically for Key and Value, so any key-value
                        // shape works; an element lacking them throws at runtime and is logged by
                        // the catch.
                        dev = owner.Base.getDriverEntity(((System.Collections.IEnumerable)value).Cast<dynamic>().Select(p => new KeyValuePair<string, object>(p.Key, p.Value)));
                        break;
                }
            }
            catch (Exception e)
            {
                // Errors are only logged and never rethrown, so a caller cannot tell a failed
                // conversion from a default value.
                CrestronConsole.PrintLine($"getDriverEntityValue error " + e.Message);
            }

            if (isTesting)
            { CrestronConsole.PrintLine($"getDriverEntityValue for {name} is {dev}"); }

            return dev;
        }

        public static DriverEntityValueType getDriverEntityValueType<T>(ICPLLCOwner owner, PropertyTypes pt)
        {
            // Entries has no case below, so it and any other unlisted member keep this default.
            DriverEntityValueType valueType = new DriverEntityValueType();

            switch (pt)
            {
                case PropertyTypes.String:
                    valueType = DriverEntityValueType.String;
                    break;

                case PropertyTypes.Double:
                    // Double maps to Decimal, while Int16, Int32 and Int64 all share Integer, so
                    // the integer width is not carried in the value type.
                    valueType = DriverEntityValueType.Decimal;
                    break;

                case PropertyTypes.Int16:
                    valueType = DriverEntityValueType.Integer;
                    break;

                case PropertyTypes.Int32:
                    valueType = DriverEntityValueType.Integer;
                    break;

                case PropertyTypes.Int64:
                    valueType = DriverEntityValueType.Integer;
                    break;

                case PropertyTypes.Boolean:
                    valueType = DriverEntityValueType.Boolean;
                    break;

                case PropertyTypes.DriverEntityValueRange:
                    valueType = DriverEntityValueType.DriverEntityValueRange;
                    break;

                case PropertyTypes.DriverEntityValueRelativeRange:
                    valueType = DriverEntityValueType.DriverEntityValueRelativeRange;
                    break;

                case PropertyTypes.DriverEntityAvailableValue:
                    valueType = DriverEntityValueType.Array;
                    break;

                case PropertyTypes.Enum:
                    valueType = DriverEntityValueType.String;
                    break;

                case PropertyTypes.Object:
                    valueType = DriverEntityValueType.Object;
                    break;

                case PropertyTypes.Objects:
                    // Objects and DriverEntityAvailableValue both become Array, while a single
                    // Object stays Object.
                    valueType = DriverEntityValueType.Array;
                    break;
            }

            return valueType;
        }

        public static IEnumerable<object> convertToIEnumerable<T>(T input)
        {
            if (input == null)
            {
                // Null yields an empty sequence rather than a one-item sequence holding null.
                return Enumerable.Empty<object>();
            }

            var enumerableObject = input as System.Collections.IEnumerable;
            if (enumerableObject != null)
            {
                // Any enumerable is cast lazily, element by element; a string counts, so "ab"
                // becomes 'a' and 'b'.
                return enumerableObject.Cast<object>();
            }

            // Anything else is wrapped as a one-element sequence, so 5 becomes [5].
            return Enumerable.Repeat<object>(input, 1);
        }
    }
}
