/*
 * Owns a fixed set of numbered signals and exposes the named ones as a list of choices. The
 * constructor creates up to 50 signals, 20 by default, with ids from id upward and numbers from 1.
 * retrieveAttributes rebuilds the "presentValues" property from the used names, and Raise and
 * Lower take one of those names to find the matching signal. onStateChanged reports a signal's
 * zero-based position and its new state.
 */
using System;
													
using System.Text;
using System.Linq;
using System.Collections.Generic;
											  
using SOLNOTEC.BaseClass;
using Crestron.DeviceDrivers.EntityModel.Data;
using Newtonsoft.Json;


namespace SOLNOTEC.SDK.Extension {
  public class CPLLCSDKExtensionUISignalList : CPLLCSDKExtensionUIBase {
    public List<CPLLCSDKExtensionUISignal> Signals { get; } = new List<CPLLCSDKExtensionUISignal>();

    public const int cMaximum = 20;

    public const int cLimit = 50;

    /// <summary>
    /// These are action ids; the same strings also appear as a signal's status texts.
    /// </summary>
    public const string caRaise = "active";

    public const string caLower = "Signal InActive";

    public const string cpSignal = "signals";

    public const string prValues = "presentValues";

    public Action<int,bool> onStateChanged;

    // Constructors

    public CPLLCSDKExtensionUISignalList(ICPLLCOwner owner, string type, int id, int number = cMaximum) {
      Owner = owner;
      Settings = owner?.Settings;
      setType(type);
      this.instanceIndex = id;
      // The count is clamped to the range 0 to 50: number 80 gives 50, and -3 gives 0.
      instanceCount = Math.Max(0, Math.Min(number, cLimit));
      Prefix = GetType().Name;
      hasVisible = false;
      hasEnable = false;
      for (int i = 0; i < instanceCount; i++)
        Signals.Add(new CPLLCSDKExtensionUISignal(Owner, id + i, i + 1));
    }

    // Disposal

    public override void Dispose() {
      onConsole?.Invoke(Id + ": " + Name + " dispose.");
      foreach (CPLLCSDKExtensionUISignal s in Signals)
        s.Dispose();
    }

    // Linkage

    public override void Link(bool isTesting = false) {
      onConsole?.Invoke(string.Format("{0}: {1} offline link used? {2}", Id, Name, isTesting));
      base.Link(isTesting);
      for (int i = 0; i < instanceCount; i++) {
        // The copy is captured so that each lambda reports its own index rather than the shared
        // loop variable.
        int index = i;
        CPLLCSDKExtensionUISignal s = Signals[i];
        s.onConsole = Owner.onConsole;
        s.onException = onException;
        s.onStateChanged = (b) => { onStateChanged?.Invoke(index, b); };
        s.Link(isTesting);
      }
    }

    CPLLCSDKExtensionUISignal GetSignal(string name) {
      // The first signal with a matching name wins, so with duplicate names only the first one
      // reacts; an empty name finds nothing.
      return string.IsNullOrEmpty(name) ? null : Signals.Find(s => s.SignalName == name);
    }

    public List<CPLLCSDKExtensionUISignal> Used => Signals.Where(s => s.isUsed).ToList();

    public int Count => Signals.Count(s => s.isUsed);

    // Attributes

    public override void establishAttributes() {
      onConsole?.Invoke(string.Format("{0}: {1} establishAttributes. max={2}", Id, Name, instanceCount));
      foreach (CPLLCSDKExtensionUISignal s in Signals)
        s.establishAttributes();
    }

    public override void retrieveAttributes() {
      onConsole?.Invoke(Id + ": " + Name + " retrieveAttributes");
      List<DriverEntityAvailableValue> available = new List<DriverEntityAvailableValue>();
      foreach (CPLLCSDKExtensionUISignal s in Signals) {
        s.retrieveAttributes();
        if (s.isUsed) available.Add(CPLLCIO.CreateAvailableValue(s.SignalName, s.SignalName));
      }
      // The choice list is replaced on each retrieve, then every signal's display is refreshed.
      removeProperty(prValues);
      addProperty<IEnumerable<DriverEntityAvailableValue>>(prValues).Value = available;
      initializeUI();
    }

    // Properties

    public override void establishProperties() {
      onConsole?.Invoke(Id + ": " + Name + " establishProperties.");
      foreach (CPLLCSDKExtensionUISignal s in Signals)
        s.establishProperties();
    }

    // Actions and Callsigns

    public override void establishActions() {
      onConsole?.Invoke(string.Format("{0}: {1} establishActions. Requested={2}", Id, Name, Count));
      foreach (CPLLCSDKExtensionUISignal s in Signals)
        s.establishActions();
      removeAction(caRaise);
      removeAction(caLower);
      // No actions are offered when no signal has a name.
      if (Count == 0) return;
      // Both actions take a signal name chosen from presentValues.
      addSequenceAction<string>(caRaise, "Raise Indicated", " Signal", Raise, default, default, prValues);
      addSequenceAction<string>(caLower, "Lower Indicated", " Signal", Lower, default, default, prValues);
    }

    void Raise(string sn) { GetSignal(sn)?.raise(); }

    void Lower(string sn) { GetSignal(sn)?.lower(); }

    // UI

    public override string createUI(int indent = 15) {
      onConsole?.Invoke(string.Format("{0}: {1} createUI. indent={2} count={3}", Id, Name, indent, Count));
      StringBuilder sb = new StringBuilder();
      // Only named signals are drawn; unused ones still exist and keep their ids.
      foreach (CPLLCSDKExtensionUISignal s in Used)
        sb.Append(s.createUI(indent));
      return sb.ToString();
    }

    public override void initializeUI() {
      onConsole?.Invoke(Id + ": " + Name + " initializeUI.");
      foreach (CPLLCSDKExtensionUISignal s in Signals)
        s.initializeUI();
    }

  }
}
