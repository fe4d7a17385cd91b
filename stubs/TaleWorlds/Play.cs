// Stand-in of Mount & Blade II: Bannerlord's own part of play (starting a game with a module, time passing, menus
// picked, inquiries answered, screens used, fights ended, saves), for the console host and the tests. Not the game's code.
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;
using TaleWorlds.SaveSystem;

namespace TaleWorlds.CampaignSystem.GameState
{
    public static class GameLoop
    {
        // As the game does: the module's OnGameStart, then in a campaign each behaviour's RegisterEvents and the session launch.
        public static CampaignGameStarter Start(MBSubModuleBase module, GameType gameType)
        {
            CampaignGameStarter starter = new CampaignGameStarter();
            module.OnGameStart(new Game(gameType), starter);
            if (gameType is Campaign campaign)
            {
                campaign.Behaviors.AddRange(starter.Behaviors);
                starter.Behaviors.ForEach(behavior => behavior.RegisterEvents());
                CampaignEvents.OnSessionLaunchedEvent.Invoke(starter);
            }
            return starter;
        }

        // The main party enters a settlement: its game menu opens and SettlementEntered is raised.
        public static void Enter(Settlement settlement)
        {
            if (Settlement.CurrentSettlement != null)
            {
                PlayerEncounter.LeaveSettlement();
                PlayerEncounter.Finish();
            }
            EncounterManager.StartSettlementEncounter(MobileParty.MainParty, settlement);
            GameMenu.SwitchToMenu(!settlement.IsTown ? (settlement.IsVillage ? "village" : "hideout_place") : settlement.MapFaction.IsAtWarWith(Hero.MainHero.MapFaction) ? "town_outside" : "town");
            CampaignEvents.SettlementEntered.Invoke(MobileParty.MainParty, settlement, Hero.MainHero);
        }

        // The current menu's options that show: a false condition hides one, IsEnabled = false shows it disabled.
        public static List<Tuple<GameMenuOption, MenuCallbackArgs>> VisibleOptions()
        {
            List<Tuple<GameMenuOption, MenuCallbackArgs>> shown = new List<Tuple<GameMenuOption, MenuCallbackArgs>>();
            GameMenu menu = Campaign.Current.CurrentMenu;
            if (menu == null)
                return shown;
            foreach (GameMenuOption option in menu.Options)
            {
                MenuCallbackArgs args = new MenuCallbackArgs(menu);
                if (option.Condition == null || option.Condition(args))
                    shown.Add(Tuple.Create(option, args));
            }
            return shown;
        }

        // Picks the shown option of that number (from 1); a disabled one is refused with its reason.
        public static string Pick(int number)
        {
            List<Tuple<GameMenuOption, MenuCallbackArgs>> shown = VisibleOptions();
            if (number < 1 || number > shown.Count)
                return "There is no option " + number + ".";
            Tuple<GameMenuOption, MenuCallbackArgs> picked = shown[number - 1];
            if (!picked.Item2.IsEnabled)
                return picked.Item1.Text + " is disabled: " + picked.Item2.Tooltip;
            picked.Item1.Consequence?.Invoke(picked.Item2);
            return null;
        }

        // Time passes hour by hour: daily and weekly ticks, and the current wait menu's tick until its progress reaches 1.
        public static void Wait(int hours)
        {
            Campaign campaign = Campaign.Current;
            for (int hour = 0; hour < hours; hour++)
            {
                // Only daily and weekly ticks are raised here; the game also raises an hourly tick
                // each hour.
                campaign.Hours += 1;
                if ((int)campaign.Hours % 24 == 0)
                {
                    CampaignEvents.DailyTickEvent.Invoke();
                    if ((int)campaign.Hours / 24 % 7 == 0)
                        CampaignEvents.WeeklyTickEvent.Invoke();
                }
                GameMenu menu = campaign.CurrentMenu;
                if (menu != null && menu.IsWaitMenu)
                {
                    MenuCallbackArgs args = new MenuCallbackArgs(menu);
                    menu.Tick?.Invoke(args, CampaignTime.HoursFromNow(1f));
                    if (menu.Progress >= 1f)
                    {
                        menu.Consequence?.Invoke(args);
                        return;
                    }
                }
            }
        }

        public static SaveStore Save()
        {
            Campaign campaign = Campaign.Current;
            SaveStore store = new SaveStore(campaign.Behaviors.SelectMany(b => SaveableTypeDefiner.ContainersOf(b.GetType().Assembly)).ToList()) { IsSaving = true };
            campaign.Behaviors.ForEach(behavior => behavior.SyncData(store));
            store.IsSaving = false;
            return store;
        }

        public static void Load(SaveStore store) => Campaign.Current.Behaviors.ForEach(behavior => behavior.SyncData(store));
    }
}

namespace TaleWorlds.CampaignSystem.Conversation
{
    public static class Inquiries
    {
        public static InquiryData Pending => InformationManager.Inquiries.FirstOrDefault();

        // The player answers the first inquiry; its matching action runs.
        public static void Answer(bool affirmative)
        {
            InquiryData inquiry = Pending;
            if (inquiry == null)
                return;
            InformationManager.Inquiries.Remove(inquiry);
            (affirmative ? inquiry.AffirmativeAction : inquiry.NegativeAction)?.Invoke();
        }
    }
}

namespace TaleWorlds.CampaignSystem.SandBox.GauntletUI
{
    // An open screen: the player moves items, troops or prisoners between the other side and the main party until it is closed.
    public class OpenScreen
    {
        public OpenScreen(ItemRoster otherItems, ItemRoster mainItems)
        {
            OtherItems = otherItems;
            MainItems = mainItems;
        }

        public OpenScreen(TroopRoster otherTroops, TroopRoster mainTroops)
        {
            OtherTroops = otherTroops;
            MainTroops = mainTroops;
        }

        public ItemRoster OtherItems { get; }
        public ItemRoster MainItems { get; }
        public TroopRoster OtherTroops { get; }
        public TroopRoster MainTroops { get; }

        public int Take(string id, int count) => OtherItems != null ? Move(OtherItems, MainItems, id, count) : Move(OtherTroops, MainTroops, id, count);

        public int Give(string id, int count) => OtherItems != null ? Move(MainItems, OtherItems, id, count) : Move(MainTroops, OtherTroops, id, count);

        public static void Close() => Campaign.Current.Screen = null;

        private static int Move(ItemRoster from, ItemRoster to, string id, int count)
        {
            ItemRosterElement element = from.FirstOrDefault(e => e.EquipmentElement.Item.StringId == id);
            int moved = Math.Min(count, element.Amount);
            if (moved > 0)
            {
                from.AddToCounts(element.EquipmentElement, -moved);
                to.AddToCounts(element.EquipmentElement, moved);
            }
            return Math.Max(moved, 0);
        }

        private static int Move(TroopRoster from, TroopRoster to, string id, int count)
        {
            TroopRosterElement element = from.GetTroopRoster().FirstOrDefault(e => e.Character.StringId == id && !e.Character.IsPlayerCharacter);
            int moved = Math.Min(count, element.Number);
            if (moved > 0)
            {
                from.AddToCounts(element.Character, -moved);
                to.AddToCounts(element.Character, moved);
            }
            return Math.Max(moved, 0);
        }
    }
}

namespace TaleWorlds.CampaignSystem.AgentOrigins
{
    // The alley fight a mission opens; the host ends it won or lost, and the current menu's init runs again as the mission closes.
    public class AlleyFight
    {
        public AlleyFight(string sceneName, int upgradeLevel)
        {
            SceneName = sceneName;
            UpgradeLevel = upgradeLevel;
        }

        public string SceneName { get; }
        public int UpgradeLevel { get; }

        public static void End(bool playerWon)
        {
            Campaign campaign = Campaign.Current;
            MapEvents.MapEvent battle = PlayerEncounter.Battle;
            battle.WinningSide = playerWon == (battle.PlayerSide == BattleSideEnum.Attacker) ? BattleSideEnum.Attacker : BattleSideEnum.Defender;
            campaign.Fight = null;
            campaign.CurrentMenu?.Init?.Invoke(new MenuCallbackArgs(campaign.CurrentMenu));
        }
    }
}
