// The host's part: boots the stand-in game for a game folder (plugins under <game>/BepInEx/plugins/) and feeds stdin lines to its console.
using System;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: example <game folder>   (commands on stdin, one a line; quit or end of input stops)");
                return 2;
            }
            RoR2.GameHost.Boot(args[0]);
            string line;
            while (!RoR2.GameHost.quitRequested && (line = Console.In.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0) continue;
                Console.WriteLine("> " + line);
                RoR2.Console.instance?.SubmitCmd(null, line);
            }
            RoR2.GameHost.Quit();
            return 0;
        }
    }
}
