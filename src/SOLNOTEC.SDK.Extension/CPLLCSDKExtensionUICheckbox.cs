/*
 * Shows a boolean checkbox with a label, a value and a secondary description line. The description
 * is kept in a field and copied into its own property when the UI is initialized, by
 * setDescription, and by the updateUI overload that takes a description. The label, value and
 * remaining behaviour come from the boolean value base class.
 */
using SOLNOTEC.SDK.Device;

namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// A UI checkbox based on boolean value.
    /// </summary>
    public class CPLLCSDKExtensionUICheckbox : CPLLCSDKExtensionUIValue<bool>
    {
        ///<summary> The property name of the button's description.. </summary>
        public string prSecondary { get { return pr(StringTable.Get(1592889835)); } }
        private string          descriptionText     = string.Empty;
        ///<summary> The button's description. </summary>
        public string Description {
            get { return descriptionText; }
            set { descriptionText = value; }
        }
        /// <summary>
        /// The description defaults to empty, and sequence actions are turned off for this control.
        /// </summary>
        public CPLLCSDKExtensionUICheckbox(ICPLLCOwner owner, string type, int id, string description = "") : base(owner, type, id, StringTable.Get(1592889746)) { Description = description; hasSequence = false; }
        public override void establishProperties() {            
            onConsole?.Invoke(Id + StringTable.Get(1592887116) + instanceName + StringTable.Get(1592907036));
            base.establishProperties();
            // The secondary property is added after the base properties so that initializeUI and
            // setDescription have a property to write to.
            addProperty<string>(prSecondary);
        }
        public override string createUI(int indent = 15) {
            onConsole?.Invoke(string.Format(StringTable.Get(1592887548), Id, instanceName, indent));
            return CPLLCSDKUIX.uiBeginOfLine(StringTable.Get(1592889827), indent) + CPLLCSDKUIX.uiId(Id)
                + CPLLCSDKUIX.uiLabel(prLabel)
                + CPLLCSDKUIX.uiSecondaryLabel(prSecondary)
                + CPLLCSDKUIX.uiValue(prValue)
                + uiCommon() + CPLLCSDKUIX.uiEndofLine(true);
        }
        public override void initializeUI() {
            onConsole?.Invoke(Id + StringTable.Get(1592887116) + instanceName + StringTable.Get(1592887604) + Description); 
            base.initializeUI();         
            // Runs after base initialization so the description is written after the base has set
            // up its own values.
            setProperty<string>(prSecondary, Description);
        }
        ///<summary> Sets the description. Doesn't update UI. Use updateUI instead. </summary>
        public void setDescription(string description) {
            onConsole?.Invoke(Id + StringTable.Get(1592887116) + instanceName + StringTable.Get(1592889842) + description); 
            Description = description;
            setProperty<string>(prSecondary, Description);
        }
        ///<summary> Updates state and updates UI. Same as calling update and updateUI. </summary>
        public void updateUI (string description, bool visible = true, bool enabled = true) {            
            onConsole?.Invoke(Id + StringTable.Get(1592887116) + instanceName + StringTable.Get(1592889304) + description);
            // Writes the description property first, then calls the visibility and enable
            // overload.
            setDescription(description);
            updateUI(visible, enabled);
        }
    }
}
