/*
 * Checks the killer's cover-up call during a wait. Each test sets config through Setting, starts a
 * wait with Waiting, drives events with Do, and then reads the logged Lines and the time Rate. The
 * call wakes the player only when it will ring where the player is, and it does so even with the
 * Murder wake off.
 */
using System.Linq;
using Xunit;

public class CoverUpCallTests : Game
{
    [Fact]
    public void KillersCallToYourPhoneWakesEvenWithMurderOff()
    {
        Setting("Murder", "false");
        Waiting();
        Do("coverup here", "wait 0.1");
        Assert.True(Saw("[Message] You stopped waiting: there has been a murder, and your phone is about to ring"));
        Assert.Equal(1f, Rate);
    }

    [Fact]
    public void OnlyACallHereWakesForIt()
    {
        Setting("Murder", "false");
        Waiting();
        // "coverup away" sets the call up elsewhere, and Murder is off, so nothing here may wake.
        Do("murder", "coverup away", "wait 0.1");
        Assert.False(Saw("waking"));
        Setting("Murder", "true");
        Setting("KillerCall", "false");
        Do("coverup here", "wait 0.1");
        Assert.True(Saw("You stopped waiting: there has been a murder"));
        Assert.False(Saw("your phone is about to ring"));
    }

    [Fact]
    public void CallIsLoggedInOrderSayingWhetherYouRested()
    {
        Waiting();
        Do("coverup here", "wait 30", "answer", "hangup");
        // Each line is cut at its tag, so prefixes don't matter. Resting reads True only at
        // set-up, because that stage already ends the wait. With Murder and KillerCall off below,
        // the wait lasts until the ring.
        Assert.Equal(new[]
        {
            "[RESTCALL] the killer's call is set up, it will ring here (resting: True)",
            "[RESTCALL] the killer's call rings (resting: False)",
            "[RESTCALL] the killer's call is answered (resting: False)",
            "[RESTCALL] the killer's call has ended (resting: False)",
        }, Lines.Where(l => l.Contains("[RESTCALL]")).Select(l => l.Substring(l.IndexOf("[RESTCALL]"))));
        Lines.Clear();
        Setting("CoverUpCall", "false");
        Do("coverup away", "wait 30", "answer", "hangup");
        Assert.False(Saw("[RESTCALL]"));
        Setting("CoverUpCall", "true");
        Setting("Murder", "false");
        Setting("KillerCall", "false");
        Waiting();
        Lines.Clear();
        Do("coverup here", "wait 30");
        Assert.True(Saw("[RESTCALL] the killer's call rings (resting: True)"));
        Assert.True(Saw("You stopped waiting: the phone is ringing"));
    }
}
