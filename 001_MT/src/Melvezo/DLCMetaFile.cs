/*
 * Reads and writes a DLC's List.txt, a whitespace-separated list of hash, size and path triples,
 * as ContentFile entries. FromLocal loads the file from the DLC's folder and FromContent parses
 * text it is given. Both return null when parsing fails. ProduceContent writes Files back in the
 * same triple order.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Melvezo
{
	public class DLCDef
	{
		public string Name;
		public string Path;
	}

	public class DLCMetaFile
	{
		public class ContentFile
		{
			public string Path;
			public string FullPath;
			public int Size;
			public string Hash;
		}

		public DLCDef Def;
		public const string FILENAME = "List.txt";
		private static readonly char[] LIST_SEPARATORS = { '\r', '\n', ' ', '\t' };

		public List<ContentFile> Files = new List<ContentFile>();


		public DLCMetaFile(DLCDef def)
		{
			Def = def;
		}


		public string Path
		{
			get { return UnityPath.Combine(Def.Path, FILENAME); }
		}

		public static DLCMetaFile FromLocal(DLCDef def)
		{
			DLCMetaFile meta = new DLCMetaFile(def);
			string path = meta.Path;
			if (File.Exists(path))
			{
				string content = File.ReadAllText(path, Encoding.UTF8);
				if (meta.Parse(content))
					return meta;
			}
			return null;
		}

		public static DLCMetaFile FromContent(DLCDef def, string text)
		{
			DLCMetaFile meta = new DLCMetaFile(def);
			return meta.Parse(text) ? meta : null;
		}

		/// <summary>
		/// Any whitespace separates words, so each path must be a single word; "abc 1024
		/// data/a.bin" gives Hash abc, Size 1024 and Path data/a.bin. If the word count is not
		/// divisible by three, the whole text is rejected and Files is left untouched.
		/// </summary>
		public bool Parse(string content)
		{
			if (string.IsNullOrEmpty(content))
				return false;


			string[] words = content.Split(LIST_SEPARATORS, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length % 3 != 0)
			{
				Debug.LogError("DLCMetaFile.Parse(): List content is invalid.");
				Debug.LogError(content);
				return false;
			}

			int fileCount = words.Length / 3;
			Files.Clear();

			for (int i = 0; i < fileCount; i++)
			{
				long size;
				// A bad size skips only that entry, and parsing still returns true.
				if (false == long.TryParse(words[i * 3 + 1], out size))
				{
					Debug.LogError("DLCMetaFile.Parse(): Failed to parse file size.");
					Debug.LogError(words[i * 3 + 2] + " / " + words[i * 3 + 1] + " / " + words[i * 3 + 0]);
					continue;
				}

				ContentFile file = new ContentFile();
				file.Path = words[i * 3 + 2];
				file.FullPath = UnityPath.Combine(Def.Path, file.Path);
				file.Size = (int) size;
				file.Hash = words[i * 3 + 0];

				Files.Add(file);
			}
			return true;
		}

		public string ProduceContent()
		{
			StringBuilder sb = new StringBuilder();

			foreach (ContentFile file in Files)
				sb.AppendFormat("{0}{1,12} {2}\r\n", file.Hash, file.Size, file.Path);

			return sb.ToString();
		}
	}
}
