// Stand-in of Mount & Blade II: Bannerlord's API (TaleWorlds.CampaignSystem: people, factions, places, parties and
// rosters), written from the Fourberie module's calls: plain in-memory state, not the game's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.ObjectSystem;

namespace TaleWorlds.CampaignSystem
{
    public class CultureObject : MBObjectBase
    {
    }

    public interface IFaction
    {
        IFaction MapFaction { get; }
        float MainHeroCrimeRating { get; set; }
        bool IsAtWarWith(IFaction other);
    }

    public class Kingdom : MBObjectBase, IFaction
    {
        public TextObject Name { get; set; }
        public IFaction MapFaction => this;
        public float MainHeroCrimeRating { get; set; }

        public bool IsAtWarWith(IFaction other) => Campaign.Current.Wars.Any(w => w.Item1 == this && w.Item2 == other.MapFaction || w.Item2 == this && w.Item1 == other.MapFaction);
    }

    public class Clan : MBObjectBase, IFaction
    {
        public static IEnumerable<Clan> BanditFactions => Campaign.Current.Clans.Where(c => c.IsBanditFaction);

        public TextObject Name { get; set; }
        public CultureObject Culture { get; set; }
        public Hero Leader { get; set; }
        public Kingdom Kingdom { get; set; }
        public float Influence { get; set; }
        public bool IsRebelClan { get; set; }
        public bool IsUnderMercenaryService { get; set; }
        public bool IsBanditFaction { get; set; }
        public float MainHeroCrimeRating { get; set; }
        public IFaction MapFaction => Kingdom != null ? Kingdom : (IFaction)this;

        public bool IsAtWarWith(IFaction other) => Campaign.Current.Wars.Any(w => w.Item1 == MapFaction && w.Item2 == other.MapFaction || w.Item2 == MapFaction && w.Item1 == other.MapFaction);
    }

    public class Hero : MBObjectBase
    {
        public static Hero MainHero => Campaign.Current.MainHero;

        public TextObject Name { get; set; }
        public CharacterObject CharacterObject { get; set; }
        public Clan Clan { get; set; }
        public IFaction MapFaction => Clan.MapFaction;
        public MobileParty PartyBelongedTo { get; set; }
        public Occupation Occupation { get; set; }
        public bool IsGangLeader => Occupation == Occupation.GangLeader;
        public bool IsMerchant => Occupation == Occupation.Merchant;
        public bool IsPlayerCompanion { get; set; }
        public float Power { get; set; }
        public int Gold { get; set; }
        public int HitPoints { get; set; }
        public int MaxHitPoints { get; set; } = 100;
        public bool IsWounded => HitPoints <= 20;
        public Equipment CivilianEquipment { get; set; } = new Equipment();
        public Dictionary<SkillObject, int> Skills { get; } = new Dictionary<SkillObject, int>();
        public Dictionary<SkillObject, float> SkillXp { get; } = new Dictionary<SkillObject, float>();

        public bool IsHealthFull() => HitPoints >= MaxHitPoints;

        public void AddPower(float value) => Power += value;

        public void ChangeHeroGold(int changeAmount) => Gold += changeAmount;

        public int GetSkillValue(SkillObject skill) => Skills.TryGetValue(skill, out int value) ? value : 0;

        public void AddSkillXp(SkillObject skill, float xpAmount) => SkillXp[skill] = (SkillXp.TryGetValue(skill, out float xp) ? xp : 0f) + xpAmount;

        public override string ToString() => Name.ToString();
    }

    public class CharacterObject : MBObjectBase
    {
        public static IEnumerable<CharacterObject> All => MBObjectManager.Instance.Objects.OfType<CharacterObject>();
        public static CharacterObject PlayerCharacter => Hero.MainHero.CharacterObject;

        public TextObject Name { get; set; }
        public CultureObject Culture { get; set; }
        public int Level { get; set; }
        public Occupation Occupation { get; set; }
        public bool IsInfantry { get; set; }
        public Hero HeroObject { get; set; }
        public Equipment CivilianEquipment { get; set; } = new Equipment();
        public bool IsSoldier => Occupation == Occupation.Soldier;
        public bool IsHero => HeroObject != null;
        public bool IsPlayerCharacter => this == PlayerCharacter;
        public Equipment FirstCivilianEquipment => HeroObject?.CivilianEquipment ?? CivilianEquipment;
        /// <summary>
        /// In the game this property picks at random among the character's civilian equipment sets,
        /// while this stub always returns the same set as FirstCivilianEquipment.
        /// </summary>
        public Equipment RandomCivilianEquipment => FirstCivilianEquipment;

        public static CharacterObject Find(string idString) => MBObjectManager.Instance.GetObject<CharacterObject>(idString);
    }

    public class Settlement : MBObjectBase
    {
        private Clan _ownerClan;

        public static Settlement CurrentSettlement => MobileParty.MainParty.CurrentSettlement;

        public TextObject Name { get; set; }
        public CultureObject Culture { get; set; }
        public Clan OwnerClan { get => _ownerClan ?? Village?.Bound.OwnerClan; set => _ownerClan = value; }
        public IFaction MapFaction => OwnerClan.MapFaction;
        public Vec2 GatePosition { get; set; }
        public Vec2 GetPosition2D => GatePosition;
        public Town Town { get; set; }
        public Village Village { get; set; }
        public bool IsTown => Town != null;
        /// <summary>
        /// The game's Settlement reports true for castle settlements, but this stub always gives
        /// false, so code that branches on castles never takes that path here.
        /// </summary>
        public bool IsCastle => false;
        public bool IsVillage => Village != null;
        public bool IsUnderSiege { get; set; }
        public bool IsUnderRaid { get; set; }
        public float Militia { get; set; }
        public float Prosperity { get => Town.Prosperity; set => Town.Prosperity = value; }
        public float MaxWallHitPoints { get; set; }
        public float[] WallSectionHitPointsRatios { get; set; } = new float[0];
        public float SettlementTotalWallHitPoints => WallSectionHitPointsRatios.Sum() * MaxWallHitPoints;
        public ItemRoster ItemRoster { get; } = new ItemRoster();
        public List<Hero> Notables { get; } = new List<Hero>();
        public List<Hero> HeroesWithoutParty { get; } = new List<Hero>();
        public PartyBase Party { get; } = new PartyBase(null);
        public List<Village> BoundVillages => Campaign.Current.Settlements.Where(s => s.Village?.Bound == this).Select(s => s.Village).ToList();
        public LocationComplex LocationComplex => new LocationComplex(this);

        public void SetWallSectionHitPointsRatioAtIndex(int index, float hitPointsRatio) => WallSectionHitPointsRatios[index] = Math.Max(0f, Math.Min(1f, hitPointsRatio));

        public override string ToString() => Name.ToString();
    }

    public class Fief
    {
        public Settlement Settlement { get; set; }
        public Clan OwnerClan => Settlement.OwnerClan;
        public float Prosperity { get; set; }
        public float FoodStocks { get; set; }
        public MobileParty GarrisonParty { get; set; }
    }

    public class Town : Fief
    {
        public float Loyalty { get; set; }
        public float Security { get; set; }
        public int WallLevel { get; set; }

        public int GetWallLevel() => WallLevel;
    }

    public class Village
    {
        public enum VillageStates { Normal, BeingRaided, Looted }

        public Settlement Settlement { get; set; }
        public Settlement Bound { get; set; }
        public float Hearth { get; set; }
        public VillageStates VillageState { get; set; }
        public TextObject Name => Settlement.Name;

        public override string ToString() => Name.ToString();
    }

    public class LocationComplex
    {
        private readonly Settlement _settlement;

        public LocationComplex(Settlement settlement)
        {
            _settlement = settlement;
        }

        /// <summary>
        /// Any id yields a new Location built from the settlement's id here, with no check that
        /// such a location exists.
        /// </summary>
        public Location GetLocationWithId(string id) => new Location(_settlement.StringId + "_" + id);
    }

    public class Location
    {
        private readonly string _id;

        public Location(string id)
        {
            _id = id;
        }

        public string GetSceneName(int upgradeLevel) => _id + "_" + upgradeLevel;
    }

    /// <summary>
    /// The game's Army tracks a leader party and its member parties, but this stub has no members
    /// at all, so it only serves as a non-null marker on a party.
    /// </summary>
    public class Army
    {
    }

    public class MobilePartyAi
    {
        public bool DoNotMakeNewDecisions { get; private set; }

        public void SetDoNotMakeNewDecisions(bool doNotMakeNewDecisions) => DoNotMakeNewDecisions = doNotMakeNewDecisions;
    }

    public class MobileParty : MBObjectBase
    {
        public static MobileParty MainParty => Campaign.Current.MainParty;

        public MobileParty()
        {
            Party = new PartyBase(this);
        }

        public PartyBase Party { get; }
        public TroopRoster MemberRoster => Party.MemberRoster;
        public TroopRoster PrisonRoster => Party.PrisonRoster;
        public ItemRoster ItemRoster { get; } = new ItemRoster();
        public TextObject Name { get; private set; }
        public Settlement CurrentSettlement { get; set; }
        public bool IsMainParty => this == MainParty;
        public bool IsVisible { get; set; } = true;
        public Army Army { get; set; }
        public Clan ActualClan { get; set; }
        public Settlement HomeSettlement { get; set; }
        public Vec2 Position { get; private set; }
        public float Aggressiveness { get; set; }
        public CampaignTime IgnoredUntil { get; private set; }
        public MobilePartyAi Ai { get; } = new MobilePartyAi();
        public Settlement TargetSettlement { get; private set; }

        public void SetCustomName(TextObject name) => Name = name;

        /// <summary>
        /// The spawn radius arguments are ignored here: the party is put exactly at the given
        /// position, whereas the game places it at a random point within the radius.
        /// </summary>
        public void InitializeMobileParty(TroopRoster memberRoster, TroopRoster prisonRoster, Vec2 position, float spawnRadius, float minSpawnRadius)
        {
            Party.MemberRoster = memberRoster;
            Party.PrisonRoster = prisonRoster;
            Position = position;
        }

        /// <summary>
        /// Only the stacks' random counts are applied; spawnRadius, minSpawnRadius and
        /// troopNumberLimit are ignored, unlike the game, which also scatters the spawn point and
        /// caps the troop count.
        /// </summary>
        public void InitializeMobileParty(PartyTemplateObject pt, Vec2 position, float spawnRadius, float minSpawnRadius = 0f, int troopNumberLimit = -1)
        {
            foreach (PartyTemplateStack stack in pt.Stacks)
                MemberRoster.AddToCounts(stack.Character, MBRandom.Random.Next(stack.MinValue, stack.MaxValue + 1));
            Position = position;
        }

        public void IgnoreByOtherPartiesTill(CampaignTime time) => IgnoredUntil = time;

        /// <summary>
        /// This stub only records the target settlement, while the game also sets the party's AI to
        /// move toward it and raid it.
        /// </summary>
        public void SetMoveRaidSettlement(Settlement settlement) => TargetSettlement = settlement;

        public void RemoveParty()
        {
            Campaign.Current.MobileParties.Remove(this);
            CurrentSettlement = null;
        }
    }

    public class PartyBase
    {
        public static PartyBase MainParty => MobileParty.MainParty.Party;

        public PartyBase(MobileParty mobileParty)
        {
            MobileParty = mobileParty;
            MemberRoster = new TroopRoster(this);
            PrisonRoster = new TroopRoster(this);
        }

        public MobileParty MobileParty { get; }
        public TroopRoster MemberRoster { get; internal set; }
        public TroopRoster PrisonRoster { get; internal set; }
        public int NumberOfAllMembers => MemberRoster.TotalManCount;
        public int NumberOfHealthyMembers => MemberRoster.TotalHealthyCount;
    }

    public struct TroopRosterElement
    {
        public CharacterObject Character { get; set; }
        public int Number { get; set; }
        public int WoundedNumber { get; set; }
        public int Xp { get; set; }
    }

    public class TroopRoster
    {
        private readonly List<TroopRosterElement> _troops = new List<TroopRosterElement>();

        /// <summary>
        /// The owner party is dropped in this stub, unlike the game's roster, which keeps a
        /// reference to the party that owns it.
        /// </summary>
        public TroopRoster(PartyBase ownerParty)
        {
        }

        public int TotalManCount => _troops.Sum(t => t.Number);
        public int TotalHeroes => _troops.Where(t => t.Character.IsHero).Sum(t => t.Number);
        public int TotalHealthyCount => _troops.Sum(t => t.Character.IsHero ? (t.Character.HeroObject.IsWounded ? 0 : t.Number) : t.Number - t.WoundedNumber);

        /// <summary>
        /// insertAtFront is honoured only when the character is new; the index argument is ignored,
        /// unlike the game, which can address a slot directly.
        /// </summary>
        public void AddToCounts(CharacterObject character, int count, bool insertAtFront = false, int woundedCount = 0, int xpChange = 0, bool removeDepleted = true, int index = -1)
        {
            if (character == null)
                throw new ArgumentNullException(nameof(character));
            int i = _troops.FindIndex(t => t.Character == character);
            if (i < 0)
            {
                i = insertAtFront ? 0 : _troops.Count;
                _troops.Insert(i, new TroopRosterElement { Character = character });
            }
            TroopRosterElement element = _troops[i];
            element.Number += count;
            element.WoundedNumber = Math.Max(0, Math.Min(element.Number, element.WoundedNumber + woundedCount));
            element.Xp += xpChange;
            if (element.Number <= 0 && removeDepleted)
                _troops.RemoveAt(i);
            else
                _troops[i] = element;
        }

        public List<TroopRosterElement> GetTroopRoster() => new List<TroopRosterElement>(_troops);

        public void RemoveIf(Predicate<TroopRosterElement> match) => _troops.RemoveAll(match);

        public void Clear() => _troops.Clear();

        public void Reset() => _troops.Clear();

        public void KillNumberOfMenRandomly(int numberOfMen, bool includeHeroes)
        {
            for (int killed = 0; killed < numberOfMen; killed++)
            {
                List<TroopRosterElement> men = _troops.Where(t => includeHeroes || !t.Character.IsHero).ToList();
                int total = men.Sum(t => t.Number);
                if (total == 0)
                    return;
                int pick = MBRandom.Random.Next(total);
                TroopRosterElement victim = men.First(t => (pick -= t.Number) < 0);
                AddToCounts(victim.Character, -1);
            }
        }
    }

    public class ItemRoster : IReadOnlyList<ItemRosterElement>
    {
        private readonly List<ItemRosterElement> _items = new List<ItemRosterElement>();

        public int Count => _items.Count;

        public ItemRosterElement this[int index] => _items[index];

        public void AddToCounts(ItemObject item, int number) => AddToCounts(new EquipmentElement(item), number);

        public void AddToCounts(EquipmentElement rosterElement, int number)
        {
            int i = _items.FindIndex(e => e.EquipmentElement.Item == rosterElement.Item);
            int amount = (i < 0 ? 0 : _items[i].Amount) + number;
            if (i >= 0)
                _items.RemoveAt(i);
            if (amount > 0)
                _items.Insert(i < 0 ? _items.Count : i, new ItemRosterElement(rosterElement, amount));
        }

        public IEnumerator<ItemRosterElement> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class PartyTemplateStack
    {
        public CharacterObject Character { get; }
        public int MinValue { get; }
        public int MaxValue { get; }

        public PartyTemplateStack(CharacterObject character, int minValue, int maxValue)
        {
            Character = character;
            MinValue = minValue;
            MaxValue = maxValue;
        }
    }

    public class PartyTemplateObject
    {
        public List<PartyTemplateStack> Stacks { get; set; }
    }

    public static class BanditPartyComponent
    {
        public static MobileParty CreateLooterParty(string stringId, Clan clan, Settlement relatedHideout, bool isBossParty)
        {
            MobileParty party = MBObjectManager.Instance.CreateObject<MobileParty>(stringId);
            party.SetCustomName(clan.Name);
            party.ActualClan = clan;
            party.HomeSettlement = relatedHideout;
            return party;
        }
    }
}
