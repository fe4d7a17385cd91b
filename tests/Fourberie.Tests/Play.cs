/*
 * Base of the module's tests. xUnit builds a new instance for each test, so each test gets its own
 * World.Start() world. Helpers then drive it through GameLoop the way a player would: entering
 * settlements, picking menu options by the start of their text, answering the first pending
 * inquiry, letting hours pass and ending alley fights. Villainy is read and written only through a
 * save of the behaviours. Parallel runs are turned off because the message log and the inquiry
 * queue are static lists.
 */
using System.Linq;
using Host;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.AgentOrigins;
using TaleWorlds.CampaignSystem.Conversation;
using TaleWorlds.CampaignSystem.GameState;
using TaleWorlds.Core;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Fourberie.Tests
{
    // Plays the host's game as its commands do: a fresh world with the module started, options picked by their text.
    public abstract class Play
    {
        protected readonly Campaign Game = World.Start();

        protected static Hero Player => Hero.MainHero;

        protected Settlement Place(string id) => Game.Settlements.First(s => s.StringId == id);

        protected void Go(string id) => GameLoop.Enter(Place(id));

        protected string Menu => Game.CurrentMenu?.StringId;

        protected string Option(string text)
        {
            var shown = GameLoop.VisibleOptions().Select(o => o.Item1.Text).ToList();
            // Matches by prefix and takes the first shown match, so a short text such as
            // "Fourberie" picks whichever option starting with it comes first. A miss fails and
            // lists the shown options.
            int index = shown.FindIndex(t => t.StartsWith(text));
            Assert.True(index >= 0, $"no option {text} in {Menu}: {string.Join(" | ", shown)}");
            return GameLoop.Pick(index + 1);
        }

        protected string Disabled(string text) => GameLoop.VisibleOptions().Where(o => o.Item1.Text.StartsWith(text) && !o.Item2.IsEnabled).Select(o => o.Item2.Tooltip.ToString()).FirstOrDefault();

        protected static string Inquiry => Inquiries.Pending?.TitleText;

        protected static void Answer(bool yes) => Inquiries.Answer(yes);

        protected static void Wait(int hours) => GameLoop.Wait(hours);

        protected static void Fight(bool win) => AlleyFight.End(win);

        protected static string LastMessage => InformationManager.Messages.LastOrDefault();

        // Villainy is the module's own; it is set as a save of the behaviour would hold it.
        protected static void SetVillainy(int villainy)
        {
            var store = GameLoop.Save();
            store.Values["fourberievillainy"] = villainy;
            GameLoop.Load(store);
        }

        protected static int Villainy => (int)GameLoop.Save().Values["fourberievillainy"];
    }
}
