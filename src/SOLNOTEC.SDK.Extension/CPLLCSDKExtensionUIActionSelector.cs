using System;
using System.Collections.Generic;
using System.Linq;

namespace SOLNOTEC.SDK.Extension
{
	/// <summary>
	/// The CPLLCSDKExtensionUIActionSelector object represents a means to select an action from a list of possiblities.
	/// <summary>
	public class CPLLCSDKExtensionUIActionSelector : CPLLCSDKExtensionUIBase
	{
		#region Constants
		/// <summary>
		/// The total ID numbers consumed by the CPLLCSDKExtensionUIActionSelector instance.
		/// <summary>
		public const int totalIDs = 1;
		#endregion

		#region Delegates and Events
		/// <summary>
		/// onButtonPressed is invoked when a button is pressed.
		/// </summary>
		public Action<int> onButtonPressed;
		#endregion

		#region Fields
		/// <summary>
	    /// The title of this instance.
	    /// </summary>
	    private string _title;
		/// <summary>
		/// Emitted on the group line in createUI.
		/// </summary>
		private string _inputParameters;
		/// <summary>
		/// Positions in this list are the choice indices used in the property and action names.
		/// </summary>
		private List<CPLLCSDKUIXButton> _buttons = new List<CPLLCSDKUIXButton>();
		#endregion

		#region Constructors
		/// <summary>
		/// Creates a new instance of a CPLLCSDKExtensionUIActionSelector class.
		/// <summary>
		public CPLLCSDKExtensionUIActionSelector(ICPLLCOwner owner, string type, int id, string title)
		{
			_notNull(owner);
			_notNull(type);
			instanceIndex = id;
			Prefix = "actionSelector";
			Title = title;
			// No Visible or Enabled properties are created, and createUI does not call uiCommon.
			hasVisible = false;
			hasEnable = false;
		}
		#endregion

		#region Properties
		/// <summary>
		/// The title of this instance.
		/// </summary>
		public string Title
		{
			get {
			return _title; }
			set {
			_title = value; }
		}
		/// <summary>
		/// The input parameters expected when a trigger is navigated to.
		/// </summary>
		public string InputParameters
		{
			get {
			return _inputParameters; }
			set {
			_inputParameters = value; }
		}
		/// <summary>
		/// The collection of choices belonging to this instance.
		/// </summary>
		public List<CPLLCSDKUIXButton> Choices
		{
			get {
			return _buttons; }
			set {
			// Replacing the list does not renumber the buttons' index fields or re-create their
			// properties and actions. The establish methods must run again.
			_buttons = value; }
		}
		/// <summary>
		/// Gets the title property name.
		/// </summary>
		public string prTitle { get { return pr("label"); } }
		/// <summary>
		/// Gets the show path for this instance.
		/// </summary>
		public string Show { get { return "show" + Id; } }
		#endregion
		#region Profile
		/// <summary>
		/// Built from Id: selector id 2 gives "actionSelector2-ex-actionSelector-0" for the first
		/// choice. The label name appends "-label".
		/// </summary>
		private string _choiceId(int index) { return string.Format("{0}-ex-actionSelector-{1}", Id, index); }
		private string _choiceLabel(int index) { return _choiceId(index) + "-label"; }
		#endregion

		#region Methods
		/// <summary>
		/// Disposes any resources consumed by this instance.
		/// <summary>
		public override void Dispose()
		{
			onConsole?.Invoke($"{Id}.{Name}: Disposing");
		}

		/// <summary>
		/// Adds a new choice to this instance.
		/// </summary>
		public CPLLCSDKUIXButton addChoice(string text, string navigation = null)
		{
			onConsole?.Invoke($"{Id}.{Name}: Adding Choice {text}, {navigation}");
			// The index is the count before adding, so the first choice gets 0 and indices match
			// list positions. A null or empty navigation means no navigation.
			CPLLCSDKUIXButton b = new CPLLCSDKUIXButton()
			{
				index = Choices.Count,
				text = text,
				uiText = text,
				active = true,
				hasNavigation = !string.IsNullOrEmpty(navigation),
				navigation = navigation,
			};

			Choices.Add(b);

			return b;
		}

		/// <summary>
		/// Establishes the properties used to expose the dynamic attributes of the device.
		/// <summary>
		public override void establishProperties()
		{
			onConsole?.Invoke($"{Id}.{Name}: Establishing Properties ({Choices.Count})");

			addProperty<string>(prTitle);
			// Choices added after this call get no label property until this runs again, and
			// setProperty skips their labels.
			for (int index = 0; index < Choices.Count; index++)
			{
				addProperty<string>(_choiceLabel(index));
			}
		}

		/// <summary>
		/// Establishes all the actions supported by the implementation.
		/// <summary>
		public override void establishActions()
		{
			onConsole?.Invoke($"{Id}.{Name}: Establishing Actions: {Choices.Count}");

			for (int index = 0; index < Choices.Count; index++)
			{
				// Copy for the closure: a for loop shares one variable, so without it every
				// handler would see Choices.Count.
				int n = index;

				addUIAction(_choiceId(n), () => { handleChoice(n); });
			}
		}

		/// <summary>
		/// Handles changes in choices from a UI button pressed.
		/// </summary>
		protected virtual void handleChoice(int index)
		{
			onConsole?.Invoke($"{Id}.{Name}: handleChoice({index}) {isActive}");

			// Presses are dropped while inactive.
			if (!isActive)
			{
				return;
			}

			onButtonPressed?.Invoke(index);
		}

		/// <summary>
		/// Creates the UX of the instance.
		/// <summary>
		public override string createUI(int indent = 6)
		{
			onConsole?.Invoke($"{Id}.{Name}: createUI({indent})");
			string _ux = CPLLCSDKUIX.uiBeginOfLine("group", indent) + CPLLCSDKUIX.uiId(Id) + CPLLCSDKUIX.uiTitle(prTitle) + CPLLCSDKUIX.uiInputParameters(InputParameters) + CPLLCSDKUIX.uiEndofLine();

			for (int index = 0; index < Choices.Count; index++)
			{
				CPLLCSDKUIXButton b = Choices[index];

				// Navigation and its parameters are emitted only for choices added with a
				// navigation.
				_ux += CPLLCSDKUIX.uiBeginOfLine("button", indent + 3) +
					CPLLCSDKUIX.uiId(_choiceId(index)) +
					CPLLCSDKUIX.uiLabel(_choiceLabel(index)) +
					CPLLCSDKUIX.uiAction(_choiceId(index)) +
					(b.hasNavigation ? CPLLCSDKUIX.uiNavigation(b.navigation) : string.Empty) +
					(b.hasNavigation ? CPLLCSDKUIX.uiNavigationParameters(b.navigationParameters) : string.Empty) +
					CPLLCSDKUIX.uiEndofLine(true);
			}

			_ux += CPLLCSDKUIX.uiEndElement("group", indent);

			return _ux;
		}

		/// <summary>
		/// Initializes the UI to the initial state for the associated instance.
		/// <summary>
		public override void initializeUI()
		{
			onConsole?.Invoke($"{Id}.{Name}: Initializing UI to {Title}");

			setProperty(prTitle, Title);
			for (int index = 0; index < Choices.Count; index++)
			{
				setProperty(_choiceLabel(index), Choices[index].uiText);
			}
		}

		/// <summary>
		/// Sets the title of the UI to the string value provided.
		/// <summary>
		public void setTitle(string title)
		{
			onConsole?.Invoke($"{Id}.{Name}: Setting Title to {title}");

			Title = title;
			setProperty(prTitle, Title);
		}

		/// <summary>
		/// Sets the choice at the specified index to the new text provided.
		/// </summary>
		public void setChoice(int index, string text)
		{
			onConsole?.Invoke($"{Id}.{Name}: setChoice({index}){text}");

			// Out-of-range indices are ignored rather than thrown.
			if (index < 0 || index >= Choices.Count)
			{
				return;
			}

			// Only uiText changes, so a later initializeUI shows the new text while text keeps the
			// original.
			Choices[index].uiText = text;
			setProperty(_choiceLabel(index), text);
		}
		#endregion
	}
}
