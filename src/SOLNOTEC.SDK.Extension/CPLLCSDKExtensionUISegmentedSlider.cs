/*
 * A value control drawn as one segmented line showing the label and value properties. The
 * constructor passes the type, the id and "Open" to the value base class, and keeps the units.
 */
using System;
													


												  
using Newtonsoft.Json;
using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.Extension {
  public class CPLLCSDKExtensionUISegmentedSlider<T> : CPLLCSDKExtensionUIValue<T> {
    public CPLLCSDKExtensionUISegmentedSlider(ICPLLCOwner owner, string type, int id, string units = null) : base(owner, type, id, "Open") {
      Units = units;
    }

    public override void establishProperties() {
      onConsole?.Invoke(string.Format("{0}: {1} establishProperties. Has {2} segments", Id, Name, _available.Count));
      // More than five segments is reported through onException with no exception object, but the
      // properties are still established.
      if (_available.Count > maxSegments) {
        onException?.Invoke(string.Format("{0}: {1} too many segments {2}/{3}", Id, Name, _available.Count, maxSegments), null);
      }
      base.establishProperties();
    }

    public override string createUI(int indent = 15) {
      onConsole?.Invoke(string.Format("{0}: {1} createUI indent={2}", Id, Name, indent));
      return CPLLCSDKUIX.uiBeginOfLine("Segmented", indent) +
              CPLLCSDKUIX.uiId(Id) +
              CPLLCSDKUIX.uiLabel(prLabel) +
              CPLLCSDKUIX.uiValue(prValue) +
              uiCommon() +
              CPLLCSDKUIX.uiEndofLine(true);
    }

    /// <summary>
    /// The most entries the segmented line is meant to show.
    /// </summary>
    public const int maxSegments = 5;
  }
}
