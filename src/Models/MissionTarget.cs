/*
 * A scene script component that marks a point where animals or employees go, holding its type and
 * world frame. The frame is read on init and again by UpdateTargetPoint. Occupancy is a single
 * flag: AddAgent sets it, and RemoveAgent clears it for unrestricted types, while restricted types
 * such as shelters stay taken until a forced removal.
 */
using TaleWorlds.Library;
using TaleWorlds.Engine;

namespace LifeInCalradia_Housing.Models
{
    public class MissionTarget : ScriptComponentBehavior
    {
        public enum EnumTargetType
        {
            None = 0,
            AnimalShelter = 1,
            AnimalEat = 2,
            AnimalTraining = 3,
            HorseTrainerShelter = 4,
            HorseTrainer = 5,
            Stockbreeder = 6,
            CheckPoint = 7,
            Builder = 8
        }
        public MatrixFrame Frame = new MatrixFrame();
        public EnumTargetType TargetType = EnumTargetType.None;
        bool _hasAgent = false;
        /// <summary>
        /// Set when the frame is re-read while an agent holds the target; nothing in this class
        /// clears it.
        /// </summary>
        public bool IsUpdate = false;
        public bool IsAnimalTarget => IsTargetAnimal(TargetType);
        public bool IsEmployeeTarget => IsTargetEmployee(TargetType);
        public bool IsCheckPoint => TargetType == EnumTargetType.CheckPoint;

        protected override void OnInit()
        {
            base.OnInit();
            // GetGlobalFrame gives the entity's world frame, so Frame is in scene coordinates.
            Frame = GameEntity.GetGlobalFrame();
        }
        public static bool IsTargetAnimal(EnumTargetType targetType)
        {
            switch(targetType)    
            {
                case EnumTargetType.AnimalShelter:
                case EnumTargetType.AnimalEat:
                case EnumTargetType.AnimalTraining:
                    return true;
            }
            return false;
        }
        public static bool IsTargetEmployee(EnumTargetType targetType)
        {
            switch (targetType)
            {
                case EnumTargetType.HorseTrainerShelter:
                case EnumTargetType.HorseTrainer:
                case EnumTargetType.Stockbreeder:
                    return true;
            }
            return false;
        }
        /// <summary>
        /// For these four types RemoveAgent keeps the occupant unless forceToRemove is set.
        /// </summary>
        public static bool IsRestrictTargetType(EnumTargetType targetType)
        {
            switch(targetType) 
            {
                case EnumTargetType.AnimalShelter:
                case EnumTargetType.AnimalTraining:
                case EnumTargetType.Stockbreeder:
                case EnumTargetType.HorseTrainerShelter:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Only the two shelter types count as spawn points; AnimalEat and HorseTrainer do not.
        /// </summary>
        public static bool IsSpawnTargetType(EnumTargetType targetType)
        {
            switch (targetType)
            {
                case EnumTargetType.AnimalShelter:
                case EnumTargetType.HorseTrainerShelter:
                    return true;
            }
            return false;
        }

        public void UpdateTargetPoint()
        {
            Frame = GameEntity.GetGlobalFrame();
            if(_hasAgent)
            {
                IsUpdate = true;
            }
        }
        public bool HasTargetPoint(GameEntity gameEntity)
        {
            return GameEntity == gameEntity;
        }
        public bool HasPosition(MatrixFrame matrixFrame)
        {
            return Frame == matrixFrame;
        }
        public bool HasAgent()
        {
            return _hasAgent;
        }
        public void AddAgent()
        {
            _hasAgent = true;
        }
        public void RemoveAgent(bool forceToRemove = false)
        {
            // For example, a plain call frees an AnimalEat target, but an AnimalShelter needs
            // forceToRemove set to true.
            if(!IsRestrictTargetType(TargetType) || forceToRemove)
            {
                _hasAgent = false;
            }
        }
    }
}
