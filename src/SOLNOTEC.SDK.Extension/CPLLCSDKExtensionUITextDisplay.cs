using System;
using SOLNOTEC.SDK.RensaNo;
using SOLNOTEC.SDK.RensaNo.Platform;

namespace SOLNOTEC.SDK.Extension
{
	/// <summary>
	/// CPLLCSDKExtensionUITextDisplay class - Defines a non-navigable text display to be
	/// used for menu or status type of information.
	/// <note type="note">Define no more than 3 lines</note>
	/// </summary>
	public class CPLLCSDKExtensionUITextDisplay : CPLLCSDKExtensionUIBase
	{
		public const int totalIDs = 1;
		/// <summary>
		/// Must equal the number of slots in _text and of the prLine properties. setLine and the
		/// clamp in the constructor both rely on it.
		/// </summary>
		public const int maxLines = 3;
		string _title = string.Empty;
		/// <summary>
		/// Always three slots, whatever Lines is, so writing Text[0..2] never runs out of range.
		/// </summary>
		string[] _text = { string.Empty, string.Empty, string.Empty };
		int _lines = 0;

		/// <summary>
		/// constructor with specific identifiers (the most common that we are likely concerned with)
		/// </summary>
		/// <param name="owner">The cover that owns the device</param>
		/// <param name="type">SDK or Extension type - also the initial title</param>
		/// <param name="id">ID of the command</param>
		/// <param name="lines">Number of text lines to support 0-3 is the displayable range - 0 is just the title line</param>
		public CPLLCSDKExtensionUITextDisplay(ICPLLCOwner owner, String type, int id, int lines = 0)
		{
			Owner = owner;
			setType(type);
			instanceIndex = id;

			Prefix = CPLLCSDKUIX.constTextDisplayPrefix;

			// The type doubles as the initial title until setText or setTitle replaces it.
			Title = type;
			// The value is clamped to 0..maxLines. For example, 5 becomes 3 and -1 becomes 0. With
			// 0, only the title line is shown.
			Lines = Math.Max(0, Math.Min(lines, maxLines));

			// The TextDisplay does not have these...
			hasEnable = false;
		}
		public int Lines { get { return _lines; } private set { _lines = value; } }
		public string Title { get { return _title; } private set { _title = value; } }
		public string[] Text { get { return _text; } private set { _text = value; } }

		public string prTitle { get { return pr(kPropLabel); } }
		public string prLine1 { get { return pr(kPropLine1); } }
		public string prLine2 { get { return pr(kPropLine2); } }
		public string prLine3 { get { return pr(kPropLine3); } }

		public override void Dispose()
		{
			onConsole?.Invoke(Id + @" " + Name + @" Dispose() ENTER");

		}

		/// <summary>
		/// establishProperties - Called during Cover.Start() SDK process to initialize the members on startup
		/// </summary>
		public override void establishProperties()
		{
			onConsole?.Invoke(String.Format(@"establishProperties(Id={0} MemberName={1} {2}) ENTER", Id, Name, Lines));

			// establish all common properties 
			base.establishProperties();

			// Create the title
			addProperty<string>(prTitle, null, null);

			// Line properties are added only up to Lines. createUI uses the same thresholds to
			// emit the line labels, so the two must change together.
			if (Lines > 0)
				addProperty<string>(prLine1, null, null);
			if (Lines > 1)
				addProperty<string>(prLine2, null, null);
			if (Lines > 2)
				addProperty<string>(prLine3, null, null);
		}

		/// <summary>
		/// createUI - UI element for the class member is created
		/// </summary>
		/// <returns>String representing the element</returns>
		public override String createUI(int indent = 15)
		{
			onConsole?.Invoke(String.Format(@"createUI(Id={0} MemberName={1} indent={2} lines={3}) ENTER", Id, Name, indent, Lines));

			// Form the TextDisplay spec
			return CPLLCSDKUIX.uiBeginOfLine(CPLLCSDKUIX.constUIElementTextDisplay, indent) +
				CPLLCSDKUIX.uiId(Id) +
				CPLLCSDKUIX.uiTitle(prTitle) +
				(Lines > 0 ? CPLLCSDKUIX.uiLine1Label(prLine1) : string.Empty) +
				(Lines > 1 ? CPLLCSDKUIX.uiLine2Label(prLine2) : string.Empty) +
				(Lines > 2 ? CPLLCSDKUIX.uiLine3Label(prLine3) : string.Empty) +
				uiCommon() +
				CPLLCSDKUIX.uiEndofLine(true);
		}
		public override void initializeUI()
		{
			onConsole?.Invoke(Id + @" " + Name + @" initializeUI() ENTER " + Title);

			// Initialize the component properties
			setProperty(prTitle, Title);
			setProperty(prLine1, Text[0]);
			setProperty(prLine2, Text[1]);
			setProperty(prLine3, Text[2]);
		}
		/// <summary>
		/// Sets the UI to display the supplied text
		/// </summary>
		/// <param name="title">Major text</param>
		/// <param name="line1"></param>
		/// <param name="line2"></param>
		/// <param name="line3"></param>
		public void setText(string title, string line1 = "", string line2 = "", string line3 = "")
		{
			onConsole?.Invoke(Id + @" " + Name + @" setText() ENTER " + title + @" " + line1 +
				@" " + line2 + @" " + line3);

			// Null parts become empty strings, so the stored title and lines are never null.
			Title = title ?? string.Empty;
			Text[0] = line1 ?? string.Empty;
			Text[1] = line2 ?? string.Empty;
			Text[2] = line3 ?? string.Empty;

			// Update the client
			initializeUI();
		}
		/// <summary>
		/// Set the member's title
		/// </summary>
		/// <param name="title">Name associated with the group</param>
		public void setTitle(string title)
		{
			onConsole?.Invoke(Id + @" " + Name + @" setTitle() ENTER " + title);

			Title = title ?? string.Empty;

			// Update the client
			setProperty(prTitle, Title);
		}
		/// <summary>
		/// Set the specified text line
		/// </summary>
		/// <param name="line">Line to set 1-3</param>
		/// <param name="text">Text to display</param>
		public void setLine(int line, string text)
		{
			onConsole?.Invoke(String.Format(@"Id={0} MemberName={1} setLine({2}) ENTER - {3}", Id, Name, line, text));

			// Line numbers outside 1..maxLines, such as 0 or 4, are ignored and nothing is sent.
			if (line < 1 || line > maxLines)
				return;

			Text[line - 1] = text ?? string.Empty;

			switch (line)
			{
				case 1:
					setProperty(prLine1, Text[0]);
					break;
				case 2:
					setProperty(prLine2, Text[1]);
					break;
				case 3:
					setProperty(prLine3, Text[2]);
					break;
				default:
					return;
			}
		}

		/// <summary>
		/// Update the UI element
		/// </summary>
		/// <param name="title">Name associated with the group</param>
		/// <param name="line1"></param>
		/// <param name="line2"></param>
		/// <param name="line3"></param>
		public void updateUI(string title, string line1 = "", string line2 = "", string line3 = "", bool visible = true)
		{
			onConsole?.Invoke(String.Format(@"Id={0} MemberName={1} updateUI({2}) ENTER - visible={3}", Id, Name, title, visible));

			// Visibility is applied first, then the texts. enabled is always true, since this
			// element has no enable state.
			updateUI(visible, true);
			setText(title, line1, line2, line3);
		}
	}
}
