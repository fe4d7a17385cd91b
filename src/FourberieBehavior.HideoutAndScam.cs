/*
 * Adds the hideout and town-scam menus of the behavior and spends or earns the `_villainy` points
 * they share. In a hideout, the player can spend points to recruit bandits, heal, or trade at
 * least 5 non-noble prisoners for points. Recruiting fills a temporary party and opens the party
 * screen; the follow-up menu checks how many were taken and either rolls back or accepts. The
 * prisoner deal follows the same check-and-roll-back pattern around the prison roster. The scam is
 * a three-hour wait menu whose end rolls for success, adjusted by Roguery, and records the time
 * per town in `townscamtiming`.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.Core;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.Overlay;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;
using TaleWorlds.ObjectSystem;
using TaleWorlds.SaveSystem;

namespace Fourberie
{
    partial class FourberieBehavior : CampaignBehaviorBase
    {

        /// <summary>
        /// Registers every hideout menu and option; it must run before any of the
        /// `"hideout_fourberie"`, `"hideout_fourberie2"` or `"hideout_dealf"` ids can be switched
        /// to.
        /// </summary>
        void MenuHideF(CampaignGameStarter campaignGameSystemStarter)
        {
            // Entry point from the game's own `"hideout_place"` menu, shown only while
            // `TradeCondition` holds.
            campaignGameSystemStarter.AddGameMenuOption("hideout_place", "hide_visitfourberie", "{=FoMa01}Fourberie", TradeCondition, delegate (MenuCallbackArgs args)
            {
                GameMenu.SwitchToMenu("hideout_fourberie");
            }, false, 1, false);

            campaignGameSystemStarter.AddGameMenu("hideout_fourberie", "{=FoMa02}Choose an action.", delegate (MenuCallbackArgs args) { }, GameOverlays.MenuOverlayType.None, GameMenu.MenuFlags.None, null);

            campaignGameSystemStarter.AddGameMenuOption("hideout_fourberie", "hide_fourberie_back", "{=FoCom09}Leave", BackCondition, delegate (MenuCallbackArgs args)
            {
                // A recruit party can still exist when the player leaves, so it is removed here
                // before the encounter ends.
                if (this._recruitparty != null)
                {
                    _recruitparty.RemoveParty();
                }

                // Leaving the settlement comes before finishing the encounter, the same order used
                // after a failed scam.
                PlayerEncounter.LeaveSettlement();
                PlayerEncounter.Finish(true);
            }, false, -1, false);



            campaignGameSystemStarter.AddGameMenuOption("hideout_fourberie", "hideout_visitfourberie", "{=FoMa05}Recruit 5 bandits", RecruitCondition, delegate (MenuCallbackArgs args)
            {
                // The same number is both the minimum `_villainy` needed and the amount spent, so
                // having exactly 2 points is enough for 5 recruits.
                int limitvil = 2; 
            
                if(_villainy < limitvil)
                {
                    InformationManager.ShowInquiry(
                    new InquiryData(
                        new TextObject("{=FoCom04}Be more villain").ToString(),
                        new TextObject("{=FoCom05}You need at least {LIMITVIL} in villainy. Current rate is {VILLAINY} points.").SetTextVariable("LIMITVIL", limitvil.ToString()).SetTextVariable("VILLAINY", _villainy.ToString()).ToString()
                    , true, false, new TextObject("{=FoCom01}Okay").ToString(), "", null, null, ""), false);
                }
                    else
                    {
                        InformationManager.ShowInquiry(
                    new InquiryData(
                        new TextObject("{=FoCom11}Fresh meat").ToString(),
                        new TextObject("{=FoCom07}Do you want to spend {LIMITVIL} points? You currently have {VILLAINY} in villainy.").SetTextVariable("LIMITVIL", limitvil.ToString()).SetTextVariable("VILLAINY", _villainy.ToString()).ToString()
                                , true, true, new TextObject("{=FoCom02}Yeah").ToString(), new TextObject("{=FoCom03}Nah, I'm good").ToString(), delegate ()
                                {
                                    // Points are deducted only when the player confirms in the
                                    // inquiry; pressing the second button runs the empty delegate
                                    // and costs nothing.
                                    this._villainy -=limitvil;
                                    Hero.MainHero.AddSkillXp(DefaultSkills.Roguery, 100);
                                    Hero.MainHero.AddSkillXp(DefaultSkills.Tactics, 100);
                        
                                MobileParty mobileParty = MBObjectManager.Instance.CreateObject<MobileParty>("hideout_encounter_recr_party");
                                // The name is built by concatenating the settlement object's
                                // string form with a suffix.
                                mobileParty.SetCustomName(new TextObject(Settlement.CurrentSettlement + "'s recruits", null));

                            
                            string cult = Settlement.CurrentSettlement.Culture.StringId;
                            
                                   // These four fields are read by `recruitbandit` and the
                                   // `"hideout_fourberie2"` check, so they must be set before
                                   // either runs.
                                   this._recruitcult = cult;
                                   this._recruitparty = mobileParty;
                                   this._limitrecruit = 5;
                                   this._recruitlvl = 16;
                        
                                   // `TroopCutCopy` runs before the party screen opens, and its
                                   // counterpart `TroopCopyBack` is only called if the player
                                   // takes too many recruits.
                                   this.TroopCutCopy();
                                    GameMenu.SwitchToMenu("hideout_fourberie2");
                                    // Called after the menu switch, so the party screen opens on
                                    // top of the `"hideout_fourberie2"` confirmation menu.
                                    this.recruitbandit();
                      
                                }, delegate ()
                                {
                                }, ""), true);
                    }
            }, false, 1, false);
            
            campaignGameSystemStarter.AddGameMenu("hideout_fourberie2", "{=FoMa06}Are you done with selecting your new troops?", delegate (MenuCallbackArgs args) { }, GameOverlays.MenuOverlayType.None, GameMenu.MenuFlags.None, null);

            campaignGameSystemStarter.AddGameMenuOption("hideout_fourberie2", "hideout_visitfourberie", "{=FoCom02}Yeah", BackCondition, delegate (MenuCallbackArgs args)
            {
// `_recruitck` is the recruit party's size before the screen opened, so the drop in size equals
// the number of troops taken. Example: 3 matching troop types × 5 gives 15; if 6 are taken, 9
// remain, and 9 < 15 − 5, so the deal is rejected. Taking exactly 5 leaves 10, which passes.
int remaining = this._recruitparty.Party.NumberOfAllMembers;
if(remaining < (this._recruitck - this._limitrecruit))
{
     // Every non-player entry is stripped from the main party before `TroopCopyBack` runs, undoing
     // whatever was moved on the screen.
     PartyBase.MainParty.MemberRoster.RemoveIf((TroopRosterElement y) => !y.Character.IsPlayerCharacter);
    this.TroopCopyBack();
    InformationManager.ShowInquiry(
new InquiryData(
new TextObject("{=FoCom10}Not really").ToString(),
 new TextObject("{=FoMa07}You took too many recruits! Local bandits agreed to let you go with {LIMITREC} scums only.").SetTextVariable("LIMITREC", this._limitrecruit.ToString()).ToString()
                                , true, false, new TextObject("{=FoCom01}Okay").ToString(), "", null, null, ""), false);
    // Rebuilds the full offer, resets `_recruitck` and reopens the screen, so the player can
    // choose again without paying again.
    this.recruitbandit();
} else {
                // Accept path: the temporary party is emptied and removed, and the field is nulled
                // so the Leave option will not try to remove it again.
                this._recruitparty.MemberRoster.Clear();
                this._recruitparty.RemoveParty();
                this._recruitparty = null;
                this._playerTroopsF.Clear();
                 GameMenu.SwitchToMenu("hideout_fourberie");
                }
            }, false, 1, false);

            campaignGameSystemStarter.AddGameMenuOption("hideout_fourberie", "hideout_visitfourberie", "{=FoMa08}Recruit 10 bandits", RecruitCondition, delegate (MenuCallbackArgs args)
            {
                // Ten recruits cost 3 points, used both as the threshold and as the deduction.
                int limitvil = 3; 
            
                if(_villainy < limitvil)
                {
                    InformationManager.ShowInquiry(
                    new InquiryData(
                        new TextObject("{=FoCom04}Be more villain").ToString(),
                        new TextObject("{=FoCom05}You need at least {LIMITVIL} in villainy. Current rate is {VILLAINY} points.").SetTextVariable("LIMITVIL", limitvil.ToString()).SetTextVariable("VILLAINY", _villainy.ToString()).ToString()
                    , true, false, new TextObject("{=FoCom01}Okay").ToString(), "", null, null, ""), false);
                }
                    else
                    {
                        InformationManager.ShowInquiry(
                    new InquiryData(
                        new TextObject("{=FoCom11}Fresh meat").ToString(),
                        new TextObject("{=FoCom07}Do you want to spend {LIMITVIL} points? You currently have {VILLAINY} in villainy.").SetTextVariable("LIMITVIL", limitvil.ToString()).SetTextVariable("VILLAINY", _villainy.ToString()).ToString()
                                , true, true, new TextObject("{=FoCom02}Yeah").ToString(), new TextObject("{=FoCom03}Nah, I'm good").ToString(), delegate ()
                                {
                                    this._villainy -= limitvil;
                                    Hero.MainHero.AddSkillXp(DefaultSkills.Roguery, 100);
                                    Hero.MainHero.AddSkillXp(DefaultSkills.Tactics, 100);
                        
                                    MobileParty mobileParty = MBObjectManager.Instance.CreateObject<MobileParty>("hideout_encounter_recr_party");
                                    mobileParty.SetCustomName(new TextObject(Settlement.CurrentSettlement + "'s recruits", null));

                            
                            string cult = Settlement.CurrentSettlement.Culture.StringId;
                            
                                   this._recruitcult = cult;
                                   this._recruitparty = mobileParty;
                                   // Only the count differs from the 5-recruit option; the level
                                   // filter stays at 16.
                                   this._limitrecruit = 10;
                                   this._recruitlvl = 16;
                        
                                   this.TroopCutCopy();
                                    GameMenu.SwitchToMenu("hideout_fourberie2");
                                    this.recruitbandit();
                      
                                }, delegate ()
                                {
                                }, ""), true);
                    }
            }, false, 1, false);
            
            campaignGameSystemStarter.AddGameMenuOption("hideout_fourberie", "town_visitfourberie", "{=FoMa04}Heal your wounds", TradeCondition, delegate (MenuCallbackArgs args)
            {
                // Healing costs 1 point.
                int limitvil = 1; 
            
                if(_villainy < limitvil)
                {
                    InformationManager.ShowInquiry(
                    new InquiryData(
                        new TextObject("{=FoCom04}Be more villain").ToString(),
                        new TextObject("{=FoCom05}You need at least {LIMITVIL} in villainy. Current rate is {VILLAINY} points.").SetTextVariable("LIMITVIL", limitvil.ToString()).SetTextVariable("VILLAINY", _villainy.ToString()).ToString()
                    , true, false, new TextObject("{=FoCom01}Okay").ToString(), "", null, null, ""), false);
                }
                    else
                    {
                        InformationManager.ShowInquiry(
                    new InquiryData(
                        new TextObject("{=FoCom08}Time to recover").ToString(),
                        new TextObject("{=FoCom07}Do you want to spend {LIMITVIL} points? You currently have {VILLAINY} in villainy.").SetTextVariable("LIMITVIL", limitvil.ToString()).SetTextVariable("VILLAINY", _villainy.ToString()).ToString()
                                , true, true, new TextObject("{=FoCom02}Yeah").ToString(), new TextObject("{=FoCom03}Nah, I'm good").ToString(), delegate ()
                                {
                              
                                    Hero mainhero = Hero.MainHero;
                                    // At full health nothing happens and no point is spent, even
                                    // though the player confirmed.
                                    if (!mainhero.IsHealthFull())
                                    {
                                        this._villainy -= limitvil;
                                        // Adds the exact gap, so hit points end equal to
                                        // `MaxHitPoints`. For example, 40 of 100 gives a gap of
                                        // 60.
                                        int missing = mainhero.MaxHitPoints - mainhero.HitPoints;
                                        mainhero.HitPoints += missing;
                                         Hero.MainHero.AddSkillXp(DefaultSkills.Medicine, 1000);
                                    }
                                }, delegate ()
                                {
                                }, ""), true);
                    }
            }, false, 1, false);

            campaignGameSystemStarter.AddGameMenuOption("hideout_fourberie", "town_visitfourberie", "{=FoMa12}Make a villainy deal", TradeCondition, delegate (MenuCallbackArgs args)
            {
                
                  // `PrisonerCutCopy` runs before the settlement's prison roster is cleared, so
                  // the deal screen starts with an empty settlement side.
                  this.PrisonerCutCopy();
                    GameMenu.SwitchToMenu("hideout_dealf");
                          // Clearing here means whatever sits in the settlement's roster afterward
                          // is only what the player moved during this deal, which the
                          // `"hideout_dealf"` check then counts.
                          Settlement.CurrentSettlement.Party.PrisonRoster.Reset();
                    PartyScreenManager.OpenScreenAsManagePrisoners();
            }, false, 1, false);
            
            campaignGameSystemStarter.AddGameMenu("hideout_dealf", "{=FoMa13}Are you done with your deal?", delegate (MenuCallbackArgs args) { }, GameOverlays.MenuOverlayType.None, GameMenu.MenuFlags.None, null);

            campaignGameSystemStarter.AddGameMenuOption("hideout_dealf", "town_visitfourberie", "{=FoCom02}Yeah", TradeCondition, delegate (MenuCallbackArgs args)
            {
// Any hero in the settlement roster rejects the whole deal, whatever the prisoner count.
int nobles = Settlement.CurrentSettlement.Party.PrisonRoster.TotalHeroes;
if(nobles>0) 
{
    // Both rosters are cleared before `PrisonerCopyBack`, then the screen reopens so the player
    // can try again from the same state.
    Settlement.CurrentSettlement.Party.PrisonRoster.Reset();
    PartyBase.MainParty.PrisonRoster.Reset();
    this.PrisonerCopyBack();
    InformationManager.ShowInquiry(
new InquiryData(
new TextObject("{=FoCom10}Not really").ToString(),
 new TextObject("{=FoMa14}Noble prisoners are not accepted.").ToString()
                                , true, false, new TextObject("{=FoCom01}Okay").ToString(), "", null, null, ""), false);
    PartyScreenManager.OpenScreenAsManagePrisoners();
} else {
// Reached only when no heroes were handed over, so `TotalManCount` counts regular prisoners only.
int prisoners = Settlement.CurrentSettlement.Party.PrisonRoster.TotalManCount;
if(prisoners<5)
{
    Settlement.CurrentSettlement.Party.PrisonRoster.Reset();
    PartyBase.MainParty.PrisonRoster.Reset();
    this.PrisonerCopyBack();
    InformationManager.ShowInquiry(
new InquiryData(
new TextObject("{=FoCom10}Not really").ToString(),
 new TextObject("{=FoMa15}You need minimum 5 prisoners to start a deal. Nobles are not accepted.").ToString()
                                , true, false, new TextObject("{=FoCom01}Okay").ToString(), "", null, null, ""), false);
    PartyScreenManager.OpenScreenAsManagePrisoners();
}
else 
{
Hero.MainHero.AddSkillXp(DefaultSkills.Roguery, 100);
// Integer division gives one point per full group of five. For example, 12 prisoners give 2 points
// and the remaining 2 earn nothing.
int villainypoints = prisoners/5;
this._villainy += villainypoints;
InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=FoMa16}You got {VILLAINY} points").SetTextVariable("VILLAINY", villainypoints.ToString()).ToString()));
// The handed-over prisoners are kept out of the player's roster by clearing the stored list and
// the settlement roster, rather than copying them back.
this._playerPrisonersF.Clear();
Settlement.CurrentSettlement.Party.PrisonRoster.Reset();
                GameMenu.SwitchToMenu("hideout_fourberie");
            }
}
            }, false, 1, false);

            // Cancel path: resets both rosters and calls `PrisonerCopyBack`, as the rejection
            // branches do, then also clears the stored list and returns to the main hideout menu.
            campaignGameSystemStarter.AddGameMenuOption("hideout_dealf", "town_visitfourberie", "{=FoMa17}Just forget it, I'll come back later", TradeCondition, delegate (MenuCallbackArgs args)
            {
                Settlement.CurrentSettlement.Party.PrisonRoster.Reset();
                    PartyBase.MainParty.PrisonRoster.Reset();
                    this.PrisonerCopyBack();

                this._playerPrisonersF.Clear();
                 GameMenu.SwitchToMenu("hideout_fourberie");
            }, false, 1, false);
            
        }

        /// <summary>
        /// Builds the recruit offer from scratch each time, so repeated calls never stack troops.
        /// </summary>
        void recruitbandit() 
        {
            		// Cleared first so a second call after a rejected pick starts from an empty
            		// roster.
            		this._recruitparty.MemberRoster.Clear();
		foreach (CharacterObject characterObject in CharacterObject.All)
		{
			// Matches every character at exactly `_recruitlvl` whose culture is either the current
			// settlement's or has string id `"looters"`.
			if ((characterObject.Level == this._recruitlvl && characterObject.Culture == Settlement.CurrentSettlement.Culture) || (characterObject.Level == this._recruitlvl && characterObject.Culture.StringId == "looters"))
			{
						    // Each matching character is added `_limitrecruit` times, so the offer
						    // size is the number of matches multiplied by 5 or 10.
						    this._recruitparty.MemberRoster.AddToCounts(characterObject, this._limitrecruit, true, 0, 0, true, -1);
            }
        }
              // Baseline used by the `"hideout_fourberie2"` check; it must be taken after the
              // roster is filled and before the screen opens.
              this._recruitck = this._recruitparty.Party.NumberOfAllMembers;
              PartyScreenManager.OpenScreenAsManageTroops(this._recruitparty);
        }

        /// <summary>
        /// Registers the scam option on `"town_fourberie"`, the timed wait menu, and the success
        /// and failure menus.
        /// </summary>
        void MenuScamF(CampaignGameStarter campaignGameSystemStarter)
        {
            campaignGameSystemStarter.AddGameMenuOption("town_fourberie", "town_visitscam", "{=FoSca01}Scam", ActionScam_cond, delegate (MenuCallbackArgs args)
            {
 
       	        // The town's previous scam time is cleared on start, so stopping midway leaves no
       	        // entry, since the Leave option never re-adds one.
       	        this.townscamtiming.Remove(Settlement.CurrentSettlement.Town);
                 // `_startTime` drives the progress bar; it must be set before switching to the
                 // wait menu.
                 this._startTime = CampaignTime.Now;
                GameMenu.SwitchToMenu("town_scam_wait");
            }, false, -1, false);

            campaignGameSystemStarter.AddWaitGameMenu("town_scam_wait", "{=FoSca02}You are scamming some locals.", delegate (MenuCallbackArgs args)
            {
                // Targets a three-hour wait starting from zero progress.
                args.MenuContext.GameMenu.SetTargetedWaitingTimeAndInitialProgress(3f, 0f);
                args.MenuContext.GameMenu.SetProgressOfWaitingInMenu(0f);
                
            }, delegate (MenuCallbackArgs args)
            {
                args.MenuContext.GameMenu.SetProgressOfWaitingInMenu(0f);
                args.optionLeaveType = GameMenuOption.LeaveType.Wait;
                return true;
            }, delegate (MenuCallbackArgs args)
            {
                 // Removing first means `Add` never meets an existing key for this town, which
                 // keeps exactly one timestamp per town.
                 this.townscamtiming.Remove(Settlement.CurrentSettlement.Town);
                 this.townscamtiming.Add(Settlement.CurrentSettlement.Town, CampaignTime.Now);
                Hero gangleader = this.GangLeaderPowerInSettlement();
                Random rand = new Random();
                // `Next(0, 7)` returns 0–6, so `result` is one of 0, 10, …, 60, each with equal
                // chance.
                int result = rand.Next(0, 7)*10;
                int prosp = (int)Settlement.CurrentSettlement.Town.Prosperity;
                // Integer division scales prosperity by hundreds. For example, a prosperity of
                // 5000 gives 523 − 50 = 473 denars on success and 236 on failure.
                int gain = 523 - (prosp/100);
                  int loss = gain/2;
                
int roguerySkill = Hero.MainHero.GetSkillValue(DefaultSkills.Roguery);
// One point per 5 Roguery, capped at 25, which is reached at 125 skill.
int rogueryBonus = Math.Min(roguerySkill/5, 25);
                    
                    // With 0 Roguery, only results 40, 50 and 60 succeed (3 of 7). With a bonus of
                    // 25, any result from 20 upward succeeds (5 of 7).
                    if (result+rogueryBonus >= 40)
                    {
                        this._villainy += 1;
                        // Success still raises crime rating by 3, half the failure penalty, and
                        // lowers the town's security by 1.
                        ChangeCrimeRatingAction.Apply(Settlement.CurrentSettlement.MapFaction, 3f, true);
                          ChangeRelationAction.ApplyPlayerRelation(gangleader, 1, true, true);
                        Settlement.CurrentSettlement.Town.Security -= 1f;
                        Hero.MainHero.AddSkillXp(DefaultSkills.Roguery, 250);
                        Hero.MainHero.AddSkillXp(DefaultSkills.Charm, 250);
                        Hero.MainHero.ChangeHeroGold(gain);
                        InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=FoCom41}You got {GAIN} denars").SetTextVariable("GAIN", gain.ToString()).ToString()));
                        GameMenu.SwitchToMenu("town_scamsuccess");
                    }
                    else
                    {
                        InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=FoCom42}You lost {GAIN} denars").SetTextVariable("GAIN", loss.ToString()).ToString()));
                        Hero.MainHero.ChangeHeroGold(-loss);
                        ChangeCrimeRatingAction.Apply(Settlement.CurrentSettlement.MapFaction, 6f, true);
                        Hero.MainHero.AddSkillXp(DefaultSkills.Roguery, 125);
                        if (!Hero.MainHero.IsWounded)
                        {
                       // An unwounded hero drops to a third of current hit points, rounded down by
                       // integer division. For example, 91 becomes 30.
                       Hero.MainHero.HitPoints = Hero.MainHero.HitPoints / 3;
                        }
                        GameMenu.SwitchToMenu("town_scamfailed");
                    }
            }, delegate (MenuCallbackArgs args, CampaignTime dt)
            {
                // Progress is elapsed hours divided by the three-hour target, so 1.5 hours shows
                // as 0.5.
                args.MenuContext.GameMenu.SetProgressOfWaitingInMenu(this._startTime.ElapsedHoursUntilNow / 3f);
            }, GameMenu.MenuAndOptionType.WaitMenuShowOnlyProgressOption, GameOverlays.MenuOverlayType.None, 0f, GameMenu.MenuFlags.None, null);

            // Stopping before the wait ends skips the outcome delegate entirely: no gold, crime,
            // experience or timestamp changes.
            campaignGameSystemStarter.AddGameMenuOption("town_scam_wait", "fourb_town_wait_leave", "{=FoCom12}Stop and Leave", delegate (MenuCallbackArgs args)
            {
                args.optionLeaveType = GameMenuOption.LeaveType.Leave;
                return true;
            }, delegate (MenuCallbackArgs args)
            {
                InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=FoSca03}You decided to end your attempt, avoiding any consequences.").ToString()));
                GameMenu.SwitchToMenu("town_fourberie");
            }, false, -1, false);

            // Success returns to the `"town_fourberie"` menu, so the player stays in town.
            campaignGameSystemStarter.AddGameMenu("town_scamsuccess", "{=FoSca04}Your scam was a success, you got some denars and improved your roguery skill.", delegate (MenuCallbackArgs args) { }, GameOverlays.MenuOverlayType.SettlementWithBoth, GameMenu.MenuFlags.None, null);
            campaignGameSystemStarter.AddGameMenuOption("town_scamsuccess", "town_fourb_back", "{=FoCom13}Back to previous", BackCondition, delegate (MenuCallbackArgs args)
            {
                GameMenu.SwitchToMenu("town_fourberie");

            }, true, -1, false);

            campaignGameSystemStarter.AddGameMenu("town_scamfailed", "{=FoSca05}Your attempt was a complete fail. You are being beaten up by the guards and kicked out of the town. You lost some denars as well...", delegate (MenuCallbackArgs args) { }, GameOverlays.MenuOverlayType.SettlementWithBoth, GameMenu.MenuFlags.None, null);
            // Failure ends the encounter instead, putting the player outside the town.
            campaignGameSystemStarter.AddGameMenuOption("town_scamfailed", "town_fourb_back", "{=FoCom14}Ouch...", BackCondition, delegate (MenuCallbackArgs args)
            {
                PlayerEncounter.LeaveSettlement();
                PlayerEncounter.Finish(true);
            }, false, -1, false);

            }

       
    }
}
