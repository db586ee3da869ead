/*
 * Serves as the entry point that BepInEx loads. Load starts the live config watcher, binds every
 * setting, applies the Harmony patches and attaches the per-frame behaviours. Each setting sits in
 * a static ConfigEntry that the rest of the code reads through .Value at the moment it acts, so a
 * value the watcher reloads applies without a restart. The file stores each entry under its
 * section and key, and those two names, not the field names, are what the file and the watcher's
 * change log use.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using BepInEx.Unity.IL2CPP;
using HarmonyLib;

namespace SoDQuickRest;

/// <summary>
/// The GUID given here is also the Harmony id used in Load.
/// </summary>
[BepInPlugin("alnotra.sod.skiptimeanywhere", "Skip Time Anywhere", VER)]
public sealed class Plugin : BasePlugin
{
    public const string VER = "1.2.14";
    /// <summary>
    /// Null until Load assigns it; Rest logs through it.
    /// </summary>
    internal static ManualLogSource L;

    /// <summary>
    /// Rest uses Speed for a plain wait and SkipSpeed for Skip and for StartOrExtend with skip set.
    /// The value is read at each press, so the latest press sets the speed for all of the time
    /// still left.
    /// </summary>
    internal static ConfigEntry<float> Speed;
    internal static ConfigEntry<float> SkipSpeed;
    internal static ConfigEntry<bool> BoostGameRest;
    internal static ConfigEntry<string> SkipHourKey;
    internal static ConfigEntry<string> FullSkipKey;
    internal static ConfigEntry<string> EarlierKey;
    internal static ConfigEntry<string> LaterKey;
    internal static ConfigEntry<bool> WakeOnPhone;
    internal static ConfigEntry<bool> WakeOnKnock;
    internal static ConfigEntry<bool> WakeOnDoorForced;
    internal static ConfigEntry<bool> WakeOnDoorOpened;
    internal static ConfigEntry<bool> WakeOnKillerCall;
    internal static ConfigEntry<bool> LogCoverUpCall;
    internal static ConfigEntry<bool> WakeOnSpotted;
    internal static ConfigEntry<bool> WakeOnHit;
    internal static ConfigEntry<bool> WakeOnSomeoneNear;
    internal static ConfigEntry<bool> WaitWhileHiding;
    internal static ConfigEntry<bool> BlockWhileTrespassing;
    internal static ConfigEntry<bool> AllowInVents;
    internal static ConfigEntry<bool> AllowWhileHiding;
    internal static ConfigEntry<string> PadHidingHour;
    internal static ConfigEntry<float> TimeLeftEvery;
    internal static ConfigEntry<bool> ShowClock;
    internal static ConfigEntry<bool> WakeOnMurder;
    internal static ConfigEntry<bool> WakeOnBodyFound;
    internal static ConfigEntry<bool> WakeOnNewCase;
    internal static ConfigEntry<float> WakeWhenColder;
    internal static ConfigEntry<float> WakeWhenHurt;
    internal static ConfigEntry<bool> ShowWatchHint;
    internal static ConfigEntry<bool> StandingMenu;
    internal static ConfigEntry<float> StandingMenuDelay;
    internal static ConfigEntry<bool> ReplaceHoursToggle;
    internal static ConfigEntry<string> PadAlarm;
    internal static ConfigEntry<string> PadHour;
    internal static ConfigEntry<string> PromptAlarmSlot;
    internal static ConfigEntry<string> PromptHourSlot;

    public override void Load()
    {
        // Start runs before any Bind, so its SettingChanged handler is attached before the entries
        // exist, and the timestamp it records is that of the file as found at load.
        ConfigWatch.Start(this);
        L = Log;
        // Rest.EffSpeed eases this down in the last two hours of a skip: 80 with one hour left
        // runs at 40, and with 15 minutes left at 20.
        Speed = Config.Bind("Speed", "RestSpeed", 80f, "How many times faster than normal the clock runs while you wait or sleep. The game's own speed is 40.");
        // With 1 h left 1000 runs at 500, and near the end it bottoms out at 20, the floor in
        // Rest.EffSpeed.
        SkipSpeed = Config.Bind("Speed", "SkipSpeed", 1000f, "Speed for Ctrl+Shift+Alt+R, the near-instant skip. The world still runs, just very fast, so wake-ups still work.");
        BoostGameRest = Config.Bind("Speed", "BoostGameRest", true, "Also speed up the game's own sleeping and waiting in beds and chairs. Turn off if another mod already changes that.");

        // The four key entries take Unity key names as text. WatchEarlierKey and WatchLaterKey
        // step by 15 minutes, so four presses move the watch one hour.
        SkipHourKey = Config.Bind("Keys", "SkipHourKey", "T", "With the watch held up, or while sitting or lying down to pass time: skip one hour. Unity key name, empty = off.");
        FullSkipKey = Config.Bind("Keys", "SkipToWatchTimeKey", "Y", "Skip straight to the time set on the watch. Unity key name, empty = off.");
        EarlierKey = Config.Bind("Keys", "WatchEarlierKey", "Comma", "With the watch held up: set the watch time 15 minutes earlier. Unity key name.");
        LaterKey = Config.Bind("Keys", "WatchLaterKey", "Period", "With the watch held up: set the watch time 15 minutes later. Unity key name.");

        // Entries bind in this order, but the file groups them by section, so the Wake entries
        // bound further down still land in the same Wake section.
        WakeOnPhone = Config.Bind("Wake", "PhoneRings", true, "Wake when a phone rings where you are.");
        WakeOnKnock = Config.Bind("Wake", "DoorKnock", true, "Wake when someone knocks on a door near you.");
        WakeOnDoorForced = Config.Bind("Wake", "DoorForced", true, "Wake when someone barges or breaks a door of the place you are in.");
        WakeOnDoorOpened = Config.Bind("Wake", "DoorOpened", true, "Wake when someone who does not live there opens a door of the place you are in.");
        WakeOnKillerCall = Config.Bind("Wake", "KillerCall", true, "Wake when a murder happens and the killer's call is about to ring at a phone where you are. Works even with Murder off.");
        LogCoverUpCall = Config.Bind("Log", "CoverUpCall", true, "Write the killer's cover-up call to the log ([RESTCALL] lines): when it is set up, rings, is answered or ends, and whether you were resting.");
        WaitWhileHiding = Config.Bind("Keys", "WaitWhileHiding", true, "While hiding in a closet or under a bed, the skip keys wait there too, even while trespassing. Being spotted still wakes you.");
        // The key name ends in V2, so it is a different entry from any named HidingHourButton; its
        // empty default leaves the button off.
        PadHidingHour = Config.Bind("Controller", "HidingHourButtonV2", "", "Controller button that waits one hour while hiding, for example JoystickButton5 (RB). Empty = off. Y and X are taken by the hiding spot.");
        WakeOnSomeoneNear = Config.Bind("Wake", "SomeoneEntersRoom", true, "While trespassing, wake when someone awake comes into the room you are in.");
        WakeOnHit = Config.Bind("Wake", "AnyDamage", true, "Wake as soon as someone hits you.");
        WakeOnSpotted = Config.Bind("Wake", "Spotted", true, "Wake when someone spots you somewhere you should not be, or starts chasing you.");

        ShowClock = Config.Bind("Display", "ShowClock", true, "While time passes, a small clock at the top of the screen shows the time, and where a skip ends.");
        // Also a V2 key, so it is a separate entry from any TimeLeftEverySeconds; the default 0
        // leaves it off.
        TimeLeftEvery = Config.Bind("Display", "TimeLeftEverySecondsV2", 0f, "While time passes, show how long is left every this many real seconds. 0 = off.");

        WakeOnMurder = Config.Bind("Wake", "Murder", true, "Wake when a murder happens.");
        WakeOnBodyFound = Config.Bind("Wake", "BodyFound", true, "Wake when a body is found.");
        WakeOnNewCase = Config.Bind("Wake", "NewCase", true, "Wake when a new case opens, such as a case added by another mod.");

        PromptAlarmSlot = Config.Bind("Prompts", "AlarmPromptButton", "crouch", "Game button slot for the Skip To Alarm prompt while time passes (game names such as flashlight, crouch, alternative). The prompt shows the real key or controller button. Empty = the alarm menu's own button.");
        PromptHourSlot = Config.Bind("Prompts", "HourPromptButton", "", "Game button slot for the Skip One Hour prompt while time passes. Empty = the alarm menu's own button.");

        // The default JoystickButton1 matches the button that the alarm prompt shows, while
        // PadHour's empty default leaves the hour skip by controller off until a button is set.
        PadAlarm = Config.Bind("Controller", "SkipToAlarmPadButton", "JoystickButton1", "Controller button that skips to the alarm while time passes (JoystickButton1 = B on an Xbox pad, the button the prompt shows). Empty = off.");
        PadHour = Config.Bind("Controller", "SkipHourButton", "", "Controller button that skips one hour while time passes (JoystickButton2 = X on an Xbox pad). Empty = off.");
        ReplaceHoursToggle = Config.Bind("Watch", "SkipToAlarmPrompt", true, "In the pass-time menu (standing, chairs, beds), once time passes the Switch Hours/Minutes prompt becomes Skip To Alarm. While you set the time it stays the game's own hours/minutes switch. Alarm Forward/Back still step the alarm.");
        StandingMenu = Config.Bind("Watch", "StandingMenu", true, "Look at your watch and hold still to get the game's own pass-time menu while standing.");
        StandingMenuDelay = Config.Bind("Watch", "StandingMenuDelay", 1.5f, "Seconds of holding still with the watch raised before the menu opens.");
        ShowWatchHint = Config.Bind("Keys", "ShowWatchHint", true, "Show the pass time keys each time you raise the watch.");

        // Both thresholds are shares from 0 to 1. Example: with HealthBelow 0.5 and a maximum of
        // 100, a hit from 60 to 45 wakes you, while healing from 30 to 40 does not.
        WakeWhenColder = Config.Bind("Wake", "ColdBelow", 0.15f, "Wake when your warmth drops to this or lower (0 = freezing, 1 = warm) and is still dropping, so you do not freeze to death outside. Warming up somewhere warm never wakes you. 0 = off.");
        WakeWhenHurt = Config.Bind("Wake", "HealthBelow", 0.5f, "Wake when your health is dropping and at this share of the maximum or lower. Healing while hurt does not wake you. 0 = off.");

        // Rest.Allowed reads these three: with BlockWhileTrespassing off it returns true at once
        // and never looks at the other two.
        BlockWhileTrespassing = Config.Bind("Rules", "BlockWhileTrespassing", false, "Stricter rule: no waiting or skipping where you are trespassing. A wait you started stops if you end up trespassing (a shop closing around you, for example). Off = wait anywhere, as before.");
        AllowInVents = Config.Bind("Rules", "AllowInVents", true, "With BlockWhileTrespassing on: air vents still count as a safe place to wait.");
        AllowWhileHiding = Config.Bind("Rules", "AllowWhileHiding", true, "With BlockWhileTrespassing on: hiding in a closet or under a bed still counts as a safe place to wait.");

        // Each patch class is patched on its own, so this list decides which hooks exist; patching
        // runs only after every entry is bound, so patched methods that read settings find them
        // set.
        var harmony = new Harmony("alnotra.sod.skiptimeanywhere");
        harmony.PatchAll(typeof(PromptText));
        harmony.PatchAll(typeof(Patches));
        harmony.PatchAll(typeof(CoverUpCall));
        harmony.PatchAll(typeof(StandMenuPatches));
        harmony.PatchAll(typeof(SkipPromptPatches));
        harmony.PatchAll(typeof(SkipButtonPatches));
        // AddComponent attaches the behaviours so Unity calls their Update and OnGUI each frame.
        AddComponent<Keeper>();
        AddComponent<ClockDisplay>();
        L.LogInfo($"Skip Time Anywhere {VER} loaded");
    }
}
