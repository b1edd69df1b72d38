using System.Linq;
using Client.Game;
using Client.Game.Buffs;
using Client.Game.Vehicle;
using TMPro;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class WorldPartsTests : EngineTest
    {
        [Fact]
        public void VehicleControlsTravelInAnInt()
        {
            var controls = new VehicleControls { throttle = -1, steer = 1, brake = true };
            var copy = new VehicleControls();
            copy.LoadFromInt(controls.SaveToInt());
            Assert.Equal((-1, 1, true), (copy.throttle, copy.steer, copy.brake));
        }

        [Fact]
        public void AVehicleSeatsFourDriverFirst()
        {
            var vehicle = Object.Instantiate(Resources.Load<Vehicle>("Prefabs/Vehicle"));
            EngineLoop.Step();
            Assert.Equal(1, vehicle.TryGetEmptySeat().id);
            vehicle.GetSeat(1).avatarId = 5;
            Assert.Equal(5, vehicle.DriverId);
            for (int seat = 2; seat <= 4; seat++)
                vehicle.GetSeat(seat).avatarId = seat;
            Assert.Null(vehicle.TryGetEmptySeat());
            Assert.NotNull(vehicle.GetSeat(2).exitTransform);
            Assert.NotNull(vehicle.rigidBody);
        }
    }
}
