/*
 * Defines the string keys, value-kind tags, interfaces and delegates that the SDK's drivers share.
 * SOLNOTECCons gathers property, action, event, configuration-item and UI element names as
 * constants; some carry an interface prefix and colon, such as "lock:" or "light:", and others are
 * bare names. PropertyTypes tags the kind of value an attribute or property holds. The ICPLLC
 * interfaces describe an owner that keeps attributes, properties, type definitions, events and
 * actions in dictionaries keyed by name, along with the device, extension, property and
 * type-definition parts that work through it. The delegates type simple callbacks carrying a bool,
 * nothing, a string, or an area name with an exception.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;
using Crestron.SimplSharp;
using Crestron.SimplSharp.CrestronIO;
using Crestron.SimplSharp.CrestronSockets;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.SDK.EntityModel.Attributes;
using SOLNOTEC.BaseClass;
using SOLNOTEC.License;
using SOLNOTEC.Support;

namespace SOLNOTEC.SDK
{
	/// <summary>
	/// Keys are compared as exact strings, so changing a value here changes every key built from
	/// it. Several constants share a value: cSave and caSave are both "pinSave", cpVisibleAuto and
	/// caUiAuto are both "auto", cpVisibleBreeze and caBreeze are both "breeze", and caEnabled and
	/// cuEnabled are both "enabled".
	/// </summary>
	public static class SOLNOTECCons
	{
		/// <summary>
		/// These two use the interface-qualified form, interface name, colon, member name. Bare
		/// keys such as cValue have no prefix, and the caller decides which object they address.
		/// </summary>
		public const string cIsOnline = "onlineIndicator:isOnline";
		public const string cIsReady = "readyIndicator:isReady";
		public const string cValue = "value";
		public const string cPropertyUI = "extension:uiDefinition";
		public const string cMainIcon = "mainIcon";
		public const string cSecIcon = "secIcon";
		public const string cMainTitle = "mainTitle";
		public const string cMainStatus = "mainStatus";
		public const string cControls = "controls";
		public const string cPress = "cpress";
		public const string cPincode = "pinCode";
		public const string cKeypad = "pinKeypad";
		public const string cPin = "pinPin";
		/// <summary>
		/// Has the same string as caSave below, so either constant matches the same key.
		/// </summary>
		public const string cSave = "pinSave";
		public const string cPollingSeconds = "pollingSeconds";
		public const string cPollingEnabled = "pollingEnabled";
		public const string caChange = "pinChange";
		public const string caCheck = "pinCheck";
		public const string caCancel = "pinCancel";
		public const string caSave = "pinSave";
		public const string caKeypress = "pinKeypress";
		public const string ceEnabled = "enableThis";
		public const string ceDisabled = "disableThis";
		public const string cePinUnlocked = "pinUnlocked";
		public const string cePinLocked = "pinLocked";
		public const string caEnabled = "enabled";
		public const string caDisable = "disabled";
		public const string caUiOpen = "open";
		public const string caUiClose = "close";
		public const string caUiToggle = "toggle";
		public const string caUiStop = "stop";
		public const string caOpen = "deviceOpen";
		public const string caClose = "deviceClose";
		public const string caToggle = "deviceToggle";
		public const string caStop = "deviceStop";
		public const string cpIconClose = "icClose";
		public const string cpIconOpen = "icOpen";
		public const string cpIconStop = "icStop";
		public const string cpLabelClose = "labelClose";
		public const string cpLabelOpen = "labelOpen";
		public const string cpLabelStop = "labelStop";
		public const string cpVisibleClose = "cclose";
		public const string cpVisibleOpen = "copen";
		public const string cpVisibleStop = "cstop";
		/// <summary>
		/// These enable keys map to the plain strings off, on and moving rather than to words that
		/// echo close, open and stop, so searches by value must use these strings.
		/// </summary>
		public const string cpEnableClose = "off";
		public const string cpEnableOpen = "on";
		public const string cpEnableStop = "moving";
		public const string cpSetPosition = "setPosition";
		public const string cpSetTiltPosition = "setTiltPosition";
		public const string cpSetPositionRange = "setPositionRange";
		public const string cpVisiblePosition = "hasPosition";
		public const string cpVisibleTiltOn = "hasTiltOpen";
		public const string cpVisibleTiltStop = "hasTiltStop";
		public const string cpVisibleTiltOff = "hasTiltClose";
		public const string cpVisibleTiltPosition = "hasTiltPosition";
		public const string caFeedbackOpen = "feedbackOpened";
		public const string caFeedbackClose = "feedbackClosed";
		/// <summary>
		/// These five strings equal the names of the SOLNOTECMoveState members other than unknown,
		/// so calling ToString() on one of those states gives the matching key.
		/// </summary>
		public const string ceOpened = "opened";
		public const string ceOpening = "opening";
		public const string ceClosing = "closing";
		public const string ceClosed = "closed";
		public const string ceStop = "stopped";
		public const string cUiHome = "uiHome";
		public const string cUiRoom = "uiRoom";
		public const string cUiClick = "uiClick";
		public const string cUiFeedback = "uiFeedback";
		public const string cUiTile = "uiTile";
		public const string cUiPolling = "uiPolling";
		public const string cUiAuto = "uiAutoEnabled";
		public const string cUiAutoSeconds = "uiAutoSeconds";
		public const string cUiStop = "uiStopEnabled";
		public const string cUiOpeningTime = "uiTimeOpening";
		public const string cUiClosingTime = "uiTimeClosing";
		public const string cUiControlsTitle = "uiControlsTitle";
		public const string cUiCloseIcon = "uiCloseIcon";
		public const string cUiCloseText = "uiCloseText";
		public const string cUiCloseFeedback = "uiCloseFeedback";
		public const string cUiOpenIcon = "uiOpenIcon";
		public const string cUiOpenText = "uiOpenText";
		public const string cUiOpenFeedback = "uiOpenFeedback";
		public const string cUiStopIcon = "uiStopIcon";
		public const string cUiStopText = "uiStopText";
		public const string cUiStopFeedback = "uiStopFeedback";
		public const string ciInitialPin = "uiInitialPin";
		public const string ciPinSeconds = "uiPinSeconds";
		public const string cLicenseKey = "licenseKey";
		public const string cLMOB = "LMOB";
		public const string csSOLNOTEC = "SOLNOTEC";
		public const string csTCP = "TCP";
		public const string csSerial = "Serial";
		/// <summary>
		/// The underscore-wrapped names are distinct keys from the plain cUsername and cPassword
		/// below; ciUsername and cUsername differ only by the underscores.
		/// </summary>
		public const string ciHost = "_Host_";
		public const string ciPort = "_Port_";
		public const string ciUsername = "_Username_";
		public const string ciPassword = "_Password_";
		public const string ciChannel = "_ChannelId_";
		public const string ciProtocol = "_Protocol_";
		public const string ciBaudRate = "_BaudRate_";
		public const string ciDataBits = "_DataBits_";
		public const string ciStopBits = "_StopBits_";
		public const string ciParity = "_Parity_";
		public const string ciHW = "_HardwareHandshake_";
		public const string ciSW = "_SoftwareHandshake_";
		public const string cUsername = "Username";
		public const string cPassword = "Password";
		public const string csEnabled = "savedEnabled";
		public const string csPinCode = "savedPincode";
		public const string csState = "savedState";
		public const string csAutoClose = "savedAutoClose";
		public const string cpRange = "autoRange";
		public const string cpAutoClose = "autoClose";
		public const string caSetAutoClose = "setAutoClose";
		/// <summary>
		/// Same string as caUiAuto, so both constants address one key.
		/// </summary>
		public const string cpVisibleAuto = "auto";
		public const string cpLabelUnits = "units";
		public const string cpAutoOff = "autoOff";
		public const string caAutoClose = "closeAuto";
		public const string caUiAuto = "auto";
		/// <summary>
		/// Capitalised unit names, in the same style as clKelvin and clMilliseconds.
		/// </summary>
		public const string caMinutes = "Minutes";
		public const string caSeconds = "Seconds";
		public const string cLMRequired = "LMRQ";


		// Light properties
		public const string clColorMode = "lightTunable:mode";
		public const string clSetLevels = "lightTunable:setLevels";
		public const string clLevel = "level";
		public const string clLevelRange = "levelRange";
		public const string clHue = "hue";
		public const string clHueLight = "lightColor:hue";
		public const string clHueRange = "lightColor:hueRange";
		public const string clHueSet = "lightColor:setHue";
		public const string clSat = "saturation";
		public const string clSatLight = "lightColor:saturation";
		public const string clSatRange = "lightColor:saturationRange";
		public const string clSatSet = "lightColor:setSaturation";
		public const string clHueTransition = "lightColor:hueTransition";
		public const string clSatTransition = "lightColor:saturationTransition";
		public const string clInt = "intensity";
		public const string clIntRange = "intensityRange";
		public const string clLDLevel = "lightDimmer:level";
		public const string clLDSet = "lightDimmer:setLevel";
		public const string clLDRange = "lightDimmer:levelRange";
		public const string clLDRaise = "lightDimmer:raise";
		public const string clLDLower = "lightDimmer:lower";
		public const string clLDTransition = "lightDimmer:levelTransition";
		public const string clTemp = "colorTemperature";
		public const string clTempRange = "lightColorTemperature:range";
		/// <summary>
		/// Separate from clTemp: "emulatedColorTemperature" and "colorTemperature" are different
		/// keys, each with its own range constant.
		/// </summary>
		public const string clEmTemp = "emulatedColorTemperature";
		public const string clEmTempRange = "lightEmulatedColorTemperature:range";
		public const string clEMLevel = "lightEmulatedColorTemperature:level";
		public const string clEMLevelSet = "lightEmulatedColorTemperature:setLevel";
		public const string clEMLevelRaise = "lightEmulatedColorTemperature:raise";
		public const string clEMLevelLower = "lightEmulatedColorTemperature:lower";
		public const string clEMTransition = "lightEmulatedColorTemperature:levelTransition";
		public const string clVariant = "lightType:variant";
		public const string clTransitionTime = "transitionTime";
		public const string clWarmDimMode = "warmDimMode";
		public const string clKelvin = "Kelvin";
		public const string clMilliseconds = "Milliseconds";
		public const string clAction = "action";
		public const string clIsOn = "light:isOn";
		public const string clOn = "light:on";
		public const string clOff = "light:off";
		/// <summary>
		/// These are lower-case forms of the CommandFunction member names Pulse, High and Low, so a
		/// comparison with CommandFunction.ToString() only matches if case is ignored.
		/// </summary>
		public const string clPulse = "pulse";
		public const string clHigh = "high";
		public const string clLow = "low";
		// EnumData
		public const string clEnumTuningMode = "lightTunable:TuningMode";
		public const string clEnumVariant = "lightType:Variant";
		public const string clEnumTransition = "crestron:LevelTransition";
		public const string clEnumCmdFunc = "crestron:CommandFunction";

		// Entry properties
		public const string ceOpen = "entry:open";
		public const string ceClose = "entry:close";
		public const string ceToggle = "entry:toggle";
		public const string ceHoldOpen = "entry:holdOpen";
		public const string ceState = "entry:state";
		public const string ceSupportedStates = "entry:supportedStates";
		public const string ceError = "entry:error";
		/// <summary>
		/// ceEnumState and ceState differ only by the case of "State", as do ceEnumError and
		/// ceError, so a case-insensitive lookup would merge the type and the property.
		/// </summary>
		public const string ceEnumState = "entry:State";
		public const string ceEnumError = "entry:Error";

		// Lock properties
		public const string ckEnumState = "lock:State";
		public const string ckEnumEventType = "lock:EventType";
		public const string ckEnumErrorCode = "lock:ErrorCode";
		public const string ckLock = "lock:lock";
		public const string ckUnlock = "lock:unlock";
		public const string ckSetAutoLock = "lock:setAutoLock";
		public const string ckSetAutoLockDelay = "lock:setAutoLockDelay";
		public const string ckSetPrivacyMode = "lock:setPrivacyMode";
		public const string ckSetWrongPinCodeLimit = "lock:setWrongPinCodeEntryLimit";
		public const string ckSetVolumeLevel = "lock:setVolumeLevel";
		public const string ckState = "lock:state";
		public const string ckAutoLockEnabled = "lock:autoLockEnabled";
		public const string ckPrivacyModeEnabled = "lock:privacyModeEnabled";
		public const string ckLastLockEvent = "lock:lastLockEvent";
		public const string ckSupportedLastLockEvents = "lock:supportedLastLockEventTypes";
		public const string ckAutoLockDelay = "lock:autoLockDelay";
		public const string ckAutoLockDelayRange = "lock:autoLockDelayRange";
		public const string ckPinCodeAllChars = "lock:pinCodeSupportsAllCharacters";
		public const string ckWrongPinCodeLimit = "lock:wrongPinCodeEntryLimit";
		public const string ckWrongPinCodeLimitRange = "lock:wrongPinCodeEntryLimitRange";
		public const string ckVolumeLevel = "lock:volumeLevel";
		public const string ckVolumeLevelRange = "lock:volumeLevelRange";
		/// <summary>
		/// Bare parameter names, not interface-qualified keys.
		/// </summary>
		public const string ckEnable = "enable";
		public const string ckDelay = "delay";
		public const string ckLimit = "limit";

		// Lock User Mgt properties
		public const string cuEnumUser = "entryUserManagement:User";
		public const string cuEnumAddUserResult = "entryUserManagement:AddUserResult";
		public const string cuEnumErrorCode = "entryUserManagement:ErrorCode";
		public const string cuEnumSchedule = "entryUserManagement:Schedule";
		public const string cuPinRange = "entryUserManagement:pinRange";
		public const string cuMaxUsers = "entryUserManagement:maxNumberOfUsers";
		public const string cuUsers = "entryUserManagement:users";
		public const string cuAccessTypes = "entryUserManagement:supportedScheduleAccessTypes";
		public const string cuAddUser = "entryUserManagement:addUser";
		public const string cuRemoveUser = "entryUserManagement:removeUser";
		public const string cuModifyUser = "entryUserManagement:modifyUser";
		public const string cuName = "name";
		public const string cuPin = "pin";
		public const string cuUserId = "userId";
		public const string cuSchedule = "schedule";
		/// <summary>
		/// Same string as caEnabled.
		/// </summary>
		public const string cuEnabled = "enabled";

		// Fan device properties
		public const string cpSpeedRange = "speedRange";
		public const string cpSpeedLevel = "speedLevel";
		public const string caSetSpeedLevel = "setSpeedLevel";
		public const string caSpeedLevel = "levelSpeed";
		public const string cpVisibleSpeed = "speed";
		/// <summary>
		/// Differs from cpVisibleSpeed only by the capital S, so these two keys stay apart only
		/// under case-sensitive comparison.
		/// </summary>
		public const string caSpeed = "Speed";
		public const string cpBreezeRange = "breezeRange";
		public const string cpBreezeLevel = "breezeLevel";
		public const string caSetBreezeLevel = "setBreezeLevel";
		public const string caBreezeLevel = "levelBreeze";
		public const string cpVisibleBreeze = "breeze";
		public const string caBreeze = "breeze";
		public const string cpSpeedVisible = "fancontrols";
		public const string cpBreezeVisible = "breezecontrols";
		public const string cpBreezeOn = "breezeOn";
		public const string cpBreezeOff = "breezeOff";
		public const string cpBreezeIconOn = "breezeIconOn";
		public const string cpBreezeIconOff = "breezeIconOff";
		public const string cpForwardIcon = "onFanRIcon";
		public const string cpReverseIcon = "offFanFIcon";
		public const string caFanForward = "fanforward";
		public const string caFanReverse = "fanreverse";

	}

	#region Type Definitions
	/// <summary>
	/// Unknown is member zero, so an unassigned or default PropertyTypes value reads as Unknown.
	/// </summary>
	public enum PropertyTypes
	{
		Unknown,
		String,
		Double,
		Int16,
		Int32,
		Int64,
		Boolean,
		DriverEntityValueRange,
		DriverEntityValueRelativeRange,
		DriverEntityAvailableValue,
		Enum,
		Entries,
		Object,
		Objects
	}
	#endregion

	#region Interfaces
	/// <summary>
	/// The non-generic shape lets attributes of different value types share one dictionary, as
	/// ICPLLCOwner.Attributes does. ICPLLCAttribute&lt;T&gt; does not inherit this interface, so a
	/// class needing both must implement both.
	/// </summary>
	public interface ICPLLCAttribute
	{
		string Name { get; set; }
		bool Changed { get; set; }
		PropertyTypes Type { get; set; }
	}
	/// <summary>
	/// Pairs the current Value with an Original so that Changed can be judged against a stored
	/// earlier value.
	/// </summary>
	public interface ICPLLCAttribute<T>
	{
		T Value { get; set; }
		T Original { get; set; }
		bool Changed { get; set; }
	}
	/// <summary>
	/// Value is typed as object here. ICPLLCProperty&lt;T&gt; is a separate interface, not a
	/// subtype, so typed access needs that interface as well. Link receives the owning ICPLLCOwner
	/// and the property name, with optional range, available-value, units and type references and
	/// three flags.
	/// </summary>
	public interface ICPLLCProperty
	{
		string Name { get; set; }
		object Value { get; set; }
		void Link(
			ICPLLCOwner owner, string name, string range = null, string avail = null,
			string units = null, string typeref = null, bool prog = false, bool ui = true, bool refresh = false,
			string itemTypeRef = null);
		void Remove();
	}
	public interface ICPLLCProperty<T>
	{
		T Value { get; set; }
	}
	/// <summary>
	/// Offers three ways to add a property: a name with a type-reference string, a runtime Type, or
	/// a generic type argument. The last two also accept optional item type, range, relative range,
	/// available values and units. Available values come from an enum, given as a type argument or
	/// a Type, or from an explicit list.
	/// </summary>
	public interface ICPLLCTypeDefinition
	{
		string Name { get; set; }
		void AddEnumAvailableValues<T1>();
		void AddEnumAvailableValues(Type enumType);
		void AddAvailableValues(List<string> availableValues);
		void AddProperty(string name, string typeRef);
		void AddProperty(
			string name, Type type, string typeRef = null, string itemTypeRef = null,
			string rangeProperty = null, string relativeRange = null, string availableValues = null,
			string units = null);
		void AddProperty<T1>(
			string name, string typeRef = null, string itemTypeRef = null, string rangeProperty = null,
			string relativeRange = null, string availableValues = null, string units = null);
		void Create();
		void Remove();
	}
	/// <summary>
	/// Exposes the controller read-only; ICPLLCOwner declares the same property with a setter.
	/// </summary>
	public interface ICPLLCConfigurable
	{
		DataDrivenConfigurationController ConfigurationController { get; }
	}
	/// <summary>
	/// licenseStateChanged has the same signature as the one on ICPLLCOwner.
	/// </summary>
	public interface ICPLLCDevice
	{
		void Link();
		void RetrieveAttributes();
		void licenseStateChanged(bool state);
	}
	/// <summary>
	/// establishAttributes takes the same ApplyConfigurationItemValuesFunc delegate type that
	/// ICPLLCOwner.endExtension accepts.
	/// </summary>
	public interface ICPLLCDeviceExtension
	{
		void establishAttributes(DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func);
		void establishProperties();
		void establishActions();
		void establishEvents();
		void handleInitialization();
		void update();
		void updateUIInitialize();
		void updateUI();
	}
	/// <summary>
	/// Carries the shared state that the other parts read and write: status flags, platform objects
	/// such as the transport, logger and configuration controller, and the name-keyed dictionaries
	/// of attributes, properties, type definitions, events and actions.
	/// </summary>
	public interface ICPLLCOwner
	{
		Action<string> onConsole { get; set; }
		bool isTesting { get; set; }
		bool isLicensed { get; set; }
		bool isInitialized { get; set; }
		bool initializing { get; set; }
		CPLLCIO nd { get; set; }
		bool isEnabled { get; set; }
		Crestron.DeviceDrivers.EntityModel.DriverControllerCreationArgs Args { get; set; }
		DriverImplementationResources Resources { get; set; }
		DataDrivenConfigurationController ConfigurationController { get; set; }
		DataDrivenConfigurationControllerArgs cfgArgs { get; set; }
		ReflectedAttributeDriverEntity Entity { get; set; }
		SOLNOTEC.SDK.Extension.CPLLCSDKExtensionBase Base { get; set; }
		CPLLCSDKDeviceSettings Settings { get; set; }
		IComponentLogger Logger { get; set; }
		DriverEntityTransportTxChannel Transport { get; set; }    // Comm TX channel
		Dictionary<string, ICPLLCAttribute> Attributes { get; set; }
		Dictionary<string, ICPLLCProperty> Properties { get; set; }
		Dictionary<string, ICPLLCTypeDefinition> TypeDefinitions { get; set; }
		Dictionary<string, SOLNOTECEvent> Events { get; set; }
		Dictionary<string, SOLNOTECAction> Actions { get; set; }
		Dictionary<string, string> eDict { get; set; }
		/// <summary>
		/// Called with no arguments, establishSOLNOTEC is false and link is true.
		/// </summary>
		void beginExtension(bool establishSOLNOTEC = false, bool link = true);
		void standardPromptsExtension();
		void pollingExtension();
		void endExtension(DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func);
		/// <summary>
		/// The begin methods default item to an empty string when none is given.
		/// </summary>
		void beginProperties(string item = "");
		void beginActions(string item = "");
		void beginEvents(string item = "");
		void initializeUISettings();
		void updateTransition();
		void updateState();
		bool initializeHasAuto();
		bool initializeFeedbackOnly();
		void startPolling();
		void stopPolling();
		void licenseStateChanged(bool state);
		void extensionLink();
	}
	#endregion

	/// <summary>
	/// Callback shapes: sendBool passes a flag, sendNothing passes nothing, sendString passes text,
	/// and sendException passes an area name with the exception.
	/// </summary>
	public delegate void sendBool(bool state);
	public delegate void sendNothing();
	public delegate void sendString(string message);
	public delegate void sendException(string area, Exception ex);

}
