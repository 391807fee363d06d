using System;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Device;
using SOLNOTEC.SDK.Definitions;

namespace SOLNOTEC.SDK.Platform
{
	/// <summary>
	/// Presents a SOLNOTECLightDevice as a light. Unlike the relay extensions, it has no UI
	/// settings and sets up its actions and events in the constructor.
	/// </summary>
	public class CPLLCSDKPairedLight : CPLLCSDKPlatformExtension
	{
		private SOLNOTECLightDevice _Device;
		private CPLLCSDKDeviceLight _DeviceBehaviors;

		public CPLLCSDKPairedLight(CPLLCSDKPlatform owner, SOLNOTECLightDevice device, Boolean testing = false)
			: base(owner, device.ID)
		{
			base.Device = device;
			Device = device;

			Base = this;
			Entity = this;

			_module = "DeviceExt_Light";
			isTesting = testing;
			Settings.isTesting = testing;

			UxCategory = DeviceUxCategory.Light;

			Settings.isSerial = false;
			Settings.hasActions = true;
			Settings.hasEvents = true;
			Settings.hasUi = false;
			Settings.hasClick = false;
			Settings.hasTileOnly = false;
			Settings.hasPin = false;
			Settings.defHome = false;
			Settings.defRoom = false;
			Settings.defClick = false;
			Settings.defFeedback = false;
			Settings.defTileOnly = false;

			removePropertiesUI(); // calling this after Settings mucking about for outside of pairing settings
			DeviceBehaviors = new CPLLCSDKDeviceLight(this, Device);
			// Actions and events are established here, once. ApplyConfigurationItems below never
			// rebuilds them.
			DeviceBehaviors.establishAttributes(ApplyConfigurationItems);
			DeviceBehaviors.establishActions();
			DeviceBehaviors.establishEvents();
		}

		private SOLNOTECLightDevice Device
		{
			get { return _Device; }
			set { _Device = value; }
		}

		private CPLLCSDKDeviceLight DeviceBehaviors
		{
			get { return _DeviceBehaviors; }
			set { _DeviceBehaviors = value; }
		}

		public override string ToString()
		{
			return "Light Extension: " + Device.Name;
		}

		public override void updateDevice(SOLNOTECBaseDevice device)
		{
			onConsole?.Invoke("CPLLCSDKPairedLight: " + Device.Name + " being updated...");

			// Throws InvalidCastException if the device is not a SOLNOTECLightDevice.
			Device = (SOLNOTECLightDevice)device;
		}

		public override void Link()
		{
			onConsole?.Invoke($"{nameof(CPLLCSDKPairedLight)} Linking: {Device.Name}, dim{Device.isDimmable}, rgb{Device.isColor}, cct{Device.isCCT}");

			// CP4 requires this.
			// CP4 will not link a device unless this goes through.
			// However, our Landing Page won't display the ending message until after
			// this method completes, so I'm trying to keep this as simple as possible.
			try
			{
				DeviceBehaviors.onConsole = toConsole;
				DeviceBehaviors.onException = onException;

				DeviceBehaviors.Link();
			}
			catch (Exception ex)
			{
				// The failure is logged and swallowed, so Link always returns to the platform.
				this.onException("CPLLCSDKPairedLight.Link() failed:", ex);
			}
		}

		public override void onLicenseExpired()
		{
			onConsole?.Invoke("CPLLCSDKPairedLight: " + Device.Name + " marked as unlicensed.");

			// This only tells the behaviours about the change. Update below checks isLicensed on
			// its own.
			DeviceBehaviors.licenseStateChanged(false);
		}

		public override void onIsLicensed()
		{
			onConsole?.Invoke("CPLLCSDKPairedLight: " + Device.Name + " marked as licensed.");

			DeviceBehaviors.licenseStateChanged(true);
		}

		protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, System.Collections.Generic.IDictionary<string, DriverEntityValue?> values)
		{
			onConsole?.Invoke($"{nameof(CPLLCSDKPairedLight)}.ApplyConfigurationItems({Device.Name}, Parameters: {action}, {stepId})");

			if (stepId == "Edit")
			{
				// Yeah, I don't know WTF this is for, but if I don't handle it, everything stops working.
				// DataDrivenConfigurationController wants this to be a no-op, per the docs.
				return null;
			}

			// ALWAYS do this:
			base.ApplyConfigurationItems(action, stepId, values);

			// Only polling lights get handleInitialization and a poll here. This path has no onEnd
			// and no RaiseDefinitionChangedEvent.
			if (eDict.Count == 0)
			{
				// Put all our code in here that only fires when the configuration is finalized.
				// Also that won't work that way, because New/Edit is called 4 times, while only the first time has the right data.
				// Because fuck you. That's why.
				if (Device.hasPolling)
				{
					DeviceBehaviors.handleInitialization();
					Device.pollingUpdate();
				}
			}

			return handleApplyConfigurationItemsReturn();
		}

		public override void Update()
		{
			onConsole?.Invoke($"{nameof(CPLLCSDKPairedLight)}.Update({Device.Name}), Platform Asked: L{isLicensed}, On{Device.isOn}, Available{Device.isAvailable}");

			// While unlicensed, platform updates never reach the behaviours.
			if (isLicensed == false) return;

			// CP4 Requires this.
			// CP4 WILL NOT LINK UNLESS THIS GOES THROUGH.
			// De-nullable-ifying stuff will bite you.
			try
			{
				DeviceBehaviors.Update();
			}
			catch (Exception ex)
			{
				this.onException("CPLLCSDKPairedLight.Update() failed:", ex);
			}
		}
	}
}
