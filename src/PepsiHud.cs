/*
 * Draws the special meter with Unity's immediate-mode GUI, so Draw must be called from an OnGUI
 * pass. Textures load lazily on the first Draw. Each is read from a PepsimanHud_ PNG beside the
 * plugin, or, when missing or unreadable, painted in code from the glyph and pattern tables. All
 * art shares an 81 by 11 pixel layout whose 67 by 3 bar slot starts 13 pixels across and 4 down.
 * Draw scales this layout by a whole-number factor, fills the bar by meter, pulses a flash and
 * prompt when full, and shows a combo count after recent hits.
 */
using UnityEngine;

namespace PepsimanSurvivor
{
    // The meter HUD, drawn with the immediate-mode GUI.
    internal static class PepsiHud
    {
        private static Texture2D frame, bar, flash, inputs;
        private static GUIStyle comboStyle;
        /// <summary>
        /// Set at the start of Load, so Load runs only once even if some textures end up null.
        /// </summary>
        private static bool loaded;

        private static void Load()
        {
            loaded = true;
            frame = Tex("spmeter") ?? Frame();
            bar = Tex("spmeter_bar") ?? Solid(new Color32(102, 228, 255, 255));
            flash = Tex("spmeter_flash") ?? Solid(new Color32(255, 255, 255, 255));
            // inputs has no file override and is always painted in code.
            inputs = Inputs();
        }

        private static Texture2D Tex(string name)
        {
            string path = System.IO.Path.Combine(Plugin.Dir, "PepsimanHud_" + name + ".png");
            if (!System.IO.File.Exists(path)) return null;
            Texture2D t = new Texture2D(2, 2, TextureFormat.RGBA32, false);
            // LoadImage resizes the 2x2 placeholder to the image's own size.
            if (!ImageConversion.LoadImage(t, System.IO.File.ReadAllBytes(path))) return null;
            // Point filtering keeps the pixel art crisp when scaled up, and clamping stops edge
            // pixels wrapping across when drawn.
            t.filterMode = FilterMode.Point; t.wrapMode = TextureWrapMode.Clamp;
            return t;
        }

        private static Texture2D New(int w, int h)
        {
            Texture2D t = new Texture2D(w, h, TextureFormat.RGBA32, false);
            t.filterMode = FilterMode.Point; t.wrapMode = TextureWrapMode.Clamp;
            // A fresh Color32 array is all zeros, so the texture starts fully transparent; callers
            // must Apply after painting.
            t.SetPixels32(new Color32[w * h]);
            return t;
        }

        private static Texture2D Solid(Color32 c)
        {
            // 67 by 3 matches the stripe slot in the frame that the bar is drawn over.
            Texture2D t = New(67, 3);
            var px = new Color32[67 * 3];
            for (int i = 0; i < px.Length; i++) px[i] = c;
            t.SetPixels32(px); t.Apply();
            return t;
        }

        // The frame: 3x5 lettering on a solid dark bar, 81x11 pixels.
        private static Texture2D Frame()
        {
            Texture2D t = New(81, 11);
            // Flips rows so row 0 is the top line, since texture rows count up from the bottom.
            void Px(int x, int row, Color c) { t.SetPixel(x, 10 - row, c); }
            Color Black = Color.black, White = Color.white, Stripe = new Color32(116, 122, 134, 255);
            // A one-pixel black strip above the lettering on row 2, columns 0 to 12.
            for (int x = 0; x <= 12; x++) Px(x, 2, Black);
            for (int row = 3; row <= 8; row++)
                for (int x = 0; x <= 80; x++) Px(x, row, Black);
            // The stripe covers rows 4 to 6 and columns 13 to 79: exactly the 67 by 3 slot Draw
            // fills with the bar.
            for (int row = 4; row <= 6; row++)
                for (int x = 13; x <= 79; x++) Px(x, row, Stripe);
            string[][] letters = { Glyph_F, Glyph_I, Glyph_Z };
            for (int c = 0; c < 3; c++)
                for (int row = 0; row < 5; row++)
                    for (int col = 0; col < 3; col++)
                        if (letters[c][row][col] == '1')
                            Px(1 + c * 4 + col, 3 + row, White);
            t.Apply();
            return t;
        }

        // The input prompt drawn over the frame when the meter is full: two button
        // pills around a plus, lettered in the same 3x5 glyphs.
        private static Texture2D Inputs()
        {
            Texture2D t = new Texture2D(81, 11, TextureFormat.RGBA32, false);
            t.filterMode = FilterMode.Point; t.wrapMode = TextureWrapMode.Clamp;
            t.SetPixels32(new Color32[81 * 11]);
            Color black = Color.black, white = Color.white;
            void Px(int x, int row, Color c) { t.SetPixel(x, 10 - row, c); }
            void Button(int x0, string[] a, string[] r, Color ring)
            {
                for (int row = 0; row < 11; row++)
                    for (int x = 0; x < 15; x++)
                    {
                        char p = Pill[row][x];
                        // 'C' marks the ring in the given colour, any other non-dot character
                        // paints black, and dots stay transparent.
                        if (p != '.') Px(x0 + x, row, p == 'C' ? ring : black);
                    }
                for (int row = 0; row < 5; row++)
                    for (int col = 0; col < 3; col++)
                    {
                        // The two letters sit inside the pill at columns 4 and 8, on rows 3 to 7,
                        // the same rows as the frame's lettering.
                        if (a[row][col] == '1') Px(x0 + 4 + col, 3 + row, white);
                        if (r[row][col] == '1') Px(x0 + 8 + col, 3 + row, white);
                    }
            }
            // The first pill spans columns 26 to 40, the plus 43 to 49 on rows 2 to 8, and the
            // second pill 52 to 66.
            Button(26, Glyph_R, Glyph_T, new Color32(62, 221, 49, 255));
            for (int row = 0; row < 7; row++)
                for (int x = 0; x < 7; x++)
                {
                    char p = Plus[row][x];
                    // 'D' paints the white cross and the other marks its black outline.
                    if (p != '.') Px(43 + x, 2 + row, p == 'D' ? white : black);
                }
            Button(52, Glyph_L, Glyph_T, new Color32(46, 92, 206, 255));
            t.Apply();
            return t;
        }

        private static readonly string[] Glyph_F = { "111", "100", "110", "100", "100" };
        private static readonly string[] Glyph_I = { "111", "010", "010", "010", "111" };
        private static readonly string[] Glyph_Z = { "111", "001", "010", "100", "111" };
        private static readonly string[] Glyph_R = { "110", "101", "110", "101", "101" };
        private static readonly string[] Glyph_T = { "111", "010", "010", "010", "010" };
        private static readonly string[] Glyph_L = { "100", "100", "100", "100", "111" };
        private static readonly string[] Pill =
        {
            "...AAAAAAAAA...",
            "..ACCCCCCCCCA..",
            ".ACCAAAAAAACCA.",
            "ACCAgggggggACCA",
            "ACCAgggggggACCA",
            "ACCAgggggggACCA",
            "ACCAgggggggACCA",
            "ACCAgggggggACCA",
            ".ACCAAAAAAACCA.",
            "..ACCCCCCCCCA..",
            "...AAAAAAAAA...",
        };
        private static readonly string[] Plus =
        {
            "..AAA..", "..ADA..", "AAADAAA", "ADDDDDA", "AAADAAA", "..ADA..", "..AAA..",
        };

        internal static void Draw(float meter, int combo, float sinceHit)
        {
            if (!loaded) Load();
            if (frame == null || bar == null) return;
            // Whole-number scale from the screen height, at least 2. A 1080 pixel screen gives
            // 4.5, which Mathf.RoundToInt rounds to 4; 1440 gives 6.
            float s = Mathf.Max(2, Mathf.RoundToInt(Screen.height / 240f));
            // Subtracting 11s puts the frame's bottom edge at 87.2% of the screen height.
            float x = Screen.width * 0.064f, y = Screen.height * 0.872f - 11f * s;
            bool full = meter >= 100f;
            GUI.color = Color.white;
            GUI.DrawTexture(new Rect(x, y, 81f * s, 11f * s), frame);
            // Meter 50 at s = 4 gives 67 × 4 × 0.5 = 134 pixels. Values above 100 clamp to a full
            // bar, and negative ones to none.
            float barW = 67f * s * Mathf.Clamp01(meter / 100f);
            // GUI coordinates grow downward, so 4s down lands on the stripe rows 4 to 6.
            if (barW > 0f) GUI.DrawTexture(new Rect(x + 13f * s, y + 4f * s, barW, 3f * s), bar);
            if (full)
            {
                if (flash != null)
                {
                    // Alpha follows |sin(5t)|, a pulse that repeats about every 0.63 seconds.
                    GUI.color = new Color(1f, 1f, 1f, Mathf.Abs(Mathf.Sin(Time.time * 5f)));
                    GUI.DrawTexture(new Rect(x + 13f * s, y + 4f * s, barW, 3f * s), flash);
                    // Resetting GUI.color keeps the tint off later draws.
                    GUI.color = Color.white;
                }
                if (inputs != null)
                    GUI.DrawTexture(new Rect(x, y, 81f * s, 11f * s), inputs);
            }
            // Shown only for a combo of 2 or more, and only within 1.5 seconds of the last hit.
            if (combo > 1 && sinceHit < 1.5f)
            {
                // Built on first use because GUI.skin can only be read inside OnGUI.
                if (comboStyle == null)
                    comboStyle = new GUIStyle(GUI.skin.label) { fontStyle = FontStyle.Bold, alignment = TextAnchor.LowerLeft };
                comboStyle.fontSize = Mathf.RoundToInt(5f * s);
                Rect r = new Rect(x + 13f * s, y - 7f * s, 60f * s, 7f * s);
                // A copy offset 2 pixels right and down in 70% black gives a drop shadow under the
                // white text.
                GUI.color = new Color(0f, 0f, 0f, 0.7f);
                GUI.Label(new Rect(r.x + 2f, r.y + 2f, r.width, r.height), combo + "x Combo", comboStyle);
                GUI.color = Color.white;
                GUI.Label(r, combo + "x Combo", comboStyle);
            }
        }
    }
}
