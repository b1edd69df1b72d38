/*
 * Keeps the newest network state for each remote avatar or bot id and applies it on Update.
 * UpdateAvatarNetworkData keeps one record per id and drops a packet stamped earlier than the
 * stored one. Update copies velocity, wish direction and buttons onto each avatar. It then either
 * starts a dash or roll toward the sent position, or extrapolates the position and eases the
 * avatar toward it. Local, dead, in-vehicle and finishing avatars are skipped.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Client.Game
{
    /// <summary>
    /// Plays other players' avatars and bots from their state packets: each is moved towards where its last state
    /// puts it by now, and given its velocity, wish direction, buttons and dash, roll or parachute.
    /// </summary>
    internal class PlayerNetworkPredictionManager
    {
        /// <summary>
        /// Caps extrapolation: a state 2 s old is projected only 0.5 s along its velocity.
        /// </summary>
        const float MaxPredictionTime = 0.5f;
        /// <summary>
        /// Dash and roll are each given this long from the current game time to finish.
        /// </summary>
        const float DashTime = 0.25f;

        class NetworkData
        {
            public float time;
            public Vector3 position;
            public Vector3 wishDirection;
            public Vector3 velocity;
            public Buttons buttons;
            public AvatarController.State state;
        }

        readonly MultiplayerGameManager gameManager;
        readonly Dictionary<int, NetworkData> data = new Dictionary<int, NetworkData>();

        internal PlayerNetworkPredictionManager(MultiplayerGameManager gameManager)
        {
            this.gameManager = gameManager;
        }

        internal void UpdateAvatarNetworkData(int avatarId, float time, Vector3 position, Vector3 wishDirection, Vector3 velocity, Buttons buttons, AvatarController.State state)
        {
            // A state stamped earlier than the stored one arrived out of order and is dropped. An
            // equal stamp still overwrites it.
            if (!data.TryGetValue(avatarId, out var current))
                data[avatarId] = current = new NetworkData();
            else if (time < current.time)
                return;
            current.time = time;
            current.position = position;
            current.wishDirection = wishDirection;
            current.velocity = velocity;
            current.buttons = buttons;
            current.state = state;
        }

        internal void Update()
        {
            foreach (var pair in data)
            {
                var avatar = gameManager.AvatarManager.GetAvatar(pair.Key);
                // Avatars in these states, or local, are left untouched here; their stored record
                // stays for when they leave the state.
                if (avatar == null || avatar.isLocalAvatar || avatar.CurrentState == AvatarController.State.Dead
                    || avatar.CurrentState == AvatarController.State.InVehicle || avatar.CurrentState == AvatarController.State.Finishing)
                    continue;
                var state = pair.Value;
                avatar.Velocity = state.velocity;
                avatar.NetworkVelocity = state.velocity;
                avatar.WishDirection = state.wishDirection;
                avatar.Buttons = state.buttons;
                switch (state.state)
                {
                    // The position is where the dash or roll ends; the projectile moves the avatar there.
                    case AvatarController.State.Dash:
                        // continue skips the position easing below for this avatar, so the dash
                        // alone moves it.
                        avatar.Dash(gameManager.GameTime + DashTime, state.position);
                        continue;
                    case AvatarController.State.Roll:
                        avatar.Roll(gameManager.GameTime + DashTime, state.position);
                        continue;
                    case AvatarController.State.Parachute:
                        // Parachute() is called only on the change into the parachute state, not
                        // every frame.
                        if (avatar.CurrentState != AvatarController.State.Parachute)
                            avatar.Parachute();
                        break;
                    default:
                        // Landed.
                        if (avatar.CurrentState == AvatarController.State.Parachute)
                            avatar.OnSpawn();
                        break;
                }
                // Example: sent 0.2 s ago at x=10 moving 5 m/s along x, this gives x=11. A stamp
                // ahead of game time clamps to zero age.
                var predicted = state.position + state.velocity * Mathf.Clamp(gameManager.GameTime - state.time, 0f, MaxPredictionTime);
                var transform = avatar.character.transform;
                // Closes 10 × deltaTime of the remaining gap each frame, about a sixth at 60 fps.
                // Small corrections are smoothed instead of snapping.
                transform.position = Vector3.Lerp(transform.position, predicted, Time.deltaTime * 10f);
            }
        }
    }
}
