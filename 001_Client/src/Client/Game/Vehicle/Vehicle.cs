using System.Collections.Generic;
using UnityEngine;

namespace Client.Game.Vehicle
{
    /// <summary>
    /// A car (prefab Prefabs/Vehicle). Its seats are the children of "Seats", the driver's first; each has an "Exit".
    /// </summary>
    internal class Vehicle : MonoBehaviour
    {
        internal class Seat
        {
            public int id;
            /// <summary>
            /// 0 when the seat is free.
            /// </summary>
            public int avatarId;
            public Transform transform;
            public Transform exitTransform;
        }

        public Transform center;
        public GameObject headlights;

        internal readonly VehicleControls controls = new VehicleControls();
        readonly List<Seat> seats = new List<Seat>();

        internal int Id;
        internal int health;
        internal int MaxHealth;
        internal bool Destroyed;
        /// <summary>
        /// Whether this client moves the car by its controls (else the network places it).
        /// </summary>
        internal bool IsEnabledLocalSimulation;
        internal Rigidbody rigidBody;

        internal int DriverId
        {
            get { return GetSeat(1).avatarId; }
        }

        void Awake()
        {
            rigidBody = GetComponent<Rigidbody>();
            var seatsTransform = transform.Find("Seats");
            for (int i = 0; i < seatsTransform.childCount; i++)
            {
                var seat = seatsTransform.GetChild(i);
                seats.Add(new Seat { id = i + 1, transform = seat, exitTransform = seat.Find("Exit") });
            }
        }

        internal Seat GetSeat(int seatId)
        {
            return seats[seatId - 1];
        }

        /// <returns>null when every seat is taken.</returns>
        internal Seat TryGetEmptySeat()
        {
            return seats.Find(s => s.avatarId == 0);
        }
    }
}
