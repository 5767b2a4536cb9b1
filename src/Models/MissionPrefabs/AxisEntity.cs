/*
 * Collects a scene object's handle child entities so each one can be looked up by its EnumAxis
 * value. When the mission object initializes, it rebuilds DictAxis from scratch. It does this by
 * walking every EnumAxis value, turning it into a lowercase child name, and taking the first child
 * with that name. A value whose child is absent gets no entry, so callers cannot assume all nine
 * keys exist.
 */
using System;
using System.Collections.Generic;
using LifeInCalradia_Housing.Helpers;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.MountAndBlade;

namespace LifeInCalradia_Housing.Models.MissionPrefabs
{
    public class AxisEntity : MissionObject
    {
        public enum EnumAxis
        {
            NONE,
            X,
            Y,
            Z,
            X_Y,
            X_Z,
            Y_Z,
            R_X_Y,
            R_X_Z,
            R_Y_Z
        }

        public GameEntity CurrentEntity;
        public EnumAxis CurrentAxis = EnumAxis.NONE;

        public Dictionary<EnumAxis, GameEntity> DictAxis = new Dictionary<EnumAxis, GameEntity>();

        public AxisEntity() {
         
        }


        protected override void OnInit()
        {
            base.OnInit();

            // Recreated here so that a second initialization starts empty and Add cannot hit keys
            // left from an earlier run.
            DictAxis = new Dictionary<EnumAxis, GameEntity>();

            InitGameEntityAxis();
        }

        private string GetChildNameByEnumAxis(EnumAxis axis)
        {

            switch (axis)
            {
                case EnumAxis.X:
                    return "x";
                case EnumAxis.Y:
                    return "y";
                case EnumAxis.Z:
                    return "z";
                case EnumAxis.X_Y:
                    return "x_y";
                case EnumAxis.X_Z:
                    return "x_z";
                case EnumAxis.Y_Z:
                    return "y_z";
                case EnumAxis.R_X_Y:
                    return "r_x_y";
                case EnumAxis.R_X_Z:
                    return "r_x_z";
                case EnumAxis.R_Y_Z:
                    return "r_y_z";
                default:
                    // NONE lands here, and the empty result tells InitGameEntityAxis to skip it.
                    return string.Empty;
            }
        }
        private void InitGameEntityAxis()
        {
            IEnumerable<GameEntity> childs = GameEntity.GetChildren();
            foreach (EnumAxis enumAxis in Enum.GetValues(typeof(EnumAxis)))
            {
                string childName = GetChildNameByEnumAxis(enumAxis);

                if (childName == string.Empty) continue;

                // A missing child leaves that axis out of DictAxis rather than failing.
                GameEntity entityAxis = GlobalHelper.GetFirstChildByName(childName, childs);
                if (!(entityAxis == null))
                {
                    // Assigns rather than combines, so any other flags the child had are replaced.
                    entityAxis.EntityFlags = EntityFlags.Dynamic;
                    DictAxis.Add(enumAxis, entityAxis);
                }
            }
        }
    }
}
