/*
 * Takes a snapshot at construction of each Texture that Resources.FindObjectsOfTypeAll returns,
 * recording its name, dimensions, runtime memory and format under an id derived from its native
 * pointer. Dump logs one snapshot sorted by memory, largest first. Diff logs the ids found in only
 * one of two snapshots, so snapshots taken before and after some action show which textures
 * appeared or went away.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.Profiling;

namespace Melvezo
{
    public class TextureUsage
    {
        public class Item
        {
            public int Id; //texture native ptr.
            public string Name;
            public int Width;
            public int Height;
            public long Size;
            /// <summary>
            /// Size in MiB; e.g. 2,097,152 bytes give 2.00.
            /// </summary>
            public float MegaSize;
            /// <summary>
            /// Only Texture2D sets this; other textures leave it null, and Dump then prints it as
            /// empty.
            /// </summary>
            public string Format;

            public string Dump()
            {
                var txt = string.Format("{0} / {1} / {2} / {3} / {4} / {5:F2}", Id, Name, Width, Height, Format, MegaSize);
                return (txt);
            }
        }

        public Dictionary<int, Item> TextureInfoes = new Dictionary<int, Item>();
        public long TotalSize = 0;

        public TextureUsage()
        {
            var textures = Resources.FindObjectsOfTypeAll<Texture>();
            var index = -1;
            foreach (var texture in textures)
            {
                var item = new Item();
                // Only the low 32 bits of the pointer are kept, so distinct textures can share an
                // id.
                item.Id = unchecked((int)texture.GetNativeTexturePtr().ToInt64());
                item.Name = texture.name;
                item.Width = texture.width;
                item.Height = texture.height;
                item.Size = Profiler.GetRuntimeMemorySizeLong(texture);
                item.MegaSize = item.Size / 1024f / 1024f;
                var tex2d = texture as Texture2D;
                if (tex2d != null)
                {
                    item.Format = tex2d.format.ToString();
                }
                // This is added before the id check, so TotalSize counts every texture even when
                // its entry is not stored.
                TotalSize += item.Size;
                if (!TextureInfoes.TryAdd(item.Id, item))
                {
                    // On a clash the later texture takes the next negative id, -1, then -2 and so
                    // on. If that id is taken too, the entry is dropped and the id is logged.
                    item.Id = index--;
                    if (!TextureInfoes.TryAdd(item.Id, item))
                    {
                        UnityEngine.Debug.LogError("TextureUsage.TextureUsage(): " + item.Id);
                    }
                }
            }
        }
        public void Dump()
        {
            var data = TextureInfoes.Values.ToList();
            data.Sort((a, b) =>
            {
                // Subtracting a from b puts larger sizes first.
                return ((int)(b.Size - a.Size));
            });
            var builder = new System.Text.StringBuilder();
            builder.AppendLine(string.Format("Count: {0} / Size: {1:F2}", data.Count, TotalSize / 1024f / 1024f));
            for (int i = 0; i < data.Count; i++)
            {
                builder.AppendLine(data[i].Dump());
            }
            UnityEngine.Debug.Log(builder.ToString());
        }

        public void Diff(TextureUsage rhs)
        {
            var builder = new System.Text.StringBuilder();
            var cntLhs = TextureInfoes.Count;
            var cntRhs = rhs.TextureInfoes.Count;
            // Each summary line gives this snapshot, then rhs, then their difference.
            builder.AppendLine("Count: " + cntLhs + " / " + cntRhs + " / " + (cntLhs - cntRhs));
            float szLhs = TotalSize / 1024f / 1024f;
            float szRhs = rhs.TotalSize / 1024f / 1024f;
            builder.AppendLine(string.Format("Size: {0:F2} / {1:F2} / {2:F3}", szLhs, szRhs, szLhs - szRhs));
            builder.AppendLine("LHS: ");
            foreach (var pairLhs in TextureInfoes)
            {
                // Matching is by id only, and the negative fallback ids depend on the order of
                // clashes, so they can pair unrelated textures across snapshots.
                var itemRhs = rhs.TextureInfoes.GetOrDefault(pairLhs.Key);
                if (itemRhs == null)
                {
                    var item = pairLhs.Value;
                    builder.AppendLine(item.Dump());
                }
            }
            builder.AppendLine("RHS: ");
            foreach (var pairRhs in rhs.TextureInfoes)
            {
                var itemLhs = TextureInfoes.GetOrDefault(pairRhs.Key);
                if (itemLhs == null)
                {
                    var item = pairRhs.Value;
                    builder.AppendLine(item.Dump());
                }
            }
            UnityEngine.Debug.Log(builder.ToString());
        }
    }
}
