/*
 * Keeps a local cache of social-network profile pictures: image files are stored under the app's
 * persistent data folder, and their textures are served by network id. On registration it indexes
 * the files already on disk. A DownloadCall with a Facebook user list then reconciles that index:
 * new ids and ids whose URL carries a changed hash are queued for download, and ids missing from
 * the list are deleted. Queued images are fetched one at a time by a single long-lived chore that
 * sleeps when the queue is empty. Each finished download is written to disk, cached, and announced
 * with an ImageDownloaded message.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Melvezo;

namespace MT
{
    public class SnsImageDownloader : Module
    {
        #region CONST VALUES
        /// <summary>
        /// File name is type number, id, hash and extension; e.g. Facebook (1), id "123", hash
        /// "ab", "jpg" gives "1_123_ab.jpg", which the (name, ext) ImageInfo constructor splits
        /// back on '_'.
        /// </summary>
        const string IMAGE_FORMAT = "{0}_{1}_{2}.{3}";
        const string JPG = "jpg";
        const string HASH = "hash";
        #endregion

        [Managed]
        private Chore downloadChore;
        public string BaseFolder = "SNS_IMAGE";
        public string BasePath {
            get { return UnityPath.PlatformCombine(Application.persistentDataPath, BaseFolder); }
        }

        /// <summary>
        /// Loaded textures keyed by SnsId; an id can be in imageInfos without an entry here until
        /// LoadUnloadedTextures or ApplyImage fills it.
        /// </summary>
        private Dictionary<string, Texture2D> images = new Dictionary<string, Texture2D>();
        /// <summary>
        /// Index of known images keyed by SnsId, built from disk at registration and updated by
        /// downloads and deletions.
        /// </summary>
        private Dictionary<string, ImageInfo> imageInfos = new Dictionary<string, ImageInfo>();
        private Queue<ImageInfo> downloadQueue = new Queue<ImageInfo>();
        /// <summary>
        /// Scratch dictionary reused by every GetParamsFromUrl call, so a returned result is only
        /// valid until the next call.
        /// </summary>
        private Dictionary<string, string> tempDic = new Dictionary<string, string>();

        public override void OnRegistered() {
            base.OnRegistered();
            CheckDownloadedImages();
        }

        /// <summary>
        /// Textures are destroyed explicitly because the Texture2D objects created here are not
        /// released just by dropping the dictionary references.
        /// </summary>
        public override void OnUnregistering() {
            foreach (var db in images) {
                UnityEngine.Object.Destroy(db.Value, 0f);
            }
            images.Clear();
            imageInfos.Clear();
            base.OnUnregistering();
        }

        [Handler]
        void Handler(DownloadCall msg)
        {
            UpdateFacebookPictures(msg.List);
        }

        /// <summary>
        /// Matches on both type and id in the index, but the texture itself is looked up by id
        /// alone; null if the id is unknown or its texture has not been loaded yet.
        /// </summary>
        public Texture2D Find(SnsType snsType, string snsId) {
            foreach (var db in imageInfos) {
                if (db.Value.SnsType == snsType && db.Value.SnsId == snsId) {
                    return images.ContainsKey(snsId) ? images[snsId] : null;
                }
            }
            return null;
        }

        /// <summary>
        /// Indexes files on disk without loading them; textures come later from
        /// LoadUnloadedTextures. If two files share an SnsId, the one met later in the listing is
        /// deleted so each id maps to one file.
        /// </summary>
        bool CheckDownloadedImages() {
            if (false == CreateDirectory()) {
                Debug.LogError("CREATE IMAGE DIRECTORY FAILED");
                return false;
            }

            DirectoryInfo dir = new DirectoryInfo(BasePath);
            var files = dir.GetFiles();
            foreach (var file in files) {
                // Name "1_123_ab" with extension ".jpg" yields type 1, id "123", hash "ab", ext
                // "jpg"; Url stays empty because only the file is known.
                ImageInfo info = new ImageInfo(Path.GetFileNameWithoutExtension(file.Name), file.Extension.TrimStart('.'));
                if (imageInfos.ContainsKey(info.SnsId)) {
                    this.DeleteImageFile(info);
                    continue;
                }

                imageInfos.Add(info.SnsId, info);
            }
            return true;
        }

        bool CreateDirectory() {
            if (!Directory.Exists(BasePath)) {
                Directory.CreateDirectory(BasePath);
            }

            return Directory.Exists(BasePath);
        }

        /// <summary>
        /// An existing id is re-downloaded only when its URL has a hash parameter that differs from
        /// the stored one; without a hash parameter the cached file is kept as is.
        /// </summary>
        void UpdateFacebookPictures(List<Melvezo.ToyModule.FacebookUserInfo> list) {
            // 받아온 리스트와 이미지 정보를 비교하여 수정함.
            var orgKeys = imageInfos.Keys.ToList<string>();
            List<string> updated = new List<string>();
            foreach (var info in list) {
                var parameters = GetParamsFromUrl(info.PictureUrl);
                if (false == imageInfos.ContainsKey(info.SubId)) {
                    // A new id is only queued here, not indexed; it enters imageInfos when
                    // ApplyImage runs after a successful download, so a failed download is queued
                    // again on the next call.
                    Download(new ImageInfo(
                        SnsType.Facebook, 
                        info.SubId, 
                        parameters.ContainsKey(HASH) ? parameters[HASH] : string.Empty, 
                        JPG,
                        info.PictureUrl));
                }
                else {
                    var imageInfo = imageInfos[info.SubId];
                    if (parameters.ContainsKey(HASH) && imageInfo.Hash != parameters[HASH]) {
                        // The old file and entries are removed before queuing so ApplyImage's "not
                        // yet indexed" check adds the new info and texture.
                        DeleteImage(imageInfo);
                        Download(new ImageInfo(
                            SnsType.Facebook,
                            info.SubId,
                            parameters.ContainsKey(HASH) ? parameters[HASH] : string.Empty,
                            JPG,
                            info.PictureUrl));
                    }
                }
                // Every listed id counts as kept, including ones just queued, so the cleanup below
                // only drops ids absent from the list.
                updated.Add(info.SubId);
            }
            // 리스트에 없는 경우에는 지움(리스트와 다운로드된 이미지를 비교함)
            foreach (var key in orgKeys) {
                if (false == updated.Contains(key)) {
                    DeleteImage(imageInfos[key]);
                }
            }
            // Loads textures for indexed ids that have none yet, such as files found at
            // registration; ids still downloading are not indexed and are skipped.
            LoadUnloadedTextures();
        }

        /// <summary>
        /// Starts the download chore on first use; afterwards it only resumes it, because the chore
        /// parks itself when the queue empties.
        /// </summary>
        void Download(ImageInfo imageInfo) {
            downloadQueue.Enqueue(imageInfo);
            if (downloadChore == null) {
                downloadChore = Chore.Execute(DownloadChore);
            }
            else {
                downloadChore.Resume();
            }
        }

        /// <summary>
        /// Handles one queued image per pass and yields an Update between passes; with an empty
        /// queue it waits on WaitFor.Resume until Download resumes it.
        /// </summary>
        IEnumerator DownloadChore() {
            while (true) {
                if (0 < downloadQueue.Count) {
                    var imageInfo = downloadQueue.Dequeue();
                    WWW www = new WWW(imageInfo.Url);
                    yield return www;

                    // A failed request is only logged; nothing is indexed or dispatched for that
                    // image.
                    if (false == string.IsNullOrEmpty(www.error)) {
                        Debug.LogError("IMAGE DOWNLOAD FAILED : " + www.error);
                    }
                    else {
                        string imagePath = GetImageFullPath(imageInfo);
                        // A null path means the built file name had invalid characters; the
                        // texture is still applied, but nothing is saved to disk.
                        if (imagePath != null)
                            File.WriteAllBytes(imagePath, www.bytes);
                        ApplyImage(imageInfo, www.texture);
                    }
                }
                else {
                    yield return WaitFor.Resume();
                }

                yield return WaitFor.Update();
            }
        }

        /// <summary>
        /// If the id is already indexed, the texture is not stored, yet the message is still sent
        /// with it.
        /// </summary>
        void ApplyImage(ImageInfo info, Texture2D tex) {
            if (false == imageInfos.ContainsKey(info.SnsId)) {
                imageInfos.Add(info.SnsId, info);
                images.Add(info.SnsId, tex);
            }

            new ImageDownloaded() { Info = info, Texture = tex }.Dispatch(null);
        }

        void LoadUnloadedTextures() {
            foreach(var kv in imageInfos) {
                if (false == images.ContainsKey(kv.Key)) {
                    images.Add(kv.Key, LoadTextureFromFile(GetImageFullPath(kv.Value)));                    
                }
            }
        }

        Texture2D LoadTextureFromFile(string path) {
            if (File.Exists(path)) {
                // The 2x2 size is a placeholder; LoadImage resizes the texture to the decoded
                // image.
                Texture2D tex = new Texture2D(2, 2);
                tex.LoadImage(File.ReadAllBytes(path));
                return tex;
            }

            return null;
        }

        /// <summary>
        /// Returns null when the name contains characters not allowed in file names, e.g. an id or
        /// hash with a '/'.
        /// </summary>
        string GetImageFullPath(ImageInfo info) {
            string imageName = info.GetImageName();
            if (imageName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                return null;
            return BasePath + '/' + imageName;
        }

        /// <summary>
        /// Splits on the first '?', then '&amp;' and '='; "a?hash=ab&amp;w" gives hash→"ab" and
        /// w→"" (a parameter with no '=' maps to an empty string).
        /// </summary>
        Dictionary<string, string> GetParamsFromUrl(string url) {
            tempDic.Clear();
            string[] urlParts = url.Split(new char[] { '?' });
            if (urlParts.Length < 2)
                return tempDic;

            string[] parameters = urlParts[1].Split(new char[] { '&' });
            foreach (string p in parameters) {
                string[] paramWords = p.Split(new char[] { '='});
                tempDic.Add(paramWords[0], (1 < paramWords.Length) ? paramWords[1] : string.Empty);
            }
            return tempDic;
        }

        /// <summary>
        /// Removes the file and both cache entries; the texture object itself is not destroyed
        /// here.
        /// </summary>
        void DeleteImage(ImageInfo info) {
            DeleteImageFile(info);

            if (images.ContainsKey(info.SnsId)) {
                images.Remove(info.SnsId);
            }
            imageInfos.Remove(info.SnsId);
        }

        void DeleteImageFile(ImageInfo info) {
            string path = GetImageFullPath(info);
            if (File.Exists(path))
                File.Delete(path);
        }

        #region INFO CLASS
        public enum SnsType
        {
            None,
            Facebook,
            Twitter,
        }

        public class ImageDownloaded : MessageBase
        {
            public ImageInfo Info;
            public Texture2D Texture;
        }

        public class ImageInfo
        {
            public SnsType SnsType;
            public string SnsId;
            public string Hash;
            public string Extension;
            public string Url;
            public ImageInfo(SnsType snsType, string snsId, string hash, string ext, string url) {
                this.SnsType = snsType;
                this.SnsId = snsId;
                this.Hash = hash;
                this.Extension = ext;
                this.Url = url;
            }
            /// <summary>
            /// Splits on '.' then '_', e.g. "1_123_ab.jpg" gives extension "jpg", type 1, id "123",
            /// hash "ab".
            /// </summary>
            public ImageInfo(string imageFullName) {
                var split1 = imageFullName.Split('.');
                Extension = split1[1];

                var split2 = split1[0].Split('_');
                SnsType = (SnsType)split2[0].ToInt();
                SnsId = split2[1];
                Hash = split2[2];
                Url = string.Empty;
            }

            public ImageInfo(string imageName, string ext) {
                var split = imageName.Split('_');

                SnsType = (SnsType)split[0].ToInt();
                SnsId = split[1];
                Hash = split[2];
                Extension = ext;
                Url = string.Empty;
            }

            /// <summary>
            /// Inverse of the (name, ext) constructor: together they map an ImageInfo to a file
            /// name and back.
            /// </summary>
            public string GetImageName() {
                return string.Format(IMAGE_FORMAT, (int)SnsType, SnsId, Hash, Extension);
            }
        }

        public class DownloadCall : MessageBase
        {
            public List<Melvezo.ToyModule.FacebookUserInfo> List;
        }

        #endregion
    }
}
