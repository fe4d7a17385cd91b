/*
 * Runs a robbery side activity for the campaign behavior. A town menu option offers a random
 * nearby town as the target. Meeting the contact there starts a four-hour disguised wait, then an
 * attack whose fight outcome leads to a loot menu or a failure menu. ExtoFight temporarily
 * replaces the player's troops and civilian outfit before opening an alley fight.
 * RobPlayerEncounterResult undoes that swap. _robcastle, _equipbckup, _isReadyToBeFinalized and
 * _startTime carry state between the menu callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.ObjectSystem;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.Core;
using TaleWorlds.SaveSystem;
using TaleWorlds.Localization;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.Overlay;
using Helpers;



namespace Fourberie
{
    internal partial class FourberieBehavior : CampaignBehaviorBase
    {
       /// <summary>
       /// Sets up an alley fight against the party from CreateExtoParty. The player's companions
       /// and troops are swapped for eight local militia, and the hero is dressed in that militia's
       /// civilian gear.
       /// </summary>
       private void ExtoFight()
        {
            MobileParty extoParty = CreateExtoParty();
            // The settlement is only filled in when the party has none, so an existing placement
            // is kept.
            if (extoParty.CurrentSettlement == null) { extoParty.CurrentSettlement = Settlement.CurrentSettlement; }
            TroopCutCopy();
            // This runs after TroopCutCopy, so that call sees the full roster before everyone
            // except the player character is stripped out.
            PartyBase.MainParty.MemberRoster.RemoveIf(t => !t.Character.IsPlayerCharacter);
            // The clone is kept in _equipbckup so RobPlayerEncounterResult can restore the outfit
            // that FillFrom overwrites below.
            _equipbckup = Hero.MainHero.CivilianEquipment.Clone();
            int heronum = 8;
            // The culture id picks the matching militia veteran spearman, and any unlisted culture
            // falls back to "mercenary_7". For example, a town with culture "vlandia" adds eight
            // vlandian_militia_veteran_spearman and dresses the hero from a random civilian set of
            // that troop.
            switch (Settlement.CurrentSettlement.Culture.StringId)
            {
                case "empire":
                    // FirstOrDefault yields null when no character has this id.
                    PartyBase.MainParty.MemberRoster.AddToCounts(CharacterObject.All.FirstOrDefault(t => t.StringId == "imperial_militia_veteran_spearman"), heronum);
                    Hero.MainHero.CivilianEquipment.FillFrom(CharacterObject.Find("imperial_militia_veteran_spearman").RandomCivilianEquipment);

                    break;
                case "aserai":
                    PartyBase.MainParty.MemberRoster.AddToCounts(CharacterObject.All.FirstOrDefault(t => t.StringId == "aserai_militia_veteran_spearman"), heronum);
                    Hero.MainHero.CivilianEquipment.FillFrom(CharacterObject.Find("aserai_militia_veteran_spearman").RandomCivilianEquipment);

                    break;
                case "battania":
                    PartyBase.MainParty.MemberRoster.AddToCounts(CharacterObject.All.FirstOrDefault(t => t.StringId == "battanian_militia_veteran_spearman"), heronum);
                    Hero.MainHero.CivilianEquipment.FillFrom(CharacterObject.Find("battanian_militia_veteran_spearman").RandomCivilianEquipment);

                    break;
                case "khuzait":
                    PartyBase.MainParty.MemberRoster.AddToCounts(CharacterObject.All.FirstOrDefault(t => t.StringId == "khuzait_militia_veteran_spearman"), heronum);
                    Hero.MainHero.CivilianEquipment.FillFrom(CharacterObject.Find("khuzait_militia_veteran_spearman").RandomCivilianEquipment);

                    break;
                case "vlandia":
                    PartyBase.MainParty.MemberRoster.AddToCounts(CharacterObject.All.FirstOrDefault(t => t.StringId == "vlandian_militia_veteran_spearman"), heronum);
                    Hero.MainHero.CivilianEquipment.FillFrom(CharacterObject.Find("vlandian_militia_veteran_spearman").RandomCivilianEquipment);

                    break;
                    case "sturgia":
                    PartyBase.MainParty.MemberRoster.AddToCounts(CharacterObject.All.FirstOrDefault(t => t.StringId == "sturgian_militia_veteran_spearman"), heronum);
                    Hero.MainHero.CivilianEquipment.FillFrom(CharacterObject.Find("sturgian_militia_veteran_spearman").RandomCivilianEquipment);

                    break;
                default:
                    PartyBase.MainParty.MemberRoster.AddToCounts(CharacterObject.All.FirstOrDefault(t => t.StringId == "mercenary_7"), heronum);
                    Hero.MainHero.CivilianEquipment.FillFrom(CharacterObject.Find("mercenary_7").RandomCivilianEquipment);

                    break;


            }

            // The encounter is restarted with the new party as the opponent before the battle is
            // started on it.
            PlayerEncounter.RestartPlayerEncounter(extoParty.Party, PartyBase.MainParty, false);
            GameMenu.ActivateGameMenu("village_extosub2");
            // Setting the flag before the battle lets rob_after_fight_init finalize the fight
            // exactly once afterwards.
            _isReadyToBeFinalized = true;
            // ForceAlleyFight is set on the restarted encounter before StartBattle, so the battle
            // is treated as an alley fight.
            PlayerEncounter.Current.ForceAlleyFight = true;
            PlayerEncounter.StartBattle();
            // The scene is the first scene of the settlement's "village_center" location.
            CampaignMission.OpenAlleyFightMission(Settlement.CurrentSettlement.LocationComplex.GetLocationWithId("village_center").GetSceneName(0), 0);
   
            
        }


















        /// <summary>
        /// The option is shown only in the town stored as the target. _robcastle stays null until
        /// the player accepts the robbery inquiry, and it is cleared again after the fight.
        /// </summary>
        private bool RobActivated(MenuCallbackArgs args)
        {
            args.optionLeaveType = GameMenuOption.LeaveType.ForceToGiveGoods;
            return Settlement.CurrentSettlement == _robcastle;
        }











        /// <summary>
        /// Registers every menu and option of the robbery chain, from the offer in town_fourberie
        /// through the wait and attack to the success and failure menus.
        /// </summary>
        private void MenuRobF(CampaignGameStarter campaignGameSystemStarter)
        {
          // Its availability is decided by ActionRob_cond.
          campaignGameSystemStarter.AddGameMenuOption("town_fourberie", "town_visitrob", "{=FoRob01}Robbery", ActionRob_cond, (MenuCallbackArgs args) =>
            {
                townrobtiming.Remove(Settlement.CurrentSettlement.Town);
                // A candidate must be a town not owned by the player's clan that is more than 5
                // but no more than 150 distance units away. The first GetDistance call returning
                // false excludes towns within 5.
                Settlement robCastle = SettlementHelper.FindRandomSettlement((Settlement x) => x.IsTown && x.OwnerClan != Hero.MainHero.Clan && !(Campaign.Current.Models.MapDistanceModel.GetDistance(x, Settlement.CurrentSettlement, 5f, out _)) && (Campaign.Current.Models.MapDistanceModel.GetDistance(x, Settlement.CurrentSettlement, 150f, out _)));
                // Any earlier target is dropped at once, so declining the offer also leaves no
                // target.
                _robcastle = null;
                InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoRob04}Rob to the top").ToString(), new TextObject("{=FoRob05}Local gang leader {GANGLEAD} has a friend in {ROBCAST} that needs some support. Go there and check around the backstreets to meet your contact.").SetTextVariable("GANGLEAD", _gangLeader.Name.ToString()).SetTextVariable("ROBCAST", robCastle.ToString()).ToString(), true, true, new TextObject("{=FoCom01}Okay").ToString(), new TextObject("{=FoCom25}Not now").ToString(), delegate
                {
                    // Only accepting stores the target, marks it on the map and grants one
                    // relation point with the gang leader.
                    _robcastle = robCastle;
                    Campaign.Current.VisualTrackerManager.RegisterObject(_robcastle);
                    ChangeRelationAction.ApplyPlayerRelation(_gangLeader, 1);
                    // Removing first means Add never meets an existing entry for this town, and
                    // the new entry records the acceptance time.
                    townrobtiming.Remove(Settlement.CurrentSettlement.Town);
                    townrobtiming.Add(Settlement.CurrentSettlement.Town, CampaignTime.Now);
                GameMenu.SwitchToMenu("town_fourberie");
                }, delegate
                {
                    GameMenu.SwitchToMenu("town_fourberie");


                }), true);
            }, false, -1, false);
            campaignGameSystemStarter.AddGameMenuOption("town_backstreet", "rob_disguise", "{=FoRob06}Meet your contact", RobActivated, delegate
            {
                // The wait progress below is measured from this moment.
                _startTime = CampaignTime.Now;
                GameMenu.SwitchToMenu("rob_way_wait");
            }, false,-1,false);


            // The wait menu targets four hours. On each tick the progress is elapsed hours divided
            // by 4, so after 2 hours it shows 0.5. When the wait completes, the player is sent on
            // to town_robattack.
            campaignGameSystemStarter.AddWaitGameMenu(
                "rob_way_wait",
                "{=FoRob10}Your contact gave you a peasant outfit. You will pretend delivering food to the kitchen and sneak in the keep.",
                delegate (MenuCallbackArgs args)
                {
                    args.MenuContext.GameMenu.SetTargetedWaitingTimeAndInitialProgress(4f, 0f);
                    args.MenuContext.GameMenu.SetProgressOfWaitingInMenu(0f);
                    
                },
                delegate (MenuCallbackArgs args)
                {
                    args.MenuContext.GameMenu.SetProgressOfWaitingInMenu(0f);
                    // Returning true keeps the wait option available with the wait icon.
                    args.optionLeaveType = GameMenuOption.LeaveType.Wait;
                    return true;

                },
                delegate (MenuCallbackArgs args)
                {

                    GameMenu.SwitchToMenu("town_robattack");
                },
                delegate (MenuCallbackArgs args, CampaignTime dt)
                {
                    args.MenuContext.GameMenu.SetProgressOfWaitingInMenu(_startTime.ElapsedHoursUntilNow / 4f);
                },
                GameMenu.MenuAndOptionType.WaitMenuShowOnlyProgressOption, GameOverlays.MenuOverlayType.None, 0f, GameMenu.MenuFlags.None, null
                );
            // Leaving returns to the backstreet without clearing _robcastle, so the contact can be
            // met again later.
            campaignGameSystemStarter.AddGameMenuOption("rob_way_wait", "fourb_robw_leave", "{=FoCom20}Stop everything!", (MenuCallbackArgs args) =>
            {
                args.optionLeaveType = GameMenuOption.LeaveType.Leave;
                return true;
            }, delegate (MenuCallbackArgs _)
            {
                GameMenu.SwitchToMenu("town_backstreet");
            }, false, -1, false);


            campaignGameSystemStarter.AddGameMenu("town_robattack", "{=FoScan08}You reached the lordshall, but as expected, the place is not empty...", delegate
            {
            }, GameOverlays.MenuOverlayType.SettlementWithBoth, GameMenu.MenuFlags.None, null);
            campaignGameSystemStarter.AddGameMenuOption("town_robattack", "town_fourb_back", "{=FoCom22}Attack!", BackCondition, delegate (MenuCallbackArgs _)
            {
                // A town under siege is sent to a separate ending menu instead of starting the
                // fight.
                if (Settlement.CurrentSettlement.IsUnderSiege)
                {
                    GameMenu.SwitchToMenu("town_isunder_endfight");
                }

                else

                {


                    RobFight();
                }



            }, false, -1, false);




            campaignGameSystemStarter.AddGameMenu("castle_robsuccess", "{=FoRob07}You don't see any other guards coming and start to check for some loot...", delegate
            {
            }, GameOverlays.MenuOverlayType.SettlementWithBoth, GameMenu.MenuFlags.None, null);
            campaignGameSystemStarter.AddGameMenuOption("castle_robsuccess", "rob_fourb_back", "{=FoCom28}Great!", BackCondition, delegate (MenuCallbackArgs _)
            {
                // A successful robbery adds 3 villainy and 2 relation with the result of
                // GangLeaderPowerInSettlement. It also adds 7 crime rating with the town's faction
                // and 500 Roguery and 500 Tactics experience.
                _villainy = _villainy + 3;
                Hero gangleaderp2 = GangLeaderPowerInSettlement();
                ChangeRelationAction.ApplyPlayerRelation(gangleaderp2, 2);
                ChangeCrimeRatingAction.Apply(Settlement.CurrentSettlement.MapFaction, 7f, true);
                CharacterObject.PlayerCharacter.HeroObject.AddSkillXp(DefaultSkills.Roguery, 500f);
                CharacterObject.PlayerCharacter.HeroObject.AddSkillXp(DefaultSkills.Tactics, 500f);
                if (_FourbParty!=null)
                {
                    _FourbParty.RemoveParty();

                }

                // The accept button takes the big chest, which gives one item plus a smaller
                // payout. The decline button takes only the larger money payout.
                InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoRob08}Time to loot").ToString(), new TextObject("{=FoRob09}You found 2 chests, a small one apparently containing some denars and a bigger one containing some stuff. You have time to lockpick only one.").ToString(), true, true, new TextObject("{=FoCom43}Lets'go for the big one").ToString(), new TextObject("{=FoGaTr10}Only money matters").ToString(), delegate
                {
                    // The item value cap is 200000, or the player's gold when that is higher.
                    _limitfortune = Math.Max(200000, Hero.MainHero.Gold);
                    _stash = new ItemRoster();
                    bool found = false;

                    // Up to 1000 random draws are taken from the town's stock, and the first item
                    // valued strictly between 5000 and the cap is kept. An empty stock skips the
                    // loop, so no item is given.
                    for (int tries = 0; tries < 1000 && Settlement.CurrentSettlement.ItemRoster.Count > 0; tries++)
                    {


                        ItemRosterElement fortune2 = Extensions.GetRandomElement(Settlement.CurrentSettlement.ItemRoster);
                        _fortune = fortune2;
                        if (fortune2.EquipmentElement.ItemValue > 5000 && fortune2.EquipmentElement.ItemValue < _limitfortune)
                        {
                            found = true;
                            break;
                        }
                    }

                    if (found)
                    {
                        // Only one unit of the chosen item goes into a fresh stash, which opens as
                        // an inventory screen.
                        _stash.AddToCounts(_fortune.EquipmentElement.Item, 1);
                        InventoryManager.OpenScreenAsStash(_stash);
                    }
                    // Prosperity is divided by 10 and truncated. For example, prosperity 5000
                    // gives 500, so the big-chest choice pays 1500 denars.
                    int moneyReward = (int)(Settlement.CurrentSettlement.Prosperity / 10);
                    int gain = 1000 + moneyReward;
                    Hero.MainHero.ChangeHeroGold(gain);
                    InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=FoCom41}You got {GAIN} denars").SetTextVariable("GAIN", gain.ToString()).ToString()));


                }, delegate
                {
                    // With the same prosperity of 5000, the money choice pays 4000 + 500 = 4500
                    // denars.
                    int moneyReward = (int)(Settlement.CurrentSettlement.Prosperity / 10);
                    int gain = 4000 + moneyReward;
                    Hero.MainHero.ChangeHeroGold(gain);

                    InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=FoCom41}You got {GAIN} denars").SetTextVariable("GAIN", gain.ToString()).ToString()));
                }), true);
                // The switch happens right after the inquiry is queued, so the reward callbacks
                // run while the player is already in the town menu.
                GameMenu.SwitchToMenu("town");
            }, false, -1, false);



            campaignGameSystemStarter.AddGameMenu("castle_rob_fail", "{=FoSca05}Your attempt was a complete fail. You are being beaten up by the guards and kicked out of the town. You lost some denars as well...", delegate
            {
            }, GameOverlays.MenuOverlayType.SettlementWithBoth, GameMenu.MenuFlags.None, null);
            campaignGameSystemStarter.AddGameMenuOption("castle_rob_fail", "rob_fourb_back", "{=FoCom24}Damn it!", BackCondition, delegate (MenuCallbackArgs _)
            {
                // The loss is a fixed 4000 denars, taken by passing a negative amount to
                // ChangeHeroGold.
                int fail = 4000;
                Hero.MainHero.ChangeHeroGold(-fail);
                InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=FoCom42}You lost {GAIN} denars").SetTextVariable("GAIN", fail.ToString()).ToString()));
                // The player is removed from the town and the encounter is closed, which matches
                // the menu text about being kicked out.
                PlayerEncounter.LeaveSettlement();
                PlayerEncounter.Finish(true);


            }, false, -1, false);
            // This menu has no text of its own and serves as the entry point for processing the
            // fight result in rob_after_fight_init.
            campaignGameSystemStarter.AddGameMenu("castle_robsub2", "", rob_after_fight_init, GameOverlays.MenuOverlayType.SettlementWithBoth, GameMenu.MenuFlags.None, null);

            


        }

        /// <summary>
        /// Reads which side won and finalizes the battle, then hands the outcome to
        /// RobPlayerEncounterResult. Resetting the flag stops a later opening of the menu from
        /// finalizing again.
        /// </summary>
        private void rob_after_fight_init(MenuCallbackArgs args)
        {
            if (_isReadyToBeFinalized)
            {
                bool flag = PlayerEncounter.Battle.WinningSide == PlayerEncounter.Battle.PlayerSide;
                PlayerEncounter.Current.FinalizeBattle();
                RobPlayerEncounterResult(flag);
                _isReadyToBeFinalized = false;
            }
        }





        /// <summary>
        /// Undoes the fight setup in a fixed order, then routes to the success or failure menu.
        /// </summary>
        private void RobPlayerEncounterResult(bool hasPlayerwonf )
              
        {
            Campaign.Current.VisualTrackerManager.RemoveTrackedObject(_robcastle);
            // The battle encounter is closed and a new settlement encounter is started, so the
            // player is back inside the town for the menu switch below.
            PlayerEncounter.Finish(false);
            EncounterManager.StartSettlementEncounter(MobileParty.MainParty, Settlement.CurrentSettlement);

            _processchck = false;
            // The civilian outfit comes back from the clone made in ExtoFight.
            Hero.MainHero.CivilianEquipment.FillFrom(_equipbckup);
            // The temporary militia are removed before TroopCopyBack so they do not stay alongside
            // the returned troops.
            PartyBase.MainParty.MemberRoster.RemoveIf(t => !t.Character.IsPlayerCharacter);
            TroopCopyBack();
            _playerTroopsF.Clear();
            // Clearing the target hides the contact option again.
            _robcastle = null;
            if (_FourbParty != null)
            {
                _FourbParty.RemoveParty();
                _FourbParty = null;
            }


            if (hasPlayerwonf)

            {
                GameMenu.SwitchToMenu("castle_robsuccess");

            }
            else
            {

                // A failed attempt still grants 250 Roguery experience but adds 20 crime rating,
                // nearly three times the rating of a success.
                CharacterObject.PlayerCharacter.HeroObject.AddSkillXp(DefaultSkills.Roguery, 250f);
                ChangeCrimeRatingAction.Apply(Settlement.CurrentSettlement.MapFaction, 20f, true);
                GameMenu.SwitchToMenu("castle_rob_fail");



            }









        }
    }
}
