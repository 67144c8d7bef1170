// Stand-in for RoR2.Console: the host console's commands (lobby, loadout, run, input, time, hits, status, screenshots, volumes).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using RoR2.Skills;
using UnityEngine;

namespace RoR2
{
    // Every command prints its result through the game log ("[Info   :RoR2] ..."); refusals are warnings.
    public partial class Console : MonoBehaviour
    {
        public static Console instance;
        static readonly string[] SlotNames = { "primary", "secondary", "utility", "special" };
        static readonly Regex RichText = new Regex(@"</?(style|color|b|i|u|size|sprite|link|align|mark)\b[^>]*>", RegexOptions.IgnoreCase);

        void Awake() => instance = this;
        void OnDestroy() { if (instance == this) instance = null; }

        sealed class CommandError : Exception { public CommandError(string m) : base(m) { } }

        public void SubmitCmd(NetworkUser sender, string cmd, bool recordSubmit = false)
        {
            if (string.IsNullOrWhiteSpace(cmd)) return;
            string[] words = cmd.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            string name = words[0].ToLowerInvariant();
            string[] args = words.Skip(1).ToArray();
            try
            {
                switch (name)
                {
                    case "host": Host(args); break;
                    case "survivor": Survivor(sender, args); break;
                    case "loadout": LoadoutCmd(sender, args); break;
                    case "skin": Skin(sender, args); break;
                    case "launch": Launch(); break;
                    case "spawn": Spawn(args); break;
                    case "hold": Hold(args); break;
                    case "release": Release(args); break;
                    case "move": Move(args); break;
                    case "aim": Aim(args); break;
                    case "wait": Wait(args); break;
                    case "hit": Hit(args); break;
                    case "status": Status(); break;
                    case "screenshot": Screenshot(args); break;
                    case "volume_sfx": Volume(AudioManager.cvVolumeSfx, args); break;
                    case "volume_msx": Volume(AudioManager.cvVolumeMsx, args); break;
                    case "quit": GameHost.quitRequested = true; break;
                    default: GameLog.Warning($"Unknown command: {words[0]}"); break;
                }
            }
            catch (CommandError e) { GameLog.Warning(e.Message); }
            catch (Exception e) { GameLog.Error($"{name} failed: {e}"); }
        }

        static void Say(string line) => GameLog.Info(line);
        static string Text(string token) => RichText.Replace(Language.GetString(token) ?? "", "");
        static float Num(string s, string what)
        {
            if (!float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out float v) || float.IsNaN(v) || float.IsInfinity(v))
                throw new CommandError($"{what}: not a number: {s}");
            return v;
        }
        static void Need(string[] args, int n, string usage) { if (args.Length < n) throw new CommandError("usage: " + usage); }
        static string Icon(Sprite s) => s == null ? "(no icon)" : $"(icon {Mathf.RoundToInt(s.rect.width)}x{Mathf.RoundToInt(s.rect.height)})";

        static PreGameController Lobby() => PreGameController.instance ?? throw new CommandError("Not in a lobby: use host 0 first");
        static NetworkUser User(NetworkUser sender) => sender ?? NetworkUser.readOnlyLocalPlayersList.FirstOrDefault() ?? throw new CommandError("No local user: use host 0 first");
        static Run TheRun() => Run.instance ?? throw new CommandError("No run: use launch first");
        static CharacterBody PlayerBody()
        {
            var b = LocalUserManager.GetFirstLocalUser()?.cachedBody;
            if (b == null) throw new CommandError("The player has no body");
            return b;
        }

        // host <max players>: opens character select and lists the survivors.
        void Host(string[] args)
        {
            if (PreGameController.instance != null || Run.instance != null) throw new CommandError("Already hosting");
            PreGameController.Host();
            Say("Hosting: character select");
            int i = 0;
            foreach (var def in SurvivorCatalog.orderedSurvivorDefs)
            {
                var body = def.bodyPrefab != null ? def.bodyPrefab.GetComponent<CharacterBody>() : null;
                string subtitle = body != null && !string.IsNullOrEmpty(body.subtitleNameToken) ? Text(body.subtitleNameToken) : "";
                Say($"  [{i++}] {Text(def.displayNameToken)} — {subtitle} ({def.cachedName}, sort {def.desiredSortPosition.ToString(CultureInfo.InvariantCulture)})");
            }
        }

        // survivor <name>: the body preference, the display, and the loadout screen.
        void Survivor(NetworkUser sender, string[] args)
        {
            Need(args, 1, "survivor <name>");
            Lobby();
            var user = User(sender);
            string name = string.Join(" ", args);
            var def = SurvivorCatalog.FindSurvivorDef(name) ?? throw new CommandError($"No survivor named {name}");
            if (def.bodyPrefab == null) throw new CommandError($"{def.cachedName} has no body");
            user.CallCmdSetBodyPreference(BodyCatalog.FindBodyIndex(def.bodyPrefab));
            LoadoutScreen(user, def);
        }

        static void LoadoutScreen(NetworkUser user, SurvivorDef def)
        {
            var bodyIndex = BodyCatalog.FindBodyIndex(def.bodyPrefab);
            var body = def.bodyPrefab.GetComponent<CharacterBody>();
            Say($"Survivor: {Text(def.displayNameToken)} — {(body != null ? Text(body.subtitleNameToken) : "")}");
            foreach (var line in Text(def.descriptionToken).Split('\n'))
                if (line.Trim().Length > 0) Say("    " + line.Trim());
            var locator = def.bodyPrefab.GetComponent<SkillLocator>();
            if (locator != null && locator.passiveSkill.enabled)
                Say($"Passive: {Text(locator.passiveSkill.skillNameToken)} — {Text(locator.passiveSkill.skillDescriptionToken)} {Icon(locator.passiveSkill.icon)}");
            var slots = Slots(def);
            for (int s = 0; s < slots.Length; s++)
            {
                var family = slots[s] != null ? slots[s]._skillFamily : null;
                if (family == null || family.variants == null) continue;
                Say(char.ToUpperInvariant(SlotNames[s][0]) + SlotNames[s].Substring(1) + ":");
                int chosen = user.loadout.GetSkillVariant(bodyIndex, s);
                for (int v = 0; v < family.variants.Length; v++)
                {
                    var sd = family.variants[v].skillDef;
                    if (sd == null) continue;
                    Say($"  {(v == chosen ? "*" : " ")} [{v}] {Text(sd.skillNameToken)} — {Text(sd.skillDescriptionToken)} {Icon(sd.icon)}");
                }
            }
            var skins = BodyCatalog.GetBodySkins(bodyIndex);
            if (skins.Length > 0)
            {
                Say("Skins:");
                uint chosenSkin = user.loadout.GetSkinIndex(bodyIndex);
                for (int k = 0; k < skins.Length; k++)
                    Say($"  {(k == chosenSkin ? "*" : " ")} [{k}] {Text(skins[k].nameToken)} {Icon(skins[k].icon)}");
            }
        }

        static GenericSkill[] Slots(SurvivorDef def)
        {
            var l = def.bodyPrefab.GetComponent<SkillLocator>();
            return l == null ? new GenericSkill[4] : new[] { l.primary, l.secondary, l.utility, l.special };
        }

        static SurvivorDef Chosen(NetworkUser user) => user.GetSurvivorPreference() ?? throw new CommandError("No survivor chosen: use survivor <name> first");

        // loadout <primary|secondary|utility|special> <n>
        void LoadoutCmd(NetworkUser sender, string[] args)
        {
            Need(args, 2, "loadout <primary|secondary|utility|special> <n>");
            Lobby();
            var user = User(sender);
            var def = Chosen(user);
            int slot = Array.IndexOf(SlotNames, args[0].ToLowerInvariant());
            if (slot < 0) throw new CommandError($"No slot {args[0]}: primary, secondary, utility or special");
            var family = Slots(def)[slot]?._skillFamily;
            if (family == null || family.variants == null) throw new CommandError($"{def.cachedName} has no {SlotNames[slot]} skill");
            if (!int.TryParse(args[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out int n) || n < 0 || n >= family.variants.Length)
                throw new CommandError($"{SlotNames[slot]}: variant 0 to {family.variants.Length - 1}");
            var bodyIndex = BodyCatalog.FindBodyIndex(def.bodyPrefab);
            user.loadout.SetSkillVariant(bodyIndex, slot, n);
            Say($"Loadout: {SlotNames[slot]} = [{n}] {Text(family.variants[n].skillDef.skillNameToken)}");
        }

        // skin <n>: the choice, shown on the display.
        void Skin(NetworkUser sender, string[] args)
        {
            Need(args, 1, "skin <n>");
            var lobby = Lobby();
            var user = User(sender);
            var def = Chosen(user);
            var bodyIndex = BodyCatalog.FindBodyIndex(def.bodyPrefab);
            var skins = BodyCatalog.GetBodySkins(bodyIndex);
            if (!int.TryParse(args[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out int n) || n < 0 || n >= skins.Length)
                throw new CommandError(skins.Length == 0 ? $"{def.cachedName} has no skins" : $"skin 0 to {skins.Length - 1}");
            user.loadout.SetSkinIndex(bodyIndex, (uint)n);
            lobby.ApplyDisplaySkin(user);
            Say($"Skin: [{n}] {Text(skins[n].nameToken)}");
        }

        void Launch()
        {
            if (Run.instance != null) throw new CommandError("Already in a run");
            Lobby().StartLaunch();
            Say("Run started");
        }

        // spawn <body> <x> <y> <z>: a monster.
        void Spawn(string[] args)
        {
            Need(args, 4, "spawn <body> <x> <y> <z>");
            var run = TheRun();
            var pos = new Vector3(Num(args[1], "x"), Num(args[2], "y"), Num(args[3], "z"));
            if (BodyCatalog.FindBodyPrefab(args[0]) == null)
                throw new CommandError($"No body named {args[0]}: " + string.Join(", ", BodyCatalog.allBodyPrefabs.Select(p => p.name)));
            run.SpawnMonster(args[0], pos);
        }

        static string Button(string b)
        {
            string n = b.ToLowerInvariant();
            if (!Run.ButtonNames.Contains(n)) throw new CommandError($"No button {b}: " + string.Join(", ", Run.ButtonNames));
            return n;
        }

        void Hold(string[] args)
        {
            Need(args, 1, "hold <button>...");
            var run = TheRun();
            foreach (var b in args.Select(Button).ToArray()) run.heldButtons.Add(b);
            Say("Holding: " + string.Join(" ", Run.ButtonNames.Where(run.heldButtons.Contains)));
        }

        void Release(string[] args)
        {
            var run = TheRun();
            if (args.Length == 0) run.heldButtons.Clear();
            else foreach (var b in args.Select(Button).ToArray()) run.heldButtons.Remove(b);
            Say("Holding: " + (run.heldButtons.Count == 0 ? "nothing" : string.Join(" ", Run.ButtonNames.Where(run.heldButtons.Contains))));
        }

        // move <x> <z>: the move vector in world space, at most 1 long.
        void Move(string[] args)
        {
            Need(args, 2, "move <x> <z>");
            var run = TheRun();
            run.moveInput = Vector3.ClampMagnitude(new Vector3(Num(args[0], "x"), 0f, Num(args[1], "z")), 1f);
            Say("Move: " + Run.Vec(run.moveInput));
        }

        // aim <x> <y> <z>: the aim direction (normalized).
        void Aim(string[] args)
        {
            Need(args, 3, "aim <x> <y> <z>");
            var run = TheRun();
            var d = new Vector3(Num(args[0], "x"), Num(args[1], "y"), Num(args[2], "z"));
            if (d.sqrMagnitude < 1e-8f) throw new CommandError("aim: the direction must not be zero");
            run.aimInput = d.normalized;
            Say("Aim: " + Run.Vec(d.normalized));
        }

        // wait <seconds>: runs the game loop.
        void Wait(string[] args)
        {
            Need(args, 1, "wait <seconds>");
            float s = Num(args[0], "seconds");
            if (s < 0f) throw new CommandError("wait: seconds must not be negative");
            Stubs.Engine.Run(s);
            Say($"t = {Time.time.ToString("F2", CultureInfo.InvariantCulture)} s");
        }

        // hit <damage>: the nearest living monster hits the player's body.
        void Hit(string[] args)
        {
            Need(args, 1, "hit <damage>");
            float damage = Num(args[0], "damage");
            var player = PlayerBody();
            CharacterBody foe = null;
            float best = float.MaxValue;
            foreach (var b in CharacterBody.readOnlyInstancesList)
            {
                if (b == null || b.teamComponent == null || b.teamComponent.teamIndex != TeamIndex.Monster || b.healthComponent == null || !b.healthComponent.alive) continue;
                float d = (b.corePosition - player.corePosition).sqrMagnitude;
                if (d < best) { best = d; foe = b; }
            }
            if (foe == null) throw new CommandError("No living monster to hit the player");
            var hc = player.healthComponent;
            float before = hc.combinedHealth;
            var info = new DamageInfo
            {
                attacker = foe.gameObject, inflictor = foe.gameObject, damage = damage, position = player.corePosition,
                force = Vector3.zero, procCoefficient = 1f, crit = false, damageColorIndex = DamageColorIndex.Default,
            };
            hc.TakeDamage(info);
            string who = $"{foe.name} hit {player.name} for {damage.ToString("F1", CultureInfo.InvariantCulture)}";
            if (info.rejected) Say($"{who}: rejected (health {F(hc.combinedHealth)}/{F(hc.fullCombinedHealth)})");
            else Say($"{who}: took {F(before - hc.combinedHealth)}, health {F(hc.combinedHealth)}/{F(hc.fullCombinedHealth)}{(hc.alive ? "" : ", dead")}");
        }
        static string F(float v) => v.ToString("F1", CultureInfo.InvariantCulture);

        // status: every body's description.
        void Status()
        {
            var bodies = CharacterBody.readOnlyInstancesList.Where(b => b != null).ToArray();
            Say($"status at t = {Time.time.ToString("F2", CultureInfo.InvariantCulture)} s: {bodies.Length} bodies");
            foreach (var b in bodies)
                foreach (var line in b.Describe().Split('\n'))
                    if (line.TrimEnd().Length > 0) Say(line.TrimEnd('\r'));
        }

        // screenshot <path>: the next frame's screen, written as PNG.
        void Screenshot(string[] args)
        {
            Need(args, 1, "screenshot <path>");
            string path = string.Join(" ", args);
            ScreenCapture.CaptureScreenshot(path);
            Stubs.Engine.Tick();
            Say($"Screenshot {System.IO.Path.GetFullPath(path)}");
        }

        static void Volume(BaseConVar cv, string[] args)
        {
            if (args.Length > 0)
            {
                try { cv.SetString(args[0]); }
                catch (FormatException e) { throw new CommandError(e.Message); }
            }
            Say($"{cv.name} = {cv.GetString()}");
        }
    }
}
