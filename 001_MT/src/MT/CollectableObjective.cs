/*
 * Base for goals whose items are counted only after a collecting effect finishes. Collect either
 * counts at once while Scouter is active, or starts an ObjectiveCollectingEffect and keeps it in
 * waitingEffects. When that effect's Completed message arrives, the handler plays a random collect
 * sound, cleans up and drops the effect, increments CollectedCount and completes on reaching
 * ObjectiveCount. Pending effects count toward CollectedAndWaitingCount, which drives piece
 * progress, IsCompleteReserved and the CompleteReserved message. OnSetup must run before any
 * Collect, since it sets ObjectiveCount.
 */
using Melvezo;
using System.Collections.Generic;
using UnityEngine;

namespace MT {
    public abstract class CollectableObjective : Objective {
        /// <summary>
        /// Dispatched when collected plus pending effects reach ObjectiveCount, which is before the
        /// final count actually lands.
        /// </summary>
        public class CompleteReserved : MessageBase { }

        public int ObjectiveCount { get; private set; }
        public int CollectedCount { get; private set; }

        /// <summary>
        /// CollectedCount + effects in waitingEffects
        /// IsCompleteReserved can be true even if IsCompleted is false
        /// </summary>
        public int CollectedAndWaitingCount => CollectedCount + waitingEffects.Count;
        public bool IsCompleteReserved => CollectedAndWaitingCount == ObjectiveCount;

        /// <summary>
        /// Effects started by Collect and not yet completed. This objective owns them and cleans
        /// each one up either on completion or in OnCleanup.
        /// </summary>
        List<ObjectiveCollectingEffect> waitingEffects = new List<ObjectiveCollectingEffect>();

        /// <summary>
        /// Candidate sound names, one of which is picked at random for each completed effect.
        /// </summary>
        List<string> collectSound = new List<string>();

        protected override bool OnSetup(ObjectiveInfo info) {
            ObjectiveCount = info.ObjectiveValue;
            CollectedCount = 0;
            return base.OnSetup(info);
        }

        protected override void OnCleanup() {
            base.OnCleanup();

            // In-flight effects are cleaned up so none outlive the objective, and the list is
            // cleared so stale effects stop counting as waiting.
            foreach(var i in waitingEffects) {
                i.Cleanup();
            }
            waitingEffects.Clear();
        }

        [Handler]
        void Handler(ObjectiveCollectingEffect.Completed msg) {
            // Completion messages for effects this objective did not start, or already removed,
            // are ignored.
            if(waitingEffects.Contains(msg.Effect) == false)
                return;

            PlayCollectSound();
            msg.Effect.Cleanup();
            waitingEffects.Remove(msg.Effect);

            // The sound and the removal above still happen after completion; only the count is
            // skipped, so CollectedCount cannot pass ObjectiveCount here.
            if(IsCompleted) {
                // 150339 Stage393에서 생성된 타일이 완전히 채워진 후에 Collect 이펙트를 받아 Objective가 성공되어 버리는 경우
                //        Spawned 시점에 아이템을 등록해주는 코드가 있으나, Spawned Dispatch 후에 Collect 요청이 들어옴.
                return;
            }

            CollectedCount++;
            UpdateObjective();

            if(CollectedCount == ObjectiveCount) {
                IsCompleted = true;
                DispatchCompleted();
            }
            
            DispatchChanged();
        }

        public bool IsCollecting() {
            return 0 < waitingEffects.Count;
        }

        public virtual bool IsCollectingTile(Tile tile) {
            return false;
        }

        public override float GetPieceProgress() {
            // Example: ObjectiveCount 10, 3 collected and 2 waiting gives 0.5. The clamp keeps the
            // result within 0 to 1 when the order-entity path lets the waiting count run past the
            // goal.
            return Mathf.Clamp((float)CollectedAndWaitingCount / ObjectiveCount, 0f, 1f);
        }

        public override int GetPieceCount() {
            // This can go negative when order-entity collects push CollectedAndWaitingCount above
            // ObjectiveCount.
            return ObjectiveCount - CollectedAndWaitingCount;
        }

        protected bool Collect(PointI collectedCell, EntityBase orderEntity, Vector3 offset) {
            // A collect is accepted while the goal is not yet fully reserved, or when the
            // destroying entity already backs a pending effect, so further destroys from that same
            // entity still get effects at the limit.
            if(CollectedAndWaitingCount < ObjectiveCount || CheckOrderEntities(orderEntity) == true) {
                // With Scouter active, the item is counted immediately with no effect, so
                // completion can happen within the same call.
                if(Scouter.IsActive() == true) {
                    // 카운팅을 바로 해도 되는 상황에는 바로 해줘서 alert중에 처리해 준다.
                    CollectedCount++;
                    UpdateObjective();

                    if(ObjectiveCount == CollectedCount) {
                        IsCompleted = true;
                        DispatchCompleted();
                    }

                    DispatchChanged();
                } else {
                    // Otherwise counting is deferred to the Completed handler, and only the
                    // reservation count rises now.
                    var effect = new ObjectiveCollectingEffect();
                    effect.Setup(TargetItem, collectedCell, offset);
                    effect.SetOrderEntity(orderEntity);
                    waitingEffects.Add(effect);

                    // This fires only when this call makes the sum exactly equal to
                    // ObjectiveCount.
                    if(CollectedAndWaitingCount == ObjectiveCount) {
                        new CompleteReserved().Dispatch();
                    }
                }

                return true;
            }

            // A refused collect leaves every count unchanged.
            return false;
        }

        protected bool Collect(PointI collectedCell, EntityBase orderEntity) { return Collect(collectedCell, orderEntity, Vector3.zero); }


        protected void AddCollectSound(string name) {
            collectSound.Add(name);
        }

        protected void AddCollectSound(string name, int number) {
            // Each index from 1 to number is formatted into name; for example, a name with a {0}
            // placeholder and number 3 adds three names ending in 1, 2 and 3. A number below 1
            // adds nothing.
            for(var i = 1; i <= number; i++) {
                AddCollectSound(string.Format(name, i));
            }
        }

        protected void PlayCollectSound() {
            if(collectSound.Count == 0) {
                return;
            }

            // The integer Random.Range excludes its upper bound, so any index from 0 to Count - 1
            // can be chosen.
            SoundModule.PlaySound(collectSound[Random.Range(0, collectSound.Count)], 1f, 0f);
        }

        protected int GetWaitingEffectsCount() { return waitingEffects.Count; }

        protected bool CheckOrderEntities(EntityBase e) {
            // 임시 해결책.
            // 목표물 수 보다 적게 destroy 발생시키고 연출은 목표물 수만큼 일어나는 상황 대응.
            // 170118_130
            // 타일 주문 상태를 리셋하지 않아도 되도록 변경.

            foreach(var item in waitingEffects) {
                if(item.HasOrderEntity(e) == true) {
                    return true;
                }
            }
            return false;
        }
    }
}
