/*
 * Adapts a lock device to a Crestron driver entity owned by an ICPLLCOwner, registering
 * properties, actions and events on the owner according to the device's capability flags. The
 * owner first calls establishProperties, then Link, which registers actions and events, announces
 * the new definition and pushes a first state through Update. Lock and unlock actions call the
 * device and start a short move timer. When the timer calls Update again, the settled lock state
 * is turned into a lock-state property value and, with tracking, a lock event. Console output is
 * gated by the owner's testing flag, and failures go to onException.
 */
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Definitions;
using SOLNOTEC.Support;
using System;
using System.Collections;
using System.Collections.Generic;

namespace SOLNOTEC.SDK.Device
{
    /// <summary>
    /// Class for a Crestron Lock device.
    /// </summary>
    public class CPLLCSDKDeviceLock : ICPLLCDevice
    {
        private Action<string> _onConsole;

        /// <summary>
        /// Receives a context message and the caught exception from every try/catch in this class;
        /// it is also subscribed to the lock and unlock actions in establishActions.
        /// </summary>
        public Action<string, Exception> onException;

        public Action<bool> onStateChanged;

        public Action<bool> onMoving;

        private SOLNOTECLockDevice _device;

        private ICPLLCOwner _owner;

        private CPLLCSDKDeviceSettings _settings;

        private SOLNOTECTimer _timer;

        /// <summary>
        /// True from StartMoveTimer until the next ReportLockState call. A settled state seen while
        /// it is set is attributed to this driver's own lock or unlock action.
        /// </summary>
        private bool _isMoving;

        /// <summary>
        /// Last lock state recorded by ReportLockState. It stays null until the first tracked
        /// report, which lets that report set a baseline without raising an event.
        /// </summary>
        private bool? _isLocked;

        public Action<string> onConsole
        {
            // Returns the stored callback when the owner is in testing mode or when there is no
            // owner yet, since the null owner falls through to true. Otherwise it returns null, so
            // every onConsole?.Invoke in this class is skipped.
            get => this.Owner?.isTesting ?? true ? this._onConsole : null;
            set => this._onConsole = value;
        }

        /// <summary>
        /// Constructor for a device.
        /// </summary>
        /// <param name="owner">The ICPLLCOwner that owns this object.</param>
        /// <param name="device">The SOLNOTECLockDevice.</param>
        public CPLLCSDKDeviceLock(ICPLLCOwner owner, SOLNOTECLockDevice device)
        {
            // Settings are read from the owner, so the owner must be non-null here; a null owner
            // throws before any field besides Owner is set.
            this.Owner = owner;
            this.Settings = owner.Settings;
            this.Device = device;

            // Marks the shared settings as having no UI for this lock driver.
            this.Settings.hasUi = false;
        }

        internal SOLNOTECLockDevice Device
        {
            get => this._device;
            set => this._device = value;
        }

        internal ICPLLCOwner Owner
        {
            get => this._owner;
            set => this._owner = value;
        }

        internal CPLLCSDKDeviceSettings Settings
        {
            get => this._settings;
            set => this._settings = value;
        }

        private SOLNOTECTimer MoveTimer
        {
            get => this._timer;
            set => this._timer = value;
        }

        /// <summary>
        /// Called by OnLock and OnUnlock after the device command has been sent.
        /// </summary>
        private void StartMoveTimer()
        {
            this.onConsole?.Invoke(obj: string.Format(format: StringTable.Get(1592899146), arg0: StringTable.Get(1592899247), arg1: this.Device.Name, arg2: 250));

            // Set before the timer is created so that a timer-driven Update already sees the move
            // in progress.
            this.IsMoving = true;

            // Disposes any timer left by an earlier command so that two timers never drive Update
            // at once for back-to-back commands.
            this.MoveTimer?.Dispose();

            // The new timer calls Update with 250 as its time argument, the same figure logged
            // above.
            this.MoveTimer = new SOLNOTECTimer(this.Update, 250, false, true);
        }

        private bool IsMoving
        {
            get => this._isMoving;
            set => this._isMoving = value;
        }

        private bool? IsLocked
        {
            get => this._isLocked;
            set => this._isLocked = value;
        }

        /// <summary>
        /// Called only from Update once the device is available and not moving, with true for
        /// locked and false for unlocked. It turns that settled state into at most one lock event.
        /// </summary>
        private void ReportLockState(bool state)
        {
            this.onConsole?.Invoke(obj: string.Format(format: StringTable.Get(1592899252), args: new object[] { StringTable.Get(1592899247), this.Device.Name, state, this.IsLocked, this.IsMoving }));

            bool wasMoving = this.IsMoving;

            // Cleared before the tracking check, so a pending move ends on the next settled report
            // even on devices without tracking.
            this.IsMoving = false;

            if (!this.Device.hasTracking)
            {
                return;
            }

            // With no move in progress, an unchanged state is a repeat poll and is ignored. During
            // a move, even an unchanged state raises an event, so locking a lock that is already
            // locked still reports LockedRemotely.
            if ((wasMoving == false) && (this.IsLocked == state))
            {
                return;
            }

            bool? wasLocked = this.IsLocked;

            this.IsLocked = state;

            if ((wasMoving == false) && (wasLocked == null))
            {
                return;     // the first report is the lock's starting state: no one operated it
            }

            // A move started by this driver's action gives the Remotely variant; a change seen
            // without one gives the plain variant. Example: IsLocked is true, nothing is moving,
            // and the device reports unlocked, so the result is Unlocked. After OnLock with
            // IsLocked false, the settled report true gives LockedRemotely.
            LockEventType type = state ? (wasMoving ? LockEventType.LockedRemotely : LockEventType.Locked) :
                (wasMoving ? LockEventType.UnlockedRemotely : LockEventType.Unlocked);

            ((SOLNOTECProperty<LockEvent>)this.Owner.Properties[StringTable.Get(1592899300)]).Value = new LockEvent(type, null);
        }

        /// <summary>
        /// Expects establishProperties to have run already, because Update writes the availability
        /// and lock-state properties that it creates.
        /// </summary>
        public void Link()
        {
            this.onConsole?.Invoke(obj: string.Format(format: StringTable.Get(1592899277), arg0: StringTable.Get(1592899247), arg1: this.Device.Name, arg2: this.Settings.isTesting));

            try
            {
                // Actions and events are registered before the definition-changed event so that
                // the host reads a definition that already contains them.
                this.establishActions();

                this.establishEvents();

                this.Owner.Entity.RaiseDefinitionChangedEvent();

                // Pushes the device's current state right away instead of waiting for the first
                // poll or timer tick.
                this.Update();
            }
            catch (Exception e)
            {
                // Any failure skips the remaining steps; for example, a throw in establishEvents
                // means the definition-changed event is never raised.
                this.onException?.Invoke(arg1: StringTable.Get(1592899285) + this.Device.Name + StringTable.Get(1592908626), arg2: e);
            }
        }

        /// <summary>
        /// Writes the same bool property that Update later overwrites with the device's
        /// availability, so the latest of the two writes wins.
        /// </summary>
        public void licenseStateChanged(bool state)
        {
            ((SOLNOTECProperty<bool>)this.Owner.Properties[StringTable.Get(1592907128)]).Value = state;
        }

        public void Dispose()
        {
            this.onConsole?.Invoke(obj: StringTable.Get(1592899285) + this.Device.Name + StringTable.Get(1592899379));

            // Only the move timer is released; the actions and events registered on the owner are
            // left as they are.
            this.MoveTimer?.Dispose();
        }

        /// <summary>
        /// Runs the owner's extension job in a fixed order: begin, add one step, add the standard
        /// prompts, then end with the supplied apply function. Any exception is reported and the
        /// job is not ended.
        /// </summary>
        public void establishAttributes(DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func)
        {
            try
            {
                this.onConsole?.Invoke(obj: string.Format(format: StringTable.Get(1592908719), args: new object[] { StringTable.Get(1592899247), this.Device.Name, this.Owner.isTesting, this.Device.Model, this.Device.ID, this.Owner }));

                this.Owner.beginExtension(false, false);

                this.Owner.nd.addStep(StringTable.Get(1592914438));

                this.Owner.standardPromptsExtension();

                //
                // Execute the extension job.
                //
                this.Owner.endExtension(func);
            }
            catch (Exception ex)
            {
                this.onException?.Invoke(arg1: StringTable.Get(1592899285) + this.Device.Name + StringTable.Get(1592906967), arg2: ex);
            }
        }

        public void RetrieveAttributes() { }

        /// <summary>
        /// Creates the entity properties on the owner. Base properties are always created, and the
        /// others only when the matching capability flag is set. Existing entries under the same
        /// keys are replaced.
        /// </summary>
        public void establishProperties()
        {
            this.onConsole?.Invoke(obj: string.Format(format: StringTable.Get(1592908797), arg0: StringTable.Get(1592899247), arg1: this.Device.Name, arg2: this.Owner));

            // Starts as true. Update and licenseStateChanged later overwrite it with device
            // availability and license state.
            this.Owner.Properties[StringTable.Get(1592907128)] = new SOLNOTECProperty<bool>(this.Owner, StringTable.Get(1592907128), null, null, null, null, false, true, false, null, null)
            {
                Value = true
            };

            this.Owner.Properties[StringTable.Get(1592908757)] = new SOLNOTECProperty<bool>(this.Owner, StringTable.Get(1592908757), null, null, null, null, false, true, false, null, null)
            {
                Value = true
            };

            // The lock-state property has no initial value until Update or SetLockState writes
            // one.
            this.Owner.Properties[StringTable.Get(1592899331)] = new SOLNOTECProperty<LockState>(this.Owner, StringTable.Get(1592899331), null, null, null, null, false, true, false, null, null);

            if (this.Device.hasAutoLock)
            {
                this.Owner.Properties[StringTable.Get(1592899344)] = new SOLNOTECProperty<bool>(this.Owner, StringTable.Get(1592899344), null, null, null, null, false, true, false, null, null);
            }

            if (this.Device.hasPrivacyMode)
            {
                this.Owner.Properties[StringTable.Get(1592899455)] = new SOLNOTECProperty<bool>(this.Owner, StringTable.Get(1592899455), null, null, null, null, false, true, false, null, null);
            }

            if (this.Device.hasTracking)
            {
                this.Owner.Properties[StringTable.Get(1592899300)] = new SOLNOTECProperty<LockEvent>(this.Owner, StringTable.Get(1592899300), null, null, null, null, false, true, false, null, null);

                // Advertises the four event types that ReportLockState can produce.
                this.Owner.Properties[StringTable.Get(1592899417)] = new SOLNOTECProperty<ICollection<LockEventType>>(this.Owner, StringTable.Get(1592899417), null, null, null, null, false, true, false, null, null)
                {
                    Value = new List<LockEventType>() { LockEventType.Locked, LockEventType.LockedRemotely, LockEventType.Unlocked, LockEventType.UnlockedRemotely }
                };
            }

            if (this.Device.hasAutoLock)
            {
                // The range object is stored as its own property with bounds 0 to 10 in steps of
                // 1. The long property below names this range's key as its second argument.
                this.Owner.Properties[StringTable.Get(1592899504)] = new SOLNOTECProperty<DriverEntityValueRange>(this.Owner, StringTable.Get(1592899504), null, null, null, null, false, true, false, null, null);

                ((SOLNOTECProperty<DriverEntityValueRange>)this.Owner.Properties[StringTable.Get(1592899504)]).Value = new DriverEntityValueRange(0d, 10d, 1d);

                this.Owner.Properties[StringTable.Get(1592899474)] = new SOLNOTECProperty<long>(this.Owner, StringTable.Get(1592899474), StringTable.Get(1592899504), null, null, null, false, true, false, null, null);
            }

            if (this.Device.hasPinCodes)
            {
                // Starts as false.
                this.Owner.Properties[StringTable.Get(1592899579)] = new SOLNOTECProperty<bool>(this.Owner, StringTable.Get(1592899579), null, null, null, null, false, true, false, null, null)
                {
                    Value = false
                };

                // Same pattern as auto-lock: a 0-to-10 range property, followed by a long property
                // that refers to it by key.
                this.Owner.Properties[StringTable.Get(1592899539)] = new SOLNOTECProperty<DriverEntityValueRange>(this.Owner, StringTable.Get(1592899539), null, null, null, null, false, true, false, null, null);

                ((SOLNOTECProperty<DriverEntityValueRange>)this.Owner.Properties[StringTable.Get(1592899539)]).Value = new DriverEntityValueRange(0d, 10d, 1d);

                this.Owner.Properties[StringTable.Get(1592899594)] = new SOLNOTECProperty<long>(this.Owner, StringTable.Get(1592899594), StringTable.Get(1592899539), null, null, null, false, true, false, null, null);
            }

            if (this.Device.hasVolume)
            {
                // The volume range runs from 0 to 100 in steps of 1.
                this.Owner.Properties[StringTable.Get(1592899688)] = new SOLNOTECProperty<DriverEntityValueRange>(this.Owner, StringTable.Get(1592899688), null, null, null, null, false, true, false, null, null);

                ((SOLNOTECProperty<DriverEntityValueRange>)this.Owner.Properties[StringTable.Get(1592899688)]).Value = new DriverEntityValueRange(0d, 100d, 1d);

                this.Owner.Properties[StringTable.Get(1592899700)] = new SOLNOTECProperty<long>(this.Owner, StringTable.Get(1592899700), StringTable.Get(1592899688), null, null, null, false, true, false, null, null);
            }
        }

        /// <summary>
        /// Registers the owner's actions, each built in the same sequence: construct, add
        /// parameters and a LockErrorCode return, Create, then subscribe the handler.
        /// </summary>
        public void establishActions()
        {
            this.onConsole?.Invoke(obj: string.Format(format: StringTable.Get(1592908962), arg0: StringTable.Get(1592899247), arg1: this.Device.Name, arg2: this.Owner));

            // The lock action's key serves as a marker for the whole set. If it already exists,
            // nothing is registered again, so a second Link call does not attach OnLock and the
            // other handlers twice.
            if (this.Owner.Actions.ContainsKey(StringTable.Get(1592899679)))
            {
                return;
            }

            this.Owner.Actions[StringTable.Get(1592899679)] = new SOLNOTECAction(this.Owner, StringTable.Get(1592899679), null);

            // Subscribes the raw field, not the onConsole property, so logging on this action is
            // not filtered by the testing check.
            this.Owner.Actions[StringTable.Get(1592899679)].onConsole += this._onConsole;
            this.Owner.Actions[StringTable.Get(1592899679)].onException += this.onException;

            this.Owner.Actions[StringTable.Get(1592899679)].AddReturn<LockErrorCode>(null);

            this.Owner.Actions[StringTable.Get(1592899679)].Create(false, false);

            this.Owner.Actions[StringTable.Get(1592899679)].onExecuted += this.OnLock;

            this.Owner.Actions[StringTable.Get(1592899759)] = new SOLNOTECAction(this.Owner, StringTable.Get(1592899759), null);

            this.Owner.Actions[StringTable.Get(1592899759)].onConsole += this._onConsole;
            this.Owner.Actions[StringTable.Get(1592899759)].onException += this.onException;

            this.Owner.Actions[StringTable.Get(1592899759)].AddReturn<LockErrorCode>(null);

            this.Owner.Actions[StringTable.Get(1592899759)].Create(false, false);

            this.Owner.Actions[StringTable.Get(1592899759)].onExecuted += this.OnUnlock;

            if (this.Device.hasAutoLock)
            {
                this.Owner.Actions[StringTable.Get(1592899773)] = new SOLNOTECAction(this.Owner, StringTable.Get(1592899773), null);

                this.Owner.Actions[StringTable.Get(1592899773)].AddParameter<bool>(StringTable.Get(1592899716), null, null, null, false, false, null, null);

                this.Owner.Actions[StringTable.Get(1592899773)].AddReturn<LockErrorCode>(null);

                this.Owner.Actions[StringTable.Get(1592899773)].Create(false, false);

                this.Owner.Actions[StringTable.Get(1592899773)].onExecuted += this.OnSetAutoLock;

                this.Owner.Actions[StringTable.Get(1592899729)] = new SOLNOTECAction(this.Owner, StringTable.Get(1592899729), null);

                // The long parameter refers to the auto-lock range key, which establishProperties
                // creates under the same hasAutoLock condition.
                this.Owner.Actions[StringTable.Get(1592899729)].AddParameter<long>(StringTable.Get(1592899837), StringTable.Get(1592899504), null, null, false, false, StringTable.Get(1592899785), null);

                this.Owner.Actions[StringTable.Get(1592899729)].AddReturn<LockErrorCode>(null);

                this.Owner.Actions[StringTable.Get(1592899729)].Create(false, false);

                this.Owner.Actions[StringTable.Get(1592899729)].onExecuted += this.OnSetAutoLockTime;
            }

            if (this.Device.hasPrivacyMode)
            {
                this.Owner.Actions[StringTable.Get(1592899803)] = new SOLNOTECAction(this.Owner, StringTable.Get(1592899803), null);

                this.Owner.Actions[StringTable.Get(1592899803)].AddParameter<bool>(StringTable.Get(1592899716), null, null, null, false, false, null, null);

                this.Owner.Actions[StringTable.Get(1592899803)].AddReturn<LockErrorCode>(null);

                this.Owner.Actions[StringTable.Get(1592899803)].Create(false, false);

                this.Owner.Actions[StringTable.Get(1592899803)].onExecuted += this.OnSetPrivacyMode;
            }

            if (this.Device.hasPinCodes)
            {
                this.Owner.Actions[StringTable.Get(1592899873)] = new SOLNOTECAction(this.Owner, StringTable.Get(1592899873), null);

                // Refers to the pin-code range key, so the allowed values come from the 0-to-10
                // range set up in establishProperties.
                this.Owner.Actions[StringTable.Get(1592899873)].AddParameter<long>(StringTable.Get(1592899866), StringTable.Get(1592899539), null, null, false, false, null, null);

                this.Owner.Actions[StringTable.Get(1592899873)].AddReturn<LockErrorCode>(null);

                this.Owner.Actions[StringTable.Get(1592899873)].Create(false, false);

                this.Owner.Actions[StringTable.Get(1592899873)].onExecuted += this.OnSetPinCode;
            }

            if (this.Device.hasVolume)
            {
                this.Owner.Actions[StringTable.Get(1592899862)] = new SOLNOTECAction(this.Owner, StringTable.Get(1592899862), null);

                // Bound to the 0-to-100 volume range created in establishProperties.
                this.Owner.Actions[StringTable.Get(1592899862)].AddParameter<long>(StringTable.Get(1592896360), StringTable.Get(1592899688), null, null, false, false, null, null);

                this.Owner.Actions[StringTable.Get(1592899862)].AddReturn<LockErrorCode>(null);

                this.Owner.Actions[StringTable.Get(1592899862)].Create(false, false);

                this.Owner.Actions[StringTable.Get(1592899862)].onExecuted += this.OnSetVolume;
            }
        }

        /// <summary>
        /// Sets the device flag first and then derives the property from the flag, so Locked or
        /// Unlocked always matches Device.isOn after the call.
        /// </summary>
        private void SetLockState(bool value)
        {
            this.onConsole?.Invoke(obj: string.Format(format: StringTable.Get(1592899964), args: new object[] { StringTable.Get(1592899247), this.Device.Name, this.Device.isOn, this.Device.isMoving, value, this.Owner.isLicensed }));

            this.Device.isOn = value;

            ((SOLNOTECProperty<LockState>)this.Owner.Properties[StringTable.Get(1592899331)]).Value = this.Device.isOn ? LockState.Locked : LockState.Unlocked;

            this.onConsole?.Invoke(obj: string.Format(format: StringTable.Get(1592900013), arg0: this.Device.isOn, arg1: ((SOLNOTECProperty<LockState>) this.Owner.Properties[StringTable.Get(1592899331)]).Value));
        }

        /// <summary>
        /// Rebuilds the owner's events by removing each one first and then creating it again, so
        /// repeated calls replace events instead of stacking them.
        /// </summary>
        public void establishEvents()
        {
            this.onConsole?.Invoke(obj: string.Format(format: StringTable.Get(1592899982), args: new object[] { StringTable.Get(1592899247), this.Device.Name, this.Owner, this.Device.users.Count }));

            if (this.Device.hasDoorbell)
            {
                SOLNOTECEvent.Remove(this.Owner, StringTable.Get(1592900070));

                this.Owner.Events[StringTable.Get(1592900070)] = new SOLNOTECEvent(this.Owner, StringTable.Get(1592900070), StringTable.Get(1592900081), true);
            }

            if (this.Device.hasOverride)
            {
                SOLNOTECEvent.Remove(this.Owner, StringTable.Get(1592900032));

                this.Owner.Events[StringTable.Get(1592900032)] = new SOLNOTECEvent(this.Owner, StringTable.Get(1592900032), StringTable.Get(1592900051), true);
            }

            // Each user gets an event keyed by its id and labelled with its name. If two users
            // share an id, the later user's event replaces the earlier one.
            foreach (SOLNOTECLockUser user in this.Device.users)
            {
                SOLNOTECEvent.Remove(this.Owner, user.id);

                this.Owner.Events[user.id] = new SOLNOTECEvent(this.Owner, user.id, user.name, true);
            }
        }

        public void handleInitialization()
        {
            try
            {
                this.onConsole?.Invoke(obj: StringTable.Get(1592899285) + this.Device.Name + StringTable.Get(1592907246));

                // Exceptions thrown while polling starts are caught below and reported, not thrown
                // back to the caller.
                this.Owner.startPolling();
            }
            catch (Exception ex)
            {
                this.onException?.Invoke(arg1: StringTable.Get(1592899285) + this.Device.Name + StringTable.Get(1592907246), arg2: ex);
            }
        }

        /// <summary>
        /// Only logs the device's current on state; all state handling is done in Update.
        /// </summary>
        public void update()
        {
            try
            {
                this.onConsole?.Invoke(obj: string.Format(format: StringTable.Get(1592909487), arg0: StringTable.Get(1592899247), arg1: this.Device.Name, arg2: this.Device.isOn));
            }
            catch (Exception ex)
            {
                this.onException?.Invoke(arg1: StringTable.Get(1592899285) + this.Device.Name + StringTable.Get(1592907457), arg2: ex);
            }
        }

        /// <summary>
        /// Maps the device's flags to the lock-state property. An unlicensed owner leaves every
        /// property untouched, and an unavailable device updates only the availability property.
        /// </summary>
        public void Update()
        {
            this.onConsole?.Invoke(obj: string.Format(format: StringTable.Get(1592909493), args: new object[] { StringTable.Get(1592899247), this.Device.Name, this.Device.Name, this.Owner.isLicensed, this.Device.isOn, this.Device.isMoving, this.Device.isAvailable }));

            // This check sits outside the try, so nothing is logged or written while unlicensed.
            if (this.Owner.isLicensed == false)
            {
                return;
            }

            try
            {
                ((SOLNOTECProperty<bool>) this.Owner.Properties[StringTable.Get(1592907128)]).Value = this.Device.isAvailable;

                if (this.Device.isAvailable == false)
                {
                    return;
                }

                // While moving, isOn gives the direction of travel: true shows Locking and false
                // shows Unlocking. ReportLockState is not called, so IsMoving stays set until the
                // device settles.
                if (this.Device.isMoving == true)
                {
                    if (this.Device.isOn == true)
                    {
                        ((SOLNOTECProperty<LockState>) this.Owner.Properties[StringTable.Get(1592899331)]).Value = LockState.Locking;
                    }
                    else
                    {
                        ((SOLNOTECProperty<LockState>) this.Owner.Properties[StringTable.Get(1592899331)]).Value = LockState.Unlocking;
                    }
                }
                else
                {
                    if (this.Device.isOn == true)
                    {
                        ((SOLNOTECProperty<LockState>) this.Owner.Properties[StringTable.Get(1592899331)]).Value = LockState.Locked;
                        // Only settled states reach ReportLockState, so a lock event is raised
                        // once the move finishes.
                        this.ReportLockState(state: true);
                    }
                    else
                    {
                        ((SOLNOTECProperty<LockState>) this.Owner.Properties[StringTable.Get(1592899331)]).Value = LockState.Unlocked;
                        this.ReportLockState(state: false);
                    }
                }
            }
            catch (Exception e)
            {
                this.onException?.Invoke(arg1: StringTable.Get(1592899285) + this.Device.Name + StringTable.Get(1592909514), arg2: e);
            }
        }

        /// <summary>
        /// The return code is set to None before the device command is sent. StartMoveTimer then
        /// flags the move, so the next settled report is treated as a remote lock.
        /// </summary>
        private void OnLock(string action, IDictionary<string, DriverEntityValue> parameters)
        {
            this.onConsole?.Invoke(obj: StringTable.Get(1592899285) + this.Device.Name + StringTable.Get(1592900130));

            this.Owner.Actions[StringTable.Get(1592899679)].returnedValue = LockErrorCode.None;

            this.Device.setLock();

            this.StartMoveTimer();
        }

        /// <summary>
        /// Mirrors OnLock with the unlock command; the later settled report becomes
        /// UnlockedRemotely when tracking is on.
        /// </summary>
        private void OnUnlock(string action, IDictionary<string, DriverEntityValue> parameters)
        {
            this.onConsole?.Invoke(obj: StringTable.Get(1592899285) + this.Device.Name + StringTable.Get(1592900144));

            this.Owner.Actions[StringTable.Get(1592899759)].returnedValue = LockErrorCode.None;

            this.Device.setUnlock();

            this.StartMoveTimer();
        }

        /// <summary>
        /// Only stores the requested flag in the auto-lock property; no device call is made here.
        /// </summary>
        private void OnSetAutoLock(string action, IDictionary<string, DriverEntityValue> parameters)
        {
            this.onConsole?.Invoke(obj: StringTable.Get(1592899285) + this.Device.Name + StringTable.Get(1592900100));

            bool enable = SOLNOTECAction.getBool(parameters, StringTable.Get(1592899716));

            ((SOLNOTECProperty<bool>) this.Owner.Properties[StringTable.Get(1592899344)]).Value = enable;

            this.Owner.Actions[StringTable.Get(1592899773)].returnedValue = LockErrorCode.None;
        }

        /// <summary>
        /// Stores the requested time in the long property tied to the 0-to-10 auto-lock range.
        /// </summary>
        private void OnSetAutoLockTime(string action, IDictionary<string, DriverEntityValue> parameters)
        {
            this.onConsole?.Invoke(obj: StringTable.Get(1592899285) + this.Device.Name + StringTable.Get(1592900205));

            long time = SOLNOTECAction.getLong(parameters, StringTable.Get(1592899837));

            ((SOLNOTECProperty<long>) this.Owner.Properties[StringTable.Get(1592899474)]).Value = time;

            this.Owner.Actions[StringTable.Get(1592899729)].returnedValue = LockErrorCode.None;
        }

        /// <summary>
        /// Only records the privacy-mode flag in its property and reports None.
        /// </summary>
        private void OnSetPrivacyMode(string action, IDictionary<string, DriverEntityValue> parameters)
        {
            this.onConsole?.Invoke(obj: StringTable.Get(1592899285) + this.Device.Name + StringTable.Get(1592900175));

            bool enable = SOLNOTECAction.getBool(parameters, StringTable.Get(1592899716));

            ((SOLNOTECProperty<bool>) this.Owner.Properties[StringTable.Get(1592899455)]).Value = enable;

            this.Owner.Actions[StringTable.Get(1592899803)].returnedValue = LockErrorCode.None;
        }

        /// <summary>
        /// Stores the parsed pin code in its long property; no device call is made here.
        /// </summary>
        private void OnSetPinCode(string action, IDictionary<string, DriverEntityValue> parameters)
        {
            this.onConsole?.Invoke(obj: StringTable.Get(1592899285) + this.Device.Name + StringTable.Get(1592900267));

            long pinCode = SOLNOTECAction.getLong(parameters, StringTable.Get(1592899866));

            ((SOLNOTECProperty<long>) this.Owner.Properties[StringTable.Get(1592899594)]).Value = pinCode;

            this.Owner.Actions[StringTable.Get(1592899873)].returnedValue = LockErrorCode.None;
        }

        /// <summary>
        /// Stores the requested volume in the long property bound to the 0-to-100 range and reports
        /// None.
        /// </summary>
        private void OnSetVolume(string action, IDictionary<string, DriverEntityValue> parameters)
        {
            this.onConsole?.Invoke(obj: StringTable.Get(1592899285) + this.Device.Name + StringTable.Get(1592900226));

            long volume = SOLNOTECAction.getLong(parameters, StringTable.Get(1592896360));

            ((SOLNOTECProperty<long>) this.Owner.Properties[StringTable.Get(1592899700)]).Value = volume;

            this.Owner.Actions[StringTable.Get(1592899862)].returnedValue = LockErrorCode.None;
        }
    }
}
