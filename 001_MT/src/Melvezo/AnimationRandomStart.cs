/*
 * When an automatically playing Animation is enabled, moves its default clip's state to a random
 * time between Begin and End.
 */
using System;
using DG.Tweening;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Melvezo
{
    [RequireComponent(typeof(Animation))]
    [AddComponentMenu("SUF/AnimationRandomStart")]
    public class AnimationRandomStart : MonoBehaviour
    {
        public float Begin = 0f;
        public float End = 0f;

        private Animation anim;

        private void Awake()
        {
            anim = GetComponent<Animation>();
        }

        private void OnEnable()
        {
            if (!anim.playAutomatically) return;

            var clip = anim.clip;

            // Both zero means the whole clip; End is written back to the field and kept for later
            // enables, e.g. a 2 s clip gives a start between 0 and 2 s.
            if (Begin == 0f && End == 0f) End = clip.length;

            End = Mathf.Min(End, clip.length);
            Begin = Number.Clamp(0f, Begin, End);

            AnimationState first = anim[clip.name];
            if (first == null)
            {
                Debug.LogWarning("AnimationRandomStart.OnEnable(): Can't find the state for clip: " + clip.name);
                return;
            }

            first.time = Random.Range(Begin, End);
        }
    }
}
