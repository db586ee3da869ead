/*
 * Checks which danger signals end a wait: being spotted, being chased, someone entering the room
 * while trespassing, and trespassing itself when BlockWhileTrespassing is on. Each cause wakes
 * once. States that are not danger leave the rate above 1: a sleeping housemate, hiding or vent
 * use, and causes whose switches are off.
 */
using Xunit;

public class DangerTests : Game
{
    [Fact]
    public void SpottedEnteringOrTrespassingWakesOnce()
    {
        Waiting();
        Do("spotted", "wait 0.5");
        Assert.True(Saw("[Message] You stopped waiting: someone has spotted you"));
        // Clearing seenIllegallyBy removes the spotter, so the next wake can only come from the
        // chase.
        Player.Instance.seenIllegallyBy.Clear();
        Waiting();
        Player.Instance.chasedBy.Add(World.Stranger);
        Do("wait 0.5");
        Assert.True(Saw("[Message] You stopped waiting: someone is chasing you"));
        Waiting();
        Do("wait 0.5");
        // A third wait with the chase still going adds no waking line, so a cause that already
        // woke does not wake again.
        Assert.Equal(2, Count("waking"));
        Do("set player.isTrespassing true", "enter", "wait 0.5");
        Assert.True(Saw("[Message] You stopped waiting: someone came into the room"));
        Do("set player.isTrespassing false");
        Setting("BlockWhileTrespassing", "true");
        Waiting();
        Do("set player.isTrespassing true", "wait 0.5");
        Assert.True(Saw("[Message] You stopped waiting: you are trespassing"));
        Assert.Equal(1f, Rate);
    }

    [Fact]
    public void WhatIsNoDangerDoesNotWake()
    {
        Waiting();
        Do("enter", "wait 0.5");
        World.Housemate.isAsleep = true;
        Player.Instance.currentRoom.currentOccupants.Add(World.Housemate);
        Do("set player.isTrespassing true", "wait 0.5");
        Player.Instance.currentRoom.currentOccupants.Add(World.Housemate);
        Do("wait 0.5");
        Setting("BlockWhileTrespassing", "true");
        Do("set player.inAirVent true", "wait 0.5", "set player.inAirVent false", "set player.isHiding true", "wait 0.5");
        Setting("SomeoneEntersRoom", "false");
        Setting("Spotted", "false");
        Do("enter", "spotted", "wait 0.5");
        Assert.False(Saw("waking"));
        Setting("BlockWhileTrespassing", "false");
        Do("set player.isHiding false", "wait 0.5");
        Assert.False(Saw("waking"));
        Assert.True(Rate > 1f);
    }
}
