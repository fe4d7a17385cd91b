/*
 * Drives the Fourberie town schemes through the Play harness. Each test enters a town, picks menu
 * options, answers inquiries, advances hours and resolves fights. It then asserts the resulting
 * gold, relations, crime rating, security, party size and villainy, along with the cooldown reason
 * shown on the scheme's disabled option. Epicrotea hosts most schemes, while myzea is used for the
 * relation, loyalty and missing-gang-leader cases.
 */
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Conversation;
using TaleWorlds.CampaignSystem.GameState;
using TaleWorlds.Core;
using Xunit;

namespace Fourberie.Tests
{
    public class TownTests : Play
    {
        /// <summary>
        /// Expression-bodied, so Place runs on every access and assertions made after an action
        /// read it again rather than using a cached settlement.
        /// </summary>
        private Settlement Epicrotea => Place("epicrotea");

        /// <summary>
        /// Defaults to Epicrotea; tests call this again after being thrown out of the settlement so
        /// they can read an option's cooldown reason.
        /// </summary>
        private void OpenFourberie(string town = "epicrotea")
        {
            Go(town);
            Option("Fourberie");
        }

        [Fact]
        public void J2_fourberie_menu_shows_its_schemes_with_reasons_and_goes_back()
        {
            OpenFourberie();
            Assert.Equal("Choose a fourberie.", Game.CurrentMenu.Text);
            // A scheme that cannot be used shows its reason text, while a null reason is asserted
            // for options expected to be selectable.
            Assert.Equal("Only available in enemy towns.", Disabled("Scheme a scandal"));
            Assert.Null(Disabled("Scam"));
            Option("Back to town center");
            Assert.Equal("town", Menu);

            OpenFourberie("myzea");
            // In myzea the tribute is blocked by relation with the gang leader and the plot by
            // loyalty, each with its own reason string.
            Assert.Equal("You need a relation of 8+ with Tolgus the Fence.", Disabled("Forced tribute"));
            Assert.Equal("Loyalty of the town must be below or equal to 45", Disabled("Arrange a plot"));
            Option("Leave");
            // "Leave" exits the settlement entirely, unlike "Back to town center", which returned
            // to the "town" menu.
            Assert.Null(Settlement.CurrentSettlement);

            // With no gang leader left, "Forced tribute" is hidden rather than disabled, while
            // "Scam" stays available.
            Place("myzea").Notables.RemoveAll(notable => notable.IsGangLeader);
            OpenFourberie("myzea");
            Assert.DoesNotContain(GameLoop.VisibleOptions(), o => o.Item1.Text == "Forced tribute");
            Assert.Null(Disabled("Scam"));
        }

        [Fact]
        public void J3_back_streets_reveal_fortune_heal_and_recruit()
        {
            SetVillainy(14);
            Go("epicrotea");
            Option("Go to the back streets");
            Option("Reveal your good fortune");
            Answer(true);
            Assert.Equal("silver_chalice", Game.Screen.OtherItems.Single().EquipmentElement.Item.StringId);
            Game.Screen.Take("silver_chalice", 1);
            Assert.Contains(MobileParty.MainParty.ItemRoster, e => e.EquipmentElement.Item.StringId == "silver_chalice");

            Option("Heal your wounds");
            Answer(true);
            Assert.Equal(Player.MaxHitPoints, Player.HitPoints);

            Option("Recruit 5 minor");
            Answer(true);
            Assert.Equal(10, Game.Screen.OtherTroops.TotalManCount);
            Game.Screen.Take("eleftheroi_tier_2", 5);
            Option("Yeah");
            Assert.Equal("town_backstreet", Menu);
            Assert.Equal(5, MobileParty.MainParty.MemberRoster.GetTroopRoster().Single(t => t.Character.StringId == "eleftheroi_tier_2").Number);
            Assert.Equal(14, MobileParty.MainParty.MemberRoster.TotalManCount - 5);
            Assert.Equal(0, Villainy);
        }

        [Fact]
        public void J5_scam_pays_or_throws_out_then_waits_five_days()
        {
            int gold = Player.Gold, hitPoints = Player.HitPoints;
            Hero gangLeader = Epicrotea.Notables[0];
            OpenFourberie();
            Option("Scam");
            Assert.Equal("town_scam_wait", Menu);
            Wait(3);
            // Either result menu can follow the three-hour wait, so the test accepts both and
            // checks the matching outcome for each.
            if (Menu == "town_scamsuccess")
            {
                // Success nets 523 - 4000/100 = 483 gold, together with +1 villainy and three
                // points of crime.
                Assert.Equal(gold + 523 - 4000 / 100, Player.Gold);
                Assert.Equal(1, Villainy);
                Assert.Equal(3f, Epicrotea.MapFaction.MainHeroCrimeRating);
                Assert.Equal(41, CharacterRelationManager.GetHeroRelation(Player, gangLeader));
                Assert.Equal(49f, Epicrotea.Town.Security);
                Option("Back to previous");
            }
            else
            {
                Assert.Equal("town_scamfailed", Menu);
                // Failure costs half of 483, which is 241 by integer division, doubles the crime
                // to 6 and cuts hit points to a third, also by integer division.
                Assert.Equal(gold - (523 - 4000 / 100) / 2, Player.Gold);
                Assert.Equal(6f, Epicrotea.MapFaction.MainHeroCrimeRating);
                Assert.Equal(hitPoints / 3, Player.HitPoints);
                Option("Ouch...");
                Assert.Null(Settlement.CurrentSettlement);
                // Failure throws the player out of the town, so the menu is reopened to read the
                // five-day cooldown.
                OpenFourberie();
            }
            Assert.Equal("You must wait 5 day(s).", Disabled("Scam"));
        }

        [Fact]
        public void J6_forced_tribute_fight_pays_by_wall_level_or_takes_you_prisoner()
        {
            int gold = Player.Gold;
            OpenFourberie();
            Option("Forced tribute");
            Answer(true);
            // Declining the second prompt leaves the player alone: the main party has 1 member
            // against 2 attackers.
            Answer(false);
            Wait(3);
            Option("Attack!");
            Assert.Equal(2, PlayerEncounter.Battle.AttackerParty.MemberRoster.TotalManCount);
            Assert.Equal(1, MobileParty.MainParty.MemberRoster.TotalManCount);
            Fight(true);
            Option("Nice");
            // The payout scales with the walls; for example, WallLevel 2 gives 500 + 1000 = 1500
            // gold.
            Assert.Equal(gold + 500 + 500 * Epicrotea.Town.WallLevel, Player.Gold);
            Assert.Equal(2, Villainy);
            Assert.Equal(42, CharacterRelationManager.GetHeroRelation(Player, Epicrotea.Notables[0]));
            Assert.Equal(-2, CharacterRelationManager.GetHeroRelation(Player, Epicrotea.Notables[2]));
            Assert.Equal(7f, Epicrotea.MapFaction.MainHeroCrimeRating);
            // The roster is back to 14 after the fight, as it is after a lost fight in the next
            // test.
            Assert.Equal(14, MobileParty.MainParty.MemberRoster.TotalManCount);
            Assert.Equal("You must wait 15 day(s).", Disabled("Forced tribute"));
        }

        [Fact]
        public void J6_lost_tribute_fight_takes_you_prisoner()
        {
            OpenFourberie();
            Option("Forced tribute");
            Answer(true);
            Answer(true);
            Wait(3);
            Option("Attack!");
            // Accepting the second prompt here gives a main party of 1 + WallLevel at the attack,
            // compared with 1 when declining.
            Assert.Equal(1 + Epicrotea.Town.WallLevel, MobileParty.MainParty.MemberRoster.TotalManCount);
            Fight(false);
            Assert.Equal("menu_captivity_castle_taken_prisoner", Menu);
            Assert.Equal(20f, Epicrotea.MapFaction.MainHeroCrimeRating);
            Assert.Equal(14, MobileParty.MainParty.MemberRoster.TotalManCount);
        }

        [Fact]
        public void J9_grand_heist_at_night_pays_the_profit_and_waits_thirty_days()
        {
            int gold = Player.Gold;
            // max(1000 + 4000, 16000 - 50 * 7) = max(5000, 15650) = 15650.
            int profit = System.Math.Max(1000 + 4000, 16000 - 50 * 7);
            OpenFourberie();
            Option("Grand heist");
            Answer(true);
            Assert.Contains("15000 denars", Inquiries.Pending.Text);
            Answer(false);
            Wait(24);
            Assert.Equal("town_carambushattack", Menu);
            // The 24-hour wait ends with the ambush menu at hour 23 of the day.
            Assert.Equal(23, CampaignTime.Now.GetHourOfDay);
            Option("Attack!");
            // Without paid help the party holds WallLevel + 2 members; for example, 4 at WallLevel
            // 2.
            Assert.Equal(Epicrotea.Town.WallLevel + 2, MobileParty.MainParty.MemberRoster.TotalManCount);
            Fight(true);
            Option("Leave");
            Assert.Equal(gold + profit, Player.Gold);
            Assert.Equal(45f, Epicrotea.Town.Security);
            Assert.Equal(14, MobileParty.MainParty.MemberRoster.TotalManCount);
            Assert.Equal(4, Villainy);
            Assert.Equal("You must wait 30 day(s).", Disabled("Grand heist"));
        }

        [Fact]
        public void J9_paid_help_costs_half_the_estimate_and_a_lost_heist_takes_you_prisoner()
        {
            int gold = Player.Gold;
            OpenFourberie();
            Option("Grand heist");
            Answer(true);
            Answer(true);
            // The inquiry quoted an estimate of 15000 denars, so paid help takes 7500.
            Assert.Equal(gold - 15000 / 2, Player.Gold);
            Wait(24);
            Option("Attack!");
            // Paid help gives 2 * (WallLevel + 1) + 1 members, which is 7 at WallLevel 2, against
            // 4 without it.
            Assert.Equal(2 * (Epicrotea.Town.WallLevel + 1) + 1, MobileParty.MainParty.MemberRoster.TotalManCount);
            Fight(false);
            Assert.Equal("menu_captivity_castle_taken_prisoner", Menu);
            Assert.Equal(20f, Epicrotea.MapFaction.MainHeroCrimeRating);
        }

        [Fact]
        public void J10_gang_takeover_leaves_a_companion_and_pays_a_weekly_partnership()
        {
            // Single throws unless the roster holds exactly one hero other than the player, so the
            // test relies on one companion.
            Hero companion = MobileParty.MainParty.MemberRoster.GetTroopRoster().Single(t => t.Character.IsHero && !t.Character.IsPlayerCharacter).Character.HeroObject;
            OpenFourberie();
            Option("Take over the gangs");
            Answer(true);
            Wait(24);
            // The takeover choice appears at hour 2, after the 24-hour wait.
            Assert.Equal(2, CampaignTime.Now.GetHourOfDay);
            Option("A partnership");
            Assert.Contains(companion, Epicrotea.HeroesWithoutParty);
            Assert.Equal("You must wait 50 day(s).", Disabled("Take over the gangs"));
            int gold = Player.Gold;
            Wait(7 * 24);
            // The weekly partnership pay uses the companion's Roguery; for example, Roguery 60
            // would give (40 + 60 + 100) * 7 = 1400.
            int pay = (4000 / 100 + companion.GetSkillValue(DefaultSkills.Roguery) + 100) * 7;
            Assert.Equal(gold + pay, Player.Gold);
            // The same amount is reported in an information message that names the town.
            Assert.Contains($"Earned {pay} denars from your partnership in Epicrotea", InformationManager.Messages);
            Assert.Equal(5, Villainy);
        }

        [Fact]
        public void J10_tribute_town_left_without_a_companion_is_lost()
        {
            Hero companion = MobileParty.MainParty.MemberRoster.GetTroopRoster().Single(t => t.Character.IsHero && !t.Character.IsPlayerCharacter).Character.HeroObject;
            OpenFourberie();
            Option("Take over the gangs");
            Answer(true);
            Wait(24);
            Option("Only money matters");
            int gold = Player.Gold;
            Wait(7 * 24);
            // "Only money matters" pays with fixed figures instead of the companion's skill: (40 +
            // 60 + 50) * 14 = 2100 a week.
            Assert.Equal(gold + (4000 / 100 + 60 + 50) * 14, Player.Gold);
            Epicrotea.HeroesWithoutParty.Remove(companion);
            // With the companion taken out of the town, five weeks pass before the loss message is
            // asserted.
            Wait(5 * 7 * 24);
            Assert.Contains("You have left Epicrotea without a companion for a too long time and lost your right for tribute", InformationManager.Messages);
            gold = Player.Gold;
            // Putting the companion back does not restore the tribute: a further week leaves gold
            // unchanged.
            Epicrotea.HeroesWithoutParty.Add(companion);
            Wait(7 * 24);
            Assert.Equal(gold, Player.Gold);
        }
    }
}
