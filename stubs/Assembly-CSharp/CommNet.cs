// A plain stand-in for the game's CommNet, which can't be had here, written from its callers in
// this project. There is no network, so no vessel has a signal.
using System.Collections.Generic;

namespace CommNet
{
    // Raw flags: 2 probe, 8 partial, 16 full control.
    public enum VesselControlState { }

    public class CommandSource
    {
        public VesselControlState State;
        public VesselControlState GetControlSourceState() { return State; }
    }

    public class CommNetVessel
    {
        private VesselControlState controlState;
        public readonly List<CommandSource> CommandSources = new List<CommandSource>();
        public VesselControlState ControlState { get { return controlState; } }

        public void UpdateControlState() { controlState = SourcesState(); }

        // Runs after the network's update and reads the state again.
        public void OnNetworkPostUpdate() { controlState = SourcesState(); }

        public Vessel.ControlLevel GetControlLevel()
        {
            if (((int)controlState & 16) != 0) return Vessel.ControlLevel.FULL;
            return ((int)controlState & 8) != 0 ? Vessel.ControlLevel.PARTIAL : Vessel.ControlLevel.NONE;
        }

        // Without a signal, a source carrying the probe bit loses its partial and full bits.
        private VesselControlState SourcesState()
        {
            int state = 0;
            foreach (var s in CommandSources)
            {
                if (s == null) continue;
                int st = (int)s.GetControlSourceState();
                state |= (st & 2) != 0 ? st & ~24 : st;
            }
            return (VesselControlState)state;
        }
    }
}
