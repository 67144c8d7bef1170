/*
 * Loads the mod's asset bundle from the plugin folder and pulls out the character visual, the
 * props, the effect materials and one material per skin name. Skin and prop materials are rebuilt
 * on the game's HGStandard shader, which is fetched through a blocking Addressables load, reusing
 * the textures and a few surface values of the bundled originals. Init reports success only when
 * the visual and at least one skin loaded; missing props or effect materials are left null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RoR2;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace PepsimanSurvivor
{
    /// <summary>The asset bundle: character visual, props, effect materials and skins.</summary>
    internal static class PepsiAssets
    {
        internal static AssetBundle Bundle;
        internal static GameObject Visual, VendingMachine, PepsiCan, DewCan;
        internal static Material FlowBeam, FlowDewColumn, FlowDewRibbon, Aura;
        /// <summary>
        /// Entries keep SkinNames order but leave out missing materials, so a list index can differ
        /// from its SkinNames index; the flag marks ultimate skins.
        /// </summary>
        internal static readonly List<(string name, Material mat, bool ultimate)> Skins = new List<(string, Material, bool)>();
        internal static readonly string[] SkinNames =
        {
            "Pepsi", "Coke", "SevenUp", "MountainDew", "Reverse", "Starbucks", "Fanta", "SierraMist",
            "Brisk", "Monster", "GrapeSoda", "PepsiMax", "Invert", "T1000", "GoldenExperience"
        };
        /// <summary>
        /// Names at this index and later are flagged ultimate, which is the last four of the
        /// fifteen.
        /// </summary>
        internal const int FirstUltimate = 11;

        private static Shader hg;
        internal static Shader HG => hg;
        /// <summary>Synchronous addressable load.</summary>
        internal static T Load<T>(string key) => Addressables.LoadAssetAsync<T>(key).WaitForCompletion();

        internal static bool Init(string dir)
        {
            string path = Path.Combine(dir, "pepsimanassets");
            if (!File.Exists(path)) { Log.Error("pepsimanassets not found beside the plugin"); return false; }
            Bundle = AssetBundle.LoadFromFile(path);
            if (Bundle == null) { Log.Error("pepsimanassets failed to load"); return false; }
            // If this load yields null, Chrome and Prop return the bundle materials unchanged.
            hg = Load<Shader>(RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Shaders.HGStandard_shader);

            Visual = Bundle.LoadAsset<GameObject>("PepsimanVisual");
            VendingMachine = Bundle.LoadAsset<GameObject>("VendingMachine");
            PepsiCan = Bundle.LoadAsset<GameObject>("PepsiCan");
            DewCan = Bundle.LoadAsset<GameObject>("DewCan");
            FlowBeam = Bundle.LoadAsset<Material>("PepsiFlow_Beam");
            FlowDewColumn = Bundle.LoadAsset<Material>("PepsiFlow_DewColumn");
            FlowDewRibbon = Bundle.LoadAsset<Material>("PepsiFlow_DewRibbon");
            Aura = Bundle.LoadAsset<Material>("PepsiAura_Gold");
            for (int i = 0; i < SkinNames.Length; i++)
            {
                Material mat = Bundle.LoadAsset<Material>("PepsimanSkin_" + SkinNames[i]);
                if (mat == null) { Log.Warning("skin material missing: " + SkinNames[i]); continue; }
                // The ultimate flag uses the SkinNames index i, so it stays correct even when
                // earlier skins were skipped.
                Skins.Add((SkinNames[i], Chrome(mat, SkinNames[i]), i >= FirstUltimate));
            }
            foreach (GameObject prop in new[] { VendingMachine, PepsiCan, DewCan })
                if (prop != null)
                    foreach (Renderer r in prop.GetComponentsInChildren<Renderer>(true))
                        r.sharedMaterials = Array.ConvertAll(r.sharedMaterials, Prop);
            Log.Info($"bundle: visual={Visual != null} skins={Skins.Count} machine={VendingMachine != null} cans={PepsiCan != null}/{DewCan != null}");
            return Visual != null && Skins.Count > 0;
        }

        /// <summary>Builds the chrome character material on the HGStandard shader from the
        /// exported textures.</summary>
        private static Material Chrome(Material src, string name)
        {
            if (hg == null) return src;
            var m = new Material(hg) { name = "matPepsiman" + name };
            m.SetTexture("_MainTex", src.GetTexture("_MainTex"));
            m.SetColor("_Color", Color.white);
            Texture bump = src.GetTexture("_BumpMap");
            // The normal map is copied only when present, at a fixed strength.
            if (bump != null) { m.SetTexture("_NormalTex", bump); m.SetFloat("_NormalStrength", 0.8f); }
            m.SetFloat("_Smoothness", 0.75f);
            // Two skin names get full specular strength; all others get 0.7.
            m.SetFloat("_SpecularStrength", (name == "T1000" || name == "GoldenExperience") ? 1f : 0.7f);
            m.SetFloat("_SpecularExponent", 9f);
            return m;
        }

        /// <summary>Props (machine, cans) are moved to the same HGStandard shader.</summary>
        private static Material Prop(Material src)
        {
            if (hg == null || src == null) return src;
            var m = new Material(hg) { name = src.name + "HG" };
            m.SetTexture("_MainTex", src.mainTexture);
            m.SetColor("_Color", src.color);
            // Glossiness 0.5 and metallic 1 give smoothness 0.4 and specular strength 1.0.
            m.SetFloat("_Smoothness", src.GetFloat("_Glossiness") * 0.8f);
            m.SetFloat("_SpecularStrength", 0.5f + src.GetFloat("_Metallic") * 0.5f);
            m.SetFloat("_SpecularExponent", 6f);
            return m;
        }

        /// <summary>
        /// Depth-first search that checks the node itself, then its children in order, and returns
        /// the first match or null; t must not be null.
        /// </summary>
        internal static Transform FindDeep(Transform t, string name)
        {
            if (t.name == name) return t;
            foreach (Transform c in t)
            {
                Transform f = FindDeep(c, name);
                if (f != null) return f;
            }
            return null;
        }
    }
}
