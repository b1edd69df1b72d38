/*
 * Drives the two HUD touch controls directly with pointer events at chosen screen positions. For
 * the Joystick it checks the dead zone, the reach, the per-frame delta and the reset when toggled.
 * For the Handler it checks that a press can be refused and that the hold, drag and release
 * callbacks fire. EngineLoop advances frames so that time-based behaviour can be observed.
 */
using System.Collections.Generic;
using Client.MonoBehaviours;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Tests
{
    public class HudControlsTests : EngineTest
    {
        static PointerEventData At(float x, float y) => new PointerEventData { position = new Vector2(x, y) };

        [Fact]
        public void JoystickGivesTheDirectionWithinItsReachAndRecentersUnlessToggled()
        {
            var stick = new GameObject("Move").AddComponent<Joystick>();
            stick.maxDistance = 100;
            stick.deadZone = 10;
            stick.OnPointerDown(At(500, 500));
            stick.OnDrag(At(505, 500));
            // 505 is 5 px from the press point, inside the dead zone of 10, so the magnitude stays
            // 0.
            Assert.Equal(0, stick.Magnitude);
            stick.OnDrag(At(550, 500));
            // 50 px out of a 100 px reach gives 0.5 on the horizontal axis.
            Assert.Equal((0.5f, 0f), (stick.Horizontal, stick.Vertical));
            stick.OnDrag(At(500, 800));
            // 300 px up is beyond the reach, so the vertical value stops at 1. DirectionDelta
            // keeps the full 300 until the next frame clears it.
            Assert.Equal((0f, 1f), (stick.Horizontal, stick.Vertical));
            Assert.Equal(new Vector2(0, 300), stick.DirectionDelta);
            EngineLoop.Step();
            Assert.Equal(Vector2.zero, stick.DirectionDelta);

            stick.isToggled = true;
            stick.OnPointerUp(At(500, 800));
            Assert.False(stick.Pressed);
            // When toggled, the stick keeps its direction after release until Reset(true) is
            // called.
            Assert.Equal(1, stick.Magnitude);
            stick.Reset(true);
            Assert.Equal(0, stick.Magnitude);
        }

        [Fact]
        public void HandlerMayRefuseAPressAndCallsBackOnDragHoldAndRelease()
        {
            var handler = new GameObject("Slot").AddComponent<Handler>();
            var allow = false;
            var calls = new List<string>();
            handler.SetPressCallback(() => allow);
            handler.SetDragCallback(p => calls.Add("drag " + p.x));
            handler.SetHoldCallback(() => calls.Add("hold"));
            handler.SetReleaseCallback(() => calls.Add("release"));

            handler.OnPointerDown(At(0, 0));
            // The press callback returned false, so the press is refused and Pressed stays false.
            Assert.False(handler.Pressed);
            allow = true;
            handler.OnPointerDown(At(0, 0));
            // Holding for 0.6 s makes the hold callback fire, and it fires before the drag and
            // release calls, as the expected list shows.
            EngineLoop.Run(0.6f);
            handler.OnDrag(At(30, 0));
            handler.OnPointerUp(At(30, 0));
            Assert.Equal(new[] { "hold", "drag 30", "release" }, calls);
        }

    }
}
