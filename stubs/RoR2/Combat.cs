// Stand-in for the game's combat (RoR2.dll: DamageInfo, OverlapAttack, hit and hurt boxes,
// GlobalEventManager.OnHitEnemy, SetStateOnHurt, Util, RoR2.Orbs): plain geometry, no physics.
using System;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using RoR2.Orbs;
using UnityEngine;

namespace RoR2
{
    [Flags]
    public enum DamageType : uint
    {
        Generic = 0, NonLethal = 1, BypassArmor = 2, ResetCooldownsOnKill = 4, SlowOnHit = 8, IgniteOnHit = 128,
        Stun1s = 32, BonusToLowHealth = 1 << 18
    }

    public enum DamageColorIndex { Default, Poison, Hopoo, Bleed, Item, Heal }
    public enum ProcType { Behemoth, Missile, ChainLightning }

    public struct ProcChainMask
    {
        private uint mask;
        public bool HasProc(ProcType procType) => (mask & (1u << (int)procType)) != 0;
        public void AddProc(ProcType procType) => mask |= 1u << (int)procType;
    }

    public static class DotController
    {
        public enum DotIndex { None = -1, Bleed, Burn, Helfire, PercentBurn, Poison, StrongerBurn = 10 }
    }

    public class DamageInfo
    {
        public float damage, procCoefficient = 1f;
        public bool crit, rejected;
        public GameObject attacker, inflictor;
        public Vector3 force, position;
        public ProcChainMask procChainMask;
        public DamageType damageType;
        public DamageColorIndex damageColorIndex;
        public DotController.DotIndex dotIndex = DotController.DotIndex.None;
    }

    public struct LayerIndex
    {
        public int intVal;
        public static readonly LayerIndex ragdoll = new LayerIndex { intVal = 10 };
        public static readonly LayerIndex entityPrecise = new LayerIndex { intVal = 22 };
        public static readonly LayerIndex projectile = new LayerIndex { intVal = 14 };
    }

    public class HitBox : MonoBehaviour
    {
        /// <summary>Whether a point is inside the unit cube this transform scales, turns and places.</summary>
        internal bool Contains(Vector3 point)
        {
            var local = Quaternion.Inverse(transform.rotation) * (point - transform.position);
            var half = transform.lossyScale / 2f;
            return Math.Abs(local.x) <= Math.Abs(half.x) && Math.Abs(local.y) <= Math.Abs(half.y) && Math.Abs(local.z) <= Math.Abs(half.z);
        }
    }

    public class HitBoxGroup : MonoBehaviour
    {
        public string groupName;
        public HitBox[] hitBoxes = new HitBox[0];
    }

    public class HurtBox : MonoBehaviour
    {
        public enum DamageModifier { Normal, SniperTarget, Weak, Barrier }
        public HealthComponent healthComponent;
        public HurtBoxGroup hurtBoxGroup;
        public bool isBullseye;
        public DamageModifier damageModifier;
        public int indexInGroup;

        /// <summary>The live hurtboxes of bodies that are alive.</summary>
        internal static IEnumerable<HurtBox> Live() =>
            UnityEngine.Resources.FindObjectsOfTypeAll<HurtBox>().Where(h => h && h.gameObject.isLive && h.healthComponent && h.healthComponent.alive);

        internal TeamIndex teamIndex => healthComponent.body ? healthComponent.body.teamComponent.teamIndex : TeamIndex.None;
    }

    public class HurtBoxGroup : MonoBehaviour
    {
        public HurtBox[] hurtBoxes = new HurtBox[0];
        public HurtBox mainHurtBox;
        public int bullseyeCount;
    }

    public class OverlapAttack
    {
        public GameObject attacker, inflictor, hitEffectPrefab;
        public TeamIndex teamIndex;
        public float damage, procCoefficient = 1f;
        public Vector3 forceVector;
        public bool isCrit;
        public ProcChainMask procChainMask;
        public DamageColorIndex damageColorIndex;
        public DamageType damageType;
        public int maximumOverlapTargets = 100;
        public HitBoxGroup hitBoxGroup;
        private readonly List<HealthComponent> ignoredHealthComponents = new List<HealthComponent>();

        /// <summary>Hits the hurtboxes of other teams inside the group's boxes, each body once per attack.</summary>
        public bool Fire(List<HurtBox> hitResults = null)
        {
            // A hurtbox counts as hit only when its position lies inside one of the boxes in this
            // stub. The game instead overlaps each box with hurtbox colliders through physics, so
            // a body whose collider reaches into a box while its centre stays outside is missed
            // here.
            var hits = HurtBox.Live().Where(h => h.teamIndex != teamIndex && !ignoredHealthComponents.Contains(h.healthComponent)
                && hitBoxGroup.hitBoxes.Any(b => b.Contains(h.transform.position))).Take(maximumOverlapTargets).ToList();
            foreach (var hurtBox in hits)
            {
                if (ignoredHealthComponents.Contains(hurtBox.healthComponent)) continue;
                ignoredHealthComponents.Add(hurtBox.healthComponent);
                var damageInfo = new DamageInfo
                {
                    attacker = attacker, inflictor = inflictor, damage = damage, crit = isCrit, force = forceVector,
                    procChainMask = procChainMask, procCoefficient = procCoefficient, damageType = damageType,
                    damageColorIndex = damageColorIndex, position = hurtBox.transform.position
                };
                // hitEffectPrefab is never used in this stub, so no impact effect is spawned for a
                // hit, unlike the game's OverlapAttack.
                hurtBox.healthComponent.TakeDamage(damageInfo);
                GlobalEventManager.instance.OnHitEnemy(damageInfo, hurtBox.healthComponent.gameObject);
                hitResults?.Add(hurtBox);
            }
            return hits.Count > 0;
        }
    }

    public class GlobalEventManager : MonoBehaviour
    {
        private static GlobalEventManager current;
        public static GlobalEventManager instance => current ? current : current = new GameObject("GlobalEventManager").AddComponent<GlobalEventManager>();

        public void OnHitEnemy(DamageInfo damageInfo, GameObject victim) => On.RoR2.GlobalEventManager.Chain(OnHitEnemyOriginal)(this, damageInfo, victim);

        /// <summary>IgniteOnHit sets the victim on fire; Stun1s stuns it for a second.</summary>
        private static void OnHitEnemyOriginal(GlobalEventManager self, DamageInfo damageInfo, GameObject victim)
        {
            // In this stub only IgniteOnHit and Stun1s do anything, and ignition adds a 4-second
            // OnFire buff rather than the burn damage over time the game inflicts. The on-hit item
            // effects the game applies are absent.
            if (damageInfo.procCoefficient == 0f || damageInfo.rejected || !victim) return;
            if ((damageInfo.damageType & DamageType.IgniteOnHit) != 0)
                victim.GetComponent<CharacterBody>()?.AddTimedBuff(RoR2Content.Buffs.OnFire, 4f);
            if ((damageInfo.damageType & DamageType.Stun1s) != 0)
                SetStateOnHurt.SetStunOnObject(victim, 1f);
        }
    }

    public class SetStateOnHurt : MonoBehaviour
    {
        public EntityStateMachine targetStateMachine;
        public EntityStateMachine[] idleStateMachine = new EntityStateMachine[0];
        public SerializableEntityStateType hurtState;
        public bool canBeStunned = true;

        public void SetStun(float duration)
        {
            // In this stub, stunning leaves idleStateMachine untouched, whereas the game also
            // sends each of those machines to Idle.
            if (canBeStunned && targetStateMachine) targetStateMachine.SetNextState(new StunState { stunDuration = duration });
        }

        public static void SetStunOnObject(GameObject target, float duration) => target.GetComponent<SetStateOnHurt>()?.SetStun(duration);
    }

    public static class Util
    {
        public static uint PlaySound(string soundString, GameObject gameObject) => AkSoundEngine.PostEvent(soundString, gameObject);

        /// <summary>The larger of the hit's and the body's damage, times the coefficient.</summary>
        public static float OnHitProcDamage(float damageThatProccedIt, float damageStat, float procDamage) =>
            Math.Max(damageThatProccedIt, damageStat) * procDamage;
    }
}

namespace RoR2.Orbs
{
    public abstract class Orb
    {
        public Vector3 origin;
        public HurtBox target;

        public abstract void OnArrival();
    }

    public class LightningOrb : Orb
    {
        public enum LightningType { Ukulele, Tesla, BFG }

        public float damageValue, procCoefficient = 1f, range = 20f;
        public bool isCrit;
        public int bouncesRemaining;
        public TeamIndex teamIndex;
        public GameObject attacker;
        public List<HealthComponent> bouncedObjects;
        public ProcChainMask procChainMask;
        public LightningType lightningType;
        public DamageColorIndex damageColorIndex;
        public DamageType damageType;

        /// <summary>The nearest hurtbox of another team within range that was not bounced to yet.</summary>
        public HurtBox PickNextTarget(Vector3 position) => HurtBox.Live()
            .Where(h => h.teamIndex != teamIndex && (bouncedObjects == null || !bouncedObjects.Contains(h.healthComponent)))
            .Where(h => Vector3.Distance(h.transform.position, position) <= range)
            .OrderBy(h => Vector3.Distance(h.transform.position, position)).FirstOrDefault();

        /// <summary>
        /// Arrival deals a single hit in this stub, and bouncesRemaining is ignored. The game's
        /// lightning orb records the target, picks the next one and sends a new orb while bounces
        /// remain.
        /// </summary>
        public override void OnArrival()
        {
            if (!target || !target.healthComponent) return;
            var damageInfo = new DamageInfo
            {
                damage = damageValue, crit = isCrit, attacker = attacker, inflictor = null, procChainMask = procChainMask,
                procCoefficient = procCoefficient, damageColorIndex = damageColorIndex, damageType = damageType, position = target.transform.position
            };
            target.healthComponent.TakeDamage(damageInfo);
            GlobalEventManager.instance.OnHitEnemy(damageInfo, target.healthComponent.gameObject);
        }
    }

    /// <summary>Orbs arrive at once: there is no travel time here.</summary>
    public class OrbManager
    {
        public static readonly OrbManager instance = new OrbManager();
        public void AddOrb(Orb orb) => orb.OnArrival();
    }
}
