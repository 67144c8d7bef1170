using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace PepsimanSurvivor.Tests
{
    // A fresh <game> folder with the built plugin installed under BepInEx/plugins, started with the example host
    // exactly as the README's start command does; console lines go in on stdin, the printed output comes back.
    public sealed class Game : IDisposable
    {
        static readonly string Build = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name; // Debug or Release
        static readonly string Repo = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));
        public readonly string Root = Path.Combine(Path.GetTempPath(), "pepsigame-" + Guid.NewGuid().ToString("N"));
        public string Plugins => Path.Combine(Root, "BepInEx", "plugins", "PepsimanSurvivor");
        public string ConfigDir => Path.Combine(Root, "BepInEx", "config");
        public string Config => Path.Combine(ConfigDir, "com.dravelin.pepsimansurvivor.cfg");

        public Game(params string[] leaveOut)
        {
            Directory.CreateDirectory(Plugins);
            Directory.CreateDirectory(ConfigDir);
            string built = Path.Combine(Repo, "src", "bin", Build, "netstandard2.0");
            foreach (string f in new[] { "PepsimanSurvivor.dll", "pepsimanassets", "pepsimanvfx", "PepsimanBank.bnk" })
                if (Array.IndexOf(leaveOut, f) < 0) File.Copy(Path.Combine(built, f), Path.Combine(Plugins, f));
        }

        // Settings as the user edits them in the config file before starting the game.
        public Game Set(string section, string key, string value)
        {
            File.AppendAllText(Config, $"[{section}]\n{key} = {value}\n");
            return this;
        }

        // Runs the host with the given console lines, then quit; returns everything it printed.
        public string Run(params string[] lines)
        {
            var p = Process.Start(new ProcessStartInfo("dotnet")
            {
                ArgumentList = { Path.Combine(Repo, "example", "bin", Build, "net10.0", "example.dll"), Root },
                RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true,
            });
            var err = p.StandardError.ReadToEndAsync();
            foreach (string l in lines) p.StandardInput.WriteLine(l);
            p.StandardInput.WriteLine("quit");
            p.StandardInput.Close();
            string output = p.StandardOutput.ReadToEnd();
            if (!p.WaitForExit(300_000)) { p.Kill(true); throw new TimeoutException("the host did not quit"); }
            return output + err.Result;
        }

        // Host, pick Pepsiman with the given console lines in the lobby, launch; then the run's lines.
        public string Play(string[] lobby, params string[] run) =>
            Run(new[] { "host 0", "survivor Pepsiman" }.Concat(lobby).Append("launch").Concat(run).ToArray());

        // The Play_Pepsi_<name> events played after the line `after` (and before `until`), in order.
        public static string[] Played(string output, string after, string until = null)
        {
            string o = output.Substring(output.IndexOf(after));
            if (until != null) o = o.Substring(0, o.IndexOf(until));
            return Regex.Matches(o, @"play Play_Pepsi_(\w+) ").Select(m => m.Groups[1].Value).ToArray();
        }

        public void Dispose() { try { Directory.Delete(Root, true); } catch (IOException) { } }
    }

    // One body as the console's `status` prints it.
    public sealed class Body
    {
        public string Name, States, Buffs, Animation;
        public float Health, MaxHealth;
        public bool Dead, Grounded;
        public float[] Position, Velocity;
        public readonly Dictionary<string, float> Stats = new Dictionary<string, float>();

        static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);
        static float[] V(string s) => s.Split(',').Select(x => F(x.Trim())).ToArray();

        // Every `status` block in the output, in order, each a list of bodies.
        public static List<List<Body>> Statuses(string output)
        {
            var all = new List<List<Body>>();
            Body b = null;
            foreach (string raw in output.Split('\n'))
            {
                string line = Regex.Replace(raw.TrimEnd('\r'), @"^\[\w+ *:RoR2\] ", "");
                Match m;
                if (line.StartsWith("status at t = ")) all.Add(new List<Body>());
                else if (all.Count > 0 && (m = Regex.Match(line, @"^(\S.*?) \[.*\] team .* health ([\d.]+)/([\d.]+)( dead)?")).Success)
                    all[^1].Add(b = new Body { Name = m.Groups[1].Value, Health = F(m.Groups[2].Value), MaxHealth = F(m.Groups[3].Value), Dead = m.Groups[4].Success });
                else if (b != null && (m = Regex.Match(line, @"^  position \((.*)\) velocity \((.*)\) grounded (\w+)")).Success)
                { b.Position = V(m.Groups[1].Value); b.Velocity = V(m.Groups[2].Value); b.Grounded = m.Groups[3].Value == "True"; }
                else if (b != null && line.StartsWith("  level "))
                    foreach (Match kv in Regex.Matches(line, @"(\w+) (-?[\d.]+)")) b.Stats[kv.Groups[1].Value] = F(kv.Groups[2].Value);
                else if (b != null && line.StartsWith("  buffs: ")) b.Buffs = line.Substring(9);
                else if (b != null && line.StartsWith("  states: ")) b.States = line.Substring(10);
                else if (b != null && (m = Regex.Match(line, @"^  skin \d+ animation (\S+)")).Success) b.Animation = m.Groups[1].Value;
                else if (!line.StartsWith("  ")) b = null;
            }
            return all;
        }

        // The bodies of the n-th status block with the given name, in spawn order.
        public static List<Body> Find(string output, int status, string name) =>
            Statuses(output)[status].Where(x => x.Name == name).ToList();
        public static Body Pepsiman(string output, int status) => Find(output, status, "Pepsiman").Single();
    }
}
