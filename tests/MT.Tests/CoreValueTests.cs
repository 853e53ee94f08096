/*
 * Each test here drives chores started from iterator routines through Frame, which runs the four
 * GameSystem phases in order, so every executing chore advances one yield per call; logs then show
 * when steps, child chores, resume waits, exits, cancels and exceptions take effect. The other
 * tests check grid arithmetic and containment on PointI and RectI, and that ConvertEx formats
 * vectors correctly under concurrent calls. The constructor re-initializes GameSystem so no chore
 * from an earlier test keeps stepping.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Melvezo;
using Xunit;

namespace MT.Tests
{
    // Chores stepped by GameSystem.ChoreScheduler over frames driven the way InitialExecution/LastExecution
    // drive them, the grid values (PointI, RectI) the match-3 board is built on, and vectors written as text.
    [Collection("GameSystem")]
    public class CoreValueTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so this runs before every test.
        /// </summary>
        public CoreValueTests()
        {
            GameSystem.Initialize();
        }

        // One frame as the player runs it: Update (InitialExecution), then LastExecution's Update and LateUpdate.
        static void Frame()
        {
            // The log assertions depend on one call of Frame moving each executing chore exactly
            // one yield, as the test at 87 and 88 shows.
            GameSystem.Update();
            GameSystem.LastUpdate();
            GameSystem.LateUpdate();
            GameSystem.EndFrame();
        }

        /// <summary>
        /// With frames = 3 this logs c0, c1, c2 and, after the third resume, "c end": one entry at
        /// start plus one per frame.
        /// </summary>
        static IEnumerator Count(List<string> log, string name, int frames)
        {
            for (int i = 0; i < frames; ++i)
            {
                log.Add(name + i);
                yield return WaitFor.Update();
            }
            log.Add(name + " end");
        }

        static IEnumerator Parent(List<string> log)
        {
            log.Add("parent");
            // The child's first step runs at once (child0 is logged during Parent's first step),
            // and Parent resumes only on the frame after the child logs its end.
            yield return Chore.Execute(Count(log, "child", 2));
            log.Add("parent end");
        }

        static IEnumerator Waiting(List<string> log)
        {
            log.Add("wait");
            // Frames do not advance past this wait; only a call to Resume on the chore does.
            yield return WaitFor.Resume();
            log.Add("resumed");
        }

        static IEnumerator Nested(List<string> log)
        {
            // Inner is yielded as a bare routine, not a chore, and the exit inside it ends this
            // outer routine too, so neither "unreached" line runs.
            yield return Inner(log);
            log.Add("unreached");
        }

        static IEnumerator Inner(List<string> log)
        {
            log.Add("inner");
            yield return WaitFor.Update();
            yield return Exit.AllChoreChain();
            log.Add("unreached");
        }

        static IEnumerator Throwing(List<string> log)
        {
            log.Add("before");
            yield return WaitFor.Update();
            // The exception comes on the first frame; the test expects this chore canceled while
            // other chores in the same frame still step.
            throw new InvalidOperationException("broken chore");
        }

        [Fact]
        public void ChoreStepsOneYieldPerFrameAndEnds()
        {
            var log = new List<string>();
            int finished = 0;
            // Create does not start the routine; the Execute below starts it and runs its first
            // step at once, and a second Execute returns false while it is running.
            var chore = Chore.Create(Count(log, "c", 3));
            chore.OnFinished += c => finished++;

            Assert.True(chore.Execute());
            Assert.Equal(new[] { "c0" }, log);
            Assert.True(chore.IsExecuting);
            Assert.False(chore.Execute());

            Frame();
            Assert.Equal(new[] { "c0", "c1" }, log);
            Frame();
            Frame();
            Assert.Equal(new[] { "c0", "c1", "c2", "c end" }, log);
            Assert.True(chore.IsDone);
            Assert.Equal(1, finished);

            // A finished chore is no longer stepped, so the log stays at four entries.
            Frame();
            Assert.Equal(4, log.Count);
        }

        [Fact]
        public void ChoreWaitsForAChildChoreAndForResume()
        {
            var log = new List<string>();
            // The static Execute both creates the chore and runs its first step.
            var parent = Chore.Execute(Parent(log));
            Assert.Equal(new[] { "parent", "child0" }, log);

            Frame();
            Frame();
            Assert.Equal(new[] { "parent", "child0", "child1", "child end" }, log);
            Frame();
            Assert.Equal("parent end", log[log.Count - 1]);
            Assert.True(parent.IsDone);

            log.Clear();
            var waiting = Chore.Execute(Waiting(log));
            Frame();
            Frame();
            Assert.True(waiting.IsWaitingForResume());
            Assert.Equal(new[] { "wait" }, log);

            Assert.True(waiting.Resume());
            // The first Resume ends the wait and returns true; the second finds nothing waiting
            // and returns false.
            Assert.False(waiting.Resume());
            Frame();
            Assert.Equal(new[] { "wait", "resumed" }, log);
            Assert.True(waiting.IsDone);
        }

        [Fact]
        public void ExitEndsTheWholeChoreAndCancelStopsIt()
        {
            var log = new List<string>();
            var nested = Chore.Execute(Nested(log));
            Frame();
            Assert.True(nested.IsDone);
            Assert.Equal(new[] { "inner" }, log);

            log.Clear();
            var counting = Chore.Execute(Count(log, "c", 5));
            Frame();
            // By now the log holds c0 from the start and c1 from one frame; after Cancel, later
            // frames add nothing, and a second Cancel returns false.
            Assert.True(counting.Cancel());
            Assert.True(counting.IsCanceled);
            Assert.False(counting.Cancel());
            Frame();
            Frame();
            Assert.Equal(new[] { "c0", "c1" }, log);
        }

        [Fact]
        public void ChoreThatThrowsIsCanceledAndTheOthersGoOn()
        {
            var log = new List<string>();
            var broken = Chore.Execute(Throwing(log));
            var other = Chore.Execute(Count(log, "c", 2));

            Frame();
            Assert.True(broken.IsCanceled);
            Assert.False(broken.IsExecuting);

            Frame();
            Assert.True(other.IsDone);
            Assert.Equal(new[] { "before", "c0", "c1", "c end" }, log);

            // a chore made from a routine object can't run again once it has ended
            Assert.False(broken.Execute());
        }

        // Vectors written as text (ConvertEx, as KeyDataComponent writes them) on two threads at once come out whole.
        [Fact]
        public void VectorsFormattedOnTwoThreadsAtOnceComeOutWhole()
        {
            // For each i the text must be exactly "i, i" (7 gives "7, 7"); two copies run at once,
            // so any formatting state shared between threads would show up as mismatches.
            Action format = () =>
            {
                for (int i = 0; i < 20000; ++i)
                    Assert.Equal(i + ", " + i, ConvertEx.ToString(new UnityEngine.Vector2(i, i)));
            };
            System.Threading.Tasks.Parallel.Invoke(format, format);
        }

        [Fact]
        public void PointIArithmeticAndNeighbours()
        {
            var p = new PointI(2, 3);

            Assert.Equal(new PointI(3, 2), p + new PointI(1, -1));
            Assert.Equal(new PointI(1, 4), p - new PointI(1, -1));
            // Top times 5 is (0, -5), so Top is (0, -1) and y grows toward the bottom.
            Assert.Equal(new PointI(0, -5), PointI.Top * 5);
            Assert.Equal(p + PointI.Top, p.NextTop);
            Assert.Equal(p + PointI.Bottom, p.NextBottom);
            Assert.Equal(p + PointI.Left + PointI.Top, p.NextLT);
            Assert.Equal(p + PointI.Right + PointI.Bottom, p.NextRB);
            Assert.Equal(PointI.Top, PointI.Up);
            // |2 - (-1)| + |3 - 1| = 3 + 2 = 5.
            Assert.Equal(5, p.TaxiDistance(new PointI(-1, 1)));
            Assert.True(p == new PointI(2, 3));
            Assert.True(p != PointI.Zero);

            // Lookup with a newly built PointI works, so equality and hashing go by value.
            var cells = new Dictionary<PointI, string> { { p, "tile" } };
            Assert.Equal("tile", cells[new PointI(2, 3)]);
            Assert.False(cells.ContainsKey(PointI.MinusOne));
        }

        [Fact]
        public void RectIContainsItsCellsButNotItsFarEdges()
        {
            // one scene of the board: 11 x 9 cells from its origin
            var scene = RectI.FromPosSize(new PointI(1, 2), new PointI(11, 9));

            Assert.Equal(1, scene.Left);
            Assert.Equal(2, scene.Top);
            // Right and Bottom are origin plus size, 1 + 11 = 12 and 2 + 9 = 11, and lie just
            // outside the rect.
            Assert.Equal(12, scene.Right);
            Assert.Equal(11, scene.Bottom);
            Assert.Equal(new PointI(11, 9), scene.Size);
            Assert.Equal(new PointI(1, 2), scene.LT);
            // The midpoints (1 + 12) / 2 and (2 + 11) / 2 are both 6.5 and come out as 6.
            Assert.Equal(new PointI(6, 6), scene.Center);
            Assert.False(scene.Empty);

            Assert.True(scene.IsContained(new PointI(1, 2)));
            // (11, 10) is the last cell inside; one more in x (12) or y (11) falls outside.
            Assert.True(scene.IsContained(new PointI(11, 10)));
            Assert.False(scene.IsContained(new PointI(12, 10)));
            Assert.False(scene.IsContained(new PointI(11, 11)));
            Assert.False(scene.IsContained(new PointI(0, 5)));
            Assert.False(scene.IsContained(Coordinates.INVALID_CELL));

            // A zero-size rect is empty and holds no cell, not even its own origin.
            var none = RectI.FromPosSize(new PointI(3, 3), PointI.Zero);
            Assert.True(none.Empty);
            Assert.False(none.IsContained(new PointI(3, 3)));
        }
    }
}
