/*
 * Plays the flying collection effect from a collected board cell to its ObjectiveItem in the UI,
 * then dispatches Completed, which ObjectiveItem handles by bouncing. OnSetup converts the cell
 * position through the stage camera's viewport into the UI camera's world space and starts
 * ProcessChore. Effects started on the same cell share a static timestamp table and are spaced
 * EFFECT_INTERVAL apart.
 */
using System.Collections.Generic;
using Melvezo;
using UnityEngine;

namespace MT
{
    public class ObjectiveCollectingEffect : ResettableEntity<ObjectiveItem, PointI, Vector3>
    {
        #region Message

        public class Completed : MessageBase
        {
            public ObjectiveCollectingEffect Effect;
        }

        #endregion Message

        [SceneObject("UIRoot/Camera")]
        Camera uiCamera;
        [Injection]
        StageCameraController stageCameraController;
        
        const float EFFECT_INTERVAL = 0.1f;
        
        [Managed]
        CollectingEffect effect;
        [Managed]
        Chore processChore;
        
        /// <summary>
        /// Shared by all instances, this holds the scheduled start time of the latest effect for
        /// each cell.
        /// </summary>
        static Dictionary<PointI, float> lastEffectTimes = new Dictionary<PointI, float>();

        public ObjectiveItem TargetItem { get; private set; }
        EntityBase orderEntity;

        protected override bool OnSetup(ObjectiveItem targetItem, PointI collectedCell, Vector3 offset)
        {
            TargetItem = targetItem;
            effect = new CollectingEffect();
            effect.Setup(targetItem.Sprite.sprite);
            effect.AddEffect(targetItem.CollectingEffectName);

            // 수집아이템의 scale 값이 1이라고 가정
            var screenPos = stageCameraController.Camera.WorldToViewportPoint(Coordinates.CellToWorld(collectedCell, 0) + offset);
            var to = uiCamera.ViewportToWorldPoint(screenPos);
            var delay = 0f;

            if (lastEffectTimes.ContainsKey(collectedCell))
            {
                // Example: a previous start at 10.0 and now at 10.03 give a delay of 0.07 and
                // store 10.1. A third effect at 10.05 then gets a diff of -0.05, a delay of 0.15,
                // and stores 10.2.
                var diff = Time.time - lastEffectTimes[collectedCell];
                delay = Mathf.Max(EFFECT_INTERVAL - diff, 0);
                lastEffectTimes.AddOrUpdate(collectedCell, Time.time + delay);
            }
            else
                lastEffectTimes.AddOrUpdate(collectedCell, Time.time);

            processChore = Chore.Execute(ProcessChore(to, targetItem.Sprite.transform.position, delay));
            return true;
        }

        protected override void OnCleanup()
        {
            orderEntity = null;
        }

        public void SetOrderEntity(EntityBase e) { orderEntity = e; }
        /// <summary>
        /// Compares by reference; OnCleanup resets the stored entity to null.
        /// </summary>
        public bool HasOrderEntity(EntityBase e) { return orderEntity == e; }

        System.Collections.IEnumerator ProcessChore(Vector3 from, Vector3 to, float delay)
        {
            if (delay > 0f)
                yield return WaitFor.GameSeconds(delay);
            
            effect.Play(from, to);

            // Waits for the completion message only if Play left the effect running.
            if (effect.IsPlaying)
                yield return WaitFor.Message<CollectingEffect.Completed>(effect);

            yield return Exitable.Dispatch(new Completed() {Effect = this}, null);
        }
    }
}
