/*
 * Adds a "Grand heist" crime to the town menu. The player accepts a plan, may pay for extra thugs,
 * waits through a timed menu, then fights a hidden convoy party in an alley mission.
 * CarambushFight stashes the player's troops, fills the roster with gangsters, restarts the
 * encounter and opens the mission. When the after-fight menu opens, carambush_after_fight_init
 * finalizes the battle once, and CarambushPlayerEncounterResult restores the troops, removes the
 * convoy and sends the player to success or captivity. RobFight and CreateRobParty follow the same
 * pattern for a lone robbery in the lord's hall against two guards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.Overlay;
using TaleWorlds.Core;
using TaleWorlds.Localization;
using TaleWorlds.ObjectSystem;
using TaleWorlds.SaveSystem;

namespace Fourberie
{
    partial class FourberieBehavior : CampaignBehaviorBase
    {

		/// <summary>
		/// Builds a guard party at the current settlement's gate and registers it as _FourbParty
		/// inside that settlement. For the six listed cultures it holds one militia veteran
		/// spearman and the first level-26 infantry soldier of that culture; any other culture gets
		/// one each of two mercenary types. Settlement.CurrentSettlement must be set when this
		/// runs.
		/// </summary>
		private MobileParty CreateRobParty()
		{
			// Marks a fight as in progress; CarambushPlayerEncounterResult sets it back to false
			// after the heist fight.
			_processchck = true;
			MobileParty mobileParty = MBObjectManager.Instance.CreateObject<MobileParty>("castle_encounter_rob_party");
			mobileParty.InitializeMobileParty(new TroopRoster(mobileParty.Party), new TroopRoster(mobileParty.Party), Settlement.CurrentSettlement.GatePosition, 1f,
				0f);
			mobileParty.SetCustomName(new TextObject(Settlement.CurrentSettlement.Name + "'s guards"));
			// Count added per troop type, so with 1 the guard party has two men.
			int num = 1;
			switch (Settlement.CurrentSettlement.Culture.StringId)
			{
				case "empire":
					mobileParty.MemberRoster.AddToCounts(
						CharacterObject.All.FirstOrDefault(t => t.StringId == "imperial_militia_veteran_spearman"),
						num);
					mobileParty.MemberRoster.AddToCounts(
						CharacterObject.All.FirstOrDefault(t => t.IsSoldier && t.IsInfantry && t.Level == 26 && t.Culture == Settlement.CurrentSettlement.Culture),
						num);
					break;
				case "aserai":
					mobileParty.MemberRoster.AddToCounts(
						CharacterObject.All.FirstOrDefault(t => t.StringId == "aserai_militia_veteran_spearman"),
						num);
					mobileParty.MemberRoster.AddToCounts(
						CharacterObject.All.FirstOrDefault(t => t.IsSoldier && t.IsInfantry && t.Level == 26 && t.Culture == Settlement.CurrentSettlement.Culture),
						num);
					break;
				case "battania":
					mobileParty.MemberRoster.AddToCounts(
						CharacterObject.All.FirstOrDefault(t => t.StringId == "battanian_militia_veteran_spearman"),
						num);
					mobileParty.MemberRoster.AddToCounts(
						CharacterObject.All.FirstOrDefault(t => t.IsSoldier && t.IsInfantry && t.Level == 26 && t.Culture == Settlement.CurrentSettlement.Culture),
						num);
					break;
				case "khuzait":
					mobileParty.MemberRoster.AddToCounts(
						CharacterObject.All.FirstOrDefault(t => t.StringId == "khuzait_militia_veteran_spearman"),
						num);
					mobileParty.MemberRoster.AddToCounts(
						CharacterObject.All.FirstOrDefault(t => t.IsSoldier && t.IsInfantry && t.Level == 26 && t.Culture == Settlement.CurrentSettlement.Culture),
						num);
					break;
				case "vlandia":
					mobileParty.MemberRoster.AddToCounts(
						CharacterObject.All.FirstOrDefault(t => t.StringId == "vlandian_militia_veteran_spearman"),
						num);
					mobileParty.MemberRoster.AddToCounts(
						CharacterObject.All.FirstOrDefault(t => t.IsSoldier && t.IsInfantry && t.Level == 26 && t.Culture == Settlement.CurrentSettlement.Culture),
						num);
					break;
				case "sturgia":
					mobileParty.MemberRoster.AddToCounts(
						CharacterObject.All.FirstOrDefault(t => t.StringId == "sturgian_militia_veteran_spearman"),
						num);
					mobileParty.MemberRoster.AddToCounts(
						CharacterObject.All.FirstOrDefault(t => t.IsSoldier && t.IsInfantry && t.Level == 26 && t.Culture == Settlement.CurrentSettlement.Culture),
						num);
					break;
				default:
					mobileParty.MemberRoster.AddToCounts(CharacterObject.All.FirstOrDefault(t => t.StringId == "mercenary_7"), num);
					mobileParty.MemberRoster.AddToCounts(CharacterObject.All.FirstOrDefault(t => t.StringId == "mercenary_1"), num);
					break;
			}

			_FourbParty = mobileParty;
			// Hidden so the spawned party never shows on the campaign map, then placed inside the
			// settlement so the encounter starts from within the town.
			mobileParty.IsVisible = false;
			EnterSettlementAction.ApplyForParty(mobileParty, Settlement.CurrentSettlement);
			return mobileParty;
		}

		/// <summary>
		/// Runs the robbery fight with the player alone. The party is stashed and stripped to the
		/// hero. The hero's civilian outfit is backed up, replaced with random villager civilian
		/// gear of the settlement's culture, and then armed with a hammer and throwing stones
		/// before the alley mission opens in the lord's hall.
		/// </summary>
		private void RobFight()
		{
			TroopCutCopy();
			PartyBase.MainParty.MemberRoster.RemoveIf((TroopRosterElement t) => !t.Character.IsPlayerCharacter);
			// The clone keeps the hero's own civilian outfit in _equipbckup before FillFrom
			// overwrites it below.
			_equipbckup = Hero.MainHero.CivilianEquipment.Clone(false);
			switch (Settlement.CurrentSettlement.Culture.StringId)
			{
				case "empire":
					Hero.MainHero.CivilianEquipment.FillFrom(CharacterObject.Find("villager_empire").RandomCivilianEquipment, true);
					break;
				case "aserai":
					Hero.MainHero.CivilianEquipment.FillFrom(CharacterObject.Find("villager_aserai").RandomCivilianEquipment, true);
					break;
				case "battania":
					Hero.MainHero.CivilianEquipment.FillFrom(CharacterObject.Find("villager_battania").RandomCivilianEquipment, true);
					break;
				case "khuzait":
					Hero.MainHero.CivilianEquipment.FillFrom(CharacterObject.Find("villager_khuzait").RandomCivilianEquipment, true);
					break;
				case "vlandia":
					Hero.MainHero.CivilianEquipment.FillFrom(CharacterObject.Find("villager_vlandia").RandomCivilianEquipment, true); ;
					break;
				case "sturgia":
					Hero.MainHero.CivilianEquipment.FillFrom(CharacterObject.Find("villager_sturgia").RandomCivilianEquipment, true);;
					break;
				default:
					Hero.MainHero.CivilianEquipment.FillFrom(CharacterObject.Find("mercenary_1").RandomCivilianEquipment, true);
					break;
			}

			// Wall level picks the lord's hall scene variant and is also passed as the mission's
			// level, so it is read once and used for both.
			int walllevelF = Settlement.CurrentSettlement.Town.GetWallLevel();
			MobileParty mobileParty = CreateRobParty();
			// If entering the settlement left the party's CurrentSettlement unset, it is assigned
			// directly so the party counts as inside the town.
			if (mobileParty.CurrentSettlement == null)
			{
				mobileParty.CurrentSettlement = Settlement.CurrentSettlement;
			}
			ItemObject itemObject10 = MBObjectManager.Instance.GetObject<ItemObject>("peasant_hammer_2_t1");
            // Weapon slots 0 to 3 get one hammer and three separate throwing-stone items on the
            // player character's first civilian set.
            CharacterObject.PlayerCharacter.FirstCivilianEquipment.AddEquipmentToSlotWithoutAgent(EquipmentIndex.Weapon0,
				new EquipmentElement(itemObject10));
			ItemObject itemObject11 = MBObjectManager.Instance.GetObject<ItemObject>("throwing_stone");
			CharacterObject.PlayerCharacter.FirstCivilianEquipment.AddEquipmentToSlotWithoutAgent(EquipmentIndex.Weapon1,
				new EquipmentElement(itemObject11));
			CharacterObject.PlayerCharacter.FirstCivilianEquipment.AddEquipmentToSlotWithoutAgent(EquipmentIndex.Weapon2,
				new EquipmentElement(itemObject11));
			CharacterObject.PlayerCharacter.FirstCivilianEquipment.AddEquipmentToSlotWithoutAgent(EquipmentIndex.Weapon3,
				new EquipmentElement(itemObject11));
			// Here the guard party is passed first and the main party second, the opposite order
			// from CarambushFight.
			PlayerEncounter.RestartPlayerEncounter(mobileParty.Party, PartyBase.MainParty, false);
			// The after-fight menu is activated before the battle starts so it is the menu shown
			// when the mission closes; _isReadyToBeFinalized tells its init handler to finalize.
			GameMenu.ActivateGameMenu("castle_robsub2");
			_isReadyToBeFinalized = true;
			PlayerEncounter.Current.ForceAlleyFight = true;
			PlayerEncounter.StartBattle();
			CampaignMission.OpenAlleyFightMission(Settlement.CurrentSettlement.LocationComplex.GetLocationWithId("lordshall").GetSceneName(walllevelF),
				walllevelF);
		}

		/// <summary>
		/// Registers the heist menus. The chain is: option in town_fourberie, then two inquiries,
		/// then the wait menu town_carambush_wait, then town_carambushattack, then the fight, then
		/// town_carambushsub2, which leads to town_carambushsuccess or captivity.
		/// </summary>
		private void MenuCarambushF(CampaignGameStarter campaignGameSystemStarter)
		{
			campaignGameSystemStarter.AddGameMenuOption("town_fourberie", "town_visitcarambush", "{=FoGrHe01}Grand heist", ActionCarambush_cond, delegate (MenuCallbackArgs args)
			{
				// Clears this town's stored heist time when a plan starts; the Attack! option
				// records a fresh time.
				towncarambushtiming.Remove(Settlement.CurrentSettlement.Town);
				// The int cast binds before the multiply. With Security 50 and Prosperity 3000:
				// guardstate 350, towngain min(12000, 16000) = 12000, profit max(4000, 11650) =
				// 11650, which rounds down to an estimate of 11000.
				int guardstate = (int)Settlement.CurrentSettlement.Town.Security * 7;
				int towngain = Math.Min((int)Settlement.CurrentSettlement.Town.Prosperity * 4, 16000);
				var profit = Math.Max(1000 + (int)Settlement.CurrentSettlement.Town.Prosperity, towngain - guardstate);
				var profitrounded = profit / 1000;
				int estiprofit = profitrounded * 1000;

				partnerfee();
				// partnerfee() must set _partnerfee first and it must be nonzero. Integer
				// division: an estimate of 11000 with _partnerfee 5 gives 2200 denars.
				int hiremerc = estiprofit / _partnerfee;

				InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoGrHe02}Plan a heist").ToString(),
					new TextObject("{=FoGrHe03}You discussed with local gang leader {GANGLEAD} and both estimated a possible gain of {ESTIPROF} denars. \n The attack is planned for tonight!")
						.SetTextVariable("GANGLEAD", _gangLeader.Name.ToString())
						.SetTextVariable("ESTIPROF", estiprofit.ToString()).ToString(), true,
					true, new TextObject("{=FoCom29}Let's do it!").ToString(), new TextObject("{=FoCom25}Not now").ToString(), delegate
					{
						// Second inquiry: the accept button buys extra thugs, and the decline
						// button also calls StartTimerAction3, so the heist goes ahead with the
						// base number of thugs.
						InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoGrHe04}Nothing is free").ToString(),
							new TextObject("{=FoGrHe05}{GANGLEAD} ordered some thugs to back you up... And told you that if you need more support, you have to pay now {HIREMERC} denars...\n In case you forgot, the estimation was {ESTIPROF} denars...")
								.SetTextVariable("GANGLEAD", _gangLeader.Name.ToString())
								.SetTextVariable("HIREMERC", hiremerc.ToString())
								.SetTextVariable("ESTIPROF", estiprofit.ToString()).ToString(), true,
							true, new TextObject("{=FoCom30}What a...").ToString(), new TextObject("{=FoCom03}Nah, I'm good").ToString(),
							delegate
							{
								// Too little gold shows a notice and returns to the town menu
								// without starting the timer.
								if (Hero.MainHero.Gold < hiremerc)
								{
									InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoCom31}Not enough money").ToString(),
										new TextObject("{=FoCom32}Come back when you have the money!").ToString(), true, false,
										new TextObject("{=FoCom01}Okay").ToString(),
										"", null, null), false);
									GameMenu.SwitchToMenu("town_fourberie");
								}
								else
								{
									Hero.MainHero.ChangeHeroGold(-hiremerc);
									// Read by CarambushFight to double the thug count; cleared
									// after the fight or on cancelling.
									_getsomehelp = true;
									StartTimerAction3();
								}
							}, StartTimerAction3), true);
					}, () => GameMenu.SwitchToMenu("town_fourberie")), true);
			}, false, -1, false);
			// The wait menu's length is _duration and its progress is hours elapsed since
			// _startTime divided by _duration, so both must be set before this menu opens. When
			// waiting completes it switches to the attack menu.
			campaignGameSystemStarter.AddWaitGameMenu("town_carambush_wait", "{=FoGrHe06}You and your men have found the perfect spot for the ambush...", delegate (MenuCallbackArgs args)
			{
				args.MenuContext.GameMenu.SetTargetedWaitingTimeAndInitialProgress(_duration, 0f);
				args.MenuContext.GameMenu.SetProgressOfWaitingInMenu(0f);
			}, delegate (MenuCallbackArgs args)
			{
				args.MenuContext.GameMenu.SetProgressOfWaitingInMenu(0f);
				args.optionLeaveType = GameMenuOption.LeaveType.Wait;
				return true;
			}, delegate (MenuCallbackArgs args)
			{
				GameMenu.SwitchToMenu("town_carambushattack");
			}, delegate (MenuCallbackArgs args, CampaignTime dt)
			{
				// For example, _duration 6 with 3 hours elapsed shows progress 0.5.
				args.MenuContext.GameMenu.SetProgressOfWaitingInMenu(this._startTime.ElapsedHoursUntilNow / this._duration);
			}, GameMenu.MenuAndOptionType.WaitMenuShowOnlyProgressOption);
			campaignGameSystemStarter.AddGameMenuOption("town_carambush_wait", "fourb_town_wait_leave", "{=FoCom20}Stop everything!", delegate (MenuCallbackArgs args)
			{
				args.optionLeaveType = GameMenuOption.LeaveType.Leave;
				return true;
			}, delegate
			{
				InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=FoSca03}You decided to end your attempt, avoiding any consequences.").ToString()));
				// Cancelling clears the paid help so a later attempt does not inherit it; the gold
				// paid is not returned.
				_getsomehelp = false;
				GameMenu.SwitchToMenu("town_fourberie");
			}, false, -1, false);
			campaignGameSystemStarter.AddGameMenu("town_carambushsuccess", "{=FoGrHe07}Grab the money!", delegate
				{
				}, GameOverlays.MenuOverlayType.SettlementWithBoth);
			// Rewards are given only when the player leaves the success menu. Profit is recomputed
			// from the town's current Security and Prosperity, unrounded, so with the numbers
			// above it pays 11650 against an estimate of 11000.
			campaignGameSystemStarter.AddGameMenuOption("town_carambushsuccess", "town_fourb_back", "{=FoCom09}Leave", BackCondition, delegate
			{
				_villainy += 4;
				ChangeRelationAction.ApplyPlayerRelation(_gangLeader, 5, true, true);
				ChangeCrimeRatingAction.Apply(Settlement.CurrentSettlement.MapFaction, 7f);
				_gangLeader.AddPower(2f);
				Hero.MainHero.AddSkillXp(DefaultSkills.Roguery, 1000f);
				Hero.MainHero.AddSkillXp(DefaultSkills.Tactics, 500f);
				int guardstate = (int)Settlement.CurrentSettlement.Town.Security * 7;
				int towngain = Math.Min((int)Settlement.CurrentSettlement.Town.Prosperity * 4, 16000);
				var profit = Math.Max(1000 + (int)Settlement.CurrentSettlement.Town.Prosperity, towngain - guardstate);
				Hero.MainHero.ChangeHeroGold(profit);
				InformationManager.DisplayMessage(new InformationMessage(
					new TextObject("{=FoCom41}You got {GAIN} denars")
						.SetTextVariable("GAIN", profit.ToString()).ToString()
				));

				// Security drops only after the payout has been computed, so this heist's payout
				// is not affected.
				Settlement.CurrentSettlement.Town.Security -= 5;
				GameMenu.SwitchToMenu("town_fourberie");
				// CarambushPlayerEncounterResult has normally removed and nulled _FourbParty
				// already, so this check usually does nothing.
				if (_FourbParty != null) _FourbParty.RemoveParty();
			});
			campaignGameSystemStarter.AddGameMenu("town_carambushattack", "{=FoGrHe08}They are approaching!", delegate
				{
				}, GameOverlays.MenuOverlayType.SettlementWithBoth);
			campaignGameSystemStarter.AddGameMenuOption("town_carambushattack", "town_fourb_back", "{=FoCom22}Attack!", BackCondition, new GameMenuOption.OnConsequenceDelegate(delegate
			{
				// A siege diverts to its own menu before any timing is recorded or a fight is
				// started.
				if (Settlement.CurrentSettlement.IsUnderSiege)
				{
					GameMenu.SwitchToMenu("town_isunder_endfight");
					return;
				}

				// Removing first replaces any earlier timestamp for the town with the current
				// time.
				towncarambushtiming.Remove(Settlement.CurrentSettlement.Town);
				towncarambushtiming.Add(Settlement.CurrentSettlement.Town, CampaignTime.Now);

				CarambushFight();
			}), false, -1, false);
			// After-fight menu with no text; its init handler does the finalizing.
			campaignGameSystemStarter.AddGameMenu("town_carambushsub2", "", carambush_after_fight_init, GameOverlays.MenuOverlayType.SettlementWithBoth);
		}

		/// <summary>
		/// Starts the heist fight in the town center. The convoy gets wallLevel + 1 each of two
		/// mercenary types. The player gets wallLevel + 1 gangsters, doubled if help was paid for.
		/// At wall level 2 the convoy has 6 men and the player has 3 gangsters, or 6 with help.
		/// </summary>
		private void CarambushFight()
		{
			_processchck = true;
			int wallLevel = Settlement.CurrentSettlement.Town.GetWallLevel();
			MobileParty carambushParty = MBObjectManager.Instance.CreateObject<MobileParty>("town_encounter_carambush_party");
			carambushParty.InitializeMobileParty(new TroopRoster(carambushParty.Party), new TroopRoster(carambushParty.Party), Settlement.CurrentSettlement.GatePosition, 1f, 0f);
			carambushParty.SetCustomName(new TextObject(Settlement.CurrentSettlement.Name + "'s convoy"));
			carambushParty.MemberRoster.AddToCounts(CharacterObject.All.FirstOrDefault(t => t.StringId == "mercenary_4"), wallLevel + 1);
			carambushParty.MemberRoster.AddToCounts(CharacterObject.All.FirstOrDefault(t => t.StringId == "mercenary_7"), wallLevel + 1);
			_FourbParty = carambushParty;
			carambushParty.IsVisible = false;
			EnterSettlementAction.ApplyForParty(carambushParty, Settlement.CurrentSettlement);
			// Called before the roster is stripped and paired with TroopCopyBack after the fight,
			// so the player's own troops sit out the mission.
			TroopCutCopy();
			PartyBase.MainParty.MemberRoster.RemoveIf((TroopRosterElement t) => !t.Character.IsPlayerCharacter);
			int thugs = _getsomehelp ? 2 * (wallLevel + 1) : wallLevel + 1;
			PartyBase.MainParty.MemberRoster.AddToCounts(CharacterObject.All.FirstOrDefault(t => t.StringId == "gangster_1"), thugs);
			// Here the main party is passed first and the convoy second.
			PlayerEncounter.RestartPlayerEncounter(PartyBase.MainParty, carambushParty.Party, false);
			GameMenu.ActivateGameMenu("town_carambushsub2");
			_isReadyToBeFinalized = true;
			PlayerEncounter.Current.ForceAlleyFight = true;
			PlayerEncounter.StartBattle();
			CampaignMission.OpenAlleyFightMission(Settlement.CurrentSettlement.LocationComplex.GetLocationWithId("center").GetSceneName(wallLevel), wallLevel);
		}

		/// <summary>
		/// The flag makes finalization run only once, after a fight this behavior started, even if
		/// this menu initializes again.
		/// </summary>
		private void carambush_after_fight_init(MenuCallbackArgs args)
		{
			if (_isReadyToBeFinalized)
			{
				// The winner is read before FinalizeBattle and Finish end the encounter.
				bool playerVictoryf = PlayerEncounter.Battle.WinningSide == PlayerEncounter.Battle.PlayerSide;
				PlayerEncounter.Current.FinalizeBattle();
				CarambushPlayerEncounterResult(playerVictoryf);
				_isReadyToBeFinalized = false;
				_getsomehelp = false;
			}
		}
		/// <summary>
		/// Closes the encounter and reopens the settlement encounter so the player is back in the
		/// town menus. The gangsters are dropped, the stashed troops restored and the convoy
		/// removed. A win leads to the success menu. A loss gives a small relation and Roguery
		/// gain, adds 20 crime rating and opens the captivity menu.
		/// </summary>
		private void CarambushPlayerEncounterResult(bool hasPlayerwonf)
		{
			PlayerEncounter.Finish(false);
			EncounterManager.StartSettlementEncounter(MobileParty.MainParty, Settlement.CurrentSettlement);
			_processchck = false;
			
			// The gangsters are removed before TroopCopyBack so hired thugs never stay in the
			// player's party.
			PartyBase.MainParty.MemberRoster.RemoveIf((TroopRosterElement t) => !t.Character.IsPlayerCharacter);
			TroopCopyBack();
			// Empties the stash once its troops are back in the roster.
			_playerTroopsF.Clear();
			
			if (_FourbParty != null) _FourbParty.RemoveParty();
			_FourbParty = null;
			if (hasPlayerwonf)
			{
				GameMenu.SwitchToMenu("town_carambushsuccess");
			}
			else
			{
				ChangeRelationAction.ApplyPlayerRelation(_gangLeader, 1, true, true);
				Hero.MainHero.AddSkillXp(DefaultSkills.Roguery, 500f);
				ChangeCrimeRatingAction.Apply(Settlement.CurrentSettlement.MapFaction, 20f);
				GameMenu.SwitchToMenu("menu_captivity_castle_taken_prisoner");
			}
		}

    }
}
