/*
 * Swings a child entity named "door" about its up axis when the prefab is used. Use only starts a
 * rotation, and OnTick steps it each frame until a limit is reached. Only then does IsOpen flip,
 * so during a swing IsOpen still describes the state before it. SetOpen turns the door open at
 * once, without animating.
 */
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;

namespace LifeInCalradia_Housing.Models.UsablePrefabs
{
    public class Door : UsablePrefab
    {
        public bool IsOpen = false;
        private bool _isRotate = false;
        private const float MAX_ANGLE = 2.25f;
        private const float SPEED = 3f;
        private const string DOOR_ENTITY_NAME = "door";
        private GameEntity _doorEntity = null;
        private MatrixFrame _doorFrameOrigine;

        public Door()
        {
            NameDisplay = new TextObject("{=ERROWvnm}Door").ToString();
        }

        protected override void OnTick(float dt)
        {
            base.OnTick(dt);
            if (_isRotate)
            {
                AnimateDoor(dt);
            }
        }
        protected override void OnInit()
        {
            base.OnInit();
            InitDoor();
        }
        private void InitDoor()
        {
            if (GameEntity.ChildCount > 0)
            {
                // If several children carry the door name, the last one found is kept.
                foreach (GameEntity childEntity in GameEntity.GetChildren())
                {
                    if (childEntity.Name == DOOR_ENTITY_NAME)
                    {
                        _doorEntity = childEntity;
                        // The starting rotation and position are saved so that closing can stop at
                        // the original pose and snap back to it.
                        _doorFrameOrigine = new MatrixFrame(_doorEntity.GetFrame().rotation, _doorEntity.GetFrame().origin);
                    }
                }
            }
        }

        private void AnimateDoor(float dt)
        {
            if (_doorEntity != null)
            {
                MatrixFrame newFrame = _doorEntity.GetFrame();
                Vec3 angle = newFrame.rotation.GetEulerAngles();
                // Opening turns by +SPEED·dt and closing by −SPEED·dt. At a dt of 1/60, each frame
                // turns by 0.05, so an opening that starts at Z = 0 needs about 45 frames to pass
                // MAX_ANGLE.
                float rotationFactor = IsOpen ? SPEED * -dt : SPEED * dt;
                // Opening continues while the Euler Z is below MAX_ANGLE; closing continues while
                // Z is still above the saved starting Z.
                bool isPlaying = IsOpen ? angle.Z > _doorFrameOrigine.rotation.GetEulerAngles().Z : angle.Z < MAX_ANGLE;
                if (isPlaying)
                {
                    newFrame.rotation.RotateAboutUp(rotationFactor);
                    _doorEntity.SetFrame(ref newFrame);
                }
                else
                {
                    if (IsOpen)
                        _doorEntity.SetFrame(ref _doorFrameOrigine);
                    EndRotation();
                }
            }
        }

        private void EndRotation()
        {
            IsOpen = !IsOpen;
            _isRotate = false;
        }
        public void SetOpen()
        {
            if (_doorEntity != null)
            {
                MatrixFrame newFrame = _doorEntity.GetFrame();
                newFrame.rotation.RotateAboutUp(MAX_ANGLE);
                _doorEntity.SetFrame(ref newFrame);
                IsOpen = true;
            }
        }
        private TextObject GetCurrentStateText()
        {
            // The label names the action the next use performs, so an open door shows the close
            // text.
            return IsOpen ? GameTexts.FindText("w_close") : GameTexts.FindText("w_open");
        }
        public override TextObject GetActionTextForStandingPoint(UsableMissionObject usableGameObject)
        {
            TextObject textObject = new TextObject(TextAction.ToString());
            textObject.SetTextVariable("KEY", GetKeyAction() + " ");
            textObject.SetTextVariable("USABLE_NAME", $"{NameDisplay} ({GetCurrentStateText()})");
            return textObject;
        }
        public override void OnUsePrefab()
        {
            // Uses during a swing are ignored. The prefab is released immediately, because the
            // swing runs on its own in OnTick.
            if (!_isRotate)
            {
                _isRotate = !_isRotate;
            }
            StopUsingPrefab();
        }
    }
}
