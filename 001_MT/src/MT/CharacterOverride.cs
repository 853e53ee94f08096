/*
 * Turns text entries of the form "Type/data" into character colour overrides and applies them to a
 * SpineSkeleton. CharacterOverride.Parse splits at the first slash and maps the prefix to an
 * OverrideType. It hands the rest to ColorOverride<T>.Parse for the matching subclass, which
 * builds the colour list, and then stamps the OverrideType on the result. Each subclass's ApplyTo
 * checks that it holds the number of colours it expects and writes them to fixed parts of the
 * skeleton. A parse failure yields null rather than an exception, except for an OverrideType that
 * has no case in the switch.
 */
using System;
using System.Collections.Generic;
using Melvezo;
using UnityEngine;

namespace MT
{
	public abstract class CharacterOverride
	{
		/// <summary>
		/// Set only by CharacterOverride.Parse after the subclass is built, so an instance made by
		/// calling ColorOverride&lt;T&gt;.Parse directly keeps the default value.
		/// </summary>
		public OverrideType OverrideType { get; private set; }

		public abstract void ApplyTo(SpineSkeleton skeleton);

		public static CharacterOverride Parse(string raw)
		{
			// Trimming first lets surrounding whitespace pass, so the slash index and the length
			// check below work on the trimmed text.
			raw = raw.Trim();
			
			var slashIdx = raw.IndexOf('/');
			if (slashIdx < 0)
			{
				Debug.LogError("캐릭터 Override 정보를 파싱할 수 없습니다. " + raw);
				return null;
			}
			// Rejects an empty data part: for "JacketColor/" the slash is at index 11 and the
			// length is 12, so 12 == 11 + 1.
			if (raw.Length == slashIdx + 1)
			{
				Debug.LogError("캐릭터 Override의 데이터가 없습니다. " + raw);
				return null;
			}
			var typeStr = raw.Substring(0, slashIdx);
			var type = EnumEx.Parse<OverrideType>(typeStr, true);
			// A prefix that parses to None counts as unknown and is logged.
			if (type == OverrideType.None)
			{
				Debug.LogError("캐릭터 Override의 타입을 알 수 없습니다. " + raw);
				return null;
			};
			
			// Only the first slash splits; any later slashes stay in the data.
			var data = raw.Substring(slashIdx + 1);
			CharacterOverride overrideInfo;

			switch (type)
			{
				case OverrideType.BodyColor:
					overrideInfo = ColorOverride<BodyColorOverride>.Parse(data);
					break;
				case OverrideType.JacketColor:
					overrideInfo = ColorOverride<JacketColorOverride>.Parse(data);
					break;
				case OverrideType.PantsColor:
					overrideInfo = ColorOverride<PantsColorOverride>.Parse(data);
					break;
				case OverrideType.FootColor:
					overrideInfo = ColorOverride<FootColorOverride>.Parse(data);
					break;
				// Any OverrideType other than None and the four colour cases throws instead of
				// returning null.
				default:
					throw new ArgumentOutOfRangeException();
			}

			// A subclass parse returns null when its colours are invalid, and that null passes
			// through to the caller.
			if (overrideInfo != null)
			{
				overrideInfo.OverrideType = type;
			}

			return overrideInfo;
		}
	}

	public abstract partial class ColorOverride<T> : CharacterOverride
	where T : ColorOverride<T>, new()
	{
		public ReadOnlyList<Color> Colors { get; private set; }

		public static T Parse(string rawData)
		{
			// Needs every comma-separated entry to parse and at least one colour; one bad entry
			// discards the whole list and the result is null.
			if (ParseColors(rawData, out var colors) && colors.Count > 0)
			{
				// The new() constraint on T lets this shared code construct the concrete subclass
				// and set its privately settable Colors.
				var result = new T();
				result.Colors = new ReadOnlyList<Color>(colors);
				return result;
			}

			return null;
		}

		private static bool ParseColors(string rawData, out List<Color> colors)
		{
			var rawColors = rawData.Split(Separator.COMMA_SEPARATORS);
			colors = new List<Color>();

			for (int i = 0; i < rawColors.Length; i++)
			{
				// Stops at the first entry ParseColor rejects, leaving colors partly filled; Parse
				// ignores that list when the result is false.
				if (!ParseColor(rawColors[i], out var color))
				{
					return false;
				}

				colors.Add(color);
			}
			
			return true;
		}
	}

	public class BodyColorOverride : ColorOverride<BodyColorOverride>
	{
		public override void ApplyTo(SpineSkeleton skeleton)
		{
			// Needs exactly two colours. The first goes to the body, limb, head, eye and nose
			// parts through SetColor, and the second goes to SKIN through SetColors.
			if (Colors.Count != 2)
			{
				Debug.LogError("Colors 카운트 불일치");
				return;
			}

			var col0 = Colors[0];
			var col1 = Colors[1];
			
			skeleton.SetColor(CharacterParts.SPINE,               col0);
            skeleton.SetColor(CharacterParts.CHEST,               col0);
            skeleton.SetColor(CharacterParts.NECK,                col0);
                                                                 
            skeleton.SetColor(CharacterParts.ARM_UPPER_FRONT,     col0);
            skeleton.SetColor(CharacterParts.ARM_LOWER_FRONT,     col0);
            skeleton.SetColor(CharacterParts.HAND_FRONT,          col0);
                                                                 
            skeleton.SetColor(CharacterParts.ARM_UPPER_REAR,      col0);
            skeleton.SetColor(CharacterParts.ARM_LOWER_REAR,      col0);
            skeleton.SetColor(CharacterParts.HAND_REAR,           col0);
                                                                 
            skeleton.SetColor(CharacterParts.LEG_UPPER_FRONT,     col0);
            skeleton.SetColor(CharacterParts.LEG_LOWER_FRONT,     col0);
            skeleton.SetColor(CharacterParts.FOOT_FRONT,          col0);
                                                                 
            skeleton.SetColor(CharacterParts.LEG_UPPER_REAR,      col0);
            skeleton.SetColor(CharacterParts.LEG_LOWER_REAR,      col0);
			skeleton.SetColor(CharacterParts.FOOT_REAR,           col0);
                                                                 
            skeleton.SetColor(CharacterParts.HEAD,                col0);
            skeleton.SetColor(CharacterParts.EYE,                 col0);
            skeleton.SetColor(CharacterParts.NOSE,                col0);
			skeleton.SetColors(CharacterParts.SKIN,         col1, null, null);
		}
	}
	
	public class JacketColorOverride : ColorOverride<JacketColorOverride>
	{
		public override void ApplyTo(SpineSkeleton skeleton)
		{
			// Jacket, pants and foot overrides each take exactly one colour; any other count logs
			// an error and leaves the skeleton unchanged.
			if (Colors.Count != 1)
			{
				Debug.LogError("Colors 카운트 불일치");
				return;
			}

			skeleton.SetColors(CharacterParts.JACKET, Colors[0], null, null);
		}
	}

	public class PantsColorOverride : ColorOverride<PantsColorOverride>
	{
		public override void ApplyTo(SpineSkeleton skeleton)
		{
			if (Colors.Count != 1)
			{
				Debug.LogError("Colors 카운트 불일치");
				return;
			}

			// Pants and foot overrides both colour PANTS and differ only in whether "foot-" is
			// passed as the third or the fourth argument of SetColors.
			skeleton.SetColors(CharacterParts.PANTS, Colors[0], "foot-", null);
		}
	}
	
	public class FootColorOverride : ColorOverride<FootColorOverride>
	{
		public override void ApplyTo(SpineSkeleton skeleton)
		{
			if (Colors.Count != 1)
			{
				Debug.LogError("Colors 카운트 불일치");
				return;
			}

			skeleton.SetColors(CharacterParts.PANTS, Colors[0], null, "foot-");
		}
	}
}
