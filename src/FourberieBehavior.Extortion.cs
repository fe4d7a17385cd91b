/*
 * Registers the menus for a notable-extortion job and resolves its fight. A town option picks a
 * random village, marks it on the map and records the time in townextotiming. A village option
 * shows a disguise notice and calls StartTimerAction6, and a wait menu fills toward _duration
 * hours before opening the attack menu. After a battle, exto_after_fight_init reads the winner,
 * finalizes the battle and hands off to ExtoPlayerEncounterResult, which restores the player's
 * gear and troops and routes to the success or fail menu. The callbacks share _extovillage,
 * _gangLeader, _FourbParty and _isReadyToBeFinalized, and CreateExtoParty builds the hidden
 * militia that holds the village.
 */
using System.Collections.Generic;
using System.Linq;
using Helpers;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.GameState;
using TaleWorlds.CampaignSystem.MapEvents;
using TaleWorlds.CampaignSystem.Overlay;
using TaleWorlds.Core;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;
using TaleWorlds.ObjectSystem;
using TaleWorlds.SaveSystem;

namespace Fourberie {
    internal partial class FourberieBehavior : CampaignBehaviorBase {
        /// <summary>
        /// Adds every menu and option of the extortion job to the starter, so it has to run before
        /// any of these menu ids are switched to.
        /// </summary>
        private void MenuExtortionF(CampaignGameStarter campaignGameSystemStarter) {
            campaignGameSystemStarter.AddGameMenuOption(
                "town_fourberie",
                "town_visitexto",
                "{=FoEx01}Notable extortion",
                ActionExto_cond,
                _ => {
                    townextotiming.Remove(Settlement.CurrentSettlement.Town);
                    // The village is picked once, before the inquiry, so the message text and the
                    // accept callback refer to the same village.
                    var extovillage = GetRandomVillage();
                    InformationManager.ShowInquiry(
                        new InquiryData(
                            new TextObject("{=FoEx13}Kind reminder").ToString(),
                            new TextObject("{=FoEx04}Local gang leader {GANGLEAD} wants you to go to nearby village of {EXTOVILL}. The local notables are always late with their payments and need to learn about discipline. You may keep any denars that notables will give you.").SetTextVariable("GANGLEAD", _gangLeader.Name.ToString()).SetTextVariable("EXTOVILL", extovillage.ToString()).ToString(),
                            true,
                            true,
                            new TextObject("{=FoCom01}Okay").ToString(),
                            new TextObject("{=FoCom25}Not now").ToString(),
                            () => {
                                _extovillage = null;
                                _extovillage = extovillage;
                                Campaign.Current.VisualTrackerManager.RegisterObject(_extovillage.Settlement);
                                // Removing first keeps Add from meeting an existing key for this
                                // town, so the stored value is always the time of acceptance.
                                townextotiming.Remove(Settlement.CurrentSettlement.Town);
                                townextotiming.Add(Settlement.CurrentSettlement.Town, CampaignTime.Now);
                                GameMenu.SwitchToMenu("town_fourberie");
                            },
                            () => GameMenu.SwitchToMenu("town_fourberie")), true);
                });
            campaignGameSystemStarter.AddGameMenuOption("village", "exto_attack",
                "{=FoEx05}Meet the local notables and do your job",
                ExtoActivated, x => {
                    // Information only: there is no negative button and both callbacks are null,
                    // so the notice does nothing when dismissed.
                    InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoEx06}Like a militia").ToString(),
                        new TextObject("{=FoEx07}Attacking a village may be considered as a declaration of war.\n You bribed some men of the militia to assist you.\n They gave you militia equipment to disguise yourself and remain incognito.").ToString(), true, false,
                        new TextObject("{=FoCom01}Okay").ToString(), "",
                        null, null));
                    // Runs right after the inquiry is queued, not after the player presses Okay.
                    StartTimerAction6();
                });
            campaignGameSystemStarter.AddWaitGameMenu("village_exto_wait",
                "{=FoEx08}The attack will start at night...",
                args => {
                    // Sets the wait length to _duration hours and starts the bar at zero.
                    args.MenuContext.GameMenu.SetTargetedWaitingTimeAndInitialProgress(_duration, 0f);
                    args.MenuContext.GameMenu.SetProgressOfWaitingInMenu(0f);
                }, args => {
                    args.MenuContext.GameMenu.SetProgressOfWaitingInMenu(0f);
                    // The condition always returns true; the Wait leave type only sets how the
                    // option is shown.
                    args.optionLeaveType = GameMenuOption.LeaveType.Wait;
                    return true;
                },
                args => {
                    // Runs when the wait completes and moves the player to the attack menu.
                    GameMenu.SwitchToMenu("village_extoattack");
                }, (args, dt) => {
                    // Progress is the fraction of _duration already spent; for example, 3 elapsed
                    // hours with a _duration of 6 gives 0.5.
                    args.MenuContext.GameMenu.SetProgressOfWaitingInMenu(_startTime.ElapsedHoursUntilNow / _duration);
                }, GameMenu.MenuAndOptionType.WaitMenuShowOnlyProgressOption);
            campaignGameSystemStarter.AddGameMenuOption("village_exto_wait",
                "fourb_village_wait_leave",
                "{=FoCom26}Wait a second!", args => {
                    args.optionLeaveType = GameMenuOption.LeaveType.Leave;
                    return true;
                }, _ => {
                    // Leaving goes back to the village menu and keeps _extovillage set.
                    GameMenu.SwitchToMenu("village");
                });
            campaignGameSystemStarter.AddGameMenu("village_extosuccess",
                "{=FoEx09}It was a hard fight but notables learned to not mess up with their payments...",
                args => { });
            campaignGameSystemStarter.AddGameMenuOption("village_extosuccess", "village_fourb_back",
                "{=FoCom27}Sure",
                BackCondition, _ => {
                    // Success rewards: +3 villainy, +4 relation with the gang leader, 7 crime with
                    // the village's faction, +1 power for the gang leader and 500 XP each in
                    // Roguery and Tactics.
                    _villainy += 3;
                    ChangeRelationAction.ApplyPlayerRelation(_gangLeader, 4);
                    ChangeCrimeRatingAction.Apply(Settlement.CurrentSettlement.MapFaction,7f);
                    _gangLeader.AddPower(1f);
                    Hero.MainHero.AddSkillXp(DefaultSkills.Roguery, 500f);
                    Hero.MainHero.AddSkillXp(DefaultSkills.Tactics, 500f);
                    // Hearth is cut to an integer, so a hearth of 412.7 pays 3000 + 412 = 3412
                    // denars.
                    var x = (int) Settlement.CurrentSettlement.Village.Hearth;
                    var gainy = 3000 + x;
                    Hero.MainHero.ChangeHeroGold(gainy);
                    InformationManager.DisplayMessage(
                        new InformationMessage(
                            new TextObject("{=FoCom41}You got {GAIN} denars").SetTextVariable("GAIN", gainy.ToString())
                                .ToString()));
                    // Ends the job. The null-conditional call does nothing when
                    // ExtoPlayerEncounterResult has already set _FourbParty to null.
                    _extovillage = null;
                    PlayerEncounter.LeaveSettlement();
                    PlayerEncounter.Finish();
                    _FourbParty?.RemoveParty();
                });
            campaignGameSystemStarter.AddGameMenu("village_extoattack",
                "{=FoEx10}Apparently the notables heard about your visit and they decided to welcome you accordingly!",
                args => { });
            campaignGameSystemStarter.AddGameMenuOption("village_extoattack", "town_fourb_back", "{=FoCom28}Great!",
                BackCondition,
                _ => {
                    // If the village is being raided, the fight is skipped and the raid menu
                    // closes the job; otherwise ExtoFight is called.
                    if (Settlement.CurrentSettlement.IsUnderRaid) {
                        GameMenu.SwitchToMenu("village_exto_endfight");
                    }
                    else {
                        ExtoFight();
                    }
                });
            campaignGameSystemStarter.AddGameMenu("village_exto_endfight", "{=FoEx11}The village is being raided.",
                args => { });
            campaignGameSystemStarter.AddGameMenuOption("village_exto_endfight", "village_fourb_back",
                "{=FoCom24}Damn it!",
                BackCondition,
                _ => {
                    Campaign.Current.VisualTrackerManager.RemoveTrackedObject(_extovillage.Settlement);
                    _extovillage = null;
                    PlayerEncounter.Current.FinalizeBattle();
                    PlayerEncounter.LeaveSettlement();
                    PlayerEncounter.Finish();
                });
            campaignGameSystemStarter.AddGameMenu("village_exto_fail",
                "{=FoEx12}The notables do not have any use of you, and decided to let you go.\n They took some denars as a compensation.",
                args => { });
            campaignGameSystemStarter.AddGameMenuOption("village_exto_fail", "village_fourb_back", "{=FoCom24}Damn it!",
                BackCondition,
                _ => {
                    // The loss is a flat 3000 denars, whatever the village size.
                    var x = 3000;
                    Hero.MainHero.ChangeHeroGold(-x);
                    InformationManager.DisplayMessage(
                        new InformationMessage(
                            new TextObject("{=FoCom42}You lost {GAIN} denars").SetTextVariable("GAIN", x.ToString())
                                .ToString()));
                    _extovillage = null;
                    PlayerEncounter.LeaveSettlement();
                    PlayerEncounter.Finish();
                });
            // Has no text of its own; it serves as the landing menu after the battle, and its init
            // callback does the work.
            campaignGameSystemStarter.AddGameMenu("village_extosub2", "", exto_after_fight_init);
        }

        private void exto_after_fight_init(MenuCallbackArgs args) {
            // The flag makes the init act only when it is set, and it is cleared at the end so a
            // second run does nothing.
            if (!_isReadyToBeFinalized)
                return;
            // The winner is taken from the battle before FinalizeBattle is called on it.
            var hasPlayerwon = PlayerEncounter.Battle.WinningSide == PlayerEncounter.Battle.PlayerSide;
            PlayerEncounter.Current.FinalizeBattle();
            ExtoPlayerEncounterResult(hasPlayerwon);
            _isReadyToBeFinalized = false;
        }

        private void ExtoPlayerEncounterResult(bool hasPlayerwonf) {
            // Removes the marker, ends the battle encounter, and opens a new settlement encounter
            // for the main party at the current settlement, so the result menus run inside the
            // village.
            Campaign.Current.VisualTrackerManager.RemoveTrackedObject(_extovillage.Settlement);
            PlayerEncounter.Finish(false);
            EncounterManager.StartSettlementEncounter(MobileParty.MainParty, Settlement.CurrentSettlement);
            // Gives back the civilian equipment saved in _equipbckup, undoing the militia
            // disguise.
            Hero.MainHero.CivilianEquipment.FillFrom(_equipbckup);
            // Every troop except the player character is removed first, then TroopCopyBack runs
            // and _playerTroopsF is emptied.
            PartyBase.MainParty.MemberRoster.RemoveIf(t => !t.Character.IsPlayerCharacter);
            TroopCopyBack();
            _playerTroopsF.Clear();
            _FourbParty?.RemoveParty();
            _FourbParty = null;

            // A win leads to the success menu, which pays the rewards. A loss gives +1 relation,
            // 250 Roguery XP and 20 crime here, and the fail menu then takes 3000 denars.
            if (hasPlayerwonf) {
                GameMenu.SwitchToMenu("village_extosuccess");
            }
            else {
                ChangeRelationAction.ApplyPlayerRelation(_gangLeader, 1);
                Hero.MainHero.AddSkillXp(DefaultSkills.Roguery, 250f);
                ChangeCrimeRatingAction.Apply(Settlement.CurrentSettlement.MapFaction,20f);
                GameMenu.SwitchToMenu("village_exto_fail");
            }
        }

        /// <summary>
        /// Creates the defending party with empty member and prisoner rosters at the gate of the
        /// current settlement and names it after the target village.
        /// </summary>
        private MobileParty CreateExtoParty() {
            var mobileParty = MBObjectManager.Instance.CreateObject<MobileParty>("village_encounter_exto_party");
            mobileParty.InitializeMobileParty(new TroopRoster(mobileParty.Party),
                new TroopRoster(mobileParty.Party), Settlement.CurrentSettlement.GatePosition, 1f, 0f);
            mobileParty.SetCustomName(new TextObject(_extovillage.Name + "'s militia"));
            // Each culture gets 10 militia troops of its own type plus 2 rural notaries.
            var num = 10;
            var culture = Settlement.CurrentSettlement.Culture.StringId;
            
            switch (culture) {
                // Cultures not listed below get mercenary_7 troops and the empire notary.
                default:
                    mobileParty.MemberRoster.AddToCounts(CharacterObject.All.FirstOrDefault(t => t.StringId=="mercenary_7"),
                    num);
                    mobileParty.MemberRoster.AddToCounts(
                    CharacterObject.All.FirstOrDefault(t => t.StringId == "rural_notable_notary_empire"),
                    2);
                    break;
                case "empire":
                    mobileParty.MemberRoster.AddToCounts(
                        CharacterObject.All.FirstOrDefault(
                            t => t.StringId == "imperial_militia_veteran_spearman"),
                        num);
                    mobileParty.MemberRoster.AddToCounts(
                        CharacterObject.All.FirstOrDefault(t => t.StringId == "rural_notable_notary_" + culture),
                        2);
                    break;
                case "aserai":
                    mobileParty.MemberRoster.AddToCounts(
                        CharacterObject.All.FirstOrDefault(
                            t => t.StringId == "aserai_militia_veteran_spearman"),
                        num);
                    mobileParty.MemberRoster.AddToCounts(
                        CharacterObject.All.FirstOrDefault(t => t.StringId == "rural_notable_notary_" + culture),
                        2);
                    break;
                case "battania":
                    mobileParty.MemberRoster.AddToCounts(
                        CharacterObject.All.FirstOrDefault(
                            t => t.StringId == "battanian_militia_veteran_spearman"),
                        num);
                    mobileParty.MemberRoster.AddToCounts(
                        CharacterObject.All.FirstOrDefault(t => t.StringId == "rural_notable_notary_" + culture),
                        2);
                    break;
                case "khuzait":
                    mobileParty.MemberRoster.AddToCounts(
                        CharacterObject.All.FirstOrDefault(
                            t => t.StringId == "khuzait_militia_veteran_spearman"),
                        num);
                    mobileParty.MemberRoster.AddToCounts(
                        CharacterObject.All.FirstOrDefault(t => t.StringId == "rural_notable_notary_" + culture),
                        2);
                    break;
                case "vlandia":
                    mobileParty.MemberRoster.AddToCounts(
                        CharacterObject.All.FirstOrDefault(
                            t => t.StringId == "vlandian_militia_veteran_spearman"),
                        num);
                    mobileParty.MemberRoster.AddToCounts(
                        CharacterObject.All.FirstOrDefault(t => t.StringId == "rural_notable_notary_" + culture),
                        2);
                    break;
                case "sturgia":
                    mobileParty.MemberRoster.AddToCounts(
                        CharacterObject.All.FirstOrDefault(
                            t => t.StringId == "sturgian_militia_veteran_spearman"),
                        num);
                    mobileParty.MemberRoster.AddToCounts(
                        CharacterObject.All.FirstOrDefault(t => t.StringId == "rural_notable_notary_" + culture),
                        2);
                    break;
            }

            // Keeps the party in _FourbParty so ExtoPlayerEncounterResult can remove it, hides it
            // from the map, and places it inside the current settlement.
            _FourbParty = mobileParty;
            mobileParty.IsVisible = false;
            EnterSettlementAction.ApplyForParty(mobileParty, Settlement.CurrentSettlement);
            return mobileParty;
        }
    }
}
