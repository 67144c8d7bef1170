/*
 * Loads PNG icons from a folder into a dictionary keyed by the part of each file name after the
 * prefix, and draws fallback sprites. Load has to run before Get or Skill can find anything. Skill
 * draws a placeholder disc whenever the id is missing, and Swatch builds a two-colour tile from a
 * material's main texture; both create a new texture and sprite on every call without caching.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace PepsimanSurvivor
{
    internal static class PepsiIcons
    {
        /// <summary>
        /// Maps each icon id to its sprite, with ids compared by the dictionary's default string
        /// comparer.
        /// </summary>
        static readonly Dictionary<string, Sprite> loaded = new Dictionary<string, Sprite>();

        // Icons ship as PepsimanIcon_<id>.png next to the plugin.
        internal static void Load(string dir)
        {
            // Searches only this folder, not subfolders.
            foreach (var path in Directory.GetFiles(dir, "PepsimanIcon_*.png"))
            {
                // The 2×2 size is a placeholder that LoadImage replaces with the image's real
                // size; mipmaps are enabled.
                var tex = new Texture2D(2, 2, TextureFormat.RGBA32, true);
                // Files that fail to decode are skipped, their texture freed.
                if (!tex.LoadImage(File.ReadAllBytes(path))) { Object.Destroy(tex); continue; }
                tex.wrapMode = TextureWrapMode.Clamp;
                // For example, PepsimanIcon_abc.png gives the id abc.
                var id = Path.GetFileNameWithoutExtension(path).Substring("PepsimanIcon_".Length);
                // The sprite is centred and uses 100 pixels per unit; a repeated id replaces the
                // earlier sprite.
                loaded[id] = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f), 100f);
            }
            Log.Info($"{loaded.Count} icons");
        }

        internal static Sprite Get(string id)
        {
            // Returns null for unknown ids, including every id before Load runs.
            return loaded.TryGetValue(id, out var sprite) ? sprite : null;
        }

        // A loaded icon, or a drawn placeholder: a blue disc with a wavy top half.
        internal static Sprite Skill(string id)
        {
            var sprite = Get(id);
            if (sprite != null) return sprite;
            var tex = new Texture2D(64, 64, TextureFormat.RGBA32, false);
            int hash = id.GetHashCode();
            var blue = new Color(0.05f, 0.25f, 0.75f);
            // The parity of the id's hash picks the top colour: red when even, white when odd.
            var top = (hash & 1) == 0 ? new Color(0.85f, 0.1f, 0.15f) : Color.white;
            var background = new Color(0.08f, 0.1f, 0.2f);
            for (int y = 0; y < 64; y++)
                for (int x = 0; x < 64; x++)
                {
                    float d = Vector2.Distance(new Vector2(x, y), new Vector2(32f, 32f));
                    // Pixels inside a radius of 24 are blue below the wave y = 32 + 6 sin(x / 10)
                    // and take the top colour above it; all others get the background.
                    tex.SetPixel(x, y, d < 24f ? (y > 32f + 6f * Mathf.Sin(x / 10f) ? top : blue) : background);
                }
            tex.Apply();
            return Sprite.Create(tex, new Rect(0f, 0f, 64f, 64f), new Vector2(0.5f, 0.5f));
        }

        // A two-tone diagonal swatch sampled from a skin's main texture, gold-framed for the ultimate.
        internal static Sprite Swatch(Material mat, bool ultimate)
        {
            // Without a Texture2D in _MainTex, the white and blue defaults are used.
            var source = mat.GetTexture("_MainTex") as Texture2D;
            var tex = new Texture2D(64, 64, TextureFormat.RGBA32, false);
            var first = Color.white;
            var second = new Color(0.1f, 0.3f, 0.8f);
            if (source != null)
            {
                // Blitting into a temporary render texture and reading it back gives a 64×64 CPU
                // copy whatever the source's size.
                var rt = RenderTexture.GetTemporary(64, 64);
                Graphics.Blit(source, rt);
                var previous = RenderTexture.active;
                RenderTexture.active = rt;
                var copy = new Texture2D(64, 64, TextureFormat.RGBA32, false);
                copy.ReadPixels(new Rect(0f, 0f, 64f, 64f), 0, 0);
                copy.Apply();
                // The previous active render texture is restored before the temporary one is
                // released.
                RenderTexture.active = previous;
                RenderTexture.ReleaseTemporary(rt);
                first = copy.GetPixel(14, 60);
                second = copy.GetPixel(40, 40);
                Object.Destroy(copy);
            }
            for (int y = 0; y < 64; y++)
                for (int x = 0; x < 64; x++)
                {
                    bool frame = ultimate && (x < 3 || y < 3 || x > 60 || y > 60);
                    // A 3-pixel gold frame appears only for the ultimate; inside it, the diagonal
                    // x + y < 64 puts the first colour in the lower left and the second in the
                    // upper right.
                    tex.SetPixel(x, y, frame ? new Color(1f, 0.85f, 0.2f) : x + y < 64 ? first : second);
                }
            tex.Apply();
            return Sprite.Create(tex, new Rect(0f, 0f, 64f, 64f), new Vector2(0.5f, 0.5f));
        }
    }
}
