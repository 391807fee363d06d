/*
 * Holds a fixed pool of status buttons, each showing a label, a status text, an optional icon and
 * a push-button label. Only as many of them are rendered as the current count allows. The pool
 * size is set once in the constructor and becomes Maximum; setCount later chooses how many leading
 * buttons are shown, and setItem fills individual buttons by index. When built with hasAction,
 * each button gets sequence actions and events, and after Link its presses reach onButtonPressed
 * as a zero-based index. Properties, actions, events, initialization and disposal calls are passed
 * on to the buttons in the pool.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SOLNOTEC.SDK.Extension
{

    /// <summary>
    /// <c>CPLLCSDKExtensionUIListStatusButton</c> extends CPLLCSDKExtensionUIBase to provide a UI Button List
    /// with operational status and sequence "push" buttons. 
    /// </summary>
    public class CPLLCSDKExtensionUIListStatusButton : CPLLCSDKExtensionUIBase
    {

        #region Constructors

        /// <summary>
        /// Example: type "Relay", id 200 and maximum 3 create "Relay 1" to "Relay 3" with ids 200
        /// to 202. Count starts at zero, so createUI returns nothing until setCount is called.
        /// </summary>
        public CPLLCSDKExtensionUIListStatusButton(ICPLLCOwner owner, string type, int id, int maximum = cMaximum, bool hasAction = false, bool hasStatusIcon = false) : base()
        {
            Owner = owner;
            Settings = owner?.Settings;
            setType(type);
            instanceIndex = id;
            // A negative maximum gives an empty pool and a Maximum of zero.
            instanceCount = Math.Max(0, maximum);
            hasActions = hasAction;
            // The single hasAction flag decides actions and events for the list and for each
            // button, and whether each button shows an action.
            hasEvent = hasAction;

            Prefix = "status_buttons";

            // Maximum is fixed here to the pool size and bounds both setCount and setItem.
            setMaximum(instanceCount);

            for (int index = 0; index < instanceCount; index++)
            {
                CPLLCSDKUIXButton ux = new CPLLCSDKUIXButton();
                ux.index = index;
                ux.hasAction = hasAction;
                ux.hasNavigation = false;
                ux.hasStatusIcon = hasStatusIcon;

                CPLLCSDKExtensionUIStatusButton item = new CPLLCSDKExtensionUIStatusButton(owner, string.Format("{0} {1}", type, index + 1), id + index, ux);

                item.hasSequence = hasAction;
                item.hasEvent = hasAction;

                Buttons.Add(item);
            }

        }
        #endregion

        #region Properties

        private List<CPLLCSDKExtensionUIStatusButton> _buttons = new List<CPLLCSDKExtensionUIStatusButton>();
        /// <summary>
        /// List of extendable status buttons.
        /// </summary>
        public List<CPLLCSDKExtensionUIStatusButton> Buttons
        {
            get { return _buttons; }
        }

        private void setButtons(List<CPLLCSDKExtensionUIStatusButton> buttons)
        {
            _buttons = buttons;
        }


        /// <summary>
        /// Number of leading buttons that createUI renders; setCount keeps it within 0 to Maximum.
        /// </summary>
        private int _count;
        /// <summary>
        /// Count value.
        /// </summary>
        public int Count
        {
            get { return _count; }
        }

        private void assignCount(int count)
        {
            _count = count;
        }

        private int _maximum;
        /// <summary>
        /// Maximum value.
        /// </summary>
        public int Maximum
        {
            get { return _maximum; }
        }

        private void setMaximum(int maximum)
        {
            _maximum = maximum;
        }

        #endregion

        /// <summary>
        /// Maximum value numbers extended.
        /// </summary>
        public const int cMaximum = 25;

        /// <summary>
        /// Receives the zero-based index of the pressed button; presses only arrive here after Link
        /// has wired the buttons.
        /// </summary>
        public Action<int> onButtonPressed = null;

        public override void Dispose()
        {
            onConsole?.Invoke(Id + " <" + Name + "> Disposed");

            // Every button in the pool is disposed, including those beyond Count.
            foreach (CPLLCSDKExtensionUIStatusButton item in Buttons)
            {
                item.Dispose();
            }
        }

        public override void Link(bool isTesting = false)
        {
            onConsole?.Invoke(string.Format("{0} <{1}> Link, isTesting={2}", Id, Name, isTesting));

            base.Link(isTesting);

            foreach (CPLLCSDKExtensionUIStatusButton item in Buttons)
            {
                int index = item.Value.index;

                item.onConsole = forwardConsole;
                item.onException = onException;
                // The loop-local index gives each delegate its own button index, and assignment
                // replaces any earlier handler.
                item.onButtonPressed = delegate () { handlePress(index); };
            }
        }

        /// <summary>
        /// Establish or retrieve the properties.
        /// Mandatory for utilizing CPLLCSDKExtensionUIButton. 
        /// </summary>
        public override void establishProperties()
        {
            onConsole?.Invoke(string.Format("{0} <{1}> Establish Properties, count={2}", Id, Name, instanceCount));

            foreach (CPLLCSDKExtensionUIStatusButton item in Buttons)
            {
                item.establishProperties();
            }
        }


        /// <summary>
        /// Establish or retrieve the Actions (Commands), Functions, or Method wrappers.
        /// </summary>
        public override void establishActions()
        {
            onConsole?.Invoke(string.Format("{0} <{1}> Establish Actions, hasAction={2}", Id, Name, hasActions));

            // If hasAction was false at construction, no button actions are registered at all.
            if (!hasActions) return;

            foreach (CPLLCSDKExtensionUIStatusButton item in Buttons)
            {
                item.establishActions();
            }
        }

        protected virtual void handlePress(int index)
        {
            onConsole?.Invoke(string.Format("{0} <{1}> Press, index={2}", Id, Name, index));
            onButtonPressed?.Invoke(index);
        }


        public override void establishEvents()
        {
            onConsole?.Invoke(string.Format("{0} <{1}> Establish Events, hasEvent={2}", Id, Name, hasEvent));

            // Events are registered only when hasEvent is set; the constructor sets it from
            // hasAction.
            if (!hasEvent) return;

            foreach (CPLLCSDKExtensionUIStatusButton item in Buttons)
            {
                item.establishEvents();
            }
        }

        /// <summary>
        /// Create the User Interface (UI) text for Crestron Navigator.
        /// </summary>
        /// <param name="indent"></param>
        /// <returns></returns>
        public override string createUI(int indent = 12)
        {
            onConsole?.Invoke(string.Format("{0} <{1}> createUI, indent={2}, count={3}", Id, Name, indent, Count));

            // Example: Count 0 returns an empty string, Count 1 returns the first button alone at
            // the given indent, and Count 3 wraps buttons 0 to 2 in a control group.
            if (Count < 2) return (Count == 1) ? Buttons[0].createUI(indent) : string.Empty;

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < Count; i++)
            {
                // Grouped buttons are indented three more than the group markers, for example 15
                // inside a group at 12.
                sb.Append(Buttons[i].createUI(indent + 3));
            }
            return CPLLCSDKUIX.uiControlGroupBegin(indent) + sb.ToString() + CPLLCSDKUIX.uiControlGroupEnd(indent);
        }

        /// <summary>
        /// Resupply the actual table count value.
        /// </summary>
        /// <param name="count"></param>
        public void setCount(int count)
        {
            onConsole?.Invoke(string.Format("{0} <{1}> setCount, Count={2}, Maximum={3}", Id, Name, count, Maximum));

            // Example: with Maximum 25, setCount(30) stores 25 and setCount(-2) stores 0.
            assignCount(Math.Max(0, Math.Min(count, Maximum)));
        }

        /// <summary>
        /// Relate setting the status of an item.
        /// </summary>
        /// <param name="index"> Index from [0 to Maximum</param>
        /// <param name="label"> Element label.</param>
        /// <param name="status"> Status text.</param>
        /// <param name="button"> Push button label.</param>
        /// <param name="icon">Optional for Status Icon</param>
        public void setItem(int index, string label, string status, string button, string icon = "")
        {
            onConsole?.Invoke(string.Format("{0} <{1}> setStatus, index={2}, label={3}, status={4}, button={5}", Id, Name, index, label, status, button));

            // The bound is Maximum, not Count, so a button can be filled in before setCount makes
            // it visible; indexes out of range are ignored.
            if ((index < 0) || (index >= Maximum)) return;

            // Argument order differs from this method's parameters: the icon is passed before the
            // button label.
            Buttons[index].setStatus(label, status, icon, button);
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

            // All buttons in the pool are initialized, not only the first Count.
            foreach (CPLLCSDKExtensionUIStatusButton item in Buttons)
            {
                item.initializeUI();
            }
        }
    }
}
