// Stand-in for the Wwise sound engine (AkSoundEngine); banks are plain text lists of event names.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

public enum AKRESULT { AK_Success = 1, AK_Fail = 2, AK_InvalidFile = 7, AK_FileNotFound = 66, AK_BankAlreadyLoaded = 68 }

public enum AkCurveInterpolation { AkCurveInterpolation_Linear = 4 }

public static class AkSoundEngine
{
    static readonly Dictionary<string, (uint id, HashSet<string> events)> banks = new Dictionary<string, (uint, HashSet<string>)>(); // by full path
    static uint nextPlayingId;
    // What is playing now, in start order.
    static readonly List<(uint id, string eventName)> Playing = new List<(uint, string)>();

    static string Name(GameObject go) => go ? go.name : "null";

    // Wwise ids: 32-bit FNV-1 of the lower-cased name.
    public static uint GetIDFromString(string name)
    {
        uint h = 2166136261;
        foreach (byte b in Encoding.UTF8.GetBytes(name.ToLowerInvariant())) { h *= 16777619; h ^= b; }
        return h;
    }

    // Lines are event names; blank lines and # comments are skipped. A binary file (a real bank) is invalid.
    public static AKRESULT LoadBank(string path, out uint bankID)
    {
        bankID = 0;
        string full = Path.GetFullPath(path);
        if (banks.TryGetValue(full, out var loaded)) { bankID = loaded.id; return AKRESULT.AK_BankAlreadyLoaded; }
        if (!File.Exists(full)) return AKRESULT.AK_FileNotFound;
        string text = File.ReadAllText(full);
        if (text.Any(c => char.IsControl(c) && c != '\n' && c != '\r' && c != '\t')) return AKRESULT.AK_InvalidFile;
        var events = new HashSet<string>(text.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#")), StringComparer.OrdinalIgnoreCase);
        bankID = GetIDFromString(Path.GetFileNameWithoutExtension(full));
        banks[full] = (bankID, events);
        return AKRESULT.AK_Success;
    }

    // A new playing id when a loaded bank holds the event, else 0 (nothing plays).
    public static uint PostEvent(string eventName, GameObject gameObject)
    {
        if (eventName == null || !banks.Values.Any(b => b.events.Contains(eventName))) return 0;
        Playing.Add((++nextPlayingId, eventName));
        Console.Out.WriteLine($"[Wwise] play {eventName} on {Name(gameObject)} (#{nextPlayingId})");
        return nextPlayingId;
    }

    public static AKRESULT SetRTPCValue(string name, float value, GameObject gameObject = null)
    {
        Console.Out.WriteLine($"[Wwise] rtpc {name} = {value.ToString("F1", CultureInfo.InvariantCulture)}" + (gameObject is null ? "" : " on " + Name(gameObject)));
        return AKRESULT.AK_Success;
    }

    public static AKRESULT StopPlayingID(uint playingID, int transitionDuration, AkCurveInterpolation curve)
    {
        int i = Playing.FindIndex(p => p.id == playingID);
        if (i < 0) return AKRESULT.AK_Fail;
        Console.Out.WriteLine($"[Wwise] stop #{playingID} ({Playing[i].eventName}) fade {transitionDuration} ms");
        Playing.RemoveAt(i);
        return AKRESULT.AK_Success;
    }
}
