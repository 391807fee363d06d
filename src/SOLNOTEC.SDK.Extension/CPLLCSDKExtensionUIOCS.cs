/*
 * Drives a three-button cover control (open, stop, close) on a smart object. It keeps a
 * closed/open Value, saved as a "true"/"false" string, and mirrors it to the child buttons, the
 * icon and the feedback text. Button presses, the toggle click, SIMPL commands and device feedback
 * all go through setPosition. setPosition either applies confirmed feedback (eval) or acts on a
 * request, which may start a timed move based on the device's transition durations. The waiting,
 * moving and stopped flags together choose the icon, the feedback text, the tri-state type and
 * which buttons are enabled. Opening, open, closing and closed events share one key, so the same
 * event is not raised twice in a row unless alwaysTrigger is set.
 */
using System;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.SDK.Events.EventArguments;

namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKExtensionUIOCS : CPLLCSDKExtensionUIBase
    {
        /// <summary>
        /// Number of consecutive smart object ids this control uses: id for open, id + 1 for stop
        /// and id + 2 for close, as assigned in the constructor.
        /// </summary>
        public const int totalIDs = 3;
        
        /// <summary>
        /// onStateChanged receives the current icon, then the feedback text. onValueChanged
        /// receives the requested position (true = closed) for every request that is not a stop.
        /// The transition callbacks report when a move starts, when it ends and which direction it
        /// ended in.
        /// </summary>
        public Action<string, string> onStateChanged;
        public Action<bool> onValueChanged;
        public Action onButtonPressed;
        public Action onStopPressed;
        public Action onTransitionStarted;
        public Action onTransitionStopped;
        public Action onTransitionStoppedClosing;
        public Action onTransitionStoppedOpening;
        
        private CPLLCSDKUIXButton mOpen { get; set; }
        private CPLLCSDKUIXButton mClose { get; set; }
        private CPLLCSDKUIXButton mStop { get; set; }
        private bool mValue { get; set; }
        /// <summary>
        /// Set while useOnlyFeedback is on and a request has not yet been confirmed by setFeedback
        /// or setValue; during that time Value keeps the old position.
        /// </summary>
        private bool mWaiting { get; set; }
        /// <summary>
        /// True while the transition timer runs; setPosition drops non-feedback requests while it
        /// is set.
        /// </summary>
        private bool mMoving { get; set; }
        /// <summary>
        /// Set by handleStop. It enables both open and close, suppresses position events and lets
        /// setValue ignore a repeat of the position saved at stop time.
        /// </summary>
        private bool mStopped { get; set; }
        private CPLLCSDKExtensionUIButton bOpen { get; set; }
        private CPLLCSDKExtensionUIButton bStop { get; set; }
        private CPLLCSDKExtensionUIButton bClose { get; set; }
        /// <summary>
        /// Runs for the device's transition time and calls transitionElapsed when it elapses; it is
        /// disposed on every new position, stop or feedback.
        /// </summary>
        private SOLNOTECTimer timerStopped { get; set; }
        /// <summary>
        /// When true, setEventKey raises an event even if the same event was the last one raised.
        /// </summary>
        private bool mAlwaysTrigger { get; set; } = false;
        /// <summary>
        /// Direction of the current or last timed move, true when closing; it chooses the moving
        /// text, the tri-state type and which stopped callback fires.
        /// </summary>
        private bool mFeedbackClosed { get; set; } = false;
        /// <summary>
        /// Key of the last event raised: 1 opening, 2 open, 3 closing, 4 closed, reset to 0 by a
        /// stop so the next event always fires.
        /// </summary>
        private int eventsPressed { get; set; } = 0;
        /// <summary>
        /// Last position reported through setValue, null until the first call.
        /// </summary>
        private bool? mPosition { get; set; } = null;
        /// <summary>
        /// Copy of mPosition taken at stop time; while wasStopped is set, setValue skips a report
        /// equal to it.
        /// </summary>
        private bool? mSaved { get; set; } = null;
        
        /// <summary>
        /// A Disabled UI Open Button
        /// </summary>
        public CPLLCSDKUIXButton Open
        {
            get => mOpen;
            set => mOpen = value;
        }
        /// <summary>
        /// A Disabled UI Close Button
        /// </summary>
        public CPLLCSDKUIXButton Close
        {
            get => mClose;
            set => mClose = value;
        }
        /// <summary>
        /// A Disabled UI Stop Button
        /// </summary>
        public CPLLCSDKUIXButton Stop
        {
            get => mStop;
            set => mStop = value;
        }
        
        /// <summary>
        /// The UI Cover Position `(false=Open, true=Closed)`
        /// </summary>
        public bool Value
        {
            get => mValue;
        }
        private void assignValue(bool b) => mValue = b;
        /// <summary>
        /// Is the UI Cover waiting for server response?
        /// </summary>
        public bool isWaiting
        {
            get => mWaiting;
        }
        private void setWaiting(bool b) => mWaiting = b;
        /// <summary>
        /// Is the UI Cover in transition?
        /// </summary>
        public bool isMoving
        {
            get => mMoving;
        }
        private void setMoving(bool b) => mMoving = b;
        /// <summary>
        /// Was the UI Cover just stopped during transition and still waiting for server response?
        /// </summary>
        public bool wasStopped
        {
            get => mStopped;
        }
        private void setStopped(bool b) => mStopped = b;
        
        private CPLLCSDKExtensionUIButton popen() => bOpen;
        private void popen(CPLLCSDKExtensionUIButton b) => bOpen = b;
        private CPLLCSDKExtensionUIButton pstop() => bStop;
        private void pstop(CPLLCSDKExtensionUIButton b) => bStop = b;
        private CPLLCSDKExtensionUIButton pclose() => bClose;
        private void pclose(CPLLCSDKExtensionUIButton b) => bClose = b;
        
        /// <summary>
        /// Supporting UI Cover Open/Close/Stop with standard feedback in ECS
        /// </summary>
        /// <param name="owner">The device wrapper</param>
        /// <param name="device">The cover device</param>
        /// <param name="settings">The SDK settings interface</param>
        /// <param name="id">The smart object id index</param>
        /// <param name="close">Disabled UI Close Button</param>
        /// <param name="open">Disabled UI Open Button</param>
        /// <param name="stop">Disabled UI Stop Button</param>
        /// <param name="isList">List or Button Group param for smart object</param>
        /// <param name="alwaysTrigger">Always trigger events with SIMPL</param>
        public CPLLCSDKExtensionUIOCS(ICPLLCOwner owner, SOLNOTECBaseDevice device, CPLLCSDKDeviceSettings settings, int id, CPLLCSDKUIXButton close, CPLLCSDKUIXButton open, CPLLCSDKUIXButton stop, bool isList = false, bool alwaysTrigger = false) : base()
        {
            Owner = owner;
            Device = device;
            Settings = settings;
            // Type comes from the cover type setting and is built into every attribute and event
            // name below.
            setType(Settings.coverType);
            instanceIndex = id;
            instanceList = isList;
            mAlwaysTrigger = alwaysTrigger;
            
            Prefix = "cover";
            Open = open;
            Close = close;
            Stop = stop;
            // Starts from the device's on state; retrieveAttributes later replaces it with the
            // saved value.
            assignValue(Device.isOn);
            popen(new CPLLCSDKExtensionUIButton(Owner, Name, id, Open));
            pstop(new CPLLCSDKExtensionUIButton(Owner, Name, (id + 1), Stop));
            pclose(new CPLLCSDKExtensionUIButton(Owner, Name, (id + 2), Close));
        }

        /// <summary>
        /// Name of the saved attribute that holds Value as "true" or "false". The other helpers
        /// build names the same way, inserting Type, and a side of "Open" or "Close", after
        /// "cover".
        /// </summary>
        private string attributeIO()
        {
            return string.Format("cover{0}IO", Type);
        }

        private string attributeTitle()
        {
            return string.Format("cover{0}Title", Type);
        }
        
        private string attributeStop()
        {
            return string.Format("cover{0}Stop", Type);
        }
        
        private string actionToggle()
        {
            return string.Format("Toggle{0}", Type);
        }

        private string eventClosing()
        {
            return string.Format("cover{0}Closing", Type);
        }

        private string eventOpening()
        {
            return string.Format("cover{0}Opening", Type);
        }

        private string attributeIcon(string side)
        {
            return string.Format("cover{0}{1}Icon", Type, side);
        }
        
        private string attributeText(string side)
        {
            return string.Format("cover{0}{1}Text", Type, side);
        }
        
        private string attributeFB(string side)
        {
            return string.Format("cover{0}{1}FB", Type, side);
        }
        
        private string attributeMoving(string side)
        {
            return string.Format("cover{0}{1}Moving", Type, side);
        }
        
        /// <summary>
        /// Get Label for the UI Cover
        /// </summary>
        /// <returns>The Current Label as string</returns>
        public string getLabel()
        {
            // The label names the current position: the close button text when closed, the open
            // text otherwise.
            return (Value ? Close.uiText : Open.uiText);
        }
        
        /// <summary>
        /// Get Icon for the UI Cover
        /// </summary>
        /// <returns>The Current Icon Name as string</returns>
        public string getIcon()
        {
            // A fixed icon name is shown during any move or unconfirmed request, whatever the
            // direction.
            if (isMoving || isWaiting) return "CloseMoving";
            // After a stop the open icon is shown, even if Value is true.
            return ((Value && !wasStopped) ? Close.icon : Open.icon);
        }
        
        /// <summary>
        /// Get Feedback Text for the UI Cover
        /// </summary>
        /// <returns>The Current Feedback Text as string</returns>
        public string getFB()
        {
            if (isMoving)
            {
                // The moving text is crossed over: closing shows Open.uiMoving and opening shows
                // Close.uiMoving, matching the labels given to the closing and opening events in
                // establishEvents.
                return (mFeedbackClosed ? Open.uiMoving : Close.uiMoving);
            }
            else if (isWaiting)
            {
                // While waiting, Value still holds the old position, so the other side's feedback
                // is shown as the target with a trailing " ...". For example, with Value false
                // (open) it shows Close.uiFeedback followed by " ...".
                return $"{(Value ? Open.uiFeedback : Close.uiFeedback)} ...";
            }
            else if (wasStopped)
            {
                return Stop.uiFeedback;
            }
            else
            {
                return (Value ? Close.uiFeedback : Open.uiFeedback);
            }
        }
        
        /// <summary>
        /// Get UI Type based on state of the cover
        /// </summary>
        /// <returns>The cover type base on the UI State</returns>
        public eTriStateType getType()
        {
            // Stopped takes priority over moving, moving over the direction of motion, and that
            // over the resting position.
            if (wasStopped)
            {
                return eTriStateType.Stopped;
            }
            else if (isMoving)
            {
                return (mFeedbackClosed ? eTriStateType.Closing : eTriStateType.Opening);
            }
            else
            {
                return (Value ? eTriStateType.Closed : eTriStateType.Opened);
            }
        }
        
        /// <summary>
        /// Generic State API for SIMPL
        /// </summary>
        /// <returns>The state as a boolean value</returns>
        public bool State()
        {
            // True only when closed and not in a timed move.
            return (Value && !isMoving);
        }

        public override void Dispose()
        {
            onConsole?.Invoke($"{Id}:{Name}:Dispose");
            timerStopped?.Dispose();
            popen()?.Dispose();
            pstop()?.Dispose();
            pclose()?.Dispose();
        }

        /// <summary>
        /// Link the Attribute SOLNOTEC Device
        /// </summary>
        public override void Link(bool isTesting = false)
        {
            onConsole?.Invoke($"{Id}:{Name}:Link(isTesting={isTesting})");
            base.Link(isTesting);
            // The child buttons log through forwardConsole and share this object's exception
            // handler; their presses go to pressOpen, pressClose and handleStop.
            popen().onConsole = forwardConsole;
            popen().onException = onException;
            popen().onButtonPressed = pressOpen;
            
            pclose().onConsole = forwardConsole;
            pclose().onException = onException;
            pclose().onButtonPressed = pressClose;

            pstop().onConsole = forwardConsole;
            pstop().onException = onException;
            pstop().onButtonPressed = handleStop;
        }

        /// <summary>
        /// Smart Object Attributes
        /// </summary>
        public override void establishAttributes()
        {
            onConsole?.Invoke($"{Id}:{Name}:establishAttributes:promptFields={Settings.promptFields}");
            // The saved position defaults to "false" (open).
            addSaved<string>(attributeIO(), "false");
            // The Stop visibility attribute is created only when prompting is on and stop is not
            // forced; with forceStop, retrieveAttributes treats Stop as active without reading it.
            if (Settings.promptStop && !Settings.forceStop) Owner.nd.addBoolean(attributeStop(), "Show Stop Button", "UISTOP", Settings.defStop, true, false);
            // Without promptFields only the saved position and the Stop attribute exist, and the
            // button texts and icons keep their constructor values.
            if (!Settings.promptFields) return;
            if (!instanceList) Owner.nd.addString(attributeTitle(), "UI Text for Cover", "UITEXT", CPLLCIO.checkTranslation(Settings.uiTitle), true, false);
            Owner.nd.addString(attributeIcon("Close"), string.Format("{0} - {1} Icon", Name, Close.uiText), string.Format("EIPJOIN:1=Icon:{0}", Close.uiText), Close.icon, true, false);
            Owner.nd.addString(attributeText("Close"), string.Format("{0} - {1} Text", Name, Close.uiText), string.Format("EIPJOIN:1={0}:SERIAL", Close.uiText), Close.uiText, true, false);
            Owner.nd.addString(attributeFB("Close"), string.Format("{0} - {1} Feedback", Name, Close.uiText), string.Format("EIPJOIN:1=ClosedText:{0}", Close.uiText), Close.uiFeedback, true, false);
            Owner.nd.addString(attributeMoving("Close"), string.Format("{0} - {1} Moving {2}", Name, Close.uiText, Open.uiText), string.Format("EIPJOIN:1=Moving:{0}", Open.uiText), Close.uiMoving, true, false);
            Owner.nd.addString(attributeIcon("Open"), string.Format("{0} - {1} Icon", Name, Open.uiText), string.Format("EIPJOIN:1=Icon:{0}", Open.uiText), Open.icon, true, false);
            Owner.nd.addString(attributeText("Open"), string.Format("{0} - {1} Text", Name, Open.uiText), string.Format("EIPJOIN:1={0}:SERIAL", Open.uiText), Open.uiText, true, false);
            Owner.nd.addString(attributeFB("Open"), string.Format("{0} - {1} Feedback", Name, Open.uiText), string.Format("EIPJOIN:1=OpenText:{0}", Open.uiText), Open.uiFeedback, true, false);
            Owner.nd.addString(attributeMoving("Open"), string.Format("{0} - {1} Moving {2}", Name, Open.uiText, Close.uiText), string.Format("EIPJOIN:1=Moving:{0}", Close.uiText), Open.uiMoving, true, false);
        }
        
        /// <summary>
        /// Retrieve Smart Object Attributes
        /// </summary>
        public override void retrieveAttributes()
        {
            assignValue(getSaved<string>(attributeIO(), "false") == "true");
            Stop.active = (Settings.forceStop ? true : Owner.nd.getBool(attributeStop()));
            onConsole?.Invoke($"{Id}:{Name}:retrieveAttributes(Value={Value},Stop.active={Stop.active},forceStop={Settings.forceStop},promptFields={Settings.promptFields})");
            // Forcing stop also marks an open-close-stop device as having a stop; other device
            // types are left as they are.
            if (Settings.forceStop)
            {
                var stopDevice = Device as SOLNOTECBaseDeviceOpenCloseStop;
                if (stopDevice != null) stopDevice.hasStop = true;
            }
            if (!Settings.promptFields) return;
            // Lists are not prompted for a title. Otherwise the entered title also replaces
            // coverType, which labels the events and the Toggle action.
            if (!instanceList) { Settings.uiTitle = Owner.nd.getString(attributeTitle()); Settings.coverType = Settings.uiTitle; }
            Close.icon = Owner.nd.getString(attributeIcon("Close"));
            Close.uiText = Owner.nd.getString(attributeText("Close"));
            Close.uiFeedback = Owner.nd.getString(attributeFB("Close"));
            Close.uiMoving = Owner.nd.getString(attributeMoving("Close"));
            // Each button's text is kept equal to its prompted UI text.
            Close.text = Close.uiText;
            Open.icon = Owner.nd.getString(attributeIcon("Open"));
            Open.uiText = Owner.nd.getString(attributeText("Open"));
            Open.uiFeedback = Owner.nd.getString(attributeFB("Open"));
            Open.uiMoving = Owner.nd.getString(attributeMoving("Open"));
            Open.text = Open.uiText;
        }

        /// <summary>
        /// Smart Object Properties
        /// </summary>
        public override void establishProperties()
        {
            onConsole?.Invoke($"{Id}:{Name}:establishProperties");
            pclose().establishProperties();
            pstop().establishProperties();
            popen().establishProperties();
        }
        
        /// <summary>
        /// Smart Object Actions
        /// </summary>
        public override void establishActions()
        {
            onConsole?.Invoke($"{Id}:{Name}:establishActions(hasActions={Settings.hasActions})");
            // The child buttons get no press actions of their own; their sequence actions follow
            // Settings.hasActions.
            pclose().usePress = false;
            pclose().hasSequence = Settings.hasActions;
            pclose().establishActions();
            
            popen().usePress = false;
            popen().hasSequence = Settings.hasActions;
            popen().establishActions();
            
            pstop().usePress = false;
            pstop().hasSequence = Settings.hasActions;
            pstop().establishActions();
            
            // Removing first means the Toggle sequence action is present only when hasActions is
            // set.
            removeAction(actionToggle());
            if (Settings.hasActions)
                addSequenceAction(actionToggle(),
                    CPLLCSDKExtensionUIBase.friendlyName(Settings.coverType, "Toggle"), pressToggle);
            addUIAction(CPLLCSDKUIX.Action_Toggle, () =>
            {
                onConsole?.Invoke($"{Id}:{Name}:Click(hasClick={Settings.hasClick},eatClick={Settings.eatClick},isMoving={isMoving})");
                // Clicks are ignored when clicking is off or eaten, or when a PIN is configured.
                if (!Settings.hasClick || Settings.eatClick || Settings.hasPin) return;
                // A click during a move acts as Stop: the stop button's event is raised first,
                // then the stop is applied.
                if (isMoving) { pstop().triggerEvent(); handleStop(); return; }
                toggle();
            });
        }

        /// <summary>
        /// Handle a UI Button Press
        /// </summary>
        /// <param name="closed">The UI Position to go to, closed being true</param>
        protected virtual void handlePress(bool closed)
        {
            onConsole?.Invoke($"{Id}:{Name}:handlePress({closed})");
            // Presses while inactive are dropped. During a move, onButtonPressed still fires and
            // the stopped flag is cleared, but setPosition drops the request.
            if (!isActive) return;
            onButtonPressed?.Invoke();
            setStopped(false);
            setPosition(closed, false, false);
        }

        /// <summary>
        /// Handle a UI Button Stop
        /// </summary>
        protected virtual void handleStop()
        {
            onConsole?.Invoke($"{Id}:{Name}:handleStop()");
            if (!isActive) return;
            // The direction the cover was heading, or its resting position if it was not moving;
            // this picks the stopped callback invoked at the end.
            bool resolving = (isMoving ? mFeedbackClosed : Value);
            timerStopped?.Dispose();
            setMoving(false);
            setStopped(true);
            // Keeps the last reported position, so that a repeat of it through setValue does not
            // cancel the stop.
            mSaved = mPosition;
            // Resets the event key so that the next position event is raised, even if it matches
            // the one raised before the stop.
            eventsPressed = 0;
            // Value becomes open in memory. setPosition with stop true then stores it unless
            // useOnlyFeedback is set, starts no transition, raises no position events because
            // wasStopped is set, and skips onValueChanged.
            assignValue(false);
            setPosition(Value, false, true);
            onStopPressed?.Invoke();
            if (resolving) onTransitionStoppedClosing?.Invoke(); else onTransitionStoppedOpening?.Invoke();
        }
        
        /// <summary>
        /// Toggle the UI Cover UI Buttons
        /// </summary>
        public void toggle()
        {
            onConsole?.Invoke($"{Id}:{Name}:toggle(Value={Value},isMoving={isMoving})");
            // Unlike handlePress, toggle is refused outright during a move, so onButtonPressed
            // does not fire.
            if (!isActive || isMoving) return;
            setStopped(false);
            onButtonPressed?.Invoke();
            setPosition(!Value, false, false);
        }
        
        /// <summary>
        /// Set the UI Cover UI Buttons with SIMPL (will trigger server event)
        /// </summary>
        public void command(bool closed)
        {
            onConsole?.Invoke($"{Id}:{Name}:command({closed})");
            // No isActive check here; setPosition applies it and also drops the request while a
            // move is in progress.
            timerStopped?.Dispose();
            setStopped(false);
            setPosition(closed, false, false);
        }
        
        /// <summary>
        /// Display the UI Cover UI Buttons based on a Feedback Position
        /// </summary>
        /// <param name="closed">The UI Position to show, closed being true</param>
        public void setFeedback(bool closed)
        {
            onConsole?.Invoke($"{Id}:{Name}:setFeedback({closed})");
            timerStopped?.Dispose();
            // Feedback path: clears the waiting, moving and stopped flags, stores the position and
            // raises the open or closed event.
            setPosition(closed, true, false);
        }
        
        /// <summary>
        /// Display the UI Cover UI Buttons based on a Saved Position
        /// </summary>
        /// <param name="closed">The UI Position to show, closed being true</param>
        public void setValue(bool closed)
        {
            onConsole?.Invoke($"{Id}:{Name}:setValue({closed},isMoving={isMoving},wasStopped={wasStopped},saved={mSaved})");
            // Recorded even during a move, so that a later stop can save it.
            mPosition = closed;
            // Reports that arrive during a timed move are not applied; transitionElapsed later
            // re-applies Value.
            if (isMoving) return;
            // After a stop, a report equal to the saved position is ignored, while a different
            // report applies and clears the stopped state. For example, with mSaved true,
            // setValue(true) returns and setValue(false) goes through.
            if (wasStopped && closed == mSaved.GetValueOrDefault() && mSaved.HasValue) return;
            setPosition(closed, true, false);
        }
        
        /// <summary>
        /// Set the UI Cover UI Buttons (will trigger events in SIMPL if gen is active)
        /// </summary>
        private void setPosition(bool b, bool eval, bool stop)
        {
            try
            {
                onConsole?.Invoke($"{Id}:{Name}:setPosition(b={b},isMoving={isMoving},eval={eval},useOnlyFeedback={Settings.useOnlyFeedback},stop={stop})");
                if (!isActive) return;
                // During a move only feedback (eval) is applied; new requests are dropped.
                if (isMoving && !eval) return;
                timerStopped?.Dispose();
                using (Owner.Base.PropertyChangeTracker.StartBatchedUpdate(false))
                {
                    // Feedback branch: the position is confirmed, so the transient flags clear,
                    // the value is stored, and the closed or open event fires along with the
                    // matching stopped callback; onValueChanged is not called.
                    if (eval) {
                        setWaiting(false); 
                        setMoving(false); 
                        setStopped(false);
                        storeValue(b);
                        updateUI(true, true);
                        onStateChanged?.Invoke(getIcon(), getFB());
                        if (b) { onClosedPressed(); onTransitionStoppedClosing?.Invoke(); }
                        else { onOpenPressed(); onTransitionStoppedOpening?.Invoke(); }
                        return;
                    }
                    // Request branch: with useOnlyFeedback the value is not stored, and the
                    // control waits for setFeedback or setValue to confirm it; otherwise the new
                    // value is stored at once.
                    setWaiting(Settings.useOnlyFeedback);
                    if (!Settings.useOnlyFeedback) storeValue(b);
                    // A stop call never starts a transition. Otherwise a transition starts only if
                    // the device gives a non-zero duration for that direction.
                    if (!stop) startTransition(b);
                    updateUI(true, true);
                    onStateChanged?.Invoke(getIcon(), getFB());
                    if (isMoving) onTransitionStarted?.Invoke();
                }
                // After a stop no position events fire. Otherwise a timed move raises closing or
                // opening and an instant one raises closed or open, with repeats filtered by
                // setEventKey.
                if (!wasStopped) {
                    if (b) { if (isMoving) onClosingPressed(); else onClosedPressed(); }
                    else { if (isMoving) onOpeningPressed(); else onOpenPressed(); }
                }
                // Fires for every request that is not a stop, even one still waiting for feedback.
                if (!stop) onValueChanged?.Invoke(b);
            }
            catch (Exception e)
            {
                onException?.Invoke($"{Id}:{Name}:setPosition()", e);
            }
        }
        
        private void storeValue(bool b)
        {
            onConsole?.Invoke($"{Id}:{Name}:storeValue({b})");
            assignValue(b);
            // Saved as a string, in the format retrieveAttributes reads back.
            this.storeSaved<string>(attributeIO(), Value ? "true" : "false");
        }
        
        private void startTransition(bool b)
        {
            onConsole?.Invoke($"{Id}:{Name}:startTransition({b})");
            var device = Device as SOLNOTECBaseDeviceOpenCloseStop;
            // A device without open-close-stop support, or with a zero duration for this
            // direction, never enters the moving state, so the move completes at once.
            if (device == null) return;
            long timeout = b ? device.transitionClose : device.transitionOpen;
            if (timeout == 0) return;
            timerStopped?.Dispose();
            timerStopped = new SOLNOTECTimer(new SOLNOTECTimer.onElapsed(transitionElapsed), timeout, false, true);
            mFeedbackClosed = b;
            setMoving(true);
        }
        
        private void transitionElapsed()
        {
            onConsole?.Invoke($"{Id}:{Name}:transitionElapsed(useOnlyFeedback={Settings.useOnlyFeedback},isWaiting={isWaiting})");
            // When the timer elapses, the moving flag clears and the direction the move ended in
            // is reported.
            timerStopped?.Dispose();
            setMoving(false);
            using (Owner.Base.PropertyChangeTracker.StartBatchedUpdate(false))
            {
                onTransitionStopped?.Invoke();
                if (mFeedbackClosed) onTransitionStoppedClosing?.Invoke();
                else onTransitionStoppedOpening?.Invoke();
                onStateChanged?.Invoke(getIcon(), getFB());
                // If feedback has not arrived yet, only the UI is refreshed and the control keeps
                // waiting.
                if (Settings.useOnlyFeedback && isWaiting) { updateUI(true, true); return; }
                // Otherwise the stored Value is applied again as a stop-style call: no new
                // transition and no onValueChanged, but the closed or open event fires unless the
                // control was stopped.
                setPosition(Value, false, true);
            }
        }
        
        /// <summary>
        /// Smart Object Events
        /// </summary>
        public override void establishEvents()
        {
            try
            {
                onConsole?.Invoke($"{Id}:{Name}:establishEvents");
                pclose().usePressed = false;
                // The open and close events are not raised on press; onOpenPressed and
                // onClosedPressed raise them through triggerEvent. The stop button raises its
                // event on press.
                pclose().triggerOnPress = false;
                pclose().establishEvents();
                addEvent(eventClosing(), $"{Settings.coverType} {Open.uiMoving}");
            
                pstop().usePressed = false;
                pstop().triggerOnPress = true;
                pstop().establishEvents();
                addEvent(eventOpening(), $"{Settings.coverType} {Close.uiMoving}");
            
                popen().usePressed = false;
                popen().triggerOnPress = false;
                popen().establishEvents();
                
                // Until this is set, setEventKey never reports a change, so no position events are
                // raised.
                hasEvent = true;
            }
            catch (Exception e)
            {
                onException?.Invoke($"{Id}:{Name}:establishEvents", e);
            }
        }

        private bool setEventKey(int i)
        {
            // True when events exist and either the key differs from the last one or alwaysTrigger
            // is set; the key is updated either way. For example, closing (3) and then closing
            // again returns false, and closed (4) after that returns true.
            bool updated = hasEvent && (eventsPressed != i || mAlwaysTrigger);
            eventsPressed = i;
            return updated;
        }
        
        /// <summary>
        /// Check Opening Event
        /// </summary>
        private void onOpeningPressed()
        {
            onConsole?.Invoke($"{Id}:{Name}:onOpeningPressed()");
            if (setEventKey(1)) raiseEvent(eventOpening());
        }

        /// <summary>
        /// Check Opened Event
        /// </summary>
        private void onOpenPressed()
        {
            onConsole?.Invoke($"{Id}:{Name}:onOpenPressed()");
            if (setEventKey(2)) popen().triggerEvent();
        }

        /// <summary>
        /// Check Closing Event
        /// </summary>
        private void onClosingPressed()
        {
            onConsole?.Invoke($"{Id}:{Name}:onClosingPressed()");
            if (setEventKey(3)) raiseEvent(eventClosing());
        }

        /// <summary>
        /// Check Closed Event
        /// </summary>
        private void onClosedPressed()
        {
            onConsole?.Invoke($"{Id}:{Name}:onClosedPressed()");
            if (setEventKey(4)) pclose().triggerEvent();
        }
        
        /// <summary>
        /// Create ECS UI for Open/Close/Stop
        /// </summary>
        public override string createUI(int indent = 15)
        {
            onConsole?.Invoke($"{Id}:{Name}:createUI(indent={indent})");
            // The children sit three columns deeper inside the group, in open, stop, close order.
            return (CPLLCSDKUIX.uiButtonGroupBegin(indent) +
                    popen().createUI(indent + 3) +
                    pstop().createUI(indent + 3) +
                    pclose().createUI(indent + 3) +
                    CPLLCSDKUIX.uiButtonGroupEnd(indent));
        }
        
        /// <summary>
        /// Initialize ECS UI
        /// </summary>
        public override void initializeUI()
        {
            onConsole?.Invoke($"{Id}:{Name}:initializeUI");
            pclose().initializeUI();
            pstop().initializeUI();
            popen().initializeUI();
            // Clears any stale move, so that setFeedback's eval path shows Value again and raises
            // its open or closed event.
            setMoving(false);
            setFeedback(Value);
        }
        
        /// <summary>
        /// Update ECS UI with current state
        /// </summary>
        public override void updateUI(bool visible = true, bool enabled = true)
        {
            onConsole?.Invoke($"{Id}:{Name}:updateUI(Value={Value},isMoving={isMoving},Stop.active={Stop.active})");
            // Close is enabled when the cover is open or stopped and not moving, open is the
            // mirror of that, and stop is enabled only during a move. For example, a stop mid-move
            // leaves both open and close enabled.
            pclose().updateUI(Close.active, ((!Value || wasStopped) && !isMoving));
            pstop().updateUI(Stop.active, isMoving);
            popen().updateUI(Open.active, ((Value || wasStopped) && !isMoving));
            // The title property is set only on stand-alone instances, not in lists.
            if (!instanceList) this.setProperty<string>("UITEXT", Settings.uiTitle);
            this.setProperty<string>("Icon", getIcon());
            this.setProperty<string>("PositionFB", getFB());
            this.setProperty<string>("FB", getFB());
        }

        private void pressOpen()
        {
            handlePress(false);
        }

        private void pressClose()
        {
            handlePress(true);
        }
        
        private void pressToggle()
        {
            // Targets the opposite of Value through handlePress, so a toggle during a move is
            // dropped as well.
            handlePress(!Value);
        }
    }
}
