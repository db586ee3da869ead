using HarmonyLib;
using UnityEngine;

namespace SoDQuickRest;

[HarmonyPatch]
internal static class Patches
{
    // Pass time used: remember what it was used on.
    [HarmonyPatch(typeof(ActionController), nameof(ActionController.PassTime))]
    [HarmonyPrefix]
    static void PassTime(Interactable what)
    {
        Rest.Spot = what;
    }

    // The game set the clock speed, so ours is put back.
    [HarmonyPatch(typeof(SessionData), nameof(SessionData.SetTimeSpeed))]
    [HarmonyPostfix]
    static void SpeedSet()
    {
        // Runs after the game seats its speed, so the wanted rate is laid over it.
        Keeper.Apply();
    }

    // Someone is calling YOUR phone.
    [HarmonyPatch(typeof(TelephoneController), nameof(TelephoneController.AddActiveCall))]
    [HarmonyPostfix]
    static void Call(TelephoneController.PhoneCall newCall)
    {
        if (!Plugin.WakeOnPhone.Value || !Rest.Resting) return;
        try
        {
            // Only calls to the place the player is in count.
            if (newCall?.toNS != null && Here(newCall.toNS.location))
                Rest.Wake("the phone is ringing");
        }
        catch { }
    }

    // Someone is at a door.
    [HarmonyPatch(typeof(NewDoor), nameof(NewDoor.OnKnock))]
    [HarmonyPostfix]
    static void Knock(NewDoor __instance)
    {
        if (!Plugin.WakeOnKnock.Value || !Rest.Resting) return;
        try
        {
            // Only knocks within 15 units of the player.
            if (Vector3.Distance(__instance.transform.position, Player.Instance.transform.position) < 15f)
                Rest.Wake("someone is knocking");
        }
        catch { }
    }

    // Something is attacking you.
    [HarmonyPatch(typeof(Player), nameof(Player.RecieveDamage))]
    [HarmonyPostfix]
    static void Hit(float amount, Actor fromWho)
    {
        if (!Plugin.WakeOnHit.Value || !Rest.Resting || amount <= 0f || fromWho == null) return;
        string who = "";
        // A failed or missing name becomes "someone" in the log.
        try { who = fromWho.TryCast<Human>()?.GetCitizenName() ?? ""; } catch { }
        Plugin.L.LogInfo($"[REST] hit for {amount:0.00} by {(who.Length > 0 ? who : "someone")}");
        Rest.Wake("someone is attacking you");
    }

    internal static bool Here(NewGameLocation loc)
    {
        try
        {
            var mine = Player.Instance?.currentGameLocation;
            // Il2Cpp wrappers are compared by native pointer, as two wrappers of one object need
            // not be the same managed object.
            return loc != null && mine != null && loc.Pointer == mine.Pointer;
        }
        catch { return false; }
    }

    // Your own address (or one you keep rooms in): apartmentsOwned is your own
    // rooms, and hotelGuests lists your guests with the address they are in in addID.
    static bool PrivatePlace(NewAddress a)
    {
        if (a == null) return false;
        try
        {
            var pl = Player.Instance;
            if (pl.home != null && pl.home.Pointer == a.Pointer) return true;
            var owned = pl.apartmentsOwned;
            if (owned != null)
                foreach (var o in owned)
                    if (o != null && o.Pointer == a.Pointer) return true;
            var guests = GameplayController.Instance?.hotelGuests;
            if (guests != null)
                foreach (var g in guests)
                    if (g != null && g.humanID == pl.humanID && g.addID == a.id) return true;
        }
        catch { }
        return false;
    }

    static bool DoorHere(NewDoor d)
    {
        try
        {
            // Door wakes apply only while the player is in a private place.
            if (!PrivatePlace(Player.Instance?.currentGameLocation?.TryCast<NewAddress>())) return false;
            var wall = d.wall;
            if (wall == null) return false;
            // A door sits in a wall with a side in each room; either side being where the player
            // is counts.
            return Here(wall.node?.gameLocation) || Here(wall.otherWall?.node?.gameLocation);
        }
        catch { return false; }
    }

    static bool IsPlayer(Actor a)
    {
        try { return a != null && Player.Instance != null && a.Pointer == Player.Instance.Pointer; }
        catch { return false; }
    }

    // Someone put the door in.
    [HarmonyPatch(typeof(NewDoor), nameof(NewDoor.Barge))]
    [HarmonyPostfix]
    static void Barge(NewDoor __instance, Actor barger)
    {
        if (!Plugin.WakeOnDoorForced.Value || !Rest.Resting) return;
        // The player's own barging never wakes.
        if (IsPlayer(barger)) return;
        if (DoorHere(__instance)) Rest.Wake("someone is breaking the door");
    }

    // The door opened and the person on the other side does not live here.
    [HarmonyPatch(typeof(NewDoor), nameof(NewDoor.OnOpen))]
    [HarmonyPostfix]
    static void Opened(NewDoor __instance, Actor actor)
    {
        if (!Plugin.WakeOnDoorOpened.Value || !Rest.Resting || actor == null || IsPlayer(actor)) return;
        if (!DoorHere(__instance)) return;
        try
        {
            var home = actor.TryCast<Human>()?.home;
            // Someone opening the door into their own home does not wake you.
            if (home != null && Here(home)) return;
        }
        catch { }
        Rest.Wake("someone opened the door");
    }

    // A murder.
    [HarmonyPatch(typeof(MurderController), nameof(MurderController.OnVictimKilled))]
    [HarmonyPostfix]
    static void Killed()
    {
        // With the killer-call wake off but murder wakes on, it falls through to the plain murder
        // wake.
        if (CoverUpCall.CallToYouAtMurder && Plugin.WakeOnKillerCall.Value)
            Rest.Wake("there has been a murder, and your phone is about to ring");
        else if (Plugin.WakeOnMurder.Value)
            Rest.Wake("there has been a murder");
    }

    // A body is found.
    [HarmonyPatch(typeof(MurderController), nameof(MurderController.OnVictimDiscovery))]
    [HarmonyPostfix]
    static void Found()
    {
        if (Plugin.WakeOnBodyFound.Value) Rest.Wake("a body has been found");
    }

    // A new case.
    [HarmonyPatch(typeof(CasePanelController), nameof(CasePanelController.CreateNewCase))]
    [HarmonyPostfix]
    static void NewCase(Case __result)
    {
        if (Plugin.WakeOnNewCase.Value && __result != null)
            Rest.Wake("a new case has opened");
    }
}

public partial class Keeper : MonoBehaviour
{
    float nextBody = 0f;
    bool wasSpotted = false;
    int othersBefore = 0;
    public Keeper(System.IntPtr ptr) : base(ptr) { }

    static bool travelling;
    // When fast travel starts while the clock runs at the top speed, the speed
    // is seated again so the game's own rate applies.
    static void TravelCheck()
    {
        var pl = Player.Instance;
        bool now = pl != null && pl.autoTravelActive;
        // Acts only on the frame travel starts or stops, not for as long as it lasts.
        if (now == travelling) return;
        travelling = now;
        if (!now || Rest.Own || SessionData.Instance.currentTimeSpeed != SessionData.TimeSpeed.Fastest) return;
        float was = SessionData.Instance.currentTimeMultiplier;
        // This call also runs Apply through the SetTimeSpeed postfix.
        SessionData.Instance.SetTimeSpeed(SessionData.TimeSpeed.Fastest);
        Plugin.L.LogInfo($"[REST] fast travel: clock speed x{was:0} set back to the game's x{SessionData.Instance.currentTimeMultiplier:0}");
    }

    // The clock goes back every time it is seated. So it is put back.
    internal static void Apply(bool everyFrame = false)
    {
        try
        {
            // A want of 0 means nothing is forced, since both steps below need it above zero.
            float want = Rest.Own ? Rest.EffSpeed : (Plugin.BoostGameRest.Value && Rest.GameResting ? Plugin.Speed.Value : 0f);
            var ss = SessionData.Instance;
            float cur = ss.currentTimeMultiplier;
            // On a rest of our own the rate is only pulled down when it sits more than 0.5 above
            // the wanted rate; a smaller gap is left alone.
            if (Rest.Own && want > 0f && System.Math.Abs(cur - want) > 0.5f && cur >= want)
            {
                ss.currentTimeMultiplier = want;     // an eased rest does not jump
                return;
            }
            // Outside our own rest the rate is only ever raised here, never lowered.
            if (want > 0f && cur < want)
            {
                // Logged the moment we win it back, so a "sometimes it is not
                // faster" has an answer in the log instead of a guess.
                if (everyFrame && cur != loggedLower)
                {
                    // Logged once per lowered value; loggedLower starts at -1, so the first
                    // lowering is always logged.
                    loggedLower = cur;
                    Plugin.L.LogInfo($"[REST] time speed was lowered to x{cur:0} by something else, set back to x{want:0}");
                }
                ss.currentTimeMultiplier = want;
            }
        }
        catch { }
    }

    static string Or(string text, string pad)
        => string.IsNullOrWhiteSpace(pad) ? text : text + " or " + PadName(pad);

    static string PadName(string key)
    {
        // Pad button names become their labels; any other key passes through unchanged.
        if (key == "JoystickButton0") return "A";
        if (key == "JoystickButton1") return "B";
        if (key == "JoystickButton2") return "X";
        if (key == "JoystickButton3") return "Y";
        if (key == "JoystickButton4") return "LB";
        if (key == "JoystickButton5") return "RB";
        if (key == "JoystickButton6") return "Back";
        if (key == "JoystickButton7") return "Start";
        if (key == "JoystickButton8") return "left stick";
        if (key == "JoystickButton9") return "right stick";
        return key;
    }

    static KeyCode? hourKey, fullKey, earlier, later, padAlarm, padHour, padHide;
    static bool KeyDown(ref KeyCode? cache, BepInEx.Configuration.ConfigEntry<string> entry)
    {
        if (cache == null)
        {
            string text = (entry.Value ?? "").Trim();
            // Parsed once, and again after ForgetKeys. An empty or unknown name becomes
            // KeyCode.None and the key does nothing.
            cache = text.Length > 0 && System.Enum.TryParse(text, true, out KeyCode k) ? k : KeyCode.None;
        }
        return cache != KeyCode.None && Input.GetKeyDown(cache.Value);
    }

    // Settings read again while playing may name other keys and buttons.
    internal static void ForgetKeys()
    {
        hourKey = fullKey = earlier = later = padAlarm = padHour = padHide = null;
        SkipPrompts.ForgetSlots();
    }

    // Comma and Period are shown as the keys themselves.
    internal static string Pretty(string key)
        => key == "Comma" ? "," : key == "Period" ? "." : key;

    static bool wasRunning = false;
    static bool watchShown = false;
    static bool wasHiding = false;

    static bool HoldingWatch()
    {
        try
        {
            string n = FirstPersonItemController.Instance?.currentItem?.name ?? "";
            // Any item whose name holds "watch", in any case, counts.
            return n.IndexOf("watch", System.StringComparison.OrdinalIgnoreCase) >= 0;
        }
        catch { return false; }
    }

    void Update()
    {
        bool ctrl = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
        bool shift = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
        bool alt = Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt);

        // Every frame while resting, so a rate lowered by something else is won back.
        if (Rest.Resting) Apply(true);
        // One failure here is swallowed so BodyCheck, TravelCheck and Apply still run this frame.
        try
        {
            bool holding = HoldingWatch();
            StandMenu.Tick(holding);
            // Said once each time the watch comes up.
            if (holding && !watchShown && Plugin.ShowWatchHint.Value)
                Rest.Note("Hold still to pass time.");
            // Kept each frame so the hint comes only on the frame the watch comes up.
            watchShown = holding;

            bool hiding = false;
            try { hiding = Plugin.WaitWhileHiding.Value && Player.Instance != null && Player.Instance.isHiding; }
            catch { }

            // While hiding, the pad key waits an hour.
            if (hiding && KeyDown(ref padHide, Plugin.PadHidingHour))
                if (Rest.Debounce()) { Rest.LastClock = Rest.Clock; Rest.Skip(1f, "one hour, hiding"); }
            // Said once on the frame hiding starts.
            if (hiding && !wasHiding && Plugin.ShowWatchHint.Value)
                Rest.Note("Hiding: " + Plugin.SkipHourKey.Value
                    + (string.IsNullOrWhiteSpace(Plugin.PadHidingHour.Value) ? "" : " or " + PadName(Plugin.PadHidingHour.Value))
                    + $" waits an hour. Raise your watch, set it with {Pretty(Plugin.EarlierKey.Value)} and {Pretty(Plugin.LaterKey.Value)}, then {Plugin.FullSkipKey.Value} to wait until then.");
            wasHiding = hiding;

            // The game's own time modes: passing time or setting the alarm.
            bool inTimeMode = false;
            try { inTimeMode = Player.Instance != null && (Player.Instance.spendingTimeMode || Player.Instance.setAlarmMode); }
            catch { }

            // Watch in hand or hiding: earlier and later walk the watch 15 minutes
            // a press. The first press seeds the watch from the clock when it is
            // not already set ahead.
            if ((holding || hiding) && !ctrl && (KeyDown(ref earlier, Plugin.EarlierKey) || KeyDown(ref later, Plugin.LaterKey)))
            {
                var pl = Player.Instance;
                // When the earlier key ends the check, later may still be uncached; it then reads
                // as KeyCode.None, so the press counts as earlier.
                bool up = Input.GetKeyDown(later.GetValueOrDefault());
                if (!pl.setAlarmMode)
                {
                    pl.SetSettingAlarmMode(true);
                    // With the alarm less than 15 minutes ahead, it starts from the current clock,
                    // so the first press lands 15 minutes from now.
                    if (Rest.AlarmHoursAhead() < 0.25f) pl.alarm = Rest.Clock;
                }
                // 0.25 hours is 15 minutes a press.
                pl.AddToAlarmTime(up ? 0.25f : -0.25f);
                Plugin.L.LogInfo($"[REST] watch set to {pl.alarm:0.00} (setAlarmMode={pl.setAlarmMode})");
                Rest.Note($"Watch set to {Rest.Fmt(pl.alarm)}. {Plugin.FullSkipKey.Value} to skip there, {Plugin.SkipHourKey.Value} for one hour.");
            }

            // An hour at a time, anywhere the watch is read.
            if ((holding || inTimeMode || hiding) && !ctrl && KeyDown(ref hourKey, Plugin.SkipHourKey))
                { Rest.LastClock = Rest.Clock; Rest.Skip(1f, "one hour"); }
            // Straight to the time set on the watch.
            if ((holding || inTimeMode || hiding) && !ctrl && KeyDown(ref fullKey, Plugin.FullSkipKey))
            {
                float ah = Rest.AlarmHoursAhead();
                // 0.01 hours is 36 seconds; anything less is taken as no time set.
                if (ah <= 0.01f) Rest.Note("Set a time on the watch first.");
                else { Rest.LastClock = Rest.Clock; Rest.Skip(ah, "the watch time"); }
            }

            // The game passing time by itself, with the alarm not being set.
            bool spendingGameMode = false;
            try { spendingGameMode = Player.Instance != null && Player.Instance.spendingTimeMode && !Player.Instance.setAlarmMode; }
            catch { }
            if (spendingGameMode && !wasRunning && Plugin.ShowWatchHint.Value)
                Rest.Note(Or("Skip to alarm: R", Plugin.PadAlarm.Value) + ". " + Or("One hour: " + Plugin.SkipHourKey.Value, Plugin.PadHour.Value) + ".");
            wasRunning = spendingGameMode;
            if (spendingGameMode && KeyDown(ref padHour, Plugin.PadHour) && Rest.Debounce())
                { Rest.LastClock = Rest.Clock; Rest.Skip(1f, "one hour"); }

            // Skip to the alarm while the game is passing time.
            if (!ctrl && Plugin.ReplaceHoursToggle.Value)
            {
                if (Input.GetKeyDown(KeyCode.R) || (spendingGameMode && KeyDown(ref padAlarm, Plugin.PadAlarm)))
                    if (Rest.Debounce())
                    {
                        if (spendingGameMode)
                        {
                            float skip = Rest.AlarmHoursAhead();
                            Plugin.L.LogInfo($"[REST] Skip To Alarm pressed while resting, {skip:0.00} h ahead");
                            if (skip <= 0.01f)
                                Rest.Note("Set the alarm on your watch first.");
                            else
                                { Rest.LastClock = Rest.Clock; Rest.Skip(skip, "the alarm"); }
                        }
                    }
            }

            // Ctrl+Shift+R starts a rest of our own, or extends the one running.
            if (ctrl && shift && Input.GetKeyDown(KeyCode.R) && SessionData.Instance != null && Player.Instance != null)
            {
                // Only a fresh rest takes a new starting clock; an extension keeps counting from
                // the reading it already has.
                if (!Rest.Own) Rest.LastClock = Rest.Clock;
                Rest.StartOrExtend(alt);
            }

            // A rest of our own counts down against the clock; Escape or a
            // movement key ends it.
            bool awake = Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.W) || Input.GetKeyDown(KeyCode.A) || Input.GetKeyDown(KeyCode.S) || Input.GetKeyDown(KeyCode.D);
            if (Rest.Own)
            {
                if (awake) Rest.StopOwn("You stopped waiting.");
                else
                {
                    float now = Rest.Clock;
                    // The clock runs 0 to 24 hours, so a smaller reading than last time means
                    // midnight passed: last 23.5 and now 0.25 counts as 0.75 hours, not -23.25.
                    float d = now >= Rest.LastClock ? now - Rest.LastClock : now + 24f - Rest.LastClock;
                    // The countdown is in game hours taken from the clock, not in real time.
                    Rest.HoursLeft -= d;
                    Rest.LastClock = now;
                    if (Rest.HoursLeft <= 0f) Rest.StopOwn("");
                    else if (SessionData.Instance.currentTimeSpeed != SessionData.TimeSpeed.Fastest)
                        SessionData.Instance.SetTimeSpeed(SessionData.TimeSpeed.Fastest);
                }
            }
        }
        catch { }

        BodyCheck();
        try { TravelCheck(); } catch { }
        // Runs every frame, resting or not, without the lowered-rate log.
        Apply();
    }

    // Said now and then while resting, so there is always a way to see how much is
    // left without opening anything.
    float nextLeft = 0f;
    void TimeLeft()
    {
        // TimeLeftEvery is in real seconds; zero or less turns this off.
        if (!Rest.Resting || Plugin.TimeLeftEvery.Value <= 0f || Time.unscaledTime < nextLeft) return;
        nextLeft = Time.unscaledTime + Plugin.TimeLeftEvery.Value;
        float ah = Rest.Own ? Rest.HoursLeft : Rest.AlarmHoursAhead();
        // Under 0.02 hours, about a minute, nothing is said.
        if (ah <= 0.02f) return;
        // The minutes are cut, not rounded: 2.75 hours reads "2:45", and 1.999 reads "1:59".
        int hh = (int)ah, mm = (int)((ah - hh) * 60f);
        Rest.Note($"{hh}:{mm:00} to go");
    }
    float lastHeat = -1f;
    float lastHealth = -1f;
    void BodyCheck()
    {
        DangerCheck();
        TimeLeft();
        if (!Rest.Resting)
        {
            // lowestHeat starts at 2, so this logs only when a sample was taken, and once, since
            // it is reset right after.
            if (lowestHeat < 2f)
                Plugin.L.LogInfo($"[REST] rest over: lowest warmth {lowestHeat:0.00} (wakes at {Plugin.WakeWhenColder.Value:0.00} while dropping)");
            lowestHeat = 2f; lastHeat = -1f; lastHealth = -1f;
            return;
        }
        // Sampled four times a real second, whatever the game speed.
        if (Time.unscaledTime < nextBody) return;
        nextBody = Time.unscaledTime + 0.25f;
        try
        {
            var pl = Player.Instance;
            float heat = pl.heat;
            // The first sample after a reset never counts as falling, because of the -1 start; the
            // 0.0001 margin keeps tiny float changes from counting.
            bool heatFalling = lastHeat >= 0f && heat < lastHeat - 0.0001f;
            lastHeat = heat;
            if (heat < lowestHeat) lowestHeat = heat;

            float health = pl.currentHealth;
            bool healthFalling = lastHealth >= 0f && health < lastHealth - 0.0001f;
            lastHealth = health;

            // A wake needs both the threshold and a drop, so a rest begun already cold or hurt
            // only breaks once it gets worse. A threshold of 0 turns a check off. Cold wins over
            // hurt in the same sample. Hurt is a share of maximum health: with 100 maximum and
            // 0.3, it wakes at 30 or less while falling.
            if (Plugin.WakeWhenColder.Value > 0f && heat <= Plugin.WakeWhenColder.Value && heatFalling)
                Rest.Wake("you are getting cold");
            else if (Plugin.WakeWhenHurt.Value > 0f && pl.maximumHealth > 0f
                     && pl.currentHealth / pl.maximumHealth <= Plugin.WakeWhenHurt.Value && healthFalling)
                Rest.Wake("you are getting hurt");
        }
        catch { }
    }

    // Looked at while the game is resting, so the low point can be read off the
    // log once a rest is over.
    float lowestHeat = 2f;

    static float loggedLower = -1f;
}
