/*
 * Registers the player's sabotage actions outside a town as game menus and options. There are
 * three paid choices: food stocks, walls and water. Each checks the player's villainy points
 * against a fixed fee and asks for confirmation. On confirmation it deducts the fee, records which
 * sabotage was picked in _sabotageKind and calls StartTimerAction2. The shared wait menu
 * "town_sabotage_wait" reads _duration and _startTime for its progress bar, then rolls success
 * when the wait completes. It applies the damage selected by _sabotageKind and routes to a success
 * or failure menu.
 */
using Fourberie;
using System;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.Core;
using TaleWorlds.Localization;
using TaleWorlds.SaveSystem;

namespace Fourberie
{
	internal partial class FourberieBehavior : CampaignBehaviorBase
	{
		/// <summary>
		/// All options and menus here are registered in one call, so the wait, success and failure
		/// menus exist before any sabotage option can switch to them.
		/// </summary>
		private void MenuSabotageF(CampaignGameStarter campaignGameSystemStarter)
		{
			// Food sabotage costs 5 villainy and stores kind 1; the fee check and prompt are
			// repeated in each of the three options.
			campaignGameSystemStarter.AddGameMenuOption(
				"town_outside",
				"town_foodsabotage",
				"{=FoSabo01}Foodstock sabotage",
				new GameMenuOption.OnConditionDelegate(ActionSabotage),
				new GameMenuOption.OnConsequenceDelegate(_ =>
				{
					int sabofee = 5;
					// With too few points, only an acknowledge button is shown and no state
					// changes.
					if (_villainy < sabofee)
					{
						InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoCom04}Be more villain").ToString(), new TextObject("{=FoCom05}You need at least {LIMITVIL} in villainy. Current rate is {VILLAINY} points.").SetTextVariable("LIMITVIL", sabofee.ToString()).SetTextVariable("VILLAINY", _villainy.ToString()).ToString(), true, false, new TextObject("{=FoCom01}Okay").ToString(), "", null, null));
					}
					else
					{
						// The announced delay is prosperity divided by 400, then by 24, rounded to
						// one decimal. For example, prosperity 4800 gives 4800 / 400 = 12, then 12
						// / 24 = 0.5, shown as "0.5 day(s)".
						double fullProsperityP = (float)Settlement.CurrentSettlement.Town.Prosperity / 400 / 24;
						double fullProsperity = Math.Round(fullProsperityP, 1);
						InformationManager.ShowInquiry(
							new InquiryData(
									new TextObject("{=FoSabo01}Foodstock sabotage").ToString(),
									new TextObject("{=FoSabo03}Do you want to spend {SABOFEE} points to scheme a sabotage (you have {VILLAINY})? It will take {PROSPERO} day(s) before completion.").SetTextVariable("SABOFEE", sabofee.ToString()).SetTextVariable("VILLAINY", _villainy.ToString()).SetTextVariable("PROSPERO", fullProsperity.ToString()).ToString(),
									true,
									true,
									new TextObject("{=FoCom02}Yeah").ToString(),
									new TextObject("{=FoCom25}Not now").ToString(),
									() =>
									{
										// The fee is taken at confirmation, before the outcome is
										// known. Leaving the wait early therefore refunds nothing.
										_villainy -= sabofee;
										_sabotageKind = 1;
										StartTimerAction2();
									},
									() =>
									{
									}
								),
								true
								);
					}
				})
			);

			// Wall sapping costs 10 and stores kind 3, so the kind numbers do not follow the menu
			// order.
			campaignGameSystemStarter.AddGameMenuOption(
				"town_outside",
				"town_sapwall",
				"{=FoSabo04}Sap the wall",
				new GameMenuOption.OnConditionDelegate(ActionSabotage),
				new GameMenuOption.OnConsequenceDelegate(_ =>
				{
					int sabofee = 10;
					if (_villainy < sabofee)
					{
						InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoCom04}Be more villain").ToString(), new TextObject("{=FoCom05}You need at least {LIMITVIL} in villainy. Current rate is {VILLAINY} points.").SetTextVariable("LIMITVIL", sabofee.ToString()).SetTextVariable("VILLAINY", _villainy.ToString()).ToString(), true, false, new TextObject("{=FoCom01}Okay").ToString(), "", null, null));
					}
					else
					{
						double fullProsperityP = (float)Settlement.CurrentSettlement.Town.Prosperity / 400 / 24;
						double fullProsperity = Math.Round(fullProsperityP, 1);
						InformationManager.ShowInquiry(
							new InquiryData(
									new TextObject("{=FoSabo04}Sap the wall").ToString(),
									new TextObject("{=FoSabo03}Do you want to spend {SABOFEE} points to scheme a sabotage (you have {VILLAINY})? It will take {PROSPERO} day(s) before completion.").SetTextVariable("SABOFEE", sabofee.ToString()).SetTextVariable("VILLAINY", _villainy.ToString()).SetTextVariable("PROSPERO", fullProsperity.ToString()).ToString(),
									true,
									true,
									new TextObject("{=FoCom02}Yeah").ToString(),
									new TextObject("{=FoCom25}Not now").ToString(),
									() =>
									{
										_villainy -= sabofee;
										_sabotageKind = 3;
										StartTimerAction2();
									},
									() =>
									{
									}
								),
								true
								);
					}
				})
			);

			// Poisoning costs 15 and stores kind 2, the case that hits militia, garrison and
			// prosperity together.
			campaignGameSystemStarter.AddGameMenuOption(
				"town_outside",
				"town_poiswater",
				"{=FoSabo05}Poison the water",
				new GameMenuOption.OnConditionDelegate(ActionSabotage),
				new GameMenuOption.OnConsequenceDelegate(_ =>
				{
					int sabofee = 15;
					if (_villainy < sabofee)
					{
						InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoCom04}Be more villain").ToString(), new TextObject("{=FoCom05}You need at least {LIMITVIL} in villainy. Current rate is {VILLAINY} points.").SetTextVariable("LIMITVIL", sabofee.ToString()).SetTextVariable("VILLAINY", _villainy.ToString()).ToString(), true, false, new TextObject("{=FoCom01}Okay").ToString(), "", null, null));
					}
					else
					{
						double fullProsperityP = (float)Settlement.CurrentSettlement.Town.Prosperity / 400 / 24;
						double fullProsperity = Math.Round(fullProsperityP, 1);
						InformationManager.ShowInquiry(
							new InquiryData(
									new TextObject("{=FoSabo05}Poison the water").ToString(),
									new TextObject("{=FoSabo03}Do you want to spend {SABOFEE} points to scheme a sabotage (you have {VILLAINY})? It will take {PROSPERO} day(s) before completion.").SetTextVariable("SABOFEE", sabofee.ToString()).SetTextVariable("VILLAINY", _villainy.ToString()).SetTextVariable("PROSPERO", fullProsperity.ToString()).ToString(),
									true,
									true,
									new TextObject("{=FoCom02}Yeah").ToString(),
									new TextObject("{=FoCom25}Not now").ToString(),
									() =>
									{
										_villainy -= sabofee;
										_sabotageKind = 2;
										StartTimerAction2();
									},
									() =>
									{
									}
								),
								true
								);
					}
				})
			);

			campaignGameSystemStarter.AddWaitGameMenu(// id
				"town_sabotage_wait",
				// text
				"{=FoCom35}You could hire some agents to help you with your scheme. So far things seem to go well...",
				// init
				new OnInitDelegate(args =>
				{
					// The wait target is _duration from zero progress, so _duration must already
					// hold the intended length when the menu opens.
					args.MenuContext.GameMenu.SetTargetedWaitingTimeAndInitialProgress(_duration, 0f);
					args.MenuContext.GameMenu.SetProgressOfWaitingInMenu(0.0f);
				}),
				// condition
				new OnConditionDelegate(args =>
				{
					// Progress is reset to zero whenever the condition runs; the tick delegate
					// then sets the real value.
					args.MenuContext.GameMenu.SetProgressOfWaitingInMenu(0.0f);
					args.optionLeaveType = GameMenuOption.LeaveType.Wait;
					return true;
				}),
				// consequence
				new OnConsequenceDelegate(args =>
				{
					Random rnd = new Random();
					// Roll is 1 to 100, and a twelfth of Roguery is added before comparing to 25.
					// With Roguery 0, rolls of 25 or more succeed, 76 of 100. With Roguery 120 the
					// bonus is 10, so 15 or more succeeds, 86 of 100. From Roguery 288 upward,
					// every roll succeeds.
					float hasard = rnd.Next(1, 101);
					float roguerySkill = Hero.MainHero.GetSkillValue(DefaultSkills.Roguery);
					float roguerySkillBonus = roguerySkill / 12;
					if (hasard + roguerySkillBonus >= 25)
					{
						Hero.MainHero.AddSkillXp(DefaultSkills.Roguery, 500f);
						Hero.MainHero.AddSkillXp(DefaultSkills.Tactics, 500f);
						// Influence is granted only when the player's clan is a mercenary and the
						// settlement's faction is at war with the player's faction; both must
						// hold.
						bool isUnderMercenaryService = Hero.MainHero.Clan.IsUnderMercenaryService;
						bool isAtWar = Settlement.CurrentSettlement.MapFaction.IsAtWarWith(Hero.MainHero.MapFaction);
						if (isUnderMercenaryService && isAtWar)
						{
							Hero.MainHero.Clan.Influence += 25f;
						}
						switch (_sabotageKind)
						{
							case 1:
								// Subtracting the integer part leaves only the fractional
								// remainder. For example, 37.6 stock drops to 0.6.
								int foodreduction = (int)Settlement.CurrentSettlement.Town.FoodStocks;
								Settlement.CurrentSettlement.Town.FoodStocks -= foodreduction;
								break;
							case 2:
								float milireduc = Settlement.CurrentSettlement.Militia;
								Settlement.CurrentSettlement.Militia = milireduc * 0.5f;
								// Integer halving of healthy garrison members: 7 gives 3 removed.
								// A missing garrison party yields 0, and the null-conditional call
								// skips the kill.
								int gardersup = (Settlement.CurrentSettlement.Town.GarrisonParty?.Party.NumberOfHealthyMembers ?? 0) / 2;
								Settlement.CurrentSettlement.Town.GarrisonParty?.MemberRoster.KillNumberOfMenRandomly(gardersup, false);
								float prospersup = Settlement.CurrentSettlement.Prosperity;
								Settlement.CurrentSettlement.Prosperity = prospersup * 0.9f;
								break;
							case 3:
								// Only the wall section at index 1 is set to zero hit points.
								Settlement.CurrentSettlement.SetWallSectionHitPointsRatioAtIndex(1, 0f);
								break;
						}

						GameMenu.SwitchToMenu("town_sabotagesuccess");
					}
					else
					{
						// On failure, the crime rating with the settlement's faction rises by 20,
						// and Roguery XP is still granted.
						ChangeCrimeRatingAction.Apply(Settlement.CurrentSettlement.MapFaction, 20f, true);
						Hero.MainHero.AddSkillXp(DefaultSkills.Roguery, 500f);
						GameMenu.SwitchToMenu("town_sabotagefailed");
					}
				}),
				// tick
				new OnTickDelegate((args, dt) => { args.MenuContext.GameMenu.SetProgressOfWaitingInMenu(_startTime.ElapsedHoursUntilNow / _duration); }),
				GameMenu.MenuAndOptionType.WaitMenuShowOnlyProgressOption);
			// Leaving returns to the town outside menu with no penalty, but the fee already spent
			// stays spent.
			campaignGameSystemStarter.AddGameMenuOption(
				"town_sabotage_wait",
				"fourb_town_wait_leave",
				"{=FoPlot05}Stop everything, but expect no refund.",
				(args) => { args.optionLeaveType = GameMenuOption.LeaveType.Leave; return true; },
				args =>
				{
					InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=FoSca03}You decided to end your attempt, avoiding any consequences.").ToString()));
					GameMenu.SwitchToMenu("town_outside");
				});


			// end sabotage success
			campaignGameSystemStarter.AddGameMenu(
					"town_sabotagesuccess",
					"{=FoSabo06}Your sabotage was a success. The settlement is now weaken.",
					new OnInitDelegate(_ =>
					{

					})
				);

			// Success returns to the town outside menu, where another sabotage can be picked.
			campaignGameSystemStarter.AddGameMenuOption(
			   "town_sabotagesuccess",
			   "town_fourb_back",
			   "{=FoCom13}Back to previous",
			   new GameMenuOption.OnConditionDelegate(BackCondition),
			   new GameMenuOption.OnConsequenceDelegate(_ => GameMenu.SwitchToMenu("town_outside"))
		   );

			// end sabotage fail
			campaignGameSystemStarter.AddGameMenu(
			   "town_sabotagefailed",
			   "{=FoCom38}The attempt failed.",
			   new OnInitDelegate(_ =>
			   {

			   })
		   );

			// Unlike the success path, failure ends the encounter and leaves the settlement rather
			// than returning to its menu.
			campaignGameSystemStarter.AddGameMenuOption(
			   "town_sabotagefailed",
			   "town_fourb_back",
			   "{=FoCom24}Damn it!",
			   new GameMenuOption.OnConditionDelegate(BackCondition),
			   new GameMenuOption.OnConsequenceDelegate(_ =>
			   {
				   PlayerEncounter.LeaveSettlement();
				   PlayerEncounter.Finish(true);
			   }
			   )
		   );
		}
	}
}
