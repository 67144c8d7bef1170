// Stand-in for the Wwise sound engine (AkSoundEngine); banks are plain text lists of event names.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

public enum AKRESULT
{
    AK_NotImplemented = 0, AK_Success = 1, AK_Fail = 2, AK_PartialSuccess = 3, AK_NotCompatible = 4,
    AK_AlreadyConnected = 5, AK_InvalidFile = 7, AK_BankReadError = 9, AK_FileNotFound = 66, AK_BankAlreadyLoaded = 68
}

public enum AkCurveInterpolation
{
    AkCurveInterpolation_Log3 = 0, AkCurveInterpolation_Sine = 1, AkCurveInterpolation_Log1 = 2, AkCurveInterpolation_InvSCurve = 3,
    AkCurveInterpolation_Linear = 4, AkCurveInterpolation_SCurve = 5, AkCurveInterpolation_Exp1 = 6, AkCurveInterpolation_SineRecip = 7,
    AkCurveInterpolation_Exp3 = 8, AkCurveInterpolation_Constant = 9
}

public static class AkSoundEngine
{
    public sealed class PlayingEvent
    {
        public uint id; public string eventName; public GameObject gameObject;
        public override string ToString() => $"#{id} {eventName} on {Name(gameObject)}";
    }

    sealed class Bank { public uint id; public HashSet<string> events; }

    static readonly object sync = new object();
    static readonly Dictionary<string, Bank> banks = new Dictionary<string, Bank>(); // by full path
    static readonly Dictionary<string, float> globalRtpc = new Dictionary<string, float>();
    static readonly Dictionary<GameObject, Dictionary<string, float>> objectRtpc = new Dictionary<GameObject, Dictionary<string, float>>();
    static uint nextPlayingId;
    // What is playing now, in start order.
    public static readonly List<PlayingEvent> Playing = new List<PlayingEvent>();

    static string Name(GameObject go) => go ? go.name : "null";

    // Wwise ids: 32-bit FNV-1 of the lower-cased name.
    public static uint GetIDFromString(string name)
    {
        uint h = 2166136261;
        foreach (byte b in Encoding.UTF8.GetBytes(name.ToLowerInvariant())) { h *= 16777619; h ^= b; }
        return h;
    }

    public static AKRESULT LoadBank(string path, out uint bankID)
    {
        bankID = 0;
        string full;
        try { full = Path.GetFullPath(path); } catch (Exception) { return AKRESULT.AK_FileNotFound; }
        lock (sync)
        {
            if (banks.TryGetValue(full, out var loaded)) { bankID = loaded.id; return AKRESULT.AK_BankAlreadyLoaded; }
            if (!File.Exists(full)) return AKRESULT.AK_FileNotFound;
            string text;
            try
            {
                byte[] bytes = File.ReadAllBytes(full);
                if (Array.IndexOf(bytes, (byte)0) >= 0) return AKRESULT.AK_InvalidFile;
                text = new UTF8Encoding(false, true).GetString(bytes).TrimStart('\uFEFF');
            }
            catch (Exception) { return AKRESULT.AK_InvalidFile; }
            if (text.Any(c => char.IsControl(c) && c != '\n' && c != '\r' && c != '\t')) return AKRESULT.AK_InvalidFile;
            var events = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var raw in text.Split('\n'))
            {
                string line = raw.Trim();
                if (line.Length > 0 && !line.StartsWith("#")) events.Add(line);
            }
            bankID = GetIDFromString(Path.GetFileNameWithoutExtension(full));
            banks[full] = new Bank { id = bankID, events = events };
            return AKRESULT.AK_Success;
        }
    }

    // A new playing id when a loaded bank holds the event, else 0 (nothing plays).
    public static uint PostEvent(string eventName, GameObject gameObject)
    {
        if (eventName == null) return 0;
        lock (sync)
        {
            if (!banks.Values.Any(b => b.events.Contains(eventName))) return 0;
            var p = new PlayingEvent { id = ++nextPlayingId, eventName = eventName, gameObject = gameObject };
            Playing.Add(p);
            Console.Out.WriteLine($"[Wwise] play {eventName} on {Name(gameObject)} (#{p.id})");
            return p.id;
        }
    }

    public static AKRESULT SetRTPCValue(string name, float value)
    {
        lock (sync) globalRtpc[name] = value;
        Console.Out.WriteLine($"[Wwise] rtpc {name} = {value.ToString("F1", CultureInfo.InvariantCulture)}");
        return AKRESULT.AK_Success;
    }

    public static AKRESULT SetRTPCValue(string name, float value, GameObject gameObject)
    {
        if (gameObject is null) return SetRTPCValue(name, value);
        lock (sync)
        {
            if (!objectRtpc.TryGetValue(gameObject, out var values)) objectRtpc[gameObject] = values = new Dictionary<string, float>();
            values[name] = value;
        }
        Console.Out.WriteLine($"[Wwise] rtpc {name} = {value.ToString("F1", CultureInfo.InvariantCulture)} on {Name(gameObject)}");
        return AKRESULT.AK_Success;
    }

    // The per-object value if set, else the global one, else 100.
    public static float GetRTPC(string name, GameObject go = null)
    {
        lock (sync)
        {
            if (!(go is null) && objectRtpc.TryGetValue(go, out var values) && values.TryGetValue(name, out float v)) return v;
            return globalRtpc.TryGetValue(name, out float g) ? g : 100f;
        }
    }

    public static AKRESULT StopPlayingID(uint playingID) => StopPlayingID(playingID, 0, AkCurveInterpolation.AkCurveInterpolation_Linear);

    public static AKRESULT StopPlayingID(uint playingID, int transitionDuration, AkCurveInterpolation curve)
    {
        lock (sync)
        {
            int i = Playing.FindIndex(p => p.id == playingID);
            if (i < 0) return AKRESULT.AK_Fail;
            var p = Playing[i];
            Playing.RemoveAt(i);
            Console.Out.WriteLine($"[Wwise] stop #{p.id} ({p.eventName}) fade {transitionDuration} ms");
            return AKRESULT.AK_Success;
        }
    }
}
