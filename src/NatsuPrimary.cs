/*
 * A short melee swing whose length shrinks with attack speed and which switches between the left
 * and right hands on successive casts. OnEnter sizes the hitbox, has the authority build the
 * OverlapAttack through Fire, then picks the hand, animation and effect. FixedUpdate fires that
 * same attack every tick on the authority, freezes the character briefly on the first hit and
 * returns to the main state once the duration runs out. Buffs from the special skill change the
 * damage type, the damage and the hitbox size.
 */
using EntityStates;
using EntityStates.Merc;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace Natsu
{
    internal class NatsuPrimary : BaseSkillState
    {
        public float baseDuration = 0.3f;
        private float duration;
        /// <summary>
        /// Static, so the left/right alternation is shared by every instance of this state rather
        /// than kept per character.
        /// </summary>
        private static bool hasFired;
        private string muzzleString;
        private GameObject muzzleflashEffectPrefab;
        private GameObject hitEffectPrefab = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/LemurianBruiser/OmniExplosionVFXLemurianBruiserFireballImpact.prefab").WaitForCompletion();
        private HitBoxGroup hitBox;
        private float hitPauseTimer;
        private bool hasHit = false;
        private bool isInHitPause;
        /// <summary>
        /// Taken from the mercenary's ground light attack and divided by attack speed when a pause
        /// starts.
        /// </summary>
        private float hitPauseDuration = GroundLight.hitPauseDuration;
        private OverlapAttack attack;
        private EntityStates.BaseState.HitStopCachedState hitStopCachedState;
        private Animator animator;

        public override void OnEnter()
        {
            base.OnEnter();
            // For example, at attack speed 2 the swing lasts 0.3 / 2 = 0.15 seconds.
            this.duration = this.baseDuration / this.attackSpeedStat;
            this.animator = this.GetModelAnimator();

            var childLocator = base.GetModelChildLocator();
            if (childLocator)
            {
                this.hitBox = childLocator.FindChild("M1Hitbox").Find("PrimaryHitbox").gameObject.GetComponent<HitBoxGroup>();
                // Reset on every entry, because Fire may enlarge this same hitbox transform while
                // specialBuff4 is active.
                this.hitBox.gameObject.transform.localScale = new Vector3(4f, 5f, 5.5f);
            }

            // attack is only created here, so FixedUpdate touches it only inside its own authority
            // check.
            if (base.isAuthority)
            {
                this.Fire();
            }
            AkSoundEngine.PostEvent(Sounds.Play_NatsuM1, base.characterBody.gameObject);

            // A true flag means the previous cast used the right hand, so this one uses the left
            // and clears the flag.
            if (hasFired)
            {
                hasFired = false;
                muzzleString = "LHand";

                base.PlayAnimation("Gesture, Override", "AttackL", "SkillSpeed.playbackRate", duration);
                GameObject.Instantiate(Prefabs.NatsuM1Effect1, base.GetModelChildLocator().FindChild("LHandFXMuzzle"));
            }
            else
            {
                hasFired = true;
                muzzleString = "RHand";

                base.PlayAnimation("Gesture, Override", "AttackR", "SkillSpeed.playbackRate", duration);
                GameObject.Instantiate(Prefabs.NatsuM1Effect2, base.GetModelChildLocator().FindChild("RHandFXMuzzle"));
            }
        }
        private void Fire()
        {
            // Base damage is twice the body's damage, and crit is rolled once per swing, so every
            // target hit by this swing shares the same result.
            this.attack = new OverlapAttack
            {
                procChainMask = default,
                procCoefficient = 1f,
                attacker = base.characterBody.gameObject,
                inflictor = base.characterBody.gameObject,
                teamIndex = base.characterBody.teamComponent.teamIndex,
                damage = base.characterBody.damage * 2f,
                forceVector = new Vector3(25f, 25f, 25f),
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
				// Applied to the doubled base, this gives 3x body damage.
				attack.damage *= 1.5f;
			}
			if (base.characterBody.HasBuff(Prefabs.specialBuff4))
			{
				hitBox.gameObject.transform.localScale = hitBox.gameObject.transform.localScale + new Vector3(2f, 2f, 2f);
			}
		}

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            this.hitPauseTimer -= Time.fixedDeltaTime;
            if (base.isAuthority)
            {
                // The same OverlapAttack is fired every tick and skips targets it has already hit,
                // so each target takes this swing at most once.
                bool hasHitNew = this.attack.Fire(null);
                this.hasHit |= hasHitNew;
                if (hasHitNew)
                {
                    // Only the first hit starts a pause. The motor and animator state is cached so
                    // it can be restored later, and an airborne user gets a quarter-strength hop.
                    if (!this.isInHitPause)
                    {
                        if (!base.isGrounded)
                        {
                            base.SmallHop(base.characterMotor, Assaulter.smallHopVelocity / 4f);
                        }
                        this.hitStopCachedState = base.CreateHitStopCachedState(base.characterMotor, this.animator, "M1");
                        this.hitPauseTimer = this.hitPauseDuration / this.attackSpeedStat;
                        this.isInHitPause = true;
                    }
                }

                // Restores the cached state once the timer, which counts down every tick, reaches
                // zero.
                if (this.hitPauseTimer <= 0f && this.isInHitPause)
                {
                    base.ConsumeHitStopCachedState(this.hitStopCachedState, base.characterMotor, this.animator);
                    this.isInHitPause = false;
                }
            }
            if (this.isInHitPause)
            {
                // While the hit pause lasts, the motor velocity and the "M1" parameter are zeroed
                // each tick.
                base.characterMotor.velocity = Vector3.zero;
                this.animator.SetFloat("M1", 0f);
            }

            if (base.fixedAge >= this.duration && base.isAuthority)
            {
                this.outer.SetNextStateToMain();
                return;
            }
        }
        public override void OnExit()
        {
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Skill;
        }
    }
}
