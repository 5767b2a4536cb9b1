/*
 * Shows a supply entity inside a feeder that grows and rises with the saved remaining count, and
 * lets the player refill it from the inventory. Fill is counted in units up to MAX_SUPPLY_COUNT,
 * and each inventory item adds SUPPLY_FACTOR units. OnInit finds the child named by
 * SupplyGameEntityStringId and records its base scale. Initialize then binds the saved consumer,
 * works out whether it is full and how many items a full refill needs, and resizes the entity. The
 * static helpers do the item-to-unit arithmetic used by both the prompt text and the refill.
 */
using LifeInCalradia_Housing.Helpers;
using LifeInCalradia_Housing.Models.DynamicGameEntities;
using System;
using System.Collections.Generic;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;
using TaleWorlds.ObjectSystem;

namespace LifeInCalradia_Housing.Models.UsablePrefabs
{
    public class Feeder : UsablePrefab
    {
        public const int MAX_SUPPLY_COUNT = 100;
        public const int SUPPLY_FACTOR = 10;
        private GameEntityConsumerSaveable _entityConsumerSaveable;
        public float HeighMax;
        public float HeighMin;
        public string SupplyItemObjectStringId = "grain";
        public string SupplyGameEntityStringId = "supply";
        public Vec3 ResizeMin = new Vec3(1, 1, 1, -1);
        private Vec3 _supplyBaseScale;
        private GameEntity _supply;
        private bool _isFull;
        private int _supplyForRefill;
        private ItemObject _supplyItemObject;
        public Feeder()
        {
            NameDisplay = new TextObject("{=PMwx00P0}Feeder").ToString();
        }
        protected override void OnInit()
        {
            base.OnInit();
            InitSypply();
        }
        public void Initialize(GameEntityConsumerSaveable entityConsumerSaveable)
        {
            _entityConsumerSaveable = entityConsumerSaveable;
            _supplyItemObject = MBObjectManager.Instance.GetObject<ItemObject>(_entityConsumerSaveable.SupplyStringId);
            // These cached values drive the prompt text and the refill check, which is why
            // OnUsePrefab recomputes them after each refill.
            _isFull = IsMaxSupplyReach(_entityConsumerSaveable.RemainingCount);
            _supplyForRefill = GetSupplyCountForRefill(_entityConsumerSaveable.RemainingCount);
            TransformSupplyGameEntity();
        }

        private void InitSypply()
        {
            GameEntity supplyGameEntity = GlobalHelper.GetSubChildByName(SupplyGameEntityStringId, GameEntity.GetChildren());
            if (supplyGameEntity != null)
            {
                _supply = supplyGameEntity;
                _supplyBaseScale = _supply.GetLocalScale();
            }
        }
        private void TransformSupplyGameEntity()
        {
            if (_supply != null && _entityConsumerSaveable != null)
            {
                // Fill is divided by MAX_SUPPLY_COUNT; at 40 the
                // scale is 40% of the way from ResizeMin to base scale.
                Vec3 supplyLerpSize = Vec3.Lerp(ResizeMin, _supplyBaseScale, _entityConsumerSaveable.RemainingCount / MAX_SUPPLY_COUNT);
                // The supply's frame is rebuilt from the feeder's global rotation and origin with
                // the interpolated scale. Its local height is then interpolated between HeighMin
                // and HeighMax by the same fill fraction.
                MatrixFrame scaleFrame = new MatrixFrame(GameEntity.GetGlobalFrame().rotation, GameEntity.GetGlobalFrame().origin);
                scaleFrame.Scale(supplyLerpSize);
                _supply.SetGlobalFrame(ref scaleFrame);

                Vec3 suuplyLerpPosition = Vec3.Lerp(new Vec3(0, 0, HeighMin, -1), new Vec3(0, 0, HeighMax, -1), _entityConsumerSaveable.RemainingCount / MAX_SUPPLY_COUNT);
                _supply.SetLocalPosition(suuplyLerpPosition);
            }
        }
        public void SetGameEntityConsumerSaveable(GameEntityConsumerSaveable consumerSaveable)
        {
            // Unlike Initialize, this only swaps the saved object; the full flag, the refill count
            // and the supply size keep their old values.
            _entityConsumerSaveable = consumerSaveable;
        }
        public override TextObject GetActionTextForStandingPoint(UsableMissionObject usableGameObject)
        {
            TextObject textObject = base.GetActionTextForStandingPoint(usableGameObject);
            // With a consumer bound, the name gains a suffix such as " (Full)" or, at 40 units, "
            // (6 <item name>)".
            textObject.SetTextVariable("OPEN", "Refill");
            if (_entityConsumerSaveable != null)
            {
                TextObject tobj;
                if (_isFull)
                {
                    tobj = new TextObject("{=}Full");
                }
                else if (_supplyItemObject != null)
                {
                    tobj = new TextObject($"{_supplyForRefill} {_supplyItemObject.Name}");
                }
                else
                {
                    tobj = new TextObject($"{_supplyForRefill}");
                }
                textObject.SetTextVariable("USABLE_NAME", $" ({tobj})");
            }
            return textObject;
        }
        public override void OnUsePrefab()
        {
            if (_entityConsumerSaveable != null)
            {
                if (!_isFull)
                {
                    // The refill takes the item named by SupplyItemObjectStringId from the
                    // player's inventory, while the prompt shows the item named by the saved
                    // consumer's SupplyStringId.
                    ItemRosterElement itemRosterElement = GlobalHelper.GetItemRosterElementInPlayerInventory(SupplyItemObjectStringId);
                    if (!itemRosterElement.IsEmpty)
                    {
                        // Worked case: at 40 units with 8 items held, 40 + 80 reaches 100, so only
                        // floor(60 / 10) = 6 items are taken. With 3 items held, 40 + 30 stays
                        // below 100, so all 3 are taken.
                        int foodToRemove = GetSupplyCountToRemove(_entityConsumerSaveable.RemainingCount, itemRosterElement.Amount);
                        _entityConsumerSaveable.AddSupply(foodToRemove);
                        _isFull = IsMaxSupplyReach(_entityConsumerSaveable.RemainingCount);
                        _supplyForRefill = GetSupplyCountForRefill(_entityConsumerSaveable.RemainingCount);
                        TransformSupplyGameEntity();
                        // The count passed is negative, so the items just added as supply come out
                        // of the player's roster.
                        GlobalHelper.PlayerRosterAddToCounts(itemRosterElement.EquipmentElement, -foodToRemove);
                    }
                }
                if (_isFull)
                {
                    TextObject textObject = new TextObject("{=lBjznzR6}{NAME} is full.");
                    textObject.SetTextVariable("NAME", NameDisplay);
                    TextHelper.DisplayMessage(textObject.ToString());
                }
            }
            StopUsingPrefab();
        }

        public List<GameEntity> GetTargetPoints()
        {
            List<GameEntity> gameEntities = new List<GameEntity>();
            GlobalHelper.GetAllStandingPoint(GameEntity.GetChildren(),ref gameEntities);
            return gameEntities;
        }

        public static bool IsMaxSupplyReach(float remainingCount, int supplyCount = 1)
        {
            if (supplyCount == 0) supplyCount = 1;
            // Full means one more item would reach the cap, so 90 units already counts as full and
            // 89 does not. A count of zero is treated as one item.
            return remainingCount + (supplyCount * SUPPLY_FACTOR) >= MAX_SUPPLY_COUNT;
        }
        public static int GetSupplyCountToRemove(float remainingCount, int supplyCount = 0)
        {
            return IsMaxSupplyReach(remainingCount, supplyCount) ? (int)Math.Floor((MAX_SUPPLY_COUNT - remainingCount) / SUPPLY_FACTOR) : supplyCount;
        }
        public static int GetSupplyCountForRefill(float remainingCount)
        {
            // Items needed to top up, rounded down: 40 units gives floor(60 / 10) = 6, and 95
            // gives 0.
            return (int)Math.Floor((MAX_SUPPLY_COUNT - remainingCount) / SUPPLY_FACTOR);
        }
        public static int GetSupplyCount(float remainingCount)
        {
            // Whole items' worth of supply held: 45 units gives 4.
            return (int)Math.Floor(remainingCount / SUPPLY_FACTOR);
        }
    }
}
