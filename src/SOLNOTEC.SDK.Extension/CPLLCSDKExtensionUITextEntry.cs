using System;
using SOLNOTEC.SDK.RensaNo;
using SOLNOTEC.SDK.RensaNo.Platform;

namespace SOLNOTEC.SDK.Extension
{
	/// <summary>
	/// This class is a UI driver that provides the ability to enter alphenumeric input and share back.
	/// <note type="note">Numeric i.e. (.45), hex, and passwords (mask) are overlap variants)</note>
	/// </summary>
	public class CPLLCSDKExtensionUITextEntry : CPLLCSDKExtensionUIValue<string>
	{
		/// <summary>
		/// Both flags are written into the spec as fixed attributes when createUI builds it.
		/// </summary>
		bool _obscure;
		bool _numeric;

		/// <summary>
		/// constructor with specific identifiers (the most common that we are likely concerned with)
		/// </summary>
		/// <param name="owner">The cover that owns the device</param>
		/// <param name="type">SDK or Extension type</param>
		/// <param name="id">ID of the command</param>
		/// <param name="obscure">Mask the text for entry</param>
		/// <param name="numeric">Restrict to numeric input</param>
		public CPLLCSDKExtensionUITextEntry(ICPLLCOwner owner, String type, int id, bool obscure = false, bool numeric = false) :
			base(owner, type, id, CPLLCSDKUIX.constTextEntryPrefix)
		{
			// The entry value is not persisted and does not take part in sequencing. It starts as
			// an empty string.
			obscureInput = obscure;
			numericInputOnly = numeric;

			// Does not support mixed mode sequencing...
			hasSequence = false;

			// and has no persistence by design
			hasSave = false;

			// so we default it here...
			Value = string.Empty;
		}

		public bool obscureInput { get { return _obscure; } set { _obscure = value; } }
		public bool numericInputOnly { get { return _numeric; } set { _numeric = value; } }

		/// <summary>
		/// Error text shown with the entry. It is added in establishProperties and cleared by
		/// clearError and clear.
		/// </summary>
		public string prError { get { return pr(kPropError); } }

		/// <summary>
		/// establishProperties - Called during Cover.Start() SDK process to initialize the members on startup
		/// </summary>
		public override void establishProperties()
		{
			onConsole?.Invoke(Id + @" " + Name + @" establishProperties() ENTER");

			// establish all common properties 
			base.establishProperties();

			// Error text
			addProperty<string>(prError, null, null);
		}

		/// <summary>
		/// createUI - Called during Cover.Start() SDK process
		/// </summary>
		/// <param name="indent">Indentation of the element</param>
		/// <returns>string representing the UI Element for the given member</returns>
		public override String createUI(int indent = 15)
		{
			onConsole?.Invoke(String.Format(@"createUI(Id={0} MemberName={1} indent={2} obscure={3} numeric={4}) ENTER", Id, Name, indent, obscureInput, numericInputOnly));

			// Form the TextEntry spec
			return CPLLCSDKUIX.uiBeginOfLine(CPLLCSDKUIX.constUIElementTextEntry, indent) +
			CPLLCSDKUIX.uiId(Id) +
			CPLLCSDKUIX.uiLabel(prLabel) +
			CPLLCSDKUIX.uiValue(prValue) +
			CPLLCSDKUIX.uiErrorText(prError) +
			CPLLCSDKUIX.uiFixedBool(CPLLCSDKUIX.constUIAttributeTextEntryObscure, obscureInput) +
			CPLLCSDKUIX.uiFixedBool(CPLLCSDKUIX.constUIAttributeTextEntryNumericOnly, numericInputOnly) +
			uiCommon() +
			CPLLCSDKUIX.uiEndofLine(true);
		}

		/// <summary>
		/// Set the error text of the UI element
		/// </summary>
		/// <param name="message">Error text to display</param>
		public void setError(string message)
		{
			// The message is sent as given. Null is not replaced here.
			onConsole?.Invoke(Id + @" " + Name + @" setError() ENTER " + message);

			// Set the value as a string
			setProperty(prError, message);
		}
		/// <summary>
		/// Clear error
		/// </summary>
		public void clearError()
		{
			onConsole?.Invoke(Id + @" " + Name + @" clearError() ENTER");

			// Set the value as a string
			setProperty(prError, string.Empty);
		}
		/// <summary>
		/// Revert any user entry as if cold starting
		/// </summary>
		public void clear()
		{
			onConsole?.Invoke(Id + @" " + Name + @" clear() ENTER");

			// The value is emptied first and the error is then removed, returning the entry to its
			// state at construction.
			setValue(string.Empty);

			// Remove any residue & clear any error...
			clearError();
		}
	}
}
