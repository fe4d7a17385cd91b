/*
 * Builds the "Scheme a scandal" plot, a chain of town menus and popups. Paying the villainy fee,
 * and optionally gold for a diversion, starts a timed wait. When the wait ends, the player fights
 * disguised as a guard and alone against a small guard party in the lord's hall. After the fight,
 * the encounter is finalized, the player's equipment and troops are restored, and the outcome is
 * shown. The fields `_getsomehelp`, `_isReadyToBeFinalized`, `_equipbckup` and `_FourbParty` carry
 * state between these steps, so the menus must run in this order.
 */
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.Overlay;
using TaleWorlds.Core;
using TaleWorlds.Localization;
using TaleWorlds.ObjectSystem;
using TaleWorlds.SaveSystem;
using static TaleWorlds.CampaignSystem.GameMenus.GameMenu;

namespace Fourberie
{
	internal partial class FourberieBehavior : CampaignBehaviorBase
	{
		/// <summary>
		/// Registers every menu and option of the scandal plot on the starter, wiring each step's
		/// callbacks to the next menu id.
		/// </summary>
		void MenuScanF(CampaignGameStarter campaignGameSystemStarter)
		{

			//Scan the Keep Menu
			campaignGameSystemStarter.AddGameMenuOption("town_fourberie", "town_visitscan", "{=FoScan01}Scheme a scandal", ActionScan_cond, delegate (MenuCallbackArgs _)
			{
				int plotFee = 5;
				// The fee is only checked here. It is deducted later, in whichever bribe popup
				// button the player picks.
				if (_villainy < plotFee)
				{
					InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoCom04}Be more villain").ToString(), new TextObject("{=FoCom05}You need at least {LIMITVIL} in villainy. Current rate is {VILLAINY} points.").SetTextVariable("LIMITVIL", plotFee.ToString()).SetTextVariable("VILLAINY", _villainy.ToString()).ToString(), true, false, new TextObject("{=FoCom01}Okay").ToString(), "", null, null), false);
				}
				else
				{
					InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoScan02}Lord scandal").ToString(), new TextObject("{=FoScan03}You plan to destabilize the clan {CLANSCAN}, ruler of this town. You will disguise yourself as a guard and infiltrate the keep to find some compromising evidences. Need {LIMITVIL} villainy points. (you have {VILLAINY})").SetTextVariable("LIMITVIL", plotFee.ToString()).SetTextVariable("CLANSCAN", Settlement.CurrentSettlement.Town.OwnerClan.Name.ToString()).SetTextVariable("VILLAINY", _villainy.ToString()).ToString(), true, true, new TextObject("{=FoCom29}Let's do it!").ToString(), new TextObject("{=FoCom25}Not now").ToString(), delegate
					{
						// This second popup decides the help flag. Both of its buttons pay the
						// villainy fee and start the timer, and only "Okay" also costs gold.
						InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoScan04}Like a guard").ToString(), new TextObject("{=FoScan05}You had to bribe a guard to get the uniform. He accepts to create a diversion to reduce the number of ennemies in the keep for 5000 denars, to pay now.").ToString(), true, true, new TextObject("{=FoCom01}Okay").ToString(), new TextObject("{=FoCom03}Nah, I'm good").ToString(), delegate()
						{
							// If gold is short, nothing is deducted and the player returns to the
							// plot menu, so the fee is not lost.
							if (Hero.MainHero.Gold < 5000)
							{
								InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoCom31}Not enough money").ToString(), new TextObject("{=FoCom32}Come back when you have the money!").ToString(), true, false, new TextObject("{=FoCom01}Okay").ToString(), "", null, null), false);
								GameMenu.SwitchToMenu("town_fourberie");
							}
							else
							{
								_villainy -= plotFee;
								Hero.MainHero.ChangeHeroGold(-5000);
								// A true value makes `CreateScanParty` skip the level-21 guard,
								// leaving one fewer enemy in the hall.
								_getsomehelp = true;
								StartTimerAction7();
							}
						}, delegate()
                        {
							_villainy -= plotFee;
							_getsomehelp = false;
							StartTimerAction7();
						}, ""), true);
					}, delegate
						{
							GameMenu.SwitchToMenu("town_fourberie");
						}, ""), true);
				}
			}, false, -1);

			// The wait menu measures progress against `_duration` hours from `_startTime`. When
			// the wait completes, it goes on to the hall menu "town_scanattack".
			campaignGameSystemStarter.AddWaitGameMenu("town_scan_wait", "{=FoScan06}You are waiting for the right timing to get in the keep...", delegate (MenuCallbackArgs args)
			{
				args.MenuContext.GameMenu.SetTargetedWaitingTimeAndInitialProgress(_duration, 0f);
				args.MenuContext.GameMenu.SetProgressOfWaitingInMenu(0f);
			}, (MenuCallbackArgs args) =>
			{
				args.MenuContext.GameMenu.SetProgressOfWaitingInMenu(0f);
				args.optionLeaveType = GameMenuOption.LeaveType.Wait;
				return true;
			}, delegate (MenuCallbackArgs args)
			{
				GameMenu.SwitchToMenu("town_scanattack");
			}, delegate (MenuCallbackArgs args, CampaignTime dt)
			{
				// Progress is elapsed hours over total. For example, 2 of 4 hours gives 0.5 on the
				// bar.
				args.MenuContext.GameMenu.SetProgressOfWaitingInMenu(_startTime.ElapsedHoursUntilNow / _duration);
			}, GameMenu.MenuAndOptionType.WaitMenuShowOnlyProgressOption, GameOverlays.MenuOverlayType.None, 0f, GameMenu.MenuFlags.None, null);

			// Leaving mid-wait clears the help flag, but the villainy and gold already spent are
			// not given back.
			campaignGameSystemStarter.AddGameMenuOption("town_scan_wait", "fourb_town_wait_leave", "{=FoPlot05}Stop everything, but expect no refund.", delegate (MenuCallbackArgs args)
			{
				args.optionLeaveType = GameMenuOption.LeaveType.Leave;
				return true;
			}, delegate (MenuCallbackArgs args)
			{
				_getsomehelp = false;
				GameMenu.SwitchToMenu("town_fourberie");
			}, false, -1);

			campaignGameSystemStarter.AddGameMenu("town_scansuccess", "{=FoScan07}Success! You leave the place with enough evidences for putting the clan ruling the town in some serious trouble! And you looted some denars as well!", delegate (MenuCallbackArgs args)
			{
			}, GameOverlays.MenuOverlayType.SettlementWithBoth, GameMenu.MenuFlags.None, null);
			campaignGameSystemStarter.AddGameMenuOption("town_scansuccess", "town_fourb_back", "{=FoCom21}Nice", BackCondition, delegate (MenuCallbackArgs _)
			{
				// The loot is the town's prosperity with its fraction cut off. For example,
				// prosperity 4200.7 pays 4200 denars.
				int gain = (int)Settlement.CurrentSettlement.Prosperity;
				Hero.MainHero.ChangeHeroGold(gain);
				InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=FoCom41}You got {GAIN} denars").SetTextVariable("GAIN", gain.ToString()).ToString()));
				bool caseMerc = Hero.MainHero.Clan.IsUnderMercenaryService;
				bool caseWar = Settlement.CurrentSettlement.MapFaction.IsAtWarWith(Hero.MainHero.MapFaction);
				// The influence bonus needs both conditions: the player's clan is serving as
				// mercenaries, and the town's faction is at war with the player's.
				if (caseMerc && caseWar)
				{
					Hero.MainHero.Clan.Influence += 50f;
				}
				// A successful scandal still raises the player's crime rating with the town's
				// faction, though by less than a failure does.
				ChangeCrimeRatingAction.Apply(Settlement.CurrentSettlement.MapFaction, 7f, true);
				Hero.MainHero.AddSkillXp(DefaultSkills.Roguery, 1000f);
				Hero.MainHero.AddSkillXp(DefaultSkills.Tactics, 500f);
				_getsomehelp = false;
				// Subtracting the truncated influence leaves only the fraction. For example, 123.8
				// drops to 0.8, which is the "all of its influence" the message reports.
				int ownerInfluence = (int)Settlement.CurrentSettlement.Town.OwnerClan.Influence;
				Settlement.CurrentSettlement.Town.OwnerClan.Influence -= (float)ownerInfluence;
				InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoScan09}Scandal in Calradia").ToString(), new TextObject("{=FoScan10}The clan of {CLANSCAN} has been seriously hit by a recent scandal and had to use all of its influence to avoid a banishment!").SetTextVariable("CLANSCAN", Settlement.CurrentSettlement.Town.OwnerClan.Name.ToString()).ToString(), true, false, new TextObject("{=FoCom21}Nice").ToString(), "", null, null), false);
				// The success path ends by taking the player out of the town entirely.
				PlayerEncounter.LeaveSettlement();
				PlayerEncounter.Finish(true);
			}, false, -1);

			campaignGameSystemStarter.AddGameMenu("town_scanattack", "{=FoScan08}You reached the lordshall, but as expected, the place is not empty...", delegate (MenuCallbackArgs args)
			{

			}, GameOverlays.MenuOverlayType.SettlementWithBoth, GameMenu.MenuFlags.None, null);
			// The "Fight!" option sends a town under siege to a separate end menu instead of
			// starting the alley mission.
			campaignGameSystemStarter.AddGameMenuOption("town_scanattack", "town_fourb_back", "{=FoCom34}Fight!", BackCondition, delegate (MenuCallbackArgs _)
			{
				if (Settlement.CurrentSettlement.IsUnderSiege)
				{
					GameMenu.SwitchToMenu("town_isunder_endfight");
				}
				else
				{
					ScanFight();
				}
			}, false, -1);

			campaignGameSystemStarter.AddGameMenuOption("town_fourberie", "town_fourberie_back", "{=FoCom45}Back to town center", BackCondition, delegate (MenuCallbackArgs _)
			{
				// Any recruit party is removed before leaving, so it does not stay behind once the
				// player exits the plot menu.
				if (_recruitparty != null)
				{
					_recruitparty.RemoveParty();
				}
				GameMenu.SwitchToMenu("town");
			}, false, -1);
			
			campaignGameSystemStarter.AddGameMenuOption("town_fourberie", "town_fourberie_back", "{=FoCom09}Leave", BackCondition, delegate (MenuCallbackArgs _)
			{
				if (_recruitparty != null)
				{
					_recruitparty.RemoveParty();
				}
				PlayerEncounter.LeaveSettlement();
				PlayerEncounter.Finish(true);
			}, false, -1);

			// This menu has no text. It exists so that its init callback runs when the fight
			// mission ends and the game returns to it.
			campaignGameSystemStarter.AddGameMenu("town_scansub2", "", scan_after_fight_init, GameOverlays.MenuOverlayType.SettlementWithBoth, GameMenu.MenuFlags.None, null);
		}


		/// <summary>
		/// Acts only while the flag set by `ScanFight` is on. Clearing the flag stops a later
		/// re-entry of the menu from finalizing the battle a second time.
		/// </summary>
		private void scan_after_fight_init(MenuCallbackArgs args)
		{
			if (_isReadyToBeFinalized)
			{
				// The winner is read before `FinalizeBattle`, while `PlayerEncounter.Battle` is
				// still in use.
				bool hasPlayerWon = PlayerEncounter.Battle.WinningSide == PlayerEncounter.Battle.PlayerSide;
				PlayerEncounter.Current.FinalizeBattle();
				ScanPlayerEncounterResult(hasPlayerWon);
				_isReadyToBeFinalized = false;
			}
		}


		/// <summary>
		/// Closes the fight encounter and reopens a settlement encounter, so that town menus work
		/// again. It then undoes the disguise and troop changes before branching on the result.
		/// </summary>
		private void ScanPlayerEncounterResult(bool hasPlayerwonf)
		{
			PlayerEncounter.Finish(false);
			EncounterManager.StartSettlementEncounter(MobileParty.MainParty, Settlement.CurrentSettlement);
			_processchck = false;
			Hero.MainHero.CivilianEquipment.FillFrom(_equipbckup, true);
			// Any non-player member is cleared first, so `TroopCopyBack` restores the saved troops
			// onto a roster holding only the player.
			PartyBase.MainParty.MemberRoster.RemoveIf(t => !t.Character.IsPlayerCharacter);
			TroopCopyBack();
			// The saved troop list is emptied after it is restored, so a later plot starts from a
			// clean list.
			_playerTroopsF.Clear();
			if (_FourbParty != null)
			{
				_FourbParty.RemoveParty();
			}
			if (hasPlayerwonf)
			{
				GameMenu.SwitchToMenu("town_scansuccess");
			}
			else
			{
				_getsomehelp = false;
				Hero.MainHero.AddSkillXp(DefaultSkills.Roguery, 500f);
				ChangeCrimeRatingAction.Apply(Settlement.CurrentSettlement.MapFaction, 20f, true);
				ChangeRelationAction.ApplyPlayerRelation(Settlement.CurrentSettlement.OwnerClan.Leader, -15, true, true);
				GameMenu.SwitchToMenu("menu_captivity_castle_taken_prisoner");
			}
		}

		/// <summary>
		/// Builds a hidden guard party at the town gate. It also swaps the hero's civilian gear for
		/// a guard uniform, keeping a copy of the old gear in `_equipbckup` for
		/// `ScanPlayerEncounterResult` to restore.
		/// </summary>
		private MobileParty CreateScanParty()
		{
			_processchck = true;
			MobileParty scanParty_final = MBObjectManager.Instance.CreateObject<MobileParty>("town_encounter_scan_party");
			scanParty_final.InitializeMobileParty(new TroopRoster(scanParty_final.Party), new TroopRoster(scanParty_final.Party), Settlement.CurrentSettlement.GatePosition, 1f, 0f);
			scanParty_final.SetCustomName(new TextObject(Settlement.CurrentSettlement.Name.ToString() + "'s guards", null));
			try
			{
				// The backup is taken before the uniform swap, so the original gear is saved even
				// if the swap fails.
				_equipbckup = Hero.MainHero.CivilianEquipment.Clone(false);
				// Looks for the town culture's level-16 infantry soldier. If no such troop exists,
				// `FirstOrDefault` returns null, and reading its equipment throws, sending control
				// to the catch block.
				Hero.MainHero.CivilianEquipment.FillFrom(CharacterObject.All.FirstOrDefault((CharacterObject t) => t.IsSoldier && t.IsInfantry && t.Level == 16 && t.Culture == Settlement.CurrentSettlement.Culture).FirstCivilianEquipment, true);
				if (!_getsomehelp)
				{
					scanParty_final.MemberRoster.AddToCounts(CharacterObject.All.FirstOrDefault((CharacterObject t) => t.IsSoldier && t.IsInfantry && t.Level == 21 && t.Culture == Settlement.CurrentSettlement.Culture), 1, true, 0, 0, true, -1);
				}
				// The level-26 guard is always added, so at least one enemy waits even when help
				// was paid for.
				scanParty_final.MemberRoster.AddToCounts(CharacterObject.All.FirstOrDefault((CharacterObject t) => t.IsSoldier && t.IsInfantry && t.Level == 26 && t.Culture == Settlement.CurrentSettlement.Culture), 1, true, 0, 0, true, -1);
			}
			catch
			{
				// The fallback uses fixed mercenary troop ids for the uniform and guards, with the
				// same help-flag rule as the culture-based path.
				Hero.MainHero.CivilianEquipment.FillFrom(CharacterObject.All.FirstOrDefault((CharacterObject t) => t.StringId == "mercenary_1").FirstCivilianEquipment, true);
				if (!_getsomehelp)
				{
					scanParty_final.MemberRoster.AddToCounts(CharacterObject.All.FirstOrDefault((CharacterObject t) => t.StringId == "mercenary_4"), 1, true, 0, 0, true, -1);
				}
				scanParty_final.MemberRoster.AddToCounts(CharacterObject.All.FirstOrDefault((CharacterObject t) => t.StringId == "mercenary_7"), 1, true, 0, 0, true, -1);
			}
			_FourbParty = scanParty_final;
			scanParty_final.IsVisible = false;
			EnterSettlementAction.ApplyForParty(scanParty_final, Settlement.CurrentSettlement);
			return scanParty_final;
		}

		/// <summary>
		/// Sets up and launches the hall fight. The order matters: the party must exist before the
		/// encounter restarts, and "town_scansub2" must be active with the flag set before the
		/// mission opens, so the result is handled on return.
		/// </summary>
		private void ScanFight()
		{
			int wallLevel = Settlement.CurrentSettlement.Town.GetWallLevel();		
			MobileParty FourbParty = CreateScanParty();
			if (FourbParty.CurrentSettlement == null)
			{
				FourbParty.CurrentSettlement = Settlement.CurrentSettlement;
			}
			// The player's troops are saved by `TroopCutCopy` before the roster is cut down to the
			// player, so the player enters the fight alone.
			TroopCutCopy();
			PartyBase.MainParty.MemberRoster.RemoveIf(t => !t.Character.IsPlayerCharacter);
			PlayerEncounter.RestartPlayerEncounter(FourbParty.Party, PartyBase.MainParty, false);
			GameMenu.ActivateGameMenu("town_scansub2");
			_isReadyToBeFinalized = true;
			PlayerEncounter.Current.ForceAlleyFight = true;
			PlayerEncounter.StartBattle();
			// The hall scene is chosen by the town's wall level, read before the party was
			// created.
			CampaignMission.OpenAlleyFightMission(Settlement.CurrentSettlement.LocationComplex.GetLocationWithId("lordshall").GetSceneName(wallLevel), wallLevel);
		}
	}
}
