/*
 * A two-second flame cone that turns the user along the aim ray and keeps a cone mesh and a
 * looping sound alive while it runs. On the authority it fires a fresh OverlapAttack from the cone
 * hitbox at an interval scaled by attack speed. OnEnter spawns the effect, starts both sounds and
 * keeps the loop's ID. OnExit stops that sound, destroys the effect and sets the Skill2Over
 * animator flag so the animation can leave the skill.
 */
using EntityStates;
using R2API;
using RoR2;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace Natsu
{
    internal class NatsuSecondary : BaseSkillState
    {
        private float duration = 2f;
        private static bool hasFired;
        private string muzzleString;
        private GameObject muzzleflashEffectPrefab;
        private GameObject hitEffectPrefab = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/LemurianBruiser/OmniExplosionVFXLemurianBruiserFireballImpact.prefab").WaitForCompletion();
        private GameObject fireEffect;
        private float fireFrequency = 1.4f;
        private Animator animator;
        private HitBoxGroup hitBox;
        private float fireTimer;
        private uint ID;

        public override void OnEnter()
        {
            base.OnEnter();
            base.StartAimMode(base.GetAimRay(), 3f, false);
            // Keeps the aiming pose for the whole channel.
            base.characterBody.SetAimTimer(this.duration);

            var childLocator = base.GetModelChildLocator();
            if (childLocator)
            {
                this.hitBox = childLocator.FindChild("ConeMuzzle").Find("SecondaryHitbox").gameObject.GetComponent<HitBoxGroup>();
                // Reset on entry because the specialBuff4 branch in Fire grows this transform.
                this.hitBox.gameObject.transform.localScale = new Vector3(8f, 8f, 24f);
            }

            this.fireEffect = UnityEngine.Object.Instantiate<GameObject>(Prefabs.coneMesh, base.GetModelChildLocator().FindChild("ConeMuzzle"));
            base.PlayAnimation("Gesture, Override", "Skill2", "SkillSpeed.playbackRate", this.duration);
            AkSoundEngine.PostEvent(Sounds.Play_NatsuM2, base.characterBody.gameObject);
            // OnExit uses the returned playing ID to stop this sound.
            this.ID = AkSoundEngine.PostEvent(Sounds.Play_NatsuM2Mis, base.characterBody.gameObject);
            this.animator = base.GetModelAnimator();
            if (this.animator)
            {
                this.animator.SetBool("Skill2Over", false);
            }
        }
        private void Fire()
        {
            // A new attack is built on each call, so a target struck by one volley can be struck
            // again by the next.
            OverlapAttack attack = new OverlapAttack
            {
                procChainMask = default,
                procCoefficient = 1f,
                attacker = base.characterBody.gameObject,
                inflictor = base.characterBody.gameObject,
                teamIndex = base.characterBody.teamComponent.teamIndex,
                damage = base.characterBody.damage * 1f,
                forceVector = new Vector3(15f, 15f, 15f),
                hitEffectPrefab = hitEffectPrefab,
                isCrit = base.characterBody.RollCrit(),
                damageColorIndex = DamageColorIndex.Default,
                damageType = DamageType.Generic,
                maximumOverlapTargets = 100,
                hitBoxGroup = hitBox
            };
            if (base.characterBody.HasBuff(Prefabs.specialBuff2))
            {
                attack.damageType = DamageType.IgniteOnHit;
            }
            if (base.characterBody.HasBuff(Prefabs.specialBuff3))
            {
                attack.damage *= 1.5f;
            }
            if (base.characterBody.HasBuff(Prefabs.specialBuff4))
            {
                hitBox.gameObject.transform.localScale = hitBox.gameObject.transform.localScale + new Vector3(8f, 8f, 8f);
            }
            attack.Fire(null);
        }
        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // Turns the cone and the character toward the current aim every tick so the hitbox
            // follows the crosshair.
            base.GetModelChildLocator().FindChild("ConeRoot").forward = base.GetAimRay().direction;
            base.characterDirection.moveVector = base.GetAimRay().direction;

            this.fireTimer += Time.fixedDeltaTime;
            float fireRate = this.fireFrequency * base.characterBody.attackSpeed;
            // At attack speed 1 the rate is 1.4 and the interval is 1 / 1.4 * 0.15 ≈ 0.107 s. At
            // attack speed 2 it halves to about 0.054 s.
            float fireInterval = 1f / fireRate * 0.15f;
            if (this.fireTimer > fireInterval && base.isAuthority)
            {
                this.Fire();
                // Resetting to zero drops any time past the interval, so each volley lands on the
                // first tick after the interval has passed.
                this.fireTimer = 0f;
            }

            // Fixed at two seconds: attack speed changes how often volleys fire, not how long the
            // channel lasts.
            if (base.fixedAge >= this.duration && base.isAuthority)
            {
                this.outer.SetNextStateToMain();
                return;
            }
        }
        public override void OnExit()
        {
            base.OnExit();

            AkSoundEngine.StopPlayingID(this.ID);
            if (this.fireEffect)
            {
                UnityEngine.Object.Destroy(this.fireEffect);
            }
            if (this.animator)
            {
                this.animator.SetBool("Skill2Over", true);
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Skill;
        }
    }
}
