using System;
using UnityEngine;

namespace Melvezo {
	/// <summary>
	/// 문자열 필터에서 지정된 prefix 뒤의 부분을 추출하는 도우미
	/// </summary>
	public static class FilterHelper {
		/// <summary>
		/// Returns null unless filter is a non-empty string starting with prefix. For example,
		/// "#This" with prefix "#" gives "This".
		/// </summary>
		public static string ExtractPrefixed(object filter, string prefix) {
			string strFilter = filter as string;
			if (strFilter.IsNullOrEmpty()) {
				return null;
			}
			if (strFilter.StartsWith(prefix)) {
				return strFilter.Substring(prefix.Length);
			}
			return null;
		}
    }

	public class FilterKeyword {
		public const string THIS = "#This";
	}
}
