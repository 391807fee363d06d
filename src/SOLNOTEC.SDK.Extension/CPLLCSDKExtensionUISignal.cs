/*
 * One named signal shown as a status button whose on/off state is persisted as a bool. A user
 * enters the name per signal; a blank or whitespace name makes the signal unused, and raise, lower
 * and presses then do nothing. A press flips State, while raise and lower set it directly. Only
 * these paths raise onStateChanged; setState itself only saves and redraws.
 */
using System;
													


												  
using Newtonsoft.Json;
using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.Extension {
  public class CPLLCSDKExtensionUISignal : CPLLCSDKExtensionUIStatusButton {
    public const string iconActive = "icRemoteButtonGreen";

    public const string iconInactive = "icRemoteButtonRed";

    public int Number { get; private set; }

    public string SignalName { get; private set; } = string.Empty;

    public bool State { get; private set; }

    public bool isUsed => !string.IsNullOrEmpty(SignalName);

    /// <summary>
    /// Keys are zero-padded, so signal 3 uses "Signal Name - 03".
    /// </summary>
    public string ioName => string.Format("Signal Name - {0:00}", Number);

    public string ioSaved => string.Format("Signal State - {0:00}", Number);

    public string caRaise => string.Format("Raise Signal  - {0:00}", Number);

    public string caLower => string.Format("Lower Signal - {0:00}", Number);

    public Action<bool> onStateChanged;

    // Contructors

    public CPLLCSDKExtensionUISignal(ICPLLCOwner owner, int id, int number) : base(
      owner,
      string.Format("Signal {0:00}", number),
      id,
      new CPLLCSDKUIXButton() {
        index = number - 1,
        hasAction = true,
        hasNavigation = false,
        hasStatusIcon = true,
        uiText = "Signal"
      }
    ) {
      // The signal has no own sequence or event, and a press does not trigger through the base
      // class; presses go to ButtonPressed.
      Number = number;
      hasSequence = false;
      hasEvent = false;
      triggerOnPress = false;
      onButtonPressed = ButtonPressed;
    }

    // Attributes

    public override void establishAttributes() {
      onConsole?.Invoke(Id + ": " + Name + " establishAttributes");
      Owner.nd.addString(ioName, string.Format("Signal {0:00}", Number), "Signal value from Item Selection Profiles", string.Empty, false, false);
      addSaved<bool>(ioSaved, false);
    }

    public override void retrieveAttributes() {
      onConsole?.Invoke(Id + ": " + Name + " retrieveAttributes");
      // The name is trimmed and a null becomes empty, so a whitespace-only name counts as unused.
      SignalName = Owner.nd.getString(ioName)?.Trim() ?? string.Empty;
      State = getSaved<bool>(ioSaved, false);
      Label = SignalName;
      Value.text = SignalName;
      // Unused signals are shown as inactive.
      Value.active = isUsed;
    }

    // Actions

    public override void establishActions() {
      onConsole?.Invoke(string.Format("{0}: {1} establishActions. Used? {2}", Id, Name, isUsed));
      base.establishActions();
      // Per-signal raise and lower actions are removed after the base class builds its actions.
      removeAction(caRaise);
      removeAction(caLower);
    }

    public void raise() {
      onConsole?.Invoke(Id + ": " + Name + " raise");
      ButtonPressed(true);
    }

    public void lower() {
      onConsole?.Invoke(Id + ": " + Name + " lower");
      ButtonPressed(false);
    }

    void ButtonPressed(bool b) {
      onConsole?.Invoke(string.Format("{0}: {1} ButtonPressed state={2} isActive? {3} isUsed? {4}", Id, Name, b, isActive, isUsed));
      // Ignored when inactive or unnamed, so neither the state nor the callback changes.
      if (!isActive || !isUsed) return;
      setState(b);
      onStateChanged?.Invoke(b);
    }

    void ButtonPressed() {
      ButtonPressed(!State);
    }

    // UI

    public override void initializeUI() {
      onConsole?.Invoke(Id + ": " + Name + " initializeUI");
      updateGui();
    }

    /// <summary>
    /// Unlike ButtonPressed, this applies no activity check and raises no onStateChanged.
    /// </summary>
    public void setState(bool state) {
      onConsole?.Invoke(string.Format("{0}: {1} setState state={2}", Id, Name, state));
      State = state;
      storeSaved<bool>(ioSaved, state);
      updateGui();
    }

    void updateGui() {
      // The title is the signal name; the status text and icon follow State, and the button is
      // enabled only when the signal is used.
      updateUI(SignalName, State ? "active" : "Signal InActive", State ? iconActive : iconInactive, Value.uiText, isUsed, true);
    }

  }
}
