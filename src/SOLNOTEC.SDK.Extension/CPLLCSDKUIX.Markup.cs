using System;

using SOLNOTEC.SDK;

namespace SOLNOTEC.SDK.Extension
{ // open namespace SOLNOTEC.SDK.Extension
    // the markup part of the ui builder: the Crestron Home ui definition is XML
    //   <?xml ...?>
    //   <uidefinition>                          (indent 0)
    //      <tile ... />                          (indent 3, uiHeader / uiTile)
    //      <layouts>                             (indent 3)
    //         <layout id=".." ...>               (indent 6, uiPageBegin)
    //            <controls>                      (indent 9)
    //               <controlgroup ...>           (indent 12, uiControlGroupBegin)
    //                  <element ... />           (indent 15, uiBeginOfLine .. uiEndofLine)
    //               </controlgroup>
    //            </controls>                     (uiPageEnd)
    //         </layout>
    //      </layouts>                            (uiFooter)
    //      <alerts> ... </alerts>                (indent 3)
    //   </uidefinition>
    // values: {property} bound, ^key translated, #value fixed, command:name / show:page actions
    public static partial class CPLLCSDKUIX
    { // open class CPLLCSDKUIX
        #region --- escapes ---
        // the indentation unit of the header formats ({0}) and what uiRemoveSpaces takes out
        public const string cESC = " ";
        // the document declaration in front of every definition
        public const string cHDR = "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + cEOL;
        // data source open / close: a bound property
        public const string cDSO = "{";
        /// <summary>
        /// Pairs with cDSO, so {name} binds the property called name.
        /// </summary>
        public const string cDSC = "}";
        #endregion

        #region --- tokens ---
        // translation key
        public const string kTRN = "^";
        // fixed value
        public const string kFIX = "#";
        // fixed booleans
        public const string kTRU = kFIX + "true";
        /// <summary>
        /// Gives "#false", and kTRU gives "#true".
        /// </summary>
        public const string kFLS = kFIX + "false";
        // variable
        public const string kVAR = "var:";
        // command
        public const string kCMD = "command:";
        // navigation: show a page, hide (move out) a page, jump back
        public const string kNAV = "show:";
        /// <summary>
        /// hide: pairs with show: and is followed by a page name.
        /// </summary>
        public const string kMVO = "hide:";
        /// <summary>
        /// back takes no colon or page name; it is a complete value on its own.
        /// </summary>
        public const string kJMP = "back";
        // list item sub property: {item.name}
        public const string kITM = cDSO + "item.";
        // attribute equals (opens the value)
        public const string kEQT = "=\"";
        // close tag (ends the line)
        public const string kCLT = ">" + cEOL;
        // page with title: title, bound subtitle, input parameters
        public const string kIAT = " title" + kEQT;
        /// <summary>
        /// These build the rest of a titled layout tag. kIAT + "^Setup" + kDN + "Page1" +
        /// UHEADER_PAGE_2 + kCUA gives title="^Setup" subtitle="{Page1SubTitle}".
        /// </summary>
        public const string kDN = "\" subtitle" + kEQT + cDSO;
        public const string kCUA = cDSC + "\"";
        /// <summary>
        /// Opens inputparameters=" and kCPP closes it. UHEADER_PAGE_INPARM is declared further
        /// down; C# resolves const references in any order.
        /// </summary>
        public const string kIAP = " " + UHEADER_PAGE_INPARM + kEQT;
        public const string kCPP = "\"";
        #endregion

        #region --- actions ---
        // the ui toggle (tile click) command
        public const string Action_Toggle = SOLNOTECCons.caUiToggle;
        #endregion

        #region --- indentation (header formats, {0} = cESC) ---
        /// <summary>
        /// With cESC a single space, kIndent3 is three spaces, kIndent6 six and kIndent9 nine,
        /// matching the depths in the table above.
        /// </summary>
        private const string kIndent3 = "{0}{0}{0}";
        private const string kIndent6 = kIndent3 + kIndent3;
        private const string kIndent9 = kIndent6 + kIndent3;
        #endregion

        #region --- line / element / attribute ---
        // {0} indent, {1} element
        public const string UHEADER_LINE_BEGIN = "{0}<{1} ";
        // self closing element
        public const string UHEADER_LINE_END = "/>";
        // closing element: </element>
        public const string UHEADER_ELEMENT = "</";
        // closes an attribute value
        public const string UHEADER_ATTRIB = "\" ";
        // identifier attribute
        public const string UHEADER_ID = "id" + kEQT;
        #endregion

        #region --- attribute names ---
        /// <summary>
        /// This is the tile element name, not an attribute; UHEADER_OPEN_1 opens the tile with it.
        /// </summary>
        public const string UHEADER_LIST = "tile";
        public const string UHEADER_LIST_ICON = "icon";
        public const string UHEADER_LIST_ALT = "alticontext";
        public const string UHEADER_LIST_STATUS = "status";
        public const string UHEADER_LIST_STATICON = "statusicon";
        public const string UHEADER_LIST_ACTION = "action";
        public const string UHEADER_LIST_NAVIGATION = "navigation";
        public const string UHEADER_LIST_SECICON = "secondaryicon";
        public const string UHEADER_LIST_HOME = "showinhomepage";
        public const string UHEADER_LIST_ROOM = "showinroom";
        public const string UHEADER_LIST_LABEL = "label";
        public const string UHEADER_LIST_NAV = "secondarylabel";
        public const string UHEADER_LIST_VAL = "value";
        public const string UHEADER_LIST_BOOL = "togglevalue";
        public const string UHEADER_LIST_LVALUE = "slidervalue";
        public const string UHEADER_LIST_RVALUE = "radialvalue";
        public const string UHEADER_LIST_LINE1 = "line1label";
        public const string UHEADER_LIST_LINE2 = "line2label";
        public const string UHEADER_LIST_LINE3 = "line3label";
        public const string UHEADER_LIST_BTNT = "buttonlabel";
        public const string UHEADER_LIST_VISIBLE = "visible";
        public const string UHEADER_LIST_ENABLED = "enabled";
        public const string UHEADER_LIST_FORMAT = "format";
        public const string UHEADER_LIST_ITEM = "itemlabel";
        public const string UHEADER_LIST_GROUP = "buttonaction";
        public const string UHEADER_LIST_PRESS = "buttonpressaction";
        public const string UHEADER_LIST_ACTPARM = "actionparameters";
        public const string UHEADER_LIST_NAVPARM = "navigationparameters";
        public const string UHEADER_PAGE_INPARM = "inputparameters";
        public const string UHEADER_LED_TITLE = "title";
        public const string UHEADER_LIND_GAUGE = "gaugefillcolor";
        public const string UHEADER_LIND_ERROR = "errortext";
        public const string UHEADER_PROMPT_SOURCE = "source";
        public const string UHEADER_PROMPT_MESSAGE = "messagelabel";
        public const string UHEADER_PROMPT_TEXT = "proceedbuttonlabel";
        public const string UHEADER_PROMPT_QUIT = "cancelbuttonlabel";
        public const string UHEADER_PROMPT_SELECT = "proceedaction";
        // the action attribute of a status button's button
        public const string uiAttributeActionSend = UHEADER_LIST_GROUP;
        #endregion

        #region --- header (uidefinition + tile + layouts) ---
        // the properties the tile shows: the device's tile icon and status label
        private const string kTileIcon = "UITileOnly";
        private const string kTileStatus = "Label_ST";
        /// <summary>
        /// "{{" and "}}" are format escapes. After string.Format the text reads icon="{UITileOnly}"
        /// status="{Label_ST}", two bound properties, so kTileBinding is only valid inside a format
        /// string.
        /// </summary>
        private const string kTileBinding = UHEADER_LIST_ICON + kEQT + "{{" + kTileIcon + "}}" + UHEADER_ATTRIB +
                                            UHEADER_LIST_STATUS + kEQT + "{{" + kTileStatus + "}}" + UHEADER_ATTRIB;

        // {1} eol
        public const string UHEADER_OPEN_ = "<uidefinition version=\"1\">{1}";
        // {0} esc, {1} eol
        public const string UHEADER_OPEN_1 = kIndent3 + "<" + UHEADER_LIST + "{1}";
        // {0} esc, {1} eol
        public const string UHEADER_OPEN_2 = kIndent6 + kTileBinding + "{1}";
        // {0} esc, {1} home, {2} room, {3} eol
        public const string UHEADER_OPEN_3 = kIndent6 + UHEADER_LIST_HOME + kEQT + "{1}" + UHEADER_ATTRIB +
                                             UHEADER_LIST_ROOM + kEQT + "{2}" + UHEADER_ATTRIB + UHEADER_LINE_END + "{3}";
        // {0} esc, {1} tile (navigation), {2} click (action), {3} eol
        public const string UHEADER_OPEN_6 = kIndent6 + kTileBinding + "{1}{2}{3}";
        // {0} esc, {1} eol
        public const string UHEADER_OPEN_9 = kIndent3 + "<layouts>{1}";

        // not tile only: the tile opens the default page
        public const string UHEADER_NOTILE = UHEADER_LIST_NAVIGATION + kEQT + kNAV + kFIX + "default" + UHEADER_ATTRIB;
        // click: the tile toggles
        public const string UHEADER_CLICK = UHEADER_LIST_ACTION + kEQT + kCMD + Action_Toggle + UHEADER_ATTRIB;
        #endregion

        #region --- page (layout + controls) ---
        // {0} esc, {1} page, {2} default, {3} eol
        public const string UHEADER_PAGE = kIndent6 + "<layout " + UHEADER_ID + "{1}" + UHEADER_ATTRIB + "isdefault" + kEQT + "{2}\">{3}";
        // {0} esc, {1} eol
        public const string UHEADER_PAGE_1 = kIndent9 + "<controls>{1}";
        // the page's subtitle property: page + suffix
        public const string UHEADER_PAGE_2 = "SubTitle";
        // {0} esc, {1} page (the tag goes on with kIAT ... kCLT)
        public const string UHEADER_PAGE_3 = kIndent6 + "<layout " + UHEADER_ID + "{1}\"";
        // {0} esc, {1} eol
        public const string UHEADER_PAGE_4 = kIndent9 + UHEADER_ELEMENT + "controls>{1}";
        // {0} esc, {1} eol
        public const string UHEADER_PAGE_5 = kIndent6 + UHEADER_ELEMENT + "layout>{1}";
        // alerts begin / end (indent in front)
        public const string UHEADER_PAGE_6 = "<alerts" + kCLT;
        /// <summary>
        /// Neither form carries indentation, so the caller writes it first; kCLT ends the line.
        /// </summary>
        public const string UHEADER_PAGE_7 = UHEADER_ELEMENT + "alerts" + kCLT;
        #endregion

        #region --- footer ---
        // {0} esc, {1} eol
        public const string UHEADER_FOOT_ = kIndent3 + UHEADER_ELEMENT + "layouts>{1}";
        // {0} esc, {1} eol: no alerts
        public const string UHEADER_FOOT_1 = kIndent3 + "<alerts " + UHEADER_LINE_END + "{1}";
        /// <summary>
        /// Written at indent 0 with the line end included, closing the definition opened by
        /// UHEADER_OPEN_.
        /// </summary>
        public const string UHEADER_FOOT_2 = UHEADER_ELEMENT + "uidefinition" + kCLT;
        #endregion

        #region --- groups ---
        /// <summary>
        /// The bare forms close the tag at once. The _1 forms stop after the element name so
        /// attributes can follow, and the caller closes them with kCLT. The _2 forms close the
        /// group.
        /// </summary>
        public const string UHEADER_GRPC = "<controlgroup" + kCLT;
        public const string UHEADER_GRPC_1 = "<controlgroup ";
        public const string UHEADER_GRPC_2 = UHEADER_ELEMENT + "controlgroup" + kCLT;
        public const string UHEADER_GRPB = "<buttongroup" + kCLT;
        public const string UHEADER_GRPB_1 = "<buttongroup ";
        public const string UHEADER_GRPB_2 = UHEADER_ELEMENT + "buttongroup" + kCLT;
        #endregion

        #region --- elements ---
        public const string constUIElementStatusButton = "statusbutton";
        public const string constUIElementStatusNavigation = "statusnavigation";
        public const string constUIElementSelectHeader = "subheader";
        public const string constUIElementTextDisplay = "textdisplay";
        public const string constUIElementTextEntry = "textentry";
        /// <summary>
        /// These two are attribute names of the text entry element, not elements.
        /// </summary>
        public const string constUIAttributeTextEntryObscure = "obscureinput";
        public const string constUIAttributeTextEntryNumericOnly = "numericinputonly";

        // id prefixes
        public const string constStatusNavigationPrefix = "SN";
        public const string constSubheaderPrefix = "SH";
        public const string constTextDisplayPrefix = "TD";
        public const string constTextEntryPrefix = "TE";
        #endregion
    } // close class CPLLCSDKUIX
} // close namespace SOLNOTEC.SDK.Extension
