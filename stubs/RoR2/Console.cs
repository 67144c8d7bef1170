// Stand-in for RoR2.Console: the host console's commands (lobby, loadout, run, input, time, hits, status, screenshots, volumes).
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

namespace RoR2
{
    // Every command prints its result through the game log ("[Info   :RoR2] ..."); refusals are warnings.
    public class Console : MonoBehaviour
    {
        public static Console instance;
        static readonly string[] SlotNames = { "primary", "secondary", "utility", "special" };
        static readonly Regex RichText = new Regex(@"</?(style|color|b|i|u|size|sprite|link|align|mark)\b[^>]*>", RegexOptions.IgnoreCase);

        void Awake() => instance = this;

        sealed class CommandError : Exception { public CommandError(string m) : base(m) { } }

        // The sender is ignored: commands act for the host's local user.
        public void SubmitCmd(NetworkUser sender, string cmd)
        {
            // Splits on whitespace only, so quoted arguments and several commands joined by
            // semicolons are not parsed as RoR2's console lexer parses them.
            string[] words = cmd.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            string name = words[0].ToLowerInvariant();
            string[] args = words.Skip(1).ToArray();
            try
            {
                switch (name)
                {
                    case "host": Host(); break;
                    case "survivor": Survivor(args); break;
                    case "loadout": LoadoutCmd(args); break;
                    case "skin": Skin(args); break;
                    case "launch": Launch(); break;
                    case "spawn": Spawn(args); break;
                    case "hold": Hold(args, true); break;
                    case "release": Hold(args, false); break;
                    case "move": Move(args); break;
                    case "aim": Aim(args); break;
                    case "wait": Wait(args); break;
                    case "hit": Hit(args); break;
                    case "status": Status(); break;
                    case "screenshot": Screenshot(args); break;
                    case "volume_sfx": Volume(AudioManager.cvVolumeSfx, args); break;
                    case "volume_msx": Volume(AudioManager.cvVolumeMsx, args); break;
                    // Only raises a flag for the host loop in this stub; RoR2's quit command
                    // closes the application.
                    case "quit": GameHost.quitRequested = true; break;
                    default: GameLog.Warning($"Unknown command: {words[0]}"); break;
                }
            }
            catch (CommandError e) { GameLog.Warning(e.Message); }
            catch (Exception e) { GameLog.Error($"{name} failed: {e}"); }
        }

        static void Say(string line) => GameLog.Info(line);
        static string Text(string token) => RichText.Replace(Language.GetString(token) ?? "", "");
        static string F(float v, string format = "F1") => v.ToString(format, CultureInfo.InvariantCulture);
        static float Num(string s, string what)
        {
            if (!float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out float v) || float.IsNaN(v) || float.IsInfinity(v))
                throw new CommandError($"{what}: not a number: {s}");
            return v;
        }
        // A whole number from 0 to count - 1, else the error.
        static int Index(string s, int count, string error) =>
            int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out int n) && n >= 0 && n < count ? n : throw new CommandError(error);
        static void Need(string[] args, int n, string usage) { if (args.Length < n) throw new CommandError("usage: " + usage); }
        static string Icon(Sprite s) => s == null ? "(no icon)" : $"(icon {Mathf.RoundToInt(s.rect.width)}x{Mathf.RoundToInt(s.rect.height)})";

        static PreGameController Lobby() => PreGameController.instance ?? throw new CommandError("Not in a lobby: use host 0 first");
        static NetworkUser User() => NetworkUser.readOnlyLocalPlayersList[0];
        static Run TheRun() => Run.instance ?? throw new CommandError("No run: use launch first");
        static string Subtitle(SurvivorDef def) => Text(def.bodyPrefab.GetComponent<CharacterBody>().subtitleNameToken);
        static GenericSkill[] Slots(SurvivorDef def)
        {
            var l = def.bodyPrefab.GetComponent<SkillLocator>();
            return new[] { l.primary, l.secondary, l.utility, l.special };
        }
        static SurvivorDef Chosen() => User().GetSurvivorPreference() ?? throw new CommandError("No survivor chosen: use survivor <name> first");

        // host <max players>: opens character select and lists the survivors.
        void Host()
        {
            if (PreGameController.instance != null || Run.instance != null) throw new CommandError("Already hosting");
            PreGameController.Host();
            Say("Hosting: character select");
            int i = 0;
            foreach (var def in SurvivorCatalog.orderedSurvivorDefs)
                Say($"  [{i++}] {Text(def.displayNameToken)} — {Subtitle(def)} ({def.cachedName}, sort {def.desiredSortPosition.ToString(CultureInfo.InvariantCulture)})");
        }

        // survivor <name>: the body preference, the display, and the loadout screen.
        void Survivor(string[] args)
        {
            Need(args, 1, "survivor <name>");
            Lobby();
            string name = string.Join(" ", args);
            var def = SurvivorCatalog.FindSurvivorDef(name) ?? throw new CommandError($"No survivor named {name}");
            var user = User();
            var bodyIndex = BodyCatalog.FindBodyIndex(def.bodyPrefab);
            user.CallCmdSetBodyPreference(bodyIndex);

            Say($"Survivor: {Text(def.displayNameToken)} — {Subtitle(def)}");
            foreach (var line in Text(def.descriptionToken).Split('\n'))
                if (line.Trim().Length > 0) Say("    " + line.Trim());
            var passive = def.bodyPrefab.GetComponent<SkillLocator>().passiveSkill;
            if (passive.enabled) Say($"Passive: {Text(passive.skillNameToken)} — {Text(passive.skillDescriptionToken)} {Icon(passive.icon)}");
            var slots = Slots(def);
            for (int s = 0; s < slots.Length; s++)
            {
                var variants = slots[s]._skillFamily.variants;
                Say(char.ToUpperInvariant(SlotNames[s][0]) + SlotNames[s].Substring(1) + ":");
                int chosen = user.loadout.GetSkillVariant(bodyIndex, s);
                for (int v = 0; v < variants.Length; v++)
                    Say($"  {(v == chosen ? "*" : " ")} [{v}] {Text(variants[v].skillDef.skillNameToken)} — {Text(variants[v].skillDef.skillDescriptionToken)} {Icon(variants[v].skillDef.icon)}");
            }
            var skins = BodyCatalog.GetBodySkins(bodyIndex);
            if (skins.Length == 0) return;
            Say("Skins:");
            uint chosenSkin = user.loadout.GetSkinIndex(bodyIndex);
            for (int k = 0; k < skins.Length; k++)
                Say($"  {(k == chosenSkin ? "*" : " ")} [{k}] {Text(skins[k].nameToken)} {Icon(skins[k].icon)}");
        }

        void LoadoutCmd(string[] args)
        {
            Need(args, 2, "loadout <primary|secondary|utility|special> <n>");
            Lobby();
            var def = Chosen();
            int slot = Array.IndexOf(SlotNames, args[0].ToLowerInvariant());
            if (slot < 0) throw new CommandError($"No slot {args[0]}: primary, secondary, utility or special");
            var variants = Slots(def)[slot]._skillFamily.variants;
            int n = Index(args[1], variants.Length, $"{SlotNames[slot]}: variant 0 to {variants.Length - 1}");
            User().loadout.SetSkillVariant(BodyCatalog.FindBodyIndex(def.bodyPrefab), slot, n);
            Say($"Loadout: {SlotNames[slot]} = [{n}] {Text(variants[n].skillDef.skillNameToken)}");
        }

        // skin <n>: the choice, shown on the display.
        void Skin(string[] args)
        {
            Need(args, 1, "skin <n>");
            var lobby = Lobby();
            var def = Chosen();
            var bodyIndex = BodyCatalog.FindBodyIndex(def.bodyPrefab);
            var skins = BodyCatalog.GetBodySkins(bodyIndex);
            int n = Index(args[0], skins.Length, skins.Length == 0 ? $"{def.cachedName} has no skins" : $"skin 0 to {skins.Length - 1}");
            User().loadout.SetSkinIndex(bodyIndex, (uint)n);
            lobby.ApplyDisplaySkin(User());
            Say($"Skin: [{n}] {Text(skins[n].nameToken)}");
        }

        void Launch()
        {
            if (Run.instance != null) throw new CommandError("Already in a run");
            Lobby().StartLaunch();
            Say("Run started");
        }

        void Spawn(string[] args)
        {
            Need(args, 4, "spawn <body> <x> <y> <z>");
            var run = TheRun();
            var pos = new Vector3(Num(args[1], "x"), Num(args[2], "y"), Num(args[3], "z"));
            if (BodyCatalog.FindBodyPrefab(args[0]) == null)
                throw new CommandError($"No body named {args[0]}: " + string.Join(", ", BodyCatalog.allBodyPrefabs.Select(p => p.name)));
            run.SpawnMonster(args[0], pos);
        }

        // hold <button>... or release [<button>...] (no button: all); every button is checked before any changes.
        void Hold(string[] args, bool hold)
        {
            if (hold) Need(args, 1, "hold <button>...");
            var run = TheRun();
            var buttons = args.Select(b => Run.ButtonNames.Contains(b.ToLowerInvariant()) ? b.ToLowerInvariant()
                : throw new CommandError($"No button {b}: " + string.Join(", ", Run.ButtonNames))).ToArray();
            if (hold) run.heldButtons.UnionWith(buttons);
            else if (args.Length == 0) run.heldButtons.Clear();
            else run.heldButtons.ExceptWith(buttons);
            Say("Holding: " + (run.heldButtons.Count == 0 ? "nothing" : string.Join(" ", Run.ButtonNames.Where(run.heldButtons.Contains))));
        }

        // The move vector in world space, at most 1 long.
        void Move(string[] args)
        {
            Need(args, 2, "move <x> <z>");
            var run = TheRun();
            run.moveInput = Vector3.ClampMagnitude(new Vector3(Num(args[0], "x"), 0f, Num(args[1], "z")), 1f);
            Say("Move: " + run.moveInput);
        }

        void Aim(string[] args)
        {
            Need(args, 3, "aim <x> <y> <z>");
            var run = TheRun();
            var d = new Vector3(Num(args[0], "x"), Num(args[1], "y"), Num(args[2], "z"));
            if (d.sqrMagnitude < 1e-8f) throw new CommandError("aim: the direction must not be zero");
            run.aimInput = d.normalized;
            Say("Aim: " + d.normalized);
        }

        void Wait(string[] args)
        {
            Need(args, 1, "wait <seconds>");
            float s = Num(args[0], "seconds");
            if (s < 0f) throw new CommandError("wait: seconds must not be negative");
            Stubs.Engine.Run(s);
            Say($"t = {F(Time.time, "F2")} s");
        }

        // hit <damage>: the nearest living monster hits the player's body.
        void Hit(string[] args)
        {
            Need(args, 1, "hit <damage>");
            float damage = Num(args[0], "damage");
            var player = LocalUserManager.GetFirstLocalUser()?.cachedBody;
            if (player == null) throw new CommandError("The player has no body");
            var foe = CharacterBody.readOnlyInstancesList
                .Where(b => b != null && b.teamComponent.teamIndex == TeamIndex.Monster && b.healthComponent.alive)
                .OrderBy(b => (b.corePosition - player.corePosition).sqrMagnitude).FirstOrDefault();
            if (foe == null) throw new CommandError("No living monster to hit the player");
            var hc = player.healthComponent;
            float before = hc.combinedHealth;
            var info = new DamageInfo { attacker = foe.gameObject, inflictor = foe.gameObject, damage = damage, position = player.corePosition, procCoefficient = 1f };
            hc.TakeDamage(info);
            string who = $"{foe.name} hit {player.name} for {F(damage)}";
            if (info.rejected) Say($"{who}: rejected (health {F(hc.combinedHealth)}/{F(hc.fullCombinedHealth)})");
            else Say($"{who}: took {F(before - hc.combinedHealth)}, health {F(hc.combinedHealth)}/{F(hc.fullCombinedHealth)}{(hc.alive ? "" : ", dead")}");
        }

        // status: every body's description.
        void Status()
        {
            var bodies = CharacterBody.readOnlyInstancesList.Where(b => b != null).ToArray();
            Say($"status at t = {F(Time.time, "F2")} s: {bodies.Length} bodies");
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

        static void Volume(AudioManager.VolumeConVar cv, string[] args)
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
