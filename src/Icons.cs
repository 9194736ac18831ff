using System.Collections.Generic;
using System.Linq;

namespace Medium
{
    /// <summary>
    /// The icon actions enabled on each target, and the statements that enable and disable them.
    /// </summary>
    public class Icons
    {
        private Dictionary<string, List<string>> enabled = new Dictionary<string, List<string>>();

        public string Enable(string target, string action, string icon, string description, bool isDefault)
        {
            if (!enabled.ContainsKey(target))
            {
                enabled[target] = new List<string>();
            }
            if (!enabled[target].Contains(action))
            {
                enabled[target].Add(action);
            }
            return string.Format("EnableIcon({0}, {1}, {2}, '{3}', {4})", action, icon, target, description, isDefault.ToString().ToLower());
        }

        /// <summary>
        /// One DisableIcon statement for each action enabled on each target, which are then
        /// forgotten.
        /// </summary>
        public List<string> DisableAll(params string[] targets)
        {
            var statements = targets.Where(z => enabled.ContainsKey(z)).SelectMany(z => enabled[z].Select(x => string.Format("DisableIcon({0}, {1})", x, z))).ToList();
            foreach (var z in targets)
            {
                enabled.Remove(z);
            }
            return statements;
        }
    }
}
