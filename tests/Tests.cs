using System;
using System.Collections.Generic;
using System.IO;
using CommNet;
using CommNetBypass;
using KSP.UI.Screens;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class Tests : IDisposable
{
    private readonly List<CommNetBypassScenario> scenarios = new List<CommNetBypassScenario>();

    static Tests()
    {
        // As the game starts a KSPAddon: its Awake patches CommNetVessel.
        new GameObject().AddComponent<CommNetBypassPatcher>();
    }

    public Tests()
    {
        ApplicationLauncher.Instance = new ApplicationLauncher();
        ApplicationLauncher.Ready = true;
    }

    public void Dispose() { scenarios.ForEach(UnityEngine.Object.Destroy); }

    private static List<ApplicationLauncherButton> Buttons => ApplicationLauncher.Instance.Buttons;

    private CommNetBypassScenario Start()
    {
        var s = new GameObject().AddComponent<CommNetBypassScenario>();
        scenarios.Add(s);
        return s;
    }

    private static ConfigNode Save(string text)
    {
        var path = Path.GetTempFileName();
        File.WriteAllText(path, text);
        return ConfigNode.Load(path);
    }

    private void SetBypass(bool on)
    {
        var s = Start();
        s.OnLoad(Save("bypassActive = " + on));
        UnityEngine.Object.Destroy(s);
    }

    private static CommNetVessel VesselWith(params int[] states)
    {
        var v = new CommNetVessel();
        v.CommandSources.Add(null);
        foreach (var s in states) v.CommandSources.Add(new CommandSource { State = (VesselControlState)s });
        return v;
    }

    // Every vessel also carries a null source, which never counts.
    [Theory]
    [InlineData(new[] { 10 }, 18)]
    [InlineData(new[] { 18, 4 }, 6)]
    [InlineData(new[] { 2 }, 2)]
    [InlineData(new[] { 2, 9 }, 11)]
    public void BypassForcesTheStateOfAWorkingProbeOnly(int[] sources, int state)
    {
        SetBypass(true);
        var updated = VesselWith(sources);
        updated.UpdateControlState();
        var networked = VesselWith(sources);
        networked.OnNetworkPostUpdate();
        Assert.Equal(state, (int)updated.ControlState);
        Assert.Equal(state, (int)networked.ControlState);
    }

    [Fact]
    public void BypassGivesFullControlAndOffLeavesTheGamesResult()
    {
        SetBypass(true);
        Assert.Equal(Vessel.ControlLevel.FULL, VesselWith(18).GetControlLevel());
        var partial = VesselWith(9);
        partial.UpdateControlState();
        Assert.Equal(Vessel.ControlLevel.PARTIAL, partial.GetControlLevel());
        SetBypass(false);
        var v = VesselWith(18);
        v.UpdateControlState();
        v.OnNetworkPostUpdate();
        Assert.Equal(2, (int)v.ControlState);
        Assert.Equal(Vessel.ControlLevel.NONE, v.GetControlLevel());
    }

    [Fact]
    public void ButtonIsAddedOnceWhetherTheLauncherIsReadyBeforeOrAfter()
    {
        Start();
        GameEvents.onGUIApplicationLauncherReady.Fire();
        Assert.Single(Buttons);
        ApplicationLauncher.Ready = false;
        ApplicationLauncher.Instance = new ApplicationLauncher();
        Start();
        Assert.Empty(Buttons);
        ApplicationLauncher.Ready = true;
        GameEvents.onGUIApplicationLauncherReady.Fire();
        Assert.Single(Buttons);
    }

    [Fact]
    public void ClickTogglesTheBypassAndItsIcon()
    {
        SetBypass(false);
        Start();
        var b = Assert.Single(Buttons);
        Assert.EndsWith("commnet_on", b.Texture.name);
        b.Click();
        Assert.True(CommNetBypassScenario.BypassActive);
        Assert.EndsWith("commnet_off", b.Texture.name);
        Assert.False(b.IsOn);
        b.Click();
        Assert.False(CommNetBypassScenario.BypassActive);
        Assert.EndsWith("commnet_on", b.Texture.name);
    }

    [Fact]
    public void SaveKeepsTheFlag()
    {
        var s = Start();
        var saved = new ConfigNode();
        bool value = false;
        s.OnLoad(Save("bypassActive = True"));
        Assert.EndsWith("commnet_off", Assert.Single(Buttons).Texture.name);
        s.OnSave(saved);
        Assert.True(saved.TryGetValue("bypassActive", ref value) && value);
        s.OnLoad(Save("bypassActive = yes"));
        Assert.False(CommNetBypassScenario.BypassActive);
        s.OnLoad(Save("bypassActive = True"));
        s.OnLoad(new ConfigNode());
        s.OnSave(saved);
        Assert.True(saved.TryGetValue("bypassActive", ref value) && !value);
    }

    [Fact]
    public void UnreadyAndDestroyRemoveTheButton()
    {
        SetBypass(true);
        var s = Start();
        GameEvents.onGUIApplicationLauncherUnreadifying.Fire(GameScenes.FLIGHT);
        Assert.Empty(Buttons);
        GameEvents.onGUIApplicationLauncherReady.Fire();
        Assert.EndsWith("commnet_off", Assert.Single(Buttons).Texture.name);
        UnityEngine.Object.Destroy(s);
        Assert.Empty(Buttons);
        GameEvents.onGUIApplicationLauncherReady.Fire();
        Assert.Empty(Buttons);
    }

    [Fact]
    public void MissingIconIsLoggedAndTheScenarioStillStarts()
    {
        var dir = Environment.CurrentDirectory;
        var console = Console.Out;
        var log = new StringWriter();
        Environment.CurrentDirectory = Directory.CreateDirectory("empty").FullName;
        Console.SetOut(log);
        Start();
        Environment.CurrentDirectory = dir;
        Console.SetOut(console);
        Assert.Contains("Icon texture missing", log.ToString());
        Assert.Contains("Scenario started", log.ToString());
        Assert.Null(Assert.Single(Buttons).Texture);
    }
}
