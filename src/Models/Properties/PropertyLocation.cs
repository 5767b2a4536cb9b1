/*
 * Property tied to a location scene read from XML. A factory turns the XML type into a house,
 * tavern, mine or plain location. The class derives the sale price from the base price, a
 * level-based price, the scene's size, tier and emptiness. A renovation sets a cooldown that
 * HasApplyDailyCooldown counts down until the level rises. It also tracks passages as live
 * entities (EntityPassages) and as location/number pairs (PassageDatas); both lists are kept
 * sorted by passage number.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Inventory;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.CampaignSystem.Settlements.Locations;
using TaleWorlds.SaveSystem;
using TaleWorlds.Core;
using LifeInCalradia_Housing.Models.Scenes;
using LifeInCalradia_Housing.Handlers;
using LifeInCalradia_Housing.Models.Properties;
using LifeInCalradia_Housing.Models.DynamicGameEntities;
using LifeInCalradia_Housing.Models.DynamicGameEntitiesXml;
using TaleWorlds.Localization;
using LifeInCalradia_Housing.ViewModels.BuildMenuVMs;
using static LifeInCalradia_Housing.Missions.BuildMisssion;
using LifeInCalradia_Housing.Helpers;
using TaleWorlds.Library;
using TaleWorlds.CampaignSystem.Select;
using TaleWorlds.CampaignSystem.Map;
using static TaleWorlds.CampaignSystem.Settlements.Settlement;

namespace LifeInCalradia_Housing.Models.Properties
{
	public class PropertyLocation : Property
	{
		/// <summary>
		/// Subtracted before the size multiplier when the scene is empty.
		/// </summary>
		private const int EMPTY_REDUCTION = -500;

		[SaveableField(1)]
		public int Level = 1;
		public bool IsValid => this.LocationScene.IsValid;

		public LocationScene LocationScene = new LocationScene();

		/// <summary>
		/// A mine counts as a main property even when the base type doesn't.
		/// </summary>
		public override bool IsMainProperty => base.IsMainProperty || LocationType == EnumLocationType.Mine;

		public override bool IsSalable => LocationType == EnumLocationType.House || LocationType == EnumLocationType.Tavern;

		public override bool CanDisplayBoxVisibilityButton => IsSalable || LocationType == EnumLocationType.Area;

		public EnumLocationType LocationType = EnumLocationType.None;

		/// <summary>
		/// Live passage entities, one per (location id, passage number) pair.
		/// </summary>
		public List<GameEntityPassage> EntityPassages { get; private set; } = new List<GameEntityPassage>();
		/// <summary>
		/// Plain passage pairs; CreateAllPassageData rebuilds them from the active entities only.
		/// </summary>
		public List<PassageData> PassageDatas { get; private set; } = new List<PassageData>();

		public struct PassageData
		{
			public string LocationStringId;
			public string PassageNumber;

			public PassageData(string locationStringId, string passageNumber)
			{
				LocationStringId = locationStringId;
				PassageNumber = passageNumber;
			}
		}

		public PropertyLocation(Location location, SettlementHousing settlementHousing, PropertyHandler propertyHandler, LocationXml locationXml) : base(location, settlementHousing, propertyHandler)
		{
			this.SetLocationData(locationXml);
		}

		public override void Initialize(Location location, SettlementHousing settlementHousing, PropertyHandler propertyHandler)
		{
			base.Initialize(location, settlementHousing, propertyHandler);
			if (this.PassageDatas == null) this.PassageDatas = new List<PassageData>();
			if (this.EntityPassages == null) this.EntityPassages = new List<GameEntityPassage>();
		}

		/// <summary>
		/// Unknown types fall back to a plain PropertyLocation.
		/// </summary>
		public static PropertyLocation GetPropertyLocationByType(Location location, SettlementHousing settlementHousing, PropertyHandler propertyHandler, LocationXml locationXml)
		{
			return locationXml.Type switch
			{
				(int)EnumLocationType.House => new PropertyHouse(location, settlementHousing, propertyHandler, locationXml),
				(int)EnumLocationType.Tavern => new PropertyTavern(location, settlementHousing, propertyHandler, locationXml),
				(int)EnumLocationType.Mine => new PropertyMine(location, settlementHousing, propertyHandler, locationXml),
				_ => new PropertyLocation(location, settlementHousing, propertyHandler, locationXml),
			};
		}

		public override List<BuildMenuButtonVM> GetBannerButtons(Action<BuildMenuButtonVM.BuildMenuButtonActionData, bool> onBtnCliked)
		{
			if (this.LocationType == EnumLocationType.Mine)
			{
				BuildMenuButtonVM buyPass = new BuildMenuButtonVM(new TextObject("{=p2LEZgHd}Buy entrance").ToString(), new BuildMenuButtonVM.BuildMenuButtonActionData(BuildAction.BuyAccess), onBtnCliked);
				buyPass.SetSprite("MapBar\\mapbar_icon3");
				return new List<BuildMenuButtonVM>() { buyPass };
			}
			return base.GetBannerButtons(onBtnCliked);
		}

		public override TextObject GetTypeName()
		{
			return this.LocationType switch
			{
				EnumLocationType.House => TextHelper.HouseText,
				EnumLocationType.Tavern => TextHelper.TavernText,
				EnumLocationType.Mine => TextHelper.MineText,
				_ => TextObject.Empty,
			};
		}
		public override string GetIconSpriteName(bool useState)
		{
			string iconDamageName = this.GetDamagedIconSpriteName();
			// With useState, a damaged icon takes priority over the type icon.
			if (useState && iconDamageName != string.Empty) return iconDamageName;
			return this.LocationType switch
			{
				EnumLocationType.House => "General\\Mission\\house",
				EnumLocationType.Tavern => "General\\Mission\\tavern",
				EnumLocationType.Mine => "General\\Icons\\Production\\iron",
				_ => string.Empty,
			};
		}

		public void SetLocationData(LocationXml locationXml)
		{
			LocationScene = locationXml.LocationScene;
			LocationType = (EnumLocationType)locationXml.Type;
			// Whether a lord sells the property comes from the scene data.
			base.SetIsLordProperty(LocationScene.IsSaleByLord);
		}

		public void AddPassageData(string locationStringId, string passageNumber)
		{
			// Each (location, number) pair appears once; a repeat replaces the entry. Sorting
			// compares the numbers as strings, so "10" sorts before "2".
			var index = PassageDatas.FindIndex(p => p.LocationStringId == locationStringId && p.PassageNumber == passageNumber);
			if (index == -1)
			{
				PassageDatas.Add(new PassageData(locationStringId, passageNumber));
			}
			else
			{
				PassageDatas[index] = new PassageData(locationStringId, passageNumber);
			}
			PassageDatas.Sort((x, y) => x.PassageNumber.CompareTo(y.PassageNumber));
		}

		public void AddDynamicPassage(GameEntityPassage passage, bool regenerateAllPassageData = false)
		{
			// Same de-duplication as AddPassageData, but for the entities; an existing entry is
			// replaced by the new instance.
			var entityPassageDataIndex = EntityPassages.FindIndex(p => p.LocationStringId == passage.LocationStringId && p.PassageNumber == passage.PassageNumber);
			if (entityPassageDataIndex == -1)
			{
				EntityPassages.Add(passage);
			}
			else
			{
				EntityPassages[entityPassageDataIndex] = passage;
			}
			EntityPassages.Sort((x, y) => x.PassageNumber.CompareTo(y.PassageNumber));
			if (regenerateAllPassageData)
			{
				this.CreateAllPassageData();
			}
		}

		public void RemoveDynamicPassage(GameEntityPassage entityPassage)
		{
			// The data entry is matched by its id pair, the entity by reference.
			var entityPassageDataIndex = PassageDatas.FindIndex(p => p.LocationStringId == entityPassage.LocationStringId && p.PassageNumber == entityPassage.PassageNumber);
			if (entityPassageDataIndex != -1)
			{
				PassageDatas.RemoveAt(entityPassageDataIndex);
			}
			EntityPassages.Remove(entityPassage);
		}

		private void CreateAllPassageData()
		{
			PassageDatas.Clear();
			foreach (GameEntityPassage entityPassage in EntityPassages)
			{
				if (entityPassage.Active)
				{
					PassageDatas.Add(new PassageData(entityPassage.LocationStringId, entityPassage.PassageNumber));
				}
			}
			PassageDatas.Sort((x, y) => x.PassageNumber.CompareTo(y.PassageNumber));
		}

		public override Vec3 GetPositionForEscort()
		{
			// Returns Vec3.Invalid, so no escort position is given here.
			return Vec3.Invalid;
		}

		public int GetUpgradeTime()
		{
			// Example: level 2 with a multiplier of 3 gives a cooldown of 9 ticks.
			return (Level + 1) * Settings.RenovationCooldownMultiplier;
		}

		public void Upgrade()
        {
			// Damaged and Raided are cleared as soon as a renovation starts, not when it finishes.
			Cooldown = this.GetUpgradeTime();
			if (!IsUpgrade)
			{
				AddState(EnumState.Upgrade);
			}
			RemoveState(EnumState.Damaged);
			RemoveState(EnumState.Raided);
			OnStateChange();
		}

		public double GetLocationSizeMultiplier()
		{
			// Large and any unrecognised size use the large multiplier.
			return this.LocationScene.Size switch
			{
				(int)EnumSize.Small => Settings.HousingSmallPriceMultiplier,
				(int)EnumSize.Medium => Settings.HousingMediumPriceMultiplier,
				(int)EnumSize.Palace => Settings.HousingPalacePriceMultiplier,
				_ => Settings.HousingLargePriceMultiplier,
			};
		}

		private int GetLocationPrice()
		{
			return LocationType switch
			{
				EnumLocationType.House => Settings.HousePrice,
				EnumLocationType.Tavern => Settings.TavernePrice,
				_ => 0,
			};
		}

		public override int GetBasePrice()
		{
			// Example: base 1000, level price 1527, non-empty scene, multiplier 1.5, tier 2 gives
			// floor(2527 × 1.5) = 3790, then × 2 = 7580.
			return (int)Math.Floor((float)(base.GetBasePrice() + this.GetPriceWithLevel() + (LocationScene.IsEmpty ? EMPTY_REDUCTION : 0)) * this.GetLocationSizeMultiplier()) * LocationScene.Tier;
		}

		public int GetLevelPrice(int level = 0)
		{
			// A level of 0 means the current level. The sum runs over i from 1 to level − 1 of
			// price/(i+1) with integer division. Example: price 1000 at level 3 gives 500 + 333 =
			// 833.
			level = level == 0 ? this.Level : level;
			var levelPrice = 0;
			for (int i = 1; i < level; i++)
			{
				levelPrice += this.GetLocationPrice() / (i + 1);
			}
			return levelPrice;
		}

		public int GetPriceWithLevel()
		{
			// Types other than house and tavern have a price of 0, which zeroes the whole sum.
			// Example: price 1000 at Level 3 gives 1000 + 0/1 + 500/2 + 833/3 = 1527.
			var postLevelPrice = this.GetLocationPrice();
			for (int i = 1; i <= this.Level; i++)
			{
				postLevelPrice += this.GetLevelPrice(i) / i;
			}
			return postLevelPrice;
		}

		public TextObject GetSizeText()
		{
			return this.LocationScene.Size switch
			{
				(int)EnumSize.Palace => GameTexts.FindText("w_palace"),
				(int)EnumSize.Large => GameTexts.FindText("w_large"),
				(int)EnumSize.Medium => GameTexts.FindText("w_medium"),
				_ => GameTexts.FindText("w_small"),
			};
		}

		public override bool HasApplyDailyCooldown()
		{
			// Only counts down when the base reports no cooldown. It returns true for every
			// upgrading day, including the one where the level rises and the Upgrade state is
			// removed.
			bool hasCooldown = base.HasApplyDailyCooldown();
			if (!hasCooldown && this.IsUpgrade)
			{
				this.Cooldown--;
				hasCooldown = true;
				if (this.Cooldown <= 0)
				{
					Level++;
					TextObject dialog = GameTexts.FindText("infos_renovation_done");
					dialog.SetTextVariable("PROPERTY_NAME", Name);
					dialog.SetTextVariable("SETTLEMENT_NAME", GetSettlementName());
					TextHelper.DisplayQuickInformation(dialog, "", TextHelper.MESSAGE_TIME_MS);
					RemoveState(EnumState.Upgrade);
					OnStateChange();
				}
			}
			return hasCooldown;
		}
	}
}
