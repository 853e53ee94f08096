/*
 * Thin wrappers over File. Reads return null instead of throwing when the file is absent, and
 * writes call PathEx.AssurePath on the path first. Setting the timestamp or deleting does nothing
 * for a missing file.
 */
using System;
using System.IO;

namespace Melvezo
{
	// File reads that answer null for a missing file, and writes that make the folder first.
	public static class FileEx
	{
		public static string ReadAllText(string path)
		{
			return File.Exists(path) ? File.ReadAllText(path) : null;
		}

		public static string[] ReadAllLines(string path)
		{
			return File.Exists(path) ? File.ReadAllLines(path) : null;
		}

		public static void WriteAllText(string path, string content)
		{
			PathEx.AssurePath(path);
			File.WriteAllText(path, content);
		}

		public static void WriteAllBytes(string path, byte[] bytes)
		{
			PathEx.AssurePath(path);
			File.WriteAllBytes(path, bytes);
		}

		public static void SetLastWriteTimeUtc(string path, DateTime timeUtc)
		{
			if (File.Exists(path))
				File.SetLastWriteTimeUtc(path, timeUtc);
		}

		public static bool Delete(string path)
		{
			if (!File.Exists(path))
				return false;
			File.Delete(path);
			// True only when the file existed just before deletion; false means nothing was
			// removed.
			return true;
		}
	}
}
