using System;
using SOLNOTEC.SDK.RensaNo;
using SOLNOTEC.SDK.RensaNo.Platform;

namespace SOLNOTEC.SDK.Extension
{
	/// <summary>
	/// CPLLCSDKExtensionsUIStatusButton class. This class is a UI driver that defines a status with a Button
	/// </summary>
	public partial class CPLLCSDKExtensionUIStatusButton : CPLLCSDKExtensionUIButton
	{
		/// <summary>
		/// Kept locally so initializeUI can send it again as the label together with the other
		/// status texts.
		/// </summary>
		private string _label;

		public string Label { get { return _label; } set { _label = value; } }

		public string prStatus { get { return pr(kPropStatus); } }
		public string prStatusIcon { get { return pr(kPropStatusIcon); } }
		public string prButtonLabel { get { return pr(kPropButtonLabel); } }

		/// <summary>
		/// The status icon property is added only when Value.hasStatusIcon is set. createUI emits
		/// the icon attribute under the same test, so the two checks must stay in step.
		/// </summary>
		public override void establishProperties()
		{
			onConsole?.Invoke(String.Format(@"establishProperties(Id={0} MemberName={1} {2}) ENTER", Id, Name, Value.hasStatusIcon));

			base.establishProperties();

			addProperty<string>(prStatus, null, null);
			addProperty<string>(prButtonLabel, null, null);

			if (Value.hasStatusIcon) addProperty<string>(prStatusIcon, null, null);
		}

		/// <summary>
		/// The element spans three lines. Both continuation lines start at a fixed indent of 46
		/// whatever indent is passed. Only the final uiEndofLine is given true.
		/// </summary>
		public override String createUI(int indent = 15)
		{
			onConsole?.Invoke(String.Format(@"createUI(Id={0} MemberName={1} indent={2} hasAction={3} hasNavigation={4}) ENTER", Id, Name, indent, Value.hasAction, Value.hasNavigation));

			// Form the StatusButton spec
			return CPLLCSDKUIX.uiBeginOfLine(CPLLCSDKUIX.constUIElementStatusButton, indent) +
				CPLLCSDKUIX.uiId(Id) +
				CPLLCSDKUIX.uiLabel(prLabel) +
				CPLLCSDKUIX.uiStatus(prStatus) +
				(Value.hasStatusIcon ? CPLLCSDKUIX.uiStatusIcon(prStatusIcon) : string.Empty) +
				CPLLCSDKUIX.uiEndofLine(false) +
				CPLLCSDKUIX.uiBeginOfLine(46) +
				CPLLCSDKUIX.uiButtonLabel(prButtonLabel) +
				uiActionAttributes(CPLLCSDKUIX.uiAttributeActionSend) +
				uiNavigationAttributes() +
				CPLLCSDKUIX.uiEndofLine(false) +
				CPLLCSDKUIX.uiBeginOfLine(46) +
				uiCommon() +
				CPLLCSDKUIX.uiEndofLine(true);
		}
		public override void initializeUI()
		{
			onConsole?.Invoke(Id + @" " + Name + @" initializeUI() ENTER " + Label + @" " + Value.uiText + @" " + Value.uiFeedback + @" " + Value.icon);

			// Label becomes the label, Value.uiFeedback the status and Value.uiText the button
			// label.
			setStatus(Label, Value.uiFeedback, Value.icon, Value.uiText);
		}

		/// <summary>
		/// Set the UI components of the member
		/// </summary>
		/// <param name="label">Name associated with the button</param>
		/// <param name="status">Status of the button</param>
		/// <param name="icon">a MDI icon to associate with the button</param>
		/// <param name="button">ID of a button to display on the host</param>
		public void setStatus(string label, string status, string icon, string button)
		{
			onConsole?.Invoke(Id + @" " + Name + @" setStatus() ENTER " + label + @" " + status + @" " + icon + @" " + button);

			setProperty(prLabel, label);
			setProperty(prStatus, status);
			setProperty(prStatusIcon, icon);
			setProperty(prButtonLabel, button);
		}

		/// <summary>
		/// Used to update the UI element
		/// </summary>
		/// <param name="label">Name associated with the button</param>
		/// <param name="status">Status of the button</param>
		/// <param name="icon">a MDI icon to associate with the button</param>
		/// <param name="button">ID of a button to display on the host</param>
		public void updateUI(string label, string status, string icon, string button, bool visible = true, bool enabled = true)
		{
			onConsole?.Invoke(Id + @" " + Name + @" updateUI() ENTER " + label + @" " + status + @" " + icon + @" " + button);

			// Visibility and enabled state are applied first, and then the four texts.
			updateUI(visible, enabled);
			setStatus(label, status, icon, button);
		}
	}
}
