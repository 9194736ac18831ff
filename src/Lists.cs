using System.Collections.Generic;
using System.Linq;

namespace Medium
{
    /// <summary>
    /// Lists of items by name, such as a character's inventory or "Camp.Chest". An item stands
    /// once in a list.
    /// </summary>
    public class Lists
    {
        private Dictionary<string, List<Item>> lists = new Dictionary<string, List<Item>>();

        /// <summary>
        /// A null item, as GetItem gives for an unknown name, changes nothing.
        /// </summary>
        public void Add(string list, Item item)
        {
            if (item == null)
            {
                return;
            }
            if (!lists.ContainsKey(list))
            {
                lists[list] = new List<Item>();
            }
            if (!lists[list].Contains(item))
            {
                lists[list].Add(item);
            }
        }

        public void Remove(string list, Item item)
        {
            if (lists.ContainsKey(list))
            {
                lists[list].Remove(item);
            }
        }

        public bool Contains(string list, string itemName)
        {
            return Contains(list, "name", itemName);
        }

        public bool Contains(string list, Item item)
        {
            return Get(list)?.Contains(item) == true;
        }

        /// <summary>
        /// Whether any item of the list has that value in the field.
        /// </summary>
        public bool Contains(string list, string field, string value)
        {
            return Get(list)?.Any(z => value.Equals(z[field])) == true;
        }

        /// <summary>
        /// The items of the list, or null where there is no such list.
        /// </summary>
        public List<Item> Get(string list)
        {
            return lists.TryGetValue(list, out var items) ? items : null;
        }

        /// <summary>
        /// The field of the first item of the list whose whereField has whereValue, else null.
        /// </summary>
        public string Get(string field, string list, string whereField, string whereValue)
        {
            return Get(list)?.FirstOrDefault(z => whereValue.Equals(z[whereField]))?[field];
        }

        public List<string> GetAddToListActions(string list)
        {
            return (Get(list) ?? new List<Item>()).Select(z => string.Format("AddToList({0})", z["name"])).ToList();
        }
    }
}
