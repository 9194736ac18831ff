using System.Collections.Generic;
using System.Linq;

namespace PlotGraph
{
    /// <summary>
    /// The plot graph: one edge a line, "FROM ACTION TO". The plot starts in state 0. An edge
    /// whose FROM is "*" is open in every state, and a TO of "*" keeps the state.
    /// </summary>
    public class Graph
    {
        private List<(string From, string Action, string To)> edges;
        private string state = "0";

        public Graph(IEnumerable<string> lines)
        {
            edges = lines.Select(z => z.Trim().Split(' ')).Select(z => (z[0], string.Join(" ", z.Skip(1).Take(z.Length - 2)), z[z.Length - 1])).ToList();
        }

        /// <summary>
        /// The open actions whose first argument is the player.
        /// </summary>
        public List<string> PlayerActions()
        {
            return Open().Where(z => IsPlayers(z.Action)).Select(z => z.Action).ToList();
        }

        /// <summary>
        /// The first open action of another character, or null.
        /// </summary>
        public string OtherAction()
        {
            return Open().Where(z => !IsPlayers(z.Action)).Select(z => z.Action).FirstOrDefault();
        }

        /// <summary>
        /// Moves along the open edge of the action.
        /// </summary>
        public void Take(string action)
        {
            var to = Open().First(z => z.Action == action).To;
            if (to != "*")
            {
                state = to;
            }
        }

        /// <summary>
        /// The current state's edges before the ones open in every state.
        /// </summary>
        private IEnumerable<(string From, string Action, string To)> Open()
        {
            return edges.Where(z => z.From == state).Concat(edges.Where(z => z.From == "*"));
        }

        private bool IsPlayers(string action)
        {
            return action.Split('(', ',')[1].Trim() == "Player";
        }
    }
}
