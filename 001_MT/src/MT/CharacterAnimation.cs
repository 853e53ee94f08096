/*
 * Drives a Spine character's animations by turning each AnimType into a clip name and sending it
 * to a CompositeSpineCharacter, either to play now or to queue at the tail. Play, QueueAtTail and
 * PlayRandom each send one clip. PlayIdle starts a Chore coroutine that builds a six-slot idle
 * round, sends it, and builds a new round each time the round finishes. The shared state is
 * currentTrackEntry: every play path stores the last entry it sent, and the Completed handler
 * raises AnimationCompleted only for that entry. The idle loop waits on that message. Initialize
 * must run before the play methods, since they all use spineCharacter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Melvezo;
using UnityEngine;

namespace MT
{
    public class CharacterAnimation : EntityBase
    {
        /// <summary>
        /// Dispatched from this object when the entry stored in currentTrackEntry finishes.
        /// PlayIdleImpl waits on it before a tail-queued start and after each idle round.
        /// </summary>
        public class AnimationCompleted : MessageBase
        {
        }

        /// <summary>
        /// The explicit values on the story clear entries continue the implicit count, since Yes2
        /// lands on 42. None at -1 has no clip and maps to an empty name.
        /// </summary>
        public enum AnimType
        {
            None = -1,

            // 고정 모션
            Aha = 0,
            Angry,
            Awkward,
            Change,
            Change2,
            Change3,
            Change4,
            Change5,
            Clapping,
            Disappoint, // 실망
            Headache,
            Hey,
            Highfive1,
            Joy1,
            Joy2,
            Laugh1,
            Laugh2,
            Lookaround,
            No,
            Realize,
            Sad,
            Satisfy,
            Shameful,
            Sorry,
            Speaking1,
            Speaking2,
            Speaking3,
            Speaking5,
            Standing,
            Standing2,
            Success,
            Suggest,
            Surprise,
            Suspicion,
            Talking1,
            Talking2,
            Talking3,
            Talking4,
            Talking5,
            Thinking,
            Walk,
            Yes,
            Yes2,
            
            // 스토리 클리어 연출 시 사용하는 애니메이션
            StoryClear_JamieHouse_01_1 = 43, // 각 스토리별로 1, 2, 3 번째 연출에서 사용하는 클립 이름이 다르기 때문에 클립명에 스토리 타이틀 명을 붙임.
            StoryClear_JamieHouse_01_2 = 44, // 각 스토리별로 1, 2, 3 번째 연출에서 사용하는 클립 이름이 다르기 때문에 클립명에 스토리 타이틀 명을 붙임.
            StoryClear_JamieHouse_01_3 = 45, // 각 스토리별로 1, 2, 3 번째 연출에서 사용하는 클립 이름이 다르기 때문에 클립명에 스토리 타이틀 명을 붙임.
        }
        
        public enum AnimGroup
        {
            DressRoom,
            ChangeOutfit,
            CostumeView,
        }

        /// <summary>
        /// Picks the list MakeRandomIdleAnimationQueue draws from and, for human characters, which
        /// buffer animation fills the even slots.
        /// </summary>
        public enum IdleAnimType
        {
            Standing,
            Talking,
            DressRoom,
        }
        
        /// <summary>
        /// Number of slots in one idle round. Even indices hold buffer animations and odd ones hold
        /// random idle motions, so six gives three of each.
        /// </summary>
        private const int SIZE_OF_IDLE_ANIMATION_QUEUE = 6;
        
        private CompositeSpineCharacter       spineCharacter;
        private Spine.TrackEntry              currentTrackEntry;
        /// <summary>
        /// The running idle coroutine from PlayIdle. Play, QueueAtTail, PlayIdle and Stop clean it
        /// up first, so the loop cannot later replace what they start.
        /// </summary>
        [Managed] private Chore       chore;
        

        private readonly List<AnimType> standingIdleAnimations = new List<AnimType>
        {
            AnimType.Talking1,
            AnimType.Talking2,
            AnimType.Talking3,
            AnimType.Talking4,
            AnimType.Talking5,
        };
        /// <summary>
        /// This list is empty, so in a Talking idle round every odd slot falls back to the buffer
        /// animation.
        /// </summary>
        private readonly List<AnimType> talkingIdleAnimations = new List<AnimType>
        {

        };
        /// <summary>
        /// Idle DressRoom draws from the talking and change motions but leaves out Change3.
        /// </summary>
        private readonly List<AnimType> dressRoomIdleAnimations = new List<AnimType>
        {
            AnimType.Talking1,
            AnimType.Talking2,
            AnimType.Talking3,
            AnimType.Talking4,
            AnimType.Talking5,
            AnimType.Change,
            AnimType.Change2,
            AnimType.Change4,
            AnimType.Change5,
        };
        
        /// <summary>
        /// The three lists below serve PlayRandom; one is chosen per AnimGroup value.
        /// </summary>
        private readonly List<AnimType> dressRoomAnimations = new List<AnimType>
        {
            AnimType.Talking1,
            AnimType.Talking2,
            AnimType.Talking3,
            AnimType.Talking4,
            AnimType.Talking5,
            AnimType.Change,
            AnimType.Change2,
            AnimType.Change3,
            AnimType.Change4,
            AnimType.Change5,
        };

        private readonly List<AnimType> changeOutfitAnimations = new List<AnimType>
        {
            AnimType.Change,
            AnimType.Change2,
            AnimType.Change3,
            AnimType.Change4,
            AnimType.Change5,
        };

        private readonly List<AnimType> costumeViewAnimations = new List<AnimType>
        {
            AnimType.Talking1,
            AnimType.Talking2,
            AnimType.Talking3,
            AnimType.Talking4,
            AnimType.Talking5,
            AnimType.Change,
            AnimType.Change2,
            AnimType.Change3,
            AnimType.Change4,
            AnimType.Change5,
        };
        
        //------------------------------------------------------------------------------------------
        public void Initialize(CompositeSpineCharacter spineComponent_)
        {
            BeginInitialize();
            
            spineCharacter          = spineComponent_;
            // Registers this object as the character's receiver. OnCleanup clears it and nulls
            // spineCharacter, which is the condition PlayIdleImpl checks to end its loop.
            spineCharacter.Receiver = this;
            
            EndInitialize();
        }

        protected override void OnCleanup()
        {
            spineCharacter.Receiver = null;
            spineCharacter          = null;
        }

        /// <summary>
        /// Completions of older entries are ignored. Because every play path overwrites
        /// currentTrackEntry, only the newest entry raises AnimationCompleted; in an idle round
        /// that is the last slot. Clearing the field first keeps it to one dispatch per entry.
        /// </summary>
        [Handler]
        private void Handler(CompositeSpineCharacter.Completed msg)
        {
            // 추가 애니메이션이 다른 애니메이션에서 덮어쓰지 않도록 엔트리를 확인.
            if (msg.Entry == currentTrackEntry)
            {
                currentTrackEntry = null;
                new AnimationCompleted().Dispatch(this);
            }
        }

        /// <summary>
        /// Returns true only when a clip was sent to the character. Ignored types and types without
        /// a clip name return false.
        /// </summary>
        public bool Play(AnimType animType, bool isLoop = false)
        {
            // The idle loop is stopped before the clip is checked, so it ends even when this call
            // returns false.
            Smart.Cleanup(ref chore);

            // Animations the character reports as ignored are skipped without touching the current
            // track.
            if (spineCharacter.IsIgnoredAnim(animType))
            {
                return false;
            }

            var clipName = GetClipName(animType);

            if (!clipName.IsNullOrEmpty())
            {
                currentTrackEntry = spineCharacter.Play(clipName, isLoop);
                return true;
            }

            return false;
        }

        public void PlayIdle(IdleAnimType type, bool queueAtTail = false)
        {
            Smart.Cleanup(ref chore);
            // The previous idle coroutine is cleaned up before the new one starts, so at most one
            // idle loop runs for this object.
            chore = Chore.Execute(PlayIdleImpl(type, queueAtTail));
        }
        
        public void PlayRandom(AnimGroup group, bool queueAtTail = false)
        {
            // Copies the group's list so ignored animations can be removed without changing the
            // shared field.
            List<AnimType> filtered = new List<AnimType>();

            switch (group)
            {
                case AnimGroup.DressRoom:
                    filtered.AddRange(dressRoomAnimations);
                    break;

                case AnimGroup.ChangeOutfit:
                    filtered.AddRange(changeOutfitAnimations);
                    break;

                case AnimGroup.CostumeView:
                    filtered.AddRange(costumeViewAnimations);
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(group), group, null);
            }

            // Decrementing i after RemoveAt rechecks the element that shifted into the same index.
            // For [a, b, c] with a and b ignored, a is removed at i 0, b moves to index 0 and is
            // removed, leaving [c].
            for(var i = 0; i < filtered.Count; ++i)
            {
                if(spineCharacter.IsIgnoredAnim(filtered[i]))
                {
                    filtered.RemoveAt(i);
                    --i;
                }
            }

            string clipName = null;
            if(0 < filtered.Count)
            {
                // Integer Random.Range excludes the upper bound, so the index stays inside
                // filtered.
                var randomIndex = UnityEngine.Random.Range(0, filtered.Count);
                var animType = filtered[randomIndex];

                clipName = GetClipName(animType);
            }

            // Covers both an empty filtered list and a type without a clip name. Nothing is
            // played, and currentTrackEntry keeps its old value.
            if(clipName.IsNullOrEmpty())
            {
                return;
            }

            // In both branches the returned entry becomes the one whose completion raises
            // AnimationCompleted.
            if(queueAtTail)
            {
                currentTrackEntry = spineCharacter.QueueAtTail(clipName, false);
            }
            else
            {
                currentTrackEntry = spineCharacter.Play(clipName, false);
            }
        }

        public void QueueAtTail(AnimType animType, bool isLoop = false)
        {
            Smart.Cleanup(ref chore);

            // An empty clip name makes this call a no-op apart from the chore cleanup above.
            var clipName = GetClipName(animType);

            if (!clipName.IsNullOrEmpty())
            {
                currentTrackEntry = spineCharacter.QueueAtTail(clipName, isLoop);
            }
        }
        
        public void Stop()
        {
            Smart.Cleanup(ref chore);
            // Cleared before stopping so that a Completed message for the old entry no longer
            // matches and raises no AnimationCompleted.
            currentTrackEntry = null;
            spineCharacter.Stop();
        }

        /// <summary>
        /// Static, so it works without an initialized instance. The story clear clips keep their
        /// mixed-case names, while the fixed motions are lower case.
        /// </summary>
        public static string GetClipName(AnimType animType)
        {
            switch (animType)
            {
                // 고정 모션
                case AnimType.Aha:                return "aha";
                case AnimType.Angry:              return "angry";
                case AnimType.Awkward:            return "awkward";
                case AnimType.Change:             return "change";
                case AnimType.Change2:            return "change2";
                case AnimType.Change3:            return "change3";
                case AnimType.Change4:            return "change4";
                case AnimType.Change5:            return "change5";
                case AnimType.Clapping:           return "clapping";
                case AnimType.Disappoint:         return "disappoint";
                case AnimType.Headache:           return "headache";
                case AnimType.Hey:                return "hey";
                case AnimType.Highfive1:          return "highfive1";
                case AnimType.Joy1:               return "joy1";
                case AnimType.Joy2:               return "joy2";
                case AnimType.Laugh1:             return "laugh1";
                case AnimType.Laugh2:             return "laugh2";
                case AnimType.Lookaround:         return "lookaround";
                case AnimType.No:                 return "no";
                case AnimType.Realize:            return "realize";
                case AnimType.Sad:                return "sad";
                case AnimType.Satisfy:            return "satisfy";
                case AnimType.Shameful:           return "shameful";
                case AnimType.Sorry:              return "sorry";
                case AnimType.Speaking1:          return "speaking1";
                case AnimType.Speaking2:          return "speaking2";
                case AnimType.Speaking3:          return "speaking3";
                case AnimType.Speaking5:          return "speaking5";
                case AnimType.Standing:           return "standing";
                case AnimType.Standing2:          return "standing2";
                case AnimType.Success:            return "success";
                case AnimType.Suggest:            return "suggest";
                case AnimType.Surprise:           return "surprise";
                case AnimType.Suspicion:          return "suspicion";
                case AnimType.Talking1:           return "talking1";
                case AnimType.Talking2:           return "talking2";
                case AnimType.Talking3:           return "talking3";
                case AnimType.Talking4:           return "talking4";
                case AnimType.Talking5:           return "talking5";
                case AnimType.Thinking:           return "thinking";
                case AnimType.Walk:               return "walk";
                case AnimType.Yes:                return "yes";
                case AnimType.Yes2:               return "yes2";
                case AnimType.StoryClear_JamieHouse_01_1:   return "StoryClear_JamieHouse_01_1";
                case AnimType.StoryClear_JamieHouse_01_2:   return "StoryClear_JamieHouse_01_2";
                case AnimType.StoryClear_JamieHouse_01_3:   return "StoryClear_JamieHouse_01_3";
                default:
                    // None and any value without a case reach here. Play, PlayRandom and
                    // QueueAtTail test for this empty result to skip playback.
                    UnityEngine.Debug.LogWarning($"클립명이 지정되지 않은 애니메이션 타입입니다. AnimType: {animType}");
                    return string.Empty;
            }
        }

        private List<AnimType> MakeRandomIdleAnimationQueue(IdleAnimType type)
        {
            List<AnimType> animationRepertoire;
            switch (type)
            {
                case IdleAnimType.Standing: animationRepertoire = standingIdleAnimations;    break;
                case IdleAnimType.Talking:  animationRepertoire = talkingIdleAnimations; break;
                case IdleAnimType.DressRoom:  animationRepertoire = dressRoomIdleAnimations; break;
                default: throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
            
            // Ignored animations are dropped once per round, so the odd slots below draw only from
            // playable motions.
            List<AnimType> filtered = new List<AnimType>();
            foreach (var anim in animationRepertoire)
            {
                if (!spineCharacter.IsIgnoredAnim(anim))
                {
                    filtered.Add(anim);
                }
            }
            
            // 대기 모션 큐를 만듦.
            List<AnimType> animations = new List<AnimType>(SIZE_OF_IDLE_ANIMATION_QUEUE);
            for (var i = 0; i < SIZE_OF_IDLE_ANIMATION_QUEUE; ++i)
            {
                // 타입에 따라 지정된 버퍼 애니메이션.
                var bufferAnimation = AnimType.Standing;
                // Non-human characters keep Standing in every buffer slot. For human Standing
                // idle, each slot rolls separately through RandomEx.Probability(0.7f) between
                // Standing2 and Standing. Human Talking idle always uses Standing2, and human
                // DressRoom idle keeps Standing.
                if (spineCharacter.IsHumanType())
                {
                    if (type == IdleAnimType.Standing)
                    {
                        bufferAnimation = (RandomEx.Probability(0.7f)) ? AnimType.Standing2 : AnimType.Standing;
                    }
                    else if(type == IdleAnimType.Talking)
                    {
                        bufferAnimation = AnimType.Standing2;
                    }
                }

                // 짝수는 버퍼로 처리
                if (i % 2 == 0)
                {
                    animations.Add(bufferAnimation);
                }
                // 홀수는 대기 모션
                else
                {
                    // With an empty filtered list the slot repeats the buffer animation, so the
                    // round still holds six entries.
                    animations.Add(0 < filtered.Count ? filtered[UnityEngine.Random.Range(0, filtered.Count)] : bufferAnimation);
                }
            }

            return animations;
        }

        /// <summary>
        /// Runs inside the Chore started by PlayIdle. It loops until OnCleanup clears
        /// spineCharacter or the chore is cleaned up.
        /// </summary>
        private IEnumerator PlayIdleImpl(IdleAnimType type, bool queueAtTail = false)
        {
            // Waits only when an entry this object started is still tracked. With no current
            // entry, the new round starts at once.
            if (queueAtTail && currentTrackEntry != null)
            {
                yield return WaitFor.Message<AnimationCompleted>(this);
            }

            while (true)
            {
                // 스파인 컴포넌트가 null 이 되었으면 완전히 제거되어서 루프 종료.
                if (spineCharacter == null)
                    yield break;

                // 대기 모션 큐 생성.
                List<AnimType> animations = MakeRandomIdleAnimationQueue(type);

                // The first slot goes through Play and the rest through QueueAtTail, so the six
                // clips run in order. currentTrackEntry ends up as the last slot's entry, which is
                // what the wait below depends on.
                for (var i = 0; i < animations.Count; ++i)
                {
                    currentTrackEntry = i == 0 ? 
                        spineCharacter.Play(GetClipName(animations[i]), false) : 
                        spineCharacter.QueueAtTail(GetClipName(animations[i]), false);

                    // Only plain Standing is shortened. With AnimationStart 0, a 2 second clip and
                    // a roll of 0.75, AnimationEnd becomes 1.5, so the buffer ends somewhere
                    // between half and all of its length.
                    if (animations[i] == AnimType.Standing)
                    {
                        // 대기 모션이 출력될 때는 애니메이션의 중간에만 종료되도록 설정.
                        //  예) 랜덤하게 50% ~ 100% 구간에서 종료.
                        currentTrackEntry.AnimationEnd = 
                            currentTrackEntry.AnimationStart 
                            + currentTrackEntry.Animation.Duration 
                            * UnityEngine.Random.Range(0.5f, 1f);
                    }
                }

                // 현재 큐의 모션이 끝날 때까지 대기.
                yield return WaitFor.Message<AnimationCompleted>(this);
            }
        }
    }
}
