/*
 * Shows a confirmation message with proceed and cancel labels, all three held in fields and copied
 * into properties by initializeUI or setMessage. Proceeding is one UI action named by the element
 * Id, and its handler passes the UI arguments on to callbacks only while the element is active.
 * createUI writes the navigation attributes only when Navigation is non-empty, while action and
 * input parameters are always written.
 */
using SOLNOTEC.SDK.Device;

namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// A UI confirmation message.
    /// </summary>
    public class CPLLCSDKExtensionUIConfirmation : CPLLCSDKExtensionUIBase
    {
        ///<summary>The maximum amount of parameters for the command.</summary>
        public const int        totalIDs       = 1;
        ///<summary> The property name of the label.. </summary>
        public string prMessage { get { return pr(StringTable.Get(1592886986)); } }
        ///<summary> The property name of the label.. </summary>
        public string prProceed { get { return pr(StringTable.Get(1592889893)); } }
        ///<summary> The property name of the label.. </summary>
        public string prCancel  { get { return pr(StringTable.Get(1592889906)); } }
        ///<summary> The command format. Base ID. </summary>
        public string caCommand   { get { return Id;  } }
        ///<summary> The UI text was pressed.</summary>
        public System.Action                            onButtonPressed;
        ///<summary> The UI text was pressed.</summary>
        public System.Action<System.Collections.Generic.List<string>>  onButtonArgs;
        ///<summary> Show the UI. </summary>
        public string Show { get { return StringTable.Get(1592887420) + Id; } }

        public string Message {
            get { return messageText; }
    	    set { messageText = value; }
        }
        public string ProceedLabel {
            get { return proceedLabel; }
    	    set { proceedLabel = value; }
        }
        public string CancelLabel {
            get { return cancelLabel; }
    	    set { cancelLabel = value; }
        }
        public string ActionParameters {
            get { return actionParameters; }
    	    set { actionParameters = value; }
        }
        public string Navigation {
            get { return navigation; }
    	    set { navigation = value; }
        }
        public string NavigationParameters {
            get { return navigationParameters; }
    	    set { navigationParameters = value; }
        }
        public string InputParameters {
            get { return inputParameters; }
            set { inputParameters = value; }
        }
        /// <summary>
        /// No Settings are assigned here, and the visibility and enable handling is turned off for
        /// this element.
        /// </summary>
        public CPLLCSDKExtensionUIConfirmation(ICPLLCOwner owner, string type, int id, string message) {
            Owner = owner;
            setType(type);
            instanceIndex = id;
            Prefix = StringTable.Get(1592889900);
            Message = message;
            hasVisible = false;
            hasEnable = false;
        }
        private string messageText;
        /// <summary>
        /// Default button labels; they reach the UI only through initializeUI.
        /// </summary>
        private string proceedLabel = StringTable.Get(1592889818);
        private string cancelLabel = StringTable.Get(1592889811);
        private string actionParameters;
        private string navigation;
        private string navigationParameters;
        private string inputParameters;
        /// <summary>
        /// Only logs; there are no child elements to dispose.
        /// </summary>
        public override void Dispose() {
            onConsole?.Invoke(Id + StringTable.Get(1592887116) + instanceName + StringTable.Get(1592899379));
        }
        public override void establishProperties() {
            onConsole?.Invoke(Id + StringTable.Get(1592887116) + instanceName + StringTable.Get(1592907036));
            addProperty<string>(prMessage);
            addProperty<string>(prProceed);
            addProperty<string>(prCancel);
        }
        public override void establishActions() {
            onConsole?.Invoke(Id + StringTable.Get(1592887116) + instanceName + StringTable.Get(1592907099));
            // The handler receives the argument list the UI sends with the proceed action.
            addUIArgsAction(caCommand, handleProceed);
        }
        ///<summary> Handles proceed from UI. </summary>
        protected virtual void handleProceed (System.Collections.Generic.List<string> args) {
            onConsole?.Invoke(string.Format(StringTable.Get(1592889867), Id, instanceName, isActive));
            // Ignored while inactive; onButtonPressed runs before onButtonArgs, and both run on
            // each accepted proceed.
            if (!isActive) return;
            onButtonPressed?.Invoke();
            onButtonArgs?.Invoke(args);
        }
        public override string createUI(int indent = 6) {
            onConsole?.Invoke(string.Format(StringTable.Get(1592887548), Id, instanceName, indent));
            // NavigationParameters is written only together with a non-empty Navigation, so it has
            // no effect on its own.
            var hasForward = !string.IsNullOrEmpty(Navigation);
            return CPLLCSDKUIX.uiBeginOfLine(StringTable.Get(1592889960), indent)
                + CPLLCSDKUIX.uiId(Id)
                + CPLLCSDKUIX.uiMessageLabel(prMessage)
                + CPLLCSDKUIX.uiProceedButtonLabel(prProceed)
                + CPLLCSDKUIX.uiCancelButtonLabel(prCancel)
                + CPLLCSDKUIX.uiProceedAction(caCommand)
                + CPLLCSDKUIX.uiActionParameters(ActionParameters)
                + (hasForward ? CPLLCSDKUIX.uiNavigation(Navigation) : string.Empty)
                + (hasForward ? CPLLCSDKUIX.uiNavigationParameters(NavigationParameters) : string.Empty)
                + CPLLCSDKUIX.uiInputParameters(InputParameters)
                + CPLLCSDKUIX.uiEndofLine(true);
        }
        public override void initializeUI() {
            onConsole?.Invoke(Id + StringTable.Get(1592887116) + instanceName + StringTable.Get(1592887604) + Message + StringTable.Get(1592913795) + ProceedLabel + StringTable.Get(1592913795) + CancelLabel); 
            // Copies the current field values into the three label properties; changing a label
            // field later needs another call to take effect.
            setProperty<string>(prMessage, Message);
            setProperty<string>(prProceed, ProceedLabel);
            setProperty<string>(prCancel, CancelLabel);
        }
        ///<summary> Sets the message. Doesn't update UI. Use updateUI to show it on UI. </summary>
        public void setMessage(string message) {
            onConsole?.Invoke(Id + StringTable.Get(1592887116) + instanceName + StringTable.Get(1592889983) + message); 
            // Only the message property changes; the proceed and cancel labels stay as last set.
            Message = message;
            setProperty<string>(prMessage, Message);
        }
    }
}
