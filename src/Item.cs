using System.Collections.Generic;

namespace Medium
{
    /// <summary>
    /// A story item: named string fields, starting with its "name".
    /// </summary>
    public class Item
    {
        private Dictionary<string, string> fields = new Dictionary<string, string>();

        public Item(string name)
        {
            Add("name", name);
        }

        public Item Add(string field, string value)
        {
            fields[field] = value;
            return this;
        }

        /// <summary>
        /// The value of the field, or null where the item has none.
        /// </summary>
        public string this[string field]
        {
            get
            {
                return fields.TryGetValue(field, out var value) ? value : null;
            }
        }
    }
}
