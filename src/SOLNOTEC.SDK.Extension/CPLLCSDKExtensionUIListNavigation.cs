/*
 * Builds a fixed set of navigation buttons, each opening its own list page, and passes the
 * extension lifecycle calls on to them. The constructor creates the buttons, and Link wires each
 * button's press back to this list with that button's index. Attributes, properties, actions and
 * UI text are all produced by the buttons themselves. A press is reported upward through
 * onButtonPressed as the zero-based button index. Only buttons whose isValid check passes are
 * rendered or initialized.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SOLNOTEC.SDK.Extension
{

    /// <summary>
    /// <c>CPLLCSDKExtensionUIListNavigation</c> implements SDK UI List Navigation features within a SOLNOTEC Extension. 
    /// </summary>
    public class CPLLCSDKExtensionUIListNavigation : CPLLCSDKExtensionUIBase
    {
        /// <summary>
        /// UI Buttons.
        /// </summary>
        private List<CPLLCSDKExtensionUIButton> _buttons = new List<CPLLCSDKExtensionUIButton>();


        /// <summary>
        /// Maximum discussed for API.
        /// </summary>
        public const int cMaximum = 10;

        /// <summary>
        /// Receives the zero-based index of the pressed button; it may stay null, in which case
        /// presses are only logged.
        /// </summary>
        public Action<int> onButtonPressed = null;

        #region Constructors


        /// <summary>
        /// A negative number is clamped to zero buttons. Example: id 100 and number 3 give buttons
        /// with ids 100, 101 and 102 that navigate to "list1", "list2" and "list3".
        /// </summary>
        public CPLLCSDKExtensionUIListNavigation(ICPLLCOwner owner, string type, int id, int number = cMaximum) : base()
        {
            Owner = owner;
            setType(type);
            instanceIndex = id;
            instanceCount = Math.Max(0, number);

            Prefix = "list";

            hasVisible = false;
            hasEnable = false;

            // Create Buttons

            for (int i = 0; i < instanceCount; i++)
            {
                CPLLCSDKUIXButton ux = new CPLLCSDKUIXButton();
                ux.index = i;
                ux.icon = "device-list";
                // Placeholder text; retrieveAttributes later copies each button's text into its
                // feedback value.
                ux.text = "N/A";
                ux.hasNavigation = true;
                ux.navigation = string.Format("list{0}", i + 1);

                CPLLCSDKExtensionUIButton item = new CPLLCSDKExtensionUIButton(Owner, string.Format("Button {0}", i + 1), id + i, ux);
                // Press, sequence, visibility and enable features are turned off on each button,
                // matching the list's own hasVisible and hasEnable settings.
                item.usePress = false;
                item.hasSequence = false;
                item.hasVisible = false;
                item.hasEnable = false;

                Buttons.Add(item);
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// UI Buttons run by this list.
        /// </summary>
        public List<CPLLCSDKExtensionUIButton> Buttons
        {
            get { return _buttons; }
        }

        private void setButtons(List<CPLLCSDKExtensionUIButton> buttons)
        {
            _buttons = buttons;
        }

        #endregion

        public override void Dispose()
        {
            onConsole?.Invoke(Id + " <" + Name + "> Disposed");

            // Each button is disposed with the list, since the list creates and holds them.
            foreach (CPLLCSDKExtensionUIButton item in Buttons)
            {
                item.Dispose();
            }
        }

        public override void Link(bool isTesting = false)
        {
            onConsole?.Invoke(string.Format("{0} <{1}> Link, isTesting={2}", Id, Name, isTesting));

            // Base linking runs first, then every button gets this list's console and exception
            // handlers.
            base.Link(isTesting);

            foreach (CPLLCSDKExtensionUIButton item in Buttons)
            {
                // The index is copied into a local declared inside the loop, so each delegate
                // captures its own button's index rather than a shared variable.
                int index = item.Value.index;

                item.onConsole = forwardConsole;
                item.onException = onException;
                // Assignment replaces any earlier handler, so calling Link again does not stack
                // callbacks.
                item.onButtonPressed = delegate () { handlePress(index); };
            }
        }


        /// <summary>
        /// Establish or retrieve the attributes.
        /// Optional for EssentialsUserInterfaceDriver Button lists. 
        /// </summary>
        public override void establishAttributes()
        {
            onConsole?.Invoke(Id + " <" + Name + "> Establish Attributes");

            foreach (CPLLCSDKExtensionUIButton item in Buttons)
            {
                // Attribute labels are one-based, so the button at index 0 is set up as "Label 1".
                item.establishAttributes(
                    string.Format("Label {0}", item.Value.index + 1),
                    "Entered string for Button label.",
                    string.Empty
                    );
            }
        }

        /// <summary>
        /// Retrieve the attributes.
        /// </summary>
        public override void retrieveAttributes()
        {
            onConsole?.Invoke(Id + " <" + Name + "> Retrieve Attributes");

            foreach (CPLLCSDKExtensionUIButton item in Buttons)
            {
                item.retrieveAttributes();
                // The text retrieved for each button is mirrored into its feedback value, so the
                // feedback shows the same text as the button.
                item.Value.uiFeedback = item.Value.text;
            }
        }

        /// <summary>
        /// Establish or retrieve the properties.
        /// Optional for EssentialsUserInterfaceDriver Buttons Lists. 
        /// </summary>
        public override void establishProperties()
        {
            onConsole?.Invoke(Id + " <" + Name + "> Establish Properties");

            foreach (CPLLCSDKExtensionUIButton item in Buttons)
            {
                item.establishProperties();
            }
        }

        /// <summary>
        /// Establish or retrieve the Actions (Commands), Functions, or Method wrappers.
        /// </summary>
        public override void establishActions()
        {
            onConsole?.Invoke(Id + " <" + Name + "> Establish Actions");

            // Buttons
            foreach (CPLLCSDKExtensionUIButton item in Buttons)
            {
                item.establishActions();
            }
        }

        protected virtual void handlePress(int index)
        {
            onConsole?.Invoke(string.Format("{0} <{1}> Press, index={2}", Id, Name, index));
            onButtonPressed?.Invoke(index);
        }

        /// <summary>
        /// Create the User Interface (UI) text for Crestron Navigator.
        /// </summary>
        /// <param name="indent"></param>
        /// <returns></returns>
        public override string createUI(int indent = 15)
        {
            onConsole?.Invoke(string.Format("{0} <{1}> createUI, indent={2}", Id, Name, indent));

            StringBuilder sb = new StringBuilder();

            // Buttons that fail isValid contribute no text; if none pass, the result is an empty
            // string.
            foreach (CPLLCSDKExtensionUIButton item in Buttons.Where(x => x.isValid()))
            {
                sb.Append(item.createUI(indent));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Initialize method 
        /// for initial "pull" from devices.
        /// Only called once.
        /// Use retreiveAttributes() to keep updated.
        /// </summary>
        public override void initializeUI()
        {
            onConsole?.Invoke(Id + " <" + Name + "> Initialize UI");

            // Uses the same valid-only filter as createUI, so only the buttons that were rendered
            // are initialized.
            foreach (CPLLCSDKExtensionUIButton item in Buttons.Where(x => x.isValid()))
            {
                item.initializeUI();
            }
        }
    }
}
