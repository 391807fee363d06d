using System;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Device;
using SOLNOTEC.SDK.Definitions;

namespace SOLNOTEC.SDK.Platform
{
	/// <summary>
	/// Extension for a tri-state cover device. CPLLCSDKDeviceTriState does the entity work; this
	/// class only fills Settings and forwards calls to it.
	/// </summary>
	public class CPLLCSDKPairedCover : CPLLCSDKPlatformExtension
	{
		private SOLNOTECTriStateDevice _Device;
		private CPLLCSDKDeviceTriState _DeviceBehaviors;

		public CPLLCSDKPairedCover(CPLLCSDKPlatform owner, SOLNOTECTriStateDevice device, Boolean testing = false)
			: base(owner, device.ID)
		{
			// Inside this class Device means the private typed property below, so base.Device is
			// needed to set the base class's copy as well.
			base.Device = device;
			Device = device;

			Base = this;
			Entity = this;

			_module = "CPLLCSDKPairedCover";
			isTesting = testing;
			Settings.isTesting = testing;

			UxCategory = DeviceUxCategory.Shade;

			Settings.ui = "Cover";
			Settings.hasAuto = true;
			Settings.coverType = "TriStateBlind";
			Settings.uiTitle = "PCover";
			Settings.isDevice = true;
			Settings.iconClose = "ShadeClosed";
			Settings.textClose = "CLOSE";
			Settings.uiClose = "Close";
			Settings.uiClosing = "Closing";
			Settings.hasClose = true;
			Settings.iconStop = "Square";
			Settings.textStop = "STOP";
			Settings.uiStop = "Stop";
			Settings.uiOpening = "Opening";
			Settings.iconOpen = "ShadeOpen";
			Settings.textOpen = "OPEN";
			Settings.uiOpen = "Open";
			Settings.hasOpen = true;
			Settings.uiAutoMinutes = "Minutes";
			Settings.uiAutoSeconds = "Seconds";

			Settings.promptFields = true;
			Settings.promptAuto = true;
			Settings.promptAutoSeconds = true;
			// Stop is only prompted for devices that report hasStop.
			Settings.promptStop = device.hasStop;
			Settings.promptIcons = true;

			Settings.defAuto = "00:15";

			DeviceBehaviors = new CPLLCSDKDeviceTriState(Base, Device);

			// ALWAYS do these, in this order:
			DeviceBehaviors.establishAttributes(ApplyConfigurationItems);
			DeviceBehaviors.establishProperties();
		}
		private SOLNOTECTriStateDevice Device
		{
			get { return _Device; }
			set { _Device = value; }
		}
		
		private CPLLCSDKDeviceTriState DeviceBehaviors
		{
			get { return _DeviceBehaviors; }
			set { _DeviceBehaviors = value; }
		}

		public override string ToString()
		{
			return "Cover Extension: " + Device.Name;
		}

		public override void updateDevice(SOLNOTECBaseDevice device)
		{
			onConsole?.Invoke("PlatformCPLLCSDKPairedCover: " + Device.Name + " being updated...");

			// Throws InvalidCastException for any other device type. Only the private reference
			// changes; base.Device and DeviceBehaviors keep the object they were given in the
			// constructor.
			Device = (SOLNOTECTriStateDevice)device;
		}

		public override void Link()
		{
			onConsole?.Invoke($"{nameof(CPLLCSDKPairedCover)} Linking: {Device.Name}, Testing Is: {isTesting}");

			_name = Device.Name;

			// Hook up DeviceBehaviors' logging and exception handlers to our own.
			DeviceBehaviors.onConsole = toConsole;
			DeviceBehaviors.onException = onException;

			// ALWAYS do this:
			DeviceBehaviors.Link();
		}

		protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, System.Collections.Generic.IDictionary<string, DriverEntityValue?> values)
		{
			onConsole?.Invoke($"{nameof(CPLLCSDKPairedCover)}.ApplyConfigurationItems({Device.Name}, Parameters: {action}, {stepId})");

			if (stepId == "Edit")
			{
				// Yeah, I don't know WTF this is for, but if I don't handle it, everything stops working.
				// DataDrivenConfigurationController wants this to be a no-op, per the docs.
				return null;
			}

			// ALWAYS do this:
			base.ApplyConfigurationItems(action, stepId, values);

			if (eDict.Count == 0)
			{
				// Put all our code in here that only fires when the configuration is finalized.
				// Also that won't work that way, because New/Edit is called 4 times, while only the first time has the right data.
				// Because fuck you. That's why.

				// This has to happen AFTER attributes have been established/configured.
				DeviceBehaviors.RetrieveAttributes();
				DeviceBehaviors.establishActions();
				DeviceBehaviors.establishEvents();
				DeviceBehaviors.handleInitialization();

				RaiseDefinitionChangedEvent();

				// Tell the Landing Page (where the USER gets informed of a finished link) that we're done:
				onEnd();

				// Polling starts only after onEnd, and only for devices with hasPolling.
				if (Device.hasPolling) Device.pollingUpdate();
			}

			return handleApplyConfigurationItemsReturn();
		}

		/// <summary>
		/// Update and the UI hooks below do nothing but forward to DeviceBehaviors.
		/// </summary>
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
