/*
 * Represents a radial gauge control whose value, label, up to three text lines and optional fill
 * colour are published as properties and described to the panel by createUI. The minimum, maximum
 * and line count are fixed at construction. establishProperties uses them to register a value
 * range and only the line and colour properties that will be shown. createUI applies the same
 * Lines and FillColor tests, so FillColor must be set before both for the colour to appear. The
 * set methods update the cached field first and then push it with setProperty, and initializeUI
 * pushes every cached value at once.
 */
using System;

namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKExtensionUIRadialGauge<T> : CPLLCSDKExtensionUIBase
    {
        public const int totalIDs = 1;

        /// <summary>
        /// Fill colour names for setFillColor or FillColor; they are plain strings handed unchanged
        /// to the colour property.
        /// </summary>
        public const string colorDarkGray = "#DarkGray";
        public const string colorMidGray = "#MidGray";
        public const string colorBlue = "#Blue";
        public const string colorLightBlue = "#LightBlue";
        public const string colorRed = "#Red";
        public const string colorGreen = "#Green";
        public const string colorOrange = "#Orange";
        public const string colorPurple = "#Purple";
        public const string colorPink = "#Pink";
        public const string colorYellow = "#Yellow";

        /// <summary>
        /// Value, bounds and label are cached here so initializeUI can republish them; the
        /// constructor starts Value at the minimum.
        /// </summary>
        private T _current, _min, _max;
        private string _label;

        private int _lineCount;

        string _color = string.Empty;
        /// <summary>
        /// Always three entries, one per possible line, even when Lines is smaller, so Text[1] and
        /// Text[2] can always be indexed.
        /// </summary>
        string[] _lineText = new string[] { string.Empty, string.Empty, string.Empty };

        public CPLLCSDKExtensionUIRadialGauge(ICPLLCOwner owner, string type, int id, T minimum, T maximum, int lines = 1)
        {
            this.Owner = owner;
            this.setType(type);
            this.instanceIndex = id;

            this.Prefix = "RG";
            // The label defaults to the type string until setLabel changes it.
            this.Label = type;
            this._minimum(minimum);
            this._maximum(maximum);
            this._value(minimum);
            // Clamps the line count to 1 through 3: a request of 0 becomes 1 and 5 becomes 3.
            this._lines(Math.Max(1, Math.Min(lines, 3)));
        }

        public T Value
        {
            get
            {
                    return this._current;
            }
        }
        void _value(T b) { this._current = b; }

        public T Minimum
        {
            get
            {
                return this._min;
            }
        }
        void _minimum(T b) { this._min = b; }

        public T Maximum
        {
            get
            {
                return this._max;
            }
        }
        void _maximum(T b) { this._max = b; }

        public string Label
        {
            get
            {
                    return this._label;
            }
            set
            {
                this._label = value;
            }
        }

        public int Lines
        {
            get
            {
                return this._lineCount;
            }
        }
        void _lines(int b) { this._lineCount = b; }

        public string FillColor
        {
            get
            {
                    return this._color;
            }
            set
            {
                    this._color = value;
            }
        }

        public string[] Text
        {
            get
            {
                    // Returns the live array, so writes through Text change the cached lines
                    // without publishing them; setLines writes and publishes together.
                    return this._lineText;
            }
        }
        void _text(string[] b) { this._lineText = b; }

        public string prLabel
        {
            get
            {
                return this.pr("Label");
            }
        }
        public string prValue
        {
            get
            {
                return this.pr("Value");
            }
        }
        public string prRange
        {
            get
            {
                return this.pr("Range");
            }
        }
        public string prLine1
        {
            get
            {
                return this.pr("Line1");
            }
        }
        public string prLine2
        {
            get
            {
                return this.pr("Line2");
            }
        }
        public string prLine3
        {
            get
            {
                return this.pr("Line3");
            }
        }
        public string prColor
        {
            get
            {
                return this.pr("FillColor");
            }
        }

        #region	PRIVATE / PUBLIC Methods
        // Called when unloading the extension.
        public override void Dispose()
        {
            this.onConsole?.Invoke(this.Id + this.Name + " is being disposed.");
        }

        public override void establishProperties()
        {
            this.onConsole?.Invoke(String.Format("UI {0} {1} UI establishProperties Minimum({2}) Maximum({3}) Lines({4}).", this.Id, this.Name, this.Minimum, this.Maximum, this.Lines));

            base.establishProperties();

            base.addProperty<string>(this.prLabel);
            // A double gauge gets a range in steps of 0.1; every other T is converted to Int64
            // with step 1, so int bounds 0 and 100 give 0 to 100 by 1, and a T that Convert cannot
            // turn into Int64 throws here.
            var range = typeof(T) == typeof(double) ? new Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValueRange(Convert.ToDouble(this.Minimum), Convert.ToDouble(this.Maximum), 0.1) : new Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValueRange(Convert.ToInt64(this.Minimum), Convert.ToInt64(this.Maximum), 1);
            (base.addProperty<Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValueRange>(this.prRange)).Value = range;
            // The value property is registered with the range property's name, which was added
            // just above.
            base.addProperty<T>(this.prValue, this.prRange);
            base.addProperty<string>(this.prLine1);
            if (this.Lines > 1) { base.addProperty<string>(this.prLine2); }
            if (this.Lines > 2) { base.addProperty<string>(this.prLine3); }
            // The colour property exists only if FillColor was non-empty at this point; setting a
            // colour later does not add it here.
            if (!string.IsNullOrEmpty(this.FillColor)) { base.addProperty<string>(this.prColor); }
        }

        public override string createUI(int indent = 15)
        {
            this.onConsole?.Invoke(String.Format("UI {0} {1} UI createUI ({2}).", this.Id, this.Name, indent));

            // Emits the gauge description with the same optional parts as establishProperties, so
            // the two must change together.
            return CPLLCSDKUIX.uiBeginOfLine("RadialGauge", indent) +
                    CPLLCSDKUIX.uiId(this.Id) +
                    CPLLCSDKUIX.uiLabel(this.prLabel) +
                    CPLLCSDKUIX.uiRadialValue(this.prValue) +
                    CPLLCSDKUIX.uiLine1Label(this.prLine1) +
                    (this.Lines > 1 ? CPLLCSDKUIX.uiLine2Label(this.prLine2) : string.Empty) +
                    (this.Lines > 2 ? CPLLCSDKUIX.uiLine3Label(this.prLine3) : string.Empty) +
                    (!string.IsNullOrEmpty(this.FillColor) ? CPLLCSDKUIX.uiGaugeFillColor(this.prColor) : string.Empty) +
                    this.uiCommon() +
                    CPLLCSDKUIX.uiEndofLine(true);
        }

        public override void initializeUI()
        {
            this.onConsole?.Invoke(String.Format("UI {0} {1} UI initializeUI Label({2}) Value({3}).", this.Id, this.Name, this.Label, this.Value));

            this.setProperty<string>(this.prLabel, this.Label);
            this.setProperty<T>(this.prValue, this.Value);
            // All three lines and the colour are pushed regardless of Lines or FillColor; unused
            // entries hold empty strings.
            this.setProperty<string>(this.prLine1, this.Text[0]);
            this.setProperty<string>(this.prLine2, this.Text[1]);
            this.setProperty<string>(this.prLine3, this.Text[2]);
            this.setProperty<string>(this.prColor, this.FillColor);
        }

        public void setLabel(string label)
        {
            this.onConsole?.Invoke(this.Id + this.Name + " UI setLabel = " + label);

            this.Label = label;
            this.setProperty<string>(this.prLabel, this.Label);

        }

        public void setValue(T value)
        {
            this.onConsole?.Invoke(String.Format("UI {0} {1} UI setValue ({2}).", this.Id, this.Name, value));

            // The value is stored as given and then published, so a later initializeUI republishes
            // the same value.
            this._value(value);
            this.setProperty<T>(this.prValue, this.Value);

        }

        public void setLines(string line1, string line2 = "", string line3 = "")
        {
            this.onConsole?.Invoke(this.Id + this.Name + " UI setLabel1 = " + line1 + ", " + line2 + ", " + line3);
            // Null lines become empty strings, and omitted line2 and line3 clear earlier text; for
            // example setLines("A") leaves lines two and three empty.
            this.Text[0] = line1 == null ? string.Empty : line1;
            this.Text[1] = line2 == null ? string.Empty : line2;
            this.Text[2] = line3 == null ? string.Empty : line3;
            this.setProperty<string>(this.prLine1, this.Text[0]);
            this.setProperty<string>(this.prLine2, this.Text[1]);
            this.setProperty<string>(this.prLine3, this.Text[2]);
        }

        public void setFillColor(string color)
        {
            this.onConsole?.Invoke(this.Id + this.Name + " UI setFillColor = " + color);
            this.FillColor = color;
            this.setProperty<string>(this.prColor, this.FillColor);

        }
        #endregion
    }
}
