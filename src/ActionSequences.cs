using System;
using System.Collections.Generic;
using System.Linq;

namespace Medium
{
    /// <summary>
    /// Every scripted sequence, found by the statement that starts it.
    /// </summary>
    public class ActionSequences
    {
        private Database database;
        private List<Sequence> sequences = new List<Sequence>();

        public ActionSequences(Database database)
        {
            this.database = database;
        }

        public void Add(Sequence sequence)
        {
            sequences.Add(sequence);
        }

        /// <summary>
        /// Reads a plot action "name(arg, arg)" or an input line "input Word arg" and gives the
        /// first sequence whose name's words begin the statement, ignoring case, that takes as
        /// many parameters as there are arguments left, and whose condition holds for them,
        /// bound to them; else null.
        /// </summary>
        public Sequence Get(string statement)
        {
            var words = statement.Contains("(") ? statement.Split('(', ',', ')').Select(z => z.Trim()).Where(z => z.Length > 0).ToArray() : statement.Split(' ');
            foreach (var z in sequences)
            {
                var name = z.Name.Split(' ');
                var arguments = words.Skip(name.Length).ToArray();
                if (words.Take(name.Length).SequenceEqual(name, StringComparer.OrdinalIgnoreCase) && arguments.Length == z.Parameters.Length && z.Applies(database, arguments))
                {
                    return z.Bind(statement, arguments);
                }
            }
            return null;
        }
    }
}
