using System;
using System.Diagnostics;
using System.IO;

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
        public string Config => Path.Combine(Root, "BepInEx", "config", "com.dravelin.pepsimansurvivor.cfg");

        public Game(params string[] leaveOut)
        {
            Directory.CreateDirectory(Plugins);
            string built = Path.Combine(Repo, "src", "bin", Build, "netstandard2.0");
            foreach (string f in new[] { "PepsimanSurvivor.dll", "pepsimanassets", "pepsimanvfx", "PepsimanBank.bnk" })
                if (Array.IndexOf(leaveOut, f) < 0) File.Copy(Path.Combine(built, f), Path.Combine(Plugins, f));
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

        public void Dispose() { try { Directory.Delete(Root, true); } catch (IOException) { } }
    }
}
