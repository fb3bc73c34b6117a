// Plays the game's part: loads the add-on, opens the save, readies the toolbar, then takes commands
// from standard input.
using System;
using System.Linq;
using CommNet;
using CommNetBypass;
using KSP.UI.Screens;
using UnityEngine;

public static class Program
{
    public static void Main(string[] args)
    {
        new GameObject().AddComponent<CommNetBypassPatcher>();
        var save = ConfigNode.Load(args[0]);
        HighLogic.LoadedScene = GameScenes.FLIGHT;
        var scenario = new GameObject().AddComponent<CommNetBypassScenario>();
        scenario.OnLoad(save);
        ApplicationLauncher.Instance = new ApplicationLauncher();
        ApplicationLauncher.Ready = true;
        GameEvents.onGUIApplicationLauncherReady.Fire();

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            var words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var buttons = ApplicationLauncher.Instance.Buttons;
            if (line.Trim() == "click" && buttons.Count > 0)
            {
                buttons[0].Click();
                Console.WriteLine("Icon: " + (buttons[0].Texture == null ? "none" : buttons[0].Texture.name));
            }
            else if (words.Length > 0 && words[0] == "vessel" && words.Skip(1).All(w => int.TryParse(w, out _)))
            {
                var vessel = new CommNetVessel();
                vessel.CommandSources.AddRange(words.Skip(1).Select(w => new CommandSource { State = (VesselControlState)int.Parse(w) }));
                vessel.UpdateControlState();
                vessel.OnNetworkPostUpdate();
                Console.WriteLine("Control state " + (int)vessel.ControlState + ", level " + vessel.GetControlLevel());
            }
            else
            {
                Console.WriteLine("Commands: click | vessel S1 S2 ... (raw source states)");
            }
        }

        scenario.OnSave(save);
        save.Save(args[0]);
        GameEvents.onGUIApplicationLauncherUnreadifying.Fire(GameScenes.FLIGHT);
        UnityEngine.Object.Destroy(scenario);
        Console.WriteLine("Toolbar buttons left: " + ApplicationLauncher.Instance.Buttons.Count);
    }
}
