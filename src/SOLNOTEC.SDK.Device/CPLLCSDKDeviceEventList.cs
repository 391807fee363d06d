/*
 * Exposes a configurable list of numbered events for the owning driver. Each slot 1..Number gets a
 * text definition attribute, and a slot becomes a registered event only when its definition is
 * non-empty. The establish* methods build attributes, properties, actions and events.
 * RetrieveAttributes loads the slot texts, icon and last raised event, and Link wires the optional
 * enable/disable extension and the screen before initializing the UI. trigger fires an event by
 * number or by a parsed list of numbers, saves its label as the last raised event and refreshes
 * the UI properties.
 */
#region Enumerations and Constants

using System;
using System.Collections.Generic;
using System.Linq;

using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;

using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Definitions;
using SOLNOTEC.SDK.Extension;
using SOLNOTEC.Support;

#endregion


namespace SOLNOTEC.SDK.Device
{
   /// <summary>
   /// Slot i is kept at EventMap index i-1 everywhere in this class.
   /// </summary>
   public class CPLLCSDKDeviceEventList : ICPLLCDevice, ICPLLCDeviceExtension, IDisposable
   {
      /// <summary>
      /// Default slot count used when the constructor gets no number.
      /// </summary>
      public const int cMaximum = 20;

      #region Constructor

      /// <summary>
      /// Clamps number to 1..99 (0 becomes 1, 150 becomes 99, 20 stays 20) and sizes the slot map
      /// to match. The enable/disable extension is created only when settings ask for it. The
      /// screen is always created, and Link uses it without a null check.
      /// </summary>
      public CPLLCSDKDeviceEventList(ICPLLCOwner owner, SOLNOTECBaseDevice device, int number = cMaximum)
      {
         try
         {
            DEVICE(device);
            OWNER(owner);
            SETTINGS(owner.Settings);
            Number = Math.Max(1, Math.Min(99, number));
            EventMap(new string[Number]);

            if (SETTINGS().hasEnableDisable)
            {
               // This Extension comes for free
               EnableDisable(new CPLLCSDKExtensionUIEnableDisable(OWNER(), "Enabled", 0));
            }

            // Save the root node so we can access it later
            Screen(new CPLLCSDKExtensionUIScreen(OWNER(), DEVICE(), SETTINGS(), 10));
         }
         catch (Exception e)
         {
            onException?.Invoke($"CPLLCSDKDeviceEventList::{DEVICE()?.Name} : Constructor : EXCEPTION : ", e);
         }
      }

      #endregion


      #region Callbacks

      /// <summary>
      /// Same gate as the cover device: null when the owner exists and is not testing, otherwise
      /// the stored delegate.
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

      public Action<string, Exception> onException;
      /// <summary>
      /// Optional hook run inside establishAttributes after the built-in attributes and before
      /// endExtension, so extra attributes join the same extension.
      /// </summary>
      public Action addAttributes;
      /// <summary>
      /// Raised after a successful trigger with the slot number and its definition text.
      /// </summary>
      public Action<int, string> onEventRaised;

      #endregion

      #region Variables

      Action<string> __console;
      SOLNOTECBaseDevice __DEVICE;
      ICPLLCOwner __OWNER;
      CPLLCSDKDeviceSettings __SETTINGS;
      CPLLCSDKExtensionUIScreen __Screen;
      CPLLCSDKExtensionUIEnableDisable __EnableDisable;
      /// <summary>
      /// Slot definitions; entries stay null until RetrieveAttributes fills them.
      /// </summary>
      string[] __eventMap;
      /// <summary>
      /// Icon text written to the change-icon property; RetrieveAttributes loads it, falling back
      /// to iconClose.
      /// </summary>
      string __uiChange = string.Empty;

      /// <summary>
      /// Label of the last fired event, written through storeSaved by trigger and read back in
      /// RetrieveAttributes; empty means nothing has fired.
      /// </summary>
      string __last = string.Empty;
      public int Number { get; private set; }
      public string Last => __last;
      internal SOLNOTECBaseDevice DEVICE()
      {
         return __DEVICE;
      }
      internal void DEVICE(SOLNOTECBaseDevice o)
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
      CPLLCSDKExtensionUIScreen Screen()
      {
         return __Screen;
      }
      void Screen(CPLLCSDKExtensionUIScreen b)
      {
         __Screen = b;
      }

      CPLLCSDKExtensionUIEnableDisable EnableDisable()
      {
         return __EnableDisable;
      }
      void EnableDisable(CPLLCSDKExtensionUIEnableDisable b)
      {
         __EnableDisable = b;
      }
      string UIChangeBoth
      {
         get { return __uiChange; }
         set { __uiChange = value; }
      }
      string[] EventMap()
      {
         return __eventMap;
      }
      void EventMap(string[] b)
      {
         __eventMap = b;
      }

      #endregion


      #region Overrides

      /// <summary>
      /// Disposes whichever extensions exist; the enable/disable one may be null.
      /// </summary>
      public void Dispose()
      {
         EnableDisable()?.Dispose();
         Screen()?.Dispose();
      }

      /// <summary>
      /// Hands the stored console field itself to the extensions, not the gated getter, and chains
      /// onException to them. Without the enable/disable extension the UI is shown as enabled. The
      /// UI is then initialized, and updateUI runs; once initialization has happened it has nothing
      /// further to do.
      /// </summary>
      public void Link()
      {
         try
         {
            onConsole?.Invoke($"CPLLCSDKDeviceEventList::{DEVICE().Name}::Link() : isTesting={SETTINGS().isTesting}");

            if (EnableDisable() != null)
            {
               EnableDisable().onConsole = __console;
               EnableDisable().onException += onException;
               EnableDisable().onValueChanged += __EnableDisableChanged;
            }
            else
            {
               enableDisableUI(true);
            }

            Screen().onConsole = __console;
            Screen().onException += onException;

            // Put the UI in the clear
            updateUIInitialize();

            // Set the starting conditions
            updateUI();
         }
         catch (Exception e)
         {
            onException?.Invoke($"CPLLCSDKDeviceEventList::{DEVICE()?.Name} : Link() : EXCEPTION : ", e);
         }
      }

      public void licenseStateChanged(bool state)
      {
         onConsole?.Invoke($"CPLLCSDKDeviceEventList::{DEVICE().Name}::licenseStateChanged(state={state})");

         OWNER().Properties[SOLNOTECDefinition.PropertyIsEnabled].Value = state;
      }

      /// <summary>
      /// Builds the key shared by a slot's attribute and its event, zero-padded to two digits: 3
      /// gives events.03.trigger.number and 42 gives events.42.trigger.number.
      /// </summary>
      static string __attrEventName(int num)
      {
         return $"events.{num:00}.trigger.number";
      }

      /// <summary>
      /// Adds the icon attribute, one string attribute per slot, the saved last-event value, the
      /// enable/disable attributes and any caller attributes between beginExtension and
      /// endExtension. Errors go to onException.
      /// </summary>
      public void establishAttributes(DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func)
      {
         try
         {
            onConsole?.Invoke($"CPLLCSDKDeviceEventList::{DEVICE().Name}::establishAttributes() : OWNER().isTesting={OWNER().isTesting}, Number={Number}");
            OWNER().beginExtension(true, false);

            // This needs to be first
            Screen().establishAttributes();
            OWNER().nd.addString(SOLNOTECDefinition.AttributeIconFilename, SOLNOTECDefinition.LabelAttrIconClose, SOLNOTECDefinition.PlaceHolderAttrIconClose, SETTINGS().iconClose, false, false);

            // Add the rest of the needed components
            for (int i = 1; i <= Number; i++)
            {
               OWNER().nd.addString($"{__attrEventName(i)}", $"Event '{i}'", $"EVENT #{i} definition...", string.Empty, false, false);
            }
            // Saved value for the last raised event label, written by trigger and read in
            // RetrieveAttributes.
            OWNER().nd.addSaved<string>(SOLNOTECDefinition.SavedLastRaisedEvent, string.Empty);

            EnableDisable()?.establishAttributes();

            addAttributes?.Invoke();

            OWNER().endExtension(func);
         }
         catch (Exception e)
         {
            onException?.Invoke($"CPLLCSDKDeviceEventList::{DEVICE()?.Name} : establishAttributes() : EXCEPTION : ", e);
         }
      }

      /// <summary>
      /// Must run before establishEvents, which registers only slots whose map entry is non-empty.
      /// Blank icon text falls back to iconClose. Slot texts are trimmed, and null becomes empty.
      /// The enable/disable UI then follows the extension's stored state, or shows enabled when
      /// there is no extension.
      /// </summary>
      public void RetrieveAttributes()
      {
         onConsole?.Invoke($"CPLLCSDKDeviceEventList::{DEVICE().Name}::RetrieveAttributes()");
         Screen()?.retrieveAttributes();

         UIChangeBoth = OWNER().nd.getString(SOLNOTECDefinition.AttributeIconFilename);
         if (string.IsNullOrWhiteSpace(UIChangeBoth))
         {
            UIChangeBoth = SETTINGS().iconClose;
         }

         // Get all of the attribute values
         for (int i = 1; i <= Number; i++)
         {
            EventMap()[i - 1] = (OWNER().nd.getString($"{__attrEventName(i)}") ?? string.Empty).Trim();
         }
         __last = OWNER().nd.getSaved<string>(SOLNOTECDefinition.SavedLastRaisedEvent, string.Empty) ?? string.Empty;

         EnableDisable()?.retrieveAttributes();
         if (EnableDisable() != null)
         {
            enableDisableUI(EnableDisable().State);
         }
         else
         {
            enableDisableUI(true);
         }
      }

      /// <summary>
      /// Creates the base UI and main properties, sets IsEnabled to true, and adds the six string
      /// properties later written by enableDisableUI and __customizeUI.
      /// </summary>
      public void establishProperties()
      {
         try
         {
            onConsole?.Invoke($"CPLLCSDKDeviceEventList::establishProperties() : '{DEVICE()?.Name}'");
            OWNER().Base.establishPropertiesUI();
            OWNER().Base.establishPropertiesMain();
            OWNER().Properties[SOLNOTECDefinition.PropertyIsEnabled] = new SOLNOTECProperty<bool>(OWNER(), SOLNOTECDefinition.PropertyIsEnabled) { Value = true };
            foreach (string name in new[] { SOLNOTECDefinition.PropertyChangeMainIcon, SOLNOTECDefinition.PropertyChangeMainFooter, SOLNOTECDefinition.PropertyChangeIcon, SOLNOTECDefinition.PropertyChangeText, SOLNOTECDefinition.PropertyChangeLabel, SOLNOTECDefinition.PropertyChangeSensorLabel })
               OWNER().Properties[name] = new SOLNOTECProperty<string>(OWNER(), name);

            EnableDisable()?.establishProperties();
         }
         catch (Exception e)
         {
            onException?.Invoke($"CPLLCSDKDeviceEventList::{DEVICE()?.Name} : establishProperties() : EXCEPTION : ", e);
         }
      }

      public void establishActions()
      {
         onConsole?.Invoke($"CPLLCSDKDeviceEventList::establishActions() : '{DEVICE()?.Name}'");

         // Get also the Enable/Disable actions
         EnableDisable()?.establishActions();

         // UI Actions
         SOLNOTECAction.UI(OWNER(), SOLNOTECDefinition.ActionChanges).onExecuted += __UIChanges;
      }

      /// <summary>
      /// Each slot's event is removed, then re-registered only when its definition is non-empty.
      /// Clearing a slot's text and running this again drops its event, and trigger on that slot
      /// then returns false.
      /// </summary>
      public void establishEvents()
      {
         try
         {
            onConsole?.Invoke($"CPLLCSDKDeviceEventList::establishEvents() : '{DEVICE()?.Name}'");

            // Also get the Enable/Disable
            EnableDisable()?.establishEvents();

            // Get all of the events
            for (int i = 1; i <= Number; i++)
            {
               string eName = __attrEventName(i);

               SOLNOTECEvent.Remove(OWNER(), eName);
               if (!string.IsNullOrEmpty(EventMap()[i - 1]))
               {
                  OWNER().Events[eName] = new SOLNOTECEvent(OWNER(), eName, _eventLabel(i), true);
               }
            }
         }
         catch (Exception e)
         {
            onException?.Invoke($"CPLLCSDKDeviceEventList::{DEVICE()?.Name} : establishEvents() : EXCEPTION : ", e);
         }
      }

      /// <summary>
      /// Builds the label used for events and Last, e.g. slot 3 with definition Door gives: Event
      /// #3 : 'Door'.
      /// </summary>
      string _eventLabel(int index)
      {
         return $"Event #{index} : '{EventMap()[index - 1]}'";
      }

      /// <summary>
      /// Returns true only when an event was fired. It checks, in order, the range 1..Number, the
      /// license, that the owner is enabled and that the event is registered. On success the label
      /// becomes Last and is saved, the UI text shows it, and onEventRaised gets the index and
      /// definition. Exceptions are reported and give false.
      /// </summary>
      public bool trigger(int index)
      {
         onConsole?.Invoke($"CPLLCSDKDeviceEventList::{DEVICE().Name}::event({index}) : isLicensed={OWNER().isLicensed}, isEnabled={OWNER().isEnabled}");

         try
         {
            if ((index < 1) || (index > Number)) return false;

            // If we are not licensed or not Enabled : exit
            if (!OWNER().isLicensed) return false;
            if (!OWNER().isEnabled) return false;

            // Ensure there is an event established
            string eName = __attrEventName(index);
            if (!OWNER().Events.ContainsKey(eName)) return false;

            // Trigger
            OWNER().Events[eName].Trigger();
            __last = _eventLabel(index);
            OWNER().nd.storeSaved<string>(SOLNOTECDefinition.SavedLastRaisedEvent, Last);

            // Update the Screen() as well
            __customizeUI();

            // Notify whoever needs it
            onEventRaised?.Invoke(index, EventMap()[index - 1]);

            return true;
         }
         catch (Exception e)
         {
            onException?.Invoke($"CPLLCSDKDeviceEventList::{DEVICE()?.Name}::event({index}) : EXCEPTION : ", e);
         }
         return false;
      }

      /// <summary>
      /// Fires each number parsed from the text, in order, and returns how many succeeded. A null
      /// parse result counts as an empty list and gives 0, and a number listed twice is tried
      /// twice.
      /// </summary>
      public int trigger(string events)
      {
         onConsole?.Invoke($"CPLLCSDKDeviceEventList::{DEVICE()?.Name}::trigger({events})");
         int result = 0;
         var triggerList = SOLNOTECString.toEvents(events) ?? new List<int>();
         foreach (var evt in triggerList)
         {
            if (trigger(evt)) result++;
         }
         return result;
      }

      /// <summary>
      /// Pushes the icon, last-event text and title into the UI properties; exceptions are
      /// reported, not thrown.
      /// </summary>
      public void handleInitialization()
      {
         try
         {
            onConsole?.Invoke($"CPLLCSDKDeviceEventList::handleInitialization() : '{DEVICE().Name}' : Set Initial Values");

            // Set the starting values
            __customizeUI();
         }
         catch (Exception e)
         {
            onException?.Invoke($"CPLLCSDKDeviceEventList::{DEVICE().Name}::handleInitialization() : EXCEPTION : ", e);
         }
      }

      /// <summary>
      /// Shows the last raised event label in the text and label properties, falling back to
      /// uiTitle while nothing has fired; the sensor label always shows uiTitle. The four writes
      /// are grouped in one batched update.
      /// </summary>
      void __customizeUI()
      {
         string lastState = string.IsNullOrEmpty(Last) ? SETTINGS().uiTitle : Last;      // Last State updated

         onConsole?.Invoke($"CPLLCSDKDeviceEventList::{DEVICE().Name}::__customizeUI() : UIChangeBoth='{UIChangeBoth}', Last='{lastState}'");
         using (OWNER().Base.PropertyChangeTracker.StartBatchedUpdate())
         {
            OWNER().Properties[SOLNOTECDefinition.PropertyChangeIcon].Value = UIChangeBoth;
            OWNER().Properties[SOLNOTECDefinition.PropertyChangeText].Value = lastState;
            OWNER().Properties[SOLNOTECDefinition.PropertyChangeLabel].Value = lastState;
            OWNER().Properties[SOLNOTECDefinition.PropertyChangeSensorLabel].Value = SETTINGS().uiTitle;
         }
      }

      /// <summary>
      /// Disabled: disabled markup, a bold Disabled footer, and text and label set to Disabled.
      /// Enabled: enabled markup, empty footer and text, then __customizeUI at once replaces the
      /// text and label with the last event or the title.
      /// </summary>
      public void enableDisableUI(bool state)
      {
         onConsole?.Invoke($"CPLLCSDKDeviceEventList::{DEVICE().Name}::enableDisableUI({state})");

         string ui = state ? this.__iconXA() : this.__iconXB();
         string footer = state ? string.Empty : "<b>Disabled</b>";
         string text = state ? string.Empty : "Disabled";

         using (OWNER().Base.PropertyChangeTracker.StartBatchedUpdate())
         {
            OWNER().Properties[SOLNOTECDefinition.PropertyChangeMainIcon].Value = ui;
            OWNER().Properties[SOLNOTECDefinition.PropertyChangeMainFooter].Value = footer;
            OWNER().Properties[SOLNOTECDefinition.PropertyChangeText].Value = text;
            OWNER().Properties[SOLNOTECDefinition.PropertyChangeLabel].Value = text;
         }

         // Update the screen
         if (state) __customizeUI();
      }

      /// <summary>
      /// Markup used when enabled; it differs from __iconXB only in the two extra true arguments
      /// passed to uiHeader.
      /// </summary>
      string __iconXA()
      {
         onConsole?.Invoke($"CPLLCSDKDeviceEventList::{DEVICE()?.Name}::__iconXA() : hasHome={SETTINGS().hasHome}, hasRoom={SETTINGS().hasRoom}");
         string result;
         result = CPLLCSDKUIX.uiHeader(SETTINGS().hasHome, SETTINGS().hasRoom, true, true);
         result += CPLLCSDKUIX.uiPageBegin("menu");
         result += CPLLCSDKUIX.uiPageEnd();

         result += CPLLCSDKUIX.uiFooter(string.Empty);
         return result;
      }

      string __iconXB()
      {
         onConsole?.Invoke($"CPLLCSDKDeviceEventList::{DEVICE()?.Name}::__iconXB()");
         string result;
         result = CPLLCSDKUIX.uiHeader(SETTINGS().hasHome, SETTINGS().hasRoom);
         result += CPLLCSDKUIX.uiPageBegin("menu");
         result += CPLLCSDKUIX.uiPageEnd();

         result += CPLLCSDKUIX.uiFooter(string.Empty);
         return result;
      }

      /// <summary>
      /// Refresh entry point that defers to updateUI.
      /// </summary>
      public void update()
      {
         onConsole?.Invoke($"CPLLCSDKDeviceEventList::{DEVICE().Name}::update()");

         // Continue with the actual update call
         updateUI();
      }

      /// <summary>
      /// Sets isInitialized at the end, and that flag is what stops updateUI from calling this
      /// again.
      /// </summary>
      public void updateUIInitialize()
      {
         // Clear out UI : Happens only once
         onConsole?.Invoke($"CPLLCSDKDeviceEventList::{DEVICE().Name}::updateUIInitialize() : SETTINGS().uiTitle='{SETTINGS().uiTitle}'");
         using (OWNER().Base.PropertyChangeTracker.StartBatchedUpdate())
         {
            OWNER().Properties[SOLNOTECDefinition.PropertyChangeSensorLabel].Value = SETTINGS().uiTitle;

            EnableDisable()?.initializeUI();
         }

         // Initialize stuff
         __customizeUI();
         OWNER().isInitialized = true;
      }

      /// <summary>
      /// Skips when the base reports an error, the owner is still initializing or is unlicensed;
      /// otherwise it only runs the one-time initialization if that has not happened yet.
      /// </summary>
      public void updateUI()
      {
         onConsole?.Invoke($"CPLLCSDKDeviceEventList::{DEVICE().Name}::updateUI() : hasError={OWNER().Base._hasError}, initializing={OWNER().initializing}, isLicensed={OWNER().isLicensed}, isEnabled={OWNER().isEnabled}");

         // Do nothing on any of these conditions
         if (OWNER().Base._hasError || OWNER().initializing || !OWNER().isLicensed) return;

         // Make sure to Initialize UI
         if (OWNER().isInitialized == false)
         {
            updateUIInitialize();
         }

         // Done
      }

      #endregion

      #region Working Functions   

      /// <summary>
      /// Called by the enable/disable extension when its value changes; redraws the enabled or
      /// disabled UI.
      /// </summary>
      void __EnableDisableChanged(bool state)
      {
         onConsole?.Invoke($"CPLLCSDKDeviceEventList::{DEVICE().Name}::__EnableDisableChanged() : state='{state}'");
         enableDisableUI(state);
      }

      void __UIChanges(string actionId, IDictionary<string, DriverEntityValue> args)
      {
         onConsole?.Invoke($"CPLLCSDKDeviceEventList::{DEVICE().Name}::__UIChanges() : ");
      }

      #endregion

   } // END class
} // END Namespace
