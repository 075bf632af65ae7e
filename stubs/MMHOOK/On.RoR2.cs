// Stand-in for MMHOOK's On.RoR2 hooks: each event wraps one of the game's methods; the hooks run
// in a chain around the original (the newest outermost), each given the next as orig, and the
// game's own callers go through Chain.
using System.Collections.Generic;
using UnityEngine;

namespace On.RoR2
{
    internal static class Hooks
    {
        /// <summary>Wraps the original in each hook in turn, so the newest runs outermost.</summary>
        internal static TOrig Chain<THook, TOrig>(List<THook> hooks, TOrig original, System.Func<THook, TOrig, TOrig> wrap)
        {
            foreach (var hook in hooks.ToArray()) original = wrap(hook, original);
            return original;
        }
    }

    public static class HealthComponent
    {
        public delegate void orig_TakeDamage(global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo);
        public delegate void hook_TakeDamage(orig_TakeDamage orig, global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo);
        private static readonly List<hook_TakeDamage> takeDamage = new List<hook_TakeDamage>();
        public static event hook_TakeDamage TakeDamage { add => takeDamage.Add(value); remove => takeDamage.Remove(value); }

        internal static orig_TakeDamage Chain(orig_TakeDamage original) => Hooks.Chain(takeDamage, original, (hook, inner) => (s, d) => hook(inner, s, d));
    }

    public static class GlobalEventManager
    {
        public delegate void orig_OnHitEnemy(global::RoR2.GlobalEventManager self, global::RoR2.DamageInfo damageInfo, GameObject victim);
        public delegate void hook_OnHitEnemy(orig_OnHitEnemy orig, global::RoR2.GlobalEventManager self, global::RoR2.DamageInfo damageInfo, GameObject victim);
        private static readonly List<hook_OnHitEnemy> onHitEnemy = new List<hook_OnHitEnemy>();
        public static event hook_OnHitEnemy OnHitEnemy { add => onHitEnemy.Add(value); remove => onHitEnemy.Remove(value); }

        internal static orig_OnHitEnemy Chain(orig_OnHitEnemy original) => Hooks.Chain(onHitEnemy, original, (hook, inner) => (s, d, v) => hook(inner, s, d, v));
    }

    public static class CharacterBody
    {
        public delegate void orig_OnBuffFirstStackGained(global::RoR2.CharacterBody self, global::RoR2.BuffDef buffDef);
        public delegate void hook_OnBuffFirstStackGained(orig_OnBuffFirstStackGained orig, global::RoR2.CharacterBody self, global::RoR2.BuffDef buffDef);
        private static readonly List<hook_OnBuffFirstStackGained> onBuffFirstStackGained = new List<hook_OnBuffFirstStackGained>();
        public static event hook_OnBuffFirstStackGained OnBuffFirstStackGained { add => onBuffFirstStackGained.Add(value); remove => onBuffFirstStackGained.Remove(value); }

        internal static orig_OnBuffFirstStackGained Chain(orig_OnBuffFirstStackGained original) => Hooks.Chain(onBuffFirstStackGained, original, (hook, inner) => (s, b) => hook(inner, s, b));

        public delegate void orig_RecalculateStats(global::RoR2.CharacterBody self);
        public delegate void hook_RecalculateStats(orig_RecalculateStats orig, global::RoR2.CharacterBody self);
        private static readonly List<hook_RecalculateStats> recalculateStats = new List<hook_RecalculateStats>();
        public static event hook_RecalculateStats RecalculateStats { add => recalculateStats.Add(value); remove => recalculateStats.Remove(value); }

        internal static orig_RecalculateStats Chain(orig_RecalculateStats original) => Hooks.Chain(recalculateStats, original, (hook, inner) => s => hook(inner, s));
    }
}
