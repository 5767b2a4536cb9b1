/*
 * Runs a crafting queue for one workbench and collects what it produces. The entry at index 0 of
 * CraftingList becomes the current craft when started; its ingredients are taken only at that
 * moment and given back if it is cancelled. OnTick advances the current item's timer. Once the
 * item reports Finish, OnTick moves it into CraftingFinishList, pops it and starts the next entry.
 * OnProcessingUpdate reports the processing flag after toggles, pauses and cancellations.
 */
using LifeInCalradia_Housing.Helpers;
using LifeInCalradia_Housing.Models;
using LifeInCalradia_Housing.Models.Crafting;
using LifeInCalradia_Housing.ViewModels.CraftingVMs;
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.Library;
using static LifeInCalradia_Housing.Models.Crafting.Recipe;

namespace LifeInCalradia_Housing.Handlers;
public class CraftingHandler
{
    public event Action<bool> OnProcessingUpdate;

    public EnumWorkbenchType WorkbenchType;
    public MBBindingList<CraftingItemBaseVM> CraftingList = [];
    public MBBindingList<CraftingItemBaseVM> CraftingFinishList = [];

    private CraftingItemBaseVM _currentCraft;
    /// <summary>
    /// False while paused, so a paused craft still holds the head of the queue.
    /// </summary>
    public bool IsProcessing => (_currentCraft != null && _currentCraft.CraftingItem.State == CraftItem.EnumCraftingState.Processing);

    public MenuHandler.MenuSelectType GetMenuSelectType()
    {
        switch (WorkbenchType)
        {
            case EnumWorkbenchType.Cook:
                return MenuHandler.MenuSelectType.CraftingCook;
            case EnumWorkbenchType.WorkbenchWood:
                return MenuHandler.MenuSelectType.CraftingWorkbenchWood;
            case EnumWorkbenchType.Forge:
                return MenuHandler.MenuSelectType.CraftingForge;
        }
        // Any other workbench type falls back to the Prefab menu.
        return MenuHandler.MenuSelectType.Prefab;
    }

    public void ToggleStart()
    {
        // When StartCrafting finds nothing to start, it raises the event itself, so listeners
        // receive it twice.
        if (IsProcessing)
            PauseCrafting();
        else
            StartCrafting();

        OnProcessingUpdate?.Invoke(IsProcessing);
    }
    public void StartCrafting()
    {
        // A paused current craft resumes without its ingredients being taken a second time.
        if (_currentCraft == null && CraftingList.Count > 0)
        {
            _currentCraft = CraftingList[0];
            _currentCraft.CraftingItem.AddOrRemoveIngredientsToPlayer(false);
        }
        if (_currentCraft != null)
            _currentCraft.CraftingItem.State = CraftItem.EnumCraftingState.Processing;
        else
            OnProcessingUpdate?.Invoke(IsProcessing);
    }
    public void PauseCrafting()
    {
        if (_currentCraft != null)
        {
            _currentCraft.CraftingItem.State = CraftItem.EnumCraftingState.Pause;
            OnProcessingUpdate?.Invoke(IsProcessing);
        }
    }
    public void CancelCrafting(CraftItem craftItem)
    {
        // A processing or paused item is treated as the head at index 0, which is removed and
        // refunded.
        if ((craftItem.State == CraftItem.EnumCraftingState.Processing || craftItem.State == CraftItem.EnumCraftingState.Pause) && _currentCraft != null)
        {
            _currentCraft.CraftingItem.AddOrRemoveIngredientsToPlayer(true);

            CraftingList.RemoveAt(0);
            _currentCraft = null;
        }
        else
        {
            // Otherwise the queued entry holding this exact item is removed, never the running head
            // with the same item id.
            int index = CraftingList.FindIndex(c => c.CraftingItem == craftItem);
            if (index != -1)
            {
                CraftingList.RemoveAt(index);
            }
        }
        OnProcessingUpdate?.Invoke(IsProcessing);
    }

    public void OnTick(float dt)
    {
        _currentCraft?.CraftingItem.UpdateTimer();

        if (IsProcessing)
        {
            _currentCraft?.UpdateView();
        }

        if (_currentCraft != null && _currentCraft.CraftingItem.State == CraftItem.EnumCraftingState.Finish)
        {
            AddToFinisList(_currentCraft);

            _currentCraft = null;
            CraftingList.RemoveAt(0);

            // Chains to the next queued entry at once, without another ToggleStart.
            StartCrafting();
        }
    }
    public void AddToFinisList(CraftingItemBaseVM itemBaseVM)
    {
        // Merges by item id: with 2 of an item waiting, a craft yielding 3 raises that entry to 5
        // and the new view model is dropped.
        int index = CraftingFinishList.FindIndex(c => c.CraftingItem.ItemStringId == itemBaseVM.CraftingItem.ItemStringId);
        if (index == -1)
        {
            CraftingFinishList.Add(itemBaseVM);
        }
        else
        {
            CraftingItemBaseVM baseVM = CraftingFinishList[index];
            baseVM.TotalOutputCount += itemBaseVM.TotalOutputCount;
        }
    }
    public void TakeAllFinish()
    {
        foreach (CraftingItemBaseVM craftItemBaseVM in CraftingFinishList)
        {
            GlobalHelper.PlayerRosterAddToCounts(craftItemBaseVM.CraftingItem.ItemObject, craftItemBaseVM.TotalOutputCount, false);
        }
        CraftingFinishList.Clear();
    }
    public void ClearAll()
    {
        CraftingFinishList.Clear();
        CraftingList.Clear();
        _currentCraft = null;
    }

    /// <summary>
    /// Queued entries are not refunded because their ingredients are taken only when they become
    /// current.
    /// </summary>
    public void OnEndMision()
    {
        List<(ItemObject, int)> itemToReAdd = CraftingFinishList.Select(c => (c.CraftingItem.ItemObject, c.TotalOutputCount)).ToList();
        if (_currentCraft != null)
        {
            itemToReAdd.AddRange(_currentCraft.CraftingItem.GetAllIngredientObject());
        }
        foreach ((ItemObject itemObject, int count) in itemToReAdd)
        {
            GlobalHelper.PlayerRosterAddToCounts(itemObject, count, false);
        }

        ClearAll();
    }
}
