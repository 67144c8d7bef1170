/*
 * Sets up and registers a Risk of Rain 2 survivor as a BepInEx plugin. Awake starts logging and
 * config, then finds the plugin folder. It loads the asset bundle, icons, sound, music, effects
 * and hooks in a fixed order, then builds the body, the skills and the survivor definition. If
 * asset loading fails, setup ends before anything else runs. Any exception is caught and logged
 * instead of propagating. OnDestroy unloads the asset bundle.
 */
using System;
using System.IO;
using BepInEx;
using R2API;
using RoR2;
using UnityEngine;

namespace PepsimanSurvivor
{
    [BepInPlugin(Guid, Name, Version)]
    [BepInDependency("com.bepis.r2api.content_management")]
    [BepInDependency(PrefabAPI.PluginGUID)]
    [BepInDependency(LanguageAPI.PluginGUID)]
    [BepInDependency(RecalculateStatsAPI.PluginGUID)]
    public sealed class Plugin : BaseUnityPlugin
    {
        public const string Guid = "com.dravelin.pepsimansurvivor";
        public const string Name = "PepsimanSurvivor";
        public const string Version = "1.0.0";
        /// <summary>
        /// Plugin folder set in Awake, or an empty string when GetDirectoryName returns null, so
        /// later Path.Combine calls then give relative paths.
        /// </summary>
        internal static string Dir;

        private void Awake()
        {
            Log.Init(Logger);
            PepsiConfig.Init(Config);
            Dir = Path.GetDirectoryName(Info.Location) ?? "";
            // Only whether the flag file exists matters; its contents are never read, and Dir must
            // already be set.
            PepsiConfig.Testing = File.Exists(Path.Combine(Dir, "autotest.flag"));
            try
            {
                // A false result returns before any other setup, so nothing is hooked or
                // registered.
                if (!PepsiAssets.Init(Dir))
                {
                    return;
                }
                PepsiIcons.Load(Dir);
                PepsiSound.Init(Dir);
                PepsiMusic.Init(Dir);
                PepsiFx.Init();
                PepsiVfx.Init(Dir);
                PepsiPuddle.Build();
                PepsiDew.Build();
                PepsiMax.Hooks();
                PepsiBreakWatcher.Hooks();
                // The && short-circuits, so skills are built only if the body succeeded and get
                // its BodyPrefab, and Survivor runs only if both succeeded.
                if (PepsiBody.Initialize() && PepsiSkills.Initialize(PepsiBody.BodyPrefab) && Survivor())
                {
                    // Runs after Survivor has added its definition to Content.Survivors, so the
                    // survivor is part of what gets registered.
                    Content.Register();
                    Log.Info("PEPSIMAAAN! R-Pepsi Man is ready.");
                    if (PepsiConfig.Testing)
                    {
                        PepsiAutoTest.Start(Dir);
                    }
                }
                else
                {
                    Log.Error("Pepsiman setup did not complete.");
                }
            }
            catch (Exception e)
            {
                Log.Error("Pepsiman initialization failed: " + e);
            }
        }

        /// <summary>
        /// Adds the display tokens before the SurvivorDef that refers to them. It always returns
        /// true, so only an exception, caught in Awake, signals failure.
        /// </summary>
        private static bool Survivor()
        {
            LanguageAPI.Add("PEPSIMAN_NAME", "Pepsiman");
            LanguageAPI.Add("PEPSIMAN_SUBTITLE", "The Running Hero");
            LanguageAPI.Add("PEPSIMAN_DESCRIPTION", "R-Pepsi Man (Rivals of Aether) has arrived to serve Pepsi, whatever the cost. In this mode he has no cooldowns.\n\n< ! > Pepsi Combo juggles enemies in the air.\n\n< ! > Genocide Cutter and Pepsi Express launch you high: use them to recover.\n\n< ! > Pepsi Break counters any hit and obliterates the attacker.\n\n< ! > Pour a Pepsi Puddle in mid-air to make a platform.\n\n< ! > Fill the Super meter, then press Primary and Secondary together: SUPER LASER.\n\n< ! > The last four skins are the ultimate mode. Try beating Pepsi Max.");
            LanguageAPI.Add("PEPSIMAN_OUTRO", "..and so he left, still serving Pepsi.");
            LanguageAPI.Add("PEPSIMAN_OUTRO_FAILURE", "..and so he vanished, out of Pepsi.");
            SurvivorDef survivor = ScriptableObject.CreateInstance<SurvivorDef>();
            survivor.cachedName = "Pepsiman";
            survivor.bodyPrefab = PepsiBody.BodyPrefab;
            survivor.displayPrefab = PepsiBody.DisplayPrefab;
            survivor.primaryColor = PepsiBody.BodyColor;
            survivor.displayNameToken = "PEPSIMAN_NAME";
            survivor.descriptionToken = "PEPSIMAN_DESCRIPTION";
            survivor.outroFlavorToken = "PEPSIMAN_OUTRO";
            survivor.mainEndingEscapeFailureFlavorToken = "PEPSIMAN_OUTRO_FAILURE";
            survivor.desiredSortPosition = 102f;
            Content.Survivors.Add(survivor);
            return true;
        }

        private void OnDestroy()
        {
            if (PepsiAssets.Bundle != null)
            {
                // Passing false frees the bundle but leaves assets already loaded from it in
                // memory.
                PepsiAssets.Bundle.Unload(false);
            }
        }
    }
}
