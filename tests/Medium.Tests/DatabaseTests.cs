/*
 * Each test builds a new Database, asks it for the sequence of an input or a plot action, and runs
 * that sequence with a send function that records the statements instead of writing them to an
 * engine. The assertions compare the recorded statements, the wait flags handed to send, or Run's
 * result with what the story's scripts should produce.
 */
using System.Collections.Generic;
using Medium;
using PlotGraph;
using Xunit;

namespace Medium.Tests
{
    /// <summary>
    /// The rules of Database.Get and of running the sequence it returns.
    /// </summary>
    public class DatabaseTests
    {
        /// <summary>
        /// The optional playerActions is passed on to Get as it is. If Get gives null, the call on
        /// it throws and the test fails.
        /// </summary>
        private static List<string> Run(Database database, string input, List<string> playerActions = null)
        {
            var sent = new List<string>();
            database.Get(input, playerActions).Run(database, (z, wait) =>
            {
                sent.AddRange(z);
                // Answering every batch as succeeded means no step can stop the sequence, so the
                // list holds all of its statements in the order they were sent.
                return true;
            });
            return sent;
        }

        [Fact]
        public void ABindingTakesAnOpenPlayerActionElseTheInputIsLookedUp()
        {
            var database = new Database();

            // Only the open player actions differ between these two calls. With the Market attack
            // open, the input is expected to give the bandit's draw. With only the Camp attack
            // open, it is expected to give the refusal narration.
            Assert.Equal(new[] { "Draw(Bandit, BanditSword)" }, Run(database, "input Attack Bandit", new List<string> { "attack(Player, Bandit, Market)" }));
            Assert.Equal(new[] { "SetNarration('You cannot attack this person at this time.')", "ShowNarration()" }, Run(database, "input Attack Bandit", new List<string> { "attack(Player, Bandit, Camp)" }));
        }

        [Fact]
        public void ASequenceIsFoundByItsWordsArgumentCountAndCondition()
        {
            var database = new Database();

            // The whole three-word name matches the input, so no arguments are left, and none are
            // needed.
            Assert.Equal(new[] { "HideNarration()" }, Run(database, "input Key Cancel"));
            // A plot action is split at its parentheses and commas, so rob(Bandit, GuardSword,
            // Guard) gives the words rob, Bandit, GuardSword and Guard. The next call has the same
            // shape, but its arguments are expected to fail a condition and fall through to the
            // refusal.
            Assert.Equal(new[] { "WalkTo(Bandit, Guard)", "Draw(Guard, GuardSword)" }, Run(database, "rob(Bandit, GuardSword, Guard)"));
            Assert.Equal(new[] { "SetNarration('You cannot do this action at this time.')", "ShowNarration()" }, Run(database, "rob(Bandit, PlayerCoin, Grandmother)"));
            Assert.Equal(new[] { "SetNarration('I have to get my grandmother`s medicine first!')", "ShowNarration()" }, Run(database, "input Open Cottage.Door"));
        }

        [Fact]
        public void AFailingStepGoesOnOnlyWhereItMayFail()
        {
            // Each pass makes a different statement fail. The SetPosition step may fail, so the
            // sequence still runs to its end. A failing WalkTo stops the sequence right after it
            // is sent.
            foreach (var failing in new[] { "SetPosition(Medicine, nowhere)", "WalkTo(Player, Merchant)" })
            {
                var database = new Database();
                // The only setup line places the coin with the player before the purchase.
                database.Initialize(new List<string> { "SetPosition(PlayerCoin, Player)" });
                var sent = new List<string>();

                var ran = database.Get("buy(Player, Medicine, Merchant, PlayerCoin, Market)").Run(database, (z, wait) =>
                {
                    sent.AddRange(z);
                    // The batch is recorded before its answer, so a failing statement still shows
                    // up in sent.
                    return !z.Contains(failing);
                });

                var mayFail = failing.StartsWith("SetPosition");
                Assert.Equal(mayFail, ran);
                Assert.Equal(mayFail ? new[] { "WalkTo(Player, Merchant)", "SetPosition(Medicine, nowhere)", "HideList()", "Give(Merchant, Medicine, Player)", "Pocket(Player, Medicine)" } : new[] { "WalkTo(Player, Merchant)" }, sent);
            }
        }

        [Fact]
        public void TheNextStepWaitsUnlessTheLastOneSaysNot()
        {
            var database = new Database();
            var waits = new List<bool>();

            // Only non-empty batches reach send, so each entry belongs to one batch that was sent.
            database.Get("input Selected Start").Run(database, (z, wait) =>
            {
                waits.Add(wait);
                return true;
            });

            // The two false entries are batches from steps marked with DontWait.
            Assert.Equal(new[] { true, true, false, false, true, true }, waits);
        }

        [Fact]
        public void AnUnknownItemStopsTheSequence()
        {
            var database = new Database();
            database.Initialize(new List<string> { "SetPosition(PlayerCoin, Player)" });

            // Potion is not a known item, so a step throws PlotGraphException. Sequence.Run does
            // not catch it; Program.RunSequence is where it is caught.
            var error = Assert.Throws<PlotGraphException>(() => Run(database, "buy(Player, Potion, Merchant, PlayerCoin, Market)"));

            Assert.Equal("item Potion does not exist", error.Message);
        }
    }
}
