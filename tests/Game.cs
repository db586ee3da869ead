using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The plug-in is loaded once per process, as the loader does; each test gets a new stand-in world,
// the default settings, and no wait running.
public abstract class Game
{
    protected static readonly List<string> Lines = new();
    protected static readonly List<string> LoadLines;
    protected static readonly string ConfigPath;
    static readonly string defaults;

    static Game()
    {
        Engine.Output = Lines.Add;
        // The settings file the plug-in loads with names the pad buttons.
        string folder = Path.Combine(Path.GetTempPath(), "sodqr-tests-" + System.Environment.ProcessId);
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, "alnotra.sod.skiptimeanywhere.cfg"),
            "[Controller]\nSkipHourButton = JoystickButton2\nHidingHourButtonV2 = JoystickButton5\n");
        Host.Start(folder);
        ConfigPath = Host.Plugin.Config.ConfigFilePath;
        defaults = File.ReadAllText(ConfigPath);
        LoadLines = Lines.ToList();
    }

    protected Game()
    {
        Do("press Escape");
        World.Build();
        // The settings watcher reads the defaults back in, as it reads any edit while playing.
        File.WriteAllText(ConfigPath, defaults);
        Engine.Run(12f);
        Lines.Clear();
    }

    protected static void Do(params string[] commands)
    {
        foreach (var c in commands) Host.Do(c);
    }

    // Writes one setting into the settings file; with reload, reads it in at once.
    protected static void Setting(string key, string value, bool reload = true)
    {
        File.WriteAllText(ConfigPath, Regex.Replace(File.ReadAllText(ConfigPath), $"(?m)^{key} = .*$", $"{key} = {value}"));
        if (reload) Host.Plugin.Config.Reload();
    }

    protected static void Waiting() => Do("press LeftControl LeftShift R", "wait 1");
    protected static bool Saw(string text) => Lines.Any(l => l.Contains(text));
    protected static int Count(string text) => Lines.Count(l => l.Contains(text));
    protected static float Clock => SessionData.Instance.decimalClock;
    protected static float Rate => SessionData.Instance.currentTimeMultiplier;
}
