/*
 * Tracks one recipe crafted as a batch: how many, what state it is in, and how many seconds are
 * left. Changing the count resets the time left to count times the recipe's crafting time.
 * UpdateTimer is called repeatedly while the state is Processing; it counts that time down with a
 * mission timer and switches to Finish when the time runs out. Ingredient totals scale with the
 * count and can be added to or taken from the player's roster.
 */
using LifeInCalradia_Housing.Helpers;
using LifeInCalradia_Housing.Models.Crafting;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;

namespace LifeInCalradia_Housing.Models
{
    public class CraftItem : Recipe
    {
        public enum EnumCraftingState
        {
            None,
            Processing,
            Pause,
            Finish
        }
        public int CraftingCount;
        public EnumCraftingState State;
        public float CurrentCraftingTime;
        /// <summary>
        /// This timer is created on the first Processing update, from the time left. It is dropped
        /// on finish or whenever the state is not Processing, so a resumed item starts a new timer
        /// from the time that remained.
        /// </summary>
        MissionTimer? _missionTimer;

        public CraftItem() { }

        public CraftItem(Recipe recipe) : base(recipe) { }
        public CraftItem(CraftItem craftItem) : base(craftItem)
        {
            CraftingCount = craftItem.CraftingCount;
            State = craftItem.State;
            CurrentCraftingTime = craftItem.CurrentCraftingTime;
        }

        /// <summary>
        /// For example, a count of 3 with a crafting time of 60 gives 180 seconds.
        /// </summary>
        public void UpdateCount(int count)
        {
            CraftingCount = count;
            CurrentCraftingTime = GetTotalCraftingTime();
        }
        public void AddToCount()
        {
            CraftingCount += 1;
            CurrentCraftingTime = GetTotalCraftingTime();
        }
        public void RemoveToCount()
        {
            CraftingCount -= 1; 
            CurrentCraftingTime = GetTotalCraftingTime();
        }
        public float GetTotalCraftingTime()
        {
            return (float)(CraftingCount * CraftingTime);
        }
        public double GetCurrentCraftingTimeInHours()
        {
            // Converts seconds to hours, so 5400 seconds gives 1.5.
            return CurrentCraftingTime / 3600f;
        }
        public int GetTotalOutput()
        {
            return CraftingCount * OutputCount;
        }

        public void UpdateTimer()
        {
            if(State == EnumCraftingState.Processing)
            {
                if (_missionTimer == null) _missionTimer = new MissionTimer(CurrentCraftingTime);
                if(_missionTimer.Check(false))
                {
                    State = EnumCraftingState.Finish;
                    CurrentCraftingTime = 0;
                    _missionTimer = null;
                }
                else
                {
                    // Writing the remaining time back keeps CurrentCraftingTime current, so after
                    // a pause the rebuilt timer starts from where it stopped.
                    CurrentCraftingTime = _missionTimer.GetRemainingTimeInSeconds(false);
                }
            }
            else
            {
                _missionTimer = null;
            }
        }

        public List<(ItemObject itemObejct, int count)> GetAllIngredientObject()
        {
            // Each ingredient's per-craft count is multiplied by CraftingCount. For example, 2 per
            // craft with a count of 4 gives 8.
            return Ingredients.Select(i => (i.ItemObject, i.Count * CraftingCount)).ToList();
        }
        public void AddOrRemoveIngredientsToPlayer(bool isAdded)
        {
            foreach ((ItemObject itemObject, int count) ingredient in GetAllIngredientObject())
            {
                // A negative count takes items away, so passing false removes the ingredients from
                // the player and passing true gives them back.
                int count = isAdded ? ingredient.count : -ingredient.count;
                GlobalHelper.PlayerRosterAddToCounts(ingredient.itemObject, count, true);
            }
        }
    }
}
