namespace SOLNOTEC.SDK.Extension {
  public partial class CPLLCSDKExtensionUIRelay {

    // Property names (beside the attribute names; the title property shares the attribute's name)

    string PropertyUiIcon => string.Format("{0} UI Icon", Type);

    string PropertyUiSubtitle => string.Format("{0} UI Subtitle", Type);

    string PropertyUiLabel => string.Format("{0} UI Label", Type);

    // Properties

    void establishUiProperties() {
      // The title property name comes from the main file and equals the title attribute name. All
      // four names are built from Type.
      onConsole?.Invoke(Id + ": " + instanceName + " establishUiProperties.");
      addProperty<string>(PropertyUITitle);
      addProperty<string>(PropertyUiIcon);
      addProperty<string>(PropertyUiSubtitle);
      addProperty<string>(PropertyUiLabel);
    }

  }
}
