/*
 * Bridges an entity-model type definition and an optional .NET type, turning DriverEntityValue
 * data into CLR objects and back through SOLNOTECEntityConvert. If no type is supplied, the
 * Instance* methods return their input unchanged. ToValue still converts any object that is not
 * already a DriverEntityValue. If a type is supplied, single values, dictionaries and collections
 * are all converted against that type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.SDK.EntityModel.Factory;

namespace SOLNOTEC.SDK {
  public class CPLLCSDKEntityTypeInstance : EntityTypeInstance {
    /// <summary>
    /// Null means pass-through mode.
    /// </summary>
    private readonly Type m_type;

    public CPLLCSDKEntityTypeInstance(DriverEntityTypeDefinition definition) : this(definition, null) {
    }

    public CPLLCSDKEntityTypeInstance(DriverEntityTypeDefinition definition, Type type) : base(definition) {
      m_type = type;
    }

    public override Type CorrespondingType => m_type;

    public override DriverEntityValue ToValue(object o, EntityTypeLookup typeLookup) {
      if (m_type == null && o is DriverEntityValue value) {
        return value;
      }

      // If no type was given, the type of o itself is used; a null o yields a null type.
      return SOLNOTECEntityConvert.toObjectValue(o, m_type ?? o?.GetType(), typeLookup);
    }

    public override object InstanceFromValue(DriverEntityValue value, EntityTypeLookup typeLookup) {
      if (m_type == null) {
        return value;
      }
      return SOLNOTECEntityConvert.fromValue(value, m_type, typeLookup);
    }

    public override object InstanceDictionaryFromValueDictionary(IDictionary<string, DriverEntityValue> value, EntityTypeLookup typeLookup) {
      if (m_type == null) {
        return value;
      }
      return SOLNOTECEntityConvert.fromDictionary(value, m_type, typeLookup);
    }

    public override object InstanceCollectionFromValueCollection(ICollection<DriverEntityValue> value, EntityTypeLookup typeLookup) {
      if (m_type == null) {
        return value;
      }

      // Reflection builds a List<T> for the stored type, for example List<int> for typeof(int).
      // The items are added in the order value enumerates them.
      var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(m_type));
      foreach (var item in value) {
        list.Add(SOLNOTECEntityConvert.fromValue(item, m_type, typeLookup));
      }
      return list;
    }
  }
}
