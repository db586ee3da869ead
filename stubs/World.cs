// Stand-in world the host builds: the player at home (a private address with a door, a phone and a
// housemate), a stranger, and the "Chair" preset; plus the game's own work each frame.
using UnityEngine;

public static class World
{
    public static NewAddress Home, Hallway;
    public static NewDoor HomeDoor;
    public static Telephone HomePhone, HallPhone;
    public static Human Housemate, Stranger;

    public static void Build()
    {
        Hallway = new NewAddress { id = 2, name = "Hallway" };
        Home = new NewAddress { id = 1, name = "Home" };
        var homeNode = new NewNode { gameLocation = Home };
        SessionData.Instance = new SessionData { decimalClock = 8f };
        Player.Instance = new Player { home = Home, humanID = 1, citizenName = "You", currentGameLocation = Home, currentNode = homeNode };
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
    }

    // The game's own work for one frame, before the plug-in's components.
    public static void Update()
    {
        SessionData.Instance.Tick();
    }
}
