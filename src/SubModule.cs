/*
 * On game start, adds one FourberieBehavior only when the game type is a Campaign. Other game
 * types return early, so they never get the behavior or its saved data.
 */
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;

using TaleWorlds.CampaignSystem;

namespace Fourberie
{
    public class Main : MBSubModuleBase
    {
        protected override void OnGameStart(Game game, IGameStarter gameStarterObject)
        {
            Game game2 = game;
            if (!(game2.GameType is Campaign))
            {
                return;
            }
            CampaignGameStarter campaignGameStarter = (CampaignGameStarter)gameStarterObject;
            campaignGameStarter.AddBehavior(new FourberieBehavior());
        }
    }

}
