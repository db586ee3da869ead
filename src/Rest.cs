/*
 * Holds the state of a mod-driven time skip and the helpers around it. StartOrExtend and Skip
 * switch the game to Instanced speed, add to HoursLeft and choose OwnSpeed. StopOwn and Wake
 * restore Normal speed, and Wake also cancels a game pass-time at Spot. Allowed gates every start,
 * Fmt turns decimal hours into HH:MM, and Note shows a game notification for each change.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SoDQuickRest;

// Shared state for the mod's own time skip and both waiting paths.
internal static class Rest
{
    internal static Interactable Spot;
    internal static bool Own;
    internal static float HoursLeft, OwnSpeed;
    /// <summary>
    /// Full OwnSpeed with two or more hours left, then scaled down in a straight line with a floor
    /// of 20, or of OwnSpeed if that is lower. Example: 80 with 1 h left gives max(20, 40) = 40;
    /// with 0.25 h it gives max(20, 10) = 20.
    /// </summary>
    internal static float EffSpeed => HoursLeft >= 2f ? OwnSpeed : Math.Max(Math.Min(OwnSpeed, 20f), OwnSpeed * Math.Max(HoursLeft, 0f) / 2f);

    // True while the game is passing time with its own machinery: sleeping in a bed, or anywhere this mod did not start the skip.
    internal static bool GameResting
    {
        get
        {
            // Instanced speed with spendingTimeMode on and autoTravelActive off; any error reads
            // as not resting.
            try { return Player.Instance != null && Player.Instance.spendingTimeMode && !Player.Instance.autoTravelActive && SessionData.Instance.currentTimeSpeed == SessionData.TimeSpeed.Instanced; }
            catch { return false; }
        }
    }
    internal static bool Resting => Own || GameResting;
    internal static float Clock => SessionData.Instance.decimalClock;

    internal static void StartOrExtend(bool skip)
    {
        if (!Allowed(true)) return;
        if (!Own)
        {
            Own = true;
            HoursLeft = 0f;
            LastClock = Clock;
            try { SessionData.Instance.SetTimeSpeed(SessionData.TimeSpeed.Instanced); } catch { }
        }
        // Each press adds one hour, capped at 24; the first press starts from zero and records
        // LastClock.
        HoursLeft = Math.Min(HoursLeft + 1f, 24f);
        OwnSpeed = skip ? Plugin.SkipSpeed.Value : Plugin.Speed.Value;
        Note((skip ? "Skipping" : "Waiting") + " until " + Fmt(Clock + HoursLeft) + ". Press again for another hour, Esc or move to stop.");
    }

    // Hours until the next alarm, -1 if none is set.
    internal static float AlarmHoursAhead()
    {
        try
        {
            float target = Player.Instance.alarm;
            float now = Clock;
            // Zero or below means no alarm. Example: alarm 31 at clock 22.5 gives 7 - 22.5 + 24 =
            // 8.5 h. A gap over 23.75 h, an alarm passed in the last 15 minutes, also returns -1.
            if (target <= 0f) return -1f;
            float diff = target % 24f - now;
            if (diff < 0f) diff += 24f;
            return diff > 23.75f ? -1f : diff;
        }
        catch { return -1f; }
    }

    internal static bool Allowed(bool tell)
    {
        if (!Plugin.BlockWhileTrespassing.Value) return true;
        bool trespass, air, hiding;
        try
        {
            Player p = Player.Instance;
            if (p == null) return true;
            trespass = p.isTrespassing;
            air = p.inAirVent;
            hiding = p.isHiding;
        }
        catch { return true; }
        // Passes when not trespassing, or when trespassing inside a vent or a hiding spot that its
        // setting allows; a missing player or a read error also passes.
        if (!trespass || (air && Plugin.AllowInVents.Value) || (hiding && Plugin.AllowWhileHiding.Value)) return true;
        // The block note shows at most once every 3 s, and lastBlockNote starts at -10, so the
        // first block is reported at once.
        if (tell && Time.unscaledTime - lastBlockNote > 3f)
        {
            lastBlockNote = Time.unscaledTime;
            var ways = new List<string>();
            if (Plugin.AllowInVents.Value) ways.Add("air vents");
            if (Plugin.AllowWhileHiding.Value) ways.Add("hiding spots");
            Note("You cannot pass time here: you are trespassing." + (ways.Count > 0 ? " " + string.Join(" and ", ways) + " are fine." : ""));
            Plugin.L.LogInfo("[REST] blocked: trespassing");
        }
        return false;
    }

    internal static void Skip(float hours, string what)
    {
        if (!Allowed(true)) return;
        if (!Own)
        {
            Own = true;
            LastClock = Clock;
            try { SessionData.Instance.SetTimeSpeed(SessionData.TimeSpeed.Instanced); } catch { }
            HoursLeft = 0f;
        }
        // Unlike StartOrExtend, this adds the given hours and always runs at SkipSpeed.
        HoursLeft = Math.Min(HoursLeft + hours, 24f);
        OwnSpeed = Plugin.SkipSpeed.Value;
        Plugin.L.LogInfo($"[REST] skip {hours:0.00} h ({what}), until {Fmt(Clock + HoursLeft)}");
        Note("Skipping to " + Fmt(Clock + HoursLeft) + ".");
    }

    // An empty why shows no message.
    internal static void StopOwn(string why)
    {
        if (!Own) return;
        Own = false;
        try { SessionData.Instance.SetTimeSpeed(SessionData.TimeSpeed.Normal); } catch { }
        if (why.Length > 0) Note(why);
    }

    internal static void Wake(string why)
    {
        if (!Resting) return;
        Plugin.L.LogInfo($"[REST] waking: {why}");
        // own is read before StopOwn clears Own, and StopOwn gets an empty reason, so only the one
        // note below appears.
        bool own = Own;
        if (own) StopOwn("");
        try
        {
            if (Spot != null && Player.Instance.spendingTimeMode)
                ActionController.Instance.CancelPassTime(Spot, Spot.node, Player.Instance);
            // Forces Normal speed even when the game, not this mod, was passing time.
            if (SessionData.Instance.currentTimeSpeed != SessionData.TimeSpeed.Normal)
                SessionData.Instance.SetTimeSpeed(SessionData.TimeSpeed.Normal);
        }
        catch (Exception e) { Plugin.L.LogWarning("[REST] wake failed: " + e.Message); }
        // Closes the standing menu too when it is open.
        if (StandMenu.Active) StandMenu.Close("woke: " + why, false);
        Note((own ? "You stopped waiting: " : "You woke up: ") + why);
    }

    internal static string Fmt(float h)
    {
        h %= 24f;
        // Example: 25.75 wraps to 1.75 and gives 01:45; minutes are truncated, not rounded.
        int hh = (int)h, mm = (int)((h - hh) * 60f);
        return $"{hh:00}:{mm:00}";
    }

    static float lastSkipPress = -1f;
    static float lastBlockNote = -10f;

    // A second press within 0.3 seconds of the last one is ignored.
    internal static bool Debounce()
    {
        // lastSkipPress starts at -1, so the very first press passes.
        if (Time.unscaledTime - lastSkipPress < 0.3f) return false;
        lastSkipPress = Time.unscaledTime;
        return true;
    }

    internal static float LastClock = -1f;

    // Makes a visible message directly.
    internal static void Note(string msg)
    {
        try
        {
            InterfaceController.Instance.NewGameMessage(InterfaceController.GameMessageType.notification, 0, msg, InterfaceControls.Icon.time,
                null, false, default(Color), -1, 0f, null, GameMessageController.PingOnComplete.none, null, null, null);
        }
        catch { }
    }
}
