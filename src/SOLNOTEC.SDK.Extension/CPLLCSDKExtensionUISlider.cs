													


												  
/*
 * A slider control with an analog line, optionally a segmented line above it, and by default a
 * surrounding control group. It adds a Format property that initializeUI and setFormat keep in
 * step with the Format field. The constructor passes "Close" to the value base class.
 */
using Newtonsoft.Json;

using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.Extension {
  public partial class CPLLCSDKExtensionUISlider<T> : CPLLCSDKExtensionUIValue<T> {

    public bool isMinutes { get; set; }

    public bool useSegmented { get; set; }

    public bool useGroup { get; set; } = true;

    public string Format { get; set; } = _defFormat;

    public string prFormat => pr("Format");

    public CPLLCSDKExtensionUISlider(ICPLLCOwner owner, string type, int id, string units = "") : base(owner, type, id, "Close") {
      Units = units;
      // Only the exact units text "Minutes" sets this flag.
      isMinutes = units == "Minutes";
    }

    public override void establishProperties() {
      onConsole?.Invoke(Id + ": " + Name + " establishProperties.");
      base.establishProperties();
      addProperty<string>(prFormat, default, default);
    }

    public override string createUI(int indent = 15) {
      onConsole?.Invoke(string.Format("{0}: {1} createUI. indent={2} segmented? {3} group? {4}", 
        Id, Name, indent, useSegmented, useGroup)
      );
      // Lines inside the group are indented three deeper than the group markers.
      int cIndent = useGroup ? indent + 3 : indent;
      // The segmented and analog lines share the label and value but use separate id offsets, so
      // both can coexist.
      string segmented = useSegmented ? CPLLCSDKUIX.uiBeginOfLine("Segmented", cIndent) +
                CPLLCSDKUIX.uiId(Id + _idSegment) +
                CPLLCSDKUIX.uiLabel(prLabel) +
                CPLLCSDKUIX.uiValue(prValue) +
                uiCommon() +
                CPLLCSDKUIX.uiEndofLine(true) : string.Empty;
      string analog = CPLLCSDKUIX.uiBeginOfLine("Analog", cIndent) +
                CPLLCSDKUIX.uiId(Id + _idAnalog) +
                CPLLCSDKUIX.uiLabel(prLabel) +
                CPLLCSDKUIX.uiValue(prValue) +
                CPLLCSDKUIX.uiFormat(prFormat) +
                uiCommon() +
                CPLLCSDKUIX.uiEndofLine(true);
      // The group markers wrap the lines only when useGroup is set, which is the default.
      return (useGroup ? CPLLCSDKUIX.uiControlGroupBegin(indent) : string.Empty) +
          segmented +
          analog +
        (useGroup ? CPLLCSDKUIX.uiControlGroupEnd(indent) : string.Empty);
    }

    public override void initializeUI() {
      onConsole?.Invoke(Id + ": " + Name + " initializeUI. format=" + Format);
      base.initializeUI();
      setProperty<string>(prFormat, Format);
    }

    /// <summary>
    /// Updates the field and the published property together, so a later initializeUI writes the
    /// same format.
    /// </summary>
    public void setFormat(string format) {
      onConsole?.Invoke(Id + ": " + Name + " setFormat format=" + format);
      Format = format;
      setProperty<string>(prFormat, Format);
    }

  }
}
