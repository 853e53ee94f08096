/*
 * Collects options for building a DLL: flags, an output path, and lists of source folders, source
 * files, defines and references. Paths are converted with UnityPath.ToPlatformPath, or resolved
 * against the project or the Library folder, before being stored. AddIfNotExist skips values
 * already present, so adding the same entry twice leaves one copy.
 */
namespace Melvezo {
    using System.IO;
    using System.Collections.Generic;

    #region Setting
    public class DllBuilderSetting {
        public bool GenerateInMemory;
        public bool IncludeDebugInfomation;
        public bool UseUnsafeCode;

        public string OutputPath;

        public List<string> SourceFolders = new List<string>();
        public List<string> SourceFiles = new List<string>();
        public List<string> Defines = new List<string>();
        public List<string> References = new List<string>();

        public void SetOutputPath(string outputPath) {
            this.OutputPath = UnityPath.ToPlatformPath(outputPath);
        }

        public void AddSourceFolder(string sourceFolder) {
            // The duplicate check compares the converted path, so two spellings that convert to
            // the same platform path are stored once.
            SourceFolders.AddIfNotExist(UnityPath.ToPlatformPath(sourceFolder));
        }

        public void AddSourceFile(string sourceFile) {
            SourceFiles.AddIfNotExist(UnityPath.ToPlatformPath(sourceFile));
        }

        public void AddDefine(string define) {
            // Defines are stored as given, with no path conversion.
            Defines.AddIfNotExist(define);
        }

        public void AddReference(string path) {
            References.AddIfNotExist(UnityPath.ToPlatformPath(path));
        }

        public void AddReferenceInEngine(string path) {
            UnityEngine.Debug.LogWarning("DllBuilderSetting.AddReferenceInEngine(): Should only be called in Editor");
        }

        public void AddReferenceInProject(string path) {
            // Resolved through UnityPath.ProjectToFullPath rather than platform conversion, so a
            // project-relative path becomes a full path.
            References.AddIfNotExist(UnityPath.ProjectToFullPath(path));
        }

        public void AddReferenceInLibrary(string path) {
            // Application.dataPath points at the Assets folder, so ../Library reaches the Library
            // folder beside it at the project root.
            string libraryDir = Path.Combine(UnityEngine.Application.dataPath, "../Library");
            References.AddIfNotExist(UnityPath.PlatformCombine(libraryDir, path));
        }

        public void AddAllEngineReferences() {
        }

        public void AddAllSystemReferences() {
        }

        public void AddAllDomainReferences() {
        }
    }
    #endregion
}
