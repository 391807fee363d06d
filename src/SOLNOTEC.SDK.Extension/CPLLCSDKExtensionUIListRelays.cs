using Crestron.DeviceDrivers.EntityModel.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// <c>CPLLCSDKExtensionUIListRelays</c> implements SDK UI List features for managing named UI & DSP relays and controls. 
    /// </summary>
    public class CPLLCSDKExtensionUIListRelays : CPLLCSDKExtensionUIBase
    {

        #region Constructors

        /// <summary>
        /// Builds one status-list slot per relay ID plus one shared alert selector. The status
        /// slots open that selector instead of raising their own actions or events.
        /// </summary>
        public CPLLCSDKExtensionUIListRelays(ICPLLCOwner owner, string type, int id, string item, int number = cMaximum) : base()
        {
            // The trimmed item must be non-blank, because the camel-case form below indexes its
            // first character.
            if (string.IsNullOrWhiteSpace(item)) throw new ArgumentException("Item reference is undefined (empty string).", "Item");
            Owner = owner;
            Settings = owner?.Settings;
            setType(type);
            instanceIndex = id;
            // Clamps the relay count to [0..cLimit]. For example, 60 becomes 50, and the default
            // stays 48.
            instanceCount = Math.Max(0, Math.Min(number, cLimit));
            setItem(item.Trim());

            _itemCompact = CPLLCSDKUIX.uiRemoveSpaces(Item);
            // Lower-cases only the first character. For example, "Relay" gives "relay", which
            // prefixes I/O, property and command names.
            _itemCamel = string.Format("{0}{1}", Char.ToLowerInvariant(_itemCompact[0]), _itemCompact.Substring(1));

            Prefix = "relays";

            hasVisible = false;
            hasEnable = false;

            // A null state means no report yet. setState raises no On/Off event until a first real
            // state has been seen.
            _states = new System.Nullable<bool>[instanceCount];
            _available = Enumerable.Repeat(true, instanceCount).ToArray();


            // Alerts

            _alerts = new CPLLCSDKExtensionUIActionSelector(owner, Item, (id + cLimit), Item);
            // Choice order is significant: handleAlert treats 0 as On and 1 as Off, and Cancel (2)
            // does nothing.
            _alerts.addChoice("On", null);
            _alerts.addChoice("Off", null);
            _alerts.addChoice("Cancel", null);

            // The status list is sized to instanceCount. Only the first Count slots are shown
            // after retrieveAttributes.
            _status = new CPLLCSDKExtensionUIListStatusButton(owner, Item, id, instanceCount, hasAction: true, hasStatusIcon: true);
            foreach (CPLLCSDKExtensionUIStatusButton button in _status.Buttons)
            {
                button.hasSequence = false;
                button.hasEvent = false;

                button.Value.hasNavigation = true;
                button.Value.navigation = _alerts.Show;
            }

        }
        #endregion

        #region Utilities

        /// <summary>
        /// Each entry becomes one sequence action. For example, "toggle" with item "Relay" gives
        /// action "relayToggle", named "Relay Toggle".
        /// </summary>
        private static readonly string[] caButtonCommands = new string[] { "on", "off", "cycle", "toggle" };

        #endregion

        #region Properties

        private string _item;
        /// <summary>
        /// Item name for relay ids and command names. 
        /// </summary>
        public string Item
        {
            get { return _item; }
        }

        private void setItem(string item)
        {
            _item = item;
        }

        /// <summary>
        /// Count of added relays.
        /// </summary>
        public int Count
        {
            get { return _added.Count; }
        }

        /// <summary>
        /// I/O text (extension) for one relay ID.
        /// </summary>
        /// <param name="index">index [0..numberOfButtons]</param>
        /// <returns></returns>
        public string ioText(int index)
        {
            // One-based. For example, item "Relay" and index 0 give "relay1".
            return string.Format("{0}{1}", _itemCamel, (index + 1));
        }
        /// <summary>
        /// I/O label for one relay ID.
        /// </summary>
        /// <param name="index">index [0..numberOfButtons]</param>
        /// <returns></returns>
        public string ioLabel(int index)
        {
            // For example, item "Relay" and index 0 give "Relay 1".
            return string.Format("{0} {1}", Item, (index + 1));
        }
        /// <summary>
        /// Property name for string[] of ID values in names[]. (Command list.) 
        /// </summary>
        public string prValues
        {
            get { return _itemCamel + "Values"; }
        }
        /// <summary>
        /// SIMPL command for button type.
        /// </summary>
        /// <param name="command">command</param>
        /// <returns></returns>
        public string caCommand(string command)
        {
            // For example, "cycle" gives "relayCycle" for item "Relay". The command must be
            // non-empty.
            return string.Format("{0}{1}{2}", _itemCamel, Char.ToUpperInvariant(command[0]), command.Substring(1));
        }
        /// <summary>
        /// Button name for button type items. (String  "item" extension.)
        /// </summary>
        /// <param name="command">command</param>
        /// <returns></returns>
        public string caName(string command)
        {
            return string.Format("{0} {1}{2}", Item, Char.ToUpperInvariant(command[0]), command.Substring(1));
        }

        /// <summary>
        /// Item button by index value.
        /// </summary>
        /// <param name="index">[0..number] index value.</param>
        /// <returns></returns>
        private static string caListOn(int index) { return string.Format("button{0}On", (index + 1)); }
        /// <summary>
        /// Item button by index value.
        /// </summary>
        /// <param name="index">[0..number] index value.</param>
        /// <returns></returns>
        private static string caListOff(int index) { return string.Format("button{0}Off", (index + 1)); }


        #endregion

        public override void Dispose()
        {
            onConsole?.Invoke(Id + " <" + Name + "> Disposed");

            _status?.Dispose();
            _alerts?.Dispose();
        }

        public override void Link(bool isTesting = false)
        {
            onConsole?.Invoke(string.Format("{0} <{1}> Link, isTesting={2}", Id, Name, isTesting));

            // Base linking runs before the children are wired. handleSelect receives list
            // positions, not relay indexes.
            base.Link(isTesting);

            _status.onConsole = forwardConsole;
            _status.onException = onException;
            _status.onButtonPressed = handleSelect;
            _status.Link(isTesting);

            _alerts.onConsole = forwardConsole;
            _alerts.onException = onException;
            _alerts.onButtonPressed = handleAlert;
            _alerts.Link(isTesting);
        }

        /// <summary>
        /// Find added relay index for named item.
        /// </summary>
        /// <param name="name"></param>
        /// <returns>item index, or -1 if not found.</returns>
        public int find(string name)
        {
            if (string.IsNullOrWhiteSpace(name)) return -1;

            // Only named relays are searched. Matching is trimmed and case-insensitive, and the
            // lowest matching relay index wins if names repeat.
            foreach (int index in _added)
            {
                if (string.Equals(_names[index], name.Trim(), StringComparison.OrdinalIgnoreCase)) return index;
            }

            return -1;
        }

        /// <summary>
        /// Indicates if named item exists.
        /// </summary>
        /// <param name="index">name index.</param>
        /// <returns></returns>
        public bool isNamed(int index)
        {
            // Index is a relay index. An empty name marks an unconfigured relay.
            if ((index < 0) || (index >= _names.Count)) return false;

            return (!string.Empty.Equals(_names[index]));
        }

        /// <summary>
        /// Obtain named item by index.
        /// </summary>
        /// <param name="index">item index [0..numberOfButtons].</param>
        /// <returns></returns>
        public string getName(int index)
        {
            if ((index < 0) || (index >= _names.Count)) return string.Empty;

            return _names[index];
        }

        /// <summary>
        /// Set an initial name for an unadded ID (index). Useful to name a relay before they are added by specific name.
        /// </summary>
        /// <param name="index">item name id [0..numberOfButtons]</param>
        /// <param name="name">unadded name</param>
        public void setDefaultName(int index, string name)
        {
            onConsole?.Invoke(string.Format("{0} <{1}> setDefaultName, index={2}, name={3}", Id, Name, index, name));

            // Defaults are read only when retrieveAttributes finds an empty entered name, so a
            // change takes effect on the next retrieve.
            if ((index < 0) || (index >= instanceCount)) return;

            if (string.IsNullOrWhiteSpace(name)) return;

            _default[index] = name.Trim();
        }

        /// <summary>
        /// Clear names set up by setDefaultName().
        /// </summary>
        public void clearDefaultNames()
        {
            onConsole?.Invoke(Id + " <" + Name + "> clearDefaultNames");

            _default.Clear();
        }

        /// <summary>
        /// Gets the count of relays currently on.
        /// </summary>
        /// <returns></returns>
        public int countOn()
        {
            // Relays with no report or marked unavailable do not count as on.
            return _added.Count(x => isOn(x));
        }

        /// <summary>
        /// Establish or retrieve the attributes.
        /// Optional for EssentialsUserInterfaceDriver Button lists. 
        /// </summary>
        public override void establishAttributes()
        {
            onConsole?.Invoke(string.Format("{0} <{1}> Establish Attributes, numberOfButtons={2}", Id, Name, instanceCount));

            // All defined buttons

            for (int index = 0; index < instanceCount; index++)
            {
                Owner.nd.addString(ioText(index), ioLabel(index), "Entered Name for Ouput Relay ID.", string.Empty, false, false);
            }
        }

        /// <summary>
        /// Retrieve the attributes.
        /// </summary>
        public override void retrieveAttributes()
        {
            onConsole?.Invoke(Id + " <" + Name + "> Retrieve Attributes");

            // Rebuilds both lists. _names keeps one entry per relay ID, so it is indexed by relay
            // index. _added holds the relay indexes of named relays, in order.
            _names.Clear();
            _added.Clear();

            List<DriverEntityAvailableValue> values = new List<DriverEntityAvailableValue>();

            // Defined Labels

            for (int index = 0; index < instanceCount; index++)
            {
                string name = Owner.nd.getString(ioText(index))?.Trim() ?? string.Empty;


                //  Use Defaults for Empty Strings

                if (name == string.Empty) if (_default.TryGetValue(index, out string value)) name = value;


                _names.Add(name);

                if (name == string.Empty) continue;


                _added.Add(index);

                values.Add(CPLLCIO.CreateAvailableValue(name, name));
            }

            // List position p shows relay _added[p], so the visible slots are packed with no gaps
            // for unnamed IDs.
            _status.setCount(_added.Count);

            // Property for Defined Names

            removeProperty(prValues);

            addProperty<IEnumerable<DriverEntityAvailableValue>>(prValues).Value = values;

            initializeUI();
        }

        /// <summary>
        /// Establish or retrieve the properties.
        /// Optional for EssentialsUserInterfaceDriver Buttons Lists. 
        /// </summary>
        public override void establishProperties()
        {
            onConsole?.Invoke(Id + " <" + Name + "> Establish Properties");

            _status.establishProperties();

            _alerts.establishProperties();
        }

        /// <summary>
        /// Establish or retrieve the Actions (Commands), Functions, or Method wrappers.
        /// </summary>
        public override void establishActions()
        {
            onConsole?.Invoke(string.Format("{0} <{1}> Establish Actions, count={2}", Id, Name, Count));

            _status.establishActions();
            _alerts.establishActions();

            // Actions

            foreach (string command in caButtonCommands)
            {
                // Always removed, so the commands disappear when no relay is named.
                removeAction(caCommand(command));

                if (Count == 0) continue;

                // Each delegate captures its own foreach command. The name argument is chosen from
                // the prValues list.
                addSequenceAction<string>(caCommand(command), caName(command), _itemCamel, delegate (string name) { command_raise(command, name); }, available: prValues);
            }
        }

        private void handleSelect(int index)
        {
            onConsole?.Invoke(string.Format("{0} <{1}> handleSelect, index={2}, isActive={3}", Id, Name, index, isActive));

            // The index is a list position. Positions beyond the named relays are ignored.
            if (!isActive || (index < 0) || index >= _added.Count) return;

            _selection = _added[index];

            _alerts.setTitle(_names[_selection]);
        }

        private void handleAlert(int index)
        {
            onConsole?.Invoke(string.Format("{0} <{1}> handleAlert, index={2}, selection={3}", Id, Name, index, _selection));

            // Nothing is done before any selection (_selection is -1) or if the selected relay has
            // since lost its name.
            if (!isNamed(_selection)) return;

            switch (index)
            {
                case 0: command(_selection, "on"); break;
                case 1: command(_selection, "off"); break;
            }
        }

        private void command_raise(string cmd, string name)
        {
            onConsole?.Invoke(Id + " <" + Name + "> command_raise, command=" + cmd + ", name=" + name);

            int index = find(name);

            // Names that match no added relay are ignored.
            if (index >= 0) command(index, cmd);
        }

        public void command(int index, string cmd)
        {
            onConsole?.Invoke(string.Format("{0} <{1}> Command, index={2}, cmd={3}, isActive={4}", Id, Name, index, cmd, isActive));

            if (!isActive || !isNamed(index)) return;

            // The handler receives the relay index and the raw command. "toggle" and "cycle" are
            // passed on uninterpreted.
            onCommand?.Invoke(index, cmd);
        }

        public Action<int, string> onCommand = null;

        public override void establishEvents()
        {
            onConsole?.Invoke(string.Format("{0} <{1}> Establish Events, count={2}", Id, Name, Count));

            // Loops over every relay ID so events of relays that are no longer named are removed.
            for (int index = 0; index < instanceCount; index++)
            {
                removeEvent(caListOn(index));
                removeEvent(caListOff(index));

                if (isNamed(index))
                {
                    addEvent(caListOn(index), _names[index] + " On");
                    addEvent(caListOff(index), _names[index] + " Off");
                }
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

            return _status.createUI(indent);
        }

        /// <summary>
        /// Create the User Interface (UI) text for Crestron Navigator.
        /// </summary>
        /// <param name="indent"></param>
        /// <returns></returns>
        public string createAlerts(int indent = 6)
        {
            onConsole?.Invoke(string.Format("{0} <{1}> createAlerts, indent={2}", Id, Name, indent));

            // With no named relays there is nothing to select, so no alert UI is emitted.
            if (Count == 0) return string.Empty;

            return _alerts.createUI(indent);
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

            _status.initializeUI();
            _alerts.initializeUI();

            // The id here is a list position, not a relay index.
            for (int id = 0; id < _added.Count; id++) initializeButtonID(id);
        }

        /// <summary>
        /// Set the state of a relay index.
        /// </summary>
        /// <param name="index">relay index</param>
        /// <param name="on">on state</param>
        /// <param name="available">available or not</param>
        public void setState(int index, bool on, bool available = true)
        {
            onConsole?.Invoke(string.Format("{0} <{1}> setState, index={2}, on={3}, available={4}", Id, Name, index, on, available));

            // The index is a relay index. State is recorded even for unnamed relays, which have no
            // visible slot.
            if ((index < 0) || (index >= instanceCount)) return;

            System.Nullable<bool> last = _states[index];

            _states[index] = on;
            _available[index] = available;

            // Maps the relay index to its list position. The result is -1 when the relay is
            // unnamed.
            int id = _added.IndexOf(index);

            if (id >= 0) initializeButtonID(id);


            //  Never allow null change

            if ((last != null) && (last != on) && available && isNamed(index))
            {
                raiseEvent(on ? caListOn(index) : caListOff(index));
            }
        }

        private void initializeButtonID(int id)
        {
            int relay = _added[id];

            // "Unavailable" overrides the state. A relay with no report yet shows empty status
            // text and no icon. The button label is always "Alert".
            _status.setItem(id, _names[relay], _available[relay] ? (isOn(relay) ? "On" : (isOff(relay) ? "Off" : string.Empty)) : "Unavailable", "Alert", (_available[relay] ? (isOn(relay) ? "device-on" : (isOff(relay) ? "device-off" : string.Empty)) : "device-alert"));
        }

        #region Internals

        private readonly List<string> _names = new List<string>();
        private readonly List<int> _added = new List<int>();
        private readonly Dictionary<int, string> _default = new Dictionary<int, string>();
        private System.Nullable<bool>[] _states;
        private int _selection = -1;
        private bool[] _available;
        private CPLLCSDKExtensionUIListStatusButton _status;
        private CPLLCSDKExtensionUIActionSelector _alerts;
        private string _itemCompact;
        private string _itemCamel;

        /// <summary>
        /// Maximum discussed for API.
        /// </summary>
        public const int cMaximum = 48;

        /// <summary>
        /// Upper limit of relay IDs.
        /// </summary>
        public const int cLimit = 50;

        public const string cmdOn = "on";
        public const string cmdOff = "off";
        public const string cmdToggle = "toggle";
        public const string cmdCycle = "cycle";

        /// <summary>
        /// False when there is no report yet or the relay is unavailable.
        /// </summary>
        private bool isOn(int index) { return _states[index].GetValueOrDefault(false) && _available[index]; }

        /// <summary>
        /// Also false when there is no report yet, so an unknown state is neither on nor off.
        /// </summary>
        private bool isOff(int index) { return (_states[index] == false) && _available[index]; }
        #endregion
    }
}
