// Stand-in for RoR2.Language: the game's token -> text table.
using System.Collections.Generic;

namespace RoR2
{
    public static class Language
    {
        public static readonly Dictionary<string, string> Strings = new Dictionary<string, string>();
        public static void SetString(string token, string text) => Strings[token] = text;
        // The text, or the token itself when unknown.
        public static string GetString(string token) => token != null && Strings.TryGetValue(token, out var text) ? text : token;
    }
}
