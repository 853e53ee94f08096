/*
 * Builds one displayed SpineCharacter from a spine DB row. ApplyRow stores the base look
 * (SpineInfo and the row's first cosmetic), clears all overrides, respawns the inner
 * SpineCharacter when the body type changes, and calls Apply. Apply merges the base parts, any
 * overridden jacket, pants or cosmetic, and the preset colors into the inner character. SetCostume
 * records an override only after the item resolves in the parts table, the character's spine
 * cosmetics or a color preset, and Apply must be called afterwards. The parts applied are kept in
 * appliedParts, which drives the specialty flags and IsIgnoredAnim, and completion messages are
 * forwarded to Receiver.
 */
using System.Collections.Generic;
using Melvezo;
using MT.Common;
using MT.Model;
using Spine;
using UnityEngine;

namespace MT
{
    /// <summary>
    /// 스파인 DB의 기본 모습(SpineInfo, 기본 코스메틱)에 착용 의상(재킷, 바지, 코스메틱)과 꾸미기 색을 덮어써서
    /// SpineCharacter 하나로 보여줍니다.
    /// </summary>
    public class CompositeSpineCharacter : ResettableEntity<Transform, SpineSkeletonType>
    {
        #region Field and Property

        /// <summary>
        /// Kept from setup and passed, with the body type, to every newly spawned SpineCharacter.
        /// </summary>
        private SpineSkeletonType skeletonType;
        private SpineCharacter spineCharacter;
        /// <summary>
        /// flipX and sortingOrder are cached so that a SpineCharacter spawned later receives the
        /// same values.
        /// </summary>
        private bool flipX;
        /// <summary>
        /// True when OnSetup created the root object itself; only then does OnCleanup destroy it.
        /// </summary>
        private bool ownsRoot;
        private int sortingOrder;
        /// <summary>
        /// Parts rows resolved by the last Apply, in the order they were applied; also emptied when
        /// the inner character is despawned.
        /// </summary>
        private readonly List<CharacterPartsRow> appliedParts = new List<CharacterPartsRow>();
        /// <summary>
        /// One instance is reused for every forwarded completion, so its fields are overwritten
        /// each time an animation ends.
        /// </summary>
        private readonly Completed completedMsg = new Completed();

        public Transform Tr { get; private set; }
        /// <summary>
        /// Target for forwarded Completed messages; when it is null, completions are dropped.
        /// </summary>
        public object Receiver { get; set; }

        /// <summary> 체형, 기본 파츠, 기본 색 </summary>
        public SpineInfo Info { get; private set; }

        /// <summary> 기본 코스메틱 </summary>
        public CosmeticInfo Cosmetic { get; private set; }

        /// <summary>
        /// Apply and IsOverridden treat a costume override as set only when its ItemType equals the
        /// slot's type; ApplyRow and OnCleanup reset these to default.
        /// </summary>
        public CostumeItem OverrideJacket { get; set; }
        public CostumeItem OverridePants { get; set; }
        public CostumeItem OverrideCosmetic { get; set; }

        /// <summary>
        /// A null color override means unset, and Apply then falls back to the colors from Info or
        /// from the cosmetic.
        /// </summary>
        public ColorPresetItem OverrideBodyColor { get; set; }
        public ColorPresetItem OverrideHairColor { get; set; }
        public ColorPresetItem OverrideEyebrowColor { get; set; }
        public ColorPresetItem OverrideEyelashesColor { get; set; }
        public ColorPresetItem OverridePupilColor { get; set; }
        public ColorPresetItem OverrideLipsColor { get; set; }

        public bool FlipX
        {
            get { return flipX; }
            // The value is stored even when no inner character exists, so it carries over to the
            // next spawn.
            set
            {
                flipX = value;
                if (spineCharacter != null)
                    spineCharacter.FlipX = value;
            }
        }

        public int SortingOrder
        {
            get { return sortingOrder; }
            set
            {
                sortingOrder = value;
                if (spineCharacter != null)
                    spineCharacter.SortingOrder = value;
            }
        }

        public string Layer
        {
            get { return LayerMask.LayerToName(Tr.gameObject.layer); }
            // SpawnSpineCharacter copies the root's current layer onto the inner character, so a
            // layer set before spawning still applies to it.
            set { Tr.SetLayer(value, true); }
        }

        #endregion Field and Property

        #region public

        /// <summary>
        /// root가 null이면 새 오브젝트를 만들어 캐릭터의 뿌리로 씁니다.
        /// </summary>
        protected override bool OnSetup(Transform root, SpineSkeletonType skeletonType_)
        {
            skeletonType = skeletonType_;
            ownsRoot = root == null;
            Tr = root != null ? root : new GameObject("CompositeSpineCharacter").transform;
            return true;
        }

        protected override void OnCleanup()
        {
            // Every reference and override is reset here, so nothing from this character remains
            // for a later setup.
            DespawnSpineCharacter();
            Info = null;
            Cosmetic = null;
            Receiver = null;
            OverrideJacket = default;
            OverridePants = default;
            OverrideCosmetic = default;
            ClearColorOverrides();
            // A root passed in by the caller stays alive; only a root created in OnSetup is
            // destroyed.
            if (ownsRoot && Tr != null)
                Object.Destroy(Tr.gameObject);
            Tr = null;
        }

        /// <summary>
        /// 스파인 DB의 캐릭터 정보를 적용합니다. 착용 의상과 꾸미기 색은 초기화됩니다.
        /// </summary>
        public void ApplyRow(SpineRow row)
        {
            // A null row only logs a warning and leaves the current look as it is.
            if (row == null)
            {
                Debug.LogWarning("CompositeSpineCharacter.ApplyRow: 스파인 정보가 없습니다.");
                return;
            }

            Info = row.Info;
            // Only the row's first cosmetic serves as the base. A row with no cosmetics gives
            // null, and Apply then skips hair, accessory and the cosmetic colors.
            Cosmetic = row.Cosmetics.Count == 0 ? null : row.Cosmetics[0];
            OverrideJacket = default;
            OverridePants = default;
            OverrideCosmetic = default;
            ClearColorOverrides();

            // A respawn happens only when the body type differs; otherwise the existing
            // SpineCharacter is reused and dressed again.
            if (spineCharacter == null || spineCharacter.BodyType != Info.BodyType)
                SpawnSpineCharacter(Info.BodyType);

            Apply();
        }

        /// <summary>
        /// 의상이나 꾸미기 색을 덮어씁니다. 적용하려면 Apply를 호출해야 합니다.
        /// </summary>
        /// <returns>덮어쓴 여부</returns>
        public bool SetCostume(CostumeItem item)
        {
            // Each branch validates the item before storing it, so a stored override resolved at
            // the time it was set; unknown item types return false.
            switch (item.ItemType)
            {
                case CostumeItemType.Jacket:
                    if (FindParts(item) == null)
                        return false;
                    OverrideJacket = item;
                    return true;
                case CostumeItemType.Pants:
                    if (FindParts(item) == null)
                        return false;
                    OverridePants = item;
                    return true;
                // A cosmetic resolves through the item's CharacterId, that character's spine row
                // and its cosmetic list, not through the parts table.
                case CostumeItemType.Cosmetic:
                    if (FindCosmetic(item) == null)
                        return false;
                    OverrideCosmetic = item;
                    return true;
                case CostumeItemType.BodyColor:
                case CostumeItemType.HairColor:
                case CostumeItemType.EyebrowColor:
                case CostumeItemType.EyelashesColor:
                case CostumeItemType.LipsColor:
                case CostumeItemType.PupilColor:
                    var preset = GetColorPreset(item.ItemType);
                    // A color item matches a preset entry whose Name equals CostumeId. The eyelash
                    // and lip presets depend on the current body being Male, so the row applied
                    // beforehand decides which preset is searched.
                    var presetItem = preset == null || item.CostumeId.IsNullOrEmpty() ? null : preset.Items.Find(x => x.Name == item.CostumeId);
                    if (presetItem == null)
                        return false;
                    SetColorOverride(item.ItemType, presetItem);
                    return true;
                default:
                    return false;
            }
        }

        public bool IsOverridden(CostumeItemType itemType)
        {
            switch (itemType)
            {
                // A costume slot counts as overridden when the stored item's ItemType matches; a
                // color slot counts when a preset item is stored.
                case CostumeItemType.Jacket: return OverrideJacket.ItemType == itemType;
                case CostumeItemType.Pants: return OverridePants.ItemType == itemType;
                case CostumeItemType.Cosmetic: return OverrideCosmetic.ItemType == itemType;
                case CostumeItemType.BodyColor: return OverrideBodyColor != null;
                case CostumeItemType.HairColor: return OverrideHairColor != null;
                case CostumeItemType.EyebrowColor: return OverrideEyebrowColor != null;
                case CostumeItemType.EyelashesColor: return OverrideEyelashesColor != null;
                case CostumeItemType.LipsColor: return OverrideLipsColor != null;
                case CostumeItemType.PupilColor: return OverridePupilColor != null;
                default: return false;
            }
        }

        /// <summary>
        /// 기본 모습에 덮어쓴 의상과 색을 합쳐 스파인 캐릭터에 반영합니다.
        /// </summary>
        public void Apply()
        {
            // Does nothing until ApplyRow has spawned a character and set Info.
            if (spineCharacter == null || Info == null)
                return;

            // Rebuilt from scratch on each call, so appliedParts reflects only the current outfit.
            appliedParts.Clear();
            // The body and face parts always come from Info. A kind missing from Info.Parts or
            // from the parts table gives that slot a null skin.
            foreach (PartKind kind in new[] { PartKind.Head, PartKind.Body, PartKind.Eyebrow, PartKind.Eye, PartKind.Pupil, PartKind.Eyelashes, PartKind.Nose, PartKind.Mouth })
            {
                var row = FindParts(Info.Parts.GetOrDefault(kind));
                spineCharacter.SetParts(kind, row == null ? null : row.SourceSkin);
                AddAppliedParts(row);
            }

            // An override wins only if its ItemType matches the slot; otherwise the base id from
            // Info is used. If an override's id no longer resolves, the slot gets a null skin and
            // does not fall back to the base.
            var jacket = OverrideJacket.ItemType == CostumeItemType.Jacket ? FindParts(OverrideJacket) : FindParts(Info.Jacket);
            var pants = OverridePants.ItemType == CostumeItemType.Pants ? FindParts(OverridePants) : FindParts(Info.Pants);
            spineCharacter.SetParts(PartKind.Jacket, jacket == null ? null : jacket.SourceSkin);
            spineCharacter.SetParts(PartKind.Pants, pants == null ? null : pants.SourceSkin);
            AddAppliedParts(jacket);
            AddAppliedParts(pants);

            // Hair and accessory come as a pair from one cosmetic, either the override or the
            // base; with no cosmetic, both slots are cleared.
            var cosmetic = OverrideCosmetic.ItemType == CostumeItemType.Cosmetic ? FindCosmetic(OverrideCosmetic) : Cosmetic;
            var hair = cosmetic == null ? null : FindParts(cosmetic.Hair);
            var accessory = cosmetic == null ? null : FindParts(cosmetic.Accessory);
            spineCharacter.SetParts(PartKind.Hair, hair == null ? null : hair.SourceSkin);
            spineCharacter.SetParts(PartKind.Accessory, accessory == null ? null : accessory.SourceSkin);
            AddAppliedParts(hair);
            AddAppliedParts(accessory);

            // GetColor takes preset entry 0 or 1 when the override has that many entries, and the
            // base color otherwise. For example, a one-entry body preset sets BaseColor but leaves
            // GradientColor at Info.GradientColor.
            spineCharacter.BaseColor = GetColor(OverrideBodyColor, 0, Info.BaseColor);
            spineCharacter.GradientColor = GetColor(OverrideBodyColor, 1, Info.GradientColor);
            spineCharacter.PupilColor = GetColor(OverridePupilColor, 0, Info.PupilColor);
            spineCharacter.PupilColor2 = GetColor(OverridePupilColor, 1, Info.PupilColor2);
            // Without any cosmetic, the hair, eyebrow, eyelash and lip colors are not assigned at
            // all, so the inner character keeps its earlier values.
            if (cosmetic != null)
            {
                spineCharacter.HairColor = GetColor(OverrideHairColor, 0, cosmetic.HairColor);
                spineCharacter.HairColor2 = GetColor(OverrideHairColor, 1, cosmetic.HairColor2);
                spineCharacter.EyebrowColor = GetColor(OverrideEyebrowColor, 0, cosmetic.EyebrowColor);
                spineCharacter.EyelashesColor = GetColor(OverrideEyelashesColor, 0, cosmetic.EyelashesColor);
                spineCharacter.LipsColor = GetColor(OverrideLipsColor, 0, cosmetic.LipsColor);
            }

            // The specialty flags of all applied parts are OR-ed together, and their override
            // strings are parsed again into a cleared CharacterOverrides, so the final Apply sees
            // only the current outfit's effects.
            var specialty = PartsSpecialty.None;
            spineCharacter.CharacterOverrides.Clear();
            foreach (var row in appliedParts)
            {
                specialty |= row.Specialty;
                if (row.Overrides != null)
                    spineCharacter.CharacterOverrides.ParseAndAdd(row.Overrides);
            }

            spineCharacter.Apply(specialty);
        }

        /// <summary>
        /// 착용 중인 파츠가 이 애니메이션을 막는지 여부
        /// </summary>
        public bool IsIgnoredAnim(CharacterAnimation.AnimType animType)
        {
            // A part blocks the animation when its IgnoreAnims lists either the enum name or the
            // clip name; a single applied part is enough.
            var animName = animType.ToString();
            var clipName = CharacterAnimation.GetClipName(animType);
            foreach (var row in appliedParts)
            {
                if (row.IgnoreAnims != null && (row.IgnoreAnims.Contains(animName) || row.IgnoreAnims.Contains(clipName)))
                    return true;
            }
            return false;
        }

        public BodyType GetBodyType()
        {
            // Returns None until ApplyRow has set Info.
            return Info != null ? Info.BodyType : BodyType.None;
        }

        public bool IsHumanType()
        {
            var bodyType = GetBodyType();
            return bodyType == BodyType.Male || bodyType == BodyType.Female;
        }

        public SpineCharacter GetSpineCharacter()
        {
            return spineCharacter;
        }

        public TrackEntry Play(string animationName, bool loop = false)
        {
            // The animation calls return null or do nothing while no inner character exists.
            return spineCharacter != null ? spineCharacter.Play(animationName, loop) : null;
        }

        public TrackEntry QueueAtTail(string animationName, bool loop = false, float delay = 0f)
        {
            return spineCharacter != null ? spineCharacter.QueueAtTail(animationName, loop, delay) : null;
        }

        public void Stop()
        {
            if (spineCharacter != null)
                spineCharacter.Stop();
        }

        public Vector3 GetBonePosition(string boneName)
        {
            // Falls back to the root position when no inner character exists.
            return spineCharacter != null ? spineCharacter.GetBonePosition(boneName) : Tr.position;
        }

        public void SetClippingAttachment(bool isActive, string clippingType = null)
        {
            if (spineCharacter != null)
                spineCharacter.SetClippingAttachment(isActive, clippingType);
        }

        public Bounds GetBounds()
        {
            var renderer = spineCharacter != null ? spineCharacter.Tr.GetComponent<Renderer>() : null;
            // Without a renderer, the bounds collapse to a zero-size box at the root position.
            return renderer != null ? renderer.bounds : new Bounds(Tr.position, Vector3.zero);
        }

        #endregion public

        #region private

        /// <summary>
        /// Wraps the inner character's completion with this composite as Character and forwards it
        /// to Receiver.
        /// </summary>
        [Handler]
        private void Handler(SpineCharacter.Completed msg)
        {
            if (Receiver == null)
                return;

            completedMsg.Character = this;
            completedMsg.Entry = msg.Entry;
            completedMsg.DispatchTo(Receiver);
        }

        private void SpawnSpineCharacter(BodyType bodyType)
        {
            // Any previous inner character is cleaned up first, which also empties appliedParts.
            DespawnSpineCharacter();

            spineCharacter = new SpineCharacter();
            spineCharacter.Setup(bodyType, skeletonType);
            // Setting Receiver to this is what routes SpineCharacter.Completed to the Handler
            // above.
            spineCharacter.Receiver = this;
            spineCharacter.SetParent(Tr, false);
            spineCharacter.Tr.localPosition = Vector3.zero;
            spineCharacter.Tr.localScale = Vector3.one;
            // The current layer, flip and sorting order are copied so that the new character
            // matches settings made before it existed.
            spineCharacter.Tr.SetLayer(Tr.gameObject.layer, true);
            spineCharacter.FlipX = flipX;
            spineCharacter.SortingOrder = sortingOrder;

            // 얼굴 파츠의 위치와 크기, 성장 정도는 기본값
            spineCharacter.EyebrowScale = Vector2.one;
            spineCharacter.NoseScale = Vector2.one;
            spineCharacter.MouthScale = Vector2.one;
            spineCharacter.Growth = 1f;
        }

        private void DespawnSpineCharacter()
        {
            if (spineCharacter == null)
                return;

            spineCharacter.Cleanup();
            spineCharacter = null;
            appliedParts.Clear();
        }

        private void AddAppliedParts(CharacterPartsRow row)
        {
            if (row != null)
                appliedParts.Add(row);
        }

        private static CharacterPartsRow FindParts(string partsId)
        {
            // Null or empty ids return null without touching the table, and unknown ids also give
            // null.
            return partsId.IsNullOrEmpty() ? null : GameDB.CharacterPartsTable.IdMap.GetOrDefault(partsId);
        }

        private static CharacterPartsRow FindParts(CostumeItem item)
        {
            return FindParts(item.CostumeId);
        }

        private static CosmeticInfo FindCosmetic(CostumeItem item)
        {
            // A null CharacterId, an unknown character or a missing spine row each end the chain
            // with null.
            var characterRow = item.CharacterId == null ? null : GameDB.CharacterTable.IdMap.GetOrDefault(item.CharacterId);
            var spineRow = characterRow == null ? null : SpineDB.GetRow(characterRow.Spine);
            return spineRow == null ? null : spineRow.GetCosmeticInfo(item.CostumeId);
        }

        private ColorPreset GetColorPreset(CostumeItemType itemType)
        {
            // Only Male selects the male eyelash and lip presets; every other body type, None
            // included, uses the default ones.
            bool isMale = GetBodyType() == BodyType.Male;
            switch (itemType)
            {
                case CostumeItemType.BodyColor: return ColorPresetDB.BodyPreset;
                case CostumeItemType.HairColor: return ColorPresetDB.HairPreset;
                case CostumeItemType.EyebrowColor: return ColorPresetDB.EyebrowPreset;
                case CostumeItemType.EyelashesColor: return isMale ? ColorPresetDB.EyelashesPresetForMale : ColorPresetDB.EyelashesPreset;
                case CostumeItemType.LipsColor: return isMale ? ColorPresetDB.LipsPresetForMale : ColorPresetDB.LipsPreset;
                case CostumeItemType.PupilColor: return ColorPresetDB.PupilPreset;
                default: return null;
            }
        }

        private void SetColorOverride(CostumeItemType itemType, ColorPresetItem presetItem)
        {
            switch (itemType)
            {
                case CostumeItemType.BodyColor: OverrideBodyColor = presetItem; break;
                case CostumeItemType.HairColor: OverrideHairColor = presetItem; break;
                case CostumeItemType.EyebrowColor: OverrideEyebrowColor = presetItem; break;
                case CostumeItemType.EyelashesColor: OverrideEyelashesColor = presetItem; break;
                case CostumeItemType.LipsColor: OverrideLipsColor = presetItem; break;
                case CostumeItemType.PupilColor: OverridePupilColor = presetItem; break;
            }
        }

        private void ClearColorOverrides()
        {
            OverrideBodyColor = null;
            OverrideHairColor = null;
            OverrideEyebrowColor = null;
            OverrideEyelashesColor = null;
            OverridePupilColor = null;
            OverrideLipsColor = null;
        }

        private static Color GetColor(ColorPresetItem presetItem, int index, Color defaultColor)
        {
            // index is checked against Length, so a shorter preset falls back to the default color
            // instead of reading past its entries.
            return presetItem != null && index < presetItem.Length ? presetItem.Get(index) : defaultColor;
        }

        #endregion private

        #region message class definition

        /// <summary>
        /// Sent to Receiver when an animation of the inner character completes.
        /// </summary>
        public class Completed : MessageBase
        {
            public CompositeSpineCharacter Character;
            public TrackEntry Entry;
        }

        #endregion
    }
}
