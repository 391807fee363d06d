using System;
using System.Collections.Generic;
using System.Linq;
using Crestron.SimplSharp;

namespace SOLNOTEC
{
	namespace BaseClass
	{
		/// <summary>
		/// Base for HVAC devices. The state fields are filled in by derived devices, and every
		/// send/set method here does nothing unless a derived device overrides it.
		/// </summary>
		public class CPLLCHVACDevice : SOLNOTECBaseDevice
		{
			/// <summary>
			/// True when the device is reporting its temperature values in centigrade. This will cascade to the RANGE class objects within this device.
			/// </summary>
			public bool isCentigrade { get; set; }
			/// <summary>
			/// Current temperature in degrees (C or F) as reported by the device.
			/// </summary>
			public double currentTemp { get; set; }
			/// <summary>
			/// Current mode name as reported by the device.
			/// </summary>
			public string currentMode { get; set; } = string.Empty;
			/// <summary>
			/// Current fan mode name as reported by the device.
			/// </summary>
			public string currentFanMode { get; set; } = string.Empty;
			/// <summary>
			/// Current swing mode name as reported by the device.
			/// </summary>
			public string currentSwing { get; set; } = string.Empty;
			/// <summary>
			/// Current smart mode name as reported by the device.
			/// </summary>
			public string currentSmart { get; set; } = string.Empty;
			/// <summary>
			/// Numerical fan speed as reported by the device.
			/// </summary>
			public int fanSpeed { get; set; }
			/// <summary>
			/// True when the device supports reporting current temperature.
			/// </summary>
			public bool hasCurrentTemp { get; set; } = true;
			/// <summary>
			/// True when the device supports reporting humidity.
			/// </summary>
			public bool hasHumidity { get; set; } = false;
			/// <summary>
			/// Relative humidity (0-1) as reported by the device.
			/// </summary>
			public double humidity { get; set; }
			/// <summary>
			/// True when the device only supports a single set point.
			/// </summary>
			public bool useSingleSetPoint { get; set; } = false;
			/// <summary>
			/// True when the device supports thermostat mode.
			/// </summary>
			public bool hasThermostat { get; set; } = false;
			/// <summary>
			/// True when the device supports sync command.
			/// </summary>
			public bool hasSync { get; set; } = false;
			/// <summary>
			/// List each of the temperature set points supported by this device.
			/// </summary>
			public SOLNOTECRange heat { get; set; } = new SOLNOTECRange();
			/// <summary>
			/// Each range is its own instance with the SOLNOTECRange defaults (0 to 100, step 1),
			/// so changing one set point never changes another.
			/// </summary>
			public SOLNOTECRange cool { get; set; } = new SOLNOTECRange();
			public SOLNOTECRange auto { get; set; } = new SOLNOTECRange();
			/// Dictionaries of available modes using the following format:
			/// <para>MODE/NAME</para>
			/// <para>1. MODE - Any short string that is unique among the list.</para>
			/// <para>2. NAME - Display name as should be shown on the user interface. The control-side logic will use this.</para>
			public Dictionary<string, string> modes { get; set; } = new Dictionary<string, string>();
			/// <summary>
			/// Keep these dictionaries non-null: hasFan, hasSwing and hasSmart below read Count
			/// directly.
			/// </summary>
			public Dictionary<string, string> fanModes { get; set; } = new Dictionary<string, string>();
			public Dictionary<string, string> swingModes { get; set; } = new Dictionary<string, string>();
			public Dictionary<string, string> smartModes { get; set; } = new Dictionary<string, string>();
			/// <summary>
			/// True when modes dictionary has at least one entry.
			/// </summary>
			public bool hasModes { get => modes.Count > 0; }
			/// <summary>
			/// True when fan modes dictionary has at least one entry.
			/// </summary>
			public bool hasFan { get => fanModes.Count > 0; }
			/// <summary>
			/// True when swing modes dictionary has at least one entry.
			/// </summary>
			public bool hasSwing { get => swingModes.Count > 0; }
			/// <summary>
			/// True when smart modes dictionary has at least one entry.
			/// </summary>
			public bool hasSmart { get => smartModes.Count > 0; }
			/// <summary>
			/// heat, cool and auto are shown through SOLNOTECRange.ToString, so each set point adds
			/// its min, max, step and value to the line.
			/// </summary>
			public override string ToString()
			{
				return string.Format("ID = {0}, Name = {1} / Heat Pt = {2} / Cool Pt = {3} / Auto Pt = {4} / Temp = {5} / Mode = {6} / Fan = {7} / Swing = {8} / Smart = {9}", ID, Name, heat, cool, auto, currentTemp, currentMode, currentFanMode, currentSwing, currentSmart);
			}
			/// <summary>
			/// Send HVAC mode command using mode template ID from the modes dictionary.
			/// </summary>
			/// <param name="mode"></param>
			public virtual void sendModeCommand(string mode) { }
			/// <summary>
			/// Send fan mode command using mode template ID from the fanModes dictionary.
			/// </summary>
			/// <param name="command"></param>
			public virtual void sendFanCommand(string command) { }
			/// <summary>
			/// Send swing mode command using mode template ID from the swingModes dicationary.
			/// </summary>
			/// <param name="command"></param>
			public virtual void sendSwingCommand(string command) { }
			/// <summary>
			/// Send smart mode command using mode template ID from the smartModes dictionary.
			/// </summary>
			/// <param name="command"></param>
			public virtual void sendSmartCommand(string command) { }
			/// <summary>
			/// Send command to change heat temperature (in current temperature units).
			/// </summary>
			/// <param name="temp"></param>
			public virtual void setHeatTemp(double temp) { }
			/// <summary>
			/// Send command to change cool temperature (in current temperature units).
			/// </summary>
			/// <param name="temp"></param>
			public virtual void setCoolTemp(double temp) { }
			/// <summary>
			/// Send command to change auto temperature (in current temperature units).
			/// </summary>
			/// <param name="temp"></param>
			public virtual void setAutoTemp(double temp) { }
			/// <summary>
			/// Send command to change fan speed.
			/// <para>Equal to current declared fan speed range.</para>
			/// </summary>
			/// <param name="speed"></param>
			public virtual void setFanSpeed(int speed) { }
			/// <summary>
			/// Send sync command (if device supports).
			/// </summary>
			public virtual void sync() { }
		}

		/// <summary>
		/// Light built on a switch. Setting H or S switches Mode to hsv and setting T switches it
		/// to cct, but setting R, G, B or W leaves Mode as it was.
		/// </summary>
		public class SOLNOTECLightDevice : SOLNOTECSwitchDevice
		{
			private SOLNOTECLightMode _mode;
			private double _H;
			private double _S = 1;
			/// <summary>
			/// The default of 3000 K lies inside the default tuning range of 1700 to 7000 K below.
			/// </summary>
			private int _T = 3000;
			private bool _isColor;
			private bool _isCCT;
			private bool _hasCCTRamp;
			private short _rgbR;
			private short _rgbG;
			private short _rgbB;
			private short _rgbW;
			/// <summary>
			/// Hue is reported on a 0 to 360 scale, so fromDevice(180) gives 0.5 and toDevice(0.5)
			/// gives 180.
			/// </summary>
			private SOLNOTECScale _Hscale = new SOLNOTECScale { deviceMax = 360 };
			private SOLNOTECScale _Sscale = new SOLNOTECScale();
			private SOLNOTECRange _cct = new SOLNOTECRange { min = 1700, max = 7000 };
			/// <summary>
			/// Defined light management mode.
			/// </summary>
			public SOLNOTECLightMode Mode { get => _mode; set => _mode = value; }
			/// <summary>
			/// True when light is a color device.
			/// </summary>
			public bool isColor { get => _isColor; set => _isColor = value; }
			/// <summary>
			/// True when light is a color-temeperature-tunable device.
			/// </summary>
			public bool isCCT { get => _isCCT; set => _isCCT = value; }
			/// <summary>
			/// True when a HSV color-temperature-tunable device has a fully-on ramp command (both color and CCT).
			/// </summary>
			public bool hasCCTRamp { get => _hasCCTRamp; set => _hasCCTRamp = value; }
			/// <summary>
			/// Defines the Hue scale of the device.
			/// </summary>
			public SOLNOTECScale HScale { get => _Hscale; set => _Hscale = value; }
			/// <summary>
			/// Defines the Saturation scale of the device.
			/// </summary>
			public SOLNOTECScale SScale { get => _Sscale; set => _Sscale = value; }
			/// <summary>
			/// Defined the color temperature tuning range of the device.
			/// </summary>
			public SOLNOTECRange cct { get => _cct; set => _cct = value; }
			/// <summary>
			/// Native red channel value for RGB(W) devices (non-scaled).
			/// </summary>
			public short R { get => _rgbR; set => _rgbR = value; }
			/// <summary>
			/// Native green channel value for RGB(W) devices (non-scaled).
			/// </summary>
			public short G { get => _rgbG; set => _rgbG = value; }
			/// <summary>
			/// Native blue channel value for RGB(W) devices (non-scaled).
			/// </summary>
			public short B { get => _rgbB; set => _rgbB = value; }
			/// <summary>
			/// Native white channel value for RGB(W) devices (non-scaled).
			/// </summary>
			public short W { get => _rgbW; set => _rgbW = value; }
			/// <summary>
			/// Normalized hue value (0-1), HSV devices only.
			/// </summary>
			public double H { get => _H; set { _H = value; Mode = SOLNOTECLightMode.hsv; } }
			/// <summary>
			/// Normalized saturation value (0-1), HSV devices only.
			/// </summary>
			public double S { get => _S; set { _S = value; Mode = SOLNOTECLightMode.hsv; } }
			/// <summary>
			/// Native color temperature (in degrees Kelvin), CCT devices only.
			/// </summary>
			public int T { get => _T; set { _T = value; Mode = SOLNOTECLightMode.cct; } }
			
			/// <summary>
			/// Attempts to resolve light descriptor using the available data.
			/// <para>If light has color, returns either colorHSV or colorHSVTunable.</para>
			/// <para>If light is dimmable, returns either dimmable or dimmableTunable.</para>
			/// <para>If none of the above, then returns light/switch category.</para>
			/// </summary>
			public SOLNOTECLightCat LightCategory
			{
				// Color takes precedence over dimmable, so a color light is colorHSV or
				// colorHSVTunable even when isDimmable is false. isCCT alone, with neither color
				// nor dimming, still gives switched.
				get
				{
					if (isColor == true)
					{
						if (isCCT == true)
						{
							return SOLNOTECLightCat.colorHSVTunable;
						}
						else
						{
							return SOLNOTECLightCat.colorHSV;
						}
					}
					else
					{
						if (isDimmable == true)
						{
							if (isCCT == true)
							{
								return SOLNOTECLightCat.dimmableTunable;
							}
							else
							{
								return SOLNOTECLightCat.dimmable;
							}
						}
						else
						{
							return SOLNOTECLightCat.switched;
						}
					}
				}
			}

			/// <summary>
			/// Set hue and fade time as defined by the TTunitMs field.
			/// </summary>
			/// <param name="h"></param>
			/// <param name="fade"></param>
			public void setH(double h, long fade)
			{
				onConsole?.Invoke(string.Format(
					"{0} -> Set H () {1} {2}", Name, h, fade
				));
				// Store the values before calling the virtual setH, because overrides read H and
				// TT instead of taking parameters. Assigning H also sets Mode to hsv.
				H = h;
				TT = fade;
				setH();
			}
			/// <summary>
			/// Set saturation and fade time as defined by the TTunitMs field.
			/// </summary>
			/// <param name="s"></param>
			/// <param name="fade"></param>
			public void setS(double s, long fade)
			{
				onConsole?.Invoke(string.Format(
					"{0} -> Set S () {1} {2}", Name, s, fade
				));
				S = s;
				TT = fade;
				setS();
			}
			/// <summary>
			/// Set color temperature (Kelvin) and fade time as defined by the TTunitMs field.
			/// </summary>
			/// <param name="t"></param>
			/// <param name="fade"></param>
			public void setT(int t, long fade)
			{
				onConsole?.Invoke(string.Format(
					"{0} -> Set T () {1} {2}", Name, t, fade
				));
				T = t;
				TT = fade;
				setT();
			}
			/// <summary>
			/// Set hue, saturation, and intensity and fade time as defined by the TTunitMs field.
			/// </summary>
			/// <param name="h"></param>
			/// <param name="s"></param>
			/// <param name="i"></param>
			/// <param name="fade"></param>
			public void setHSV(double h, double s, double i, long fade)
			{
				onConsole?.Invoke(string.Format(
					"{0} -> Set HSV () {1} {2} {3} {4}", Name, h, s, i, fade
				));
				H = h;
				S = s;
				I = i;
				TT = fade;
				setHSV();
			}
			/// <summary>
			/// Set color temperature, intensity, and fade time as defined by the TTunitMs field.
			/// </summary>
			/// <param name="t"></param>
			/// <param name="i"></param>
			/// <param name="fade"></param>
			public void setTV(int t, double i, long fade)
			{
				onConsole?.Invoke(string.Format(
					"{0} -> Set TV () {1} {2} {3}", Name, t, i, fade
				));
				T = t;
				I = i;
				TT = fade;
				setTV();
			}
			/// <summary>
			/// Set red, green, blue values as defined by the TTunitMs field.
			/// </summary>
			/// <param name="r"></param>
			/// <param name="g"></param>
			/// <param name="b"></param>
			/// <param name="fade"></param>
			public void setRGB(short r, short g, short b, long fade)
			{
				onConsole?.Invoke(string.Format(
					"{0} -> Set RGB () {1} {2} {3} {4}", Name, r, g, b, fade
				));
				// The R, G and B setters do not change Mode, and W is left untouched.
				R = r;
				G = g;
				B = b;
				TT = fade;
				setRGB();
			}
			// Default virtual functions for downstream devices (do nothing).
			public virtual void setH() { }
			public virtual void setS() { }
			public virtual void setT() { }
			public virtual void setHSV() { }
			public virtual void setTV() { }
			public virtual void setRGB() { }
			public virtual void setCCTUp() { }
			public virtual void setCCTDown() { }
			public virtual void setCCTStop() { }

			/// <summary>
			/// Converts normalized H, S and I (0 to 1) into 0 to 255 channels. Example: H=0.5, S=1,
			/// I=1 gives hp=180, c=1, x=1, m=0, which falls in the hp&lt;240 branch and yields R=0,
			/// G=255, B=255.
			/// </summary>
			public static void HSVtoRGB(SOLNOTECLightDevice light)
			{
				light.onConsole?.Invoke(light.Name + " -> HSVtoRGB");
				double c = light.I * light.S;
				// The modulo wraps H=1.0 back to 0, so a full turn gives red again rather than
				// falling past the last sector.
				double hp = light.H * 360 % 360;
				double hpMod2 = hp / 60 % 2;
				double hpDist = Math.Abs(hpMod2 - 1);
				double x = c * (1 - hpDist);
				double m = light.I - c;
				double r, g, b;
				if (hp < 60)
				{
					r = c;
					g = x;
					b = 0;
				}
				else
				{
					if (hp < 120)
					{
						r = x;
						g = c;
						b = 0;
					}
					else
					{
						if (hp < 180)
						{
							r = 0;
							g = c;
							b = x;
						}
						else
						{
							if (hp < 240)
							{
								r = 0;
								g = x;
								b = c;
							}
							else
							{
								if (hp < 300)
								{
									r = x;
									g = 0;
									b = c;
								}
								else
								{
									r = c;
									g = 0;
									b = x;
								}
							}
						}
					}
				}
				int R = (int)Math.Round((r + m) * 255);
				int G = (int)Math.Round((g + m) * 255);
				int B = (int)Math.Round((b + m) * 255);
				light.R = (short)R;
				light.G = (short)G;
				light.B = (short)B;
			}
			/// <summary>
			/// Inverse of HSVtoRGB, assuming channels of 0 to 255. Example: R=0, G=255, B=255 gives
			/// V=1, X=0, C=1, and the green branch gives H=180, so H=0.5, S=1, I=1.
			/// </summary>
			public static void RGBtoHSV(SOLNOTECLightDevice light)
			{
				light.onConsole?.Invoke(light.Name + " -> RGBtoHSV");
				double r = (double)light.R / 255;
				double g = (double)light.G / 255;
				double b = (double)light.B / 255;
				double V = Math.Max(r, Math.Max(g, b));
				double X = Math.Min(r, Math.Min(g, b));
				double C = V - X;
				double H = 0;
				// When C is 0 the color is a grey, and hue stays 0 because it is undefined.
				if (C != 0)
				{
					if (V == r)
					{
						// C# % keeps the sign of the dividend, so g<b gives a negative hue, which
						// is corrected below.
						H = 60 * (((g - b) / C) % 6);
					}
					else
					{
						if (V == g)
						{
							H = 60 * (((b - r) / C) + 2);
						}
						else // b == V
						{
							H = 60 * (((r - g) / C) + 4);
						}
					}
				}
				if (H < 0)
				{
					H = H + 360;
				}
				// Assigning light.H and light.S also sets Mode to hsv.
				light.H = H / 360;
				// For black (V=0), saturation is forced to 0 to avoid dividing by zero.
				light.S = V == 0 ? 0 : C / V;
				light.I = V;
			}
			/// <summary>
			/// Unpacks a 0xRRGGBB value, and any bits above the low 24 are ignored. Example:
			/// 0x102030 gives R=16, G=32, B=48.
			/// </summary>
			public static void extractRGB(SOLNOTECLightDevice light, long color)
			{
				light.onConsole?.Invoke(string.Format(
					"{0} -> extractRGB() {1}", light.Name, color
				));
				long r = (color & 0xFF0000) >> 16;
				long g = (color & 0x00FF00) >> 8;
				long b = color & 0x0000FF;
				light.R = (short)r;
				light.G = (short)g;
				light.B = (short)b;
			}
			/// <summary>
			/// Inverse of extractRGB. Channels are shifted and added without masking, so values
			/// above 255 spill into the next channel. Example: 16, 32, 48 gives 0x102030 = 1056816.
			/// </summary>
			public static long createRGB(SOLNOTECLightDevice light)
			{
				light.onConsole?.Invoke(light.Name + " -> createRGB()");
				return ((long)light.R << 16) + ((long)light.G << 8) + light.B;
			}
		}

		/// <summary>
		/// List-button device. setPress here only logs, and derived devices supply the action.
		/// </summary>
		public class SOLNOTECListButtonsDevice : SOLNOTECBaseDevice
		{
			private bool _hasActive = false;
			/// <summary>
			/// True when this button type has an "active" (red) state.
			/// <para>Page will have a subpage marked "BTN_Active" in the BG level.</para>
			/// </summary>
			public bool hasActive { get => _hasActive; set => _hasActive = value; }
			private bool _hasInactive = false;
			/// <summary>
			/// True when this button type has an "inactive" (white) state.
			/// <para>Page will have a subpage marked "BTN_Inactive" in the FG level.</para>
			/// </summary>
			public bool hasInactive { get => _hasInactive; set => _hasInactive = value; }
			private bool _usePress = false;
			/// <summary>
			/// True when this button type uses press/release behavior.
			/// <para>Uses "setPress(i, command)" signature to set state.</para>
			/// <para>If FALSE, uses ListButtonsRaw signature.</para>
			/// </summary>
			public bool usePress { get => _usePress; set => _usePress = value; }
			/// <summary>
			/// Sets button press state. Called from UI as "setPress(i, command)".
			/// </summary>
			/// <param name="index"></param>
			/// <param name="values"></param>
			public virtual void setPress(int index, string[] values)
			{
				// Logs only the index; values is not used in the base.
				onConsole?.Invoke(string.Format(
					"{0}: Set Press = {1}", Name, index
				));
				return;
			}
		}

		/// <summary>
		/// Lock device; the feature flags only describe capability. setLock and setUnlock do
		/// nothing unless overridden.
		/// </summary>
		public class SOLNOTECLockDevice : SOLNOTECTriStateDevice
		{
			private bool _hasAutoLock = false;
			/// <summary>
			/// True when device supports automatic locking on close.
			/// </summary>
			public bool hasAutoLock { get => _hasAutoLock; set => _hasAutoLock = value; }
			private bool _hasPrivacyMode = false;
			/// <summary>
			/// True when device supports setting a privacy mode to stop operation.
			/// </summary>
			public bool hasPrivacyMode { get => _hasPrivacyMode; set => _hasPrivacyMode = value; }
			private bool _hasVolume = false;
			/// <summary>
			/// True when device supports different volume levels.
			/// </summary>
			public bool hasVolume { get => _hasVolume; set => _hasVolume = value; }
			private bool _hasTracking = false;
			/// <summary>
			/// True when device supports reporting of last tracking user.
			/// </summary>
			public bool hasTracking { get => _hasTracking; set => _hasTracking = value; }
			private bool _hasPinCodes = false;
			/// <summary>
			/// True when device supports using pin codes as part of the authentication.
			/// </summary>
			public bool hasPinCodes { get => _hasPinCodes; set => _hasPinCodes = value; }
			private bool _hasDoorbell = false;
			/// <summary>
			/// True when deveice supports doorbell feature.
			/// </summary>
			public bool hasDoorbell { get => _hasDoorbell; set => _hasDoorbell = value; }
			private bool _hasOverride = false;
			/// <summary>
			/// True when device supports lock override mechanism.
			/// </summary>
			public bool hasOverride { get => _hasOverride; set => _hasOverride = value; }
			private List<SOLNOTECLockUser> _users = new List<SOLNOTECLockUser>();
			/// <summary>
			/// List of lock users and their names.
			/// </summary>
			public List<SOLNOTECLockUser> users { get => _users; set => _users = value; }
			public virtual void setLock() { }
			public virtual void setUnlock() { }
		}

		public class SOLNOTECLockUser
		{
			private string _id = string.Empty;
			private string _name = string.Empty;
			public string id { get => _id; set => _id = value; }
			public string name { get => _name; set => _name = value; }
			public override string ToString()
			{
				return id + " -> " + name;
			}
		}

		/// <summary>
		/// Plain value holder with defaults of 0 to 100 and step 1. Nothing checks that min does
		/// not exceed max or that value lies inside the range.
		/// </summary>
		public class SOLNOTECRange
		{
			private double _min;
			private double _max = 100;
			private double _step = 1;
			private double _value;
			public double min { get => _min; set => _min = value; }
			public double max { get => _max; set => _max = value; }
			public double step { get => _step; set => _step = value; }
			public double value { get => _value; set => _value = value; }
			public override string ToString()
			{
				return string.Format("Minimum = {0} / Maximum = {1} / Step = {2} / Value = {3}", min, max, step, value);
			}
		}

		public class SOLNOTECRelayDevice : SOLNOTECBaseDeviceOpenCloseStop
		{
			/// <summary>
			/// On is mapped to setClose and off to setOpen, so a derived relay only needs to
			/// override open and close to get on and off.
			/// </summary>
			public virtual void setOpen() { return; }
			public virtual void setClose() { return; }
			public virtual void setOn()
			{
				onConsole?.Invoke(Name + " -> Set On");
				setClose();
			}
			public virtual void setOff()
			{
				onConsole?.Invoke(Name + " -> Set Off");
				setOpen();
			}
		}

		/// <summary>
		/// Each sub-light has its own instance, so changes to light, upLight and downLight never
		/// affect one another.
		/// </summary>
		public class SOLNOTECRelayLightsDevice : SOLNOTECRelayDevice
		{
			private SOLNOTECSubLight _light = new SOLNOTECSubLight();
			private SOLNOTECSubLight _upLight = new SOLNOTECSubLight();
			private SOLNOTECSubLight _downLight = new SOLNOTECSubLight();
			public SOLNOTECSubLight light { get => _light; set => _light = value; }
			public SOLNOTECSubLight upLight { get => _upLight; set => _upLight = value; }
			public SOLNOTECSubLight downLight { get => _downLight; set => _downLight = value; }
			public virtual void setLightOn(SOLNOTECSubLight target) {}
			public virtual void setLightOff(SOLNOTECSubLight target) {}
			public virtual void setLightLevel(SOLNOTECSubLight target, double level) {}
		}

		/// <summary>
		/// Linear map between a device range (default 0 to 100) and the normalized 0 to 1 range
		/// used by the control side.
		/// </summary>
		public class SOLNOTECScale
		{
			private double _min = 0;
			private double _max = 100;
			public double deviceMin { get => _min; set => _min = value; }
			public double deviceMax { get => _max; set => _max = value; }
			/// <summary>
			/// Maps the value from the device ranges to normalized (0-1) state.
			/// </summary>
			/// <param name="raw"></param>
			public double fromDevice(double raw)
			{
				// A zero-width range would divide by zero, so it reports 0.
				if (deviceMax == deviceMin)
				{
					return 0;
				}
				// Example: for a 0 to 255 device, raw 51 gives 0.2. Results outside 0 to 1 are
				// clamped below.
				var result = (raw - deviceMin) / (deviceMax - deviceMin);
				if (result < 0)
				{
					return 0;
				}
				else
				{
					if (result > 1)
					{
						return 1;
					}
					else
					{
						return result;
					}
				}
			}
			/// <summary>
			/// Maps the normalized value to the device range.
			/// </summary>
			/// <param name="value"></param>
			public long toDevice(double value)
			{
				// Out-of-range input is clamped first, so the result always lies between deviceMin
				// and deviceMax.
				if (value < 0)
				{
					value = 0;
				}
				if (value > 1)
				{
					value = 1;
				}
				// Example: for a 0 to 255 device, 0.3 gives 76.5, which rounds away from zero to
				// 77 (banker's rounding would give 76).
				return (long)Math.Round(deviceMin + (value * (deviceMax - deviceMin)), MidpointRounding.AwayFromZero);
			}
		}

		/// <summary>
		/// isShown defaults to true while isPresent defaults to false, so a sub-light must be
		/// marked present before it counts.
		/// </summary>
		public class SOLNOTECSubLight
		{
			private bool _isPresent;
			private bool _isShown = true;
			private bool _hasLevel;
			private bool _isOn;
			private double _level;
			private SOLNOTECScale _scale = new SOLNOTECScale();
			public bool isPresent { get => _isPresent; set => _isPresent = value; }
			public bool isShown { get => _isShown; set => _isShown = value; }
			public bool hasLevel { get => _hasLevel; set => _hasLevel = value; }
			public bool isOn { get => _isOn; set => _isOn = value; }
			public double level { get => _level; set => _level = value; }
			public SOLNOTECScale scale { get => _scale; set => _scale = value; }
		}

		public class SOLNOTECSwitchDevice : SOLNOTECBaseDevice
		{
			private SOLNOTECSwitchCat _category;
			private bool _isDimmable;
			private bool _hasIntRamp;
			private double _i;
			private SOLNOTECScale _Iscale = new SOLNOTECScale();
			private long _TT;
			/// <summary>
			/// A unit of 1 makes TTdevice equal to TT until a device sets its own unit.
			/// </summary>
			private long _TTunitMs = 1;
			public SOLNOTECSwitchCat Category { get => _category; set => _category = value; }
			/// <summary>
			/// True when switch is dimmable. Can also be set in the base.
			/// </summary>
			public bool isDimmable { get => _isDimmable; set => _isDimmable = value; }
			/// <summary>
			/// True when device supports hve/hvi dimmer ramps.
			/// </summary>
			public bool hasIntRamp { get => _hasIntRamp; set => _hasIntRamp = value; }
			/// <summary>
			/// Used to define the device intensity scaling.
			/// </summary>
			public SOLNOTECScale IScale { get => _Iscale; set => _Iscale = value; }
			/// <summary>
			/// Actual normalized (0-1) value of intensity (off = 0, on = 1 or higher).
			/// </summary>
			public double I
			{
				// Not clamped; values above 1 are accepted, as noted in the summary.
				get
				{
					return _i;
				}
				set
				{
					_i = value;
				}
			}
			/// <summary>
			/// Transition time in 1MS units.
			/// </summary>
			public long TT { get => _TT; set => _TT = value; }
			/// <summary>
			/// For use with devices that define their own TT scale.
			/// </summary>
			public long TTunitMs { get => _TTunitMs; set => _TTunitMs = value; }
			/// <summary>
			/// Returns available TT in device scale if available, otherwise MS scaleup.
			/// </summary>
			public long TTdevice
			{
				get
				{
					// Example: TTunitMs=100 with TT=2550 gives 25, because integer division
					// truncates. A unit of 0 or less skips scaling to avoid dividing by zero.
					if (TTunitMs > 0)
						return TT / TTunitMs;
					else
						return TT;
				}
				set
				{
					// Inverse of the getter: writing 25 with TTunitMs=100 stores TT=2500.
					if (TTunitMs <= 0)
						TT = value;
					else
						TT = value * TTunitMs;
				}
			}
			/// <summary>
			/// Set switch on with intensity (1) with fade.
			/// </summary>
			/// <param name="fade"></param>
			public void setOn(long fade)
			{
				onConsole?.Invoke(string.Format(
					"{0} -> Set On fade = {1}", Name, fade
				));
				TT = fade;
				setOn();
			}
			/// <summary>
			/// Set switch off (0) with fade.
			/// </summary>
			/// <param name="fade"></param>
			public void setOff(long fade)
			{
				onConsole?.Invoke(string.Format(
					"{0} -> Set Off = {1}", Name, fade
				));
				TT = fade;
				setOff();
			}
			/// <summary>
			/// Set switch intensity (typ. 0-1) with fade.
			/// </summary>
			/// <param name="i"></param>
			/// <param name="fade"></param>
			public void setI(double i, long fade)
			{
				onConsole?.Invoke(string.Format(
					"{0} -> Set I = {1} Fade = {2}", Name, i, fade
				));
				I = i;
				TT = fade;
				setI();
			}
			/// <summary>
			/// Use method to define extenders action to take when setting switch on.
			/// <para>In override, refer to I and TT fields as input data.</para>
			/// </summary>
			public virtual void setOn() { return; }
			/// <summary>
			/// Use method to define extenders action to take when setting switch off.
			/// <para>In override, refer to I and TT fields as input data.</para>
			/// </summary>
			public virtual void setOff() { return; }
			/// <summary>
			/// Use method to define extender action to take when setting switch I value.
			/// <para>In override, refer to I and TT fields as input data.</para>
			/// </summary>
			public virtual void setI() { return; }
			/// <summary>
			/// Ramp start and stop hooks, which do nothing unless overridden.
			/// </summary>
			public virtual void setIntUp() { return; }
			public virtual void setIntDown() { return; }
			public virtual void setIntStop() { return; }
		}

		/// <summary>
		/// Open/close/stop device with a position. The position is expected to be mapped through
		/// positionScale, and all actions do nothing unless overridden.
		/// </summary>
		public class SOLNOTECTriStateDevice : SOLNOTECBaseDeviceOpenCloseStop
		{
			private bool _hasOpenTilt;
			private bool _hasCloseTilt;
			private double _position;
			private SOLNOTECScale _posScale = new SOLNOTECScale();
			public double position { get => _position; set => _position = value; }
			public SOLNOTECScale positionScale { get => _posScale; set => _posScale = value; }
			public bool hasOpenTilt { get => _hasOpenTilt; set => _hasOpenTilt = value; }
			public bool hasCloseTilt { get => _hasCloseTilt; set => _hasCloseTilt = value; }
			public virtual void setOpen() { return; }
			public virtual void setClose() { return; }
			public virtual void setStop() { return; }
			public virtual void setPosition(double value) { return; }
			public virtual void setTiltOpen() { return; }
			public virtual void setTiltClose() { return; }
			public virtual void setTiltPosition(double value) { return; }
		}
	}
}
