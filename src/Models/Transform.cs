/*
 * Holds an object's position, Euler rotation and scale as three strings, so they can be written as
 * XML attributes and by the game's save system, and turns them back into a matrix frame.
 * GlobalHelper converts each vector to text and back, with optional rounding in both directions.
 */
using LifeInCalradia_Housing.Helpers;
using System.Xml.Serialization;
using TaleWorlds.Engine;
using TaleWorlds.Library;
using TaleWorlds.SaveSystem;

namespace LifeInCalradia_Housing.Models
{
    [XmlRoot(ElementName = "transform")]
    public class Transform
    {
        [SaveableProperty(1)]
        [XmlAttribute("position")]
        public string PositionString { get; set; } = string.Empty;

        [SaveableProperty(2)]
        [XmlAttribute("rotation")]
        public string RotationString { get; set; } = string.Empty;

        [SaveableProperty(3)]
        [XmlAttribute("scale")]
        public string ScaleString { get; set; } = string.Empty;


        public Transform() { }
        public Transform(MatrixFrame matrixFrame, bool roundVec3 = true)
        {
            PositionString = GlobalHelper.GetVect3ToString(matrixFrame.origin, roundVec3);
            // Rotation is stored as Euler angles taken from the rotation matrix, and scale is read
            // from the frame separately, matching how GetMatrixFrame rebuilds the frame.
            RotationString = GlobalHelper.GetVect3ToString(matrixFrame.rotation.GetEulerAngles(), roundVec3);
            ScaleString = GlobalHelper.GetVect3ToString(matrixFrame.GetScale(), roundVec3);
        }
        public static Transform GetTransformByGameEntity(GameEntity gameEntity)
        {
            // A null entity yields a transform whose three strings stay empty, which IsEmpty then
            // reports as true.
            return gameEntity == null ? new Transform() : new Transform(gameEntity.GetGlobalFrame());
        }
        public Vec3 GetPosition(bool roundVec3 = true)
        {
            return GlobalHelper.GetStringToVec3(PositionString, roundVec3);
        }
        public Vec3 GetRotation()
        {
            return GlobalHelper.GetStringToVec3(RotationString);
        }

        public Vec3 GetScale()
        {
            return GlobalHelper.GetStringToVec3(ScaleString);
        }
        public MatrixFrame GetMatrixFrame()
        {
            // The frame starts from identity, so the stored Euler angles are its only rotation;
            // scale is applied last, on top of the built rotation and position.
            Mat3 mat3 = Mat3.Identity;
            mat3.ApplyEulerAngles(GetRotation());

            MatrixFrame matrixSpawn = new MatrixFrame(mat3, GetPosition());
            matrixSpawn.Scale(GetScale());
            return matrixSpawn;
        }

        public bool IsEmpty()
        {
            return PositionString == string.Empty && RotationString == string.Empty && ScaleString == string.Empty;
        }
    }
}
