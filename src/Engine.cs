using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Medium
{
    /// <summary>
    /// The line protocol with the engine: each statement goes out as "start Statement", the
    /// engine answers "succeeded Statement", "failed Statement" or "error Statement" (a
    /// "started Statement" line means nothing here), and sends the player's inputs as lines
    /// beginning "input ".
    /// </summary>
    public class Engine
    {
        private Func<string> readLine;
        private Action<string> writeLine;
        private Queue<string> inputs = new Queue<string>();

        public Engine(Func<string> readLine, Action<string> writeLine)
        {
            this.readLine = readLine;
            this.writeLine = writeLine;
        }

        /// <summary>
        /// Sends the statements and, where it waits, reads until each is answered, keeping the
        /// inputs that arrive meanwhile for later. Tells whether all that it waited for
        /// succeeded.
        /// </summary>
        public bool Send(List<string> statements, bool wait)
        {
            foreach (var z in statements)
            {
                writeLine("start " + z);
            }
            var waiting = wait ? new List<string>(statements) : new List<string>();
            var succeeded = true;
            while (waiting.Count > 0)
            {
                var line = readLine();
                if (line == null)
                {
                    return false;
                }
                var answer = Regex.Match(line, @"^(succeeded|failed|error) (.*)$");
                if (line.StartsWith("input "))
                {
                    inputs.Enqueue(line);
                }
                else if (answer.Success && waiting.Remove(answer.Groups[2].Value))
                {
                    succeeded = succeeded && answer.Groups[1].Value == "succeeded";
                }
            }
            return succeeded;
        }

        /// <summary>
        /// The next input, those that arrived while waiting first; null at the end of the input.
        /// </summary>
        public string NextInput()
        {
            var line = inputs.Count > 0 ? inputs.Dequeue() : readLine();
            while (line != null && !line.StartsWith("input "))
            {
                line = readLine();
            }
            return line;
        }
    }
}
