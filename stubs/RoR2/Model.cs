// Stand-in for the game's model side (RoR2.dll): CharacterModel with temporary overlays and item
// displays from its itemDisplayRuleSet, ChildLocator, skins, and the settings-only components that
// the body prefab carries (camera, interaction, sound, aim, footsteps, ragdoll, death, effects).
// Nothing renders or animates.
using System;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using UnityEngine;
using UnityEngine.Rendering;

namespace RoR2
{
    /// <summary>Finds a child of the model anywhere below it by name.</summary>
    public class ChildLocator : MonoBehaviour
    {
        /// <summary>
        /// The lookup searches the whole hierarchy by object name, direct children first and then
        /// each child's subtree in turn, and gives null when nothing matches; the game's
        /// ChildLocator instead looks the name up in its serialized list of name and transform
        /// pairs, so there only listed children are found.
        /// </summary>
        public Transform FindChild(string childName) => Find(transform, childName);

        private static Transform Find(Transform parent, string childName)
        {
            foreach (var child in parent.children)
                if (child.name == childName) return child;
            return parent.children.Select(c => Find(c, childName)).FirstOrDefault(t => t);
        }
    }

    public class ItemDef : ScriptableObject { }

    public enum ItemDisplayRuleType { ParentedPrefab, LimbMask }

    public struct ItemDisplayRule
    {
        public ItemDisplayRuleType ruleType;
        public GameObject followerPrefab;
        public string childName;
        public Vector3 localPos, localAngles, localScale;
    }

    public struct DisplayRuleGroup
    {
        public ItemDisplayRule[] rules;
    }

    public class ItemDisplayRuleSet : ScriptableObject
    {
        public struct KeyAssetRuleGroup
        {
            public UnityEngine.Object keyAsset;
            public DisplayRuleGroup displayRuleGroup;
        }

        public KeyAssetRuleGroup[] keyAssetRuleGroups = new KeyAssetRuleGroup[0];
    }

    public class CharacterModel : MonoBehaviour
    {
        public struct RendererInfo
        {
            public Renderer renderer;
            public Material defaultMaterial;
            public ShadowCastingMode defaultShadowCastingMode;
            public bool ignoreOverlays;
        }

        public CharacterBody body;
        public RendererInfo[] baseRendererInfos = new RendererInfo[0];
        public bool autoPopulateLightInfos;
        public int invisibilityCount;
        public List<TemporaryOverlay> temporaryOverlays = new List<TemporaryOverlay>();
        public ItemDisplayRuleSet itemDisplayRuleSet;
        private SkinnedMeshRenderer mainSkinnedMeshRenderer;
        /// <summary>The item displays shown, each under the bone its rule names.</summary>
        [NonSerialized] public readonly List<GameObject> itemDisplays = new List<GameObject>();
        [NonSerialized] private readonly HashSet<ItemDef> shownItems = new HashSet<ItemDef>();

        private void Start()
        {
            if (body && body.inventory) body.inventory.onInventoryChanged += UpdateItemDisplays;
        }

        /// <summary>
        /// Displays are only added, once per item: an item whose count drops back to zero keeps its
        /// display, and ruleType is not read, so a LimbMask rule without a prefab shows nothing;
        /// the game's CharacterModel hides a display again when its item is gone and applies limb
        /// masks.
        /// </summary>
        private void UpdateItemDisplays()
        {
            if (!itemDisplayRuleSet) return;
            var locator = GetComponent<ChildLocator>();
            foreach (var item in body.inventory.items.Keys.Where(i => body.inventory.GetItemCount(i) > 0 && shownItems.Add(i)).ToList())
                foreach (var group in itemDisplayRuleSet.keyAssetRuleGroups.Where(g => g.keyAsset == item))
                    foreach (var rule in group.displayRuleGroup.rules)
                    {
                        var bone = locator ? locator.FindChild(rule.childName) : null;
                        if (!bone || !rule.followerPrefab) continue;
                        var display = Instantiate(rule.followerPrefab, bone);
                        display.transform.localPosition = rule.localPos;
                        display.transform.localEulerAngles = rule.localAngles;
                        display.transform.localScale = rule.localScale;
                        itemDisplays.Add(display);
                    }
        }
    }

    /// <summary>An overlay material on a model for its duration; at the end it leaves the model.</summary>
    public class TemporaryOverlay : MonoBehaviour
    {
        public float duration = 1f;
        public bool animateShaderAlpha, destroyComponentOnEnd;
        public AnimationCurve alphaCurve;
        public Material originalMaterial;
        [NonSerialized] public float stopwatch;
        [NonSerialized] private CharacterModel model;

        public void AddToCharacerModel(CharacterModel characterModel)
        {
            model = characterModel;
            model?.temporaryOverlays.Add(this);
        }

        /// <summary>
        /// Only the timing is kept: no material goes onto any renderer and alphaCurve is not
        /// sampled, whereas in the game the model draws the overlay material on its renderers while
        /// the overlay lasts.
        /// </summary>
        private void FixedUpdate()
        {
            stopwatch += Time.fixedDeltaTime;
            if (stopwatch < duration) return;
            model?.temporaryOverlays.Remove(this);
            model = null;
            if (destroyComponentOnEnd) Destroy(this);
        }
    }

    public class DestroyOnTimer : MonoBehaviour
    {
        public float duration = 1f;
        [NonSerialized] private float age;

        private void FixedUpdate()
        {
            age += Time.fixedDeltaTime;
            if (age >= duration) Destroy(gameObject);
        }
    }

    public class SkinDef : ScriptableObject
    {
        public struct MeshReplacement { public Renderer renderer; }
        public struct GameObjectActivation { public GameObject gameObject; public bool shouldActivate; }
        public struct ProjectileGhostReplacement { public GameObject projectileGhostReplacementPrefab; }
        public struct MinionSkinReplacement { public GameObject minionBodyPrefab; public SkinDef minionSkin; }

        public string nameToken;
        public Sprite icon;
        public UnlockableDef unlockableDef;
        public GameObject rootObject;
        public SkinDef[] baseSkins;
        public CharacterModel.RendererInfo[] rendererInfos;
        public MeshReplacement[] meshReplacements;
        public GameObjectActivation[] gameObjectActivations;
        public ProjectileGhostReplacement[] projectileGhostReplacements;
        public MinionSkinReplacement[] minionSkinReplacements;
    }

    public class ModelSkinController : MonoBehaviour
    {
        public SkinDef[] skins = new SkinDef[0];
    }

    public class UnlockableDef : ScriptableObject { }
    public class EliteDef : ScriptableObject { }
    public class CharacterCameraParams : ScriptableObject { }

    public class CameraTargetParams : MonoBehaviour
    {
        public CharacterCameraParams cameraParams;
        public Transform cameraPivotTransform;
        public Vector2 recoil;
        public bool dontRaycastToPivot;
    }

    public class Interactor : MonoBehaviour
    {
        public float maxInteractionDistance = 1f;
    }

    public class InteractionDriver : MonoBehaviour
    {
        public bool highlightInteractor;
    }

    public class SfxLocator : MonoBehaviour
    {
        public string deathSound, barkSound, openSound, landingSound, fallDamageSound, aliveLoopStart, aliveLoopStop;
    }

    public class AimAnimator : MonoBehaviour
    {
        public InputBankTest inputBank;
        public CharacterDirection directionComponent;
        public float pitchRangeMax, pitchRangeMin, yawRangeMin, yawRangeMax, pitchGiveupRange, yawGiveupRange, giveupDuration;
    }

    public class FootstepHandler : MonoBehaviour
    {
        public string baseFootstepString, sprintFootstepOverrideString;
        public bool enableFootstepDust;
        public GameObject footstepDustPrefab;
    }

    public class RagdollController : MonoBehaviour
    {
        public Transform[] bones = new Transform[0];
    }

    public class CharacterDeathBehavior : MonoBehaviour
    {
        public EntityStateMachine deathStateMachine;
        public SerializableEntityStateType deathState;
    }

    public class ObjectScaleCurve : MonoBehaviour
    {
        public float timeMax;
        public bool useOverallCurveOnly;
        public AnimationCurve overallCurve;
    }

    public class ScaleParticleSystemDuration : MonoBehaviour { }
    public class EffectComponent : MonoBehaviour { }
    public class VFXAttributes : MonoBehaviour { }
    public class DamageTrail : MonoBehaviour { }
}
