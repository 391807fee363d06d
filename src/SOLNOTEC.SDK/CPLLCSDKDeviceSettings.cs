/*
 * Holds one flat set of mutable device settings: connection details, credentials, capability
 * flags, prompt flags, defaults, forced options and user-facing labels. Every property is
 * initialised inline, so a new instance starts with a complete configuration and no property
 * starts null. The class has no logic of its own. Any link between the prompt, default, force and
 * has groups exists only in the code that reads these values.
 */
namespace SOLNOTEC.SDK {
  /// <summary>
  /// Setters do no validation, so contradictory combinations are kept as given, for example
  /// isSerial and isTcp both true, or hasPin false with forcePin true.
  /// </summary>
  public class CPLLCSDKDeviceSettings {
    public bool isTesting { get; set; } = false;
    public bool isExtension { get; set; } = false;
    public bool isDevice { get; set; } = false;
    public bool isSerial { get; set; } = false;
    public bool isTcp { get; set; } = false;
    public string defHost { get; set; } = string.Empty;
    /// <summary>
    /// The port defaults to 23 while the host starts empty, so a TCP connection needs at least
    /// defHost set.
    /// </summary>
    public int defPort { get; set; } = 23;
    public bool hasLogin { get; set; } = false;
    public string defUsername { get; set; } = string.Empty;
    /// <summary>
    /// Credentials and the license key start as empty strings rather than null.
    /// </summary>
    public string defPassword { get; set; } = string.Empty;
    public string licenseKey { get; set; } = string.Empty;
    public bool hasActions { get; set; } = true;
    public bool hasEvents { get; set; } = true;
    public bool useSaveState { get; set; } = true;
    public bool hasEnableDisable { get; set; } = true;
    public bool hasMultiState { get; set; } = false;
    public bool hasUi { get; set; } = true;

    public string ui { get; set; } = "v1"; 
    public string coverType { get; set; } = string.Empty;
    public string uiTitle { get; set; } = "Default UI";

    public bool eatClick { get; set; } = false;

    public bool hasFields { get; set; } = false;
    
    // Prompt
    public bool promptScreen { get; set; } = true;
    public bool promptPin { get; set; } = true;
    public bool promptTileOnly { get; set; } = true;
    public bool promptClick { get; set; } = true;
    public bool promptFeedback { get; set; } = false;
    public bool promptFields { get; set; } = false;
    public bool promptAuto { get; set; } = false;
    public bool promptAutoSeconds { get; set; } = false;

    public bool promptStop { get; set; } = false;
    public bool promptPolling { get; set; } = false;

    public bool promptIcons { get; set; } = false;
    public bool promptTransition { get; set; } = false;

    // Defaults
    public bool defHome { get; set; } = false;
    public bool defRoom { get; set; } = true;
    public bool defClick { get; set; } = true;
    public bool defFeedback { get; set; } = false;
    public bool defTileOnly { get; set; } = true;


    // Default Auto Option
    public string defAuto { get; set; } = "U1";
    public bool defStop { get; set; } = false;
    public string defPin { get; set; } = string.Empty;

    // Forcing Certain Options
    public bool forceStop { get; set; } = false;
    public bool forcePin { get; set; } = false;
    public bool forceFeedback { get; set; } = false;

    // Implementation
    public bool hasHome { get; set; } = false;
    public bool hasRoom { get; set; } = true;
    public bool hasClick { get; set; } = false;
    public bool hasTileOnly { get; set; } = false;
    public bool hasAuto { get; set; } = false;
    public bool hasAutoSeconds { get; set; } = false;

    public bool hasOpen { get; set; } = false;
    public bool hasClose { get; set; } = false;
    public bool hasToggle { get; set; } = false;

    public bool useOnlyFeedback { get; set; } = false;

    public bool hasPin { get; set; } = false;
    public string initialPin { get; set; } = string.Empty;
    /// <summary>
    /// pinExpire and autoClose are plain longs; nothing here states or enforces their units.
    /// </summary>
    public long pinExpire { get; set; } = 10;
    public bool onlyPin { get; set; } = false;

    public long autoClose { get; set; } = 5;
    public bool autoRunning { get; set; } = false;

    /// <summary>
    /// With these defaults the range runs 0, 1, 2 … 600, which is 601 values. Nothing keeps min
    /// below max or step above zero.
    /// </summary>
    public long min { get; set; } = 0;
    public long max { get; set; } = 600;
    public long step { get; set; } = 1;
    public long units { get; set; } = 0;

    // Open
    public string iconOpen { get; set; } = "U3";
    public string textOpen { get; set; } = "U1";
    public string uiOpen { get; set; } = "Open";
    public string uiOpenFeedback { get; set; } = "Open";
    public string uiOpening { get; set; } = "Opening";

    // Close
    public string iconClose { get; set; } = "U3";
    public string textClose { get; set; } = "U1";
    public string uiClose { get; set; } = "Close";
    public string uiCloseFeedback { get; set; } = "Close";
    public string uiClosing { get; set; } = "Closing";

    // Stop
    public string iconStop { get; set; } = "U3";
    public string textStop { get; set; } = "U1";
    public string uiStop { get; set; } = "Stop";
    public string uiStopFeedback { get; set; } = "Stop";

    public string textToggle { get; set; } = "Up & Down";

    /// <summary>
    /// Both auto labels hold a {0} composite-format placeholder for one inserted value.
    /// </summary>
    public string uiAutoMinutes {get;set;} = "Minutes {0}";
    public string uiAutoSeconds { get; set; } = "Seconds {0}";

  }
}
