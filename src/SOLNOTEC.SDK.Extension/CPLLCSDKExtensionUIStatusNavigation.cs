using System;
using SOLNOTEC.SDK.RensaNo;
using SOLNOTEC.SDK.RensaNo.Platform;

namespace SOLNOTEC.SDK.Extension
{
	/// <summary>
	/// CPLLCSDKExtensionUIStatusNavigation class - represents UI element for a status value managed
	/// by the navigation element that occupies the entire width of the screen
	/// </summary>
	public class CPLLCSDKExtensionUIStatusNavigation : CPLLCSDKExtensionUIBase
	{
		/// <summary>
		/// Total number of IDs that the member consumes must be defined in this const
		/// </summary>
		public const int totalIDs = 1;

		/// <summary>
		/// The button description that supplies navigation, icon and initial texts. Its id is tied
		/// to this member in the constructor.
		/// </summary>
		CPLLCSDKUIXButton _value;

		/// <summary>
		/// constructor with specific identifiers (the most common that we are likely concerned with)
		/// </summary>
		/// <param name="owner">The cover that owns the device</param>
		/// <param name="type">SDK or Extension type</param>
		/// <param name="id">ID of the command</param>
		///<param name="button">The CPLLCSDKUIXButton that respresents the navigation</param>
		public CPLLCSDKExtensionUIStatusNavigation(ICPLLCOwner owner, String type, int id, CPLLCSDKUIXButton button)
		{
			Owner = owner;
			Settings = owner?.Settings;
			// An explicit type wins. Otherwise the owner's cover type is used, and a null owner
			// leaves the type null.
			setType(type ?? owner?.Settings?.coverType);
			instanceIndex = id;

			Prefix = CPLLCSDKUIX.constStatusNavigationPrefix;

			// button must not be null, because the next line writes to it.
			Value = button;
			// The button's own id is replaced with this member's Id, so both name the same
			// element.
			Value.id = Id;
		}
		public CPLLCSDKUIXButton Value { get { return _value; } set { _value = value; } }

		public string prLabel { get { return pr(kPropLabel); } }
		public string prStatus { get { return pr(kPropStatus); } }
		public string prStatusIcon { get { return pr(kPropStatusIcon); } }

		public override String ToString()
		{
			// The text comes from the button, so two members sharing one button print the same.
			return Value.ToString();
		}
		public override void Dispose()
		{
			onConsole?.Invoke(Id + @" " + Name + @" Dispose() ENTER");

		}

		/// <summary>
		/// establishProperties - Called during Cover.Start() SDK process to initialize the members on startup
		/// </summary>
		public override void establishProperties()
		{
			onConsole?.Invoke(Id + @" " + Name + @" establishProperties() ENTER");

			// establish all common properties 
			base.establishProperties();

			// Status
			addProperty<string>(prLabel, null, null);
			// Unlike the status button, the icon property is always added, because createUI always
			// emits the icon attribute.
			addProperty<string>(prStatus, null, null);
			addProperty<string>(prStatusIcon, null, null);
		}

		/// <summary>
		/// createUI - Called during Cover.Start() SDK process
		/// </summary>
		/// <param name="indent"></param>
		/// <returns>string representing the UI Element for the given member</returns>
		public override String createUI(int indent = 15)
		{
			// Navigation and its parameters are written only when the button has a navigation
			// target. Otherwise nothing is added to the spec.
			onConsole?.Invoke($@"createUI(Id={Id} MemberName={Name} indent={indent} hasNavigation={Value.hasNavigation}) ENTER");

			// Does this status have a navigation target?
			string navigation = Value.hasNavigation ?
				  CPLLCSDKUIX.uiNavigation(Value.navigation) +
				  CPLLCSDKUIX.uiNavigationParameters(Value.navigationParameters) : string.Empty;

			// Form the Status spec
			return CPLLCSDKUIX.uiBeginOfLine(CPLLCSDKUIX.constUIElementStatusNavigation, indent) +
				CPLLCSDKUIX.uiId(Id) +
				CPLLCSDKUIX.uiLabel(prLabel) +
				CPLLCSDKUIX.uiStatus(prStatus) +
				CPLLCSDKUIX.uiStatusIcon(prStatusIcon) +
				navigation +
				uiCommon() +
				CPLLCSDKUIX.uiEndofLine(true);
		}
		public override void initializeUI()
		{
			onConsole?.Invoke(Id + @" " + Name + @" initializeUI() ENTER " + Value.uiText + @" " + Value.uiFeedback + @" " + Value.icon);

			// uiText goes to the label, uiFeedback to the status and icon to the status icon.
			setStatus(Value.uiText, Value.uiFeedback, Value.icon);
		}

		/// <summary>
		/// Set the UI Status component of the member
		/// </summary>
		/// <param name="label">Name associated with the status</param>
		/// <param name="status">Status to display</param>
		/// <param name="icon">MDI icon to associate with the button</param>
		public void setStatus(string label, string status, string icon)
		{
			onConsole?.Invoke(Id + @" " + Name + @" setStatus() ENTER " + label +
				@" " + status + @" " + icon);

			setProperty(prLabel, label);
			setProperty(prStatus, status);
			setProperty(prStatusIcon, icon);
		}

		/// <summary>
		/// Used to update the UI element
		/// </summary>
		/// <param name="label">Name associated with the group</param>
		/// <param name="status">Status to display</param>
		/// <param name="icon">a MDI icon to associate with the button</param>
		public void updateUI(string label, string status, string icon, bool visible = true, bool enabled = true)
		{
			onConsole?.Invoke(Id + @" " + Name + @" updateUI() ENTER " + label + @" " + status +
				@" " + icon);

			// Visibility is applied before the status texts.
			updateUI(visible, enabled);
			setStatus(label, status, icon);
		}
	}
}
