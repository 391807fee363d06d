using System;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Device;
using SOLNOTEC.SDK.Definitions;

namespace SOLNOTEC.SDK.Platform
{
	/// <summary>
	/// Presents a SOLNOTECRelayDevice as a sensor tile using cover-style open and close settings.
	/// The actions, events and UI updates are done by CPLLCSDKDeviceRelay.
	/// </summary>
	public class CPLLCSDKPairedInputBoolean : CPLLCSDKPlatformExtension
	{
		private SOLNOTECRelayDevice _Device;
		private CPLLCSDKDeviceRelay _DeviceBehaviors;

		public CPLLCSDKPairedInputBoolean(CPLLCSDKPlatform owner, SOLNOTECRelayDevice device, Boolean testing = false)
			: base(owner, device.ID)
		{
			// The base class and this class hold the same device object here, but updateDevice
			// later replaces only the typed copy below.
			base.Device = device;
			Device = device;

			Base = this;
			Entity = this;

			_module = "CPLLCSDKPairedInputBoolean";
			isTesting = testing;
			Settings.isTesting = testing;

			UxCategory = DeviceUxCategory.Sensor;

			Settings.ui = "CoverShade";
			Settings.hasAuto = false;
			Settings.coverType = "RelayOpenClose";
			Settings.uiTitle = "InputBoolean";
			Settings.isDevice = true;
			Settings.iconClose = "Checkmark";
			Settings.textClose = "CloseText";
			Settings.uiClose = "CloseText";
			Settings.uiCloseFeedback = "CloseText";
			Settings.hasClose = true;
			Settings.iconOpen = "Popup";
			Settings.textOpen = "OpenText";
			Settings.uiOpen = "OpenText";
			Settings.uiOpenFeedback = "OpenText";
			Settings.hasOpen = true;

			Settings.promptScreen = true;
			Settings.promptClick = true; // all three are false on Shade by default
			Settings.promptFields = true;
			Settings.promptPin = true;
			Settings.promptAuto = true;
			Settings.promptAutoSeconds = true;
			Settings.promptFeedback = false; // from FUSION_SHADING_EVI USEONLYFEEDBACK="0"
			Settings.promptTileOnly = true; // from FUSION_SHADING_EVI USEFORTILECOMPONENTONLY="1"
			Settings.promptPolling = false;
			Settings.promptIcons = true;

			Settings.defClick = true; // Fusion requires it to be true.
			Settings.defFeedback = false; // Fusion requires it to be false.
			Settings.defHome = false; // make it what Fusion defaults it to.
			Settings.defRoom = true; // ditto
			Settings.defTileOnly = true; // ditto

			Settings.defAuto = "00:01";

			// Built from Base, which is set to this instance above, so this has to stay after that
			// assignment. The behaviours also receive ApplyConfigurationItems as their callback,
			// so the configuration passes they drive come back through this class.
			DeviceBehaviors = new CPLLCSDKDeviceRelay(Base, Device);

			// ALWAYS do these, in this order:
			DeviceBehaviors.establishAttributes(ApplyConfigurationItems);
			DeviceBehaviors.establishProperties();
		}
		private SOLNOTECRelayDevice Device
		{
			get { return _Device; }
			set { _Device = value; }
		}
		
		private CPLLCSDKDeviceRelay DeviceBehaviors
		{
			get { return _DeviceBehaviors; }
			set { _DeviceBehaviors = value; }
		}

		public override string ToString()
		{
			return "InputBoolean Extension: " + Device.Name;
		}

		public override void updateDevice(SOLNOTECBaseDevice device)
		{
			onConsole?.Invoke("CPLLCSDKPairedInputBoolean: " + Device.Name + " being updated...");

			// Throws InvalidCastException if the platform hands over anything other than a
			// SOLNOTECRelayDevice.
			Device = (SOLNOTECRelayDevice)device;
		}

		public override void Link()
		{
			onConsole?.Invoke($"{nameof(CPLLCSDKPairedInputBoolean)} Linking: {Device.Name}, Testing Is: {isTesting}");

			// The name is captured at link time. A later updateDevice does not refresh it.
			_name = Device.Name;

			// Hook up DeviceBehaviors' logging and exception handlers to our own.
			DeviceBehaviors.onConsole = toConsole;
			DeviceBehaviors.onException = onException;

			// ALWAYS do this:
			DeviceBehaviors.Link();
		}

		protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, System.Collections.Generic.IDictionary<string, DriverEntityValue?> values)
		{
			onConsole?.Invoke($"{nameof(CPLLCSDKPairedInputBoolean)}.ApplyConfigurationItems({Device.Name}, Parameters: {action}, {stepId})");

			// NOTE: It seems using this method to change a polling value can totally cause Toolbox, if you happen to do it at the wrong time.
			// Avoid changing cpPolling except right after initial install and definitely do not change it after sending events to toolbox.

			if (stepId == "Edit")
			{
				// Yeah, I don't know WTF this is for, but if I don't handle it, everything stops working.
				// DataDrivenConfigurationController wants this to be a no-op, per the docs.
				return null;
			}

			// ALWAYS do this:
			base.ApplyConfigurationItems(action, stepId, values);

			// An empty eDict means the base pass left no invalid values. This block runs on every
			// pass that ends without errors, not just the first, so everything in it must tolerate
			// being repeated.
			if (eDict.Count == 0)
			{
				// Put all our code in here that only fires when the configuration is finalized.
				// Also that won't work that way, because New/Edit is called 4 times, while only the first time has the right data.
				// Because fuck you. That's why.

				// This has to happen AFTER attributes have been established/configured.
				DeviceBehaviors.RetrieveAttributes();
				// Actions and events are established here, after RetrieveAttributes, rather than
				// in the constructor.
				DeviceBehaviors.establishActions();
				DeviceBehaviors.establishEvents();
				DeviceBehaviors.handleInitialization();

				DeviceBehaviors.update();
				RaiseDefinitionChangedEvent();

				// Tell the Landing Page (where the USER gets informed of a finished link) that we're done:
				onEnd();

				// Polling is started last, after onEnd, and only for devices that report
				// hasPolling.
				if (Device.hasPolling) Device.pollingUpdate();
			}

			// Returns null when no errors were recorded; otherwise returns the collected errors.
			return handleApplyConfigurationItemsReturn();
		}

		public override void Update()
		{
			DeviceBehaviors.update();
		}

		public override void onInitialize()
		{
			DeviceBehaviors.updateUIInitialize();
		}

		public override void onUpdate()
		{
			DeviceBehaviors.updateUI();
		}
	}
}
