// The host's part, shared by the start and the tests: builds the stand-in world, loads the plug-in
// as the loader does, and plays the start's commands (shared/DESIGN.md) on the frame loop.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Unity.IL2CPP;
using UnityEngine;

public static class Host
{
    public static BasePlugin Plugin;

    public static void Start(string configFolder)
    {
        Paths.ConfigPath = configFolder;
        World.Build();
        Engine.GameUpdate = World.Update;
        // Loads the plug-in by assembly name through the runtime's probing, where BepInEx would
        // load each DLL in its plugins folder.
        Plugin = Chainloader.LoadPlugin(Assembly.Load(new AssemblyName("SoDQuickRest")));
    }

    static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);
    static Telephone Phone(string where) => where == "here" ? World.HomePhone : World.HallPhone;

    public static void Do(string line)
    {
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return;
        var player = Player.Instance;
        switch (words[0])
        {
            case "press":
                Engine.Frame(words.Skip(1).Select(k => Enum.Parse<KeyCode>(k, true)).ToArray());
                break;
            case "wait":
                Engine.Run(Number(words[1]));
                break;
            case "hold":
                FirstPersonItemController.Instance.currentItem = words[1] == "nothing" ? null : new FirstPersonItem { name = words[1] };
                break;
            case "set":
                var path = words[1].Split('.');
                object target = path[0] == "session" ? SessionData.Instance : player;
                var field = target.GetType().GetField(path[1]);
                field.SetValue(target, Convert.ChangeType(words[2], field.FieldType, CultureInfo.InvariantCulture));
                break;
            case "clock":
                var s = SessionData.Instance;
                Engine.Print($"[Clock] {(int)s.decimalClock:00}:{(int)(s.decimalClock % 1f * 60f):00}, {s.currentTimeSpeed} x{s.currentTimeMultiplier:0.#}");
                break;
            case "prompts":
                World.Prompts();
                break;
            case "spotted":
                player.seenIllegallyBy.Add(World.Stranger);
                break;
            case "enter":
                player.currentRoom.currentOccupants.Add(World.Stranger);
                break;
            case "coverup":
                MurderController.Instance.coverUpPhone = Phone(words[1]);
                MurderController.Instance.OnVictimKilled();
                break;
            case "answer":
                TelephoneController.Instance.AnswerCall(TelephoneController.Instance.activeCalls[0]);
                break;
            case "hangup":
                TelephoneController.Instance.EndCall(TelephoneController.Instance.activeCalls[0]);
                break;
            case "sit":
                World.Sit();
                break;
            case "phone":
                TelephoneController.Instance.AddActiveCall(new TelephoneController.PhoneCall { toNS = Phone(words[1]) });
                break;
            case "knock":
                var door = new NewDoor();
                door.transform.position = new Vector3(player.transform.position.x + Number(words[1]), 0f, player.transform.position.z);
                door.OnKnock();
                break;
            case "barge":
                World.HomeDoor.Barge(World.Stranger);
                break;
            case "open":
                World.HomeDoor.OnOpen(words[1] == "resident" ? World.Housemate : World.Stranger);
                break;
            case "hit":
                player.RecieveDamage(Number(words[1]), World.Stranger);
                break;
            case "murder":
                MurderController.Instance.OnVictimKilled();
                break;
            case "body":
                MurderController.Instance.OnVictimDiscovery();
                break;
            case "case":
                CasePanelController.Instance.CreateNewCase("New case");
                break;
            default:
                Engine.Print("[Host] unknown command: " + line);
                break;
        }
    }
}
