using System.IO;

namespace Melvezo
{
	public static class DirectoryEx
	{
		// Deletes the files matching the pattern; returns how many.
		public static int DeleteFiles(string path, string searchPattern, bool recursive)
		{
			if (!Directory.Exists(path))
				return 0;

			var files = Directory.GetFiles(path, searchPattern, recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
			foreach (var file in files)
				File.Delete(file);
			return files.Length;
		}
	}
}
