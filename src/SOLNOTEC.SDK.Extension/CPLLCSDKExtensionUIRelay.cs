/*
 * Shows a device's on/off state as two child buttons, "On" and "Off", placed in one UI button
 * group. Child presses, the UI toggle action, the sequence "Set" action, and the command,
 * setFeedback and setValue calls all end in localSet. localSet saves the state, unless it is
 * waiting for feedback, then redraws both buttons, raises the relay's callbacks and fires the
 * matching child event. The state is persisted as the string "On" or "Off". Link wires the child
 * buttons' press callbacks, so child presses reach the relay only after Link has run.
 */
using System;
													


												  
using Newtonsoft.Json;
using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.Extension {
  public partial class CPLLCSDKExtensionUIRelay : CPLLCSDKExtensionUIBase {
    /// <summary>
    /// The relay uses two consecutive ids: id for the On button and id + 1 for the Off button.
    /// </summary>
    public const int totalIDs = 2;

    /// <summary>
    /// Raised by every localSet that gets past the isActive check, with the current icon first and
    /// the feedback text second.
    /// </summary>
    public Action<string, string> onStateChanged;

    /// <summary>
    /// Raised only for non-feedback sets, and it carries the requested state even when Value stays
    /// unchanged while waiting.
    /// </summary>
    public Action<bool> onValueChanged;

    /// <summary>
    /// Raised by handlePress and toggle before the state changes, but not by command, setFeedback
    /// or setValue.
    /// </summary>
    public Action onButtonPressed;

    public CPLLCSDKUIXButton On { get; set; }

    public CPLLCSDKUIXButton Off { get; set; }

    /// <summary>
    /// The last accepted state; under useOnlyFeedback a command leaves it unchanged until a
    /// feedback set arrives.
    /// </summary>
    public bool Value { get; set; }

    /// <summary>
    /// True after a non-feedback set under useOnlyFeedback. It stays true until the next set clears
    /// it, and while it is true both buttons are disabled and the icon and feedback show the
    /// pending state.
    /// </summary>
    public bool isWaiting { get; set; }

    CPLLCSDKExtensionUIButton _on;

    CPLLCSDKExtensionUIButton _off;

    /// <summary>
    /// When true, onFirst and onSecond fire the child event even if the state repeats.
    /// </summary>
    bool _alwaysTrigger = false;

    string _uiPath;

    /// <summary>
    /// Set only by the uiPage setter; it enables writing the feedback text to _uiPath.
    /// </summary>
    bool _useUIWaiting = false;

    /// <summary>
    /// 0 means no state yet, 1 on and 2 off; it suppresses repeated events, so two
    /// setFeedback(true) calls trigger the On event once.
    /// </summary>
    int _lastSegmentId = 0;

    // Constructors

    public CPLLCSDKExtensionUIRelay(ICPLLCOwner owner, SOLNOTECBaseDevice device, CPLLCSDKDeviceSettings settings, int id, CPLLCSDKUIXButton on, CPLLCSDKUIXButton off, bool isList = false, bool alwaysTrigger = false) {
      Owner = owner;
      Device = device;
      Settings = settings;
      setType(settings.coverType);
      this.instanceIndex = id;
      instanceList = isList;
      _alwaysTrigger = alwaysTrigger;
      Prefix = GetType().Name;
      On = on;
      Off = off;
      // This is only a starting value; retrieveAttributes replaces it with the saved one.
      Value = Device.isOn;
      On.noAttributes = true;
      Off.noAttributes = true;
      // Both children share instanceName; On takes id and Off takes id + 1, matching totalIDs.
      _on = new CPLLCSDKExtensionUIButton(Owner, instanceName, id, On);
      _off = new CPLLCSDKExtensionUIButton(Owner, instanceName, id + 1, Off);
    }

    // Attribute names

    string PropertyValue => string.Format("{0} Value", Type);

    /// <summary>
    /// Every attribute key starts with Type, as in "{Type} On Icon", so two relays with the same
    /// Type share keys.
    /// </summary>
    string PropertyUITitle => string.Format("{0} UI Title", Type);

    string ActionSetId => string.Format("{0} Set", Type);

    string IconAttribute(string state) => string.Format("{0} {1} Icon", Type, state);

    string LabelAttribute(string state) => string.Format("{0} {1} Label", Type, state);

    string FeedbackAttribute(string state) => string.Format("{0} {1} Feedback", Type, state);

    // Naming

    public override string Name {
      get { return instanceName; }
      set {
        instanceName = value;
        // The children are renamed along with the relay so that their labels follow it.
        _on.Name = value;
        _off.Name = value;
      }
    }

    public string uiPage {
      set {
        _uiPath = CPLLCSDKUIX.uiPageSubTitle(value);
        // Setting a page is what turns on the waiting text at _uiPath in initializeUI and
        // updateUI.
        _useUIWaiting = true;
      }
    }

    // Dispose

    public override void Dispose() {
      onConsole?.Invoke(Id + ": " + instanceName + " dispose.");
      _on?.Dispose();
      _off?.Dispose();
    }

    // Linkage

    public override void Link(bool isTesting = false) {
      onConsole?.Invoke(string.Format("{0}: {1} offline link used? {2}", Id, instanceName, isTesting));
      base.Link(isTesting);
      // base.Link runs first; then On presses route to OnPress and Off presses to OffPress, and
      // both share the relay's exception handler.
      _on.onConsole = Owner.onConsole;
      _on.onException = onException;
      _on.onButtonPressed = OnPress;
      _off.onConsole = Owner.onConsole;
      _off.onException = onException;
      _off.onButtonPressed = OffPress;
    }

    // Attributes

    public override void establishAttributes() {
      onConsole?.Invoke(string.Format("{0}: {1} establishAttributes. prompt? {2}", Id, instanceName, Settings.promptFields));
      // Registered even without promptFields, with default "Off", so retrieveAttributes can always
      // read a state.
      addSaved<string>(PropertyValue, "Off");
      // Without promptFields no editable fields are added, and the button texts given to the
      // constructor stay as they are.
      if (!Settings.promptFields) return;
      // Only a standalone relay gets an editable title; relays inside a list skip it.
      if (!instanceList) {
        string title = CPLLCIO.checkTranslation(Settings.uiTitle);
        Owner.nd.addString(PropertyUITitle, "UI Title", "Title shown in the UI.", title, true, false);
      }
      // Six fields follow, an icon, a label and a feedback text for each button, defaulting to the
      // button's current icon and uiText.
      Owner.nd.addString(
        IconAttribute("On"),
        instanceName + ": " + On.uiText + "(Icon)",
        "Icon for UI: " + On.uiText,
        On.icon,
        true,
        false
      );
      Owner.nd.addString(
        LabelAttribute("On"),
        instanceName + ": " + On.uiText + "(Label)",
        "Label for UI: " + On.uiText + ".",
        On.uiText,
        true,
        false
      );
      Owner.nd.addString(
        FeedbackAttribute("On"),
        instanceName + ": " + On.uiText + "(Feedback)",
        "Feedback for UI: " + On.uiText,
        On.uiText,
        true,
        false
      );
      Owner.nd.addString(
        IconAttribute("Off"),
        instanceName + ": " + Off.uiText + "(Icon)",
        "Icon for UI: " + Off.uiText,
        Off.icon,
        true,
        false
      );
      Owner.nd.addString(
        LabelAttribute("Off"),
        instanceName + ": " + Off.uiText + "(Label)",
        "Label for UI: " + Off.uiText + ".",
        Off.uiText,
        true,
        false
      );
      Owner.nd.addString(
        FeedbackAttribute("Off"),
        instanceName + ": " + Off.uiText + "(Feedback)",
        "Feedback for UI: " + Off.uiText,
        Off.uiText,
        true,
        false
      );
    }

    public override void retrieveAttributes() {
      // Any saved text other than exactly "On" reads as off.
      Value = getSaved<string>(PropertyValue, "Off") == "On";
      onConsole?.Invoke(string.Format("{0}: {1} retrieveAttributes. Value={2} prompt? {3}", Id, instanceName, Value, Settings.promptFields));
      if (!Settings.promptFields) return;
      // Reads only the fields that establishAttributes added under the same conditions.
      if (!instanceList) Settings.uiTitle = Owner.nd.getString(PropertyUITitle);
      On.icon = Owner.nd.getString(IconAttribute("On"));
      On.uiText = Owner.nd.getString(LabelAttribute("On"));
      On.uiFeedback = Owner.nd.getString(FeedbackAttribute("On"));
      // The moving text mirrors the feedback text.
      On.uiMoving = On.uiFeedback;
      On.text = On.uiText;
      Off.icon = Owner.nd.getString(IconAttribute("Off"));
      Off.uiText = Owner.nd.getString(LabelAttribute("Off"));
      Off.uiFeedback = Owner.nd.getString(FeedbackAttribute("Off"));
      Off.uiMoving = Off.uiFeedback;
      Off.text = Off.uiText;
    }

    // Properties

    public override void establishProperties() {
      onConsole?.Invoke(Id + ": " + instanceName + " establishProperties.");
      _on.establishProperties();
      _off.establishProperties();
      establishUiProperties();
    }

    // Actions

    public override void establishActions() {
      onConsole?.Invoke(string.Format("{0}: {1} establishActions. Sequences? {2}", Id, instanceName, Settings.hasActions));
      // Both children have usePress and triggerOnPress cleared before their actions are built; the
      // relay's own handlers decide what a press does.
      _on.usePress = false;
      _on.triggerOnPress = false;
      _on.hasSequence = Settings.hasActions;
      _on.establishActions();
      _off.usePress = false;
      _off.triggerOnPress = false;
      _off.hasSequence = Settings.hasActions;
      _off.establishActions();
      // The Set action is removed, then re-added only when hasActions is set; it calls OnOff,
      // which flips Value.
      removeAction(ActionSetId);
      if (Settings.hasActions) addSequenceAction(ActionSetId, CPLLCSDKExtensionUIBase.friendlyName(instanceName, "Set"), OnOff);
      // The toggle UI action is always registered, but ActionToggle filters the clicks.
      addUIAction(CPLLCSDKUIX.Action_Toggle, ActionToggle);
    }
    private void ActionToggle() {
      onConsole?.Invoke(string.Format("{0}: {1} ActionToggle. Click? {2} eat={3}", Id, instanceName, Settings.hasClick, Settings.eatClick));
      // A click toggles only when clicks are enabled, not eaten, and no pin is configured.
      if (!Settings.hasClick || Settings.eatClick || Settings.hasPin) return;
      toggle();
    }

    /// <summary>
    /// Ignored when inactive; otherwise it bubbles onButtonPressed, then sets the state as a
    /// command.
    /// </summary>
    protected virtual void handlePress(bool state) {
      onConsole?.Invoke(string.Format("{0}: {1} offline handlePress. State={2}", Id, instanceName, state));
      if (!isActive) return;
      onButtonPressed?.Invoke();  // Bubble event.
      localSet(state);
    }

    public void toggle() {
      onConsole?.Invoke(string.Format("{0}: {1} offline toggle called.  Current state={2}", Id, instanceName, Value));
      if (!isActive) return;
      onButtonPressed?.Invoke();  // Bubble event.
      localSet(!Value);
    }

    /// <summary>
    /// Sets without bubbling onButtonPressed, and it is still subject to waiting under
    /// useOnlyFeedback.
    /// </summary>
    public void command(bool state) {
      onConsole?.Invoke(string.Format("{0}: {1} command state {2}", Id, instanceName, state));
      localSet(state);
    }

    /// <summary>
    /// isFeedback forces isWaiting to false, so the state is always saved, and onValueChanged is
    /// not raised.
    /// </summary>
    public void setFeedback(bool state) {
      onConsole?.Invoke(string.Format("{0}: {1} setFeedback {2}", Id, instanceName, state));
      localSet(state, true);
    }

    /// <summary>
    /// Before the UI is initialized, or when the state is unchanged, it only saves, with no redraw,
    /// callbacks or child events.
    /// </summary>
    public void setValue(bool state) {
      onConsole?.Invoke(string.Format("{0}: {1} setValue {2}", Id, instanceName, state));
      if (uiInitialized && state != Value) { setFeedback(state); return; }     // once the UI is up, a change the device reports shows as feedback
      saveState(state);
      _lastSegmentId = state ? 1 : 2;                                    // a state read at start, or unchanged, is no change: no event for it
    }

    /// <summary>
    /// For example, with useOnlyFeedback, command(true) from off sets isWaiting, keeps Value false,
    /// shows the chevron and the orange On feedback, raises onValueChanged(true) and fires the On
    /// event. A later setFeedback(true) saves Value true, clears waiting and fires no second event,
    /// because _lastSegmentId is already 1.
    /// </summary>
    void localSet(bool state, bool isFeedback = false) {
      try {
        onConsole?.Invoke(string.Format("{0}: {1} localSet. state={2} vf={3} isFB? {4}",
            Id, instanceName, state, isFeedback, Settings.useOnlyFeedback
          )
        );
        if (!isActive) return;
        // The property writes inside this block are grouped into one batched update.
        using (Owner.Base.PropertyChangeTracker.StartBatchedUpdate()) {
          isWaiting = Settings.useOnlyFeedback && !isFeedback;
          if (!isWaiting) saveState(state);
          updateUI();
          onStateChanged?.Invoke(getIcon(), getFB());
          if (!isFeedback) onValueChanged?.Invoke(state);
        }
        // The child events fire after the batch closes, and they fire even while waiting.
        if (state) onFirst(); else onSecond();
      } catch (Exception e) {
        // Failures are reported through onException, not thrown to the caller.
        onException?.Invoke(Id + ": " + instanceName + " issue.", e);
      }
    }

    void saveState(bool state) {
      onConsole?.Invoke(string.Format("{0}: {1} saveState {2}", Id, instanceName, state));
      Value = state;
      storeSaved<string>(PropertyValue, Value ? "On" : "Off");
    }

    // Events

    public override void establishEvents() {
      onConsole?.Invoke(Id + ": " + instanceName + " establishEvents.");
      // hasEvent becomes true only after both children's events exist, so onFirst and onSecond
      // trigger nothing before this runs.
      _on.usePressed = false;
      _on.establishEvents();
      _off.usePressed = false;
      _off.establishEvents();
      hasEvent = true;
    }

    void onFirst() {
      onConsole?.Invoke(Id + ": " + instanceName + " onFirst.");
      // Triggers only on a change from the last segment, unless _alwaysTrigger is set.
      if (_lastSegmentId != 1 || _alwaysTrigger) { if (hasEvent) _on.triggerEvent(); }
      _lastSegmentId = 1;
    }

    void onSecond() {
      onConsole?.Invoke(Id + ": " + instanceName + " onSecond.");
      if (_lastSegmentId != 2 || _alwaysTrigger) { if (hasEvent) _off.triggerEvent(); }
      _lastSegmentId = 2;
    }

    // UI

    public override string createUI(int indent = 15) {
      onConsole?.Invoke(string.Format("{0}: {1} createUI. indent={2}", Id, instanceName, indent));
      // The child buttons are indented three deeper than the group markers.
      return 
        CPLLCSDKUIX.uiButtonGroupBegin(indent) + 
          _on.createUI(indent + 3) + 
          _off.createUI(indent + 3) +
        CPLLCSDKUIX.uiButtonGroupEnd(indent);
    }

    public override void initializeUI() {
      onConsole?.Invoke(Id + ": " + instanceName + " initializeUI. on=" + On.text + " off=" + Off.text);
      setProperty<string>(PropertyUITitle, Settings.uiTitle);
      _on.initializeUI();
      _off.initializeUI();
      // Writes the initial waiting or feedback text to the page path when a page was given.
      if (_useUIWaiting) setProperty(_uiPath, getFB());
      uiInitialized = true;
    }

    public override void updateUI(bool visible = true, bool enabled = true) {
      onConsole?.Invoke(string.Format("{0}: {1} updateUI.  Value={2} title={3}", Id, instanceName, Value, Settings.uiTitle));
      // Initializes lazily; initializeUI does not call updateUI, so this cannot recurse.
      if (!uiInitialized) initializeUI();
      // The On button is enabled only while off and not waiting; the Off button only while on and
      // not waiting.
      _on.updateUI(On.active, !isWaiting && !Value);
      _off.updateUI(Off.active, !isWaiting && Value);
      // A relay in a list writes its feedback to the page path, while a standalone relay rewrites
      // its title.
      if (instanceList) {
        if (_useUIWaiting) {
          setProperty(_uiPath, getFB());
        }
      } else {
        setProperty<string>(PropertyUITitle, Settings.uiTitle);
      }
      setProperty<string>(PropertyUiIcon, getIcon());
      setProperty<string>(PropertyUiSubtitle, getFB());
      setProperty<string>(PropertyUiLabel, getFB());
    }

    void OnPress() {
      handlePress(true);
    }

    void OffPress() {
      handlePress(false);
    }

    void OnOff() {
      // Reached from the Set sequence action; it flips the current Value.
      handlePress(!Value);
    }

    // Naming

    public string getLabel() {
      return Value ? On.uiText : Off.uiText;
    }

    public string getIcon() {
      // While waiting, the icon is a chevron instead of either button's icon.
      return !isWaiting ? (Value ? On.icon : Off.icon) : "cplc_chevron_down";
    }

    public string getFB() {
      // While waiting, it shows the opposite button's feedback, which is the pending state, in
      // orange; with Value false, that is On.uiFeedback.
      return isWaiting ? ("<font color=\"orange\">" + (Value ? Off.uiFeedback : On.uiFeedback) + "</font>") : (Value ? On.uiFeedback : Off.uiFeedback);
    }

  }
}
