/*
 * Parses a hex color string into a Color. Six-digit input gets full alpha, so "ABCDEF" is read as
 * ABCDEFFF. Bad input logs an error and leaves the color white.
 */
using System.Globalization;
using UnityEngine;

namespace MT
{
	public abstract partial class ColorOverride<T>
	{
		/// <summary>
		/// "RRGGBB" 또는 "RRGGBBAA" 형식(앞의 '#'은 생략 가능)의 색을 읽습니다.
		/// </summary>
		private static bool ParseColor(string raw, out Color color)
		{
			color = Color.white;
			var hex = raw.Trim().TrimStart('#');
			if ((hex.Length != 6 && hex.Length != 8) || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var value))
			{
				Debug.LogError("색을 읽을 수 없습니다. " + raw);
				return false;
			}

			if (hex.Length == 6)
				value = (value << 8) | 0xFF;

			// Bytes map from high to low as red, green, blue and alpha, each divided by 255.
			color = new Color(((value >> 24) & 0xFF) / 255f, ((value >> 16) & 0xFF) / 255f, ((value >> 8) & 0xFF) / 255f, (value & 0xFF) / 255f);
			return true;
		}
	}
}
