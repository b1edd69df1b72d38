using Client.Game.Attributes;
using Client.MonoBehaviours;
using UnityEngine;

namespace Client.Game
{
    /// <summary>
    /// The main camera: follows the local avatar from above and behind at the yaw the player turns it to; looks on
    /// at a finishing move, and from high over the place of death.
    /// </summary>
    internal class CameraController
    {
        internal enum Mode
        {
            Avatar,
            AvatarFinishing,
            Death,
        }

        const float Distance = 9f;
        const float Height = 11f;
        const float BinocularScale = 1.5f;
        const float DeathHeight = 25f;
        const float TurnSpeed = 180f;
        const float RotationScale = 0.5f;

        internal readonly Camera camera;
        /// <summary>
        /// Off, the camera does not draw back while the avatar hides in a bush.
        /// </summary>
        internal bool disableBinocularMode;

        readonly GameManager gameManager;
        readonly Transform rig;
        float yaw;
        Vector3 target;

        internal CameraController(GameManager gameManager)
        {
            this.gameManager = gameManager;
            camera = Camera.main;
            rig = new GameObject("CameraRig").transform;
            camera.transform.SetParent(rig, false);
            if (camera.GetComponent<CameraShake>() == null)
                camera.gameObject.AddComponent<CameraShake>();
        }

        internal Mode CameraMode { get; private set; }

        internal float CameraRotationDeg
        {
            get { return yaw; }
        }

        /// <summary>
        /// Where the camera looks, along the ground.
        /// </summary>
        internal Vector3 DirectionHorizontal
        {
            get { return Quaternion.Euler(0f, yaw, 0f) * Vector3.forward; }
        }

        internal bool DeathCamMode
        {
            set { CameraMode = value ? Mode.Death : Mode.Avatar; }
        }

        internal void RotateCamera(float delta)
        {
            yaw = Mathf.Repeat(yaw + delta * RotationScale, 360f);
        }

        /// <summary>
        /// Turns towards the yaw angle, a step each call.
        /// </summary>
        internal void RotateToAngle(float angle)
        {
            float delta = Mathf.DeltaAngle(yaw, angle);
            RotateCamera(Mathf.Clamp(delta, -TurnSpeed * Time.deltaTime, TurnSpeed * Time.deltaTime) / RotationScale);
        }

        /// <summary>
        /// A shot's kick, by the weapon's recoil.
        /// </summary>
        internal void Fire(AttributesContainer weaponAttributes)
        {
            CameraShake.Shake(0.1f, weaponAttributes.GetCalculatedValue(AttributeType.WeaponRecoil) * 0.01f);
        }

        internal void StartFinishing(float yaw, Vector3 target)
        {
            CameraMode = Mode.AvatarFinishing;
            this.yaw = yaw;
            this.target = target;
        }

        internal void LateUpdate()
        {
            var avatar = gameManager.AvatarManager.LocalAvatar;
            if (CameraMode == Mode.AvatarFinishing && (avatar == null || avatar.CurrentState != AvatarController.State.Finishing))
                CameraMode = Mode.Avatar;
            if (avatar != null && CameraMode == Mode.Avatar)
                target = avatar.character.transform.position;

            float distance = Distance;
            float height = Height;
            if (CameraMode == Mode.Death)
            {
                distance = 0.1f;
                height = DeathHeight;
            }
            else if (avatar != null)
            {
                height += avatar.attributes.GetCalculatedValue(AttributeType.CameraHeightOffset);
                if (!disableBinocularMode && avatar.Hidden)
                {
                    distance *= BinocularScale;
                    height *= BinocularScale;
                }
            }
            rig.position = target - DirectionHorizontal * distance + Vector3.up * height;
            rig.rotation = Quaternion.LookRotation(target - rig.position);
        }
    }
}
