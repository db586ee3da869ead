/*
 * Checks the watch menu and the on-screen prompts around resting. Holding the watch still for long
 * enough opens the game's own alarm menu where the player stands. Moving or getting up closes it,
 * but not in its first second. While time passes, the prompt buttons read as skips and carry them
 * out. The helpers chain: OpenStandingMenu opens the menu, then Passing sets the alarm and starts
 * the rest.
 */
using UnityEngine;
using Xunit;

public class PromptTests : Game
{
    /// <summary>
    /// "wait 2" covers the stillness delay; MenuWaitsForStillnessAndTheDelay shows that one second
    /// is too short.
    /// </summary>
    static void OpenStandingMenu() => Do("hold watch", "wait 2");
    static bool MenuOpen => InteractionController.Instance.lockedInInteraction?.GetName() == "Watch";
    /// <summary>
    /// PageUp steps the alarm forward and Mouse0 confirms it, which starts time passing.
    /// </summary>
    static void Passing() => Do("press PageUp", "press Mouse0", "wait 1");

    [Fact]
    public void StandingStillWithTheWatchOpensTheGamesMenuAtYourFeet()
    {
        var at = Player.Instance.transform.position;
        OpenStandingMenu();
        Assert.True(MenuOpen);
        Assert.True(Player.Instance.setAlarmMode);
        Assert.Equal(at, Player.Instance.transform.position);
        Assert.True(Saw("[Message] Set the time: scroll, or , and . for 15 minutes. Click to wait until then, R to skip there."));
        Passing();
        // Holding W for 200 frames while time passes must not move the player from where the menu
        // opened.
        for (int i = 0; i < 200; i++) Engine.Frame(KeyCode.W);
        Assert.Equal(at, Player.Instance.transform.position);
    }

    [Fact]
    public void MenuWaitsForStillnessAndTheDelay()
    {
        Do("hold watch", "wait 1");
        Assert.False(MenuOpen);
        // Each press restarts the stillness timer, so the menu stays shut although four seconds
        // pass; it opens 1.6 seconds after the last press.
        for (int i = 0; i < 8; i++) Do("press W", "wait 0.5");
        Assert.False(MenuOpen);
        Do("wait 1.1");
        Assert.True(MenuOpen);
    }

    [Fact]
    public void MovingOrGettingUpClosesTheMenuButNotInItsFirstSecond()
    {
        OpenStandingMenu();
        // A move in the menu's first second is ignored; the same key a second later closes the
        // menu with a message.
        Do("press W");
        Assert.True(MenuOpen);
        Do("wait 1", "press W");
        Assert.False(MenuOpen);
        Assert.True(Saw("[Message] You stopped waiting: you moved."));
        Do("wait 3");
        Assert.True(MenuOpen);
        Do("press Space");
        Assert.False(MenuOpen);
        Assert.True(Saw("[Message] You stopped waiting: you got up."));
    }

    [Fact]
    public void PromptsReadSkipOnTheirButtonsWhileTimePasses()
    {
        Do("sit");
        Passing();
        Lines.Clear();
        Do("prompts");
        Assert.Contains("[Prompt] C/JoystickButton1: Skip To Alarm", Lines);
        Assert.Contains("[Prompt] R: Skip To Alarm", Lines);
        Assert.Contains("[Prompt] PageUp: Skip One Hour", Lines);
        // The two presses give one skip, because the second falls within the skip debounce. The
        // skip covers the 0.98 h left until the alarm, so the clock lands just after 9:00.
        Do("press C", "press C", "wait 60");
        Assert.Equal(1, Count("[REST] skip 0.98 h (the alarm)"));
        Assert.True(ActionController.Instance.alarmStepsHours);
        Assert.InRange(Clock, 9f, 9.02f);
        Lines.Clear();
        Do("press Mouse0", "prompts");
        Assert.Contains("[Prompt] R: Switch Hours/Minutes", Lines);
        Assert.Contains("[Prompt] PageUp: Alarm Forward", Lines);
        // Once Mouse0 ends the rest, the same buttons go back to their alarm-setting labels and no
        // prompt reads Skip.
        Assert.False(Saw("Skip"));
    }

    [Fact]
    public void ButtonsSkipWhileTimePasses()
    {
        OpenStandingMenu();
        Passing();
        Do("press R", "wait 0.1", "press R", "wait 60");
        Assert.Equal(1, Count("[REST] skip"));
        Assert.InRange(Clock, 9f, 9.02f);
        // Two PageUp presses put the alarm two hours ahead, so the one-hour skip leaves time
        // passing. A second one-hour skip then reaches the alarm, and the rest ends.
        Do("sit", "press PageUp", "press PageUp", "press Mouse0", "wait 1", "press JoystickButton2", "wait 60");
        Assert.True(Saw("[REST] skip 1.00 h (one hour)"));
        Do("press PageUp", "wait 60");
        Assert.Equal(2, Count("[REST] skip 1.00 h (one hour)"));
        Assert.False(Player.Instance.spendingTimeMode);
    }

    [Fact]
    public void SkipToAlarmWithNoAlarmSaysSo()
    {
        Do("sit", "press PageUp", "press Mouse0", "wait 1", "set player.alarm 0", "press JoystickButton1");
        Assert.True(Saw("[Message] Set the alarm on your watch first."));
        Assert.False(Saw("[REST] skip"));
    }
}
