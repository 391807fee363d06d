/*
 * Keeps the owner's enabled flag in step with a saved attribute, and offers Enable and Disable
 * sequence actions plus matching enabled and disabled events. establishAttributes seeds the saved
 * value with XUI.Enable. retrieveAttributes reads that value back into owner.isEnabled and raises
 * the matching event. Both actions go through handleState. It ignores the request when the owner
 * is unlicensed or already in that state. Otherwise it updates the owner, saves the new value,
 * raises the event and calls onValueChanged.
 */
using System;

using SOLNOTEC.SDK.UI;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Newtonsoft.Json;

namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKExtensionUIEnableDisable : CPLLCSDKExtensionUIBase
    {
        public const int totalIDs = 0;

        /// <summary>
        /// Called only from handleState, and only after a real change, with the new state;
        /// restoring saved attributes does not call it.
        /// </summary>
        public Action<bool> onValueChanged;

        public CPLLCSDKExtensionUIEnableDisable(ICPLLCOwner owner, string type = "Extension", int id = 0)
        {
            this.owner = owner;
            this.setType(type);
            this.instanceIndex = id;

            Prefix = XUI.prefix + "ED";
        }

        /// <summary>
        /// Reads owner.isEnabled directly, so it also reflects changes made to the owner outside
        /// this class.
        /// </summary>
        public bool State { get { return owner.isEnabled; } }

        public override void Dispose()
        {
            onConsole?.Invoke(Id + XUI.identifier + Name + XUI.identifier + "dispose");
        }

        public override void establishAttributes()
        {
            onConsole?.Invoke(Id + XUI.identifier + Name + XUI.identifier + "establishAttributes");
            establishAttributes(XUI.Enable);
        }

        public void establishAttributes(string value)
        {
            onConsole?.Invoke(Id + XUI.identifier + Name + XUI.identifier + "establishAttributes value " + value);
            // The same key, XUI.sPrefix + "state", is read by retrieveAttributes and rewritten by
            // handleState.
            addSaved(XUI.sPrefix + "state", value);
        }

        public override void retrieveAttributes()
        {
            onConsole?.Invoke(Id + XUI.identifier + Name + XUI.identifier + "retrieveAttributes");
            // getSaved gets XUI.Enable as its fallback. Any saved text other than XUI.Enable, such
            // as XUI.Disable, gives false.
            owner.isEnabled = getSaved(XUI.sPrefix + "state", XUI.Enable) == XUI.Enable;

            // Raises the restored state as an event but does not call onValueChanged.
            raiseEvent(owner.isEnabled ? XUI.eState : XUI.dState);
        }

        public override void establishProperties()
        {
            onConsole?.Invoke(Id + XUI.identifier + Name + XUI.identifier + "establishProperties");
        }

        public override void establishActions()
        {
            onConsole?.Invoke(Id + XUI.identifier + Name + XUI.identifier + "establishActions");
            addSequenceAction(XUI.Enable, Name + XUI.Action + XUI.Enable, handleEnable);
            addSequenceAction(XUI.Disable, Name + XUI.Action + XUI.Disable, handleDisable);
        }

        protected virtual void handleState(bool enabled)
        {
            onConsole?.Invoke(string.Format("IH." + XUI.handleState, Id, Name, enabled, owner.isLicensed, owner.isEnabled));
            // An unlicensed owner cannot change state, and a request for the current state returns
            // early, so nothing is saved, raised or called twice; for example, Enable while
            // already enabled does nothing.
            if (!owner.isLicensed || owner.isEnabled == enabled)
            {
                return;
            }

            owner.isEnabled = enabled;
            // Saving here means the next retrieveAttributes reloads the new state.
            storeSaved(XUI.sPrefix + "state", enabled ? XUI.Enable : XUI.Disable);

            raiseEvent(enabled ? XUI.eState : XUI.dState);

            if (onValueChanged != null)
            {
                onValueChanged(enabled);
            }
        }

        public override void establishEvents()
        {
            onConsole?.Invoke(Id + XUI.identifier + Name + XUI.identifier + "establishEvents");
            addEvent(XUI.eState, Name + XUI.Event + XUI.eState);
            addEvent(XUI.dState, Name + XUI.Event + XUI.dState);
        }

        /// <summary>
        /// Lets the parameterless sequence actions reach handleState with a fixed value.
        /// </summary>
        void handleEnable()
        {
            handleState(true);
        }

        void handleDisable()
        {
            handleState(false);
        }
    }
}
