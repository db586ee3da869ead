// The start: loads the plug-in into the stand-in world, then plays the commands read from standard input.
using System;
using System.IO;

Host.Start(Path.Combine("BepInEx", "config"));
Console.WriteLine("[Host] settings file: " + Host.Plugin.Config.ConfigFilePath);
string line;
while ((line = Console.ReadLine()) != null)
{
    try { Host.Do(line); }
    catch (Exception e) { Console.WriteLine($"[Host] could not do '{line}': {e.Message}"); }
}
