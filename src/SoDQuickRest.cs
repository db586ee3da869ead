/*
 * Opens the game's pass-time watch menu on a temporary chair interactable placed at the player's
 * feet once they have stood still for a configured delay. It also adds Skip One Hour and Skip To
 * Alarm prompts to pass-time menus. StandMenu.Tick drives the stand menu: it times stillness and
 * calls Open. It ends the menu through Close, or on its own when the game locks the player into
 * something else, and either way starts a one-second hold and a ten-second guard. The Harmony
 * patches read StandMenu.Active, Spot, HoldUntil and InGuard to stop the game's seat and unstuck
 * logic from moving the player, and SkipPrompts plus SkipButtonPatches turn the added prompts into
 * Rest.Skip calls. All state is static and shared between these classes.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using Il2CppInterop.Runtime;
using UnityEngine;

namespace SoDQuickRest
{
    // Standing still for a moment opens the watch menu at your feet, so you can
    // pick a time and wait until then without looking for a chair.
    internal static class StandMenu
    {
        /// <summary>
        /// True from a successful Open until Close or the game-side close in Tick; the patches use
        /// it to block the game's seat return and its Return action.
        /// </summary>
        internal static bool Active;
        /// <summary>
        /// Position sampled when the stillness timer last restarted; later positions are measured
        /// against it, so slow drift adds up, e.g. 0.01 m per call restarts the timer after six
        /// calls.
        /// </summary>
        private static Vector3 lastPos;
        /// <summary>
        /// The temporary interactable the menu is opened on; patches identify it by native Pointer,
        /// and Cleanup deletes it and sets it to null.
        /// </summary>
        internal static Interactable Spot;
        /// <summary>
        /// Bare GameObject whose transform carries Spot; destroyed in Cleanup.
        /// </summary>
        private static GameObject spotObject;
        /// <summary>
        /// Unscaled time of the last Open; gives the one-second grace before WASD can close the
        /// menu, and the open time shown by MenuState.
        /// </summary>
        private static float openedAt;
        /// <summary>
        /// Where the player stood at Open; used for the once-per-opening move log and as the guard
        /// origin when there is no player.
        /// </summary>
        private static Vector3 standPos;
        private static Quaternion standRot;
        /// <summary>
        /// For one second after a close, Tick does nothing and the ReturnFromTransform patch skips
        /// the game's method.
        /// </summary>
        internal static float HoldUntil;
        /// <summary>
        /// Ten-second window after a close in which jumps over 3 m are logged and the game's
        /// unstuck teleport is blocked.
        /// </summary>
        internal static float GuardUntil;
        /// <summary>
        /// Last position seen during the guard, so each check measures a single step rather than
        /// the distance since the close.
        /// </summary>
        private static Vector3 guardPos;
        /// <summary>
        /// Limits the moved-while-open log to one line per opening; StartGuard resets it.
        /// </summary>
        private static bool loggedMove;
        /// <summary>
        /// Cached result of ChairPreset; stays null until a preset named Chair is found.
        /// </summary>
        private static InteractablePreset chairPreset;
        /// <summary>
        /// -1 means the stillness timer is not running; otherwise it holds the unscaled time the
        /// player was last seen to stop.
        /// </summary>
        private static float stillSince = -1f;
        /// <summary>
        /// Actions whose availableWhileIllegal flag AllowWhileTrespassing switched on, so switching
        /// off restores exactly these and never an action that was allowed already.
        /// </summary>
        private static readonly List<InteractablePreset.InteractionAction> unlocked = new List<InteractablePreset.InteractionAction>();
        /// <summary>
        /// Last held-item name logged; Close resets it so the next opening logs the item again.
        /// </summary>
        private static string lastItem = "";

        /// <summary>
        /// Runs one step of the stand menu. watch false only stops a new menu from opening; an open
        /// one is still tracked and closed. Unscaled time keeps every timer independent of
        /// Time.timeScale.
        /// </summary>
        internal static void Tick(bool watch)
        {
            if (!Plugin.StandingMenu.Value)
            {
                return;
            }
            Player player = Player.Instance;
            if (player == null)
            {
                return;
            }
            // During the guard, any jump of more than 3 m between two calls is logged, e.g. a move
            // from x = 10 to x = 14 logs 4.0 m.
            if (!Active && Time.unscaledTime < GuardUntil)
            {
                Vector3 now = player.transform.position;
                float jumped = Vector3.Distance(now, guardPos);
                if (jumped > 3f)
                {
                    Plugin.L.LogInfo($"[REST] moved {jumped:0.0} m in one step after resting (to {now})");
                }
                guardPos = now;
            }
            // The hold follows every close and keeps the menu from reopening at once.
            if (Time.unscaledTime < HoldUntil)
            {
                return;
            }
            // The menu counts as open while the game keeps the player locked into Spot, or while
            // Rest is passing time on that same spot.
            if (Active)
            {
                Interactable locked = InteractionController.Instance.lockedInInteraction;
                bool onSpot = locked != null && Spot != null && locked.Pointer == Spot.Pointer;
                bool resting = player.spendingTimeMode && Spot != null && Rest.Spot != null && Rest.Spot.Pointer == Spot.Pointer;
                // Anything else means the game left the menu by itself; teardown matches Close,
                // but the locked interaction is left alone because it is no longer the spot.
                if (!onSpot && !resting)
                {
                    Plugin.L.LogInfo($"[REST] stand menu closed: now locked into '{(locked == null ? "nothing" : locked.GetName())}' ({MenuState(player)})");
                    Active = false;
                    if (chairPreset != null)
                    {
                        AllowWhileTrespassing(chairPreset, false);
                    }
                    Cleanup();
                    HoldUntil = Time.unscaledTime + 1f;
                    StartGuard();
                    // The note is shown only when nothing is locked in.
                    if (locked == null)
                    {
                        Rest.Note("You stopped waiting.");
                    }
                    return;
                }
                string item = HeldItem();
                if (item != lastItem)
                {
                    Plugin.L.LogInfo($"[REST] stand menu: held item now '{item}' ({MenuState(player)})");
                    lastItem = item;
                }
                // WASD closes the menu only while locked into the spot and not yet passing time,
                // and only after one second, so a key pressed as the menu opens does not end it.
                if (onSpot && !player.spendingTimeMode && Time.unscaledTime - openedAt > 1f && MoveKeyDown())
                {
                    Close("you moved", true);
                    return;
                }
                // The distance is only logged, never acted on.
                float moved = Vector3.Distance(player.transform.position, standPos);
                if (moved > 3f && !loggedMove)
                {
                    loggedMove = true;
                    Plugin.L.LogInfo($"[REST] moved {moved:0.0} m while the watch menu is open");
                }
                return;
            }
            // Outside the menu, a pass-time flag still on with nothing locked in, no auto travel
            // and not started by Rest is switched off; each write has its own try so one failing
            // does not stop the other.
            if (player.spendingTimeMode && !player.autoTravelActive && InteractionController.Instance.lockedInInteraction == null && !Rest.Own)
            {
                Plugin.L.LogInfo("[REST] cleared a leftover pass-time state");
                try
                {
                    player.SetSettingAlarmMode(false);
                }
                catch
                {
                }
                try
                {
                    player.spendingTimeMode = false;
                }
                catch
                {
                }
            }
            // Hiding, passing time, being locked into anything, or watch false all reset the
            // stillness timer, so the delay counts only uninterrupted standing.
            if (!watch || player.isHiding || player.spendingTimeMode || InteractionController.Instance.lockedInInteraction != null)
            {
                stillSince = -1f;
                return;
            }
            // A refusal from Rest.Allowed also resets the timer.
            if (!Rest.Allowed(true))
            {
                stillSince = -1f;
                return;
            }
            Vector3 pos = player.transform.position;
            // The timer restarts on the first sample or on a move of more than 0.05 m from
            // lastPos.
            if (stillSince < 0f || Vector3.Distance(pos, lastPos) > 0.05f)
            {
                stillSince = Time.unscaledTime;
                lastPos = pos;
                return;
            }
            // E.g. with a delay of 2 s and stillness from 10.0 s, the first call at or after 12.0
            // s opens the menu.
            if (Time.unscaledTime - stillSince < Plugin.StandingMenuDelay.Value)
            {
                return;
            }
            // Reset before opening, so after the menu closes stillness is timed again from
            // scratch.
            stillSince = -1f;
            Open(player);
        }

        internal static bool InGuard
        {
            get { return Time.unscaledTime < GuardUntil; }
        }

        /// <summary>
        /// Begins the ten-second guard from the current position; both close paths call it.
        /// </summary>
        private static void StartGuard()
        {
            loggedMove = false;
            GuardUntil = Time.unscaledTime + 10f;
            guardPos = Player.Instance != null ? Player.Instance.transform.position : standPos;
        }

        /// <summary>
        /// Builds the spot and hands it to the game's pass-time action: the spot is created, the
        /// player is locked into it, then PassTime runs on it. Any exception clears Active and
        /// removes the spot.
        /// </summary>
        private static void Open(Player player)
        {
            try
            {
                // Pass-time or alarm state left from earlier is cleared first so the new menu
                // starts from a plain state.
                if (player.spendingTimeMode || player.setAlarmMode)
                {
                    Plugin.L.LogInfo($"[REST] stand menu: clearing leftover state (passing time {player.spendingTimeMode}, alarm {player.setAlarmMode})");
                    try
                    {
                        player.SetSettingAlarmMode(false);
                    }
                    catch
                    {
                    }
                    try
                    {
                        player.spendingTimeMode = false;
                    }
                    catch
                    {
                    }
                }
                standPos = player.transform.position;
                standRot = player.transform.rotation;
                InteractablePreset preset = ChairPreset();
                // Without the Chair preset nothing is created and the menu stays closed; the next
                // stillness period tries again.
                if (preset == null)
                {
                    Plugin.L.LogInfo("[REST] stand menu: no chair preset");
                    return;
                }
                // The spot takes the player's position and facing, so the menu opens where they
                // stand.
                spotObject = new GameObject("SkipTimeSpot");
                spotObject.transform.position = player.transform.position;
                spotObject.transform.rotation = player.transform.rotation;
                Spot = InteractableCreator.Instance.CreateTransformInteractable(preset, spotObject.transform, null, null, Vector3.zero, Vector3.zero, null);
                // A failed creation leaves Active false.
                if (Spot == null)
                {
                    Plugin.L.LogInfo("[REST] stand menu: could not create the spot");
                    Cleanup();
                    return;
                }
                Active = true;
                openedAt = Time.unscaledTime;
                // Chair actions stay allowed while trespassing only as long as the menu is open;
                // Close and the game-side close switch them back off.
                AllowWhileTrespassing(preset, true);
                InteractionController.Instance.SetLockedInInteractionMode(Spot, 0, false);
                // The spot's node is used when it has one, otherwise the player's current node.
                ActionController.Instance.PassTime(Spot, Spot.node ?? player.currentNode, player);
                if (Plugin.ShowWatchHint.Value)
                {
                    Rest.Note($"Set the time: scroll, or {Keeper.Pretty(Plugin.EarlierKey.Value)} and {Keeper.Pretty(Plugin.LaterKey.Value)} for 15 minutes. Click to wait until then, R to skip there.");
                }
                Plugin.L.LogInfo($"[REST] stand menu open at your feet ({Vector3.Distance(Spot.wPos, player.transform.position):0.0} m)");
            }
            catch (Exception x)
            {
                Active = false;
                Cleanup();
                Plugin.L.LogWarning("[REST] stand menu failed: " + x);
            }
        }

        /// <summary>
        /// Finds the preset named Chair among all loaded InteractablePreset objects, including ones
        /// not in the scene, and caches it; when none is found the full search runs again on the
        /// next call.
        /// </summary>
        private static InteractablePreset ChairPreset()
        {
            if (chairPreset != null)
            {
                return chairPreset;
            }
            foreach (UnityEngine.Object found in Resources.FindObjectsOfTypeAll(Il2CppType.Of<InteractablePreset>()))
            {
                // TryCast is needed because the search returns base Object wrappers.
                InteractablePreset preset = found.TryCast<InteractablePreset>();
                if (preset != null && preset.name == "Chair")
                {
                    chairPreset = preset;
                    break;
                }
            }
            return chairPreset;
        }

        /// <summary>
        /// Deletes the spot and its GameObject, each in its own try so a failure in one still lets
        /// the other run, and always leaves both fields null.
        /// </summary>
        private static void Cleanup()
        {
            try
            {
                Spot?.SafeDelete(false);
            }
            catch
            {
            }
            Spot = null;
            try
            {
                if (spotObject != null)
                {
                    UnityEngine.Object.Destroy(spotObject);
                }
            }
            catch
            {
            }
            spotObject = null;
        }

        private static void AllowWhileTrespassing(InteractablePreset preset, bool on)
        {
            try
            {
                if (on)
                {
                    // Action sets 0 to 3 are walked; a null set is skipped.
                    for (int set = 0; set < 4; set++)
                    {
                        Il2CppSystem.Collections.Generic.List<InteractablePreset.InteractionAction> actions = preset.GetActions(set);
                        if (actions == null)
                        {
                            continue;
                        }
                        Il2CppSystem.Collections.Generic.List<InteractablePreset.InteractionAction>.Enumerator it = actions.GetEnumerator();
                        while (it.MoveNext())
                        {
                            InteractablePreset.InteractionAction action = it.Current;
                            // Actions already allowed, or illegal in themselves, are left alone
                            // and not recorded.
                            if (action != null && !action.availableWhileIllegal && !action.actionIsIllegal)
                            {
                                action.availableWhileIllegal = true;
                                unlocked.Add(action);
                            }
                        }
                    }
                    Plugin.L.LogInfo($"[REST] stand menu: {unlocked.Count} chair actions allowed while trespassing");
                }
                else
                {
                    // Switching off resets only the recorded actions and empties the list, so a
                    // second call does nothing.
                    foreach (InteractablePreset.InteractionAction action in unlocked)
                    {
                        if (action != null)
                        {
                            action.availableWhileIllegal = false;
                        }
                    }
                    unlocked.Clear();
                }
            }
            catch (Exception x)
            {
                Plugin.L.LogWarning("[REST] trespass unlock: " + x.Message);
            }
        }

        /// <summary>
        /// Held-item name for logs: "nothing" when the controller or item is missing, "?" when
        /// reading throws.
        /// </summary>
        private static string HeldItem()
        {
            try
            {
                return FirstPersonItemController.Instance?.currentItem?.name ?? "nothing";
            }
            catch
            {
                return "?";
            }
        }

        /// <summary>
        /// Diagnostic text for log lines; the open time counts from the last Open, also after a
        /// close.
        /// </summary>
        internal static string MenuState(Player p)
        {
            try
            {
                return $"passing time {p.spendingTimeMode}, alarm menu {p.setAlarmMode}, held '{HeldItem()}', open {Time.unscaledTime - openedAt:0.0} s";
            }
            catch
            {
                return "?";
            }
        }

        /// <summary>
        /// Fixed WASD keys, true only on the frame a key goes down; other movement bindings do not
        /// close the menu.
        /// </summary>
        private static bool MoveKeyDown()
        {
            return Input.GetKeyDown(KeyCode.W) || Input.GetKeyDown(KeyCode.A) || Input.GetKeyDown(KeyCode.S) || Input.GetKeyDown(KeyCode.D);
        }

        /// <summary>
        /// Ends the menu on request, from WASD in Tick or from the Return patch; tell shows the
        /// reason as a note.
        /// </summary>
        internal static void Close(string why, bool tell = false)
        {
            if (tell)
            {
                Rest.Note("You stopped waiting: " + why + ".");
            }
            try
            {
                Plugin.L.LogInfo($"[REST] stand menu: getting up, reason: {why} ({MenuState(Player.Instance)})");
            }
            catch
            {
            }
            lastItem = "";
            // Active is cleared before the lock is released, so the Return prefix, if the game
            // reaches it during the close, lets the game's method run instead of calling Close
            // again.
            Active = false;
            if (chairPreset != null)
            {
                AllowWhileTrespassing(chairPreset, false);
            }
            try
            {
                // Alarm mode and the lock are released before the spot is deleted, each step in
                // its own try so a failure does not stop the rest.
                Player.Instance.SetSettingAlarmMode(false);
            }
            catch
            {
            }
            try
            {
                InteractionController.Instance.SetLockedInInteractionMode(null, 0, false);
            }
            catch
            {
            }
            Cleanup();
            // The one-second hold and ten-second guard then start.
            HoldUntil = Time.unscaledTime + 1f;
            StartGuard();
            Plugin.L.LogInfo("[REST] stand menu: got up");
        }
    }

    /// <summary>
    /// A prefix that returns false skips the game's method; these prefixes do so only while the
    /// stand menu is open or has just closed.
    /// </summary>
    [HarmonyPatch]
    internal static class StandMenuPatches
    {
        [HarmonyPatch(typeof(Interactable), "GetName")]
        [HarmonyPostfix]
        private static void Name(Interactable __instance, ref string __result)
        {
            Interactable spot = StandMenu.Spot;
            // Compared by native Pointer, since Il2Cpp wrappers for one game object need not be
            // the same managed instance.
            if (spot != null && __instance.Pointer == spot.Pointer)
            {
                __result = "Watch";
            }
        }

        [HarmonyPatch(typeof(Player), "TransformPlayerController")]
        [HarmonyPrefix]
        private static bool NoReturnWrite(Interactable newInteractable)
        {
            Interactable spot = StandMenu.Spot;
            // Skipped only for the spot itself, so the player is not moved to a seat position;
            // every other transition runs normally.
            if (spot != null && newInteractable != null && newInteractable.Pointer == spot.Pointer)
            {
                Plugin.L.LogInfo("[REST] standing rest: seat transition skipped, you stay where you are");
                return false;
            }
            return true;
        }

        [HarmonyPatch(typeof(Player), "ReturnFromTransform")]
        [HarmonyPrefix]
        private static bool NoReturnMove()
        {
            // Skipped while the menu is open and during the one-second hold after a close.
            if (StandMenu.Active || Time.unscaledTime < StandMenu.HoldUntil)
            {
                Plugin.L.LogInfo("[REST] standing rest: return from seat skipped");
                return false;
            }
            return true;
        }

        /// <summary>
        /// True while open, during the hold or during the guard; after a close the ten-second guard
        /// covers the one-second hold.
        /// </summary>
        private static bool Holding()
        {
            return StandMenu.Active || StandMenu.InGuard || Time.unscaledTime < StandMenu.HoldUntil;
        }

        [HarmonyPatch(typeof(PlayerUnstuck), "Update")]
        [HarmonyPrefix]
        private static void NotStuck(PlayerUnstuck __instance)
        {
            // The attempted-movement time is kept at zero on each update while holding, so the
            // game's unstuck check never builds up.
            if (Holding())
            {
                try
                {
                    __instance.currentAttemptedSecondsOfMovement = 0f;
                }
                catch
                {
                }
            }
        }

        [HarmonyPatch(typeof(PlayerUnstuck), "UnstuckTeleportPlayer")]
        [HarmonyPrefix]
        private static bool NoUnstuck()
        {
            if (!Holding())
            {
                return true;
            }
            Plugin.L.LogInfo("[REST] blocked the game's unstuck teleport");
            return false;
        }

        /// <summary>
        /// While open, the game's Return becomes a Close with a note and the game's method is
        /// skipped; otherwise it runs as usual.
        /// </summary>
        [HarmonyPatch(typeof(ActionController), "Return")]
        [HarmonyPrefix]
        private static bool Return()
        {
            if (!StandMenu.Active)
            {
                return true;
            }
            StandMenu.Close("you got up", true);
            return false;
        }
    }

    /// <summary>
    /// Each prompt is an InteractionAction made once and cached, then recognised later by name or
    /// native Pointer.
    /// </summary>
    internal static class SkipPrompts
    {
        /// <summary>
        /// These names are also the prompt text and what SkipButtonPatches matches on.
        /// </summary>
        internal const string Hour = "Skip One Hour";
        internal const string Alarm = "Skip To Alarm";
        /// <summary>
        /// The single Skip To Alarm copy that replaces Switch Hours/Minutes; because it is made
        /// once, Swap can find it again by Pointer.
        /// </summary>
        private static InteractablePreset.InteractionAction alarm;
        private static bool swapLogged;
        private static bool logged;
        /// <summary>
        /// First Switch Hours/Minutes action Swap met, put back once passing time ends.
        /// </summary>
        private static InteractablePreset.InteractionAction origToggle;
        /// <summary>
        /// Prompts appended by AddRunning, cached until ForgetSlots.
        /// </summary>
        private static InteractablePreset.InteractionAction runAlarm;
        private static InteractablePreset.InteractionAction runHour;
        /// <summary>
        /// First game actions seen named Switch Hours/Minutes and Alarm Forward; their action and
        /// key become the behaviour of the appended prompts.
        /// </summary>
        internal static InteractablePreset.InteractionAction toggleSrc;
        internal static InteractablePreset.InteractionAction forwardSrc;
        private static bool runLogged;

        /// <summary>
        /// Edits an interactable's current-action table in place.
        /// </summary>
        internal static void Swap(Il2CppSystem.Collections.Generic.Dictionary<InteractablePreset.InteractionKey, Interactable.InteractableCurrentAction> table)
        {
            if (table == null || !Plugin.ReplaceHoursToggle.Value)
            {
                return;
            }
            // Running means passing time without the alarm menu open.
            bool running = Running();
            Il2CppSystem.Collections.Generic.Dictionary<InteractablePreset.InteractionKey, Interactable.InteractableCurrentAction>.Enumerator it = table.GetEnumerator();
            while (it.MoveNext())
            {
                Il2CppSystem.Collections.Generic.KeyValuePair<InteractablePreset.InteractionKey, Interactable.InteractableCurrentAction> entry = it.Current;
                InteractablePreset.InteractionAction action = entry.Value?.currentAction;
                // Outside of passing time, put back the original toggle wherever our copy was
                // placed. This only works because `alarm` is created once and compared by Pointer.
                if (!running)
                {
                    if (action != null && alarm != null && origToggle != null && action.Pointer == alarm.Pointer)
                    {
                        entry.Value.currentAction = origToggle;
                    }
                }
                else if (action?.interactionName == "Switch Hours/Minutes")
                {
                    // While running, every Switch Hours/Minutes slot gets the shared copy, which
                    // keeps that action's own key setting.
                    if (origToggle == null)
                    {
                        origToggle = action;
                    }
                    if (alarm == null)
                    {
                        alarm = Copy(action, Alarm, action.useDefaultKeySetting, action.keyOverride);
                    }
                    entry.Value.currentAction = alarm;
                    if (!swapLogged)
                    {
                        swapLogged = true;
                        Plugin.L.LogInfo($"[REST] prompt on {entry.Key} is now Skip To Alarm");
                    }
                }
            }
        }

        /// <summary>
        /// Any exception while reading the player counts as not running.
        /// </summary>
        private static bool Running()
        {
            try
            {
                return Player.Instance != null && Player.Instance.spendingTimeMode && !Player.Instance.setAlarmMode;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Edits the list returned by GetCurrentActionList. AddRunning runs first; when it appends
        /// Skip To Alarm, the scan below reaches that name and returns, leaving Switch
        /// Hours/Minutes in place.
        /// </summary>
        internal static void AddTo(Il2CppSystem.Collections.Generic.List<InteractablePreset.InteractionAction> acts)
        {
            if (acts == null || !Plugin.ReplaceHoursToggle.Value)
            {
                return;
            }
            AddRunning(acts);
            bool hasForward = false;
            int toggleAt = -1;
            // The scan also records the sources AddRunning needs, so the appended prompts appear
            // only after some listed menu has shown those actions.
            for (int i = 0; i < acts.Count; i++)
            {
                string name = acts[i]?.interactionName;
                if (name == Alarm)
                {
                    return;
                }
                if (name == "Alarm Forward")
                {
                    hasForward = true;
                    if (forwardSrc == null)
                    {
                        forwardSrc = acts[i];
                    }
                }
                if (name == "Switch Hours/Minutes")
                {
                    toggleAt = i;
                    if (toggleSrc == null)
                    {
                        toggleSrc = acts[i];
                    }
                }
            }
            // Replacement needs both the forward and toggle actions in this list and a running
            // pass-time.
            if (!hasForward || toggleAt < 0 || !Running())
            {
                return;
            }
            InteractablePreset.InteractionAction toggle = acts[toggleAt];
            if (alarm == null)
            {
                alarm = Copy(toggle, Alarm, toggle.useDefaultKeySetting, toggle.keyOverride);
            }
            acts[toggleAt] = alarm;
            if (!logged)
            {
                logged = true;
                Plugin.L.LogInfo("[REST] Skip To Alarm replaces Switch Hours/Minutes in the pass-time menu");
            }
        }

        /// <summary>
        /// Appends the prompts while running and removes them otherwise.
        /// </summary>
        private static void AddRunning(Il2CppSystem.Collections.Generic.List<InteractablePreset.InteractionAction> acts)
        {
            bool running = false;
            try
            {
                running = Player.Instance != null && Player.Instance.spendingTimeMode && !Player.Instance.setAlarmMode;
            }
            catch
            {
            }
            if (!running)
            {
                // Walking backwards keeps RemoveAt from shifting unchecked entries; matching by
                // Pointer removes only the cached prompts.
                for (int i = acts.Count - 1; i >= 0; i--)
                {
                    if (acts[i] != null)
                    {
                        if ((runAlarm != null && acts[i].Pointer == runAlarm.Pointer) || (runHour != null && acts[i].Pointer == runHour.Pointer))
                        {
                            acts.RemoveAt(i);
                        }
                    }
                }
                return;
            }
            InteractablePreset.InteractionAction cancel = null;
            InteractablePreset.InteractionAction getUp = null;
            for (int i = 0; i < acts.Count; i++)
            {
                string name = acts[i]?.interactionName;
                // Either name already present means the list was edited before, so nothing is
                // added twice.
                if (name == Alarm || name == Hour)
                {
                    return;
                }
                if (name == "Cancel")
                {
                    cancel = acts[i];
                }
                // Cancel keeps the last match and Get Up the first; Cancel wins, e.g. a list of
                // Get Up, Cancel, Cancel uses the second Cancel.
                if (name == "Get Up" && getUp == null)
                {
                    getUp = acts[i];
                }
            }
            if (cancel == null)
            {
                cancel = getUp;
            }
            // With neither there is no action to copy from, and no prompt is added.
            if (cancel == null)
            {
                return;
            }
            if (toggleSrc != null)
            {
                if (runAlarm == null)
                {
                    // The prompt takes Cancel's availability settings but the toggle's action and
                    // key, then the button named in the settings.
                    runAlarm = Slot(Mixed(cancel, toggleSrc, Alarm), Plugin.PromptAlarmSlot.Value);
                }
                acts.Add(runAlarm);
            }
            if (forwardSrc != null)
            {
                if (runHour == null)
                {
                    runHour = Slot(Mixed(cancel, forwardSrc, Hour), Plugin.PromptHourSlot.Value);
                }
                acts.Add(runHour);
            }
            if (!runLogged)
            {
                runLogged = true;
                Plugin.L.LogInfo($"[REST] prompts added while resting (alarm source {toggleSrc != null}, hour source {forwardSrc != null})");
            }
        }

        // The prompts are built again on their next use, on the buttons the settings name now.
        internal static void ForgetSlots()
        {
            runAlarm = null;
            runHour = null;
        }

        private static InteractablePreset.InteractionAction Slot(InteractablePreset.InteractionAction action, string slot)
        {
            if (!string.IsNullOrWhiteSpace(slot) && Enum.TryParse<InteractablePreset.InteractionKey>(slot.Trim(), true, out InteractablePreset.InteractionKey key) && key != InteractablePreset.InteractionKey.none)
            {
                action.useDefaultKeySetting = false;
                action.keyOverride = key;
            }
            Plugin.L.LogInfo($"[REST] prompt '{action.interactionName}' on {(action.useDefaultKeySetting ? "its default button" : action.keyOverride.ToString())}");
            return action;
        }

        /// <summary>
        /// Name, key settings and action come from does; availability, onlyActiveIf and specialCase
        /// come from shown.
        /// </summary>
        private static InteractablePreset.InteractionAction Mixed(InteractablePreset.InteractionAction shown, InteractablePreset.InteractionAction does, string name)
        {
            InteractablePreset.InteractionAction action = Copy(shown, name, does.useDefaultKeySetting, does.keyOverride);
            action.action = does.action;
            return action;
        }

        /// <summary>
        /// Builds a fresh action with an empty effectSwitchStates list, usable while trespassing
        /// and with witnesses to it.
        /// </summary>
        private static InteractablePreset.InteractionAction Copy(InteractablePreset.InteractionAction src, string name, bool useDefault, InteractablePreset.InteractionKey key)
        {
            return new InteractablePreset.InteractionAction
            {
                interactionName = name,
                action = src.action,
                useDefaultKeySetting = useDefault,
                keyOverride = key,
                onlyActiveIf = src.onlyActiveIf,
                effectSwitchStates = new Il2CppSystem.Collections.Generic.List<InteractablePreset.SwitchState>(),
                availableWhileLockedIn = src.availableWhileLockedIn,
                availableWhileIllegal = true,
                availableWhileWitnessesToIllegal = true,
                specialCase = src.specialCase
            };
        }
    }

    [HarmonyPatch]
    internal static class PromptText
    {
        [HarmonyPatch(typeof(Interactable), nameof(Interactable.GetActionText))]
        [HarmonyPostfix]
        private static void Text(string interactionName, ref string __result)
        {
            // The game's text table has no entry for the prompts we add, so they show their own names.
            if (interactionName == SkipPrompts.Alarm || interactionName == SkipPrompts.Hour)
            {
                __result = interactionName;
            }
        }
    }

    [HarmonyPatch]
    internal static class SkipPromptPatches
    {
        /// <summary>
        /// Both postfixes edit what the game just built in place.
        /// </summary>
        [HarmonyPatch(typeof(Interactable), nameof(Interactable.GetCurrentActionList))]
        [HarmonyPostfix]
        private static void Actions(Il2CppSystem.Collections.Generic.List<InteractablePreset.InteractionAction> __result)
        {
            SkipPrompts.AddTo(__result);
        }

        [HarmonyPatch(typeof(Interactable), nameof(Interactable.UpdateCurrentActions))]
        [HarmonyPostfix]
        private static void Table(Interactable __instance)
        {
            SkipPrompts.Swap(__instance.currentActions);
        }
    }

    [HarmonyPatch]
    internal static class SkipButtonPatches
    {
        /// <summary>
        /// Presses on the two prompts are handled here and the game's OnInteraction is skipped; any
        /// other action, or a press while not passing time or with the alarm menu open, runs the
        /// game's method.
        /// </summary>
        [HarmonyPatch(typeof(Interactable), nameof(Interactable.OnInteraction))]
        [HarmonyPrefix]
        private static bool Run(InteractablePreset.InteractionAction action)
        {
            string name = action?.interactionName;
            if (name != SkipPrompts.Alarm && name != SkipPrompts.Hour)
            {
                return true;
            }
            Player player = Player.Instance;
            if (player == null || !player.spendingTimeMode || player.setAlarmMode)
            {
                return true;
            }
            // One skip per press, shared with Keeper's R. The game's own action (switch hours/minutes,
            // alarm forward) never runs, also when the press is swallowed.
            if (Rest.Debounce())
            {
                if (name == SkipPrompts.Hour)
                {
                    Rest.LastClock = Rest.Clock;
                    Rest.Skip(1f, "one hour");
                }
                else
                {
                    float skip = Rest.AlarmHoursAhead();
                    // 0.01 hours is 36 seconds; an alarm that close or already passed gives a note
                    // instead of a skip.
                    if (skip <= 0.01f)
                    {
                        Rest.Note("Set the alarm on your watch first.");
                    }
                    else
                    {
                        Rest.LastClock = Rest.Clock;
                        Rest.Skip(skip, "the alarm");
                    }
                }
            }
            return false;
        }
    }
}
