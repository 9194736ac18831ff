/*
 * Holds the state and rules of a small adventure game and turns input strings into action
 * sequences. The constructor sets up item definitions, per-owner item lists, named state values
 * (fluents) and icons, then builds the bindings and the action table, both of which receive this
 * instance. Get is the entry point: a binding for the input can select one of the offered player
 * actions, whose sequence is returned; otherwise the input itself is looked up, and the generic
 * refusal sequence is the last resort. Initialize applies SetPosition and EnableIcon statements.
 * Update returns statements that switch the market and crossroads gate icons on or off.
 */
#pragma warning disable 612
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using PlotGraph;

namespace Medium
{
	public class Database
	{
        /// <summary>
        /// Item lists keyed by owner or container name, such as "Player", the merchant or
        /// "Camp.Chest". An item moves between owners by adding it to one list and removing it from
        /// another.
        /// </summary>
        private Lists lists;
        /// <summary>
        /// The action table built by GetAll. Several entries share a name and are told apart only
        /// by their If conditions.
        /// </summary>
        private ActionSequences actions;
        private Icons icons;
        /// <summary>
        /// Item definitions from Items(). Every GetItem lookup searches this list, so it must be
        /// filled before any lists.Add that calls GetItem.
        /// </summary>
        private List<Item> items;
        private Fields fields;
        private Bindings bindings;
        /// <summary>
        /// Named state values such as "PlayerLocation", "GameOver", "InventoryOpen", "robbed" and
        /// "body". Sequences write them and bindings read them.
        /// </summary>
        private Fluents fluents;
        /// <summary>
        /// The refusal sequence that Get returns when no sequence takes the input.
        /// </summary>
        private Sequence actionNotInPlotgraph;
        /// <summary>
        /// Static, so it is shared by all Database objects, and each new Database replaces it.
        /// </summary>
        internal static Strings strings;
        /// <summary>
        /// The player actions passed to the latest Get call, possibly null. The "input Report"
        /// conditions read this field, so they see whatever list Get last stored.
        /// </summary>
        private List<string> playerActions;

        /// <summary>
        /// Resolves an input in up to three steps. If player actions are given and a binding exists
        /// for the input, the binding's predicate is tested against each player action in
        /// lowercase, and the first match selects the sequence. For example, "input Open
        /// Market.Gate" is bound to a walk from Market.Gate to Crossroads.Gate; when that walk is
        /// among the player actions, its sequence is returned. Otherwise the input itself is looked
        /// up.
        /// </summary>
        public Sequence Get(string input, List<string> playerActions = null)
        {
            // Stored before any lookup so that sequence conditions evaluated afterwards see the
            // current list. Passing null clears it.
            this.playerActions = playerActions;

            if (playerActions != null && bindings.Contains(input.ToLower()))
            {
                var match = bindings[input];
                // Order matters: when several player actions satisfy the binding, the earliest one
                // in the list is chosen.
                var playerAction = playerActions.FirstOrDefault(z => match(z.ToLower()));
                if (playerAction != null)
                {
                    // This result is returned as it is; the refusal fallback below is not applied
                    // to it.
                    return actions.Get(playerAction);
                }
            }

            // This is the fallback when no player actions are given, no binding exists or no
            // player action matches. Where no sequence takes the input, the generic refusal does.
            return actions.Get(input) ?? actionNotInPlotgraph;
        }

        /// <summary>
        /// The order of steps is required. Items must exist before the lists look them up through
        /// GetItem. Bindings and the action table are built last because their lambdas read
        /// fluents, lists and icons through this instance.
        /// </summary>
        public Database()
        {
            strings = new Strings();

            fluents = new Fluents();

            // The player starts in the market until an Initialize SetPosition statement for Player
            // changes this.
            fluents.Set("PlayerLocation", "Market".GetString());

            icons = new Icons();

            fields = new Fields();

            // Must come before the lists.Add calls below, since each of them resolves its item
            // through GetItem.
            items = Items();

            lists = new Lists();

            // Starting ownership. The Merchant, Guard and Bandit each hold an item with the sword
            // attribute, so CharacterIsArmed is true for them from the start and false for Player
            // and Grandmother.
            lists.Add("Merchant".GetString(), GetItem("Medicine".GetString()));
            lists.Add("Merchant".GetString(), GetItem("MerchantSword".GetString()));
            lists.Add("Grandmother".GetString(), GetItem("PlayerCoin".GetString()));
            lists.Add("Guard".GetString(), GetItem("GuardSword".GetString()));
            lists.Add("Bandit".GetString(), GetItem("BanditSword".GetString()));
            lists.Add("Camp.Chest".GetString(), GetItem("BanditCoin".GetString()));

            bindings = GetBindings();

            actions = GetAll();

            // Shows a narration line and nothing else. Get returns it only when no sequence
            // matches the input.
            actionNotInPlotgraph = new Sequence("default", "empty")
                .Add("SetNarration", false, "'You cannot do this action at this time.'".GetString())
                .Add("ShowNarration", false);
        }

        /// <summary>
        /// Processes all SetPosition statements first and then all EnableIcon statements. Arguments
        /// are split by a regex on parentheses and commas. For example, "SetPosition(Player,
        /// Market)" yields the captures "SetPosition", " Player" and " Market", and GetArgs turns
        /// these into ["Player", "Market"]. Each statement is expected to carry at least two
        /// arguments, since args[0] and args[1] are read without a count check.
        /// </summary>
        public void Initialize(List<string> list)
        {
            foreach (var z in list.Where(z => z.StartsWith("SetPosition")))
            {
                var captures = Regex.Matches(z, @"[^\(,\)]+");
                if (captures.Count > 0)
                {
                    var args = GetArgs(captures).ToList();
                    if (args[0].Equals("Player"))
                    {
                        // The player's position is kept as a fluent, not in an item list.
                        fluents.Set("PlayerLocation", args[1]);
                    }
                    else if (GetItem(args[0]) != null)
                    {
                        // An item placed at a location joins that location's list, for example an
                        // item set at "Camp.Chest" becomes part of the chest's contents. Names
                        // that are neither Player nor a known item are ignored.
                        lists.Add(args[1], GetItem(args[0]));
                    }
                }
            }
            foreach (var z in list.Where(z => z.StartsWith("EnableIcon")))
            {
                var captures = Regex.Matches(z, @"[^\(,\)]+");
                if (captures.Count > 0)
                {
                    var args = GetArgs(captures).ToList();
                    // The third argument is the icon's target and the first is its action. The
                    // fifth argument sets the final flag when it equals "true" in any letter case;
                    // with fewer than five arguments the flag is false. For "EnableIcon(a, b, c,
                    // d, True)" the call is Enable(c, a, "", "", true). The statements that Enable
                    // returns are discarded here.
                    icons.Enable(args[2], args[0], "", "", args.Count > 4 && args[4].ToLower().Equals("true"));
                }
            }
        }

        /// <summary>
        /// Skips capture 0, which is the statement name, and trims the space left after each comma.
        /// It is lazy, so callers materialize it with ToList.
        /// </summary>
        private IEnumerable<string> GetArgs(MatchCollection captures)
        {
            for (var i = 1; i < captures.Count; i++)
            {
                yield return captures[i].Value.Trim();
            }
        }

        /// <summary>
        /// In each sequence, the first constructor argument is its name and the rest are its
        /// parameter names. In Add lambdas, a holds the values of the parameter names listed after
        /// the lambda, in that order, and d is the database. Lambdas return one statement, a list
        /// of statements, or null when nothing applies.
        /// </summary>
        private ActionSequences GetAll()
        {
            var actions = new ActionSequences(this);
           
            // This and the next "Open" entry have complementary conditions on whether the player
            // holds the medicine: with it the game is won, without it only a narration is shown.
            actions.Add(new Sequence("input Open", "Cottage.Door")
                .If(d => d.lists.Contains("Player", "Medicine".GetString()))
                .Add((a, d) => Win(d), false));
            actions.Add(new Sequence("input Key Restart")
                .Add((a, d) => Reset(d), false));
            actions.Add(new Sequence("input Open", "Cottage.Door")
                .If(d => ! d.lists.Contains("Player", "Medicine".GetString()))
                .Add("SetNarration", false, "'I have to get my grandmother`s medicine first!'".GetString())
                .Add("ShowNarration", false));
            actions.Add(new Sequence("input Selected Start")
                .Add("SetCameraMode", false, "follow")
                .Add("SetCameraFocus", false, "Player")
                .Add("FadeIn", false)
                .DontWait()
                .Add("EnableInput", false)
                .DontWait()
                .Add("SetNarration", false, "'LEFT click on a highlighted character or object to perform the default action. RIGHT click to choose an action.'".GetString())
                .Add("ShowNarration", false));
            // Once GameOver is set, both kinds of cancel input quit. The entries below handle
            // cancel only while the game is still running.
            actions.Add(new Sequence("input Cancel")
                .If(d => d.fluents.IsTrue("GameOver"))
                .Add("Quit", false));
            actions.Add(new Sequence("input Key Cancel")
                .If(d => d.fluents.IsTrue("GameOver"))
                .Add("Quit", false));
            actions.Add(new Sequence("input Cancel")
                .If(d => d.fluents.IsFalse("GameOver"))
                .Add("ClearList", false)
                .Add((a, d) => d.fluents.SetFalse("InventoryOpen"))
                .Add("HideNarration", false)
                .Add("HideList", false));
            // Key Cancel closes one layer per press: an open inventory first, leaving any
            // narration visible, and the narration on the next press.
            actions.Add(new Sequence("input Key Cancel")
                .If(d => d.fluents.IsFalse("GameOver") && d.fluents.IsTrue("InventoryOpen"))
                .Add("ClearList", false)
                .Add((a, d) => d.fluents.SetFalse("InventoryOpen"))
                .Add("HideList", false));
            actions.Add(new Sequence("input Key Cancel")
                .If(d => d.fluents.IsFalse("GameOver") && d.fluents.IsFalse("InventoryOpen"))
                .Add("HideNarration", false));
            // The two Inventory entries toggle on the InventoryOpen fluent. It is set only after
            // ShowList, so the flag and the visible list change together.
            actions.Add(new Sequence("input Key Inventory")
                .If(d => d.fluents.IsFalse("InventoryOpen"))
                .Add("ClearList", false)
                .Add((a, d) => d.lists.GetAddToListActions("Player"), false)
                .Add("ShowList", true, "Player", "Inventory".GetString())
                .Add((a, d) => d.fluents.SetTrue("InventoryOpen")));
            actions.Add(new Sequence("input Key Inventory")
                .If(d => d.fluents.IsTrue("InventoryOpen"))
                .Add("HideList", false)
                .Add((a, d) => d.fluents.SetFalse("InventoryOpen")));
            // Player walk. For walk(Player, Market, Market.Gate, Crossroads.Gate, Crossroads) this
            // yields WalkTo(Player, Market.Gate), Exit(Player, Market.Gate, true) and
            // Enter(Player, Crossroads.Gate, true), then sets PlayerLocation to Crossroads and
            // re-enables input after the fade.
            actions.Add(new Sequence("Walk", "character", "from", "fromDoor", "toDoor", "to")
                .If((d, args) => args[0].Equals("Player"))
                .Add("WalkTo", false, "Player", "fromDoor")
                .Add("DisableInput", true)
                .Add((a, d) => string.Format("Exit({0}, {1}, true)", a[0], a[1]), true, "Player", "fromDoor")
                .Add((a, d) => string.Format("Enter({0}, {1}, true)", a[0], a[1]), false, "Player", "toDoor")
                .Add((a, d) => d.fluents.Set("PlayerLocation", a[0]), "to")
                .Add("FadeIn", false)
                .DontWait()
                .Add("EnableInput", false));
            // Other characters walk without the extra true argument, leave input alone and do not
            // update any location fluent.
            actions.Add(new Sequence("Walk", "character", "from", "fromDoor", "toDoor", "to")
                .If((d, args) => ! args[0].Equals("Player"))
                .Add("WalkTo", false, "character", "fromDoor")
                .Add((a, d) => string.Format("Exit({0}, {1})", a[0], a[1]), true, "character", "fromDoor")
                .Add((a, d) => string.Format("Enter({0}, {1})", a[0], a[1]), false, "character", "toDoor"));
            // The full robbery: the thief draws, takes, pockets and sheathes the item, and the
            // item lists move it from owner to thief. Input is disabled and re-enabled only when
            // the Player is the thief or the victim.
            actions.Add(new Sequence("Rob", "thief", "item", "owner", "place")
                .Add((a, d) =>
                {
                    var statements = new List<string>();
                    if (!a[0].Equals("Player"))
                    {
                        statements.Add(string.Format("WalkTo({0}, {1})", a[0], a[1]));
                    }
                    if (a[0].Equals("Player") || a[1].Equals("Player"))
                    {
                        statements.Add("HideList()");
                    }

                    return statements;
                }, false, "thief", "owner")
                .Add("StopMovement", false, "owner")
                .Add((a, d) =>
                {
                    var statements = new List<string>();
                    if (a[0].Equals("Player") || a[1].Equals("Player"))
                    {
                        statements.Add("DisableInput()");
                    }
                    // The format puts the character in slot {1} and the sword lookup in slot {0},
                    // so the statement reads Draw(character, lookup). The same pattern is used for
                    // every Draw and Sheathe in this table.
                    statements.Add(string.Format("Draw({1}, {0})", d.lists.Get("name", a[0], "sword", bool.TrueString), a[0]));
                    return statements;
                }, true, "thief", "owner" )
                .Add("SetExpression", false, "owner", "'Scared'")
                .Add("Take", false, "thief", "item", "owner")
                .Add((a, d) => d.icons.DisableAll(a[0]), false, "item")
                .Add((a, d) => d.lists.Add(a[0], GetItem(a[1])), "thief", "item")
                .Add((a, d) => d.lists.Remove(a[0], GetItem(a[1])), "owner", "item")
                .Add((a, d) =>
                {
                    // An unknown item name raises PlotGraphException naming the item, instead of
                    // reading an attribute from a null item.
                    if (d.GetItem(a[0]) == null)
                    {
                        throw new PlotGraphException(string.Format("item {0} does not exist", a[0]));
                    }

                    return d.GetItem(a[0])["Own"];
                }, false, "item")
                .Add("Pocket", false, "thief", "item")
                .Add((a, d) => a[0].Equals("Player") ? new List<string> { string.Format("SetNarration('The {0} stole your {1}.')".GetString(), a[2], d.GetItem(a[1])[ "description" ]?.ToLower()), "ShowNarration()" } : null, false, "owner", "item", "thief")
                .Add((a, d) => string.Format("Sheathe({1}, {0})", d.lists.Get("name", a[0], "sword", bool.TrueString), a[0]), false, "thief")
                .Add((a, d) => a[0].Equals("Player") || a[1].Equals("Player") ? "EnableInput()" : null, false, "owner", "thief")
                .Add("SetExpression", false, "owner", "'Neutral'"));
            // This three-parameter Rob applies when the owner is armed: the thief only approaches
            // and the owner draws, and nothing changes hands.
            actions.Add(new Sequence("Rob", "thief", "item", "owner")
                .If((d, args) => d.CharacterIsArmed(args[2]))
                .Add("WalkTo", false, "thief", "owner")
                .Add((a, d) => string.Format("Draw({1}, {0})", d.lists.Get("name", a[0], "sword", bool.TrueString), a[0]), true, "owner"));
            actions.Add(new Sequence("input Rob", "owner")
                .If((d, args) => d.CharacterIsArmed(args[0]))
                .Add("WalkTo", false, "Player", "owner")
                .Add((a, d) => string.Format("Draw({1}, {0})", d.lists.Get("name", a[0], "sword", bool.TrueString), a[0]), true, "owner"));
            actions.Add(new Sequence("input Steal", "item")
                .Add("SetNarration", false, "'You cannot steal this item at this time.'".GetString())
                .Add("ShowNarration", false));
            // Robbing requires an armed Player and an unarmed target. The target's name is stored
            // in the "robbed" fluent, which the "input Steal {0}" binding reads to fill in the
            // owner.
            actions.Add(new Sequence("input Rob", "robbed")
                .If((d, args) => d.CharacterIsArmed("Player") && !d.CharacterIsArmed(args[0]))
                .Add("WalkTo", false, "Player", "robbed")
                .Add("ClearList", true)
                .Add((a, d) => d.fluents.Set("robbed", a[0]), "robbed")
                .Add((a, d) => d.lists.GetAddToListActions(a[0]), false, "robbed")
                .Add((a, d) => 
                {
                    var items = d.lists.Get(a[0]);
                    return items == null ? null : items.Select(z => icons.Enable(z["name"], "Steal", "Steal" , "Steal " + z["description"], true)).ToList();
                }, false, "robbed")
                .Add("ShowList", true, "robbed", "'Items to steal'".GetString()));
            // In dialog text, the first half of each bracket pair matches an "input Selected"
            // name, for example ShowMerchandise and Nevermind below.
            actions.Add(new Sequence("input Trade", "other")
                .Add("WalkTo", false, "Player", "other")
                .Add("SetLeft", false, "Player")
                .Add("SetRight", false, "other")
                .Add("SetDialog", false, @"'Take a look at my fine wares! [ShowMerchandise|Ok] [Nevermind|Never mind]'".GetString())
                .Add("ShowDialog", true));
            // This entry and the next differ only in the Reported choice, which is offered when
            // some player action from the latest Get contains "report". The check is
            // case-sensitive and reads the field, not d.
            actions.Add(new Sequence("input Report", "other")
                .If(d => playerActions == null || ! playerActions.Any(z => z.Contains("report")))
                .Add("WalkTo", false, "Player", "other")
                .Add("SetLeft", false, "Player")
                .Add("SetRight", false, "other")
                .Add(@"SetDialog('What is it, young man? [Nevermind|Never mind]')".GetString(), false)
                .Add("ShowDialog", true));
            actions.Add(new Sequence("input Report", "other")
                .If(d => playerActions != null && playerActions.Any(z => z.Contains("report")))
                .Add("WalkTo", false, "Player", "other")
                .Add("SetLeft", false, "Player")
                .Add("SetRight", false, "other")
                .Add(@"SetDialog('What is it, young man? [Reported|Tell the guard about the bandit] [Nevermind|Never mind]')".GetString(), false)
                .Add("ShowDialog", true));
            // A non-player reporter walks to the listener. When the Player reports, only the
            // dialog is closed.
            actions.Add(new Sequence("Report", "character", "other", "target", "place")
                .Add((a, d) => !a[0].Equals("Player") ? string.Format("WalkTo({0}, {1})", a[0], a[1]) : "HideDialog()", false, "character", "other")
                .Add("SetExpression", false, "character", "'Neutral'"));
            actions.Add(new Sequence("input Selected Nevermind")
                .Add("HideDialog", false));
            // Lists the merchant's goods and enables a Buy icon for each one with the flag true
            // and a Steal icon with the flag false.
            actions.Add(new Sequence("input Selected ShowMerchandise")
                .Add("HideDialog", false)
                .Add("ClearList", false)
                .Add((a, d) => d.lists.GetAddToListActions(a[0]), false, "Merchant")
                .Add((a, d) =>
                {
                    var merchandise = d.lists.Get(a[0]);
                    return merchandise == null ? null : merchandise.Select(z => d.icons.Enable(z["name"], "Buy", "Buy" , "Buy " + z["name"], true)).ToList();
                }, false, "Merchant".GetString())
                .Add((a, d) =>
                {
                    var merchandise = d.lists.Get(a[0]);
                    return merchandise == null ? null : merchandise.Select(z => d.icons.Enable(z["name"], "Steal", "Steal", "Steal " + z["name"], false)).ToList();
                }, false, "Merchant".GetString())
                .Add("ShowList", true, "Merchant".GetString(), @"'Merchandise'".GetString()));
            // Applies only when the buyer holds the price item. The goods go from the merchant to
            // the buyer and the coin goes the other way, with four list updates kept in that
            // pairing.
            actions.Add(new Sequence("Buy", "buyer", "item", "Merchant", "price", "place")
                .If((d, args) => d.lists.Contains(args[0], args[3]))
                .Add("WalkTo", false, "buyer", "Merchant".GetString())
                .Add("SetPosition", true, "item", "nowhere")
                .Add((a, d) => a[0].Equals("Player") ? "HideList()" : null, false, "buyer")
                .Add("Give", false, "Merchant".GetString(), "item", "buyer")
                .Add((a, d) => d.icons.DisableAll(a[0]), false, "item")
                .Add((a, d) => d.lists.Remove(a[0], d.GetItem(a[1])), "Merchant".GetString(), "item")
                .Add((a, d) => d.lists.Add(a[0], d.GetItem(a[1])), "buyer", "item")
                .Add((a, d) => d.lists.Remove(a[0], d.GetItem(a[1])), "buyer", "price")
                .Add((a, d) => d.lists.Add(a[0], d.GetItem(a[1])), "Merchant".GetString(), "price")
                .Add((a, d) =>
                {
                    if (d.GetItem(a[0]) == null)
                    {
                        throw new PlotGraphException(string.Format("item {0} does not exist", a[0]));
                    }

                    return d.GetItem(a[0])["Own"];
                }, false, "item")
                .Add((a, d) => d.icons.DisableAll(a[0]), false, "item")
                .Add("Pocket", false, "buyer", "item"));
            // Fallbacks for Buy input that no binding resolved: without any coin the player cannot
            // pay; with one, the item is simply unavailable.
            actions.Add(new Sequence("input Buy", "item")
                .If((d, args) => ! d.lists.Contains("Player", GetItem("PlayerCoin".GetString())) && !d.lists.Contains("Player", GetItem("BanditCoin".GetString())))
                .Add("SetNarration", false, @"'You cannot pay for this item.'".GetString())
                .Add("ShowNarration", true));
            actions.Add(new Sequence("input Buy", "item")
                .If((d, args) => d.lists.Contains("Player", GetItem("PlayerCoin".GetString())) || d.lists.Contains("Player", GetItem("BanditCoin".GetString())))
                .Add("SetNarration", false, @"'You cannot buy this item at this time.'".GetString())
                .Add("ShowNarration", true));
            actions.Add(new Sequence("input Buy", "item")
                .If((d, args) => d.lists.Contains("Player", args[3]))
                .Add("SetNarration", false, @"'You cannot buy this item at this time.'".GetString())
                .Add("ShowNarration", true));
            // An unarmed attacker facing an armed victim only makes the victim draw.
            actions.Add(new Sequence("Attack", "attacker", "victim", "place")
                .If((d, args) => !d.CharacterIsArmed(args[0]) && d.CharacterIsArmed(args[1]))
                .Add((a, d) => string.Format("Draw({1}, {0})", d.lists.Get("name", a[0], "sword", bool.TrueString), a[0]), true, "victim"));
            actions.Add(new Sequence("input Attack", "victim")
                .Add("SetNarration", false, @"'You cannot attack this person at this time.'".GetString())
                .Add("ShowNarration", true));
            // Armed attack: the victim dies, its icons are cleared, and it gets a Loot icon so its
            // items can be taken.
            actions.Add(new Sequence("Attack", "attacker", "victim", "place")
                .If((d, args) => d.CharacterIsArmed(args[0]))
                .Add("WalkTo", false, "attacker", "victim")
                .Add("StopMovement", false, "victim")
                .Add((a, d) => 
                {
                    var statements = new List<string>();
                    if (a[0].Equals("Player") || a[1].Equals("Player"))
                    {
                        statements.Add("DisableInput()");
                    }
                    statements.Add(string.Format("Draw({1}, {0})", d.lists.Get("name", a[0], "sword", bool.TrueString), a[0]));
                    return statements;
                }, true, "attacker", "victim" )
                .Add("SetExpression", false, "victim", "'Scared'")
                .Add("Attack", false, "attacker", "victim")
                .Add((a, d) => d.icons.DisableAll(a[0]), false, "victim")
                .Add("Die", false, "victim")
                .Add("SetExpression", false, "victim", "'Asleep'")
                .Add((a, d) => d.icons.Enable(a[0], "Loot", "Loot", "Loot " + a[0], true), false, "victim")
                .Add((a, d) => string.Format("Sheathe({1}, {0})", d.lists.Get("name", a[0], "sword", bool.TrueString), a[0]), false, "attacker")
                .Add((a, d) =>
                {
                    // Here a is [victim, attacker]. If neither is the Player, nothing is added; if
                    // the Player attacked, input comes back; if the Player died, Reset ends the
                    // game.
                    if (! a[0].Equals("Player"))
                    {
                        if (! a[1].Equals("Player"))
                        {
                            return new List<string>();
                        }
                        return new List<string> { "EnableInput()" };
                    }

                    return Reset(d);
                }, false, "victim", "attacker"));

            // Lists the Player's items with "PutIn" icons, the action name the "input PutIn {0}"
            // binding expects. Existing icons on those items are cleared first.
            actions.Add(new Sequence("input Put", "container")
                .Add("WalkTo", false, "Player", "container")
                .Add("ClearList", true)
                .Add((a, d) => d.lists.GetAddToListActions(a[0]), false, "Player")
                .Add((a, d) =>
                {
                    var carried = d.lists.Get(a[0]);
                    return carried == null ? null : carried.SelectMany(z => d.icons.DisableAll(z["name"])).ToList();
                }, false, "Player")
                .Add((a, d) =>
                {
                    var carried = d.lists.Get(a[0]);
                    return carried == null ? null : carried.Select(z => d.icons.Enable(z["name"], "PutIn", "Take", "Put " + z["description"], true)).ToList();
                }, false, "Player")
                .Add((a, d) => string.Format("ShowList({0}, '{0}')", a[0]), false, "Player"));
            // Whatever container is clicked, the Camp.Chest contents are shown. Their icons use
            // "TakeOut", which lines up with the "input TakeOut {0}" binding.
            actions.Add(new Sequence("input Take", "container")
                .Add("WalkTo", false, "Player", "Camp.Chest")
                .Add("ClearList", true)
                .Add((a, d) => d.lists.GetAddToListActions(a[0]), false, "Camp.Chest".GetString())
                .Add((a, d) =>
                {
                    var carried = d.lists.Get(a[0]);
                    return carried == null ? null : carried.SelectMany(z => d.icons.DisableAll(z["name"])).ToList();
                }, false, "Camp.Chest".GetString())
                .Add((a, d) =>
                {
                    var carried = d.lists.Get(a[0]);
                    return carried == null ? null : carried.Select(z => d.icons.Enable(z["name"], "TakeOut", "Take", "Take " + z["description"], true)).ToList();
                }, false, "Camp.Chest".GetString())
                .Add((a, d) => string.Format("ShowList({0}, '{1}')", a[0], "Bandit`s Chest".GetString()), false, "Camp.Chest".GetString()));
            // In the Remove lambda, a is [item, Camp.Chest], so a[1] is the list owner and a[0]
            // the item. This is the reverse of the Add lambda just above it.
            actions.Add(new Sequence("take-out", "taker", "item", "container", "place")
                .Add((a, d) => a[0].Equals("Player") ? "HideList()" : string.Format("WalkTo({0}, {1})", a[0], a[1]), false, "taker", "Camp.Chest")
                .Add("Take", true, "taker", "item", "Camp.Chest".GetString())
                .Add("Pocket", false, "taker", "item")
                .Add((a, d) => d.icons.DisableAll(a[0]), false, "item")
                .Add((a, d) => d.lists.Add(a[0], d.GetItem(a[1])), "taker", "item")
                .Add((a, d) => d.lists.Remove(a[1], d.GetItem(a[0])), "item", "Camp.Chest".GetString())
                .Add((a, d) => d.icons.DisableAll(a[0]), false, "item"));
            // The chest gains the item and the taker loses it. Here the Remove lambda's a is
            // [item, taker].
            actions.Add(new Sequence("put-in", "taker", "item", "container", "place")
                .Add("HideList", false)
                .Add((a, d) => d.icons.DisableAll(a[0]), true, "item")
                .Add((a, d) => d.lists.Add(a[0], d.GetItem(a[1])), "Camp.Chest".GetString(), "item")
                .Add((a, d) => d.lists.Remove(a[1], d.GetItem(a[0])), "item", "taker")
                .Add("Put", false, "taker", "item", "Camp.Chest".GetString())
                .Add((a, d) => d.icons.DisableAll(a[0]), false, "item"));

            // Refusals for Pickup and TakeOut input that no binding turned into a player action.
            actions.Add(new Sequence("input Pickup", "item")
                .Add("SetNarration", false, @"'You cannot take this item at this time.'".GetString())
                .Add("ShowNarration", true));
            actions.Add(new Sequence("input TakeOut", "item")
                .Add("SetNarration", false, @"'You cannot take this item at this time.'".GetString())
                .Add("ShowNarration", true));

            // The looted body's name is stored in the "body" fluent, which the "input Pickup {0}"
            // binding reads as the giver.
            actions.Add(new Sequence("input Loot", "giver")
                .Add("WalkTo", false, "Player", "giver")
                .Add("ClearList", true)
                .Add((a, d) => d.fluents.Set("body", a[0]), "giver")
                .Add((a, d) => d.lists.GetAddToListActions(a[0]), false, "giver")
                .Add((a, d) => 
                {
                    var carried = d.lists.Get(a[0]);
                    return carried == null ? null : carried.SelectMany(z => d.icons.DisableAll(z["name"])).ToList();
                }, false, "giver")
                .Add((a, d) => 
                {
                    var carried = d.lists.Get(a[0]);
                    return carried == null ? null : carried.Select(z => d.icons.Enable(z["name"], "Pickup", "Take" , "Take " + z["description"], true)).ToList();
                }, false, "giver")
                .Add((a, d) => string.Format("ShowList({0}, '{0}')", a[0]), false, "giver"));
            // The two Loot entries split on whether the taker is the Player: the Player closes the
            // list, while anyone else walks to the body first. Both make the same list updates.
            actions.Add(new Sequence("Loot", "taker", "item", "giver", "place")
                .If((d, a) => a[0].Equals("Player"))
                .Add("HideList", true)
                .Add("Take", false, "taker", "item", "giver")
                .Add("Pocket", false, "taker", "item")
                .Add((a, d) => d.icons.DisableAll(a[0]), false, "item")
                .Add((a, d) => d.lists.Add(a[0], d.GetItem(a[1])), "taker", "item")
                .Add((a, d) => d.lists.Remove(a[1], d.GetItem(a[0])), "item", "giver")
                .Add((a, d) => d.icons.DisableAll(a[0]), false, "item", "giver"));
            actions.Add(new Sequence("Loot", "taker", "item", "giver", "place")
                .If((d, a) => !a[0].Equals("Player"))
                .Add("WalkTo", false, "taker", "giver")
                .Add("Take", true, "taker", "item", "giver")
                .Add("Pocket", false, "taker", "item")
                .Add((a, d) => d.icons.DisableAll(a[0]), false, "item")
                .Add((a, d) => d.lists.Add(a[0], d.GetItem(a[1])), "taker", "item")
                .Add((a, d) => d.lists.Remove(a[1], d.GetItem(a[0])), "item", "giver")
                .Add((a, d) => d.icons.DisableAll(a[0]), false, "item", "giver"));
            // Moves the Player from home to the cottage and sets PlayerLocation directly, without
            // a walk action.
            actions.Add(new Sequence("input Go", "Home.Door")
       	        .Add("WalkTo", false, "Player", "Home.Door")
                .Add("DisableInput", true)
                .Add((a, d) => d.icons.DisableAll("Home.Door", "OpenInitial"), false)
                .Add((a, d) => string.Format("Exit({0}, {1}, true)", a[0], a[1]), false, "Player", "Home.Door")
                .Add((a, d) => string.Format("Enter({0}, {1}, true)", a[0], a[1]), false, "Player", "Cottage.Door")
                .Add((a, d) => d.fluents.Set("PlayerLocation", "Cottage"))
                .Add("EnableInput", false));
            // Until the Player holds the coin, opening the home door calls them back to
            // Grandmother instead of leaving.
            actions.Add(new Sequence("input OpenInitial", "Home.Door")
       	        .If((d, args) => !d.lists.Contains("Player", GetItem("PlayerCoin".GetString())))
                .Add("SetLeft", false, "Player")
                .Add("SetRight", false, "Grandmother".GetString())
                .Add((a, d) => @"SetDialog('Come here before you leave. I have something important to tell you! [Nevermind|Ok]')".GetString(), false)
                .Add("ShowDialog", true));
            actions.Add(new Sequence("input Talk", "Grandmother")
       	        .Add("WalkTo", false, "Player", "Grandmother")
                .Add("SetLeft", false, "Player")
                .Add("SetRight", false, "Grandmother")
                .Add((a, d) => @"SetDialog('I am growing weaker by the hour! Please, go to the market and get some medicine. This coin should be enough... [Grandma|I will not let you down, Grandma!]')".GetString(), false)
                .Add("ShowDialog", true)
                .Add((a, d) => icons.DisableAll("Grandmother"), false));
            // Guarded on Grandmother still holding the coin, so selecting again after the transfer
            // does not add a second copy.
            actions.Add(new Sequence("input Selected Grandma")
                .If(d => d.lists.Contains("Grandmother".GetString(), GetItem("PlayerCoin".GetString())))
       	        .Add("HideDialog", true)
                .Add((a, d) => d.icons.DisableAll("PlayerCoin".GetString()), false)
                .Add("Give", false, "Grandmother", "PlayerCoin", "Player")
                .Add("Pocket", false, "Player", "PlayerCoin")
                .Add((a, d) => d.lists.Remove("Grandmother".GetString(), GetItem("PlayerCoin".GetString())))
                .Add((a, d) => d.lists.Add("Player", GetItem("PlayerCoin".GetString())))
                .Add((a, d) => d.icons.DisableAll("Home.Door"), false)
                .Add((a, d) => d.icons.Enable("Home.Door", "Go", "Open", "Go to the cottage".GetString(), true), false)
                .Add("SetNarration", false, "'You received a coin from your grandmother. You can press i to view your inventory.'".GetString())
                .Add("ShowNarration", false));
            // Makes the same coin transfer and door icon change as the Grandma choice, but without
            // the dialog, the Give animation and ShowNarration.
            actions.Add(new Sequence("input Key Shortcut")
                .If(d => d.lists.Contains("Grandmother".GetString(), GetItem("PlayerCoin".GetString())))
                .Add((a, d) => d.icons.DisableAll("PlayerCoin".GetString()), false)
                .Add((a, d) => d.lists.Remove("Grandmother".GetString(), GetItem("PlayerCoin".GetString())))
                .Add((a, d) => d.lists.Add("Player", GetItem("PlayerCoin".GetString())))
                .Add((a, d) => d.icons.DisableAll("Home.Door"), false)
                .Add((a, d) => d.icons.Enable("Home.Door", "Go", "Open", "Go to the cottage".GetString(), true), false)
                .Add("SetNarration", false, "'You received a coin from your grandmother. You can press i to view your inventory.'".GetString()));
            return actions;
        }

        /// <summary>
        /// Derives gate icon statements from the walk actions now available. The regex takes the
        /// third argument of each player walk: "walk(Player, Market, Market.Gate, Crossroads.Gate,
        /// Crossroads)" yields "Market.Gate". Gates with no such walk get DisableAll, and reachable
        /// gates get an "Open" icon.
        /// </summary>
        public List<string> Update(List<string> list)
        {
            var sceneDoors = new Dictionary<string, string>
            {
                {"Market.Gate", "Go to the crossroads".GetString()},
                {"Crossroads.Gate", "Go to the market".GetString()},
            };

            // Filtering lowercases the statement, but the regex looks for lowercase "walk" as
            // written. Matches shorter than two characters, including empty ones, are dropped.
            var doors = list.Where(z => z.ToLower().StartsWith("walk")).Select(z => Regex.Match(z, @"(?<=walk\(Player,\s[^,]+,\s)[^,\)]+(?=,|\))").Value).Where(z => z.Length > 1).ToList();
            var left = sceneDoors.Where(x => !doors.Contains(x.Key));
            // Union removes duplicate statements from the combined result.
            return left.SelectMany(z => icons.DisableAll(z.Key)).Union(sceneDoors.Except(left).Select(z => icons.Enable(z.Key, "Open" , "Open", z.Value, true))).ToList();
        }

        /// <summary>
        /// Sets GameOver, so only the quit entries react to cancel afterwards.
        /// </summary>
        private List<string> Win(Database d)
        {
            d.fluents.SetTrue("GameOver");
            return new List<string> 
            {
                "SetNarration('You saved your grandmother!')".GetString(), 
                "ShowNarration()"
            };
        }

        /// <summary>
        /// Ends the game with a failure message by setting GameOver. It restarts nothing.
        /// </summary>
        private List<string> Reset(Database d)
        {
            d.fluents.SetTrue("GameOver");
            return new List<string> 
            {
                "SetNarration('You failed!')".GetString(), 
                "ShowNarration()"
            };
        }

        /// <summary>
        /// In each pattern, {0} is the input's trailing word and {1} onward are the lambdas'
        /// results in order. For "input Buy Medicine" while holding PlayerCoin in the market, the
        /// extras are [coin, location, merchant], giving buy(Player, Medicine, Merchant,
        /// PlayerCoin, Market), which matches the Buy parameter order.
        /// </summary>
        private Bindings GetBindings()
        {
            return new Bindings(this)
                .Add("input Attack {0}", "attack(Player, {0}, {1})", d => d.fluents["PlayerLocation"])
                .Add("input Buy {0}", "buy(Player, {0}, {3}, {1}, {2})",
                    d => d.lists.Contains("Player", "PlayerCoin".GetString()) ? "PlayerCoin".GetString() : "BanditCoin".GetString(),
                    d => d.fluents["PlayerLocation"],
                    d => "Merchant".GetString())
                .Add("input Give {0}", "give(Player, {0}, {1}, {2})", d => d.fluents["receiver"], d => d.fluents["PlayerLocation"])
                .Add("input Pickup {0}", "loot(Player, {0}, {1}, {2})", d => d.fluents["body"], d => d.fluents["PlayerLocation"])
                .Add("input Selected Reported", "report*")
                .Add("input Steal {0}", "rob(Player, {0}, {1}, {2})", d => d.fluents["robbed"], d => d.fluents["PlayerLocation"])
                .Add("input TakeOut {0}", "take-out(Player, {0}, {1}, {2})", d => "Chest".GetString(), d => d.fluents["PlayerLocation"])
                .Add("input PutIn {0}", "put-in(Player, {0}, {1}, {2})", d => "Chest".GetString(), d => d.fluents["PlayerLocation"])
                .Add("input Open Crossroads.Gate", "walk(Player, Crossroads, Crossroads.Gate, Market.Gate, Market)".GetString())
                .Add("input Open Market.Gate", "walk(Player, Market, Market.Gate, Crossroads.Gate, Crossroads)".GetString())
                .Add("input arrived Player position Cottage.Exit", "walk(Player, Cottage, Cottage.Exit, Crossroads.EastEnd, Crossroads)".GetString())
                .Add("input arrived Player position Crossroads.WestEnd", "walk(Player, Crossroads, Crossroads.WestEnd, Camp.Exit, Camp)".GetString())
                .Add("input arrived Player position Crossroads.EastEnd", "walk(Player, Crossroads, Crossroads.EastEnd, Cottage.Exit, Cottage)".GetString())
                .Add("input arrived Player position Camp.Exit", "walk(Player, Camp, Camp.Exit, Crossroads.WestEnd, Crossroads)".GetString());
        }

        /// <summary>
        /// True when the character's list holds an item whose sword attribute equals
        /// bool.TrueString ("True"). The Player becomes armed by taking any of the three swords.
        /// </summary>
        public bool CharacterIsArmed(string character)
        {
            return lists.Contains(character, "sword", bool.TrueString);
        }

        /// <summary>
        /// Returns null for a null name or an unknown name. SingleOrDefault throws
        /// InvalidOperationException if two definitions share a name.
        /// </summary>
        private Item GetItem(string name)
        {
            if (name == null)
            {
                return null;
            }
            return items.SingleOrDefault(z => z["name"].Equals(name));
        }

        /// <summary>
        /// Only the three swords carry the sword attribute. The two coins share the description
        /// "Coin" but keep distinct names, so list lookups can still tell them apart.
        /// </summary>
        private List<Item> Items()
        {
            return new List<Item>
            {
                new Item("Medicine".GetString()).Add("description", "Medicine".GetString()),
                new Item("PlayerCoin".GetString()).Add("description", "Coin".GetString()),
                new Item("BanditCoin".GetString()).Add("description", "Coin".GetString()),

                new Item("BanditSword".GetString()).Add("description", "Sword".GetString()).Add("sword", bool.TrueString),
                new Item("GuardSword".GetString()).Add("description", "Sword".GetString()).Add("sword", bool.TrueString),
                new Item("MerchantSword".GetString()).Add("description", "Sword".GetString()).Add("sword", bool.TrueString),
            };
        }
	}
}
#pragma warning restore 612
