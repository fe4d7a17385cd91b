// Stand-in of Mount & Blade II: Bannerlord's API (TaleWorlds.CampaignSystem.GameMenus, .Overlay, Helpers),
// written from the Fourberie module's calls: plain in-memory state, not the game's code.
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.Localization;

namespace TaleWorlds.CampaignSystem.Overlay
{
    public static class GameOverlays
    {
        public enum MenuOverlayType { None, SettlementWithBoth }
    }
}

namespace TaleWorlds.CampaignSystem.GameMenus
{
    public delegate void OnInitDelegate(MenuCallbackArgs args);

    public delegate bool OnConditionDelegate(MenuCallbackArgs args);

    public delegate void OnConsequenceDelegate(MenuCallbackArgs args);

    public delegate void OnTickDelegate(MenuCallbackArgs args, CampaignTime dt);

    public class MenuContext
    {
        public GameMenu GameMenu { get; }

        public MenuContext(GameMenu gameMenu)
        {
            GameMenu = gameMenu;
        }
    }

    public class MenuCallbackArgs
    {
        public GameMenuOption.LeaveType optionLeaveType;

        public MenuCallbackArgs(GameMenu menu)
        {
            MenuContext = new MenuContext(menu);
        }

        public MenuContext MenuContext { get; }
        public bool IsEnabled { get; set; } = true;
        public TextObject Tooltip { get; set; }
    }

    public class GameMenuOption
    {
        public delegate bool OnConditionDelegate(MenuCallbackArgs args);

        public delegate void OnConsequenceDelegate(MenuCallbackArgs args);

        public enum LeaveType { Default, Continue, Conversation, Craft, ForceToGiveGoods, ForceToGiveTroops, Leave, Recruit, SabotageMenu, Submenu, Trade, TroopSelection, Wait }

        public GameMenuOption(string id, string text, OnConditionDelegate condition, OnConsequenceDelegate consequence)
        {
            Id = id;
            Text = new TextObject(text).ToString();
            Condition = condition;
            Consequence = consequence;
        }

        public string Id { get; }
        public string Text { get; }
        public OnConditionDelegate Condition { get; }
        public OnConsequenceDelegate Consequence { get; }
    }

    public class GameMenu
    {
        public enum MenuFlags { None }

        public enum MenuAndOptionType { RegularMenuOption, WaitMenuShowOnlyProgressOption }

        public GameMenu(string stringId, string text, OnInitDelegate init)
        {
            StringId = stringId;
            Text = new TextObject(text).ToString();
            Init = init;
        }

        public string StringId { get; }
        public string Text { get; }
        public OnInitDelegate Init { get; }
        public bool IsWaitMenu { get; set; }
        public OnConditionDelegate Condition { get; set; }
        public OnConsequenceDelegate Consequence { get; set; }
        public OnTickDelegate Tick { get; set; }
        public float TargetWaitHours { get; private set; }
        public float Progress { get; private set; }
        public List<GameMenuOption> Options => Campaign.Current.MenuOptions.TryGetValue(StringId, out List<GameMenuOption> options) ? options.ToList() : new List<GameMenuOption>();

        public void SetTargetedWaitingTimeAndInitialProgress(float targetedWaitingTime, float initialProgress)
        {
            TargetWaitHours = targetedWaitingTime;
            Progress = initialProgress;
        }

        public void SetProgressOfWaitingInMenu(float progress) => Progress = progress;

        // Makes the menu current and runs its init (and a wait menu's condition).
        public static void SwitchToMenu(string menuId)
        {
            if (!Campaign.Current.Menus.TryGetValue(menuId, out GameMenu menu))
                throw new InvalidOperationException("There is no game menu " + menuId);
            Campaign.Current.CurrentMenu = menu;
            MenuCallbackArgs args = new MenuCallbackArgs(menu);
            menu.Init?.Invoke(args);
            if (menu.IsWaitMenu)
                menu.Condition?.Invoke(args);
        }

        /// <summary>
        /// This behaves the same as SwitchToMenu here; in the game it starts a fresh menu context
        /// rather than switching within the current one.
        /// </summary>
        public static void ActivateGameMenu(string menuId) => SwitchToMenu(menuId);
    }
}

namespace Helpers
{
    public static class MenuHelper
    {
        public static bool SetOptionProperties(MenuCallbackArgs args, bool canPlayerDo, bool shouldBeDisabled, TextObject disabledText)
        {
            if (canPlayerDo)
                return true;
            if (!shouldBeDisabled)
                return false;
            args.IsEnabled = false;
            args.Tooltip = disabledText;
            return true;
        }
    }

    public static class SettlementHelper
    {
        public static Settlement FindRandomSettlement(Func<Settlement, bool> condition = null)
        {
            List<Settlement> found = Campaign.Current.Settlements.Where(condition ?? (s => true)).ToList();
            return found.Count == 0 ? null : found[TaleWorlds.Core.MBRandom.Random.Next(found.Count)];
        }

        public static Settlement FindNearestSettlement(Func<Settlement, bool> condition, Settlement toMapPoint = null)
        {
            Settlement from = toMapPoint ?? Settlement.CurrentSettlement;
            return Campaign.Current.Settlements.Where(condition).OrderBy(s => s.GatePosition.Distance(from.GatePosition)).FirstOrDefault();
        }
    }
}
