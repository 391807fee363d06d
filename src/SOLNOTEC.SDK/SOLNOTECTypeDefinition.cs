/*
 * Builds and registers entity type definitions on an owner from .NET types. The id is returned, or
 * null for types that are neither enums nor objects as isObject judges them. Collections resolve
 * to their item type, and object types register each member's type before the parent definition is
 * created.
 */
using System;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.SDK.EntityModel.Factory;

namespace SOLNOTEC.SDK {
  /// <summary>
  /// Provides a declarative way to define and use a .NET Type
  /// </summary>
  public static class SOLNOTECTypeDefinition {
    public static string FromType<T>(ICPLLCOwner owner, string id = null) {
      return FromType(owner, typeof(T), id);
    }
    public static string FromType(ICPLLCOwner owner, Type type, string id = null) {
      // Nullable<T> is unwrapped, so int? is handled as int.
      var tt = Nullable.GetUnderlyingType(type) ?? type;
      var itemType = SOLNOTECEntityConvert.itemType(tt);
      if (itemType != null) {
        // A collection maps to its item type's definition, and the item type's own id is returned.
        return FromType(owner, itemType);
      }
      if (!tt.IsEnum && !SOLNOTECEntityConvert.isObject(tt)) {
        return null;
      }
      id = id ?? SOLNOTECEntityConvert.typeId(tt);

      // Returning early for an already-known id prevents duplicate registration and ends the
      // recursion.
      if (owner.TypeDefinitions.ContainsKey(id) || isLocalType(owner, id)) {
        return id;
      }

      if (tt.IsEnum) {
        var enumDefinition = new SOLNOTECTypeDefinition<string>(owner, id, tt);
        enumDefinition.AddEnumAvailableValues(tt);
        owner.TypeDefinitions[id] = enumDefinition;
        enumDefinition.Create();
        return id;
      }

      var definition = new SOLNOTECTypeDefinition<object>(owner, id, tt);
      // The definition is stored before its members are walked. A member whose type leads back to
      // this one then finds the id at the check above and stops, rather than recursing without
      // end.
      owner.TypeDefinitions[id] = definition;

      foreach (var prop in SOLNOTECEntityConvert.members(tt)) {
        var pt = SOLNOTECEntityConvert.memberType(prop.Value);
        // The returned id is not needed here; the call only ensures nested enum or object types
        // are registered.
        FromType(owner, pt);
        definition.AddProperty(prop.Key, pt);
      }

      definition.Create();

      return id;
    }

    private static bool isLocalType(ICPLLCOwner owner, string id) {
      return SOLNOTECEntityConvert.find(SOLNOTECEntityConvert.lookupFor(owner), id) != null;
    }
  }
}
