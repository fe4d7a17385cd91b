/*
 * Runs a town plot scheme as a chain of game menus. Confirming a plot spends villainy points and
 * enters a timed wait, and when the wait ends a roll decides success or failure, each with its own
 * crime, experience and town effects. After a success the player can join a riot: their troops are
 * set aside and replaced with townsfolk, a hidden party built from the town's culture is spawned,
 * and an alley fight starts. When the fight ends, the init of town_riotfightsub finalizes it,
 * restores the saved troops, removes the riot party and applies the outcome, coordinated through
 * _isReadyToBeFinalized, _FourbParty and _playerTroopsF.
 */
using System;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.Overlay;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.ObjectSystem;
using TaleWorlds.SaveSystem;


namespace Fourberie
{
    partial class FourberieBehavior : CampaignBehaviorBase
    {
        /// <summary>
        /// Registers every menu and option of the plot chain on the given starter; menu ids used in
        /// SwitchToMenu calls elsewhere in this method must match the ids added here.
        /// </summary>
        private void MenuPlotF(CampaignGameStarter campaignGameSystemStarter)
        {
			
			// Whether the option is shown is decided by ActionPlot; the fee depends on whether the
			// town owner's faction is at war with the player's faction.
			campaignGameSystemStarter.AddGameMenuOption("town_fourberie", "town_visitplot", "{=FoPlot01}Arrange a plot", new GameMenuOption.OnConditionDelegate(this.ActionPlot), delegate (MenuCallbackArgs _)
			{
				// Fight against someone else than player
                if (!Settlement.CurrentSettlement.OwnerClan.MapFaction.IsAtWarWith(Hero.MainHero.Clan.MapFaction))
				{
					int prosp = (int)Settlement.CurrentSettlement.Prosperity;
					int plotfee = 50;
					// The check is strict, so a player with exactly 50 points may pay the fee.
					if (_villainy < plotfee)
					{
                        InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoCom04}Be more villain").ToString(), new TextObject("{=FoCom05}You need at least {LIMITVIL} in villainy. Current rate is {VILLAINY} points.").SetTextVariable("LIMITVIL", plotfee.ToString()).SetTextVariable("VILLAINY", _villainy.ToString()).ToString(), true, false, new TextObject("{=FoCom01}Okay").ToString(), "", null, null, ""), false);
					}
					else
					{
                        // The day count only feeds the prompt text; for example, prosperity 4800
                        // gives 4800/400/24 = 0.5, shown as "0.5" day(s), while the actual wait
                        // length comes from _duration.
                        float temp = ((Fief)Settlement.CurrentSettlement.Town).Prosperity / 400f / 24f;
	 					double duree = Math.Round(temp, 1);
                        InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoPlot01}Arrange a plot").ToString(), new TextObject("{=FoPlot04}Do you want to spend {PLOTFEE} points to scheme a plot (you have {VILLAINY})? You will stay in town for {PROSPERO} day(s).").SetTextVariable("PLOTFEE", plotfee.ToString()).SetTextVariable("VILLAINY", _villainy.ToString()).SetTextVariable("PROSPERO",duree.ToString()).ToString(), true, true, new TextObject("{=FoCom02}Yeah").ToString(), new TextObject("{=FoCom25}Not now").ToString(), delegate ()
                        {
							// The fee is taken only when the player confirms, before the timer
							// starts; "Not now" leaves villainy untouched.
							_villainy -= plotfee;
							StartTimerAction();
                        }, delegate()
                        {

                        }, ""), true);
					}
				}
				// Fight versus player faction
				else
				{
					int prosp = (int)Settlement.CurrentSettlement.Prosperity;
					// Against a faction at war with the player the fee drops to 5 points, so plots
					// there cost a tenth as much.
					int plotfee = 5;
					if (_villainy < plotfee)
					{
                        InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoCom04}Be more villain").ToString(), new TextObject("{=FoCom05}You need at least {LIMITVIL} in villainy. Current rate is {VILLAINY} points.").SetTextVariable("LIMITVIL", plotfee.ToString()).SetTextVariable("VILLAINY", _villainy.ToString()).ToString(), true, false, new TextObject("{=FoCom01}Okay").ToString(), "", null, null, ""), false);
					}
					else
					{
                        float temp = ((Fief)Settlement.CurrentSettlement.Town).Prosperity / 400f / 24f;
	 					double duree = Math.Round(temp, 1);
                        InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoPlot01}Arrange a plot").ToString(), new TextObject("{=FoPlot04}Do you want to spend {PLOTFEE} points to scheme a plot (you have {VILLAINY})? You will stay in town for {PROSPERO} day(s).").SetTextVariable("PLOTFEE", plotfee.ToString()).SetTextVariable("VILLAINY", _villainy.ToString()).SetTextVariable("PROSPERO", duree.ToString()).ToString(), true, true, new TextObject("{=FoCom02}Yeah").ToString(), new TextObject("{=FoCom25}Not now").ToString(), delegate ()
                        {
							_villainy -= plotfee;
							StartTimerAction();
                        }, delegate ()
                        {

                        }, ""), true);
					}
				}
			}, false, -1, false);
			
            // Wait menu shown while the plot runs; its consequence fires when the wait completes
            // and resolves the plot.
            campaignGameSystemStarter.AddWaitGameMenu("town_plot_wait", "{=FoCom35}You could hire some agents to help you with your scheme. So far things seem to go well...", new OnInitDelegate(delegate(MenuCallbackArgs args)
            {
                // The target wait is _duration hours, starting at zero progress.
                args.MenuContext.GameMenu.SetTargetedWaitingTimeAndInitialProgress(_duration, 0f);
                args.MenuContext.GameMenu.SetProgressOfWaitingInMenu(0f);
            }), new OnConditionDelegate(delegate(MenuCallbackArgs args)
            {
                args.MenuContext.GameMenu.SetProgressOfWaitingInMenu(0f);
                // Marks the single option as a wait option so the menu displays only progress.
                args.optionLeaveType = GameMenuOption.LeaveType.Wait;
				return true;
            }), new OnConsequenceDelegate(delegate(MenuCallbackArgs args)
            {
				// A fresh Random is created for each resolution, seeded by the runtime.
				Random rnd = new Random();
				// Next(1,101) yields an integer from 1 to 100 inclusive.
				float chance = rnd.Next(1,101);
				float skill = Hero.MainHero.GetSkillValue(DefaultSkills.Roguery);
				float bonusrogue = skill / 15f;
				// With zero Roguery, rolls 25 to 100 succeed, 76 of 100; Roguery 150 adds 10, so
				// rolls 15 and up succeed (86 of 100); from Roguery 360 the bonus of 24 makes
				// every roll succeed.
				if (chance + bonusrogue >= 25f) // 75% + skillpoints/15 chance to be a total success
				{
					// Effects of the successful plot
                    ChangeCrimeRatingAction.Apply(Settlement.CurrentSettlement.MapFaction, 7f, true);
                    // Success grants more Roguery experience than failure (1000 against 500) plus
                    // Tactics experience.
                    Hero.MainHero.AddSkillXp(DefaultSkills.Roguery, 1000f);
					Hero.MainHero.AddSkillXp(DefaultSkills.Tactics, 500f);
					// Success drops loyalty and security and swells the militia while killing up
					// to 60 garrison men, if a garrison exists.
					Settlement.CurrentSettlement.Town.Loyalty -= 35f;
					Settlement.CurrentSettlement.Town.Security -= 50f;
					Settlement.CurrentSettlement.Militia += 60f;
					((Fief)Settlement.CurrentSettlement.Town).GarrisonParty?.MemberRoster.KillNumberOfMenRandomly(60, false);
					
					// Faction influence if applicable
					bool isHeroMercenary = Hero.MainHero.Clan.IsUnderMercenaryService;
					// Influence is granted only when both hold: the clan serves as mercenaries and
					// the town's faction is at war with the player's faction.
					bool settAtWar = Settlement.CurrentSettlement.MapFaction.IsAtWarWith(Hero.MainHero.MapFaction);
					if(isHeroMercenary & settAtWar) { Hero.MainHero.Clan.Influence += 50f; }
                    // Success leads to the menu that offers joining the riot.
                    GameMenu.SwitchToMenu("town_plotsuccess");
				}
				else
				{
					// At least I tried!
                    ChangeCrimeRatingAction.Apply(Settlement.CurrentSettlement.MapFaction, 20f, true);
                    // Failure still gives Roguery experience, costs 15 relation with the owner
                    // clan's leader and adds a larger crime rating (20 against 7).
                    Hero.MainHero.AddSkillXp(DefaultSkills.Roguery, 500f);
                    ChangeRelationAction.ApplyPlayerRelation(Settlement.CurrentSettlement.OwnerClan.Leader, -15, true, true);
                    GameMenu.SwitchToMenu("town_plotfailed");
				}
            }), new OnTickDelegate(delegate(MenuCallbackArgs args, CampaignTime dt)
            {
                // Progress is elapsed hours since _startTime divided by _duration, so _startTime
                // must be set when the wait begins, and a zero _duration gives an undefined ratio.
                args.MenuContext.GameMenu.SetProgressOfWaitingInMenu(this._startTime.ElapsedHoursUntilNow / this._duration);
            }), GameMenu.MenuAndOptionType.WaitMenuShowOnlyProgressOption, GameOverlays.MenuOverlayType.None, 0f, GameMenu.MenuFlags.None, null);
			
            // Leaving the wait skips the roll entirely, so neither success nor failure effects
            // apply, and the already deducted fee is not restored.
            campaignGameSystemStarter.AddGameMenuOption("town_plot_wait", "fourb_town_wait_leave", "{=FoPlot05}Stop everything, but expect no refund.", new GameMenuOption.OnConditionDelegate(delegate(MenuCallbackArgs args)
            {
                args.optionLeaveType = GameMenuOption.LeaveType.Leave;
				return true;
            }), new GameMenuOption.OnConsequenceDelegate(delegate(MenuCallbackArgs args)
            {
                InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=FoSca03}You decided to end your attempt, avoiding any consequences.").ToString()));
                // Returns to the mod's town menu rather than leaving the settlement.
                GameMenu.SwitchToMenu("town_fourberie");
            }), false, -1, false);
			
			// Failed, menu to leave town
			campaignGameSystemStarter.AddGameMenu("town_plotfailed", "{=FoCom38}Your attempt was discovered and failed. You decide to leave the town before getting in serious trouble...", new OnInitDelegate(delegate(MenuCallbackArgs args)
            {

            }), GameOverlays.MenuOverlayType.SettlementWithBoth, GameMenu.MenuFlags.None, null);
            // After a failed plot the player is pushed out of the town and the encounter is
            // closed.
            campaignGameSystemStarter.AddGameMenuOption("town_plotfailed", "town_fourb_back", "{=FoCom39}A close one...", new GameMenuOption.OnConditionDelegate(this.BackCondition), new GameMenuOption.OnConsequenceDelegate(delegate (MenuCallbackArgs _)
			{
                PlayerEncounter.LeaveSettlement();
				PlayerEncounter.Finish(true);
			}), false, -1, false);
			
			// Success only, menu to leave town, riot to go through
			campaignGameSystemStarter.AddGameMenu("town_plotsuccess", "{=FoPlot06}Your plot was a success. Town inhabitants become agressive and show their discontent against current owner.\nSome of them are joining the militia.", new OnInitDelegate(delegate(MenuCallbackArgs args)
            {

            }), GameOverlays.MenuOverlayType.SettlementWithBoth, GameMenu.MenuFlags.None, null);
            // The success menu's only exit is a prompt: joining the riot starts the fight,
            // declining goes straight to the leave menu.
            campaignGameSystemStarter.AddGameMenuOption("town_plotsuccess", "town_fourb_back", "{=FoCom36}Time to go...", new GameMenuOption.OnConditionDelegate(this.BackCondition), new GameMenuOption.OnConsequenceDelegate(delegate (MenuCallbackArgs _)
			{
                InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoPlot07}Riot in town").ToString(), new TextObject("{=FoPlot08}On your way to the gate, you come across a small mob of angry people.\nWell armed guards are coming to definitely stop them...").ToString(), true, true, new TextObject("{=FoPlot09}Join the riot").ToString(), new TextObject("{=FoPlot10}Get out of here").ToString(), delegate ()
                {
					this.PlotRiotFight();
                }, delegate ()
                {
					GameMenu.SwitchToMenu("town_plotfailed2");
                }, ""), true);
			}), false, -1, false);

            // Shared exit menu reached after declining the riot or after winning it.
            campaignGameSystemStarter.AddGameMenu("town_plotfailed2", "{=FoCom40}Now it is really time to leave this place.", new OnInitDelegate(delegate (MenuCallbackArgs args)
            {

            }), GameOverlays.MenuOverlayType.SettlementWithBoth, GameMenu.MenuFlags.None, null);
            campaignGameSystemStarter.AddGameMenuOption("town_plotfailed2", "town_fourb_back", "{=FoCom09}Leave", new GameMenuOption.OnConditionDelegate(this.BackCondition), new GameMenuOption.OnConsequenceDelegate(delegate (MenuCallbackArgs _)
            {
                PlayerEncounter.LeaveSettlement();
                PlayerEncounter.Finish(true);
            }), false, -1, false);
			
			// End of success riot
            campaignGameSystemStarter.AddGameMenu("town_riotfightsub", "", new OnInitDelegate(this.riot_after_fight_init), GameOverlays.MenuOverlayType.SettlementWithBoth, GameMenu.MenuFlags.None, null);
		}
		
        /// <summary>
        /// Init of the post-fight menu; it acts only when PlotRiotFight has set
        /// _isReadyToBeFinalized, and clearing the flag afterwards keeps later inits of this menu
        /// from finalizing the battle a second time.
        /// </summary>
        private void riot_after_fight_init(MenuCallbackArgs args)
        {
            if (this._isReadyToBeFinalized)
            {

                // The winner is read before FinalizeBattle and then passed on to decide the
                // aftermath.
                bool hasPlayerwon = PlayerEncounter.Battle.WinningSide == PlayerEncounter.Battle.PlayerSide;
                PlayerEncounter.Current.FinalizeBattle();
				this.RiotPlayerEncounterResult(hasPlayerwon);
                this._isReadyToBeFinalized = false;
            }
        }

        /// <summary>
        /// Closes the battle encounter, reopens a settlement encounter in the same town, restores
        /// the player's troops and applies the win or loss effects.
        /// </summary>
        private void RiotPlayerEncounterResult(bool hasPlayerwonf)
        {
            PlayerEncounter.Finish(false);
            // A new settlement encounter lets the following town menus run after the battle
            // encounter is finished.
            EncounterManager.StartSettlementEncounter(MobileParty.MainParty,Settlement.CurrentSettlement);

            bool isHeroMercenary = Hero.MainHero.Clan.IsUnderMercenaryService;
            bool settAtWar = Settlement.CurrentSettlement.MapFaction.IsAtWarWith(Hero.MainHero.MapFaction);			 
		    // Same mercenary-and-war rule as the plot success, but for half the influence.
		    if(isHeroMercenary & settAtWar) { Hero.MainHero.Clan.Influence += 25f; }
			
			// basic things for exit, removing parties, reinstating hp
			this._processchck = false;
            // Counts healthy surviving townsfolk before they are stripped away; for example, 8
            // left of whom 3 are wounded gives 5.
            int hp_alive = PartyBase.MainParty.MemberRoster.GetTroopRoster().Where(t => !t.Character.IsPlayerCharacter).Sum(t => t.Number - t.WoundedNumber);
            PartyBase.MainParty.MemberRoster.RemoveIf((TroopRosterElement t) => !t.Character.IsPlayerCharacter);
            TroopCopyBack();
			this._playerTroopsF.Clear();
			
			// Despawning the riot set
			if (this._FourbParty != null)
			{
				// The hidden riot party is removed whether the fight was won or lost.
				this._FourbParty.RemoveParty();
			}
			
			// In case of win : riot aftermath then collect battle rewards
            if (hasPlayerwonf == true)
            {
				
				// A win with no healthy townsfolk left gives no town effects and no gold.
				if(hp_alive > 0)
				{
					Settlement.CurrentSettlement.Town.Loyalty -= 10f;
					Settlement.CurrentSettlement.Town.Security -= 50f;
					Settlement.CurrentSettlement.Militia += 30f;
					((Fief)Settlement.CurrentSettlement.Town).GarrisonParty?.MemberRoster.KillNumberOfMenRandomly(30, false);

					// Gold is 456 per healthy survivor; 5 survivors give 2280 denars.
					int plusloot = hp_alive * 456 ;
					Hero.MainHero.ChangeHeroGold(plusloot);
                    InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoPlot11}A tough fight").ToString(),
                        new TextObject("{=FoPlot12}The few left thanked you for your help and rewarded you.\n The words about this fight spread among the population...").ToString(), true, false, new TextObject("{=FoCom01}Okay").ToString(), "", null, null, ""), false);
					InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=FoCom41}You got {GAIN} denars").SetTextVariable("GAIN", plusloot.ToString()).ToString()));
				}
				else
				{
                    InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoPlot13}Blood bath").ToString(),
                        new TextObject("{=FoPlot14}You survived but couldn't avoid the carnage.").ToString(), true, false, new TextObject("{=FoCom24}Damn it!").ToString(), "", null, null, ""), false);
				}
                // Both win outcomes end on the leave menu.
                GameMenu.SwitchToMenu("town_plotfailed2");
            }
            else
            {
				// In case of Fail
                ChangeCrimeRatingAction.Apply(Settlement.CurrentSettlement.MapFaction, 20f, true);
                // A loss adds crime and sends the player into the taken-prisoner menu.
                GameMenu.SwitchToMenu("menu_captivity_castle_taken_prisoner");
            }
        }

        /// <summary>
        /// Builds the opposing force: 10 infantry of the town's culture (6 at level 16, 2 at level
        /// 21, 2 at level 26), placed at the town gate, kept hidden and stored in _FourbParty so it
        /// can be removed after the fight.
        /// </summary>
        private MobileParty CreateRiotParty()
        {
            this._processchck = true;
			
            MobileParty riotParty = MBObjectManager.Instance.CreateObject<MobileParty>("town_encounter_riotfight_party");
            riotParty.InitializeMobileParty(new TroopRoster(riotParty.Party), new TroopRoster(riotParty.Party), Settlement.CurrentSettlement.GatePosition, 1f, 0f);
            riotParty.SetCustomName(new TextObject("Garrison assault"));
            // Each tier takes the first character in CharacterObject.All matching soldier,
            // infantry, the exact level and the town's culture.
            riotParty.MemberRoster.AddToCounts(Enumerable.FirstOrDefault<CharacterObject>(CharacterObject.All, (CharacterObject t) => t.IsSoldier && t.IsInfantry && t.Level == 16 && t.Culture == Settlement.CurrentSettlement.Culture), 6, true, 0, 0, true, -1);
            riotParty.MemberRoster.AddToCounts(Enumerable.FirstOrDefault<CharacterObject>(CharacterObject.All, (CharacterObject t) => t.IsSoldier && t.IsInfantry && t.Level == 21 && t.Culture == Settlement.CurrentSettlement.Culture), 2, true, 0, 0, true, -1);
            riotParty.MemberRoster.AddToCounts(Enumerable.FirstOrDefault<CharacterObject>(CharacterObject.All, (CharacterObject t) => t.IsSoldier && t.IsInfantry && t.Level == 26 && t.Culture == Settlement.CurrentSettlement.Culture), 2, true, 0, 0, true, -1);
			this._FourbParty = riotParty;
			
			// So that it does not interfere with its game system but that it can be found by its event
			riotParty.IsVisible = false;
            // The party is put inside the settlement so the encounter can pair it with the player
            // there.
            EnterSettlementAction.ApplyForParty(riotParty, Settlement.CurrentSettlement);
			return riotParty;
        }

		/// <summary>
		/// Order matters: the riot party is created and the player's troops saved before they are
		/// replaced, the encounter is restarted, the post-fight menu and flag are prepared, and
		/// only then does the battle start.
		/// </summary>
		private void PlotRiotFight()
		{
			// Setting the environment (walls)
            int wallLev = Settlement.CurrentSettlement.Town.GetWallLevel();
            MobileParty fourbParty = this.CreateRiotParty();
            // Ensures the new party counts as inside the town even if entering did not set it.
            if (fourbParty.CurrentSettlement == null)
            {
	            fourbParty.CurrentSettlement = Settlement.CurrentSettlement;
            }
			
            // Taking and protecting player stuff beforehands
			this.TroopCutCopy();
			PartyBase.MainParty.MemberRoster.RemoveIf((TroopRosterElement t) => !t.Character.IsPlayerCharacter);
			
			// Filling player with a total of 30 fake troops
			try
            {
				// Fills the player side with 15 townsmen and 15 townswomen of the town's culture,
				// found by string id.
				PartyBase.MainParty.MemberRoster.AddToCounts(Enumerable.FirstOrDefault<CharacterObject>(CharacterObject.All, (CharacterObject t) => t.StringId == "townsman_" + Settlement.CurrentSettlement.Culture.StringId), 15, true, 0, 0, true, -1);																																				  
            	PartyBase.MainParty.MemberRoster.AddToCounts(Enumerable.FirstOrDefault<CharacterObject>(CharacterObject.All, (CharacterObject t) => t.StringId == "townswoman_" + Settlement.CurrentSettlement.Culture.StringId), 15, true, 0, 0, true, -1);
			}
			catch
			{
				// If an exception is thrown while adding them, 30 empire townsmen are added
				// instead.
				PartyBase.MainParty.MemberRoster.AddToCounts(Enumerable.FirstOrDefault<CharacterObject>(CharacterObject.All, (CharacterObject t) => t.StringId == "townsman_empire"), 30, true, 0, 0, true, -1);
			}
			
			// Initiates encounter, turns into alley fight
			PlayerEncounter.RestartPlayerEncounter(PartyBase.MainParty, fourbParty.Party, false);
			// Initiates the after-battle menu
			GameMenu.ActivateGameMenu("town_riotfightsub");
			// sets bool used in GameMenuInits to true, this'll be used to finalize the battle
			this._isReadyToBeFinalized = true;
			// forces the battle to be defined as an alley battle
			PlayerEncounter.Current.ForceAlleyFight = true;
            // The fight is opened in the scene of the town's "center" location, with the scene and
            // the mission both chosen by the wall level read at the start.
            PlayerEncounter.StartBattle();
            CampaignMission.OpenAlleyFightMission(Settlement.CurrentSettlement.LocationComplex.GetLocationWithId("center").GetSceneName(wallLev), wallLev);
		}
    }
}
