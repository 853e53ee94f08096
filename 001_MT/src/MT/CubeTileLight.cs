/*
 * Runs a rainbow tile light that waits an optional delay, fades in, holds and fades out over its
 * lifetime, and then cleans itself up. It overrides ApplyMaterialProperty so that each cell gets a
 * color from a looping gradient, chosen by the cell's angle around the light and by time, and an
 * intensity scaled by its distance within LightRange. Setup starts the coroutine, fills the
 * gradient and dispatches Setuped.
 */
using System;
using System.Collections;
using UnityEngine;
using Melvezo;

namespace MT
{
    public class CubeTileLight : TileLight, IResettableEntity<CubeTileLight.Option>
    {
        public struct Option
        {
            public Vector2 Position;
            public RangeI Range;
            public float LifeTime;
            public float Delay;
        }
        
        [Managed]
        private Chore lightChore = null;

        /// <summary>
        /// Filled once in Setup and sampled for every cell in ApplyMaterialProperty.
        /// </summary>
        private Gradient gradient = new Gradient();

        public float Delay { get; protected set; }
        public float LifeTime { get; protected set; }

        public void Setup(Option option)
        {
            BeginSetup();
            
            Position = option.Position;
            SpecularIntensity = 0f;
            SpecularShiness = Model.NormalMapOptions.SpecularShiness;
            LightRange = option.Range;
            LifeTime = option.LifeTime;
            Delay = option.Delay;

            lightChore = Chore.Execute(LightChore);

            EndSetup();

            // The first and last color keys are the same, so wrapping the sample position from 1
            // back to 0 shows no seam.
            gradient.SetKeys(
                new GradientColorKey[]
                {
                    new GradientColorKey(new Color32(246, 18, 0, 255), 0f),
                    new GradientColorKey(new Color32(65, 255, 0, 255), 0.16f),
                    new GradientColorKey(new Color32(255, 213, 22, 255), 0.32f), 
                    new GradientColorKey(new Color32(0, 90, 255, 255), 0.48f),
                    new GradientColorKey(new Color32(0, 222, 255, 255), 0.64f),
                    new GradientColorKey(new Color32(255, 67, 221, 255), 0.8f),
                    new GradientColorKey(new Color32(246, 18, 0, 255), 1f),
                },
                new GradientAlphaKey[]
                {
                    new GradientAlphaKey(0f, 1f),
                    new GradientAlphaKey(1f, 1f),
                }
            );

            new Setuped { Light = this }.Dispatch();
        }

        protected override void OnCleanup()
        {
            new CleaningUp { Light = this }.Dispatch();
        }

        public void UpdatePosition(Vector2 cellPos)
        {
            Position = cellPos;
        }

        public override void ApplyMaterialProperty(MaterialPropertyBlock propertyBlock, Vector2 cellPos)
        {
            Vector2 diff = cellPos - Position;
            diff.y = -diff.y;
            propertyBlock.SetVector("_LightDir", diff.normalized);

            // Clamped to the 0 to 1 range, so cells farther than the range get zero intensity
            // rather than a negative value.
            float proportion = Number.Proportion(LightRange.Min, diff.magnitude, LightRange.Max, targetFrom: 1f, targetTo: 0f);
            proportion = Mathf.Clamp01(proportion); // 타일에서 멀어져 음수로 되지 않도록 함
            
            // Vector3.Angle gives 0 to 180 degrees from straight up. Mirroring it for cells on the
            // left extends it to a full 0 to 360 sweep.
            float angle = Vector3.Angle(Vector3.up, diff);

            // 오른쪽(양수)인지 왼쪽(음수)인지 판단
            var sign = Vector3.Dot(Vector3.right, diff);
            if(sign < 0f)
            {
                angle = 360f - angle;
            }

            // The sample position is the angle as a fraction of a full turn plus twice the elapsed
            // time, wrapped into 0 to 1. The colors therefore rotate around the light, completing
            // one cycle every half second.
            Color color = gradient.Evaluate(Mathf.Repeat(Time.time * 2f + Number.Proportion(0f, angle, 360f, 0f, 1f), 1f));

            propertyBlock.SetColor("_SpecularColor", color);
            propertyBlock.SetFloat("_SpecularIntensity", SpecularIntensity * proportion);
            propertyBlock.SetFloat("_SpecularShininess", SpecularShiness);
        }

        private IEnumerator LightChore()
        {
            if(Delay > 0f)
            {
                yield return WaitFor.GameSeconds(Delay);
            }

            // LifeTime is split into 20% fade-in, 60% hold and 20% fade-out. For example, LifeTime
            // 1 gives 0.2, 0.6 and 0.2 seconds after Delay.
            var inTracker = TimeTracker.Create(time: LifeTime * 0.2f, type: ClockType.UnityFrameTime);
            while(inTracker.IsIntervalOver == false)
            {
                float t = Easing.BackOut(inTracker.IntervalRate01);

                SpecularIntensity = t;

                yield return WaitFor.Update();
            }

            yield return WaitFor.GameSeconds(LifeTime * 0.6f);

            var outTracker = TimeTracker.Create(time: LifeTime * 0.2f, type: ClockType.UnityFrameTime);
            while(outTracker.IsIntervalOver == false)
            {
                float t = Easing.BackOut(outTracker.IntervalRate01);

                SpecularIntensity = 1f - t;

                yield return WaitFor.Update();
            }
            
            yield return Exitable.Cleanup(this);
        }
    }
}
