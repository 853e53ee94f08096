/*
 * Extension helpers that fill override collections from raw strings through
 * CharacterOverride.Parse, skipping entries that come back null without logging. They also apply a
 * list to a skeleton in list order, limited to the types set in a flag filter.
 */
using System.Collections.Generic;
using Melvezo;

namespace MT
{
	public static class CharacterOverrideEx
	{
		public static void ApplyTo(this List<CharacterOverride> overrides, SpineSkeleton skeleton, OverrideType filter)
		{
			// A null list is a no-op.
			if (overrides == null)
			{
				return;
			}
			
			foreach (var o in overrides)
			{
				if (!EnumEx.HasFlag(filter, o.OverrideType))
				{
					continue;
				}
				
				o.ApplyTo(skeleton);
			}
		}

		public static void ParseAndAdd(this List<CharacterOverride> overrides, List<string> strings)
		{
			foreach (var s in strings)
			{
				var overrideInfo = CharacterOverride.Parse(s);
				if (overrideInfo == null)
				{
					continue;
				}
				overrides.Add(overrideInfo);
			}
		}

		public static void ParseAndAdd(this EnumDictionary<OverrideType, CharacterOverride> dic, List<string> strings)
		{
			foreach (var s in strings)
			{
				var overrideInfo = CharacterOverride.Parse(s);
				if (overrideInfo == null)
				{
					continue;
				}
				// Keyed by OverrideType, so a later string of the same type takes the slot of an
				// earlier one.
				dic.AddOrUpdate(overrideInfo.OverrideType, overrideInfo);
			}
		}
	}
}
