using System.Collections.Generic;

namespace Medium
{
    /// <summary>
    /// Named string values of the story's state. A flag holds bool.TrueString or
    /// bool.FalseString, and a flag never set is false.
    /// </summary>
    public class Fluents
    {
        private Dictionary<string, string> values = new Dictionary<string, string>();

        public void Set(string name, string value)
        {
            values[name] = value;
        }

        public string this[string name]
        {
            get
            {
                return values.TryGetValue(name, out var value) ? value : null;
            }
        }

        public void SetTrue(string name)
        {
            Set(name, bool.TrueString);
        }

        public void SetFalse(string name)
        {
            Set(name, bool.FalseString);
        }

        public bool IsTrue(string name)
        {
            return bool.TrueString.Equals(this[name]);
        }

        public bool IsFalse(string name)
        {
            return !IsTrue(name);
        }
    }
}
