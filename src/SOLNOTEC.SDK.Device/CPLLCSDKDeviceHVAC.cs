/*
 * Adapts an HVAC device to the entity-model driver by combining screen, PIN, HVAC and optional
 * enable/disable UI parts, all sharing the owner's settings and properties. The owner builds it,
 * calls Link to connect the parts' console, exception and value events back here, then calls the
 * establish and retrieve methods to declare attributes, properties, actions and events. update and
 * updateUI refresh the parts only once the owner is licensed, error-free and done initializing,
 * running a one-time initialization first. enableDisableUI swaps the Dynamic-UI markup between a
 * full page and an empty one. Relays passed to setRelays become owner actions, including a timed
 * strike that tracks one timer per relay in a shared, locked dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Crestron.SimplSharp;
using Crestron.SimplSharp.Reflection;

using Newtonsoft.Json.Linq;

using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;

using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;
using SOLNOTEC.SDK.Extension;

namespace SOLNOTEC.SDK.Device
{
	/// <summary>
	/// Holds the device, its owner and the owner's settings object, which every UI part and action
	/// reads; Dispose releases the UI parts and any pending strike timers.
	/// </summary>
	public class CPLLCSDKDeviceHVAC : ICPLLCDevice, ICPLLCDeviceExtension, IDisposable
	{
		internal CPLLCHVACDevice device;
		internal ICPLLCOwner owner;
		internal CPLLCSDKDeviceSettings settings;

		private CPLLCSDKExtensionUIScreen UIDevice;
		private CPLLCSDKExtensionUIPrompts UIAlerts;
		private CPLLCSDKExtensionUIEnableDisable UISystem;
		private CPLLCSDKExtensionUIPinCode UIPin;
		private CPLLCSDKExtensionUIHVAC UIHVAC;

		/// <summary>
		/// Replaced as a whole by setRelays; a relay's index in this list is the key for its strike
		/// timer.
		/// </summary>
		private List<SOLNOTECRelayDevice> relays = new List<SOLNOTECRelayDevice>();
		/// <summary>
		/// Keyed by relay index and locked on itself, because strike timer callbacks remove their
		/// own entries from another thread.
		/// </summary>
		private readonly Dictionary<Int32, SOLNOTECTimer> timers = new Dictionary<Int32, SOLNOTECTimer>();

		private bool hvacON;
		private long lastTapTime;
		private SOLNOTECTimer tapTimer;
		

		//
		// CONSTRUCTOR
		//
		public CPLLCSDKDeviceHVAC(ICPLLCOwner owner, CPLLCHVACDevice device)
		{
			try
			{
				this.device = device;
				this.owner = owner;
				this.settings = owner.Settings;

				//
				// Create UI Objects
				//
				if (this.settings.hasEnableDisable == true)
				{
					// UISystem exists only when hasEnableDisable is set; all other uses null-check
					// it, and without it Link enables the UI right away.
					this.UISystem = new CPLLCSDKExtensionUIEnableDisable(this.owner, "Enable", 0);
				}
				this.UIDevice = new CPLLCSDKExtensionUIScreen(this.owner, this.device, this.settings, 10);
				this.UIPin = new CPLLCSDKExtensionUIPinCode(this.owner, this.device, this.settings, 20);
				this.UIHVAC = new CPLLCSDKExtensionUIHVAC(this.owner, this.device, this.settings, 100);
			}
			catch (Exception e)
			{
				this.onException?.Invoke("CPLLCSDKDeviceHVAC(" + this.device.Name + "): Exception!!", e);
			}
		}


		/// <summary>
		/// The handler is withheld only when the owner reports isTesting as false; with a null
		/// owner the comparison is null != false, so the handler is still returned.
		/// </summary>
		public Action<String> onConsole
		{
			get { return this.owner?.isTesting != false ? this._onConsole : null; }
			set { this._onConsole = value; }
		}
		/// <summary>
		/// Raw handler, handed directly to the UI parts in Link, so they get it without the
		/// isTesting filter of onConsole.
		/// </summary>
		internal Action<String> _onConsole;
		public Action<String, Exception> onException;
		/// <summary>
		/// Invoked by establishAttributes after the UI parts add theirs and before endExtension, so
		/// extra attributes land in the same extension block.
		/// </summary>
		public Action addAttributes;


		#region Constructor and Destructor

		/// <summary>
		/// Timers are disposed and cleared under the same lock their callbacks take, so no callback
		/// can change the dictionary while it is being enumerated.
		/// </summary>
		public void Dispose()
		{
			this.UISystem?.Dispose();
			this.UIDevice?.Dispose();
			this.UIAlerts?.Dispose();
			this.UIPin?.Dispose();
			this.UIHVAC?.Dispose();

			lock (this.timers)
			{
				foreach (var t in this.timers.Values) t.Dispose();
				this.timers.Clear();
			}
		}

		#endregion // Constructor and Destructor


		#region Link Method and Event Handlers

		public void Link()
		{
			try
			{
				this.onConsole?.Invoke(string.Format("{0}({1}).Link(testing:{2}, hasEnableDisable:{3})", "CPLLCSDKDeviceHVAC", this.device.Name, this.settings.isTesting, this.UISystem));

				// Without UISystem the UI is enabled immediately; enableDisableUI casts the
				// Dynamic-UI properties, so it relies on establishProperties having created them.
				if (this.UISystem != null)
				{
					// The parts receive _onConsole rather than the filtered onConsole property.
					this.UISystem.onConsole = _onConsole;
					this.UISystem.onException += this.onException;
					this.UISystem.onValueChanged += this.UISystemValueChanged;
				}
				else
				{
					//
					// No system use, so we enable everything
					//
					this.enableDisableUI(true);
				}

				this.UIDevice.onConsole = this._onConsole;
				this.UIDevice.onException += this.onException;

				this.UIPin.onConsole = _onConsole;
				this.UIPin.onException += this.onException;
				this.UIPin.Link(settings.isTesting);
				this.UIPin.onPinLocked += this.UIPinLocked;
				this.UIPin.onPinUnLocked += this.UIPinUnLocked;

				this.UIHVAC.onConsole = this._onConsole;
				this.UIHVAC.onException += this.onException;
				this.UIHVAC.onButtonPressed += this.UIHVACButtonPressed;
				this.UIHVAC.onStateChanged += this.UIHVACStateChange;
				this.UIHVAC.Link(settings.isTesting);
			}
			catch (Exception e)
			{
				this.onException?.Invoke("CPLLCSDKDeviceHVAC(" + this.device.Name + ").Link(): Exception caught!", e);
			}
		}

		#endregion


		#region OverRiding Entity Model Methods

		/// <summary>
		/// Relies on the "Licensed" property created in establishProperties.
		/// </summary>
		public void licenseStateChanged(bool state)
		{
			((SOLNOTECProperty<Boolean>)this.owner.Properties["Licensed"]).Value = state;
		}


		/// <summary>
		/// Every attribute is added between beginExtension and endExtension(func), and only
		/// endExtension receives func, so this order must hold.
		/// </summary>
		public void establishAttributes(DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func)
		{
			try
			{
				this.onConsole?.Invoke(string.Format("{0}({1}).establishAttributes() - Testing:{2} - hasUi:{3}", "CPLLCSDKDeviceHVAC", this.device.Name, this.owner.isTesting, this.settings.hasUi));

				this.owner.beginExtension(true, false);

				this.UIDevice.establishAttributes();
				this.UIPin.establishAttributes();
				this.UIHVAC.establishAttributes();
				this.UISystem?.establishAttributes();

				this.addAttributes?.Invoke();

				this.owner.endExtension(func);
			}
			catch (Exception e)
			{
				this.onException?.Invoke("CPLLCSDKDeviceHVAC(" + this.device.Name + "): Exception!!", e);
			}
		}


		/// <summary>
		/// The PIN part is read first so settings.hasPin is current before enableDisableUI builds
		/// markup that includes the hasPin flag.
		/// </summary>
		public void RetrieveAttributes()
		{
			this.onConsole?.Invoke("CPLLCSDKDeviceHVAC(" + this.device.Name + "): RetrieveAttributes");

			this.UIPin?.retrieveAttributes();
			// Comparing with true turns a missing UIPin (null) into false.
			this.settings.hasPin = this.UIPin?.hasPinCode == true;

			this.UIDevice?.retrieveAttributes();
			this.UIHVAC.retrieveAttributes();
			this.UISystem?.retrieveAttributes();

			//
			// we are disabled via the UISystem then change Enable / Disable state
			//
			if (this.UISystem != null)
			{
				this.enableDisableUI(this.UISystem.State);
			}
		}


		public void establishProperties()
		{
			try
			{
				this.onConsole?.Invoke("CPLLCSDKDeviceHVAC(" + this.device.Name + ").establishProperties()");

				this.owner.Base.establishPropertiesUI();
				this.owner.Base.establishPropertiesMain();

				this.owner.Properties["Licensed"] = new SOLNOTECProperty<bool>(this.owner, "Licensed", null, null, null, null, false, true) { Value = true };
				// These names are the ones enableDisableUI, UIHVACStateChange, UIPinUnLocked and
				// updateUIInitialize cast to SOLNOTECProperty<String>; a missing one makes those
				// casts fail.
				foreach (String name in new[] { "Dynamic-UI", "Dynamic-UI-Panel", "Header-Icon", "Dynamic-UI-Header", "Hvac-Ui", "Cover-Type" })
					this.owner.Properties[name] = new SOLNOTECProperty<String>(this.owner, name, null, null, null, null, false, true);

				this.UISystem?.establishProperties();
				this.UIPin?.establishProperties();
				this.UIHVAC?.establishProperties();
			}
			catch (Exception e)
			{
				this.onException?.Invoke("CPLLCSDKDeviceHVAC(" + this.device.Name + ").establishProperties()", e);
			}
		}


		#endregion // OverRiding Entity Model Methods


		#region Methods and Event Handlers

		/// <summary>
		/// UI part actions come first; deviceActions then rebuilds the relay actions from the
		/// current relay list.
		/// </summary>
		public void establishActions()
		{
			this.onConsole?.Invoke("CPLLCSDKDeviceHVAC(" + this.device.Name + ").establishActions()");

			this.UISystem?.establishActions();
			this.UIPin?.establishActions();
			this.UIHVAC?.establishActions();

			this.deviceActions();
		}


		public void setRelays(IEnumerable<SOLNOTECRelayDevice> relays)
		{
			this.onConsole?.Invoke("CPLLCSDKDeviceHVAC(" + this.device.Name + ").setRelays()");

			// Null entries are dropped and a null sequence gives an empty list; the actions
			// reflect the new list only after deviceActions runs again.
			this.relays = relays?.Where(r => r != null).ToList() ?? new List<SOLNOTECRelayDevice>();
		}

		/// <summary>
		/// Old relay actions and the Relays property are always removed first, so with no relays or
		/// hasActions false the owner ends up with none.
		/// </summary>
		internal void deviceActions()
		{
			this.onConsole?.Invoke(string.Format("{0}({1}).deviceActions(count:{2})", "CPLLCSDKDeviceHVAC", this.device.Name, this.relays.Count));

			//
			// Remove old devices no longer required
			// Do not re-get these actions as we'll create them.
			//
			SOLNOTECAction.Remove(this.owner, "EnableRelay");
			SOLNOTECAction.Remove(this.owner, "DisableRelay");
			SOLNOTECAction.Remove(this.owner, "StrikeTime");

			if (this.owner.Properties.ContainsKey("Relays"))
			{
				this.owner.Properties["Relays"].Remove();
				this.owner.Properties.Remove("Relays");
			}

			//
			// Do we have any relays to control?
			//
			if (this.relays.Count == 0 || this.settings.hasActions == false) return;

			// Each relay's name is both value and label; with duplicate names the action handler
			// acts on the first relay with that name.
			List<DriverEntityAvailableValue> relays = new List<DriverEntityAvailableValue>();

			for (Int32 i = 0; i < this.relays.Count; i++)
			{
				relays.Add(CPLLCIO.CreateAvailableValue(this.relays[i].Name, this.relays[i].Name));
			}

			this.owner.Properties["Relays"] = new SOLNOTECProperty<IEnumerable<DriverEntityAvailableValue>>(this.owner, "Relays", null, null, null, null, false, true) { Value = relays };

			// Enable and Disable take no Seconds parameter, so their handlers are passed 0 and
			// ignore it.
			this.CreateAction("EnableRelay", "Enable Relay", false, (r, v) => r.setOn());
			this.CreateAction("DisableRelay", "Done Relay", false, (r, v) => r.setOff());
			this.CreateAction("StrikeTime", "Strike", true, this.doStrikeTime);
		}

		/// <summary>
		/// The Relay parameter takes its choices from the "Relays" property; a Seconds parameter is
		/// added only when hasSeconds is true.
		/// </summary>
		private void CreateAction(string methodName, string label, bool hasSeconds, Action<SOLNOTECRelayDevice, double> method)
		{
			this.onConsole?.Invoke("CPLLCSDKDeviceHVAC(" + this.device.Name + ").CreateAction(methodName:" + methodName);

			SOLNOTECAction action = new SOLNOTECAction(this.owner, methodName, label);
			action.AddParameter<string>("Relay", null, null, "Relays", false, false);
			if (hasSeconds == true) action.AddParameter<double>("Seconds", null, null, null, false, false);
			action.Create(true);
			// The relay is looked up by name when the action runs, so a name no longer in the
			// current list does nothing.
			action.onExecuted += (actionId, args) =>
			{
				String relayName = SOLNOTECAction.getString(args, "Relay");
				SOLNOTECRelayDevice relay = this.relays.FirstOrDefault(r => r.Name == relayName);
				if (relay == null) return;     // not in the current relay list

				//
				// Do  the work
				//
				method(relay, hasSeconds == true ? SOLNOTECAction.getDouble(args, "Seconds") : 0);
			};

			//
			// Add it too out action dictionary
			//
			this.owner.Actions[methodName] = action;
		}

		/// <summary>
		/// Seconds of zero or less return before the relay is touched. Example: a 5 s strike on the
		/// relay at index 1 while its earlier timer is pending disposes that timer, turns the relay
		/// on, and stores a new 5 s timer under key 1; when it fires the relay turns off and key 1
		/// is removed.
		/// </summary>
		private void doStrikeTime(SOLNOTECRelayDevice relay, double seconds)
		{
            this.onConsole?.Invoke(string.Format("{0}({1}).doStrikeTime(relay:{2} - seconds:{3}", "CPLLCSDKDeviceHVAC", this.device.Name, relay.Name, seconds));

			if(seconds <= 0)
            {
				return;
            }

            //
            // Find relay id
            //
            Int32 id = this.relays.IndexOf(relay);

			lock(this.timers)
            {
				//
				// if timer currently running for this relay then kill it
				//
				SOLNOTECTimer t;
				if(this.timers.TryGetValue(id, out t) == true)
                {
					t.Dispose();
                }

				//
				// now set the relay and create a new timer callback to correctly turn of relay
				//
				relay.setOn();
				// The callback captures id and relay, so it switches off the same relay even if
				// the list is later replaced.
				this.timers[id] = new SOLNOTECTimer(() =>
				{
					//
					// turn off relay
					//
					relay.setOff();

					//
					// destory this timer
					//
					lock (this.timers)
					{
						SOLNOTECTimer done;
						if (this.timers.TryGetValue(id, out done) == true) { done.Dispose(); this.timers.Remove(id); }
					}
				}, seconds);
            }
        }

		/// <summary>
		/// UISystem and UIPin events are always set up; HVAC events only when settings.hasEvents is
		/// true.
		/// </summary>
		public void establishEvents()
		{
			this.onConsole?.Invoke("CPLLCSDKDeviceHVAC(" + this.device.Name + ").establishEvents()");

			this.UISystem?.establishEvents();
			this.UIPin?.establishEvents();

            //
            // if we have device buttons to set
            //
			if (this.settings.hasEvents == false) return;

			this.UIHVAC?.establishEvents();
		}


		/// <summary>
		/// Only logs; failures are passed to onException.
		/// </summary>
		public void handleInitialization()
		{
			try
			{
				this.onConsole?.Invoke("CPLLCSDKDeviceHVAC(" + this.device.Name + ").handleInitialization()");
			}
			catch (Exception e)
			{
				this.onException?.Invoke("CPLLCSDKDeviceHVAC(" + this.device.Name + ").handleInitialization()", e);
			}
		}


		/// <summary>
		/// True gives full markup, an empty panel value and UIHVAC.getFB() as header; false gives
		/// an empty page, panel "dynamic-ui" and header "default". The batch sends the four
		/// property changes together.
		/// </summary>
		public void enableDisableUI(bool state)
		{
			this.onConsole?.Invoke("CPLLCSDKDeviceHVAC(" + this.device.Name + ").enableDisableUI()");

			String dynamicUIString = state ? this.CreateDynamicUI() : this.CreateNoneDynamicUI();
			String dynamicUIPanel = state ? String.Empty : "dynamic-ui";
			String headerButton = state ? this.UIHVAC.getFB() : "default";

			using (this.owner.Base.PropertyChangeTracker.StartBatchedUpdate())
			{
				((SOLNOTECProperty<String>)this.owner.Properties["Dynamic-UI"]).Value = dynamicUIString;
				((SOLNOTECProperty<String>)this.owner.Properties["Dynamic-UI-Panel"]).Value = dynamicUIPanel;
				((SOLNOTECProperty<String>)this.owner.Properties["Header-Icon"]).Value = headerButton;
				((SOLNOTECProperty<String>)this.owner.Properties["Dynamic-UI-Header"]).Value = headerButton;
			}

			this.onConsole?.Invoke("CPLLCSDKDeviceHVAC.  Switching Dynamic UI" + dynamicUIString + "");
		}


		/// <summary>
		/// PIN markup is placed before the HVAC control group; a null part returns null, which
		/// StringBuilder.Append adds as nothing.
		/// </summary>
		private String CreateDynamicUI()
		{
			this.onConsole?.Invoke(string.Format("{0}({1}).CreateDynamicUI(hasHome:{2}, hasRoom:{3},hasClick:{4},hasTileOnly{5}, hasPin:{6}", "CPLLCSDKDeviceHVAC", this.device.Name, this.settings.hasHome, this.settings.hasRoom, this.settings.hasClick, this.settings.hasTileOnly, this.settings.hasPin));
			StringBuilder sb = new StringBuilder();

			sb.Append(CPLLCSDKUIX.uiHeader(this.settings.hasHome, this.settings.hasRoom, this.settings.hasClick, this.settings.hasTileOnly, this.settings.hasPin))
				.Append(CPLLCSDKUIX.uiPageBegin("Testing", true))
				.Append(this.UIPin?.createUI(15))
				.Append(CPLLCSDKUIX.uiControlGroupBegin("", 12))
				.Append(this.UIHVAC?.createUI(15))
				.Append(CPLLCSDKUIX.uiControlGroupEnd(12))
				.Append(CPLLCSDKUIX.uiPageEnd())
				.Append(CPLLCSDKUIX.uiFooter(String.Empty));

			return sb.ToString();
		}

		/// <summary>
		/// Uses only hasHome and hasRoom for the header and leaves the page empty.
		/// </summary>
		private string CreateNoneDynamicUI()
		{
			this.onConsole?.Invoke("CPLLCSDKDeviceHVAC(" + this.device.Name + ").CreateNoneDynamicUI()");

			return CPLLCSDKUIX.uiHeader(this.settings.hasHome, this.settings.hasRoom) + CPLLCSDKUIX.uiPageBegin("Testing", true) + CPLLCSDKUIX.uiPageEnd() + CPLLCSDKUIX.uiFooter(String.Empty);
		}


		public void update()
		{
			try
			{
				this.onConsole?.Invoke(string.Format("{0}({1}).update(isOn:{2})", "CPLLCSDKDeviceHVAC", this.device.Name, this.device.isOn));

				this.updateUI();
			}
			catch (Exception e)
			{
				this.onException?.Invoke("CPLLCSDKDeviceHVAC(" + this.device.Name + ").update()", e);
			}
		}


		/// <summary>
		/// Sets Cover-Type and initializes each part in one batch, then sets isInitialized so
		/// updateUI runs this once.
		/// </summary>
		public void updateUIInitialize()
		{
			this.onConsole?.Invoke("CPLLCSDKDeviceHVAC(" + this.device.Name + ").updateUIInitialize()");

			using (this.owner.Base.PropertyChangeTracker.StartBatchedUpdate())
			{
				//
				// We pass this through, this's the category button to select this as this type.
				//
				((SOLNOTECProperty<String>)this.owner.Properties["Cover-Type"]).Value = this.settings.coverType;

				this.UISystem?.initializeUI();
				this.UIPin?.initializeUI();
				this.UIHVAC?.initializeUI();
			}

			this.owner.isInitialized = true;
		}


		/// <summary>
		/// Returns with nothing changed while the base has an error, the owner is initializing, or
		/// it is unlicensed; the first pass after that runs updateUIInitialize.
		/// </summary>
		public void updateUI()
		{
			try
			{
				this.onConsole?.Invoke(string.Format("{0}(name:{1}).updateUI(hasError:{2}, initializing:{3}, licensed:{4}, enabled:{5}, isOn:{6}", "CPLLCSDKDeviceHVAC", this.device.Name, this.owner.Base._hasError, this.owner.initializing, this.owner.isLicensed, this.owner.isEnabled, this.device.isOn));

				//
				// system is initializing; still searching or no paasswords where found
				// If this is the case then just return
				//
				if (this.owner.Base._hasError == true || this.owner.initializing == true || this.owner.isLicensed == false) return;

				if (this.owner.isInitialized == false)
				{
					this.updateUIInitialize();
				}

				this.onConsole?.Invoke("CPLLCSDKDeviceHVAC(" + this.device.Name + ").updateUI()");

				// When settings.isDevice is true, device values are pulled into the HVAC part
				// before its UI is redrawn in the batch.
				if (this.settings.isDevice == true)
				{
					this.UIHVAC?.updateDeviceValues();
				}

				using (this.owner.Base.PropertyChangeTracker.StartBatchedUpdate())
				{
					this.UIPin?.updateUI();
					this.UIHVAC?.updateUI();
				}
			}
			catch (Exception e)
			{
				this.onException?.Invoke("CPLLCSDKDeviceHVAC(" + this.device.Name + ").updateUI()", e);
			}
		}

		#endregion // Methods and Event Handlers


		#region Friends suporting UI classes

		/// <summary>
		/// Reached only when UISystem exists; its state switches the whole Dynamic-UI.
		/// </summary>
		private void UISystemValueChanged(bool state)
		{
			this.onConsole?.Invoke(string.Format("{0}({1}).UISystemValueChanged(state:{2})", "CPLLCSDKDeviceHVAC", this.device.Name, state));

			this.enableDisableUI(state);
		}

		/// <summary>
		/// Copies hasPinCode into settings so later markup builds see it.
		/// </summary>
		private void UIPinLocked()
		{
			this.onConsole?.Invoke("CPLLCSDKDeviceHVAC(" + this.device.Name + ").UIPinLocked()");

			//
			// Clear has password flag
			//
			this.settings.hasPin = this.UIPin.hasPinCode;
		}

		/// <summary>
		/// On unlock the header shows UIHVAC.getLabel(), and hasPin is re-read from the PIN part.
		/// </summary>
		private void UIPinUnLocked()
		{
			this.onConsole?.Invoke("CPLLCSDKDeviceHVAC(" + this.device.Name + ").UIPinUnlocked()");

			((SOLNOTECProperty<String>)this.owner.Properties["Dynamic-UI-Header"]).Value = this.UIHVAC.getLabel();

			//
			// Clear has password flag
			//
			this.settings.hasPin = this.UIPin.hasPinCode;
		}


		/// <summary>
		/// Every HVAC button press calls UIPin.timerExtend.
		/// </summary>
		private void UIHVACButtonPressed()
		{
			this.UIPin?.timerExtend();
		}


		/// <summary>
		/// The markup string goes to Hvac-Ui and the label to both header properties, in one batch.
		/// </summary>
		private void UIHVACStateChange(String UI, String label)
		{
			this.onConsole?.Invoke(string.Format("{0}({1}).UIHVACStateChange(isDevice:{2})", "CPLLCSDKDeviceHVAC", this.device.Name, this.settings.isDevice));

			using (this.owner.Base.PropertyChangeTracker.StartBatchedUpdate())
			{
				((SOLNOTECProperty<String>)this.owner.Properties["Hvac-Ui"]).Value = UI;
				((SOLNOTECProperty<String>)this.owner.Properties["Header-Icon"]).Value = label;
				((SOLNOTECProperty<String>)this.owner.Properties["Dynamic-UI-Header"]).Value = label;
			}
		}

		#endregion
	}
}
