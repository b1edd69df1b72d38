/*
 * Keeps the latest network state for each vehicle driven by someone else and applies it every
 * frame. Incoming packets go through the two Update...NetworkData methods, which skip missing,
 * destroyed or locally driven vehicles. Update then drops entries whose vehicle is gone or is now
 * driven locally, and runs UpdateVehicle on the rest. UpdateVehicle picks a mode from the age of
 * the last packet: it smooths toward fresh data, lets local physics run on stale data, and freezes
 * the vehicle once the data is older than MaxPredictionTime.
 */
using UnityEngine;
using System.Collections.Generic;
using Client.Game.Vehicle;

namespace Client.Game
{
    /// <summary>
    /// Synchronizes network state for vehicles (dynamically controlled by another players). <br/>
    /// This class also implements prediction, so client can predict vehicle state with some delay.
    /// </summary>
    class VehicleNetworkSyncManager
    {
        /// <summary>
        /// Max time of prediction state in seconds.<br/>
        /// When this time will be reached - will be used last network data.
        /// </summary>
        const float MaxPredictionTime = 1.0f;
        /// <summary>
        /// Seconds over which a fresh pose is approached: each frame covers a fraction of unscaled
        /// delta time divided by 0.2 of the remaining gap.
        /// </summary>
        const float InterpolationTime = 0.2f;

        readonly MultiplayerGameManager multiplayerGameManager;

        /// <summary>
        /// Latest packet and mode flags per vehicle id, created when the first packet for that
        /// vehicle arrives.
        /// </summary>
        readonly Dictionary<int, VehicleNetworkData> data = new Dictionary<int, VehicleNetworkData>();

        /// <summary>
        /// Reused list, so removals happen after the loop, because a Dictionary cannot be changed
        /// while it is being enumerated.
        /// </summary>
        readonly List<int> cachedIdsForRemove = new List<int>();

        internal VehicleNetworkSyncManager(MultiplayerGameManager multiplayerGameManager)
        {
            this.multiplayerGameManager = multiplayerGameManager;
        }

        internal void UpdateControlledVehicleNetworkData(int vehicleId, Vector3 position, Quaternion rotation, Vector3 velocity, int controlsRaw)
        {
            Vehicle.Vehicle vehicle = multiplayerGameManager.VehicleManager.GetVehicle(vehicleId);
            if (vehicle == null || vehicle.Destroyed)
                return;

            if (vehicle.DriverId == multiplayerGameManager.AvatarManager.LocalAvatarId)
                return;
            
            if (!data.TryGetValue(vehicleId, out VehicleNetworkData current))
                current = data[vehicleId] = new VehicleNetworkData();

            current.notControlled = false;
            current.lastNetworkPos = position;
            current.lastNetworkRot = rotation;
            current.lastNetworkVelocity = velocity;
            // Controls go straight onto the vehicle, so local simulation during prediction uses
            // the remote driver's inputs.
            vehicle.controls.LoadFromInt(controlsRaw);
            // Unscaled time keeps packet age independent of Time.timeScale.
            current.lastDataReceiveTime = Time.unscaledTime;
        }

        internal void UpdateNotControlledVehicleNetworkData(int vehicleId, Vector3 position, Quaternion rotation, Vector3 velocity)
        {
            Vehicle.Vehicle vehicle = multiplayerGameManager.VehicleManager.GetVehicle(vehicleId);
            if (vehicle == null || vehicle.Destroyed)
                return;

            if (vehicle.DriverId == multiplayerGameManager.AvatarManager.LocalAvatarId)
                return;
            
            if (!data.TryGetValue(vehicleId, out VehicleNetworkData current))
                current = data[vehicleId] = new VehicleNetworkData();

            current.notControlled = true;
            current.lastNetworkPos = position;
            current.lastNetworkRot = rotation;
            current.lastNetworkVelocity = velocity;
            current.lastDataReceiveTime = Time.unscaledTime;
        }

        internal void Update()
        {
            foreach (KeyValuePair<int, VehicleNetworkData> kvp in data)
            {
                Vehicle.Vehicle vehicle = multiplayerGameManager.VehicleManager.GetVehicle(kvp.Key);
                if (vehicle == null || vehicle.DriverId == multiplayerGameManager.AvatarManager.LocalAvatarId)
                    cachedIdsForRemove.Add(kvp.Key);
                else
                {
                    VehicleNetworkData vehicleNetworkData = kvp.Value;
                    UpdateVehicle(vehicle, vehicleNetworkData);
                }
            }
            foreach (int futureRemoveId in cachedIdsForRemove)
                data.Remove(futureRemoveId);
            cachedIdsForRemove.Clear();
        }

        void UpdateVehicle(Vehicle.Vehicle vehicle, VehicleNetworkData vehicleNetworkData)
        {
            // A vehicle with no driver is left to local physics with throttle cut and brake held;
            // the network velocity is applied once, on entering this mode.
            if (vehicleNetworkData.notControlled)
            {
                vehicle.IsEnabledLocalSimulation = true;
                vehicle.controls.throttle = 0;
                vehicle.controls.brake = true;
                if (!vehicleNetworkData.predictionOnLastFrame)
                {
                    vehicleNetworkData.predictionOnLastFrame = true;
                    vehicle.rigidBody.velocity = vehicleNetworkData.lastNetworkVelocity;
                }
                return;
            }
            
            float timeDelta = Time.unscaledTime - vehicleNetworkData.lastDataReceiveTime;

            // Data up to 0.08 seconds old counts as fresh and is followed directly, with local
            // simulation off.
            if (timeDelta <= 0.08)
            {
                vehicle.IsEnabledLocalSimulation = false;
                vehicleNetworkData.predictionOnLastFrame = false;
                //HACK: workaround for collision pauses
                if (vehicleNetworkData.isMaxPredictionTimeReached)
                {
                    // After a freeze, the first fresh packet snaps the rigidbody to the network
                    // pose and velocity instead of blending.
                    vehicleNetworkData.isMaxPredictionTimeReached = false;
                    vehicle.rigidBody.position = vehicleNetworkData.lastNetworkPos;
                    vehicle.rigidBody.rotation = vehicleNetworkData.lastNetworkRot;
                    vehicle.rigidBody.velocity = vehicleNetworkData.lastNetworkVelocity;
                    return;
                }

                // At 60 frames per second t is about 0.083, so each frame closes roughly 8% of the
                // gap. A frame longer than 0.2 seconds gives t above 1, which Lerp clamps,
                // producing a full snap.
                float t = Time.unscaledDeltaTime / InterpolationTime;
                vehicle.gameObject.transform.position = Vector3.Lerp(vehicle.gameObject.transform.position, vehicleNetworkData.lastNetworkPos, t);
                vehicle.gameObject.transform.rotation = Quaternion.Lerp(vehicle.gameObject.transform.rotation, vehicleNetworkData.lastNetworkRot, t);
            }
            else if (timeDelta < MaxPredictionTime)
            {
                vehicle.IsEnabledLocalSimulation = true;
                // During prediction the stored pose follows the simulated one, until a new packet
                // overwrites it.
                vehicleNetworkData.lastNetworkPos = vehicle.gameObject.transform.position;
                vehicleNetworkData.lastNetworkRot = vehicle.gameObject.transform.rotation;
                // Velocity from the last packet seeds the simulation once, when prediction begins.
                if (!vehicleNetworkData.predictionOnLastFrame)
                {
                    vehicleNetworkData.predictionOnLastFrame = true;
                    vehicle.rigidBody.velocity = vehicleNetworkData.lastNetworkVelocity;
                }
            }
            else
            {
                // Past MaxPredictionTime simulation stops, and the flag makes the next fresh
                // packet snap.
                vehicle.IsEnabledLocalSimulation = false;
                vehicleNetworkData.isMaxPredictionTimeReached = true;
            }
        }

        /// <summary>
        /// Mutable per-vehicle record; UpdateVehicle changes it in place through the reference held
        /// in the dictionary.
        /// </summary>
        class VehicleNetworkData
        {
            public Vector3 lastNetworkPos;
            public Quaternion lastNetworkRot;
            public Vector3 lastNetworkVelocity;
            public float lastDataReceiveTime;
            /// <summary>
            /// Set when a freeze begins, and cleared by the snap on the next fresh packet.
            /// </summary>
            public bool isMaxPredictionTimeReached;
            /// <summary>
            /// True while local physics runs from a seeded velocity, so the seed is applied only
            /// once per stretch.
            /// </summary>
            public bool predictionOnLastFrame;
            /// <summary>
            /// Set by the uncontrolled update and cleared by the controlled one.
            /// </summary>
            public bool notControlled;
        }
    }
}
