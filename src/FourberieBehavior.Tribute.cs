/*
 * Registers the menu chain for a forced-tribute job in a town. An option in town_fourberie asks
 * for confirmation and whether to take help, then a three-hour wait menu leads to an attack menu
 * that spawns a hidden mercenary party and opens an alley fight. After the mission, the init of
 * town_tributesub2 finalizes the battle once, puts the player's roster back through TroopCopyBack,
 * and routes to a reward menu or to captivity. Calls share state through fields: _getsomehelp for
 * help and half pay, _startTime and _duration for the wait, _isReadyToBeFinalized, and
 * _FourbParty.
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

namespace Fourberie
{
    internal partial class FourberieBehavior : CampaignBehaviorBase
    {
        private void MenuTributeF(CampaignGameStarter campaignGameSystemStarter)
        {
            // Choosing the option clears this town's towntributetiming entry. The Attack option
            // later writes a fresh entry stamped with the attack time.
            campaignGameSystemStarter.AddGameMenuOption("town_fourberie", "town_visittribute", "{=FoTri01}Forced tribute", ActionTribute_cond, delegate(MenuCallbackArgs _)
            {
                towntributetiming.Remove(Settlement.CurrentSettlement.Town);
                // Accepting opens a second inquiry about help, and either answer there starts the
                // wait. Declining returns to town_fourberie.
                InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoTri02}Harvest time").ToString(), new TextObject("{=FoTri03}Local gang leader {GANGLEAD} has a job for you. You must gently collect some funds for a noble cause... and will receive 3000 denars when finished.").SetTextVariable("GANGLEAD", _gangLeader.Name.ToString()).ToString(), true, true, new TextObject("{=FoCom29}Let's do it!").ToString(), new TextObject("{=FoCom25}Not now").ToString(), delegate
                {
                    InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoTri04}Kind support").ToString(), new TextObject("{=FoTri05}{GANGLEAD} is wondering if you can manage it by yourself. Maybe you need some help? Naturally the paycheck will be halved!").SetTextVariable("GANGLEAD", _gangLeader.Name.ToString()).ToString(), true, true, new TextObject("{=FoCom17}Actually...").ToString(), new TextObject("{=FoCom03}Nah, I'm good").ToString(), delegate
                    {
                        // Taking help adds gangster_1 troops in TributeFight and halves the payout
                        // in the success menu.
                        _getsomehelp = true;
                        _startTime = CampaignTime.Now;
                        // The duration is in hours because the tick divides ElapsedHoursUntilNow
                        // by it.
                        _duration = 3f;
                        GameMenu.SwitchToMenu("town_tribute_wait");
                    }, delegate
                    {
                        _startTime = CampaignTime.Now;
                        _duration = 3f;
                        GameMenu.SwitchToMenu("town_tribute_wait");
                    }), true);
                }, delegate
                {
                    GameMenu.SwitchToMenu("town_fourberie");
                }), true);
            }, false);
            // Wait menu: when the target time passes, the completion callback moves to the attack
            // menu.
            campaignGameSystemStarter.AddWaitGameMenu("town_tribute_wait", "{=FoTri06}You arrived at the meeting point...", delegate(MenuCallbackArgs args)
            {
                args.MenuContext.GameMenu.SetTargetedWaitingTimeAndInitialProgress(_duration, 0f);
                args.MenuContext.GameMenu.SetProgressOfWaitingInMenu(0f);
            }, delegate(MenuCallbackArgs args)
            {
                args.MenuContext.GameMenu.SetProgressOfWaitingInMenu(0f);
                args.optionLeaveType = GameMenuOption.LeaveType.Wait;
                return true;
            }, delegate
            {
                GameMenu.SwitchToMenu("town_tributeattack");
            }, delegate(MenuCallbackArgs args, CampaignTime dt)
            {
                // Progress is the elapsed hours over the duration, so 1.5 hours of a 3-hour wait
                // shows 0.5.
                args.MenuContext.GameMenu.SetProgressOfWaitingInMenu(_startTime.ElapsedHoursUntilNow / _duration);
            }, GameMenu.MenuAndOptionType.WaitMenuShowOnlyProgressOption);
            // Leaving the wait resets _getsomehelp so the choice does not carry into the next
            // attempt.
            campaignGameSystemStarter.AddGameMenuOption("town_tribute_wait", "fourb_town_wait_leave", "{=FoCom20}Stop everything!", delegate(MenuCallbackArgs args)
            {
                args.optionLeaveType = GameMenuOption.LeaveType.Leave;
                return true;
            }, delegate
            {
                _getsomehelp = false;
                GameMenu.SwitchToMenu("town_fourberie");
            });
            campaignGameSystemStarter.AddGameMenu("town_tributesuccess", "{=FoTri07}You looted the mercenaries and could find the promised funds... You brought everything to the gang leader and received your paycheck.", delegate
            {
            }, GameOverlays.MenuOverlayType.SettlementWithBoth);
            // Applies the rewards of a won fight, such as gang leader relation and power up,
            // merchant relation down, crime, lower security and skill XP, then pays the player.
            campaignGameSystemStarter.AddGameMenuOption("town_tributesuccess", "town_fourb_back", "{=FoCom21}Nice", BackCondition, delegate
            {
                _villainy += 2;
                ChangeRelationAction.ApplyPlayerRelation(_gangLeader, 2, true, true);
                _gangLeader.AddPower(1f);
                ChangeRelationAction.ApplyPlayerRelation(_merchantLeader, -2, true, true);
                ChangeCrimeRatingAction.Apply(Settlement.CurrentSettlement.MapFaction, 7f);
                Settlement.CurrentSettlement.Town.Security -= 1f;
                Hero.MainHero.AddSkillXp(DefaultSkills.Roguery, 500f);
                Hero.MainHero.AddSkillXp(DefaultSkills.Tactics, 500f);
                int wallLevel = Settlement.CurrentSettlement.Town.GetWallLevel();
                // Pay is 500 plus 500 per wall level. At wall level 2 that is 1500 alone, or (500
                // + 1000) / 2 = 750 with help. The sum is always a multiple of 500, so halving it
                // loses nothing.
                int wallBonus = 500 * wallLevel;
                if (_getsomehelp)
                {
                    int halfPay = (500 + wallBonus) / 2;
                    Hero.MainHero.ChangeHeroGold(halfPay);
                    InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=FoCom41}You got {GAIN} denars").SetTextVariable("GAIN", halfPay.ToString()).ToString()));
                }
                else
                {
                    int fullPay = 500 + wallBonus;
                    Hero.MainHero.ChangeHeroGold(fullPay);
                    InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=FoCom41}You got {GAIN} denars").SetTextVariable("GAIN", fullPay.ToString()).ToString()));
                }
                _getsomehelp = false;
                GameMenu.SwitchToMenu("town_fourberie");
                // TributePlayerEncounterResult already removes the party and nulls the field
                // before switching here, so the check only matters if this menu is reached some
                // other way.
                if (_FourbParty != null)
                {
                    _FourbParty.RemoveParty();
                }
            });
            campaignGameSystemStarter.AddGameMenu("town_tributeattack", "{=FoTri08}You don't see your contact but only a group of mercenaries!", delegate
            {
            }, GameOverlays.MenuOverlayType.SettlementWithBoth);
            campaignGameSystemStarter.AddGameMenuOption("town_tributeattack", "town_fourb_back", "{=FoCom22}Attack!", BackCondition, delegate
            {
                // During a siege no fight starts. The follow-up menu closes the encounter and
                // leaves the town instead.
                if (Settlement.CurrentSettlement.IsUnderSiege)
                {
                    GameMenu.SwitchToMenu("town_isunder_endfight");
                }
                else
                {
                    // Removing first keeps the Add from meeting an existing entry for the town.
                    // The stored time marks when the attack began.
                    towntributetiming.Remove(Settlement.CurrentSettlement.Town);
                    towntributetiming.Add(Settlement.CurrentSettlement.Town, CampaignTime.Now);
                    TributeFight();
                }
            });
            campaignGameSystemStarter.AddGameMenu("town_isunder_endfight", "{=FoCom23}The town is under siege.", delegate
            {
            }, GameOverlays.MenuOverlayType.SettlementWithBoth);
            campaignGameSystemStarter.AddGameMenuOption("town_isunder_endfight", "town_fourb_back", "{=FoCom24}Damn it!", BackCondition, delegate
            {
                // The battle is finalized before leaving the settlement, and the encounter is
                // finished last.
                PlayerEncounter.Current.FinalizeBattle();
                PlayerEncounter.LeaveSettlement();
                PlayerEncounter.Finish();
            });
            // This menu has no text. TributeFight activates it before the battle starts, so after
            // the mission the game returns here and its init handles the outcome.
            campaignGameSystemStarter.AddGameMenu("town_tributesub2", "", tribute_after_fight_init, GameOverlays.MenuOverlayType.SettlementWithBoth);
        }

        /// <summary>
        /// The init can run more than once. The flag makes finalization and the outcome happen only
        /// once per fight, and only after TributeFight has set it.
        /// </summary>
        private void tribute_after_fight_init(MenuCallbackArgs args)
        {
            if (_isReadyToBeFinalized)
            {
                // The winner is read before FinalizeBattle, and the result is passed on as a plain
                // bool.
                bool hasPlayerwonf = PlayerEncounter.Battle.WinningSide == PlayerEncounter.Battle.PlayerSide;
                PlayerEncounter.Current.FinalizeBattle();
                TributePlayerEncounterResult(hasPlayerwonf);
                _isReadyToBeFinalized = false;
            }
        }

        /// <summary>
        /// Ends the fight encounter and starts a new settlement encounter so the player is back in
        /// the town's menus.
        /// </summary>
        private void TributePlayerEncounterResult(bool hasPlayerwonf)
        {
            PlayerEncounter.Finish(false);
            EncounterManager.StartSettlementEncounter(MobileParty.MainParty, Settlement.CurrentSettlement);
            _processchck = false;
            // Every non-player troop is removed, including any gangsters added for help, before
            // TroopCopyBack runs and the stored list is cleared.
            PartyBase.MainParty.MemberRoster.RemoveIf((TroopRosterElement t) => !t.Character.IsPlayerCharacter);
            TroopCopyBack();
            _playerTroopsF.Clear();
            if (_FourbParty != null)
            {
                _FourbParty.RemoveParty();
                _FourbParty = null;
            }
            if (hasPlayerwonf)
            {
                GameMenu.SwitchToMenu("town_tributesuccess");
            }
            else
            {
                // On a loss the relation changes are milder than on a win. Crime rises by 20
                // instead of 7 and the player is sent to the captivity menu.
                ChangeRelationAction.ApplyPlayerRelation(_gangLeader, 1, true, true);
                ChangeRelationAction.ApplyPlayerRelation(_merchantLeader, -1, true, true);
                _getsomehelp = false;
                Hero.MainHero.AddSkillXp(DefaultSkills.Roguery, 250f);
                ChangeCrimeRatingAction.Apply(Settlement.CurrentSettlement.MapFaction, 20f);
                GameMenu.SwitchToMenu("menu_captivity_castle_taken_prisoner");
            }
        }

        /// <summary>
        /// Builds the opposing party at the town gate and stores it in _FourbParty. The merchant it
        /// is named after becomes _merchantLeader, and reward and loss relation changes apply to
        /// that hero.
        /// </summary>
        private MobileParty CreateTributeParty()
        {
            _processchck = true;
            Hero hero = RandomMerchantInSettlement();
            MobileParty mobileParty = MBObjectManager.Instance.CreateObject<MobileParty>("town_encounter_tribute_party");
            mobileParty.InitializeMobileParty(new TroopRoster(mobileParty.Party), new TroopRoster(mobileParty.Party), Settlement.CurrentSettlement.GatePosition, 1f, 1f);
            mobileParty.SetCustomName(new TextObject(hero.Name.ToString() + "'s party"));
            _merchantLeader = hero;
            int wallLevel = Settlement.CurrentSettlement.Town.GetWallLevel();
            // The mercenary count is one more than the wall level, so wall level 3 gives 4
            // mercenary_7 troops.
            mobileParty.MemberRoster.AddToCounts(CharacterObject.All.FirstOrDefault((CharacterObject t) => t.StringId == "mercenary_7"), wallLevel + 1);
            _FourbParty = mobileParty;
            // The party is made invisible and put inside the settlement so the encounter can run
            // inside the town.
            mobileParty.IsVisible = false;
            EnterSettlementAction.ApplyForParty(mobileParty, Settlement.CurrentSettlement);
            return mobileParty;
        }

        private void TributeFight()
        {
            int wallLevel = Settlement.CurrentSettlement.Town.GetWallLevel();
            MobileParty tributeParty = CreateTributeParty();
            // If entering the settlement left CurrentSettlement unset, it is assigned directly.
            if (tributeParty.CurrentSettlement == null)
            {
                tributeParty.CurrentSettlement = Settlement.CurrentSettlement;
            }
            // TroopCutCopy runs before the roster is stripped down to the player.
            // TributePlayerEncounterResult strips it again and calls TroopCopyBack.
            TroopCutCopy();
            PartyBase.MainParty.MemberRoster.RemoveIf((TroopRosterElement t) => !t.Character.IsPlayerCharacter);
            if (_getsomehelp)
            {
                // Helpers number the wall level, so at wall level 1 the player gets 1 gangster
                // against 2 mercenaries.
                PartyBase.MainParty.MemberRoster.AddToCounts(CharacterObject.All.FirstOrDefault((CharacterObject t) => t.StringId == "gangster_1"), wallLevel);
            }
            // The post-fight menu and the ready flag must be set before the battle and mission
            // start, so the return from the mission hits the finalizing init.
            PlayerEncounter.RestartPlayerEncounter(PartyBase.MainParty, tributeParty.Party, false);
            GameMenu.ActivateGameMenu("town_tributesub2");
            _isReadyToBeFinalized = true;
            PlayerEncounter.Current.ForceAlleyFight = true;
            PlayerEncounter.StartBattle();
            // The alley fight uses the town center scene picked by wall level, and the same level
            // is passed to the mission.
            CampaignMission.OpenAlleyFightMission(Settlement.CurrentSettlement.LocationComplex.GetLocationWithId("center").GetSceneName(wallLevel), wallLevel);
        }

        /// <summary>
        /// Prefers bound villages that are not looted. If all are looted, it picks from all of
        /// them. With no bound villages the list stays empty and indexing it throws.
        /// </summary>
        private Village GetRandomVillage()
        {
            List<Village> list = new List<Village>();
            foreach (Village boundVillage in Settlement.CurrentSettlement.BoundVillages)
            {
                if (boundVillage.VillageState != Village.VillageStates.Looted)
                {
                    list.Add(boundVillage);
                }
            }
            if (list.Count == 0)
            {
                foreach (Village boundVillage2 in Settlement.CurrentSettlement.BoundVillages)
                {
                    list.Add(boundVillage2);
                }
                Random random = new Random();
                return list[random.Next(0, list.Count)];
            }
            Random random2 = new Random();
            return list[random2.Next(0, list.Count)];
        }

        /// <summary>
        /// The option is shown only in the village stored in _extovillage, and choosing it opens a
        /// submenu.
        /// </summary>
        private bool ExtoActivated(MenuCallbackArgs args)
        {
            args.optionLeaveType = GameMenuOption.LeaveType.Submenu;
            return Settlement.CurrentSettlement.Village == _extovillage;
        }
    }
}
