/*
 * Town button for the ticket machine, sliding in and out along X rather than Y. Its visibility
 * check disposes the running status loop and restarts it only while the menu is visible and the
 * machine is accessible. That loop shows the "on" icon when a ticket can be received, or the "off"
 * icon with a localized short countdown of the remaining cooldown. A click sends the selection
 * message and opens the machine's dialog.
 */
using System.Collections;
using Melvezo;
using MT.Model;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    public class TicketMachineMenu : MenuEntity
    {
        [Injection] private TicketMachineModule module = null;

        [SceneObject("UIRoot/TownMenuCanvas/TicketMachine")]
        public override RectTransform RectTr { get; protected set; } = null;
        [SceneObject("UIRoot/TownMenuCanvas/TicketMachine")]
        public override Button Button { get; protected set; } = null;
        [SceneObject("UIRoot/TownMenuCanvas/TicketMachine/TicketMachine_On")]
        public RectTransform IconOn { get; protected set; } = null;
        [SceneObject("UIRoot/TownMenuCanvas/TicketMachine/TicketMachine_Off")]
        public RectTransform IconOff { get; protected set; } = null;
        [SceneObject("UIRoot/TownMenuCanvas/TicketMachine/Timer")]
        public RectTransform TimerTr { get; protected set; } = null;
        [SceneObject("UIRoot/TownMenuCanvas/TicketMachine/Timer/Text")]
        public Text TimeText { get; protected set; } = null;

        [Managed] private Chore updateChore = null;
        
        public override MenuType MenuType => MenuType.TicketMachine;

        protected override bool OnSetup()
        {
            // Every evaluation tears down the old loop first, so a hidden menu stops polling and
            // repeated checks leave at most one loop.
            CheckVisibleCondition = value =>
            {
                Smart.Cleanup(ref updateChore);
                
                if (value && module.CanAccessMachine())
                {
                    updateChore = Chore.Execute(UpdateChore);
                    return true;
                }

                return false;
            };

            return base.OnSetup();
        }

        [Handler("TownMenuCanvas/TicketMachine", ChoreScheme.Single)]
        private IEnumerator Handler(InputAssistant.Clicked msg)
        {
            // Clicks on a menu that is not visible are ignored before any sound or message.
            if (IsVisible.Equals(false))
                yield break;
            
            SoundModule.PlaySound("ButtonClick");
            SelectedMsg.Dispatch();

            module.ShowDialog();
        }

        protected override void Show()
        {
            // Shown X is 75 and hidden X is -125, so the slide covers 200 units.
            RectTr.anchoredPosition = RectTr.anchoredPosition.OverrideX(75f);
        }

        protected override void Hide()
        {
            RectTr.anchoredPosition = RectTr.anchoredPosition.OverrideX(-125f);
        }

        protected override IEnumerator ShowAnimation()
        {
            // From -125 to 75 over 0.3 seconds with a back-out ease; LerpUnclamped allows
            // overshoot past 75, and the final line snaps back to it.
            var from = RectTr.anchoredPosition.OverrideX(-125f);
            var to = RectTr.anchoredPosition.OverrideX(75f);
            var tracker = TimeTracker.Create(0.3f);
            while (tracker.IsIntervalOver.Equals(false))
            {
                var t = Easing.BackOut(tracker.IntervalRate01);
                RectTr.anchoredPosition = Vector2.LerpUnclamped(from, to, t);
                yield return WaitFor.Update();
            }

            RectTr.anchoredPosition = to;
        }

        protected override IEnumerator HideAnimation()
        {
            var from = RectTr.anchoredPosition.OverrideX(75f);
            var to = RectTr.anchoredPosition.OverrideX(-125f);
            // Hiding takes half the time, 0.15 seconds, with a linear ease.
            var tracker = TimeTracker.Create(0.15f);
            while (tracker.IsIntervalOver.Equals(false))
            {
                var t = Easing.Linear(tracker.IntervalRate01);
                RectTr.anchoredPosition = Vector2.LerpUnclamped(from, to, t);
                yield return WaitFor.Update();
            }

            RectTr.anchoredPosition = to;
        }

        private IEnumerator UpdateChore()
        {
            while (true)
            {
                // Icons and timer are exclusive: ready shows only the on icon, cooldown shows the
                // off icon plus the timer.
                if (module.CanReceiveTicket())
                {
                    IconOn.SetActive(true);
                    IconOff.SetActive(false);
                    TimerTr.SetActive(false);
                }
                else
                {
                    IconOn.SetActive(false);
                    IconOff.SetActive(true);
                    TimerTr.SetActive(true);
                    // Remaining cooldown is read again on each pass, so the label counts down
                    // between passes.
                    var timeSpan = module.GetRemainCooldownTime();
                    TextExForLocalize.SetText(TimeText, I18N.GetLocalizedTimeSpanShort(timeSpan));
                }
                
                // The loop runs until the visibility check disposes the chore.
                yield return WaitFor.GameSeconds();
            }
        }
    }
}
