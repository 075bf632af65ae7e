/*
 * Builds the character's buffs and visual assets once and stores them in static fields, which stay
 * null until CreatePrefabs runs. Four buff definitions with identical settings are created and
 * registered through R2API. Game materials and textures are then loaded with Addressables, copied
 * where they will be changed, and applied to clones of assets from Assets.MainAssetBundle and of
 * stock game prefabs, each clone getting a NetworkIdentity. Some materials are shared:
 * distortionMat serves both the cone and the second capsule mesh, and m1MainMat2 serves both slash
 * effects, so an edit to one of them shows on both.
 */
using R2API;
using RoR2;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace Natsu
{
    internal class Prefabs
    {
        /// <summary>
        /// Both slash effects are clones of the same game prefab. They differ only in the sign of
        /// the SwingTrail Y scale, -0.4 against 0.4, so one trail is a mirror of the other.
        /// </summary>
        internal static GameObject NatsuM1Effect1;
        internal static GameObject NatsuM1Effect2;

        internal static GameObject coneMesh;
        internal static GameObject spheresuleMesh;
        internal static GameObject spheresuleMesh2;
        internal static GameObject specialEffect;

        /// <summary>
        /// All four are set to identical values, so code elsewhere tells them apart only by which
        /// field holds the reference.
        /// </summary>
        internal static BuffDef specialBuff1;
        internal static BuffDef specialBuff2;
        internal static BuffDef specialBuff3;
        internal static BuffDef specialBuff4;

        /// <summary>
        /// Each is a separate copy of the legacy poisoned material, so every tint set below stays
        /// independent of the others.
        /// </summary>
        internal static Material overlayMat1;
        internal static Material overlayMat2;
        internal static Material overlayMat3;
        internal static Material overlayMat4;

        /// <summary>
        /// Reads Assets.MainAssetBundle, so that bundle must already be loaded. Each
        /// WaitForCompletion blocks the calling thread until its asset has loaded.
        /// </summary>
        internal static void CreatePrefabs()
        {
            specialBuff1 = ScriptableObject.CreateInstance<BuffDef>();
            specialBuff1.iconSprite = Assets.MainAssetBundle.LoadAsset<Sprite>("passive");
            specialBuff1.buffColor = new Color(1f, 1f, 1f);
            // With canStack false a body holds at most one stack. With isHidden false the icon is
            // shown.
            specialBuff1.canStack = false;
            specialBuff1.eliteDef = null;
            specialBuff1.isDebuff = false;
            specialBuff1.isCooldown = false;
            specialBuff1.isHidden = false;

            specialBuff2 = ScriptableObject.CreateInstance<BuffDef>();
            specialBuff2.iconSprite = Assets.MainAssetBundle.LoadAsset<Sprite>("passive");
            specialBuff2.buffColor = new Color(1f, 1f, 1f);
            specialBuff2.canStack = false;
            specialBuff2.eliteDef = null;
            specialBuff2.isDebuff = false;
            specialBuff2.isCooldown = false;
            specialBuff2.isHidden = false;

            specialBuff3 = ScriptableObject.CreateInstance<BuffDef>();
            specialBuff3.iconSprite = Assets.MainAssetBundle.LoadAsset<Sprite>("passive");
            specialBuff3.buffColor = new Color(1f, 1f, 1f);
            specialBuff3.canStack = false;
            specialBuff3.eliteDef = null;
            specialBuff3.isDebuff = false;
            specialBuff3.isCooldown = false;
            specialBuff3.isHidden = false;

            specialBuff4 = ScriptableObject.CreateInstance<BuffDef>();
            specialBuff4.iconSprite = Assets.MainAssetBundle.LoadAsset<Sprite>("passive");
            specialBuff4.buffColor = new Color(1f, 1f, 1f);
            specialBuff4.canStack = false;
            specialBuff4.eliteDef = null;
            specialBuff4.isDebuff = false;
            specialBuff4.isCooldown = false;
            specialBuff4.isHidden = false;

            // The fields keep references to the same objects that are handed to ContentAddition
            // here.
            ContentAddition.AddBuffDef(specialBuff1);
            ContentAddition.AddBuffDef(specialBuff2);
            ContentAddition.AddBuffDef(specialBuff3);
            ContentAddition.AddBuffDef(specialBuff4);

            // A linear ramp from (0,0) to (1,1). With ClampForever the curve gives 0 before time 0
            // and 1 after time 1, for example 1 at time 1.5.
            AnimationCurve curve = new AnimationCurve(new Keyframe[]
            {
                new Keyframe(0, 0),
                new Keyframe(1, 1)
            });
            curve.preWrapMode = WrapMode.ClampForever;
            curve.postWrapMode = WrapMode.ClampForever;

            // These three are the game's own material instances, not copies. Assigning them below
            // shares them and leaves them unchanged.
            Material outerFilter = Addressables.LoadAssetAsync<Material>("RoR2/Base/Common/VFX/mageMageFireStarburst.mat").WaitForCompletion();
            Material panner = Addressables.LoadAssetAsync<Material>("RoR2/DLC1/snowyforest/matSFFireStaticYellowLarge.mat").WaitForCompletion();
            Material flames = Addressables.LoadAssetAsync<Material>("RoR2/Base/Common/VFX/matFireStatic.mat").WaitForCompletion();

            //Conemesh distortion
            Material distortionMat = Object.Instantiate<Material>(Addressables.LoadAssetAsync<Material>("RoR2/Base/MagmaWorm/matMagmaWormFireballTrail.mat").WaitForCompletion());
            // distortionMat is a copy made by Object.Instantiate, so this texture and the
            // _CutoffScroll value leave the game's fireball trail material untouched.
            distortionMat.mainTexture = Addressables.LoadAssetAsync<Texture>("RoR2/Base/Common/VFX/texAlphaGradient5Mask.png").WaitForCompletion();
            distortionMat.SetVector("_CutoffScroll", new Vector4(90f, 0f, 13f, 13f));
            // Cloning leaves the bundle's Cone asset unchanged. GetComponent on the next line
            // expects a Renderer on the clone's root object.
            coneMesh = PrefabAPI.InstantiateClone(Assets.MainAssetBundle.LoadAsset<GameObject>("Cone"), "NatsuFireConeEffect", true);
            coneMesh.GetComponent<Renderer>().material = distortionMat;
            coneMesh.AddComponent<NetworkIdentity>();


            //Adding component to the cone
            ObjectScaleCurve objectscalecurve = coneMesh.AddComponent<ObjectScaleCurve>();
            // The scale curve runs over a 0.25 span and uses only the overall curve built above.
            objectscalecurve.timeMax = 0.25f;
            objectscalecurve.useOverallCurveOnly = true;
            objectscalecurve.overallCurve = curve;

            //Distortion for the spark
            Material spark1 = Object.Instantiate<Material>(Addressables.LoadAssetAsync<Material>("RoR2/Base/MagmaWorm/matMagmaWormFireballTrail.mat").WaitForCompletion());
            spark1.mainTexture = Addressables.LoadAssetAsync<Texture>("RoR2/Base/Common/VFX/texDebrisRain1Mask.png").WaitForCompletion();
            // Unlike the cone material's (90, 0, 13, 13), the spark copies get a zero
            // _CutoffScroll.
            spark1.SetVector("_CutoffScroll", new Vector4(0f, 0f, 0f, 0f));
            // transform.Find matches direct children by exact name, here "sparks". If the child is
            // missing, Find returns null and the chain throws.
            coneMesh.transform.Find("sparks").gameObject.GetComponent<ParticleSystemRenderer>().material = spark1;

            //Disitortion for the spark2
            Material spark2 = Object.Instantiate<Material>(Addressables.LoadAssetAsync<Material>("RoR2/Base/MagmaWorm/matMagmaWormFireballTrail.mat").WaitForCompletion());
            spark2.mainTexture = Addressables.LoadAssetAsync<Texture>("RoR2/Base/Crowbar/texVFXMeleeImpact1Mask.png").WaitForCompletion();
            spark2.SetVector("_CutoffScroll", new Vector4(0f, 0f, 0f, 0f));
            coneMesh.transform.Find("sparks2").gameObject.GetComponent<ParticleSystemRenderer>().material = spark2;

            Material spheresuleMat = Object.Instantiate<Material>(Addressables.LoadAssetAsync<Material>("RoR2/Base/ElementalRings/matFireTornadoMeshEffect3.mat").WaitForCompletion());
            spheresuleMat.mainTexture = Addressables.LoadAssetAsync<Texture>("RoR2/Base/Common/VFX/texGenericStarburstMask.png").WaitForCompletion();
            // The keyword is disabled only on this copy, not on the game's tornado material.
            spheresuleMat.DisableKeyword("FADECLOSE");
            spheresuleMesh = PrefabAPI.InstantiateClone(Assets.MainAssetBundle.LoadAsset<GameObject>("Spheresule"), "NatsuSpheresuleMesh", true);
            spheresuleMesh.GetComponent<Renderer>().material = spheresuleMat;
            spheresuleMesh.AddComponent<NetworkIdentity>();

            // A second clone of the same Spheresule asset. It reuses distortionMat, so a change to
            // that material also shows on the cone.
            spheresuleMesh2 = PrefabAPI.InstantiateClone(Assets.MainAssetBundle.LoadAsset<GameObject>("Spheresule"), "NatsuSpheresuleMesh2", true);
            spheresuleMesh2.GetComponent<Renderer>().material = distortionMat;
            spheresuleMesh2.AddComponent<NetworkIdentity>();

            //VFX for NatsuM1
            GameObject mercslash = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Merc/MercSwordSlash.prefab").WaitForCompletion();
            Material m1MainMat1 = Addressables.LoadAssetAsync<Material>("RoR2/Base/Mage/matMageFirebolt.mat").WaitForCompletion();

            //Override by the customized clone
            NatsuM1Effect1 = PrefabAPI.InstantiateClone(mercslash, "NatsuM1Effect1", true);
            NatsuM1Effect1.AddComponent<ScaleParticleSystemDuration>();

            // The negative Y flips the trail vertically, and both clones squash it to 40% of its
            // height.
            NatsuM1Effect1.transform.Find("SwingTrail").localScale = new Vector3(1f, -0.4f, 1f);

            // One copy is shared by both slash effects, so editing it changes both.
            Material m1MainMat2 = Object.Instantiate<Material>(Addressables.LoadAssetAsync<Material>("RoR2/Base/MagmaWorm/matMagmaWormFireballTrail.mat").WaitForCompletion());
            m1MainMat2.mainTextureScale = new Vector2(1f, 1f);
            NatsuM1Effect1.transform.Find("SwingTrail").gameObject.GetComponent<ParticleSystemRenderer>().material = m1MainMat2;

            NatsuM1Effect1.AddComponent<NetworkIdentity>();

            NatsuM1Effect2 = PrefabAPI.InstantiateClone(mercslash, "NatsuM1Effect2", true);
            NatsuM1Effect2.AddComponent<ScaleParticleSystemDuration>();
            NatsuM1Effect2.transform.Find("SwingTrail").localScale = new Vector3(1f, 0.4f, 1f);
            NatsuM1Effect2.transform.Find("SwingTrail").gameObject.GetComponent<ParticleSystemRenderer>().material = m1MainMat2;
            NatsuM1Effect2.AddComponent<NetworkIdentity>();

            //Brother dash modify
            specialEffect = PrefabAPI.InstantiateClone(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Brother/BrotherDashEffect.prefab").WaitForCompletion(), "NatsuSpecialEffect", true);

            // Object.Destroy is deferred to the end of the frame. The other children looked up
            // below are unaffected either way.
            Object.Destroy(specialEffect.transform.Find("Flash, White").gameObject);
            Object.Destroy(specialEffect.GetComponent<EffectComponent>());
            Object.Destroy(specialEffect.GetComponent<VFXAttributes>());
            // The root scale multiplies into the children. With Donut at a local 0.2, Donut ends
            // up at 0.5 × 0.2 = 0.1 of its original size.
            specialEffect.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);

            //To the prefab
            specialEffect.transform.Find("Dash").gameObject.GetComponent<ParticleSystemRenderer>().material = panner;
            // lengthScale only has an effect when the renderer uses stretched billboard mode.
            specialEffect.transform.Find("Dash").gameObject.GetComponent<ParticleSystemRenderer>().lengthScale = 20f;
            specialEffect.transform.Find("Donut").gameObject.GetComponent<ParticleSystemRenderer>().material = outerFilter;
            specialEffect.transform.Find("Donut").localScale = new Vector3(0.2f, 0.2f, 0.2f);
            specialEffect.transform.Find("Donut, Distortion").localScale = new Vector3(0.2f, 0.2f, 0.2f);
            // rotation is world space, so Dash ends up unrotated whatever its parents' rotation is
            // at this point.
            specialEffect.transform.Find("Dash").rotation = Quaternion.identity;
            // In 0–255 terms the light color is about (255, 117, 0).
            specialEffect.transform.Find("Point light").gameObject.GetComponent<Light>().color = new Color(1f, 0.45882f, 0f);
            specialEffect.AddComponent<NetworkIdentity>();

            // Loaded by a legacy resource path rather than Addressables, then copied so the tint
            // stays on this overlay.
            overlayMat1 = Object.Instantiate<Material>(RoR2.LegacyResourcesAPI.Load<Material>("materials/matpoisoned"));
            overlayMat1.SetColor("_TintColor", new Color(1f, 0f, 0f, 0.45f));
            overlayMat1.mainTexture = Addressables.LoadAssetAsync<Texture>("RoR2/Base/Common/VFX/texGenericStarburstMask.png").WaitForCompletion();

            overlayMat2 = Object.Instantiate<Material>(RoR2.LegacyResourcesAPI.Load<Material>("materials/matpoisoned"));
            overlayMat2.SetColor("_TintColor", new Color(1f, 1f, 0f, 0.75f));
            overlayMat2.mainTexture = Addressables.LoadAssetAsync<Texture>("RoR2/Base/Common/texCloudLightning1.png").WaitForCompletion();

            overlayMat3 = Object.Instantiate<Material>(RoR2.LegacyResourcesAPI.Load<Material>("materials/matpoisoned"));
            // Only the tint changes here, so overlayMat3 keeps the base material's texture.
            overlayMat3.SetColor("_TintColor", new Color(1f, 0f, 0f, 0.75f));

            overlayMat4 = Object.Instantiate<Material>(RoR2.LegacyResourcesAPI.Load<Material>("materials/matpoisoned"));
            overlayMat4.SetColor("_TintColor", new Color(0.1f, 0.1f, 0.1f, 0.85f));
            overlayMat4.mainTexture = Addressables.LoadAssetAsync<Texture>("RoR2/DLC1/VoidJailer/texVoidJailerTentacleMask2.png").WaitForCompletion();
        }
    }
}
