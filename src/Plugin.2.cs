using System;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Unity.IL2CPP;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace SoDQuickRest
{
    [BepInPlugin("alnotra.sod.skiptimeanywhere", "Skip Time Anywhere", VER)]
    public sealed class Plugin : BasePlugin
    {
        public const string VER = "1.0.0";
        internal static ManualLogSource L;

        internal static ConfigEntry<float> Speed, SkipSpeed;
        internal static ConfigEntry<bool> BoostGameRest;
        internal static ConfigEntry<string> WatchKey, FullSkipKey, EarlierKey, LaterKey;
        internal static ConfigEntry<bool> WakeOnPhone, WakeOnKnock, WakeOnMurder, WakeOnBodyFound;
        internal static ConfigEntry<float> WakeWhenColder, WakeWhenHurt;
        internal static ConfigEntry<bool> ShowWatchHint;
        internal static ConfigEntry<bool> StandingMenu;
        internal static ConfigEntry<float> StandingMenuDelay;
        internal static ConfigEntry<bool> ReplaceHoursToggle;
        internal static ConfigEntry<string> PadAlarm, PadHour;
        internal static ConfigEntry<string> PromptAlarmSlot, PromptHourSlot;

        public override void Load()
        {
            L = Log;
            Speed = Config.Bind("Speed", "RestSpeed", 80f, "How many times faster than normal the clock runs while you wait or sleep. The game's own speed is 40.");
            SkipSpeed = Config.Bind("Speed", "SkipSpeed", 2000f, "Speed for Ctrl+Shift+Alt+R, the near-instant skip. The world still runs, just very fast, so wake-ups still work.");
            BoostGameRest = Config.Bind("Speed", "BoostGameRest", true, "Also speed up the game's own sleeping and waiting in beds and chairs. Turn off if another mod already changes that.");
            WatchKey = Config.Bind("Keys", "SkipHourKey", "T", "With the watch held up, or while sitting or lying down to pass time: skip one hour. Unity key name, empty = off.");
            FullSkipKey = Config.Bind("Keys", "SkipToWatchTimeKey", "Y", "Skip straight to the time set on the watch. Unity key name, empty = off.");
            EarlierKey = Config.Bind("Keys", "WatchEarlierKey", "Comma", "With the watch held up: set the watch time 15 minutes earlier. Unity key name.");
            LaterKey = Config.Bind("Keys", "WatchLaterKey", "Period", "With the watch held up: set the watch time 15 minutes later. Unity key name.");
            WakeOnPhone = Config.Bind("Wake", "PhoneRings", true, "Wake when a phone rings where you are.");
            WakeOnKnock = Config.Bind("Wake", "DoorKnock", true, "Wake when someone knocks on a door near you.");
            WakeOnMurder = Config.Bind("Wake", "Murder", true, "Wake when a murder happens.");
            WakeOnBodyFound = Config.Bind("Wake", "BodyFound", true, "Wake when a body is found.");
            PromptAlarmSlot = Config.Bind("Prompts", "AlarmPromptButton", "crouch", "Game button slot for the Skip To Alarm prompt while time passes (game names such as flashlight, crouch, alternative). The prompt shows the real key or controller button. Empty = the alarm menu's own button.");
            PromptHourSlot = Config.Bind("Prompts", "HourPromptButton", "", "Game button slot for the Skip One Hour prompt while time passes. Empty = the alarm menu's own button.");
            PadAlarm = Config.Bind("Controller", "SkipToAlarmPadButton", "JoystickButton1", "Controller button that skips to the alarm while time passes (JoystickButton1 = B on an Xbox pad, the button the prompt shows). Empty = off.");
            PadHour = Config.Bind("Controller", "SkipHourButton", "", "Controller button that skips one hour while time passes (JoystickButton2 = X on an Xbox pad). Empty = off.");
            ReplaceHoursToggle = Config.Bind("Watch", "SkipToAlarmPrompt", true, "In the pass-time menu (standing, chairs, beds), the Switch Hours/Minutes prompt becomes Skip To Alarm. Alarm Forward/Back still step the alarm.");
            StandingMenu = Config.Bind("Watch", "StandingMenu", true, "Look at your watch and hold still to get the game's own pass-time menu while standing.");
            StandingMenuDelay = Config.Bind("Watch", "StandingMenuDelay", 1.5f, "Seconds of holding still with the watch raised before the menu opens.");
            ShowWatchHint = Config.Bind("Keys", "ShowWatchHint", true, "Show the pass time keys each time you raise the watch.");
            WakeWhenColder = Config.Bind<float>("Wake", "ColdBelow", 0.15f, "Wake when your warmth drops to this or lower (0 = freezing, 1 = warm) and is still dropping, so you do not freeze to death outside. Warming up somewhere warm never wakes you. 0 = off.");
            WakeWhenHurt = Config.Bind<float>("Wake", "HealthBelow", 0.5f, "Wake when your health drops to this share of the maximum or lower. 0 = off.");

            var h = new Harmony("alnotra.sod.skiptimeanywhere");
            h.PatchAll(typeof(PromptText));
            h.PatchAll(typeof(Patches));
            h.PatchAll(typeof(StandMenuPatches));
            h.PatchAll(typeof(SkipPromptPatches));   // the pass time menu's hours prompt reads Skip To Alarm
            h.PatchAll(typeof(SkipButtonPatches));   // R and the controller button skip while time passes
            AddComponent<Keeper>();
            L.LogInfo($"Skip Time Anywhere {VER} loaded");
        }
    }

    // One skip or wait at a time, from anywhere.
    internal static class Rest
    {
        internal static Interactable Spot;
        internal static bool Own;            // we set the game's fastest time speed ourselves
        internal static float HoursLeft;     // left to pass, for repeated presses
        internal static float OwnSpeed;      // RestSpeed or SkipSpeed while we run
        internal static float LastClock = -1f; // decimal clock at the previous frame

        internal static bool GameResting
        {
            get
            {
                try
                {
                    return Player.Instance != null
                        && Player.Instance.spendingTimeMode
                        && SessionData.Instance.currentTimeSpeed == SessionData.TimeSpeed.fastest;
                }
                catch { return false; }
            }
        }
        internal static bool Resting => Own || GameResting;

        internal static float Clock => SessionData.Instance.decimalClock;

        // Starts the clock at the fastest speed, or adds an hour to a wait already running; never more
        // than 24 hours are left to pass.
        internal static void StartOrExtend(bool skip)
        {
            if (!Own)
            {
                Own = true;
                HoursLeft = 0f;
                LastClock = Clock;
                try { SessionData.Instance.SetTimeSpeed(SessionData.TimeSpeed.fastest); } catch { }
            }
            HoursLeft = Math.Min(HoursLeft + 1f, 24f);
            OwnSpeed = skip ? Plugin.SkipSpeed.Value : Plugin.Speed.Value;
            Note((skip ? "Skipping" : "Waiting") + " until " + Fmt(Clock + HoursLeft) + ". Press again for another hour, Esc or move to stop.");
        }

        // Hours from now until the alarm, or -1 without one.
        internal static float AlarmHoursAhead()
        {
            try
            {
                var a = Player.Instance.alarm;
                var c = Clock;
                if (a <= 0f) return -1f;
                var ahead = a % 24f - c;
                if (ahead < 0f) ahead += 24f;
                return ahead;
            }
            catch { return -1f; }
        }

        // One jump of a known number of hours.
        internal static void Skip(float hours, string what)
        {
            if (!Own)
            {
                Own = true;
                LastClock = Clock;
                try { SessionData.Instance.SetTimeSpeed(SessionData.TimeSpeed.fastest); } catch { }
                HoursLeft = 0f;
            }
            HoursLeft = Math.Min(HoursLeft + hours, 24f);
            OwnSpeed = Plugin.SkipSpeed.Value;
            Plugin.L.LogInfo($"[REST] skip {hours:0.00} h ({what}), until {Fmt(Clock + HoursLeft)}");
            Note("Skipping to " + Fmt(Clock + HoursLeft) + ".");
        }

        // Our own wait ending.
        internal static void StopOwn(string why)
        {
            if (!Own) return;
            Own = false;
            try { SessionData.Instance.SetTimeSpeed(SessionData.TimeSpeed.normal); } catch { }
            if (why.Length > 0) Note(why);
        }

        // Anything that ends a rest ends all of them, ours and the game's.
        internal static void Wake(string why)
        {
            if (!Resting) return;
            Plugin.L.LogInfo($"[REST] waking: {why}");
            bool wasOwn = Own;
            if (wasOwn) StopOwn("");
            try
            {
                if (Spot != null && Player.Instance.spendingTimeMode == true)
                    ActionController.Instance.CancelPassTime(Spot, Spot.node, Player.Instance);
                if (SessionData.Instance.currentTimeSpeed != SessionData.TimeSpeed.normal)
                    SessionData.Instance.SetTimeSpeed(SessionData.TimeSpeed.normal);
            }
            catch (Exception ex) { Plugin.L.LogWarning($"[REST] wake failed: {ex.Message}"); }
            if (StandMenu.Active) StandMenu.Close();
            Note((wasOwn ? "You stopped waiting: " : "You woke up: ") + why);
        }

        internal static string Fmt(float h)
        {
            h %= 24f;
            int hh = (int)h;
            int mm = (int)((h - hh) * 60f);
            return $"{hh:00}:{mm:00}";
        }

        // Ignores presses closer than 0.3 seconds apart.
        private static float lastSkipPress = -1f;
        internal static bool Debounce()
        {
            if (Time.unscaledTime - lastSkipPress < 0.3f) return false;
            lastSkipPress = Time.unscaledTime;
            return true;
        }

        internal static void Note(string msg)
        {
            try
            {
                InterfaceController.Instance.NewGameMessage(InterfaceController.GameMessageType.notification, 0, msg,
                    InterfaceControls.Icon.time, null, false, default(Color), -1, 0f, null,
                    GameMessageController.PingOnComplete.none, null, null, null);
            }
            catch { }
        }
    }

    // Keep our speed asserted, and rest until a wake-up condition hits.
    [HarmonyPatch]
    internal static class Patches
    {
        // Keep the interactable for the game's own cancel.
        [HarmonyPatch(typeof(ActionController), nameof(ActionController.PassTime))]
        [HarmonyPrefix]
        private static void PassTime(Interactable what) => Rest.Spot = what;

        // Whenever the game sets its time speed, ours is put back on top.
        [HarmonyPatch(typeof(SessionData), nameof(SessionData.SetTimeSpeed))]
        [HarmonyPostfix]
        private static void SpeedSet() => Keeper.Apply();

        [HarmonyPatch(typeof(TelephoneController), nameof(TelephoneController.AddActiveCall))]
        [HarmonyPostfix]
        private static void Call(TelephoneController.PhoneCall newCall)
        {
            if (!Plugin.WakeOnPhone.Value || !Rest.Resting) return;
            try
            {
                var mine = Player.Instance.currentGameLocation;
                if (newCall?.toNS != null && mine != null && newCall.toNS.location == mine) Rest.Wake("the phone is ringing");
            }
            catch { }
        }

        [HarmonyPatch(typeof(NewDoor), nameof(NewDoor.OnKnock))]
        [HarmonyPostfix]
        private static void Knock(NewDoor __instance)
        {
            if (!Plugin.WakeOnKnock.Value || !Rest.Resting) return;
            try
            {
                // Only doors within 15 metres wake you.
                if (Vector3.Distance(__instance.transform.position, Player.Instance.transform.position) < 15f)
                    Rest.Wake("someone is knocking");
            }
            catch { }
        }

        [HarmonyPatch(typeof(MurderController), nameof(MurderController.OnVictimKilled))]
        [HarmonyPostfix]
        private static void Killed() { if (Plugin.WakeOnMurder.Value) Rest.Wake("there has been a murder"); }

        [HarmonyPatch(typeof(MurderController), nameof(MurderController.OnVictimDiscovery))]
        [HarmonyPostfix]
        private static void Found() { if (Plugin.WakeOnBodyFound.Value) Rest.Wake("a body has been found"); }
    }

    public class Keeper : MonoBehaviour
    {
        private static KeyCode? hourKey, fullKey, earlier, later;
        private static KeyCode? padAlarm, padHour;
        private static bool wasRunning, watchShown;
        private float nextBody; private float lastHeat = -1f, lowestHeat = 2f;

        public Keeper(IntPtr ptr) : base(ptr) { }

        internal static void Apply()
        {
            try
            {
                var want = Rest.Own ? Rest.OwnSpeed
                    : Plugin.BoostGameRest.Value && Rest.GameResting ? Plugin.Speed.Value : 0f;
                if (want > 0 && SessionData.Instance.currentTimeMultiplier < want)
                    SessionData.Instance.currentTimeMultiplier = want;
            }
            catch { }
        }

        private static string Or(string text, string pad) => string.IsNullOrWhiteSpace(pad) ? text : text + " or " + PadName(pad);

        private static string PadName(string key) => key switch
        {
            "JoystickButton0" => "A", "JoystickButton1" => "B", "JoystickButton2" => "X",
            "JoystickButton3" => "Y", "JoystickButton4" => "LB", "JoystickButton5" => "RB",
            "JoystickButton6" => "Back", "JoystickButton7" => "Start", "JoystickButton8" => "left stick",
            "JoystickButton9" => "right stick", _ => key
        };

        private static bool KeyDown(ref KeyCode? cache, ConfigEntry<string> entry)
        {
            if (cache == null)
            {
                string k = entry.Value?.Trim() ?? "";
                cache = k.Length > 0 && Enum.TryParse(k, true, out KeyCode kc) ? kc : KeyCode.None;
            }
            return cache != KeyCode.None && Input.GetKeyDown(cache.Value);
        }

        private static string Pretty(string key) => key switch { "Comma" => ",", "Period" => ".", _ => key };

        // True while the item in hand is the watch.
        private static bool HoldingWatch()
        {
            try { return (FirstPersonItemController.Instance?.currentItem?.name ?? "").IndexOf("watch", StringComparison.OrdinalIgnoreCase) >= 0; }
            catch { return false; }
        }

        private void Update()
        {
            bool ctrl = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
            bool shift = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
            bool alt = Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt);
            try
            {
                bool watch = HoldingWatch();
                StandMenu.Tick(watch);
                if (watch && !watchShown && Plugin.ShowWatchHint.Value) Rest.Note("Hold still to pass time.");
                watchShown = watch;
                // Passing time on a chair or bed, or setting the alarm, counts like holding the watch up.
                bool dw = false;
                try { dw = Player.Instance != null && (Player.Instance.spendingTimeMode || Player.Instance.setAlarmMode); }
                catch { }
                if (watch && !ctrl && (KeyDown(ref earlier, Plugin.EarlierKey) || KeyDown(ref later, Plugin.LaterKey)))
                {
                    var p = Player.Instance;
                    bool fwd = Input.GetKeyDown(later.GetValueOrDefault());
                    // Stepping the standing watch has to enter the alarm setting mode itself.
                    if (!p.setAlarmMode)
                    {
                        p.SetSettingAlarmMode(true);
                        if (Rest.AlarmHoursAhead() < 0.25f) p.alarm = Rest.Clock;
                    }
                    p.AddToAlarmTime(fwd ? 0.25f : -0.25f);
                    Plugin.L.LogInfo($"[REST] watch set to {p.alarm:0.00} (setAlarmMode={p.setAlarmMode})");
                    Rest.Note($"Watch set to {Rest.Fmt(p.alarm)}. {Plugin.FullSkipKey.Value} to skip there, {Plugin.WatchKey.Value} for one hour.");
                }
                if ((watch || dw) && !ctrl && KeyDown(ref hourKey, Plugin.WatchKey))
                {
                    Rest.LastClock = Rest.Clock;
                    Rest.Skip(1f, "one hour");
                }
                if ((watch || dw) && !ctrl && KeyDown(ref fullKey, Plugin.FullSkipKey))
                {
                    float until = Rest.AlarmHoursAhead();
                    if (until <= 0.01f) Rest.Note("Set a time on the watch first.");
                    else { Rest.LastClock = Rest.Clock; Rest.Skip(until, "the watch time"); }
                }

                bool pass = false;
                try { pass = Player.Instance != null && Player.Instance.spendingTimeMode && !Player.Instance.setAlarmMode; }
                catch { }
                if (pass && !wasRunning && Plugin.ShowWatchHint.Value)
                    Rest.Note(Or("Skip to alarm: R", Plugin.PadAlarm.Value) + ". " + Or("One hour: " + Plugin.WatchKey.Value, Plugin.PadHour.Value) + ".");
                wasRunning = pass;

                // An assigned controller button skips one hour while time passes.
                if (pass && KeyDown(ref padHour, Plugin.PadHour) && Rest.Debounce())
                {
                    Rest.LastClock = Rest.Clock;
                    Rest.Skip(1f, "one hour");
                }

                // R, or the controller button, skips to the alarm while the pass time menu is open.
                if (!ctrl && Plugin.ReplaceHoursToggle.Value)
                {
                    if (Input.GetKeyDown(KeyCode.R) || (pass && KeyDown(ref padAlarm, Plugin.PadAlarm)))
                    {
                        if (Rest.Debounce())
                        {
                            if (pass)
                            {
                                // The pass time menu is open, so R means what its own prompt shows: the time
                                // on the watch.
                                float hit = Rest.AlarmHoursAhead();
                                Plugin.L.LogInfo($"[REST] Skip To Alarm pressed while resting, {hit:0.00} h ahead");
                                if (hit <= 0.01f) Rest.Note("Set the alarm on your watch first.");
                                else { Rest.LastClock = Rest.Clock; Rest.Skip(hit, "the alarm"); }
                            }
                        }
                    }
                }

                if (ctrl && shift && Input.GetKeyDown(KeyCode.R) && SessionData.Instance != null && Player.Instance != null)
                {
                    // Ctrl+Shift+R waits, with Alt it skips; each press adds another hour.
                    if (!Rest.Own) Rest.LastClock = Rest.Clock;
                    Rest.StartOrExtend(alt);
                }

                if (Rest.Own)  // Esc or moving stops our wait.
                {
                    if (Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.W) || Input.GetKeyDown(KeyCode.A) || Input.GetKeyDown(KeyCode.S) || Input.GetKeyDown(KeyCode.D))
                        Rest.StopOwn("You stopped waiting.");
                    else
                    {
                        float now = Rest.Clock;
                        Rest.HoursLeft -= now >= Rest.LastClock ? now - Rest.LastClock : now + 24f - Rest.LastClock;
                        Rest.LastClock = now;
                        if (Rest.HoursLeft <= 0f) Rest.StopOwn("Done waiting.");
                        else if (SessionData.Instance.currentTimeSpeed != SessionData.TimeSpeed.fastest)
                            SessionData.Instance.SetTimeSpeed(SessionData.TimeSpeed.fastest);
                    }
                }
            }
            catch { }

            BodyCheck();

            Apply();
        }

        private void BodyCheck()
        {
            if (!Rest.Resting)
            {
                if (lowestHeat < 2f)
                {
                    Plugin.L.LogInfo($"[REST] rest over: lowest warmth {lowestHeat:0.00} (wakes at {Plugin.WakeWhenColder.Value:0.00} while dropping)");
                }
                lowestHeat = 2f; lastHeat = -1f;
                return;
            }
            if (Time.unscaledTime < nextBody) return;
            nextBody = Time.unscaledTime + 0.25f;
            try
            {
                var p = Player.Instance;
                float h = p.heat;
                // Only falling warmth wakes you; staying the same or rising does not.
                bool dropping = lastHeat >= 0f && h < lastHeat - 0.0001f;
                lastHeat = h;
                if (h < lowestHeat) lowestHeat = h;
                if (Plugin.WakeWhenColder.Value > 0f && h <= Plugin.WakeWhenColder.Value && dropping) Rest.Wake("you are getting cold");
                else if (Plugin.WakeWhenHurt.Value > 0f && p.maximumHealth > 0f && p.currentHealth / p.maximumHealth <= Plugin.WakeWhenHurt.Value) Rest.Wake("you are hurt");
            }
            catch { }
        }
    }
}
