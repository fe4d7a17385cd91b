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
            foreach (var settlement in _trialcheck3)
            {
                var tapatchf = _accounting.Where(x => x.Item1 == settlement).Sum(item => item.Item3);
                var forexcf = _accounting.Where(x => x.Item1 == settlement).Sum(item => item.Item4);
                var daycpn = _accounting.Where(y => y.Item1 == settlement).Count();
                var scatt = Math.Max(daycpn, 1);
                var icome = ((tapatchf + forexcf) / scatt);
                var described = ((icome + 100) * 7);

                if(daycpn > 0)
                {
                    this._villainy += 5;
                    Hero.MainHero.ChangeHeroGold(described);
                    InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=FoGaTr11}Earned {GAIN} denars from your partnership in {SETTLE}").SetTextVariable("GAIN", described.ToString()).SetTextVariable("SETTLE", settlement.ToString()).ToString()));
                    towndomitiming.Remove(settlement.Town);
                    towndomitiming.Add(settlement.Town, CampaignTime.Now);
                }
            }
            foreach (var settlement in _trialcheck2)
            {
                var tapatchf = _accounting.Where(x => x.Item1 == settlement).Sum(item => item.Item3);
                var forexcf = _accounting.Where(x => x.Item1 == settlement).Sum(item => item.Item4);
                var daycpn = _accounting.Where(y => y.Item1 == settlement).Count();
                var scatt = Math.Max(daycpn, 1);
                var icome = ((tapatchf + forexcf) / scatt);
                var described = ((icome + 50) * 14);

                if (daycpn > 0)
                {
                    this._villainy += 5;
                    Hero.MainHero.ChangeHeroGold(described);
                    InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=FoGaTr12}Received a tribute of {GAIN} denars from gang leader in {SETTLE}").SetTextVariable("GAIN", described.ToString()).SetTextVariable("SETTLE", settlement.ToString()).ToString()));
                    towndomitiming.Remove(settlement.Town);
                    towndomitiming.Add(settlement.Town, CampaignTime.Now);
                }
                CampaignTime tapatc;
                var siteo = towndomitiming.TryGetValue(settlement.Town, out tapatc);
                if (siteo)
                {
                    var sitea = CampaignTime.Now.ToDays - tapatc.ToDays > 21;
                    if (sitea)
                    {
                        InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=FoGaTr13}You have left {SETTLE} without a companion for a too long time and lost your right for tribute").SetTextVariable("SETTLE", settlement.ToString()).ToString()));
                        _trialcheck1.Remove(settlement);
                    }
                }
            }
            _accounting.Clear();
            for (var i = _trialcheck2.Count - 1; i >= 0; i--) {
                if(!_trialcheck1.Contains(_trialcheck2[i]))
                {
                    _trialcheck2.RemoveAt(i);
                }
            }
        }
        
        // Partner fee
        private void partnerfee()
        {
            var transa = _trialcheck3.Contains(Settlement.CurrentSettlement);
            if(transa)
            {
                this._partnerfee = 4;
            } else
            {
                this._partnerfee = 2;
            }
        }

        // select gangleader
        private Hero GangLeaderPowerInSettlement() {
            var powers = -1000;
            foreach (var noble in Settlement.CurrentSettlement.Notables) {
                if (noble.IsGangLeader && noble.Power > powers) powers = (int)noble.Power;
            }
            var strongleader = new List<Hero>();
            
            foreach (var notable in Settlement.CurrentSettlement.Notables) {
                var leader = notable.IsGangLeader;
                if (leader) {
                    var strong = ((int)notable.Power == powers);
                    if (strong) {
                        strongleader.Add(notable);
                    }
                }
            }

            return strongleader.FirstOrDefault();
        }
        private Hero RandomMerchantInSettlement() {
            var notlist = new List<Hero>();
            
            foreach (var mon in Settlement.CurrentSettlement.Notables) {
                var merchant = mon.IsMerchant;
                if (merchant) {
                    notlist.Add(mon);
                }
            }
            var actand = new Random();
            return notlist[actand.Next(0,notlist.Count)];
        }

        // timer
        private void StartTimerAction()
        {
            this._startTime = CampaignTime.Now;
            this._duration = (float)((Fief) Settlement.CurrentSettlement.Town).Prosperity/400;
            GameMenu.SwitchToMenu("town_plot_wait");
        }
        private void StartTimerAction2()
        {
            this._startTime = CampaignTime.Now;
            this._duration = (float)((Fief)Settlement.CurrentSettlement.Town).Prosperity/400;
            GameMenu.SwitchToMenu("town_sabotage_wait");
        }
        private void StartTimerAction3()
        {
            this._startTime = CampaignTime.Now;
            var l = CampaignTime.Now.GetHourOfDay;
            if(l<23 && l>4)
            {
                this._duration = 23-l;
            } else
            {
                this._duration = 0;
            }
            GameMenu.SwitchToMenu("town_carambush_wait");
        }
        private void StartTimerAction5()
        {
            this._startTime = CampaignTime.Now;
            var l = CampaignTime.Now.GetHourOfDay;
            if (l < 25 && l > 6)
            {
                this._duration = 26-l;
            } else
            {
                this._duration = 0;
            }
            GameMenu.SwitchToMenu("town_domi_wait");
        }
        private void StartTimerAction6()
        {
            this._startTime = CampaignTime.Now;
            var l = CampaignTime.Now.GetHourOfDay;
            if (l < 23 && l > 2)
            {
                this._duration = 23 - l;
            }
            else
            {
                this._duration = 0;
            }
            GameMenu.SwitchToMenu("village_exto_wait");
        }
        private void StartTimerAction7()
        {
            this._startTime = CampaignTime.Now;
            this._duration = 3f;
            GameMenu.SwitchToMenu("town_scan_wait");
        }
        private void StartTimerAction8()
        {
            this._startTime = CampaignTime.Now;
            this._duration = 5f;
            GameMenu.SwitchToMenu("castle_sabotage_wait");
        }

        // hold temporarily party for crime
        private void TroopCutCopy()
        {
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
            foreach (var troopRosterElement in this._playerTroopsF)
            {
                PartyBase.MainParty.MemberRoster.AddToCounts(troopRosterElement.Character, troopRosterElement.Number, false, troopRosterElement.WoundedNumber, troopRosterElement.Xp, true, -1);
            }
        }
        private void PrisonerCutCopy()
        {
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
            foreach (var troopRosterElement in this._playerPrisonersF)
            {
                PartyBase.MainParty.PrisonRoster.AddToCounts(troopRosterElement.Character, troopRosterElement.Number, false, troopRosterElement.WoundedNumber, troopRosterElement.Xp, true, -1);
            }
        }

        // gamemenu options condition
        private static bool PlayerIsNotOwner(MenuCallbackArgs args) 
        {
            args.optionLeaveType = GameMenuOption.LeaveType.ForceToGiveTroops;
            return Settlement.CurrentSettlement.OwnerClan != Hero.MainHero.Clan && !Settlement.CurrentSettlement.OwnerClan.IsRebelClan && Hero.MainHero.PartyBelongedTo.Army == null;
        }
        private static bool PlayerIsNotOwner2(MenuCallbackArgs args)
        {
            args.optionLeaveType = GameMenuOption.LeaveType.Trade;
            return true;
        }
        private static bool PlayerIsNotOwner3(MenuCallbackArgs args)
        {
            args.optionLeaveType = GameMenuOption.LeaveType.Recruit;
            return true;
        }

        // scam
        private bool ActionScam_cond(MenuCallbackArgs args)
        {
            args.optionLeaveType = GameMenuOption.LeaveType.Conversation;
            bool ApexoH = false;
            bool APexo = true;
            TextObject ApexoHMW = new TextObject("OK", null);
            CampaignTime ApexoHAPexo;
            var ApexoHApexoHw = this.townscamtiming.TryGetValue(Settlement.CurrentSettlement.Town, out ApexoHAPexo);
            if (ApexoHApexoHw)
            {
                int ApexoHApexo = 5;
                var ApexoHApexoHA = CampaignTime.Now.ToDays - ApexoHAPexo.ToDays < ApexoHApexo;
                double ApexoHApexoHAputra = Math.Round(CampaignTime.Now.ToDays - ApexoHAPexo.ToDays, 1);
                double ApexoHApexoHAla = (double)ApexoHApexo - ApexoHApexoHAputra;
                if (ApexoHApexoHA)
                {
                    ApexoH = true;
                    APexo = false;
                    ApexoHMW = new TextObject("{=FoCom16}You must wait {WAITCHCK} day(s).", null).SetTextVariable("WAITCHCK", ApexoHApexoHAla.ToString());
                }
            }
            return MenuHelper.SetOptionProperties(args, APexo, ApexoH, ApexoHMW);
        }

        // tribute
        private bool ActionTribute_cond(MenuCallbackArgs args)
        {
            args.optionLeaveType = GameMenuOption.LeaveType.ForceToGiveGoods;
            bool ApexoH = false;
            bool APexo = true;
            TextObject ApexoHMW = new TextObject("OK", null);
            
            var findu = GangLeaderPowerInSettlement();
            this._gangLeader = findu;
            if (findu == null) return false;
            int finda = 8;
            bool finds = CharacterRelationManager.GetHeroRelation(Hero.MainHero, findu) >= finda - 1;
            if (!finds)
            {
                ApexoH = true;
                APexo = false;
                ApexoHMW = new TextObject("{=FoCom19}You need a relation of {LIMITREL}+ with {GANGLEAD}.", null).SetTextVariable("LIMITREL", finda.ToString()).SetTextVariable("GANGLEAD", findu.Name.ToString());
            } else
            {
                CampaignTime ApexoHAPexo;
                var ApexoHApexoHw = this.towntributetiming.TryGetValue(Settlement.CurrentSettlement.Town, out ApexoHAPexo);
                if (ApexoHApexoHw)
                {
                    int ApexoHApexo = 15;
                    var ApexoHApexoHA = CampaignTime.Now.ToDays - ApexoHAPexo.ToDays < ApexoHApexo;
                    double ApexoHApexoHAputra = Math.Round(CampaignTime.Now.ToDays - ApexoHAPexo.ToDays, 1);
                    double ApexoHApexoHAla = (double)ApexoHApexo - ApexoHApexoHAputra;
                    if (ApexoHApexoHA)
                    {
                        ApexoH = true;
                        APexo = false;
                        ApexoHMW = new TextObject("{=FoCom16}You must wait {WAITCHCK} day(s).", null).SetTextVariable("WAITCHCK", ApexoHApexoHAla.ToString());
                    }
                }
            }
            return MenuHelper.SetOptionProperties(args, APexo, ApexoH, ApexoHMW);
        }

        // exto
        private bool ActionExto_cond(MenuCallbackArgs args)
        {
            args.optionLeaveType = GameMenuOption.LeaveType.ForceToGiveGoods;
            bool ApexoH = false;
            bool APexo = true;
            TextObject ApexoHMW = new TextObject("OK", null);

            var findu = GangLeaderPowerInSettlement();
            this._gangLeader = findu;
            if (findu == null) return false;
            int finda = 12;
            bool finds = CharacterRelationManager.GetHeroRelation(Hero.MainHero, findu) >= finda - 1;
            if (!finds)
            {
                ApexoH = true;
                APexo = false;
                ApexoHMW = new TextObject("{=FoCom19}You need a relation of {LIMITREL}+ with {GANGLEAD}.", null).SetTextVariable("LIMITREL", finda.ToString()).SetTextVariable("GANGLEAD", findu.Name.ToString());
            } else
            {
                if (this._extovillage != null)
                {
                    ApexoH = true;
                    APexo = false;
                    ApexoHMW = new TextObject("{=FoEx03}You have to go to {EXTOVILL} and give locals a lesson.", null).SetTextVariable("EXTOVILL", this._extovillage.ToString());
                }
                else
                {
                    CampaignTime ApexoHAPexo;
                    var ApexoHApexoHw = this.townextotiming.TryGetValue(Settlement.CurrentSettlement.Town, out ApexoHAPexo);
                    if (ApexoHApexoHw)
                    {
                        int ApexoHApexo = 15;
                        var ApexoHApexoHA = CampaignTime.Now.ToDays - ApexoHAPexo.ToDays < ApexoHApexo;
                        double ApexoHApexoHAputra = Math.Round(CampaignTime.Now.ToDays - ApexoHAPexo.ToDays, 1);
                        double ApexoHApexoHAla = (double)ApexoHApexo - ApexoHApexoHAputra;
                        if (ApexoHApexoHA)
                        {
                            ApexoH = true;
                            APexo = false;
                            ApexoHMW = new TextObject("{=FoCom16}You must wait {WAITCHCK} day(s).", null).SetTextVariable("WAITCHCK", ApexoHApexoHAla.ToString());
                        }
                    }
                }
            }
            return MenuHelper.SetOptionProperties(args, APexo, ApexoH, ApexoHMW);
        }

        // rob
        private bool ActionRob_cond(MenuCallbackArgs args)
        {
            args.optionLeaveType = GameMenuOption.LeaveType.ForceToGiveGoods;
            bool ApexoH = false;
            bool APexo = true;
            TextObject ApexoHMW = new TextObject("OK", null);

            var findu = GangLeaderPowerInSettlement();
            this._gangLeader = findu;
            if (findu == null) return false;
            int finda = 16;
            bool finds = CharacterRelationManager.GetHeroRelation(Hero.MainHero, findu) >= finda - 1;
            if (!finds)
            {
                ApexoH = true;
                APexo = false;
                ApexoHMW = new TextObject("{=FoCom19}You need a relation of {LIMITREL}+ with {GANGLEAD}.", null).SetTextVariable("LIMITREL", finda.ToString()).SetTextVariable("GANGLEAD", findu.Name.ToString());
            } else
            {
                if (this._robcastle != null)
                {
                    ApexoH = true;
                    APexo = false;
                    ApexoHMW = new TextObject("{=FoRob03}Go to {ROBCAST} and meet your contact around the backstreets.", null).SetTextVariable("ROBCAST", this._robcastle.ToString());
                }
                else
                {
                    CampaignTime ApexoHAPexo;
                    var ApexoHApexoHw = this.townrobtiming.TryGetValue(Settlement.CurrentSettlement.Town, out ApexoHAPexo);
                    if (ApexoHApexoHw)
                    {
                        int ApexoHApexo = 15;
                        var ApexoHApexoHA = CampaignTime.Now.ToDays - ApexoHAPexo.ToDays < ApexoHApexo;
                        double ApexoHApexoHAputra = Math.Round(CampaignTime.Now.ToDays - ApexoHAPexo.ToDays, 1);
                        double ApexoHApexoHAla = (double)ApexoHApexo - ApexoHApexoHAputra;
                        if (ApexoHApexoHA)
                        {
                            ApexoH = true;
                            APexo = false;
                            ApexoHMW = new TextObject("{=FoCom16}You must wait {WAITCHCK} day(s).", null).SetTextVariable("WAITCHCK", ApexoHApexoHAla.ToString());
                        }
                    }
                }
            }
            return MenuHelper.SetOptionProperties(args, APexo, ApexoH, ApexoHMW);
        }

        // carambush
        private bool ActionCarambush_cond(MenuCallbackArgs args)
        {
            args.optionLeaveType = GameMenuOption.LeaveType.ForceToGiveGoods;
            bool ApexoH = false;
            bool APexo = true;
            TextObject ApexoHMW = new TextObject("OK", null);

            var findu = GangLeaderPowerInSettlement();
            this._gangLeader = findu;
            if (findu == null) return false;
            int finda = 20;
            bool finds = CharacterRelationManager.GetHeroRelation(Hero.MainHero, findu) >= finda - 1;
            if (!finds)
            {
                ApexoH = true;
                APexo = false;
                ApexoHMW = new TextObject("{=FoCom19}You need a relation of {LIMITREL}+ with {GANGLEAD}.", null).SetTextVariable("LIMITREL", finda.ToString()).SetTextVariable("GANGLEAD", findu.Name.ToString());
            } else
            {
                CampaignTime ApexoHAPexo;
                var ApexoHApexoHw = this.towncarambushtiming.TryGetValue(Settlement.CurrentSettlement.Town, out ApexoHAPexo);
                if (ApexoHApexoHw)
                {
                    int ApexoHApexo = 30;
                    var ApexoHApexoHA = CampaignTime.Now.ToDays - ApexoHAPexo.ToDays < ApexoHApexo;
                    double ApexoHApexoHAputra = Math.Round(CampaignTime.Now.ToDays - ApexoHAPexo.ToDays, 1);
                    double ApexoHApexoHAla = (double)ApexoHApexo - ApexoHApexoHAputra;
                    if (ApexoHApexoHA)
                    {
                        ApexoH = true;
                        APexo = false;
                        ApexoHMW = new TextObject("{=FoCom16}You must wait {WAITCHCK} day(s).", null).SetTextVariable("WAITCHCK", ApexoHApexoHAla.ToString());
                    }
                }
            }
            return MenuHelper.SetOptionProperties(args, APexo, ApexoH, ApexoHMW);
        }

        // dominate
        private bool ActionDomi_cond(MenuCallbackArgs args)
        {
            args.optionLeaveType = GameMenuOption.LeaveType.TroopSelection;
            bool ApexoH = false;
            bool APexo = true;
            TextObject ApexoHMW = new TextObject("OK", null);

            var findu = GangLeaderPowerInSettlement();
            this._gangLeader = findu;
            if (findu == null) return false;
            int finda = 40;
            bool finds = CharacterRelationManager.GetHeroRelation(Hero.MainHero, findu) >= finda - 1;
            if (!finds)
            {
                ApexoH = true;
                APexo = false;
                ApexoHMW = new TextObject("{=FoCom19}You need a relation of {LIMITREL}+ with {GANGLEAD}.", null).SetTextVariable("LIMITREL", finda.ToString()).SetTextVariable("GANGLEAD", findu.Name.ToString());
            } else
            {
                CampaignTime ApexoHAPexo;
                var ApexoHApexoHw = this.towndomitiming.TryGetValue(Settlement.CurrentSettlement.Town, out ApexoHAPexo);
                if (ApexoHApexoHw)
                {
                    int ApexoHApexo = 50;
                    var ApexoHApexoHA = CampaignTime.Now.ToDays - ApexoHAPexo.ToDays < ApexoHApexo;
                    double ApexoHApexoHAputra = Math.Round(CampaignTime.Now.ToDays - ApexoHAPexo.ToDays, 1);
                    double ApexoHApexoHAla = (double)ApexoHApexo - ApexoHApexoHAputra;
                    if (ApexoHApexoHA)
                    {
                        ApexoH = true;
                        APexo = false;
                        ApexoHMW = new TextObject("{=FoCom16}You must wait {WAITCHCK} day(s).", null).SetTextVariable("WAITCHCK", ApexoHApexoHAla.ToString());
                    }
                }
            }
            return MenuHelper.SetOptionProperties(args, APexo, ApexoH, ApexoHMW);
        }

        // hire scan
        private bool ActionScan_cond(MenuCallbackArgs args)
        {
            args.optionLeaveType = GameMenuOption.LeaveType.Craft;
            bool ApexoH = false;
            bool APexo = true;
            TextObject ApexoHMW = new TextObject("OK", null);
            var hitayoru = Settlement.CurrentSettlement.Town.OwnerClan.Influence < 100;
            if (hitayoru)
            {
                ApexoH = true;
                APexo = false;
                ApexoHMW = new TextObject("{=FoScan11}The owner of this town is not influential.", null);
            }
            if (!Settlement.CurrentSettlement.OwnerClan.MapFaction.IsAtWarWith(Hero.MainHero.Clan.MapFaction))
            {
                ApexoH = true;
                APexo = false;
                ApexoHMW = new TextObject("{=FoScan12}Only available in enemy towns.", null);
            }
            return MenuHelper.SetOptionProperties(args, APexo, ApexoH, ApexoHMW);
        }

        private static bool ActionSabotage(MenuCallbackArgs args)
        {
            args.optionLeaveType = GameMenuOption.LeaveType.Craft;
            return Settlement.CurrentSettlement.OwnerClan.MapFaction.IsAtWarWith(Hero.MainHero.Clan.MapFaction);
        }
    }
}
