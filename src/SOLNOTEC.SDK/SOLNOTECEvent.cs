/*
 * Wraps one manually raised event on the owner's driver entity: the constructor builds its
 * localized name, definition and metadata and registers it on Owner.Entity under Name, and Trigger
 * later raises it. Console output goes only through onConsole, and errors from raising go only
 * through onException.
 */
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;
using System;
using System.Collections.Generic;

namespace SOLNOTEC.SDK
{
    public class SOLNOTECEvent
    {
        /// <summary>
        /// Returns the stored callback when Owner is null or Owner.isTesting is true; when
        /// isTesting is false it yields null, so console messages are dropped outside testing.
        /// </summary>
        public Action<string> onConsole { get { return !Owner?.isTesting ?? false ? null : _onConsole; } set { _onConsole = value; } }
        private Action<string> _onConsole;
        public Action<string, Exception> onException;
        public string Name { get { return name; } set { name = value; } }
        private string name;
        public string Friendly { get { return friendly; } set { friendly = value; } }
        private string friendly;

        private ReflectedAttributeDriverEntity Entity { get; set; }
        internal ICPLLCOwner Owner { get; set; }
        private ManuallyRaisedEventInstance _Event;

        public SOLNOTECEvent(ICPLLCOwner owner, string name, string friendly, bool prog = true)
        {
            this.Owner = owner;
            Name = name;
            Friendly = friendly;
            // Owner must be assigned first because the entity is read from it, so a null owner
            // throws here.
            this.Entity = this.Owner.Entity;

            DriverEntityLocalizedString driverEntityLocalizedString = new DriverEntityLocalizedString(friendly, null);
            DriverEntityEventDefinition driverEntityEventDefinition = new DriverEntityEventDefinition(null, driverEntityLocalizedString);
            DriverEntityEventMetadata driverEntityEventMetadata = new DriverEntityEventMetadata(prog, new List<string>());
            this._Event = new ManuallyRaisedEventInstance(this.Name, driverEntityEventDefinition, driverEntityEventMetadata);
            Entity.AddEvent(Owner, this.Name, this.Event);
            onConsole?.Invoke("New SOLNOTECEvent " + this.Name);
        }

        public override string ToString()
        {
            return "SOLNOTECEvent " + this.Name;
        }

        public ManuallyRaisedEventInstance Event
        {
            get
            {
                return this._Event;
            }
        }

        public void Trigger()
        {
            try
            {
                onConsole?.Invoke("Triggering " + this.Name);
                this._Event.RaiseEvent();
            }
            catch (Exception e)
            {
                // Exceptions from raising are handed to onException and not rethrown; with no
                // handler set they are silently dropped.
                onException?.Invoke("Error in Trigger: ", e);
            }
        }

        /// <summary>
        /// Removes the named event from the entity only, leaving the owner's Events map unchanged,
        /// unlike the static overload.
        /// </summary>
        public void Remove(string name)
        {
            Entity.RemoveEvent(name);
        }

        public static void Remove(ICPLLCOwner owner, string name)
        {
            // A name missing from owner.Events is ignored, so the entity and the map are either
            // both changed or both left alone.
            if (owner.Events.ContainsKey(name))
            {
                owner.Entity.RemoveEvent(name);
                owner.Events.Remove(name);
            }
        }
    }
}
