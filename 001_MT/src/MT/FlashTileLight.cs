/*
 * A tile light that flashes once and then removes itself. After an optional game-time delay,
 * intensity rises with BackOut easing over 20% of LifeTime, holds for 40% and falls over the last
 * 40%, then the light cleans itself up. Setup and cleanup each dispatch a message carrying the
 * light, so listeners can track live flashes.
 */
using Melvezo;
using MT.Model;
using UnityEngine;

namespace MT
{
    public class FlashTileLight : TileLight, IResettableEntity<FlashTileLight.Option>
    {
        [Managed]
        private Chore lightChore;

        public float Delay { get; protected set; }
        public float LifeTime { get; protected set; }
        public float Intensity { get; protected set; }

        public void Setup(Option option)
        {
            BeginSetup();
            {
                Position = option.Position;
                SpecularColor = option.Color;
                // Starts dark, so nothing shows during the delay.
                SpecularIntensity = 0.0f;
                SpecularShiness = NormalMapOptions.SpecularShiness;
                LightRange = option.Range;
                LifeTime = option.LifeTime;
                Delay = option.Delay;
                Intensity = option.Intensity;

                // Started inside the setup block, so it begins only with the option values above
                // in place.
                lightChore = Chore.Execute(LightChore);
            }
            EndSetup();
            new Setuped { Light = this }.Dispatch();
        }

        protected override void OnCleanup()
        {
            new CleaningUp { Light = this }.Dispatch();
        }

        private System.Collections.IEnumerator LightChore()
        {
            if (Delay > 0.0f)
            {
                yield return WaitFor.GameSeconds(Delay);
            }

            // With a LifeTime of 1, this gives 0.2 seconds rising, 0.4 holding and 0.4 falling.
            var inTracker = TimeTracker.Create(LifeTime * 0.2f);
            while (!inTracker.IsIntervalOver)
            {
                var rate = Easing.BackOut(inTracker.IntervalRate01);
                SpecularIntensity = rate * Intensity;
                yield return WaitFor.Update();
            }

            yield return WaitFor.GameSeconds(LifeTime * 0.4f);

            var outTracker = TimeTracker.Create(LifeTime * 0.4f);
            while (!outTracker.IsIntervalOver)
            {
                var rate = Easing.BackOut(outTracker.IntervalRate01);
                // Mirrors the rise, going from Intensity down towards 0 with the same easing.
                SpecularIntensity = Intensity - rate * Intensity;
                yield return WaitFor.Update();
            }

            // Ends the light once the fade is done, which dispatches CleaningUp.
            yield return Exitable.Cleanup(this);
            yield break;
        }

        public struct Option
        {
            public Vector2 Position;
            public Color Color;
            public RangeI Range;
            public float LifeTime;
            public float Delay;
            public float Intensity;
        }
    }
}
