using System;

namespace PlotGraph
{
    /// <summary>
    /// Thrown by a step that cannot go on, such as one naming an unknown item. It ends that
    /// sequence.
    /// </summary>
    public class PlotGraphException : Exception
    {
        public PlotGraphException(string message) : base(message)
        {
        }
    }
}
