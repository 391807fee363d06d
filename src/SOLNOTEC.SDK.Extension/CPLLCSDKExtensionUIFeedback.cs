/*
 * Registers two sequence actions, "<Name>-on" and "<Name>-off", labelled from the on and off
 * buttons it is given. When either action runs, it reports true or false through onValueChanged.
 * Nothing is stored, checked against a licence or deduplicated, so every run of an action reaches
 * the callback.
 */
using System;

using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.UI;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Newtonsoft.Json;

namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKExtensionUIFeedback : CPLLCSDKExtensionUIBase
    {
        public const int totalIDs = 0;

        public Action<bool> onValueChanged;

        /// <summary>
        /// Used only for their text in the action labels built by establishActions.
        /// </summary>
        CPLLCSDKUIXButton _on, _off;
        /// <summary>
        /// For example, Name "Blind1" gives the action name "Blind1-on"; caOff gives "Blind1-off".
        /// </summary>
        public string caOn { get { return string.Format("{0}-on", Name); } }
        public string caOff { get { return string.Format("{0}-off", Name); } }

        public CPLLCSDKExtensionUIFeedback(ICPLLCOwner owner, SOLNOTECBaseDevice device, CPLLCSDKDeviceSettings settings, int id, CPLLCSDKUIXButton on, CPLLCSDKUIXButton off)
        {
            this.owner = owner;
            this.device = device;
            this.settings = settings;
            this.setType(settings.coverType);
            this.instanceIndex = id;
            this._on = on;
            this._off = off;

            Prefix = XUI.prefix + "F";
        }

        public override void Dispose()
        {
            onConsole?.Invoke(Id + XUI.identifier + Name + XUI.identifier + "dispose");
        }

        public override void establishProperties()
        {
            onConsole?.Invoke(Id + XUI.identifier + Name + XUI.identifier + "establishProperties");
        }

        public override void establishActions()
        {
            onConsole?.Invoke(Id + XUI.identifier + Name + XUI.identifier + "establishActions");
            // The label passed to friendlyName is "Set " plus the button text, so a button with
            // text "Open" yields "Set Open" together with settings.coverType.
            addSequenceAction(caOn, friendlyName(settings.coverType, "Set " + _on.text), handleOn);
            addSequenceAction(caOff, friendlyName(settings.coverType, "Set " + _off.text), handleOff);
        }

        /// <summary>
        /// Passes the state straight to onValueChanged with no comparison to a previous value, so
        /// repeating the same action calls it again.
        /// </summary>
        protected virtual void handleFeedback(bool state)
        {
            onConsole?.Invoke(string.Format("IO." + XUI.handleState, Id, Name, state));
            if (onValueChanged != null)
            {
                onValueChanged(state);
            }
        }

        void handleOn()
        {
            handleFeedback(true);
        }

        void handleOff()
        {
            handleFeedback(false);
        }
    }
}
