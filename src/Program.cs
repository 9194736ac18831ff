using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PlotGraph;

namespace Medium
{
    /// <summary>
    /// The experience manager: the engine starts it and talks with it over standard input and
    /// output.
    /// </summary>
    public class Program
    {
        public static void Main()
        {
            Run(new Engine(Console.ReadLine, Console.WriteLine), Console.Error);
        }

        /// <summary>
        /// Sends the setup, then takes each input until the input ends: its sequence runs, and
        /// the plot takes the player action it was bound from where it ran to its end. After the
        /// setup and each input the other characters act and the gates are updated.
        /// </summary>
        public static void Run(Engine engine, TextWriter error)
        {
            var database = new Database();
            var plot = new Graph(File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "plot.txt")));
            var setup = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "setup.txt")).ToList();
            foreach (var z in setup)
            {
                engine.Send(new List<string> { z }, true);
            }
            database.Initialize(setup);
            Advance(database, plot, engine, error);
            for (var input = engine.NextInput(); input != null; input = engine.NextInput())
            {
                var playerActions = plot.PlayerActions();
                var sequence = database.Get(input, playerActions);
                if (sequence != null && RunSequence(sequence, database, engine, error) && playerActions.Contains(sequence.Statement))
                {
                    plot.Take(sequence.Statement);
                }
                Advance(database, plot, engine, error);
            }
        }

        /// <summary>
        /// Runs the other characters' open actions, then enables the gates the player can walk
        /// through.
        /// </summary>
        private static void Advance(Database database, Graph plot, Engine engine, TextWriter error)
        {
            for (var action = plot.OtherAction(); action != null; action = plot.OtherAction())
            {
                RunSequence(database.Get(action), database, engine, error);
                plot.Take(action);
            }
            engine.Send(database.Update(plot.PlayerActions()), true);
        }

        /// <summary>
        /// A PlotGraphException ends the sequence, and its message goes to the error output.
        /// </summary>
        private static bool RunSequence(Sequence sequence, Database database, Engine engine, TextWriter error)
        {
            try
            {
                return sequence.Run(database, engine.Send);
            }
            catch (PlotGraphException e)
            {
                error.WriteLine(e.Message);
                return false;
            }
        }
    }
}
