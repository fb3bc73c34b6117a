/*
 * Holds the bypass on/off flag that the Harmony postfixes read, saves it with the game, and
 * exposes it as a toolbar button in flight, tracking station, space center and map view. OnAwake
 * loads the two icons and subscribes to launcher events. The button is added when the launcher
 * becomes ready and removed when it unreadies or the scenario is destroyed. OnLoad restores the
 * flag, each click flips it, and OnSave writes it back.
 */
using UnityEngine;
using KSP.UI.Screens;

namespace CommNetBypass
{
    [KSPScenario(ScenarioCreationOptions.AddToAllGames,
        GameScenes.FLIGHT, GameScenes.TRACKSTATION, GameScenes.SPACECENTER)]
    public class CommNetBypassScenario : ScenarioModule
    {
        // Icons live at GameData/CommNetBypass/Textures/ with these names.
        private const string TexOn = "CommNetBypass/Textures/commnet_on";
        private const string TexOff = "CommNetBypass/Textures/commnet_off";

        private ApplicationLauncherButton button;
        private Texture2D texOn, texOff;

        /// <summary>
        /// Static so the patcher can read it without a scenario instance; it keeps its last value
        /// until OnLoad or a click changes it.
        /// </summary>
        public static bool BypassActive { get; private set; }

        public override void OnAwake()
        {
            base.OnAwake();
            texOn = GameDatabase.Instance.GetTexture(TexOn, false);
            texOff = GameDatabase.Instance.GetTexture(TexOff, false);
            if (texOn == null || texOff == null)
            {
                Log.Error("Icon texture missing: expected GameData/CommNetBypass/Textures/commnet_on.png and CommNetBypass/Textures/commnet_off.png");
            }

            GameEvents.onGUIApplicationLauncherReady.Add(AddButton);
            GameEvents.onGUIApplicationLauncherUnreadifying.Add(OnLauncherUnready);
            Log.Info("Scenario started in " + HighLogic.LoadedScene.ToString());

            // Launcher may already be ready if we loaded mid-game.
            if (ApplicationLauncher.Ready) AddButton();
        }

        public override void OnLoad(ConfigNode node)
        {
            bool active = false;
            // The & yields false when the key is missing, so old saves start with the bypass off.
            BypassActive = node.TryGetValue("bypassActive", ref active) & active;
            Log.Info("Loaded: bypass " + (BypassActive ? "ON" : "OFF"));
            // OnLoad can run after the button already exists, so its icon is refreshed to match
            // the loaded flag.
            UpdateIcon();
        }

        public override void OnSave(ConfigNode node)
        {
            node.SetValue("bypassActive", BypassActive, true);
        }

        private void AddButton()
        {
            // Prevents a second button when both the ready event and the direct call in OnAwake
            // fire.
            if (button != null || ApplicationLauncher.Instance == null) return;
            // One handler serves both on and off, so every click toggles; the off texture is shown
            // while the bypass is active.
            button = ApplicationLauncher.Instance.AddModApplication(
                OnClick, OnClick, null, null, null, null,
                ApplicationLauncher.AppScenes.FLIGHT | ApplicationLauncher.AppScenes.SPACECENTER |
                    ApplicationLauncher.AppScenes.TRACKSTATION | ApplicationLauncher.AppScenes.MAPVIEW,
                BypassActive ? texOff : texOn);
            Log.Info("Toolbar button added");
        }

        private void OnLauncherUnready(GameScenes scene)
        {
            RemoveButton();
        }

        private void RemoveButton()
        {
            if (button != null && ApplicationLauncher.Instance != null)
                ApplicationLauncher.Instance.RemoveModApplication(button);
            // Cleared even when the launcher is gone, so a later AddButton creates a fresh button.
            button = null;
        }

        private void OnClick()
        {
            BypassActive = !BypassActive;
            UpdateIcon();
            // Returns the button to its unpressed look, so the texture alone shows the state.
            if (button != null) button.SetFalse(false);
            Log.Info("Bypass " + (BypassActive ? "ON" : "OFF"));
            ScreenMessages.PostScreenMessage(
                BypassActive ? "CommNet bypassed: probes controllable without signal" : "CommNet active: probes need a signal",
                3f, ScreenMessageStyle.UPPER_LEFT);
        }

        private void UpdateIcon()
        {
            if (button != null) button.SetTexture(BypassActive ? texOff : texOn);
        }

        private void OnDestroy()
        {
            // Unsubscribing stops these game-wide events from calling into a destroyed scenario.
            GameEvents.onGUIApplicationLauncherReady.Remove(AddButton);
            GameEvents.onGUIApplicationLauncherUnreadifying.Remove(OnLauncherUnready);
            RemoveButton();
        }
    }
}
