namespace SoDQuickRest;

public partial class Keeper
{
    // Dangers while resting: being spotted or chased, someone awake coming into the room while
    // trespassing, and a wait of our own that ends up on ground it may not stay on. The states are
    // kept every frame, so only a change while resting wakes, once.
    void DangerCheck()
    {
        try
        {
            var pl = Player.Instance;
            if (pl == null) return;
            bool chased = pl.chasedBy.Count > 0, spotted = chased || pl.seenIllegallyBy.Count > 0;
            int others = 0;
            if (pl.currentRoom != null)
                foreach (var a in pl.currentRoom.currentOccupants)
                {
                    var h = a?.TryCast<Human>();
                    // Only someone else who is awake counts.
                    if (h != null && h.Pointer != pl.Pointer && !h.isAsleep) others++;
                }
            bool newlySpotted = spotted && !wasSpotted, someoneCame = others > othersBefore;
            wasSpotted = spotted;
            othersBefore = others;
            if (!Rest.Resting) return;
            if (newlySpotted && Plugin.WakeOnSpotted.Value)
                Rest.Wake(chased ? "someone is chasing you" : "someone has spotted you");
            else if (someoneCame && pl.isTrespassing && Plugin.WakeOnSomeoneNear.Value)
                Rest.Wake("someone came into the room");
            else if (Rest.Own && !Rest.Allowed(false))
                Rest.Wake("you are trespassing");
        }
        catch { }
    }
}
