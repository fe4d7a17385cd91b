/*
 * Pays weekly income from towns the player has taken over, picks notables, starts timed wait
 * menus, sets party rosters aside, and decides which Fourberie menu options are enabled.
 * WeeklyTickF reads the _accounting records of each settlement in _partnershipTowns and
 * _tributeTowns, pays the hero, restamps towndomitiming, drops tribute towns left without a stamp
 * for over 21 days, then clears _accounting. The StartTimerAction methods fill _startTime and
 * _duration before switching to a wait menu that reads them. Most option conditions pick the
 * strongest gang leader, store it in _gangLeader, check a relation threshold and a per-town
 * cooldown dictionary, and pass the outcome to MenuHelper.SetOptionProperties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Helpers;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.Core;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;
using TaleWorlds.ObjectSystem;

namespace Fourberie
{
    internal partial class FourberieBehavior : CampaignBehaviorBase
    {
        // WEEKLY TICK Income
        private void WeeklyTickF()
        {
            // Partnership towns get no absence check here, unlike tribute towns below; every
            // record in _accounting is used once and cleared at the end, so each payout averages
            // only records added since the previous call.
            foreach (var settlement in _partnershipTowns)
            {
                // Records match on Item1; their Item3 and Item4 values are summed and divided by
                // the record count, so income is the per-record average of both sums together.
                var prosperitySum = _accounting.Where(x => x.Item1 == settlement).Sum(item => item.Item3);
                var roguerySum = _accounting.Where(x => x.Item1 == settlement).Sum(item => item.Item4);
                var bookDays = _accounting.Where(y => y.Item1 == settlement).Count();
                // Guards the division for a town with no records; that case pays nothing anyway
                // because of the bookDays check below.
                var divisor = Math.Max(bookDays, 1);
                var income = ((prosperitySum + roguerySum) / divisor);
                // Example: two records with Item3 totalling 60 and Item4 totalling 40 give income
                // (60 + 40) / 2 = 50 and a payment of (50 + 100) * 7 = 1050 denars.
                var payment = ((income + 100) * 7);

                // A town with no records neither pays nor gets its towndomitiming stamp refreshed.
                if(bookDays > 0)
                {
                    // Villainy grows by 5 for every paying town each week.
                    this._villainy += 5;
                    Hero.MainHero.ChangeHeroGold(payment);
                    InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=FoGaTr11}Earned {GAIN} denars from your partnership in {SETTLE}").SetTextVariable("GAIN", payment.ToString()).SetTextVariable("SETTLE", settlement.ToString()).ToString()));
                    // Remove comes before Add because Dictionary.Add throws on an existing key.
                    // The new stamp restarts both the 21-day absence check for tribute towns and
                    // the 50-day wait in ActionDomi_cond.
                    towndomitiming.Remove(settlement.Town);
                    towndomitiming.Add(settlement.Town, CampaignTime.Now);
                }
            }
            foreach (var settlement in _tributeTowns)
            {
                var prosperitySum = _accounting.Where(x => x.Item1 == settlement).Sum(item => item.Item3);
                var roguerySum = _accounting.Where(x => x.Item1 == settlement).Sum(item => item.Item4);
                var bookDays = _accounting.Where(y => y.Item1 == settlement).Count();
                var divisor = Math.Max(bookDays, 1);
                var income = ((prosperitySum + roguerySum) / divisor);
                // Tribute pays (income + 50) * 14, so income 50 gives 1400 denars, against 1050
                // for a partnership with the same records.
                var payment = ((income + 50) * 14);

                if (bookDays > 0)
                {
                    this._villainy += 5;
                    Hero.MainHero.ChangeHeroGold(payment);
                    InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=FoGaTr12}Received a tribute of {GAIN} denars from gang leader in {SETTLE}").SetTextVariable("GAIN", payment.ToString()).SetTextVariable("SETTLE", settlement.ToString()).ToString()));
                    towndomitiming.Remove(settlement.Town);
                    towndomitiming.Add(settlement.Town, CampaignTime.Now);
                }
                // Runs after the payment step, so a town that paid this week was just stamped with
                // the current time and passes; a town without records keeps its older stamp and
                // can exceed the limit.
                CampaignTime lastTime;
                if (towndomitiming.TryGetValue(settlement.Town, out lastTime))
                {
                    // More than 21 days since the stamp, for example 21.5, removes the town from
                    // _takenTowns; it stays in _tributeTowns until the loop after the clear.
                    if (CampaignTime.Now.ToDays - lastTime.ToDays > 21)
                    {
                        InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=FoGaTr13}You have left {SETTLE} without a companion for a too long time and lost your right for tribute").SetTextVariable("SETTLE", settlement.ToString()).ToString()));
                        _takenTowns.Remove(settlement);
                    }
                }
            }
            // Cleared only after both loops, since both read the records; clearing earlier would
            // zero the tribute payouts.
            _accounting.Clear();
            // Removal waits until here because the foreach above enumerates _tributeTowns; going
            // backwards keeps RemoveAt from shifting indices not yet visited. Every tribute town
            // no longer in _takenTowns is dropped.
            for (var i = _tributeTowns.Count - 1; i >= 0; i--) {
                if(!_takenTowns.Contains(_tributeTowns[i]))
                {
                    _tributeTowns.RemoveAt(i);
                }
            }
        }
        
        // Partner fee
        private void partnerfee()
        {
            // Partnership towns get a fee of 4 and any other current settlement 2; the value is
            // only stored in _partnerfee here.
            if(_partnershipTowns.Contains(Settlement.CurrentSettlement))
            {
                this._partnerfee = 4;
            } else
            {
                this._partnerfee = 2;
            }
        }

        // select gangleader
        private Hero GangLeaderPowerInSettlement() {
            // Starts low so the first gang leader raises it. Power is truncated to int, so leaders
            // tie on the integer part: powers 12.7 then 12.2 both set maxPower to 12, both match
            // below, and the first in Notables order is returned even if it is the lower one.
            var maxPower = -1000;
            foreach (var notable in Settlement.CurrentSettlement.Notables) {
                if (notable.IsGangLeader && notable.Power > maxPower) maxPower = (int)notable.Power;
            }
            var strongleader = new List<Hero>();
            
            foreach (var notable in Settlement.CurrentSettlement.Notables) {
                if (notable.IsGangLeader) {
                    if ((int)notable.Power == maxPower) {
                        strongleader.Add(notable);
                    }
                }
            }

            // Null when the settlement has no gang leader; the option conditions check this and
            // return false.
            return strongleader.FirstOrDefault();
        }
        /// <summary>
        /// Picks uniformly among the settlement's merchants, since Random.Next excludes its upper
        /// bound. At least one merchant is needed: with none, Next(0, 0) returns 0 and indexing the
        /// empty list throws.
        /// </summary>
        private Hero RandomMerchantInSettlement() {
            var merchants = new List<Hero>();
            
            foreach (var notable in Settlement.CurrentSettlement.Notables) {
                if (notable.IsMerchant) {
                    merchants.Add(notable);
                }
            }
            var random = new Random();
            return merchants[random.Next(0,merchants.Count)];
        }

        // timer
        private void StartTimerAction()
        {
            // The wait menu's tick reports progress as elapsed hours since _startTime over
            // _duration, so both are set before the switch. Duration is prosperity / 400 hours,
            // e.g. 4000 prosperity gives 10 hours.
            this._startTime = CampaignTime.Now;
            this._duration = Settlement.CurrentSettlement.Town.Prosperity/400;
            GameMenu.SwitchToMenu("town_plot_wait");
        }
        /// <summary>
        /// Same timing as StartTimerAction, leading to the sabotage wait menu instead.
        /// </summary>
        private void StartTimerAction2()
        {
            this._startTime = CampaignTime.Now;
            this._duration = Settlement.CurrentSettlement.Town.Prosperity/400;
            GameMenu.SwitchToMenu("town_sabotage_wait");
        }
        private void StartTimerAction3()
        {
            this._startTime = CampaignTime.Now;
            // Between hours 5 and 22 the wait runs until hour 23, e.g. starting at 18 gives 5
            // hours; at other hours the duration is 0.
            var hour = CampaignTime.Now.GetHourOfDay;
            if(hour<23 && hour>4)
            {
                this._duration = 23-hour;
            } else
            {
                this._duration = 0;
            }
            GameMenu.SwitchToMenu("town_carambush_wait");
        }
        private void StartTimerAction5()
        {
            this._startTime = CampaignTime.Now;
            // From hour 7 on the wait ends at hour 2 of the next day, e.g. starting at 20 gives 26
            // - 20 = 6 hours; hours 0 to 6 give 0.
            var hour = CampaignTime.Now.GetHourOfDay;
            if (hour < 25 && hour > 6)
            {
                this._duration = 26-hour;
            } else
            {
                this._duration = 0;
            }
            GameMenu.SwitchToMenu("town_domi_wait");
        }
        private void StartTimerAction6()
        {
            this._startTime = CampaignTime.Now;
            // Hours 3 to 22 wait until hour 23, e.g. starting at 10 gives 13 hours; other hours
            // give 0.
            var hour = CampaignTime.Now.GetHourOfDay;
            if (hour < 23 && hour > 2)
            {
                this._duration = 23 - hour;
            }
            else
            {
                this._duration = 0;
            }
            GameMenu.SwitchToMenu("village_exto_wait");
        }
        private void StartTimerAction7()
        {
            // Fixed 3-hour wait, whatever the town.
            this._startTime = CampaignTime.Now;
            this._duration = 3f;
            GameMenu.SwitchToMenu("town_scan_wait");
        }
        private void StartTimerAction8()
        {
            // Fixed 5-hour wait.
            this._startTime = CampaignTime.Now;
            this._duration = 5f;
            GameMenu.SwitchToMenu("castle_sabotage_wait");
        }

        // hold temporarily party for crime
        private void TroopCutCopy()
        {
            // Copies every non-player element of the member roster into _playerTroopsF; the roster
            // itself is not changed here, and elements already in the list stay.
            foreach (var troopRosterElement in PartyBase.MainParty.MemberRoster.GetTroopRoster())
            {
                if (!troopRosterElement.Character.IsPlayerCharacter)
                {
                    this._playerTroopsF.Add(troopRosterElement);
                }
            }
        }
        private void TroopCopyBack()
        {
            // Adds each saved element back with its count, wounded count and xp; the player
            // character was never saved, so the hero is not added again.
            foreach (var troopRosterElement in this._playerTroopsF)
            {
                PartyBase.MainParty.MemberRoster.AddToCounts(troopRosterElement.Character, troopRosterElement.Number, false, troopRosterElement.WoundedNumber, troopRosterElement.Xp, true, -1);
            }
        }
        private void PrisonerCutCopy()
        {
            // Does for the prison roster and _playerPrisonersF what TroopCutCopy does for troops.
            foreach (var troopRosterElement in PartyBase.MainParty.PrisonRoster.GetTroopRoster())
            {
                if (!troopRosterElement.Character.IsPlayerCharacter)
                {
                    this._playerPrisonersF.Add(troopRosterElement);
                }
            }
        }
        private void PrisonerCopyBack()
        {
            // Restores saved prisoners the way TroopCopyBack restores troops.
            foreach (var troopRosterElement in this._playerPrisonersF)
            {
                PartyBase.MainParty.PrisonRoster.AddToCounts(troopRosterElement.Character, troopRosterElement.Number, false, troopRosterElement.WoundedNumber, troopRosterElement.Xp, true, -1);
            }
        }

        // gamemenu options condition
        private static bool PlayerIsNotOwner(MenuCallbackArgs args) 
        {
            // Available only when another clan owns the settlement, that clan is not a rebel clan,
            // and the hero's party is not in an army.
            args.optionLeaveType = GameMenuOption.LeaveType.ForceToGiveTroops;
            return Settlement.CurrentSettlement.OwnerClan != Hero.MainHero.Clan && !Settlement.CurrentSettlement.OwnerClan.IsRebelClan && Hero.MainHero.PartyBelongedTo.Army == null;
        }
        private static bool TradeCondition(MenuCallbackArgs args)
        {
            // Only sets the option icon; the option is always available.
            args.optionLeaveType = GameMenuOption.LeaveType.Trade;
            return true;
        }
        private static bool RecruitCondition(MenuCallbackArgs args)
        {
            // Only sets the option icon; the option is always available.
            args.optionLeaveType = GameMenuOption.LeaveType.Recruit;
            return true;
        }

        // scam
        private bool ActionScam_cond(MenuCallbackArgs args)
        {
            // Disabled for 5 days after this town's stamp in townscamtiming; a town with no entry
            // is open. Remaining days use the elapsed time rounded to one decimal, so 1.26 days
            // elapsed shows 5 - 1.3 = 3.7.
            args.optionLeaveType = GameMenuOption.LeaveType.Conversation;
            bool disableoption = false;
            bool returnresult = true;
            // Reason that matters only if a check below disables the option.
            TextObject disablereason = new TextObject("OK", null);
            CampaignTime lastTime;
            if (this.townscamtiming.TryGetValue(Settlement.CurrentSettlement.Town, out lastTime))
            {
                int waitDays = 5;
                var tooSoon = CampaignTime.Now.ToDays - lastTime.ToDays < waitDays;
                double elapsedDays = Math.Round(CampaignTime.Now.ToDays - lastTime.ToDays, 1);
                double remainingDays = waitDays - elapsedDays;
                if (tooSoon)
                {
                    disableoption = true;
                    returnresult = false;
                    disablereason = new TextObject("{=FoCom16}You must wait {WAITCHCK} day(s).", null).SetTextVariable("WAITCHCK", remainingDays.ToString());
                }
            }
            // Both flags and the reason go to MenuHelper.SetOptionProperties, whose result is this
            // condition's answer.
            return MenuHelper.SetOptionProperties(args, returnresult, disableoption, disablereason);
        }

        // tribute
        private bool ActionTribute_cond(MenuCallbackArgs args)
        {
            args.optionLeaveType = GameMenuOption.LeaveType.ForceToGiveGoods;
            bool disableoption = false;
            bool returnresult = true;
            TextObject disablereason = new TextObject("OK", null);
            
            // The leader is kept in _gangLeader for the option's consequence; every condition
            // below overwrites the same field.
            var gangleader = GangLeaderPowerInSettlement();
            this._gangLeader = gangleader;
            // With no gang leader the condition returns false at once, without setting any option
            // properties.
            if (gangleader == null) return false;
            int limitrel = 8;
            // The test is relation < limitrel - 1, so a relation of 7 already passes although the
            // text asks for 8+, while 6 fails.
            if (CharacterRelationManager.GetHeroRelation(Hero.MainHero, gangleader) < limitrel - 1)
            {
                disableoption = true;
                returnresult = false;
                disablereason = new TextObject("{=FoCom19}You need a relation of {LIMITREL}+ with {GANGLEAD}.", null).SetTextVariable("LIMITREL", limitrel.ToString()).SetTextVariable("GANGLEAD", gangleader.Name.ToString());
            } else
            {
                CampaignTime lastTime;
                // Checked only once the relation passes: a 15-day cooldown per town from
                // towntributetiming.
                if (this.towntributetiming.TryGetValue(Settlement.CurrentSettlement.Town, out lastTime))
                {
                    int waitDays = 15;
                    var tooSoon = CampaignTime.Now.ToDays - lastTime.ToDays < waitDays;
                    double elapsedDays = Math.Round(CampaignTime.Now.ToDays - lastTime.ToDays, 1);
                    double remainingDays = waitDays - elapsedDays;
                    if (tooSoon)
                    {
                        disableoption = true;
                        returnresult = false;
                        disablereason = new TextObject("{=FoCom16}You must wait {WAITCHCK} day(s).", null).SetTextVariable("WAITCHCK", remainingDays.ToString());
                    }
                }
            }
            return MenuHelper.SetOptionProperties(args, returnresult, disableoption, disablereason);
        }

        // exto
        private bool ActionExto_cond(MenuCallbackArgs args)
        {
            args.optionLeaveType = GameMenuOption.LeaveType.ForceToGiveGoods;
            bool disableoption = false;
            bool returnresult = true;
            TextObject disablereason = new TextObject("OK", null);

            var gangleader = GangLeaderPowerInSettlement();
            this._gangLeader = gangleader;
            if (gangleader == null) return false;
            // Relation 11 or more passes; then a set _extovillage, then 15 days since this town's
            // townextotiming stamp, each checked only if the one before passed.
            int limitrel = 12;
            if (CharacterRelationManager.GetHeroRelation(Hero.MainHero, gangleader) < limitrel - 1)
            {
                disableoption = true;
                returnresult = false;
                disablereason = new TextObject("{=FoCom19}You need a relation of {LIMITREL}+ with {GANGLEAD}.", null).SetTextVariable("LIMITREL", limitrel.ToString()).SetTextVariable("GANGLEAD", gangleader.Name.ToString());
            } else
            {
                // A set _extovillage blocks this option in every town, not only the one it came
                // from, and the cooldown is then not checked.
                if (this._extovillage != null)
                {
                    disableoption = true;
                    returnresult = false;
                    disablereason = new TextObject("{=FoEx03}You have to go to {EXTOVILL} and give locals a lesson.", null).SetTextVariable("EXTOVILL", this._extovillage.ToString());
                }
                else
                {
                    CampaignTime lastTime;
                    if (this.townextotiming.TryGetValue(Settlement.CurrentSettlement.Town, out lastTime))
                    {
                        int waitDays = 15;
                        var tooSoon = CampaignTime.Now.ToDays - lastTime.ToDays < waitDays;
                        double elapsedDays = Math.Round(CampaignTime.Now.ToDays - lastTime.ToDays, 1);
                        double remainingDays = waitDays - elapsedDays;
                        if (tooSoon)
                        {
                            disableoption = true;
                            returnresult = false;
                            disablereason = new TextObject("{=FoCom16}You must wait {WAITCHCK} day(s).", null).SetTextVariable("WAITCHCK", remainingDays.ToString());
                        }
                    }
                }
            }
            return MenuHelper.SetOptionProperties(args, returnresult, disableoption, disablereason);
        }

        // rob
        private bool ActionRob_cond(MenuCallbackArgs args)
        {
            args.optionLeaveType = GameMenuOption.LeaveType.ForceToGiveGoods;
            bool disableoption = false;
            bool returnresult = true;
            TextObject disablereason = new TextObject("OK", null);

            var gangleader = GangLeaderPowerInSettlement();
            this._gangLeader = gangleader;
            if (gangleader == null) return false;
            // Relation 15 or more passes; a set _robcastle blocks the option in any town;
            // otherwise a 15-day cooldown from townrobtiming applies.
            int limitrel = 16;
            if (CharacterRelationManager.GetHeroRelation(Hero.MainHero, gangleader) < limitrel - 1)
            {
                disableoption = true;
                returnresult = false;
                disablereason = new TextObject("{=FoCom19}You need a relation of {LIMITREL}+ with {GANGLEAD}.", null).SetTextVariable("LIMITREL", limitrel.ToString()).SetTextVariable("GANGLEAD", gangleader.Name.ToString());
            } else
            {
                if (this._robcastle != null)
                {
                    disableoption = true;
                    returnresult = false;
                    disablereason = new TextObject("{=FoRob03}Go to {ROBCAST} and meet your contact around the backstreets.", null).SetTextVariable("ROBCAST", this._robcastle.ToString());
                }
                else
                {
                    CampaignTime lastTime;
                    if (this.townrobtiming.TryGetValue(Settlement.CurrentSettlement.Town, out lastTime))
                    {
                        int waitDays = 15;
                        var tooSoon = CampaignTime.Now.ToDays - lastTime.ToDays < waitDays;
                        double elapsedDays = Math.Round(CampaignTime.Now.ToDays - lastTime.ToDays, 1);
                        double remainingDays = waitDays - elapsedDays;
                        if (tooSoon)
                        {
                            disableoption = true;
                            returnresult = false;
                            disablereason = new TextObject("{=FoCom16}You must wait {WAITCHCK} day(s).", null).SetTextVariable("WAITCHCK", remainingDays.ToString());
                        }
                    }
                }
            }
            return MenuHelper.SetOptionProperties(args, returnresult, disableoption, disablereason);
        }

        // carambush
        private bool ActionCarambush_cond(MenuCallbackArgs args)
        {
            args.optionLeaveType = GameMenuOption.LeaveType.ForceToGiveGoods;
            bool disableoption = false;
            bool returnresult = true;
            TextObject disablereason = new TextObject("OK", null);

            var gangleader = GangLeaderPowerInSettlement();
            this._gangLeader = gangleader;
            if (gangleader == null) return false;
            // Relation 19 or more passes, then a 30-day cooldown from towncarambushtiming.
            int limitrel = 20;
            if (CharacterRelationManager.GetHeroRelation(Hero.MainHero, gangleader) < limitrel - 1)
            {
                disableoption = true;
                returnresult = false;
                disablereason = new TextObject("{=FoCom19}You need a relation of {LIMITREL}+ with {GANGLEAD}.", null).SetTextVariable("LIMITREL", limitrel.ToString()).SetTextVariable("GANGLEAD", gangleader.Name.ToString());
            } else
            {
                CampaignTime lastTime;
                if (this.towncarambushtiming.TryGetValue(Settlement.CurrentSettlement.Town, out lastTime))
                {
                    int waitDays = 30;
                    var tooSoon = CampaignTime.Now.ToDays - lastTime.ToDays < waitDays;
                    double elapsedDays = Math.Round(CampaignTime.Now.ToDays - lastTime.ToDays, 1);
                    double remainingDays = waitDays - elapsedDays;
                    if (tooSoon)
                    {
                        disableoption = true;
                        returnresult = false;
                        disablereason = new TextObject("{=FoCom16}You must wait {WAITCHCK} day(s).", null).SetTextVariable("WAITCHCK", remainingDays.ToString());
                    }
                }
            }
            return MenuHelper.SetOptionProperties(args, returnresult, disableoption, disablereason);
        }

        // dominate
        private bool ActionDomi_cond(MenuCallbackArgs args)
        {
            args.optionLeaveType = GameMenuOption.LeaveType.TroopSelection;
            bool disableoption = false;
            bool returnresult = true;
            TextObject disablereason = new TextObject("OK", null);

            var gangleader = GangLeaderPowerInSettlement();
            this._gangLeader = gangleader;
            if (gangleader == null) return false;
            // Relation 39 or more passes, then a 50-day cooldown from towndomitiming. DomiDeal and
            // each weekly payment in WeeklyTickF also stamp that dictionary, so a taken town that
            // keeps paying restarts this wait every week.
            int limitrel = 40;
            if (CharacterRelationManager.GetHeroRelation(Hero.MainHero, gangleader) < limitrel - 1)
            {
                disableoption = true;
                returnresult = false;
                disablereason = new TextObject("{=FoCom19}You need a relation of {LIMITREL}+ with {GANGLEAD}.", null).SetTextVariable("LIMITREL", limitrel.ToString()).SetTextVariable("GANGLEAD", gangleader.Name.ToString());
            } else
            {
                CampaignTime lastTime;
                if (this.towndomitiming.TryGetValue(Settlement.CurrentSettlement.Town, out lastTime))
                {
                    int waitDays = 50;
                    var tooSoon = CampaignTime.Now.ToDays - lastTime.ToDays < waitDays;
                    double elapsedDays = Math.Round(CampaignTime.Now.ToDays - lastTime.ToDays, 1);
                    double remainingDays = waitDays - elapsedDays;
                    if (tooSoon)
                    {
                        disableoption = true;
                        returnresult = false;
                        disablereason = new TextObject("{=FoCom16}You must wait {WAITCHCK} day(s).", null).SetTextVariable("WAITCHCK", remainingDays.ToString());
                    }
                }
            }
            return MenuHelper.SetOptionProperties(args, returnresult, disableoption, disablereason);
        }

        // hire scan
        private bool ActionScan_cond(MenuCallbackArgs args)
        {
            args.optionLeaveType = GameMenuOption.LeaveType.Craft;
            bool disableoption = false;
            bool returnresult = true;
            TextObject disablereason = new TextObject("OK", null);
            // An owner clan influence below 100 disables the option.
            if (Settlement.CurrentSettlement.Town.OwnerClan.Influence < 100)
            {
                disableoption = true;
                returnresult = false;
                disablereason = new TextObject("{=FoScan11}The owner of this town is not influential.", null);
            }
            // Checked second, so when both checks fail this reason replaces the influence one.
            if (!Settlement.CurrentSettlement.OwnerClan.MapFaction.IsAtWarWith(Hero.MainHero.Clan.MapFaction))
            {
                disableoption = true;
                returnresult = false;
                disablereason = new TextObject("{=FoScan12}Only available in enemy towns.", null);
            }
            return MenuHelper.SetOptionProperties(args, returnresult, disableoption, disablereason);
        }

        /// <summary>
        /// No tooltip: the option is available exactly when the owner's faction is at war with the
        /// hero's.
        /// </summary>
        private static bool ActionSabotage(MenuCallbackArgs args)
        {
            args.optionLeaveType = GameMenuOption.LeaveType.Craft;
            return Settlement.CurrentSettlement.OwnerClan.MapFaction.IsAtWarWith(Hero.MainHero.Clan.MapFaction);
        }
    }
}
