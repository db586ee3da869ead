/*
 * Checks the keyboard wait and skip, the watch keys and the settings file. Each Ctrl+Shift+R press
 * adds an hour to a wait that runs at the rest speed and eases off near its end; with Alt added it
 * skips at the faster skip speed. A wait stops on Esc or movement, counts across midnight and
 * reports the time left. It is blocked while trespassing only when that rule is on. Loading binds
 * every setting, writes it to the config file and installs the Harmony patches, and edits to that
 * file take effect during play.
 */
using System.IO;
using System.Linq;
using HarmonyLib;
using Xunit;

public class WaitTests : Game
{
    [Fact]
    public void LoadBindsAndWritesEverySettingAndPatches()
    {
        Assert.Contains("[Info   :Skip Time Anywhere] Skip Time Anywhere 1.2.14 loaded", LoadLines);
        // Counts the lines of the form "Name = value", one for each bound setting.
        Assert.Equal(36, File.ReadAllLines(ConfigPath).Count(l => System.Text.RegularExpressions.Regex.IsMatch(l, @"^\w+ = ")));
        Assert.Contains("Wake when a phone rings where you are.", File.ReadAllText(ConfigPath));
        // Builds "Type.Method" names for every method Harmony has patched, so the six targets can
        // be checked by name.
        var patched = Harmony.GetAllPatchedMethods().Select(m => m.DeclaringType.Name + "." + m.Name).ToList();
        Assert.Equal(6, new[] { "SessionData.SetTimeSpeed", "TelephoneController.CreateNewCall", "Interactable.GetActionText",
            "PlayerUnstuck.UnstuckTeleportPlayer", "Interactable.UpdateCurrentActions", "Interactable.OnInteraction" }.Count(patched.Contains));
    }

    [Fact]
    public void CtrlShiftRWaitsAnHourEasingThenStops()
    {
        // Three presses from 08:00 queue a wait until 11:00.
        Do("press LeftControl LeftShift R", "press LeftControl LeftShift R", "press LeftControl LeftShift R", "wait 1");
        Assert.True(Saw("Waiting until 11:00"));
        Assert.Equal(80f, Rate);
        Do("wait 60");
        // A minute in, the rate has eased below 80 but has not yet dropped to normal.
        Assert.InRange(Rate, 20f, 79f);
        Do("wait 300");
        // After 300 more seconds the wait has ended at 11:00 and the game is back at normal speed.
        Assert.InRange(Clock, 11f, 11.1f);
        Assert.Equal(SessionData.TimeSpeed.Normal, SessionData.Instance.currentTimeSpeed);
    }

    [Fact]
    public void AltSkipsAtSkipSpeedAndPressesStopAtADay()
    {
        for (int i = 0; i < 3; i++) Do("press LeftControl LeftShift LeftAlt R");
        Do("wait 0.1");
        Assert.Equal(1000f, Rate);
        // From 08:00, 28 presses would reach 12:00 the next day, so a target of 08 or 09 o'clock
        // shows that presses stop adding at about a day.
        for (int i = 0; i < 25; i++) Do("press LeftControl LeftShift LeftAlt R");
        Assert.Matches("Skipping until 0[89]:", Lines.Last(l => l.Contains("Skipping until")));
    }

    [Fact]
    public void WaitCountsDownAcrossMidnight()
    {
        // From 23:30 a one-hour wait ends at 00:30, so the countdown must wrap past midnight.
        Do("set session.decimalClock 23.5", "press LeftControl LeftShift R", "wait 400");
        Assert.InRange(Clock, 0.5f, 0.6f);
        Assert.Equal(1f, Rate);
    }

    [Fact]
    public void EscOrMovingStopsTheWait()
    {
        Do("press LeftControl LeftShift R", "wait 1", "press Escape");
        Assert.True(Saw("[Message] You stopped waiting."));
        Assert.Equal(1f, Rate);
        Do("press LeftControl LeftShift R", "wait 1", "press W", "wait 1");
        Assert.Equal(2, Count("You stopped waiting."));
        Assert.Equal(1f, Rate);
    }

    [Fact]
    public void WatchKeysStepTheWatchAndSkip()
    {
        // Each Period adds 15 minutes and Comma takes 15 away: 08:00 plus 45 minus 15 gives 08:30.
        Do("hold watch", "press Period", "press Period", "press Period", "press Comma");
        Assert.True(Saw("[Message] Hold still to pass time."));
        Assert.True(Saw("[Message] Watch set to 08:30. Y to skip there, T for one hour."));
        Assert.True(Player.Instance.setAlarmMode);
        // "hold nothing" lowers the watch, and the skip started with Y still runs to 08:30.
        Do("press Y", "hold nothing", "wait 30");
        Assert.True(Saw("Skipping to 08:30."));
        Assert.InRange(Clock, 8.5f, 8.52f);
        // T from 08:30 adds one hour, which lands near 09:30.
        Do("hold watch", "press T", "hold nothing", "wait 60");
        Assert.InRange(Clock, 9.5f, 9.53f);
    }

    [Fact]
    public void YWithNoWatchTimeSaysSo()
    {
        Do("hold watch", "press Y");
        Assert.True(Saw("[Message] Set a time on the watch first."));
        Assert.False(Saw("Skipping"));
    }

    [Fact]
    public void SecondSkipPressWithinDebounceIsIgnored()
    {
        Setting("StandingMenu", "false");
        // With the alarm at 10 and the clock at 08:00, R is 2.00 h ahead. Two presses in one
        // instant log one skip, and after 0.3 s a press counts again.
        Do("set player.spendingTimeMode true", "set player.alarm 10", "press R", "press R");
        Assert.Equal(1, Count("Skip To Alarm pressed while resting, 2.00 h ahead"));
        Do("wait 0.3", "press R");
        Assert.Equal(2, Count("Skip To Alarm pressed"));
    }

    [Fact]
    public void HidingWaitsAnHourAndSaysHow()
    {
        // While hiding, T waits one hour, and JoystickButton5, the RB of the message, does the
        // same.
        Do("set player.isHiding true", "wait 0.1", "press T", "wait 60");
        Assert.True(Saw("[Message] Hiding: T or RB waits an hour. Raise your watch, set it with , and ., then Y to wait until then."));
        Assert.InRange(Clock, 9f, 9.05f);
        Do("press JoystickButton5", "wait 60");
        Assert.InRange(Clock, 10f, 10.05f);
    }

    [Fact]
    public void TrespassRuleBlocksButVentsPass()
    {
        Setting("BlockWhileTrespassing", "true");
        Do("set player.isTrespassing true", "press LeftControl LeftShift R", "wait 1");
        Assert.True(Saw("[Message] You cannot pass time here: you are trespassing. air vents and hiding spots are fine."));
        Assert.Equal(1f, Rate);
        // Inside an air vent the trespass rule no longer blocks, and the wait starts.
        Do("set player.inAirVent true", "press LeftControl LeftShift R", "wait 1");
        Assert.True(Saw("Waiting until 09:00"));
    }

    [Fact]
    public void TimeLeftIsSaidEverySoManySeconds()
    {
        Setting("TimeLeftEverySecondsV2", "5");
        // Two hours are queued, and over 11 seconds with a 5-second interval the time left is said
        // three times.
        Do("press LeftControl LeftShift R", "press LeftControl LeftShift R", "wait 11");
        Assert.Equal(3, Lines.Count(l => l.EndsWith(" to go")));
        Assert.True(Saw("[Message] 1:53 to go"));
    }

    [Fact]
    public void ClockIsDrawnWhileWaiting()
    {
        Do("press LeftControl LeftShift R", "wait 0.1");
        Assert.True(Saw("[Screen] 08:00   until 09:00"));
        Setting("ShowClock", "false");
        Lines.Clear();
        Do("wait 5");
        Assert.False(Saw("[Screen]"));
    }

    [Fact]
    public void EditedSettingsFileTakesEffectWhilePlaying()
    {
        // With reload false the file is only edited, so the change must be noticed during play,
        // which the 2.5 s wait allows.
        Setting("RestSpeed", "50", reload: false);
        Do("wait 2.5");
        Assert.True(Saw("[Info   :Skip Time Anywhere] [CONFIG] settings changed while playing: Speed/RestSpeed"));
        Do("press LeftControl LeftShift R", "press LeftControl LeftShift R", "press LeftControl LeftShift R", "wait 0.1");
        Assert.Equal(50f, Rate);
        // Keys and prompt buttons already in use follow an edit too.
        Do("press Escape", "sit", "press PageUp", "press Mouse0", "wait 1", "press T", "press Escape", "press Space", "wait 1");
        Setting("SkipHourKey", "G", reload: false);
        Setting("AlarmPromptButton", "flashlight", reload: false);
        Do("wait 2.5", "sit", "press PageUp", "press Mouse0", "wait 1");
        Lines.Clear();
        // The hour key has moved to G, so T no longer skips, and the alarm prompt now shows on the
        // flashlight key F.
        Do("prompts", "press T");
        Assert.True(Saw("[Prompt] F: Skip To Alarm"));
        Assert.False(Saw("(one hour)"));
        Do("press G");
        Assert.True(Saw("[REST] skip 1.00 h (one hour)"));
    }
}
