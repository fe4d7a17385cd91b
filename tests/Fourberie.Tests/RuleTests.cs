/*
 * Checks the module's refusals. Each test drives a scheme or a gate entry to the point where it
 * should be turned down, reads the outcome from the pending inquiry or the menu, and asserts that
 * hit points, gold, rosters, villainy or the screen are left as they were.
 */
using TaleWorlds.CampaignSystem;
using Xunit;

namespace Fourberie.Tests
{
    public class RuleTests : Play
    {
        [Fact]
        public void Too_little_villainy_is_refused()
        {
            int hitPoints = Player.HitPoints;
            Go("epicrotea");
            Option("Go to the back streets");
            Option("Heal your wounds");
            Assert.Equal("Be more villain", Inquiry);
            Answer(true);
            Assert.Equal(hitPoints, Player.HitPoints);
            Assert.Null(Game.Screen);
        }

        [Fact]
        public void Taking_more_recruits_than_the_deal_gives_them_back_and_reopens_the_screen()
        {
            SetVillainy(2);
            Go("epicrotea");
            Option("Go to the back streets");
            Option("Recruit 5 minor");
            Answer(true);
            Game.Screen.Take("eleftheroi_tier_2", 5);
            Game.Screen.Take("legion_of_the_betrayed_tier_2", 1);
            Option("Yeah");
            Assert.Equal("Not really", Inquiry);
            Assert.Equal(14, MobileParty.MainParty.MemberRoster.TotalManCount);
            // Six troops were taken against a deal of five, so after "Yeah" all of them go back.
            // The main party is at 14 again, the other side of the still open screen at 10, and
            // the deal's menu shows again.
            Assert.Equal(10, Game.Screen.OtherTroops.TotalManCount);
            Assert.Equal("town_fourberie2", Menu);
        }

        [Theory]
        [InlineData(4, 0, "You need minimum 5 prisoners to start a deal. Nobles are not accepted.")]
        [InlineData(10, 1, "Noble prisoners are not accepted.")]
        public void A_deal_of_fewer_than_five_prisoners_or_with_a_noble_gives_them_back(int looters, int nobles, string refusal)
        {
            Go("hideout_forest_1");
            Option("Fourberie");
            Option("Make a villainy deal");
            Game.Screen.Give("looter", looters);
            // With nobles at 0 nothing moves, since Move only shifts a positive count. The first
            // case gives 4 looters, the second 10 looters and one lord.
            Game.Screen.Give("lord_vlandia_2", nobles);
            Option("Yeah");
            Assert.Equal(refusal, TaleWorlds.CampaignSystem.Conversation.Inquiries.Pending.Text);
            // All 61 prisoners are back with the party and no villainy was earned.
            Assert.Equal(61, MobileParty.MainParty.PrisonRoster.TotalManCount);
            Assert.Equal(0, Villainy);
        }

        [Fact]
        public void Heist_help_is_refused_without_the_gold()
        {
            Player.Gold = 100;
            Go("epicrotea");
            Option("Fourberie");
            Option("Grand heist");
            Answer(true);
            // Both inquiries are accepted, yet gold stays at 100 and the menu returns to
            // town_fourberie.
            Answer(true);
            Assert.Equal("Not enough money", Inquiry);
            Assert.Equal("town_fourberie", Menu);
            Assert.Equal(100, Player.Gold);
        }

        [Fact]
        public void No_help_at_the_gate_without_relation()
        {
            // With a relation of 10 set to Pravend's first notable, entering raises no inquiry and
            // the party stays outside. In SchemeTests, where no relation is set, the same entry
            // asks "Relation is important".
            CharacterRelationManager.SetHeroRelation(Player, Place("pravend").Notables[0], 10);
            Go("pravend");
            Assert.Null(Inquiry);
            Assert.Equal("town_outside", Menu);
        }
    }
}
