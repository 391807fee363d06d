/*
 * Keeps a lock-guarded list of T and exposes it on a driver entity as a list property. Link
 * registers T's type definition with the owner when no item type ref is given, then adds a
 * delegate property whose reads snapshot and convert the whole list. Each mutation changes the
 * list under the sync lock and then notifies the entity. Insert, RemoveAt and Replace send a
 * single-element update, while assigning Value or calling Clear sends the whole converted list.
 * Failures in Link and the mutators go to onException rather than being thrown.
 */
using System;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.SimplSharp;
using System.Collections.Generic;

namespace SOLNOTEC.SDK
{
    #region cplistproperty
    ///<summary>List of class elements</summary>
    public class SOLNOTECPropertyList<T> : ICPLLCProperty
    {
        private Action<string> _onConsole;
        public Action<string> onConsole
        { get { return Owner?.isTesting ?? true ? _onConsole : null; } set => _onConsole = value; }
        public Action<string, Exception> onException;

        private string _name;
        public string Name
        {
            get => _name;
            set => _name = value;
        }

        private ICPLLCOwner _owner;
        internal ICPLLCOwner Owner { get { return _owner; } set { _owner = value; } }

        private ReflectedAttributeDriverEntity _entity;
        internal ReflectedAttributeDriverEntity Entity { get { return _entity; } set { _entity = value; } }

        private DelegatePropertyInstance _delegate;
        internal DelegatePropertyInstance Delegate { get { return _delegate; } set { _delegate = value; } }

        /// <summary>
        /// Every access in this class takes sync, and readers get copies, so callers never hold the
        /// live list.
        /// </summary>
        private readonly List<T> _internalValue = new List<T>();

        private readonly object sync = new object();

        private string _itemTypeRef;
        internal string ItemTypeRef { get { return _itemTypeRef; } set { _itemTypeRef = value; } }

        public override string ToString()
        { return String.Format("SOLNOTECPropertyList<{0}> {1} items", typeof(T).Name, Count); }

        public SOLNOTECPropertyList() { }

        /// <summary>
        /// Links immediately; only the item type ref can be set, since the list carries no range,
        /// units or metadata.
        /// </summary>
        public SOLNOTECPropertyList(ICPLLCOwner owner, string name, string itemTypeRef = null)
        { Link(owner, name, itemTypeRef: itemTypeRef); }

        /// <summary>
        /// Matches the single-value Link signature, but everything except owner, name and
        /// itemTypeRef is ignored.
        /// </summary>
        public void Link(
        ICPLLCOwner owner,
        string name,
        string range = null,
        string avail = null,
        string units = null,
        string typeref = null,
        bool prog = false,
        bool ui = true,
        bool refresh = false,
        string itemTypeRef = null)
        { Link(owner, name, itemTypeRef: itemTypeRef); }

        void Link(ICPLLCOwner owner, string name, string itemTypeRef)
        {
            try
            {
                onConsole?.Invoke(@"SOLNOTECPropertyList<" + name + @">.link " + typeof(T).Name + @" itemTypeRef=" + itemTypeRef);
                this.Owner = owner;
                this.Name = name;
                this.Entity = Owner?.Entity;

                DriverEntityValueType valType_;
                DriverEntityValueType valSubType_;
                string tref_tmp;
                string itemTypeRef_tmp;
                // describe supplies the item value type used as the list's sub type, and the type
                // ref that becomes the item type ref when none is given.
                SOLNOTECEntityConvert.describe(typeof(T), out valType_, out valSubType_, out tref_tmp, out itemTypeRef_tmp);

                // if value type of type T is an Enum or an Object, mark to include it in the type definitions
                // The definition will include the list of it's properties.
                if (this.Owner != null && itemTypeRef == null)
                {
                    // Skipped when the caller names an item type ref or when there is no owner to
                    // register with.
                    SOLNOTECTypeDefinition.FromType(Owner, typeof(T));
                }

                // Example: with itemTypeRef null, the ref that describe reports for T is used; a
                // caller-supplied ref takes precedence.
                this._itemTypeRef = itemTypeRef ?? tref_tmp;

                DriverEntityLocalizedString dl = default(DriverEntityLocalizedString);

                var td = new DriverEntityTypeDefinition(DriverEntityValueType.List, valType_, ItemTypeRef, null, null, null, null);

                var p = new DriverEntityPropertyDefinition(dl, null, td, null, null, null, null);

                // No metadata is passed, so the list carries no programmable, UI or refresh flags;
                // entity reads go to getValue.
                Delegate = new DelegatePropertyInstance(p, null, getValue);
                Entity?.AddProperty(Entity, Name, Delegate);

            }
            catch (Exception e)
            { onException?.Invoke(@"SOLNOTECPropertyList<" + name + @">.link", e); }
        }

        public int Count { get { lock (sync) { return _internalValue.Count; } } }

        /// <summary>
        /// Not inside a try block, so an out-of-range index throws ArgumentOutOfRangeException to
        /// the caller.
        /// </summary>
        public T this[int index]
        {
            get
            {
                lock (sync)
                {
                    return _internalValue[index];
                }
            }
        }

        /// <summary>
        /// A value that is not an IEnumerable&lt;T&gt; throws InvalidCastException before the
        /// setter's try block; null passes the cast and empties the list.
        /// </summary>
        object ICPLLCProperty.Value { get => Value; set => Value = (IEnumerable<T>)value; }

        public IEnumerable<T> Value
        {
            get
            {
                // Returns a copy, so enumerating it cannot collide with concurrent changes.
                lock (sync)
                { return new List<T>(_internalValue); }
            }
            set
            {
                try
                {
                    onConsole?.Invoke(@"SOLNOTECPropertyList<" + Name + @">.setValue");
                    lock (sync)
                    {
                        _internalValue.Clear();
                        if (value != null) _internalValue.AddRange(value);
                    }
                    // The notification is built after the lock is released, from a fresh snapshot,
                    // so it may already include changes made by another thread.
                    Entity?.NotifyPropertyChanged(this.Name, toValue());
                }
                catch (Exception e)
                { onException?.Invoke(@"SOLNOTECPropertyList<" + Name + @">.setValue", e); }
            }
        }

        public int IndexOf(T item)
        { lock (sync) { return _internalValue.IndexOf(item); } }

        public void Add(T item)
        {
            onConsole?.Invoke(@"SOLNOTECPropertyList<" + Name + @">.add");
            // Monitor locks are reentrant, so Count and Insert take sync again on this thread
            // without blocking; the broadcast inside Insert therefore runs while sync is still
            // held.
            lock (sync) { Insert(Count, item); }     // no remove between reading Count and inserting
        }

        public void Insert(int index, T item)
        {
            try
            {
                onConsole?.Invoke(String.Format(@"SOLNOTECPropertyList<{0}>.insert:{1}", Name, index));
                lock (sync)
                { _internalValue.Insert(index, item); }
                // The update carries the insertion index and the converted item; if the insert
                // throws, for example on an index above Count, nothing is broadcast.
                broadcast(DriverEntityValueUpdate.CreateListInsertion(index, toValue(item)));
            }
            catch (Exception e)
            { onException?.Invoke(@"SOLNOTECPropertyList<" + Name + @">.insert", e); }
        }

        public void RemoveAt(int index)
        {
            try
            {
                onConsole?.Invoke(String.Format(@"SOLNOTECPropertyList<{0}>.deleteAt:{1}", Name, index));
                lock (sync)
                { _internalValue.RemoveAt(index); }
                // A deletion update carries only the index; a bad index throws before this line
                // and is reported through onException.
                broadcast(DriverEntityValueUpdate.CreateDeletion(index));
            }
            catch (Exception e)
            { onException?.Invoke(@"SOLNOTECPropertyList<" + Name + @">.deleteAt", e); }
        }

        public void Replace(int index, T item)
        {
            try
            {
                onConsole?.Invoke(String.Format(@"SOLNOTECPropertyList<{0}>.replaceAt:{1}", Name, index));
                lock (sync)
                { _internalValue[index] = item; }
                // Sends a replacement at the same index carrying the newly converted item.
                broadcast(DriverEntityValueUpdate.Create(index, toValue(item)));
            }
            catch (Exception e)
            { onException?.Invoke(@"SOLNOTECPropertyList<" + Name + @">.replaceAt", e); }

        }

        /// <summary>
        /// Goes through the Value setter, so clearing sends the whole, now empty, list rather than
        /// one deletion per item.
        /// </summary>
        public void Clear()
        { onConsole?.Invoke(@"SOLNOTECPropertyList<" + Name + @">.clear"); Value = new List<T>(); }

        private void broadcast(DriverEntityValueUpdate update)
        {
            onConsole?.Invoke(@"SOLNOTECPropertyList<" + Name + @">.broadcast");
            // Wraps the single change in a one-element update batch before notifying the entity.
            Entity?.NotifyPropertyChanged(Name, DriverEntityValueUpdate.Create(new DriverEntityValueUpdate[] { update }));
        }

        private DriverEntityValue toValue(T item)
        {
            return SOLNOTECEntityConvert.toValue(item, SOLNOTECEntityConvert.lookupFor(Owner));
        }

        private DriverEntityValue toValue()
        {
            // Copies the items under the lock so the conversion below works on a stable list.
            List<T> currentItems;
            lock (sync)
            { currentItems = new List<T>(_internalValue); }

            return SOLNOTECEntityConvert.toValue(currentItems, SOLNOTECEntityConvert.lookupFor(Owner));
        }

        protected DriverEntityValue? getValue(object o, EntityTypeLookup l)
        {
            // Count takes the lock separately from toValue, so the logged count can differ from
            // the items returned if another thread changes the list in between.
            onConsole?.Invoke(String.Format(@"SOLNOTECPropertyList<{0}>.getValue:{1}", Name, Count));
            return toValue();
        }

        /// <summary>
        /// Unregisters the property by name from the entity; the items stay in the list.
        /// </summary>
        public void Remove()
        { Entity?.RemoveProperty(Name); }
    }
}
#endregion
