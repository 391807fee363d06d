using System;
													


												  
using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.Extension {
  public class CPLLCSDKExtensionUIScreen : CPLLCSDKExtensionUIBase {

    public const int totalIDs = 1;

    // Constructors

    public CPLLCSDKExtensionUIScreen(ICPLLCOwner owner, SOLNOTECBaseDevice device, CPLLCSDKDeviceSettings settings, int id) {
      Owner = owner;
      Device = device;
      _settings = settings;
      _type = settings.coverType;
      this.id = id;
      Prefix = GetType().Name;
    }

    // Atributes

    string pnHome => string.Format("{0} Use Home", Type);
    string pnRoom => string.Format("{0} Use Room", Type);

    // Dispose

    public override void Dispose() {
      onConsole?.Invoke(Id + ": " + _name + " dispose.");
    }

    // Attributes

    public override void establishAttributes() {
      onConsole?.Invoke(string.Format("{0}: {1} establishAttributes. prompt? {2} hasUi={3}", Id, _name, _settings.promptScreen, _settings.hasUi));
      if (!_settings.hasUi || !_settings.promptScreen) return;
      Owner.nd.addBoolean(pnHome, "Use On Home Screen", "Check when controls are to be on the home screen", _settings.defHome, true, false);
      Owner.nd.addBoolean(pnRoom, "Use On Room Screen", "Check when controls are to be on the room screen", _settings.defRoom, true, false);
    }

    public override void retrieveAttributes() {
      onConsole?.Invoke(Id + ": " + _name + " retrieveAttributes.");
      bool prompted = _settings.hasUi && _settings.promptScreen ;
      _settings.hasHome = prompted ? Owner.nd.getBool(pnHome) : _settings.defHome;
      _settings.hasRoom = prompted ? Owner.nd.getBool(pnRoom) : _settings.defRoom;
    }

    // Properties

    public override void establishProperties() {
      onConsole?.Invoke(Id + ": " + _name + " establishProperties.");
    }

  }
}
