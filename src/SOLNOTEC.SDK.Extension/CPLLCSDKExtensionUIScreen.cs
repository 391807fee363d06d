/*
 * Decides whether a device's controls go on the home screen and the room screen. When both hasUi
 * and promptScreen are set, establishAttributes adds two boolean fields and retrieveAttributes
 * reads them into Settings.hasHome and hasRoom. Otherwise retrieveAttributes copies defHome and
 * defRoom.
 */
using System;
													


												  
using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.Extension {
  public class CPLLCSDKExtensionUIScreen : CPLLCSDKExtensionUIBase {

    /// <summary>
    /// This control uses a single id.
    /// </summary>
    public const int totalIDs = 1;

    // Constructors

    public CPLLCSDKExtensionUIScreen(ICPLLCOwner owner, SOLNOTECBaseDevice device, CPLLCSDKDeviceSettings settings, int id) {
      Owner = owner;
      Device = device;
      Settings = settings;
      setType(settings.coverType);
      this.instanceIndex = id;
      Prefix = GetType().Name;
    }

    // Atributes

    string pnHome => string.Format("{0} Use Home", Type);
    string pnRoom => string.Format("{0} Use Room", Type);

    // Dispose

    public override void Dispose() {
      onConsole?.Invoke(Id + ": " + Name + " dispose.");
    }

    // Attributes

    public override void establishAttributes() {
      onConsole?.Invoke(string.Format("{0}: {1} establishAttributes. prompt? {2} hasUi={3}", Id, Name, Settings.promptScreen, Settings.hasUi));
      if (!Settings.hasUi || !Settings.promptScreen) return;
      Owner.nd.addBoolean(pnHome, "Use On Home Screen", "Check when controls are to be on the home screen", Settings.defHome, true, false);
      Owner.nd.addBoolean(pnRoom, "Use On Room Screen", "Check when controls are to be on the room screen", Settings.defRoom, true, false);
    }

    public override void retrieveAttributes() {
      onConsole?.Invoke(Id + ": " + Name + " retrieveAttributes.");
      // This must match the condition in establishAttributes, since the fields exist only when
      // both flags were set.
      bool prompted = Settings.hasUi && Settings.promptScreen ;
      Settings.hasHome = prompted ? Owner.nd.getBool(pnHome) : Settings.defHome;
      Settings.hasRoom = prompted ? Owner.nd.getBool(pnRoom) : Settings.defRoom;
    }

    // Properties

    public override void establishProperties() {
      onConsole?.Invoke(Id + ": " + Name + " establishProperties.");
    }

  }
}
