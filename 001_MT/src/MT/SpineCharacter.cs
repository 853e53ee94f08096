/*
 * Builds and drives a Spine character. SpawnBody gets a skeleton from the injected SpineModule for
 * the body and skeleton types. Part skin names, colors, face offsets and a growth value are stored
 * on the object, and Apply pushes them onto the skeleton. Apply rebuilds the skin from scratch in
 * a fixed order: parts, attachment overrides, setup pose, colors, color overrides, growth, and
 * then a forced update. Animations play on track 0, falling back to the other body type's clips
 * and then to "talking1". Completions reach Receiver through one reused Completed message. Setup
 * must come first, since most members dereference the spawned skeleton.
 */
using Melvezo;
using Spine;
using Spine.Unity;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MT
{
    public class SpineCharacter : EntityBase, IResettableEntity<BodyType, SpineSkeletonType>
    {
        #region Field and Property

        /// <summary>
        /// Creates the skeleton and looks up animations per body type; it is assigned by injection,
        /// not in code here.
        /// </summary>
        [Injection]
        private SpineModule spineModule;

        /// <summary>
        /// Palette read only by ApplyColor; changes show only after ApplyColor or Apply runs.
        /// </summary>
        public Color BaseColor;
        public Color GradientColor;
        public Color HairColor;
        public Color HairColor2;
        public Color EyebrowColor;
        public Color EyelashesColor;
        public Color PupilColor;
        public Color PupilColor2;
        public Color LipsColor;

        private const string CHARACTER_PREFAB_PREFIX = "Character/SpineCharacter";

        private SpineSkeleton skeleton;
        /// <summary>
        /// A single instance reused for every completion: its fields are overwritten each time, so
        /// receivers should not hold on to it.
        /// </summary>
        private Completed completedMsg = new Completed();

        #endregion Field and Property

        #region properties

        public BodyType BodyType { get; private set; }
        public SpineSkeletonType SkeletonType { get; private set; }

        public string HeadSkin { get; set; }
        public string BodySkin { get; set; }
        public string HairSkin { get; set; }
        public string EyebrowSkin { get; set; }
        public string EyeSkin { get; set; }
        public string PupilSkin { get; set; }
        public string EyelashesSkin { get; set; }
        public string NoseSkin { get; set; }
        public string MouthSkin { get; set; }
        public string AccessorySkin { get; set; }
        public string JacketSkin { get; set; }
        public string PantsSkin { get; set; }
        public List<CharacterOverride> CharacterOverrides { get; protected set; }

        /// <summary>
        /// Face offsets and scales are read only inside Apply, and only for parts whose skin name
        /// is set.
        /// </summary>
        public Vector2 EyeOffset { get; set; }
        public Vector2 EyebrowOffset { get; set; }
        public Vector2 NoseOffset { get; set; }
        public Vector2 MouthOffset { get; set; }

        public Vector2 EyebrowScale { get; set; }
        public Vector2 NoseScale { get; set; }
        public Vector2 MouthScale { get; set; }
        /// <summary>
        /// Horizontal spread added per eyebrow: subtracted for the front control's offset and added
        /// for the rear's.
        /// </summary>
        public float EyebrowGap { get; set; }

        /// <summary>
        /// Effective range is 0 to 2 with 1 as neutral; ApplyGrowth clamps values beyond either
        /// end.
        /// </summary>
        public float Growth { get; set; }

        public Skeleton Skeleton
        {
            // Dereferences the spawned wrapper, so it throws a NullReferenceException before Setup
            // or after cleanup.
            get { return skeleton.Skeleton; }
        }

        public bool FlipX
        {
            get { return skeleton.Skeleton.ScaleX < 0; }

            // Writes exactly ±1, so any other horizontal scale magnitude is lost: ScaleX 2 becomes
            // -1 when flipped.
            set { skeleton.Skeleton.ScaleX = value ? -1 : 1; }
        }

        public bool IsActive
        {
            get { return Tr.GetActiveSelf(); }

            set { Tr.SetActive(value); }
        }

        public string Layer
        {
            get { return LayerMask.LayerToName(Tr.gameObject.layer); }
            set { Tr.SetLayer(value, true); }
        }

        public int SortingOrder
        {
            get { return skeleton.SortingOrder; }
            set { skeleton.SortingOrder = value; }
        }

        /// <summary>
        /// Target for Completed messages; while null, completions are dropped.
        /// </summary>
        public object Receiver { get; set; }

        public Transform Tr
        {
            get { return skeleton.Tr; }
        }

        #endregion properties

        #region public

        /// <summary>
        /// The types are stored before SpawnBody because it reads them to create the skeleton.
        /// CharacterOverrides starts empty on every setup.
        /// </summary>
        public void Setup(BodyType bodyType, SpineSkeletonType skeletnType)
        {
            BeginSetup();

            BodyType = bodyType;
            SkeletonType = skeletnType;

            CharacterOverrides = new List<CharacterOverride>();

            // 모델링 스폰
            SpawnBody();

            EndSetup();
        }

        /// <summary>
        /// Nulls the listed part names and the overrides, releases the skeleton, then resets the
        /// types and Receiver. Skeleton-based members need a new Setup afterwards.
        /// </summary>
        protected override void OnCleanup()
        {
            BodySkin = null;
            HairSkin = null;
            EyebrowSkin = null;
            EyeSkin = null;
            PupilSkin = null;
            EyelashesSkin = null;
            MouthSkin = null;
            AccessorySkin = null;
            JacketSkin = null;
            PantsSkin = null;
            CharacterOverrides = null;

            DespawnBody();

            BodyType = BodyType.None;
            SkeletonType = SpineSkeletonType.None;
            Receiver = null;
        }

        /// <summary>
        /// Replaces whatever is on track 0. An unknown name logs a warning and plays "talking1"
        /// instead, found through the same body-type fallback.
        /// </summary>
        public TrackEntry Play(string animationName, bool loop = false)
        {
            var animation = FindAnimation(animationName);

            if (animation == null)
            {
                Debug.LogWarning("존재하지 않는 애니메이션을 재생하려 했습니다. animationName = " + animationName);
                animation = FindAnimation("talking1");
                return skeleton.State.SetAnimation(0, animation, loop);
            }

            return skeleton.State.SetAnimation(0, animation, loop);
        }

        public void Stop()
        {
            // Clearing the track leaves the last animated pose on the skeleton, so ResetPose then
            // restores setup pose and growth.
            skeleton.State.ClearTrack(0);
            ResetPose();
        }

        /// <summary>
        /// Appends to track 0 behind what is already queued, with Spine's AddAnimation delay
        /// semantics. Unknown names fall back to "talking1" as in Play.
        /// </summary>
        public TrackEntry QueueAtTail(string animationName, bool loop = false, float delay = 0f)
        {
            var animation = FindAnimation(animationName);

            if (animation == null)
            {
                Debug.LogWarning("존재하지 않는 애니메이션을 재생하려 했습니다. animationName = " + animationName);
                animation = FindAnimation("talking1");
                return skeleton.State.AddAnimation(0, animation, loop, delay);
            }

            return skeleton.State.AddAnimation(0, animation, loop, delay);
        }

        /// <summary>
        /// Freezes on one frame by stopping time and seeking. Frames count at 30 per second, so
        /// frame 45 becomes TrackTime 1.5 seconds.
        /// </summary>
        public TrackEntry PauseAt(string animationName, int dopesheetFrame)
        {
            var entry = Play(animationName, false);
            entry.TimeScale = 0;
            entry.TrackTime = dopesheetFrame / 30f;

            return entry;
        }

        /// <summary>
        /// Rebuilds the look from the stored part names. Each part block with a null name makes no
        /// slot or bone calls, except the head block.
        /// </summary>
        public void Apply(PartsSpecialty specialty)
        {
            skeleton.ClearSkin();

            // 시즌 전용 파츠 처리
            CharacterParts.ApplyIgnoreSlots(skeleton, specialty);

            if (BodySkin != null)
            {
                var bodySkin = BodySkin;
                // With the HighHeels flag, the high-heels variant name is used for this apply
                // only; BodySkin keeps the plain name.
                if (specialty.HasFlag(PartsSpecialty.HighHeels))
                {
                    bodySkin = CharacterParts.ToHighHeelsBodySet(BodySkin);
                }

                var skin = skeleton.GetSkin(bodySkin);

                skeleton.SetSlot("spine", skin);
                skeleton.SetSlot("chest", skin);
                skeleton.SetSlot("neck", skin);
                skeleton.SetSlot("arm-upper-front", skin);
                skeleton.SetSlot("arm-lower-front", skin);
                skeleton.SetSlot("hand-front", skin);
                skeleton.SetSlot("arm-upper-rear", skin);
                skeleton.SetSlot("arm-lower-rear", skin);
                skeleton.SetSlot("hand-rear", skin);
                skeleton.SetSlot("leg-upper-front", skin);
                skeleton.SetSlot("leg-lower-front", skin);
                skeleton.SetSlot("foot-front", skin);
                skeleton.SetSlot("leg-upper-rear", skin);
                skeleton.SetSlot("leg-lower-rear", skin);
                skeleton.SetSlot("foot-rear", skin);

                // Also covers every slot whose name ends in "(skin)", on top of the named limb
                // slots.
                skeleton.SetSlots("skin", skin);
                skeleton.SetSlot("shadow", skin);
            }

            {
                // This block always runs: a null HeadSkin passes a null skin to the head slots
                // instead of skipping them.
                var skin = HeadSkin != null ? skeleton.GetSkin(HeadSkin) : null;

                skeleton.SetSlot("head", skin);
                skeleton.SetSlot("head (skin)", skin);
                skeleton.SetSlot("cheek (skin)", skin);
                skeleton.SetSlot("cheek (high)", skin);
            }

            if (HairSkin != null)
            {
                var skin = skeleton.GetSkin(HairSkin);

                skeleton.SetSlot("hair-back", skin);
                skeleton.SetSlot("hair-rear", skin);
                skeleton.SetSlot("hair-mid", skin);
                skeleton.SetSlot("hair-mid2", skin);
                skeleton.SetSlot("hair-mid3", skin);
                skeleton.SetSlot("hair-front", skin);
                skeleton.SetSlot("hairbang-front", skin);
                skeleton.SetSlot("hairbang-rear", skin);

                skeleton.SetSlot("hair-back (color2)", skin);
                skeleton.SetSlot("hair-rear (color2)", skin);
                skeleton.SetSlot("hair-mid (color2)", skin);
                skeleton.SetSlot("hair-mid2 (color2)", skin);
                skeleton.SetSlot("hair-mid3 (color2)", skin);
                skeleton.SetSlot("hair-front (color2)", skin);
                skeleton.SetSlot("hairbang-front (color2)", skin);
                skeleton.SetSlot("hairbang-rear (color2)", skin);

                skeleton.SetSlot("cap", skin);
                skeleton.SetSlot("cap-back", skin);
            }

            if (EyebrowSkin != null)
            {
                var skin = skeleton.GetSkin(EyebrowSkin);

                skeleton.SetSlot("eyebrow-front", skin);
                skeleton.SetSlot("eyebrow-rear", skin);
                // Example: EyebrowOffset (0.2, 0.1) with EyebrowGap 0.05 puts the front control at
                // (0.15, 0.1) and the rear at (0.25, 0.1).
                skeleton.SetOffset("eyebrow-front-control", EyebrowOffset.x - EyebrowGap, EyebrowOffset.y);
                skeleton.SetOffset("eyebrow-rear-control", EyebrowOffset.x + EyebrowGap, EyebrowOffset.y);
                skeleton.SetScale("eyebrow-front-control", EyebrowScale.x, EyebrowScale.y);
                skeleton.SetScale("eyebrow-rear-control", EyebrowScale.x, EyebrowScale.y);
            }

            if (EyeSkin != null)
            {
                var skin = skeleton.GetSkin(EyeSkin);

                skeleton.SetSlot("eye", skin);
                skeleton.SetSlot("eyeball", skin);
                skeleton.SetOffset("eye-control", EyeOffset.x, EyeOffset.y);
            }

            if (PupilSkin != null)
            {
                var skin = skeleton.GetSkin(PupilSkin);

                skeleton.SetSlot("pupil-front", skin);
                skeleton.SetSlot("pupil-front (color2)", skin);
                skeleton.SetSlot("pupil-front (high)", skin);

                skeleton.SetSlot("pupil-rear", skin);
                skeleton.SetSlot("pupil-rear (color2)", skin);
                skeleton.SetSlot("pupil-rear (high)", skin);
            }

            if (EyelashesSkin != null)
            {
                var skin = skeleton.GetSkin(EyelashesSkin);

                skeleton.SetSlot("eyelashes", skin);
            }

            if (NoseSkin != null)
            {
                var skin = skeleton.GetSkin(NoseSkin);

                skeleton.SetSlot("nose", skin);
                skeleton.SetSlot("nose (skin)", skin);
                skeleton.SetSlot("nose (high)", skin);

                skeleton.SetOffset("nose-control", NoseOffset.x, NoseOffset.y);
                skeleton.SetScale("nose-control", NoseScale.x, NoseScale.y);
            }

            if (MouthSkin != null)
            {
                var skin = skeleton.GetSkin(MouthSkin);

                skeleton.SetSlot("mouth", skin);
                skeleton.SetSlot("lips", skin);
                skeleton.SetSlot("lips (high)", skin);

                skeleton.SetOffset("mouth-control", MouthOffset.x, MouthOffset.y);
                skeleton.SetScale("mouth-control", MouthScale.x, MouthScale.y);
            }

            if (AccessorySkin != null)
            {
                var skin = skeleton.GetSkin(AccessorySkin);

                // Accessory, jacket and pants go by slot-name suffix, so every slot ending in
                // "(accessory)", "(jacket)" or "(pants)" picks up its part.
                skeleton.SetSlots("accessory", skin);
            }

            if (JacketSkin != null)
            {
                var skin = skeleton.GetSkin(JacketSkin);

                skeleton.SetSlots("jacket", skin);
            }

            if (PantsSkin != null)
            {
                var skin = skeleton.GetSkin(PantsSkin);

                skeleton.SetSlots("pants", skin);
            }

            // 세팅해서 추가적으로 덮어쓰기 (Recipe)
            CharacterOverrideEx.ApplyTo(CharacterOverrides, skeleton, OverrideType.None);

            // The setup-pose call sits between the two override passes: attachment-level overrides
            // come before it, and all color work after it.
            skeleton.SetSlotsToSetupPose(true);

            ApplyColor();
            // Color overrides run after ApplyColor, so any color they set on a slot comes after
            // the base palette.
            CharacterOverrideEx.ApplyTo(CharacterOverrides, skeleton, OverrideType.Colors);
            // Growth runs after the pose and color steps and before the forced update.
            ApplyGrowth();

            // 최종 업데이트
            skeleton.UpdateNow();
        }

        /// <summary>
        /// Growth lives in bone scales and offsets that a bone setup-pose reset returns to their
        /// setup values, so it must be re-applied.
        /// </summary>
        public void ResetPose()
        {
            skeleton.SetBonesToSetupPose();
            skeleton.SetSlotsToSetupPose(false);
            ApplyGrowth();
        }

        /// <summary>
        /// Limbs, head, eye and nose take BaseColor, and every "(skin)" suffix slot takes
        /// GradientColor. Hair and pupils use a second color for their "(color2)" slots.
        /// </summary>
        public void ApplyColor()
        {
            skeleton.SetColor("spine", BaseColor);
            skeleton.SetColor("chest", BaseColor);
            skeleton.SetColor("neck", BaseColor);
            skeleton.SetColor("arm-upper-front", BaseColor);
            skeleton.SetColor("arm-lower-front", BaseColor);
            skeleton.SetColor("hand-front", BaseColor);
            skeleton.SetColor("arm-upper-rear", BaseColor);
            skeleton.SetColor("arm-lower-rear", BaseColor);
            skeleton.SetColor("hand-rear", BaseColor);
            skeleton.SetColor("leg-upper-front", BaseColor);
            skeleton.SetColor("leg-lower-front", BaseColor);
            skeleton.SetColor("foot-front", BaseColor);
            skeleton.SetColor("leg-upper-rear", BaseColor);
            skeleton.SetColor("leg-lower-rear", BaseColor);
            skeleton.SetColor("foot-rear", BaseColor);

            skeleton.SetColor("head", BaseColor);
            skeleton.SetColor("eye", BaseColor);
            skeleton.SetColor("nose", BaseColor);

            skeleton.SetColors("skin", GradientColor);

            skeleton.SetColor("hair-front", HairColor);
            skeleton.SetColor("hair-mid", HairColor);
            skeleton.SetColor("hair-mid2", HairColor);
            skeleton.SetColor("hair-mid3", HairColor);
            skeleton.SetColor("hair-rear", HairColor);
            skeleton.SetColor("hair-back", HairColor);
            skeleton.SetColor("hairbang-front", HairColor);
            skeleton.SetColor("hairbang-rear", HairColor);

            skeleton.SetColor("hair-front (color2)", HairColor2);
            skeleton.SetColor("hair-mid (color2)", HairColor2);
            skeleton.SetColor("hair-mid2 (color2)", HairColor2);
            skeleton.SetColor("hair-mid3 (color2)", HairColor2);
            skeleton.SetColor("hair-rear (color2)", HairColor2);
            skeleton.SetColor("hair-back (color2)", HairColor2);
            skeleton.SetColor("hairbang-front (color2)", HairColor2);
            skeleton.SetColor("hairbang-rear (color2)", HairColor2);

            skeleton.SetColor("eyebrow-front", EyebrowColor);
            skeleton.SetColor("eyebrow-rear", EyebrowColor);
            skeleton.SetColor("eyelashes", EyelashesColor);
            skeleton.SetColor("pupil-front", PupilColor);
            skeleton.SetColor("pupil-front (color2)", PupilColor2);
            skeleton.SetColor("pupil-rear", PupilColor);
            skeleton.SetColor("pupil-rear (color2)", PupilColor2);
            skeleton.SetColor("lips", LipsColor);
        }

        private void ApplyGrowth()
        {
            // Two ranges meet at Growth 1, where every scale is 1 and every offset 0. Up to 1
            // blends from the reduced build to neutral; above 1 blends from neutral toward the
            // enlarged build.
            if (Growth <= 1)
            {
                // Example: Growth 0.5 gives pelvis scale 0.875 and pelvis y offset -1. Values
                // below 0 behave as 0.
                var ratio = Mathf.Clamp01(Growth);

                skeleton.SetScale("pelvis-control", Mathf.Lerp(0.75f, 1, ratio));
                skeleton.SetOffset("pelvis-control", 0, Mathf.Lerp(-2, 0, ratio));

                skeleton.SetScale("head-control", Mathf.Lerp(1.15f, 1, ratio));
                skeleton.SetOffset("head-control", Mathf.Lerp(-0.05f, 0, ratio), Mathf.Lerp(-0.1f, 0, ratio));

                // Lerp(1f, 1, ratio) is always 1, so in this range the legs and arms change only
                // their Y scale.
                skeleton.SetScale("leg-upper-front-control", Mathf.Lerp(1f, 1, ratio), Mathf.Lerp(0.85f, 1, ratio));
                skeleton.SetScale("leg-upper-rear-control", Mathf.Lerp(1f, 1, ratio), Mathf.Lerp(0.85f, 1, ratio));
                skeleton.SetScale("leg-upper-mid-control", Mathf.Lerp(1f, 1, ratio), Mathf.Lerp(0.85f, 1, ratio));

                skeleton.SetScale("arm-upper-front-control", Mathf.Lerp(1f, 1, ratio), Mathf.Lerp(0.95f, 1, ratio));
                skeleton.SetScale("arm-upper-rear-control", Mathf.Lerp(1f, 1, ratio), Mathf.Lerp(0.95f, 1, ratio));

                skeleton.SetScale("foot-front-control", Mathf.Lerp(0.95f, 1, ratio), Mathf.Lerp(1.12f, 1, ratio));
                skeleton.SetScale("foot-rear-control", Mathf.Lerp(0.95f, 1, ratio), Mathf.Lerp(1.12f, 1, ratio));
            }
            else
            {
                // Example: Growth 1.5 gives ratio 0.5, pelvis scale 1.15 and y offset 1.35. Values
                // above 2 behave as 2.
                var ratio = Mathf.Clamp01(Growth - 1);

                skeleton.SetScale("pelvis-control", Mathf.Lerp(1f, 1.3f, ratio));
                skeleton.SetOffset("pelvis-control", 0, Mathf.Lerp(0, 2.7f, ratio));

                skeleton.SetScale("head-control", Mathf.Lerp(1f, 0.85f, ratio));
                skeleton.SetOffset("head-control", Mathf.Lerp(0, 0.05f, ratio), Mathf.Lerp(0, 0.1f, ratio));

                skeleton.SetScale("leg-upper-front-control", Mathf.Lerp(1f, 0.9f, ratio), Mathf.Lerp(1, 1.11f, ratio));
                skeleton.SetScale("leg-upper-rear-control", Mathf.Lerp(1f, 0.9f, ratio), Mathf.Lerp(1, 1.11f, ratio));
                skeleton.SetScale("leg-upper-mid-control", Mathf.Lerp(1f, 0.9f, ratio), Mathf.Lerp(1, 1.11f, ratio));

                skeleton.SetScale("arm-upper-front-control", Mathf.Lerp(1f, 0.9f, ratio), Mathf.Lerp(1, 1.1f, ratio));
                skeleton.SetScale("arm-upper-rear-control", Mathf.Lerp(1f, 0.9f, ratio), Mathf.Lerp(1, 1.1f, ratio));

                skeleton.SetScale("foot-front-control", Mathf.Lerp(1f, 1.11f, ratio), Mathf.Lerp(1, 0.9f, ratio));
                skeleton.SetScale("foot-rear-control", Mathf.Lerp(1f, 1.11f, ratio), Mathf.Lerp(1, 0.9f, ratio));
            }

            // Recomputes world transforms so that bone positions read right after this call, such
            // as from GetBonePosition, reflect the new build.
            skeleton.UpdateWorldTransform();
        }

        /// <summary>
        /// Only stores the name; the character's look changes when Apply runs next. Values outside
        /// the listed kinds throw.
        /// </summary>
        public void SetParts(PartKind parts, string skinName)
        {
            switch (parts)
            {
                case PartKind.Head:
                    HeadSkin = skinName;
                    break;
                case PartKind.Body:
                    BodySkin = skinName;
                    break;
                case PartKind.Hair:
                    HairSkin = skinName;
                    break;
                case PartKind.Eyebrow:
                    EyebrowSkin = skinName;
                    break;
                case PartKind.Eye:
                    EyeSkin = skinName;
                    break;
                case PartKind.Pupil:
                    PupilSkin = skinName;
                    break;
                case PartKind.Eyelashes:
                    EyelashesSkin = skinName;
                    break;
                case PartKind.Nose:
                    NoseSkin = skinName;
                    break;
                case PartKind.Mouth:
                    MouthSkin = skinName;
                    break;
                case PartKind.Accessory:
                    AccessorySkin = skinName;
                    break;
                case PartKind.Jacket:
                    JacketSkin = skinName;
                    break;
                case PartKind.Pants:
                    PantsSkin = skinName;
                    break;

                default:
                    throw new ArgumentOutOfRangeException("parts", parts, null);
            }
        }

        /// <summary>
        /// Unlike part names, growth takes effect immediately.
        /// </summary>
        public void SetGrowth(float growth)
        {
            Growth = growth;
            ApplyGrowth();
        }

        /// <summary>
        /// Maps age 10..24 onto growth 0..2 at 7 years per unit: 10 gives 0, 13 about 0.43, 17
        /// gives 1. Out-of-range ages are clamped first, and the ratio is returned.
        /// </summary>
        public float SetAge(int age)
        {
            age = Mathf.Clamp(age, 10, 24);

            var ratio = (age - 10) / 7f;
            SetGrowth(ratio);

            return ratio;
        }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            Tr.SetParent(parent, worldPositionStays);
        }

        /// <summary>
        /// Falls back to the bone of a slot with the same name. If neither exists, it warns and
        /// returns Vector3.zero.
        /// </summary>
        public Vector3 GetBonePosition(string boneName)
        {
            var bone = skeleton.FindBone(boneName);

            // 본을 찾지 못했으면, 슬롯에서 찾기 시도
            if (bone == null)
            {
                var slot = skeleton.FindSlot(boneName);

                if (slot == null)
                {
                    Debug.LogWarning("Bone not found. " + boneName);
                    return Vector3.zero;
                }
                else
                {
                    bone = slot.Bone;
                }
            }

            // Converts the bone's skeleton-space position through Tr into world space.
            return bone.GetWorldPosition(Tr);
        }

        /// <summary>
        /// The early returns cover a null skeleton, as before Setup or after cleanup, and a
        /// skeleton without a "clipping" slot.
        /// </summary>
        public void SetClippingAttachment(bool isActive, string clippingType = null)
        {
            if (skeleton == null)
            {
                return;
            }

            var slotPatrialBody = skeleton.FindSlot("clipping");
            if (slotPatrialBody == null)
            {
                return;
            }

            if (isActive && !clippingType.IsNullOrEmpty())
            {
                // Looks up by the slot's name and the type name, such as
                // ClippingType.UPPER_PELVIS_CLIPPING, in the current skin and then the default
                // skin. A miss yields null, which empties the slot.
                slotPatrialBody.Attachment = slotPatrialBody.Bone.Skeleton.GetAttachment(
                    slotPatrialBody.Data.Name,
                    clippingType
                );
            }
            else
            {
                // Inactive, or active with no type name, hides the clipping by removing the
                // attachment.
                slotPatrialBody.Attachment = null;
            }
        }

        public SpineSkeleton GetSpineSkeleton()
        {
            // Returns null after cleanup, since DespawnBody drops the reference.
            return skeleton;
        }

        #endregion public

        #region private

        /// <summary>
        /// Handler for the state's Complete event, which Spine raises at the end of each loop as
        /// well as for non-looping entries.
        /// </summary>
        private void StateOnComplete(TrackEntry trackEntry)
        {
            if (Receiver == null)
            {
                return;
            }

            completedMsg.Character = this;
            completedMsg.Entry = trackEntry;

            completedMsg.DispatchTo(Receiver);
        }

        private void SpawnBody()
        {
            // skeleton 생성
            skeleton = spineModule.CreateSkeleton(BodyType, SkeletonType);
            // Unsubscribed in DespawnBody before cleanup, so a released skeleton stops reporting
            // to this character.
            skeleton.State.Complete += StateOnComplete;

            // The skeleton field is already set here, so the null check passes and the clipping
            // slot starts empty.
            SetClippingAttachment(false);

            // A fresh empty skin named "Skin" gives Apply a skin to clear and fill.
            skeleton.NewSkin("Skin");
            // Full alpha makes the whole skeleton render opaque.
            Skeleton.A = 1;
        }

        private void DespawnBody()
        {
            skeleton.State.Complete -= StateOnComplete;
            skeleton.Cleanup();
            // Nulling the field lets SetClippingAttachment's null check catch use after cleanup.
            skeleton = null;
        }

        /// <summary>
        /// Pairs Female with Male for the animation fallback; every other body type has no partner.
        /// </summary>
        private BodyType GetAlternativeBodyType(BodyType bodyType)
        {
            switch (bodyType)
            {
                case BodyType.Female:
                    return BodyType.Male;
                case BodyType.Male:
                    return BodyType.Female;

                default:
                    return BodyType.None;
            }
        }

        /// <summary>
        /// Tries the character's own body type, then its partner's. Returns null when neither has
        /// the clip or when the type has no partner.
        /// </summary>
        private Spine.Animation FindAnimation(string animationName)
        {
            var animation = spineModule.FindAnimation(BodyType, animationName);
            if (animation != null)
            {
                return animation;
            }

            var alt = GetAlternativeBodyType(BodyType);
            if (alt != BodyType.None)
            {
                animation = spineModule.FindAnimation(alt, animationName);
                return animation;
            }

            return null;
        }

        #endregion private

        #region message class definition

        /// <summary>
        /// Message sent to Receiver when a track entry completes, carrying the character and the
        /// finished entry.
        /// </summary>
        public class Completed : MessageBase
        {
            public SpineCharacter Character;
            public TrackEntry Entry;
        }

        #endregion
    }
}
