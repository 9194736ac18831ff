using System.Collections.Generic;

namespace Medium
{
    /// <summary>
    /// The program's string table. A text that the table holds no entry for stands for itself.
    /// </summary>
    public class Strings
    {
        private Dictionary<string, string> table = new Dictionary<string, string>();

        public string Get(string text)
        {
            return table.TryGetValue(text, out var entry) ? entry : text;
        }
    }
}
