using System;
using System.Collections.Generic;

namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// <c>CPLLCSDKExtensionUIListButton</c> implements SDK UI List Button features within a SOLNOTEC Extension. 
    /// </summary>
    public class CPLLCSDKExtensionUIListButton : CPLLCSDKExtensionUIBase
    {
        /// <summary>
        /// Total IDs consumed.
        /// </summary>
        public const int totalIDs = 1;

        /// <summary>
        /// Action when button is pressed.
        /// </summary>
        public Action onButtonPressed = null;

        /// <summary>
        /// Action when button is pressed, with arguments.
        /// </summary>
        public Action<List<string>> onButtonArgs = null;


        #region Constructors

        /// <summary>
        /// The label starts out as the type string until setLabel or a Label assignment replaces
        /// it.
        /// </summary>
        public CPLLCSDKExtensionUIListButton(ICPLLCOwner owner, string type, int id, string source, string itemLabel) : base()
        {
            Owner = owner;
            setType(type);
            instanceIndex = id;
            Prefix = "button";
            Label = type;
            Source = source;
            ItemLabel = itemLabel;
        }
        #endregion

        #region Properties

        private string _label;
        /// <summary>
        /// Label for button list.
        /// </summary>
        public string Label
        {
            get { return _label; }
            set { _label = value; }
        }

        private string _source;
        /// <summary>
        /// Command source for commands in the list.
        /// </summary>
        public string Source
        {
            get { return _source; }
            set { _source = value; }
        }

        private string _itemLabel;
        /// <summary>
        /// List Item label for the buttons.
        /// </summary>
        public string ItemLabel
        {
            get { return _itemLabel; }
            set { _itemLabel = value; }
        }

        private bool _hasAction = true;
        /// <summary>
        /// Option for button click action.
        /// </summary>
        public bool hasAction
        {
            get { return _hasAction; }
            set { _hasAction = value; }
        }

        /// <summary>
        /// By default, a click is reported with the pressed button behavior. This is emitted only
        /// while hasAction is true.
        /// </summary>
        private string _actionParameters = "{\"onClickButtonSettings\": { \"buttonBehavior\": \"pressed\"}}";
        /// <summary>
        /// Button action parameters (processed JSON).
        /// </summary>
        public string ActionParameters
        {
            get { return _actionParameters; }
            set { _actionParameters = value; }
        }


        private string _navigation;
        /// <summary>
        /// Navigation peek page identifier.
        /// </summary>
        public string Navigation
        {
            get { return _navigation; }
            set { _navigation = value; }
        }

        private string _navigationParameters;
        /// <summary>
        /// Navigation peek page JSON parameters.
        /// </summary>
        public string NavigationParameters
        {
            get { return _navigationParameters; }
            set { _navigationParameters = value; }
        }

        #endregion


        #region Common Properties

        public string prLabel
        {
            get { return pr("Label"); }
        }

        public string caCommand
        {
            get { return Id; }
        }

        #endregion


        #region Methods

        public override void Dispose()
        {
            onConsole?.Invoke(Id + " <" + Name + "> Disposed");
        }

        /// <summary>
        /// Establish or retrieve the properties.
        /// Optional for EssentialsUserInterfaceDriver Buttons. 
        /// </summary>
        public override void establishProperties()
        {
            onConsole?.Invoke(Id + " <" + Name + "> Establish Properties, source=" + Source);
            base.establishProperties();
            addProperty<string>(prLabel);
        }

        /// <summary>
        /// Establish or retrieve the Actions (Commands), Functions, or Method wrappers.
        /// </summary>
        public override void establishActions()
        {
            onConsole?.Invoke(string.Format("{0} <{1}> Establish Actions, hasAction={2}", Id, Name, hasAction));

            // Any earlier action is removed first, so repeated calls register at most one handler.
            // With hasAction false, none is left.
            removeAction(caCommand);

            if (hasAction)
            {
                addUIArgsAction(caCommand, handleSelect);
            }
        }

        /// <summary>
        /// Inactive buttons ignore selection. onButtonPressed fires before onButtonArgs, and both
        /// receive the same call.
        /// </summary>
        protected virtual void handleSelect(List<string> args)
        {
            onConsole?.Invoke(string.Format("{0} <{1}> Select, isActive={2}", Id, Name, isActive));

            if (!isActive) return;

            onButtonPressed?.Invoke();
            onButtonArgs?.Invoke(args);
        }

        /// <summary>
        /// Create the User Interface (UI) text for Crestron Navigator.
        /// </summary>
        /// <param name="indent"></param>
        /// <returns></returns>
        public override string createUI(int indent = 15)
        {
            onConsole?.Invoke(string.Format("{0} <{1}> createUI, indent={2}", Id, Name, indent));

            // Navigation markup is emitted only when Navigation has text. NavigationParameters is
            // ignored otherwise.
            bool isNavigation = !string.IsNullOrEmpty(Navigation);

            return
                CPLLCSDKUIX.uiBeginOfLine("button", indent) +
                CPLLCSDKUIX.uiId(Id) +
                CPLLCSDKUIX.uiLabel(prLabel) +
                CPLLCSDKUIX.uiSource(Source) +
                CPLLCSDKUIX.uiItemLabel(ItemLabel) +
                (hasAction ? CPLLCSDKUIX.uiAction(caCommand) : string.Empty) +
                (hasAction ? CPLLCSDKUIX.uiActionParameters(ActionParameters) : string.Empty) +
                (isNavigation ? CPLLCSDKUIX.uiNavigation(Navigation) : string.Empty) +
                (isNavigation ? CPLLCSDKUIX.uiNavigationParameters(NavigationParameters) : string.Empty) +
                uiCommon() +
                CPLLCSDKUIX.uiEndofLine();
        }

        /// <summary>
        /// Initialize method 
        /// for initial "pull" from devices.
        /// Only called once.
        /// Use retreiveAttributes() to keep updated.
        /// </summary>
        public override void initializeUI()
        {
            onConsole?.Invoke(Id + " <" + Name + "> Initialize UI, Label=" + Label);
            setProperty<string>(prLabel, Label);
        }


        /// <summary>
        /// Set label value.
        /// </summary>
        /// <param name="label"></param>
        public void setLabel(string label)
        {
            onConsole?.Invoke(Id + " <" + Name + "> setLabel, Label=" + label);
            Label = label;
            setProperty<string>(prLabel, Label);
        }

        #endregion
    }
}
