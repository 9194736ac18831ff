using System;
using System.Collections.Generic;
using System.Linq;

namespace Medium
{
    /// <summary>
    /// The scripted steps of one action. Each step names args: an arg that is one of the
    /// sequence's parameters stands for the argument bound to it, and any other stays as written.
    /// </summary>
    public class Sequence
    {
        private List<(Func<string[], Database, List<string>> Statements, bool MayFail, string[] Args)> steps = new List<(Func<string[], Database, List<string>>, bool, string[])>();
        private HashSet<int> notWaitedFor = new HashSet<int>();
        private Func<Database, string[], bool> condition = (d, a) => true;
        private string[] arguments;

        /// <summary>
        /// The name may be several words, such as "input Key Cancel".
        /// </summary>
        public Sequence(string name, params string[] parameters)
        {
            Name = name;
            Parameters = parameters;
        }

        public string Name { get; }

        public string[] Parameters { get; }

        /// <summary>
        /// The statement this sequence was bound from, or null where it was never bound.
        /// </summary>
        public string Statement { get; private set; }

        public Sequence If(Func<Database, bool> condition)
        {
            return If((d, a) => condition(d));
        }

        public Sequence If(Func<Database, string[], bool> condition)
        {
            this.condition = condition;
            return this;
        }

        /// <summary>
        /// Sends statement(arg, arg). A statement that holds its parentheses is sent as it is.
        /// </summary>
        public Sequence Add(string statement, bool mayFail, params string[] args)
        {
            return Add((a, d) => statement.Contains("(") ? statement : string.Format("{0}({1})", statement, string.Join(", ", a)), mayFail, args);
        }

        public Sequence Add(Func<string[], Database, string> statement, bool mayFail, params string[] args)
        {
            return Add((a, d) =>
            {
                var text = statement(a, d);
                return text == null ? null : new List<string> { text };
            }, mayFail, args);
        }

        public Sequence Add(Func<string[], Database, List<string>> statements, bool mayFail, params string[] args)
        {
            steps.Add((statements, mayFail, args));
            return this;
        }

        /// <summary>
        /// A step that only changes state and sends nothing.
        /// </summary>
        public Sequence Add(Action<string[], Database> change, params string[] args)
        {
            return Add((a, d) =>
            {
                change(a, d);
                return (List<string>)null;
            }, false, args);
        }

        /// <summary>
        /// The next step starts without waiting for the answers to the one just added.
        /// </summary>
        public Sequence DontWait()
        {
            notWaitedFor.Add(steps.Count - 1);
            return this;
        }

        public bool Applies(Database database, string[] arguments)
        {
            return condition(database, arguments);
        }

        /// <summary>
        /// A copy bound to the arguments of the statement; this sequence stays as it is.
        /// </summary>
        public Sequence Bind(string statement, string[] arguments)
        {
            var bound = (Sequence)MemberwiseClone();
            bound.Statement = statement;
            bound.arguments = arguments;
            return bound;
        }

        /// <summary>
        /// Computes each step as it comes and hands its statements to send, with whether to wait
        /// for their answers; send tells whether they all succeeded. Tells whether the sequence
        /// ran to its end: it stops at a step that may not fail and failed.
        /// </summary>
        public bool Run(Database database, Func<List<string>, bool, bool> send)
        {
            for (var i = 0; i < steps.Count; i++)
            {
                var step = steps[i];
                var statements = step.Statements(step.Args.Select(Resolve).ToArray(), database);
                if (statements != null && statements.Count > 0 && !send(statements, !notWaitedFor.Contains(i)) && !step.MayFail)
                {
                    return false;
                }
            }
            return true;
        }

        private string Resolve(string arg)
        {
            var i = Array.IndexOf(Parameters, arg);
            return arguments != null && i >= 0 ? arguments[i] : arg;
        }
    }
}
