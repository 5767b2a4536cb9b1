// Stand-in for the game (TaleWorlds.*, SandBox.*), not the game: InventoryManager (records the screen the module opens; buying on an open trade screen).
using System;
using TaleWorlds.CampaignSystem.GameState;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.Localization;

namespace TaleWorlds.CampaignSystem.Inventory;

public partial class InventoryManager
{
    private InventoryMode _currentMode;

    public static InventoryManager Instance { get; set; } = new InventoryManager();

    public InventoryMode CurrentMode => _currentMode;
    public bool IsScreenOpen { get; private set; }
    public bool IsTrade { get; private set; }
    public ItemRoster OpenedRoster { get; private set; }
    public TextObject OpenedRosterName { get; private set; }
    public SettlementComponent OpenedTrader { get; private set; }
    public Action OpenedDoneLogic { get; private set; }
    public InventoryState OpenedState { get; private set; }

    public static void OpenScreenAsReceiveItems(ItemRoster items, TextObject leftRosterName, Action doneLogicDelegate = null) =>
        Instance.Open(items, leftRosterName, null, false, doneLogicDelegate);

    public static void OpenScreenAsTrade(ItemRoster leftRoster, SettlementComponent settlementComponent) =>
        Instance.Open(leftRoster, null, settlementComponent, true, null);

    private void Open(ItemRoster roster, TextObject name, SettlementComponent trader, bool isTrade, Action doneLogic)
    {
        _currentMode = isTrade ? InventoryMode.Trade : InventoryMode.Default;
        OpenedRoster = roster;
        OpenedRosterName = name;
        OpenedTrader = trader;
        IsTrade = isTrade;
        OpenedDoneLogic = doneLogic;
        IsScreenOpen = true;
        OpenedState = new InventoryState();
        OpenedState.InitializeLogic();
    }

    // Host side: the player buys items on the open trade screen: they leave the trader's roster for the main party's
    // and their value goes from the main hero to the settlement. False when the trader lacks them or the hero the gold.
    public bool Buy(ItemObject item, int count = 1)
    {
        int index = OpenedRoster?.FindIndexOfItem(item) ?? -1, price = item.Value * count;
        if (!IsScreenOpen || !IsTrade || index < 0 || OpenedRoster[index].Amount < count || Hero.MainHero.Gold < price)
            return false;
        OpenedRoster.AddToCounts(item, -count);
        MobileParty.MainParty.ItemRoster.AddToCounts(item, count);
        Hero.MainHero.Gold -= price;
        OpenedTrader.Gold += price;
        return true;
    }

    public void CloseScreen()
    {
        if (!IsScreenOpen)
        {
            return;
        }
        IsScreenOpen = false;
        OpenedState = null;
        Action done = OpenedDoneLogic;
        OpenedDoneLogic = null;
        done?.Invoke();
    }
}
