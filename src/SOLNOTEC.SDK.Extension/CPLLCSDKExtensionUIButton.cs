/*
 * Wraps one CPLLCSDKUIXButton as a UI extension whose Id uses the prefix "But". It adds Label and
 * Icon properties to the base Visible and Enabled ones, plus a command action named by Id, an
 * optional Set-prefixed sequence action and an optional event. It also emits a Button markup line
 * bound to those names. The command action, the sequence and press() all end in handlePress, which
 * acts only when the owner is active.
 */
using System;
using System.Collections.Generic;

using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.Extension
{
    public partial class CPLLCSDKExtensionUIButton : CPLLCSDKExtensionUIBase
    {
        public const int totalIDs = 1;

        // =================================================================================

        private CPLLCSDKUIXButton btn;
        private bool typeIgnored;
        private bool withPress = true;
        private bool withPressed = true;
        private bool useSequence = true;
        private bool useEvent = true;
        private bool pressOnEvent = true;

        // =================================================================================

        public Action onButtonPressed;
        public Action<List<string>> onButtonArgs;

        /// <summary>
        /// When type is null the button's text becomes the instance name; button must be non-null,
        /// since the chained constructor assigns its id.
        /// </summary>
        public CPLLCSDKExtensionUIButton(ICPLLCOwner owner, string type, int id, CPLLCSDKUIXButton button) : this(owner, type ?? button.text, id, button, "But")
        {
        }

        protected CPLLCSDKExtensionUIButton(ICPLLCOwner owner, string type, int id, CPLLCSDKUIXButton button, string prefix)
        {
            this.owner = owner;
            this.settings = owner?.Settings;
            this.instanceName = type;
            this.instanceIndex = id;
            this.Prefix = prefix;
            this.btn = button;
            // The button carries the same Id, for example "But2", that names its properties,
            // action and event.
            btn.id = Id;
        }

        public CPLLCSDKUIXButton Value
        {
            get { return btn; }
            set { btn = value; }
        }

        // =================================================================================

        public bool usePress
        {
            get { return withPress; }
            set { withPress = value; }
        }

        public bool usePressed
        {
            get { return withPressed; }
            set { withPressed = value; }
        }

        public bool ignoreType
        {
            get { return typeIgnored; }
            set { typeIgnored = value; }
        }

        public bool hasSequence
        {
            get { return useSequence; }
            set { useSequence = value; }
        }

        public bool hasEvent
        {
            get { return useEvent; }
            set { useEvent = value; }
        }

        public bool triggerOnPress
        {
            get { return pressOnEvent; }
            set { pressOnEvent = value; }
        }

        // =================================================================================

        public string prLabel
        {
            get { return pr("Label"); }
        }

        public string prIcon
        {
            get { return pr("Icon"); }
        }

        // =================================================================================

        public string caCommand
        {
            get { return Id; }
        }

        public string caSequence
        {
            // Id "But2" gives "SetBut2"; the command action and the event use the bare Id.
            get { return setCommand(Id); }
        }

        // =================================================================================

        public string ceEvent
        {
            get { return Id; }
        }

        // =================================================================================

        private bool hasArgs()
        {
            // A non-empty actionParameters selects arguments mode, which decides both the command
            // action type and whether onButtonArgs runs.
            return !string.IsNullOrEmpty(btn.actionParameters);
        }

        public override string ToString()
        {
            return btn.ToString();
        }

        public override void Dispose()
        {
            onConsole?.Invoke(Id + " " + instanceName + " Dispose");
        }
        public void establishAttributes(string title, string help, string value = "", bool required = false)
        {
            onConsole?.Invoke($"{Id} {instanceName} establishAttributes {btn.noAttributes}");
            // With noAttributes set, no configuration string is registered here and none is read
            // back.
            if (btn.noAttributes) return;

            owner.nd.addString(Id, title, help, value, required, false);
        }

        // =================================================================================

        public override void retrieveAttributes()
        {
            onConsole?.Invoke($"{Id} {instanceName} retrieveAttributes {btn.noAttributes}");
            if (btn.noAttributes) return;

            btn.text = owner.nd.getString(Id);
            btn.uiText = btn.text;
            // Empty or null configured text marks the button inactive; uiText is what initializeUI
            // later shows.
            btn.active = !string.IsNullOrEmpty(btn.text);
            onConsole?.Invoke($"{Id} {instanceName} retrieveAttributes {btn.text} {btn.active}");
        }
        public override void establishProperties()
        {
            onConsole?.Invoke(Id + " " + instanceName + " establishProperties");
            base.establishProperties();

            var label = addProperty<string>(prLabel);
            // The label starts empty until initializeUI fills it from uiText.
            label.Value = string.Empty;

            var icon = addProperty<string>(prIcon);
            icon.Value = btn.icon;
        }

        // =================================================================================

        public override void establishActions()
        {
            onConsole?.Invoke($"{Id} {instanceName} establishActions {hasSequence} {hasArgs()}");
            // The sequence is removed even when hasSequence is off, so re-running with the flag
            // cleared drops it.
            removeAction(caSequence);
            if (hasSequence)
            {
                // instanceName "Source", text "HDMI" and usePress give "Source-HDMI-Press"; with
                // ignoreType the type is blanked, giving "HDMI-Press".
                var friendly = friendlyName(ignoreType ? string.Empty : instanceName, btn.text) +
                               (usePress ? "-Press" : string.Empty);
                addSequenceAction(caSequence, friendly, handleSequence);
            }

            // Both branches register under caCommand; the plain form passes an empty list to
            // handlePress.
            if (hasArgs())
            {
                addUIArgsAction(caCommand, handlePress);
            }
            else
            {
                addUIAction(caCommand, handleUI);
            }
        }

        private void handleSequence()
        {
            handlePress(new List<string>());
        }

        private void handleUI()
        {
            handlePress(new List<string>());
        }
        protected virtual void handlePress(List<string> args)
        {
            onConsole?.Invoke($"{Id} {instanceName} handlePress {isActive}");
            // When the owner is missing, unlicensed or disabled, the press does nothing: no
            // callbacks run and no event is raised.
            if (!isActive) return;

            if (onButtonPressed != null)
            {
                onButtonPressed();
            }

            // onButtonArgs runs only in arguments mode, after onButtonPressed.
            if (hasArgs())
            {
                if (onButtonArgs != null)
                {
                    onButtonArgs(args);
                }
            }

            if (triggerOnPress)
            {
                triggerEvent();
            }
        }

        public void press()
        {
            onConsole?.Invoke(Id + " " + instanceName + " press");
            handlePress(new List<string>());
        }

        public override void establishEvents()
        {
            onConsole?.Invoke($"{Id} {instanceName} establishEvents {usePressed} {hasEvent}");
            removeEvent(ceEvent);
            if (!hasEvent) return;

            var feedback = string.IsNullOrEmpty(btn.uiFeedback) ? btn.text : CPLLCSDKUIX.cleanIt(btn.uiFeedback);
            var name = friendlyName(instanceName, btn.text);
            // With usePressed the name is "Source-Released". Otherwise it is "Source-Active" when
            // the text is empty or equals the type. In any other case the type is joined with the
            // cleaned uiFeedback, or with the text when uiFeedback is empty, for example
            // "Source-HDMI".
            var friendly = usePressed ? instanceName + "-Released" : (name == instanceName ? instanceName + "-Active" : instanceName + "-" + feedback);

            addEvent(ceEvent, friendly);
        }
        public void triggerEvent()
        {
            onConsole?.Invoke($"{Id} {instanceName} triggerEvent {hasEvent}");
            // Checks isActive itself, so a direct call is gated like a press.
            if (!isActive) return;

            if (hasEvent)
            {
                raiseEvent(ceEvent);
            }
        }

        public override string createUI(int indent = 15)
        {
            onConsole?.Invoke($"{Id} {instanceName} createUI {indent} {btn.hasAction} {btn.hasNavigation}");
            // The action token is added only when hasAction is set, and navigation only when
            // hasNavigation is set.
            return
                CPLLCSDKUIX.uiBeginOfLine("Button", indent) +
                CPLLCSDKUIX.uiId(Id) +
                CPLLCSDKUIX.uiLabel(prLabel) +
                CPLLCSDKUIX.uiIcon(prIcon) +
                uiActionAttributes("Token") +
                uiNavigationAttributes() +
                uiCommon() +
                CPLLCSDKUIX.uiEndofLine(true);
        }

        protected string uiActionAttributes(string attribute)
        {
            onConsole?.Invoke($"{Id} {instanceName} uiActionAttributes {btn.hasAction}");
            if (!btn.hasAction) return string.Empty;

            return
                CPLLCSDKUIX.uiCommand(attribute, caCommand) +
                CPLLCSDKUIX.uiActionParameters(btn.actionParameters);
        }

        protected string uiNavigationAttributes()
        {
            onConsole?.Invoke($"{Id} {instanceName} uiNavigationAttributes {btn.hasNavigation}");
            if (!btn.hasNavigation) return string.Empty;

            return
                CPLLCSDKUIX.uiNavigation(btn.navigation) +
                CPLLCSDKUIX.uiNavigationParameters(btn.navigationParameters);
        }

        // =================================================================================

        public override void initializeUI()
        {
            onConsole?.Invoke($"{Id} {instanceName} initializeUI {btn.uiText} {btn.icon}");
            setProperty(prLabel, btn.uiText);
            setProperty(prIcon, btn.icon);
        }

        public void setButton(string label, string icon)
        {
            onConsole?.Invoke($"{Id} {instanceName} setButton {label} {icon}");
            setProperty(prLabel, label);
            setProperty(prIcon, icon);
        }

        public void setLabel(string label)
        {
            onConsole?.Invoke($"{Id} {instanceName} setLabel {label}");
            setProperty(prLabel, label);
        }

        public void updateUI(string label, string icon, bool visible = true, bool enabled = true)
        {
            onConsole?.Invoke($"{Id} {instanceName} updateUI {label} {icon}");
            // Visibility and enablement are applied before the label and icon.
            updateUI(visible, enabled);
            setButton(label, icon);
        }
    }
}
