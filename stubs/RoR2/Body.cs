// Stand-in for the game's character bodies (RoR2.dll): stats from base + level, recomputed through
// the hookable RecalculateStats when buffs change; buffs, timed ones expiring; health that takes
// damage x 100 / (100 + armor); a motor that moves the body by velocity and root motion (no real
// physics); a direction that turns the model; masters that spawn their body; inventories.
using System;
using System.Collections.Generic;
using System.Linq;
using KinematicCharacterController;
using UnityEngine;

namespace RoR2
{
    public enum TeamIndex { None = -1, Neutral, Player, Monster }
    public enum HullClassification { Human, Golem, BeetleQueen }

    public class TeamComponent : MonoBehaviour
    {
        public TeamIndex teamIndex = TeamIndex.None;
        public bool hideAllyCardDisplay;
    }

    public class CharacterBody : MonoBehaviour
    {
        [Flags]
        public enum BodyFlags { None = 0, IgnoreFallDamage = 1, Mechanical = 2, ImmuneToExecutes = 8 }

        public class TimedBuff
        {
            public BuffDef buffDef;
            public float timer;
        }

        public string baseNameToken, subtitleNameToken;
        public BodyFlags bodyFlags;
        public bool rootMotionInMainState, wasLucky, hideCrosshair, isChampion, isBoss;
        public float mainRootSpeed, sprintingSpeedMultiplier = 1.45f;
        public float baseMaxHealth, levelMaxHealth, baseRegen, levelRegen, baseMaxShield, levelMaxShield;
        public float baseMoveSpeed, levelMoveSpeed, baseAcceleration, baseJumpPower, levelJumpPower;
        public float baseDamage, levelDamage, baseAttackSpeed = 1f, levelAttackSpeed, baseCrit, levelCrit, baseArmor, levelArmor;
        public int baseJumpCount = 1;
        public float level = 1f;
        public GameObject _defaultCrosshairPrefab, preferredPodPrefab;
        public Transform aimOriginTransform;
        public HullClassification hullClassification;
        public Texture portraitIcon;
        public GameObject currentVehicle;
        public uint skinIndex;
        public Color bodyColor;

        [NonSerialized] public float maxHealth, regen, maxShield, moveSpeed, acceleration, jumpPower, damage, attackSpeed, crit, armor;
        [NonSerialized] public DamageTrail fireTrail;
        [NonSerialized] public float aimTimer;
        [NonSerialized] private readonly Dictionary<BuffDef, int> buffs = new Dictionary<BuffDef, int>();
        [NonSerialized] public readonly List<TimedBuff> timedBuffs = new List<TimedBuff>();

        public TeamComponent teamComponent => GetComponent<TeamComponent>();
        public HealthComponent healthComponent => GetComponent<HealthComponent>();
        public SkillLocator skillLocator => GetComponent<SkillLocator>();
        public InputBankTest inputBank => GetComponent<InputBankTest>();
        public CharacterMotor characterMotor => GetComponent<CharacterMotor>();
        public ModelLocator modelLocator => GetComponent<ModelLocator>();
        public Inventory inventory => GetComponent<Inventory>();

        private void Awake() => RecalculateStats();

        public void RecalculateStats() => On.RoR2.CharacterBody.Chain(body => body.ComputeStats())(this);

        private void ComputeStats()
        {
            float l = level - 1f;
            maxHealth = baseMaxHealth + levelMaxHealth * l;
            regen = baseRegen + levelRegen * l;
            maxShield = baseMaxShield + levelMaxShield * l;
            moveSpeed = baseMoveSpeed + levelMoveSpeed * l;
            acceleration = baseAcceleration;
            jumpPower = baseJumpPower + levelJumpPower * l;
            damage = baseDamage + levelDamage * l;
            attackSpeed = baseAttackSpeed + levelAttackSpeed * l;
            crit = baseCrit + levelCrit * l;
            armor = baseArmor + levelArmor * l;
        }

        public bool HasBuff(BuffDef buffDef) => GetBuffCount(buffDef) > 0;
        public int GetBuffCount(BuffDef buffDef) => buffDef && buffs.TryGetValue(buffDef, out var n) ? n : 0;

        public void AddBuff(BuffDef buffDef)
        {
            int count = GetBuffCount(buffDef);
            if (count > 0 && !buffDef.canStack) return;
            buffs[buffDef] = count + 1;
            if (count == 0) On.RoR2.CharacterBody.Chain((body, b) => body.BuffsChanged())(this, buffDef);
            else BuffsChanged();
        }

        public void RemoveBuff(BuffDef buffDef)
        {
            int count = GetBuffCount(buffDef);
            if (count == 0) return;
            buffs[buffDef] = count - 1;
            BuffsChanged();
        }

        /// <summary>A buff that does not stack has its timer renewed to the longer of the two.</summary>
        public void AddTimedBuff(BuffDef buffDef, float duration)
        {
            var timed = timedBuffs.FirstOrDefault(t => t.buffDef == buffDef);
            if (timed != null && !buffDef.canStack && HasBuff(buffDef))
            {
                timed.timer = Math.Max(timed.timer, duration);
                return;
            }
            timedBuffs.Add(new TimedBuff { buffDef = buffDef, timer = duration });
            AddBuff(buffDef);
        }

        /// <summary>Recomputes the stats; a body with AffixRed leaves a fire trail.</summary>
        private void BuffsChanged()
        {
            if (HasBuff(RoR2Content.Buffs.AffixRed) && !fireTrail)
                fireTrail = new GameObject("FireTrail").AddComponent<DamageTrail>();
            else if (!HasBuff(RoR2Content.Buffs.AffixRed) && fireTrail)
                Destroy(fireTrail.gameObject);
            RecalculateStats();
        }

        public void SetAimTimer(float duration) => aimTimer = duration;

        public bool RollCrit() => UnityEngine.Random.Range(0f, 100f) < crit;

        private void FixedUpdate()
        {
            aimTimer -= Time.fixedDeltaTime;
            foreach (var timed in timedBuffs.ToArray())
            {
                timed.timer -= Time.fixedDeltaTime;
                if (timed.timer > 0f) continue;
                timedBuffs.Remove(timed);
                RemoveBuff(timed.buffDef);
            }
        }
    }

    public class HealthComponent : MonoBehaviour
    {
        public float health, shield, barrier, magnetiCharge, globalDeathEventChanceCoefficient = 1f;
        public CharacterBody body;
        public bool dontShowHealthbar;

        public bool alive => health > 0f;

        private void Awake() => body = GetComponent<CharacterBody>();

        public void TakeDamage(DamageInfo damageInfo) => On.RoR2.HealthComponent.Chain(TakeDamageOriginal)(this, damageInfo);

        private static void TakeDamageOriginal(HealthComponent self, DamageInfo damageInfo)
        {
            if (damageInfo.rejected || !self.alive) return;
            float armor = self.body ? self.body.armor : 0f;
            self.health = Math.Max(0f, self.health - damageInfo.damage * 100f / (100f + armor));
        }

        /// <summary>Changes the body's velocity by force / mass.</summary>
        public void TakeDamageForce(Vector3 force, bool alwaysApply = false, bool disableAirControlUntilCollision = false)
        {
            var motor = GetComponent<CharacterMotor>();
            if (motor) motor.velocity += force / motor.mass;
        }
    }

    public class CharacterMotor : MonoBehaviour, ICharacterController
    {
        public float walkSpeedPenaltyCoefficient = 1f, mass = 100f, airControl = 0.25f;
        public bool muteWalkMotion, disableAirControlUntilCollision, generateParametersOnAwake = true;
        public CharacterDirection characterDirection;
        [NonSerialized] public Vector3 velocity, rootMotion;
        public bool isGrounded = true;

        private void FixedUpdate()
        {
            transform.position += velocity * Time.fixedDeltaTime + rootMotion;
            rootMotion = Vector3.zero;
        }
    }

    public class RootMotionAccumulator : MonoBehaviour { }

    /// <summary>Turns the target transform (the model base) to face the move vector, on the ground plane.</summary>
    public class CharacterDirection : MonoBehaviour
    {
        public Vector3 moveVector;
        public Transform targetTransform, overrideAnimatorForwardTransform;
        public RootMotionAccumulator rootMotionAccumulator;
        public Animator modelAnimator;
        public bool driveFromRootRotation;
        public float turnSpeed = 360f;

        private void FixedUpdate()
        {
            var flat = new Vector3(moveVector.x, 0f, moveVector.z);
            if (targetTransform && flat.sqrMagnitude > 1e-4f) targetTransform.forward = flat;
        }
    }

    public class InputBankTest : MonoBehaviour
    {
        public struct ButtonState
        {
            public bool down;
        }

        public Vector3 moveVector;
        public Vector3 aimDirection = Vector3.forward;
        public ButtonState skill1, skill2, skill3, skill4, jump;
        private CharacterBody body => GetComponent<CharacterBody>();
        public Vector3 aimOrigin => body && body.aimOriginTransform ? body.aimOriginTransform.position : transform.position;
    }

    public class ModelLocator : MonoBehaviour
    {
        public Transform modelTransform, modelBaseTransform;
        public bool dontReleaseModelOnDeath, autoUpdateModelTransform = true, dontDetatchFromParent, noCorpse, normalizeToFloor, preserveModel;
    }

    public class Inventory : MonoBehaviour
    {
        [NonSerialized] public readonly Dictionary<ItemDef, int> items = new Dictionary<ItemDef, int>();
        [field: NonSerialized] public event Action onInventoryChanged;

        public void GiveItem(ItemDef itemDef, int count = 1)
        {
            items[itemDef] = GetItemCount(itemDef) + count;
            onInventoryChanged?.Invoke();
        }

        public int GetItemCount(ItemDef itemDef) => items.TryGetValue(itemDef, out var n) ? n : 0;
    }

    public class CharacterMaster : MonoBehaviour
    {
        public GameObject bodyPrefab;
        public TeamIndex teamIndex = TeamIndex.Monster;

        /// <summary>Spawns its body prefab, live, on its own team.</summary>
        public CharacterBody SpawnBody(Vector3 position, Quaternion rotation)
        {
            var bodyObject = Instantiate(bodyPrefab);
            bodyObject.transform.position = position;
            bodyObject.transform.rotation = rotation;
            bodyObject.GetComponent<TeamComponent>().teamIndex = teamIndex;
            return bodyObject.GetComponent<CharacterBody>();
        }
    }
}
