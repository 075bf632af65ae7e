/*
 * A dash of up to five seconds that carries the user along the aim direction with root motion
 * while two sphere effects and a looping sound play. OnEnter hops, sizes the hitbox and builds one
 * stunning OverlapAttack, adjusted by the special's buffs. FixedUpdate moves the character and
 * ends the dash on the first hit on a target with health, on a jump after 0.8 seconds, or at the
 * time limit. OnExit plays an explosion sound, stops the loop, removes the effects and sets
 * Skill3Over.
 */
using EntityStates;
using EntityStates.Merc;
using R2API;
using RoR2;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace Natsu
{
    internal class NatsuUtility : BaseSkillState
    {
        private float duration = 5f;
        private static bool hasFired;
        private string muzzleString;
        private GameObject muzzleflashEffectPrefab;
        private GameObject hitEffectPrefab = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/LemurianBruiser/OmniExplosionVFXLemurianBruiserFireballImpact.prefab").WaitForCompletion();
        private Animator animator;
        private GameObject fireEffect;
        private GameObject fireEffect2;
        private HitBoxGroup hitBox;
        /// <summary>
        /// Receives the hurt boxes the attack strikes.
        /// </summary>
        private List<HurtBox> hurtBoxes = new List<HurtBox>();
        private OverlapAttack attack;
        private float speedCoefficient = 2.5f;
        private float stopwatch;
        private uint ID;

        public override void OnEnter()
        {
            base.OnEnter();

            this.fireEffect = UnityEngine.Object.Instantiate<GameObject>(Prefabs.spheresuleMesh, base.GetModelChildLocator().FindChild("DashMuzzle"));
            this.fireEffect2 = UnityEngine.Object.Instantiate<GameObject>(Prefabs.spheresuleMesh2, base.GetModelChildLocator().FindChild("DashMuzzle"));
            this.animator = base.GetModelAnimator();

            if (base.isAuthority)
            {
                // The hop strength is taken from the mercenary's dash.
                base.SmallHop(base.characterMotor, EvisDash.smallHopVelocity);
            }

            if (this.animator)
            {
                this.animator.SetBool("Skill3Over", false);
            }

            var childLocator = base.GetModelChildLocator();
            if (childLocator)
            {
                this.hitBox = childLocator.FindChild("DashMuzzle").Find("UtilityHitbox").gameObject.GetComponent<HitBoxGroup>();
                this.hitBox.gameObject.transform.localScale = new Vector3(4f, 5f, 4f);
            }

            base.PlayAnimation("FullBody, Override", "Skill3");
            this.ID = AkSoundEngine.PostEvent(Sounds.Play_NatsuUtil, base.characterBody.gameObject);

            // Built once, so damage, the crit roll and buff bonuses are fixed at entry, and a buff
            // gained mid-dash does not change them.
            this.attack = new OverlapAttack
            {
                procChainMask = default,
                procCoefficient = 1f,
                attacker = base.characterBody.gameObject,
                inflictor = base.characterBody.gameObject,
                teamIndex = base.characterBody.teamComponent.teamIndex,
                damage = base.characterBody.damage * 4f,
                forceVector = new Vector3(65f, 65f, 65f),
                hitEffectPrefab = hitEffectPrefab,
                isCrit = base.characterBody.RollCrit(),
                damageColorIndex = DamageColorIndex.Default,
                damageType = DamageType.Stun1s,
                maximumOverlapTargets = 100,
                hitBoxGroup = hitBox
            };
            if (base.characterBody.HasBuff(Prefabs.specialBuff2))
            {
                // These are bit flags, so the hit both stuns and ignites.
                attack.damageType = DamageType.Stun1s | DamageType.IgniteOnHit;
            }
            if (base.characterBody.HasBuff(Prefabs.specialBuff3))
            {
                attack.damage *= 1.5f;
            }
            if (base.characterBody.HasBuff(Prefabs.specialBuff4))
            {
                hitBox.gameObject.transform.localScale = hitBox.gameObject.transform.localScale + new Vector3(5f, 5f, 5f);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (base.characterMotor && base.characterDirection)
            {
                // Velocity is zeroed and movement comes only from root motion. At move speed 7 the
                // dash covers about 7 * 2.5 = 17.5 units per second.
                base.characterMotor.velocity = Vector3.zero;
                base.characterDirection.moveVector = base.GetAimRay().direction;
                base.characterMotor.rootMotion += base.inputBank.aimDirection * (this.moveSpeedStat * this.speedCoefficient * Time.fixedDeltaTime);
            }
            // Only the authority fires the attack, so the dash hits once however many copies run it.
            if (base.isAuthority && this.attack.Fire(this.hurtBoxes))
            {
                // A hit on a hurt box with a health component ends the dash at once.
                for (int i = 0; i < this.hurtBoxes.Count; i++)
                {
                    if (this.hurtBoxes[i].healthComponent)
                    {
                        this.outer.SetNextStateToMain();
                        return;
                    }
                }
            }

            // After 0.8 seconds, holding jump ends the dash early.
            if (base.fixedAge >= 0.8f && base.inputBank.jump.down)
            {
                this.outer.SetNextStateToMain();
                return;
            }
            else if (base.fixedAge >= this.duration && base.isAuthority)
            {
                this.outer.SetNextStateToMain();
                return;
            }
        }

        public override void OnExit()
        {
            base.OnExit();
			
            // Every exit, whether by hit, jump or timeout, passes through here, so the explosion
            // sound plays for all of them.
            Util.PlaySound("Play_magmaWorm_M1_explo", base.gameObject);
            AkSoundEngine.StopPlayingID(this.ID);
            if (this.fireEffect)
            {
                UnityEngine.Object.Destroy(this.fireEffect);
            }
            if (this.fireEffect2)
            {
                UnityEngine.Object.Destroy(this.fireEffect2);
            }
            if (this.animator)
            {
                this.animator.SetBool("Skill3Over", true);
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Skill;
        }
    }
}
