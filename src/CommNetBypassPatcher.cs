/*
 * Applies Harmony postfixes at startup to three CommNetVessel methods so that, while the toolbar
 * toggle is on, a vessel with a qualifying probe command source gets its private control state
 * overwritten and its reported control level raised to FULL. Awake finds each target by name and
 * patches it. From then on the postfixes run after every call to the original methods. They read
 * the static BypassActive flag and the reflected controlState field, and both rely on
 * HasWorkingProbe to scan the vessel's command sources.
 */
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace CommNetBypass
{
    [KSPAddon(KSPAddon.Startup.Instantly, true)]
    public class CommNetBypassPatcher : MonoBehaviour
    {
        /// <summary>
        /// Looked up once by name because controlState is not public; if the name is absent this
        /// stays null and PostfixForceState does nothing.
        /// </summary>
        private static readonly FieldInfo ControlStateField =
            AccessTools.Field(typeof(CommNet.CommNetVessel), "controlState");

        // Raw CommNet.VesselControlState flag values used by the postfixes.
        private const CommNet.VesselControlState ProbeFlag = (CommNet.VesselControlState)2;
        private const CommNet.VesselControlState SkipFlag = (CommNet.VesselControlState)4;
        /// <summary>
        /// Tested with a nonzero AND, so a source matches if either bit of 24 (8 or 16) is set.
        /// </summary>
        private const CommNet.VesselControlState PartialOrFullFlags = (CommNet.VesselControlState)24;
        /// <summary>
        /// Written whole rather than OR-ed in, so it replaces every bit of the previous state.
        /// </summary>
        private const CommNet.VesselControlState ForcedState = (CommNet.VesselControlState)18;

        private void Awake()
        {
            // The id marks these patches as this mod's within Harmony.
            var harmony = new Harmony("CommNetBypass");
            var vesselType = typeof(CommNet.CommNetVessel);
            var owner = typeof(CommNetBypassPatcher);

            // Both state-update methods share one postfix, so the forced state is reapplied
            // whichever of them recomputes it last.
            TryPatch(harmony, AccessTools.Method(vesselType, "UpdateControlState"), owner, "PostfixForceState");
            TryPatch(harmony, AccessTools.Method(vesselType, "OnNetworkPostUpdate"), owner, "PostfixForceState");
            TryPatch(harmony, AccessTools.Method(vesselType, "GetControlLevel"), owner, "PostfixControlLevel");

            if (ControlStateField == null)
            {
                Log.Error("CommNetVessel.controlState field not found");
            }
            // Keeps the patcher alive across scene changes; together with the once flag on
            // KSPAddon, Awake patches a single time per game session.
            DontDestroyOnLoad(gameObject);
        }

        private static void TryPatch(Harmony harmony, MethodInfo target, System.Type owner, string postfix)
        {
            // A missing method only skips that patch; the remaining targets are still tried.
            if (target == null)
            {
                Log.Error("Could not find a CommNetVessel method to patch for " + postfix);
                return;
            }
            try
            {
                harmony.Patch(target,
                    postfix: new HarmonyMethod(owner.GetMethod(postfix, BindingFlags.Static | BindingFlags.NonPublic)));
                Log.Info("Patched CommNetVessel." + target.Name);
            }
            catch (System.Exception e)
            {
                Log.Error("Failed to patch CommNetVessel." + target.Name + ": " + e);
            }
        }

        private static void PostfixForceState(CommNet.CommNetVessel __instance)
        {
            if (!CommNetBypassScenario.BypassActive || __instance == null) return;
            if (ControlStateField == null) return;

            var state = (CommNet.VesselControlState)ControlStateField.GetValue(__instance);
            // Any state with bit 4 set is left as the original method computed it.
            if ((state & SkipFlag) != 0) return;

            if (HasWorkingProbe(__instance))
                ControlStateField.SetValue(__instance, ForcedState);
        }

        private static void PostfixControlLevel(CommNet.CommNetVessel __instance, ref Vessel.ControlLevel __result)
        {
            if (!CommNetBypassScenario.BypassActive || __instance == null) return;
            // A level that is already FULL needs no probe scan.
            if (__result == Vessel.ControlLevel.FULL) return;
            if (HasWorkingProbe(__instance))
                __result = Vessel.ControlLevel.FULL;
        }

        private static bool HasWorkingProbe(CommNet.CommNetVessel cv)
        {
            var sources = cv.CommandSources;
            if (sources == null) return false;

            for (int i = 0; i < sources.Count; i++)
            {
                var s = sources[i];
                if (s == null) continue;
                var st = s.GetControlSourceState();
                // Example: a source state of 10 (bits 2 and 8) passes; 2 alone or 8 alone fails.
                if ((st & ProbeFlag) != 0 &&
                    (st & PartialOrFullFlags) != 0)
                    return true;
            }
            // An empty list, or one holding only nulls, returns false, so nothing is forced.
            return false;
        }
    }
}
