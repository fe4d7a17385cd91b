/*
 * Loads the module from the SubModule XML, starts it against a built campaign and checks that it
 * registers one behaviour plus the town "Fourberie" option and menu, then checks that a
 * non-campaign game gets none.
 */
using Host;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.GameState;
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;
using Xunit;

namespace Fourberie.Tests
{
    public class StartTests
    {
        [Fact]
        public void J1_module_from_SubModule_xml_adds_its_behaviour_and_menus_only_in_a_campaign()
        {
            MBSubModuleBase module = MBSubModuleBase.Load(World.SubModuleXml());
            Campaign campaign = World.Build();
            CampaignGameStarter starter = GameLoop.Start(module, campaign);
            Assert.Single(starter.Behaviors);
            Assert.Contains(campaign.MenuOptions["town"], o => o.Text == "Fourberie");
            Assert.True(campaign.Menus.ContainsKey("town_fourberie"));

            // The same module started with a plain GameType must register no behaviours, which is
            // what makes the additions campaign-only.
            Assert.Empty(GameLoop.Start(module, new GameType()).Behaviors);
        }
    }
}
