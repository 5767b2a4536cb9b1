// Stand-in for the game (TaleWorlds.*, SandBox.*), not the game: campaign events (listeners kept per owner, raised by the host with Invoke).
using System;
using System.Collections.Generic;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.MapEvents;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;

namespace TaleWorlds.CampaignSystem;

public partial interface IMbEvent
{
    void AddNonSerializedListener(object owner, Action action);
}

public partial interface IMbEvent<T>
{
    void AddNonSerializedListener(object owner, Action<T> action);
}

public partial interface IMbEvent<T1, T2>
{
    void AddNonSerializedListener(object owner, Action<T1, T2> action);
}

public partial interface IMbEvent<T1, T2, T3, T4>
{
    void AddNonSerializedListener(object owner, Action<T1, T2, T3, T4> action);
}

public partial interface IMbEvent<T1, T2, T3, T4, T5, T6>
{
    void AddNonSerializedListener(object owner, Action<T1, T2, T3, T4, T5, T6> action);
}

// Host side: the listeners of one event, in the order they were added; Invoke calls them on a copy of the list.
public abstract class MbEventBase<TAction> where TAction : Delegate
{
    private readonly List<KeyValuePair<object, TAction>> _listeners = new List<KeyValuePair<object, TAction>>();

    /// <summary>
    /// The owner is stored with the listener, but nothing in this stub reads it, so an owner's
    /// listeners cannot be removed on their own; the game's events use the owner for exactly that.
    /// </summary>
    public void AddNonSerializedListener(object owner, TAction action)
    {
        if (action != null)
        {
            _listeners.Add(new KeyValuePair<object, TAction>(owner, action));
        }
    }

    public void ClearAllListeners() => _listeners.Clear();

    protected void Raise(Action<TAction> call)
    {
        foreach (KeyValuePair<object, TAction> listener in _listeners.ToArray())
        {
            call(listener.Value);
        }
    }
}

public class MbEvent : MbEventBase<Action>, IMbEvent
{
    public void Invoke() => Raise(a => a());
}

public class MbEvent<T> : MbEventBase<Action<T>>, IMbEvent<T>
{
    public void Invoke(T t) => Raise(a => a(t));
}

public class MbEvent<T1, T2> : MbEventBase<Action<T1, T2>>, IMbEvent<T1, T2>
{
    public void Invoke(T1 t1, T2 t2) => Raise(a => a(t1, t2));
}

public class MbEvent<T1, T2, T3, T4> : MbEventBase<Action<T1, T2, T3, T4>>, IMbEvent<T1, T2, T3, T4>
{
    public void Invoke(T1 t1, T2 t2, T3 t3, T4 t4) => Raise(a => a(t1, t2, t3, t4));
}

public class MbEvent<T1, T2, T3, T4, T5, T6> : MbEventBase<Action<T1, T2, T3, T4, T5, T6>>, IMbEvent<T1, T2, T3, T4, T5, T6>
{
    public void Invoke(T1 t1, T2 t2, T3 t3, T4 t4, T5 t5, T6 t6) => Raise(a => a(t1, t2, t3, t4, t5, t6));
}

public static partial class CampaignEvents
{
    public static MbEvent<CampaignGameStarter> OnSessionLaunchedEvent { get; } = new MbEvent<CampaignGameStarter>();
    public static MbEvent<MenuCallbackArgs> GameMenuOpened { get; } = new MbEvent<MenuCallbackArgs>();
    public static MbEvent BeforeMissionOpenedEvent { get; } = new MbEvent();
    public static MbEvent<Settlement, bool, Hero, Hero, Hero, ChangeOwnerOfSettlementAction.ChangeOwnerOfSettlementDetail> OnSettlementOwnerChangedEvent { get; } =
        new MbEvent<Settlement, bool, Hero, Hero, Hero, ChangeOwnerOfSettlementAction.ChangeOwnerOfSettlementDetail>();
    public static MbEvent<MobileParty, Settlement> OnSettlementLeftEvent { get; } = new MbEvent<MobileParty, Settlement>();
    public static MbEvent<Settlement, MobileParty, bool, MapEvent.BattleTypes> SiegeCompletedEvent { get; } =
        new MbEvent<Settlement, MobileParty, bool, MapEvent.BattleTypes>();
    public static MbEvent<BattleSideEnum, RaidEventComponent> RaidCompletedEvent { get; } = new MbEvent<BattleSideEnum, RaidEventComponent>();
    public static MbEvent<Hero, Hero, KillCharacterAction.KillCharacterActionDetail, bool> HeroKilledEvent { get; } =
        new MbEvent<Hero, Hero, KillCharacterAction.KillCharacterActionDetail, bool>();
    public static MbEvent DailyTickEvent { get; } = new MbEvent();
    public static MbEvent WeeklyTickEvent { get; } = new MbEvent();
}
