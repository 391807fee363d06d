namespace SOLNOTEC.SDK.Extension {
  public partial class CPLLCSDKExtensionUISlider<T> {

    // Analog format until setFormat (the same default as RaiseLower's format)

    const string _defFormat = "%s";

    // Id suffixes of the two elements, named after them

    const string _idSegment = "Segmented";

    /// <summary>
    /// Appended to Id so one slider's two elements never share an id.
    /// </summary>
    const string _idAnalog = "Analog";

  }
}
