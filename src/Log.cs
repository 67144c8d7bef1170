/*
 * Thin wrapper over a BepInEx log source; until Init is called, every message is silently dropped
 * by the null-conditional calls.
 */
using BepInEx.Logging;

namespace PepsimanSurvivor
{
    internal static class Log
    {
        private static ManualLogSource source;
        internal static void Init(ManualLogSource s) => source = s;

        internal static void Info(object d) => source?.LogInfo(d);
        internal static void Warning(object d) => source?.LogWarning(d);
        internal static void Error(object d) => source?.LogError(d);
    }
}
