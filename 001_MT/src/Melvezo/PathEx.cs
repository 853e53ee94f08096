using System.IO;

namespace Melvezo
{
	public static class PathEx
	{
		public static string Combine(string path1, string path2)
		{
			return Path.Combine(path1, path2);
		}

		// The part of fullPath under basePath ("a/b/c" under "a" is "b/c"); null when it is not under it.
		public static string ExtractRelativePath(string basePath, string fullPath)
		{
			var prefix = basePath.TrimEnd('/', '\\');
			if (fullPath.Length <= prefix.Length || !fullPath.StartsWith(prefix))
				return null;

			var next = fullPath[prefix.Length];
			if (next != '/' && next != '\\')
				return null;
			return fullPath.Substring(prefix.Length + 1);
		}

		public static void AssureDirectory(string directoryPath)
		{
			if (!directoryPath.IsNullOrEmpty())
				Directory.CreateDirectory(directoryPath);
		}

		// Makes the folder of the file.
		public static void AssurePath(string filePath)
		{
			AssureDirectory(Path.GetDirectoryName(filePath));
		}

		// directory/prefix0001.ext, with the first number not taken yet.
		public static string AssureUniqueFilePath(string directoryPath, string prefix, string extension)
		{
			for (int i = 1; ; i++)
			{
				var path = Path.Combine(directoryPath, prefix + i.ToString("D4") + extension);
				if (!File.Exists(path))
					return path;
			}
		}
	}
}
