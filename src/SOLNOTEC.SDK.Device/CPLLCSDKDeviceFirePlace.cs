using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Extension;
using System;
using Crestron.DeviceDrivers.SDK.EntityModel;
using static Crestron.DeviceDrivers.SDK.EntityModel.DelegateDataDrivenConfigurationController;
namespace SOLNOTEC.SDK.Device
{
  public class CPLLCSDKDeviceFirePlace : ICPLLCDevice, ICPLLCDeviceExtension
  {
    /// <summary>
    /// Backing field for onConsole. Link hands this raw delegate to every extension, so the
    /// extensions do not pass through the testing check in the onConsole getter.
    /// </summary>
    private Action<string> consoleAction;
    /// <summary>
    /// Each extension's onException has this delegate added in Link with +=. Delegates are
    /// immutable, so only the handlers assigned before Link are forwarded to the extensions;
    /// reassigning this field later does not reach them.
    /// </summary>
    public Action<string, Exception> onException;
    /// <summary>
    /// Invoked by establishAttributes after every extension has registered its attributes and
    /// before endExtension, so the caller's extra attributes are committed in the same batch.
    /// </summary>
    public Action addAttributes;
    /// <summary>
    /// Null unless settings.hasEnableDisable was true at construction. When it is null, Link shows
    /// the enabled UI once and nothing can switch it off afterwards.
    /// </summary>
    private SOLNOTEC.SDK.Extension.CPLLCSDKExtensionUIEnableDisable enableDisableExtension;
    private SOLNOTEC.SDK.Extension.CPLLCSDKExtensionUIScreen screenExtension;
    private SOLNOTEC.SDK.Extension.CPLLCSDKExtensionUIPinCode pinCodeExtension;
    private SOLNOTEC.SDK.Extension.CPLLCSDKExtensionUIToggle toggleExtension;
    /// <summary>
    /// Created only when the device reports hasSetFlame. Every caller reaches it through ?. or
    /// behind the same hasSetFlame check.
    /// </summary>
    private SOLNOTEC.SDK.Extension.CPLLCSDKExtensionUISlider<long> flameSlider;
    /// <summary>
    /// Created only when the device reports hasFan, with its own settings and a separate relay
    /// device object. Its value changes are routed to the fireplace by fanChanged.
    /// </summary>
    private SOLNOTEC.SDK.Extension.CPLLCSDKExtensionUIRelay fanRelay;
    private SOLNOTEC.SDK.Extension.CPLLCSDKExtensionUISlider<long> fanSpeedSlider;
    /// <summary>
    /// For each of the three light groups, at most one of the slider and the switch field is set:
    /// the slider when the light has a level, the switch otherwise, and neither when the light is
    /// absent.
    /// </summary>
    private SOLNOTEC.SDK.Extension.CPLLCSDKExtensionUIToggleSlider<long> accentLightSlider;
    private SOLNOTEC.SDK.Extension.CPLLCSDKExtensionUIToggleSwitch accentLightSwitch;
    private SOLNOTEC.SDK.Extension.CPLLCSDKExtensionUIToggleSlider<long> upLightSlider;
    private SOLNOTEC.SDK.Extension.CPLLCSDKExtensionUIToggleSwitch upLightSwitch;
    private SOLNOTEC.SDK.Extension.CPLLCSDKExtensionUIToggleSlider<long> downLightSlider;
    private SOLNOTEC.SDK.Extension.CPLLCSDKExtensionUIToggleSwitch downLightSwitch;
    private SOLNOTECFirePlaceDevice fireplace;
    private ICPLLCOwner driverOwner;
    /// <summary>
    /// Taken from owner.Settings and handed to the screen, PIN and toggle extensions. hasPin is
    /// rewritten here by RetrieveAttributes and the PIN lock handlers, and uiEnabled then reads it.
    /// </summary>
    private CPLLCSDKDeviceSettings deviceSettings;

    /// <summary>
    /// The device, owner and settings must be stored before any extension is built, because every
    /// extension constructor reads them through the getters. The numeric arguments are passed
    /// through to the extensions as given.
    /// </summary>
    public CPLLCSDKDeviceFirePlace(ICPLLCOwner owner, SOLNOTECFirePlaceDevice device)
    {
      try
      {
        this.setDevice(device);
        this.setOwner(owner);
        this.setSettings(owner.Settings);
        // Without this extension, Link calls enableDisableUI(true) and RetrieveAttributes never
        // re-evaluates the enabled state.
        if (this.getSettings().hasEnableDisable)
          this.setEnableDisable(new SOLNOTEC.SDK.Extension.CPLLCSDKExtensionUIEnableDisable(this.getOwner(), "Enable", 0));
        this.setScreen(new SOLNOTEC.SDK.Extension.CPLLCSDKExtensionUIScreen(this.getOwner(), this.getDevice(), this.getSettings(), 10));
        this.setPinCode(new SOLNOTEC.SDK.Extension.CPLLCSDKExtensionUIPinCode(this.getOwner(), this.getDevice(), this.getSettings(), 20));
        // The toggle starts from the close and open button templates built from the fireplace
        // settings. These are the buttons whose presence pinLocked and pinUnLocked check through
        // hasClose and hasOpen.
        this.setToggle(new SOLNOTEC.SDK.Extension.CPLLCSDKExtensionUIToggle(this.getOwner(), this.getDevice(), this.getSettings(), 30, CPLLCSDKUIX.closeButton(this.getSettings()), CPLLCSDKUIX.openButton(this.getSettings())));
        // A segmented, ungrouped slider. Its range is applied later, in establishProperties, from
        // the device's flame min, max and step.
        if (this.getDevice().hasSetFlame)
          this.setFlameSlider(new SOLNOTEC.SDK.Extension.CPLLCSDKExtensionUISlider<long>(this.getOwner(), "Flame", 35, string.Empty)
          {
            useSegmented = true,
            useGroup = false
          });
        if (this.getDevice().hasFan)
        {
          // The fan buttons start from the same close/open templates as the power toggle, then get
          // their icon, text and action flags overridden, so the fan control looks distinct from
          // the main power control.
          SOLNOTEC.SDK.Extension.CPLLCSDKUIXButton fanOffButton = CPLLCSDKUIX.closeButton(this.getSettings());
          fanOffButton.icon = "Fan";
          fanOffButton.text = "Fan Off";
          fanOffButton.uiText = "Fan Off";
          fanOffButton.active = true;
          fanOffButton.hasAction = true;
          SOLNOTEC.SDK.Extension.CPLLCSDKUIXButton fanOnButton = CPLLCSDKUIX.openButton(this.getSettings());
          fanOnButton.icon = "Power";
          fanOnButton.text = "Fan On";
          fanOnButton.active = true;
          fanOnButton.hasAction = true;
          fanOnButton.uiText = "Fan On";
          // A separate settings object gives the relay its "Fan" type and title without touching
          // the fireplace settings shared with the other extensions.
          CPLLCSDKDeviceSettings fanSettings = new CPLLCSDKDeviceSettings()
          {
            coverType = "Fan",
            uiTitle = "Fan",
            hasActions = true,
            promptFields = false
          };
          // The relay receives a fresh relay device rather than the fireplace, so it only reports
          // value changes. fanChanged then turns these into setFanOn and setFanOff calls on the
          // fireplace.
          this.setFanRelay(new SOLNOTEC.SDK.Extension.CPLLCSDKExtensionUIRelay(this.getOwner(), new SOLNOTEC.BaseClass.SOLNOTECRelayDevice(), fanSettings, 40, fanOnButton, fanOffButton));
          // Nested under hasFan: a device that reports hasSetFan but not hasFan gets no speed
          // slider.
          if (this.getDevice().hasSetFan)
            this.setFanSpeedSlider(new SOLNOTEC.SDK.Extension.CPLLCSDKExtensionUISlider<long>(this.getOwner(), "Fan Speed", 45, string.Empty)
            {
              useGroup = false
            });
        }
        // When the light has a level it gets a toggle slider whose 0–100 value maps to a level of
        // 0.0–1.0. Otherwise it gets a plain on/off switch. The up and down light blocks follow
        // the same pattern.
        if (this.getDevice().light.isPresent)
        {
          if (this.getDevice().light.hasLevel)
            this.setAccentLightSlider(new SOLNOTEC.SDK.Extension.CPLLCSDKExtensionUIToggleSlider<long>(this.getOwner(), "Accent Light", 70, "Level")
            {
              hasSequence = true
            });
          else
            this.setAccentLightSwitch(new SOLNOTEC.SDK.Extension.CPLLCSDKExtensionUIToggleSwitch(this.getOwner(), "Accent Light", 75, "On", "Off")
            {
              hasSequence = true
            });
        }
        if (this.getDevice().upLight.isPresent)
        {
          if (this.getDevice().upLight.hasLevel)
            this.setUpLightSlider(new SOLNOTEC.SDK.Extension.CPLLCSDKExtensionUIToggleSlider<long>(this.getOwner(), "Up Light", 80, "Level")
            {
              hasSequence = true
            });
          else
            this.setUpLightSwitch(new SOLNOTEC.SDK.Extension.CPLLCSDKExtensionUIToggleSwitch(this.getOwner(), "Up Light", 85, "On", "Off")
            {
              hasSequence = true
            });
        }
        // This early return ends the constructor when there is no down light, so any step added
        // after this block would be skipped for such devices.
        if (!this.getDevice().downLight.isPresent)
          return;
        if (this.getDevice().downLight.hasLevel)
          this.setDownLightSlider(new SOLNOTEC.SDK.Extension.CPLLCSDKExtensionUIToggleSlider<long>(this.getOwner(), "Down Light", 90, "Level")
          {
            hasSequence = true
          });
        else
          this.setDownLightSwitch(new SOLNOTEC.SDK.Extension.CPLLCSDKExtensionUIToggleSwitch(this.getOwner(), "Down Light", 95, "On", "Off")
          {
            hasSequence = true
          });
      }
      catch (Exception ex)
      {
        // The onException field is only assignable after construction, so during the constructor
        // it still holds its default value when this line runs.
        this.onException?.Invoke("CPLLCSDKDeviceFirePlace(" + this.getDevice().Name + ")", ex);
      }
    }

    /// <summary>
    /// The getter yields null only when the owner exists and its isTesting value is false.
    /// Examples: no owner returns the action, isTesting true returns the action, isTesting false
    /// returns null.
    /// </summary>
    public Action<string> onConsole
    {
      get
      {
        bool? isTesting = this.getOwner()?.isTesting;
        return isTesting.HasValue && !isTesting.Value ? null : this.consoleAction;
      }
      set => this.consoleAction = value;
    }

    /// <summary>
    /// Each private get/set pair below reads or writes its backing field directly and does nothing
    /// else. The rest of the class goes through these accessors instead of the fields.
    /// </summary>
    private SOLNOTEC.SDK.Extension.CPLLCSDKExtensionUIEnableDisable getEnableDisable() => this.enableDisableExtension;

    private void setEnableDisable(SOLNOTEC.SDK.Extension.CPLLCSDKExtensionUIEnableDisable value) => this.enableDisableExtension = value;

    private SOLNOTEC.SDK.Extension.CPLLCSDKExtensionUIScreen getScreen() => this.screenExtension;

    private void setScreen(SOLNOTEC.SDK.Extension.CPLLCSDKExtensionUIScreen value) => this.screenExtension = value;

    private SOLNOTEC.SDK.Extension.CPLLCSDKExtensionUIPinCode getPinCode() => this.pinCodeExtension;

    private void setPinCode(SOLNOTEC.SDK.Extension.CPLLCSDKExtensionUIPinCode value) => this.pinCodeExtension = value;

    private SOLNOTEC.SDK.Extension.CPLLCSDKExtensionUIToggle getToggle() => this.toggleExtension;

    private void setToggle(SOLNOTEC.SDK.Extension.CPLLCSDKExtensionUIToggle value) => this.toggleExtension = value;

    private SOLNOTEC.SDK.Extension.CPLLCSDKExtensionUISlider<long> getFlameSlider() => this.flameSlider;

    private void setFlameSlider(SOLNOTEC.SDK.Extension.CPLLCSDKExtensionUISlider<long> value) => this.flameSlider = value;

    private SOLNOTEC.SDK.Extension.CPLLCSDKExtensionUIRelay getFanRelay() => this.fanRelay;

    private void setFanRelay(SOLNOTEC.SDK.Extension.CPLLCSDKExtensionUIRelay value) => this.fanRelay = value;

    private SOLNOTEC.SDK.Extension.CPLLCSDKExtensionUISlider<long> getFanSpeedSlider() => this.fanSpeedSlider;

    private void setFanSpeedSlider(SOLNOTEC.SDK.Extension.CPLLCSDKExtensionUISlider<long> value) => this.fanSpeedSlider = value;

    private SOLNOTEC.SDK.Extension.CPLLCSDKExtensionUIToggleSlider<long> getAccentLightSlider() => this.accentLightSlider;

    private void setAccentLightSlider(SOLNOTEC.SDK.Extension.CPLLCSDKExtensionUIToggleSlider<long> value) => this.accentLightSlider = value;

    private SOLNOTEC.SDK.Extension.CPLLCSDKExtensionUIToggleSwitch getAccentLightSwitch() => this.accentLightSwitch;

    private void setAccentLightSwitch(SOLNOTEC.SDK.Extension.CPLLCSDKExtensionUIToggleSwitch value) => this.accentLightSwitch = value;

    private SOLNOTEC.SDK.Extension.CPLLCSDKExtensionUIToggleSlider<long> getUpLightSlider() => this.upLightSlider;

    private void setUpLightSlider(SOLNOTEC.SDK.Extension.CPLLCSDKExtensionUIToggleSlider<long> value) => this.upLightSlider = value;

    private SOLNOTEC.SDK.Extension.CPLLCSDKExtensionUIToggleSwitch getUpLightSwitch() => this.upLightSwitch;

    private void setUpLightSwitch(SOLNOTEC.SDK.Extension.CPLLCSDKExtensionUIToggleSwitch value) => this.upLightSwitch = value;

    private SOLNOTEC.SDK.Extension.CPLLCSDKExtensionUIToggleSlider<long> getDownLightSlider() => this.downLightSlider;

    private void setDownLightSlider(SOLNOTEC.SDK.Extension.CPLLCSDKExtensionUIToggleSlider<long> value) => this.downLightSlider = value;

    private SOLNOTEC.SDK.Extension.CPLLCSDKExtensionUIToggleSwitch getDownLightSwitch() => this.downLightSwitch;

    private void setDownLightSwitch(SOLNOTEC.SDK.Extension.CPLLCSDKExtensionUIToggleSwitch value) => this.downLightSwitch = value;

    private SOLNOTECFirePlaceDevice getDevice() => this.fireplace;

    private void setDevice(SOLNOTECFirePlaceDevice value) => this.fireplace = value;

    private ICPLLCOwner getOwner() => this.driverOwner;

    private void setOwner(ICPLLCOwner value) => this.driverOwner = value;

    private CPLLCSDKDeviceSettings getSettings() => this.deviceSettings;

    private void setSettings(CPLLCSDKDeviceSettings value) => this.deviceSettings = value;

    /// <summary>
    /// Disposes every extension that was created. The ?. operator skips those left null for absent
    /// features. Event subscriptions made in Link are not removed here.
    /// </summary>
    public void Dispose()
    {
      this.getEnableDisable()?.Dispose();
      this.getScreen()?.Dispose();
      this.getPinCode()?.Dispose();
      this.getToggle()?.Dispose();
      this.getFlameSlider()?.Dispose();
      this.getFanRelay()?.Dispose();
      this.getFanSpeedSlider()?.Dispose();
      this.getAccentLightSlider()?.Dispose();
      this.getAccentLightSwitch()?.Dispose();
      this.getUpLightSlider()?.Dispose();
      this.getUpLightSwitch()?.Dispose();
      this.getDownLightSlider()?.Dispose();
      this.getDownLightSwitch()?.Dispose();
    }

    /// <summary>
    /// For each extension, the steps run in a fixed order: logging and exception wiring, then event
    /// subscription, then Link on extensions that expose it, then an initial value from the device.
    /// After all extensions, updateUIInitialize runs before updateUI.
    /// </summary>
    public void Link()
    {
      try
      {
        this.onConsole?.Invoke("CPLLCSDKDeviceFirePlace(" + this.getDevice().Name + ",Link)");
        // With an enable/disable extension, the page follows its value through
        // onEnableDisableChanged. Without one, the enabled page is built immediately and kept.
        if (this.getEnableDisable() != null)
        {
          this.getEnableDisable().onConsole = this.consoleAction;
          this.getEnableDisable().onException += this.onException;
          this.getEnableDisable().onValueChanged += new Action<bool>(this.onEnableDisableChanged);
        }
        else
          this.enableDisableUI(true);
        // The screen gets only logging and exception wiring here; no events or Link call are made
        // for it.
        this.getScreen().onConsole = this.consoleAction;
        this.getScreen().onException += this.onException;
        this.getPinCode().onConsole = this.consoleAction;
        this.getPinCode().onException += this.onException;
        // The PIN extension is linked with settings.isTesting, whereas the fan relay below is
        // linked with owner.isTesting.
        this.getPinCode().Link(this.getSettings().isTesting);
        // Locking and unlocking refresh settings.hasPin and may force the toggle value when no
        // close or open button is configured.
        this.getPinCode().onPinLocked += new Action(this.pinLocked);
        this.getPinCode().onPinUnLocked += new Action(this.pinUnLocked);
        this.getToggle().onConsole = this.consoleAction;
        this.getToggle().onException += this.onException;
        // A toggle press extends the PIN timer, a state change rewrites the extra-button icon
        // properties, and a value change switches the fireplace on or off.
        this.getToggle().onButtonPressed += new Action(this.toggleButtonPressed);
        this.getToggle().onStateChanged += new Action<string, string>(this.toggleStateChanged);
        this.getToggle().onValueChanged += new Action<bool>(this.powerChanged);
        this.getToggle().Link(this.getSettings().isTesting);
        this.getToggle().setValue(this.getDevice().isOn);
        if (this.getDevice().hasSetFlame)
        {
          this.getFlameSlider().onConsole = this.consoleAction;
          this.getFlameSlider().onException += this.onException;
          this.getFlameSlider().onValueChanged += new Action<long>(this.flameChanged);
          // The (long) cast drops any fractional part of the device's flame value.
          this.getFlameSlider().setValue((long) this.getDevice().flame.value);
        }
        if (this.getDevice().hasFan)
        {
          this.getFanRelay().onConsole = this.consoleAction;
          this.getFanRelay().onException += this.onException;
          this.getFanRelay().onValueChanged += new Action<bool>(this.fanChanged);
          this.getFanRelay().Link(this.getOwner().isTesting);
          this.getFanRelay().setValue(this.getDevice().fanIsOn);
          if (this.getDevice().hasSetFan)
          {
            this.getFanSpeedSlider().onConsole = this.consoleAction;
            this.getFanSpeedSlider().onException += this.onException;
            this.getFanSpeedSlider().onValueChanged += new Action<long>(this.fanSpeedChanged);
            this.getFanSpeedSlider().setValue((long) this.getDevice().fanSpeed.value);
          }
        }
        if (this.getDevice().light.isPresent)
        {
          if (this.getDevice().light.hasLevel)
          {
            this.getAccentLightSlider().onConsole = this.consoleAction;
            this.getAccentLightSlider().onException += this.onException;
            this.getAccentLightSlider().onValueChanged += new Action<long>(this.accentLightLevelChanged);
            // Scales a 0.0–1.0 level to the slider's 0–100 range. Math.Round uses banker's
            // rounding, so 0.456 gives 45.6 and then 46, while 0.125 gives 12.5 and then 12.
            this.getAccentLightSlider().setValue((long) Math.Round(this.getDevice().light.level * 100.0));
          }
          else
          {
            this.getAccentLightSwitch().onConsole = this.consoleAction;
            this.getAccentLightSwitch().onException += this.onException;
            this.getAccentLightSwitch().onValueChanged += new Action<bool>(this.accentLightChanged);
            this.getAccentLightSwitch().setValue(this.getDevice().light.isOn);
          }
        }
        if (this.getDevice().upLight.isPresent)
        {
          if (this.getDevice().upLight.hasLevel)
          {
            this.getUpLightSlider().onConsole = this.consoleAction;
            this.getUpLightSlider().onException += this.onException;
            this.getUpLightSlider().onValueChanged += new Action<long>(this.upLightLevelChanged);
            this.getUpLightSlider().setValue((long) Math.Round(this.getDevice().upLight.level * 100.0));
          }
          else
          {
            this.getUpLightSwitch().onConsole = this.consoleAction;
            this.getUpLightSwitch().onException += this.onException;
            this.getUpLightSwitch().onValueChanged += new Action<bool>(this.upLightChanged);
            this.getUpLightSwitch().setValue(this.getDevice().upLight.isOn);
          }
        }
        if (this.getDevice().downLight.isPresent)
        {
          if (this.getDevice().downLight.hasLevel)
          {
            this.getDownLightSlider().onConsole = this.consoleAction;
            this.getDownLightSlider().onException += this.onException;
            this.getDownLightSlider().onValueChanged += new Action<long>(this.downLightLevelChanged);
            // At link time the down-light slider is set to 100 only when the light reports on, and
            // is left unset otherwise. The level-based value arrives with the next update().
            if (this.getDevice().downLight.isOn)
              this.getDownLightSlider().setValue(100L);
          }
          else
          {
            this.getDownLightSwitch().onConsole = this.consoleAction;
            this.getDownLightSwitch().onException += this.onException;
            this.getDownLightSwitch().onValueChanged += new Action<bool>(this.downLightChanged);
            this.getDownLightSwitch().setValue(this.getDevice().downLight.isOn);
          }
        }
        // updateUIInitialize sets owner.isInitialized, so the updateUI call right after it does
        // not run the initialization a second time.
        this.updateUIInitialize();
        this.updateUI();
      }
      catch (Exception ex)
      {
        this.onException?.Invoke("CPLLCSDKDeviceFirePlace(" + this.getDevice().Name + ",Link)", ex);
      }
    }

    public void licenseStateChanged(bool state)
    {
    }

    /// <summary>
    /// Attribute registration is bracketed by the owner's beginExtension(true) and
    /// endExtension(func). An exception part-way through skips endExtension and is only reported
    /// through onException.
    /// </summary>
    public void establishAttributes(ApplyConfigurationItemValuesFunc func)
    {
      try
      {
        this.onConsole?.Invoke(string.Format("({0}) {1}(isTesting: {2}) {3} #{4}({5})", nameof (CPLLCSDKDeviceFirePlace), this.getDevice().Name, this.getOwner().isTesting, this.getDevice().Model, this.getDevice().ID, this.getOwner()));
        this.getOwner().beginExtension(true);
        this.getScreen()?.establishAttributes();
        this.getPinCode()?.establishAttributes();
        this.getToggle()?.establishAttributes();
        this.getEnableDisable()?.establishAttributes();
        // The flame and fan speed sliders receive the device's minimum, cast to long, as their
        // argument.
        this.getFlameSlider()?.establishAttributes((long) this.getDevice().flame.min);
        this.getFanRelay()?.establishAttributes();
        this.getFanSpeedSlider()?.establishAttributes((long) this.getDevice().fanSpeed.min);
        this.getAccentLightSlider()?.establishAttributes();
        this.getAccentLightSwitch()?.establishAttributes();
        this.getUpLightSlider()?.establishAttributes();
        this.getUpLightSwitch()?.establishAttributes();
        this.getDownLightSlider()?.establishAttributes();
        this.getDownLightSwitch()?.establishAttributes();
        this.addAttributes?.Invoke();
        this.getOwner().endExtension(func);
      }
      catch (Exception ex)
      {
        this.onException?.Invoke("CPLLCSDKDeviceFirePlace(" + this.getDevice().Name + ",establishAttributes)", ex);
      }
    }

    /// <summary>
    /// Unlike the other lifecycle methods, this one has no try/catch, so exceptions reach the
    /// caller. The toggle is called without ?. because the constructor always creates it.
    /// </summary>
    public void RetrieveAttributes()
    {
      this.onConsole?.Invoke("CPLLCSDKDeviceFirePlace(" + this.getDevice().Name + ",RetrieveAttributes)");
      this.getPinCode()?.retrieveAttributes();
      // hasPin must be refreshed before enableDisableUI runs below, because uiEnabled passes it to
      // the page header.
      this.getSettings().hasPin = this.getPinCode()?.hasPinCode ?? false;
      this.getScreen()?.retrieveAttributes();
      this.getToggle().retrieveAttributes();
      this.getFlameSlider()?.retrieveAttributes();
      this.getFanRelay()?.retrieveAttributes();
      this.getFanSpeedSlider()?.retrieveAttributes();
      this.getEnableDisable()?.retrieveAttributes();
      // Rebuilds the page from the enabled state just read from the stored attributes. Without an
      // enable/disable extension, the page built in Link stays as it is.
      if (this.getEnableDisable() != null)
        this.enableDisableUI(this.getEnableDisable().State);
      this.getAccentLightSlider()?.retrieveAttributes();
      this.getAccentLightSwitch()?.retrieveAttributes();
      this.getUpLightSlider()?.retrieveAttributes();
      this.getUpLightSwitch()?.retrieveAttributes();
      this.getDownLightSlider()?.retrieveAttributes();
      this.getDownLightSwitch()?.retrieveAttributes();
    }

    public void establishProperties()
    {
      try
      {
        this.onConsole?.Invoke("CPLLCSDKDeviceFirePlace(" + this.getDevice().Name + ",establishProperties)");
        // The base UI and main properties are created before the six string properties below.
        // enableDisableUI, toggleStateChanged, pinUnLocked and updateUIInitialize write to those
        // six paths.
        this.getOwner().Base.establishPropertiesUI();
        this.getOwner().Base.establishPropertiesMain();
        foreach (string name in new[] { "/Device/WebXPanel/UI/Base", "/Device/WebXPanel/UI/Buttons/AccentLight/CssStyle", "/Device/WebXPanel/UI/Buttons/Extra/Icon", "/Device/WebXPanel/UI/Buttons/Extra/UI", "/Device/WebXPanel/UI/Buttons/Extra/UnOn/Icon", "/Device/WebXPanel/UI/Buttons/Extra/UnOn/StyleIcon" })
          this.getOwner().Properties[name] = new SOLNOTECProperty<string>(this.getOwner(), name);
        this.getEnableDisable()?.establishProperties();
        this.getPinCode()?.establishProperties();
        this.getToggle()?.establishProperties();
        // Each slider's range is set before its properties are established. Flame and fan speed
        // use the device's min, max and step, while all three light sliders use 0–100 in steps of
        // 1 to match the ×100 scaling of light levels.
        this.getFlameSlider()?.setRange((long) this.getDevice().flame.min, (long) this.getDevice().flame.max, (long) this.getDevice().flame.step);
        this.getFlameSlider()?.establishProperties();
        this.getFanRelay()?.establishProperties();
        this.getFanSpeedSlider()?.setRange((long) this.getDevice().fanSpeed.min, (long) this.getDevice().fanSpeed.max, (long) this.getDevice().fanSpeed.step);
        this.getFanSpeedSlider()?.establishProperties();
        this.getAccentLightSlider()?.setRange(0L, 100L, 1L);
        this.getAccentLightSlider()?.establishProperties();
        this.getAccentLightSwitch()?.establishProperties();
        this.getUpLightSlider()?.setRange(0L, 100L, 1L);
        this.getUpLightSlider()?.establishProperties();
        this.getUpLightSwitch()?.establishProperties();
        this.getDownLightSlider()?.setRange(0L, 100L, 1L);
        this.getDownLightSlider()?.establishProperties();
        this.getDownLightSwitch()?.establishProperties();
      }
      catch (Exception ex)
      {
        this.onException?.Invoke("CPLLCSDKDeviceFirePlace(" + this.getDevice().Name + ",establishProperties)", ex);
      }
    }

    public void establishActions()
    {
      try
      {
        this.onConsole?.Invoke("CPLLCSDKDeviceFirePlace(" + this.getDevice().Name + ",establishActions)");
        // Actions are registered after the owner's beginActions. Here the fan relay registers
        // before the toggle, which differs from the order in the other establish methods.
        this.getOwner().beginActions();
        this.getEnableDisable()?.establishActions();
        this.getPinCode()?.establishActions();
        this.getFanRelay()?.establishActions();
        this.getToggle()?.establishActions();
        this.getFlameSlider()?.establishActions();
        this.getFanSpeedSlider()?.establishActions();
        this.getAccentLightSlider()?.establishActions();
        this.getAccentLightSwitch()?.establishActions();
        this.getUpLightSlider()?.establishActions();
        this.getUpLightSwitch()?.establishActions();
        this.getDownLightSlider()?.establishActions();
        this.getDownLightSwitch()?.establishActions();
      }
      catch (Exception ex)
      {
        this.onException?.Invoke("CPLLCSDKDeviceFirePlace(" + this.getDevice().Name + ",establishActions)", ex);
      }
    }

    public void establishEvents()
    {
      try
      {
        this.onConsole?.Invoke("CPLLCSDKDeviceFirePlace(" + this.getDevice().Name + ",establishEvents)");
        // The toggle is called without ?. because it is always created in the constructor.
        this.getOwner().beginEvents();
        this.getEnableDisable()?.establishEvents();
        this.getPinCode()?.establishEvents();
        this.getToggle().establishEvents();
        this.getFlameSlider()?.establishEvents();
        this.getFanRelay()?.establishEvents();
        this.getFanSpeedSlider()?.establishEvents();
        this.getAccentLightSlider()?.establishEvents();
        this.getAccentLightSwitch()?.establishEvents();
        this.getUpLightSlider()?.establishEvents();
        this.getUpLightSwitch()?.establishEvents();
        this.getDownLightSlider()?.establishEvents();
        this.getDownLightSwitch()?.establishEvents();
      }
      catch (Exception ex)
      {
        this.onException?.Invoke("CPLLCSDKDeviceFirePlace(" + this.getDevice().Name + ",establishEvents)", ex);
      }
    }

    public void handleInitialization()
    {
      try
      {
        this.onConsole?.Invoke("CPLLCSDKDeviceFirePlace(" + this.getDevice().Name + ",handleInitialization)");
        // The owner's state is refreshed before polling starts, so the first poll follows an
        // already-current state.
        this.getOwner().updateState();
        this.getOwner().startPolling();
      }
      catch (Exception ex)
      {
        this.onException?.Invoke("CPLLCSDKDeviceFirePlace(" + this.getDevice().Name + ",handleInitialization)", ex);
      }
    }

    /// <summary>
    /// The enabled state builds the full control page and uses the toggle's feedback icon. The
    /// disabled state builds an empty page, switches the accent style to "defaultslider" and shows
    /// "fa-ban". The four property writes are grouped in one batched update.
    /// </summary>
    public void enableDisableUI(bool state)
    {
      this.onConsole?.Invoke("CPLLCSDKDeviceFirePlace(" + this.getDevice().Name + ",enableDisableUI)");
      string ui = state ? this.uiEnabled() : this.uiDisabled();
      string accentStyle = state ? string.Empty : "defaultslider";
      string feedback = state ? this.getToggle().getFB() : "fa-ban";
      using (this.getOwner().Base.PropertyChangeTracker.StartBatchedUpdate(false))
      {
        this.getOwner().Properties["/Device/WebXPanel/UI/Base"].Value = ui;
        this.getOwner().Properties["/Device/WebXPanel/UI/Buttons/AccentLight/CssStyle"].Value = accentStyle;
        this.getOwner().Properties["/Device/WebXPanel/UI/Buttons/Extra/UnOn/Icon"].Value = feedback;
        this.getOwner().Properties["/Device/WebXPanel/UI/Buttons/Extra/UnOn/StyleIcon"].Value = feedback;
      }
      this.onConsole?.Invoke("UI = " + ui + " (" + nameof (enableDisableUI) + ")");
    }

    private string uiEnabled()
    {
      this.onConsole?.Invoke(string.Format("({0}) {1} settingsDevice.home({2}) settingsDevice.room({3}) settingsDevice.click({4}) settingsDevice.tileOnly({5}) settingsDevice.pin({6})", nameof (CPLLCSDKDeviceFirePlace), this.getDevice().Name, this.getSettings().hasHome, this.getSettings().hasRoom, this.getSettings().hasClick, this.getSettings().hasTileOnly, this.getSettings().hasPin));
      // Concatenates the page markup in display order: the PIN control first, then the
      // "FULL_Power" group holding power, flame, fan, fan speed and the three lights. An absent
      // extension yields null through ?., and string concatenation treats null as empty, so its
      // markup is simply left out.
      return CPLLCSDKUIX.uiHeader(this.getSettings().hasHome, this.getSettings().hasRoom, this.getSettings().hasClick, this.getSettings().hasTileOnly, this.getSettings().hasPin) + CPLLCSDKUIX.uiPageBegin("defaultpage", true) + this.getPinCode()?.createUI(15) + CPLLCSDKUIX.uiControlGroupBegin("FULL_Power", 12) + this.getToggle()?.createUI(15) + this.getFlameSlider()?.createUI(12) + this.getFanRelay()?.createUI(15) + this.getFanSpeedSlider()?.createUI(12) + this.getAccentLightSlider()?.createUI(12) + this.getAccentLightSwitch()?.createUI(12) + this.getUpLightSlider()?.createUI(12) + this.getUpLightSwitch()?.createUI(12) + this.getDownLightSlider()?.createUI(12) + this.getDownLightSwitch()?.createUI(12) + CPLLCSDKUIX.uiControlGroupEnd(12) + CPLLCSDKUIX.uiPageEnd() + CPLLCSDKUIX.uiFooter(string.Empty);
    }

    private string uiDisabled()
    {
      this.onConsole?.Invoke("CPLLCSDKDeviceFirePlace(" + this.getDevice().Name + ",uiDisabled)");
      // The disabled page passes only the home and room flags to the header and contains no
      // controls.
      return CPLLCSDKUIX.uiHeader(this.getSettings().hasHome, this.getSettings().hasRoom) + CPLLCSDKUIX.uiPageBegin("defaultpage", true) + CPLLCSDKUIX.uiPageEnd() + CPLLCSDKUIX.uiFooter(string.Empty);
    }

    /// <summary>
    /// Copies the current device state into every extension that exists, then refreshes the panel.
    /// Because ?. short-circuits the whole call including its argument, device fields such as flame
    /// or fanSpeed are not read when their slider is absent.
    /// </summary>
    public void update()
    {
      try
      {
        this.onConsole?.Invoke(string.Format("({0}) {1} {2}", nameof (CPLLCSDKDeviceFirePlace), this.getDevice().Name, this.getDevice().isOn));
        this.getToggle()?.setValue(this.getDevice().isOn);
        this.getFlameSlider()?.setValue((long) this.getDevice().flame.value);
        this.getFanRelay()?.setValue(this.getDevice().fanIsOn);
        this.getFanSpeedSlider()?.setValue((long) this.getDevice().fanSpeed.value);
        this.getAccentLightSlider()?.setValue((long) Math.Round(this.getDevice().light.level * 100.0));
        this.getAccentLightSwitch()?.setValue(this.getDevice().light.isOn);
        this.getUpLightSlider()?.setValue((long) Math.Round(this.getDevice().upLight.level * 100.0));
        this.getUpLightSwitch()?.setValue(this.getDevice().upLight.isOn);
        // Unlike in Link, here the down-light slider follows the device level, scaled by 100 and
        // rounded.
        this.getDownLightSlider()?.setValue((long) Math.Round(this.getDevice().downLight.level * 100.0));
        this.getDownLightSwitch()?.setValue(this.getDevice().downLight.isOn);
        this.updateUI();
      }
      catch (Exception ex)
      {
        this.onException?.Invoke("CPLLCSDKDeviceFirePlace(" + this.getDevice().Name + ",update)", ex);
      }
    }

    /// <summary>
    /// Sets the extra-button icon from settings.coverType and gives each slider and switch its
    /// label, all in one batched update. Setting owner.isInitialized afterwards stops updateUI from
    /// calling this again.
    /// </summary>
    public void updateUIInitialize()
    {
      this.onConsole?.Invoke("CPLLCSDKDeviceFirePlace(" + this.getDevice().Name + ",icon : " + this.getSettings().iconClose + ",ui : " + this.getSettings().uiClose);
      this.onConsole?.Invoke("CPLLCSDKDeviceFirePlace(" + this.getDevice().Name + ",icon : " + this.getSettings().iconOpen + ",ui : " + this.getSettings().uiOpen);
      using (this.getOwner().Base.PropertyChangeTracker.StartBatchedUpdate(false))
      {
        this.getOwner().Properties["/Device/WebXPanel/UI/Buttons/Extra/Icon"].Value = this.getSettings().coverType;
        this.getEnableDisable()?.initializeUI();
        this.getPinCode()?.initializeUI();
        this.getToggle()?.initializeUI();
        this.getFlameSlider()?.initializeUI("Flame");
        this.getFanRelay()?.initializeUI();
        this.getFanSpeedSlider()?.initializeUI("Fan Speed");
        this.getAccentLightSlider()?.initializeUI("Accent Light");
        this.getAccentLightSwitch()?.initializeUI("Accent Light");
        this.getUpLightSlider()?.initializeUI("Up Light");
        this.getUpLightSwitch()?.initializeUI("Up Light");
        this.getDownLightSlider()?.initializeUI("Down Light");
        this.getDownLightSwitch()?.initializeUI("Down Light");
      }
      this.getOwner().isInitialized = true;
    }

    public void updateUI()
    {
      try
      {
        this.onConsole?.Invoke(string.Format("({0}) {1} edvce.HasError({2}) spxc.Initializing({3}) spxc.IsLicensed({4}) spxc.Enabled({5}) device.IsOn({6})", nameof (CPLLCSDKDeviceFirePlace), this.getDevice().Name, this.getOwner().Base._hasError, this.getOwner().initializing, this.getOwner().isLicensed, this.getOwner().isEnabled, this.getDevice().isOn));
        // Nothing is pushed while the base reports an error, the owner is still initializing, or
        // the license is missing. Example: an unlicensed owner with no error still returns here.
        if (this.getOwner().Base._hasError || this.getOwner().initializing || !this.getOwner().isLicensed)
          return;
        if (!this.getOwner().isInitialized)
          this.updateUIInitialize();
        this.onConsole?.Invoke("CPLLCSDKDeviceFirePlace(" + this.getDevice().Name + ") settingsDevice.uiCloseFeedback : " + this.getSettings().uiCloseFeedback + ",ui : " + this.getSettings().uiOpenFeedback);
        // Every existing extension except the screen and enable/disable is refreshed inside one
        // batched property update.
        using (this.getOwner().Base.PropertyChangeTracker.StartBatchedUpdate(false))
        {
          this.getPinCode()?.updateUI(true, true);
          this.getToggle()?.updateUI(true, true);
          this.getFlameSlider()?.updateUI(true, true);
          this.getFanRelay()?.updateUI(true, true);
          this.getFanSpeedSlider()?.updateUI(true, true);
          this.getAccentLightSlider()?.updateUI(true, true);
          this.getAccentLightSwitch()?.updateUI(true, true);
          this.getUpLightSlider()?.updateUI(true, true);
          this.getUpLightSwitch()?.updateUI(true, true);
          this.getDownLightSlider()?.updateUI(true, true);
          this.getDownLightSwitch()?.updateUI(true, true);
        }
      }
      catch (Exception ex)
      {
        this.onException?.Invoke("CPLLCSDKDeviceFirePlace(" + this.getDevice().Name + ",updateUI)", ex);
      }
    }

    /// <summary>
    /// Rebuilds the whole page whenever the enable/disable value changes.
    /// </summary>
    private void onEnableDisableChanged(bool state)
    {
      this.onConsole?.Invoke(string.Format("({0}) {1} state({2})", nameof (CPLLCSDKDeviceFirePlace), this.getDevice().Name, state));
      this.enableDisableUI(state);
    }

    private void pinLocked()
    {
      this.onConsole?.Invoke("CPLLCSDKDeviceFirePlace(" + this.getDevice().Name + ",pinLocked)");
      // When the device has neither a close nor an open button, locking forces the toggle value to
      // true. The toggle UI is reset in either case.
      this.getSettings().hasPin = this.getPinCode().hasPinCode;
      if (!this.getSettings().hasClose && !this.getSettings().hasOpen)
        this.getToggle().Value = true;
      this.getToggle()?.resetUi();
    }

    private void pinUnLocked()
    {
      this.onConsole?.Invoke("CPLLCSDKDeviceFirePlace(" + this.getDevice().Name + ",pinUnLocked)");
      // Writes the toggle's label into the style-icon property, outside any batched update, before
      // refreshing hasPin. When neither a close nor an open button is configured, unlocking forces
      // the toggle value to false.
      this.getOwner().Properties["/Device/WebXPanel/UI/Buttons/Extra/UnOn/StyleIcon"].Value = this.getToggle().getLabel();
      this.getSettings().hasPin = this.getPinCode().hasPinCode;
      if (!this.getSettings().hasClose && !this.getSettings().hasOpen)
        this.getToggle().Value = false;
      this.getToggle().resetUi();
    }

    /// <summary>
    /// Every toggle press extends the PIN timer, when a PIN extension exists.
    /// </summary>
    private void toggleButtonPressed() => this.getPinCode()?.timerExtend();

    /// <summary>
    /// The icon goes to the extra-button UI property, and the same feedback value goes to both the
    /// icon and the style-icon properties, in one batch.
    /// </summary>
    private void toggleStateChanged(string icon, string feedback)
    {
      this.onConsole?.Invoke(string.Format("({0}) {1} uiSupported({2}) state({3})", nameof (CPLLCSDKDeviceFirePlace), this.getDevice().Name, this.getSettings().isDevice, this.getToggle().Value));
      using (this.getOwner().Base.PropertyChangeTracker.StartBatchedUpdate(false))
      {
        this.getOwner().Properties["/Device/WebXPanel/UI/Buttons/Extra/UI"].Value = icon;
        this.getOwner().Properties["/Device/WebXPanel/UI/Buttons/Extra/UnOn/Icon"].Value = feedback;
        this.getOwner().Properties["/Device/WebXPanel/UI/Buttons/Extra/UnOn/StyleIcon"].Value = feedback;
      }
    }

    /// <summary>
    /// When settings.isDevice is false, the toggle changes only the UI and the fireplace is not
    /// commanded. Example: isDevice false with value true returns before setOn is called.
    /// </summary>
    private void powerChanged(bool value)
    {
      this.onConsole?.Invoke(string.Format("({0}) {1} Open({2}) uiSupported({3})", nameof (CPLLCSDKDeviceFirePlace), this.getDevice().Name, value, this.getSettings().isDevice));
      if (!this.getSettings().isDevice)
        return;
      if (value)
        this.getDevice().setOn();
      else
        this.getDevice().setOff();
    }

    /// <summary>
    /// The slider value is passed to setFlame as is. The slider's range was set from the device's
    /// flame min, max and step in establishProperties.
    /// </summary>
    private void flameChanged(long value)
    {
      this.onConsole?.Invoke(string.Format("({0}) {1} Type({2}) uiSupported({3})", nameof (CPLLCSDKDeviceFirePlace), this.getDevice().Name, value, this.getSettings().isDevice));
      if (!this.getSettings().isDevice)
        return;
      this.getDevice().setFlame(value);
    }

    /// <summary>
    /// Turns the relay's value into setFanOn or setFanOff on the fireplace, under the same isDevice
    /// gate as power.
    /// </summary>
    private void fanChanged(bool value)
    {
      this.onConsole?.Invoke(string.Format("({0}) {1} Open({2}) uiSupported({3})", nameof (CPLLCSDKDeviceFirePlace), this.getDevice().Name, value, this.getSettings().isDevice));
      if (!this.getSettings().isDevice)
        return;
      if (value)
        this.getDevice().setFanOn();
      else
        this.getDevice().setFanOff();
    }

    /// <summary>
    /// Passes the slider value to setFanSpeed unchanged, within the range taken from the device's
    /// fanSpeed settings.
    /// </summary>
    private void fanSpeedChanged(long value)
    {
      this.onConsole?.Invoke(string.Format("({0}) {1} Level({2}) uiSupported({3})", nameof (CPLLCSDKDeviceFirePlace), this.getDevice().Name, value, this.getSettings().isDevice));
      if (!this.getSettings().isDevice)
        return;
      this.getDevice().setFanSpeed(value);
    }

    /// <summary>
    /// The on/off command is sent first, then the level. Examples: 45 switches the light on and
    /// sets 0.45; 0 switches it off and still sets a level of 0.0.
    /// </summary>
    private void accentLightLevelChanged(long value)
    {
      this.onConsole?.Invoke(string.Format("({0}) {1} Type({2})", nameof (CPLLCSDKDeviceFirePlace), this.getDevice().Name, value));
      if (!this.getSettings().isDevice)
        return;
      if (value != 0L)
        this.getDevice().setLightOn(this.getDevice().light);
      else
        this.getDevice().setLightOff(this.getDevice().light);
      this.getDevice().setLightLevel(this.getDevice().light, value / 100.0);
    }

    /// <summary>
    /// The switch maps directly to setLightOn or setLightOff for the accent light, with no level
    /// involved.
    /// </summary>
    private void accentLightChanged(bool value)
    {
      this.onConsole?.Invoke(string.Format("({0}) {1} Type({2})", nameof (CPLLCSDKDeviceFirePlace), this.getDevice().Name, value));
      if (!this.getSettings().isDevice)
        return;
      if (value)
        this.getDevice().setLightOn(this.getDevice().light);
      else
        this.getDevice().setLightOff(this.getDevice().light);
    }

    /// <summary>
    /// Same mapping as the accent light, applied to the up light: a nonzero value switches it on,
    /// then the level is set to value / 100.0.
    /// </summary>
    private void upLightLevelChanged(long value)
    {
      this.onConsole?.Invoke(string.Format("({0}) {1} Type({2})", nameof (CPLLCSDKDeviceFirePlace), this.getDevice().Name, value));
      if (!this.getSettings().isDevice)
        return;
      if (value != 0L)
        this.getDevice().setLightOn(this.getDevice().upLight);
      else
        this.getDevice().setLightOff(this.getDevice().upLight);
      this.getDevice().setLightLevel(this.getDevice().upLight, value / 100.0);
    }

    /// <summary>
    /// Maps the up-light switch to setLightOn or setLightOff, under the isDevice gate.
    /// </summary>
    private void upLightChanged(bool value)
    {
      this.onConsole?.Invoke(string.Format("({0}) {1} Type({2})", nameof (CPLLCSDKDeviceFirePlace), this.getDevice().Name, value));
      if (!this.getSettings().isDevice)
        return;
      if (value)
        this.getDevice().setLightOn(this.getDevice().upLight);
      else
        this.getDevice().setLightOff(this.getDevice().upLight);
    }

    /// <summary>
    /// Same mapping for the down light. Its slider was only seeded to 100 in Link, so the level it
    /// reports before the first update() may not reflect the device.
    /// </summary>
    private void downLightLevelChanged(long value)
    {
      this.onConsole?.Invoke(string.Format("({0}) {1} Type({2})", nameof (CPLLCSDKDeviceFirePlace), this.getDevice().Name, value));
      if (!this.getSettings().isDevice)
        return;
      if (value != 0L)
        this.getDevice().setLightOn(this.getDevice().downLight);
      else
        this.getDevice().setLightOff(this.getDevice().downLight);
      this.getDevice().setLightLevel(this.getDevice().downLight, value / 100.0);
    }

    /// <summary>
    /// Maps the down-light switch to setLightOn or setLightOff, under the isDevice gate.
    /// </summary>
    private void downLightChanged(bool value)
    {
      this.onConsole?.Invoke(string.Format("({0}) {1} Type({2})", nameof (CPLLCSDKDeviceFirePlace), this.getDevice().Name, value));
      if (!this.getSettings().isDevice)
        return;
      if (value)
        this.getDevice().setLightOn(this.getDevice().downLight);
      else
        this.getDevice().setLightOff(this.getDevice().downLight);
    }
  }
}
