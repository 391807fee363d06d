using System;

using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;

using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK;
using SOLNOTEC.SDK.Device;

namespace SOLNOTEC.SDK.Extension
{ // open namespace SOLNOTEC.SDK.Extension
    public static partial class CPLLCSDKUIX
    { // open class CPLLCSDKUIX
        /// <summary>
        /// Every emitted line ends with CR LF, and the format strings below take it as their last
        /// argument.
        /// </summary>
        public const string cEOL = "\r\n";

        // remove spaces
        public static string uiRemoveSpaces(string input)
        { // open uiRemoveSpaces
            // Removes every occurrence of cESC from the input. A null input throws.
            return input.Replace(cESC, string.Empty);
        } // close uiRemoveSpaces

        // drop the s
        public static string uiSingular(string input)
        { // open uiSingular
            // Drops exactly one trailing lower-case s, and the check is case sensitive: "Blinds"
            // becomes "Blind", but "BLINDS" comes back unchanged. A null input throws.
            return input.EndsWith("s") ? input.Substring(0, input.Length - 1) : input;
        } // close uiSingular

        // bind strings
        public static string bind(string property) => cDSO + property + cDSC;

        // translate
        public static string translate(string key) => kTRN + key;

        // name
        public static string fixedName(string name) => kFIX + name;

        // toString bool
        public static string fixedBool(bool value) => value ? kTRU : kFLS;
        #region --- translations ---

        // new variable
        public static string variable(string name) => kVAR + name;

        // new command
        public static string command(string name) => kCMD + name;

        // Navigation
        public static string navigate(string target)
        { // open navigate
            // if empty do nothing
            if (string.IsNullOrEmpty(target)) { return target; }
            // if a jump or properly done or removed
            if (target == kJMP || target.StartsWith(kNAV) || target.StartsWith(kMVO)) { return target; }
            // else prefix
            return kNAV + target;
        } // close navigate
        #endregion

        #region --- ui integration ---
        // put out the ui header (guaranteed)
        public static string uiHeader(bool home = false, bool room = true)
        { // open uiHeader
            // This overload always writes UHEADER_OPEN_2, where the longer overload writes
            // UHEADER_OPEN_6 with the tile and click slots. Home and room both go into
            // UHEADER_OPEN_3.
            string _home = fixedBool(home);
            string _room = fixedBool(room);
            return cHDR + string.Format(UHEADER_OPEN_, cESC, cEOL) +
                             string.Format(UHEADER_OPEN_1, cESC, cEOL) +
                             string.Format(UHEADER_OPEN_2, cESC, cEOL) +
                             string.Format(UHEADER_OPEN_3, cESC, _home, _room, cEOL) +
                             string.Format(UHEADER_OPEN_9, cESC, cEOL);
        } // close uiHeader

        // put out the ui header (guaranteed)
        public static string uiHeader(bool home = false, bool room = true, bool click = false, bool tile = false, bool pin = false)
        { // open uiHeader
            // overwrite
            if (home || pin) { click = false; tile = false; }
            // Tile is kept only together with click. The line above already clears both when home
            // or pin is set, so tile survives only as tile plus click.
            if (!click && tile) { tile = false; }
            // prepare the parameters
            string _home = fixedBool(home);
            string _room = fixedBool(room);
            // When tile survives the overrides (which now means click is on too), the tile slot
            // stays empty. In every other case it carries UHEADER_NOTILE.
            string _tile = tile ? string.Empty : UHEADER_NOTILE;
            if (!tile && !click) { _tile = UHEADER_NOTILE; }
            // The click slot holds UHEADER_CLICK only when click survives. For example, home true
            // gives no click text and UHEADER_NOTILE.
            string _click = click ? UHEADER_CLICK : string.Empty;
            // do the stuff
            return cHDR + string.Format(UHEADER_OPEN_, cESC, cEOL) +
                             string.Format(UHEADER_OPEN_1, cESC, cEOL) +
                             string.Format(UHEADER_OPEN_6, cESC, _tile, _click, cEOL) +
                             string.Format(UHEADER_OPEN_3, cESC, _home, _room, cEOL) +
                             string.Format(UHEADER_OPEN_9, cESC, cEOL);
        } // close uiHeader

        // put out the ui tile (for this platform extension)
        public static string uiTile(bool home, bool room, string icon, string status = null, string action = null, string navigation = null, string secondaryIcon = null, string altIconText = null, int indent = 3)
        { // open uiTile
            // uiAttribute drops any attribute whose value is null or empty, so unused optional
            // arguments vanish from the line. The action gets the command prefix only when it is
            // given. The navigation goes through navigate, which leaves empty, jump and already
            // prefixed targets untouched. Home and room are always written.
            return uiBeginOfLine(UHEADER_LIST, indent) +
                      uiAttribute(UHEADER_LIST_ICON, icon) +
                      uiAttribute(UHEADER_LIST_ALT, altIconText) +
                      uiAttribute(UHEADER_LIST_STATUS, status) +
                      uiAttribute(UHEADER_LIST_ACTION, string.IsNullOrEmpty(action) ? null : command(action)) +
                      uiAttribute(UHEADER_LIST_NAVIGATION, navigate(navigation)) +
                      uiAttribute(UHEADER_LIST_SECICON, secondaryIcon) +
                      uiAttribute(UHEADER_LIST_HOME, fixedBool(home)) +
                      uiAttribute(UHEADER_LIST_ROOM, fixedBool(room)) +
                      uiEndofLine();

        } // close uiTile

        // put out the ui page begin
        public static string uiPageBegin(string page, bool isDefault = false)
        { // open uiPageBegin
            // isDefault is written as the fixed boolean text, never as a raw bool.
            string _default = fixedBool(isDefault);

            // UHEADER_PAGE takes the page and the default flag, and UHEADER_PAGE_1 follows on its
            // own line.
            return string.Format(UHEADER_PAGE, cESC, page, _default, cEOL) +
                      string.Format(UHEADER_PAGE_1, cESC, cEOL);
        } // close uiPageBegin

        /// <summary>
        /// Appends UHEADER_PAGE_2 to the page name. The titled uiPageBegin uses this for its
        /// subtitle.
        /// </summary>
        public static string uiPageSubTitle(string page)
        { // open uiPageSubTitle
            return page + UHEADER_PAGE_2;
        } // close uiPageSubTitle

        // put out the ui page begin
        public static string uiPageBegin(string page, string title, string inputParameters = null)
        { // open uiPageBegin
            // The title is inserted as given between kIAT and kDN. The input parameters, wrapped
            // in kIAP and kCPP, are added only when non-empty, so null and empty give the same
            // output.
            return string.Format(UHEADER_PAGE_3, cESC, page) +
                      kIAT + title + kDN +
                      uiPageSubTitle(page) +
                      kCUA +
                      (string.IsNullOrEmpty(inputParameters) ? string.Empty : kIAP + inputParameters + kCPP) +
                      kCLT + string.Format(UHEADER_PAGE_1, cESC, cEOL);
        } // close uiPageBegin

        // put out the ui page end
        public static string uiPageEnd()
        { // open uiPageEnd
            // Two closing lines that end a page opened by either uiPageBegin overload.
            return string.Format(UHEADER_PAGE_4, cESC, cEOL) +
                      string.Format(UHEADER_PAGE_5, cESC, cEOL);
        } // close uiPageEnd

        // put out the ui alert group list begin
        public static string uiAlertsBegin(int indent = 3) => new string(' ', indent) + UHEADER_PAGE_6;
        // put out the ui alert group list end
        public static string uiAlertsEnd(int indent = 3) => new string(' ', indent) + UHEADER_PAGE_7;

        // put out the ui footer (guaranteed)
        public static string uiFooter(string alerts = "")
        { // open uiFooter
            // With no alerts, the fixed UHEADER_FOOT_1 line is written. Otherwise the alerts text
            // goes between the alert list begin and end at indent 3. UHEADER_FOOT_2 is appended
            // without formatting or its own cEOL.
            return string.Format(UHEADER_FOOT_, cESC, cEOL) +
                      (string.IsNullOrEmpty(alerts) ? string.Format(UHEADER_FOOT_1, cESC, cEOL) : uiAlertsBegin() + alerts + uiAlertsEnd()) +
                      UHEADER_FOOT_2;
        } // close uiFooter

        // put out the ui control group list begin
        public static string uiControlGroupBegin(int indent = 12) => new string(' ', indent) + UHEADER_GRPC;
        // put out the ui control group list begin
        public static string uiControlGroupBegin(string visible, int indent = 12) => new string(' ', indent) + UHEADER_GRPC_1 + uiVisible(visible) + kCLT;
        // put out the ui button group list begin
        public static string uiButtonGroupBegin(int indent = 15) => new string(' ', indent) + UHEADER_GRPB;
        // put out the ui button group list begin
        public static string uiButtonGroupBegin(string visible, int indent = 15) => new string(' ', indent) + UHEADER_GRPB_1 + uiVisible(visible) + kCLT;
        // put out the ui button group list end
        public static string uiButtonGroupEnd(int indent = 15) => new string(' ', indent) + UHEADER_GRPB_2;
        // put out the ui control group list end
        public static string uiControlGroupEnd(int indent = 12) => new string(' ', indent) + UHEADER_GRPC_2;

        // put out attribute
        public static string uiBeginOfLine(string element, int indent) => string.Format(UHEADER_LINE_BEGIN, new string(' ', indent), element);

        // put out attribute
        public static string uiBeginOfLine(int indent) => new string(' ', indent) ?? string.Empty;

        // put out attribute
        public static string uiNewLine(int indent) => cEOL + new string(' ', indent);

        // put out attribute
        public static string uiEndofLine(bool close = true) => (close ? UHEADER_LINE_END : string.Empty) + cEOL;

        // put out attribute
        public static string uiEndElement(string element, int indent) => new string(' ', indent) + UHEADER_ELEMENT + element + kCLT;

        // put out attribute (a double quote in the value, as in JSON parameters, is written as &quot;)
        public static string uiAttribute(string name, string value) => string.IsNullOrEmpty(value) ? string.Empty : name + kEQT + value.Replace("\"", "&quot;") + UHEADER_ATTRIB;

        // put out attribute with property
        public static string uiBound(string name, string property) => uiAttribute(name, bind(property));

        // put out attribute with command
        public static string uiCommand(string name, string command) => uiAttribute(name, CPLLCSDKUIX.command(command));

        // put out attribute with boolean
        public static string uiFixedBool(string name, bool value) => uiAttribute(name, fixedBool(value));

        // put out identifier
        public static string uiId(string id) => UHEADER_ID + id + UHEADER_ATTRIB;

        // put out icon property
        public static string uiIcon(string property) => uiBound(UHEADER_LIST_ICON, property);

        // put out status property
        public static string uiStatus(string property) => uiBound(UHEADER_LIST_STATUS, property);

        // put out status icon property
        public static string uiStatusIcon(string property) => uiBound(UHEADER_LIST_STATICON, property);

        // put out label property
        public static string uiLabel(string property) => uiBound(UHEADER_LIST_LABEL, property);

        // put out secondary label property
        public static string uiSecondaryLabel(string property) => uiBound(UHEADER_LIST_NAV, property);

        // put out value property
        public static string uiValue(string property) => uiBound(UHEADER_LIST_VAL, property);

        // put out toggle value property
        public static string uiToggleValue(string property) => uiBound(UHEADER_LIST_BOOL, property);

        // put out slider value property
        public static string uiSliderValue(string property) => uiBound(UHEADER_LIST_LVALUE, property);

        // put out title for led
        public static string uiTitle(string property) => uiBound(UHEADER_LED_TITLE, property);

        // put out line 1 label property
        public static string uiLine1Label(string property) => uiBound(UHEADER_LIST_LINE1, property);

        // put out line 2 label property
        public static string uiLine2Label(string property) => uiBound(UHEADER_LIST_LINE2, property);

        // put out line 3 label property
        public static string uiLine3Label(string property) => uiBound(UHEADER_LIST_LINE3, property);

        // put out button label property
        public static string uiButtonLabel(string property) => uiBound(UHEADER_LIST_BTNT, property);

        // put out visible property
        public static string uiVisible(string property) => uiBound(UHEADER_LIST_VISIBLE, property);

        // put out enabled property
        public static string uiEnabled(string property) => uiBound(UHEADER_LIST_ENABLED, property);

        // put out format property
        public static string uiFormat(string property) => uiBound(UHEADER_LIST_FORMAT, property);

        // put out radial value property
        public static string uiRadialValue(string property) => uiBound(UHEADER_LIST_RVALUE, property);

        // put out gauge fill colour property
        public static string uiGaugeFillColor(string property) => uiBound(UHEADER_LIND_GAUGE, property);

        // put out error text property
        public static string uiErrorText(string property) => uiBound(UHEADER_LIND_ERROR, property);

        // put out source property
        public static string uiSource(string property) => uiBound(UHEADER_PROMPT_SOURCE, property);

        // put out message label property
        public static string uiMessageLabel(string property) => uiBound(UHEADER_PROMPT_MESSAGE, property);

        // put out proceed label property
        public static string uiProceedButtonLabel(string property) => uiBound(UHEADER_PROMPT_TEXT, property);

        // put out cancel label property
        public static string uiCancelButtonLabel(string property) => uiBound(UHEADER_PROMPT_QUIT, property);

        // put out item label property
        public static string uiItemLabel(string subProperty) => uiAttribute(UHEADER_LIST_ITEM, kITM + subProperty + cDSC);

        // put out item label property
        public static string uiAction(string command) => uiCommand(UHEADER_LIST_ACTION, command);

        // put out item label property
        public static string uiButtonAction(string command) => uiCommand(UHEADER_LIST_GROUP, command);

        // put out item proceed label property
        public static string uiProceedAction(string command) => uiCommand(UHEADER_PROMPT_SELECT, command);

        // put out item button press label property
        public static string uiButtonPressAction(string command) => uiCommand(UHEADER_LIST_PRESS, command);

        // put out item label property
        public static string uiDNAVAction(string name, string command) => uiCommand(name, command);

        // put out item label property
        public static string uiNavigation(string target) => uiAttribute(UHEADER_LIST_NAVIGATION, navigate(target));

        // put out itemaction parameters
        public static string uiActionParameters(string parameters) => uiAttribute(UHEADER_LIST_ACTPARM, parameters);

        // put out navigation parameters
        public static string uiNavigationParameters(string parameters) => uiAttribute(UHEADER_LIST_NAVPARM, parameters);

        // put out input parameters
        public static string uiInputParameters(string parameters) => uiAttribute(UHEADER_PAGE_INPARM, parameters);
        #endregion

        // clean it for the input parameters we output
        public static string cleanIt(string input)
        { // open cleanIt
            // Removes every kTRN that translate() adds: cleaning translate(k) gives k back. A null
            // input throws, so every settings text passed in must be set.
            return input.Replace(kTRN, string.Empty);
        } // close cleanIt


        #region --- ui tile ---

        // make an open button
        public static CPLLCSDKUIXButton openButton(CPLLCSDKDeviceSettings settings)
        { // open openButton
            // Each button's moving text comes from the opposite direction: open takes uiClosing,
            // and close takes uiOpening. Every ui text goes through cleanIt, so none of these
            // settings may be null.
            return new CPLLCSDKUIXButton()
            {
                icon = settings.iconOpen,
                text = settings.textOpen,
                uiText = cleanIt(settings.uiOpen),
                uiFeedback = cleanIt(settings.uiOpenFeedback),
                uiMoving = cleanIt(settings.uiClosing),
                active = settings.hasOpen,
            };
        } // close openButton

        // make an close button
        public static CPLLCSDKUIXButton closeButton(CPLLCSDKDeviceSettings settings)
        { // open closeButton
            return new CPLLCSDKUIXButton()
            {
                icon = settings.iconClose,
                text = settings.textClose,
                uiText = cleanIt(settings.uiClose),
                uiFeedback = cleanIt(settings.uiCloseFeedback),
                uiMoving = cleanIt(settings.uiOpening),
                active = settings.hasClose
            };
        } // close closeButton

        // make an stop button
        public static CPLLCSDKUIXButton stopButton(SOLNOTECBaseDeviceOpenCloseStop device, CPLLCSDKDeviceSettings settings)
        { // open stopButton
            // Stop has no moving text of its own, so uiMoving repeats uiStop. Active comes from
            // the device's hasStop, not from settings as it does for open and close.
            return new CPLLCSDKUIXButton()
            {
                icon = settings.iconStop,
                text = settings.textStop,
                uiText = cleanIt(settings.uiStop),
                uiFeedback = cleanIt(settings.uiStopFeedback),
                uiMoving = cleanIt(settings.uiStop),
                active = device.hasStop
            };
        } // close stopButton
        #endregion

    } // close class CPLLCSDKUIX

    // the list item class
    public class CPLLCSDKUIXButton 
    { // open class CPLLCSDKUIXButton
        /// <summary>
        /// Holder for one tile button. Strings start empty rather than null, hasAction starts true,
        /// and every other flag starts false.
        /// </summary>
        private int _index;
        private string _id = string.Empty;
        private string _icon = string.Empty;
        private string _text = string.Empty;
        private string _uiText = string.Empty;
        private string _uiFeedback = string.Empty;
        private string _uiMoving = string.Empty;
        private bool _active;
        private bool _hasAction = true;
        private string _actionParameters = string.Empty;
        private bool _hasNavigation;
        private string _navigation = string.Empty;
        private string _navigationParameters = string.Empty;
        private bool _noAttributes;
        private bool _hasStatusIcon;

        // constructor
        public CPLLCSDKUIXButton()
        { // open constructor
        } // close constructor

        // public properties
        public int index { get { return _index; } set { _index = value; } } // position
        public string id { get { return _id; } set { _id = value; } } // identifier
        public string icon { get { return _icon; } set { _icon = value; } } // icon identifier
        public string text { get { return _text; } set { _text = value; } } // text
        public string uiText { get { return _uiText; } set { _uiText = value; } } // ui translation text
        public string uiFeedback { get { return _uiFeedback; } set { _uiFeedback = value; } } // ui translation feedback
        public string uiMoving { get { return _uiMoving; } set { _uiMoving = value; } } // ui translation moving
        public bool active { get { return _active; } set { _active = value; } } // active
        public bool hasAction { get { return _hasAction; } set { _hasAction = value; } } // hasAction
        public string actionParameters { get { return _actionParameters; } set { _actionParameters = value; } } // action parameter string
        public bool hasNavigation { get { return _hasNavigation; } set { _hasNavigation = value; } }  // hasNavigation
        public string navigation { get { return _navigation; } set { _navigation = value; } } // navigation modulename
        public string navigationParameters { get { return _navigationParameters; } set { _navigationParameters = value; } } // navigation parameters
        public bool noAttributes { get { return _noAttributes; } set { _noAttributes = value; } } // control
        public bool hasStatusIcon { get { return _hasStatusIcon; } set { _hasStatusIcon = value; } }  // status icon

        // ToString()
        public override string ToString()
        { // open ToString
            // Shows index, id, icon, text, active, navigation and hasAction only. The ui texts and
            // parameters are left out.
            return string.Format("Button {0} - {1}, {2}, {3}, {4}, {5}, {6}", index, id, icon, text, active, navigation, hasAction);
        } // close ToString

    } // close class CPLLCSDKUIXButton
} // close namespace SOLNOTEC.SDK.Extension
