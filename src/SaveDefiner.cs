/*
 * Registers a save type definer with a base id, plus a container definition, so the save system
 * can store the Dictionary<Town, CampaignTime> fields.
 */
using System.Collections.Generic;
using TaleWorlds.CampaignSystem;
using TaleWorlds.SaveSystem;

namespace Fourberie
{
    public class SaveDefiner : SaveableTypeDefiner
    {
        public SaveDefiner()
            : base(46494649)
        {
        }

        protected override void DefineContainerDefinitions()
        {

            ConstructContainerDefinition(typeof(Dictionary<Town, CampaignTime>));
        }
    }
}
