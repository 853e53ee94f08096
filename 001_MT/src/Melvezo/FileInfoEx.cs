using System.IO;

namespace Melvezo
{
	public static class FileInfoEx
	{
		// The file's info, or null when there is no such file.
		public static FileInfo Create(string path)
		{
			if (path.IsNullOrEmpty())
				return null;
			var info = new FileInfo(path);
			return info.Exists ? info : null;
		}
	}
}
