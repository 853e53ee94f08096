/*
 * Holds the Spine bone and slot names that the override classes pass to SetColor and SetColors,
 * plus five nested sets of slot names to hide for one-piece outfits. From onePiece2Ignores to
 * onePiece5Ignores, each set contains the previous one plus six more names, giving 5, 11, 17, 23
 * and 29 names. GetIgnoreSlots picks the largest set whose flag the PartsSpecialty carries. The
 * two ApplyIgnoreSlots overloads load that set into a SkeletonHelper or a SpineSkeleton.
 * ToHighHeelsBodySet maps two body set ids to their high heel versions.
 */
using System.Collections.Generic;
using Melvezo;
using UnityEngine;

namespace MT
{
	public static class CharacterParts
	{
		public const string ROOT = "root";

        /// <summary>
        /// The ignore sets hold these strings in HashSets with the default comparer, so a match
        /// needs the exact case, spaces and parentheses.
        /// </summary>
        public const string PELVIS = "pelvis";
        public const string PELVIS_CONTROL = "pelvis-control";
        public const string SPINE = "spine";
        public const string CHEST = "chest";
        public const string NECK = "neck";
        public const string HEAD = "head";
        public const string HEAD_CONTROL = "head-control";
        /// <summary>
        /// Names with a parenthesised suffix such as " (skin)" or " (high)" are separate entries
        /// from their base names, and the ignore sets list such variants one by one.
        /// </summary>
        public const string HEAD_SKIN = "head (skin)";
        public const string CHEEK_SKIN = "cheek (skin)";
        public const string CHEEK_HIGHLIGHT = "cheek (high)";

        public const string ARM_UPPER_FRONT = "arm-upper-front";
        public const string ARM_UPPER_FRONT_CONTROL = "arm-upper-front-control";
        public const string ARM_LOWER_FRONT = "arm-lower-front";
        public const string HAND_FRONT = "hand-front";
        public const string ARM_UPPER_REAR = "arm-upper-rear";
        public const string ARM_UPPER_REAR_CONTROL = "arm-upper-rear-control";
        public const string ARM_LOWER_REAR = "arm-lower-rear";
        public const string HAND_REAR = "hand-rear";

        public const string LEG_UPPER_FRONT = "leg-upper-front";
        public const string LEG_UPPER_FRONT_CONTROL = "leg-upper-front-control";
        public const string LEG_LOWER_FRONT = "leg-lower-front";
        public const string FOOT_FRONT = "foot-front";
        public const string FOOT_FRONT_CONTROL = "foot-front-control";
        public const string LEG_UPPER_REAR = "leg-upper-rear";
        public const string LEG_UPPER_REAR_CONTROL = "leg-upper-rear-control";
        public const string LEG_LOWER_REAR = "leg-lower-rear";
        public const string LEG_UPPER_MID_CONTROL = "leg-upper-mid-control";
        public const string FOOT_REAR = "foot-rear";
        public const string FOOT_REAR_CONTROL = "foot-rear-control";
        
        // Hair
        public const string HAIR_BACK = "hair-back";
        public const string HAIR_REAR = "hair-rear";
        public const string HAIR_MID = "hair-mid";
        public const string HAIR_MID2 = "hair-mid2";
        public const string HAIR_MID3 = "hair-mid3";
        public const string HAIR_FRONT = "hair-front";
        public const string HAIRBANG_FRONT = "hairbang-front";
        public const string HAIRBANG_REAR = "hairbang-rear";
        public const string HAIR_BACK_COLOR2 = "hair-back (color2)";
        public const string HAIR_REAR_COLOR2 = "hair-rear (color2)";
        public const string HAIR_MID_COLOR2 = "hair-mid (color2)";
        public const string HAIR_MID2_COLOR2 = "hair-mid2 (color2)";
        public const string HAIR_MID3_COLOR2 = "hair-mid3 (color2)";
        public const string HAIR_FRONT_COLOR2 = "hair-front (color2)";
        public const string HAIRBANG_FRONT_COLOR2 = "hairbang-front (color2)";
        public const string HAIRBANG_REAR_COLOR2 = "hairbang-rear (color2)";
		
		// Cap
		public const string CAP = "cap";
        public const string CAP_BACK = "cap-back";
        
        public const string EYE_CONTROL = "eye-control";
        public const string EYE = "eye";
        public const string EYEBALL = "eyeball";
        public const string EYELASHES = "eyelashes";
        public const string PUPIL_FRONT = "pupil-front";
        public const string PUPIL_FRONT_COLOR2 = "pupil-front (color2)";
        public const string PUPIL_FRONT_HIGHLIGHT = "pupil-front (high)";
        public const string PUPIL_REAR = "pupil-rear";
        public const string PUPIL_REAR_COLOR2 = "pupil-rear (color2)";
		public const string PUPIL_REAR_HIGHLIGHT = "pupil-rear (high)";
        
        public const string EYEBROW_FRONT = "eyebrow-front";
        public const string EYEBROW_REAR = "eyebrow-rear";
        public const string EYEBROW_FRONT_CONTROL = "eyebrow-front-control";
        public const string EYEBROW_REAR_CONTROL = "eyebrow-rear-control";
        
        public const string MOUTH = "mouth";
        public const string MOUTH_CONTROL = "mouth-control";
        public const string LIPS = "lips";
        public const string LIPS_HIGHLIGHT = "lips (high)";
        public const string NOSE = "nose";
        public const string NOSE_SKIN = "nose (skin)";
        public const string NOSE_HIGHLIGHT = "nose (high)";
        public const string NOSE_CONTROL = "nose-control";

		public const string SHADOW = "shadow";
        public const string SKIN = "skin";

		// Dress      
		public const string ACCESSORY = "accessory";
		public const string JACKET = "jacket";
		public const string PANTS = "pants";
		public const string CLIPPING = "clipping";

        /// <summary>
        /// C# runs static field initializers before this constructor body, so the five sets
        /// declared below already exist when it fills them.
        /// </summary>
        static CharacterParts()
        {
	        onePiece1Ignores.Add("spine (pants)");
	        onePiece1Ignores.Add("spine (skin)");
	        onePiece1Ignores.Add(SPINE);
	        onePiece1Ignores.Add("skirt (pants)");
	        onePiece1Ignores.Add("spine-back (pants)");
	        
	        // Copying the previous set first makes each level a superset of the one before, so a
	        // higher one-piece level hides everything a lower one does.
	        onePiece2Ignores.AddRange(onePiece1Ignores);
	        onePiece2Ignores.Add("skirt-upper-mid (pants)");
	        onePiece2Ignores.Add("skirt-upper-front (pants)");
	        onePiece2Ignores.Add("skirt-upper-rear (pants)");
	        onePiece2Ignores.Add("skirt-lower-mid (pants)");
	        onePiece2Ignores.Add("skirt-lower-front (pants)");
	        onePiece2Ignores.Add("skirt-lower-rear (pants)");
	        
	        onePiece3Ignores.AddRange(onePiece2Ignores);
	        // Level three adds the upper legs, level four the lower legs and level five the feet,
	        // each as the base name plus its "(pants)" and "(skin)" variants.
	        onePiece3Ignores.Add("leg-upper-front (pants)");
	        onePiece3Ignores.Add("leg-upper-front (skin)");
	        onePiece3Ignores.Add(LEG_UPPER_FRONT);
	        onePiece3Ignores.Add("leg-upper-rear (pants)");
	        onePiece3Ignores.Add("leg-upper-rear (skin)");
	        onePiece3Ignores.Add(LEG_UPPER_REAR);

	        onePiece4Ignores.AddRange(onePiece3Ignores);
	        onePiece4Ignores.Add("leg-lower-front (pants)");
	        onePiece4Ignores.Add("leg-lower-front (skin)");
	        onePiece4Ignores.Add(LEG_LOWER_FRONT);
	        onePiece4Ignores.Add("leg-lower-rear (pants)");
	        onePiece4Ignores.Add("leg-lower-rear (skin)");
	        onePiece4Ignores.Add(LEG_LOWER_REAR);
	        
	        onePiece5Ignores.AddRange(onePiece4Ignores);
	        onePiece5Ignores.Add(FOOT_REAR);
	        onePiece5Ignores.Add("foot-rear (skin)");
	        onePiece5Ignores.Add("foot-rear (pants)");
	        onePiece5Ignores.Add(FOOT_FRONT);
	        onePiece5Ignores.Add("foot-front (skin)");
	        onePiece5Ignores.Add("foot-front (pants)");
        }
        
        /// <summary>
        /// Shared instances: GetIgnoreSlots returns these same objects, so a caller that edits a
        /// returned set changes it for every later caller.
        /// </summary>
        private static HashSet<string> onePiece1Ignores = new HashSet<string>();
        private static HashSet<string> onePiece2Ignores = new HashSet<string>();
        private static HashSet<string> onePiece3Ignores = new HashSet<string>();
        private static HashSet<string> onePiece4Ignores = new HashSet<string>();
        private static HashSet<string> onePiece5Ignores = new HashSet<string>();
        
        public static string ToHighHeelsBodySet(string from)
        {
        	// Only BodySet-F000 and BodySet-F002 have a high heel counterpart; any other id, null
        	// included, logs an error and returns null.
        	switch (from)
        	{
        		case "BodySet-F000":
        			return "BodySet-F004";
        		case "BodySet-F002":
        			return "BodySet-F005";
        		default:
        			Debug.LogError("대응하는 하이힐 바디셋이 없습니다. " + from);
        			return null;
        	}
        }
        
		public static HashSet<string> GetIgnoreSlots(PartsSpecialty specialty)
		{
			// Checked from OnePiece5 down, so a value with both OnePiece2 and OnePiece4 gets
			// onePiece4Ignores with its 23 names; a value with none of the five flags gets null.
			if (EnumEx.HasFlag(specialty, PartsSpecialty.OnePiece5))
			{
				return onePiece5Ignores;
			}
			
			if (EnumEx.HasFlag(specialty, PartsSpecialty.OnePiece4))
			{
				return onePiece4Ignores;
			}

			if (EnumEx.HasFlag(specialty, PartsSpecialty.OnePiece3))
			{
				return onePiece3Ignores;
			}
			
			if (EnumEx.HasFlag(specialty, PartsSpecialty.OnePiece2))
			{
				return onePiece2Ignores;
			}
			
			if (EnumEx.HasFlag(specialty, PartsSpecialty.OnePiece1))
			{
				return onePiece1Ignores;
			}

			return null;
		}

        public static void ApplyIgnoreSlots(this SkeletonHelper skelHelper, PartsSpecialty specialty)
        {
        	// Clearing first means a specialty with no OnePiece flag leaves the list empty instead
        	// of keeping names from an earlier call.
        	skelHelper.IgnoreSlots.Clear();
	        var ignores = GetIgnoreSlots(specialty);
	        if (ignores == null)
	        {
	        	return;
	        }
	        
	        // The entries are added into IgnoreSlots rather than the shared set being stored, so
	        // later edits to IgnoreSlots do not reach onePiece*Ignores.
	        skelHelper.IgnoreSlots.AddRange(ignores);
        }

        public static void ApplyIgnoreSlots(this SpineSkeleton skeleton, PartsSpecialty specialty)
        {
	        // Same steps as the SkeletonHelper overload, applied to the skeleton's own
	        // IgnoreSlots.
	        skeleton.IgnoreSlots.Clear();
	        var ignores = GetIgnoreSlots(specialty);
	        if (ignores == null)
	        {
	        	return;
	        }
	        
	        skeleton.IgnoreSlots.AddRange(ignores);
        }
    }
}
