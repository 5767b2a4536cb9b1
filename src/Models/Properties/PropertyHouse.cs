/*
 * House with a tenant and a set of occupants. Heroes are saved only as string ids and resolved to
 * Hero objects in InitHeroes. Occupants and OccupantsStringId are parallel lists that every add
 * and remove keeps index-aligned. Setting or clearing the tenant toggles the Rented state.
 * Occupancy rules compare the house level, scene size, relation with the player and furniture
 * counts (prefab name matches) against thresholds that depend on whether the hero is a wanderer, a
 * notable or neither; after a mission, occupants who no longer qualify are removed and announced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.CampaignSystem.Settlements.Locations;
using TaleWorlds.SaveSystem;
using TaleWorlds.Localization;
using LifeInCalradia_Housing.Behaviors;
using LifeInCalradia_Housing.Handlers;
using LifeInCalradia_Housing.Models.Properties;
using LifeInCalradia_Housing.Models.DynamicGameEntitiesXml;
using LifeInCalradia_Housing.Helpers;
using TaleWorlds.Core;

namespace LifeInCalradia_Housing.Models.Properties
{
	public class PropertyHouse : PropertyLocation
	{
		/// <summary>
		/// Only the ids are persisted; Tenant and Occupants are rebuilt from them in InitHeroes.
		/// </summary>
		[SaveableField(1)]
		public string TenantStringId = string.Empty;
		[SaveableField(2)]
		public List<string> OccupantsStringId = new List<string>();

		public override bool CanChangeLevel => true;

		public Hero Tenant;
		/// <summary>
		/// Occupants[i] must match OccupantsStringId[i]; TryRemoveHero looks up the index in the id
		/// list and removes that same index from both lists.
		/// </summary>
		public List<Hero> Occupants = new List<Hero>();

		public PropertyHouse(Location location, SettlementHousing settlementHousing, PropertyHandler propertyHandler, LocationXml locationXml) : base(location, settlementHousing, propertyHandler, locationXml)
		{

		}

		public override void Initialize(Location location, SettlementHousing settlementHousing, PropertyHandler propertyHandler)
		{
			base.Initialize(location, settlementHousing, propertyHandler);
			if (OccupantsStringId == null) OccupantsStringId = new List<string>();
			if (Occupants == null) Occupants = new List<Hero>();
		}

		public override void InitHeroes()
		{
			base.InitHeroes();
			if (!string.IsNullOrEmpty(TenantStringId))
			{
				Hero tenant = Hero.FindFirst(h => h.StringId == TenantStringId);
				// A missing or dead tenant goes through SetTenant(null), which drops the Rented
				// state for a player-owned house without a message.
				tenant = tenant != null && !tenant.IsDead ? tenant : null;
				SetTenant(tenant);
			}
			Occupants.Clear();
			// Going backwards lets RemoveAt drop stale ids safely, and Insert(0) keeps the id
			// order. Example: ids [a, b, c] with b dead gives Occupants [a, c] and ids [a, c].
			for (int i = OccupantsStringId.Count - 1; i >= 0; i--)
			{
				string heroStringId = OccupantsStringId[i];
				Hero occupant = Hero.FindFirst(h => h.StringId == heroStringId);
				if (occupant != null && occupant.IsAlive)
				{
					Occupants.Insert(0, occupant);
				}
				else
				{
					OccupantsStringId.RemoveAt(i);
				}
			}
		}

		public override void TryRemoveHero(Hero hero)
		{
			base.TryRemoveHero(hero);
			if (TenantStringId == hero.StringId)
			{
				SetTenant(null, true);
			}
			var index = OccupantsStringId.FindIndex(o => o == hero.StringId);
			if (index != -1)
			{
				Occupants.RemoveAt(index);
				OccupantsStringId.RemoveAt(index);
			}
		}

		public void SetTenant(Hero tenant, bool displayMessage = false)
		{
			// Clearing only changes state when the player owns the house, and the message needs
			// both an existing tenant and displayMessage. Setting a tenant adds Rented regardless
			// of who owns the house.
			if (tenant == null)
			{
				if (IsPlayerOwner)
				{
					RemoveState(EnumState.Rented);
					if (Tenant != null && displayMessage)
					{
						TextObject dialog = new TextObject("{=nW3tvD4X}{HERO_NAME} had to leave {SETTLEMENT_NAME}.");
						dialog.SetTextVariable("HERO_NAME", Tenant.Name);
						dialog.SetTextVariable("SETTLEMENT_NAME", GetSettlementName());
						TextHelper.DisplayMessage(dialog.ToString(), false);
					}
				}
			}
			else
			{
				AddState(EnumState.Rented);
			}
			// The id is stored alongside the hero so the tenant survives save and load.
			Tenant = tenant;
			TenantStringId = tenant == null ? string.Empty : tenant.StringId;
		}

		public Hero FindOccupant(string heroStringId)
		{
			return Occupants.Find(o => o.StringId == heroStringId);
		}

		public void AddOrRemoveOccupant(Hero hero)
		{
			// Toggles membership: an absent hero is added to both lists, a present one is removed
			// at the same index from both.
			var index = Occupants.FindIndex(h => h.StringId == hero.StringId);
			bool shouldAdd = index == -1;
			if (shouldAdd)
			{
				Occupants.Add(hero);
				OccupantsStringId.Add(hero.StringId);
			}
			else
			{
				Occupants.RemoveAt(index);
				OccupantsStringId.RemoveAt(index);
			}
		}

		public override List<string> OnClearProperty()
		{
			// The tenant message is shown first, then one message per occupant, and only then are
			// both occupant lists reset.
			SetTenant(null, true);
			if (Occupants != null && Occupants.Count > 0)
			{
				foreach (Hero occupant in Occupants)
				{
					TextObject dialog = new TextObject("{=nW3tvD4X}{HERO_NAME} had to leave {SETTLEMENT_NAME}.");
					dialog.SetTextVariable("HERO_NAME", occupant.Name);
					dialog.SetTextVariable("SETTLEMENT_NAME", GetSettlementName());
					TextHelper.DisplayMessage(dialog.ToString(), false);
				}
			}
			Occupants = new List<Hero>();
			OccupantsStringId = new List<string>();
			return base.OnClearProperty();
		}

		private int GetPrefabCountByStringIdContains(string prefabStringId)
		{
			// Substring match on the prefab name, so any prefab whose name contains the
			// requirement name (e.g. "bed") is counted.
			return this.GameEntitySaveables.FindAll(g => g.Prefab.Contains(prefabStringId)).Count;
		}

		/// <summary>
		/// The lowercase member names double as prefab substrings and as text ids ("w_" + name).
		/// </summary>
		internal enum EnumHeroRequirement
		{
			Level,
			Size,
			Relation,
			Bed,
			Table,
			Chair,
			Stove,
			Decoration
		}

		/// <summary>
		/// Thresholds to rent, rising from wanderer to notable to any other hero. Example: a
		/// notable needs level 2, size 1, relation 2, 4 beds, 1 table, 4 chairs, 1 stove and 2
		/// decorations.
		/// </summary>
		private int GetRentedRequirementCountByHero(Hero hero, EnumHeroRequirement requirement)
		{
			return requirement switch
			{
				EnumHeroRequirement.Level => hero.IsWanderer ? 1 : hero.IsNotable ? 2 : 3,
				EnumHeroRequirement.Size => hero.IsWanderer ? 0 : hero.IsNotable ? 1 : 2,
				EnumHeroRequirement.Relation => hero.IsWanderer ? 0 : hero.IsNotable ? 2 : 5,
				EnumHeroRequirement.Bed => hero.IsWanderer ? 1 : hero.IsNotable ? 4 : 8,
				EnumHeroRequirement.Table => (hero.IsWanderer || hero.IsNotable) ? 1 : 2,
				EnumHeroRequirement.Chair => hero.IsWanderer ? 2 : hero.IsNotable ? 4 : 8,
				EnumHeroRequirement.Stove => (hero.IsWanderer || hero.IsNotable) ? 1 : 2,
				EnumHeroRequirement.Decoration => hero.IsWanderer ? 1 : hero.IsNotable ? 2 : 5,
				_ => 0,
			};
		}

		/// <summary>
		/// Moving in keeps the same level, size and relation thresholds but asks for only one of
		/// each furniture kind and no decoration.
		/// </summary>
		private int GetAddOcccupantRequirementCountByHero(Hero hero, EnumHeroRequirement requirement)
		{
			return requirement switch
			{
				EnumHeroRequirement.Level => hero.IsWanderer ? 1 : hero.IsNotable ? 2 : 3,
				EnumHeroRequirement.Size => hero.IsWanderer ? 0 : hero.IsNotable ? 1 : 2,
				EnumHeroRequirement.Relation => hero.IsWanderer ? 0 : hero.IsNotable ? 2 : 5,
				EnumHeroRequirement.Bed => 1,
				EnumHeroRequirement.Table => 1,
				EnumHeroRequirement.Chair => 1,
				EnumHeroRequirement.Stove => 1,
				EnumHeroRequirement.Decoration => 0,
				_ => 0,
			};
		}

		/// <summary>
		/// Level, size and relation come from the house and the hero; every other requirement
		/// counts matching prefabs.
		/// </summary>
		private int GetRequirementCount(Hero hero, EnumHeroRequirement requirement, string requirementName)
		{
			return requirement switch
			{
				EnumHeroRequirement.Level => Level,
				EnumHeroRequirement.Size => this.LocationScene.Size,
				EnumHeroRequirement.Relation => (int)hero.GetRelationWithPlayer(),
				_ => this.GetPrefabCountByStringIdContains(requirementName),
			};
		}

		/// <summary>
		/// Builds one "# have/need name" line per requirement. Example: level 1 against a need of 2
		/// prints "# 1/2" and marks the house as not furnished.
		/// </summary>
		public TextObject GetRequirementExplanation(Hero hero, bool isForRented = false)
		{
			bool isFurnished = true;
			TextObject requirementTexts = new TextObject("{=8I0BAA2J}Requirement for {HERO_NAME}\n{DETAILS}");
			requirementTexts.SetTextVariable("HERO_NAME", hero.Name);
			string details = string.Empty;
			foreach (EnumHeroRequirement requirement in Enum.GetValues(typeof(EnumHeroRequirement)))
			{
				string requirementName = requirement.ToString().ToLower();
				int requirementCount = isForRented ? this.GetRentedRequirementCountByHero(hero, requirement) : this.GetAddOcccupantRequirementCountByHero(hero, requirement);
				int haveCount = this.GetRequirementCount(hero, requirement, requirementName);
				details += $"\t # {haveCount}/{requirementCount} {GameTexts.FindText("w_" + requirementName)}\n";
				if (haveCount < requirementCount) isFurnished = false;
			}
			requirementTexts.SetTextVariable("DETAILS", details);
			// Returning TextObject.Empty means every requirement is met; CheckOccupantRequierd
			// tests for exactly that reference.
			if (isFurnished) requirementTexts = TextObject.Empty;
			return requirementTexts;
		}

		private void CheckOccupantRequierd()
		{
			// Failing occupants are collected first because AddOrRemoveOccupant removes from
			// Occupants, which can't change while it is being enumerated.
			List<Hero> heroesToRemove = new List<Hero>();
			foreach (Hero occupant in this.Occupants)
			{
				TextObject requirementExplanation = this.GetRequirementExplanation(occupant, false);
				if (requirementExplanation != TextObject.Empty)
				{
					heroesToRemove.Add(occupant);
				}
			}
			foreach (Hero occupant in heroesToRemove)
			{
				// The hero is present, so this call removes them from both lists; HousingBehavior
				// is told as well.
				this.AddOrRemoveOccupant(occupant);
				HousingBehavior.Instance.RemoveOccupant(occupant.StringId);
				TextObject dialog = new TextObject("{=GQP6Cjg4}{HERO_NAME} has leave {PROPERTY_NAME} due to lack of furniture.");
				dialog.SetTextVariable("HERO_NAME", occupant.Name);
				dialog.SetTextVariable("PROPERTY_NAME", Name);
				TextHelper.DisplayMessage(dialog.ToString(), false);
			}
		}

		public override void OnEndMission()
		{
			base.OnEndMission();
			// Runs after the base end-of-mission step, once furniture placed during the mission is
			// reflected in GameEntitySaveables.
			this.CheckOccupantRequierd();
		}
	}
}
