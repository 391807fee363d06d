using System;
using System.Linq;

namespace SOLNOTEC.SDK.Extension
{
	/// <summary>
	/// The CPLLCSDKExtensionSwitch object represents a switch.
	/// <summary>
	public class CPLLCSDKExtensionSwitch : CPLLCSDKExtensionUIBase
	{
		#region Constants
		/// <summary>
		/// The total ID numbers consumed by the CPLLCSDKExtensionSwitch instance.
		/// <summary>
		public const int totalIDs = 2;
		#endregion

		#region Delegates and Events
		/// <summary>
		/// onValueChanged is invoked when the value has changed.
		/// </summary>
		public Action<bool> onValueChanged;
		#endregion

		#region Fields
		/// <summary>
	    /// The value of this instance.
	    /// </summary>
	    private bool _state;
		/// <summary>
		/// Last event raised: 0 none yet, 1 on, 2 off. It lets each event be raised only when the
		/// state changes.
		/// </summary>
		private int _lastEvent;
		#endregion

		#region Constructors
		/// <summary>
		/// Creates a new instance of a CPLLCSDKExtensionSwitch class.
		/// <summary>
		public CPLLCSDKExtensionSwitch(ICPLLCOwner owner, string type, int id)
		{
			_notNull(owner);
			_notNull(type);
			instanceIndex = id;
			// Id becomes "switch" plus the index, so id 3 gives "switch3". Every property name
			// built with pr starts with it.
			Prefix = "switch";
			hasEnable = false;
		}
		#endregion

		#region Properties
		/// <summary>
		/// The value of this instance.
		/// </summary>
		public bool Value
		{
			get {
			return _state; }
		}
		private void _value(bool b) {
			_state = b; }
		/// <summary>
		/// Gets the icon property name.
		/// </summary>
		public string prIcon { get { return pr("icon"); } }
		/// <summary>
		/// Gets the label property name.
		/// </summary>
		public string prLabel { get { return pr("label"); } }
		#endregion
		#region Profile
		/// <summary>
		/// The index appears twice: id 3 gives "3-ex-switch-3-on". These strings name the actions
		/// and events, so changing the format renames them.
		/// </summary>
		private string _On() { return string.Format("{0}-ex-switch-{0}-on", instanceIndex); }
		private string _Off() { return string.Format("{0}-ex-switch-{0}-off", instanceIndex); }
		private string _Toggle() { return string.Format("{0}-ex-switch-{0}-toggle", instanceIndex); }
		private string _UISwitch() { return string.Format("{0}-ex-switch-{0}-ui-switch", instanceIndex); }
		private string _SwitchEventOn() { return string.Format("{0}-ex-switch-{0}-switch-event-on", instanceIndex); }
		private string _SwitchEventOff() { return string.Format("{0}-ex-switch-{0}-switch-event-off", instanceIndex); }
		private int _evt() {
			return _lastEvent;
		}
		private void _evt(int b) {
			_lastEvent = b;
		}
		#endregion

		#region Methods
		/// <summary>
		/// Disposes any resources consumed by this instance.
		/// <summary>
		public override void Dispose()
		{
			onConsole?.Invoke($"{Id}.{Name}: Disposing");
		}

		/// <summary>
		/// Establishes the properties used to expose the dynamic attributes of the device.
		/// <summary>
		public override void establishProperties()
		{
			onConsole?.Invoke($"{Id}.{Name}: Establishing Properties");

			// hasEnable is false, so the base call below adds only the Visible property.
			addProperty<string>(prIcon);
			addProperty<string>(prLabel);

			base.establishProperties();
		}

		/// <summary>
		/// Establishes all the actions supported by the implementation.
		/// <summary>
		public override void establishActions()
		{
			onConsole?.Invoke($"{Id}.{Name}: Establishing Actions");

			addSequenceAction(_On(), friendlyName(Name, "On"), handleOn);
			addSequenceAction(_Off(), friendlyName(Name, "Off"), handleOff);
			addSequenceAction(_Toggle(), friendlyName(Name, "Toggle"), handleToggle);
			// The UI action has no friendly name. createUI binds the tap to this same name.
			addUIAction(_UISwitch(), handleUISwitch);
		}

		/// <summary>
		/// Handles a change in state from any possible source.
		/// </summary>
		protected virtual void handleState(bool state)
		{
			onConsole?.Invoke($"{Id}.{Name}: handleState({state})");

			// Changes from actions are dropped while the owner is missing, unlicensed or disabled.
			// Value stays as it was and listeners are not called.
			if (!isActive)
			{
				return;
			}

			_value(state);
			onValueChanged?.Invoke(state);
		}

		/// <summary>
		/// Sets the value of the switch
		/// </summary>
		public void setValue(bool state) {
			// Unlike handleState, this skips the isActive check and does not invoke
			// onValueChanged.
			onConsole?.Invoke($"{Id}.{Name}: setValue({state})");
			_value(state); }

		/// <summary>
		/// Establishes all the events defined in the implementation
		/// <summary>
		public override void establishEvents()
		{
			onConsole?.Invoke($"{Id}.{Name}: Establishing Events");
			addEvent(_SwitchEventOff(), $"{Name}EventOff");
			addEvent(_SwitchEventOn(), $"{Name}EventOn");
		}

		/// <summary>
		/// Switches the switch to On.
		/// <summary>
		public void switchEventOn()
		{
			onConsole?.Invoke($"{Id}.{Name}: Running switch On");
			// The first call always raises, since _lastEvent starts at 0. Repeated on calls raise
			// nothing until an off call comes between. The state is recorded even when the event
			// is not yet established.
			if (_evt() != 1)
				raiseEvent(_SwitchEventOn());
			_evt(1);
		}

		/// <summary>
		/// Switches the switch to Off.
		/// <summary>
		public void switchEventOff()
		{
			onConsole?.Invoke($"{Id}.{Name}: Running switch Off");
			if (_evt() != 2)
				raiseEvent(_SwitchEventOff());
			_evt(2);
		}

		/// <summary>
		/// Initializes the UI to the initial state for the associated instance.
		/// <summary>
		public override void initializeUI()
		{
			onConsole?.Invoke($"{Id}.{Name}: Initializing UI");

			setProperty(prLabel, Name);
		}

		/// <summary>
		/// Updates the UI based on the current dynamic attributes of the device.
		/// <summary>
		public override void updateUI(bool visible = true, bool enabled = true)
		{
			onConsole?.Invoke($"{Id}.{Name}: Updating UI: Value = {Value}, Visibility = {visible}");

			base.updateUI(visible, enabled);

			// The icon follows Value, so updateUI must run after a change to show it.
			setProperty(prIcon, Value ? "fa fa-check-circle-o" : "fa fa-circle-o");
		}

		/// <summary>
		/// Creates the markup of the switch: its label and icon, and a tap that sends ui-switch.
		/// <summary>
		public override string createUI(int indent = 15)
		{
			onConsole?.Invoke($"{Id}.{Name}: Creating UI");

			return
				CPLLCSDKUIX.uiBeginOfLine("Button", indent) +
				CPLLCSDKUIX.uiId(Id) +
				CPLLCSDKUIX.uiLabel(prLabel) +
				CPLLCSDKUIX.uiIcon(prIcon) +
				CPLLCSDKUIX.uiCommand("Token", _UISwitch()) +
				uiCommon() +
				CPLLCSDKUIX.uiEndofLine(true);
		}
		#endregion

		#region Action Handlers
		private void handleOn() { handleState(true); }
		private void handleOff() { handleState(false); }
		/// <summary>
		/// Toggle and tap both flip the current Value. While inactive the flip is dropped.
		/// </summary>
		private void handleToggle() { handleState(!Value); }
		private void handleUISwitch() { handleState(!Value); }
		#endregion
	}
}
