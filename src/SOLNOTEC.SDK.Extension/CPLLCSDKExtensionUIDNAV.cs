using SOLNOTEC.SDK.Device;

namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// A UI D-NAV control.
    /// </summary>
    public class CPLLCSDKExtensionUIDNAV : CPLLCSDKExtensionUIBase
    {
        ///<summary>The maximum amount of parameters for the command.</summary>
        public const int        totalIDs          = 6;
        ///<summary> The key when up is pressed.</summary>
        public const long   keyUp           = 1;
        ///<summary> The key when down is pressed.</summary>
        public const long   keyDown         = 2;
        ///<summary> The key when left is pressed.</summary>
        public const long   keyLeft         = 3;
        ///<summary> The key when right is pressed.</summary>
        public const long   keyRight        = 4;
        ///<summary> The key when OK is pressed.</summary>
        public const long   keyOK           = 5;
        ///<summary> The UI text was pressed.</summary>
        public System.Action<long>                      onKeyPressed;

        /// <summary>
        /// Defaults to true. It is read in addKey, so it must be set before establishActions runs
        /// or the change has no effect.
        /// </summary>
        public bool hasSequence {
            get { return sequenceEnabled; }
    	    set { sequenceEnabled = value; }
        }
        private bool sequenceEnabled = true;
        ///<summary> The command name to press the up action. </summary>
        public string caUpCommand   { get { return commandName(keyUp); } }
        ///<summary> The command name to press the down action. </summary>
        public string caDownCommand { get { return commandName(keyDown); } }
        ///<summary> The command name to press the left action. </summary>
        public string caLeftCommand { get { return commandName(keyLeft); } }
        ///<summary> The command name to press the right action. </summary>
        public string caRightCommand{ get { return commandName(keyRight); } }
        ///<summary> The command name to press the ok action. </summary>
        public string caOKCommand   { get { return commandName(keyOK); } }
        /// <summary>
        /// The key code is added to instanceIndex. For example, with instanceIndex 10, up maps to
        /// 11 and OK maps to 15.
        /// </summary>
        private string commandName (long id) {
            return string.Format(StringTable.Get(1592888360), Prefix, instanceIndex + id);
        }
        public CPLLCSDKExtensionUIDNAV(ICPLLCOwner owner, string type, int id) {
            Owner = owner;
            setType(type);
            instanceIndex = id;
            Prefix = StringTable.Get(1592889923);
        }
        public override void Dispose() {
            onConsole?.Invoke(Id + StringTable.Get(1592887116) + instanceName + StringTable.Get(1592899379));
        }
        public override void establishActions() {
            onConsole?.Invoke(string.Format(StringTable.Get(1592898506), Id, instanceName, hasSequence));
            addKey(caUpCommand, StringTable.Get(1592889944), keyUp);
            addKey(caDownCommand, StringTable.Get(1592889937), keyDown);
            addKey(caLeftCommand, StringTable.Get(1592890028), keyLeft);
            addKey(caRightCommand, StringTable.Get(1592890043), keyRight);
            addKey(caOKCommand, StringTable.Get(1592889818), keyOK);
        }  
        private void addKey (string action, string name, long key) {
            onConsole?.Invoke(Id + StringTable.Get(1592887116) + instanceName + StringTable.Get(1592890039) + action + StringTable.Get(1592913795) + name); 
            // Any earlier registration under this name is removed before re-adding, so
            // establishActions can run again without leaving the old action in place.
            removeAction(CPLLCSDKExtensionUIBase.setCommand(action));
            // The sequence action is registered only when hasSequence is true. The UI action below
            // is always registered. Each lambda captures its own key value.
            if (hasSequence) addSequenceAction(CPLLCSDKExtensionUIBase.setCommand(action), instanceName + StringTable.Get(1592911394) + name + StringTable.Get(1592888980), () => handleKey(key));
            addUIAction(action, () => handleKey(key));
        }
        ///<summary> Handles a key press from a UI. </summary>
        protected virtual void handleKey (long key) {
            onConsole?.Invoke(string.Format(StringTable.Get(1592890009), Id, instanceName, key, isActive));
            // Key presses are dropped while inactive, and onKeyPressed does not fire.
            if (!isActive) return;
            onKeyPressed?.Invoke(key);
        }
        public override string createUI(int indent = 15) {
            onConsole?.Invoke(string.Format(StringTable.Get(1592887548), Id, instanceName, indent));
            return CPLLCSDKUIX.uiBeginOfLine(StringTable.Get(1592890110), indent) + CPLLCSDKUIX.uiId(Id)
                + CPLLCSDKUIX.uiCommand(StringTable.Get(1592890101), caUpCommand)
                + CPLLCSDKUIX.uiCommand(StringTable.Get(1592890072), caDownCommand)
                + CPLLCSDKUIX.uiCommand(StringTable.Get(1592890157), caLeftCommand)
                + CPLLCSDKUIX.uiCommand(StringTable.Get(1592890166), caRightCommand)
                + CPLLCSDKUIX.uiCommand(StringTable.Get(1592890136), caOKCommand)
                + uiCommon() + CPLLCSDKUIX.uiEndofLine(true);
        }
    }
}
