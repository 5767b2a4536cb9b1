/*
 * Shows a tinted, translucent plane around an entity being moved, marking the plane a transform
 * works in. OnInit gives each of the three plane entries in the inherited DictAxis its own copy of
 * a shared material plus a colour, then applies the alpha state. SetCurrentAxis maps any axis or
 * rotation mode to one plane, hides every plane and shows only that one. UpdateAlpha follows the
 * transform menu's axis toggle. UpdateRotationZ turns the shown plane to match the agent's
 * heading.
 */
namespace LifeInCalradia_Housing.Models.MissionPrefabs
{
    using LifeInCalradia_Housing.Handlers;
    using TaleWorlds.Engine;

    public class AxisPlan : AxisEntity
    {
        public AxisPlan()
        {
        }

        protected override void OnInit()
        {
            base.OnInit();
            InitMaterial();
            UpdateAlpha();
        }

        private void InitMaterial()
        {
            foreach (var axis in DictAxis)
            {
                // Each plane gets a fresh copy, so the planes never share one material instance.
                // If the resource is absent, that plane keeps its own material and gets no colour.
                Material material = Material.GetFromResource("light_radius_visualizer")?.CreateCopy();
                if (material is null) continue;
                uint color;
                switch (axis.Key)
                {
                    case EnumAxis.X_Y:
                        color = 167772415; // BLUE
                        break;
                    case EnumAxis.X_Z:
                        color = 167798784; // GREEN
                        break;
                    case EnumAxis.Y_Z:
                        color = 184483840; // RED

                        break;
                    // Entries other than the three planes are skipped and keep their original
                    // look.
                    default:
                        continue;
                }

                axis.Value.SetMaterialForAllMeshes(material);
                axis.Value.SetFactorColor(color);
            }
        }

        public void SetCurrentAxis(EnumAxis enumAxis)
        {
            // Hiding every plane first means only the chosen plane can end up visible.
            ResetVisibility();
            // Single axes and rotations fold into the plane that contains them. For example, X, Z
            // and R_X_Z all show the X_Z plane. Anything unlisted sets NONE.
            switch (enumAxis)
            {
                case EnumAxis.X:
                case EnumAxis.Z:
                case EnumAxis.X_Z:
                case EnumAxis.R_X_Z:
                    CurrentAxis = EnumAxis.X_Z;
                    break;

                case EnumAxis.Y:
                case EnumAxis.Y_Z:
                case EnumAxis.R_Y_Z:
                    CurrentAxis = EnumAxis.Y_Z;
                    break;

                case EnumAxis.X_Y:
                case EnumAxis.R_X_Y:
                    CurrentAxis = EnumAxis.X_Y;
                    break;

                default:
                    CurrentAxis = EnumAxis.NONE;
                    break;
            }

            TrySetVisibility();
        }

        private void ResetVisibility()
        {
            foreach (var entity in DictAxis.Values) entity.SetVisibilityExcludeParents(false);
        }

        private void TrySetVisibility()
        {
            // If the chosen plane has no entry, entity stays null and every plane remains hidden.
            DictAxis.TryGetValue(CurrentAxis, out var entity);
            entity?.SetVisibilityExcludeParents(true);
        }

        public void UpdateAlpha()
        {
            foreach (GameEntity entity in DictAxis.Values)
            {
                // Alpha is 0.1 while the transform menu has axes visible and 0 otherwise. The
                // blend mode below switches on the same flag.
                entity.SetAlpha(MenuHandler.TransformMenu.IsAxisVisible ? 0.1f : 0.00f);

                // Make it translucide
                for (int i = 0; i < entity.MultiMeshComponentCount; i++)
                {
                    MetaMesh metaMesh = entity.GetMetaMesh(i);
                    for (int j = 0; j < metaMesh.MeshCount; j++)
                    {
                        Mesh mesh = metaMesh.GetMeshAtIndex(j);
                        Material material = mesh.GetMaterial();
                        material.SetAlphaBlendMode(MenuHandler.TransformMenu.IsAxisVisible ? (Material.MBAlphaBlendMode)10 : (Material.MBAlphaBlendMode)8);
                    }
                }
            }
        }

        public void UpdateRotationZ(float agentRotationZ)
        {
            // NONE has no plane to turn, and the X_Y plane is left as it is.
            if (CurrentAxis is EnumAxis.NONE || CurrentAxis is EnumAxis.X_Y) return;
            TaleWorlds.Library.MatrixFrame frame = GameEntity.GetGlobalFrame();
            // Check the rotation is equal to the agent direction
            if (frame.rotation.GetEulerAngles().z != agentRotationZ)
            {
                Helpers.TextHelper.DisplayMessage($"frameAngle = {frame.rotation.GetEulerAngles()}; agentZ= {agentRotationZ}", false);
                // degree is used only in the message below.
                float degree = Helpers.GlobalHelper.ConvertToDegree(agentRotationZ);
                // ApplyEulerAngles turns the current rotation, so the plane is turned by the gap
                // between its heading and the agent's, both in radians.
                frame.rotation.ApplyEulerAngles(new TaleWorlds.Library.Vec3(0f, 0f, agentRotationZ - frame.rotation.GetEulerAngles().z, -1f));
                Helpers.TextHelper.DisplayMessage($"frameAngle = {frame.rotation.GetEulerAngles()}; degree= {degree}", false);
                // GetGlobalFrame returned a copy, so the rotated frame must be written back to
                // take effect.
                GameEntity.SetGlobalFrame(ref frame);
            }
        }
    }
}
