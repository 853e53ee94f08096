/*
 * Animates Unity transforms, UI graphics and renderer materials with coroutines. A Data object
 * describes one tween: which properties to drive, their start and end values, the easing, the
 * delay, the duration and callbacks. PlayTween waits out the delay, then each frame applies every
 * flagged property from the TimeTracker's progress. After that it snaps to the final values and
 * runs the end callbacks. Play runs one or many tweens in parallel. TweenAnimationChore runs the
 * same tweens but keeps their chores so they can be cancelled.
 */
using Melvezo;
using System.Collections;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    public class TweenAnimation
    {
        /// <summary>
        /// Flags combine, so one Data can drive several properties in the same tween.
        /// </summary>
        [Flags]
        public enum AnimationType
        {
            Position = 1 << 0,
            GlobalPosition = 1 << 1,
            AnchoredPosition = 1 << 2,
            Scale = 1 << 3,
            Alpha = 1 << 4,
            Rotation = 1 << 5,
            ShakeRotation = 1 << 6,
            ShakePosition = 1 << 7
        }

        public class Data
        {
            public AnimationType AnimType;
            /// <summary>
            /// Maps tracker progress in 0..1 to a weight. When it is null the weight is -1, and
            /// that value is passed as it stands to the properties that use it.
            /// </summary>
            public Func<float, float> EasingFunc;
            /// <summary>
            /// Used only when both X and Y functions are set. Then the position kinds ease x and y
            /// separately and leave z at 0.
            /// </summary>
            public Func<float, float> EasingFuncX;
            public Func<float, float> EasingFuncY;
            public GameObject GameObject;
            public RectTransform RectTr;
            public Transform Tr;
            public Text Text;
            public CanvasGroup CanvasGroup;
            public Graphic Graphic;
            public SpineCharacter SpineCharacter;
            public Vector3 PositionFrom;
            public Vector3 PositionTo;
            public Vector3 GlobalPositionFrom;
            public Vector3 GlobalPositionTo;
            public Vector3 AnchoredPositionFrom;
            public Vector3 AnchoredPositionTo;
            public Vector3 ScaleFrom;
            public Vector3 ScaleTo;
            public Quaternion RotationFrom;
            public Quaternion RotationTo;
            public float AlphaFrom;
            public float AlphaTo;
            public float ShakeRotationAmount;
            public float ShakePositionAmount;
            /// <summary>
            /// When true, each frame's shake offset is added to the current position, so offsets
            /// build up and nothing is restored at the end. When false, shakes are offset from the
            /// position captured at start, and that position is restored.
            /// </summary>
            public bool DynamicPosition;
            public float Duration;
            /// <summary>
            /// Waited in game seconds before FuncOnStart runs.
            /// </summary>
            public float Delay;

            public Action FuncOnStart;
            public Action FuncOnEnd;
            public Action UpdateFunc;

            public bool HasType(AnimationType type)
            {
                return AnimType.HasFlag(type);
            }
        }

        public static IEnumerator Play(Data data)
        {
            yield return PlayTween(data);
        }

        /// <summary>
        /// Each tween runs as its own chore, all started together. The coroutine ends when every
        /// one has finished.
        /// </summary>
        public static IEnumerator Play(List<Data> dataList)
        {
            var choreSignals = new List<ChoreSignalChoreFinished>();
            foreach (var data in dataList)
            {
                var chore = Chore.Execute(PlayTween(data));
                choreSignals.Add(WaitFor.Chore(chore));
            }
            yield return WaitFor.All(choreSignals);
        }

        public static TweenAnimationChore CreateChore(Data data)
        {
            return new TweenAnimationChore(data);
        }

        public static TweenAnimationChore CreateChore(List<Data> dataList)
        {
            return new TweenAnimationChore(dataList);
        }

        private static IEnumerator PlayTween(Data data)
        {
            if (0.0f < data.Delay)
                yield return WaitFor.GameSeconds(data.Delay);
            if (data.FuncOnStart != null)
                data.FuncOnStart();
            // Falls back to RectTr so data that sets only a RectTransform still works with the
            // transform setters, since RectTransform derives from Transform.
            data.Tr = data.Tr ?? data.RectTr;
            // Captured after the delay and FuncOnStart, so anything the start callback changes is
            // what the shake restores at the end.
            var originalRotation = data.Tr != null ? data.Tr.localRotation : Quaternion.identity;
            var originalPosition = data.Tr != null ? data.Tr.localPosition : Vector3.zero;
            var tracker = TimeTracker.Create(data.Duration);
            while (!tracker.IsIntervalOver)
            {
                var t = data.EasingFunc != null ? data.EasingFunc(tracker.IntervalRate01) : -1;
                var tx = data.EasingFuncX != null ? data.EasingFuncX(tracker.IntervalRate01) : -1;
                var ty = data.EasingFuncY != null ? data.EasingFuncY(tracker.IntervalRate01) : -1;
                if (data.HasType(AnimationType.Position))
                {
                    // The per-axis path uses clamped Mathf.Lerp. The single-curve path uses
                    // LerpUnclamped, so an easing that overshoots goes past the target. For
                    // example, a weight of 1.1 from 0 to 100 gives 110.
                    if (tx != -1 && ty != -1)
                        SetPosition(data, new Vector3(Mathf.Lerp(data.PositionFrom.x, data.PositionTo.x, tx), Mathf.Lerp(data.PositionFrom.y, data.PositionTo.y, ty)));
                    else
                        SetPosition(data, Vector3.LerpUnclamped(data.PositionFrom, data.PositionTo, t));
                }
                if (data.HasType(AnimationType.GlobalPosition))
                {
                    if (tx != -1 && ty != -1)
                        SetGlobalPosition(data, new Vector3(Mathf.Lerp(data.GlobalPositionFrom.x, data.GlobalPositionTo.x, tx), Mathf.Lerp(data.GlobalPositionFrom.y, data.GlobalPositionTo.y, ty)));
                    else
                        SetGlobalPosition(data, Vector3.LerpUnclamped(data.GlobalPositionFrom, data.GlobalPositionTo, t));
                }
                if (data.HasType(AnimationType.AnchoredPosition))
                {
                    if (tx != -1 && ty != -1)
                        SetAnchoredPosition(data, new Vector3(Mathf.Lerp(data.AnchoredPositionFrom.x, data.AnchoredPositionTo.x, tx), Mathf.Lerp(data.AnchoredPositionFrom.y, data.AnchoredPositionTo.y, ty)));
                    else
                        SetAnchoredPosition(data, Vector2.LerpUnclamped(data.AnchoredPositionFrom, data.AnchoredPositionTo, t));
                }
                if (data.HasType(AnimationType.Scale))
                    SetScale(data, Vector3.LerpUnclamped(data.ScaleFrom, data.ScaleTo, t));
                if (data.HasType(AnimationType.Alpha))
                    SetAlpha(data, Mathf.Lerp(data.AlphaFrom, data.AlphaTo, t));
                if (data.HasType(AnimationType.ShakeRotation))
                {
                    // The random z from the unit sphere lies in -1..1 and is scaled by the amount
                    // and by the tracker's InverseIntervalRate01. The result replaces the whole
                    // local rotation with a z-only rotation.
                    var RoratAmount = UnityEngine.Random.insideUnitSphere.z * data.ShakeRotationAmount;
                    var rotation = Quaternion.Euler(new Vector3(0, 0, RoratAmount * tracker.InverseIntervalRate01));
                    SetRotation(data, rotation);
                }
                if (data.HasType(AnimationType.ShakePosition))
                {
                    var position = data.DynamicPosition ? data.Tr.localPosition : originalPosition;
                    // x and y come from separate random samples.
                    position.x += UnityEngine.Random.insideUnitSphere.x * data.ShakePositionAmount;
                    position.y += UnityEngine.Random.insideUnitSphere.y * data.ShakePositionAmount;
                    SetPosition(data, position);
                }
                // Applied after ShakeRotation, so if both flags are set this rotation is the one
                // left for the frame.
                if (data.HasType(AnimationType.Rotation))
                    SetRotation(data, Quaternion.LerpUnclamped(data.RotationFrom, data.RotationTo, t));
                if (data.UpdateFunc != null)
                    data.UpdateFunc();
                yield return WaitFor.Update();
            }

            // The last frame's progress may stop short of 1, so each flagged property is set to
            // its end value here.
            if (data.HasType(AnimationType.Position))
                SetPosition(data, data.PositionTo);
            if (data.HasType(AnimationType.GlobalPosition))
                SetGlobalPosition(data, data.GlobalPositionTo);
            if (data.HasType(AnimationType.AnchoredPosition))
                SetAnchoredPosition(data, data.AnchoredPositionTo);
            if (data.HasType(AnimationType.Scale))
                SetScale(data, data.ScaleTo);
            if (data.HasType(AnimationType.Alpha))
                SetAlpha(data, data.AlphaTo);
            if (data.HasType(AnimationType.ShakeRotation))
                SetRotation(data, originalRotation);
            if (data.HasType(AnimationType.ShakePosition) && !data.DynamicPosition)
                SetPosition(data, originalPosition);
            if (data.HasType(AnimationType.Rotation))
                SetRotation(data, data.RotationTo);
            // UpdateFunc runs once more after the final values are set, then FuncOnEnd runs.
            if (data.UpdateFunc != null)
                data.UpdateFunc();
            if (data.FuncOnEnd != null)
                data.FuncOnEnd();
        }

        /// <summary>
        /// Each setter does nothing when its target is missing, so a Data can leave unused targets
        /// null.
        /// </summary>
        private static void SetPosition(Data data, Vector3 position)
        {
            if (data.Tr == null)
                return;
            data.Tr.localPosition = position;
        }

        private static void SetGlobalPosition(Data data, Vector3 position)
        {
            if (data.Tr == null)
                return;
            data.Tr.position = position;
        }

        /// <summary>
        /// Uses RectTr directly, not the Tr fallback.
        /// </summary>
        private static void SetAnchoredPosition(Data data, Vector2 anchoredPosition)
        {
            if (data.RectTr == null)
                return;
            data.RectTr.anchoredPosition = anchoredPosition;
        }

        private static void SetScale(Data data, Vector3 scale)
        {
            if (data.Tr == null)
                return;
            data.Tr.localScale = scale;
        }

        private static void SetRotation(Data data, Quaternion rotation)
        {
            if (data.Tr == null)
                return;
            data.Tr.localRotation = rotation;
        }

        /// <summary>
        /// Sets alpha on every target that is given. A SpineCharacter takes the place of the
        /// renderer walk over GameObject.
        /// </summary>
        private static void SetAlpha(Data data, float alpha)
        {
            if (data.CanvasGroup != null) 
                data.CanvasGroup.alpha = alpha;
            if (data.Graphic != null)
                data.Graphic.color = data.Graphic.color.OverrideAlpha(alpha);
            if (data.Text != null)
                data.Text.color = data.Text.color.OverrideAlpha(alpha);
            if (data.SpineCharacter != null)
                data.SpineCharacter.Skeleton.A = alpha;
            else
            {
                if (data.GameObject == null)
                    return;
                // Renderer.materials returns per-renderer material instances in Unity, so the
                // alpha changes below apply to those instances and not to shared materials.
                var Renderers = data.GameObject.GetComponentsInChildren<Renderer>();
                foreach(var Renderer in Renderers)
                {
                    foreach (var material in Renderer.materials)
                    {
                        // _Alpha is preferred. _Color's alpha is set only when there is no _Alpha
                        // property.
                        if(material.HasProperty("_Alpha"))
                            material.SetFloat("_Alpha", alpha);
                        else if(material.HasProperty("_Color"))
                        {
                            var colorValue = material.GetColor("_Color");
                            colorValue.a = alpha;
                            material.SetColor("_Color", colorValue);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the chore of each running tween so End can cancel those still executing.
        /// </summary>
        public class TweenAnimationChore : ChoreBase
        {
            private List<Data> animData;
            private List<Chore> animChores = new List<Chore>();
            public TweenAnimationChore(List<Data> dataList)
            {
                animData = dataList;
            }
            public TweenAnimationChore(Data data)
            {
                animData = new List<TweenAnimation.Data> { data };
            }

            public override IEnumerator Start()
            {
                // A null or empty list finishes at once.
                if (animData == null || animData.Count == 0)
                    yield break;

                animChores.Clear();
                var choreSignals = new List<ChoreSignal>();
                foreach (var data in animData)
                {
                    var chore = Chore.Execute(PlayTween(data));
                    animChores.Add(chore);
                    choreSignals.Add(WaitFor.Chore(chore));
                }

                yield return WaitFor.All(choreSignals);
            }

            /// <summary>
            /// Cancels every tween chore still running, then drops both lists.
            /// </summary>
            public override void End(Chore chore)
            {
                foreach (var c in animChores)
                {
                    if (c.IsExecuting)
                        c.Cancel();
                }
                animChores = null;
                animData = null;
            }
        }
    }


}
