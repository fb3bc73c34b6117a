// A plain stand-in for the game's own Assembly-CSharp, which can't be had here, written from its
// callers in this project.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public class KSPAddon : Attribute
{
    public enum Startup { Instantly }
    public KSPAddon(Startup startup, bool once) { }
}

public enum ScenarioCreationOptions { AddToAllGames }

public enum GameScenes { SPACECENTER, FLIGHT, TRACKSTATION }

public class KSPScenario : Attribute
{
    public KSPScenario(ScenarioCreationOptions options, params GameScenes[] scenes) { }
}

public class ScenarioModule : MonoBehaviour
{
    private void Awake() { OnAwake(); }
    public virtual void OnAwake() { }
    public virtual void OnLoad(ConfigNode node) { }
    public virtual void OnSave(ConfigNode node) { }
}

// Holds `name = value` lines, loaded from and saved to a file.
public class ConfigNode
{
    private readonly Dictionary<string, string> values = new Dictionary<string, string>();

    public static ConfigNode Load(string path)
    {
        var node = new ConfigNode();
        if (File.Exists(path))
            foreach (var kv in File.ReadAllLines(path).Select(l => l.Split(new[] { '=' }, 2)).Where(kv => kv.Length == 2))
                node.values[kv[0].Trim()] = kv[1].Trim();
        return node;
    }

    public void Save(string path)
    {
        File.WriteAllLines(path, values.Select(v => v.Key + " = " + v.Value));
    }

    public bool TryGetValue(string name, ref bool value)
    {
        string s;
        return values.TryGetValue(name, out s) && bool.TryParse(s, out value);
    }

    public void SetValue(string name, bool value, bool createIfNotFound)
    {
        values[name] = value.ToString();
    }
}

public class GameDatabase
{
    public static readonly GameDatabase Instance = new GameDatabase();

    // The texture in GameData/<url>.png under the current folder, or null when there is none.
    public Texture2D GetTexture(string url, bool asNormalMap)
    {
        return File.Exists(Path.Combine("GameData", url + ".png")) ? new Texture2D { name = url } : null;
    }
}

public class BaseEvent<D> where D : Delegate
{
    protected readonly List<D> handlers = new List<D>();
    public void Add(D handler) { handlers.Add(handler); }
    public void Remove(D handler) { handlers.Remove(handler); }
}

public class EventVoid : BaseEvent<Action>
{
    public void Fire() { handlers.ForEach(a => a()); }
}

public class EventData<T> : BaseEvent<Action<T>>
{
    public void Fire(T data) { handlers.ForEach(a => a(data)); }
}

public static class GameEvents
{
    public static readonly EventVoid onGUIApplicationLauncherReady = new EventVoid();
    public static readonly EventData<GameScenes> onGUIApplicationLauncherUnreadifying = new EventData<GameScenes>();
}

public static class HighLogic
{
    public static GameScenes LoadedScene;
}

public enum ScreenMessageStyle { UPPER_LEFT }

public static class ScreenMessages
{
    public static void PostScreenMessage(string message, float duration, ScreenMessageStyle style)
    {
        Console.WriteLine("Screen message: " + message);
    }
}

public class Vessel
{
    public enum ControlLevel { NONE, PARTIAL, FULL }
}

namespace KSP.UI.Screens
{
    public class ApplicationLauncher
    {
        public enum AppScenes { FLIGHT = 1, SPACECENTER = 2, TRACKSTATION = 4, MAPVIEW = 8 }

        public static bool Ready;
        public static ApplicationLauncher Instance;
        public readonly List<ApplicationLauncherButton> Buttons = new List<ApplicationLauncherButton>();

        public ApplicationLauncherButton AddModApplication(Action onTrue, Action onFalse, Action onHover,
            Action onHoverOut, Action onEnable, Action onDisable, AppScenes visibleInScenes, Texture2D texture)
        {
            var b = new ApplicationLauncherButton { onTrue = onTrue, onFalse = onFalse, Texture = texture };
            Buttons.Add(b);
            return b;
        }

        public void RemoveModApplication(ApplicationLauncherButton button) { Buttons.Remove(button); }
    }

    // A toggle: a click flips it and calls onTrue or onFalse.
    public class ApplicationLauncherButton
    {
        internal Action onTrue, onFalse;
        public bool IsOn { get; private set; }
        public Texture2D Texture { get; internal set; }

        public void Click()
        {
            IsOn = !IsOn;
            (IsOn ? onTrue : onFalse)();
        }

        public void SetFalse(bool makeCall) { IsOn = false; }

        public void SetTexture(Texture2D texture) { Texture = texture; }
    }
}
