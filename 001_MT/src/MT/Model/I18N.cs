/*
 * Resolves text ids to display strings in the current language and formats time spans with
 * localized unit words. Prepare must run after TextTable is loaded; it turns escape sequences in
 * every language column into real characters. GetText picks the column for Code, falling back to
 * EN and then English. ChangeLanguage switches the font, updates Code and broadcasts
 * LanguageChanged.
 */
using UnityEngine;
using Melvezo;
using System;
using MT.Common;

namespace MT.Model
{
	/// <summary>
	/// 현재 게임은 Text.csv에서 텍스트 id로 언어별 문구를 불러오며,
	/// 선택된 언어(KO, EN, ZH_CN, ZH_TW, DE, FR, ES)의 컬럼에 입력된 텍스트를 우선으로 표시하고,
	/// 해당 컬럼이 비어있으면 EN, 그것도 비어있으면 English 컬럼에 입력된 문구가 사용됩니다.
	/// 시스템 언어가 한국어일 경우 KO, 영어일 경우 EN, 중국어 간체일 경우 ZH_CN, 중국어 번체 및 중국어일 경우 ZH_TW,
	/// 독일어일 경우 DE, 프랑스어일 경우 FR, 스페인어일 경우 ES가 쓰입니다.
	/// 일본어 등 그 외 언어는 EN이 사용됩니다.
	/// </summary>
	public static class I18N
	{
		public class LanguageChanged : MessageBase { }
		
		public static LangCode Code { get; private set; }

		public static void Prepare()
		{
			for (int i = 0; i < GameDB.TextTable.Rows.Count; ++i)
			{
				var row = GameDB.TextTable.Rows[i];
				row.English = ProcessText(row.English);
				row.KO = ProcessText(row.KO);
				row.EN = ProcessText(row.EN);
				row.ZH_CN = ProcessText(row.ZH_CN);
				row.ZH_TW = ProcessText(row.ZH_TW);
				row.DE = ProcessText(row.DE);
				row.FR = ProcessText(row.FR);
				row.ES = ProcessText(row.ES);
			}
		}

		public static void ChangeLanguage(LangCode code)
		{
			if (Code == code)
				return;

			// The font is switched before Code is updated, and the message is sent last, so
			// LanguageChanged handlers already see the new code.
			SwitchLangFont(code.ToString());
			Code = code;
			new LanguageChanged().Dispatch();
		}

		public static void RestoreEditorFont()
		{
			if (Application.isEditor == false)
				return;
			// Only the font changes, and only in the editor; Code is left unchanged.
			SwitchLangFont("KO");
		}

		public static bool IsExist(string textId)
		{
			return GameDB.TextTable.IdMap.ContainsKey(textId);
		}

		public static string GetText(string textId)
		{
			var row = GameDB.TextTable[textId];
			if (row == null)
			{
				Debug.LogWarning("Text not found. " + textId);
				// A missing id is returned as it is, so the raw id appears on screen instead of an
				// empty string.
				return textId;
			}

			return SelectLanguage(row);
		}

		public static string GetFormatText(string textId, params object[] args)
		{
			// string.Format throws FormatException if the text refers to more arguments than are
			// given.
			return string.Format(GetText(textId), args);
		}
		
		
		public static WELVIVIK.NPLocale GetNPLocale(LangCode langCode)
		{
			switch (langCode)
			{
				case LangCode.KO: return WELVIVIK.NPLocale.KO_KR;
				case LangCode.EN: return WELVIVIK.NPLocale.EN_US;
				case LangCode.ZH_CN: return WELVIVIK.NPLocale.ZH_CN;
				case LangCode.ZH_TW: return WELVIVIK.NPLocale.ZH_TW;
				case LangCode.DE: return WELVIVIK.NPLocale.DE_DE;
				case LangCode.FR: return WELVIVIK.NPLocale.FR_FR;
				case LangCode.ES: return WELVIVIK.NPLocale.ES_ES;
				default: return WELVIVIK.NPLocale.OTHER;
			}
		}

		public static LangCode GetSystemLangCode()
        {
			switch (Application.systemLanguage)
			{
				case SystemLanguage.Korean: return LangCode.KO;
				case SystemLanguage.English: return LangCode.EN;
				case SystemLanguage.ChineseTraditional:
				// Plain Chinese is treated as Traditional. Any language not listed, such as
				// Japanese, falls back to EN.
				case SystemLanguage.Chinese: return LangCode.ZH_TW;
                case SystemLanguage.ChineseSimplified: return LangCode.ZH_CN;
                case SystemLanguage.German: return LangCode.DE;
                case SystemLanguage.French: return LangCode.FR;
                case SystemLanguage.Spanish: return LangCode.ES;
                default: return LangCode.EN;
			}
		}
		
		/// <summary>
		/// Picks one of three formats by length. For example, 45m 7s gives 45:07, and 30h 5m gives
		/// 30:05:00 because total hours are used. Spans of 96 hours or more show whole days only,
		/// so 5 days 3 hours gives 5 plus the day word.
		/// </summary>
		public static string GetLocalizedTimeSpan(TimeSpan timeSpan)
		{
			// mm:ss
			if (timeSpan.TotalHours < 1)
				return string.Format("{0:00}:{1:00}", timeSpan.Minutes, timeSpan.Seconds);

			// hh:mm:ss
			if (timeSpan.TotalHours < 96)
				return string.Format("{0:00}:{1:00}:{2:00}", (int)timeSpan.TotalHours, timeSpan.Minutes, timeSpan.Seconds);

			// X일
			return $"{timeSpan.Days}{TimeSpace()}{GetText("timescale_long_day")}";
		}

		/// <summary>
		/// Each branch rounds down to its largest units. For example, 2 days 12 hours gives 2 days.
		/// Exactly 48 hours fails the strict day test and gives 48 hours. 2h 30m drops the minutes,
		/// and 90 seconds gives 1 minute 30 seconds.
		/// </summary>
		public static string GetLocalizedTimeSpanShort(TimeSpan timeSpan)
		{
			if (2 < timeSpan.TotalDays)
				return $"{timeSpan.Days}{TimeSpace()}{DayText()}"; // ex) 13일

			if (2 < timeSpan.TotalHours)
			{
				return $"{timeSpan.Hours + timeSpan.Days * 24}{TimeSpace()}{GetText("timescale_short_hour")}"; // ex) 5시간
			}

			if (1 <= timeSpan.TotalHours)
				return $"{timeSpan.Hours}{TimeSpace()}{GetText("timescale_short_hour")}" + // ex) 1시간 25분
				       (timeSpan.Minutes != 0 ? $" {timeSpan.Minutes}{TimeSpace()}{GetText("timescale_short_minute")}" : string.Empty);

			if (2 <= timeSpan.TotalMinutes)
				return $"{timeSpan.Minutes}{TimeSpace()}{GetText("timescale_short_minute")}"; // ex) 5분

			if (1 <= timeSpan.TotalMinutes)
				return $"{timeSpan.Minutes}{TimeSpace()}{GetText("timescale_short_minute")}" + // ex) 1분 23초
				       (timeSpan.Seconds != 0 ? $" {timeSpan.Seconds}{TimeSpace()}{GetText("timescale_short_second")}" : string.Empty);

			return $"{timeSpan.Seconds}{TimeSpace()}{GetText("timescale_short_second")}"; // ex) 12초
		}
		
		/// <summary>
		/// Seconds are never shown above an hour; 26h 15m gives 26:15 because total hours are used.
		/// </summary>
		public static string GetLocalizedTimeSpanForStatus(TimeSpan timeSpan)
		{
			// mm:ss
			if (timeSpan.TotalHours < 1)
				return string.Format("{0:00}:{1:00}", timeSpan.Minutes, timeSpan.Seconds);

			// hh:mm
			return string.Format("{0:00}:{1:00}", (int)timeSpan.TotalHours, timeSpan.Minutes);
		}

		/// <summary>
		/// A backslash followed by r, n or a quote becomes the real character. A null column would
		/// throw here, so every language column of every row must be non-null.
		/// </summary>
		private static string ProcessText(string str)
		{
			str = str.Replace("\\r", "\r");
			str = str.Replace("\\n", "\n");
			str = str.Replace("\\\"", "\"");
			return str;
		}

		private static string SelectLanguage(TextRow row)
		{
			// Korean returns the KO column directly and skips the EN and English fallback below.
			if (Code == LangCode.KO) // 한글 감지
				return row.KO;

			string str = row.EN;
			switch (Code)
			{
				default: str = row.EN; break;
				case LangCode.ZH_CN: str = row.ZH_CN; break;
				case LangCode.ZH_TW: str = row.ZH_TW; break;
				case LangCode.DE: str = row.DE; break;
				case LangCode.FR: str = row.FR; break;
				case LangCode.ES: str = row.ES; break;
			}

			if (!string.IsNullOrEmpty(str))
				return str;

			// 해당 국가의 열이 비어있을 경우 영어로 문구 표시
			if (!string.IsNullOrEmpty(row.EN))
				return row.EN;

			return row.English;
		}

		private static void SwitchLangFont(string fontCode)
		{
		}

		/// <summary>
		/// EN, DE, FR and ES put a space between the number and the unit word; every other code
		/// joins them directly.
		/// </summary>
		private static string TimeSpace()
		{
			switch (Code)
			{
				case LangCode.EN:
				case LangCode.DE:
				case LangCode.FR:
				case LangCode.ES:
					return " ";
				default:
					return string.Empty;
			}
		}

		/// <summary>
		/// Only EN uses the long day word; every other code uses the short one.
		/// </summary>
		private static string DayText()
		{
			return Code switch
			{
				LangCode.EN => GetText("timescale_long_day"), // Day
				_ => GetText("timescale_short_day"), // 日
			};
		}
	}
}
