/*
 * Loads and saves text and binary data from Unity Resources, as TextAsset, or from disk. On disk,
 * a relative path is resolved with UnityPath.ProjectToFullPath. LoadText and LoadBinary choose the
 * source: a rooted path, or any path in the editor, reads the file, while a player reads the
 * resource located through UnityPath.ProjectToResourcePath. The reader factories wrap the loaded
 * bytes in a MemoryStream, and the save methods log any exception and return false.
 */
using System;
using System.IO;
using System.Text;
using UnityEngine;

namespace Melvezo
{

    public class ResourcesEx
    {
        /// <summary>
        /// The extensions stripped by RemoveUnityResourceExtension.
        /// </summary>
        private static readonly string[] EXTENSIONS = { ".txt", ".html", ".htm", ".xml", ".bytes", ".json", ".csv", ".yaml", ".fnt" };

        //리소스 경로로 텍스트 파일을 읽는다.
        public static string LoadTextResource(string resourcePath)
        {
            // A missing asset, or one that is not a TextAsset, gives an empty string here, whereas
            // LoadTextFile gives null for a missing file.
            var textAsset = Resources.Load(resourcePath) as TextAsset;
            if (textAsset == null)
            {
                return (string.Empty);
            }

            //text가 비어있으면서 바이너리가 있으면, 기본 인코딩을 사용한다.
            if(textAsset.text.IsNullOrEmpty() && 0 < textAsset.bytes.Length)
            { 
                var encoding = System.Text.Encoding.Default;
                return (encoding.GetString(textAsset.bytes));
            }

            return (textAsset.text);
        }

        //리소스 경로로 바이너리 파일을 읽는다.
        public static byte[] LoadBinaryResource(string resourcePath)
        {
            // This returns null, not an empty array, when nothing is found.
            var loadedObject = Resources.Load(resourcePath) as TextAsset;
            if (loadedObject == null)
            {
                return null;
            }

            return (loadedObject.bytes);
        }

        //주어진 경로의 유니티 프로젝트로부터 상대 경로를 이용하여 텍스트 파일을 읽는다.
        public static string LoadTextFile(string platformPath, Encoding encoding = null)
        {
            var path = Path.IsPathRooted(platformPath) ?
                platformPath : UnityPath.ProjectToFullPath(platformPath);

            if (!File.Exists(path))
            {
                return (null);
            }

            encoding = encoding ?? Encoding.UTF8;
            return (File.ReadAllText(path, encoding));
        }

        //주어진 경로의 유니티 프로젝트로부터 상대 경로를 이용하여 바이너리 파일을 읽는다.
        public static byte[] LoadBinaryFile(string platformPath)
        {
            var path = Path.IsPathRooted(platformPath) ?
                platformPath : UnityPath.ProjectToFullPath(platformPath);

            if (!File.Exists(path))
            {
                return (null);
            }

            return (File.ReadAllBytes(path));
        }

        //리소스 또는 파일에서 텍스트 파일을 읽는다.
        public static string LoadText(string path, Encoding encoding = null)
        {
            // In the editor a relative path is read from the project on disk; in a player the same
            // path goes through ProjectToResourcePath and Resources.Load instead, so the two can
            // load different sources.
            if (Path.IsPathRooted(path))
            {
                return (LoadTextFile(path, encoding));
            }
            if (Application.isEditor)
            {
                return (LoadTextFile(path, encoding));
            }
            return (LoadTextResource(UnityPath.ProjectToResourcePath(path)));
        }

        //리소스 또는 파일에서 바이너리 파일을 읽는다.
        public static byte[] LoadBinary(string path)
        {
            if (Path.IsPathRooted(path))
            {
                return (LoadBinaryFile(path));
            }
            if (Application.isEditor)
            {
                return (LoadBinaryFile(path));
            }
            return(LoadBinaryResource(UnityPath.ProjectToResourcePath(path)));
        }

        //텍스트 파일 쓰기
        public static bool SaveTextFile(string platformPath, string content, Encoding encoding = null)
        {
            var path = Path.IsPathRooted(platformPath) ?
                platformPath : UnityPath.ProjectToFullPath(platformPath);
            // Failures such as a missing directory are logged with the resolved path and reported
            // as false instead of being thrown.
            try
            {
                encoding = encoding ?? Encoding.UTF8;
                File.WriteAllText(path, content, encoding);
            }
            catch (Exception ex)
            {
                Debug.LogError("ResourcesEx.SaveTextFile(): Error while saving: " + path);
                Debug.LogException(ex);
                return (false);
            }
            return (true);
        }

        public static bool SaveBinaryFile(string platformPath, byte[] data)
        {
            var path = Path.IsPathRooted(platformPath) ?
                platformPath : UnityPath.ProjectToFullPath(platformPath);
            try
            {
                File.WriteAllBytes(path, data);
            }
            catch (Exception ex)
            {
                Debug.LogError("ResourcesEx.SaveBinaryFile(): Error while saving: " + path);
                Debug.LogException(ex);
                return (false);
            }
            return (true);
        }

        //리소스의 TextReader를 생성한다.
        public static StreamReader TextReaderFromResource(string resourcePath, Encoding encoding = null)
        {
            // The resource must exist, because a null buffer from LoadBinaryResource makes the
            // MemoryStream constructor throw ArgumentNullException. The caller owns the returned
            // reader and should dispose it.
            var buffer = LoadBinaryResource(resourcePath);
            var memoryStream = new MemoryStream(buffer);
            encoding = encoding ?? Encoding.UTF8;
            return (new StreamReader(memoryStream, encoding));
        }

        //리소스의 BinaryReader를 생성한다.
        public static BinaryReader BinaryReaderFromResource(string resourcePath)
        {
            var buffer = LoadBinaryResource(resourcePath);
            var memoryStream = new MemoryStream(buffer);
            return (new BinaryReader(memoryStream));
        }

        //파일의 TextReader를 생성한다.
        public static StreamReader TextReaderFromFile(string projectPath, Encoding encoding = null)
        {
            // The same rule applies here: a missing file gives a null buffer, and the MemoryStream
            // constructor then throws.
            var buffer = LoadBinaryFile(projectPath);
            var memoryStream = new MemoryStream(buffer);
            encoding = encoding ?? Encoding.UTF8;
            return (new StreamReader(memoryStream, encoding));
        }

        //파일의 BinaryReader를 생성한다.
        public static BinaryReader BinaryReaderFromFile(string projectPath)
        {
            var buffer = LoadBinaryFile(projectPath);
            var memoryStream = new MemoryStream(buffer);
            return (new BinaryReader(memoryStream));
        }

        //리소스 인스턴스 생성
        public static T Instantiate<T>(string resourcePath) where T : UnityEngine.Object
        {
            // Returns a clone, so changes to it leave the loaded asset untouched. Returns null
            // when no asset of type T is at the path.
            var asset = Resources.Load<T>(resourcePath);
            if (asset == null)
            {
                return (null);
            }
            return (UnityEngine.Object.Instantiate<T>(asset));
        }

        //확장자가 있으면 제거, 로드할 때 확장자는 제외한다.
        public static string RemoveUnityResourceExtension(string filename)
        {
            // Only the first matching extension in EXTENSIONS is stripped, and matching is
            // case-sensitive; e.g. 'a.json.txt' becomes 'a.json', while 'a.TXT' is returned
            // unchanged.
            foreach (var extension in EXTENSIONS)
            {
                if (filename.EndsWith(extension))
                {
                    return (filename.Substring(0, filename.Length - extension.Length));
                }
            }
            return (filename);
        }
    }
}
