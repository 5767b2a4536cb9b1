/*
 * Forest property that can't be sold and is never owner-accepted. It keeps its harvestable trees
 * in a separate list and moves them into the general entity saveables only when temporary access
 * is granted, then opens the forest box's door. Entry costs a hardwood-based price scaled by the
 * box's vegetation capacity. When a mission ends, trees with no remaining harvests are removed
 * from both lists.
 */
using LifeInCalradia_Housing.Behaviors;
using LifeInCalradia_Housing.Handlers;
using LifeInCalradia_Housing.Helpers;
using static LifeInCalradia_Housing.Missions.BuildMisssion;
using LifeInCalradia_Housing.Models.DynamicGameEntities;
using LifeInCalradia_Housing.Models.DynamicGameEntitiesXml;
using LifeInCalradia_Housing.Models.Properties;
using LifeInCalradia_Housing.Models.Scenes;
using LifeInCalradia_Housing.ViewModels.BuildMenuVMs;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.GameState;
using TaleWorlds.CampaignSystem.Inventory;
using TaleWorlds.CampaignSystem.Map;
using TaleWorlds.CampaignSystem.Select;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.CampaignSystem.Settlements.Locations;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.SaveSystem;
using static TaleWorlds.CampaignSystem.Settlements.Settlement;

namespace LifeInCalradia_Housing.Models.Properties
{
	public class PropertyForest : PropertyBox
	{
		/// <summary>
		/// This file only ever resets it to false, each time the dynamic entities are instantiated.
		/// </summary>
		public bool HasIllegalHarvest;

		public override bool IsMainProperty => true;

		public override bool OwnerAccepted => false;

		public override bool IsSalable => false;

		public override bool CanDisplayBoxVisibilityButton => false;

		/// <summary>
		/// Trees held back from the scene until access is granted; OnStateChange empties this list
		/// into GameEntitySaveables.
		/// </summary>
		public List<GameEntityHarvestableEmptySaveable> TreeSaveables = new List<GameEntityHarvestableEmptySaveable>();

		public PropertyForest(Location location, SettlementHousing settlementHousing, PropertyHandler propertyHandler, DynamicBoxXml entityBoxXml) : base(location, settlementHousing, propertyHandler, entityBoxXml)
		{
			Name = TextHelper.Forest.ToString();
		}

		public override void Initialize(Location location, SettlementHousing settlementHousing, PropertyHandler propertyHandler)
		{
			base.Initialize(location, settlementHousing, propertyHandler);
			// Rebuilds the list if it is null, so the loops and FindAll calls on it can run.
			if (TreeSaveables == null) TreeSaveables = new List<GameEntityHarvestableEmptySaveable>();
		}

		public override void AfterDynamicEntitiesInstantiate(Scene scene)
		{
			base.AfterDynamicEntitiesInstantiate(scene);
			HasIllegalHarvest = false;
		}

		public override int GetAccessPrice()
		{
			// Example: a forest box whose max vegetations is 40 gives 20, so a hardwood price of
			// 30 makes 600. Any other box falls back to a factor of 50.
			int vegetationsReduction = EntityBox is GameEntityBoxForest forestBox ? forestBox.GetMaxVegetationsBySize() / 2 : 50;
			return GlobalHelper.GetItemPrice("hardwood") * vegetationsReduction;
		}

		public override void OnStateChange()
		{
			base.OnStateChange();
			// The saveables list is replaced on every state change, so without access no dynamic
			// entities remain. With access, the trees move across and leave TreeSaveables empty.
			GameEntitySaveables = new List<DynamicGameEntitySaveable>();
			if (CanTemporaryAccess)
			{
				// Walking backwards lets RemoveAt run without shifting entries not yet visited;
				// the trees end up in reverse order.
				for (int i = TreeSaveables.Count - 1; i >= 0; i--)
				{
					GameEntitySaveables.Add(TreeSaveables[i]);
					TreeSaveables.RemoveAt(i);
				}
				if (EntityBox is GameEntityBoxForest gameEntityForestBox)
				{
					gameEntityForestBox.OpenDoor();
				}
			}
		}

		public override List<BuildMenuButtonVM> GetBannerButtons(Action<BuildMenuButtonVM.BuildMenuButtonActionData, bool> onBtnCliked)
		{
			BuildMenuButtonVM buyPass = new BuildMenuButtonVM(new TextObject("{=p2LEZgHd}Buy entrance").ToString(), new BuildMenuButtonVM.BuildMenuButtonActionData(BuildAction.BuyAccess), onBtnCliked);
			buyPass.SetSprite("MapBar\\mapbar_icon3");
			return new List<BuildMenuButtonVM>() { buyPass };
		}

		public override void OnEndMission()
		{
			base.OnEndMission();
			// Other entity kinds in GameEntitySaveables are kept; only harvestables with nothing
			// left are dropped.
			TreeSaveables = TreeSaveables.FindAll(t => t.RemainingCount > 0);
			GameEntitySaveables = GameEntitySaveables.FindAll(g => !(g is GameEntityHarvestableEmptySaveable t) || t.RemainingCount > 0);
		}
	}
}
