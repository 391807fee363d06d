/*
 * Holds one named setting of type T and remembers the value before the last assignment, so callers
 * can tell whether the latest set changed it.
 */
namespace SOLNOTEC.SDK
{
    public class SOLNOTECAttribute<T> : ICPLLCAttribute<T>, ICPLLCAttribute
    {
        public SOLNOTECAttribute(string key)
        {
            Name = key;
            _value = default(T);
            Original = default(T);

            try
            {
                Type = (PropertyTypes)System.Enum.Parse(typeof(PropertyTypes), typeof(T).Name); // this works because the class names are named after the PropertyTypes are named!
            }
            catch (System.Exception)
            {
                Type = PropertyTypes.Unknown;
            }
        }
        public override string ToString()
        {
            // Asterisks replace the value when isMasked is set or the name contains "PWD" in any
            // case, unless the value prints as empty; "WifiPwd" holding "abc" shows ********
            // instead of abc.
            string display = (isMasked || !((Name ?? string.Empty).IndexOf("PWD", System.StringComparison.OrdinalIgnoreCase) < 0)) && !string.IsNullOrEmpty($"{Value}") ? "********" : $"{Value}";
            return string.Format("{0}[{1}]={2}", Name, Changed, display);
        }

        public string Name { get => _name; set => _name = value; } private string _name;
        public T Original { get => _original; set => _original = value; } private T _original;
        public bool Changed { get => _changed; set => _changed = value; } private bool _changed;

        public PropertyTypes Type { get => _type; set => _type = value; } private PropertyTypes _type;
        public bool isMasked { get => _isMasked; set => _isMasked = value; } private bool _isMasked;

        // The class is keeping track of changes from the outside
        T _value { get; set; }
        public T Value
        {
            get => _value;
            // Changed compares only with the immediately previous value: setting 1 then 2 gives
            // Changed true; setting 2 again gives false with Original 2.
            set { Original = _value; _value = value; Changed = !object.Equals(_value, Original); }
        }

        public void Remove() { }
    }
}
