// Stand-in of Mount & Blade II: Bannerlord's API (TaleWorlds.CampaignSystem: the campaign, its time, events and
// behaviours), written from the Fourberie module's calls: plain in-memory state, not the game's code.
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem.AgentOrigins;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.LogEntries;
using TaleWorlds.CampaignSystem.Overlay;
using TaleWorlds.CampaignSystem.SandBox.GameComponents.Map;
using TaleWorlds.CampaignSystem.SandBox.GauntletUI;
using TaleWorlds.Core;
using TaleWorlds.ObjectSystem;

namespace TaleWorlds.CampaignSystem
{
    public class Campaign : GameType
    {
        public static Campaign Current { get; private set; }

        public static float CurrentTime => (float)Current.Hours;

        public double Hours { get; set; }
        public Hero MainHero { get; set; }
        public MobileParty MainParty { get; set; }
        public MBObjectManager ObjectManager { get; } = new MBObjectManager();
        public List<Settlement> Settlements { get; } = new List<Settlement>();
        public List<Clan> Clans { get; } = new List<Clan>();
        public List<MobileParty> MobileParties { get; } = new List<MobileParty>();
        public List<Tuple<IFaction, IFaction>> Wars { get; } = new List<Tuple<IFaction, IFaction>>();
        public Dictionary<Tuple<Hero, Hero>, int> Relations { get; } = new Dictionary<Tuple<Hero, Hero>, int>();
        public List<CampaignBehaviorBase> Behaviors { get; } = new List<CampaignBehaviorBase>();
        public Dictionary<string, GameMenu> Menus { get; } = new Dictionary<string, GameMenu>();
        public Dictionary<string, List<GameMenuOption>> MenuOptions { get; } = new Dictionary<string, List<GameMenuOption>>();
        public GameMenu CurrentMenu { get; set; }
        public PlayerEncounter Encounter { get; set; }
        public OpenScreen Screen { get; set; }
        public AlleyFight Fight { get; set; }
        public VisualTrackerManager VisualTrackerManager { get; } = new VisualTrackerManager();
        public LogEntryHistory LogEntryHistory { get; } = new LogEntryHistory();
        public GameModels Models { get; } = new GameModels();

        public Campaign()
        {
            Current = this;
            CampaignEvents.Reset();
            InformationManager.Messages.Clear();
            InformationManager.Inquiries.Clear();
        }
    }

    public class GameModels
    {
        public MapDistanceModel MapDistanceModel { get; } = new DefaultMapDistanceModel();
    }

    public abstract class MapDistanceModel
    {
        public abstract bool GetDistance(Settlement fromSettlement, Settlement toSettlement, float maximumDistance, out float distance);
    }

    public class VisualTrackerManager
    {
        public List<object> TrackedObjects { get; } = new List<object>();

        public void RegisterObject(object obj) => TrackedObjects.Add(obj);

        public void RemoveTrackedObject(object obj) => TrackedObjects.Remove(obj);
    }

    public struct CampaignTime
    {
        private readonly double _hours;

        private CampaignTime(double hours)
        {
            _hours = hours;
        }

        public static CampaignTime Now => new CampaignTime(Campaign.Current.Hours);

        public static CampaignTime HoursFromNow(float valueInHours) => new CampaignTime(Campaign.Current.Hours + valueInHours);

        public double ToHours => _hours;
        public double ToDays => _hours / 24;
        public float ElapsedHoursUntilNow => (float)(Campaign.Current.Hours - _hours);
        public int GetHourOfDay => (int)_hours % 24;

        public override string ToString() => $"day {(int)ToDays}, {GetHourOfDay}h";
    }

    public class CampaignEvent
    {
        private readonly List<Action> _listeners = new List<Action>();

        /// <summary>
        /// The owner is ignored and no listener can be removed here; in the game the owner lets all
        /// of a behaviour's listeners be cleared.
        /// </summary>
        public void AddNonSerializedListener(object owner, Action action) => _listeners.Add(action);

        public void Invoke() => _listeners.ToList().ForEach(listener => listener());
    }

    public class CampaignEvent<T>
    {
        private readonly List<Action<T>> _listeners = new List<Action<T>>();

        public void AddNonSerializedListener(object owner, Action<T> action) => _listeners.Add(action);

        public void Invoke(T arg) => _listeners.ToList().ForEach(listener => listener(arg));
    }

    public class CampaignEvent<T1, T2, T3>
    {
        private readonly List<Action<T1, T2, T3>> _listeners = new List<Action<T1, T2, T3>>();

        public void AddNonSerializedListener(object owner, Action<T1, T2, T3> action) => _listeners.Add(action);

        public void Invoke(T1 arg1, T2 arg2, T3 arg3) => _listeners.ToList().ForEach(listener => listener(arg1, arg2, arg3));
    }

    public static class CampaignEvents
    {
        public static CampaignEvent<CampaignGameStarter> OnSessionLaunchedEvent { get; private set; }
        public static CampaignEvent DailyTickEvent { get; private set; }
        public static CampaignEvent WeeklyTickEvent { get; private set; }
        public static CampaignEvent<MobileParty, Settlement, Hero> SettlementEntered { get; private set; }

        internal static void Reset()
        {
            OnSessionLaunchedEvent = new CampaignEvent<CampaignGameStarter>();
            DailyTickEvent = new CampaignEvent();
            WeeklyTickEvent = new CampaignEvent();
            SettlementEntered = new CampaignEvent<MobileParty, Settlement, Hero>();
        }
    }

    public interface IDataStore
    {
        bool SyncData<T>(string key, ref T data);
    }

    public abstract class CampaignBehaviorBase
    {
        public abstract void RegisterEvents();

        public abstract void SyncData(IDataStore dataStore);
    }

    public class CampaignGameStarter : IGameStarter
    {
        public List<CampaignBehaviorBase> Behaviors { get; } = new List<CampaignBehaviorBase>();

        public void AddBehavior(CampaignBehaviorBase campaignBehavior) => Behaviors.Add(campaignBehavior);

        /// <summary>
        /// The overlay, flags and related object are ignored here; in the game the overlay type
        /// picks the panel shown with the menu.
        /// </summary>
        public void AddGameMenu(string menuId, string menuText, OnInitDelegate initDelegate, GameOverlays.MenuOverlayType overlay = GameOverlays.MenuOverlayType.None, GameMenu.MenuFlags menuFlags = GameMenu.MenuFlags.None, object relatedObject = null)
            => Campaign.Current.Menus[menuId] = new GameMenu(menuId, menuText, initDelegate);

        /// <summary>
        /// The target wait hours and option type are ignored here, while the game's wait menu fills
        /// its progress toward those hours itself.
        /// </summary>
        public void AddWaitGameMenu(string idString, string text, OnInitDelegate initDelegate, OnConditionDelegate condition, OnConsequenceDelegate consequence, OnTickDelegate tick, GameMenu.MenuAndOptionType type, GameOverlays.MenuOverlayType overlay = GameOverlays.MenuOverlayType.None, float targetWaitHours = 0f, GameMenu.MenuFlags flags = GameMenu.MenuFlags.None, object relatedObject = null)
            => Campaign.Current.Menus[idString] = new GameMenu(idString, text, initDelegate) { IsWaitMenu = true, Condition = condition, Consequence = consequence, Tick = tick };

        /// <summary>
        /// isLeave, index and isRepeatable are ignored, so options always go to the end in call
        /// order; in the game an index other than -1 places the option at that position.
        /// </summary>
        public void AddGameMenuOption(string menuId, string optionId, string optionText, GameMenuOption.OnConditionDelegate condition, GameMenuOption.OnConsequenceDelegate consequence, bool isLeave = false, int index = -1, bool isRepeatable = false, object relatedObject = null)
        {
            if (!Campaign.Current.MenuOptions.ContainsKey(menuId))
                Campaign.Current.MenuOptions[menuId] = new List<GameMenuOption>();
            Campaign.Current.MenuOptions[menuId].Add(new GameMenuOption(optionId, optionText, condition, consequence));
        }
    }
}

namespace TaleWorlds.CampaignSystem.LogEntries
{
    public abstract class LogEntry
    {
    }

    public class PlayerAttackAlleyLogEntry : LogEntry
    {
        public Settlement Location { get; set; }
    }

    public class LogEntryHistory
    {
        public List<LogEntry> GameActionLogs { get; } = new List<LogEntry>();
    }
}

namespace TaleWorlds.CampaignSystem.SandBox.GameComponents.Map
{
    // Straight distance between the settlements' positions, true when within the maximum.
    public class DefaultMapDistanceModel : MapDistanceModel
    {
        public override bool GetDistance(Settlement fromSettlement, Settlement toSettlement, float maximumDistance, out float distance)
        {
            distance = fromSettlement.GatePosition.Distance(toSettlement.GatePosition);
            return distance <= maximumDistance;
        }
    }
}
