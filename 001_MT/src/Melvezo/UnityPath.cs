/*
 * Converts between four kinds of path. Project paths are relative to the project folder and start
 * with Assets. Asset paths are relative to the Assets folder. Full paths are absolute. Storage
 * paths are relative to persistentDataPath. Conversions into full paths join a base folder with
 * the relative path and then switch to the platform's separator. Conversions out of full paths
 * normalize to '/' and hand off to PathEx.ExtractRelativePath. The Combine helpers differ only in
 * which separator the result ends up using.
 */
using UnityEngine;
using System;
using System.IO;

namespace Melvezo
{
    /// <summary>
    /// Editor와 Player 간, 에셋 및 경로 겸용 확인 용도:
    /// 명칭		    | Editor & Player   | DEBUG.LOG()의 기본 출력 이름
    /// -----------|------------------|------------------------------------------
    /// Asset      | Data / Projects | Assets
    /// Resource   | Data / Projects / Resources | Assets/Resources
    /// </summary>
    public class UnityPath
    {
        #region Const
        /// <summary>
        /// This holds both separators so that Combine can detect which style a caller's path
        /// already uses.
        /// </summary>
        static readonly char[] SEPARATORS = new char[] { '\\', '/' };
        #endregion

        static string projectPathBase;

        #region Paths

        public static string ProjectName
        {
            get { return Path.GetFileName(ProjectPathBase); }
        }

        public static string ProjectPathBase
        {
            // Computed once by dropping the trailing "/Assets" (7 characters) from dataPath. For
            // example, "C:/Game/Assets" becomes "C:/Game", and ProjectName then gives "Game".
            get { return projectPathBase ?? (projectPathBase = Application.dataPath.Substring(0, Application.dataPath.Length - "/Assets".Length)); }
        }

        public static string AssetPathBase
        { 
            get { return Application.dataPath; }
        }

        public static string StoragePathBase
        {
            get { return Application.persistentDataPath; }
        }
        #endregion

        #region Methods - Path
        public static string ToUnityPath(string path)
        {
            return path.Replace('\\', '/');
        }

        public static string ToWebPath(string path)
        {
            // This does the same as ToUnityPath, because URLs also use '/'.
            return path.Replace('\\', '/');
        }

        public static string ToPlatformPath(string path)
        {
            // Every separator is converted to the platform's own, '\' on Windows and '/'
            // elsewhere.
            return Path.DirectorySeparatorChar == '\\' ? path.Replace('/', '\\') : path.Replace('\\', '/');
        }

        public static string ProjectToAssetPath(string projectPath)
        {
            projectPath = ToUnityPath(projectPath);
            // The prefix test ignores case. For example, "assets/Tex/a.png" gives "Tex/a.png", a
            // bare "Assets" gives an empty string, and anything outside Assets gives null.
            if (projectPath.StartsWith("Assets/", StringComparison.OrdinalIgnoreCase))
            {
                return projectPath.Substring("Assets/".Length);
            }
            if (string.Compare(projectPath, "Assets", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return string.Empty;
            }
            else
            {
                return null;
            }
        }

        public static string ProjectToFullPath(string projectPath)
        {
            return PlatformCombine(ProjectPathBase, projectPath);
        }

        public static string AssetToProjectPath(string assetPath)
        {
            // A null or empty asset path maps back to the Assets folder itself, mirroring the bare
            // "Assets" case in ProjectToAssetPath.
            if (assetPath.IsNullOrEmpty())
                return "Assets";

            return ToUnityPath("Assets/" + assetPath);
        }

        public static string AssetToFullPath(string assetPath)
        {
            return PlatformCombine(AssetPathBase, assetPath);
        }

        public static string FullToProjectPath(string fullPath)
        {
            return PathEx.ExtractRelativePath(ProjectPathBase, ToUnityPath(fullPath));
        }

        public static string FullToAssetPath(string fullPath)
        {
            return PathEx.ExtractRelativePath(AssetPathBase, ToUnityPath(fullPath));
        }

        public static string ProjectToResourcePath(string projectPath)
        {
            string path = ToUnityPath(projectPath);
            // This finds the first "Resources/" anywhere in the path, ignoring case, even at the
            // end of a longer folder name. For example, "Assets/Art/Resources/UI/icon.png" gives
            // "UI/icon".
            int start = path.IndexOf("Resources/", StringComparison.OrdinalIgnoreCase);

            if (start == -1)
            {
                return null;
            }

            path = path.Substring(start + "Resources/".Length);
            // Passing null to ChangeExtension strips the extension, which gives the name form used
            // by Resources.Load.
            path = Path.ChangeExtension(path, null);

            return path;
        }

        public static string StorageToFullPath(string storagePath)
        {
            return PlatformCombine(StoragePathBase, storagePath);
        }

        public static string FullToStoragePath(string fullPath)
        {
            // Unlike FullToProjectPath and FullToAssetPath, this passes fullPath on without
            // converting separators.
            return PathEx.ExtractRelativePath(StoragePathBase, fullPath);
        }
        #endregion Methods - Path

        #region Methods - SlashCombine
        public static string UnityCombine(string path1, string path2)
        {
            return ToUnityPath(Path.Combine(path1, path2));
        }

        // [CAUTION] web은 URL 경로이므로 '/'로 slash 처리한다.
        public static string WebCombine(string path1, string path2)
        {
            return ToWebPath(Path.Combine(path1, path2));
        }

        public static string PlatformCombine(string path1, string path2)
        {
            return ToPlatformPath(Path.Combine(path1, path2));
        }

        public static string Combine(string path1, string path2)
        {
            // The default of a space means no separator was found in either argument.
            char slash = ' ';
            // The first separator in path1 decides the style, and path2 is checked only if path1
            // has none. For example, on Windows Combine("a/b", "c") gives "a/b\c" from
            // Path.Combine, which is then rewritten to "a/b/c".
            int slashIdx = path1.IndexOfAny(SEPARATORS);
            if (slashIdx != -1)
            {
                slash = path1[slashIdx];
            }
            else
            {
                slashIdx = path2.IndexOfAny(SEPARATORS);

                if (slashIdx != -1)
                {
                    slash = path2[slashIdx];
                }
            }

            switch (slash)
            {
                case '\\': return Path.Combine(path1, path2).Replace('/', '\\');
                case '/': return Path.Combine(path1, path2).Replace('\\', '/');
                default: return ToPlatformPath(Path.Combine(path1, path2));
            }
        }
        #endregion Methods - SlashCombine

        #region Methods - Test
        public static bool IsProjectPathStartsWithAsset(string projPath)
        {
            // This is a plain prefix test, so "AssetsBackup/x" also returns true.
            return projPath.StartsWith("Assets", StringComparison.OrdinalIgnoreCase) ||
                   projPath.StartsWith("/Assets", StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsFullPath(string path)
        {
            return Path.IsPathRooted(path);
        }
        #endregion
    }
}
