/*
 * Shows up to two UI spine characters under the dialog canvas and drives them with messages.
 * OnSetup creates a root object and parents it to "UIRoot/DialogCanvas" when that object is found.
 * A Show message builds the left character and the flipped right character under that root, plays
 * their animations and posts Shown. Animation only replays clips on whichever characters exist,
 * and Hide destroys both and posts Hidden. The left and right fields are shared by all handlers,
 * and OnCleanup clears them before destroying the root.
 */
using System.Collections.Generic;
using Melvezo;
using MT.Common;
using UnityEngine;

namespace MT
{
    /// <summary>
    /// 대화 창 위에 좌우 캐릭터(기본: 제이미, 제롬)를 띄워 애니메이션을 보여줍니다.
    /// Show, Animation, Hide 메시지로 조작합니다.
    /// </summary>
    public class UICharacterEffect : ResettableEntity
    {
        #region Messages
        public class Show : MessageBase
        {
            public bool ShowLeft = true;
            public bool ShowRight = true;
            /// <summary> 이미 보이는 중이어도 다시 만듭니다. </summary>
            public bool ShowLeftForce;
            public bool ShowRightForce;

            public string LeftCharacterId = DEFAULT_LEFT_CHARACTER;
            public string RightCharacterId = DEFAULT_RIGHT_CHARACTER;
            public List<CostumeItem> LeftCostumes = new List<CostumeItem>();
            public List<CostumeItem> RightCostumes = new List<CostumeItem>();
            /// <summary>
            /// These positions are local to the effect's root, so the default places the characters
            /// 300 units left and right of it.
            /// </summary>
            public Vector3 LeftCharacterPosition = new Vector3(-300f, -270f);
            public Vector3 RightCharacterPosition = new Vector3(300f, -270f);

            /// <summary>
            /// None means no one-shot clip, and in that case the loop clip starts at once instead
            /// of being queued.
            /// </summary>
            public CharacterAnimation.AnimType LeftAnimation = CharacterAnimation.AnimType.None;
            public CharacterAnimation.AnimType RightAnimation = CharacterAnimation.AnimType.None;
            public CharacterAnimation.AnimType LeftAnimationLoop = CharacterAnimation.AnimType.Standing;
            public CharacterAnimation.AnimType RightAnimationLoop = CharacterAnimation.AnimType.Standing;

            /// <summary>
            /// The same order is used for both characters.
            /// </summary>
            public int SortingOrder;
        }

        public class Shown : MessageBase
        {
        }

        public class Animation : MessageBase
        {
            public CharacterAnimation.AnimType LeftCharacter = CharacterAnimation.AnimType.None;
            public CharacterAnimation.AnimType RightCharacter = CharacterAnimation.AnimType.None;
            /// <summary>
            /// In this message the loops default to None, so a message that sets only a one-shot
            /// clip plays it with nothing queued after it.
            /// </summary>
            public CharacterAnimation.AnimType LeftAnimationLoop = CharacterAnimation.AnimType.None;
            public CharacterAnimation.AnimType RightAnimationLoop = CharacterAnimation.AnimType.None;
        }

        public class Hide : MessageBase
        {
            public bool Instant;
        }

        public class Hidden : MessageBase
        {
        }
        #endregion

        private const string DEFAULT_LEFT_CHARACTER = "jamie";
        private const string DEFAULT_RIGHT_CHARACTER = "jerome";
        private const string PARENT_PATH = "UIRoot/DialogCanvas";

        private Transform root;
        private CompositeSpineCharacter left;
        private CompositeSpineCharacter right;

        protected override bool OnSetup()
        {
            var parent = GameObject.Find(PARENT_PATH);
            root = new GameObject("UICharacterEffect").transform;
            // If the canvas is missing, the root stays at the top of the scene and characters are
            // still created under it.
            if (parent != null)
                root.SetParent(parent.transform, false);
            return true;
        }

        protected override void OnCleanup()
        {
            Clear();
            if (root != null)
                Object.Destroy(root.gameObject);
            root = null;
        }

        public Vector3 GetLeftChracterBonePosition(string boneName)
        {
            // Returns Vector3.zero when no left character is shown.
            return left != null ? left.GetBonePosition(boneName) : Vector3.zero;
        }

        public Vector3 GetRightChracterBonePosition(string boneName)
        {
            return right != null ? right.GetBonePosition(boneName) : Vector3.zero;
        }

        [Handler]
        private void Handler(Show msg)
        {
            // A side is rebuilt when forced, or when it is requested and absent. A requested side
            // that already exists keeps its old character id and costumes.
            if (msg.ShowLeftForce || (msg.ShowLeft && left == null))
                left = Create(left, msg.LeftCharacterId, msg.LeftCostumes, msg.LeftCharacterPosition, false, msg.SortingOrder);
            if (msg.ShowRightForce || (msg.ShowRight && right == null))
                right = Create(right, msg.RightCharacterId, msg.RightCostumes, msg.RightCharacterPosition, true, msg.SortingOrder);

            // Animations run on both sides, including sides that were not rebuilt by this message.
            Play(left, msg.LeftAnimation, msg.LeftAnimationLoop);
            Play(right, msg.RightAnimation, msg.RightAnimationLoop);

            // Shown is sent through a delayed dispatch with zero delay rather than directly from
            // this handler.
            new Shown().DelayedDispatch(0f);
        }

        [Handler]
        private void Handler(Animation msg)
        {
            Play(left, msg.LeftCharacter, msg.LeftAnimationLoop);
            Play(right, msg.RightCharacter, msg.RightAnimationLoop);
        }

        [Handler]
        private void Handler(Hide msg)
        {
            Clear();
            new Hidden().DelayedDispatch(0f);
        }

        private CompositeSpineCharacter Create(CompositeSpineCharacter old, string characterId, List<CostumeItem> costumes, Vector3 position, bool flipX, int sortingOrder)
        {
            // The previous character is released first, so a forced rebuild does not leave two
            // characters on one side. An empty id or a missing root then returns null, which
            // empties that side.
            UICharacterManager.Cleanup(old);
            if (characterId.IsNullOrEmpty() || root == null)
                return null;

            var character = UICharacterManager.Create(characterId, Vector3.one, position, flipX, sortingOrder, root, true);
            // Costumes from the message go on after Create has applied the worn wardrobe, and
            // Apply commits them.
            foreach (var costume in costumes)
                character.SetCostume(costume);
            character.Apply();
            return character;
        }

        private static void Play(CompositeSpineCharacter character, CharacterAnimation.AnimType animType, CharacterAnimation.AnimType loopType)
        {
            if (character == null)
                return;

            // If the one-shot is set and the loop is Standing, the one-shot plays once and
            // Standing is queued to loop after it. If the one-shot is None, Standing starts
            // looping at once. If both are None, nothing changes.
            bool hasAnim = animType != CharacterAnimation.AnimType.None;
            if (hasAnim)
                character.Play(CharacterAnimation.GetClipName(animType), false);
            if (loopType != CharacterAnimation.AnimType.None)
            {
                if (hasAnim)
                    character.QueueAtTail(CharacterAnimation.GetClipName(loopType), true);
                else
                    character.Play(CharacterAnimation.GetClipName(loopType), true);
            }
        }

        private void Clear()
        {
            // Cleanup accepts null, so this is safe when only one side, or neither, exists.
            UICharacterManager.Cleanup(left);
            UICharacterManager.Cleanup(right);
            left = null;
            right = null;
        }
    }
}
