/*
 * Turns a placed workbench into a crafting station. Its integer CraftingType selects the workbench
 * kind for a private CraftingHandler, which is ticked every frame and handed to the crafting menu
 * together with the main party's inventory.
 */
using LifeInCalradia_Housing.Behaviors;
using LifeInCalradia_Housing.Handlers;
using static LifeInCalradia_Housing.Models.Crafting.Recipe;
using System.Collections.Generic;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Roster;

namespace LifeInCalradia_Housing.Models.UsablePrefabs
{
    public class CraftingMachine : UsablePrefab
    {
        public int CraftingType;
        private readonly CraftingHandler _craftingHandler;
        public EnumWorkbenchType CraftType => (EnumWorkbenchType)CraftingType;
        public CraftingMachine()
        {
            _craftingHandler = new CraftingHandler();
        }
        protected override void OnInit()
        {
            base.OnInit();
            // CraftingType must be set before OnInit runs, because the handler receives the
            // workbench kind only here.
            _craftingHandler.WorkbenchType = CraftType;
        }
        protected override void OnTick(float dt)
        {
            base.OnTick(dt);
            _craftingHandler.OnTick(dt);
        }
        public override void OnUsePrefab()
        {
            HousingBehavior.Instance.LayerManager.OpenCraftingMenu(_craftingHandler, new List<ItemRoster> { MobileParty.MainParty.ItemRoster }, () => OnComplete());
        }

        private void OnComplete()
        {
            // The menu layer is closed before the prefab is released, so using the machine ends
            // both the screen and the use.
            HousingBehavior.Instance.LayerManager.Close();
            StopUsingPrefab();
        }

        public override void OnEndMission()
        {
            base.OnEndMission();
            _craftingHandler.OnEndMision();
        }
    }
}
