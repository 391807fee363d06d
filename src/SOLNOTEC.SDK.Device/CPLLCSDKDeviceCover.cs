/*
 * Drives a cover entity (gate, door, shade, curtain) for the owning driver. The constructor picks
 * a cover type text from the device category. The establish* methods register properties, UI
 * actions and per-state events on the owner, and Link seeds the state and starts polling. The
 * Open, Close and Toggle actions go through __MovProcess, which sets the device's closed/open
 * target, may start a transition timer in __MOV_On and then calls Update. Update turns the
 * device's isOn/isMoving flags into the entry-state property and fires the matching
 * Opened/Opening/Closing/Closed event only when the state code differs from the previous call.
 */
#region Imports

using System;
using System.Collections.Generic;

using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;

using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Definitions;
using SOLNOTEC.Support;

#endregion


namespace SOLNOTEC.SDK.Device
{
   /// <summary>
   /// Throughout this class isOn true means the cover is, or is heading, closed, and false means
   /// open; commands, timers and Update all read it that way.
   /// </summary>
   public class CPLLCSDKDeviceCover : ICPLLCDevice
   {

      #region Constructor

      /// <summary>
      /// Stores the device, the owner and the settings object taken from the owner, then writes
      /// coverType into those settings from the device category, e.g. garagedoor gives "Overhead
      /// Roll Up Door" and unknown gives "Garage Door".
      /// </summary>
      public CPLLCSDKDeviceCover(ICPLLCOwner owner, SOLNOTECCoverDevice device)
      {
         // Set the needed parts
         DEVICE(device);
         OWNER(owner);
         SETTINGS(owner.Settings);

         // Set device basics
         SETTINGS().hasUi = false;
         SETTINGS().coverType = "Gate";
         switch (DEVICE().Category)
         {
            // Categories without their own case keep the "Gate" text set just above.
            default:
               return;

            case SOLNOTECCoverCat.unknown:
               SETTINGS().coverType = "Garage Door";
               return;

            case SOLNOTECCoverCat.shade:
               SETTINGS().coverType = "Shade";
               return;

            case SOLNOTECCoverCat.curtain:
               SETTINGS().coverType = "Curtain";
               return;

            case SOLNOTECCoverCat.garagedoor:
               SETTINGS().coverType = "Overhead Roll Up Door";
               return;

            case SOLNOTECCoverCat.door:
               SETTINGS().coverType = "Door";
               return;

            case SOLNOTECCoverCat.gate:
               SETTINGS().coverType = "Gate";
               return;
         }
      }

      #endregion


      #region Callbacks

      /// <summary>
      /// The getter returns the stored delegate only when the owner is testing or not yet set,
      /// because a missing owner counts as testing through ?? true. With a non-testing owner it
      /// returns null, so every onConsole?.Invoke in this class does nothing.
      /// </summary>
      public Action<string> onConsole
      {
         get
         {
            if (!(OWNER()?.isTesting ?? true)) return null;
            return __console;
         }
         set
         {
            __console = value;
         }
      }

      /// <summary>
      /// Receives a context message and the caught exception from the try blocks in Link,
      /// establishAttributes, handleInitialization, update and Update.
      /// </summary>
      public Action<string, Exception> onException;
      /// <summary>
      /// Raised by __MovProcess with the requested state (true = close) before movement tracking
      /// starts.
      /// </summary>
      public Action<bool> onStateChanged;
      /// <summary>
      /// Receives true when __MOV_On marks the cover as moving and false when __MOV_OnChange
      /// settles it.
      /// </summary>
      public Action<bool> onMoving;

      #endregion


      #region Variables

      Action<string> __console;
      SOLNOTECCoverDevice __DEVICE;
      ICPLLCOwner __OWNER;
      CPLLCSDKDeviceSettings __SETTINGS;
      /// <summary>
      /// Transition timer made by __MOV_On; it is disposed before each new command's decision and
      /// in Dispose.
      /// </summary>
      SOLNOTECTimer __Timer;
      /// <summary>
      /// Last state code passed to __CheckAndRaiseEvent (1 closed, 2 closing, 3 opening, 4 open);
      /// it starts at 0, so the first Update always counts as a change.
      /// </summary>
      int __previousState;

      internal SOLNOTECCoverDevice DEVICE()
      {
         return __DEVICE;
      }
      internal void DEVICE(SOLNOTECCoverDevice o)
      {
         __DEVICE = o;
      }
      internal ICPLLCOwner OWNER()
      {
         return __OWNER;
      }
      internal void OWNER(ICPLLCOwner o)
      {
         __OWNER = o;
      }
      internal CPLLCSDKDeviceSettings SETTINGS()
      {
         return __SETTINGS;
      }
      internal void SETTINGS(CPLLCSDKDeviceSettings o)
      {
         __SETTINGS = o;
      }

      #endregion


      #region Overrides

      /// <summary>
      /// Order matters: the definition-changed event is raised first, then Update pushes the
      /// current device state into properties and may fire an event, and only then does polling
      /// start. Failures go to onException instead of being thrown.
      /// </summary>
      public void Link()
      {
         onConsole?.Invoke($"CPLLCSDKDeviceCover::Link() : '{DEVICE().Name}'");
         try
         {
            // The DEVICE() is ready to communicate
            OWNER().Entity.RaiseDefinitionChangedEvent();

            // Set the starting conditions
            Update();

            // Start polling
            OWNER().startPolling();
         }
         catch (Exception e)
         {
            onException?.Invoke($"CPLLCSDKDeviceCover::Link() : '{DEVICE().Name}' : EXCEPTION : ", e);
         }
      }

      /// <summary>
      /// Writes the license state straight into IsEnabled; the next licensed Update replaces it
      /// with the device's isAvailable value.
      /// </summary>
      public void licenseStateChanged(bool state)
      {
         OWNER().Properties[SOLNOTECDefinition.PropertyIsEnabled].Value = state;
      }

      public void RetrieveAttributes()
      {
      }

      /// <summary>
      /// Disposes any pending transition timer before stopping the owner's polling.
      /// </summary>
      public void Dispose()
      {
         __Timer?.Dispose();
         OWNER().stopPolling();
      }

      #endregion


      #region Configuration and Definitions

      /// <summary>
      /// beginExtension and endExtension bracket the added step and standard prompts, and func is
      /// handed to endExtension to apply the built configuration. Errors are reported through
      /// onException.
      /// </summary>
      public void establishAttributes(DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func)
      {
         try
         {
            onConsole?.Invoke($"CPLLCSDKDeviceCover::establishAttributes() : '{DEVICE().Name}' : OWNER().isTesting={OWNER().isTesting} : Model='{DEVICE().Model}' : ID='{DEVICE().ID}' : OWNER='{OWNER()}'");

            OWNER().beginExtension(false, true);

            // Boiler Plate Steps
            OWNER().nd.addStep("Station Setup");

            OWNER().standardPromptsExtension();
            OWNER().endExtension(func);
         }
         catch (Exception e)
         {
            onException?.Invoke($"CPLLCSDKDeviceCover::establishAttributes() : '{DEVICE().Name}' : EXCEPTION : ", e);
         }
      }

      /// <summary>
      /// Must run before __MovProcess or Update, which index these entries. IsEnabled is created
      /// without an initial value, IsAvailable starts true, error and entry state start unset, and
      /// the supported-state list comes from __EntryStates.
      /// </summary>
      public void establishProperties()
      {
         onConsole?.Invoke($"CPLLCSDKDeviceCover::establishProperties() : '{DEVICE().Name}' : OWNER='{OWNER()}'");
         OWNER().Properties[SOLNOTECDefinition.PropertyIsEnabled] = new SOLNOTECProperty<bool>(OWNER(), SOLNOTECDefinition.PropertyIsEnabled);
         OWNER().Properties[SOLNOTECDefinition.PropertyIsAvailable] = new SOLNOTECProperty<bool>(OWNER(), SOLNOTECDefinition.PropertyIsAvailable) { Value = true };     // Start out as being Available
         OWNER().Properties[SOLNOTECDefinition.PropertyCoverEntryState] = new SOLNOTECProperty<EntryState>(OWNER(), SOLNOTECDefinition.PropertyCoverEntryState);
         OWNER().Properties[SOLNOTECDefinition.PropertyEntryError] = new SOLNOTECProperty<EntryError?>(OWNER(), SOLNOTECDefinition.PropertyEntryError);
         OWNER().Properties[SOLNOTECDefinition.PropertyCoverEntryStates] = new SOLNOTECProperty<ICollection<EntryState>>(OWNER(), SOLNOTECDefinition.PropertyCoverEntryStates) { Value = __EntryStates() };
      }

      /// <summary>
      /// Closed and Open are always offered. Opening and Closing are added when the device reports
      /// transitions or settings enable multi-state, e.g. hasTransition=false with
      /// hasMultiState=true gives Closed, Open, Opening, Closing.
      /// </summary>
      ICollection<EntryState> __EntryStates()
      {
         onConsole?.Invoke($"CPLLCSDKDeviceCover::__EntryStates() : '{DEVICE().Name}' : DEVICE().hasTransition={DEVICE().hasTransition} : SETTINGS().hasMultiState={SETTINGS().hasMultiState}");
         var results = new List<EntryState>
         {
            EntryState.Closed,
            EntryState.Open
         };
         if (DEVICE().hasTransition || SETTINGS().hasMultiState)
         {
            results.Add(EntryState.Opening);
            results.Add(EntryState.Closing);
         }
         return results;
      }

      /// <summary>
      /// Sets the Open/Close button texts in settings and hooks the three UI actions to handlers
      /// that all lead into __MovProcess.
      /// </summary>
      public void establishActions()
      {
         onConsole?.Invoke($"CPLLCSDKDeviceCover::establishActions() : '{DEVICE().Name}' : OWNER='{OWNER()}'");
         SETTINGS().textOpen = "Open";
         SETTINGS().textClose = "Close";

         // UI Actions
         SOLNOTECAction.UI(OWNER(), SOLNOTECDefinition.ActionOpen).onExecuted += __UIOpen;
         SOLNOTECAction.UI(OWNER(), SOLNOTECDefinition.ActionClose).onExecuted += __UIClose;
         SOLNOTECAction.UI(OWNER(), SOLNOTECDefinition.ActionToggle).onExecuted += __UIToggle;
      }

      /// <summary>
      /// Shared path for UI commands: state true requests close and false requests open. It does
      /// nothing when IsEnabled is false or the owner is unlicensed. Otherwise it records the
      /// target in isOn, tells the device to close or open, notifies onStateChanged, starts
      /// movement tracking and finally refreshes the properties through Update.
      /// </summary>
      void __MovProcess(bool state)
      {
         onConsole?.Invoke($"CPLLCSDKDeviceCover::__MovProcess() : '{DEVICE().Name}' : isOn='{DEVICE().isOn}', isMoving='{DEVICE().isMoving}', state='{state}', isLicensed={OWNER().isLicensed}");

         // Used By Devices as well as UI : Use Custom Function
         if (!(bool)OWNER().Properties[SOLNOTECDefinition.PropertyIsEnabled].Value) return;
         if (!OWNER().isLicensed) return;

         DEVICE().isOn = state;
         if (state) DEVICE().setClose(); else DEVICE().setOpen();
         onStateChanged?.Invoke(state);
         __MOV_On(state);
         Update();
      }

      /// <summary>
      /// Without multi-state, a device with no transition returns early and the shown state is left
      /// unchanged. With useOnlyFeedback no timer is made. Otherwise the timer length is the close
      /// or open transition time, e.g. state=true with transitionClose=5000 arms a 5000 ms timer,
      /// while a time of 0 returns early. With multi-state the timer is skipped. When it does not
      /// return early, it sets closing or opening and raises onMoving(true).
      /// </summary>
      void __MOV_On(bool state)
      {
         onConsole?.Invoke($"CPLLCSDKDeviceCover::__MOV_On() : '{DEVICE().Name}' : state='{state}', hasTransition={DEVICE().hasTransition}, hasMultiState={SETTINGS().hasMultiState}, useOnlyFeedback={SETTINGS().useOnlyFeedback}");

         // A timer left by an earlier command is disposed first, including on the paths that
         // return early below.
         __Timer?.Dispose();
         if (!SETTINGS().hasMultiState)
         {
            if (!DEVICE().hasTransition) return;
            if (!SETTINGS().useOnlyFeedback)
            {
               // Use the device as a guess
               long ms = state ? DEVICE().transitionClose : DEVICE().transitionOpen;
               if (ms == 0) return;

               __Timer = new SOLNOTECTimer(__MOV_OnChange, ms, false, true);
            }
         }
         DEVICE().state = state ? SOLNOTECMoveState.closing : SOLNOTECMoveState.opening;     // Assume it is doing what the button requests for 'TransitionTime' Milliseconds
         onMoving?.Invoke(true);
      }

      /// <summary>
      /// Timer callback: settles the state to closed or opened from isOn, which holds the latest
      /// requested target, clears the moving flag and refreshes the properties.
      /// </summary>
      void __MOV_OnChange()
      {
         onConsole?.Invoke($"CPLLCSDKDeviceCover::__MOV_OnChange() : '{DEVICE().Name}' : isOn='{DEVICE().isOn}'");
         DEVICE().state = DEVICE().isOn ? SOLNOTECMoveState.closed : SOLNOTECMoveState.opened;     // Done       
         onMoving?.Invoke(false);
         Update();
      }

      /// <summary>
      /// Rebuilds the four state events. Each is removed first, so a repeated call leaves no old
      /// entries, and it is re-added only when settings enable events.
      /// </summary>
      public void establishEvents()
      {
         onConsole?.Invoke($"CPLLCSDKDeviceCover::establishEvents() : '{DEVICE().Name}' : OWNER='{OWNER()}'");
         __RemoveEvent(SOLNOTECDefinition.EventOpened, "Opened");
         __RemoveEvent(SOLNOTECDefinition.EventOpening, "Opening");
         __RemoveEvent(SOLNOTECDefinition.EventClosing, "Closing");
         __RemoveEvent(SOLNOTECDefinition.EventClosed, "Closed");
      }

      /// <summary>
      /// prop only feeds the description, e.g. with coverType "Shade" and prop "Opened" the text
      /// reads: When the 'Shade' changes to 'Opened'.
      /// </summary>
      void __RemoveEvent(string evt, string prop)
      {
         onConsole?.Invoke($"CPLLCSDKDeviceCover::__RemoveEvent() : '{DEVICE().Name}' : evt='{evt}', prop='{prop}', hasEvents='{SETTINGS().hasEvents}'");
         SOLNOTECEvent.Remove(OWNER(), evt);
         if (SETTINGS().hasEvents == true)
            OWNER().Events[evt] = new SOLNOTECEvent(OWNER(), evt, $"When the '{SETTINGS().coverType}' changes to '{prop}'", true);
      }

      /// <summary>
      /// Fires evt only when the state code changes and the event is registered; with hasEvents off
      /// none are registered. The code is recorded either way, so Update reporting Closed twice
      /// fires EventClosed once, and a move from 1 to 2 fires EventClosing.
      /// </summary>
      void __CheckAndRaiseEvent(int state, string evt)
      {
         onConsole?.Invoke($"CPLLCSDKDeviceCover::__CheckAndRaiseEvent() : '{DEVICE().Name}' : state='{state}', evt='{evt}', previousState='{__previousState}'");
         if (__previousState != state)
            if (OWNER().Events.ContainsKey(evt) == true)
               OWNER().Events[evt].Trigger();

         __previousState = state;
      }

      /// <summary>
      /// Starts polling only; unlike Link it does not push state through Update first.
      /// </summary>
      public void handleInitialization()
      {
         try
         {
            onConsole?.Invoke($"CPLLCSDKDeviceCover::handleInitialization() : '{DEVICE().Name}' : Set Initial Values and Start Polling");

            // Start polling
            OWNER().startPolling();
         }
         catch (Exception e)
         {
            onException?.Invoke($"CPLLCSDKDeviceCover::handleInitialization() : '{DEVICE().Name}' : EXCEPTION : ", e);
         }
      }

      public void update()
      {
         try
         {
            onConsole?.Invoke($"CPLLCSDKDeviceCover::update() : '{DEVICE().Name}' : isOn='{DEVICE().isOn}'");
         }
         catch (Exception e)
         {
            onException?.Invoke($"CPLLCSDKDeviceCover::update() : '{DEVICE().Name}' : EXCEPTION : ", e);
         }
      }

      /// <summary>
      /// Does nothing while unlicensed. IsEnabled and IsAvailable both follow isAvailable. When the
      /// device is unavailable it returns before touching the error or entry state, so those keep
      /// their last values. Otherwise it clears the error and maps isMoving/isOn to an entry state,
      /// a state code and the event to raise.
      /// </summary>
      public void Update()
      {
         onConsole?.Invoke($"CPLLCSDKDeviceCover::Update() : '{DEVICE().Name}' : Category={DEVICE().Category}, isLicensed={OWNER().isLicensed}, isOn={DEVICE().isOn}, isMoving={DEVICE().isMoving}, isAvailable={DEVICE().isAvailable}");
         if (!OWNER().isLicensed) return;

         try
         {
            OWNER().Properties[SOLNOTECDefinition.PropertyIsEnabled].Value = DEVICE().isAvailable;
            OWNER().Properties[SOLNOTECDefinition.PropertyIsAvailable].Value = DEVICE().isAvailable;
            if (DEVICE().isAvailable == false) return;
            OWNER().Properties[SOLNOTECDefinition.PropertyEntryError].Value = null;

            int state;
            string eventName;
            // Mapping: moving toward closed gives Closing/2, moving toward open gives Opening/3,
            // still and closed gives Closed/1, still and open gives Open/4.
            if (DEVICE().isMoving)
            {
               if (DEVICE().isOn == true)
               {
                  OWNER().Properties[SOLNOTECDefinition.PropertyCoverEntryState].Value = EntryState.Closing;
                  state = 2;
                  eventName = SOLNOTECDefinition.EventClosing;
               }
               else
               {
                  OWNER().Properties[SOLNOTECDefinition.PropertyCoverEntryState].Value = EntryState.Opening;
                  state = 3;
                  eventName = SOLNOTECDefinition.EventOpening;
               }
            }
            else
            {
               if (DEVICE().isOn == true)
               {
                  OWNER().Properties[SOLNOTECDefinition.PropertyCoverEntryState].Value = EntryState.Closed;
                  state = 1;
                  eventName = SOLNOTECDefinition.EventClosed;
               }
               else
               {
                  OWNER().Properties[SOLNOTECDefinition.PropertyCoverEntryState].Value = EntryState.Open;
                  state = 4;
                  eventName = SOLNOTECDefinition.EventOpened;
               }
            }
            __CheckAndRaiseEvent(state, eventName);
         }
         catch (Exception e)
         {
            onException?.Invoke($"CPLLCSDKDeviceCover::Update() : '{DEVICE().Name}' : EXCEPTION : ", e);
         }
      }

      #endregion


      #region Working Functions  

      /// <summary>
      /// Toggle inverts the current target: isOn=true (closed) sends false, which opens.
      /// </summary>
      void __UIToggle(string actionId, IDictionary<string, DriverEntityValue> args)
      {
         __MovProcess(!DEVICE().isOn);
      }

      void __UIClose(string actionId, IDictionary<string, DriverEntityValue> args)
      {
         __MovProcess(true);
      }

      void __UIOpen(string actionId, IDictionary<string, DriverEntityValue> args)
      {
         __MovProcess(false);
      }

      #endregion

   } // END class
} // END Namespace
