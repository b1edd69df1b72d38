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
        public void TheMatchRandomRepeatsForTheSameMatch()
        {
            var a = new GameRandom();
            var b = new GameRandom();
            a.SetSeed("match-1");
            b.SetSeed("match-1");
            Assert.Equal(a.GetSeed(), b.GetSeed());
            for (int i = 0; i < 100; i++)
            {
                int value = a.NextInt(3, 7);
                Assert.Equal(value, b.NextInt(3, 7));
                Assert.InRange(value, 3, 6);
            }
            b.SetSeed("match-2");
            Assert.NotEqual(a.GetSeed(), b.GetSeed());
        }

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

        [Fact]
        public void EffectsGoBackToTheirPoolWhenDone()
        {
            var effects = new EffectManager();
            effects.CreateDamageLabel(Vector3.zero, Vector3.forward, 42, true);
            var label = Object.FindObjectsOfType<TMP_Text>().Single();
            Assert.Equal("42", label.text);
            EngineLoop.Run(2f);
            effects.Update();
            Assert.False(label.gameObject.activeSelf);
            effects.CreateHealingLabel(Vector3.zero, 20);
            Assert.Equal("+20", Object.FindObjectsOfType<TMP_Text>().Single().text);

            effects.PopEffect(BuffType.Stun, out var stun, out var particles, out _);
            Assert.True(stun.gameObject.activeSelf);
            effects.PushEffect(BuffType.Stun, stun, particles, null);
            effects.PopEffect(BuffType.Stun, out var again, out _, out _);
            Assert.Same(stun, again);
        }
    }
}
