/*
 * Registers a playable survivor and its AI counterpart for Risk of Rain 2 as a BepInEx plugin, and
 * adds the combat rules tied to its buffs. Awake runs once at load and builds everything in a
 * fixed order: the asset bundle, the buff prefabs, the body prefab cloned from Commando, the
 * entity states, the survivor and skill definitions, the AI master, the game hooks and then the
 * item displays. The static characterPrefab links these steps. CreatePrefab fills it, and the
 * display clone, skill setup and master all read it afterward. At runtime the hooks pick out this
 * character by a body name containing NatsuBody and react to the special buffs held in Prefabs.
 */
using BepInEx;
using EntityStates;
using EntityStates.Commando;
using KinematicCharacterController;
using R2API;
using R2API.Utils;
using RoR2;
using RoR2.Orbs;
using RoR2.Skills;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using UnityEngine.Rendering;
using SerializableEntityStateType = EntityStates.SerializableEntityStateType;

namespace Natsu
{
    /// <summary>
    /// Requires R2API to load first, and marks the mod as one that every player in a session must
    /// have, at the identical version.
    /// </summary>
    [BepInDependency("com.bepis.r2api")]
    [R2API.Utils.NetworkCompatibility(R2API.Utils.CompatibilityLevel.EveryoneMustHaveMod, R2API.Utils.VersionStrictness.EveryoneNeedSameModVersion)]
    [BepInPlugin(MODUID, "Natsu", "1.0.1")]

    [R2APISubmoduleDependency(nameof(PrefabAPI), nameof(SoundAPI), nameof(LanguageAPI), nameof(LoadoutAPI), nameof(DamageAPI), nameof(RecalculateStatsAPI), nameof(UnlockableAPI))]

    public class Natsu : BaseUnityPlugin
    {
        /// <summary>
        /// Plugin GUID passed to the BepInPlugin attribute below. BepInEx identifies the plugin by
        /// this string, so it should stay stable.
        /// </summary>
        public const string MODUID = "com.Garterio.Natsu";

        /// <summary>
        /// Body prefab built by CreatePrefab. It is static so that the static CreatePrefab can
        /// assign it and the later instance setup methods can read it. It is null until
        /// CreatePrefab has run.
        /// </summary>
        public static GameObject characterPrefab;

        /// <summary>
        /// Lobby display clone of the model base, assigned in RegisterCharacter and handed to the
        /// SurvivorDef.
        /// </summary>
        public GameObject characterDisplay;
        /// <summary>
        /// AI master clone whose bodyPrefab points at characterPrefab, assigned in
        /// CreateDoppelganger.
        /// </summary>
        public GameObject doppelganger;

        /// <summary>
        /// Order matters here. The asset bundle must load before CreatePrefab pulls the model,
        /// sprites and materials from it. CreatePrefab must come before RegisterCharacter and
        /// CreateDoppelganger, which clone or reference characterPrefab. Prefabs.CreatePrefabs runs
        /// first so its buff fields are set before any hook can read them.
        /// </summary>
        private void Awake()
        {
            Assets.PopulateAssets();
            
            Prefabs.CreatePrefabs();
            CreatePrefab();
            // Registers the entity state types before the survivor and skill definitions that name
            // them are added as content.
            RegisterStates();

            RegisterCharacter();
            CreateDoppelganger();

            // Hooks subscribe only after all content is built, so each handler can rely on the
            // buff fields from Prefabs being assigned.
            Hooks();
            
            ItemDisplays.RegisterDisplays();
            ItemDisplays.PopulateDisplays();
        }

        private void Hooks()
        {
            // The stat hook is an event subscription. The three On. hooks wrap game methods and
            // receive the original as orig, which each handler calls so the normal behaviour still
            // runs.
            RecalculateStatsAPI.GetStatCoefficients += RecalculateStatsAPI_GetStatCoefficients;
            On.RoR2.GlobalEventManager.OnHitEnemy += GlobalEventManager_OnHitEnemy;
            On.RoR2.HealthComponent.TakeDamage += HealthComponent_TakeDamage;
            On.RoR2.CharacterBody.OnBuffFirstStackGained += CharacterBody_OnBuffFirstStackGained;
        }

        /// <summary>
        /// Strips the burning buff from this character as soon as its first stack lands. orig runs
        /// first so the buff is actually present when RemoveBuff is called. Other bodies keep the
        /// buff.
        /// </summary>
        private void CharacterBody_OnBuffFirstStackGained(On.RoR2.CharacterBody.orig_OnBuffFirstStackGained orig, CharacterBody self, BuffDef buffDef)
        {
            orig(self, buffDef);
            if (buffDef == RoR2Content.Buffs.OnFire)
            {
                // Matches by substring because instantiated bodies carry a suffix such as (Clone)
                // after the prefab name NatsuBody.
                if (self && self.name.Contains("NatsuBody"))
                {
                    self.RemoveBuff(buffDef);
                }
            }
        }

        /// <summary>
        /// Runs before the original TakeDamage and may mark damageInfo as rejected before handing
        /// it on. Two kinds of hit are turned away from this character: anything Utils.IsFireDamage
        /// classes as fire, and the fire trail of an attacker holding the AffixRed buff. Either one
        /// also grants a 3 second CrocoRegen buff. The buff is added only on the server and only
        /// when none is active, so repeated fire hits do not extend it.
        /// </summary>
        private void HealthComponent_TakeDamage(On.RoR2.HealthComponent.orig_TakeDamage orig, HealthComponent self, DamageInfo damageInfo)
        {
            if (self && damageInfo != null)
            {
                CharacterBody attackerBody = null;
                if (damageInfo.attacker)
                {
                    attackerBody = damageInfo.attacker.GetComponent<CharacterBody>();
                }
                if (self.body)
                {
                    if (self.body.name.Contains("NatsuBody"))
                    {
                        // What counts as fire is decided entirely inside Utils.IsFireDamage. The
                        // rejection flag is set wherever this runs, but the regen buff is granted
                        // only where NetworkServer.active.
                        if (Utils.IsFireDamage(damageInfo))
                        {
                            if (NetworkServer.active && !self.body.HasBuff(RoR2Content.Buffs.CrocoRegen))
                            {
                                self.body.AddTimedBuff(RoR2Content.Buffs.CrocoRegen, 3);
                            }
                            damageInfo.rejected = true;
                        }
                    }
                }
                if (attackerBody)
                {
                    if (self.body.name.Contains("NatsuBody"))
                    {
                        if (attackerBody.HasBuff(RoR2Content.Buffs.AffixRed) && attackerBody.fireTrail)
                        {
                            // Trail damage is recognised by its signature rather than its source:
                            // not a crit, the Bleed colour index, and a proc coefficient of
                            // exactly zero. The lightning orb built in
                            // GlobalEventManager_OnHitEnemy also uses Bleed but has a proc
                            // coefficient of 0.1, so it fails this test. Other hits from the same
                            // attacker pass through unchanged.
                            if (!damageInfo.crit && damageInfo.damageColorIndex == DamageColorIndex.Bleed && damageInfo.procCoefficient == 0f)
                            {
                                if (NetworkServer.active && !self.body.HasBuff(RoR2Content.Buffs.CrocoRegen))
                                {
                                    self.body.AddTimedBuff(RoR2Content.Buffs.CrocoRegen, 3);
                                }
                                damageInfo.rejected = true;
                            }
                        }
                    }
                }
            }
            // orig always runs, even for hits marked rejected, and the rejected flag is left for
            // the original method to act on.
            orig(self, damageInfo);
        }

        /// <summary>
        /// Runs after the original hit processing and adds effects to this character's hits while
        /// its special buffs are active. Hits whose proc chain already holds Missile are skipped
        /// entirely.
        /// </summary>
        private void GlobalEventManager_OnHitEnemy(On.RoR2.GlobalEventManager.orig_OnHitEnemy orig, GlobalEventManager self, DamageInfo damageInfo, GameObject victim)
        {
            orig(self, damageInfo, victim);
            if (damageInfo.attacker && victim && !damageInfo.procChainMask.HasProc(ProcType.Missile))
            {
                CharacterBody attackerBody = damageInfo.attacker.GetComponent<CharacterBody>();
                CharacterBody victimBody = victim.GetComponent<CharacterBody>();
                if (attackerBody && attackerBody.name.Contains("NatsuBody"))
                {
                    // Knockback and stun are applied only on the server. The three tiers are told
                    // apart solely by the exact damageInfo.force vector of the hit, so only an
                    // attack whose force equals one of these values gets the matching effect.
                    if (attackerBody.HasBuff(Prefabs.specialBuff4) && victimBody && NetworkServer.active)
                    {
                        // Random.Range with int bounds returns 0 to 99. The test <= 5 therefore
                        // passes for 6 of the 100 values, a 6% stun chance, and the next tier's <=
                        // 2 gives 3%.
                        if (damageInfo.force == new Vector3(25, 25, 25))
                        {
                            // Vector3.back is the world direction (0, 0, -1), so this pushes the
                            // victim 150 units along world negative Z. The true argument makes the
                            // force apply regardless of the victim's usual resistance check.
                            victimBody.healthComponent.TakeDamageForce(Vector3.back * 150f, true, false);
                            if (UnityEngine.Random.Range(0, 100) <= 5)
                            {
                                SetStateOnHurt.SetStunOnObject(victim, 1f);
                            }
                        }
                        if (damageInfo.force == new Vector3(15, 15, 15))
                        {
                            victimBody.healthComponent.TakeDamageForce(Vector3.back * 125f, true, false);
                            if (UnityEngine.Random.Range(0, 100) <= 2)
                            {
                                SetStateOnHurt.SetStunOnObject(victim, 1f);
                            }
                        }
                        // The strongest tier always stuns when SetStateOnHurt can act: 3 seconds
                        // for ordinary victims and 1 second for bosses.
                        if (damageInfo.force == new Vector3(65, 65, 65))
                        {
                            victimBody.healthComponent.TakeDamageForce(Vector3.back * 450f, true, false);
                            var bossStun = victimBody.gameObject.GetComponent<SetStateOnHurt>();
                            if (victimBody.isBoss)
                            {
                                // When a boss lacks SetStateOnHurt, SetStunOnObject would have
                                // nothing to act on. In that case Utils.SetupStunComponent gives
                                // the victim one and stuns it.
                                if (bossStun)
                                {
                                    SetStateOnHurt.SetStunOnObject(victim, 1f);
                                }
                                else { Utils.SetupStunComponent(victim); }
                            }
                            else 
                            {
                                SetStateOnHurt.SetStunOnObject(victim, 3f);
                            }
                        }
                    }
                    // While specialBuff2 is active, each qualifying hit launches one lightning
                    // bolt at a different nearby enemy. The 0.25 coefficient matches the 25%
                    // figure in the NATSU_SPEC2 description.
                    if (attackerBody.HasBuff(Prefabs.specialBuff2))
                    {
                        // OnHitProcDamage derives the bolt's damage from the triggering hit's
                        // damage and the attacker's damage stat, using coefficient 0.25.
                        var damage = Util.OnHitProcDamage(damageInfo.damage, attackerBody.damage, 0.25f);
                        // Seeding bouncedObjects with the victim keeps PickNextTarget from
                        // choosing it again, so the bolt goes elsewhere. bouncesRemaining 1 lets
                        // it jump once more after that first target.
                        var lightning = new LightningOrb
                        {
                            origin = damageInfo.position,
                            damageValue = damage,
                            isCrit = damageInfo.crit,
                            bouncesRemaining = 1,
                            teamIndex = attackerBody.teamComponent.teamIndex,
                            attacker = damageInfo.attacker,
                            bouncedObjects = new List<HealthComponent> { victim.GetComponent<HealthComponent>() },
                            procChainMask = damageInfo.procChainMask,
                            procCoefficient = 0.1f,
                            lightningType = LightningOrb.LightningType.Ukulele,
                            damageColorIndex = DamageColorIndex.Bleed,
                        };
                        // Adding Missile to the bolt's own proc chain makes its hits fail the
                        // check at the top of this handler. Without it, each bolt hit would launch
                        // more lightning and trigger the knockback tiers.
                        lightning.procChainMask.AddProc(ProcType.Missile);
                        // Widens the orb's search radius by 2 beyond its default before a target
                        // is picked.
                        lightning.range += 2f;
                        // When no enemy is in range, PickNextTarget returns nothing and no orb is
                        // queued, so the hit produces no lightning.
                        var target = lightning.PickNextTarget(damageInfo.position);
                        if (target)
                        {
                            lightning.target = target;
                            OrbManager.instance.AddOrb(lightning);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stat bonuses while specialBuff1 is held: +55% attack speed and +45% move speed as
        /// additive multipliers, and +30 flat armour, the same figures given in the NATSU_SPEC
        /// description. With base move speed 7 and no other modifiers, move speed becomes 7 × 1.45
        /// = 10.15, and armour becomes 20 + 30 = 50.
        /// </summary>
        private void RecalculateStatsAPI_GetStatCoefficients(CharacterBody sender, RecalculateStatsAPI.StatHookEventArgs args)
        {          
            if (sender.HasBuff(Prefabs.specialBuff1))
            {
                args.attackSpeedMultAdd += 0.55f;
                args.moveSpeedMultAdd += 0.45f;
                args.armorAdd += 30;
            }
        }
        /// <summary>
        /// Used both as the body colour and as the survivor's primary colour in RegisterCharacter.
        /// </summary>
        private static readonly Color characterColor = Color.red;
        /// <summary>
        /// Removes the three anchor children inherited from the Commando clone and returns the
        /// model loaded from the asset bundle. Object.Destroy takes effect at the end of the frame,
        /// not at once.
        /// </summary>
        private static GameObject CreateModel(GameObject main)
        {
            UnityEngine.Object.Destroy(main.transform.Find("ModelBase").gameObject);
            UnityEngine.Object.Destroy(main.transform.Find("CameraPivot").gameObject);
            UnityEngine.Object.Destroy(main.transform.Find("AimOrigin").gameObject);
            GameObject model = Assets.MainAssetBundle.LoadAsset<GameObject>("natsu");
            return model;
        }

        /// <summary>
        /// Builds the body prefab by cloning Commando's body and replacing its model, anchors,
        /// stats, skin, physics, hurtbox, ragdoll, hitboxes and state machines. The true argument
        /// to InstantiateClone registers the clone for networking. AddBody is called last so the
        /// body is registered only once it is fully configured.
        /// </summary>
        internal static void CreatePrefab()
        {
            characterPrefab = PrefabAPI.InstantiateClone(LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterBodies/CommandoBody"), "NatsuBody", true);

            // localPlayerAuthority lets the owning client drive this networked object.
            characterPrefab.GetComponent<NetworkIdentity>().localPlayerAuthority = true;

            var model = CreateModel(characterPrefab);

            GameObject modelBase = new GameObject("ModelBase");

            modelBase.transform.parent = characterPrefab.transform;
            // The model base sits 0.94 below the body root, and the anchors below are measured
            // from it. The camera pivot at 1.6 ends 0.66 above the root, and the aim origin at 1.2
            // ends 0.26 above it.
            modelBase.transform.localPosition = new Vector3(0f, -0.94f, 0f);
            modelBase.transform.localRotation = Quaternion.identity;
            modelBase.transform.localScale = new Vector3(1f, 1f, 1f);

            GameObject cameraPivot = new GameObject("CameraPivot");

            cameraPivot.transform.parent = modelBase.transform;
            cameraPivot.transform.localPosition = new Vector3(0f, 1.6f, 0f);
            cameraPivot.transform.localRotation = Quaternion.identity;
            cameraPivot.transform.localScale = Vector3.one;

            GameObject aimOrigin = new GameObject("AimOrigin");

            aimOrigin.transform.parent = modelBase.transform;
            aimOrigin.transform.localPosition = new Vector3(0f, 1.2f, 0f);
            aimOrigin.transform.localRotation = Quaternion.identity;
            aimOrigin.transform.localScale = Vector3.one;

            //Character Setup

            Transform modelTransform = model.transform;

            // The bundle model is parented under the new model base at zero offset, so its origin
            // lands 0.94 below the body root.
            modelTransform.parent = modelBase.transform;
            modelTransform.localPosition = Vector3.zero;
            modelTransform.localScale = new Vector3(1f, 1f, 1f);
            modelTransform.localRotation = Quaternion.identity;

            // CharacterDirection turns the model base at up to 720 degrees per second and takes
            // its animator from the model. Root rotation does not drive it.
            CharacterDirection characterDirection = characterPrefab.GetComponent<CharacterDirection>();
            characterDirection.moveVector = Vector3.zero;
            characterDirection.targetTransform = modelBase.transform;
            characterDirection.overrideAnimatorForwardTransform = null;
            characterDirection.rootMotionAccumulator = null;
            characterDirection.modelAnimator = model.GetComponentInChildren<Animator>();
            characterDirection.driveFromRootRotation = false;
            characterDirection.turnSpeed = 720f;

            // Setting the component's name renames its GameObject, and runtime clones are named
            // from this NatsuBody string that every hook searches for.
            CharacterBody bodyComponent = characterPrefab.GetComponent<CharacterBody>();
            bodyComponent.name = "NatsuBody";
            bodyComponent.baseNameToken = "NATSU_NAME";
            bodyComponent.subtitleNameToken = "NATSU_SUBTITLE";
            // This assignment replaces any flags the Commando clone carried rather than adding to
            // them.
            bodyComponent.bodyFlags = CharacterBody.BodyFlags.ImmuneToExecutes;
            bodyComponent.rootMotionInMainState = false;
            bodyComponent.mainRootSpeed = 0;

            //stats
            bodyComponent.baseMaxHealth = 130;
            // Level values add to the base once per level after the first. At level 5, health is
            // 130 + 4 × 40 = 290 and damage is 12 + 4 × 2.4 = 21.6. Move speed, attack speed,
            // crit, armour and jump power do not grow with level.
            bodyComponent.levelMaxHealth = 40;
            bodyComponent.baseRegen = 1f;
            bodyComponent.levelRegen = 0.33f;
            bodyComponent.baseMaxShield = 0;
            bodyComponent.levelMaxShield = 0;
            bodyComponent.baseMoveSpeed = 7;
            bodyComponent.levelMoveSpeed = 0;
            bodyComponent.baseAcceleration = 110;
            bodyComponent.baseJumpPower = 15;
            bodyComponent.levelJumpPower = 0;
            bodyComponent.baseDamage = 12;
            bodyComponent.levelDamage = 2.4f;
            bodyComponent.baseAttackSpeed = 1f;
            bodyComponent.levelAttackSpeed = 0f;
            bodyComponent.baseCrit = 1;
            bodyComponent.levelCrit = 0;
            bodyComponent.baseArmor = 20;
            bodyComponent.levelArmor = 0f;
            bodyComponent.baseJumpCount = 1;
            // Sprinting multiplies move speed by 1.45, giving 7 × 1.45 = 10.15 at base.
            bodyComponent.sprintingSpeedMultiplier = 1.45f;
            bodyComponent.wasLucky = false;

            // WaitForCompletion blocks until the addressable crosshair prefab has loaded, so the
            // field is filled before the prefab is registered.
            bodyComponent._defaultCrosshairPrefab = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/UI/SimpleDotCrosshair.prefab").WaitForCompletion();
            bodyComponent.hideCrosshair = false;

            bodyComponent.aimOriginTransform = aimOrigin.transform;
            bodyComponent.hullClassification = HullClassification.Human;

            // The portrait uses the texture behind the bundle's sprite named portrait.
            bodyComponent.portraitIcon = Assets.MainAssetBundle.LoadAsset<Sprite>("portrait").texture;
            bodyComponent.isChampion = false;
            bodyComponent.currentVehicle = null;
            bodyComponent.skinIndex = 0u;
            bodyComponent.preferredPodPrefab = null;

            bodyComponent.bodyColor = characterColor;
            CharacterMotor characterMotor = characterPrefab.GetComponent<CharacterMotor>();
            characterMotor.walkSpeedPenaltyCoefficient = 1;
            characterMotor.characterDirection = characterDirection;
            characterMotor.muteWalkMotion = false;
            characterMotor.mass = 100;
            characterMotor.airControl = 0.25f;
            characterMotor.disableAirControlUntilCollision = false;
            characterMotor.generateParametersOnAwake = true;

            InputBankTest inputBank = characterPrefab.GetComponent<InputBankTest>();
            inputBank.moveVector = Vector3.zero;
            CameraTargetParams cameraTargetParams = characterPrefab.GetComponent<CameraTargetParams>();
            // Camera parameters are taken from the unmodified Commando prefab, so camera framing
            // matches Commando's.
            cameraTargetParams.cameraParams = LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterBodies/CommandoBody").GetComponent<CameraTargetParams>().cameraParams;
            cameraTargetParams.cameraPivotTransform = null;
            cameraTargetParams.recoil = Vector2.zero;
            cameraTargetParams.dontRaycastToPivot = false;

            // ModelLocator points the body at the new model and model base. The same link is read
            // back below to find the model again.
            ModelLocator modelLocator = characterPrefab.GetComponent<ModelLocator>();
            modelLocator.modelTransform = modelTransform;
            modelLocator.modelBaseTransform = modelBase.transform;
            modelLocator.dontReleaseModelOnDeath = false;
            modelLocator.autoUpdateModelTransform = true;
            modelLocator.dontDetatchFromParent = false;
            modelLocator.noCorpse = false;
            modelLocator.normalizeToFloor = false;
            modelLocator.preserveModel = false;

            // The bundle model must carry a ChildLocator holding every child name looked up below:
            // the renderer groups, collider, the bone names, root and the three hitbox anchors.
            ChildLocator childLocator = model.GetComponent<ChildLocator>();
            CharacterModel charModel = model.AddComponent<CharacterModel>();
            charModel.body = bodyComponent;

            // Five renderer slots in a fixed order: body, clothes, eyes, hair, head. The skin
            // below overwrites materials by index 0 to 4 in this same order, so adding or
            // reordering a slot means changing both places. Slot 0 uses the first
            // SkinnedMeshRenderer found anywhere under the model.
            charModel.baseRendererInfos = new CharacterModel.RendererInfo[]
            {
                new CharacterModel.RendererInfo
                {
                    defaultMaterial = model.GetComponentInChildren<SkinnedMeshRenderer>().material,
                    renderer = model.GetComponentInChildren<SkinnedMeshRenderer>(),
                    defaultShadowCastingMode = ShadowCastingMode.On,
                    ignoreOverlays = false
                },
                new CharacterModel.RendererInfo
                {
                    renderer = childLocator.FindChild("Clothes").GetComponentInChildren<SkinnedMeshRenderer>(),
                    defaultMaterial = childLocator.FindChild("Clothes").GetComponentInChildren<SkinnedMeshRenderer>().material,
                    defaultShadowCastingMode = ShadowCastingMode.On,
                    ignoreOverlays = false
                },
                new CharacterModel.RendererInfo
                {
                    renderer = childLocator.FindChild("Eyes").GetComponentInChildren<SkinnedMeshRenderer>(),
                    defaultMaterial = childLocator.FindChild("Eyes").GetComponentInChildren<SkinnedMeshRenderer>().material,
                    defaultShadowCastingMode = ShadowCastingMode.On,
                    ignoreOverlays = false
                },
                 new CharacterModel.RendererInfo
                {
                    renderer = childLocator.FindChild("Hair").GetComponentInChildren<SkinnedMeshRenderer>(),
                    defaultMaterial = childLocator.FindChild("Hair").GetComponentInChildren<SkinnedMeshRenderer>().material,
                    defaultShadowCastingMode = ShadowCastingMode.On,
                    ignoreOverlays = false
                },
                new CharacterModel.RendererInfo
                {
                    renderer = childLocator.FindChild("Head").GetComponentInChildren<SkinnedMeshRenderer>(),
                    defaultMaterial = childLocator.FindChild("Head").GetComponentInChildren<SkinnedMeshRenderer>().material,
                    defaultShadowCastingMode = ShadowCastingMode.On,
                    ignoreOverlays = false
                },
            };

            // The model starts fully visible with an empty overlay list, and its light infos are
            // gathered automatically.
            charModel.autoPopulateLightInfos = true;        
            charModel.invisibilityCount = 0;
            charModel.temporaryOverlays = new List<TemporaryOverlay>();

            // Reflection writes the mainSkinnedMeshRenderer field by name, taking the renderer
            // from slot 0.
            Reflection.SetFieldValue<SkinnedMeshRenderer>(charModel, "mainSkinnedMeshRenderer", charModel.baseRendererInfos[0].renderer.gameObject.GetComponent<SkinnedMeshRenderer>());

            // This lookup resolves back to the model assigned to ModelLocator above. charModel2 is
            // therefore the CharacterModel just configured, and the skin controller is added to
            // that same object.
            GameObject model2 = characterPrefab.GetComponentInChildren<ModelLocator>().modelTransform.gameObject;
            CharacterModel charModel2 = model2.GetComponent<CharacterModel>();
            ModelSkinController skinController = model2.AddComponent<ModelSkinController>();
            ChildLocator childLocator2 = model2.GetComponent<ChildLocator>();
            SkinnedMeshRenderer rend = Reflection.GetFieldValue<SkinnedMeshRenderer>(charModel2, "mainSkinnedMeshRenderer");

            LanguageAPI.Add("NATSUBODY_DEFAULT_SKIN_NAME", "Default");

            // The skin uses no base skins and no mesh, minion, projectile or object replacements,
            // so it only swaps materials. The icon is built from four colours given as 0 to 255
            // channels divided by 255, for example 209 / 255 ≈ 0.82.
            LoadoutAPI.SkinDefInfo skinDefInfo = new LoadoutAPI.SkinDefInfo
            {
                BaseSkins = Array.Empty<SkinDef>(),

                MinionSkinReplacements = new SkinDef.MinionSkinReplacement[0],
                ProjectileGhostReplacements = new SkinDef.ProjectileGhostReplacement[0],
                GameObjectActivations = new SkinDef.GameObjectActivation[0],

                Icon = LoadoutAPI.CreateSkinIcon(new Color(209 / 255f, 166 / 255f, 181 / 255f), new Color(225 / 255f, 199 / 255f, 168 / 255f), new Color(202 / 255f, 200 / 255f, 202 / 255f), new Color(99 / 255f, 89 / 255f, 88 / 255f)),

                MeshReplacements = new SkinDef.MeshReplacement[0],

                Name = "NATSUBODY_DEFAULT_SKIN_NAME",
                NameToken = "NATSUBODY_DEFAULT_SKIN_NAME",
                RendererInfos = charModel2.baseRendererInfos,
                RootObject = model2,
                UnlockableDef = null,
            };

            // The renderer infos are copied into a separate new array before materials are
            // replaced, so the skin holds its own array rather than the one in baseRendererInfos.
            CharacterModel.RendererInfo[] defaultRendererinfos = skinDefInfo.RendererInfos;
            CharacterModel.RendererInfo[] newRendererInfos = new CharacterModel.RendererInfo[defaultRendererinfos.Length];

            defaultRendererinfos.CopyTo(newRendererInfos, 0);

            // Each material is made by Utils.InstantiateMaterial from the _MainTex texture of the
            // same-named material in the bundle. All five use the same remaining arguments.
            Material bodyMat = Utils.InstantiateMaterial(Color.white, Assets.MainAssetBundle.LoadAsset<Material>("Body").GetTexture("_MainTex"), Color.black, 0, null, 1, null);
            Material clothesMat = Utils.InstantiateMaterial(Color.white, Assets.MainAssetBundle.LoadAsset<Material>("Clothes").GetTexture("_MainTex"), Color.black, 0, null, 1, null);
            Material eyesMat = Utils.InstantiateMaterial(Color.white, Assets.MainAssetBundle.LoadAsset<Material>("Eyes").GetTexture("_MainTex"), Color.black, 0, null, 1, null);
            Material hairMat = Utils.InstantiateMaterial(Color.white, Assets.MainAssetBundle.LoadAsset<Material>("Hair").GetTexture("_MainTex"), Color.black, 0, null, 1, null);
            Material headMat = Utils.InstantiateMaterial(Color.white, Assets.MainAssetBundle.LoadAsset<Material>("Head").GetTexture("_MainTex"), Color.black, 0, null, 1, null);

            newRendererInfos[0].defaultMaterial = bodyMat;
            newRendererInfos[1].defaultMaterial = clothesMat;
            newRendererInfos[2].defaultMaterial = eyesMat;
            newRendererInfos[3].defaultMaterial = hairMat;
            newRendererInfos[4].defaultMaterial = headMat;
            
            // The edited array replaces the skin's renderer infos before the SkinDef is built from
            // skinDefInfo.
            skinDefInfo.RendererInfos = newRendererInfos;

            SkinDef natsuSkin = LoadoutAPI.CreateNewSkinDef(skinDefInfo);
            // The controller gets a single skin, which skinIndex 0 on the body selects.
            skinController.skins = new SkinDef[1]
            {
                natsuSkin
            };

            TeamComponent teamComp = characterPrefab.GetComponent<TeamComponent>();
            teamComp.hideAllyCardDisplay = false;
            // The prefab carries TeamIndex.None, so no team is fixed here.
            teamComp.teamIndex = TeamIndex.None;

            HealthComponent healthComponent = characterPrefab.GetComponent<HealthComponent>();
            // Starting health equals baseMaxHealth, 130.
            healthComponent.health = 130f;
            healthComponent.shield = 0f;
            healthComponent.barrier = 0f;
            healthComponent.magnetiCharge = 0f;
            healthComponent.body = null;
            healthComponent.dontShowHealthbar = false;
            healthComponent.globalDeathEventChanceCoefficient = 1f;

            // The interactor reaches interactables within 3 units and highlights the current
            // target.
            characterPrefab.GetComponent<Interactor>().maxInteractionDistance = 3f;
            characterPrefab.GetComponent<InteractionDriver>().highlightInteractor = true;

            SfxLocator sfxLocator = characterPrefab.GetComponent<SfxLocator>();
            // Empty strings leave those sound slots silent. Death, landing and fall damage use the
            // named game sound events.
            sfxLocator.deathSound = "Play_ui_player_death";
            sfxLocator.barkSound = "";
            sfxLocator.openSound = "";
            sfxLocator.landingSound = "Play_char_land";
            sfxLocator.fallDamageSound = "Play_char_land_fall_damage";
            sfxLocator.aliveLoopStart = "";
            sfxLocator.aliveLoopStop = "";

            // The rigidbody is kinematic with gravity off, so physics does not move the body.
            // KinematicCharacterMotor, wired to it below, moves the capsule instead.
            Rigidbody rigidbody = characterPrefab.GetComponent<Rigidbody>();
            rigidbody.mass = 65;
            rigidbody.drag = 0;
            rigidbody.angularDrag = 0;
            rigidbody.useGravity = false;
            rigidbody.isKinematic = true;
            rigidbody.interpolation = RigidbodyInterpolation.None;
            rigidbody.collisionDetectionMode = CollisionDetectionMode.Discrete;
            rigidbody.constraints = RigidbodyConstraints.None;

            CapsuleCollider capsuleCollider = characterPrefab.GetComponent<CapsuleCollider>();
            capsuleCollider.isTrigger = false;
            capsuleCollider.material = null;
            // Capsule direction 1 is Unity's Y axis, so the collider stands upright.
            capsuleCollider.direction = 1;

            // Connects the kinematic motor to the CharacterMotor as its controller and to the
            // capsule and rigidbody above. Slopes up to 55 degrees count as stable ground, and
            // step handling is set to None while a 0.2 step height is recorded.
            KinematicCharacterMotor kinematicCharacterMotor = characterPrefab.GetComponent<KinematicCharacterMotor>();
            kinematicCharacterMotor.CharacterController = characterMotor;
            kinematicCharacterMotor.Capsule = capsuleCollider;
            kinematicCharacterMotor.Rigidbody = rigidbody;
            kinematicCharacterMotor.DetectDiscreteCollisions = false;
            kinematicCharacterMotor.GroundDetectionExtraDistance = 0f;
            kinematicCharacterMotor.MaxStepHeight = 0.2f;
            kinematicCharacterMotor.MinRequiredStepDepth = 0.1f;
            kinematicCharacterMotor.MaxStableSlopeAngle = 55f;
            kinematicCharacterMotor.MaxStableDistanceFromLedge = 0.5f;
            kinematicCharacterMotor.PreventSnappingOnLedges = false;
            kinematicCharacterMotor.MaxStableDenivelationAngle = 55f;
            kinematicCharacterMotor.RigidbodyInteractionType = RigidbodyInteractionType.None;
            kinematicCharacterMotor.PreserveAttachedRigidbodyMomentum = true;
            kinematicCharacterMotor.HasPlanarConstraint = false;
            kinematicCharacterMotor.PlanarConstraintAxis = Vector3.up;
            kinematicCharacterMotor.StepHandling = StepHandlingMethod.None;
            kinematicCharacterMotor.LedgeHandling = true;
            kinematicCharacterMotor.InteractiveRigidbodyHandling = true;
            kinematicCharacterMotor.SafeMovement = false;

            // The hurtbox group holds one hurtbox on the model's collider child. indexInGroup 0
            // must match its slot in hurtBoxes, and bullseyeCount 1 matches the single hurtbox
            // flagged isBullseye.
            HurtBoxGroup hurtboxGroup = model.AddComponent<HurtBoxGroup>();

            HurtBox mainHurtbox = childLocator.FindChild("collider").gameObject.AddComponent<HurtBox>();
            mainHurtbox.gameObject.layer = LayerIndex.entityPrecise.intVal;
            mainHurtbox.healthComponent = healthComponent;
            mainHurtbox.isBullseye = true;
            mainHurtbox.damageModifier = HurtBox.DamageModifier.Normal;
            mainHurtbox.hurtBoxGroup = hurtboxGroup;
            mainHurtbox.indexInGroup = 0;

            hurtboxGroup.hurtBoxes = new HurtBox[]
            {
                mainHurtbox
            };
            hurtboxGroup.mainHurtBox = mainHurtbox;
            hurtboxGroup.bullseyeCount = 1;

            // Aim poses span pitch from -50 to 55 degrees and yaw from -44 to 44 degrees. They are
            // driven by the input bank and direction component set up earlier.
            AimAnimator aimAnimator = model.AddComponent<AimAnimator>();
            aimAnimator.inputBank = inputBank;
            aimAnimator.directionComponent = characterDirection;
            aimAnimator.pitchRangeMax = 55f;
            aimAnimator.pitchRangeMin = -50f;
            aimAnimator.yawRangeMin = -44f;
            aimAnimator.yawRangeMax = 44f;
            aimAnimator.pitchGiveupRange = 30f;
            aimAnimator.yawGiveupRange = 10f;
            aimAnimator.giveupDuration = 8f;

            FootstepHandler footstepHandler = model.AddComponent<FootstepHandler>();
            footstepHandler.baseFootstepString = "Play_player_footstep";
            footstepHandler.sprintFootstepOverrideString = "";
            footstepHandler.enableFootstepDust = true;
            footstepHandler.footstepDustPrefab = LegacyResourcesAPI.Load<GameObject>("Prefabs/GenericFootstepDust");

            // The ragdoll physics material is taken from the collider on bone index 1 of
            // Commando's ragdoll.
            PhysicMaterial ragdollMat = LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterBodies/CommandoBody").GetComponentInChildren<RagdollController>().bones[1].GetComponent<Collider>().material;
            RagdollController ragdollController = model.AddComponent<RagdollController>();
            // Thirteen bones. A name missing from the ChildLocator leaves a null entry, which the
            // loop below skips.
            ragdollController.bones = new Transform[]
            {
                    childLocator.FindChild("pelvis"),
                    childLocator.FindChild("spine"),
                    childLocator.FindChild("spine1"),
                    childLocator.FindChild("spine2"),
                    childLocator.FindChild("head"),
                    childLocator.FindChild("relbow"),
                    childLocator.FindChild("rshoulder"),
                    childLocator.FindChild("lshoulder"),
                    childLocator.FindChild("lelbow"),
                    childLocator.FindChild("rhip"),
                    childLocator.FindChild("lhip"),
                    childLocator.FindChild("rknee"),
                    childLocator.FindChild("lknee"),
            };
            // Each bone found goes on the ragdoll layer, and any collider on it gets the borrowed
            // physics material as both its instance and shared material.
            foreach (var bone in ragdollController.bones)
            {
                if (bone)
                {
                    bone.gameObject.layer = LayerIndex.ragdoll.intVal;
                    Collider collider = bone.GetComponent<Collider>();
                    if (collider)
                    {
                        collider.material = ragdollMat;
                        collider.sharedMaterial = ragdollMat;
                    }
                }
            }
            // Joints link each bone to the one it hangs from. Pelvis and spine attach to root,
            // spine chains to spine1 and spine2, and head and both shoulders attach to spine2.
            // Elbows attach to shoulders, hips to pelvis and knees to hips. These lookups use the
            // result directly, so every name, including root, must exist here.
            Utils.AddJoint(childLocator.FindChild("pelvis").gameObject, childLocator.FindChild("root").gameObject);
            Utils.AddJoint(childLocator.FindChild("spine").gameObject, childLocator.FindChild("root").gameObject);
            Utils.AddJoint(childLocator.FindChild("spine1").gameObject, childLocator.FindChild("spine").gameObject);
            Utils.AddJoint(childLocator.FindChild("spine2").gameObject, childLocator.FindChild("spine1").gameObject);
            Utils.AddJoint(childLocator.FindChild("head").gameObject, childLocator.FindChild("spine2").gameObject);
            Utils.AddJoint(childLocator.FindChild("rshoulder").gameObject, childLocator.FindChild("spine2").gameObject);
            Utils.AddJoint(childLocator.FindChild("relbow").gameObject, childLocator.FindChild("rshoulder").gameObject);
            Utils.AddJoint(childLocator.FindChild("lshoulder").gameObject, childLocator.FindChild("spine2").gameObject);
            Utils.AddJoint(childLocator.FindChild("lelbow").gameObject, childLocator.FindChild("lshoulder").gameObject);
            Utils.AddJoint(childLocator.FindChild("rhip").gameObject, childLocator.FindChild("pelvis").gameObject);
            Utils.AddJoint(childLocator.FindChild("lhip").gameObject, childLocator.FindChild("pelvis").gameObject);
            Utils.AddJoint(childLocator.FindChild("rknee").gameObject, childLocator.FindChild("rhip").gameObject);
            Utils.AddJoint(childLocator.FindChild("lknee").gameObject, childLocator.FindChild("lhip").gameObject);

            // Three hitboxes are made by Utils.CreateHitbox under the named anchor children, with
            // sizes in local units. The secondary one is the largest at 8 by 8 across and 24 deep.
            Utils.CreateHitbox("PrimaryHitbox", childLocator.FindChild("M1Hitbox"), new Vector3(4f, 5, 5.5f));
            Utils.CreateHitbox("SecondaryHitbox", childLocator.FindChild("ConeMuzzle"), new Vector3(8, 8, 24));
            Utils.CreateHitbox("UtilityHitbox", childLocator.FindChild("DashMuzzle"),new Vector3(4, 5, 4f));

            // GetComponent returns the first EntityStateMachine on the root, so the machine given
            // NatsuMain here is also the one picked as the death state machine below.
            EntityStateMachine bodyMachine = bodyComponent.GetComponent<EntityStateMachine>();
            bodyMachine.mainStateType = new SerializableEntityStateType(typeof(NatsuMain));

            CharacterDeathBehavior characterDeathBehavior = characterPrefab.GetComponent<CharacterDeathBehavior>();
            characterDeathBehavior.deathStateMachine = characterPrefab.GetComponent<EntityStateMachine>();
            // Death plays Commando's death state.
            characterDeathBehavior.deathState = new SerializableEntityStateType(typeof(EntityStates.Commando.DeathState));
            
            ContentAddition.AddBody(characterPrefab);
        }
        /// <summary>
        /// Clones the model base as the lobby display, registers the text tokens and the
        /// SurvivorDef, then builds the skills. SkillSetup runs last, when characterPrefab is
        /// already complete.
        /// </summary>
        private void RegisterCharacter()
        {
            // The clone is taken from the model base, which carries the model, skin controller and
            // renderers built in CreatePrefab.
            characterDisplay = PrefabAPI.InstantiateClone(characterPrefab.GetComponent<ModelLocator>().modelBaseTransform.gameObject, "NatsuDisplay", true);

            characterDisplay.AddComponent<NetworkIdentity>();

            // For each skin, renderer materials whose name contains matCommandoDualies(Clone) lose
            // their shader keywords, and all other materials are left untouched. With the single
            // skin from CreatePrefab, the loop visits its five renderer infos.
            SkinDef[] skinDefs = characterDisplay.GetComponentInChildren<ModelSkinController>().skins;
            for (int i = 0; i < skinDefs.Length; i++)
            {
                CharacterModel.RendererInfo[] rendererInfos = skinDefs[i].rendererInfos;
                for (int j = 0; j < rendererInfos.Length; j++)
                {
                    if (rendererInfos[j].defaultMaterial.name.Contains("matCommandoDualies(Clone)")) rendererInfos[j].defaultMaterial.shaderKeywords = null;
                }
            }

            string desc = "Natsu Dragneel is a Melee/ranged hybrid Survivor that specializes in dealing fire damage up close and from a distance.";
            string outro = "..and so he left, His Fire Burning Bright.";
            string outroFail = "..and so he vanished, his Fire extinguished.";

            LanguageAPI.Add("NATSU_NAME", "Natsu");
            LanguageAPI.Add("NATSU_DESCRIPTION", desc);
            LanguageAPI.Add("NATSU_SUBTITLE", "");
            LanguageAPI.Add("NATSU_OUTRO", outro);
            LanguageAPI.Add("NATSU_FAIL", outroFail);

            // The SurvivorDef ties together the body, the display clone, the colour and the text
            // tokens registered above.
            SurvivorDef survivorDef = ScriptableObject.CreateInstance<SurvivorDef>();
            survivorDef.cachedName = "NATSU_NAME";
            survivorDef.unlockableDef = null;
            survivorDef.descriptionToken = "NATSU_DESCRIPTION";
            survivorDef.primaryColor = characterColor;
            survivorDef.bodyPrefab = characterPrefab;
            survivorDef.displayPrefab = characterDisplay;
            survivorDef.outroFlavorToken = "NATSU_OUTRO";
            survivorDef.desiredSortPosition = 0f;
            survivorDef.mainEndingEscapeFailureFlavorToken = "NATSU_FAIL";

            ContentAddition.AddSurvivorDef(survivorDef);

            SkillSetup();
        }

        /// <summary>
        /// Registers every state type named by the skills and by the body's main state machine. The
        /// out result is discarded.
        /// </summary>
        private void RegisterStates()
        {
            ContentAddition.AddEntityState<NatsuPrimary>(out _);
            ContentAddition.AddEntityState<NatsuSecondary>(out _);
            ContentAddition.AddEntityState<NatsuUtility>(out _);
            ContentAddition.AddEntityState<NatsuSpecial>(out _);
            ContentAddition.AddEntityState<NatsuMain>(out _);
        }

        /// <summary>
        /// Removes the GenericSkill components inherited from Commando. DestroyImmediate removes
        /// them at once, so the components added by the setup methods below are the only ones left.
        /// </summary>
        private void SkillSetup()
        {
            foreach (GenericSkill obj in characterPrefab.GetComponentsInChildren<GenericSkill>())
            {
                UnityEngine.Object.DestroyImmediate(obj);
            }
            PassiveSetup();
            PrimarySetup();
            SecondarySetup();
            UtilitySetup();
            SpecialSetup();
        }

        /// <summary>
        /// The passive is only a name, description and icon in the skill locator. Its behaviour is
        /// the fire rejection and CrocoRegen buff in HealthComponent_TakeDamage, so the text and
        /// that code have to be kept in step.
        /// </summary>
        private void PassiveSetup()
        {
            var skillLocator = characterPrefab.GetComponent<SkillLocator>();

            LanguageAPI.Add("NATSU_PASSIVE_NAME", "Fire Dragon's Scales");
            LanguageAPI.Add("NATSU_PASSIVE_DESCRIPTION", "Natsu Does not take Fire Damage. Whenever he is hit by it, gain <style=cIsHealing>10% max health regen</style> for 3 seconds.");

            skillLocator.passiveSkill.enabled = true;
            skillLocator.passiveSkill.skillNameToken = "NATSU_PASSIVE_NAME";
            skillLocator.passiveSkill.skillDescriptionToken = "NATSU_PASSIVE_DESCRIPTION";
            skillLocator.passiveSkill.icon = Assets.MainAssetBundle.LoadAsset<Sprite>("passive");
        }

        /// <summary>
        /// Primary runs on the Weapon machine with no stock at all. Required and consumed stock are
        /// both 0, so the skill never waits on a charge and has no cooldown.
        /// </summary>
        private void PrimarySetup()
        {
            var skillLocator = characterPrefab.GetComponent<SkillLocator>();

            LanguageAPI.Add("NATSU_M1", "Fire Dragon's Iron Fist");
            LanguageAPI.Add("NATSU_M1_DESCRIPTION", "Natsu envelopes his fist in flames and punches an enemy for <style=cIsDamage>200% damage</style>.");

            SkillDef primaryMeleeDef = ScriptableObject.CreateInstance<SkillDef>();
            primaryMeleeDef.activationState = new SerializableEntityStateType(typeof(NatsuPrimary));
            primaryMeleeDef.activationStateMachineName = "Weapon";
            primaryMeleeDef.baseMaxStock = 0;
            primaryMeleeDef.baseRechargeInterval = 0f;
            primaryMeleeDef.beginSkillCooldownOnSkillEnd = true;
            primaryMeleeDef.canceledFromSprinting = false;
            primaryMeleeDef.fullRestockOnAssign = true;
            primaryMeleeDef.interruptPriority = EntityStates.InterruptPriority.Any;
            primaryMeleeDef.isCombatSkill = true;
            primaryMeleeDef.mustKeyPress = false;
            primaryMeleeDef.cancelSprintingOnActivation = false;
            primaryMeleeDef.rechargeStock = 0;
            primaryMeleeDef.requiredStock = 0;
            primaryMeleeDef.stockToConsume = 0;
            primaryMeleeDef.icon = Assets.MainAssetBundle.LoadAsset<Sprite>("primary");
            primaryMeleeDef.skillDescriptionToken = "NATSU_M1_DESCRIPTION";
            primaryMeleeDef.skillName = "NATSU_M1";
            primaryMeleeDef.skillNameToken = "NATSU_M1";

            ContentAddition.AddSkillDef(primaryMeleeDef);

            // The new GenericSkill starts without a family, so _skillFamily is written by
            // reflection. The family is then read back through skillFamily to fill its one
            // variant. The same pattern repeats for each slot below.
            skillLocator.primary = characterPrefab.AddComponent<GenericSkill>();
            SkillFamily newPrimaryFam = ScriptableObject.CreateInstance<SkillFamily>();
            newPrimaryFam.variants = new SkillFamily.Variant[1];
            Reflection.SetFieldValue<SkillFamily>(skillLocator.primary, "_skillFamily", newPrimaryFam);
            SkillFamily primaryFam = skillLocator.primary.skillFamily;

            primaryFam.variants[0] = new SkillFamily.Variant
            {
                skillDef = primaryMeleeDef,
                viewableNode = new ViewablesCatalog.Node(primaryMeleeDef.skillNameToken, false, null)
            };

            // The family is registered only after its variant is filled in.
            ContentAddition.AddSkillFamily(primaryFam);
        }

        /// <summary>
        /// Secondary uses the Weapon machine, like the primary, with one charge and a 6 second
        /// recharge that starts only when the skill's state ends.
        /// </summary>
        private void SecondarySetup()
        {
            var skillLocator = characterPrefab.GetComponent<SkillLocator>();           

            LanguageAPI.Add("NATSU_M2", "Fire Dragon's Roar");
            LanguageAPI.Add("NATSU_M2_DESCRIPTION", "Natsu Exhales a cone of fire in front of him dealing <style=cIsDamage>100% damage</style> per hit.");


            SkillDef Spell = ScriptableObject.CreateInstance<SkillDef>();
            Spell.activationState = new SerializableEntityStateType(typeof(NatsuSecondary));
            Spell.activationStateMachineName = "Weapon";
            Spell.baseMaxStock = 1;
            Spell.baseRechargeInterval = 6f;
            Spell.beginSkillCooldownOnSkillEnd = true;
            Spell.canceledFromSprinting = false;
            Spell.fullRestockOnAssign = false;
            Spell.interruptPriority = EntityStates.InterruptPriority.Any;
            Spell.isCombatSkill = true;
            Spell.mustKeyPress = true;
            Spell.cancelSprintingOnActivation = false;
            Spell.rechargeStock = 1;
            Spell.requiredStock = 1;
            Spell.stockToConsume = 1;
            Spell.icon = Assets.MainAssetBundle.LoadAsset<Sprite>("secondary");
            Spell.skillDescriptionToken = "NATSU_M2_DESCRIPTION";
            Spell.skillName = "NATSU_M2";
            Spell.skillNameToken = "NATSU_M2";

            ContentAddition.AddSkillDef(Spell);

            skillLocator.secondary = characterPrefab.AddComponent<GenericSkill>();
            SkillFamily newSecondaryFam = ScriptableObject.CreateInstance<SkillFamily>();
            newSecondaryFam.variants = new SkillFamily.Variant[1];
            Reflection.SetFieldValue<SkillFamily>(skillLocator.secondary, "_skillFamily", newSecondaryFam);
            SkillFamily secondaryFam = skillLocator.secondary.skillFamily;

            secondaryFam.variants[0] = new SkillFamily.Variant
            {
                skillDef = Spell,
                viewableNode = new ViewablesCatalog.Node(Spell.skillNameToken, false, null)
            };

            ContentAddition.AddSkillFamily(secondaryFam);
        }

        /// <summary>
        /// Utility runs on the Slide machine rather than Weapon, with one charge and a 4 second
        /// recharge that starts when its state ends.
        /// </summary>
        private void UtilitySetup()
        {
            var skillLocator = characterPrefab.GetComponent<SkillLocator>();

            LanguageAPI.Add("NATSU_UTIL", "Fire Dragon's Sword Horn");
            LanguageAPI.Add("NATSU_UTIL_DESCRIPTION", "Natsu envelopes his entire body in flames and dashes in the direction he is facing stopping on the first enemy hit dealing <style=cIsDamage>400% damage</style>. Can be canceled by pressing jump.");

            SkillDef Spell = ScriptableObject.CreateInstance<SkillDef>();
            Spell.activationState = new SerializableEntityStateType(typeof(NatsuUtility));
            Spell.activationStateMachineName = "Slide";
            Spell.baseMaxStock = 1;
            Spell.baseRechargeInterval = 4f;
            Spell.beginSkillCooldownOnSkillEnd = true;
            Spell.canceledFromSprinting = false;
            Spell.fullRestockOnAssign = false;
            Spell.interruptPriority = EntityStates.InterruptPriority.Any;
            Spell.isCombatSkill = true;
            Spell.mustKeyPress = true;
            Spell.cancelSprintingOnActivation = false;
            Spell.rechargeStock = 1;
            Spell.requiredStock = 1;
            Spell.stockToConsume = 1;
            Spell.icon = Assets.MainAssetBundle.LoadAsset<Sprite>("utility");
            Spell.skillDescriptionToken = "NATSU_UTIL_DESCRIPTION";
            Spell.skillName = "NATSU_UTIL";
            Spell.skillNameToken = "NATSU_UTIL";

            ContentAddition.AddSkillDef(Spell);

            skillLocator.utility = characterPrefab.AddComponent<GenericSkill>();
            SkillFamily newUtilityFam = ScriptableObject.CreateInstance<SkillFamily>();
            newUtilityFam.variants = new SkillFamily.Variant[1];
            Reflection.SetFieldValue<SkillFamily>(skillLocator.utility, "_skillFamily", newUtilityFam);
            SkillFamily utilityFam = skillLocator.utility.skillFamily;

            utilityFam.variants[0] = new SkillFamily.Variant
            {
                skillDef = Spell,
                viewableNode = new ViewablesCatalog.Node(Spell.skillNameToken, false, null)
            };

            ContentAddition.AddSkillFamily(utilityFam);
        }

        /// <summary>
        /// Four specials share one family. Each is a single-charge skill with an 18 second recharge
        /// that enters the same NatsuSpecial state on the Slide machine, and they differ only in
        /// their SkillDef instance and tokens. The family starts with one variant and grows by one
        /// per extra variant: 1, 2, 3, then 4.
        /// </summary>
        private void SpecialSetup()
        {
            var skillLocator = characterPrefab.GetComponent<SkillLocator>();

            LanguageAPI.Add("NATSU_SPEC", "Dragon Force");            
            LanguageAPI.Add("NATSU_SPEC_DESCRIPTION", "Natsu is covered with patches of scales, gaining <style=cIsHealing>+30 armor</style>, <style=cIsUtility>+45% movement speed</style>  and <style=cIsUtility>+55% attack speed</style>.");

            LanguageAPI.Add("NATSU_SPEC2", "Lightning Fire Dragon Mode");
            LanguageAPI.Add("NATSU_SPEC_DESCRIPTION2", "Natsu is enveloped by Fire and Lightning. Gain <style=cIsDamage>Ignite</style> on all abilities and hits shock a nearby enemy for <style=cIsDamage>25% damage</style>.");

            LanguageAPI.Add("NATSU_SPEC3", "Fire Dragon King Mode");
            LanguageAPI.Add("NATSU_SPEC_DESCRIPTION3", "Natsu is Enveloped in the flames of the Fire Dragon King, increasing all Fire Damage Natsu Deals by <style=cIsDamage>50%</style>.");

            LanguageAPI.Add("NATSU_SPEC4", "END Mode");
            LanguageAPI.Add("NATSU_SPEC_DESCRIPTION4", "Natsu releases his demonic side, increasing the area of effect his attacks and all attacks have a chance to <style=cIsDamage>Stun</style>.");

            SkillDef Spell = ScriptableObject.CreateInstance<SkillDef>();
            Spell.activationState = new SerializableEntityStateType(typeof(NatsuSpecial));
            Spell.activationStateMachineName = "Slide";
            Spell.baseMaxStock = 1;
            Spell.baseRechargeInterval = 18f;
            Spell.beginSkillCooldownOnSkillEnd = true;
            Spell.canceledFromSprinting = false;
            Spell.fullRestockOnAssign = false;
            Spell.interruptPriority = EntityStates.InterruptPriority.Any;
            Spell.isCombatSkill = true;
            Spell.mustKeyPress = true;
            Spell.cancelSprintingOnActivation = false;
            Spell.rechargeStock = 1;
            Spell.requiredStock = 1;
            Spell.stockToConsume = 1;
            Spell.icon = Assets.MainAssetBundle.LoadAsset<Sprite>("special");
            Spell.skillDescriptionToken = "NATSU_SPEC_DESCRIPTION";
            Spell.skillName = "NATSU_SPEC";
            Spell.skillNameToken = "NATSU_SPEC";

            ContentAddition.AddSkillDef(Spell);

            skillLocator.special = characterPrefab.AddComponent<GenericSkill>();
            SkillFamily newSpecialFam = ScriptableObject.CreateInstance<SkillFamily>();
            newSpecialFam.variants = new SkillFamily.Variant[1];
            Reflection.SetFieldValue<SkillFamily>(skillLocator.special, "_skillFamily", newSpecialFam);

            SkillFamily special = skillLocator.special.skillFamily;

            special.variants[0] = new SkillFamily.Variant
            {
                skillDef = Spell,
                viewableNode = new ViewablesCatalog.Node(Spell.skillNameToken, false, null)
            };

            // The family is registered holding its first variant, and the other three are appended
            // to the same family object afterward.
            ContentAddition.AddSkillFamily(special);

            // Spell is reused for each new SkillDef. Each CreateInstance yields a separate object,
            // so the earlier definitions keep their settings.
            Spell = ScriptableObject.CreateInstance<SkillDef>();
            Spell.activationState = new SerializableEntityStateType(typeof(NatsuSpecial));
            Spell.activationStateMachineName = "Slide";
            Spell.baseMaxStock = 1;
            Spell.baseRechargeInterval = 18f;
            Spell.beginSkillCooldownOnSkillEnd = true;
            Spell.canceledFromSprinting = false;
            Spell.fullRestockOnAssign = false;
            Spell.interruptPriority = EntityStates.InterruptPriority.Any;
            Spell.isCombatSkill = true;
            Spell.mustKeyPress = true;
            Spell.cancelSprintingOnActivation = false;
            Spell.rechargeStock = 1;
            Spell.requiredStock = 1;
            Spell.stockToConsume = 1;
            Spell.icon = Assets.MainAssetBundle.LoadAsset<Sprite>("special");
            Spell.skillDescriptionToken = "NATSU_SPEC_DESCRIPTION2";
            Spell.skillName = "NATSU_SPEC2";
            Spell.skillNameToken = "NATSU_SPEC2";

            ContentAddition.AddSkillDef(Spell);

            // Array.Resize copies the variants into a new array one longer and reassigns
            // special.variants, so the new variant goes in the last index.
            Array.Resize(ref special.variants, special.variants.Length + 1);

            special.variants[special.variants.Length - 1] = new SkillFamily.Variant
            {
                skillDef = Spell,
                unlockableDef = null,
                viewableNode = new ViewablesCatalog.Node(Spell.skillNameToken, false, null)
            };

            Spell = ScriptableObject.CreateInstance<SkillDef>();
            Spell.activationState = new SerializableEntityStateType(typeof(NatsuSpecial));
            Spell.activationStateMachineName = "Slide";
            Spell.baseMaxStock = 1;
            Spell.baseRechargeInterval = 18f;
            Spell.beginSkillCooldownOnSkillEnd = true;
            Spell.canceledFromSprinting = false;
            Spell.fullRestockOnAssign = false;
            Spell.interruptPriority = EntityStates.InterruptPriority.Any;
            Spell.isCombatSkill = true;
            Spell.mustKeyPress = true;
            Spell.cancelSprintingOnActivation = false;
            Spell.rechargeStock = 1;
            Spell.requiredStock = 1;
            Spell.stockToConsume = 1;
            Spell.icon = Assets.MainAssetBundle.LoadAsset<Sprite>("special");
            Spell.skillDescriptionToken = "NATSU_SPEC_DESCRIPTION3";
            Spell.skillName = "NATSU_SPEC3";
            Spell.skillNameToken = "NATSU_SPEC3";

            ContentAddition.AddSkillDef(Spell);

            Array.Resize(ref special.variants, special.variants.Length + 1);

            special.variants[special.variants.Length - 1] = new SkillFamily.Variant
            {
                skillDef = Spell,
                unlockableDef = null,
                viewableNode = new ViewablesCatalog.Node(Spell.skillNameToken, false, null)
            };

            Spell = ScriptableObject.CreateInstance<SkillDef>();
            Spell.activationState = new SerializableEntityStateType(typeof(NatsuSpecial));
            Spell.activationStateMachineName = "Slide";
            Spell.baseMaxStock = 1;
            Spell.baseRechargeInterval = 18f;
            Spell.beginSkillCooldownOnSkillEnd = true;
            Spell.canceledFromSprinting = false;
            Spell.fullRestockOnAssign = false;
            Spell.interruptPriority = EntityStates.InterruptPriority.Any;
            Spell.isCombatSkill = true;
            Spell.mustKeyPress = true;
            Spell.cancelSprintingOnActivation = false;
            Spell.rechargeStock = 1;
            Spell.requiredStock = 1;
            Spell.stockToConsume = 1;
            Spell.icon = Assets.MainAssetBundle.LoadAsset<Sprite>("special");
            Spell.skillDescriptionToken = "NATSU_SPEC_DESCRIPTION4";
            Spell.skillName = "NATSU_SPEC4";
            Spell.skillNameToken = "NATSU_SPEC4";

            ContentAddition.AddSkillDef(Spell);

            Array.Resize(ref special.variants, special.variants.Length + 1);

            special.variants[special.variants.Length - 1] = new SkillFamily.Variant
            {
                skillDef = Spell,
                unlockableDef = null,
                viewableNode = new ViewablesCatalog.Node(Spell.skillNameToken, false, null)
            };
        }

        /// <summary>
        /// Makes the AI master by cloning Commando's monster master as NatsuMaster, then points its
        /// bodyPrefab at this body so the master uses this character instead of Commando.
        /// </summary>
        private void CreateDoppelganger()
        {
            doppelganger = PrefabAPI.InstantiateClone(LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterMasters/CommandoMonsterMaster"), "NatsuMaster", true);

            ContentAddition.AddMaster(doppelganger);

            CharacterMaster component = doppelganger.GetComponent<CharacterMaster>();
            component.bodyPrefab = characterPrefab;
        }
    }
}
