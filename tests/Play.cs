/*
 * Drives a Host with text commands and reads results from the bodies it creates. Run builds a host
 * and feeds it lines in order, and Then feeds more lines to the same host. The remaining
 * extensions measure health lost, stun state and the current state of a named state machine.
 */
using System.IO;
using System.Linq;
using RoR2;
using UnityEngine;
using Xunit;

// The plug-in registers global content and hooks, and the world is one: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Natsu.Tests
{
    /// <summary>Plays through the example's host, as a user types its commands.</summary>
    internal static class Play
    {
        public static Host Run(params string[] lines) => Run(TextWriter.Null, lines);

        public static Host Run(TextWriter output, params string[] lines)
        {
            var host = new Host(output);
            Then(host, lines);
            return host;
        }

        public static Host Then(this Host host, params string[] lines)
        {
            foreach (var line in lines) host.Run(line);
            return host;
        }

        public static CharacterBody Enemy(this Host host, int index) => host.enemies.ElementAt(index);
        public static float Lost(this CharacterBody body) => body.maxHealth - body.healthComponent.health;
        public static ChildLocator Locator(this CharacterBody body) => body.modelLocator.modelTransform.GetComponent<ChildLocator>();

        public static bool Stunned(this CharacterBody body, out float duration)
        {
            // nextState is checked before state, so a stun that is set but not yet entered already
            // counts; the first machine holding a StunState wins.
            var stun = body.GetComponents<EntityStateMachine>().Select(m => (m.nextState ?? m.state) as EntityStates.StunState).FirstOrDefault(s => s != null);
            // Duration is 0 when no machine holds a stun.
            duration = stun?.stunDuration ?? 0f;
            return stun != null;
        }

        public static string State(this CharacterBody body, string machine) =>
            EntityStateMachine.FindByCustomName(body.gameObject, machine).state?.GetType().Name;
    }
}
