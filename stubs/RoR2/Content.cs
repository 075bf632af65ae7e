// Stand-in for the game's content (RoR2.dll: resources, catalogs, language, RoR2Content): the
// resource keys that Natsu loads give a blank Material or Texture for .mat/.png keys, and the
// prefabs, built here in code with just the children and components that Natsu reads (and one
// enemy body to fight). Catalogs are plain lists that R2API's ContentAddition fills.
using System;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using RoR2.Skills;
using UnityEngine;

namespace RoR2
{
    public enum BuffIndex { None = -1 }

    public class BuffDef : ScriptableObject
    {
        public BuffIndex buffIndex = BuffIndex.None;
        public Sprite iconSprite;
        public Color buffColor = Color.white;
        public bool canStack, isDebuff, isCooldown, isHidden;
        public EliteDef eliteDef;
    }

    public class SurvivorDef : ScriptableObject
    {
        public string cachedName, descriptionToken, outroFlavorToken, mainEndingEscapeFailureFlavorToken;
        public UnlockableDef unlockableDef;
        public Color primaryColor;
        public GameObject bodyPrefab, displayPrefab;
        public float desiredSortPosition;
    }

    public class Language
    {
        internal static readonly Dictionary<string, string> strings = new Dictionary<string, string>();
        public static string GetString(string token) => token != null && strings.TryGetValue(token, out var s) ? s : token;
    }

    /// <summary>The game's catalogs of registered content.</summary>
    public static class ContentManager
    {
        public static readonly List<GameObject> bodyPrefabs = new List<GameObject>(), masterPrefabs = new List<GameObject>();
        public static readonly List<SurvivorDef> survivorDefs = new List<SurvivorDef>();
        public static readonly List<BuffDef> buffDefs = new List<BuffDef>();
        public static readonly List<SkillDef> skillDefs = new List<SkillDef>();
        public static readonly List<SkillFamily> skillFamilies = new List<SkillFamily>();
        public static readonly List<Type> entityStateTypes = new List<Type>();
        public static readonly List<ItemDef> itemDefs = new List<ItemDef>();
    }

    public static class RoR2Content
    {
        public static class Buffs
        {
            public static readonly BuffDef OnFire = Buff("OnFire", true), CrocoRegen = Buff("CrocoRegen", false), AffixRed = Buff("AffixRed", false);

            private static BuffDef Buff(string name, bool isDebuff)
            {
                // Buff indices follow creation order in this stub. In the game, BuffCatalog
                // assigns them when it initializes.
                var buff = new BuffDef { name = name, isDebuff = isDebuff, buffIndex = (BuffIndex)ContentManager.buffDefs.Count };
                ContentManager.buffDefs.Add(buff);
                return buff;
            }
        }

        public static class Items
        {
            public static readonly ItemDef CritGlasses = Item("CritGlasses"), Syringe = Item("Syringe"), Hoof = Item("Hoof"), Bear = Item("Bear"), Behemoth = Item("Behemoth");

            private static ItemDef Item(string name)
            {
                var item = new ItemDef { name = name };
                ContentManager.itemDefs.Add(item);
                return item;
            }
        }
    }

    public static class LegacyResourcesAPI
    {
        private const string GamePrefabs = @"
GameObject CommandoBody NetworkIdentity CharacterBody TeamComponent HealthComponent InputBankTest CharacterDirection CharacterMotor CameraTargetParams ModelLocator Interactor InteractionDriver SfxLocator Rigidbody CapsuleCollider KinematicCharacterMotor EntityStateMachine EntityStateMachine EntityStateMachine NetworkStateMachine SetStateOnHurt CharacterDeathBehavior SkillLocator GenericSkill GenericSkill GenericSkill GenericSkill Inventory
 ModelBase 0 -0.9 0
  mdlCommandoDualies Animator ChildLocator CharacterModel RagdollController
   CommandoMesh SkinnedMeshRenderer
   Pelvis 0 1 0 CapsuleCollider
   Chest 0 1.4 0 CapsuleCollider
 CameraPivot 0 1.6 0
 AimOrigin 0 1.4 0
GameObject BeetleBody CharacterBody TeamComponent HealthComponent CharacterMotor ModelLocator EntityStateMachine NetworkStateMachine SetStateOnHurt
 ModelBase
  mdlBeetle ChildLocator HurtBoxGroup
   Hurtbox 0 0.5 0 HurtBox
GameObject CommandoMonsterMaster CharacterMaster
GameObject GenericFootstepDust
GameObject SimpleDotCrosshair
GameObject OmniExplosionVFXLemurianBruiserFireballImpact
GameObject MercSwordSlash DestroyOnTimer
 SwingTrail ParticleSystemRenderer
GameObject BrotherDashEffect EffectComponent VFXAttributes DestroyOnTimer
 Flash,_White
 Dash ParticleSystemRenderer
 Donut ParticleSystemRenderer
 Donut,_Distortion
 Point_light Light
";
        private static Dictionary<string, UnityEngine.Object> prefabs;
        private static readonly Dictionary<string, UnityEngine.Object> loaded = new Dictionary<string, UnityEngine.Object>();

        public static T Load<T>(string path) where T : UnityEngine.Object
        {
            lock (loaded)
            {
                if (!loaded.TryGetValue(path, out var asset)) loaded[path] = asset = Build(path);
                return asset as T;
            }
        }

        private static UnityEngine.Object Build(string path)
        {
            var stem = path.Substring(path.LastIndexOf('/') + 1);
            if (path.EndsWith(".png")) return new Texture2D { name = stem.Substring(0, stem.Length - 4) };
            if (path.EndsWith(".mat")) return new Material(stem.Substring(0, stem.Length - 4));
            // Any key under materials/, like any .png or .mat key above, yields a new blank asset
            // named after its last segment, even when the game has no such asset. The game's
            // resource loading gives null for a key it lacks.
            if (path.StartsWith("materials/")) return new Material(stem);
            if (prefabs == null)
            {
                prefabs = AssetBundle.Parse(GamePrefabs);
                WireCommando((GameObject)prefabs["CommandoBody"]);
                WireEnemy((GameObject)prefabs["BeetleBody"]);
            }
            return prefabs.TryGetValue(stem.Replace(".prefab", ""), out var prefab) ? prefab : null;
        }

        private static EntityStateMachine[] WireMachines(GameObject body, params string[] names)
        {
            var machines = body.GetComponentsInChildren<EntityStateMachine>();
            for (int i = 0; i < names.Length; i++)
            {
                machines[i].customName = names[i];
                machines[i].mainStateType = new SerializableEntityStateType(i == 0 ? typeof(GenericCharacterMain) : typeof(Idle));
                if (i > 0) machines[i].initialStateType = machines[i].mainStateType;
            }
            body.GetComponent<NetworkStateMachine>().stateMachines = machines;
            body.GetComponent<SetStateOnHurt>().targetStateMachine = machines[0];
            var modelLocator = body.GetComponent<ModelLocator>();
            modelLocator.modelBaseTransform = body.transform.Find("ModelBase");
            modelLocator.modelTransform = modelLocator.modelBaseTransform.children[0];
            return machines;
        }

        private static void WireCommando(GameObject body)
        {
            var machines = WireMachines(body, "Body", "Weapon", "Slide");
            body.GetComponent<CharacterDeathBehavior>().deathStateMachine = machines[0];
            body.GetComponent<CameraTargetParams>().cameraParams = new CharacterCameraParams { name = "ccpStandard" };
            var skills = body.GetComponents<GenericSkill>();
            var locator = body.GetComponent<SkillLocator>();
            (locator.primary, locator.secondary, locator.utility, locator.special) = (skills[0], skills[1], skills[2], skills[3]);

            var model = body.GetComponent<ModelLocator>().modelTransform;
            var ragdoll = model.GetComponent<RagdollController>();
            ragdoll.bones = new[] { model.Find("Pelvis"), model.Find("Chest") };
            foreach (var bone in ragdoll.bones) bone.GetComponent<Collider>().material = new PhysicMaterial { name = "physmatRagdoll" };

            var characterModel = model.GetComponent<CharacterModel>();
            characterModel.body = body.GetComponent<CharacterBody>();
            characterModel.baseRendererInfos = new[]
            {
                new CharacterModel.RendererInfo { renderer = model.Find("CommandoMesh").GetComponent<SkinnedMeshRenderer>(), defaultMaterial = new Material("matCommandoDualies") }
            };
            characterModel.itemDisplayRuleSet = ScriptableObject.CreateInstance<ItemDisplayRuleSet>();
            characterModel.itemDisplayRuleSet.keyAssetRuleGroups = new[]
            {
                Rules(RoR2Content.Items.CritGlasses, "Head"),
                Rules(RoR2Content.Items.Syringe, "UpperArmR", "LowerArmL"),
                Rules(RoR2Content.Items.Hoof, "CalfL"),
                Rules(RoR2Content.Items.Bear, "Chest"),
                Rules(RoR2Content.Items.Behemoth, "GunR"),
            };
        }

        private static ItemDisplayRuleSet.KeyAssetRuleGroup Rules(ItemDef item, params string[] childNames)
        {
            var display = new GameObject("Display" + item.name);
            display.isPrefab = true;
            return new ItemDisplayRuleSet.KeyAssetRuleGroup
            {
                keyAsset = item,
                displayRuleGroup = new DisplayRuleGroup
                {
                    rules = childNames.Select((childName, i) => new ItemDisplayRule
                    {
                        ruleType = ItemDisplayRuleType.ParentedPrefab, followerPrefab = display, childName = childName,
                        localPos = new Vector3(0f, 0.1f * (i + 1), 0f), localAngles = new Vector3(0f, 90f * i, 0f), localScale = Vector3.one * 0.5f
                    }).ToArray()
                }
            };
        }

        /// <summary>A stand-in foe with no armor and plenty of health.</summary>
        private static void WireEnemy(GameObject enemy)
        {
            WireMachines(enemy, "Body");
            var body = enemy.GetComponent<CharacterBody>();
            (body.baseNameToken, body.baseMaxHealth, body.baseDamage, body.baseMoveSpeed) = ("BEETLE_BODY_NAME", 1000f, 10f, 6f);
            enemy.GetComponent<HealthComponent>().health = 1000f;
            enemy.GetComponent<TeamComponent>().teamIndex = TeamIndex.Monster;
            var hurtBox = enemy.GetComponentInChildren<HurtBox>();
            hurtBox.healthComponent = enemy.GetComponent<HealthComponent>();
            hurtBox.isBullseye = true;
            var group = enemy.GetComponentInChildren<HurtBoxGroup>();
            (group.hurtBoxes, group.mainHurtBox, group.bullseyeCount) = (new[] { hurtBox }, hurtBox, 1);
        }
    }
}
