/*
 * Maps integer ids to fixed strings through a single switch in Get. Callers either use the text as
 * is, concatenate pieces such as " - " after an id and name, or pass it to String.Format as a
 * composite format with {n} placeholders. Some cases return literals and the lock block returns
 * SOLNOTECCons values, so those strings live in that class. Any id without a case throws
 * ArgumentOutOfRangeException.
 */
using System;

namespace SOLNOTEC.SDK.Device
{
    /// <summary>
    /// The SDK's string table: the strings its classes look up by id (CPLLCSDKDeviceLock here, and the UI
    /// extensions). Console notes follow CPLLCSDKExtensionUIValue ("Id - name - step"); ids, element names
    /// and labels follow the plain UI siblings; the lock ids are SOLNOTECCons' lock block.
    /// </summary>
    internal static class StringTable
    {
        /// <summary>
        /// The switch is on int constants, so a repeated case id fails to compile. Each case
        /// returns a literal or a SOLNOTECCons value; the method keeps no state.
        /// </summary>
        public static string Get(int id)
        {
            switch (id)
            {
                #region Console notes (shared)
                // These separators are meant to be concatenated, so their surrounding spaces are
                // part of the output.
                case 1592887116: return " - ";                              // Id + this + name + step
                case 1592913795: return ", ";                               // between listed values
                case 1592911394: return "-";                                // name-key (friendlyName style)
                // Format strings need at least as many arguments as their highest placeholder plus
                // one, or String.Format throws FormatException. This one needs three.
                case 1592887548: return "{0} - {1} - createUI indent:{2}";
                case 1592899277: return "{0} - {1} - Link isTesting:{2}";
                case 1592898506: return "{0} - {1} - establishActions:{2}";  // DNAV hasSequence, ButtonList Count
                // The leading " - " lets this piece be appended directly after an id and name
                // prefix.
                case 1592899379: return " - Disposing ...";
                case 1592906967: return " - establishAttributes";
                case 1592887707: return " - retrieveAttributes";
                case 1592907036: return " - establishProperties";
                case 1592907099: return " - establishActions";
                case 1592907197: return " - establishEvents";
                case 1592887259: return " - initializeUI";
                // This differs from the entry above only by a trailing space, which separates the
                // text appended after it. The two are not interchangeable.
                case 1592887604: return " - initializeUI ";                 // followed by the text shown
                #endregion

                #region UI common
                // These are plain labels, returned as they are with no placeholders.
                case 1592889818: return "OK";                               // DNAV key name and proceed label
                case 1592889811: return "Cancel";
                #endregion

                #region CPLLCSDKExtensionUIDropDown
                case 1592890211: return "dropDown";                         // Prefix
                case 1592890277: return "DropDown";                         // element
                case 1592898643: return "";                                 // start value (the constructor's Value)
                case 1592890232: return "{0} - {1} - retrieveAttributes value:{2} useSaveState:{3}";
                // This and the next entry wrap a value in single quotes: " - select '" + "Lights"
                // + "'" gives " - select 'Lights'".
                case 1592890196: return " - select '";
                case 1592906313: return "'";
                // This needs six arguments, {0} through {5}.
                case 1592890254: return "{0} - {1} - updateUI visible:{2} enabled:{3} hasAvailable:{4} value:{5}";
                #endregion

                #region CPLLCSDKExtensionUIDNAV
                case 1592889923: return "dnav";                             // Prefix
                // Joins two arguments with no separator, so Format with "dnav" and 2 gives
                // "dnav2".
                case 1592888360: return "{0}{1}";                           // command = Prefix + index + key, as Id
                // The four direction names, used as key names.
                case 1592889944: return "Up";
                case 1592889937: return "Down";
                case 1592890028: return "Left";
                case 1592890043: return "Right";
                case 1592890039: return " - addKey ";
                case 1592888980: return "-Press";                           // sequence name, as CPLLCSDKExtensionUIButton
                case 1592890009: return "{0} - {1} - handleKey key:{2} isActive:{3}";
                case 1592890110: return "DNAV";                             // element
                // Command attribute names, one for each direction plus OK.
                case 1592890101: return "UpCommand";                        // command attributes
                case 1592890072: return "DownCommand";
                case 1592890157: return "LeftCommand";
                case 1592890166: return "RightCommand";
                case 1592890136: return "OKCommand";
                #endregion

                #region CPLLCSDKExtensionUICheckbox
                case 1592889746: return "checkbox";                         // Prefix
                case 1592889835: return "Secondary";                        // pr(): description property
                case 1592889827: return "Checkbox";                         // element
                case 1592889842: return " - setDescription ";
                // This has a trailing space, so the value follows it directly.
                case 1592889304: return " - updateUI ";
                #endregion

                #region CPLLCSDKExtensionUIConfirmation
                case 1592889900: return "confirmation";                     // Prefix
                // These are suffixes, not full names; they are joined to a prefix by the caller.
                case 1592886986: return "Message";                          // pr() suffixes
                case 1592889893: return "ProceedLabel";
                case 1592889906: return "CancelLabel";
                case 1592887420: return "show";                             // Show = "show" + Id, as CPLLCSDKExtensionUIActionSelector
                case 1592889867: return "{0} - {1} - handleProceed isActive:{2}";
                case 1592889960: return "Confirmation";                     // element
                case 1592889983: return " - setMessage ";
                #endregion

                #region CPLLCSDKExtensionUIButtonList
                case 1592889416: return "buttonList";                       // Prefix
                // The backslashes are C# escapes. The returned text contains plain double quotes:
                // "buttonList" : { "item" : "Button_", "example" : "1" }.
                case 1592889390: return "\"buttonList\" : { \"item\" : \"Button_\", \"example\" : \"1\" }"; // Example, as CPLLCSDKExtensionUIListInterlock's
                case 1592889356: return "repeat";                           // RepeatName: the sequence's repeat parameter
                // Several ids return identical text ("{0}{1}" here and in two other cases). They
                // are separate cases, so editing one leaves the others unchanged.
                case 1592889409: return "{0}{1}";                           // ioText: camelItem + number (config id)
                // Separates the two arguments with a space, so "Button" and 3 give "Button 3".
                case 1592889425: return "{0} {1}";                          // ioLabel: Item + number (config title)
                case 1592907664: return "item can not be null or empty";    // as CPLLCSDKDeviceButtonList
                case 1592889369: return "item";                             // paramName
                case 1592889364: return "{0}{1}";                           // camelItem, as CPLLCSDKExtensionUIListRelays
                // The leading space lets this be appended to an item name, so "Button" gives
                // "Button label".
                case 1592889441: return " label";                           // Parameters: "<item> label" | "icon"
                case 1592889469: return "icon";
                case 1592889510: return "saved";                            // ioSave = saved + item (SOLNOTECCons.cs* style)
                case 1592889533: return "select";                           // selectAction
                case 1592889486: return "Select ";                          // selectName
                case 1592889496: return "RepeatRange";                      // pr(): range of the repeat parameter
                // A one-argument format: Format with 2 gives "press2".
                case 1592889493: return "press{0}";                         // event per button, as CPLLCSDKExtensionUIListInterlock
                // The leading space lets this be appended to a name.
                case 1592889091: return " Pressed";                         // event name
                case 1592889572: return "presentValues";                    // = CPLLCSDKExtensionUIButtonList.prValues
                case 1592908082: return " - setItems";
                case 1592889544: return " - handleSelect ";
                case 1592889554: return "{0} - {1} - handleSelectRepeat text:{2} times:{3}";
                // This needs five arguments, {0} through {4}.
                case 1592889654: return "{0} - {1} - handlePress index:{2} times:{3} isActive:{4}";
                case 1592889705: return "{0} - {1} - select index:{2} hasEvents:{3}";
                case 1592889675: return "{0} - {1} - raisePressed index:{2}";
                case 1592908035: return "{0} - {1} - press index:{2}";
                case 1592889771: return "{0} - {1} - restore last:{2} isActive:{3}";
                case 1592889738: return "{0} - {1} - next last:{2}";
                #endregion

                #region CPLLCSDKDeviceLock
                case 1592899247: return "Lock";                             // {0} of the notes
                case 1592899285: return "Lock - ";                          // + Device.Name + step
                // The interval argument is written before a literal "ms", so the caller passes a
                // bare number.
                case 1592899146: return "{0} - {1} - StartMoveTimer interval:{2}ms";
                case 1592899252: return "{0} - {1} - ReportLockState state:{2} isLocked:{3} isMoving:{4}";
                // This needs six arguments, {0} through {5}.
                case 1592908719: return "{0} - {1} - establishAttributes isTesting:{2} model:{3} id:{4} owner:{5}";
                case 1592908797: return "{0} - {1} - establishProperties owner:{2}";
                case 1592908962: return "{0} - {1} - establishActions owner:{2}";
                case 1592899964: return "{0} - {1} - SetLockState isOn:{2} isMoving:{3} value:{4} isLicensed:{5}";
                // Unlike its neighbours, this starts at " - " and numbers its placeholders from
                // {0}, so it is formatted with two arguments and then appended after a prefix.
                case 1592900013: return " - SetLockState isOn:{0} state:{1}";
                case 1592899982: return "{0} - {1} - establishEvents owner:{2} users:{3}";
                // This and the next entry differ only in the case of "update"/"Update" and in
                // their argument count (three versus six).
                case 1592909487: return "{0} - {1} - update isOn:{2}";
                case 1592909493: return "{0} - {1} - Update name:{2} isLicensed:{3} isOn:{4} isMoving:{5} isAvailable:{6}";
                case 1592908626: return " - Link";
                case 1592907246: return " - handleInitialization";
                case 1592907457: return " - update";
                case 1592909514: return " - Update";
                case 1592900130: return " - OnLock";
                case 1592900144: return " - OnUnlock";
                case 1592900100: return " - OnSetAutoLock";
                case 1592900205: return " - OnSetAutoLockTime";
                case 1592900175: return " - OnSetPrivacyMode";
                case 1592900267: return " - OnSetPinCode";
                case 1592900226: return " - OnSetVolume";
                // The lock block ends its literal log text here. The entries from here to the
                // doorbell return names rather than notes.
                case 1592914438: return "Station Setup";                    // configuration step, as CPLLCSDKDeviceCover
                // licence / availability, and the one set true once: as CPLLCSDKDeviceLight's propAvailable / propOnline
                case 1592907128: return SOLNOTECCons.cIsReady;
                case 1592908757: return SOLNOTECCons.cIsOnline;
                // These cases return SOLNOTECCons values instead of literals, so the text comes
                // from that class and changes with it.
                case 1592899331: return SOLNOTECCons.ckState;
                case 1592899344: return SOLNOTECCons.ckAutoLockEnabled;
                case 1592899455: return SOLNOTECCons.ckPrivacyModeEnabled;
                case 1592899300: return SOLNOTECCons.ckLastLockEvent;
                case 1592899417: return SOLNOTECCons.ckSupportedLastLockEvents;
                case 1592899474: return SOLNOTECCons.ckAutoLockDelay;
                case 1592899504: return SOLNOTECCons.ckAutoLockDelayRange;
                case 1592899579: return SOLNOTECCons.ckPinCodeAllChars;     // bool, false, with the PIN codes
                case 1592899594: return SOLNOTECCons.ckWrongPinCodeLimit;
                case 1592899539: return SOLNOTECCons.ckWrongPinCodeLimitRange;
                case 1592899700: return SOLNOTECCons.ckVolumeLevel;
                case 1592899688: return SOLNOTECCons.ckVolumeLevelRange;
                // Action names come after the property names; the names after them are parameter
                // names (enable, delay, limit).
                case 1592899679: return SOLNOTECCons.ckLock;
                case 1592899759: return SOLNOTECCons.ckUnlock;
                case 1592899773: return SOLNOTECCons.ckSetAutoLock;
                case 1592899729: return SOLNOTECCons.ckSetAutoLockDelay;
                case 1592899803: return SOLNOTECCons.ckSetPrivacyMode;
                case 1592899873: return SOLNOTECCons.ckSetWrongPinCodeLimit;
                case 1592899862: return SOLNOTECCons.ckSetVolumeLevel;
                case 1592899716: return SOLNOTECCons.ckEnable;
                case 1592899837: return SOLNOTECCons.ckDelay;
                case 1592899866: return SOLNOTECCons.ckLimit;
                case 1592896360: return SOLNOTECCons.clLevel;               // setVolumeLevel's parameter: the block has none of its own
                case 1592899785: return SOLNOTECCons.caSeconds;             // units of the auto-lock delay
                // The event ids come in pairs, each a short name followed by its display name:
                // "doorbell" with "Doorbell Pressed" and "override" with "Lock Overridden".
                case 1592900070: return "doorbell";                         // events, raised through the paired lock's Trigger(name)
                case 1592900081: return "Doorbell Pressed";
                case 1592900032: return "override";
                case 1592900051: return "Lock Overridden";
                #endregion
            }

            // This is reached only when no case matches. The id is passed as the exception's
            // ActualValue, so it shows which lookup failed.
            throw new ArgumentOutOfRangeException(nameof(id), id, "No string with this id.");
        }
    }
}
