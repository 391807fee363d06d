/*
 * Shows a string value as a drop-down built on the value base class. The starting value is either
 * the given default or, when settings enable saved state, the value saved under ioSave. updateUI
 * writes the value property and shows the control only when the base reports available values.
 * select runs through the base value handler, so it follows the same path as a UI change.
 */
using SOLNOTEC.SDK.Device;

namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// A UI list.
    /// </summary>
    public class CPLLCSDKExtensionUIDropDown : CPLLCSDKExtensionUIValue<string>
    {
        /// <summary>
        /// Settings come from the argument, or else from the owner, and may stay null; the value
        /// starts empty.
        /// </summary>
        public CPLLCSDKExtensionUIDropDown(ICPLLCOwner owner, string type, int id, CPLLCSDKDeviceSettings settings = null) : base(owner, type, id, StringTable.Get(1592890211)) { Settings = settings ?? owner?.Settings; Value = string.Empty; }
        ///<summary> Creates the parameters. </summary>
        public override void establishAttributes() {
            onConsole?.Invoke(Id + StringTable.Get(1592887116) + instanceName + StringTable.Get(1592906967));
            // Registers the base attributes under a fixed name from the table.
            establishAttributes(StringTable.Get(1592898643));
        }
        public void retrieveAttributes (string value) {
            onConsole?.Invoke(string.Format(StringTable.Get(1592890232), Id, instanceName, value, Settings?.useSaveState));
            // The saved value is used only when Settings exist and useSaveState is set; value also
            // serves as the default when nothing is saved.
            Value = Settings != null && Settings.useSaveState ? getSaved<string>(ioSave, value) : value;
            updateUI();
        }
        public void select(string value) {
            onConsole?.Invoke(Id + StringTable.Get(1592887116) + instanceName + StringTable.Get(1592890196) + value + StringTable.Get(1592906313));
            // Passes the value to handleValue, so it is handled like a value that came from the
            // UI.
            handleValue(value);
        }
        public override string createUI(int indent = 15) {
            onConsole?.Invoke(string.Format(StringTable.Get(1592887548), Id, instanceName, indent));
            return CPLLCSDKUIX.uiBeginOfLine(StringTable.Get(1592890277), indent) + CPLLCSDKUIX.uiId(Id)
                + CPLLCSDKUIX.uiLabel(prLabel)
                + CPLLCSDKUIX.uiValue(prValue)
                + uiCommon() + CPLLCSDKUIX.uiEndofLine(true);
        }
        public override void updateUI(bool visible = true, bool enabled = true) {
            onConsole?.Invoke(string.Format(StringTable.Get(1592890254), Id, instanceName, visible, enabled, _hasAvailable, Value)); 
            setProperty<string>(prValue, Value);
            // The control stays hidden while no available values exist, even when visible is true.
            base.updateUI(visible && _hasAvailable, enabled);
        }
    }
}
