// Stand-in world the host builds: the player at home (a private address with a door, a phone and a
// housemate), a stranger, and the "Chair" preset; plus the game's own work each frame.
using UnityEngine;

public static class World
{
    public static NewAddress Home, Hallway;
    public static NewDoor HomeDoor;
    public static Telephone HomePhone, HallPhone;
    public static Human Housemate, Stranger;
    public static InteractablePreset ChairPreset;
    public static Interactable Chair;
    public static PlayerUnstuck Unstuck;
    static bool travelling;

    public static void Build()
    {
        Hallway = new NewAddress { id = 2, name = "Hallway" };
        Home = new NewAddress { id = 1, name = "Home" };
        var homeNode = new NewNode { gameLocation = Home };
        SessionData.Instance = new SessionData { decimalClock = 8f };
        Player.Instance = new Player { home = Home, humanID = 1, citizenName = "You", currentGameLocation = Home, currentNode = homeNode, currentRoom = new NewRoom() };
        Housemate = new Human { home = Home, humanID = 2, citizenName = "Housemate" };
        Stranger = new Human { home = Hallway, humanID = 3, citizenName = "Stranger" };
        HomeDoor = new NewDoor { wall = new NewWall { node = homeNode, otherWall = new NewWall { node = new NewNode { gameLocation = Hallway } } } };
        HomeDoor.transform.position = new Vector3(3f, 0f, 0f);
        HomePhone = new Telephone { location = Home };
        HallPhone = new Telephone { location = Hallway };
        TelephoneController.Instance = new TelephoneController();
        MurderController.Instance = new MurderController();
        CasePanelController.Instance = new CasePanelController();
        GameplayController.Instance = new GameplayController();
        FirstPersonItemController.Instance = new FirstPersonItemController();
        InterfaceController.Instance = new InterfaceController();
        InteractableCreator.Instance = new InteractableCreator();
        InteractionController.Instance = new InteractionController();
        ActionController.Instance = new ActionController();
        ChairPreset ??= BuildChair();
        Unstuck = new PlayerUnstuck();
        Chair = new Interactable { preset = ChairPreset, node = homeNode, wPos = new Vector3(1f, 0f, 0f) };
    }

    static InteractablePreset BuildChair()
    {
        InteractablePreset.InteractionAction Act(string name, string action, InteractablePreset.InteractionKey button)
            => new() { interactionName = name, action = new AIActionPreset { name = action, defaultKey = button }, availableWhileLockedIn = true };
        var forward = Act("Alarm Forward", "AlarmForward", InteractablePreset.InteractionKey.scrollAxisUp);
        var back = Act("Alarm Back", "AlarmBack", InteractablePreset.InteractionKey.scrollAxisDown);
        var toggle = Act("Switch Hours/Minutes", "SwitchHoursMinutes", InteractablePreset.InteractionKey.alternative);
        var getUp = Act("Get Up", "Return", InteractablePreset.InteractionKey.jump);
        var chair = new InteractablePreset { name = "Chair" };
        chair.actionSets[0].AddRange(new[] { Act("Pass Time", "PassTime", InteractablePreset.InteractionKey.primary), getUp });
        chair.actionSets[1].AddRange(new[] { forward, back, toggle, Act("Confirm", "Confirm", InteractablePreset.InteractionKey.primary), getUp });
        chair.actionSets[2].AddRange(new[] { forward, back, toggle, Act("Cancel", "Cancel", InteractablePreset.InteractionKey.secondary), getUp });
        return chair;
    }

    // The game's own pass time on a chair: locked in, then the alarm-setting menu.
    public static void Sit()
    {
        InteractionController.Instance.SetLockedInInteractionMode(Chair, 0, true);
        ActionController.Instance.PassTime(Chair, Chair.node, Player.Instance);
    }

    // The game's own work for one frame, before the plug-in's components.
    public static void Update()
    {
        var player = Player.Instance;
        if (player.autoTravelActive != travelling)
        {
            travelling = player.autoTravelActive;
            SessionData.Instance.SetTimeSpeed(travelling ? SessionData.TimeSpeed.Fastest : SessionData.TimeSpeed.Normal);
        }
        SessionData.Instance.Tick();
        ActionController.Instance.Tick();
        TelephoneController.Instance.Tick();
        // Made with new rather than through Engine.AddComponent, so the frame loop never calls its
        // Update; it runs here instead, before the locked-in input is read.
        Unstuck.Update();
        var locked = InteractionController.Instance.lockedInInteraction;
        if (locked == null)
        {
            var p = player.transform.position;
            if (Input.GetKeyDown(KeyCode.W)) p.z += 0.5f;
            if (Input.GetKeyDown(KeyCode.S)) p.z -= 0.5f;
            if (Input.GetKeyDown(KeyCode.A)) p.x -= 0.5f;
            if (Input.GetKeyDown(KeyCode.D)) p.x += 0.5f;
            player.transform.position = p;
            return;
        }
        locked.UpdateCurrentActions();
        foreach (var entry in locked.currentActions)
            if (InputController.ButtonDown(entry.Key)) { locked.OnInteraction(entry.Value.currentAction, player); break; }
    }

    public static bool MoveKeyDown() => Input.GetKeyDown(KeyCode.W) || Input.GetKeyDown(KeyCode.A) || Input.GetKeyDown(KeyCode.S) || Input.GetKeyDown(KeyCode.D);

    // The prompts the game shows now: each button's keys and its text.
    public static void Prompts()
    {
        var locked = InteractionController.Instance.lockedInInteraction;
        if (locked == null) { Engine.Print("[Prompt] none"); return; }
        locked.UpdateCurrentActions();
        Engine.Print("[Prompt] " + locked.GetName());
        foreach (var entry in locked.currentActions)
            Engine.Print($"[Prompt] {string.Join("/", InputController.Keys(entry.Key))}: {Interactable.GetActionText(entry.Value.currentAction.interactionName)}");
    }
}
