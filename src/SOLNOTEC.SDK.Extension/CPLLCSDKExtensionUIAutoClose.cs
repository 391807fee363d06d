/*
 * Combines a segmented slider and a child button into one timed control that counts down and
 * reports when it expires. The constructor builds the child button's icon and text from the
 * supplied on and off buttons, picking which leads by the isRelay flag. Link must run before use,
 * because it attaches the slider's value callback and the button's press callback to this
 * instance. A press calls handleStart with the slider's value, which raises onButtonPressed; a
 * caller then calls startTimer, which converts the request to a count and has _countDown decrement
 * it until onTimerExpiration fires. The attribute, property, action and UI methods forward to the
 * slider and button as well.
 */
using System;
using System.Linq;

using SOLNOTEC.Support;

using SOLNOTEC.BaseClass;

using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;

using Newtonsoft.Json;

namespace SOLNOTEC.SDK.Extension
{
	public partial class CPLLCSDKExtensionUIAutoClose : CPLLCSDKExtensionUIBase
	{
		#region Constants
		public const int totalIDs = 2;
		#endregion

		#region Delegates and Events
		public Action onButtonPressed;
		public Action<long> onValueChanged;
		public Action onTimerStarted;
		public Action onTimerExpiration;
		public Action<string> onCountDown;
		#endregion

		#region Fields
		private long _currentValue;
		private bool _running;
		private bool _isOn;
		private CPLLCSDKUIXButton _onButton;
		private CPLLCSDKUIXButton _offButton;
		private CPLLCSDKUIXButton _uiButton;
		private CPLLCSDKExtensionUISlider<long> _uiSlider;
		private CPLLCSDKExtensionUIButton _uiControl;
		private SOLNOTECTimer _countTimer;
		private long _remaining;
		private long _requestedSeconds;
		private bool _useSeconds;
		#endregion

		#region Constructors
		public CPLLCSDKExtensionUIAutoClose(ICPLLCOwner owner, SOLNOTECBaseDevice device, CPLLCSDKDeviceSettings settings, int id, CPLLCSDKUIXButton on, CPLLCSDKUIXButton off, bool isRelay = true) : base()
		{
			_notNull(owner);
			_notNull(device);
			_notNull(settings);
			_notNull(Settings.coverType);
			instanceIndex = id;
			Prefix = "autoClose";

			// These three fields are stored before the button is built, because its initializer
			// reads _on(), _turnOn() and _turnOff().
			_on(isRelay);
			_turnOn(on);
			_turnOff(off);

			_slider(new CPLLCSDKExtensionUISlider<long>(owner, "autoClose", id, "autoClose")
			{
				hasSequence = false,
				useSegmented = true,
				useGroup = false,
			});

			_button(new CPLLCSDKUIXButton
			{
				noAttributes = true,
				icon = _on() ? _turnOn().icon : _turnOff().icon,
				uiFeedback = _on() ? _turnOn().text : _turnOff().text
			});

			// Runs only after _button() is assigned, since it writes into that button.
			_buildButtonText();

			// The child button takes id + 1, so this instance spans two IDs, matching totalIDs.
			_control(new CPLLCSDKExtensionUIButton(Owner, null, id + 1, _button())
			{
				usePress = false,
				hasSequence = false,
			});
		}
		#endregion

		#region Properties
		public long Value
		{
			get {
			return _currentValue; }
		}
		private void _value(long b) {
			_currentValue = b; }
		public bool isRunning
		{
			get {
			return _running; }
		}
		private void _isRunning(bool b) {
			_running = b; }
		private bool _on() {
			return _isOn; }
		private void _on(bool b) {
			_isOn = b; }
		private CPLLCSDKUIXButton _turnOn() {
			return _onButton; }
		private void _turnOn(CPLLCSDKUIXButton b) {
			_onButton = b; }
		private CPLLCSDKUIXButton _turnOff() {
			return _offButton; }
		private void _turnOff(CPLLCSDKUIXButton b) {
			_offButton = b; }
		private CPLLCSDKUIXButton _button() {
			return _uiButton; }
		private void _button(CPLLCSDKUIXButton b) {
			_uiButton = b; }
		private CPLLCSDKExtensionUISlider<long> _slider() {
			return _uiSlider; }
		private void _slider(CPLLCSDKExtensionUISlider<long> b) {
			_uiSlider = b; }
		private CPLLCSDKExtensionUIButton _control() {
			return _uiControl; }
		private void _control(CPLLCSDKExtensionUIButton b) {
			_uiControl = b; }
		private SOLNOTECTimer _timer() {
			return _countTimer; }
		private void _timer(SOLNOTECTimer b) {
			_countTimer = b; }
		private long _count() {
			return _remaining; }
		private void _count(long b) {
			_remaining = b; }
		private long _seconds() {
			return _requestedSeconds; }
		private void _seconds(long b) {
			_requestedSeconds = b; }
		private bool _relSeconds() {
			return _useSeconds; }
		private void _relSeconds(bool b) {
			_useSeconds = b; }
		#endregion
		#region Profile
		/// <summary>
		/// instanceIndex fills both slots of the format; for instanceIndex 4 this gives
		/// "4-ex-4-start".
		/// </summary>
		private string _Start() { return string.Format("{0}-ex-{0}-start", instanceIndex); }
		private string _StartSecond() { return string.Format("{0}-ex-{0}-start-seconds", instanceIndex); }
		/// <summary>
		/// The setter passes the name to the child button and rebuilds the text, because the text
		/// embeds Name.
		/// </summary>
		public override string Name
		{
			get {
			return base.Name; }
			set {
				_notNull(value);
				_control().Name = value;
				_buildButtonText();
			}
		}
		/// <summary>
		/// With _on() true, Name "Door", on text "Open" and off text "Close", the text is "Door:
		/// Open - Timed: Close". uiMoving comes from the off button and prefixes each countdown
		/// message.
		/// </summary>
		private void _buildButtonText()
		{
			_button().uiMoving = _turnOff().uiMoving;
			_button().text = (_on() ? $"{Name}: {_turnOn().text} - Timed: {_turnOff().text}" : $"{Name}: {_turnOff().text} - Timed: {_turnOn().text}");
			_button().uiText = _button().text;
		}
		#endregion

		#region Methods
		public override void Dispose()
		{
			onConsole?.Invoke($"{Id}.{Name}: Disposing");
			_timer()?.Dispose(); _slider()?.Dispose(); _control()?.Dispose();
		}

		/// <summary>
		/// Until this runs, slider changes and button presses do not reach this instance.
		/// </summary>
		public override void Link(bool isTesting = false)
		{
			onConsole?.Invoke($"{Id}.{Name}: starting Link: {isTesting}");
			base.Link(isTesting);

			_slider().onConsole = forwardConsole;
			_slider().onException = onException;
			_slider().onValueChanged = (long i) => { _handleUIValueChanged(i); };

			_control().onConsole = forwardConsole;
			_control().onException = onException;
			_control().onButtonPressed = () => { _buttonPressed(); };
		}

		public override void establishAttributes()
		{
			onConsole?.Invoke($"{Id}.{Name}: establishAttributes()");
			_slider().establishAttributes(5);
			_control().establishAttributes();
		}
		public override void retrieveAttributes()
		{
			onConsole?.Invoke($"{Id}.{Name}: retrieveAttributes()");

			_buildButtonText();

			_slider().retrieveAttributes();
			_control().retrieveAttributes();

			// The icon is set again on the child's value after it retrieves its attributes, chosen
			// by the same on/off flag as in the constructor.
			_control().Value.icon = _on() ? _turnOn().icon : _turnOff().icon;

			_value(_slider().Value);

			// Clamps the value just read from the slider to the configured range.
			_checkRange();
		}
		/// <summary>
		/// Seconds mode is used only when both promptAutoSeconds and hasAutoSeconds are set. With
		/// max 30, a Value of 45 becomes 30 and a Value of 0 becomes 1, both written to the slider;
		/// a Value of 10 is in range, so it returns before touching the slider.
		/// </summary>
		private void _checkRange()
		{
			onConsole?.Invoke($"{Id}.{Name}: _checkRange: {Settings.promptAutoSeconds}, {Settings.hasAutoSeconds}, {Settings.max}, {Value}");
			_relSeconds(Settings.promptAutoSeconds && Settings.hasAutoSeconds);

			long r = Math.Max(1, Settings.max);

			_slider().isMinutes = !_relSeconds();
			_slider().updateRange(1,  r, 1);
			_slider().setLabel(_relSeconds() ? "progress" : "autoClose");

			long v = Math.Max(1, Math.Min(Value, r));
			if (v == Value)
				return;
			_slider().setValue(v);
			_value(v);
		}
		public override void establishProperties()
		{
			establishProperties(Settings.max);
		}
		public void establishProperties(long maxTime)
		{
			onConsole?.Invoke($"{Id}.{Name}: establishProperties({maxTime})");

			_slider().setRange(1, Math.Max(1, maxTime), 1);

			_slider().establishProperties();
			_control().establishProperties();

			// This fixed 1 to 1800 range backs the seconds action registered when
			// promptAutoSeconds is off, and matches the clamp in handleStartSeconds.
			addProperty<DriverEntityValueRange>(pr("range")).Value = new DriverEntityValueRange(1, 1800, 1);
		}

		public override void establishActions()
		{
			onConsole?.Invoke($"{Id}.{Name}: establishActions: {Settings.hasActions}, {Settings.promptAutoSeconds}, {_relSeconds()}");

			// Both actions are removed first so that running this again does not register them
			// twice.
			removeAction(_Start());
			removeAction(_StartSecond());

			if (!Settings.hasActions)
			{
				return;
			}

			string _desc = _button().text + @" for a set amount of time";

			// When prompting, only one action is registered, picked by the flag that _checkRange
			// sets; otherwise both are registered, the seconds one using handleStartSeconds.
			if (Settings.promptAutoSeconds)
			{
				if (_relSeconds())
				{
					addSequenceAction<long>(_StartSecond(), _desc, "progress", handleStart, "progress", _slider().prRange, null);
				}
				else
				{
					addSequenceAction<long>(_Start(), _button().text, "autoClose", handleStart, "autoClose", _slider().prRange, null);
				}
			}
			else
			{
				addSequenceAction<long>(_Start(), _button().text, "autoClose", handleStart, "autoClose", _slider().prRange, null);
				addSequenceAction<long>(_StartSecond(), _desc, "progress", handleStartSeconds, "progress", pr("range"), null);
			}

			_slider().establishActions();
			_control().establishActions();
		}
		private void _handleUIValueChanged(long value)
		{
			onConsole?.Invoke($"{Id}.{Name}: _handleUIValueChanged: {value}");
			_value(value);
			onValueChanged?.Invoke(Value);
		}
		/// <summary>
		/// Clearing the requested seconds makes startTimer() fall back to Value.
		/// </summary>
		protected virtual void handleStart(long minutes)
		{
			onConsole?.Invoke($"{Id}.{Name}: handleStart({minutes}) :{isActive}");
			if (!isActive) { return; }
			_value(minutes);
			_seconds(0);
			onButtonPressed?.Invoke();
		}
		protected virtual void handleStartSeconds(long seconds)
		{
			onConsole?.Invoke($"{Id}.{Name}: handleStartsSeconds({seconds}) :{isActive}");
			if (!isActive) { return; }
			// Clamps to 1..1800, so 0 becomes 1 and 5000 becomes 1800; Value is left unchanged.
			_seconds(Math.Max(1, Math.Min(seconds, 1800)));
			onButtonPressed?.Invoke();
		}
		/// <summary>
		/// A pending seconds request wins over Value; otherwise Value is used in the slider's
		/// current unit.
		/// </summary>
		public void startTimer()
		{
			// Requested timeframe
			if (_seconds() > 0)
			{
				startTimer(_seconds(), false); return;
			}
			startTimer(Value, _slider().isMinutes);
		}
		public void startTimer(long value, bool minutes = true)
		{
			onConsole?.Invoke($"{Id}.{Name}: startTimer({value}, {minutes})");
			// The count is kept in seconds, so 5 minutes gives 300.
			_count(value * (minutes ? 60 : 1));
			// The old timer is disposed so that a restart leaves only the new timer calling
			// _countDown.
			_timer()?.Dispose();
			_timer(new SOLNOTECTimer(_countDown, 1, true, false));
			_isRunning(true);
			onTimerStarted?.Invoke();
		}
		public void cancelTimer()
		{
			try {
			onConsole?.Invoke($"{Id}.{Name}: cancelTimer: {isRunning}");
			_timer()?.Dispose();
			// Requested seconds are cleared only while running, so a request made before the timer
			// starts survives a cancel of an idle timer.
			if (isRunning) { _seconds(0); }
			_isRunning(false);
			} catch(Exception e) { onException?.Invoke($"{Id}.{Name}: cancelTimer", e); }
		}
		/// <summary>
		/// Each call takes one off the count. At zero or below it cancels the timer before raising
		/// onTimerExpiration; otherwise it reports the time left, so 125 shows as "uiMoving ::
		/// 00:02:05".
		/// </summary>
		private void _countDown()
		{
			long c = _count();
			_count(c-1);
			if (_count() <= 0)
			{
				onConsole?.Invoke($"{Id}.{Name}._countDown: Timer has expired");
				cancelTimer();
				onTimerExpiration?.Invoke();
			}
			else {
				onConsole?.Invoke($"{Id}.{Name}._countDown: Timer continuing: {_count()}");
				onCountDown?.Invoke($"{_button().uiMoving} :: {TimeSpan.FromSeconds(_count())}");
			}
		}
		public override string createUI(int indent = 15)
		{
			onConsole?.Invoke($"{Id}.{Name}: createUI({indent})");
			return createUI(indent, true);
		}
		public string createUI(int indent, bool includeControlGroup)
		{
			onConsole?.Invoke($"{Id}.{Name}: createUI({indent},{includeControlGroup})");
			// Without the control group the indent drops by 3, so the children land at the given
			// indent; with indent 15 and the group, the group sits at 15 and the children at 18.
			int _indent = includeControlGroup ? indent : (indent - 3);
			return (includeControlGroup ? CPLLCSDKUIX.uiControlGroupBegin(_indent) : string.Empty) + 
				_slider().createUI(_indent + 3) + 
				_control().createUI(_indent + 3) + 
				(includeControlGroup ? CPLLCSDKUIX.uiControlGroupEnd(_indent) : string.Empty);
		}
		public override void initializeUI()
		{
			onConsole?.Invoke($"{Id}.{Name}: initializeUI()");

			// Chooses the slider label by the same seconds flag as _checkRange.
			_slider().initializeUI(_relSeconds() ? "progress" : "autoClose");
			_control().initializeUI();
			uiInitialized = true;
		}
		public override void updateUI(bool visible = true, bool enabled = true)
		{
			onConsole?.Invoke($"{Id}.{Name}: updateUI({visible}, {enabled})");
			_slider().updateUI(visible, enabled);
			_control().updateUI(visible, enabled);
		}
		#endregion
		#region Action Handlers
		/// <summary>
		/// A press starts with the slider's current value, which also clears any pending seconds
		/// request.
		/// </summary>
		private void _buttonPressed() { handleStart(_slider().Value); }
		#endregion
	}
}
