using System;

using SOLNOTEC.SDK;

namespace SOLNOTEC.SDK.UI
{
    // names and console note formats shared by the presentation extensions
    // (EnableDisable, Feedback, HVAC, Keypad)
    public static class XUI
    {
        // separator between the parts of a console note: Id, name, what
        public const string identifier = " ";

        // Id prefix of the presentation extensions (the class adds ED, F, E, K)
        public const string prefix = "XUI";

        // prefix of the values they save
        public const string sPrefix = "saved";

        // enable / disable: the actions (and the saved state) and the events
        public const string Enable = SOLNOTECCons.caEnabled;
        public const string Disable = SOLNOTECCons.caDisable;
        public const string eState = SOLNOTECCons.ceEnabled;
        public const string dState = SOLNOTECCons.ceDisabled;

        // joins a name and an action / event into a friendly name (as friendlyName does)
        public const string Action = "-";
        /// <summary>
        /// Events are joined with the same separator as actions.
        /// </summary>
        public const string Event = Action;

        // HVAC drop down sequences and the humidity display title
        public const string Mode = "Mode";
        public const string Fan = "Fan Mode";
        public const string Swing = "Swing Mode";
        public const string Smart = "Smart Mode";
        public const string Humidity = "Humidity";

        // keypad: element, function key properties / attributes
        public const string UIKeypad = "keypad";
        public const string Function = "function";
        /// <summary>
        /// Built from Function, so these read "functionlabel", "function1" and "function2".
        /// </summary>
        public const string FunctionLabel = Function + "label";
        public const string caButton1 = Function + "1";
        public const string caButton2 = Function + "2";

        // console note formats: {0} Id, {1} name, {2}.. what the caller adds
        private const string note = "{0}" + identifier + "{1}" + identifier;
        /// <summary>
        /// With note, this formats as "{0} {1} link isTesting={2}". For example, Id XUIK, name Pad
        /// and true give "XUIK Pad link isTesting=True".
        /// </summary>
        public const string Link = note + "link isTesting={2}";
        public const string createUI = note + "createUI indent={2}";
        public const string handleState = note + "handleState {2}";
        public const string handleArgs = note + "handleArgs isActive={2}";
        public const string establishAttributes = note + "establishAttributes hasUi={2}";
        public const string retrieveAttributes = note + "retrieveAttributes isDevice={2}";
        public const string establishActions = note + "establishActions isDevice={2}";
        public const string sendValue = note + "sendValue isDevice={2}";
        /// <summary>
        /// The only format that takes four arguments: {2} is the button and {3} is isDevice.
        /// </summary>
        public const string triggerButton = note + "triggerButton {2} isDevice={3}";
        public const string updateOnly = note + "updateOnly {2}";
    }
}
