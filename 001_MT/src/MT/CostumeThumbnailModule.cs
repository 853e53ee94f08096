/*
 * Supplies costume thumbnail sprites in reply to ThumbnailRequest messages. A request is answered
 * at once from the prebuilt sprite atlas or the in-memory spriteCache, both keyed by the item's
 * share key with '/' replaced by '_'. Otherwise it is queued, and RenderProcessChore renders it
 * with the renderer for the character's body type into one shared RenderTexture. The chore then
 * copies the result into a Texture2D and caches the sprite. Rerendering skips both lookups and
 * replaces the cached texture. SaveToFile writes a PNG in editing mode, and WithoutCaching drops
 * the new entry after replying. OnRegistered creates the renderers, atlas and render texture, and
 * OnUnregistering releases them.
 */
using Melvezo;
using MT.Common;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.U2D;

namespace MT
{
    using Model;

    /// <summary> 의상 목록용 썸네일 모듈 </summary>
    public class CostumeThumbnailModule : Module
    {
        //──────────────────────────────

        public class ThumbnailRequest : SuccessRequestBase
        {
            public CostumeItem Item;
            public bool SaveToFile;
            /// <summary>
            /// Rerendering bypasses both the atlas and the cache and replaces any cached texture
            /// for the item.
            /// </summary>
            public bool Rerendering;
            public bool WithoutCaching;

            [Reply]
            public Sprite Sprite;
        }

        public class DeleteAllTextures : MessageBase
        {
        }

        public const string SAVE_DIR_PATH = "Assets/MT/Textures/Town/WardrobeThumbnail/";
        public const string SAVE_EXTENSION = ".png";
        /// <summary>
        /// Thumbnail size in pixels, also the size of the shared render texture.
        /// </summary>
        public static readonly PointI THUMBNAIL_SIZE = new PointI(160, 200);
        const string ATLAS_RESOURCE_PATH = "Town/Atlas/WardrobeThumbnail";

        //──────────────────────────────

        EnumDictionary<BodyType, CostumeThumbnailRenderer> thumbnailRenderers = new EnumDictionary<BodyType, CostumeThumbnailRenderer>();
        /// <summary>
        /// Requests waiting to be rendered, taken from the front by RenderProcessChore.
        /// </summary>
        List<ThumbnailRequest> requestQueue = new List<ThumbnailRequest>();
        /// <summary>
        /// The cache owns its textures; they are destroyed when an entry is replaced by a rerender
        /// or when the whole cache is cleared.
        /// </summary>
        Dictionary<string, Sprite> spriteCache = new Dictionary<string, Sprite>(); // filename, sprite
        SpriteAtlas atlas;
        /// <summary>
        /// A single render target shared by all renderers, which works because the chore renders
        /// one request at a time.
        /// </summary>
        RenderTexture rt;

        [Managed]
        Chore renderProcessChore;

        //──────────────────────────────

        public override void OnRegistered()
        {
            AddRenderer(new MaleCostumeThumbnailRenderer());
            AddRenderer(new FemaleCostumeThumbnailRenderer());
            AddRenderer(new Dog01CostumeThumbnailRenderer());
            AddRenderer(new Cat01CostumeThumbnailRenderer());

            // Created without running; the request handler starts it when something is queued.
            renderProcessChore = Chore.Create(RenderProcessChore);

            atlas = Resources.Load<SpriteAtlas>(ATLAS_RESOURCE_PATH);
            // A temporary render texture, paired with ReleaseTemporary in OnUnregistering.
            rt = RenderTexture.GetTemporary(THUMBNAIL_SIZE.x, THUMBNAIL_SIZE.y, 0, RenderTextureFormat.ARGB32);
        }

        public override void OnUnregistering()
        {
            foreach (var thumbnailRenderer in thumbnailRenderers.Values) {
                thumbnailRenderer.Cleanup();
            }
            thumbnailRenderers.Clear();

            requestQueue.Clear();

            ClearSpriteCache();

            if (atlas != null) {
                Resources.UnloadAsset(atlas);
            }

            if (rt != null) {
                RenderTexture.ReleaseTemporary(rt);
            }
        }

        [RequestHandler]
        void Handler(ThumbnailRequest req)
        {
            if (req.Item.ItemType == CostumeItemType.Unknown) {
                req.ReplyResult(false);
                return;
            }

            string shareKey = req.Item.GetShareKey();
            string fileName = GetFileNameFromShareKey(shareKey);

            // The atlas is checked before the runtime cache, so a sprite present in both comes
            // from the atlas.
            if (!req.Rerendering) {
                // 아틀라스에서 검색
                if (atlas != null) {
                    Sprite s = atlas.GetSprite(fileName);
                    if (s != null) {
                        req.Sprite = s;
                        req.ReplyResult(true);
                        return;
                    }
                }

                if (spriteCache.ContainsKey(fileName)) {
                    req.Sprite = spriteCache[fileName];
                    req.ReplyResult(true);
                    return;
                }
            }

            requestQueue.Add(req);
            // If the chore is already running, its loop picks up the new entry because it rechecks
            // the queue count on each pass.
            if (false == renderProcessChore.IsExecuting) {
                renderProcessChore.Execute();
            }
        }

        IEnumerator RenderProcessChore()
        {
            while (0 < requestQueue.Count) {
                ThumbnailRequest req = requestQueue.First();
                requestQueue.RemoveAt(0);

                string characterId = req.Item.CharacterId;
                // The null check comes first because Dictionary.ContainsKey throws on a null key.
                if (characterId == null || !GameDB.CharacterTable.IdMap.ContainsKey(characterId)) {
                    Debug.LogError("존재하지 않는 캐릭터 " + characterId);
                    req.ReplyResult(false);
                    continue;
                }
                string spineId = GameDB.CharacterTable.IdMap[characterId].Spine;
                if (spineId == null || !SpineDB.Exist(spineId)) {
                    Debug.LogError("존재하지 않는 스파인 캐릭터 " + spineId);
                    req.ReplyResult(false);
                    continue;
                }

                string shareKey = req.Item.GetShareKey();
                string fileName = GetFileNameFromShareKey(shareKey);

                if (req.Rerendering && spriteCache.ContainsKey(fileName)) {
                    Sprite oldSprite = spriteCache[fileName];
                    spriteCache.Remove(fileName);
                    DestroyTexture(oldSprite.texture);
                }

                // If the same item was queued twice, the second request finds the cache already
                // filled and replies without rendering again.
                if (!spriteCache.ContainsKey(fileName)) {
                    SpineRow spineRow = SpineDB.GetRow(spineId);
                    // A body type with no registered renderer, for example one whose Setup failed,
                    // fails the request.
                    var thumbnailRenderer = thumbnailRenderers.GetOrDefault(spineRow.Info.BodyType);
                    if (thumbnailRenderer == null) {
                        req.ReplyResult(false);
                        continue;
                    }
                    bool succeeded = thumbnailRenderer.Render(rt, req.Item);
                    if (!succeeded) {
                        req.ReplyResult(false);
                        continue;
                    }

                    // RenderTexture to Texture2D
                    RenderTexture.active = rt;
                    // ReadPixels copies from RenderTexture.active, which was set to rt just above;
                    // Apply uploads the pixels to the texture.
                    Texture2D startTexture = new Texture2D(rt.width, rt.height, TextureFormat.ARGB32, false, false);
                    startTexture.ReadPixels(new Rect(0, 0, rt.width, rt.height), 0, 0);
                    startTexture.Apply();

                    // The pivot is Vector2.zero, the sprite's bottom-left corner.
                    Sprite normalSprite = Sprite.Create(startTexture, new Rect(0, 0, startTexture.width, startTexture.height), Vector2.zero);
                    spriteCache.Add(fileName, normalSprite);
                    Debug.Log("로컬 캐시에 썸네일 추가, fileName = " + fileName);

                    if (req.SaveToFile) {
                        SaveTextureToFile(fileName, startTexture);
                    }
                }

                req.Sprite = spriteCache[fileName];
                // With WithoutCaching, the requester gets the sprite but it is dropped from the
                // cache without destroying its texture.
                if (req.WithoutCaching) {
                    spriteCache.Remove(fileName);
                }
                req.ReplyResult(true);

                // Waits one update after each request answered here; requests that fail continue
                // to the next without waiting.
                yield return WaitFor.Update();
            }
        }

        [Handler]
        void Handler(DeleteAllTextures msg)
        {
            // Outside editing mode this message does nothing.
            if (ApplicationEx.IsEditingMode) {
                DirectoryEx.DeleteFiles(SAVE_DIR_PATH, "*.png", true);
                ClearSpriteCache();
            }
        }

        /// <summary> 셰어 키를 썸네일 파일 이름으로 변환 </summary>
        public static string GetFileNameFromShareKey(string shareKey)
        {
            // 파일 이름으로 이용하기 위해 '/'를 '_'로 치환
            return shareKey.Replace('/', '_');
        }

        void AddRenderer(CostumeThumbnailRenderer renderer)
        {
            renderer.Setup();
            // A renderer whose Setup didn't initialize is not registered, so requests for its body
            // type fail.
            if (renderer.IsInitialized) {
                thumbnailRenderers.Add(renderer.BodyType, renderer);
            }
        }

        void SaveTextureToFile(string fileName, Texture2D texture)
        {
            // Writing PNG files happens only in editing mode; elsewhere the sprite lives only in
            // memory.
            if (false == ApplicationEx.IsEditingMode) {
                return;
            }

            // 캐시 방식으로 판단되므로 미리 체크
            if (!Directory.Exists(SAVE_DIR_PATH)) {
                Directory.CreateDirectory(SAVE_DIR_PATH);
            }

            // A share key "a/b" becomes the file name "a_b", saved as SAVE_DIR_PATH plus
            // "a_b.png".
            string filePath = SAVE_DIR_PATH + fileName + SAVE_EXTENSION;

            byte[] pngData = texture.EncodeToPNG();
            File.WriteAllBytes(filePath, pngData);
        }

        void ClearSpriteCache()
        {
            foreach (var pair in spriteCache) {
                var sprite = pair.Value;
                DestroyTexture(sprite.texture);
            }
            spriteCache.Clear();
        }

        void DestroyTexture(Texture2D texture)
        {
            // DestroyImmediate is used in the editor because Object.Destroy is not allowed in edit
            // mode.
            if (Application.isEditor) {
                Object.DestroyImmediate(texture);
            }
            else {
                Object.Destroy(texture);
            }
        }
    }
}
