/*
 * Moves a falling tile from a start offset down to its cell under simulated gravity, optionally
 * fading or zooming it. The constructor turns the option flags into bools and sets the alpha and
 * scale flags. Each frame, Start raises Velocity by StageOptions.GravitationalAccel, capped at
 * StageOptions.TerminalVelocity, and adds the distance moved to Trip. UpdateParams then maps Trip
 * over a landing distance of 1.28 to a 0–1 fraction that drives offset, alpha and scale.
 */
using System;
using System.Collections;
using System.Linq;
using Melvezo;
using MT.Model;
using UnityEngine;

namespace MT
{
    public class DropAnimation : TileAnimation
    {
        /// <summary>
        /// The flags can be combined. If both are set, FadeIn takes precedence over FadeOut and
        /// ZoomIn over ZoomOut.
        /// </summary>
        [Flags]
        public enum Option
        {
            None = 0,
            FadeIn = 1 << 0,
            FadeOut = 1 << 1,
            ZoomIn = 1 << 2,
            ZoomOut = 1 << 3,
        }
        
        public Vector3 From { get; private set; }
        public float Velocity { get; private set; }
        public float Trip { get; private set; }
        /// <summary>
        /// This is how far Trip has gone past the 1.28 landing distance; it is negative while the
        /// tile is still falling.
        /// </summary>
        public float ExcessTrip { get { return Trip - 1.28f; } }
        public Option Options { get; private set; }
        
        private bool fadeIn;
        private bool fadeOut;
        private bool zoomIn;
        private bool zoomOut;

        public DropAnimation(Vector3 from, float initialVelocity, float initialTrip, Option options)
        {
            From = from;
            Velocity = initialVelocity;
            Trip = initialTrip;
            Options = options;
            
            fadeIn = options.HasFlag(Option.FadeIn);
            fadeOut = options.HasFlag(Option.FadeOut);
            zoomIn = options.HasFlag(Option.ZoomIn);
            zoomOut = options.HasFlag(Option.ZoomOut);

            UseAlpha = fadeIn || fadeOut;
            UseScale = zoomIn || zoomOut;
        }

        //----------------------------- Public -------------------------------------//

        public override IEnumerator Start()
        {
            UseOffset = true;
            // The starting Trip is applied before the first yield, so the tile is already placed
            // on the first frame.
            UpdateParams();

            // If initialTrip is already 1.28 or more, the loop never runs and the tile keeps the
            // final pose that UpdateParams has just set.
            while (Trip < 1.28f)
            {
                yield return WaitFor.Update();

                // Velocity is capped before the move, so Trip grows by at most TerminalVelocity
                // times deltaTime per frame.
                Velocity = Mathf.Min(Velocity + StageOptions.GravitationalAccel * Time.deltaTime,
                    StageOptions.TerminalVelocity);
                Trip += Velocity * Time.deltaTime;
                UpdateParams();
            }
        }

        //----------------------------- Private ------------------------------------//

        private void UpdateParams()
        {
            // Trip is clamped to 0–1.28 and divided by 1.28. A Trip of 0.64 gives n = 0.5, which
            // places the tile halfway from From to zero.
            float piece = Mathf.Clamp(Trip, 0f, 1.28f);
            float n = Mathf.Clamp01(piece / 1.28f);

            // From plus lerp(0, -From, n) equals From times (1 - n), so the offset reaches zero
            // exactly when n is 1.
            Offset = From + Vector3.LerpUnclamped(Vector3.zero, -From, n);
            
            if (fadeIn)
            {
                Alpha = n;
            }
            else if(fadeOut)
            {
                Alpha = 1f - n;
            }
            
            if (zoomIn)
            {
                Scale = Vector3.LerpUnclamped(Vector3.zero, Vector3.one, n);
            }
            else if(zoomOut)
            {
                Scale = Vector3.LerpUnclamped(Vector3.one, Vector3.zero, n);
            }
        }
    }
}
