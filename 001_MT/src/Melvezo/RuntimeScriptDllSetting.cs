namespace Melvezo
{
	public class RuntimeScriptDllSetting : DllBuilderSetting
	{
		// #. constructor
		public RuntimeScriptDllSetting(string rtScriptPath)
		{
			// Uses absolute paths for the source folders
			string rtFullPath = UnityPath.AssetToFullPath(rtScriptPath);
			AddSourceFolder(rtFullPath);
			
			// The DLL is written to .Build/RuntimeScript.dll inside the script source folder
			// itself.
			SetOutputPath( UnityPath.PlatformCombine(rtFullPath, ".Build/RuntimeScript.dll") );
		}
	}
}
