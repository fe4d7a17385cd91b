/*
 * Adds villainy-based backstreet services and a gang escort into hostile towns to a Bannerlord
 * campaign. RegisterEvents hooks session launch, which builds every menu, plus daily and weekly
 * ticks and settlement entry. Each backstreet option checks the _villainy counter, asks for
 * confirmation and then spends points. Recruiting is spread over several steps that share state:
 * an option fills _recruitparty, _limitrecruit and a culture, recruitminor stocks that party and
 * records the starting head count in _recruitck, and the "town_fourberie2" confirm option compares
 * against that count before it lets the new troops stand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using Helpers;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.Overlay;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.ObjectSystem;
using TaleWorlds.SaveSystem;
using Path = System.IO.Path;
using System.Runtime.InteropServices;
using TaleWorlds.CampaignSystem.LogEntries;

namespace Fourberie
{
    partial class FourberieBehavior : CampaignBehaviorBase
    {
        private CampaignTime _startTime;
        [SaveableFieldAttribute(3922)]
        private bool _isReadyToBeFinalized = false;
        private MobileParty _FourbParty = null;
        private Hero _merchantLeader = null;
        private Hero _gangLeader = null;
        [SaveableFieldAttribute(3923)]
        private bool _getsomehelp = false;
        private float _duration;
        private int _sabotageKind;
        private int _partnerfee;
        [SaveableFieldAttribute(3924)]
        private Equipment _equipbckup;
        [SaveableFieldAttribute(3925)]
        private Equipment _equipbckup2;
        [SaveableFieldAttribute(3927)]
        private Village _extovillage;
        [SaveableFieldAttribute(3928)]
        private int _villainy;
        [SaveableFieldAttribute(3929)]
        private Settlement _robcastle;
        [SaveableFieldAttribute(3930)]
        private bool _processchck;
        private ItemRoster _stash;
        private ItemRosterElement _fortune;
        private int _limitfortune;
        private int _limitrecruit;
        private int _recruitck;
        private string _recruitcult;
        private MobileParty _recruitparty;
        [SaveableFieldAttribute(3931)]
        private ItemRoster _itemsbckup;
        private int _recruitlvl;
        [SaveableFieldAttribute(3933)]
        private Settlement _targetsab;
        /// <summary>
        /// Worked out again on every settlement entry: true when the log has a player alley attack
        /// at the current settlement, which blocks the gang's entry offer.
        /// </summary>
        private bool _alleyAttacked;

        public override void RegisterEvents()
        {
            // The listeners are non-serialized, so they are not stored in the save and exist only
            // while the behavior is registered.
            CampaignEvents.OnSessionLaunchedEvent.AddNonSerializedListener((object)this, new Action<CampaignGameStarter>(this.AddGameMenusF));
            CampaignEvents.DailyTickEvent.AddNonSerializedListener(this, this.DailyTickF);
            CampaignEvents.WeeklyTickEvent.AddNonSerializedListener(this, this.WeeklyTickF);
            CampaignEvents.SettlementEntered.AddNonSerializedListener(this, OnSettlementEnteredF);
        }

        private void AddGameMenusF(CampaignGameStarter campaignGameStarter)
        {
            this.MenuFourbF(campaignGameStarter);
            this.MenuHideF(campaignGameStarter);
            this.MenuScamF(campaignGameStarter);
            this.MenuTributeF(campaignGameStarter);
            this.MenuExtortionF(campaignGameStarter);
            this.MenuRobF(campaignGameStarter);
            this.MenuCarambushF(campaignGameStarter);
            this.MenuDomiF(campaignGameStarter);
            this.MenuSabotageF(campaignGameStarter);
            this.MenuSabotage2F(campaignGameStarter);
            this.MenuPlotF(campaignGameStarter);
            this.MenuScanF(campaignGameStarter);
        }

        /// <summary>
        /// Offers the main party a way into a town it would otherwise have trouble entering,
        /// through a gang leader it has good relations with. The offer is skipped while
        /// _processchck is true, and also when any alley attack is logged for this town.
        /// </summary>
        private void OnSettlementEnteredF(MobileParty party, Settlement settlement, Hero hero)
        {
            // The catch below is empty, so any exception in here, such as from a null owner clan,
            // ends the handler quietly and no popup appears.
            try
            {
                if (party != null && party.IsMainParty && _processchck == false)
                {
                    // gang's help
                    _alleyAttacked = false;
                    // Every entry in the whole game action log is scanned. The comparison uses
                    // Settlement.CurrentSettlement rather than the settlement parameter.
                    foreach (var item in Campaign.Current.LogEntryHistory.GameActionLogs)
                    {
                        if (item is PlayerAttackAlleyLogEntry)
                        {
                            PlayerAttackAlleyLogEntry temp = (PlayerAttackAlleyLogEntry)item;
                            if (temp.Location == Settlement.CurrentSettlement)
                                _alleyAttacked = true;
                        }
                    }
                    if (_alleyAttacked == false)
                    {
                        // && binds tighter than ||. The test reads: at war, or (a different
                        // faction and a crime rating above 30).
                        if (settlement.OwnerClan.MapFaction.IsAtWarWith(Hero.MainHero.Clan.MapFaction) || settlement.OwnerClan.MapFaction != Hero.MainHero.Clan.MapFaction && settlement.MapFaction.MainHeroCrimeRating > 30f)  // FISNG cannot enter enemy towns, and 30% crime rate is enough to trigger entrance popup
                        {
                            Hero gangpower = GangLeaderPowerInSettlement();
                            int relationlimit = 12;
                            // The effective threshold is 11. A relation of 11 passes, but 10 does
                            // not.
                            bool status = CharacterRelationManager.GetHeroRelation(Hero.MainHero, gangpower) >= (relationlimit - 1); // -1 to count as Lord relation (whose dialog give 13)
                            if (status == true)
                            {
                                InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoGaTr09}Relation is important").ToString(), new TextObject("{=FoCom44}You see some men of the gang lead by your friend {GANGRELA}. They can help you enter the town if you want.").SetTextVariable("GANGRELA", gangpower.Name.ToString()).SetTextVariable("VILLAINY", _villainy.ToString()).ToString(), true, true, new TextObject("{=FoCom02}Yeah").ToString(), new TextObject("{=FoCom03}Nah, I'm good").ToString(), () =>
                                {
                                    // Accepting moves straight into the town menu, which skips the
                                    // normal entry check.
                                    GameMenu.SwitchToMenu("town");
                                    PlayerEncounter.LocationEncounter.IsInsideOfASettlement = true;  // for some reason need to add this in order to see the correct town screen after switching to the town menu
                                }, () => { }), true);
                            }
                        }
                    }
                }
            }
            catch { }
        }

        private void MenuFourbF(CampaignGameStarter campaignGameSystemStarter)
        {
            // Adds a "Fourberie" entry to the town menu, shown when PlayerIsNotOwner allows it. It
            // leads to the empty "town_fourberie" menu registered just below.
            campaignGameSystemStarter.AddGameMenuOption("town", "town_visitfourberie", "{=FoMa01}Fourberie", PlayerIsNotOwner, _ =>
            {
                GameMenu.SwitchToMenu("town_fourberie");
            }, false, 1, false);
            campaignGameSystemStarter.AddGameMenu("town_fourberie", "{=FoMa02}Choose a fourberie.", args => { }, GameOverlays.MenuOverlayType.SettlementWithBoth, GameMenu.MenuFlags.None, null);

            // Costs 10 villainy points and gives one random valuable item from the town's market
            // through a stash screen.
            campaignGameSystemStarter.AddGameMenuOption("town_backstreet", "town_visitfourberie", "{=FoMa03}Reveal your good fortune", TradeCondition, _ =>
            {
                int limitvil = 10;
                if (_villainy < limitvil)
                {
                    InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoCom04}Be more villain").ToString(), new TextObject("{=FoCom05}You need at least {LIMITVIL} in villainy. Current rate is {VILLAINY} points.").SetTextVariable("LIMITVIL", limitvil.ToString()).SetTextVariable("VILLAINY", _villainy.ToString()).ToString(), true, false, new TextObject("{=FoCom01}Okay").ToString(), "", null, null), false);
                }
                else
                {
                    InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoCom06}Lucky day").ToString(), new TextObject("{=FoCom07}Do you want to spend {LIMITVIL} points? You currently have {VILLAINY} in villainy.").SetTextVariable("LIMITVIL", limitvil.ToString()).SetTextVariable("VILLAINY", _villainy.ToString()).ToString(), true, true, new TextObject("{=FoCom02}Yeah").ToString(), new TextObject("{=FoCom03}Nah, I'm good").ToString(), () =>
                    {
                        _villainy -= limitvil;
                        Hero.MainHero.AddSkillXp(DefaultSkills.Roguery, 200f);
                        // The ceiling is the greater of 200,000 and the player's gold. With 50,000
                        // gold the limit is 200,000, and with 350,000 gold it is 350,000.
                        _limitfortune = Math.Max(200000, Hero.MainHero.Gold);
                        _stash = new ItemRoster();
                        // The value bounds are strict, so an item worth exactly 5000 or exactly
                        // the limit is left out.
                        List<ItemRosterElement> valuables = Settlement.CurrentSettlement.ItemRoster.Where(element => element.EquipmentElement.ItemValue > 5000 && element.EquipmentElement.ItemValue < _limitfortune).ToList();
                        // If nothing qualifies, the stash opens empty, but the points and XP have
                        // already been spent. Only the new roster gets the item here, and the
                        // town's roster is not reduced by this code.
                        if (valuables.Count > 0)
                        {
                            _fortune = TaleWorlds.Core.Extensions.GetRandomElement<ItemRosterElement>(valuables);
                            _stash.AddToCounts(_fortune.EquipmentElement.Item, 1);
                        }
                        InventoryManager.OpenScreenAsStash(_stash);
                    }, () => { }), true);
                }
            }, false, 1, false);

            // Costs 2 villainy points and fully heals the main hero.
            campaignGameSystemStarter.AddGameMenuOption("town_backstreet", "town_visitfourberie", "{=FoMa04}Heal your wounds", TradeCondition, _ =>
            {
                int limitvil = 2;
                if (_villainy < limitvil)
                {
                    InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoCom04}Be more villain").ToString(), new TextObject("{=FoCom05}You need at least {LIMITVIL} in villainy. Current rate is {VILLAINY} points.").SetTextVariable("LIMITVIL", limitvil.ToString()).SetTextVariable("VILLAINY", _villainy.ToString()).ToString(), true, false, new TextObject("{=FoCom01}Okay").ToString(), "", null, null), false);
                }
                else
                {
                    InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoCom08}Time to recover").ToString(), new TextObject("{=FoCom07}Do you want to spend {LIMITVIL} points? You currently have {VILLAINY} in villainy.").SetTextVariable("LIMITVIL", limitvil.ToString()).SetTextVariable("VILLAINY", _villainy.ToString()).ToString(), true, true, new TextObject("{=FoCom02}Yeah").ToString(), new TextObject("{=FoCom03}Nah, I'm good").ToString(), () =>
                    {
                        Hero mainhero = Hero.MainHero;
                        // Points are spent only when health is below full. A hero who is already
                        // healthy can accept and lose nothing.
                        if (!mainhero.IsHealthFull())
                        {
                            _villainy -= limitvil;
                            // Adding the gap brings HP to the maximum. At 40 of 100, the missing
                            // amount is 60 and the result is 100.
                            int missing = mainhero.MaxHitPoints - mainhero.HitPoints;
                            mainhero.HitPoints += missing;
                            Hero.MainHero.AddSkillXp(DefaultSkills.Medicine, 100f);
                        }
                    }, () => { }), true);
                }
            }, false, 1, false);

            // Costs 2 points and lets the player pick up to 5 tier-2 troops of the town's culture.
            // It differs from the next option only in cost and limit.
            campaignGameSystemStarter.AddGameMenuOption("town_backstreet", "hideout_visitfourberie", "{=FoMa09}Recruit 5 minor faction type units", RecruitCondition, _ =>
            {
                int limitvil = 2;
                if (_villainy < limitvil)
                {
                    InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoCom04}Be more villain").ToString(), new TextObject("{=FoCom05}You need at least {LIMITVIL} in villainy. Current rate is {VILLAINY} points.").SetTextVariable("LIMITVIL", limitvil.ToString()).SetTextVariable("VILLAINY", _villainy.ToString()).ToString(), true, false, new TextObject("{=FoCom01}Okay").ToString(), "", null, null), false);
                }
                else
                {
                    InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoCom11}Fresh meat").ToString(), new TextObject("{=FoCom07}Do you want to spend {LIMITVIL} points? You currently have {VILLAINY} in villainy.").SetTextVariable("LIMITVIL", limitvil.ToString()).SetTextVariable("VILLAINY", _villainy.ToString()).ToString(), true, true, new TextObject("{=FoCom02}Yeah").ToString(), new TextObject("{=FoCom03}Nah, I'm good").ToString(), () =>
                    {
                        _villainy -= limitvil;
                        Hero.MainHero.AddSkillXp(DefaultSkills.Roguery, 100f);
                        Hero.MainHero.AddSkillXp(DefaultSkills.Tactics, 100f);
                        // A fresh party object acts as the troop pool shown on the manage-troops
                        // screen. It is removed again once the selection is accepted.
                        MobileParty recruits = MBObjectManager.Instance.CreateObject<MobileParty>("hideout_encounter_recr_party");
                        recruits.SetCustomName(new TextObject(Settlement.CurrentSettlement.ToString() + "'s recruits"));
                        string culture = Settlement.CurrentSettlement.Culture.StringId;
                        _recruitcult = culture;
                        // Both the party and the limit must be set before recruitminor runs,
                        // because it reads both of them.
                        _recruitparty = recruits;
                        _limitrecruit = 5;
                        // TroopCutCopy runs before the screen opens. TroopCopyBack is its
                        // counterpart when a selection gets rejected.
                        TroopCutCopy();
                        GameMenu.SwitchToMenu("town_fourberie2");
                        recruitminor();
                    }, () => { }), true);
                }
            }, false, 1, false);

            // Same flow as the 5-unit option, but it costs 3 points and allows 10 units.
            campaignGameSystemStarter.AddGameMenuOption("town_backstreet", "hideout_visitfourberie", "{=FoMa10}Recruit 10 minor faction type units", RecruitCondition, _ =>
            {
                int limitvil = 3;
                if (_villainy < limitvil)
                {
                    InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoCom04}Be more villain").ToString(), new TextObject("{=FoCom05}You need at least {LIMITVIL} in villainy. Current rate is {VILLAINY} points.").SetTextVariable("LIMITVIL", limitvil.ToString()).SetTextVariable("VILLAINY", _villainy.ToString()).ToString(), true, false, new TextObject("{=FoCom01}Okay").ToString(), "", null, null), false);
                }
                else
                {
                    InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoCom11}Fresh meat").ToString(), new TextObject("{=FoCom07}Do you want to spend {LIMITVIL} points? You currently have {VILLAINY} in villainy.").SetTextVariable("LIMITVIL", limitvil.ToString()).SetTextVariable("VILLAINY", _villainy.ToString()).ToString(), true, true, new TextObject("{=FoCom02}Yeah").ToString(), new TextObject("{=FoCom03}Nah, I'm good").ToString(), () =>
                    {
                        _villainy -= limitvil;
                        Hero.MainHero.AddSkillXp(DefaultSkills.Roguery, 100f);
                        Hero.MainHero.AddSkillXp(DefaultSkills.Tactics, 100f);
                        MobileParty recruits = MBObjectManager.Instance.CreateObject<MobileParty>("hideout_encounter_recr_party");
                        recruits.SetCustomName(new TextObject(Settlement.CurrentSettlement.ToString() + "'s recruits"));
                        string culture = Settlement.CurrentSettlement.Culture.StringId;
                        _recruitcult = culture;
                        _recruitparty = recruits;
                        _limitrecruit = 10;
                        TroopCutCopy();
                        GameMenu.SwitchToMenu("town_fourberie2");
                        recruitminor();
                    }, () => { }), true);
                }
            }, false, 1, false);

            campaignGameSystemStarter.AddGameMenu("town_fourberie2", "{=FoMa06}Are you done with selecting your new troops?", args => { }, GameOverlays.MenuOverlayType.None, GameMenu.MenuFlags.None, null);
            campaignGameSystemStarter.AddGameMenuOption("town_fourberie2", "town_visitfourberie", "{=FoCom02}Yeah", BackCondition, _ =>
            {
                // The number of troops taken is the starting count (_recruitck) minus what is left
                // in the pool. Anything over _limitrecruit gets rejected.
                int remaining = _recruitparty.Party.NumberOfAllMembers;
                // The limit is a total across all troop types. With 5 types stocked at 5 each,
                // _recruitck is 25. Taking 5 leaves 20, which is accepted, while taking 6 leaves
                // 19, which is less than 20 and is rejected. With no matching types the count is
                // 0, and 0 < -5 is false, so the option is accepted.
                if (remaining < _recruitck - _limitrecruit)
                {
                    // On rejection, every non-player troop is removed from the main party before
                    // TroopCopyBack runs. The pool is then restocked and the screen reopens, so
                    // the player chooses again.
                    PartyBase.MainParty.MemberRoster.RemoveIf(element => !element.Character.IsPlayerCharacter);
                    TroopCopyBack();
                    InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoCom10}Not really").ToString(), new TextObject("{=FoMa11}You took too many recruits! The deal is limited to {LIMITREC} units only.").SetTextVariable("LIMITREC", _limitrecruit.ToString()).ToString(), true, false, new TextObject("{=FoCom01}Okay").ToString(), "", null, null), false);
                    recruitminor();
                }
                else
                {
                    // On acceptance, the pool party is emptied and removed, and the shared
                    // references are cleared so that the next recruitment starts fresh.
                    _recruitparty.MemberRoster.Clear();
                    _recruitparty.RemoveParty();
                    _recruitparty = null;
                    _playerTroopsF.Clear();
                    GameMenu.SwitchToMenu("town_backstreet");
                }
            }, false, 1, false);
        }

        /// <summary>
        /// Refills the recruit pool and opens the troop screen. It is called both for the first
        /// selection and after a rejected one, so it always clears the pool first.
        /// </summary>
        private void recruitminor()
        {
            _recruitparty.MemberRoster.Clear();
            string tiertag = "_tier_2";
            foreach (CharacterObject troop in CharacterObject.All)
            {
                // The match goes by a substring of the string id together with the current town's
                // culture. It does not use _recruitcult.
                if (troop.StringId.Contains(tiertag) && troop.Culture == Settlement.CurrentSettlement.Culture)
                {
                    // Each matching troop type gets _limitrecruit copies. The pool can therefore
                    // be larger than the limit, and the limit is enforced only when the selection
                    // is confirmed.
                    _recruitparty.MemberRoster.AddToCounts(troop, _limitrecruit, true, 0, 0, true, -1);
                }
            }
            // Stores the starting pool size so that the confirm option can work out how many
            // troops were taken.
            _recruitck = _recruitparty.Party.NumberOfAllMembers;
            PartyScreenManager.OpenScreenAsManageTroops(_recruitparty);
        }
    }
}
