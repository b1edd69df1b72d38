/*
 * Holds the match's cars by id and drives the ones this client simulates. CreateVehicle loads the
 * prefab and registers it. On Update, for each live car, local simulation is switched on when the
 * local avatar drives it. Drive then moves the car by its controls and stops it at an obstacle
 * ahead. DestroyVehicle ejects passengers, stops the car, shows an explosion and requests blast
 * damage for a nearby local avatar. Destroyed cars stay in the dictionary and are skipped.
 */
using System;
using System.Collections.Generic;
using Client.Network.Game;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Client.Game.Vehicle
{
    /// <summary>
    /// The match's cars: creates, drives and destroys them; reports hits on them and their crashes.
    /// </summary>
    internal class VehicleManager
    {
        /// <summary>
        /// Units per second squared; braking or coasting slows the car at twice this rate.
        /// </summary>
        const float Acceleration = 8f;
        /// <summary>
        /// Forward cap in units per second; reverse is capped at half of it, -10.
        /// </summary>
        const float MaxSpeed = 20f;
        /// <summary>
        /// Degrees per second at full steer, reached once speed is 5 or more.
        /// </summary>
        const float TurnSpeed = 60f;
        /// <summary>
        /// Blast radius; the distance is compared squared (25) against the local avatar's.
        /// </summary>
        const float ExplosionRadius = 5f;
        const int ExplosionDamage = 100;

        internal readonly Dictionary<int, Vehicle> vehicles = new Dictionary<int, Vehicle>();

        /// <summary>
        /// shooterId, vehicleId, damage, vehicle position: a hit by an avatar this client simulates.
        /// </summary>
        internal event Action<int, int, int, Vector3> OnVehicleHit;

        /// <summary>
        /// vehicleId, speed: a car this client drives ran into something.
        /// </summary>
        internal event Action<int, float> OnVehicleCollision;

        readonly GameManager gameManager;
        /// <summary>
        /// Only colliders on the Default layer stop a driving car.
        /// </summary>
        readonly int obstacleMask = LayerMask.GetMask("Default");

        internal VehicleManager(GameManager gameManager)
        {
            this.gameManager = gameManager;
        }

        internal Vehicle GetVehicle(int id)
        {
            return vehicles.TryGetValue(id, out var vehicle) ? vehicle : null;
        }

        internal Vehicle GetVehicleByGameObject(GameObject gameObject)
        {
            var vehicle = gameObject.GetComponentInParent<Vehicle>();
            // A Vehicle that is not the one registered under its own id counts as no car.
            return vehicle != null && GetVehicle(vehicle.Id) == vehicle ? vehicle : null;
        }

        internal Vehicle GetNearestVehicleInRange(Vector3 position, float range)
        {
            Vehicle nearest = null;
            foreach (var vehicle in vehicles.Values)
            {
                float distance = Vector3.Distance(vehicle.transform.position, position);
                // Destroyed cars are never picked.
                if (!vehicle.Destroyed && distance <= range)
                {
                    nearest = vehicle;
                    // Lowering range to the found distance means a later car wins only if it is as
                    // close or closer. On a tie, the later car in iteration order wins.
                    range = distance;
                }
            }
            return nearest;
        }

        internal void CreateVehicle(int id, Vector3 position, Quaternion rotation, int maxHealth)
        {
            var vehicle = Object.Instantiate(Resources.Load<Vehicle>("Prefabs/Vehicle"), position, rotation);
            vehicle.Id = id;
            vehicle.health = vehicle.MaxHealth = maxHealth;
            vehicles[id] = vehicle;
        }

        /// <summary>
        /// The car blows up: its passengers get out and the local avatar takes the blast if near.
        /// </summary>
        internal void DestroyVehicle(int id)
        {
            var vehicle = GetVehicle(id);
            // A missing or already destroyed car is ignored, so a repeated destroy does nothing.
            if (vehicle == null || vehicle.Destroyed)
                return;
            // Passengers are sent out before the car is marked destroyed.
            foreach (var avatar in gameManager.AvatarManager.avatars)
                if (avatar.CurrentState == AvatarController.State.InVehicle && avatar.VehicleId == id)
                    avatar.LeaveFromVehicle();
            vehicle.Destroyed = true;
            vehicle.health = 0;
            vehicle.IsEnabledLocalSimulation = false;
            vehicle.rigidBody.velocity = Vector3.zero;
            var position = vehicle.transform.position;
            gameManager.EffectManager.CreateExplosion(position, ExplosionRadius, true);
            var local = gameManager.AvatarManager.LocalAvatar;
            // The local avatar is hit only when strictly inside the radius. Remote avatars get no
            // damage request from this client.
            if (local != null && (local.character.transform.position - position).sqrMagnitude < ExplosionRadius * ExplosionRadius)
                gameManager.RequestHitPlayer((int)DamageSource.VehicleExplosion, local.id, (int)DamageSource.VehicleExplosion, ExplosionDamage, false);
        }

        internal bool ProcessVehicleHit(GameObject hitObject, int shooterId, int damage)
        {
            var vehicle = GetVehicleByGameObject(hitObject);
            if (vehicle == null || vehicle.Destroyed)
                return false;
            // Any hit on a live car returns true, but only a local shooter's hit raises
            // OnVehicleHit.
            if (gameManager.AvatarManager.IsLocal(shooterId))
                OnVehicleHit?.Invoke(shooterId, vehicle.Id, damage, vehicle.transform.position);
            return true;
        }

        internal void Update()
        {
            int localId = gameManager.AvatarManager.LocalAvatarId;
            foreach (var vehicle in vehicles.Values)
            {
                if (vehicle.Destroyed)
                    continue;
                // Within this class, once local simulation is on it stays on even if the driver
                // leaves; only DestroyVehicle clears it. A negative id means there is no local
                // avatar.
                if (localId >= 0 && vehicle.DriverId == localId)
                    vehicle.IsEnabledLocalSimulation = true;
                if (vehicle.IsEnabledLocalSimulation)
                    Drive(vehicle);
            }
        }

        void Drive(Vehicle vehicle)
        {
            var controls = vehicle.controls;
            var transform = vehicle.transform;
            // Signed speed along the car's facing; it is negative when reversing.
            float speed = Vector3.Dot(vehicle.rigidBody.velocity, transform.forward);
            // Example at deltaTime 0.02: coasting at 10 drops to 9.68, while throttle 1 instead
            // adds 0.16.
            if (controls.brake || controls.throttle == 0)
                speed = Mathf.MoveTowards(speed, 0f, Acceleration * 2f * Time.deltaTime);
            else
                speed = Mathf.Clamp(speed + controls.throttle * Acceleration * Time.deltaTime, -MaxSpeed / 2f, MaxSpeed);
            // Turning scales with speed up to 5: at 2.5 forward, full steer turns 30°/s. A stopped
            // car does not turn, and reversing turns the other way.
            transform.Rotate(Vector3.up, controls.steer * TurnSpeed * Time.deltaTime * Mathf.Clamp(speed / 5f, -1f, 1f));
            var step = transform.forward * speed * Time.deltaTime;
            // Casts from 1 unit above the car along the step and 2 units past it, so a wall just
            // ahead stops the car before it gets in.
            if (speed != 0f && Physics.Raycast(transform.position + Vector3.up, step, step.magnitude + 2f, obstacleMask))
            {
                // Only the client whose local avatar drives reports the crash. The stop itself
                // happens on every simulating client.
                if (vehicle.DriverId == gameManager.AvatarManager.LocalAvatarId)
                    OnVehicleCollision?.Invoke(vehicle.Id, Mathf.Abs(speed));
                speed = 0f;
                step = Vector3.zero;
            }
            transform.position += step;
            // Velocity is set along the new heading, so next frame's speed reading follows the
            // turn.
            vehicle.rigidBody.velocity = transform.forward * speed;
        }
    }
}
