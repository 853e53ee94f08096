/*
 * Runs a tile light that fades in to a given intensity, holds until TurnOff is called, and then
 * fades out and cleans itself up. Setup stores position, color, range and intensity, marks the
 * light as on and starts the coroutine. After its fade-in, the coroutine parks on WaitFor.Resume
 * while isOn is true. TurnOff clears the flag and resumes the parked chore. UpdatePosition moves
 * the light while it runs.
 */
using System;
using System.Collections;
using UnityEngine;
using Melvezo;

namespace MT
{
    public class ButterflyTileLight : TileLight, IResettableEntity<ButterflyTileLight.Option>
    {
        public struct Option
        {
            public Vector2 Position;
            public Color Color;
            public RangeI Range;
            public float Intensity;
        }
        
        [Managed]
        private Chore lightChore = null;
        private bool isOn = false;

        public float Intensity { get; protected set; }

        public void Setup(Option option)
        {
            BeginSetup();
            
            Position = option.Position;
            SpecularColor = option.Color;
            SpecularIntensity = 0f;
            SpecularShiness = Model.NormalMapOptions.SpecularShiness;
            LightRange = option.Range;
            Intensity = option.Intensity;

            // Set before the chore starts, because the coroutine reads this flag after its fade-in
            // to decide whether to wait.
            isOn = true;

            lightChore = Chore.Execute(LightChore);

            EndSetup();
            
            new Setuped { Light = this }.Dispatch();
        }

        protected override void OnCleanup()
        {
            new CleaningUp { Light = this }.Dispatch();
        }

        public void TurnOff()
        {
            isOn = false;
            
            // Resume is called only when the chore is actually parked. If TurnOff arrives during
            // the fade-in, the cleared flag makes the coroutine skip the wait and go straight to
            // fading out.
            if(lightChore != null
                && lightChore.IsWaitingForResume() == true)
            {
                lightChore.Resume();
            }
        }

        public void UpdatePosition(Vector2 cellPos)
        {
            Position = cellPos;
        }
        
        private IEnumerator LightChore()
        {
            var inTracker = TimeTracker.Create(time: 0.1f, type: ClockType.UnityFrameTime);
            while(inTracker.IsIntervalOver == false)
            {
                float t = Easing.BackOut(inTracker.IntervalRate01);

                // The ramp is scaled by the Intensity from Option, so BackOut's overshoot can
                // briefly exceed that value.
                SpecularIntensity = t * Intensity;

                yield return WaitFor.Update();
            }

            if(isOn == true)
            {
                yield return WaitFor.Resume();
            }

            var outTracker = TimeTracker.Create(time: 0.1f, type: ClockType.UnityFrameTime);
            while(outTracker.IsIntervalOver == false)
            {
                float t = Easing.BackOut(outTracker.IntervalRate01);

                // Mirrors the fade-in and takes intensity from Intensity toward 0. An overshooting
                // t can dip it slightly below zero for a frame.
                SpecularIntensity = (1f - t) * Intensity;

                yield return WaitFor.Update();
            }
            
            // Once fully faded, the light ends by cleaning itself up, so the owner does not have
            // to.
            yield return Exitable.Cleanup(this);
        }
    }
}
