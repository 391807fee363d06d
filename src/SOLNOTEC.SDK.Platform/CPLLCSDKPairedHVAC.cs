using System;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Device;
using SOLNOTEC.SDK.Definitions;

namespace SOLNOTEC.SDK.Platform
{
	/// <summary>
	/// Extension for an HVAC device. Unlike the other paired extensions it sets no ui, uiTitle or
	/// icon strings, and it has no Update override.
	/// </summary>
	public class CPLLCSDKPairedHVAC : CPLLCSDKPlatformExtension
	{
		private CPLLCHVACDevice _Device;
		private CPLLCSDKDeviceHVAC _DeviceBehaviors;

		public CPLLCSDKPairedHVAC(CPLLCSDKPlatform owner, CPLLCHVACDevice device, Boolean testing = false)
			: base(owner, device.ID)
		{
			// base.Device sets the base class's member; inside this class Device is the private
			// typed property.
			base.Device = device;
			Device = device;

			Base = this;
			Entity = this;

			_module = "CPLLCSDKPairedHVAC";
			isTesting = testing;
			Settings.isTesting = testing;

			UxCategory = DeviceUxCategory.Hvac;

			// coverType is the device's own name rather than a fixed string, so it must follow the
			// Device assignment above. A device with a different name gives a different coverType.
			Settings.coverType = Device.Name;

			Settings.hasAuto = false;
			Settings.isDevice = true;
			Settings.useSaveState = false;
			Settings.promptScreen = true;
			Settings.promptClick = false;
			Settings.promptFields = false;
			Settings.promptPin = true;
			Settings.promptAuto = false;
			Settings.promptFeedback = false;
			Settings.promptTileOnly = false;
			Settings.promptPolling = false;
			Settings.promptIcons = false;
			Settings.defClick = false; // no test cases
			Settings.defFeedback = false; // no test cases
			Settings.defHome = false; // no test cases
			Settings.defRoom = true; // no test cases
			Settings.defTileOnly = false; // no test cases

			DeviceBehaviors = new CPLLCSDKDeviceHVAC(Base, Device);

			// ALWAYS do these, in this order:
			DeviceBehaviors.establishAttributes(ApplyConfigurationItems);
			DeviceBehaviors.establishProperties();
		}
		private CPLLCHVACDevice Device
		{
			get { return _Device; }
			set { _Device = value; }
		}
		
		private CPLLCSDKDeviceHVAC DeviceBehaviors
		{
			get { return _DeviceBehaviors; }
			set { _DeviceBehaviors = value; }
		}

		public override string ToString()
		{
			return "HVAC Extension: " + Device.Name;
		}

		public override void updateDevice(SOLNOTECBaseDevice device)
		{
			onConsole?.Invoke("PlatformCPLLCSDKPairedHVAC: " + Device.Name + " being updated...");

			// Throws InvalidCastException for any other device type. coverType keeps the name read
			// in the constructor, and base.Device and DeviceBehaviors keep the original device.
			Device = (CPLLCHVACDevice)device;
		}

		public override void Link()
		{
			onConsole?.Invoke($"{nameof(CPLLCSDKPairedHVAC)} Linking: {Device.Name}, Testing Is: {isTesting}");

			_name = Device.Name;

			// Hook up DeviceBehaviors' logging and exception handlers to our own.
			DeviceBehaviors.onConsole = toConsole;
			DeviceBehaviors.onException = onException;

			// ALWAYS do this:
			DeviceBehaviors.Link();
		}

		protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, System.Collections.Generic.IDictionary<string, DriverEntityValue?> values)
		{
			onConsole?.Invoke($"{nameof(CPLLCSDKPairedHVAC)}.ApplyConfigurationItems({Device.Name}, Parameters: {action}, {stepId})");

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

				// Polls once after onEnd, only when the device reports hasPolling, even though
				// promptPolling is false.
				if (Device.hasPolling) Device.pollingUpdate();
			}

			return handleApplyConfigurationItemsReturn();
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
