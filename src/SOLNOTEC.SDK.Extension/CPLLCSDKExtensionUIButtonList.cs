/*
 * Keeps a set of identical buttons of which at most one is selected at a time, for example a list
 * of presets. The constructor builds the child buttons. retrieveAttributes then gives each one its
 * text and icon, taken either from configured parameters or from rows passed to setItems, and a
 * button with empty text stays inactive. Later lifecycle calls register properties, a select
 * action (which takes a repeat count when Repeat is above zero) and one event per active button.
 * Child presses wired in Link, the select action, press, next and restore all go through
 * handlePress. handlePress stores the chosen index as Last, saves Last + 1 and fires the
 * callbacks.
 */
using System.Linq;
using SOLNOTEC.SDK.Device;

namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// A UI button that is a toggle or only 1 will be selectable at a time.
    /// This creates the same UI button up to the given number of times. 
    /// </summary>
    public class CPLLCSDKExtensionUIButtonList : CPLLCSDKExtensionUIBase
    {
        ///<summary>The maximum amount of buttons.</summary>
        public const int cMaximum    = 10;
        ///<summary>The maximum amount of buttons that could be allowed if dynamic.</summary>
        public const int cLimit      = 50;
        ///<summary>The property name of the parameters available values.</summary>
        public const string    prValues      = "presentValues";

        /// <summary>
        /// Receives the icon and then the text of the newly selected button on every selection,
        /// including one replayed by restore.
        /// </summary>
        public System.Action<string, string>    onStateChanged;
        /// <summary>
        /// Receives the index of the pressed button after selection has updated Last and the saved
        /// index.
        /// </summary>
        public System.Action<int>               onButtonPressed;
        /// <summary>
        /// Receives the button index and the repeat count; plain presses pass 1, select actions
        /// pass the clamped count.
        /// </summary>
        public System.Action<int,int>           onButtonRepeat;

        private string         itemText;
        ///<summary> The parameters format. Label is required if using the hasAttributes.</summary>
        public string[] Parameters {
            get { return parameters; }
    	    set { parameters = value; }
        }
        private string[]       parameters;
        ///<summary> The example of the format.</summary>
        public string Example {
            get { return example; }
    	    set { example = value; }
        }
        private string         example  = StringTable.Get(1592889390);
        ///<summary> Whether the items come from the device instead of the parameters.</summary>
        public bool            fromDevice {
            get { return isFromDevice; }
    	    set { isFromDevice = value; }
        }
        private System.Collections.Generic.List<CPLLCSDKExtensionUIButton>  buttons = new System.Collections.Generic.List<CPLLCSDKExtensionUIButton>();
        /// <summary>
        /// One string array per button, in Buttons order, rebuilt by each retrieveAttributes;
        /// inactive buttons also get a row, so a row's position always equals the button index.
        /// </summary>
        private System.Collections.Generic.List<string[]>                   values = new System.Collections.Generic.List<string[]>();
        ///<summary> The value of the parameters.. </summary>
        public System.Collections.Generic.List<string[]>  Values {
            get { return values; }
    	    private set { values = value; }
        }
        private bool                                                        isFromDevice;
        ///<summary> The selected index in the Buttons list.</summary>
        public int Last {
            get { return last; }
    	    protected set { last = value; }
        }
        ///<summary> The amount of repeats.. </summary>
        public int Repeat {
            get { return repeat; }
    	    set { repeat = value; }
        }
        /// <summary>
        /// -1 means nothing selected; the saved slot holds Last + 1, so a stored 0 restores as -1.
        /// </summary>
        private int    last = -1;
        /// <summary>
        /// When above zero, the select action also takes a count limited to the range 1 to Repeat.
        /// </summary>
        private int    repeat;
        ///<summary> The name of the sequence action property.. </summary>
        public string RepeatName {
            get { return repeatName; }
    	    set { repeatName = value; }
        }
        private string repeatName = StringTable.Get(1592889356);
        /// <summary>
        /// Parameter key and child button name for a button, using a 1-based number, so index 0 is
        /// formatted with 1.
        /// </summary>
        public string ioText(int index) {
            return string.Format(StringTable.Get(1592889409), camelItem, index + 1);
        }
        public string ioLabel(int index) {
            return string.Format(StringTable.Get(1592889425), Item, index + 1);
        }
        /// <summary>
        /// Rows given to setItems; deviceParameters reads them only when fromDevice is set.
        /// </summary>
        private readonly System.Collections.Generic.List<string[]>  deviceItems = new System.Collections.Generic.List<string[]>();
        public CPLLCSDKExtensionUIButtonList(ICPLLCOwner owner, string type, int id, string item, int number = cMaximum) {
            // Blank item is rejected because camelItem below reads the first character of the
            // compacted item.
            if (string.IsNullOrWhiteSpace(item)) throw new System.ArgumentException(StringTable.Get(1592907664), StringTable.Get(1592889369));
            Owner = owner;
            Settings = owner?.Settings;
            setType(type);
            instanceIndex = id;
            // Count is clamped to 0..cLimit, so 60 becomes 50, -3 becomes 0, and the default gives
            // 10 buttons.
            instanceCount = System.Math.Max(0, System.Math.Min(number, cLimit));
            Item = item.Trim();
            compactItem = CPLLCSDKUIX.uiRemoveSpaces(Item);
            camelItem = string.Format(StringTable.Get(1592889364), char.ToLowerInvariant(compactItem[0]), compactItem.Substring(1));
            // Two columns by default; retrieveAttributes reads at least two, using the first as
            // the button text and the second as its icon.
            Parameters = new string[] { Item.ToLowerInvariant() + StringTable.Get(1592889441), StringTable.Get(1592889469) };
            Prefix = StringTable.Get(1592889416);
            hasVisible = false;
            hasEnable = false;
            // Each child gets id id + i and index i; its own sequence, event and press-trigger
            // behaviour is off so that this list handles selection and events.
            for (int i = 0; i < instanceCount; i++)
                Buttons.Add(new CPLLCSDKExtensionUIButton(Owner, ioText(i), id + i, new CPLLCSDKUIXButton() { index = i }) { hasSequence = false, hasEvent = false, triggerOnPress = false });
        }
        public System.Collections.Generic.List<CPLLCSDKExtensionUIButton> Buttons {
            get { return buttons; }
    	    private set { buttons = value; }
        }
        public string Item { get { return itemText; } private set { itemText = value; } }
        public string ioSave        { get { return StringTable.Get(1592889510) + compactItem; } }
        public string selectAction  { get { return StringTable.Get(1592889533) + compactItem; } }
        public string selectName    { get { return StringTable.Get(1592889486) + Item; } }
        public string selectParameter { get { return camelItem; } }
        private string repeatProperty () {
            return pr(StringTable.Get(1592889496));
        }
        private static string eventName (int index) {
            return string.Format(StringTable.Get(1592889493), index + 1);
        }
        ///<summary>Raised the first time a value is changed.</summary>
        public System.Action<string>    onValueChanged;

        private string         compactItem;
        private string         camelItem;
        /// <summary>
        /// Logs, then disposes every child button this list created.
        /// </summary>
        public override void Dispose() {
            onConsole?.Invoke(Id + StringTable.Get(1592887116) + instanceName + StringTable.Get(1592899379));
            foreach (var button in Buttons)
                button.Dispose();
        }
        ///<summary> Links the callbacks of the buttons to this list. </summary>
        public override void Link(bool isTesting = false) {
            onConsole?.Invoke(string.Format(StringTable.Get(1592899277), Id, instanceName, isTesting));
            base.Link(isTesting);
            // index is copied into a local per button, so each lambda calls handlePress with its
            // own button's index.
            foreach (var button in Buttons) {
                int index = button.Value.index;
                button.onConsole = forwardConsole;
                button.onException = onException;
                button.onButtonPressed = () => handlePress(index);
            }
        }
        /// <summary>
        /// Returns null for an out-of-range index (including Last = -1) or for an inactive button,
        /// so callers can treat both cases as no selection.
        /// </summary>
        protected CPLLCSDKExtensionUIButton find(int index) {
            if (index < 0 || index >= Buttons.Count) return null;
            var button = Buttons[index];
            return button.Value.active ? button : null;
        }
        ///<summary> Finds the references button by text. Returns null if the text is not found. </summary>
        protected CPLLCSDKExtensionUIButton find(string text) {
            // Empty text never matches; among active buttons with equal text, Find returns the
            // lowest index.
            if (string.IsNullOrEmpty(text)) return null;
            return Buttons.Find((x) => x.Value.active && x.Value.text == text);
        }
        /// <summary>
        /// Replaces earlier rows; null leaves none, only the first instanceCount rows are kept, and
        /// a null row becomes empty so its button ends up inactive. Call this before
        /// retrieveAttributes when fromDevice is set.
        /// </summary>
        public void setItems(System.Collections.Generic.IEnumerable<string[]> items) {
            onConsole?.Invoke(Id + StringTable.Get(1592887116) + instanceName + StringTable.Get(1592908082));
            deviceItems.Clear();
            if (items == null) return;
            foreach (var item in items.Take(instanceCount))
                deviceItems.Add(item ?? new string[0]);
        }
        /// <summary>
        /// Always returns cols trimmed strings, using empty for a missing row, missing column or
        /// null cell; with rows [["A"]] and cols 2, index 0 gives ["A", ""] and index 1 gives ["",
        /// ""].
        /// </summary>
        private string[] deviceParameters (int index, int cols) {
            var ret = new string[cols];
            for (int i = 0; i < cols; i++)
                ret[i] = index < deviceItems.Count && i < deviceItems[index].Length ? deviceItems[index][i]?.Trim() ?? string.Empty : string.Empty;
            return ret;
        }
        /// <summary>
        /// Counts only active buttons; inactive ones stay in Buttons.
        /// </summary>
        public int Count {
            get { return Buttons.Count(x => x.Value.active); }
        }
        /// <summary>
        /// Empty when nothing is selected or the selected button is no longer active.
        /// </summary>
        public string getLabel() {
            var button = find(Last);
            return button != null ? button.Value.text : string.Empty;
        }
        public string getIcon() {
            var button = find(Last);
            return button != null ? button.Value.icon : string.Empty;
        }
        public override void establishAttributes() {
            onConsole?.Invoke(Id + StringTable.Get(1592887116) + instanceName + StringTable.Get(1592906967));
            // Configurable parameters exist only when items do not come from the device; the saved
            // index slot is always registered, defaulting to 0 (no selection).
            if (!fromDevice)
                for (int i = 0; i < instanceCount; i++)
                addParameters(ioText(i), ioLabel(i), Parameters, Example, string.Empty, false);
            addSaved<long>(ioSave, 0);
        }
        public override void retrieveAttributes() {
            onConsole?.Invoke(Id + StringTable.Get(1592887116) + instanceName + StringTable.Get(1592887707));
            // At least two columns are requested so ps[0] and ps[1] are always present.
            int requiredParameters = System.Math.Max(2, Parameters?.Length ?? 0);
            Values.Clear();
            var entities = new System.Collections.Generic.List<Crestron.DeviceDrivers.EntityModel.Data.DriverEntityAvailableValue>();
            foreach (var button in Buttons) {
                int index = button.Value.index;
                var ps = fromDevice ? deviceParameters(index, requiredParameters) : getParameters(ioText(index), requiredParameters);
                button.Value.text = ps[0];
                button.Value.uiText = button.Value.text;
                button.Value.icon = ps[1];
                // A button is active exactly when its text is non-empty; only active buttons
                // become available select values.
                button.Value.active = !string.IsNullOrEmpty(button.Value.text);
                Values.Add(ps);
                if (button.Value.active)
                    entities.Add(CPLLCIO.CreateAvailableValue(button.Value.text, button.Value.text));
            }
            // Re-establish the valid values because we have acheieved some parameters.
            removeProperty(StringTable.Get(1592889572));
            addProperty<System.Collections.Generic.IEnumerable<Crestron.DeviceDrivers.EntityModel.Data.DriverEntityAvailableValue>>(StringTable.Get(1592889572)).Value = entities;
            // Restore the index of the last button pressed.
            Last = (int)getSaved<long>(ioSave, 0) - 1;
            // Validate index is active.
            if (find(Last) == null) Last = -1;
            // Handle UI Initialization now because validation for repeat has passed.
            initializeUI();
        }
        /// <summary>
        /// Children register their properties first; the repeat range property, 1 to Repeat in
        /// steps of 1, exists only when Repeat is above zero.
        /// </summary>
        public override void establishProperties() {            
            onConsole?.Invoke(Id + StringTable.Get(1592887116) + instanceName + StringTable.Get(1592907036));
            foreach (var button in Buttons)
                button.establishProperties();
            // Re-establish the repeat property because validation for repeat has passed.
            removeProperty(repeatProperty());
            if (Repeat > 0)
                addProperty<Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValueRange>(repeatProperty()).Value = new Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValueRange(1d, Repeat, 1);
        }
        public override void establishActions() {
            onConsole?.Invoke(string.Format(StringTable.Get(1592898506), Id, instanceName, Count));
            foreach (var button in Buttons)
                button.establishActions();
            // The old select action is removed first so repeated calls do not duplicate it; none
            // is added when no button is active.
            removeAction(selectAction);
            if (Count == 0) return;
            if (Repeat > 0)
                addSequenceAction<string, long>(selectAction, selectName, selectParameter, RepeatName, handleSelectRepeat, 1L, StringTable.Get(1592889572), repeatProperty());
            else
                addSequenceAction<string>(selectAction, selectName, selectParameter, handleSelect, null, null, StringTable.Get(1592889572));
        }
        /// <summary>
        /// A plain select counts as one repeat.
        /// </summary>
        private void handleSelect (string uitext) {
            onConsole?.Invoke(Id + StringTable.Get(1592887116) + instanceName + StringTable.Get(1592889544) + uitext);
            handleSelectRepeat(uitext, 1L);
        }
        private void handleSelectRepeat (string uitext, long times) {
            onConsole?.Invoke(string.Format(StringTable.Get(1592889554), Id, instanceName, uitext, times));
            var button = find(uitext);
            // The count is clamped to 1..max(1, Repeat): with Repeat 3, 7 becomes 3 and 0 becomes
            // 1, and with Repeat 0 any count becomes 1. Unknown text is ignored.
            if (button != null) handlePress(button.Value.index, (int)System.Math.Max(1L, System.Math.Min(System.Math.Max(1, Repeat), times)));
        }
        ///<summary> Handles press to update button state. </summary>
        protected virtual void handlePress(int index, int times = 1) {
            onConsole?.Invoke(string.Format(StringTable.Get(1592889654), Id, instanceName, index, times, isActive));
    	    // Ignored while inactive or when the index is not an active button; selection is
    	    // stored before the callbacks run, so handlers see the new Last.
    	    if (!isActive) return;
            var button = find(index);
            if (button == null) return;
            // Update state.
            select(button);
            onButtonPressed?.Invoke(index);
            onButtonRepeat?.Invoke(index, times);
            onValueChanged?.Invoke(button.Value.text);
    	}
        ///<summary> Selects the button and newly updates state. Saves index. </summary>
        protected void select(CPLLCSDKExtensionUIButton button) {
            onConsole?.Invoke(string.Format(StringTable.Get(1592889705), Id, instanceName, button.Value.index, hasEvent));
            Last = button.Value.index;
            // Saved as a 1-based value so 0 can mean no selection.
            storeSaved<long>(ioSave, Last + 1);
            // hasEvent is false until establishEvents runs and while pressAsNow replays a press.
            if (hasEvent)
                raisePressed(Last);
            onStateChanged?.Invoke(button.Value.icon, button.Value.text);
        }
 	    protected virtual void raisePressed(int index) {
            onConsole?.Invoke(string.Format(StringTable.Get(1592889675), Id, instanceName, index));
            // The event name uses the same 1-based format as establishEvents, so index 0 raises
            // the event registered for button 1.
            raiseEvent(eventName(index));
        }
        ///<summary> Uses index of the list to press a button. </summary>
        public void press (int index) {
            onConsole?.Invoke(string.Format(StringTable.Get(1592908035), Id, instanceName, index));
            // Same path as a UI press, so the isActive and active-button checks apply.
            handlePress(index);
        }
        ///<summary> Resets the buttons to its last state, but doesn't create new events. </summary>
        public virtual void restore() {
            onConsole?.Invoke(string.Format(StringTable.Get(1592889771), Id, instanceName, Last, isActive));
            // Replays the stored selection only if that button is still active; callbacks fire
            // again but no event is raised.
            if (find(Last) != null) pressAsNow(Last);
 	    }
        ///<summary> Presses the button as the device is now: its state follows, no event is raised. </summary>
        protected void pressAsNow(int index) {
            // hasEvent is saved and put back after the press, so only this press runs without an
            // event.
            bool events = hasEvent;
            hasEvent = false;
            handlePress(index);
            hasEvent = events;
        }
        ///<summary> Moves to the next button not disabled or the first button not blocked. </summary>
        public void next() {
            onConsole?.Invoke(string.Format(StringTable.Get(1592889738), Id, instanceName, Last));
            var live = Buttons.Where((x) => x.Value.active).ToList();
            if (live.Count == 0) return;
            // Picks the first active button after Last, or wraps to the first active one; with
            // active indices 0, 2, 4, Last 2 gives 4, Last 4 gives 0 and Last -1 gives 0.
            var button = live.FirstOrDefault(isAfterLast) ?? live[0];
            handlePress(button.Value.index);
 	    }
        private bool isAfterLast (CPLLCSDKExtensionUIButton button) {
            return button.Value.index > Last;
        }
        public override void establishEvents() {
            onConsole?.Invoke(Id + StringTable.Get(1592887116) + instanceName + StringTable.Get(1592907197));
            foreach (var button in Buttons) {
                var index = button.Value.index;
                // Every button's event is removed first, and only active buttons get it back, so
                // buttons that turned inactive lose their event.
                removeEvent(eventName(index));
                if (button.Value.active)
                    addEvent(eventName(index), button.Value.text + StringTable.Get(1592889091));
            }
            // Allow events to be raised again.
            hasEvent = true;
        }
        public override string createUI(int indent = 15) {
            onConsole?.Invoke(string.Format(StringTable.Get(1592887548), Id, instanceName, indent));
            var sb = new System.Text.StringBuilder();
            // Inactive buttons produce no UI markup.
            foreach (var button in Buttons.Where((x) => x.Value.active))
                sb.Append(button.createUI(indent));
            return sb.ToString();
        }
        public override void initializeUI() {
            onConsole?.Invoke(Id + StringTable.Get(1592887116) + instanceName + StringTable.Get(1592887259));
            foreach (var button in Buttons) {
                button.initializeUI();
                // Each child is shown and enabled only when active.
                button.updateUI(button.Value.active, button.Value.active);
            }
        }
    }
}
