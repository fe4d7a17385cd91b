// Stand-in of Mount & Blade II: Bannerlord's API (TaleWorlds.Core, .Library, .Localization, .ObjectSystem,
// .SaveSystem, .MountAndBlade), written from the Fourberie module's calls: plain in-memory state, not the game's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;

namespace TaleWorlds.Library
{
    public struct Vec2
    {
        public float X;
        public float Y;

        public Vec2(float x, float y)
        {
            X = x;
            Y = y;
        }

        public float Distance(Vec2 other) => (float)Math.Sqrt((X - other.X) * (X - other.X) + (Y - other.Y) * (Y - other.Y));
    }
}

namespace TaleWorlds.Localization
{
    public class TextObject
    {
        private readonly string _text;
        private readonly Dictionary<string, string> _variables = new Dictionary<string, string>();

        public TextObject(string value = "", Dictionary<string, object> attributes = null)
        {
            // Only a leading "{=id}" is cut off and the text after it kept as written, and the
            // attributes argument is ignored. The game uses that id to look up a translation of
            // the text.
            _text = value.StartsWith("{=") && value.Contains("}") ? value.Substring(value.IndexOf('}') + 1) : value;
        }

        public TextObject SetTextVariable(string tag, string variable)
        {
            _variables[tag] = variable;
            return this;
        }

        public override string ToString() => _variables.Aggregate(_text, (text, variable) => text.Replace("{" + variable.Key + "}", variable.Value));
    }
}

namespace TaleWorlds.ObjectSystem
{
    public class MBObjectBase
    {
        public string StringId { get; set; }
    }

    public class MBObjectManager
    {
        public static MBObjectManager Instance => Campaign.Current.ObjectManager;

        public List<MBObjectBase> Objects { get; } = new List<MBObjectBase>();

        public T CreateObject<T>(string stringId) where T : MBObjectBase, new()
        {
            T created = new T { StringId = stringId };
            if (created is MobileParty party)
                Campaign.Current.MobileParties.Add(party);
            else
                Objects.Add(created);
            return created;
        }

        public T GetObject<T>(string stringId) where T : MBObjectBase => Objects.OfType<T>().FirstOrDefault(o => o.StringId == stringId);
    }
}

namespace TaleWorlds.Core
{
    public class GameType
    {
    }

    public interface IGameStarter
    {
    }

    public class Game
    {
        public GameType GameType { get; }

        public Game(GameType gameType)
        {
            GameType = gameType;
        }
    }

    public enum BattleSideEnum { None, Defender, Attacker }

    public enum Occupation { NotAssigned, Soldier, Bandit, Mercenary, Gangster, Townsfolk, Villager, GangLeader, Merchant, Wanderer, Lord }

    public class InformationMessage
    {
        public string Information { get; }

        public InformationMessage(string information)
        {
            Information = information;
        }
    }

    public class InquiryData
    {
        public string TitleText { get; }
        public string Text { get; }
        public bool IsAffirmativeOptionShown { get; }
        public bool IsNegativeOptionShown { get; }
        public string AffirmativeText { get; }
        public string NegativeText { get; }
        public Action AffirmativeAction { get; }
        public Action NegativeAction { get; }

        /// <summary>
        /// soundEventPath is dropped in this stub; the game plays that sound when the inquiry
        /// opens.
        /// </summary>
        public InquiryData(string titleText, string text, bool isAffirmativeOptionShown, bool isNegativeOptionShown, string affirmativeText, string negativeText, Action affirmativeAction, Action negativeAction, string soundEventPath = "")
        {
            TitleText = titleText;
            Text = text;
            IsAffirmativeOptionShown = isAffirmativeOptionShown;
            IsNegativeOptionShown = isNegativeOptionShown;
            AffirmativeText = affirmativeText;
            NegativeText = negativeText;
            AffirmativeAction = affirmativeAction;
            NegativeAction = negativeAction;
        }
    }

    // Messages go to a log the host prints; inquiries wait in a queue until the player answers them.
    public static class InformationManager
    {
        public static List<string> Messages { get; } = new List<string>();
        public static List<InquiryData> Inquiries { get; } = new List<InquiryData>();

        public static void DisplayMessage(InformationMessage message) => Messages.Add(message.Information);

        public static void ShowInquiry(InquiryData data, bool pauseGameActiveState = false) => Inquiries.Add(data);
    }

    public class SkillObject
    {
        public string Name { get; }

        public SkillObject(string name)
        {
            Name = name;
        }
    }

    public static class DefaultSkills
    {
        public static SkillObject Roguery { get; } = new SkillObject("Roguery");
        public static SkillObject Medicine { get; } = new SkillObject("Medicine");
        public static SkillObject Tactics { get; } = new SkillObject("Tactics");
        public static SkillObject Charm { get; } = new SkillObject("Charm");
        public static SkillObject Engineering { get; } = new SkillObject("Engineering");
    }

    public static class MBRandom
    {
        public static Random Random { get; } = new Random();

        public static float RandomFloat => (float)Random.NextDouble();

        public static int RandomInt(int minValue, int maxValue) => Random.Next(minValue, maxValue);

        public static int RoundRandomized(float f) => (int)Math.Floor(f) + (RandomFloat < f - Math.Floor(f) ? 1 : 0);
    }

    public static class Extensions
    {
        public static T GetRandomElement<T>(this IReadOnlyList<T> list) => list[MBRandom.Random.Next(list.Count)];
    }

    public class ItemObject : ObjectSystem.MBObjectBase
    {
        public int Value { get; set; }
        public bool IsFood { get; set; }
    }

    public struct EquipmentElement
    {
        public ItemObject Item { get; }

        public EquipmentElement(ItemObject item)
        {
            Item = item;
        }

        public int ItemValue => Item?.Value ?? 0;
    }

    public struct ItemRosterElement
    {
        public EquipmentElement EquipmentElement { get; }
        public int Amount { get; }

        public ItemRosterElement(EquipmentElement equipmentElement, int amount)
        {
            EquipmentElement = equipmentElement;
            Amount = amount;
        }
    }

    /// <summary>
    /// Only four weapon slots exist in this stub; the game's EquipmentIndex also names armour and
    /// horse slots.
    /// </summary>
    public enum EquipmentIndex { Weapon0, Weapon1, Weapon2, Weapon3 }

    public class Equipment
    {
        private readonly EquipmentElement[] _slots = new EquipmentElement[4];

        public EquipmentElement this[EquipmentIndex index] => _slots[(int)index];

        /// <summary>
        /// cloneWithoutWeapons is ignored here, so weapons are copied even when it is true. In the
        /// game, true leaves the copy's weapon slots empty.
        /// </summary>
        public Equipment Clone(bool cloneWithoutWeapons = false)
        {
            Equipment copy = new Equipment();
            copy.FillFrom(this);
            return copy;
        }

        public void FillFrom(Equipment sourceEquipment, bool useSourceEquipmentType = true) => Array.Copy(sourceEquipment._slots, _slots, _slots.Length);

        public void AddEquipmentToSlotWithoutAgent(EquipmentIndex index, EquipmentElement element) => _slots[(int)index] = element;
    }
}

namespace TaleWorlds.SaveSystem
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class SaveableFieldAttribute : Attribute
    {
        /// <summary>
        /// The id is dropped in this stub; the game identifies the field's saved value by it.
        /// </summary>
        public SaveableFieldAttribute(int localSaveId)
        {
        }
    }

    public abstract class SaveableTypeDefiner
    {
        private readonly List<Type> _containers = new List<Type>();

        /// <summary>
        /// saveBaseId is dropped here; the game offsets the ids a definer gives by it.
        /// </summary>
        protected SaveableTypeDefiner(int saveBaseId)
        {
        }

        protected virtual void DefineContainerDefinitions()
        {
        }

        protected void ConstructContainerDefinition(Type type) => _containers.Add(type);

        // As the game does: the container types that the definers of an assembly name.
        public static List<Type> ContainersOf(Assembly assembly)
        {
            List<Type> containers = new List<Type>();
            foreach (Type type in assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(SaveableTypeDefiner)) && !t.IsAbstract))
            {
                SaveableTypeDefiner definer = (SaveableTypeDefiner)Activator.CreateInstance(type);
                definer.DefineContainerDefinitions();
                containers.AddRange(definer._containers);
            }
            return containers;
        }
    }

    // The save: each synced value is copied into the store when saving and back when loading.
    public class SaveStore : IDataStore
    {
        private readonly List<Type> _containers;

        public Dictionary<string, object> Values { get; } = new Dictionary<string, object>();
        public bool IsSaving { get; set; }

        public SaveStore(List<Type> containers)
        {
            _containers = containers;
        }

        public bool SyncData<T>(string key, ref T data)
        {
            if (IsSaving)
            {
                if (typeof(T).IsGenericType && typeof(T).GetGenericTypeDefinition() == typeof(Dictionary<,>) && !_containers.Contains(typeof(T)))
                    throw new InvalidOperationException("No SaveableTypeDefiner defines the container " + typeof(T));
                Values[key] = Copy(data);
            }
            else if (Values.TryGetValue(key, out object value))
            {
                data = (T)Copy(value);
            }
            return true;
        }

        private static object Copy(object value) => value is ICollection ? Activator.CreateInstance(value.GetType(), value) : value;
    }
}

namespace TaleWorlds.MountAndBlade
{
    public abstract class MBSubModuleBase
    {
        protected internal virtual void OnGameStart(Game game, IGameStarter gameStarterObject)
        {
        }

        // As the game does: the SubModule that SubModule.xml names (DLLName, SubModuleClassType), loaded from beside the game.
        public static MBSubModuleBase Load(string subModuleXml)
        {
            XElement subModule = XDocument.Load(subModuleXml).Descendants("SubModule").First();
            string dllName = subModule.Element("DLLName").Attribute("value").Value;
            string classType = subModule.Element("SubModuleClassType").Attribute("value").Value;
            Assembly assembly = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, dllName));
            return (MBSubModuleBase)Activator.CreateInstance(assembly.GetType(classType, true));
        }
    }
}
