/*
 * Turns avatar state into Animator parameters. State changes set the integer State parameter, and
 * movement sets velocities divided by the max velocity. Durations become playback multipliers.
 * Configure sets the max velocity and all multipliers; until it or MaxVelocity runs, the max is 1
 * and velocities pass through unscaled. Triggers such as Shoot, ApplyWeaponState and the finishing
 * triggers start one-shot transitions.
 */
using Client.Game;
using Client.Game.Items;
using UnityEngine;

namespace Client.MonoBehaviours
{
    /// <summary>
    /// Drives the character's Animator from the avatar (parameters in AnimatorHashes; the State parameter holds
    /// AvatarController.State values).
    /// </summary>
    internal class CharacterAnimatorFacade : MonoBehaviour
    {
        public Animator animator;
        /// <summary>
        /// The speed at which the walk clip plays at its normal rate.
        /// </summary>
        public float clipVelocity = 5f;

        /// <summary>
        /// The divisor for SetMovement. It is 1 by default, so raw velocities pass through.
        /// </summary>
        float maxVelocity = 1f;

        internal AvatarController.WeaponState WeaponState
        {
            set
            {
                animator.SetInteger(AnimatorHashes.WeaponState, (int)value);
                // Every assignment also sets ApplyWeaponState, so the trigger fires even when the
                // value is unchanged.
                animator.SetTrigger(AnimatorHashes.ApplyWeaponState);
            }
        }

        internal bool Enabled
        {
            set { animator.enabled = value; }
        }

        internal float MaxVelocity
        {
            set { maxVelocity = value; }
        }

        internal bool ApplyRootMotion
        {
            set { animator.applyRootMotion = value; }
        }

        internal void Configure(float velocity, float preparationTime, float disarmamentTime, float riseFromKneeTime)
        {
            maxVelocity = velocity;
            // The walk clip's speed scales with the character's speed. A velocity of 7.5 with
            // clipVelocity 5 sets the multiplier to 1.5.
            animator.SetFloat(AnimatorHashes.MoveAnimMultiplier, velocity / clipVelocity);
            // Each multiplier is the reciprocal of its duration, so a preparationTime of 0.5 gives
            // 2 and 0.25 gives 4.
            animator.SetFloat(AnimatorHashes.EquipTimeMult, Multiplier(preparationTime));
            animator.SetFloat(AnimatorHashes.UnequipTimeMult, Multiplier(disarmamentTime));
            animator.SetFloat(AnimatorHashes.RiseFromKneeTimeMult, Multiplier(riseFromKneeTime));
        }

        /// <summary>
        /// Velocity along the character's forward and right, in m/s.
        /// </summary>
        internal void SetMovement(float forward, float right)
        {
            // A non-positive maxVelocity zeroes both parameters instead of dividing by zero.
            // Otherwise a forward speed of 2.5 with a max of 5 gives 0.5.
            float scale = maxVelocity > 0f ? 1f / maxVelocity : 0f;
            animator.SetFloat(AnimatorHashes.DotProductForward, forward * scale);
            animator.SetFloat(AnimatorHashes.DotProductRight, right * scale);
        }

        internal void SetFootState(bool crouch)
        {
            SetState(AvatarController.State.Foot);
            animator.SetBool(AnimatorHashes.Crouch, crouch);
        }

        internal void SetInVehicleState()
        {
            SetState(AvatarController.State.InVehicle);
        }

        internal void SetUsingConsumableState(ConsumableAnimationType type)
        {
            // Dash and Roll get their own states. Every other consumable animation type uses
            // UsingConsumable.
            SetState(type == ConsumableAnimationType.Dash ? AvatarController.State.Dash
                : type == ConsumableAnimationType.Roll ? AvatarController.State.Roll : AvatarController.State.UsingConsumable);
        }

        internal void SetStunState()
        {
            SetState(AvatarController.State.Stunned);
        }

        internal void SetParachute()
        {
            SetState(AvatarController.State.Parachute);
        }

        internal void SetKneeState()
        {
            SetState(AvatarController.State.Knee);
        }

        internal void SetFinishingState()
        {
            SetState(AvatarController.State.Finishing);
        }

        internal void SetDeathState()
        {
            SetState(AvatarController.State.Dead);
        }

        internal void SetWeaponType(WeaponType type)
        {
            animator.SetInteger(AnimatorHashes.WeaponType, (int)type);
        }

        internal void SetWeaponType(FinishingAnimWeapon weapon)
        {
            // Knife maps to Machete, and every other finishing weapon maps to AssaultRifle.
            SetWeaponType(weapon == FinishingAnimWeapon.Knife ? WeaponType.Machete : WeaponType.AssaultRifle);
        }

        internal void PlayShot()
        {
            animator.SetTrigger(AnimatorHashes.Shoot);
        }

        /// <summary>
        /// The paired finishing clip: 0 is the universal one, else one a killer's type and weapon.
        /// </summary>
        internal void PlayFinishAnim(bool isKiller, CharacterType killerType, FinishingAnimWeapon weapon, float speed, bool universal)
        {
            // Non-universal clips are numbered 1 + killerType * 2 + weapon, so killer type 2 with
            // weapon 1 gives 6. The universal clip is 0.
            animator.SetInteger(AnimatorHashes.FinishingAnimNum, universal ? 0 : 1 + (int)killerType * 2 + (int)weapon);
            animator.SetFloat(AnimatorHashes.FinishingSpeed, speed);
            // isKiller picks the killer or victim trigger, and both use the same number and speed
            // parameters.
            animator.SetTrigger(isKiller ? AnimatorHashes.FinishingKillerTrigger : AnimatorHashes.FinishingVictimTrigger);
        }

        void SetState(AvatarController.State state)
        {
            animator.SetInteger(AnimatorHashes.State, (int)state);
        }

        static float Multiplier(float time)
        {
            // A non-positive time keeps the normal rate of 1 instead of dividing by zero.
            return time > 0f ? 1f / time : 1f;
        }
    }
}
