// Stand-in for the RoR2 game flow: boot, title screen, lobby (PreGameController, NetworkUser, loadout), the run and its stage, local users, audio volume convars.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using BepInEx.Logging;
using RoR2.ContentManagement;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    // The game's own log source: lines read "[Info   :RoR2] ...".
    public static class GameLog
    {
        static readonly ManualLogSource Source = new ManualLogSource("RoR2");
        public static void Info(object o) => Source.LogInfo(o);
        public static void Warning(object o) => Source.LogWarning(o);
        public static void Error(object o) => Source.LogError(o);
    }

    // Boots the stand-in game the way the real one starts: assets, plugin loader, content load, onLoad, title screen.
    public static class GameHost
    {
        public static bool quitRequested { get; internal set; }

        public static void Boot(string root)
        {
            string gameRoot = System.IO.Path.GetFullPath(root);
            GameLog.Info($"booting, game folder {gameRoot}");
            Physics.gravity = new Vector3(0f, -30f, 0f); // the game's physics setting
            GameAssets.Build();
            BepInEx.Bootstrap.Chainloader.Start(gameRoot);
            ContentManager.Load(GameAssets.BaseContent);
            foreach (var g in R2API.PrefabAPI.NetworkedPrefabs) ClientScene.RegisterPrefab(g);
            RoR2Application.Load();
            // The title scene: the console (kept across scenes) and the main menu.
            Stubs.Engine.LoadScene();
            var c = new GameObject("Console");
            UnityEngine.Object.DontDestroyOnLoad(c);
            c.AddComponent<Console>();
            new GameObject("MainMenu").AddComponent<UI.MainMenu.MainMenuController>();
            GameLog.Info("title screen");
        }

        public static void Quit()
        {
            quitRequested = true;
            BepInEx.Bootstrap.Chainloader.Quit();
            NetworkServer.active = false;
            GameLog.Info("quit");
        }
    }

    public class RoR2Application : MonoBehaviour
    {
        public static event Action onLoad;
        internal static void Load() => onLoad?.Invoke();
    }

    public class AudioManager : MonoBehaviour
    {
        // A 0..100 volume (a console variable) whose value is sent to the sound engine's RTPC of the same bus.
        public sealed class VolumeConVar
        {
            public readonly string name;
            readonly string rtpcName;
            float value = 100f;
            public VolumeConVar(string name, string rtpcName) { this.name = name; this.rtpcName = rtpcName; }
            public string GetString() => value.ToString(CultureInfo.InvariantCulture);
            public void SetString(string s)
            {
                if (!float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out float v)) throw new FormatException($"{name}: not a number: {s}");
                value = Mathf.Clamp(v, 0f, 100f);
                AkSoundEngine.SetRTPCValue(rtpcName, value);
            }
        }
        public static readonly VolumeConVar cvVolumeSfx = new VolumeConVar("volume_sfx", "Volume_SFX");
        public static readonly VolumeConVar cvVolumeMsx = new VolumeConVar("volume_msx", "Volume_MSX");
    }

    // The loadout chosen in the lobby: per body, each skill slot's variant index and the skin index.
    public class Loadout
    {
        readonly Dictionary<(BodyIndex, int), int> variants = new Dictionary<(BodyIndex, int), int>();
        readonly Dictionary<BodyIndex, uint> skins = new Dictionary<BodyIndex, uint>();
        public int GetSkillVariant(BodyIndex body, int slot) => variants.TryGetValue((body, slot), out var v) ? v : 0;
        public void SetSkillVariant(BodyIndex body, int slot, int variant) => variants[(body, slot)] = variant;
        public uint GetSkinIndex(BodyIndex body) => skins.TryGetValue(body, out var s) ? s : 0u;
        public void SetSkinIndex(BodyIndex body, uint skin) => skins[body] = skin;
    }

    // A player in the lobby and the run (only the host's local one here).
    public class NetworkUser : NetworkBehaviour
    {
        static readonly List<NetworkUser> localPlayers = new List<NetworkUser>();
        public static readonly ReadOnlyCollection<NetworkUser> readOnlyLocalPlayersList = localPlayers.AsReadOnly();

        public BodyIndex bodyIndexPreference = BodyIndex.None;
        public Loadout loadout = new Loadout();
        public string userName = "Host";

        void Awake() => localPlayers.Add(this);

        // The lobby is told, so character select shows the new survivor.
        public void CallCmdSetBodyPreference(BodyIndex newBodyIndexPreference)
        {
            bodyIndexPreference = newBodyIndexPreference;
            PreGameController.instance.OnBodyPreferenceChanged(this);
        }
        public SurvivorDef GetSurvivorPreference() => SurvivorCatalog.FindSurvivorDefFromBody(BodyCatalog.GetBodyPrefab(bodyIndexPreference));
    }

    public class LocalUser
    {
        public NetworkUser currentNetworkUser;
        public CharacterBody cachedBody => Run.instance != null ? Run.instance.GetUserBody(currentNetworkUser) : null;
    }

    public static class LocalUserManager
    {
        static LocalUser first;
        public static LocalUser GetFirstLocalUser() => first;
        internal static void SignIn(NetworkUser user) => first = new LocalUser { currentNetworkUser = user };
    }

    // Character select: the lobby the host opens; it shows the preferred survivor's display and starts the run.
    public class PreGameController : NetworkBehaviour
    {
        public static PreGameController instance;
        GameObject display;
        SurvivorDef displayedSurvivor;

        void Awake() => instance = this;
        void OnDestroy() { if (instance == this) instance = null; }

        // Opens the lobby: a new scene, the server up, the local user signed in.
        public static PreGameController Host()
        {
            Stubs.Engine.LoadScene();
            NetworkServer.active = true;
            var u = new GameObject("NetworkUser");
            DontDestroyOnLoad(u);
            u.AddComponent<NetworkIdentity>();
            var user = u.AddComponent<NetworkUser>();
            NetworkServer.Spawn(u);
            LocalUserManager.SignIn(user);
            var go = new GameObject("PreGameController");
            go.AddComponent<NetworkIdentity>();
            var pgc = go.AddComponent<PreGameController>();
            NetworkServer.Spawn(go);
            return pgc;
        }

        // Replaces the display with the preferred survivor's, dressed in the chosen skin.
        public void OnBodyPreferenceChanged(NetworkUser user)
        {
            var def = user.GetSurvivorPreference();
            if (def == displayedSurvivor && display != null) return;
            if (display != null) DestroyImmediate(display);
            display = null;
            displayedSurvivor = def;
            if (def == null || def.displayPrefab == null) return;
            display = Instantiate(def.displayPrefab, Vector3.zero, Quaternion.identity);
            ApplyDisplaySkin(user);
        }

        public void ApplyDisplaySkin(NetworkUser user)
        {
            var msc = display != null ? display.GetComponentInChildren<ModelSkinController>() : null;
            if (msc != null && msc.skins.Length > 0)
                msc.ApplySkin((int)Math.Min(user.loadout.GetSkinIndex(user.bodyIndexPreference), (uint)msc.skins.Length - 1));
        }

        // Loads the stage and starts the run with every local user's survivor.
        public void StartLaunch()
        {
            var users = NetworkUser.readOnlyLocalPlayersList.ToArray();
            Stubs.Engine.LoadScene();
            var go = new GameObject("Run");
            go.AddComponent<NetworkIdentity>();
            var run = go.AddComponent<Run>();
            NetworkServer.Spawn(go);
            run.Begin(users);
        }
    }

    // A run: one stage (a floor), the players' bodies and a few monsters; it feeds the console's held input each step.
    public class Run : NetworkBehaviour
    {
        public static Run instance;
        readonly Dictionary<NetworkUser, CharacterBody> userBodies = new Dictionary<NetworkUser, CharacterBody>();

        // What the console holds for the player's input bank (applied every fixed step before the bodies run).
        public readonly HashSet<string> heldButtons = new HashSet<string>();
        public Vector3 moveInput;
        public Vector3? aimInput;

        public static readonly string[] ButtonNames = { "skill1", "skill2", "skill3", "skill4", "jump", "sprint" };

        void Awake() => instance = this;

        // A user without a survivor gets the first one.
        internal void Begin(NetworkUser[] users)
        {
            var stage = new GameObject("Stage");
            var floor = new GameObject("Floor") { layer = LayerIndex.world.intVal };
            floor.transform.SetParent(stage.transform, false);
            var box = floor.AddComponent<BoxCollider>();
            box.size = new Vector3(400f, 2f, 400f);
            box.center = new Vector3(0f, -1f, 0f);
            GameLog.Info("stage floor: floor 400 x 400, top at y = 0");
            foreach (var user in users)
            {
                var prefab = BodyCatalog.GetBodyPrefab(user.bodyIndexPreference);
                if (prefab == null)
                {
                    prefab = SurvivorCatalog.orderedSurvivorDefs.First().bodyPrefab;
                    user.bodyIndexPreference = BodyCatalog.FindBodyIndex(prefab);
                }
                userBodies[user] = SpawnPlayer(user, prefab);
            }
            SpawnMonster("LemurianBody", new Vector3(0f, 0f, 8f));
            SpawnMonster("GolemBody", new Vector3(-6f, 0f, 16f));
            SpawnMonster("TitanBody", new Vector3(25f, 0f, 30f));
        }

        CharacterBody SpawnPlayer(NetworkUser user, GameObject prefab)
        {
            var bodyIndex = BodyCatalog.FindBodyIndex(prefab);
            var go = Instantiate(prefab, Vector3.zero, Quaternion.identity);
            var body = go.GetComponent<CharacterBody>();
            go.GetComponent<TeamComponent>().teamIndex = TeamIndex.Player;
            body.isPlayerControlled = true;
            var locator = go.GetComponent<SkillLocator>();
            GenericSkill[] slots = { locator.primary, locator.secondary, locator.utility, locator.special };
            for (int i = 0; i < slots.Length; i++) slots[i].SetSkillVariant(user.loadout.GetSkillVariant(bodyIndex, i));
            uint skin = user.loadout.GetSkinIndex(bodyIndex);
            var msc = go.GetComponent<ModelLocator>().modelTransform.GetComponent<ModelSkinController>();
            if (msc != null) msc.ApplySkin((int)skin);
            body.skinIndex = skin;
            body.RecalculateStats();
            NetworkServer.Spawn(go);
            GameLog.Info($"spawned {go.name} for {user.userName} at {go.transform.position} (skin {skin})");
            return body;
        }

        // A body of the game's catalog on the monster team, facing the first player.
        public CharacterBody SpawnMonster(string bodyName, Vector3 position)
        {
            var player = userBodies.Values.FirstOrDefault(b => b != null);
            Vector3 look = player != null ? player.transform.position - position : Vector3.back;
            look.y = 0f;
            var rot = look.sqrMagnitude > 1e-6f ? Quaternion.LookRotation(look.normalized) : Quaternion.identity;
            var go = Instantiate(BodyCatalog.FindBodyPrefab(bodyName), position, rot);
            go.GetComponent<TeamComponent>().teamIndex = TeamIndex.Monster;
            go.GetComponent<CharacterDirection>().forward = rot * Vector3.forward;
            var body = go.GetComponent<CharacterBody>();
            body.RecalculateStats();
            NetworkServer.Spawn(go);
            GameLog.Info($"spawned {go.name} (team Monster) at {position}");
            return body;
        }

        public CharacterBody GetUserBody(NetworkUser user) => userBodies.TryGetValue(user, out var b) ? b : null;

        // The console's input, pushed into each player's input bank once per fixed step.
        void FixedUpdate()
        {
            foreach (var body in userBodies.Values)
            {
                if (body == null) continue;
                var bank = body.inputBank;
                bank.skill1.PushState(heldButtons.Contains("skill1"));
                bank.skill2.PushState(heldButtons.Contains("skill2"));
                bank.skill3.PushState(heldButtons.Contains("skill3"));
                bank.skill4.PushState(heldButtons.Contains("skill4"));
                bank.jump.PushState(heldButtons.Contains("jump"));
                bank.sprint.PushState(heldButtons.Contains("sprint"));
                bank.moveVector = moveInput;
                if (aimInput.HasValue) bank.aimDirection = aimInput.Value;
            }
        }

    }
}

namespace RoR2.UI.MainMenu
{
    public class MainMenuController : MonoBehaviour
    {
        public static MainMenuController instance;
        void Awake() => instance = this;
    }
}
