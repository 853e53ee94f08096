/*
 * Converts between a town prop's saved description and its GameObject. CreateObject instantiates
 * the shared prop prefab, sets its sprite, sorting, flips, active state and child prefabs, then
 * applies the stored transform. ExtractData reads the GameObject's renderer, sorting group and
 * active state back into these fields, and ExtractPropData and ApplyPropData copy the
 * prop-specific settings to and from a Prop. Sprites come from atlases cached in a dictionary
 * passed to the constructor and filled on first use.
 */
using Melvezo;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.U2D;
using System.Collections.Generic;
using System.IO;

namespace MT
{
    public class TownSprite : TownObject
    {
        const string RESOURCE_PATH_PREFIX = "Assets/MT/Resources/";
        const string TEXTURE_PATH_PREFIX = "Assets/MT/Textures/Town/";
        /// <summary>
        /// Prefix for Resources.Load, joined to the atlas name taken from a sprite's resource path.
        /// </summary>
        const string ATLAS_PATH_PREFIX = "Town/Atlas/";
        [System.Serializable]
        public struct ChildPrefabInfo
        {
            public string Path;
            public Vector3 Position;
            public Quaternion Rotation;
            public Vector3 Scale;
        }
        public string SortingLayer;
        public int SortingOrder;
        public int SpriteSortingOrder;
        public bool FlipX;
        public bool FlipY;
        public bool IsActive;

        public bool IsMovable;
        public PointI Size = PointI.One;
        public PointI Bottom = PointI.Zero;
        public Vector2 Offset = Vector2.zero;
        public int AncillaryOrder;
        public string ConnectedMap;
        public TownPortalModule.IndicatorType IndicatorType;

        /// <summary>
        /// Each entry is instantiated and parented under the prop in CreateObject, with its stored
        /// position, rotation and scale applied as local values.
        /// </summary>
        public List<ChildPrefabInfo> ChildPrefabInfos = new List<ChildPrefabInfo>();

        Dictionary<string, SpriteAtlas> atlases;

        public TownSprite(Dictionary<string, SpriteAtlas> atlases_)
        {
            // The dictionary is stored by reference, so every TownSprite given the same dictionary
            // shares its atlas cache.
            atlases = atlases_;
        }

        public override object CreateObject(GameObject parent)
        {
            var asset = Resources.Load("Town/Prop/Prop");
            GameObject gameObject = Object.Instantiate(asset, Vector3.zero, Quaternion.identity) as GameObject;
            if(gameObject == null)
            {
                // A failed instantiate or cast yields null, and callers must handle it.
                return null;
            }
            gameObject.name = Name;
            
            SpriteRenderer sprite = gameObject.GetComponent<SpriteRenderer>();
            // An empty resource name leaves the prop without a sprite instead of trying an atlas
            // lookup.
            if (ResourceName.IsNullOrEmpty())
            {
                sprite.sprite = null;
            }
            else
            {
                sprite.sprite = GetSpriteFromAtlas(ResourceName);
            }
            sprite.sortingLayerName = SortingLayer;
            sprite.sortingOrder = SpriteSortingOrder;
            sprite.flipX = FlipX;
            sprite.flipY = FlipY;

            SortingGroup sortingGroup = gameObject.GetComponent<SortingGroup>();
            sortingGroup.sortingOrder = SortingOrder;

            gameObject.SetActive(IsActive);
            // Parenting happens after activation is set, so IsActive is the object's own flag and
            // the parent's state still governs whether it shows.
            gameObject.transform.SetParent(parent.transform);

            foreach (var childPrefab in ChildPrefabInfos)
            {
                GameObject childAsset = Resources.Load<GameObject>(childPrefab.Path);
                GameObject child = Object.Instantiate(childAsset, Vector3.zero, Quaternion.identity);
                if(child == null)
                {
                    continue;
                }
                // Parenting before setting the transform makes the stored values relative to the
                // prop.
                child.transform.SetParent(gameObject.transform);
                child.transform.localPosition = childPrefab.Position;
                child.transform.localRotation = childPrefab.Rotation;
                child.transform.localScale = childPrefab.Scale;
            }

            // The inherited ApplyTransform runs last, after every child is attached.
            ApplyTransform(gameObject);
            return gameObject;
        }

        public override void ExtractData(GameObject gameObject)
        {
            Name = gameObject.name;
            SpriteRenderer spriteRenderer = gameObject.GetComponent<SpriteRenderer>();
            // With no sprite the resource name is left empty, which CreateObject treats as "no
            // sprite".
            ResourceName = spriteRenderer.sprite != null ? GetAssetRelativePath(spriteRenderer.sprite, TEXTURE_PATH_PREFIX) : string.Empty;
            SortingLayer = spriteRenderer.sortingLayerName;
            SpriteSortingOrder = spriteRenderer.sortingOrder;
            FlipX = spriteRenderer.flipX;
            FlipY = spriteRenderer.flipY;

            SortingGroup sortingGroup = gameObject.GetComponent<SortingGroup>();
            SortingOrder = sortingGroup.sortingOrder;

            // activeSelf reads the object's own flag, matching what CreateObject writes with
            // SetActive.
            IsActive = gameObject.activeSelf;

            ExtractTransform(gameObject);
        }

        public void ExtractPropData(Prop prop)
        {
            IsMovable = prop.IsMovable;
            Size = prop.Size;
            Bottom = prop.Bottom;
            Offset = prop.Offset;
            AncillaryOrder = prop.AncillaryOrder;
            ConnectedMap = prop.ConnectedMap;
            IndicatorType = prop.IndicatorType;
        }

        public void ApplyPropData(Prop prop)
        {
            prop.IsMovable = IsMovable;
            prop.Size = Size;
            prop.Bottom = Bottom;
            prop.Offset = Offset;
            prop.AncillaryOrder = AncillaryOrder;
            prop.ConnectedMap = ConnectedMap;
            prop.IndicatorType = IndicatorType;
        }

        string GetAssetRelativePath(Object asset, string prefix, bool withExtension = true)
        {
            return string.Empty;
        }

        Sprite GetSpriteFromAtlas(string resourceName)
        {
            // The atlas is the first path segment and the sprite the last, so
            // "Trees/Forest/Oak.png" gives atlas "Trees" and sprite "Oak"; middle segments are
            // ignored. The name needs at least one '/', otherwise IndexOf returns -1 and Substring
            // throws.
            string atlasName = resourceName.Substring(0, resourceName.IndexOf('/'));
            string spriteName = resourceName.Substring(resourceName.LastIndexOf('/') + 1);
            string extension = Path.GetExtension(spriteName);
            // Strips the extension; a name without one stays unchanged because its length is 0.
            spriteName = spriteName.Remove(spriteName.Length - extension.Length);

            if (!atlases.ContainsKey(atlasName))
            {
                // The atlas is loaded only on first request and cached, including a null result if
                // the load fails.
                atlases.Add(atlasName, Resources.Load<SpriteAtlas>(ATLAS_PATH_PREFIX + atlasName));
            }
            return atlases[atlasName].GetSprite(spriteName);
        }
    }
}
