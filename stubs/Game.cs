// Stand-in for the game's own classes that the plug-in calls (global namespace, as in the game).
// Each does plainly what its name says; the parameter names are the ones Harmony patches bind to.
using System;
using Il2CppInterop.Runtime.InteropTypes;
using Il2CppSystem.Collections.Generic;
using UnityEngine;

public class Actor : MonoBehaviour { }

public class Human : Actor
{
    public NewAddress home;
    public int humanID;
    public string citizenName;
    public bool isAsleep;
    public string GetCitizenName() => citizenName;
}

public class Player : Human
{
    public static Player Instance;
    public bool spendingTimeMode, setAlarmMode, autoTravelActive, isTrespassing, inAirVent, isHiding;
    public float alarm, heat = 1f, currentHealth = 100f, maximumHealth = 100f;
    public NewGameLocation currentGameLocation;
    public NewNode currentNode;
    public NewRoom currentRoom;
    public List<Human> seenIllegallyBy = new(), chasedBy = new();
    public List<NewAddress> apartmentsOwned = new();

    public void SetSettingAlarmMode(bool val) => setAlarmMode = val;

    public void AddToAlarmTime(float addition)
    {
        alarm += addition;
        if (alarm >= 24f) alarm -= 24f;
        if (alarm < 0f) alarm += 24f;
    }

    public void RecieveDamage(float amount, Actor fromWho) => currentHealth = Math.Max(0f, currentHealth - amount);

    Vector3 returnTo;

    // Onto the seat of what the player is locked into, and back off it.
    public void TransformPlayerController(Interactable newInteractable)
    {
        returnTo = transform.position;
        transform.position = new Vector3(newInteractable.wPos.x, newInteractable.wPos.y + 0.5f, newInteractable.wPos.z);
    }

    public void ReturnFromTransform() => transform.position = returnTo;
}

public class SessionData
{
    public enum TimeSpeed { Normal, Fastest, Instanced }
    public static SessionData Instance;
    public float decimalClock;
    public TimeSpeed currentTimeSpeed;
    public float currentTimeMultiplier = 1f;

    public void SetTimeSpeed(TimeSpeed newSpeed)
    {
        currentTimeSpeed = newSpeed;
        currentTimeMultiplier = newSpeed switch { TimeSpeed.Instanced => 40f, TimeSpeed.Fastest => 100f, _ => 1f };
    }

    // Each frame the clock runs deltaTime x the multiplier in game seconds, wrapping at midnight.
    public void Tick()
    {
        decimalClock += Time.deltaTime * currentTimeMultiplier / 3600f;
        if (decimalClock >= 24f) decimalClock -= 24f;
    }
}

public class NewGameLocation : Il2CppObjectBase
{
    public string name;
}

public class NewAddress : NewGameLocation
{
    public int id;
}

public class NewRoom : Il2CppObjectBase
{
    public List<Actor> currentOccupants = new();
}

public class NewNode : Il2CppObjectBase
{
    public NewGameLocation gameLocation;
}

public class NewWall : Il2CppObjectBase
{
    public NewNode node;
    public NewWall otherWall;
}

public class NewDoor : MonoBehaviour
{
    public NewWall wall;
    public bool isClosed = true;
    public void OnKnock() { }
    public void Barge(Actor barger) => isClosed = false;
    public void OnOpen(Actor actor) => isClosed = false;
}

public class Telephone : Il2CppObjectBase
{
    public NewGameLocation location;
}

public class TelephoneController
{
    public class PhoneCall : Il2CppObjectBase
    {
        public Telephone toNS;
        public float ringIn;
        public bool answered;
    }
    public static TelephoneController Instance;
    public List<PhoneCall> activeCalls = new(), pendingCalls = new();

    // A call that rings at that phone once so many game seconds have passed.
    public PhoneCall CreateNewCall(Telephone to, float ringIn)
    {
        var call = new PhoneCall { toNS = to, ringIn = ringIn };
        pendingCalls.Add(call);
        return call;
    }

    public void Tick()
    {
        foreach (var call in pendingCalls.ToArray())
            if ((call.ringIn -= Time.deltaTime * SessionData.Instance.currentTimeMultiplier) <= 0f)
            {
                pendingCalls.Remove(call);
                AddActiveCall(call);
            }
    }

    public void AddActiveCall(PhoneCall newCall) => activeCalls.Add(newCall);
    public void AnswerCall(PhoneCall call) => call.answered = true;
    public void EndCall(PhoneCall call) => activeCalls.Remove(call);
}

public class MurderController
{
    public static MurderController Instance;
    // The phone the next murder's killer will call to cover it up, if any.
    public Telephone coverUpPhone;

    public void OnVictimKilled()
    {
        if (coverUpPhone != null) TelephoneController.Instance.CreateNewCall(coverUpPhone, 20f);
        coverUpPhone = null;
    }
    public void OnVictimDiscovery() { }
}

public class Case : Il2CppObjectBase
{
    public string name;
}

public class CasePanelController
{
    public static CasePanelController Instance;
    public Case CreateNewCase(string name) => new Case { name = name };
}

public class GameplayController
{
    public class HotelGuest : Il2CppObjectBase
    {
        public int humanID, addID;
    }
    public static GameplayController Instance;
    public List<HotelGuest> hotelGuests = new();
}

public class FirstPersonItem : ScriptableObject { }

public class FirstPersonItemController
{
    public static FirstPersonItemController Instance;
    public FirstPersonItem currentItem;
}

public class InterfaceControls
{
    public enum Icon { time }
}

public class GameMessageController
{
    public enum PingOnComplete { none }
}

public class InterfaceController
{
    public enum GameMessageType { notification }
    public static InterfaceController Instance;

    public void NewGameMessage(GameMessageType newType, int newNumerical, string newMessage, InterfaceControls.Icon newIcon,
        object additionalSFX, bool colourOverride, Color col, int newMergeType, float newMessageDelay, object moveToOnDestroy,
        GameMessageController.PingOnComplete ping, object keyMergeObject, object keyMergeMessage, object graphicOverride)
        => Engine.Print("[Message] " + newMessage);
}

public class AIActionPreset : ScriptableObject
{
    public InteractablePreset.InteractionKey defaultKey;
}

public class InteractablePreset : ScriptableObject
{
    public enum InteractionKey { none, primary, secondary, alternative, crouch, flashlight, jump, scrollAxisUp, scrollAxisDown }

    public class SwitchState { }

    public class InteractionAction : Il2CppObjectBase
    {
        public string interactionName;
        public AIActionPreset action;
        public bool useDefaultKeySetting = true;
        public InteractionKey keyOverride;
        public string onlyActiveIf, specialCase;
        public List<SwitchState> effectSwitchStates = new();
        public bool availableWhileLockedIn, availableWhileIllegal, availableWhileWitnessesToIllegal, actionIsIllegal;
    }

    public List<InteractionAction>[] actionSets = { new(), new(), new(), new() };
    public List<InteractionAction> GetActions(int set) => actionSets[set];
}

public class Interactable : Il2CppObjectBase
{
    public class InteractableCurrentAction
    {
        public InteractablePreset.InteractionAction currentAction;
    }

    public InteractablePreset preset;
    public NewNode node;
    public Vector3 wPos;
    public Dictionary<InteractablePreset.InteractionKey, InteractableCurrentAction> currentActions = new();
    public string GetName() => preset.name;
    public void SafeDelete(bool removeFromSave) { }

    // The game's text table for prompts; a name it lacks shows as the missing-text mark.
    static readonly System.Collections.Generic.Dictionary<string, string> actionText = new()
    {
        ["Pass Time"] = "Pass Time", ["Confirm"] = "Confirm", ["Alarm Forward"] = "Alarm Forward", ["Alarm Back"] = "Alarm Back",
        ["Switch Hours/Minutes"] = "Switch Hours/Minutes", ["Cancel"] = "Cancel", ["Get Up"] = "Get Up",
    };
    public static string GetActionText(string interactionName) => actionText.TryGetValue(interactionName, out var text) ? text : "#MISSING#";

    // A new list each refresh, of the set the game offers now: sitting, setting the alarm, or passing time.
    public List<InteractablePreset.InteractionAction> GetCurrentActionList()
    {
        var list = new List<InteractablePreset.InteractionAction>();
        list.AddRange(preset.GetActions(Player.Instance.setAlarmMode ? 1 : Player.Instance.spendingTimeMode ? 2 : 0));
        return list;
    }

    // Refreshes the prompts: one action per button, a later one taking the button.
    public void UpdateCurrentActions()
    {
        currentActions.Clear();
        foreach (var action in GetCurrentActionList())
            currentActions[InputController.Button(action)] = new InteractableCurrentAction { currentAction = action };
    }

    public void OnInteraction(InteractablePreset.InteractionAction action, Actor who)
    {
        var ac = ActionController.Instance;
        switch (action.action.name)
        {
            case "PassTime": ac.PassTime(this, node, who); break;
            case "Confirm": ac.ConfirmPassTime(); break;
            case "AlarmForward": Player.Instance.AddToAlarmTime(ac.alarmStepsHours ? 1f : 0.25f); break;
            case "AlarmBack": Player.Instance.AddToAlarmTime(ac.alarmStepsHours ? -1f : -0.25f); break;
            case "SwitchHoursMinutes": ac.alarmStepsHours = !ac.alarmStepsHours; break;
            case "Cancel": ac.CancelPassTime(this, node, who); break;
            case "Return": ac.Return(this, node, who); break;
        }
    }
}

// The game's buttons and the keys and controller buttons bound to them.
public static class InputController
{
    static readonly System.Collections.Generic.Dictionary<InteractablePreset.InteractionKey, KeyCode[]> bound = new()
    {
        [InteractablePreset.InteractionKey.primary] = new[] { KeyCode.Mouse0 },
        [InteractablePreset.InteractionKey.secondary] = new[] { KeyCode.Mouse1 },
        [InteractablePreset.InteractionKey.alternative] = new[] { KeyCode.R },
        [InteractablePreset.InteractionKey.crouch] = new[] { KeyCode.C, KeyCode.JoystickButton1 },
        [InteractablePreset.InteractionKey.flashlight] = new[] { KeyCode.F },
        [InteractablePreset.InteractionKey.jump] = new[] { KeyCode.Space },
        [InteractablePreset.InteractionKey.scrollAxisUp] = new[] { KeyCode.PageUp },
        [InteractablePreset.InteractionKey.scrollAxisDown] = new[] { KeyCode.PageDown },
    };

    public static KeyCode[] Keys(InteractablePreset.InteractionKey button) => bound.TryGetValue(button, out var k) ? k : new KeyCode[0];
    public static InteractablePreset.InteractionKey Button(InteractablePreset.InteractionAction a) => a.useDefaultKeySetting ? a.action.defaultKey : a.keyOverride;
    public static bool ButtonDown(InteractablePreset.InteractionKey button) => System.Array.Exists(Keys(button), Input.GetKeyDown);
}

public class InteractableCreator
{
    public static InteractableCreator Instance;

    public Interactable CreateTransformInteractable(InteractablePreset preset, Transform parentTransform, Human belongsTo, Human writer,
        Vector3 localPosition, Vector3 localEuler, object passedVars)
        => new Interactable { preset = preset, wPos = parentTransform.position };
}

public class InteractionController
{
    public static InteractionController Instance;
    public Interactable lockedInInteraction;
    public void SetLockedInInteractionMode(Interactable val, int lockedInInteractionRef, bool engageLockedInCamera)
    {
        lockedInInteraction = val;
        if (val != null) Player.Instance.TransformPlayerController(val);
    }
}

public class ActionController
{
    public static ActionController Instance;
    public bool alarmStepsHours = true;
    Interactable passingOn;
    float lastClock;

    // Opens the alarm-setting menu, starting from the time now; time passes once it is confirmed.
    public void PassTime(Interactable what, NewNode where, Actor who)
    {
        passingOn = what;
        Player.Instance.SetSettingAlarmMode(true);
        Player.Instance.alarm = SessionData.Instance.decimalClock;
    }

    public void ConfirmPassTime()
    {
        Player.Instance.spendingTimeMode = true;
        Player.Instance.SetSettingAlarmMode(false);
        SessionData.Instance.SetTimeSpeed(SessionData.TimeSpeed.Instanced);
    }

    // Each frame while time passes: ends it once the clock passes the alarm (across midnight too).
    public void Tick()
    {
        float from = lastClock, to = lastClock = SessionData.Instance.decimalClock, alarm = Player.Instance.alarm;
        if (!Player.Instance.spendingTimeMode || Player.Instance.setAlarmMode) return;
        if (from <= to ? alarm > from && alarm <= to : alarm > from || alarm <= to) CancelPassTime(passingOn, passingOn?.node, Player.Instance);
    }

    public void CancelPassTime(Interactable what, NewNode where, Actor who)
    {
        Player.Instance.spendingTimeMode = false;
        Player.Instance.SetSettingAlarmMode(false);
        SessionData.Instance.SetTimeSpeed(SessionData.TimeSpeed.Normal);
    }

    // Gets up from what the player is locked into.
    public void Return(Interactable what, NewNode where, Actor who)
    {
        if (Player.Instance.spendingTimeMode || Player.Instance.setAlarmMode) CancelPassTime(what, where, who);
        InteractionController.Instance.SetLockedInInteractionMode(null, 0, false);
        Player.Instance.ReturnFromTransform();
    }
}

public class PlayerUnstuck : MonoBehaviour
{
    public float currentAttemptedSecondsOfMovement;

    // Counts the seconds the player tries to move while held in place; past two, teleports them free.
    public void Update()
    {
        bool held = InteractionController.Instance.lockedInInteraction != null;
        if (!held || !World.MoveKeyDown()) { currentAttemptedSecondsOfMovement = 0f; return; }
        currentAttemptedSecondsOfMovement += Time.deltaTime;
        if (currentAttemptedSecondsOfMovement > 2f) UnstuckTeleportPlayer();
    }

    public void UnstuckTeleportPlayer()
    {
        currentAttemptedSecondsOfMovement = 0f;
        Player.Instance.transform.position = new Vector3(Player.Instance.transform.position.x, 0f, Player.Instance.transform.position.z + 2f);
    }
}
