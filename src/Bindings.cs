using System;
using System.Collections.Generic;
using System.Linq;

namespace Medium
{
    /// <summary>
    /// Binds inputs to the player actions they stand for. In an input pattern, {0} stands for
    /// one word of the input. The action template gets that word as {0} and the resolvers'
    /// results as {1}, {2}..., and a template ending in "*" takes any action that begins with
    /// the text before the star.
    /// </summary>
    public class Bindings
    {
        private Database database;
        private List<(string Input, string Action, Func<Database, string>[] Resolvers)> bindings = new List<(string, string, Func<Database, string>[])>();

        public Bindings(Database database)
        {
            this.database = database;
        }

        public Bindings Add(string input, string action, params Func<Database, string>[] resolvers)
        {
            bindings.Add((input, action, resolvers));
            return this;
        }

        /// <summary>
        /// Whether a binding's pattern matches the input, ignoring case.
        /// </summary>
        public bool Contains(string input)
        {
            return bindings.Any(z => Word(z.Input, input, StringComparison.OrdinalIgnoreCase) != null);
        }

        /// <summary>
        /// For the first binding whose pattern matches the input as written, whether a lowercased
        /// player action is the one it binds to; null where none matches.
        /// </summary>
        public Func<string, bool> this[string input]
        {
            get
            {
                foreach (var z in bindings)
                {
                    var word = Word(z.Input, input, StringComparison.Ordinal);
                    if (word != null)
                    {
                        var action = string.Format(z.Action, new[] { word }.Concat(z.Resolvers.Select(x => x(database))).ToArray()).ToLower();
                        if (action.EndsWith("*"))
                        {
                            return x => x.StartsWith(action.TrimEnd('*'));
                        }
                        return x => x.Equals(action);
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// The input's word where {0} stands in the pattern, "" where the pattern has none, or
        /// null where the input does not match the pattern.
        /// </summary>
        private string Word(string pattern, string input, StringComparison comparison)
        {
            var patternWords = pattern.Split(' ');
            var inputWords = input.Split(' ');
            if (patternWords.Length != inputWords.Length || patternWords.Where((z, i) => z != "{0}" && !z.Equals(inputWords[i], comparison)).Any())
            {
                return null;
            }
            return inputWords.Where((z, i) => patternWords[i] == "{0}").FirstOrDefault() ?? "";
        }
    }
}
