/*
 * Runs a tile light that fades in quickly and then keeps drifting its specular intensity toward
 * random targets for as long as it stays initialized. Setup fills position, color, shininess and
 * range between BeginSetup and EndSetup, starts the light coroutine and dispatches a Setuped
 * message. Cleanup dispatches CleaningUp.
 */
using System;
using System.Collections;
using UnityEngine;
using Melvezo;

namespace MT
{
    public class BulbTileLight : TileLight, IResettableEntity<BulbTileLight.Option>
    {
        public struct Option
        {
            public Vector2 Position;
            public Color Color;
            public RangeI Range;
        }
        
        [Managed]
        private Chore lightChore = null;

        public void Setup(Option option)
        {
            BeginSetup();
            
            Position = option.Position;
            SpecularColor = option.Color;
            // Intensity starts at zero so the coroutine's fade-in ramps the light up from dark.
            SpecularIntensity = 0f;
            SpecularShiness = Model.NormalMapOptions.SpecularShiness;
            LightRange = option.Range;

            lightChore = Chore.Execute(LightChore);

            EndSetup();

            new Setuped { Light = this }.Dispatch();
        }

        protected override void OnCleanup()
        {
            new CleaningUp { Light = this }.Dispatch();
        }
        
        private IEnumerator LightChore()
        {
            // A 0.1 second BackOut ease takes intensity from 0 to 1. BackOut can briefly overshoot
            // above 1 before it settles.
            var inTracker = TimeTracker.Create(time: 0.1f, type: ClockType.UnityFrameTime);
            while(inTracker.IsIntervalOver == false)
            {
                float t = Easing.BackOut(inTracker.IntervalRate01);

                SpecularIntensity = t * 1f;

                yield return WaitFor.Update();
            }

            yield return WaitFor.GameSeconds(1f);

            while(IsInitialized == true)
            {
                // Each cycle lasts 2 or 3 seconds, because the integer Random.Range excludes 4,
                // and picks a target between 0.3 and 1. It eases from the current value with
                // CircIn, so each cycle starts exactly where the previous one ended.
                var tracker = TimeTracker.Create(time: UnityEngine.Random.Range(2, 4), type: ClockType.UnityFrameTime);
                float fromValue = SpecularIntensity;
                float toValue = UnityEngine.Random.Range(0.3f, 1f);

                while(tracker.IsIntervalOver == false)
                {
                    float t = Easing.CircIn(tracker.IntervalRate01);

                    SpecularIntensity = Mathf.LerpUnclamped(fromValue, toValue, t);

                    yield return WaitFor.Update();
                }
            }
        }
    }
}
