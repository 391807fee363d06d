/*
 * Builds one toggle control out of child devices: a button, prompts, a relay that holds the on/off
 * value, an auto-close countdown and a feedback device. Each child gets its own slice of ids,
 * counted from the constructor's id. Link wires the children's callbacks back into this class.
 * Relay state changes start or refresh the auto-close timer, and an expiry from a child commands
 * the relay off. Countdown ticks are written into the button label or text properties. Two flags,
 * _closingViaAction and _closedViaAction, record whether an explicit press is pending or has
 * stopped the automatic countdown, and they decide whether the timer restarts.
 */
using System;
using SOLNOTEC.BaseClass;
using Crestron.DeviceDrivers.SDK.EntityModel;

namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKExtensionUIToggle : CPLLCSDKExtensionUIBase
    {
        public const int totalIDs = 5;

        /// <summary>
        /// Raised with the icon and secondary text whenever the relay reports a state change, and
        /// again by resetUi from the relay's current icon and feedback.
        /// </summary>
        public Action<string, string> onStateChanged;
        /// <summary>
        /// Forwards the relay's value changes unchanged through handleOnValueChanged.
        /// </summary>
        public Action<bool> onValueChanged;
        /// <summary>
        /// Raised on a direct relay press, on an auto-close press and on every auto-close count
        /// change, so subscribers see countdown ticks as presses too.
        /// </summary>
        public Action onButtonPressed;

        #region Properties
        /// <summary>
        /// Built with a null device and autoDefinition, with visibility and enable handling
        /// switched off; pressing it toggles the relay through hmiClosingActions.
        /// </summary>
        CPLLCSDKExtensionUIButton ButtonDevice;

        /// <summary>
        /// Property name taken from the uiPage value via uiPageSubTitle; countdown text is written
        /// to it only once uiPage has set _usesTextPropertyName.
        /// </summary>
        private string _lastUiText;

        private bool _usesTextPropertyName;
        /// <summary>
        /// True while an auto-close press has commanded the relay on but the relay is still
        /// waiting, so the timer start is deferred to handleTimerExpired(bool).
        /// </summary>
        private bool _closingViaAction;
        /// <summary>
        /// Set by a direct relay press to stop handleStateChange and handleTimerExpired(bool) from
        /// restarting the countdown; an auto-close press clears it.
        /// </summary>
        private bool _closedViaAction;


        #endregion

        #region Public Accessors

        public CPLLCSDKExtensionUIButton Button
        {
            get { return ButtonDevice; }
        }

        private CPLLCSDKUIXButton onDefinition;

        private CPLLCSDKUIXButton offDefinition;

        /// <summary>
        /// Inactive definition whose navigation points at the shade group set-times page for this
        /// Id; the button and the extra property in establishProperties are built from it.
        /// </summary>
        private CPLLCSDKUIXButton autoDefinition;

        private CPLLCSDKExtensionUIPrompts promptsDevice;

        private CPLLCSDKExtensionUIRelay relayDevice;

        private CPLLCSDKExtensionUIAutoClose autoCloseDevice;

        private CPLLCSDKExtensionUIFeedback feedbackDevice;

        /// <summary>
        /// Reads and writes the relay's value directly; unlike setValue, writing false here does
        /// not cancel the auto-close timer.
        /// </summary>
        public bool Value
        {
            get { return relayDevice.Value; }
            set { relayDevice.Value = value; }
        }

        /// <summary>
        /// The setter passes the value to setType, the same call the constructor makes with
        /// coverType, and copies it to the relay, auto-close and feedback children; the button and
        /// prompts keep their own names.
        /// </summary>
        public override string Name
        {
            get { return instanceName; }
            set
            {
                setType( value );
                relayDevice.Name = value;
                autoCloseDevice.Name = value;
                feedbackDevice.Name = value;
            }
        }

        /// <summary>
        /// Write-only: stores the derived property name, turns on countdown text for it and passes
        /// the page to the relay.
        /// </summary>
        public string uiPage
        {
            set
            {
                _lastUiText = CPLLCSDKUIX.uiPageSubTitle( value );
                _usesTextPropertyName = true;
                relayDevice.uiPage = value;
            }
        }

        #endregion

        /// <summary>
        /// Child ids are offsets from id: the button takes id, prompts and relay both take id+1,
        /// auto-close takes id+3 and feedback takes id+5; for id 10 these are 10, 11, 11, 13 and
        /// 15.
        /// </summary>
        public CPLLCSDKExtensionUIToggle(ICPLLCOwner owner, SOLNOTECBaseDevice device, CPLLCSDKDeviceSettings settings, int id,
                                        CPLLCSDKUIXButton on, CPLLCSDKUIXButton off, bool isList = false)
        {
            Owner = owner;
            Device = device;
            Settings = settings;
            setType( settings.coverType );

            instanceIndex = id;
            instanceList = isList;

            Prefix = "toggle";

            onDefinition = on;
            offDefinition = off;

            autoDefinition = new CPLLCSDKUIXButton()
            {
                active = false,
                navigation = string.Format("/device/shadeGroupSetTimes/{0};undefined", Id),
            };

            ButtonDevice = new CPLLCSDKExtensionUIButton( Owner, null, id, autoDefinition )
            {
                hasVisible = false,
                hasEnable = false
            };

            id++;
            promptsDevice = new CPLLCSDKExtensionUIPrompts( Owner, Device, Settings, id, false );


            relayDevice = new CPLLCSDKExtensionUIRelay( Owner, Device, Settings, id, onDefinition, offDefinition, false, false );

            id += 2;
            autoCloseDevice = new CPLLCSDKExtensionUIAutoClose( Owner, Device, Settings, id, onDefinition, offDefinition, true );

            id += 2;
            feedbackDevice = new CPLLCSDKExtensionUIFeedback( Owner, Device, Settings, id, onDefinition, offDefinition );
        }

        public string getLabel()
        {
            return relayDevice.getLabel();
        }

        public string getFB()
        {
            return relayDevice.getFB();
        }

        public string getIcon()
        {
           return relayDevice.getIcon();
        }

        #region IDispose
        /// <summary>
        /// Disposes the button, then the children in creation order; the null-conditional calls
        /// tolerate children that were never built.
        /// </summary>
        public override void Dispose()
        {
            onConsole?.Invoke(Id + "_" + instanceName + " Disposing");

            Button?.Dispose();

            promptsDevice?.Dispose();

            relayDevice?.Dispose();

            autoCloseDevice?.Dispose();

            feedbackDevice?.Dispose();
        }
        #endregion

        #region SIMPL

        /// <summary>
        /// base.Link runs first; each child gets its callbacks before its own Link call, and only
        /// the relay, auto-close and feedback children are linked here.
        /// </summary>
        public override void Link(bool isTesting = false)
        {
            onConsole?.Invoke( string.Format("{0}_{1} isTesting {2}", Id, instanceName, isTesting ));
            base.Link( isTesting );

            /*
             * SET UP EVENTS
             */

            if (hasUi)
            {
                Button.onConsole = forwardConsole;
                Button.onException = onException;

                Button.onButtonPressed = hmiClosingActions;
            }

            promptsDevice.onConsole = forwardConsole;
            promptsDevice.onException = onException;

            relayDevice.onConsole = forwardConsole;
            relayDevice.onException = onException;
            // A direct relay press goes to defaultButtonUIFeedback, which cancels any running
            // countdown.
            relayDevice.onButtonPressed = defaultButtonUIFeedback;
            relayDevice.onStateChanged = handleStateChange;
            relayDevice.onValueChanged = handleOnValueChanged;
            relayDevice.Link( isTesting );

            autoCloseDevice.onConsole = forwardConsole;
            autoCloseDevice.onException = onException;
            autoCloseDevice.onButtonPressed = handleAutoCloseUIFeedback;
            autoCloseDevice.onValueChanged = handleCountChange;
            // C# picks between the two handleTimerExpired overloads by the delegate type of each
            // callback field.
            autoCloseDevice.onTimerExpiration = handleTimerExpired;
            autoCloseDevice.onCountDown = hmiButtonUIFeedback;
            autoCloseDevice.Link( isTesting );

            feedbackDevice.onConsole = forwardConsole;
            feedbackDevice.onException = onException;
            feedbackDevice.onValueChanged = handleTimerExpired;
            feedbackDevice.Link( isTesting );
        }

        /// <summary>
        /// Marks the relay as set by hand: it sets _closedViaAction, clears any pending deferred
        /// start and cancels the timer, so a following state change does not start a countdown.
        /// </summary>
        void defaultButtonUIFeedback()
        {
            onConsole?.Invoke( Id + "_" + instanceName + " defaultButtonUIFeedback" );

            _closedViaAction = true;
            _closingViaAction = false;
            autoCloseDevice.cancelTimer();

            onButtonPressed?.Invoke();
        }

        /// <summary>
        /// Example: with hasAuto true, the relay on, no manual press, the relay not waiting and
        /// forceFeedback false, the countdown starts; if any of these fails, the timer is left as
        /// it is.
        /// </summary>
        void handleStateChange(string icon, string secondary)
        {
            onConsole?.Invoke( string.Format( "{0}_{1} handleStateChange -- hasAuto {2} relayDevice.Value {3}, _closedViaAction {4}, relayDevice.isWaiting {5}",
                Id, instanceName, Settings.hasAuto, relayDevice.Value, _closedViaAction, relayDevice.isWaiting) );

            onStateChanged?.Invoke(icon, secondary);

            // update auto close
            autoCloseDevice.updateUI( Settings.hasAuto, !relayDevice.Value );           

            // start
            if( Settings.hasAuto && relayDevice.Value && !_closedViaAction && !relayDevice.isWaiting && !Settings.forceFeedback)
            {
                autoCloseDevice.startTimer();
            }
        }

        /// <summary>
        /// Pressing auto-close commands the relay on. If the relay is still waiting, the timer
        /// start is deferred until feedback arrives in handleTimerExpired(bool). Otherwise it
        /// starts at once. _closedViaAction is cleared, so later state changes may restart the
        /// countdown.
        /// </summary>
        void handleAutoCloseUIFeedback()
        {
            onConsole?.Invoke( Id + "_" + instanceName + " handleAutoCloseUIFeedback" );
            onButtonPressed?.Invoke();

            relayDevice.command( true );

            _closingViaAction = relayDevice.isWaiting;

            if (!_closingViaAction)
            {
                autoCloseDevice.startTimer();
            }            

            _closedViaAction = false;
        }

        /// <summary>
        /// Batches the property writes so the label and text update together. With UI, a uiText of
        /// "Patio" and a value of "12" give the label "Patio (12)". Without UI, the raw value goes
        /// to the two onoff button properties.
        /// </summary>
        void hmiButtonUIFeedback(string value)
        {
            using (Owner.Base.PropertyChangeTracker.StartBatchedUpdate(false))
            {
                if (hasUi)
                {
                    Button.setLabel(Button.Value.uiText + " (" + value + ")");

                    if (_usesTextPropertyName)
                    {
                        setProperty( _lastUiText, value );
                    }    
                }
                else
                {
                    setProperty( "onoffUIButtonLabelText", value );
                    setProperty( "onoffUIButtonFeedbackText", value );
                }
            }
        }

        /// <summary>
        /// Feedback first updates the relay. Off cancels everything. On with a deferred auto-close
        /// press starts the timer. With useOnlyFeedback set, nothing more happens. Otherwise the
        /// timer restarts only when hasAuto is set and no manual press has stopped it.
        /// </summary>
        void handleTimerExpired(bool value)
        {
            onConsole?.Invoke( string.Format("{0}_{1} handleTimerExpired {2}", Id, instanceName, value ));         

            relayDevice.setFeedback( value );

            if( !value )
            {
                _closingViaAction = false;
                autoCloseDevice.cancelTimer();

                return;
            }

            if(_closingViaAction)
            {
                _closingViaAction = false;

                autoCloseDevice.startTimer();

                return;
            }

            if (Settings.useOnlyFeedback)
            {
                return;
            }

            // timer expired and value/feedback are still on go ahead for the timer show what it is doing
            if ( Settings.hasAuto && !_closedViaAction )
            {
                autoCloseDevice.startTimer();
            }
        }
        #endregion

        //-----------------------------------------------------------------------------
        #region SIMPL_UI

        public override void establishAttributes()
        {
            onConsole?.Invoke( string.Format("{0}_{1} establishAttributes {2}", Id, instanceName, Settings.hasUi ));

            // Settings.hasUi gates the whole method, while the base hasUi gates only the button;
            // the feedback device registers no attributes.
            if (!Settings.hasUi)
            {
                return;
            }

            if ( hasUi )
            {
                Button.establishAttributes( instanceName + " toggle", "cfgTagsUIToggle", string.Empty, false );
            }

            promptsDevice.establishAttributes();
            relayDevice.establishAttributes();
            autoCloseDevice.establishAttributes();
        }

        public override void retrieveAttributes()
        {
            onConsole?.Invoke( string.Format("{0}_{1} retrieveAttributes {2}", Id, instanceName, hasUi ));

            if (hasUi)
            {
                Button.retrieveAttributes();
            }

            promptsDevice.retrieveAttributes();
            relayDevice.retrieveAttributes();
            autoCloseDevice.retrieveAttributes();

            // These button values are set even without UI: hasNavigation is always the opposite of
            // hasClick, and the icon follows the relay.
            Button.Value.hasAction = Settings.hasClick;
            Button.Value.hasNavigation = !Button.Value.hasAction;
            Button.Value.icon = relayDevice.getIcon();

            if ( !hasUi )
            {
                return;
            }

            Button.initializeUI();

            // After the button text is loaded, the relay, auto-close and feedback children are
            // renamed to it.
            relayDevice.Name = Button.Value.uiText;
            autoCloseDevice.Name = Button.Value.uiText;
            feedbackDevice.Name = Button.Value.uiText;
        }

        public override void establishProperties()
        {
            onConsole?.Invoke($"{Id}_{instanceName} create_properties");

            // Registers a string property named from the button's navigation path before any child
            // properties.
            addProperty<string>(CPLLCSDKUIX.uiPageSubTitle(Button.Value.navigation));

            if (hasUi)
            {
                Button.establishProperties();
            }           

            relayDevice.establishProperties();            
            autoCloseDevice.establishProperties();            
            feedbackDevice.establishProperties();
        }

        public override void establishActions()
        {
            onConsole?.Invoke( string.Format("{0}_{1} establishActions {2}", Id, instanceName, hasUi ));

            if(hasUi)
            {
                // Press and sequence actions are switched off before the button registers its
                // actions; prompts register none here.
                Button.usePress = false;
                Button.hasSequence = false;

                Button.establishActions();
            }            
            
            relayDevice.establishActions();            
            autoCloseDevice.establishActions();            
            feedbackDevice.establishActions();
        }

        //---------------
        public void setValue(bool state)
        {
            onConsole?.Invoke( string.Format("{0}_{1} setValue {2}", Id, instanceName, state ));

            relayDevice.setValue(state);

            if (!state)
            {
                autoCloseDevice.cancelTimer();
            }
        }

        public override void establishEvents()
        {
            onConsole?.Invoke($"{Id}_{instanceName} establishEvents");

            relayDevice.establishEvents();
        }

        public override string createUI(int indent = 15)
        {
            onConsole?.Invoke( string.Format("{0}_{1} create_UI_device indent {2} hasAuto {3}", Id, instanceName, indent, Settings.hasAuto ));
                         
            // Only the relay and auto-close children produce markup, concatenated in that order;
            // the auto-close call passes false as its second argument.
            return ( relayDevice.createUI( indent ) +
                     autoCloseDevice.createUI( indent, false ) );
        }

        public override void initializeUI()
        {
            onConsole?.Invoke( Id + "_" + instanceName + " initialize_UI_device text " + onDefinition.text + " + " + offDefinition.text );

            if ( hasUi )
            {
                // If getFB returns "On" for a button text of "Patio", the label becomes "Patio
                // (On)" with the relay's icon.
                Button.setButton( Button.Value.uiText + " (" + relayDevice.getFB() + ")", relayDevice.getIcon() );
            }            
          
            relayDevice.initializeUI();            
            autoCloseDevice.initializeUI();            
            feedbackDevice.initializeUI();

            uiInitialized = true;
        }

        /// <summary>
        /// Ignores both parameters. It initializes lazily the first time, then refreshes the relay
        /// as visible and enabled and shows auto-close only when hasAuto is set.
        /// </summary>
        public override void updateUI( bool visible = true, bool enabled = true )
        {
            onConsole?.Invoke( string.Format("{0}_{1} update_UI_device value {2}", Id, instanceName, Value ));

            if ( !uiInitialized )
            {
                initializeUI();
            }

            relayDevice.updateUI( true, true );            
            autoCloseDevice.updateUI( Settings.hasAuto, true );            
        }

        public void resetUi()
        {
            onConsole?.Invoke( Id + "_" + instanceName + " reset_UI_device" );

            onStateChanged?.Invoke( relayDevice.getIcon(), relayDevice.getFB() );
        }

        #endregion

        #region helper

        void hmiClosingActions()
        {
            relayDevice.toggle();
        }

        void handleOnValueChanged(bool state)
        {
            onValueChanged?.Invoke(state);
        }

        /// <summary>
        /// The count itself is not used; each change only raises onButtonPressed.
        /// </summary>
        void handleCountChange(long value)
        {
            onButtonPressed?.Invoke();
        }

        /// <summary>
        /// Commands the relay off.
        /// </summary>
        void handleTimerExpired()
        {
            relayDevice.command( false );
        }
        #endregion
    }
}
