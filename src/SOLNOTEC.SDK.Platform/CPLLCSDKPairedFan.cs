using System;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Device;
using SOLNOTEC.SDK.Definitions;

namespace SOLNOTEC.SDK.Platform
{
	/// <summary>
	/// Extension for a fan device. The UI strings are the cover-shade set, the same as
	/// CPLLCSDKPairedFirePlace; only UxCategory marks it as a fan.
	/// </summary>
	public class CPLLCSDKPairedFan : CPLLCSDKPlatformExtension
	{
		private SOLNOTECFanDevice _Device;
		private CPLLCSDKDeviceFan _DeviceBehaviors;

		public CPLLCSDKPairedFan(CPLLCSDKPlatform owner, SOLNOTECFanDevice device, Boolean testing = false)
			: base(owner, device.ID)
		{
			// base.Device sets the base class's member; the unqualified Device below is this
			// class's private typed property.
			base.Device = device;
			// Must come before the Settings block, because promptPolling below reads the private
			// Device, which is null until this line runs.
			Device = device;

			Base = this;
			Entity = this;

			_module = "CPLLCSDKPairedFan";
			isTesting = testing;
			Settings.isTesting = testing;

			UxCategory = DeviceUxCategory.Fan;

			Settings.ui = "CoverShade";
			Settings.coverType = "CoverShade";
			Settings.uiTitle = "CoverShadeName";
			Settings.isDevice = true;
			Settings.iconClose = "CoverClosedShade";
			Settings.textClose = "SHADE DOWN";
			Settings.uiClose = "CoverShadeClose";
			Settings.uiCloseFeedback = "CoverShadeClose";
			Settings.hasClose = true;
			Settings.iconOpen = "CoverOpenShade";
			Settings.textOpen = "SHADE UP";
			Settings.uiOpen = "CoverShadeOpen";
			Settings.uiOpenFeedback = "CoverShadeOpen";
			Settings.hasOpen = true;

			Settings.promptScreen = true;
			Settings.promptClick = true; // all three are false on Shade by default
			Settings.promptFields = false;
			Settings.promptPin = true;
			Settings.promptAuto = true;
			Settings.promptFeedback = false; // from FUSION_SHADING_EVI USEONLYFEEDBACK="0"
			Settings.promptTileOnly = true; // from FUSION_SHADING_EVI USEFORTILECOMPONENTONLY="1"
			// Polling is only prompted when the device supports it. The same hasPolling flag
			// decides whether ApplyConfigurationItems polls after onEnd.
			Settings.promptPolling = Device.hasPolling;
			Settings.promptIcons = false;

			Settings.defClick = true; // Fusion requires it to be true.
			Settings.defFeedback = false; // Fusion requires it to be false.
			Settings.defHome = false; // make it what Fusion defaults it to.
			Settings.defRoom = true; // ditto
			Settings.defTileOnly = false; // ditto

			Settings.defAuto = "00:01";

			// These days/times/colors need to be the "New Fusion" value. Otherwise, there's a problem at Platform import.
			Settings.useOnlyFeedback = false; // from FUSION_SHADING_EVI USEONLYFEEDBACK="0"
			Settings.forceFeedback = false; // from FUSION_SHADING_EVI USEONLYFEEDBACK="1" FORCEVISUALFEEDBACK="0"
			Settings.hasActions = true;
			Settings.hasEvents = true;
			Settings.useSaveState = false; // this is on by default, and it complains about a missing parameter if we don't turn it off. Stupid questionably named variables!
			Settings.hasAuto = true; // Fusion's Shade has a spin wheel, so...I guess the spin wheel is the way to do this. Although...you know it doesn't do that for fucking light.

			DeviceBehaviors = new CPLLCSDKDeviceFan(Base, Device);

			// ALWAYS do these, in this order:
			DeviceBehaviors.establishAttributes(ApplyConfigurationItems);
			DeviceBehaviors.establishProperties();
		}
		private SOLNOTECFanDevice Device
		{
			get { return _Device; }
			set { _Device = value; }
		}
		
		private CPLLCSDKDeviceFan DeviceBehaviors
		{
			get { return _DeviceBehaviors; }
			set { _DeviceBehaviors = value; }
		}

		public override string ToString()
		{
			return "Fan Extension: " + Device.Name;
		}

		public override void updateDevice(SOLNOTECBaseDevice device)
		{
			onConsole?.Invoke("PlatformCPLLCSDKPairedFan: " + Device.Name + " being updated...");

			// Throws InvalidCastException for any other device type. base.Device and
			// DeviceBehaviors keep the device from the constructor.
			Device = (SOLNOTECFanDevice)device;
		}

		public override void Link()
		{
			onConsole?.Invoke($"{nameof(CPLLCSDKPairedFan)} Linking: {Device.Name}, Testing Is: {isTesting}");

			_name = Device.Name;

			// Hook up DeviceBehaviors' logging and exception handlers to our own.
			DeviceBehaviors.onConsole = toConsole;
			DeviceBehaviors.onException = onException;

			// ALWAYS do this:
			DeviceBehaviors.Link();
		}

		protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, System.Collections.Generic.IDictionary<string, DriverEntityValue?> values)
		{
			onConsole?.Invoke($"{nameof(CPLLCSDKPairedFan)}.ApplyConfigurationItems({Device.Name}, Parameters: {action}, {stepId})");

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

				// Polls once, only after the definition change and onEnd, and only for devices
				// with hasPolling.
				if (Device.hasPolling) Device.pollingUpdate();
			}

			return handleApplyConfigurationItemsReturn();
		}

		/// <summary>
		/// Update and the UI hooks forward to DeviceBehaviors unchanged.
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
