/*
 * Builds a camp beside a village from which the player spends villainy points to sabotage the town
 * or castle that owns the village, or to send bandits to raid the village itself. The village menu
 * records that bound settlement in _targetsab, and the three sabotage options cost points and set
 * _sabotageKind before StartTimerAction8 is called. When the wait menu's timer completes, a
 * Roguery-weighted roll picks the success or failure menu, and on success the damage that matches
 * _sabotageKind is applied to _targetsab. The file also restores backed-up items to the player's
 * party and runs a daily pass that trains companions left in taken towns and logs accounting
 * entries.
 */
using Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.Overlay;
using TaleWorlds.Core;
using TaleWorlds.Localization;
using TaleWorlds.ObjectSystem;
using static TaleWorlds.CampaignSystem.GameMenus.GameMenu;

namespace Fourberie
{

    internal partial class FourberieBehavior : CampaignBehaviorBase
    {

        #region Dialog & Menus
        /// <summary>
        /// Registers the whole camp flow on the game starter. The entry option on the stock
        /// "village" menu leads to "village_fourberie", which offers the sabotage options, and
        /// their wait, success and failure menus all lead back to the camp.
        /// </summary>
        void MenuSabotage2F(CampaignGameStarter campaignGameSystemStarter)
        {
            campaignGameSystemStarter.AddGameMenuOption("village", "town_visitfourberie", "{=FoSabo08}Go to your camp", delegate (MenuCallbackArgs args)
            {
                return ActionSabotage(args);
            }, delegate (MenuCallbackArgs args)
            {
                // The target is the village's bound settlement, not the village, so every sabotage
                // below hits the town or castle that owns it. It is stored in a field because the
                // inquiry callbacks and the wait menu read it later.
                Settlement value = Settlement.CurrentSettlement.Village.Bound;
                _targetsab = value;
                SwitchToMenu("village_fourberie");
            }, false, 1, false);

            campaignGameSystemStarter.AddGameMenu("village_fourberie", "{=FoSabo09}You are in your camp near the village. From here you can scheme your sabotage(s). What do you plan to do?", delegate (MenuCallbackArgs args)
            {
            }, GameOverlays.MenuOverlayType.SettlementWithBoth, GameMenu.MenuFlags.None, null);

            // Foodstock sabotage: costs 5 villainy and sets kind 1, which the wait menu's
            // completion handler turns into emptying the target's food stocks.
            campaignGameSystemStarter.AddGameMenuOption("village_fourberie", "castle_foodsabotage", "{=FoSabo01}Foodstock sabotage", delegate (MenuCallbackArgs args)
            {
                return ActionSabotage(args);
            }, delegate (MenuCallbackArgs args)
            {
                int num = 5;
                // The cost doubles as the minimum, so a player holding exactly 5 points can pay
                // and end with 0, while one holding 4 only sees the warning.
                bool flag = this._villainy < num;
                if (flag)
                {
                    InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoCom04}Be more villain", null).ToString(), new TextObject("{=FoCom05}You need at least {LIMITVIL} in villainy. Current rate is {VILLAINY} points.", null).SetTextVariable("LIMITVIL", num.ToString()).SetTextVariable("VILLAINY", this._villainy.ToString()).ToString(), true, false, new TextObject("{=FoCom01}Okay", null).ToString(), "", null, null, ""), false);
                }
                else
                {
                    // This hour count only fills the {PROSPERO} text. The wait menu reads
                    // _duration for its real length.
                    float num2 = 5f;
                    InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoSabo01}Foodstock sabotage", null).ToString(), new TextObject("{=FoSabo07}Do you want to spend {SABOFEE} points to scheme a sabotage (you have {VILLAINY})? Your target is {SABTARG} and it will take {PROSPERO} hour(s) before completion.", null).SetTextVariable("SABOFEE", num.ToString()).SetTextVariable("VILLAINY", this._villainy.ToString()).SetTextVariable("SABTARG", this._targetsab.ToString()).SetTextVariable("PROSPERO", num2.ToString()).ToString(), true, true, new TextObject("{=FoCom02}Yeah", null).ToString(), new TextObject("{=FoCom25}Not now", null).ToString(), delegate ()
                    {
                        // Points are deducted only in the accept callback. Choosing "Not now" runs
                        // the empty delegate and costs nothing.
                        this._villainy -= num;
                        this._sabotageKind = 1;
                        this.StartTimerAction8();
                    }, delegate ()
                    {
                    }, ""), true);
                }
            }, false, -1, false);

            // Wall sapping: costs 10 villainy and sets kind 3, which zeroes the hit points of one
            // wall section on success.
            campaignGameSystemStarter.AddGameMenuOption("village_fourberie", "castle_sapwall", "{=FoSabo04}Sap the wall", delegate (MenuCallbackArgs args)
            {
                return ActionSabotage(args);
            }, delegate (MenuCallbackArgs args)
            {
                int num = 10;
                bool flag = this._villainy < num;
                if (flag)
                {
                    InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoCom04}Be more villain", null).ToString(), new TextObject("{=FoCom05}You need at least {LIMITVIL} in villainy. Current rate is {VILLAINY} points.", null).SetTextVariable("LIMITVIL", num.ToString()).SetTextVariable("VILLAINY", this._villainy.ToString()).ToString(), true, false, new TextObject("{=FoCom01}Okay", null).ToString(), "", null, null, ""), false);
                }
                else
                {
                    float num2 = 5f;
                    InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoSabo04}Sap the wall", null).ToString(), new TextObject("{=FoSabo07}Do you want to spend {SABOFEE} points to scheme a sabotage (you have {VILLAINY})? Your target is {SABTARG} and it will take {PROSPERO} hour(s) before completion.", null).SetTextVariable("SABOFEE", num.ToString()).SetTextVariable("VILLAINY", this._villainy.ToString()).SetTextVariable("SABTARG", this._targetsab.ToString()).SetTextVariable("PROSPERO", num2.ToString()).ToString(), true, true, new TextObject("{=FoCom02}Yeah", null).ToString(), new TextObject("{=FoCom25}Not now", null).ToString(), delegate ()
                    {
                        this._villainy -= num;
                        this._sabotageKind = 3;
                        this.StartTimerAction8();
                    }, delegate ()
                    {
                    }, ""), true);
                }
            }, false, -1, false);

            // Water poisoning: costs 10 villainy and sets kind 2, which cuts militia, garrison and
            // prosperity on success.
            campaignGameSystemStarter.AddGameMenuOption("village_fourberie", "castle_poiswater", "{=FoSabo05}Poison the water", delegate (MenuCallbackArgs args)
            {
                return ActionSabotage(args);
            }, delegate (MenuCallbackArgs args)
            {
                int num = 10;
                bool flag = this._villainy < num;
                if (flag)
                {
                    InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoCom04}Be more villain", null).ToString(), new TextObject("{=FoCom05}You need at least {LIMITVIL} in villainy. Current rate is {VILLAINY} points.", null).SetTextVariable("LIMITVIL", num.ToString()).SetTextVariable("VILLAINY", this._villainy.ToString()).ToString(), true, false, new TextObject("{=FoCom01}Okay", null).ToString(), "", null, null, ""), false);
                }
                else
                {
                    float num2 = 5f;
                    InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoSabo05}Poison the water", null).ToString(), new TextObject("{=FoSabo07}Do you want to spend {SABOFEE} points to scheme a sabotage (you have {VILLAINY})? Your target is {SABTARG} and it will take {PROSPERO} hour(s) before completion.", null).SetTextVariable("SABOFEE", num.ToString()).SetTextVariable("VILLAINY", this._villainy.ToString()).SetTextVariable("SABTARG", this._targetsab.ToString()).SetTextVariable("PROSPERO", num2.ToString()).ToString(), true, true, new TextObject("{=FoCom02}Yeah", null).ToString(), new TextObject("{=FoCom25}Not now", null).ToString(), delegate ()
                    {
                        this._villainy -= num;
                        this._sabotageKind = 2;
                        this.StartTimerAction8();
                    }, delegate ()
                    {
                    }, ""), true);
                }
            }, false, -1, false);

            // Raid option: unlike the three sabotages it uses ActionSaboraid_cond as its condition
            // and does not go through the wait menu. Accepting spawns a bandit party on the spot
            // and sends it to raid the current village.
            campaignGameSystemStarter.AddGameMenuOption("village_fourberie", "castle_poiswater", "{=FoSabo12}Send raiders", delegate (MenuCallbackArgs args)
            {
                return ActionSaboraid_cond(args);
            }, delegate (MenuCallbackArgs args)
            {
                int num = 5;
                bool flag = this._villainy < num;
                if (flag)
                {
                    InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoCom04}Be more villain", null).ToString(), new TextObject("{=FoCom05}You need at least {LIMITVIL} in villainy. Current rate is {VILLAINY} points.", null).SetTextVariable("LIMITVIL", num.ToString()).SetTextVariable("VILLAINY", this._villainy.ToString()).ToString(), true, false, new TextObject("{=FoCom01}Okay", null).ToString(), "", null, null, ""), false);
                }
                else
                {
                    InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoSabo12}Send raiders", null).ToString(), new TextObject("{=FoSabo13}Use {SABOFEE} points (you have {VILLAINY}) to call out some bandits to start raiding this village?", null).SetTextVariable("SABOFEE", num.ToString()).SetTextVariable("VILLAINY", this._villainy.ToString()).ToString(), true, true, new TextObject("{=FoCom02}Yeah", null).ToString(), new TextObject("{=FoCom25}Not now", null).ToString(), delegate ()
                    {
                        // The hideout is the nearest settlement that is neither a town, a castle
                        // nor a village. Its culture then chooses the bandit clan and both troop
                        // types, so all three lookups below must agree on that culture to find
                        // matches.
                        Settlement hideout = SettlementHelper.FindNearestSettlement((Settlement x) => !x.IsTown && !x.IsCastle && !x.IsVillage, null);
                        this._startTime = CampaignTime.Now;
                        this._villainy -= num;
                        Settlement currentSettlement = Settlement.CurrentSettlement;
                        int num2 = (int)currentSettlement.Militia;
                        PartyTemplateObject partyTemplateObject = new PartyTemplateObject();
                        partyTemplateObject.Stacks = new List<PartyTemplateStack>();
                        // Troop count scales with the village militia but never drops below 10.
                        // For example, militia 23.7 truncates to 23 and gives a stack of 23 to 28
                        // troops, while militia 4 gives 10 to 15.
                        int num3 = Math.Max(num2, 10);
                        int num4 = num3 + 5;
                        string stringId = Settlement.CurrentSettlement.StringId;
                        string text = Campaign.CurrentTime.ToString();
                        // The party name gets the current campaign time appended, so parties
                        // spawned at different times get different names.
                        MobileParty mobileParty = BanditPartyComponent.CreateLooterParty("Raid_" + text, Clan.BanditFactions.FirstOrDefault((Clan x) => x.Culture == hideout.Culture), hideout, false);
                        // Main stack: the first bandit of level 21 from the hideout's culture. A
                        // second stack adds exactly one bandit of level 26 from the same culture
                        // as the leader type.
                        partyTemplateObject.Stacks.Add(new PartyTemplateStack(CharacterObject.All.FirstOrDefault((CharacterObject tx) => tx.Occupation == Occupation.Bandit && tx.Level == 21 && tx.Culture == hideout.Culture), num3, num4));
                        partyTemplateObject.Stacks.Add(new PartyTemplateStack(CharacterObject.All.FirstOrDefault((CharacterObject ty) => ty.Occupation == Occupation.Bandit && ty.Level == 26 && ty.Culture == hideout.Culture), 1, 1));
                        // The party is placed around the raided village's position rather than at
                        // the hideout that owns it.
                        mobileParty.InitializeMobileParty(partyTemplateObject, currentSettlement.GetPosition2D, 5f, 1f, -1);
                        int num5 = 0;
                        foreach (ItemRosterElement itemRosterElement in mobileParty.ItemRoster)
                        {
                            int num6 = itemRosterElement.EquipmentElement.Item.IsFood ? MBRandom.RoundRandomized((float)mobileParty.MemberRoster.TotalManCount * ((3f + 6f * MBRandom.RandomFloat) / (float)itemRosterElement.EquipmentElement.Item.Value)) : 0;
                            bool flag = itemRosterElement.Amount > num6;
                            if (flag)
                            {
                                int num7 = itemRosterElement.Amount - num6;
                                num5 += num7 * itemRosterElement.EquipmentElement.Item.Value;
                            }
                        }
                        ItemObject @object = MBObjectManager.Instance.GetObject<ItemObject>("mule");
                        // Five mules are added to the party's inventory after it is initialised.
                        mobileParty.ItemRoster.AddToCounts(@object, 5);
                        mobileParty.Aggressiveness = 1f;
                        // For 12 in-game hours other parties ignore the raiders, which gives them
                        // time to reach the village before anyone intercepts them.
                        mobileParty.IgnoreByOtherPartiesTill(CampaignTime.HoursFromNow(12f));
                        // AI decisions are frozen so that the raid order set next stays in force
                        // instead of being replaced by the party's own choices.
                        mobileParty.Ai.SetDoNotMakeNewDecisions(true);
                        mobileParty.SetMoveRaidSettlement(currentSettlement);
                        // The player is taken out of the settlement and the encounter is closed,
                        // so the player is on the map while the raid runs.
                        PlayerEncounter.LeaveSettlement();
                        PlayerEncounter.Finish(true);
                    }, delegate ()
                    {
                    }, ""), true);
                }
            }, false, -1, false);

            // Wait menu shared by all three sabotages. Its init resets progress, its tick advances
            // it, and its completion handler resolves the scheme once the targeted wait of
            // _duration hours has passed.
            campaignGameSystemStarter.AddWaitGameMenu("castle_sabotage_wait", "{=FoSabo10}You assigned some of your men for this scheme and they are now in action. So far things seem to go well...", delegate (MenuCallbackArgs args)
            {
                args.MenuContext.GameMenu.SetTargetedWaitingTimeAndInitialProgress(this._duration, 0f);
                args.MenuContext.GameMenu.SetProgressOfWaitingInMenu(0f);
            }, delegate (MenuCallbackArgs args)
            {
                args.MenuContext.GameMenu.SetProgressOfWaitingInMenu(0f);
                // Marking the option as Wait makes the engine show the progress option for this
                // wait menu.
                args.optionLeaveType = GameMenuOption.LeaveType.Wait;
                return true;
            }, delegate (MenuCallbackArgs args)
            {
                System.Random random = new System.Random();
                // The roll is an integer from 1 to 100, stored as a float.
                float chance = random.Next(1, 101);
                float num = (float)Hero.MainHero.GetSkillValue(DefaultSkills.Roguery);
                // Roguery adds skill/12 to the roll, and success needs a total of at least 25.
                // With 0 Roguery, rolls 25 to 100 succeed (76%). With 120 Roguery the bonus is 10,
                // so rolls 15 to 100 succeed (86%). With 300 or more, every roll succeeds.
                float num2 = num / 12f;
                bool flag = chance + num2 >= 25f;
                if (flag)
                {
                    Hero.MainHero.AddSkillXp(TaleWorlds.Core.DefaultSkills.Roguery, 250f);
                    Hero.MainHero.AddSkillXp(TaleWorlds.Core.DefaultSkills.Tactics, 250f);
                    Hero.MainHero.AddSkillXp(TaleWorlds.Core.DefaultSkills.Engineering, 250f);
                    // The 25 influence bonus needs both conditions: the player's clan serves as
                    // mercenaries and the faction of the settlement the player is in is at war
                    // with the player's faction.
                    bool flag2 = Hero.MainHero.Clan.IsUnderMercenaryService & Settlement.CurrentSettlement.MapFaction.IsAtWarWith(Hero.MainHero.MapFaction);
                    if (flag2)
                    {
                        Hero.MainHero.Clan.Influence += 25f;
                    }
                    // The kind set by the chosen option decides the damage. Any value other than
                    // 1, 2 or 3 grants XP and the success menu without harming anything.
                    switch (this._sabotageKind)
                    {
                        case 1:
                            {
                                Town town = this._targetsab.Town;
                                // Only the whole-number part of the food stock is subtracted, so a
                                // stock of 37.6 drops to about 0.6 rather than exactly 0.
                                int foodStocks = (int)town.FoodStocks;
                                town.FoodStocks -= (float)foodStocks;
                                break;
                            }
                        case 2:
                            {
                                float num3 = this._targetsab.Militia;
                                // Militia drops to 40% of its value.
                                this._targetsab.Militia = num3 * 0.4f;
                                // The healthy garrison count times 6, divided by 10 below, kills
                                // about 60% of it. For example, 50 healthy men give 300, so 30 are
                                // killed. A missing garrison counts as 0, and the null-conditional
                                // skips the kill call.
                                int num4 = (this._targetsab.Town.GarrisonParty?.Party.NumberOfHealthyMembers ?? 0) * 6;
                                this._targetsab.Town.GarrisonParty?.MemberRoster.KillNumberOfMenRandomly(num4 / 10, false);
                                float prosperity = this._targetsab.Prosperity;
                                // Prosperity is cut by 10% on top of the militia and garrison
                                // losses.
                                this._targetsab.Prosperity = prosperity * 0.9f;
                                break;
                            }
                        case 3:
                            {
                                // Only the wall section at index 1 is brought to 0 hit points. Any
                                // other sections keep theirs.
                                this._targetsab.SetWallSectionHitPointsRatioAtIndex(1, 0f);
                                break;
                            }
                    }
                    SwitchToMenu("castle_sabotagesuccess");
                }
                else
                {
                    // A failure still grants Roguery XP, at half the success amount, but no
                    // Tactics or Engineering XP and no influence.
                    Hero.MainHero.AddSkillXp(TaleWorlds.Core.DefaultSkills.Roguery, 125f);
                    SwitchToMenu("castle_sabotagefailed");
                }
            }, delegate (MenuCallbackArgs args, CampaignTime dt)
            {
                // Progress is the hours elapsed since _startTime divided by _duration. For
                // example, 2.5 hours into a 5-hour scheme shows 0.5.
                args.MenuContext.GameMenu.SetProgressOfWaitingInMenu(_startTime.ElapsedHoursUntilNow / _duration);
            }, GameMenu.MenuAndOptionType.WaitMenuShowOnlyProgressOption, GameOverlays.MenuOverlayType.None, 0f, GameMenu.MenuFlags.None, null);

            // Cancelling returns to the camp. The villainy deducted when the scheme was accepted
            // is not given back anywhere in this handler.
            campaignGameSystemStarter.AddGameMenuOption("castle_sabotage_wait", "fourb_castle_wait_leave", "{=FoPlot05}Stop everything, but expect no refund.", delegate (MenuCallbackArgs args)
            {
                args.optionLeaveType = GameMenuOption.LeaveType.Leave;
                return true;
            }, delegate (MenuCallbackArgs args)
            {
                InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=FoSca03}You decided to end the attempt, avoiding any consequences.", null).ToString()));
                SwitchToMenu("village_fourberie");
            }, false, -1, false);

            campaignGameSystemStarter.AddGameMenu("castle_sabotagesuccess", "{=FoSabo06}Your sabotage was a success. The settlement is now weaken.", delegate (MenuCallbackArgs args)
            {
            }, GameOverlays.MenuOverlayType.SettlementWithBoth, GameMenu.MenuFlags.None, null);

            // The success and failure menus both return to the camp menu rather than the village,
            // so the player can start another scheme at once.
            campaignGameSystemStarter.AddGameMenuOption("castle_sabotagesuccess", "castle_fourb_back", "{=FoCom13}Back to previous", new GameMenuOption.OnConditionDelegate(this.BackCondition), delegate
            {
                SwitchToMenu("village_fourberie");
            }, false, -1, false);

            campaignGameSystemStarter.AddGameMenu("castle_sabotagefailed", "{=FoCom38}The attempt failed.", delegate (MenuCallbackArgs args)
            {
            }, GameOverlays.MenuOverlayType.SettlementWithBoth, GameMenu.MenuFlags.None, null);

            campaignGameSystemStarter.AddGameMenuOption("castle_sabotagefailed", "castle_fourb_back", "{=FoCom24}Damn it!", new GameMenuOption.OnConditionDelegate(this.BackCondition), delegate
            {
                SwitchToMenu("village_fourberie");
            }, false, -1, false);

            // Returns from the camp to the stock village menu without leaving the settlement.
            campaignGameSystemStarter.AddGameMenuOption("village_fourberie", "town_fourberie_back", "{=FoSabo11}Go to the village", new GameMenuOption.OnConditionDelegate(this.BackCondition), delegate (MenuCallbackArgs args)
            {
                SwitchToMenu("village");
            }, false, -1, false);
            
            // Leaves the settlement completely and ends the encounter, unlike the option above,
            // which keeps the player in the village.
            campaignGameSystemStarter.AddGameMenuOption("village_fourberie", "town_fourberie_back", "{=FoCom09}Leave", new GameMenuOption.OnConditionDelegate(this.BackCondition), delegate (MenuCallbackArgs args)
            {
                PlayerEncounter.LeaveSettlement();
                PlayerEncounter.Finish(true);
            }, false, -1, false);
        }
        #endregion

        /// <summary>
        /// Adds each backed-up element of _itemsbckup to the main party's inventory with its stored
        /// amount. The backup list is not emptied here, so every call adds the full amounts again.
        /// </summary>
        private void ItemRostup()
        {
            foreach (ItemRosterElement itemRosterElement in _itemsbckup)
            {
                int amount = itemRosterElement.Amount;
                MobileParty.MainParty.ItemRoster.AddToCounts(itemRosterElement.EquipmentElement, amount);
            }
        }
        /// <summary>
        /// For each settlement in _takenTowns, trains every player companion among the heroes there
        /// without a party and appends one accounting entry per companion. Repeated runs keep
        /// appending, so the list gains one entry per companion per call.
        /// </summary>
        void DailyTickX()
        {
            foreach (Settlement settlement in this._takenTowns)
            {
                List<Hero> heroesWithoutParty = settlement.HeroesWithoutParty;
                foreach (Hero hero in heroesWithoutParty)
                {
                    bool isPlayerCompanion = hero.IsPlayerCompanion;
                    if (isPlayerCompanion)
                    {
                        // The Roguery value is read before the XP below is added, so the entry
                        // records the skill as it was before this day's training.
                        int skillValue = hero.GetSkillValue(TaleWorlds.Core.DefaultSkills.Roguery);
                        // Roguery and Tactics each gain a separate random amount drawn from
                        // MBRandom.RandomInt(10, 100).
                        hero.AddSkillXp(TaleWorlds.Core.DefaultSkills.Roguery, MBRandom.RandomInt(10, 100));
                        hero.AddSkillXp(TaleWorlds.Core.DefaultSkills.Tactics, MBRandom.RandomInt(10, 100));
                        // The cast applies before the division, so prosperity 4350.7 becomes 4350
                        // and then 43 by integer division. Any prosperity under 100 gives 0.
                        int prosperityShare = (int)settlement.Town.Prosperity / 100;
                        this._accounting.Add(new Tuple<Settlement, Hero, int, int>(settlement, hero, prosperityShare, skillValue));
                    }
                }
            }
        }

        /// <summary>
        /// Performs the same pass as DailyTickX: the same companion filter, XP grants and
        /// accounting tuple of settlement, hero, prosperity/100 and Roguery before XP.
        /// </summary>
        void DailyTickF()
        {
            foreach (Settlement settlement in this._takenTowns)
            {
                foreach (Hero hero in settlement.HeroesWithoutParty)
                {
                    bool isPlayerCompanion = hero.IsPlayerCompanion;
                    if (isPlayerCompanion)
                    {
                        int skillValue = hero.GetSkillValue(TaleWorlds.Core.DefaultSkills.Roguery);
                        hero.AddSkillXp(TaleWorlds.Core.DefaultSkills.Roguery, MBRandom.RandomInt(10, 100));
                        hero.AddSkillXp(TaleWorlds.Core.DefaultSkills.Tactics, MBRandom.RandomInt(10, 100));
                        // Integer share of prosperity, computed as in DailyTickX. For example,
                        // prosperity 2999 gives 29.
                        int prosperityShare = (int)settlement.Town.Prosperity / 100;
                        this._accounting.Add(new Tuple<Settlement, Hero, int, int>(settlement, hero, prosperityShare, skillValue));
                    }
                }
            }
        }
    }

}
