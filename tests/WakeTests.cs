/*
 * Checks what ends the game's own rest and the keyboard wait. The rest runs at the boosted rest
 * speed until the alarm. Each event in the table wakes both kinds of wait, gives its own reason
 * and drops the rate to 1, while events elsewhere or to others do not. Cold and hurt wake only
 * while the value is falling. A rate lowered by something else is raised back, while fast travel
 * keeps the game's own rate.
 */
using Xunit;

public class WakeTests : Game
{
    [Fact]
    public void GameRestRunsAtRestSpeedUntilTheAlarm()
    {
        Do("sit", "press PageUp", "press Mouse0", "wait 1");
        Assert.Equal(SessionData.TimeSpeed.Instanced, SessionData.Instance.currentTimeSpeed);
        // With BoostGameRest on the rest runs at 80; turning it off later leaves the game's own
        // 40.
        Assert.Equal(80f, Rate);
        Assert.True(Saw("[Message] Skip to alarm: R or B. One hour: T or X."));
        Do("wait 60");
        Assert.False(Player.Instance.spendingTimeMode);
        Assert.InRange(Clock, 9f, 9.05f);
        Setting("BoostGameRest", "false");
        Do("press Mouse0", "press PageUp", "press Mouse0", "wait 1");
        Assert.Equal(40f, Rate);
    }

    /// <summary>
    /// Each pair is a command that raises an event and the reason its wake message must give.
    /// </summary>
    static readonly (string evt, string why)[] events =
    {
        ("phone here", "the phone is ringing"), ("knock 5", "someone is knocking"), ("barge", "someone is breaking the door"),
        ("open stranger", "someone opened the door"), ("murder", "there has been a murder"), ("body", "a body has been found"),
        ("case", "a new case has opened"), ("hit 5", "someone is attacking you"), ("set player.heat 0.1", "you are getting cold"),
        ("set player.currentHealth 40", "you are getting hurt"),
    };

    [Fact]
    public void EachEventWakesFromBothWaits()
    {
        foreach (var (evt, why) in events)
        {
            Do("sit", "press PageUp", "press Mouse0", "wait 1", evt, "wait 0.5");
            Assert.True(Saw("[Message] You woke up: " + why), evt);
            Assert.Equal(1f, Rate);
            // Heat and health are reset and Space gets up, so one event's state cannot wake the
            // next wait.
            Do("set player.heat 1", "set player.currentHealth 100", "press Space", "wait 1");
            Do("press LeftControl LeftShift R", "wait 1", evt, "wait 0.5");
            Assert.True(Saw("[Message] You stopped waiting: " + why), evt);
            Assert.Equal(1f, Rate);
            Do("set player.heat 1", "set player.currentHealth 100", "wait 1");
        }
    }

    [Fact]
    public void EventsThatDoNotConcernThePlayerDoNotWake()
    {
        Setting("Murder", "false");
        // Every event here happens away from the player or to others, and Murder is off, so the
        // wait must keep its raised rate.
        Do("press LeftControl LeftShift R", "wait 1", "knock 20", "phone away", "open resident", "murder");
        World.HomeDoor.Barge(Player.Instance);
        Player.Instance.RecieveDamage(5f, null);
        Do("wait 0.5");
        Assert.False(Saw("waking"));
        Assert.True(Rate > 1f);
    }

    [Fact]
    public void ColdOrHurtWakesOnlyWhileDropping()
    {
        // Heat and health start low but then rise, so nothing wakes; the later drop from 45 to 44
        // does wake.
        Do("set player.heat 0.1", "set player.currentHealth 40", "press LeftControl LeftShift R", "wait 1",
           "set player.heat 0.12", "set player.currentHealth 45", "wait 1");
        Assert.False(Saw("waking"));
        Do("set player.currentHealth 44", "wait 0.5");
        Assert.True(Saw("You stopped waiting: you are getting hurt"));
        // With ColdBelow at 0 no heat value counts as cold, so a fall to 0.05 does not wake.
        Setting("ColdBelow", "0");
        Do("press LeftControl LeftShift R", "wait 1", "set player.heat 0.05", "wait 1");
        Assert.False(Saw("getting cold"));
    }

    [Fact]
    public void LoweredRateIsWonBack()
    {
        Do("sit", "press PageUp", "press Mouse0", "wait 1", "set session.currentTimeMultiplier 30", "wait 0.1");
        // Setting the multiplier to 30 mid-rest is noticed and raised back to 80.
        Assert.True(Saw("[REST] time speed was lowered to x30 by something else, set back to x80"));
        Assert.Equal(80f, Rate);
    }

    [Fact]
    public void FastTravelKeepsTheGamesTopRate()
    {
        // During auto travel the game's x100 is kept, not replaced by the rest speed.
        Do("set player.autoTravelActive true", "wait 0.1");
        Assert.True(Saw("[REST] fast travel: clock speed x100 set back to the game's x100"));
        Assert.Equal(100f, Rate);
    }
}
