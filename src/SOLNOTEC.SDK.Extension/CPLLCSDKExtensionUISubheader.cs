using System;
using SOLNOTEC.SDK.RensaNo;
using SOLNOTEC.SDK.RensaNo.Platform;

namespace SOLNOTEC.SDK.Extension
{
	/// <summary>
	/// CPLLCSDKExtensionUISubheader class. This class is a UI driver that defines a Subheader to be
	/// added for a group subject to the owner's visible status of course
	/// by an owner
	/// </summary>
	public class CPLLCSDKExtensionUISubheader : CPLLCSDKExtensionUIBase
	{
		/// <summary>
		/// Total number of IDs that the member consumes must be defined in this const
		/// </summary>
		public const int totalIDs = 1;

		/// <summary>
		/// Stored so that initializeUI and setLabel always send the same text.
		/// </summary>
		string _label;

		/// <summary>
		/// constructor with specific identifiers (the most common that we are likely concerned with)
		/// </summary>
		/// <param name="owner">The cover that owns the device</param>
		/// <param name="type">SDK or Extension type</param>
		/// <param name="id">ID of the command</param>
		/// <param name="label">Label of the Subheader - specifies type if none is provided</param>
		public CPLLCSDKExtensionUISubheader(ICPLLCOwner owner, String type, int id, string label = null)
		{
			// Settings is not assigned here, and the type is used exactly as passed, with no
			// fallback to the owner's cover type.
			Owner = owner;
			setType(type);
			instanceIndex = id;

			Prefix = CPLLCSDKUIX.constSubheaderPrefix;

			// A null label falls back to the type. An empty string is kept as given.
			Label = label ?? type;

			// The Subheader does not have these...
			hasEnable = false;
		}
		public string Label { get { return _label; } set { _label = value; } }

		/// <summary>
		/// The only property specific to this element. Visibility comes from the common properties
		/// added by the base.
		/// </summary>
		public string prLabel { get { return pr(kPropLabel); } }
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

			addProperty<string>(prLabel, null, null);
		}

		/// <summary>
		/// createUI - Called during Cover.Start() SDK process
		/// </summary>
		/// <param name="indent">Indentation of the element</param>
		/// <returns>string representing the UI Element for the given member</returns>
		public override String createUI(int indent = 15)
		{
			onConsole?.Invoke(String.Format(@"createUI(Id={0} MemberName={1} indent={2}) ENTER", Id, Name, indent));

			// Form the Section Header element 
			return CPLLCSDKUIX.uiBeginOfLine(CPLLCSDKUIX.constUIElementSelectHeader, indent) +
				CPLLCSDKUIX.uiId(Id) +
				CPLLCSDKUIX.uiLabel(prLabel) +
				uiCommon() +
				CPLLCSDKUIX.uiEndofLine(true);
		}
		public override void initializeUI()
		{
			onConsole?.Invoke(Id + @" " + Name + @" initializeUI() ENTER " + Label);

			// Sends the stored label, so a label set before the UI existed is shown once it does.
			setProperty(prLabel, Label);
		}

		/// <summary>
		/// Set the UI properties for the member 
		/// </summary>
		/// <param name="label">Name associated with the group</param>
		public void setLabel(string label)
		{
			onConsole?.Invoke(Id + @" " + Name + @" setLabel() ENTER " + label);

			// The label is stored before it is sent, so a later initializeUI sends the same value.
			Label = label;

			// Set the component properties
			setProperty(prLabel, Label);
		}
		/// <summary>
		/// Used to update the UI element
		/// </summary>
		/// <param name="label">Name associated with the group</param>
		public void updateUI(string label, bool visible = true)
		{
			onConsole?.Invoke(String.Format(@"Id={0} MemberName={1} updateUI({2}) ENTER - visible={3}", Id, Name, label, visible));

			// Here the label is set before visibility. enabled is always passed as true, since the
			// subheader has no enable state.
			setLabel(label);
			updateUI(visible, true);
		}
	}
}
