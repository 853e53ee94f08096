/*
 * Runs a tile light that moves in a straight line and fades in and out over its lifetime. Setup
 * copies the Option into properties between BeginSetup and EndSetup, starts LightChore and sends a
 * Setuped message; OnCleanup sends CleaningUp. LightChore waits Delay game seconds, then each
 * frame sets the specular intensity from fade trackers and moves Position along Dir at Speed, and
 * finally cleans the light up.
 */
using Melvezo;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MT
{
    public class MovingTileLight : TileLight, IResettableEntity<MovingTileLight.Option>
    {
        [Managed]
        Chore lightChore;

        public struct Option
        {
            public Vector2 From;
            public Vector2 Dir;
            public float Speed;
            public Color Color;
            public RangeI Range;
            public float LifeTime;
            public float Delay;
            public float Intensity;
        }

        public Vector2 Dir { get; protected set; }
        public float Speed { get; protected set; }
        public float LifeTime { get; protected set; }
        public float Delay { get; protected set; }
        public float Intensity { get; protected set; }

        public MovingTileLight()
        { }

        public void Setup(Option option)
        {

            this.BeginSetup();
            {
                Position = option.From;
                Dir = option.Dir;
                Speed = option.Speed;
                SpecularColor = option.Color;
                // Intensity starts at zero so the light stays dark during Delay until LightChore
                // raises it.
                SpecularIntensity = 0;
                SpecularShiness = Model.NormalMapOptions.SpecularShiness;
                LightRange = option.Range;
                LifeTime = option.LifeTime;
                Delay = option.Delay;
                Intensity = option.Intensity;

                lightChore = Chore.Execute(LightChore);
            }
            this.EndSetup();

            new Setuped { Light = this }.Dispatch();
        }

        protected override void OnCleanup()
        {
            new CleaningUp { Light = this }.Dispatch();
        }

        IEnumerator LightChore ()
        {
            if (Delay > 0f)
                yield return WaitFor.GameSeconds(Delay);

            // Each fade lasts 0.02 s, or half of LifeTime if that is shorter. Example: LifeTime
            // 0.5 gives fadeTime 0.02, so outTracker is created with 0.48 and 0.02.
            float fadeTime = Mathf.Min(LifeTime*0.5f, 0.02f);
            var inTracker = TimeTracker.Create(fadeTime);
            var outTracker = TimeTracker.Create(LifeTime - fadeTime, fadeTime);
            var tracker = TimeTracker.Create(LifeTime);
            var from = Position;
            while (!tracker.IsIntervalOver)
            {
                // The fade-in rate times the inverse fade-out rate scales Intensity, so the
                // fade-in and fade-out share one expression.
                this.SpecularIntensity = inTracker.IntervalRate01 * outTracker.InverseIntervalRate01 * Intensity;
                // 로컬 좌표계에서 이동시켜야한다.
                this.Position = from + Dir * tracker.ElapsedTime * Speed;
                yield return WaitFor.Update();
            }

            // Cleans up the light once LifeTime has elapsed, which sends CleaningUp through
            // OnCleanup.
            yield return Exitable.Cleanup(this);
        }
    }
}
