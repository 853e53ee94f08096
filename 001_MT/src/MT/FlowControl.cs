/*
 * Runs a fixed sequence of flow steps whenever the stage is stable and a trigger arrives: stage
 * entry, stabilisation, stage finish or a DoFlowControlCall message. Each step sends a
 * FlowControlRequest and waits for replies. A reply setting Reset restarts from the first step,
 * and Stop suspends until resumed. Triggers while the stage is unstable are dropped. Triggers
 * while the chore runs only set a reserved flag, which the chore turns into one more pass.
 */
using Melvezo;
using System.Linq;
using UnityEngine;

namespace MT
{
    public class FlowControl : ResettableEntity
    {
        public enum Control
        {
            Continue,
            Reset,
            Stop
        }

        public enum Step
        {
            NextScene,
            CubeBooster,
            GiftBox,
            Shuffle,
            StageFinish,
            ActiveAdviser
        }

        public class FlowControlRequest : RequestBase
        {
            public Step Step;
            [Reply]
            public Control Control;
        }
        public class DoFlowControlCall : MessageBase
        {
        }

        [Managed]
        private Chore flowControlChore;

        private bool flowControlReserved;
        private bool flowControlAvailable;
        /// <summary>
        /// One request object is reused; Step and Control are rewritten before each send.
        /// </summary>
        private FlowControlRequest flowControlReq = new FlowControlRequest();

        protected override bool OnSetup()
        {
            flowControlChore = Chore.Create(FlowControlChore);
            Stage.StateQuery query = new Stage.StateQuery();
            // Starting availability comes from the current stage state, so a stage already stable
            // at setup accepts triggers.
            flowControlAvailable = query.Query() && query.IsStable;
            return true;
        }

        protected override void OnCleanup()
        {
        }

        [Handler]
        void Handler(StageDirectorModule.StageEntered msg)
        {
            DoFlowControl();
        }

        [Handler]
        void Handler(Stage.Stabled msg)
        {
            flowControlAvailable = true;
            DoFlowControl();
        }

        [Handler]
        void Handler(Stage.Unstabled msg)
        {
            // Blocks new triggers only; a pass already running is not stopped here.
            flowControlAvailable = false;
        }

        [Handler]
        void Handler(Stage.Finished msg)
        {
            DoFlowControl();
        }

        [Handler]
        void Handler(DoFlowControlCall msg)
        {
            DoFlowControl();
        }

        private System.Collections.IEnumerator FlowControlChore()
        {
            // The flag is cleared at the start of each pass, so a trigger during a pass causes
            // exactly one more pass, however many arrive.
            while (flowControlReserved)
            {
                flowControlReserved = false;
                yield return DoFlowControl(Step.NextScene);
                yield return DoFlowControl(Step.CubeBooster);
                yield return DoFlowControl(Step.GiftBox);
                yield return DoFlowControl(Step.Shuffle);
                yield return DoFlowControl(Step.StageFinish);
                yield return DoFlowControl(Step.ActiveAdviser);
            }
        }

        private System.Collections.IEnumerator DoFlowControl(Step step)
        {
            flowControlReq.Step = step;
            // Control defaults to Continue, so a step with no replying handler moves straight on.
            flowControlReq.Control = Control.Continue;
            yield return WaitFor.Reply(flowControlReq, step);

            switch (flowControlReq.Control)
            {
                case Control.Reset:
                    // Restarts the sequence from NextScene in a fresh chore.
                    yield return Exit.AndContinue(FlowControlChore());
                    yield break;
                case Control.Stop:
                    // Suspends the flow until it is resumed.
                    yield return WaitFor.Resume();
                    yield break;
            }
        }

        private void DoFlowControl()
        {
            if (!flowControlAvailable)
                return;

            flowControlReserved = true;
            // If the chore is already running, the reserved flag set above makes it loop again
            // instead.
            if (!flowControlChore.IsExecuting)
                flowControlChore.Execute();
        }
    }
}   
