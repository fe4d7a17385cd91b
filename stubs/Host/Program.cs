// Console host standing in for Mount & Blade II: Bannerlord: it starts a campaign with the Fourberie module in its
// world and plays the game's part from commands read on standard input. Not the game's code.
using System;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.AgentOrigins;
using TaleWorlds.CampaignSystem.Conversation;
using TaleWorlds.CampaignSystem.GameState;
using TaleWorlds.Core;
using TaleWorlds.SaveSystem;

namespace Host
{
    public static class Program
    {
        private const string Help = "go <settlement> | <number> | y | n | wait <hours> | win | lose | take <id> <count> | give <id> <count> | done | save | load | status | quit";

        public static void Main()
        {
            Campaign campaign = World.Start();
            SaveStore saved = null;
            int printedMessages = 0;
            Console.WriteLine("Fourberie in the stand-in game. Commands: " + Help);
            Console.WriteLine("Settlements: " + string.Join(", ", campaign.Settlements.Select(s => s.StringId)));
            Show();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                    continue;
                string reply = null;
                switch (words[0])
                {
                    case "quit":
                        return;
                    case "go":
                        Settlement settlement = campaign.Settlements.FirstOrDefault(s => s.StringId == words.ElementAtOrDefault(1) || s.Name.ToString().Equals(string.Join(" ", words.Skip(1)), StringComparison.OrdinalIgnoreCase));
                        if (settlement == null)
                            reply = "No such settlement.";
                        else
                            GameLoop.Enter(settlement);
                        break;
                    case "y":
                    case "n":
                        Inquiries.Answer(words[0] == "y");
                        break;
                    case "wait":
                        GameLoop.Wait(int.Parse(words[1]));
                        break;
                    case "win":
                    case "lose":
                        if (campaign.Fight == null)
                            reply = "There is no fight.";
                        else
                            AlleyFight.End(words[0] == "win");
                        break;
                    case "take":
                    case "give":
                        if (campaign.Screen == null)
                            reply = "No screen is open.";
                        else
                            reply = "Moved " + (words[0] == "take" ? campaign.Screen.Take(words[1], int.Parse(words[2])) : campaign.Screen.Give(words[1], int.Parse(words[2]))) + ".";
                        break;
                    case "done":
                        TaleWorlds.CampaignSystem.SandBox.GauntletUI.OpenScreen.Close();
                        break;
                    case "save":
                        saved = GameLoop.Save();
                        reply = "Saved.";
                        break;
                    case "load":
                        if (saved != null)
                            GameLoop.Load(saved);
                        reply = saved == null ? "Nothing saved." : "Loaded.";
                        break;
                    case "status":
                        Status();
                        break;
                    default:
                        reply = int.TryParse(words[0], out int number) ? GameLoop.Pick(number) : Help;
                        break;
                }
                if (reply != null)
                    Console.WriteLine(reply);
                foreach (string message in InformationManager.Messages.Skip(printedMessages))
                    Console.WriteLine("* " + message);
                printedMessages = InformationManager.Messages.Count;
                Show();
            }
        }

        private static void Show()
        {
            Campaign campaign = Campaign.Current;
            if (campaign.Fight != null)
                Console.WriteLine($"[fight in {campaign.Fight.SceneName}: you and {PartyBase.MainParty.MemberRoster.TotalManCount - 1} men against {PlayerEncounter.Battle?.AttackerParty.MemberRoster.TotalManCount + PlayerEncounter.Battle?.DefenderParty.MemberRoster.TotalManCount - PartyBase.MainParty.MemberRoster.TotalManCount}: win | lose]");
            if (campaign.Screen != null)
            {
                string other = campaign.Screen.OtherItems != null
                    ? string.Join(", ", campaign.Screen.OtherItems.Select(e => $"{e.EquipmentElement.Item.StringId} x{e.Amount}"))
                    : string.Join(", ", campaign.Screen.OtherTroops.GetTroopRoster().Select(e => $"{e.Character.StringId} x{e.Number}"));
                Console.WriteLine($"[screen, other side: {(other.Length == 0 ? "empty" : other)}: take | give <id> <count>, done]");
            }
            InquiryData inquiry = Inquiries.Pending;
            if (inquiry != null)
                Console.WriteLine($"[? {inquiry.TitleText}: {inquiry.Text} (y: {inquiry.AffirmativeText}{(inquiry.IsNegativeOptionShown ? " / n: " + inquiry.NegativeText : "")})]");
            if (campaign.CurrentMenu == null)
            {
                Console.WriteLine($"== On the map, {CampaignTime.Now}. go <settlement> ==");
                return;
            }
            Console.WriteLine($"== {Settlement.CurrentSettlement}, {CampaignTime.Now}: {campaign.CurrentMenu.Text}{(campaign.CurrentMenu.IsWaitMenu ? $" (waiting {campaign.CurrentMenu.Progress:P0} of {campaign.CurrentMenu.TargetWaitHours} h)" : "")} ==");
            int n = 1;
            foreach (var shown in GameLoop.VisibleOptions())
                Console.WriteLine($" {n++}. {shown.Item1.Text}{(shown.Item2.IsEnabled ? "" : "  (disabled: " + shown.Item2.Tooltip + ")")}");
        }

        private static void Status()
        {
            Hero hero = Hero.MainHero;
            Settlement settlement = Settlement.CurrentSettlement;
            Console.WriteLine($"{hero}: {hero.Gold} denars, {hero.HitPoints}/{hero.MaxHitPoints} hp, roguery {hero.GetSkillValue(DefaultSkills.Roguery)} (+{(hero.SkillXp.TryGetValue(DefaultSkills.Roguery, out float xp) ? xp : 0)} xp), weapon {hero.CivilianEquipment[EquipmentIndex.Weapon0].Item?.StringId}");
            Console.WriteLine("Party: " + string.Join(", ", PartyBase.MainParty.MemberRoster.GetTroopRoster().Select(e => $"{e.Character.StringId} x{e.Number}")));
            Console.WriteLine("Prisoners: " + string.Join(", ", PartyBase.MainParty.PrisonRoster.GetTroopRoster().Select(e => $"{e.Character.StringId} x{e.Number}")));
            Console.WriteLine("Relations: " + string.Join(", ", Campaign.Current.Relations.Where(r => r.Key.Item1 == hero).Select(r => $"{r.Key.Item2} {r.Value}")));
            Console.WriteLine("Crime: " + string.Join(", ", Campaign.Current.Settlements.Select(s => s.MapFaction).Distinct().Select(f => $"{((TaleWorlds.ObjectSystem.MBObjectBase)f).StringId} {f.MainHeroCrimeRating}")));
            Console.WriteLine("Tracked: " + string.Join(", ", Campaign.Current.VisualTrackerManager.TrackedObjects));
            if (settlement?.Town != null)
                Console.WriteLine($"{settlement}: prosperity {settlement.Prosperity}, loyalty {settlement.Town.Loyalty}, security {settlement.Town.Security}, food {settlement.Town.FoodStocks}, militia {settlement.Militia}, garrison {settlement.Town.GarrisonParty.MemberRoster.TotalManCount}, walls {settlement.SettlementTotalWallHitPoints}, owner influence {settlement.OwnerClan.Influence}");
            else if (settlement?.Village != null)
                Console.WriteLine($"{settlement}: hearth {settlement.Village.Hearth}, militia {settlement.Militia}");
            foreach (MobileParty party in Campaign.Current.MobileParties.Where(p => p.TargetSettlement != null))
                Console.WriteLine($"{party.Name} ({party.MemberRoster.TotalManCount} men) goes to raid {party.TargetSettlement}");
        }
    }
}
