/*
 * Exercises GameSystem's message layer. Messages are dispatched to [Handler] methods in
 * handler-priority and filter order. Requests are answered by [RequestHandler] methods, either at
 * once or from a coroutine chore in a later frame, and FSMs run the [FSM] methods that belong to
 * their current state. The tests also cover the per-frame module update loop and the result
 * message of TcpChannelConnector. The constructor reinitializes GameSystem before each test, and
 * every test unregisters what it registered. RunFrames repeats the Update, LastUpdate, LateUpdate,
 * EndFrame sequence, which is what advances chores that wait on WaitFor.Update.
 */
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Melvezo;
using Xunit;

namespace MT.Tests
{
    // Messages, requests and FSMs routed through GameSystem.Dispatcher to modules registered the way
    // MTBootstrap registers them: GameSystem.RegisterModule(module, ModulePriority.Default).
    [Collection("GameSystem")]
    public class MessageTests
    {
        /// <summary>
        /// Carries no data, so handlers are picked by its type and by the dispatch filter only.
        /// </summary>
        public class Ping : MessageBase
        {
        }

        /// <summary>
        /// A and B are inputs. Sum, marked [Reply], is filled in by the handler on the same object,
        /// which is where the tests read the answer.
        /// </summary>
        public class AddReq : SuccessRequestBase
        {
            public int A;
            public int B;
            [Reply] public int Sum;
        }

        /// <summary>
        /// No module in these tests handles this type, so requesting it finds no receiver.
        /// </summary>
        public class OrphanReq : SuccessRequestBase
        {
        }

        /// <summary>
        /// Has one unfiltered handler and one handler under the "left" filter, and both write to
        /// the list shared with LateModule so the test can read the call order.
        /// </summary>
        public class EarlyModule : Module
        {
            public List<string> Calls;

            [Handler]
            void Handler(Ping msg) { Calls.Add("default"); }

            /// <summary>
            /// Runs only when Dispatch is given "left". With that filter the unfiltered handlers
            /// still run after it, giving left, default, late.
            /// </summary>
            [Handler("left")]
            void HandlerLeft(Ping msg) { Calls.Add("left"); }
        }

        /// <summary>
        /// Its handler is marked HandlerPriority.Late. The test registers this module first and
        /// still expects its entry after EarlyModule's, so handler priority, not registration
        /// order, decides.
        /// </summary>
        public class LateModule : Module
        {
            public List<string> Calls;

            [Handler(HandlerPriority.Late)]
            void Handler(Ping msg) { Calls.Add("late"); }
        }

        /// <summary>
        /// Answers inside the Request call itself, so the reply handler has already run when
        /// Request returns.
        /// </summary>
        public class CalcModule : Module
        {
            [RequestHandler]
            void Handler(AddReq req)
            {
                req.Sum = req.A + req.B;
                // A negative sum replies with a false result. For example, 2 + -3 = -1 gives a
                // request that was handled but failed.
                req.ReplyResult(req.Sum >= 0);
            }
        }

        /// <summary>
        /// Dispatching it starts AskerModule's coroutine handler.
        /// </summary>
        public class Go : MessageBase
        {
        }

        // answers in the next frame, from a chore
        public class SlowCalcModule : Module
        {
            /// <summary>
            /// Returns IEnumerator, so it runs as a chore. The request stays unanswered until the
            /// chore gets past the WaitFor.Update yield.
            /// </summary>
            [RequestHandler]
            IEnumerator Handler(AddReq req)
            {
                yield return WaitFor.Update();
                req.Sum = req.A + req.B;
                // Ends the chore and replies with a true result. The Sum set on the line above is
                // what the asker reads.
                yield return Exit.ReplyResult(req, true);
            }
        }

        public class AskerModule : Module
        {
            /// <summary>
            /// -1 means no reply yet, 0 means the reply came back failed, and 4 + 5 = 9 is the
            /// expected answer.
            /// </summary>
            public int Result = -1;

            [Handler]
            IEnumerator Handler(Go msg)
            {
                var req = new AddReq { A = 4, B = 5 };
                // Sends the request and suspends this chore until its reply arrives. req is the
                // same object the handler fills.
                yield return WaitFor.Reply(req);
                Result = req.Success ? req.Sum : 0;
            }
        }

        public class DoorModule : Module
        {
            public enum State { Closed, Open }

            public class OpenCall : MessageBase
            {
            }

            public FSM<State> Fsm = new FSM<State>();
            public List<string> Log = new List<string>();

            /// <summary>
            /// Setup enters Closed, which runs Closed(BeginState) and logs "closed". Cleanup is
            /// paired with it for when the module is unregistered.
            /// </summary>
            public override void OnRegistered() { Fsm.Setup(this, State.Closed); }
            public override void OnUnregistering() { Fsm.Cleanup(); }

            [FSM] void Closed(BeginState e) { Log.Add("closed"); }
            [FSM] void Closed(EndState e) { Log.Add("closed end"); }
            /// <summary>
            /// Handled only while the current state is Closed. SwitchTo runs Closed's EndState and
            /// then Open's BeginState, so the log reads closed, closed end, open.
            /// </summary>
            [FSM] void Closed(OpenCall msg) { Fsm.SwitchTo(State.Open); }
            [FSM] void Open(BeginState e) { Log.Add("open"); }
        }

        // Off's Updating handler is done after one call an entry (IgnoreFinished); On's runs beside its chore (Concurrent).
        public class Lamp
        {
            /// <summary>
            /// Not a Module: the test calls Fsm.Update and GameSystem.EndFrame itself.
            /// </summary>
            public enum State { Off, On }

            public FSM<State> Fsm = new FSM<State>();
            public int OffCalls, OnCalls, ChoreSteps;

            /// <summary>
            /// Over three frames in Off this counts 1, and entering Off again allows one more call,
            /// giving 2.
            /// </summary>
            [FSM(IgnoreFinished = true)] void Off(Updating e) { OffCalls++; }
            /// <summary>
            /// Bound to On by the attribute's state argument rather than by its name, so it runs as
            /// well as the On chore. Three frames in On give OnCalls 3.
            /// </summary>
            [FSM(State.On)] void Tick(Updating e) { OnCalls++; }

            [FSM(Mode = FlowMode.Concurrent)]
            IEnumerator On(Updating e)
            {
                // Never ends by itself. It steps once per update, so three frames in On give
                // ChoreSteps 3.
                while (true)
                {
                    ChoreSteps++;
                    yield return WaitFor.Update();
                }
            }
        }

        public MessageTests()
        {
            // xUnit builds a new instance for each test, so this runs before every test.
            GameSystem.Initialize();
        }

        static void RunFrames(int count)
        {
            for (var i = 0; i < count; i++)
            {
                // The per-frame calls, in this fixed order, one pass for each frame counted.
                GameSystem.Update();
                GameSystem.LastUpdate();
                GameSystem.LateUpdate();
                GameSystem.EndFrame();
            }
        }

        [Fact]
        public void DispatchReachesHandlersInPriorityOrderAndByFilter()
        {
            var calls = new List<string>();
            var late = new LateModule { Calls = calls };
            var early = new EarlyModule { Calls = calls };
            // LateModule is registered first so the order check shows handler priority winning
            // over registration order.
            GameSystem.RegisterModule(late, ModulePriority.Default);
            GameSystem.RegisterModule(early, ModulePriority.Default);

            // Dispatch returns true when at least one handler ran.
            Assert.True(new Ping().Dispatch());
            Assert.Equal(new[] { "default", "late" }, calls);

            calls.Clear();
            Assert.True(new Ping().Dispatch("left"));
            Assert.Equal(new[] { "left", "default", "late" }, calls);

            GameSystem.UnregisterModule(late);
            GameSystem.UnregisterModule(early);
            calls.Clear();
            // With both modules gone no handler receives Ping, so Dispatch returns false.
            Assert.False(new Ping().Dispatch());
            Assert.Empty(calls);
        }

        [Fact]
        public void RequestIsAnsweredThroughItsReplyHandler()
        {
            var calc = new CalcModule();
            GameSystem.RegisterModule(calc, ModulePriority.Default);

            var req = new AddReq { A = 2, B = 3 };
            AddReq replied = null;
            // The callback receives the request object itself, as the Assert.Same below checks.
            Assert.True(GameSystem.Request(req, r => replied = r));

            Assert.Same(req, replied);
            Assert.Equal(5, req.Sum);
            Assert.True(req.Success);
            Assert.False(req.IsHandledButFailed);

            var bad = new AddReq { A = 2, B = -3 };
            // Returns true because a handler took the request. The handler's false result shows up
            // only as IsHandledButFailed.
            Assert.True(bad.Request());
            Assert.True(bad.IsHandledButFailed);

            GameSystem.UnregisterModule(calc);
        }

        [Fact]
        public void ChoreWaitsForTheReplyOfALaterFrame()
        {
            var calc = new SlowCalcModule();
            var asker = new AskerModule();
            GameSystem.RegisterModule(calc, ModulePriority.Default);
            GameSystem.RegisterModule(asker, ModulePriority.Default);

            new Go().Dispatch();
            // The Go handler is now suspended waiting for the reply, so Result is still -1.
            Assert.Equal(-1, asker.Result);
            // Five frames cover SlowCalcModule's one-update wait and the delivery of the reply
            // back to the asker's chore.
            RunFrames(5);
            Assert.Equal(9, asker.Result);

            GameSystem.UnregisterModule(asker);
            GameSystem.UnregisterModule(calc);
        }

        [Fact]
        public void OnlyReplyWaitsOnTheReplyAsOfTheRequest()
        {
            var calc = new SlowCalcModule();
            GameSystem.RegisterModule(calc, ModulePriority.Default);

            var req = new AddReq { A = 2, B = 2 };
            // Returns true as soon as SlowCalcModule takes the request, even though it has not
            // replied yet.
            Assert.True(GameSystem.Request(req, "asker"));
            // The wait is created after the request was sent and still triggers when the later
            // reply arrives.
            var wait = WaitFor.OnlyReply(req);
            RunFrames(3);
            Assert.True(wait.IsTriggered);

            GameSystem.UnregisterModule(calc);
        }

        [Fact]
        public void CanceledReplyWaitLeavesNoReplyHandler()
        {
            var calc = new SlowCalcModule();
            GameSystem.RegisterModule(calc, ModulePriority.Default);

            ChoreSignalReply<AddReq> wait = null;
            // Assigning inside the yield keeps the signal reachable for the asserts after the
            // chore is canceled.
            IEnumerator Asker() { yield return wait = WaitFor.Reply(new AddReq { A = 1, B = 1 }); }
            Chore.Execute(Asker()).Cancel();
            RunFrames(3);
            // The handler still runs and fills Sum with 1 + 1 = 2, but the canceled wait is never
            // triggered.
            Assert.Equal(2, wait.Req.Sum);
            Assert.False(wait.IsTriggered);

            GameSystem.UnregisterModule(calc);
        }

        [Fact]
        public void RequestNobodyHandlesIsNotAnswered()
        {
            var replies = 0;
            var req = new OrphanReq();

            // Returns false and never calls the callback, because no handler exists for OrphanReq.
            Assert.False(GameSystem.Request(req, r => replies++));
            Assert.False(req.FlagHandled);
            Assert.False(req.IsHandledButFailed);

            // the reply handler of the unanswered request is not left behind
            req.Reply();
            Assert.Equal(0, replies);
        }

        [Fact]
        public void FSMChangesStateOnAMessageOfItsCurrentState()
        {
            var door = new DoorModule();
            GameSystem.RegisterModule(door, ModulePriority.Default);
            // Registering runs OnRegistered, so the FSM is already in Closed here.
            Assert.Equal(DoorModule.State.Closed, door.Fsm.CurrentState);

            Assert.True(new DoorModule.OpenCall().Dispatch());
            Assert.Equal(DoorModule.State.Open, door.Fsm.CurrentState);
            Assert.Equal(DoorModule.State.Closed, door.Fsm.PrevState);
            Assert.Equal(new[] { "closed", "closed end", "open" }, door.Log);

            // the message handler belongs to Closed only
            Assert.False(new DoorModule.OpenCall().Dispatch());

            // A name that matches no State value returns false and leaves the FSM in Open.
            Assert.False(door.Fsm.SwitchTo("Ajar"));
            Assert.Equal("Open", door.Fsm.CurrentStateName);

            GameSystem.UnregisterModule(door);
        }

        [Fact]
        public void FSMUpdatingFollowsIgnoreFinishedAndConcurrentMode()
        {
            var lamp = new Lamp();
            // The lamp itself is the owner whose [FSM] methods are looked up. No module
            // registration is involved.
            lamp.Fsm.Setup(lamp, Lamp.State.Off);
            // Three frames, each an FSM update followed by EndFrame.
            void Frames()
            {
                for (var i = 0; i < 3; i++)
                {
                    lamp.Fsm.Update();
                    GameSystem.EndFrame();
                }
            }

            Frames();
            Assert.Equal(1, lamp.OffCalls);
            lamp.Fsm.SwitchTo(Lamp.State.On);
            Frames();
            Assert.Equal(3, lamp.OnCalls);
            Assert.Equal(3, lamp.ChoreSteps);
            lamp.Fsm.SwitchTo(Lamp.State.Off);
            Frames();
            // Entering Off again allows one more call, so the count goes from 1 to 2.
            Assert.Equal(2, lamp.OffCalls);

            lamp.Fsm.Cleanup();
        }

        public class ThrowingModule : Module
        {
            public override void Update() { throw new System.InvalidOperationException("broken module"); }
        }

        public class CountingModule : Module
        {
            public int Updates;
            public override void Update() { Updates++; }
        }

        /// <summary>
        /// ModulePriority.Early puts the throwing module's Update before the counter's on every
        /// frame. The counter still reaching 3 shows that the throw does not skip later modules.
        /// </summary>
        [Fact]
        public void AModuleWhoseUpdateThrowsLeavesTheLaterModulesUpdating()
        {
            var broken = new ThrowingModule();
            var counter = new CountingModule();
            GameSystem.RegisterModule(broken, ModulePriority.Early);
            GameSystem.RegisterModule(counter, ModulePriority.Default);
            // The finally block unregisters the throwing module even when an assert fails, so it
            // cannot throw in later tests.
            try
            {
                RunFrames(3);
                Assert.Equal(3, counter.Updates);
            }
            finally
            {
                GameSystem.UnregisterModule(counter);
                GameSystem.UnregisterModule(broken);
            }
        }

        public class ConnectorWatch : Module
        {
            public List<TcpChannelConnector.Connected> Results = new List<TcpChannelConnector.Connected>();

            /// <summary>
            /// Receives only Connected messages dispatched under the "ConnectorTest" filter, the
            /// name the test passes to InitiateConnect.
            /// </summary>
            [Handler("ConnectorTest")]
            void Handler(TcpChannelConnector.Connected msg) { Results.Add(msg); }
        }

        // TcpChannelConnector (as EditorCommandClient uses it): after a good connect, a second connect to a port nobody
        // listens on any more must be reported as failed, not as success with the old channel.
        [Fact]
        public void ConnectorReportsAFailedReconnectAsFailed()
        {
            var watch = new ConnectorWatch();
            GameSystem.RegisterModule(watch, ModulePriority.Default);
            // Port 0 lets the OS choose a free port, which is read back from LocalEndpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var connector = new TcpChannelConnector();
            TcpClient accepted = null;
            try
            {
                Assert.True(connector.InitiateConnect("127.0.0.1", port, "ConnectorTest", false));
                // The result arrives asynchronously, so this pumps up to 500 frames with 2 ms
                // sleeps and stops at the first result.
                for (var i = 0; i < 500 && watch.Results.Count < 1; i++) { RunFrames(1); Thread.Sleep(2); }
                Assert.Single(watch.Results);
                Assert.True(watch.Results[0].Success);
                // Accepts the pending connection so the finally block can close it.
                accepted = listener.AcceptTcpClient();
                // Closing the channel and stopping the listener leave nothing on the port for the
                // second connect.
                watch.Results[0].Channel.Close(false);
                listener.Stop();

                Assert.True(connector.InitiateConnect("127.0.0.1", port, "ConnectorTest", false));
                for (var i = 0; i < 500 && watch.Results.Count < 2; i++) { RunFrames(1); Thread.Sleep(2); }
                Assert.Equal(2, watch.Results.Count);
                // The failed reconnect carries Success false and no channel, and the connector is
                // no longer connecting.
                Assert.False(watch.Results[1].Success);
                Assert.Null(watch.Results[1].Channel);
                Assert.False(connector.IsConnecting);
            }
            finally
            {
                // Cleanup, then the accepted client, the listener and the module. This runs
                // whether or not the asserts passed.
                connector.Cleanup();
                accepted?.Close();
                listener.Stop();
                GameSystem.UnregisterModule(watch);
            }
        }
    }
}
