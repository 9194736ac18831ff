/*
 * Feeds Engine a fixed queue of lines and checks which of them count as answers, failures or
 * inputs.
 */
using System.Collections.Generic;
using Medium;
using Xunit;

namespace Medium.Tests
{
    public class EngineTests
    {
        [Fact]
        public void AStartedLineIsNoAnswerAndAFailureIsTold()
        {
            var lines = new Queue<string>(new[] { "started A()", "input Talk Grandmother", "succeeded A()", "error B()" });
            var engine = new Engine(() => lines.Count > 0 ? lines.Dequeue() : null, z => { });

            Assert.True(engine.Send(new List<string> { "A()" }, true));
            Assert.False(engine.Send(new List<string> { "B()" }, true));
            // The input read during the first Send was kept, and once the lines run out, NextInput
            // gives null.
            Assert.Equal("input Talk Grandmother", engine.NextInput());
            Assert.Null(engine.NextInput());
        }
    }
}
