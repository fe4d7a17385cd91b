/*
 * Keeps the behavior's saved state and the game-menu condition callbacks that decide whether an
 * option is shown and enabled. That state includes per-town timestamps, settlement lists and
 * backups of troops, equipment and heroes. Each condition sets the option's leave type, then
 * passes an enabled flag, a disabled flag and a reason text to MenuHelper.SetOptionProperties.
 * SyncData registers fields with the save store under string keys, so those keys must not change
 * if existing saves are to load.
 */
using System;
using System.Collections.Generic;

using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.SaveSystem;
using TaleWorlds.CampaignSystem.AgentOrigins;
using Helpers;
using TaleWorlds.Core;
using TaleWorlds.CampaignSystem.Conversation;
using TaleWorlds.Library;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.SandBox.GauntletUI;
using TaleWorlds.CampaignSystem.SandBox.GameComponents.Map;
using TaleWorlds.Localization;


namespace Fourberie
{
    internal partial class FourberieBehavior : CampaignBehaviorBase
    {
        /// <summary>
        /// The SaveableField ids tag each field in the save format, so changing an id stops earlier
        /// saves from filling that field.
        /// </summary>
        [SaveableField(3921)]
        private List<TroopRosterElement> _playerTroopsF = new List<TroopRosterElement>();
        [SaveableField(3926)]
        private List<Tuple<Settlement, Hero, int, int>> _accounting = new List<Tuple<Settlement, Hero, int, int>>();
        [SaveableField(3932)]
        private List<TroopRosterElement> _playerPrisonersF = new List<TroopRosterElement>();
        /// <summary>
        /// Not passed to SyncData, so its contents last only for the current session.
        /// </summary>
        private List<Tuple<string, Settlement, Hero, Clan, int, int, int>> _blhealth = new List<Tuple<string, Settlement, Hero, Clan, int, int, int>>();
        /// <summary>
        /// Saved through SyncData under the "trialcheck" keys, together with the two lists below.
        /// </summary>
        private List<Settlement> _takenTowns = new List<Settlement>();
        private List<Settlement> _tributeTowns = new List<Settlement>();
        private List<Settlement> _partnershipTowns = new List<Settlement>();

        /// <summary>
        /// Each dictionary maps a town to a campaign time. Saving them relies on SaveDefiner
        /// registering Dictionary&lt;Town, CampaignTime&gt;.
        /// </summary>
        private Dictionary<Town, CampaignTime> townscamtiming = new Dictionary<Town, CampaignTime>();
        private Dictionary<Town, CampaignTime> towntributetiming = new Dictionary<Town, CampaignTime>();
        private Dictionary<Town, CampaignTime> townextotiming = new Dictionary<Town, CampaignTime>();
        private Dictionary<Town, CampaignTime> towncarambushtiming = new Dictionary<Town, CampaignTime>();
        private Dictionary<Town, CampaignTime> towndomitiming = new Dictionary<Town, CampaignTime>();
        private Dictionary<Town, CampaignTime> townrobtiming = new Dictionary<Town, CampaignTime>();



        private bool ActionSaboraid_cond(MenuCallbackArgs args)
        {
            args.optionLeaveType = GameMenuOption.LeaveType.SabotageMenu;
            bool disableoption = false;
            bool returnresult = true;
            TextObject disablereason = new TextObject("OK", null);
            int timeend = 2;
            // Disabled until two in-game hours have passed since _startTime: with _startTime at
            // hour 100, hour 101.5 gives 1.5 < 2 and disables the option, while hour 102 enables
            // it.
            if (CampaignTime.Now.ToHours - _startTime.ToHours < timeend)
            {
                disableoption = true;
                returnresult = false;
                disablereason = new TextObject("{=FoCom10}Not really");
            }
            return MenuHelper.SetOptionProperties(args, returnresult, disableoption, disablereason);
        }

        /// <summary>
        /// Always shown and enabled, with the Continue leave type.
        /// </summary>
        private static bool ActionAwayin(MenuCallbackArgs args)
        {
            args.optionLeaveType = GameMenuOption.LeaveType.Continue;
            return true;
        }

        private bool ActionPlot(MenuCallbackArgs args)
        {
            args.optionLeaveType = GameMenuOption.LeaveType.Submenu;
            bool disableoption = false;
            bool returnresult = true;
            TextObject disablereason = new TextObject("OK", null);
            // The gang-leader checks apply only when the town's owner faction is not at war with
            // the player's faction. In enemy towns they are skipped entirely.
            if (!Settlement.CurrentSettlement.OwnerClan.MapFaction.IsAtWarWith(Hero.MainHero.Clan.MapFaction))
            {
                Hero gangleader = GangLeaderPowerInSettlement();
                // Stored before the null check, so the field is overwritten even when no gang
                // leader is found. It is saved under "fgangleadbck".
                _gangLeader = gangleader;
                // With no gang leader, the option is hidden rather than shown disabled.
                if (gangleader == null) return false;
                int limitrel = 20;
                // Passes when the relation is at least limitrel - 1: 19 passes and 18 fails.
                if (CharacterRelationManager.GetHeroRelation(Hero.MainHero, gangleader) < limitrel - 1)
                {
                    disableoption = true;
                    returnresult = false;
                    disablereason = new TextObject("{=FoCom19}You need a relation of {LIMITREL}+ with {GANGLEAD}.").SetTextVariable(
                        "LIMITREL", limitrel.ToString()).SetTextVariable(
                        "GANGLEAD", gangleader.Name.ToString());
                }
            }
            int limitloy = 45;
            // Loyalty is truncated before comparing: 44.9 becomes 44 and passes, while 45.0 fails.
            if ((int)(Settlement.CurrentSettlement.Town.Loyalty) >= limitloy)
            {
                disableoption = true;
                returnresult = false;
                disablereason = new TextObject("{=FoPlot03}Loyalty of the town must be below or equal to {LIMITLOY}").SetTextVariable(
                "LIMITLOY", limitloy.ToString());
            }
            // Each failing check overwrites disablereason, so when several fail, the last one (own
            // faction) supplies the shown reason.
            if (Settlement.CurrentSettlement.MapFaction == Hero.MainHero.MapFaction)
            {
                disableoption = true;
                returnresult = false;
                disablereason = new TextObject("{=FoCom47}Only available in neutral and enemy towns.");
            }
            return MenuHelper.SetOptionProperties(args, returnresult, disableoption, disablereason);
        }


        /// <summary>
        /// Always enabled, with the Leave leave type.
        /// </summary>
        private bool BackCondition(MenuCallbackArgs args)
        {
            args.optionLeaveType = GameMenuOption.LeaveType.Leave;
            return true;
        }


        /*-------------------------------------------Save Data--------------------------------------------*/
        public override void SyncData(IDataStore dataStore)
        {
            // The string keys, not the field names, identify each value in the save. Renaming a
            // key means existing saves no longer load that value.
            dataStore.SyncData("_last_carambush_time", ref towncarambushtiming);
            dataStore.SyncData("fourberietributetime", ref towntributetiming);
            dataStore.SyncData("fourberieextotime", ref townextotiming);
            dataStore.SyncData("fourberierobtime", ref townrobtiming);
            dataStore.SyncData("fourberielastscamtime", ref townscamtiming);
            dataStore.SyncData("fourberiedomitime", ref towndomitiming);

            dataStore.SyncData("trialcheck1", ref _takenTowns);
            dataStore.SyncData("trialcheck2", ref _tributeTowns);
            dataStore.SyncData("trialcheck3", ref _partnershipTowns);
            dataStore.SyncData("fourberievillainy", ref _villainy);
            dataStore.SyncData("fequipbck", ref _equipbckup);
            dataStore.SyncData("fequipbck2", ref _equipbckup2);
            dataStore.SyncData("ftroopbck", ref _playerTroopsF);
            // Hero and party references are saved as well, so whatever was last assigned,
            // including null, comes back on load.
            dataStore.SyncData("fgangleadbck", ref _gangLeader);
            dataStore.SyncData("fmerchantbck", ref _merchantLeader);
            dataStore.SyncData("fpartyenc", ref _FourbParty);
            dataStore.SyncData("fextovbck", ref _extovillage);
            dataStore.SyncData("frobcasbck", ref _robcastle);
            dataStore.SyncData("gethelpbck", ref _getsomehelp);
        }
    }
}
