using System;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Device;
using SOLNOTEC.SDK.Definitions;

namespace SOLNOTEC.SDK.Platform
{
	/// <summary>
	/// Groups many relays under one base device. item becomes the cover type and also goes to the
	/// behaviours, and number (48 by default) is passed straight to them.
	/// </summary>
	public class CPLLCSDKPairedListRelays : CPLLCSDKPlatformExtension
	{
		private SOLNOTECBaseDevice _Device;
		private CPLLCSDKDeviceListRelays _DeviceBehaviors;

		public CPLLCSDKPairedListRelays(CPLLCSDKPlatform owner, SOLNOTECBaseDevice device, string item, int number = 48, Boolean testing = false)
			: base(owner, device.ID)
		{
			base.Device = device;
			Device = device;

			Base = this;
			Entity = this;

			_module = "CPLLCSDKPairedListRelays";
			isTesting = testing;
			Settings.isTesting = testing;

			UxCategory = DeviceUxCategory.Other;

			Settings.ui = "Button";
			Settings.coverType = item;
			Settings.uiTitle = device.Name;
			Settings.iconClose = "Checkmark";
			Settings.isDevice = true;
			Settings.promptScreen = true;
			Settings.promptClick = false; // all three are false on Shade by default
			Settings.promptFields = false;
			Settings.promptPin = true;
			Settings.promptAuto = false;
			Settings.promptFeedback = false; // from FUSION_SHADING_EVI USEONLYFEEDBACK="0"
			Settings.promptTileOnly = false; // from FUSION_SHADING_EVI USEFORTILECOMPONENTONLY="1"
			Settings.promptPolling = false;
			Settings.promptIcons = false;
			Settings.defClick = false; // Fusion requires it to be true.
			Settings.defFeedback = false; // Fusion requires it to be false.
			Settings.defHome = false; // make it what Fusion defaults it to.
			Settings.defRoom = true; // ditto
			Settings.defTileOnly = false; // ditto
			Settings.hasActions = true;
			Settings.hasEvents = true;

			// Built from Base, which is set to this instance above, so this has to stay after that
			// assignment.
			DeviceBehaviors = new CPLLCSDKDeviceListRelays(Base, Device, item, number);

			// ALWAYS do these, in this order:
			DeviceBehaviors.establishAttributes(ApplyConfigurationItems);
			DeviceBehaviors.establishProperties();
		}
		private SOLNOTECBaseDevice Device
		{
			get { return _Device; }
			set { _Device = value; }
		}
		
		private CPLLCSDKDeviceListRelays DeviceBehaviors
		{
			get { return _DeviceBehaviors; }
			set { _DeviceBehaviors = value; }
		}

		public override string ToString()
		{
			return "ListRelays Extension: " + Device.Name;
		}

		public override void updateDevice(SOLNOTECBaseDevice device)
		{
			onConsole?.Invoke("CPLLCSDKPairedListRelays: " + Device.Name + " being updated...");

			// There is no cast here: any SOLNOTECBaseDevice is accepted, matching the field type.
			Device = device;
		}

		public override void Link()
		{
			onConsole?.Invoke($"{nameof(CPLLCSDKPairedListRelays)} Linking: {Device.Name}, Testing Is: {isTesting}");

			_name = Device.Name;

			// Hook up DeviceBehaviors' logging and exception handlers to our own.
			DeviceBehaviors.onConsole = toConsole;
			DeviceBehaviors.onException = onException;

			// ALWAYS do this:
			DeviceBehaviors.Link();
		}

		/// <summary>
		/// relay may be null; the log line allows for it. The index and relay go to the behaviours
		/// unchanged, and this class does no range check.
		/// </summary>
		public void setRelay(int index, SOLNOTECRelayDevice relay)
		{
			onConsole?.Invoke($"{nameof(CPLLCSDKPairedListRelays)}.setRelay({Device.Name}, {index}, {relay?.Name})");

			DeviceBehaviors.setRelay(index, relay);
		}

		protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, System.Collections.Generic.IDictionary<string, DriverEntityValue?> values)
		{
			onConsole?.Invoke($"{nameof(CPLLCSDKPairedListRelays)}.ApplyConfigurationItems({Device.Name}, Parameters: {action}, {stepId})");

			if (stepId == "Edit")
			{
				// Yeah, I don't know WTF this is for, but if I don't handle it, everything stops working.
				// DataDrivenConfigurationController wants this to be a no-op, per the docs.
				return null;
			}

			// ALWAYS do this:
			base.ApplyConfigurationItems(action, stepId, values);

			// Unlike the InputBoolean and Lock extensions, this path calls neither update() nor a
			// polling update.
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
			}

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
