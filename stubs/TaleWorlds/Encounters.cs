// Stand-in of Mount & Blade II: Bannerlord's API (TaleWorlds.CampaignSystem: encounters, battles, missions, screens,
// relations and actions), written from the Fourberie module's calls: plain in-memory state, not the game's code.
using System;
using TaleWorlds.CampaignSystem.AgentOrigins;
using TaleWorlds.CampaignSystem.MapEvents;
using TaleWorlds.CampaignSystem.SandBox.GauntletUI;
using TaleWorlds.Core;

namespace TaleWorlds.CampaignSystem.MapEvents
{
    public class MapEvent
    {
        public MapEvent(PartyBase attackerParty, PartyBase defenderParty)
        {
            AttackerParty = attackerParty;
            DefenderParty = defenderParty;
        }

        public PartyBase AttackerParty { get; }
        public PartyBase DefenderParty { get; }
        public BattleSideEnum WinningSide { get; set; }
        public BattleSideEnum PlayerSide => AttackerParty == PartyBase.MainParty ? BattleSideEnum.Attacker : BattleSideEnum.Defender;
    }
}

namespace TaleWorlds.CampaignSystem
{
    public class LocationEncounter
    {
        public bool IsInsideOfASettlement { get; set; }
    }

    public class PlayerEncounter
    {
        private PartyBase _attacker;
        private PartyBase _defender;
        private MapEvent _battle;
        private readonly LocationEncounter _locationEncounter = new LocationEncounter();

        public static PlayerEncounter Current => Campaign.Current.Encounter;
        public static LocationEncounter LocationEncounter => Current._locationEncounter;
        public static MapEvent Battle => Current?._battle;

        public bool ForceAlleyFight { get; set; }

        public static void LeaveSettlement() => MobileParty.MainParty.CurrentSettlement = null;

        // Ends the encounter; forcing the player out puts the main party back on the map.
        public static void Finish(bool forcePlayerOutFromSettlement = true)
        {
            Campaign.Current.Encounter = null;
            if (forcePlayerOutFromSettlement)
            {
                MobileParty.MainParty.CurrentSettlement = null;
                Campaign.Current.CurrentMenu = null;
            }
        }

        public static void RestartPlayerEncounter(PartyBase defenderParty, PartyBase attackerParty, bool forcePlayerOutFromSettlement = true)
            => Campaign.Current.Encounter = new PlayerEncounter { _defender = defenderParty, _attacker = attackerParty };

        public static void StartBattle() => Current._battle = new MapEvent(Current._attacker, Current._defender);

        public void FinalizeBattle() => _battle = null;
    }

    public static class EncounterManager
    {
        public static void StartSettlementEncounter(MobileParty attackerParty, Settlement settlement)
        {
            attackerParty.CurrentSettlement = settlement;
            Campaign.Current.Encounter = new PlayerEncounter();
        }
    }

    public static class CampaignMission
    {
        /// <summary>
        /// This only records the fight, and no mission scene opens, unlike the game, which loads
        /// the alley scene.
        /// </summary>
        public static void OpenAlleyFightMission(string scene, int upgradeLevel) => Campaign.Current.Fight = new AlleyFight(scene, upgradeLevel);
    }

    public static class InventoryManager
    {
        /// <summary>
        /// This only records the screen, while the game opens its inventory interface.
        /// </summary>
        public static void OpenScreenAsStash(ItemRoster stash) => Campaign.Current.Screen = new OpenScreen(stash, MobileParty.MainParty.ItemRoster);
    }

    public static class PartyScreenManager
    {
        public static void OpenScreenAsManageTroops(MobileParty leftParty) => Campaign.Current.Screen = new OpenScreen(leftParty.MemberRoster, PartyBase.MainParty.MemberRoster);

        public static void OpenScreenAsManagePrisoners() => Campaign.Current.Screen = new OpenScreen(Settlement.CurrentSettlement.Party.PrisonRoster, PartyBase.MainParty.PrisonRoster);
    }

    public class CharacterRelationManager
    {
        public static int GetHeroRelation(Hero hero1, Hero hero2) => Campaign.Current.Relations.TryGetValue(Key(hero1, hero2), out int relation) ? relation : 0;

        public static void SetHeroRelation(Hero hero1, Hero hero2, int value)
        {
            Campaign.Current.Relations[Key(hero1, hero2)] = value;
            Campaign.Current.Relations[Key(hero2, hero1)] = value;
        }

        private static Tuple<Hero, Hero> Key(Hero hero1, Hero hero2) => Tuple.Create(hero1, hero2);
    }
}

namespace TaleWorlds.CampaignSystem.Actions
{
    public static class ChangeRelationAction
    {
        /// <summary>
        /// This neither clamps the sum nor touches relatives or notifications; the game keeps
        /// relations within -100 to 100.
        /// </summary>
        public static void ApplyPlayerRelation(Hero gainedRelationWith, int relation, bool affectRelatives = true, bool showQuickNotification = true)
            => CharacterRelationManager.SetHeroRelation(Hero.MainHero, gainedRelationWith, CharacterRelationManager.GetHeroRelation(Hero.MainHero, gainedRelationWith) + relation);
    }

    public static class ChangeCrimeRatingAction
    {
        public static void Apply(IFaction faction, float deltaCrimeRating, bool showNotification = true) => faction.MainHeroCrimeRating += deltaCrimeRating;
    }

    public static class EnterSettlementAction
    {
        public static void ApplyForParty(MobileParty mobileParty, Settlement settlement)
        {
            mobileParty.CurrentSettlement = settlement;
            CampaignEvents.SettlementEntered.Invoke(mobileParty, settlement, null);
        }

        public static void ApplyForCharacterOnly(Hero hero, Settlement settlement)
        {
            hero.PartyBelongedTo = null;
            settlement.HeroesWithoutParty.Add(hero);
        }
    }
}
