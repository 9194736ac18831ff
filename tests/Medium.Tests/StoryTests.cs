/*
 * Plays whole stories through Program.Run with a fake engine whose writer records each statement
 * and queues a succeeded answer for it, so every statement succeeds. The static arrays are
 * stretches of play that the tests join in order. Each test then looks for runs of consecutive
 * statements in what was sent. Run reads plot.txt and setup.txt from AppContext.BaseDirectory, so
 * those files must sit beside the test assembly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Medium;
using Xunit;

namespace Medium.Tests
{
    /// <summary>
    /// The story played through the program's own loop, the engine answering every statement.
    /// </summary>
    public class StoryTests
    {
        /// <summary>
        /// Talking to the grandmother and choosing her Grandma answer, which the later tests expect
        /// to give the player the coin.
        /// </summary>
        private static readonly string[] Coin = { "input Talk Grandmother", "input Selected Grandma" };
        /// <summary>
        /// Leaving the cottage by the door, arriving at its exit, and then opening the crossroads
        /// gate to reach the market. The arrived lines stand in for positions that the engine
        /// reports.
        /// </summary>
        private static readonly string[] HomeToMarket = { "input Go Home.Door", "input arrived Player position Cottage.Exit", "input Open Crossroads.Gate" };
        /// <summary>
        /// Starts the same way, but arriving at the crossroads' west end leads to the camp instead
        /// of the market.
        /// </summary>
        private static readonly string[] HomeToCamp = { "input Go Home.Door", "input arrived Player position Cottage.Exit", "input arrived Player position Crossroads.WestEnd" };
        private static readonly string[] MarketToCamp = { "input Open Market.Gate", "input arrived Player position Crossroads.WestEnd" };
        /// <summary>
        /// The two routes between the camp and the market, usable in either order after the player
        /// is already at one end.
        /// </summary>
        private static readonly string[] CampToMarket = { "input arrived Player position Camp.Exit", "input Open Crossroads.Gate" };
        /// <summary>
        /// Robbed gets the coin, goes to the camp and takes the bandit's coin out of the chest.
        /// Armed gets the coin, buys the merchant's sword at the market and walks to the camp.
        /// </summary>
        private static readonly string[] Robbed = Coin.Concat(HomeToCamp).Concat(new[] { "input Take Camp.Chest", "input TakeOut BanditCoin" }).ToArray();
        private static readonly string[] Armed = Coin.Concat(HomeToMarket).Concat(new[] { "input Buy MerchantSword" }).Concat(MarketToCamp).ToArray();

        private static List<string> Play(params string[][] inputs)
        {
            // All inputs are queued before Run starts.
            var lines = new Queue<string>(inputs.SelectMany(z => z));
            var sent = new List<string>();
            Program.Run(new Engine(() => lines.Count > 0 ? lines.Dequeue() : null, z =>
            {
                sent.Add(z.Substring("start ".Length));
                // The answer goes behind any inputs still queued, so Engine.Send reads those
                // inputs first and keeps them for NextInput, which preserves the order of play.
                // Once the queue is empty, readLine gives null and the loop in Run ends.
                lines.Enqueue("succeeded " + z.Substring("start ".Length));
            }), TextWriter.Null);
            return sent;
        }

        private static void AssertRun(List<string> sent, params string[] run)
        {
            // Passes where run appears as a contiguous slice of sent starting at any index; for
            // example, [B, C] is found in [A, B, C] at index 1. On failure, the message is every
            // sent statement, one per line.
            Assert.True(Enumerable.Range(0, sent.Count).Any(i => sent.Skip(i).Take(run.Length).SequenceEqual(run)), string.Join("\n", sent));
        }

        [Fact]
        public void StartSendsTheSetupThenTheTutorial()
        {
            var sent = Play(new[] { "input Selected Start" });

            // Run sends the setup lines one at a time before any input. This check therefore holds
            // only while setup.txt has exactly 22 lines.
            Assert.Equal(File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "setup.txt")), sent.Take(22));
            AssertRun(sent, "SetCameraMode(follow)", "SetCameraFocus(Player)", "FadeIn()", "EnableInput()", "SetNarration('LEFT click on a highlighted character or object to perform the default action. RIGHT click to choose an action.')", "ShowNarration()");
        }

        [Fact]
        public void GrandmotherGivesTheCoinThatTheInventoryShows()
        {
            // The inventory key is expected to rebuild the list with ClearList and then one
            // AddToList for each item held, here only the coin.
            var sent = Play(Coin, new[] { "input Key Inventory" });

            AssertRun(sent, "ShowDialog()", "DisableIcon(Talk, Grandmother)");
            AssertRun(sent, "HideDialog()", "Give(Grandmother, PlayerCoin, Player)", "Pocket(Player, PlayerCoin)", "DisableIcon(OpenInitial, Home.Door)", "EnableIcon(Go, Open, Home.Door, 'Go to the cottage', true)");
            AssertRun(sent, "ClearList()", "AddToList(PlayerCoin)", "ShowList(Player, Inventory)");
        }

        [Fact]
        public void PlayerMovesByTheDoorByArrivalAndThroughAGate()
        {
            // Each move is expected to show the walk, input disabled during the passage, Exit and
            // Enter between the linked places, and input enabled again. After entering the market,
            // both gates get their icons.
            var sent = Play(HomeToMarket);

            AssertRun(sent, "WalkTo(Player, Home.Door)", "DisableInput()", "DisableIcon(OpenInitial, Home.Door)", "Exit(Player, Home.Door, true)", "Enter(Player, Cottage.Door, true)", "EnableInput()");
            AssertRun(sent, "WalkTo(Player, Cottage.Exit)", "DisableInput()", "Exit(Player, Cottage.Exit, true)", "Enter(Player, Crossroads.EastEnd, true)", "FadeIn()", "EnableInput()");
            AssertRun(sent, "WalkTo(Player, Crossroads.Gate)", "DisableInput()", "Exit(Player, Crossroads.Gate, true)", "Enter(Player, Market.Gate, true)", "FadeIn()", "EnableInput()",
                "EnableIcon(Open, Open, Market.Gate, 'Go to the crossroads', true)", "EnableIcon(Open, Open, Crossroads.Gate, 'Go to the market', true)");
        }

        [Fact]
        public void PlayerBuysTheMedicineWithTheCoinOnce()
        {
            // The second purchase comes after the coin has paid for the medicine, so it is
            // expected to be refused.
            var sent = Play(Coin, HomeToMarket, new[] { "input Buy Medicine", "input Buy MerchantSword" });

            AssertRun(sent, "WalkTo(Player, Merchant)", "SetPosition(Medicine, nowhere)", "HideList()", "Give(Merchant, Medicine, Player)", "Pocket(Player, Medicine)");
            AssertRun(sent, "SetNarration('You cannot pay for this item.')", "ShowNarration()");
        }

        [Fact]
        public void StealingIsReportedAndPunished()
        {
            // Robbing the merchant is expected to list his goods with a Steal icon each. Stealing
            // is expected to draw the bought sword, make the merchant walk to the guard, and send
            // the guard after the player.
            var sent = Play(Coin, HomeToMarket, new[] { "input Buy MerchantSword", "input Rob Merchant", "input Steal Medicine" });

            AssertRun(sent, "WalkTo(Player, Merchant)", "ClearList()", "AddToList(Medicine)", "AddToList(PlayerCoin)", "EnableIcon(Steal, Steal, Medicine, 'Steal Medicine', true)", "EnableIcon(Steal, Steal, PlayerCoin, 'Steal Coin', true)", "ShowList(Merchant, 'Items to steal')");
            AssertRun(sent, "HideList()", "StopMovement(Merchant)", "DisableInput()", "Draw(Player, MerchantSword)", "SetExpression(Merchant, 'Scared')", "Take(Player, Medicine, Merchant)", "DisableIcon(Steal, Medicine)", "Pocket(Player, Medicine)", "Sheathe(Player, MerchantSword)", "EnableInput()", "SetExpression(Merchant, 'Neutral')",
                "WalkTo(Merchant, Guard)", "SetExpression(Merchant, 'Neutral')", "WalkTo(Guard, Player)");
            // The guard is expected to kill the player, which ends in the failure narration.
            AssertRun(sent, "Die(Player)", "SetExpression(Player, 'Asleep')", "EnableIcon(Loot, Loot, Player, 'Loot Player', true)", "Sheathe(Guard, GuardSword)", "SetNarration('You failed!')", "ShowNarration()");
        }

        [Fact]
        public void TheBanditDrawsOnAnUnarmedPlayerAndDiesToAnArmedOne()
        {
            // The first attack, made unarmed, only makes the bandit draw. After the sword is
            // bought, the second attack is expected to kill the bandit.
            var sent = Play(Coin, HomeToCamp, new[] { "input Attack Bandit" }, CampToMarket, new[] { "input Buy MerchantSword" }, MarketToCamp, new[] { "input Attack Bandit" });

            AssertRun(sent, "Draw(Bandit, BanditSword)");
            AssertRun(sent, "WalkTo(Player, Bandit)", "StopMovement(Bandit)", "DisableInput()", "Draw(Player, MerchantSword)", "SetExpression(Bandit, 'Scared')", "Attack(Player, Bandit)", "DisableIcon(Attack, Bandit)", "DisableIcon(Rob, Bandit)",
                "Die(Bandit)", "SetExpression(Bandit, 'Asleep')", "EnableIcon(Loot, Loot, Bandit, 'Loot Bandit', true)", "Sheathe(Player, MerchantSword)", "EnableInput()");
        }

        [Fact]
        public void PlayerLootsTheBanditsSword()
        {
            // After the bandit dies, looting lists his sword, and picking it up moves it into the
            // player's pocket.
            var sent = Play(Armed, new[] { "input Attack Bandit", "input Loot Bandit", "input Pickup BanditSword" });

            AssertRun(sent, "WalkTo(Player, Bandit)", "ClearList()", "AddToList(BanditSword)", "EnableIcon(Pickup, Take, BanditSword, 'Take Sword', true)", "ShowList(Bandit, 'Bandit')");
            AssertRun(sent, "HideList()", "Take(Player, BanditSword, Bandit)", "Pocket(Player, BanditSword)", "DisableIcon(Pickup, BanditSword)");
        }

        [Fact]
        public void TheChestsCoinIsTakenOutAndPutBack()
        {
            // Starts with the bandit's coin taken from the chest and reported to the guard. It
            // then expects the bandit to take back the player's coin, and the player to loot it
            // back and put the bandit's coin in the chest, where the guard takes it.
            var sent = Play(Robbed, CampToMarket, new[] { "input Report Guard", "input Selected Reported" }, MarketToCamp, new[] { "input Loot Bandit", "input Pickup PlayerCoin", "input Put Camp.Chest", "input PutIn BanditCoin" });

            AssertRun(sent, "WalkTo(Player, Camp.Chest)", "ClearList()", "AddToList(BanditCoin)", "EnableIcon(TakeOut, Take, BanditCoin, 'Take Coin', true)", "ShowList(Camp.Chest, 'Bandit`s Chest')");
            AssertRun(sent, "HideList()", "Take(Player, BanditCoin, Camp.Chest)", "Pocket(Player, BanditCoin)", "DisableIcon(TakeOut, BanditCoin)");
            AssertRun(sent, "WalkTo(Bandit, Player)", "HideList()", "StopMovement(Player)", "DisableInput()", "Draw(Bandit, BanditSword)", "SetExpression(Player, 'Scared')", "Take(Bandit, PlayerCoin, Player)", "Pocket(Bandit, PlayerCoin)",
                "SetNarration('The Bandit stole your coin.')", "ShowNarration()", "Sheathe(Bandit, BanditSword)", "EnableInput()", "SetExpression(Player, 'Neutral')");
            AssertRun(sent, "WalkTo(Player, Camp.Chest)", "ClearList()", "AddToList(BanditCoin)", "AddToList(PlayerCoin)", "EnableIcon(PutIn, Take, BanditCoin, 'Put Coin', true)", "EnableIcon(PutIn, Take, PlayerCoin, 'Put Coin', true)", "ShowList(Player, 'Player')");
            AssertRun(sent, "HideList()", "DisableIcon(PutIn, BanditCoin)", "Put(Player, BanditCoin, Camp.Chest)", "WalkTo(Guard, Camp.Chest)", "Take(Guard, BanditCoin, Camp.Chest)", "Pocket(Guard, BanditCoin)");
        }

        [Fact]
        public void TheGuardHearsTheReportAndKillsTheBandit()
        {
            // The guard's dialog is expected to offer only Nevermind before the chest is robbed,
            // and also Reported afterwards. Choosing Reported sends the guard to the camp to fight
            // the bandit.
            var sent = Play(Coin, HomeToMarket, new[] { "input Report Guard" }, MarketToCamp, new[] { "input Take Camp.Chest", "input TakeOut BanditCoin" }, CampToMarket, new[] { "input Report Guard", "input Selected Reported" });

            AssertRun(sent, "SetDialog('What is it, young man? [Nevermind|Never mind]')");
            AssertRun(sent, "SetDialog('What is it, young man? [Reported|Tell the guard about the bandit] [Nevermind|Never mind]')");
            AssertRun(sent, "HideDialog()", "SetExpression(Player, 'Neutral')", "WalkTo(Guard, Market.Gate)", "Exit(Guard, Market.Gate)", "Enter(Guard, Crossroads.Gate)", "WalkTo(Guard, Crossroads.WestEnd)", "Exit(Guard, Crossroads.WestEnd)", "Enter(Guard, Camp.Exit)",
                "WalkTo(Bandit, Guard)", "Draw(Guard, GuardSword)", "WalkTo(Guard, Bandit)", "StopMovement(Bandit)", "Draw(Guard, GuardSword)", "SetExpression(Bandit, 'Scared')", "Attack(Guard, Bandit)", "DisableIcon(Attack, Bandit)", "DisableIcon(Rob, Bandit)",
                "Die(Bandit)", "SetExpression(Bandit, 'Asleep')", "EnableIcon(Loot, Loot, Bandit, 'Loot Bandit', true)", "Sheathe(Guard, GuardSword)", "WalkTo(Guard, Bandit)", "Take(Guard, BanditSword, Bandit)", "Pocket(Guard, BanditSword)");
        }

        [Fact]
        public void TheMedicineWinsAtTheCottageAndCancelThenQuits()
        {
            // Opening the cottage door without the medicine gets the reminder. Once the medicine
            // is bought, the same door is expected to bring the win and, after Cancel, Quit().
            var won = Play(new[] { "input Open Cottage.Door" }, Coin, HomeToMarket, new[] { "input Buy Medicine", "input Open Market.Gate", "input arrived Player position Crossroads.EastEnd", "input Open Cottage.Door", "input Cancel" });
            var failed = Play(new[] { "input Key Cancel", "input Key Restart", "input Key Cancel" });

            AssertRun(won, "SetNarration('I have to get my grandmother`s medicine first!')", "ShowNarration()");
            AssertRun(won, "SetNarration('You saved your grandmother!')", "ShowNarration()");
            // Two statements still follow Quit().
            Assert.Equal("Quit()", won[won.Count - 3]);
            AssertRun(failed, "SetNarration('You failed!')", "ShowNarration()");
            // IndexOf finds the first Quit(), so this also shows that no earlier one was sent.
            Assert.Equal(failed.Count - 3, failed.IndexOf("Quit()"));
        }

        [Fact]
        public void AnActionNotOpenNowIsRefused()
        {
            // With no play before it, PutIn is not an open action, so the refusal narration is
            // expected.
            var sent = Play(new[] { "input PutIn BanditCoin" });

            AssertRun(sent, "SetNarration('You cannot do this action at this time.')", "ShowNarration()");
        }
    }
}
