/*
 * Reloads the plugin's config file while the game runs. Start stores the file and log, records the
 * current timestamp and attaches a per-frame pump. The pump calls Tick, which polls about once a
 * second, waits until a new timestamp has held for two polls, and then reloads with saving
 * switched off. The SettingChanged handler gathers the settings that the reload changed, and Tick
 * logs them and calls Keeper.ForgetKeys.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BepInEx.Configuration;
using BepInEx.Logging;
using BepInEx.Unity.IL2CPP;
using UnityEngine;

namespace SoDQuickRest;

// BepInEx reads the config file once at start; editing it later had no effect. This polls the file's
// modification time about once a second and reloads the file when it has changed, so edits apply while playing.
internal static class ConfigWatch
{
    static ConfigFile file;
    static ManualLogSource log;

    // The last write we saw through the file's own timestamps. A change counts only when it differs from
    // this; it is stamped only after a reload has been read, so a write caught mid-save is read one poll
    // late and read whole.
    static DateTime seen;

    // A new timestamp has to stay put for one more poll before we read: a save might still be part way
    // through writing when the timestamp moves.
    static DateTime pending;
    static float next;
    static bool reading;

    internal static void Start(BasePlugin plugin)
    {
        // A second call does nothing, so only one pump and one handler are ever attached.
        if (file != null) return;
        try
        {
            file = plugin.Config;
            log = plugin.Log;
            seen = Stamp();
            // Records Section/Key only while Tick is reloading, so values set from code at other
            // times are not listed.
            file.SettingChanged += (_, e) => { if (reading) changed.Add(e.ChangedSetting.Definition.Section + "/" + e.ChangedSetting.Definition.Key); };
            plugin.AddComponent<ConfigWatchPump>();
        }
        catch (Exception e) { plugin.Log.LogWarning("[CONFIG] live settings off: " + e.Message); }
    }

    static DateTime Stamp()
    {
        try
        {
            // A file that does not exist reports the Windows file-time epoch (1601), not DateTime.MinValue.
            DateTime t = file == null ? default : File.GetLastWriteTimeUtc(file.ConfigFilePath);
            return t.Year < 1700 ? default : t;
        }
        catch { return default; }
    }

    static readonly List<string> changed = new List<string>();

    internal static void Tick()
    {
        if (file == null) return;
        // The first poll comes 1 to 2 seconds in, offset by the path's hash: a low byte of 128
        // gives 1.5 s.
        if (next == 0f) next = Time.unscaledTime + 1f + (file.ConfigFilePath.GetHashCode() & 255) / 256f;
        if (Time.unscaledTime < next) return;
        next = Time.unscaledTime + 1f;

        DateTime now = Stamp();
        // Trace: a save moves the stamp to T; the next poll stores T in pending, and the poll
        // after finds T again and reloads. A missing file or an unchanged stamp clears pending.
        if (now == default || now == seen) { pending = default; return; }
        if (now != pending) { pending = now; return; }
        pending = default;

        bool save = file.SaveOnConfigSet;
        reading = true;
        changed.Clear();
        try
        {
            // Reload can write the file back on a mismatch; keep that from counting as a change of ours.
            file.SaveOnConfigSet = false;
            file.Reload();
            // seen moves only after a successful read, so after a failure the same stamp is read
            // again two polls later.
            seen = now;
        }
        catch (Exception e)
        {
            log?.LogWarning("[CONFIG] could not read the settings: " + e.Message);
        }
        finally
        {
            reading = false;
            // Restored in finally, so even a failed reload leaves the file's own save setting as
            // it was.
            file.SaveOnConfigSet = save;
        }
        if (changed.Count == 0) return;
        Keeper.ForgetKeys();
        log?.LogInfo("[CONFIG] settings changed while playing: " + string.Join(", ", changed));
    }
}

public sealed class ConfigWatchPump : MonoBehaviour
{
    public ConfigWatchPump(IntPtr ptr) : base(ptr) { }
    /// <summary>
    /// Calls Tick every frame and swallows its errors so the watcher cannot break the frame.
    /// </summary>
    void Update() { try { ConfigWatch.Tick(); } catch { } }
}
