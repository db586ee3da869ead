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
    public string GetCitizenName() => citizenName;
}

public class Player : Human
{
    public static Player Instance;
    public bool spendingTimeMode, setAlarmMode, autoTravelActive, isTrespassing, inAirVent, isHiding;
    public float alarm, heat = 1f, currentHealth = 100f, maximumHealth = 100f;
    public NewGameLocation currentGameLocation;
    public NewNode currentNode;
    public List<NewAddress> apartmentsOwned = new();

    public void SetSettingAlarmMode(bool val) => setAlarmMode = val;

    public void AddToAlarmTime(float addition)
    {
        alarm += addition;
        if (alarm >= 24f) alarm -= 24f;
        if (alarm < 0f) alarm += 24f;
    }

    public void RecieveDamage(float amount, Actor fromWho) => currentHealth = Math.Max(0f, currentHealth - amount);

    public void TransformPlayerController(Interactable newInteractable) { }

    public void ReturnFromTransform() { }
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
    public void OnKnock() { }
    public void Barge(Actor barger) { }
    public void OnOpen(Actor actor) { }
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
    }
    public static TelephoneController Instance;
    public void AddActiveCall(PhoneCall newCall) { }
}

public class MurderController
{
    public static MurderController Instance;
    public void OnVictimKilled() { }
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
    public string GetName() => preset.name;
    public void SafeDelete(bool removeFromSave) { }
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
    public void SetLockedInInteractionMode(Interactable val, int lockedInInteractionRef, bool engageLockedInCamera) => lockedInInteraction = val;
}

public class ActionController
{
    public static ActionController Instance;
    public void PassTime(Interactable what, NewNode where, Actor who) { }
    public void CancelPassTime(Interactable what, NewNode where, Actor who) { }
    public void Return(Interactable what, NewNode where, Actor who) { }
}

public class PlayerUnstuck : MonoBehaviour
{
    public float currentAttemptedSecondsOfMovement;
    public void Update() { }
    public void UnstuckTeleportPlayer() { }
}
