/*
 * UI slot for one Objective, showing its sprite, remaining count and a completion mark. Each
 * handler ignores messages for any objective other than the one bound by SetObjective. Bounce
 * requests come from count changes of non-collectable objectives or from finished collecting
 * effects. They are counted in bounceCount and played one after another by a single chore that
 * exists only while the component is enabled.
 */
using Melvezo;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    public class ObjectiveItem : UnityUIComponent
    {
        [SceneObject("./Sprite")]
        Image sprite;
        public Image Sprite { get { return sprite; } }
        [SceneObject("./Text")]
        Text text;
        [SceneObject("./Complete")]
        Image complete;

        Objective targetObjective;

        Chore bounceAnimationChore;
        /// <summary>
        /// Number of bounces still to play; BounceAnimationChore plays them and decrements the
        /// count.
        /// </summary>
        int bounceCount;
        bool isLastItem;
        public string CollectingEffectName { get; set; }

        protected override void OnEnable()
        {
            base.OnEnable();
            bounceAnimationChore = Chore.Create(BounceAnimationChore);
        }

        protected override void OnDisable()
        {
            Smart.Cleanup(ref bounceAnimationChore);
            base.OnDisable();
        }

        [Handler]
        void Handler(Objective.Changed msg)
        {
            if (msg.Objective != targetObjective)
                return;

            text.SetText(msg.Objective.RemainCount.ToString());
            // This is checked before isLastItem is set, so the change that reaches zero still
            // bounces and later ones do not. Collectable objectives bounce when their collecting
            // effect completes instead.
            if (!isLastItem && !(msg.Objective is CollectableObjective))
                Bounce();
            if (msg.Objective.RemainCount <= 0)
                isLastItem = true;
        }

        [Handler]
        void Handler(ObjectiveCollectingEffect.Completed msg)
        {
            if (msg.Effect.TargetItem == this)
                Bounce();
        }

        [Handler]
        System.Collections.IEnumerator Handler(Objective.Completed msg)
        {
            if (msg.Objective != targetObjective)
                yield break;

            // Delays the completion mark by half a game second.
            yield return WaitFor.GameSeconds(0.5f);

            text.SetActive(false);
            complete.SetActive(true);
        }

        public void SetObjective(Objective objective)
        {
            targetObjective = objective;
            sprite.sprite = objective.Sprite;
            text.SetText(objective.RemainCount.ToString());
            text.SetActive(true);
            complete.SetActive(false);
        }

        void Bounce()
        {
            bounceCount++;

            // 미션 Fx
            FXPlayer fxPlayer = FXPlayer.PlayOneShot("FX/Prefab/Fx_get_block", Vector3.zero, 0.5f, "UIRoot/StageEffectCanvas");
            if (fxPlayer != null && fxPlayer.Fx != null)
            {
                fxPlayer.Fx.transform.position = transform.position;
            }

            // Only starts the chore when it is idle; a running chore picks up the added count
            // through its loop.
            if (!bounceAnimationChore.IsExecuting)
                bounceAnimationChore.Execute();
        }

        System.Collections.IEnumerator BounceAnimationChore()
        {
            while (bounceCount > 0)
            {
                var intervalRate01 = 0f;
                while (intervalRate01 < 1f)
                {
                    // A single bounce lasts 0.2 s, but while more are queued each one shortens to
                    // 0.05 s.
                    var interval = (bounceCount > 1) ? 0.05f : 0.2f;
                    intervalRate01 = Mathf.Clamp01(intervalRate01 + Time.deltaTime / interval);
                    var t = Easing.CircOut(intervalRate01);
                    // PingPong folds the eased value so the scale goes from 1 to 1.2 and back: t
                    // 0.25 gives 0.5, t 0.5 gives 1, and t 1 gives 0.
                    var pingPongT = Mathf.PingPong(t, 0.5f) * 2f;
                    sprite.transform.localScale = Vector3.LerpUnclamped(Vector3.one, new Vector3(1.2f, 1.2f, 1f), pingPongT);
                    
                    yield return WaitFor.Update();
                }
                
                sprite.transform.localScale = Vector3.one;
                bounceCount--;
            }
        }
    }
}
