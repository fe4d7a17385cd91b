/*
 * Plays each scheme from start to payout through the menus: starting it, travelling or waiting,
 * fighting and collecting. Each test checks gold, villainy, party sizes, settlement figures and
 * the weapon in the civilian slot, which shows the disguise during a fight and the player's own
 * fine_dagger after it. Where the scheme's outcome is random (plot, foodstock sabotage), the test
 * asserts whichever branch the menu shows. The last test saves, plays on and loads both saves to
 * see that villainy, cooldowns and targets come back.
 */
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Conversation;
using TaleWorlds.CampaignSystem.GameState;
using TaleWorlds.Core;
using Xunit;

namespace Fourberie.Tests
{
    public class SchemeTests : Play
    {
        private Settlement Pravend => Place("pravend");

        /// <summary>
        /// Disguises are read here: militia_spear, peasant_hammer_2_t1 or guard_sword during a
        /// fight, fine_dagger outside one.
        /// </summary>
        private string Weapon => Player.CivilianEquipment[EquipmentIndex.Weapon0].Item.StringId;

        /// <summary>
        /// Accepting the gate inquiry gets the party inside ("town" menu, as J15 shows) before the
        /// Fourberie menu opens.
        /// </summary>
        private void EnterPravend()
        {
            Go("pravend");
            Answer(true);
            Option("Fourberie");
        }

        [Fact]
        public void J4_hideout_deal_recruits_and_heals()
        {
            Go("hideout_forest_1");
            Option("Fourberie");
            Option("Make a villainy deal");
            // 60 of the party's 61 prisoners are handed over, leaving 1, and earn 12 villainy
            // points.
            Game.Screen.Give("looter", 60);
            Option("Yeah");
            Assert.Equal(12, Villainy);
            Assert.Equal("You got 12 points", LastMessage);
            Assert.Equal(1, MobileParty.MainParty.PrisonRoster.TotalManCount);

            Option("Recruit 5 bandits");
            Answer(true);
            // Sorted so the two offered bandit kinds compare regardless of roster order.
            Assert.Equal(new[] { "forest_bandit", "sea_raider" }, Game.Screen.OtherTroops.GetTroopRoster().Select(t => t.Character.StringId).OrderBy(id => id));
            Game.Screen.Take("forest_bandit", 5);
            Option("Yeah");
            Assert.Equal("hideout_fourberie", Menu);
            // Five recruits join the 14 men: 14 + 5 = 19.
            Assert.Equal(19, MobileParty.MainParty.MemberRoster.TotalManCount);

            Option("Heal your wounds");
            Answer(true);
            Assert.Equal(Player.MaxHitPoints, Player.HitPoints);
            // Healing costs 12 − 9 = 3 villainy and restores full hit points.
            Assert.Equal(9, Villainy);
        }

        [Fact]
        public void J7_extortion_in_the_tracked_village_in_militia_disguise()
        {
            int gold = Player.Gold;
            Go("epicrotea");
            Option("Fourberie");
            Option("Notable extortion");
            Assert.Contains("Ethirea", Inquiries.Pending.Text);
            Answer(true);
            Assert.Contains(Place("ethirea"), Game.VisualTrackerManager.TrackedObjects);
            // While Ethirea is tracked, the option stays shown but disabled with this reason.
            Assert.Equal("You have to go to Ethirea and give locals a lesson.", Disabled("Notable extortion"));

            Go("ethirea");
            Option("Meet the local notables");
            Answer(true);
            // GameLoop.Wait ticks the wait menu hourly and returns early once its progress reaches
            // 1, so 24 hours is an upper bound.
            Wait(24);
            Option("Great!");
            Assert.Equal("militia_spear", Weapon);
            // Nine men go into the fight; after the win the party is back at 14.
            Assert.Equal(9, MobileParty.MainParty.MemberRoster.TotalManCount);
            Fight(true);
            Option("Sure");
            // Payout is 3000 + 300 gold and 3 villainy from 0. The tracker is cleared and the
            // party leaves the village.
            Assert.Equal(gold + 3000 + 300, Player.Gold);
            Assert.Equal(3, Villainy);
            Assert.Equal("fine_dagger", Weapon);
            Assert.Equal(14, MobileParty.MainParty.MemberRoster.TotalManCount);
            Assert.Empty(Game.VisualTrackerManager.TrackedObjects);
            Assert.Null(Settlement.CurrentSettlement);
        }

        private void RobInMyzea()
        {
            Go("epicrotea");
            Option("Fourberie");
            Option("Robbery");
            Assert.Contains("Myzea", Inquiries.Pending.Text);
            Answer(true);
            Go("myzea");
            Option("Go to the back streets");
            Option("Meet your contact");
            // Four hours at most, as with any wait menu.
            Wait(4);
            Option("Attack!");
        }

        [Fact]
        public void J8_robbery_in_the_named_town_opens_the_big_chest()
        {
            int gold = Player.Gold;
            RobInMyzea();
            Assert.Equal("peasant_hammer_2_t1", Weapon);
            Fight(true);
            Option("Great!");
            Answer(true);
            Assert.Equal("jewelled_crown", Game.Screen.OtherItems.Single().EquipmentElement.Item.StringId);
            // Gold rises by 1000 + 3000 / 10 = 1300 while the chest screen offers only the
            // jewelled_crown.
            Assert.Equal(gold + 1000 + 3000 / 10, Player.Gold);
            Assert.Equal(3, Villainy);
            Assert.Equal("fine_dagger", Weapon);
            Assert.Equal("town", Menu);
        }

        [Fact]
        public void J8_lost_robbery_costs_4000()
        {
            int gold = Player.Gold;
            RobInMyzea();
            Fight(false);
            Option("Damn it!");
            // A lost robbery takes 4000 gold and ends outside the town.
            Assert.Equal(gold - 4000, Player.Gold);
            Assert.Null(Settlement.CurrentSettlement);
        }

        private void ScandalInPravend()
        {
            // Villainy 5 is what the scandal spends: it ends at 0 after a win.
            SetVillainy(5);
            EnterPravend();
            Option("Scheme a scandal");
            Answer(true);
            Answer(false);
            Wait(3);
            Option("Fight!");
        }

        [Fact]
        public void J11_scandal_in_an_enemy_town_empties_the_owner_influence()
        {
            int gold = Player.Gold;
            ScandalInPravend();
            Assert.Equal("guard_sword", Weapon);
            Fight(true);
            Option("Nice");
            Assert.Equal(gold + 5000, Player.Gold);
            Assert.Equal(0, Villainy);
            // A win pays 5000 gold and sets the owner clan's influence to 0, then the party leaves
            // the town.
            Assert.Equal(0f, Pravend.OwnerClan.Influence);
            Assert.Null(Settlement.CurrentSettlement);
        }

        [Fact]
        public void J11_lost_scandal_angers_the_owner()
        {
            ScandalInPravend();
            Fight(false);
            // Losing leads to the captivity menu, a relation of −15 with the owner clan's leader,
            // and the player's own weapon back.
            Assert.Equal("menu_captivity_castle_taken_prisoner", Menu);
            Assert.Equal(-15, CharacterRelationManager.GetHeroRelation(Player, Pravend.OwnerClan.Leader));
            Assert.Equal("fine_dagger", Weapon);
        }

        [Fact]
        public void J11_guards_of_another_culture_still_give_back_your_outfit()
        {
            // Only vlandian_veteran's level changes before the scandal; the guard disguise and its
            // return after a win must be unaffected.
            CharacterObject.Find("vlandian_veteran").Level = 27;
            ScandalInPravend();
            Assert.Equal("guard_sword", Weapon);
            Fight(true);
            Assert.Equal("fine_dagger", Weapon);
        }

        [Fact]
        public void J12_plot_shakes_the_town_and_the_riot_pays_its_survivors()
        {
            int gold = Player.Gold;
            SetVillainy(5);
            EnterPravend();
            Option("Arrange a plot");
            Answer(true);
            Wait(13);
            // The plot's outcome is random; on failure only the crime rating of 20 is checked.
            if (Menu == "town_plotfailed")
            {
                Assert.Equal(20f, Pravend.MapFaction.MainHeroCrimeRating);
                return;
            }
            // A successful plot leaves loyalty −5, security 10, militia 140 and a garrison of 40
            // men.
            Assert.Equal(-5f, Pravend.Town.Loyalty);
            Assert.Equal(10f, Pravend.Town.Security);
            Assert.Equal(140f, Pravend.Militia);
            Assert.Equal(40, Pravend.Town.GarrisonParty.MemberRoster.TotalManCount);
            Option("Time to go...");
            Answer(true);
            // 31 healthy men go into the riot.
            Assert.Equal(31, MobileParty.MainParty.MemberRoster.TotalHealthyCount);
            Fight(true);
            // The riot pays 456 for each of 30 survivors, 13680 gold, and the party is back at 14
            // afterwards.
            Assert.Equal(gold + 456 * 30, Player.Gold);
            Assert.Equal(14, MobileParty.MainParty.MemberRoster.TotalManCount);
            Assert.Equal("town_plotfailed2", Menu);
        }

        [Fact]
        public void J13_foodstock_sabotage_outside_an_enemy_town()
        {
            SetVillainy(5);
            Go("pravend");
            // Declining the gate help keeps the party outside, where the sabotage option is
            // offered.
            Answer(false);
            Assert.Equal("town_outside", Menu);
            Option("Foodstock sabotage");
            Answer(true);
            Wait(13);
            if (Menu == "town_sabotagesuccess")
                Assert.Equal(0f, Pravend.Town.FoodStocks);
            else
                Assert.Equal(20f, Pravend.MapFaction.MainHeroCrimeRating);
            Assert.Equal(0, Villainy);
        }

        [Fact]
        public void J13_poisoned_water_in_a_town_without_garrison()
        {
            // Roguery 300 and no garrison, so this test expects success every time: militia 40 and
            // prosperity 4500.
            Player.Skills[DefaultSkills.Roguery] = 300;
            Pravend.Town.GarrisonParty = null;
            SetVillainy(15);
            Go("pravend");
            Answer(false);
            Option("Poison the water");
            Answer(true);
            Wait(13);
            Assert.Equal("town_sabotagesuccess", Menu);
            Assert.Equal(40f, Pravend.Militia);
            Assert.Equal(4500f, Pravend.Prosperity);
        }

        [Fact]
        public void J14_camp_near_an_enemy_village_sabotages_its_town_and_sends_raiders()
        {
            SetVillainy(10);
            Go("hertogea");
            Option("Go to your camp");
            Option("Foodstock sabotage");
            Answer(true);
            Wait(5);
            if (Menu == "castle_sabotagesuccess")
                Assert.Equal(0f, Pravend.Town.FoodStocks);
            else
                Assert.Equal("castle_sabotagefailed", Menu);
            // The option that leaves the result menu differs between the two outcomes.
            Option(Menu == "castle_sabotagesuccess" ? "Back to previous" : "Damn it!");

            Option("Send raiders");
            Answer(true);
            // Exactly one party must head for Hertogea: looters from hideout_forest_1 with 31 to
            // 36 men.
            MobileParty raiders = Game.MobileParties.Single(p => p.TargetSettlement == Place("hertogea"));
            Assert.Equal("looters", raiders.ActualClan.StringId);
            Assert.Equal(Place("hideout_forest_1"), raiders.HomeSettlement);
            Assert.InRange(raiders.MemberRoster.TotalManCount, 31, 36);
            Assert.Null(Settlement.CurrentSettlement);
            Go("hertogea");
            Option("Go to your camp");
            // Once raiders were sent, the option shows disabled on the next visit.
            Assert.Equal("Not really", Disabled("Send raiders"));
        }

        [Fact]
        public void J15_gang_helps_at_the_gate_of_an_enemy_town_or_where_crime_is_high()
        {
            Go("pravend");
            // Pravend's faction is at war with the player's, so the gate inquiry appears;
            // accepting gets the party inside.
            Assert.Equal("Relation is important", Inquiry);
            Answer(true);
            Assert.Equal("town", Menu);
            Assert.True(PlayerEncounter.LocationEncounter.IsInsideOfASettlement);

            // A crime rating of 31 in Epicrotea's faction raises the same inquiry at a town not at
            // war.
            Place("epicrotea").MapFaction.MainHeroCrimeRating = 31f;
            Go("epicrotea");
            Assert.Equal("Relation is important", Inquiry);
        }

        [Fact]
        public void J16_save_and_load_keep_villainy_cooldowns_taken_towns_and_targets()
        {
            SetVillainy(12);
            // Snapshot with villainy 12 before any scheme is started; the after-snapshot holds
            // three targets and a scam cooldown.
            var before = GameLoop.Save();
            Go("epicrotea");
            Option("Fourberie");
            Option("Notable extortion");
            Answer(true);
            Option("Robbery");
            Answer(true);
            Option("Take over the gangs");
            Answer(true);
            Wait(24);
            Option("A partnership");
            Option("Scam");
            Wait(3);
            int villainy = Villainy;
            var after = GameLoop.Save();

            // Loading the earlier save clears every target and cooldown and restores villainy 12.
            GameLoop.Load(before);
            Go("epicrotea");
            Option("Fourberie");
            Assert.Equal(12, Villainy);
            Assert.Null(Disabled("Scam"));
            Assert.Null(Disabled("Notable extortion"));
            Assert.Null(Disabled("Robbery"));

            GameLoop.Load(after);
            Assert.Equal(villainy, Villainy);
            Assert.Equal("You must wait 5 day(s).", Disabled("Scam"));
            Assert.Equal("You have to go to Ethirea and give locals a lesson.", Disabled("Notable extortion"));
            Assert.Equal("Go to Myzea and meet your contact around the backstreets.", Disabled("Robbery"));
            // 168 hours cross seven day boundaries, one of which falls on a multiple of seven
            // days, so the weekly tick runs at least once and its "Earned" message appears.
            Wait(7 * 24);
            Assert.Contains(InformationManager.Messages, m => m.StartsWith("Earned"));
        }
    }
}
