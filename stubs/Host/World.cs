// Console host standing in for Mount & Blade II: Bannerlord: the small world it plays the Fourberie module in, built
// in code (the game's data), and the game's own menus that the module hangs its options on. Not the game's code.
using System.IO;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.GameState;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;
using TaleWorlds.ObjectSystem;

namespace Host
{
    /// <summary>
    /// Builds the whole world in code around one Campaign, and the order of the steps matters.
    /// Build creates the campaign first because Clan, Town, Village and Notable add to
    /// Campaign.Current's lists. Items are registered before troops look up their weapons by id.
    /// Troops exist before towns look up their garrison infantry. The main hero is set before any
    /// notable gets a relation with him. Start then loads the module that SubModule.xml names and
    /// hands it to GameLoop with the built campaign.
    /// </summary>
    public static class World
    {
        // Builds the world, loads the module that SubModule.xml names and starts a campaign with it.
        public static Campaign Start()
        {
            Campaign campaign = Build();
            GameLoop.Start(MBSubModuleBase.Load(SubModuleXml()), campaign);
            return campaign;
        }

        public static string SubModuleXml()
        {
            DirectoryInfo dir = new DirectoryInfo(System.AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "SubModule.xml")))
                dir = dir.Parent;
            return Path.Combine(dir.FullName, "SubModule.xml");
        }

        public static Campaign Build()
        {
            Campaign campaign = new Campaign { Hours = 8 };
            CultureObject empire = Culture("empire"), vlandia = Culture("vlandia"), looters = Culture("looters"), neutral = Culture("neutral_culture");

            Item("grain", 10, true);
            Item("imperial_sword", 300);
            Item("silver_chalice", 8000);
            Item("jewelled_crown", 12000);
            Item("peasant_hammer_2_t1", 20);
            Item("throwing_stone", 5);
            Item("mule", 150);
            Item("fine_dagger", 900);
            Item("militia_spear", 60);
            Item("pitchfork", 15);
            Item("guard_sword", 200);

            Troop("mercenary_1", neutral, 11, Occupation.Mercenary, "guard_sword");
            Troop("mercenary_4", neutral, 16, Occupation.Mercenary);
            Troop("mercenary_7", neutral, 26, Occupation.Mercenary);
            Troop("gangster_1", neutral, 11, Occupation.Gangster);
            Troop("looter", looters, 1, Occupation.Bandit);
            Troop("forest_bandit", looters, 16, Occupation.Bandit);
            Troop("sea_raider", looters, 16, Occupation.Bandit);
            Troop("legion_of_the_betrayed_tier_2", empire, 11, Occupation.Mercenary);
            Troop("forest_bandit_raider", looters, 21, Occupation.Bandit);
            Troop("forest_bandit_boss", looters, 26, Occupation.Bandit);
            foreach (var (culture, prefix, minor) in new[] { (empire, "imperial", "eleftheroi"), (vlandia, "vlandian", "brotherhood_of_woods") })
            {
                Troop(prefix + "_militia_veteran_spearman", culture, 11, Occupation.Soldier, "militia_spear");
                Troop("villager_" + culture.StringId, culture, 1, Occupation.Villager, "pitchfork");
                Troop("rural_notable_notary_" + culture.StringId, culture, 1, Occupation.Villager);
                Troop("townsman_" + culture.StringId, culture, 1, Occupation.Townsfolk);
                Troop("townswoman_" + culture.StringId, culture, 1, Occupation.Townsfolk);
                Troop(minor + "_tier_2", culture, 11, Occupation.Mercenary);
                Troop(prefix + "_recruit", culture, 6, Occupation.Soldier);
                Troop(prefix + "_infantryman", culture, 16, Occupation.Soldier, "guard_sword");
                Troop(prefix + "_sergeant", culture, 21, Occupation.Soldier);
                Troop(prefix + "_veteran", culture, 26, Occupation.Soldier);
            }

            Kingdom empireKingdom = new Kingdom { StringId = "empire", Name = new TextObject("Empire") };
            Kingdom vlandiaKingdom = new Kingdom { StringId = "vlandia", Name = new TextObject("Vlandia") };
            Clan playerClan = Clan("player_faction", "Your clan", empire, null, 50);
            Clan avlosid = Clan("clan_empire_1", "Avlosid", empire, empireKingdom, 300);
            Clan meroc = Clan("clan_vlandia_1", "dey Meroc", vlandia, vlandiaKingdom, 150);
            Clan banditClan = Clan("looters", "Looters", looters, null, 0);
            banditClan.IsBanditFaction = true;
            campaign.Wars.Add(System.Tuple.Create<IFaction, IFaction>(playerClan, vlandiaKingdom));

            Hero player = Hero("main_hero", "Ragnar", playerClan, Occupation.Lord, 0);
            player.Gold = 20000;
            player.HitPoints = 60;
            player.Skills[DefaultSkills.Roguery] = 50;
            player.CharacterObject = Troop("main_hero", empire, 20, Occupation.Lord, "fine_dagger");
            player.CharacterObject.HeroObject = player;
            player.CivilianEquipment = player.CharacterObject.CivilianEquipment;
            Hero companion = Hero("companion_1", "Ira the Sly", playerClan, Occupation.Wanderer, 0);
            companion.IsPlayerCompanion = true;
            companion.HitPoints = 100;
            companion.Skills[DefaultSkills.Roguery] = 60;
            companion.CharacterObject = Troop("companion_1", empire, 10, Occupation.Wanderer);
            companion.CharacterObject.HeroObject = companion;
            meroc.Leader = Hero("lord_vlandia_1", "Derthert dey Meroc", meroc, Occupation.Lord, 0);
            Hero captive = Hero("lord_vlandia_2", "Erchembald dey Meroc", meroc, Occupation.Lord, 0);
            captive.CharacterObject = Troop("lord_vlandia_2", vlandia, 18, Occupation.Lord);
            captive.CharacterObject.HeroObject = captive;

            MobileParty mainParty = new MobileParty { StringId = "main_party" };
            mainParty.SetCustomName(new TextObject("Ragnar's party"));
            mainParty.MemberRoster.AddToCounts(player.CharacterObject, 1);
            mainParty.MemberRoster.AddToCounts(companion.CharacterObject, 1);
            mainParty.MemberRoster.AddToCounts(CharacterObject.Find("imperial_recruit"), 12);
            mainParty.PrisonRoster.AddToCounts(CharacterObject.Find("looter"), 60);
            mainParty.PrisonRoster.AddToCounts(captive.CharacterObject, 1);
            mainParty.ItemRoster.AddToCounts(MBObjectManager.Instance.GetObject<ItemObject>("grain"), 10);
            player.PartyBelongedTo = companion.PartyBelongedTo = mainParty;
            campaign.MainHero = player;
            campaign.MainParty = mainParty;
            campaign.MobileParties.Add(mainParty);

            Settlement epicrotea = Town("epicrotea", "Epicrotea", empire, avlosid, new Vec2(0, 0), 4000, 40, 50, 1);
            Notable(epicrotea, "Ugo the Knife", Occupation.GangLeader, 200, 40);
            Notable(epicrotea, "Corvus the Rat", Occupation.GangLeader, 50, 0);
            Notable(epicrotea, "Corenia", Occupation.Merchant, 100, 0);
            Goods(epicrotea, "grain", 50, "imperial_sword", 5, "silver_chalice", 1);
            Village("ethirea", "Ethirea", epicrotea, new Vec2(10, 5), 300);

            Settlement myzea = Town("myzea", "Myzea", empire, avlosid, new Vec2(60, 0), 3000, 60, 40, 2);
            Notable(myzea, "Tolgus the Fence", Occupation.GangLeader, 150, 0);
            Notable(myzea, "Phenos", Occupation.Merchant, 80, 0);
            Goods(myzea, "grain", 40, "jewelled_crown", 1);
            Village("akkalat", "Akkalat", myzea, new Vec2(70, 10), 250);

            Settlement pravend = Town("pravend", "Pravend", vlandia, meroc, new Vec2(200, 0), 5000, 30, 60, 3);
            Notable(pravend, "Bruno the Hook", Occupation.GangLeader, 180, 12);
            Notable(pravend, "Aldric", Occupation.Merchant, 90, 0);
            Goods(pravend, "grain", 60, "imperial_sword", 3);
            Village("hertogea", "Hertogea", pravend, new Vec2(190, 10), 400);

            Settlement hideout = new Settlement { StringId = "hideout_forest_1", Name = new TextObject("Forest hideout"), Culture = looters, OwnerClan = banditClan, GatePosition = new Vec2(20, 20) };
            campaign.Settlements.Add(hideout);

            CampaignGameStarter starter = new CampaignGameStarter();
            starter.AddGameMenu("town", "You are in the town.", null);
            starter.AddGameMenuOption("town", "town_backstreet", "Go to the back streets", Always, _ => GameMenu.SwitchToMenu("town_backstreet"));
            starter.AddGameMenuOption("town", "town_leave", "Leave", Always, _ => Leave());
            starter.AddGameMenu("town_backstreet", "You are in the back streets.", null);
            starter.AddGameMenuOption("town_backstreet", "back_to_town_center", "Back to town center", Always, _ => GameMenu.SwitchToMenu("town"));
            starter.AddGameMenu("town_outside", "The gates are closed to your faction.", null);
            starter.AddGameMenuOption("town_outside", "town_outside_leave", "Leave", Always, _ => Leave());
            starter.AddGameMenu("village", "You are in the village.", null);
            starter.AddGameMenuOption("village", "village_leave", "Leave", Always, _ => Leave());
            starter.AddGameMenu("hideout_place", "You are at the hideout.", null);
            starter.AddGameMenuOption("hideout_place", "hideout_leave", "Leave", Always, _ => Leave());
            starter.AddGameMenu("menu_captivity_castle_taken_prisoner", "You are taken prisoner.", null);
            starter.AddGameMenuOption("menu_captivity_castle_taken_prisoner", "escape", "Escape to the map", Always, _ => Leave());
            return campaign;
        }

        private static bool Always(MenuCallbackArgs args) => true;

        private static void Leave()
        {
            PlayerEncounter.LeaveSettlement();
            PlayerEncounter.Finish();
        }

        private static CultureObject Culture(string id) => Register(new CultureObject { StringId = id });

        private static T Register<T>(T obj) where T : MBObjectBase
        {
            MBObjectManager.Instance.Objects.Add(obj);
            return obj;
        }

        private static void Item(string id, int value, bool isFood = false) => Register(new ItemObject { StringId = id, Value = value, IsFood = isFood });

        private static CharacterObject Troop(string id, CultureObject culture, int level, Occupation occupation, string weapon = null)
        {
            CharacterObject troop = Register(new CharacterObject { StringId = id, Name = new TextObject(id), Culture = culture, Level = level, Occupation = occupation, IsInfantry = true });
            if (weapon != null)
                troop.CivilianEquipment.AddEquipmentToSlotWithoutAgent(EquipmentIndex.Weapon0, new EquipmentElement(MBObjectManager.Instance.GetObject<ItemObject>(weapon)));
            return troop;
        }

        private static Clan Clan(string id, string name, CultureObject culture, Kingdom kingdom, float influence)
        {
            Clan clan = Register(new Clan { StringId = id, Name = new TextObject(name), Culture = culture, Kingdom = kingdom, Influence = influence });
            Campaign.Current.Clans.Add(clan);
            return clan;
        }

        private static Hero Hero(string id, string name, Clan clan, Occupation occupation, float power)
            => Register(new Hero { StringId = id, Name = new TextObject(name), Clan = clan, Occupation = occupation, Power = power, HitPoints = 100 });

        private static void Notable(Settlement settlement, string name, Occupation occupation, float power, int relationWithPlayer)
        {
            Hero notable = Hero(settlement.StringId + "_" + settlement.Notables.Count, name, settlement.OwnerClan, occupation, power);
            settlement.Notables.Add(notable);
            CharacterRelationManager.SetHeroRelation(Campaign.Current.MainHero, notable, relationWithPlayer);
        }

        private static void Goods(Settlement settlement, params object[] goods)
        {
            for (int i = 0; i < goods.Length; i += 2)
                settlement.ItemRoster.AddToCounts(MBObjectManager.Instance.GetObject<ItemObject>((string)goods[i]), (int)goods[i + 1]);
        }

        private static Settlement Town(string id, string name, CultureObject culture, Clan owner, Vec2 position, float prosperity, float loyalty, float security, int wallLevel)
        {
            Settlement settlement = new Settlement { StringId = id, Name = new TextObject(name), Culture = culture, OwnerClan = owner, GatePosition = position, Militia = 80, MaxWallHitPoints = 1000, WallSectionHitPointsRatios = new[] { 1f, 1f, 1f } };
            MobileParty garrison = new MobileParty { StringId = id + "_garrison" };
            garrison.MemberRoster.AddToCounts(CharacterObject.Find(culture.StringId == "empire" ? "imperial_infantryman" : "vlandian_infantryman"), 100);
            settlement.Town = new Town { Settlement = settlement, Prosperity = prosperity, Loyalty = loyalty, Security = security, FoodStocks = 120, WallLevel = wallLevel, GarrisonParty = garrison };
            Campaign.Current.Settlements.Add(Register(settlement));
            return settlement;
        }

        private static void Village(string id, string name, Settlement bound, Vec2 position, float hearth)
        {
            Settlement settlement = new Settlement { StringId = id, Name = new TextObject(name), Culture = bound.Culture, GatePosition = position, Militia = 30 };
            settlement.Village = new Village { Settlement = settlement, Bound = bound, Hearth = hearth };
            Campaign.Current.Settlements.Add(Register(settlement));
        }
    }
}
