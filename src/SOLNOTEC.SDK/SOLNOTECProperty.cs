/*
 * Holds one typed value for a driver entity and exposes it as an entity property. Link maps T to
 * an entity value type and registers type definitions for enum and object types with the owner. It
 * also reads any named range and available-values properties already in the entity's state, then
 * adds a delegate property to the owner's entity. After that, setting Value stores the value and
 * pushes a change notification, while entity reads call back into getValue, which converts the
 * stored value on demand. Failures inside Link and the setter are reported through onException
 * instead of being thrown.
 */
using System;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.SimplSharp;
using System.Collections.Generic;

namespace SOLNOTEC.SDK
{
    #region property
    ///<summary>Single class property</summary>
    public class SOLNOTECProperty<T> : ICPLLCProperty<T>, ICPLLCProperty
    {
        private Action<string> _onConsole;
        /// <summary>
        /// The ?? binds before ?:, so the callback is returned when there is no owner or the owner
        /// reports isTesting, and null otherwise; every log call uses ?.Invoke and so does nothing
        /// outside testing.
        /// </summary>
        public Action<string> onConsole
        { get { return Owner?.isTesting ?? true ? _onConsole : null; } set => _onConsole = value; }
        /// <summary>
        /// Receives the context text and the exception for failures caught in Link and the Value
        /// setter; when it is unset, those failures are dropped without any report.
        /// </summary>
        public Action<string, Exception> onException;

        private string _name;
        public string Name
        {
            get => _name;
            set => _name = value;
        }

        private bool _broadcast;
        /// <summary>
        /// Set in Link from whether console output is enabled at that moment, and passed along to
        /// every value conversion in the setter and in getValue.
        /// </summary>
        internal bool Broadcast { get { return _broadcast; } set { _broadcast = value; } }

        private ICPLLCOwner _owner;
        internal ICPLLCOwner Owner { get { return _owner; } set { _owner = value; } }

        private ReflectedAttributeDriverEntity _entity;
        internal ReflectedAttributeDriverEntity Entity { get { return _entity; } set { _entity = value; } }

        private DelegatePropertyInstance _delegate;
        internal DelegatePropertyInstance Delegate { get { return _delegate; } set { _delegate = value; } }

        private SOLNOTECProperty<DriverEntityValueRange> _rangeProp;
        internal SOLNOTECProperty<DriverEntityValueRange> RangeProperty { get { return _rangeProp; } set { _rangeProp = value; } }

        private PropertyTypes _type;
        internal PropertyTypes Type { get { return _type; } set { _type = value; } }

        /// <summary>
        /// Backing store read by both the Value getter and getValue, so entity reads see the last
        /// value assigned through Value.
        /// </summary>
        private T _internalValue;
        internal T InternalValue { get { return _internalValue; } set { _internalValue = value; } }

        /// <summary>
        /// Filled by Link: the caller's typeref, or for Enum and Object types the one reported by
        /// SOLNOTECEntityConvert.describe when the caller gave none.
        /// </summary>
        private string _typeref;
        internal string TypeRef { get { return _typeref; } set { _typeref = value; } }

        /// <summary>
        /// For Objects this is the caller's item type ref or else the one from describe; for other
        /// types it is whatever the caller passed.
        /// </summary>
        private string _itemTypeRef;
        internal string ItemTypeRef { get { return _itemTypeRef; } set { _itemTypeRef = value; } }

        public override string ToString()
        { return String.Format("SOLNOTECProperty {0} {1}", Type, InternalValue); }

        /// <summary>
        /// Leaves the property unlinked with no owner or entity; Link must be called before it
        /// appears on any entity.
        /// </summary>
        public SOLNOTECProperty() { }

        /// <summary>
        /// Calls the full private Link directly, so relativeRange, which the public Link overload
        /// cannot pass, reaches the property definition.
        /// </summary>
        public SOLNOTECProperty(
        ICPLLCOwner owner,
        string name, // Name is required
        string range = null,
        string avail = null,
        string units = null,
        string typeref = null,
        bool prog = false,
        bool ui = true,
        bool refresh = false,
        string itemTypeRef = null,
        string relativeRange = null)
        { Link(owner, name, range, avail, units, typeref, prog, ui, refresh, itemTypeRef, relativeRange); }

        /// <summary>
        /// Public relink entry point; it forwards with no relative range, so a property linked this
        /// way has none.
        /// </summary>
        public void Link(
        ICPLLCOwner owner,
        string name, // Name is required
        string range = null,
        string avail = null,
        string units = null,
        string typeref = null,
        bool prog = false,
        bool ui = true,
        bool refresh = false,
        string itemTypeRef = null)
        { Link(owner, name, range, avail, units, typeref, prog, ui, refresh, itemTypeRef, null); }

        /// <summary>
        /// Owner and Entity are set first because the type registration and state lookups below
        /// read them, and Type must be resolved before the switch; an exception part way leaves the
        /// property partly linked and is reported through onException.
        /// </summary>
        void Link(
        ICPLLCOwner owner,
        string name, // Name is required
        string range,
        string avail,
        string units,
        string typeref,
        bool prog,
        bool ui,
        bool refresh,
        string itemTypeRef,
        string relativeRange)
        {
            try
            {
                onConsole?.Invoke(@"SOLNOTECProperty<" + name + @">.link");

                Owner = owner;

                Name = name;

                if (Owner != null)
                { Entity = Owner.Entity; }

                _typeref = typeref;
                _itemTypeRef = itemTypeRef;

                _broadcast = (this.onConsole != null) ? true : false;

                // Classifies T into PropertyTypes; the switch below maps that to the entity value
                // type, and a kind the switch does not list keeps the Null value type.
                this._type = SOLNOTECGetType.getPropertyType<T>();
                onConsole?.Invoke(String.Format("SOLNOTECProperty {0} type {1}", name, Type));

                // default values for a simple type:
                DriverEntityValueType valueType = DriverEntityValueType.Null;
                DriverEntityValueType valueSubType = DriverEntityValueType.Null;
                string tref_ = typeref;

                DriverEntityValueRange rangeValue = null;
                ICollection<DriverEntityAvailableValue> availableValues = null;
                switch (Type)
                {
                    case PropertyTypes.String:
                        valueType = DriverEntityValueType.String;
                        break;
                    case PropertyTypes.Double:
                        valueType = DriverEntityValueType.Number;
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
                    case PropertyTypes.DriverEntityValueRange: // this is a range class
                        valueType = DriverEntityValueType.Range;
                        break;
                    case PropertyTypes.DriverEntityValueRelativeRange: // this is a relative range class
                        valueType = DriverEntityValueType.RelativeRange;
                        break;
                    // A list of available values is described as a list whose items are range
                    // sets.
                    case PropertyTypes.DriverEntityAvailableValue:
                        valueType = DriverEntityValueType.List;
                        valueSubType = DriverEntityValueType.RangeSet;
                        break;
                    // Enums are exposed as string values.
                    case PropertyTypes.Enum:
                        valueType = DriverEntityValueType.String;
                        break;
                    case PropertyTypes.Object:
                        valueType = DriverEntityValueType.Object;
                        break;
                    case PropertyTypes.Objects:
                        valueType = DriverEntityValueType.List;
                        break;
                }

                // if value type of type T is an Enum or an Object, mark to include it in the type definitions
                // The definition will include the list of it's properties.
                if (Type == PropertyTypes.Enum ||
                    Type == PropertyTypes.Object ||
                    Type == PropertyTypes.Objects)
                {
                    DriverEntityValueType valType_;
                    DriverEntityValueType valSubType_; // value type of the really big type!
                    string tref_tmp; // temp typeref
                    string itemTypeRef_tmp; // itemtypeRef of the really big type!
                    // describe reports the value types and type refs for T; only the sub type and
                    // the refs are used below, and a ref is only taken where the caller left it
                    // null.
                    SOLNOTECEntityConvert.describe(typeof(T), out valType_, out valSubType_, out tref_tmp, out itemTypeRef_tmp);

                    // A type definition is registered with the owner only when an owner exists and
                    // the caller supplied neither typeref nor itemTypeRef.
                    if (this.Owner != null && tref_ == null && itemTypeRef == null)
                    {
                        SOLNOTECTypeDefinition.FromType(Owner, typeof(T));
                    }

                    // Example: for a collection T with no refs passed, the item sub type and item
                    // type ref come from describe and typeref stays null; for an enum or object,
                    // only typeref is filled.
                    if (Type == PropertyTypes.Objects)
                    {
                        valueSubType = valSubType_;
                        itemTypeRef = itemTypeRef ?? itemTypeRef_tmp;
                    }
                    else
                    {
                        tref_ = tref_ ?? tref_tmp;
                    }

                    _typeref = tref_;
                    _itemTypeRef = itemTypeRef;

                }

                DriverEntityLocalizedString dl = default(DriverEntityLocalizedString);

                if (Entity != null)
                {
                    // The range and avail arguments are names of other properties; their current
                    // values are copied into the type definition only if those properties already
                    // exist in the entity's state, so they must be linked first.
                    if (!String.IsNullOrEmpty(range) && Entity.GetState().PropertyValues.ContainsKey(range))
                        rangeValue = Entity.GetState().PropertyValues[range].GetValueAs<DriverEntityValueRange>();

                    if (!String.IsNullOrEmpty(avail) && Entity.GetState().PropertyValues.ContainsKey(avail))
                        availableValues = Entity.GetState().PropertyValues[avail].GetValueAsList<DriverEntityAvailableValue>();

                }

                // If the type-ref is known, don't create the type-def...
                DriverEntityTypeDefinition td = (tref_ == null) ? new DriverEntityTypeDefinition(
                        valueType,
                        valueSubType,
                        itemTypeRef,
                        rangeValue,
                        units,
                        availableValues,
                        null) : null;

                // The range, relativeRange and avail names are passed through as given, whether or
                // not their values were found above.
                var p = new DriverEntityPropertyDefinition(
                    dl,
                    tref_,
                    td,
                    range,
                    relativeRange,
                    null,
                    avail);

                // Metadata is omitted only when all three flags are false; with the defaults,
                // where ui is true, it is created.
                DriverEntityPropertyMetadata dm = (prog || ui || refresh) ? new DriverEntityPropertyMetadata(
                        programmable: prog, // Programmable props save to the DB and may be programmed
                        userInterface: ui, // get shown on the UI list
                        refreshOnSave: refresh) : null; // Refresh on save

                // getValue is stored as the read callback, so the entity asks for the current
                // value on demand; without an entity the delegate is built but never registered.
                Delegate = new DelegatePropertyInstance(p, dm, getValue);
                Entity?.AddProperty(Entity, Name, Delegate);

            }
            catch (Exception e)
            { onException?.Invoke(@"SOLNOTECProperty<" + name + @">.link", e); }
        }

        /// <summary>
        /// The cast to T runs before the setter's try block, so a value of the wrong type throws
        /// InvalidCastException to the caller instead of reaching onException.
        /// </summary>
        object ICPLLCProperty.Value { get => Value; set => Value = (T)value; }

        public T Value
        {
            get => InternalValue;
            // The value is stored before conversion, so if conversion or notification throws, the
            // new value is kept but no change notification is sent.
            set
            {
                try
                {
                    onConsole?.Invoke(String.Format("SOLNOTECProperty<{0}>.setValue:{1}", Name, value));

                    InternalValue = value;

                    // broadcast to control systems
                    DriverEntityValue ev = SOLNOTECGetType.getDriverEntityValue<T>(Owner, Type, InternalValue, Name, Broadcast);

                    onConsole?.Invoke(String.Format("SOLNOTECProperty<{0}>.setValue:{1}", Name, ev));

                    Entity?.NotifyPropertyChanged(Name, ev);

                }
                catch (Exception e)
                { onException?.Invoke(@"SOLNOTECProperty<" + Name + @">.setValue", e); }
            }
        }

        /// <summary>
        /// Called through the delegate whenever the entity reads this property; it converts the
        /// stored value the same way the setter does.
        /// </summary>
        protected DriverEntityValue? getValue(object o, EntityTypeLookup l)
        {
            onConsole?.Invoke(@"SOLNOTECProperty<" + Name + @">.getValue type:[" + TypeRef + @"] itemtype:[" + ItemTypeRef + @"]");

            return SOLNOTECGetType.getDriverEntityValue<T>(Owner, Type, InternalValue, Name, Broadcast);
        }

        /// <summary>
        /// Unregisters the property by name from the entity; the stored value, owner and entity
        /// references are kept.
        /// </summary>
        public void Remove()
        { Entity?.RemoveProperty(Name); }
    }
}
#endregion
