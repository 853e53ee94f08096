/*
 * Loads CSV text from resources, checks its two header rows against expected column names, and
 * records where each expected column sits in the file. ParseLine splits a data line into an array
 * sized by the caller; commas inside quotes or after a backslash do not split. The Read helpers
 * turn one cell string into a date, vector, string list, set or enum. TableLoader<TRow> adds a row
 * list and an id map for lookups.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace Melvezo
{
	public class TableLoader
	{
		/// <summary>
		/// ColumnIndices[i] is the file column holding the i-th expected column name.
		/// </summary>
		protected List<int> ColumnIndices;
		/// <summary>
		/// Column count of the file's first header row.
		/// </summary>
		protected int OriginalColumnCount;

		/// CSV 파일의 한 라인을 파싱한다.
		/// values 배열의 길이를 통해 컬럼 수를 파악한다.
		public static void ParseLine(string line, string[] values)
		{
			// Example: a,"b,c",d with three values gives a, b,c and d; the quote toggles quoted so
			// the inner comma is kept, and ParseColumn strips the outer quotes. values needs one
			// slot more than the number of unquoted commas; slots beyond the last column keep
			// their old contents.
			var columnIndex = 0;
			var columnBegin = 0;
			var quoted = false;
			var escaped = false;
			var quotedEscaped = false;
			for (var i = 0; i < line.Length; ++i) {
				var ch = line[i];
				// A backslash skips the next character; if that was a quote, a directly following
				// quote is skipped too, so a backslash and two quotes stay in the cell without
				// toggling quoted.
				if (quotedEscaped) {
					quotedEscaped = false;
					if (ch == '"') {
						continue;
					}
				}
				if (escaped) {
					escaped = false;
					if (ch == '"') {
						quotedEscaped = true;
					}
					continue;
				}
				switch (ch) {
					case '\\':
						escaped = true;
						break;
					case '"':
						quoted = !quoted;
						break;
					case ',':
						if (quoted == false) {
							values[columnIndex] = ParseColumn(line, columnBegin, i - 1);
							columnIndex++;
							columnBegin = i + 1;
						}
						break;
				}
			}
			// The last column runs to the end of the line. A line with exactly values.Length
			// unquoted commas has no slot left, so its text after the last comma is dropped.
			if (columnIndex < values.Length) {
				values[columnIndex] = ParseColumn(line, columnBegin, line.Length - 1);
			}
		}

		/// resourcesPath: 해당 CSV의 Resources Path (Load()의 인자)
		/// firstLine, secondLine: 해당 CSV의 첫줄들
		protected string[] LoadCSV(string resourcesPath, string firstLine, string secondLine)
		{
			var csvText = ResourcesEx.LoadTextResource(resourcesPath);
			// Blank lines are dropped; the returned array still begins with the two header rows.
			var lines = csvText.Split(Separator.LINE_SEPARATORS, StringSplitOptions.RemoveEmptyEntries);
			if (lines.Length < 2) {
				Debug.LogError("TableLoaderBase.LoadCSV(): CSV Format Invalid: " + resourcesPath);
				return null;
			}
			if (BuildColumnIndex(lines, firstLine, secondLine) == false) {
				Debug.LogError("TableLoaderBase.LoadCSV(): CSV Format Invalid: " + resourcesPath);
				return null;
			}
			return lines;
		}

		protected DateTime ReadDateTime(string str)
		{
			DateTime output;
			// A null provider means the current culture's formats; on failure the text is logged
			// and DateTime.MinValue returned.
			if (DateTime.TryParse(str, null, DateTimeStyles.None, out output) == false) {
				Debug.LogError("TableLoader.ReadDateTime(): DateTime parsing failed: " + str);
				return DateTime.MinValue;
			}
			return output;
		}
		
		protected DateTime ReadDateTimeUtc(string str)
		{
			DateTime output;
			// AssumeUniversal reads text without a zone as UTC; the result is converted to UTC in
			// both branches.
			if (DateTime.TryParse(str, null, DateTimeStyles.AssumeUniversal, out output) == false) {
				Debug.LogError("TableLoader.ReadDateTimeUtc(): DateTime parsing failed: " + str);
				return DateTime.MinValue.ToUniversalTime();
			}
			return output.ToUniversalTime();
		}

		protected Vector2 ReadVector2(string str)
		{
			// Needs at least two tokens, otherwise the indexing throws; float.Parse uses the
			// current culture and throws on non-numeric text.
			var tokens = str.Split(Separator.BAR_SEPARATORS, StringSplitOptions.RemoveEmptyEntries);
			float x = float.Parse(tokens[0]);
			float y = float.Parse(tokens[1]);
			return new Vector2(x, y);
		}

		protected Vector3 ReadVector3(string str)
		{
			var tokens = str.Split(Separator.BAR_SEPARATORS, StringSplitOptions.RemoveEmptyEntries);
			float x = float.Parse(tokens[0]);
			float y = float.Parse(tokens[1]);
			float z = float.Parse(tokens[2]);
			return new Vector3(x, y, z);
		}

		protected List<string> ReadStringList(string str)
		{
			var tokens = str.Split(Separator.BAR_SEPARATORS, StringSplitOptions.RemoveEmptyEntries);
			var output = new List<string>(tokens.Length);
			foreach (var token in tokens) {
				output.Add(token.Trim());
			}
			return output;
		}

		protected HashSet<string> ReadStringSet(string str)
		{
			// Tokens are trimmed before insertion, so entries that differ only in surrounding
			// spaces become one.
			var tokens = str.Split(Separator.BAR_SEPARATORS, StringSplitOptions.RemoveEmptyEntries);
			var output = new HashSet<string>();
			foreach (var token in tokens) {
				output.Add(token.Trim());
			}
			return output;
		}

		protected T ReadEnum<T>(string str)
		{
			if (str.IsNullOrEmpty()) {
				return default(T);
			}
			// Turns a|b into a,b, the comma-separated form, so one cell can list several names.
			if (str.IndexOf('|') != -1) {
				str = str.Replace('|', ',');
			}
			var result = EnumEx.Parse(typeof(T), str, true);
			// An unparsable string is logged as a warning and gives the type's default, as an
			// empty cell does.
			if (result == null) {
				Debug.LogWarning("Invalid string for " + typeof(T).Name + ": " + str);
				return default(T);
			}
			return (T)result;
		}

		private bool BuildColumnIndex(string[] lines, string firstLine, string secondLine)
		{
			// Example: expected names id,hp against a file header hp,name,id give ColumnIndices
			// [2, 0], provided the file's second row holds the expected second names at columns 2
			// and 0. Headers are split on the separator alone, without ParseLine's quote handling.
			var firstColumns = firstLine.Split(Separator.COMMA_SEPARATORS);
			var secondColumns = secondLine.Split(Separator.COMMA_SEPARATORS);
			var firstRowExcelColumns = lines[0].Split(Separator.COMMA_SEPARATORS);
			var secondRowExcelColumns = lines[1].Split(Separator.COMMA_SEPARATORS);
			OriginalColumnCount = firstRowExcelColumns.Length;
			ColumnIndices = new List<int>(firstColumns.Length);
			for (var i = 0; i < firstColumns.Length; ++i) {
				var firstColumnName = firstColumns[i];
				var secondColumnName = secondColumns[i];
				var columnIndex = Array.IndexOf(firstRowExcelColumns, firstColumnName);
				if (columnIndex == -1) {
					return false;
				}
				if (secondRowExcelColumns[columnIndex] != secondColumnName) {
					return false;
				}
				ColumnIndices.Add(columnIndex);
			}
			return true;
		}

		private static string ParseColumn(string line, int begin, int end)
		{
			// An empty cell, such as one between two adjacent commas, arrives with end = begin -
			// 1.
			if (end < begin) {
				return string.Empty;
			}
			// Outer quotes are stripped only from cells longer than one character.
			if (begin != end && line[begin] == '"' && line[end] == '"') {
				++begin;
				--end;
			}
			var str = line.Substring(begin, end - begin + 1);
			// Turns a backslash followed by two quotes into a backslash and one quote; the
			// backslash stays in the value.
			return str.Replace("\\\"\"", "\\\"");
		}
	}

	public class TableLoader<TRow> : TableLoader
	{
		public List<TRow> Rows = new List<TRow>();
		public Dictionary<string, TRow> IdMap = new Dictionary<string, TRow>();

		public TRow Find(string id) { return IdMap.GetOrDefault(id); }
		public bool Contains(string id) { return IdMap.ContainsKey(id); }
		public int Count { get { return Rows.Count; } }
		public TRow this[int i] { get { return Rows[i]; } }
		public TRow this[string id] { get { return IdMap.GetOrDefault(id); } }
	}
}
