/*
 * Builds a tri-state cover control with open, close and stop out of child extensions: prompts,
 * transitions, an open/close/stop control (OCS), an auto-close timer with its button, a feedback
 * input, and tilt buttons when the device supports tilt. The constructor creates the children and
 * hands them ids. Link is the only place the children's callbacks are wired to the private
 * handlers here, which then re-raise them through the public actions. The handlers share the
 * _isEmpty and _hasAutoClose flags, which decide whether a finished opening starts the auto-close
 * timer. Lifecycle calls are passed on to the children in a fixed order.
 */
using System;
using System.Text;

using Crestron.DeviceDrivers.EntityModel.Data;

using SOLNOTEC.BaseClass;
using Crestron.DeviceDrivers.SDK.EntityModel;

namespace SOLNOTEC.SDK.Extension
{
	/// <summary>
	/// Extension UI Class
	/// </summary>
	public class CPLLCSDKExtensionUITriState : CPLLCSDKExtensionUIBase
	{
		public const int totalIDs = 3;
		
		public System.Action<string, string> onStateChanged;
		public System.Action<bool> onValueChanged;
		public System.Action onStopPressed;
		public System.Action<bool> onTiltPressed;
		/// <summary>
		/// Raised by a manual press, the auto-close button, an auto-close value change and either
		/// tilt button, so subscribers see it ahead of the more specific events.
		/// </summary>
		public System.Action onButtonPressed;
		
		/// <summary>
		/// Holds the auto-close child's Control, set in the constructor. handleCountDown writes the
		/// countdown into its label.
		/// </summary>
		private CPLLCSDKExtensionUIButton _Button;
		private CPLLCSDKUIXButton _open;
		private CPLLCSDKUIXButton _close;
		private CPLLCSDKUIXButton _stop;
		private CPLLCSDKExtensionUIPrompts _prompts;
		private CPLLCSDKExtensionUITransitions _transitions;
		private CPLLCSDKExtensionUIOCS _ocs;
		private CPLLCSDKExtensionUIAutoClose _autoClose;
		private CPLLCSDKExtensionUIFeedback _feedback;
		private CPLLCSDKExtensionUIButton _tiltOpenButton;
		private CPLLCSDKExtensionUIButton _tiltCloseButton;
		
		/// <summary>
		/// Set by the auto-close button and consumed once by handleTransitionStoppedOpening, which
		/// clears it as it starts the timer. Cleared again by manual presses, stop and a finished
		/// closing.
		/// </summary>
		private bool _hasAutoClose = false;
		/// <summary>
		/// Set true by a manual press or stop and false by the auto-close button. While true, the
		/// Settings.hasAuto path in handleTransitionStoppedOpening does not start the timer.
		/// </summary>
		private bool _isEmpty = false;
		/// <summary>
		/// Decides in establishActions whether the auto-close child gets its actions.
		/// </summary>
		private bool _hasStop = false;
		
		public CPLLCSDKExtensionUITriState(ICPLLCOwner owner, SOLNOTECBaseDevice device, CPLLCSDKDeviceSettings settings, int id, CPLLCSDKUIXButton close, CPLLCSDKUIXButton open, CPLLCSDKUIXButton stop)
		{
			Owner = owner;
			Device = device;
			Settings = settings;
			
			// The type comes from the settings and is set before any child is built.
			setType(Settings.coverType);

			instanceIndex = id;
			Prefix = "TriState";
			
			setOpen(open);
			setClose(close);
			setStop(stop);
			
			// Stop support is taken from the auto-close settings: it is true when either hasAuto
			// or promptAuto is set.
			set_hasStop(Settings.hasAuto || Settings.promptAuto);

			// Prompts, transitions and OCS all get the same id. With id = 10, auto-close gets 12,
			// while feedback and a tilt-open button both get 14. A tilt-close button gets 15, or
			// 14 when there is no tilt-open button.
			setPrompts(new CPLLCSDKExtensionUIPrompts(Owner, Device, Settings, id, false));
			setTransitions(new CPLLCSDKExtensionUITransitions(Owner, Device, Settings, id, false));
			setOCS(new CPLLCSDKExtensionUIOCS(Owner, Device, Settings, id, getClose(), getOpen(), getStop(), false, false));
			id += 2;
			setAutoClose(new CPLLCSDKExtensionUIAutoClose(Owner, Device, Settings, id, getClose(), getOpen(), false));
			// Button exposes the auto-close child's control, so it is only available after the
			// auto-close child exists.
			setButton(getAutoClose().Control);
			id += 2;
			setFeedback(new CPLLCSDKExtensionUIFeedback(Owner, Device, Settings, id, getClose(), getOpen()));
			
			// A direct cast, so a Device that is not a SOLNOTECTriStateDevice throws
			// InvalidCastException here and the constructor fails.
			SOLNOTECTriStateDevice triStateDevice = (SOLNOTECTriStateDevice)Device;
			if (triStateDevice.hasOpenTilt)
			{
				// Tilt buttons exist only when the device reports tilt. Otherwise the fields stay
				// null, which is why every later use of them is null-checked.
				setTiltOpenButton(new CPLLCSDKExtensionUIButton(Owner, Prefix, id, createButton("extOpenTilt", "Open", "Open")));
				id += 1;
			}
			if (triStateDevice.hasCloseTilt)
			{
				setTiltCloseButton(new CPLLCSDKExtensionUIButton(Owner, Prefix, id, createButton("extCloseTilt", "Close", "Close")));
				id += 1;
			}
			
		}
		
		// ============================================================ //
		
		public bool Value
		{
			get
			{
				return getOCS().Value;
			}
		}
		
		public bool isMoving
		{
			get
			{
				return getOCS().isMoving;
			}
		}
		
		public CPLLCSDKExtensionUIButton Button
		{
			get
			{
				return _Button;
			}
		}
		
		// ============================================================ //
		
		private void setButton(CPLLCSDKExtensionUIButton b)
		{
			_Button = b;
		}
		
		// ============================================================ //
		
		private CPLLCSDKUIXButton getOpen()
		{
			return _open;
		}
		
		private void setOpen(CPLLCSDKUIXButton b)
		{
			_open = b;
		}
		
		// ============================================================ //
		
		private CPLLCSDKUIXButton getClose()
		{
			return _close;
		}
		
		private void setClose(CPLLCSDKUIXButton b)
		{
			_close = b;
		}
		
		// ============================================================ //
		
		private CPLLCSDKUIXButton getStop()
		{
			return _stop;
		}
		
		private void setStop(CPLLCSDKUIXButton b)
		{
			_stop = b;
		}
		
		// ============================================================ //
		
		private CPLLCSDKExtensionUIPrompts get_Prompts()
		{
			return _prompts;
		}
		
		private void setPrompts(CPLLCSDKExtensionUIPrompts b)
		{
			_prompts = b;
		}
		
		// ============================================================ //
		
		private CPLLCSDKExtensionUITransitions get_Transitions()
		{
			return _transitions;
		}
		
		private void setTransitions(CPLLCSDKExtensionUITransitions b)
		{
			_transitions = b;
		}
		
		// ============================================================ //
		
		private CPLLCSDKExtensionUIOCS getOCS()
		{
			return _ocs;
		}
		
		private void setOCS(CPLLCSDKExtensionUIOCS b)
		{
			_ocs = b;
		}
		
		// ============================================================ //
		
		private CPLLCSDKExtensionUIAutoClose getAutoClose()
		{
			return _autoClose;
		}
		
		private void setAutoClose(CPLLCSDKExtensionUIAutoClose b)
		{
			_autoClose = b;
		}
		
		// ============================================================ //
		
		private CPLLCSDKExtensionUIFeedback getFeedback()
		{
			return _feedback;
		}
		
		private void setFeedback(CPLLCSDKExtensionUIFeedback b)
		{
			_feedback = b;
		}
		
		// ============================================================ //
		
		private CPLLCSDKExtensionUIButton getTiltOpenButton()
		{
			return _tiltOpenButton;
		}
		
		private void setTiltOpenButton(CPLLCSDKExtensionUIButton b)
		{
			_tiltOpenButton = b;
		}
		
		// ============================================================ //
		
		private CPLLCSDKExtensionUIButton getTiltCloseButton()
		{
			return _tiltCloseButton;
		}
		
		private void setTiltCloseButton(CPLLCSDKExtensionUIButton b)
		{
			_tiltCloseButton = b;
		}
		
		// ============================================================ //
		
		private bool get_isEmpty()
		{
			return _isEmpty;
		}
		
		private void set_isEmpty(bool b)
		{
			_isEmpty = b;
		}
		
		// ============================================================ //
		
		private bool get_hasAutoClose()
		{
			return _hasAutoClose;
		}
		
		private void set_hasAutoClose(bool b)
		{
			_hasAutoClose = b;
		}
		
		// ============================================================ //
		
		private bool get_hasStop()
		{
			return _hasStop;
		}
		
		private void set_hasStop(bool b)
		{
			_hasStop = b;
		}
		
		// ============================================================ //
		
		public string getLabel()
		{
			return getOCS().getLabel();
		}
		
		public string getIcon()
		{
			return getOCS().getIcon();
		}
		
		public string getFB()
		{
			return getOCS().getFB();
		}
		
		public eTriStateType getType()
		{
			return getOCS().getType();
		}
		
		// ============================================================ //
		
		private static CPLLCSDKUIXButton createButton(string i, string t, string fb)
		{
			// Builds an active tilt button with no attributes. The same text is used for both text
			// and uiText.
			return new CPLLCSDKUIXButton
			{
				active = true,
				icon = i,
				text = t,
				uiText = t,
				uiFeedback = fb,
				noAttributes = true
			};

		}
		
		// ============================================================ //
		
		public override void Dispose()
		{
			onConsole?.Invoke(Id + " - " + Prefix + " - Disposing ...");
			
			// Dispose sub-extensions.
			get_Prompts()?.Dispose();
			// Null-conditional calls let disposal run when a tilt button was never created.
			get_Transitions()?.Dispose();
			getOCS()?.Dispose();
			getAutoClose()?.Dispose();
			getFeedback()?.Dispose();
			getTiltOpenButton()?.Dispose();
			getTiltCloseButton()?.Dispose();
		}
		
		/// <summary>
		/// Calls base.Link first, then wires each child and links it. Any exception is reported
		/// through onException and stops the method, so children after the failing one stay unwired
		/// and their events never reach the handlers here.
		/// </summary>
		public override void Link(bool isTesting = false)
		{
			try
			{
				onConsole?.Invoke(string.Format(" - {0} - {1} - Linking... {2}", Id, Prefix, isTesting));
				
				base.Link(isTesting);
				
				get_Prompts().onConsole = forwardConsole;
				get_Prompts().onException = onException;
				
				get_Transitions().onConsole = forwardConsole;
				get_Transitions().onException = onException;
				
				getOCS().onConsole = forwardConsole;
				getOCS().onException = onException;
				// Routes every OCS event to the local handlers. The public actions are only raised
				// through these routes.
				getOCS().onButtonPressed = handleButtonPressed;
				getOCS().onStopPressed = handleStopPressed;
				getOCS().onStateChanged = handleStateChanged;
				getOCS().onValueChanged = handleValueChanged;
				getOCS().onTransitionStarted = handleTransitionStarted;
				getOCS().onTransitionStoppedOpening = handleTransitionStoppedOpening;
				getOCS().onTransitionStoppedClosing = handleTransitionStoppedClosing;
				getOCS().Link(isTesting);
				// Done after the OCS is linked, so the control starts from the device's current
				// isOn state.
				getOCS().setValue(Device.isOn);
				
				getAutoClose().onConsole = forwardConsole;
				getAutoClose().onException = onException;
				// A press of the auto-close button runs handleButtonOCS. Timer expiration runs
				// handleAutoCloseExpiration.
				getAutoClose().onButtonPressed = handleButtonOCS;
				getAutoClose().onValueChanged = handleAutoClose;
				getAutoClose().onTimerExpiration = handleAutoCloseExpiration;
				getAutoClose().onCountDown = handleCountDown;
				getAutoClose().Link(isTesting);
				
				getFeedback().onConsole = forwardConsole;
				getFeedback().onException = onException;
				// Values from the feedback input are passed on into the OCS through
				// handleFeedback.
				getFeedback().onValueChanged = handleFeedback;
				getFeedback().Link(isTesting);
				
				if (getTiltOpenButton() != null)
				{
					getTiltOpenButton().onConsole = forwardConsole;
					getTiltOpenButton().onException = onException;
					getTiltOpenButton().onButtonPressed = handleTiltOpen;
					getTiltOpenButton().Link(isTesting);
				}
				if (getTiltCloseButton() != null)
				{
					getTiltCloseButton().onConsole = forwardConsole;
					getTiltCloseButton().onException = onException;
					getTiltCloseButton().onButtonPressed = handleTiltClose;
					getTiltCloseButton().Link(isTesting);
				}
				
			}
			catch (Exception ex)
			{
				onException?.Invoke(Id + " - " + Prefix + " - Exception thrown while linking.", ex);
			}
		}
		
		// ============================================================ //
		
		private void handleButtonPressed()
		{
			onConsole?.Invoke(Id + " - " + Prefix + " - onButtonPressed");
			// A manual press cancels any pending auto-close: the flags are reset and the timer
			// stops before the event is raised.
			set_isEmpty(true);
			set_hasAutoClose(false);
			
			getAutoClose().cancelTimer();
			
			onButtonPressed?.Invoke();
		}
		
		private void handleStopPressed()
		{
			onConsole?.Invoke(Id + " - " + Prefix + " - onStopPressed");
			// Stop has the same effect on the auto-close state as a manual press.
			set_isEmpty(true);
			set_hasAutoClose(false);
			
			getAutoClose().cancelTimer();
			
			onStopPressed?.Invoke();
		}
		
		private void handleTransitionStoppedOpening()
		{
			onConsole?.Invoke(string.Format(" - {0} - {1} - onTransitionStoppedOpening hasAutoClose:{2} isEmpty:{3} hasAutoClose:{4} isWaiting:{5}", Id, Prefix, Settings.hasAuto, get_isEmpty(), get_hasAutoClose(), getOCS().isWaiting));
			
			// While the OCS reports waiting, the auto-close timer is not started.
			if (getOCS().isWaiting)
				return;
			
			// A pending request from the auto-close button always starts the timer, whatever the
			// settings say. Example: hasAuto false, the button is pressed, opening finishes, and
			// the timer still starts once.
			if (get_hasAutoClose())
			{
				set_hasAutoClose(false);
				getAutoClose().startTimer();
			}
			else
			{
				// Without a pending request, the timer starts only when hasAuto is set, no manual
				// press came last, and forceFeedback is off.
				if (Settings.hasAuto && !get_isEmpty() && !Settings.forceFeedback)
					getAutoClose().startTimer();
			}
		}
		
		private void handleTransitionStoppedClosing()
		{
			onConsole?.Invoke(Id + " - " + Prefix + " - onTransitionStoppedClosing");
			// Once closing finishes, any pending request is dropped and a running timer is
			// cancelled.
			set_hasAutoClose(false);
			getAutoClose().cancelTimer();
		}
		
		private void handleStateChanged(string icon, string fb)
		{
			onConsole?.Invoke(string.Format(" - {0} - {1} - get_onStateChanged isMoving:{2} Value:{3}", Id, Prefix, getOCS().isMoving, getOCS().Value));
			
			// Refreshes the auto-close UI from the hasAuto setting and the OCS State() before the
			// public event is raised.
			getAutoClose().updateUI(Settings.hasAuto, getOCS().State());
			
			onStateChanged?.Invoke(icon, fb);
		}
		
		private void handleButtonOCS()
		{
			onConsole?.Invoke(Id + " - " + Prefix + " - get_onButtonOCS ");
			
			// Raised before the flags change and before the OCS command is sent.
			onButtonPressed?.Invoke();
			
			set_isEmpty(false);
			set_hasAutoClose(true);

			// Sends command(false); the timer's expiry sends the opposite, command(true).
			getOCS().command(false);

			// If the OCS is already idle, not waiting, with Value false, the opening handler is
			// called directly. It consumes the flag just set and starts the timer.
			if (get_hasAutoClose() && !getOCS().isMoving && !getOCS().isWaiting && !getOCS().Value)
			{
				handleTransitionStoppedOpening();
			}
			
		}
		
		private void handleCountDown(string count)
		{
			// Batched so that the label or property changes are published together.
			using (Owner.Base.PropertyChangeTracker.StartBatchedUpdate())
			{
				if (hasUi)
				{
					CPLLCSDKExtensionUIButton button = Button;
					if (button == null)
						return;
					
					// Appends the count to the button's uiText. For example, uiText "Auto" with
					// count "5" gives the label "Auto5".
					button.setLabel(Button.Value.uiText + "" + count + "");
					return;
				}
				
				setProperty<string>("", count);
				setProperty<string>("", count);
			}
		}
		
		/// <summary>
		/// Virtual so subclasses can change tilt handling. open is true for the tilt-open button
		/// and false for tilt-close.
		/// </summary>
		protected virtual void handleTilt(bool open)
		{
			onConsole?.Invoke(string.Format(" - {0} - {1} - handleTilt open:{2}", Id, Prefix, open));
			
			onButtonPressed?.Invoke();
			onTiltPressed?.Invoke(open);
		}
		
		private void handleValueChanged(bool b)
		{
			onValueChanged?.Invoke(b);
		}
		
		private void handleTransitionStarted()
		{
			getAutoClose().updateUI(Settings.hasAuto, false);
		}
		
		/// <summary>
		/// The number passed in is ignored; the handler only raises onButtonPressed.
		/// </summary>
		private void handleAutoClose(long num)
		{
			onButtonPressed?.Invoke();
		}
		
		private void handleAutoCloseExpiration()
		{
			// The only place the timer's end turns into a command on the OCS.
			getOCS().command(true);
		}
		
		private void handleFeedback(bool b)
		{
			
			// Feedback is passed straight into the OCS, which owns the open/closed state.
			getOCS().setFeedback(b);
			
		}
		
		private void handleTiltOpen()
		{
			handleTilt(true);
		}
		
		private void handleTiltClose()
		{
			handleTilt(false);
		}
		
		public override void establishAttributes()
		{
			onConsole?.Invoke(Id + " - " + Prefix + " - establishAttributes");
			
			get_Prompts().establishAttributes();
			get_Transitions().establishAttributes();
			getOCS().establishAttributes();
			getAutoClose().establishAttributes();
			getFeedback().establishAttributes();
			
			getTiltOpenButton()?.establishAttributes();
			getTiltCloseButton()?.establishAttributes();
		}
		
		public override void retrieveAttributes()
		{
			onConsole?.Invoke(string.Format(" - {0} - {1} - retrieveAttributes! {2}", Id, Prefix, Value));
			
			get_Prompts().retrieveAttributes();
			get_Transitions().retrieveAttributes();
			getOCS().retrieveAttributes();
			getAutoClose().retrieveAttributes();
			getFeedback().retrieveAttributes();
			
			getTiltOpenButton()?.retrieveAttributes();
			getTiltCloseButton()?.retrieveAttributes();
		}
		
		public override void establishProperties()
		{
			onConsole?.Invoke(Id + " - " + Prefix + " - establishProperties");
			
			get_Prompts().establishProperties();
			get_Transitions().establishProperties();
			getOCS().establishProperties();
			getAutoClose().establishProperties();
			getFeedback().establishProperties();
			
			getTiltOpenButton()?.establishProperties();
			getTiltCloseButton()?.establishProperties();
		}
		
		public override void establishActions()
		{
			onConsole?.Invoke(string.Format(" - {0} - {1} - establishActions hasStop:{2}", Id, Prefix, get_hasStop()));
			
			getOCS().establishActions();
			
			// Auto-close actions are added only when stop support was set in the constructor.
			// Prompts and transitions get no actions here.
			if (get_hasStop())
			{
				getAutoClose().establishActions();
			}
			
			getFeedback().establishActions();
			
			getTiltOpenButton()?.establishActions();
			getTiltCloseButton()?.establishActions();
		}
		
		public void setValue(bool closed)
		{
			onConsole?.Invoke(string.Format(" - {0} - {1} - setValue:{2}", Id, Prefix, closed));
			getOCS().setValue(closed);
		}
		
		public override void establishEvents()
		{
			try
			{
				onConsole?.Invoke(Id + " - " + Prefix + " - establishEvents");
				
				// Only the OCS and the tilt buttons register events; the other children are not
				// called.
				getOCS().establishEvents();
				
				getTiltOpenButton()?.establishEvents();
				getTiltCloseButton()?.establishEvents();
			}
			catch (Exception ex)
			{
				onException?.Invoke(Id + " - " + Prefix + " - establishEvents", ex);
			}
		}
		
		/// <summary>
		/// Joins the OCS markup and then the auto-close markup. Tilt buttons are wrapped in one
		/// group indented by 3 more. StringBuilder.Append ignores the null a missing button
		/// returns.
		/// </summary>
		public override string createUI(int indent = 15)
		{
			onConsole?.Invoke(string.Format(" - {0} - {1} - createUI indent:{2} hasStop:{3}", Id, Prefix, indent, Settings.hasAuto));
			
			StringBuilder ret = new StringBuilder();
			
			ret.Append(getOCS().createUI(indent));
			
			ret.Append(getAutoClose().createUI(indent, false));
			
			if (getTiltOpenButton() != null || getTiltCloseButton() != null)
			{
				ret.Append(CPLLCSDKUIX.uiButtonGroupBegin(indent));
				ret.Append(getTiltOpenButton()?.createUI(indent + 3));
				ret.Append(getTiltCloseButton()?.createUI(indent + 3));
				ret.Append(CPLLCSDKUIX.uiButtonGroupEnd(indent));
			}
			
			return ret.ToString();
		}
		
		public override void initializeUI()
		{
			onConsole?.Invoke(Id + " - " + Prefix + " - initializeUI.");

			getOCS().initializeUI();
			getAutoClose().initializeUI();
			getFeedback().initializeUI();
			
			getTiltOpenButton()?.initializeUI();
			getTiltCloseButton()?.initializeUI();

			// Marks the UI as set up, so updateUI does not run initialization again.
			uiInitialized = true;
		}

		/// <summary>
		/// The visible and enabled arguments are not used. The OCS and tilt buttons are always
		/// updated as visible and enabled, and the auto-close child uses hasAuto and the OCS
		/// State().
		/// </summary>
		public override void updateUI(bool visible = true, bool enabled = true)
		{
			onConsole?.Invoke(string.Format(" - {0} - {1} - updateUI Value:{2} isMoving:{3}", Id, Prefix, Value, getOCS().isMoving));
			
			if (!uiInitialized)
				initializeUI();
			
			getOCS().updateUI(true, true);

			getAutoClose().updateUI(Settings.hasAuto, getOCS().State());
			getTiltOpenButton()?.updateUI(true, true);
			getTiltCloseButton()?.updateUI(true, true);
		}
		
		public void resetUi()
		{
			onConsole?.Invoke(Id + " - " + Prefix + " - resetUi");
			// Re-raises onStateChanged with the current OCS icon and feedback, so subscribers can
			// redraw without a state change.
			onStateChanged?.Invoke(getIcon(), getFB());
		}
	}
}
