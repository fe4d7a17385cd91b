/*
 * Adds the gang takeover chain to the Fourberie town menu: a confirmed option starts a timed wait,
 * after which the player picks a partnership or a tribute deal. The option is gated by
 * ActionDomi_cond, which also sets the _gangLeader named in the inquiry. Confirming runs
 * StartTimerAction5, which fills _startTime and _duration for town_domi_wait. Finishing the wait
 * opens town_domideal, whose two options pass the chosen list to DomiDeal, and WeeklyTickF then
 * pays from that list.
 */
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.Overlay;
using TaleWorlds.Core;
using TaleWorlds.Localization;

namespace Fourberie
{
    internal partial class FourberieBehavior : CampaignBehaviorBase
    {
        private void MenuDomiF(CampaignGameStarter campaignGameSystemStarter)
        {
            campaignGameSystemStarter.AddGameMenuOption("town_fourberie", "town_visitdomi", "{=FoGaTr01}Take over the gangs", ActionDomi_cond, delegate (MenuCallbackArgs _)
            {
                // The cooldown entry is removed before the inquiry is answered, so it stays
                // removed if the player declines; DomiDeal stamps it again on success.
                towndomitiming.Remove(Settlement.CurrentSettlement.Town);
                InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoGaTr02}Rule the streets").ToString(), new TextObject("{=FoGaTr03}{GANGLEAD} is ready to hand you the gangs of this town. Tonight the other gangs will learn who rules, and one of your companions will stay here to keep the books.").SetTextVariable("GANGLEAD", _gangLeader.Name.ToString()).ToString(), true, true, new TextObject("{=FoCom29}Let's do it!").ToString(), new TextObject("{=FoCom25}Not now").ToString(), StartTimerAction5, delegate
                {
                    GameMenu.SwitchToMenu("town_fourberie");
                }), true);
            }, false, -1, false);
            campaignGameSystemStarter.AddWaitGameMenu("town_domi_wait", "{=FoGaTr04}Your men are taking the streets, one gang after another...", delegate (MenuCallbackArgs args)
            {
                // The target wait is the _duration set by StartTimerAction5, e.g. 6 hours when
                // started at hour 20.
                args.MenuContext.GameMenu.SetTargetedWaitingTimeAndInitialProgress(_duration, 0f);
                args.MenuContext.GameMenu.SetProgressOfWaitingInMenu(0f);
            }, delegate (MenuCallbackArgs args)
            {
                args.MenuContext.GameMenu.SetProgressOfWaitingInMenu(0f);
                args.optionLeaveType = GameMenuOption.LeaveType.Wait;
                return true;
            }, delegate (MenuCallbackArgs args)
            {
                GameMenu.SwitchToMenu("town_domideal");
            }, delegate (MenuCallbackArgs args, CampaignTime dt)
            {
                // Progress is elapsed hours over _duration, so 3 of 6 hours shows 0.5.
                args.MenuContext.GameMenu.SetProgressOfWaitingInMenu(_startTime.ElapsedHoursUntilNow / _duration);
            }, GameMenu.MenuAndOptionType.WaitMenuShowOnlyProgressOption);
            campaignGameSystemStarter.AddGameMenuOption("town_domi_wait", "fourb_town_wait_leave", "{=FoCom20}Stop everything!", delegate (MenuCallbackArgs args)
            {
                args.optionLeaveType = GameMenuOption.LeaveType.Leave;
                return true;
            }, delegate
            {
                // Leaving ends the takeover without a deal; the towndomitiming entry removed when
                // the option was chosen is not restored.
                GameMenu.SwitchToMenu("town_fourberie");
            });
            campaignGameSystemStarter.AddGameMenu("town_domideal", "{=FoGaTr05}The gangs of the town now answer to you. What deal do you make with their leader?", delegate
            {
            }, GameOverlays.MenuOverlayType.SettlementWithBoth);
            campaignGameSystemStarter.AddGameMenuOption("town_domideal", "town_fourb_back", "{=FoGaTr06}A partnership: share the business", BackCondition, delegate
            {
                // Partnership towns pay (income + 100) * 7 each week.
                DomiDeal(_partnershipTowns);
            });
            campaignGameSystemStarter.AddGameMenuOption("town_domideal", "town_fourb_back", "{=FoGaTr10}Only money matters", BackCondition, delegate
            {
                // Tribute towns pay (income + 50) * 14 and are dropped after more than 21 days
                // without a fresh stamp.
                DomiDeal(_tributeTowns);
            });
        }

        private void DomiDeal(List<Settlement> deal)
        {
            Settlement settlement = Settlement.CurrentSettlement;
            deal.Add(settlement);
            _takenTowns.Add(settlement);
            // Remove comes before Add because Dictionary.Add throws on an existing key; the stamp
            // starts both the 50-day takeover wait and the 21-day tribute absence check.
            towndomitiming.Remove(settlement.Town);
            towndomitiming.Add(settlement.Town, CampaignTime.Now);
            // Takes the first hero in roster order who is a player companion; with none, nobody
            // stays behind and no message is shown, but the deal still counts.
            CharacterObject companion = PartyBase.MainParty.MemberRoster.GetTroopRoster().Select(t => t.Character).FirstOrDefault(c => c.IsHero && c.HeroObject.IsPlayerCompanion);
            if (companion != null)
            {
                // The companion leaves the party roster before being placed in the settlement.
                PartyBase.MainParty.MemberRoster.AddToCounts(companion, -1);
                EnterSettlementAction.ApplyForCharacterOnly(companion.HeroObject, settlement);
                InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=FoGaTr07}{COMPANION} stays in {SETTLE} to keep the books.").SetTextVariable("COMPANION", companion.HeroObject.Name.ToString()).SetTextVariable("SETTLE", settlement.ToString()).ToString()));
            }
            GameMenu.SwitchToMenu("town_fourberie");
        }
    }
}
