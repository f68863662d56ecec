/*
 * Unit tests for event dispatch, frame-driven timers and the building occupancy grid. The event
 * tests check publish order and what happens to subscriptions when a handler unsubscribes or an
 * owner is destroyed. The timer tests check progress, repeating, scaled against unscaled time, and
 * restarting. The asserted progress values equal frames times the second argument of Frames, so
 * that argument acts as the time step per frame.
 */
using System.Collections.Generic;
using Meldelin;
using UnityEngine;
using Xunit;

namespace IslandDefence.Tests
{
    public class EventSystemTests : SceneTest
    {
        private class Ping : Meldelin.Event
        {
        }

        [Fact]
        public void HandlersRunInOrderAndMayUnsubscribeInsideAHandler()
        {
            var calls = new List<string>();
            var owner = new object();
            System.Action<Ping> second = null;
            System.Action<Ping> first = e =>
            {
                calls.Add("first");
                // Removing second while first is still being dispatched must keep second from
                // running in this same publish, so the first publish records only first and third.
                EventSystem.Unsubscribe(second, owner);
            };
            second = e => calls.Add("second");
            EventSystem.Subscribe(first, owner);
            EventSystem.Subscribe(second, owner);
            EventSystem.Subscribe<Ping>(e => calls.Add("third"), owner);

            EventSystem.Publish(new Ping());
            // Once first is removed as well, the second publish runs only the anonymous handler,
            // which adds the last "third".
            EventSystem.Unsubscribe(first, owner);
            EventSystem.Publish(new Ping());

            Assert.Equal(new[] { "first", "third", "third" }, calls);
        }

        [Fact]
        public void ADestroyedOwnersSubscriptionIsDroppedUnlessKept()
        {
            int dropped = 0, kept = 0;
            var owner = new GameObject("Owner");
            EventSystem.Subscribe<Ping>(e => dropped++, owner);
            // The trailing false keeps this subscription after its owner is destroyed, while the
            // default drops it.
            EventSystem.Subscribe<Ping>(e => kept++, owner, false);
            Object.DestroyImmediate(owner);

            EventSystem.Publish(new Ping());

            Assert.Equal(0, dropped);
            Assert.Equal(1, kept);
        }
    }

    public class TimerTests : SceneTest
    {
        [Fact]
        public void CompletesOnceReportingNormalisedProgress()
        {
            var owner = new GameObject("Owner");
            var progress = new List<float>();
            int completed = 0;
            Timer timer = Timer.CreateTimer(owner, 1f, () => completed++, (elapsed, normalised) => progress.Add(normalised));

            // Two frames of 0.25 against a 1 second duration give normalised progress 0.25, then
            // 0.5.
            Frames(2, 0.25f);
            Assert.Equal(new[] { 0.25f, 0.5f }, progress);
            Frames(4, 0.25f);

            Assert.Equal(1, completed);
            Assert.False(timer.IsTiming);
            Assert.Equal(1f, progress[progress.Count - 1]);
            // Six frames of 0.25 reach 1.0 on the fourth, so the finish is recorded two frames
            // before the current one.
            Assert.Equal(Time.frameCount - 2, timer.TimerFinishedFrame);
        }

        [Fact]
        public void RepeatsAndCountsRealTimeWhilePaused()
        {
            var owner = new GameObject("Owner");
            int scaled = 0, unscaled = 0;
            Timer.CreateTimer(owner, 0.5f, () => scaled++, repeating: true);
            Timer.CreateTimer(owner, 0.5f, () => unscaled++, repeating: true, unscaledTime: true);
            Time.timeScale = 0f;

            // With time scale 0 only the unscaled timer advances: 10 frames of 0.125 make 1.25 s,
            // which holds two full 0.5 s periods.
            Frames(10, 0.125f);
            Assert.Equal(0, scaled);
            Assert.Equal(2, unscaled);

            Time.timeScale = 1f;
            // Back at scale 1, the same 1.25 s gives the scaled timer its two completions.
            Frames(10, 0.125f);
            Assert.Equal(2, scaled);
        }

        [Fact]
        public void StartTimerWithoutRestartKeepsARunningCount()
        {
            var owner = new GameObject("Owner");
            int completed = 0;
            Timer timer = Timer.CreateTimer(owner, 1f, () => completed++, destroyOnComplete: true);
            Frames(4, 0.125f);
            // Half the duration has passed, and the true argument is expected to keep that 0.5 s.
            // Four more frames then complete the timer once, after which it reads as null because
            // destroyOnComplete removed it.
            timer.StartTimer(true);
            Frames(4, 0.125f);
            Assert.Equal(1, completed);
            Assert.True(timer == null);

            Timer restarted = Timer.CreateTimer(owner, 1f, () => completed++);
            Frames(4, 0.125f);
            // Without the argument the count starts over, so another 0.5 s leaves this timer short
            // of its duration.
            restarted.StartTimer();
            Frames(4, 0.125f);
            Assert.Equal(1, completed);
            restarted.StopTimer();
            // A stopped timer must not complete, even after 1.25 s more.
            Frames(10, 0.125f);
            Assert.Equal(1, completed);
        }
    }

    public class BuildGridTests
    {
        [Fact]
        public void ABlockCrossingTheEdgeIsRefusedAndRemoveAndClearFreeCells()
        {
            var grid = new BuildGrid(10, 8);
            // On a grid 10 wide, a block 2 wide at column 9 would need column 10, which lies
            // outside.
            Assert.False(grid.CanPlace(9, 0, 2, 1));

            grid.Place(2, 2, 2, 2);
            grid.Remove(2, 2, 2, 2);
            // This block overlaps the removed one at cell (3, 3), so it passes only if Remove
            // freed those cells.
            Assert.True(grid.CanPlace(3, 3, 2, 2));

            grid.Place(0, 0, 5, 5);
            grid.Clear();
            Assert.True(grid.CanPlace(0, 0, 10, 8));
        }
    }
}
