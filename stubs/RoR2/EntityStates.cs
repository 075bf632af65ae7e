// Stand-in for the game's entity-state machinery (RoR2.dll: EntityStates, RoR2.EntityStateMachine,
// RoR2.NetworkStateMachine): machines run OnEnter/FixedUpdate/OnExit with fixedAge, a next state
// and a main state; the base states give the members skill states use. Single-player host, so
// every state has authority. No animation: PlayAnimation records the state on the Animator.
using System;
using System.Linq;
using RoR2;
using UnityEngine;

namespace EntityStates
{
    public enum InterruptPriority { Any, Skill, PrioritySkill, Pain, Stun, Frozen, Vehicle, Death }

    public struct SerializableEntityStateType
    {
        public Type stateType { get; }
        public SerializableEntityStateType(Type stateType) { this.stateType = stateType; }
        internal EntityState Instantiate() => stateType == null ? null : (EntityState)Activator.CreateInstance(stateType, true);
    }

    public class EntityState
    {
        public EntityStateMachine outer;
        public float fixedAge;

        public GameObject gameObject => outer.gameObject;
        public bool isAuthority => true;
        public CharacterBody characterBody => outer.GetComponent<CharacterBody>();
        public CharacterMotor characterMotor => outer.GetComponent<CharacterMotor>();
        public CharacterDirection characterDirection => outer.GetComponent<CharacterDirection>();
        public InputBankTest inputBank => outer.GetComponent<InputBankTest>();
        public SkillLocator skillLocator => outer.GetComponent<SkillLocator>();

        public virtual void OnEnter() { }
        public virtual void OnExit() { }
        public virtual void FixedUpdate() => fixedAge += Time.fixedDeltaTime;
        public virtual InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;

        protected Transform GetModelTransform() => outer.GetComponent<ModelLocator>()?.modelTransform;
        protected ChildLocator GetModelChildLocator() => GetModelTransform()?.GetComponent<ChildLocator>();
        protected Animator GetModelAnimator() => GetModelTransform()?.GetComponent<Animator>();

        protected void PlayAnimation(string layerName, string animationStateName) => GetModelAnimator()?.Play(animationStateName, layerName);

        protected void PlayAnimation(string layerName, string animationStateName, string playbackRateParam, float duration)
        {
            var animator = GetModelAnimator();
            if (!animator) return;
            // In this stub the duration argument is ignored and the rate parameter is always 1.
            // The game sets that parameter so the clip's length fits the given duration.
            animator.SetFloat(playbackRateParam, 1f);
            animator.Play(animationStateName, layerName);
        }
    }

    public class BaseState : EntityState
    {
        public struct HitStopCachedState
        {
            public Vector3 characterVelocity;
            public string playbackRateParam;
        }

        protected float attackSpeedStat, moveSpeedStat, damageStat, critStat;
        protected bool isGrounded => characterMotor && characterMotor.isGrounded;

        public override void OnEnter()
        {
            if (!characterBody) return;
            attackSpeedStat = characterBody.attackSpeed;
            moveSpeedStat = characterBody.moveSpeed;
            damageStat = characterBody.damage;
            critStat = characterBody.crit;
        }

        protected Ray GetAimRay() => inputBank ? new Ray(inputBank.aimOrigin, inputBank.aimDirection) : new Ray(gameObject.transform.position, gameObject.transform.forward);

        protected void StartAimMode(Ray aimRay, float duration, bool snap)
        {
            // In this stub snap is ignored and only the move vector is set. In the game, snap
            // turns the character to face the aim direction at once.
            if (characterDirection) characterDirection.moveVector = aimRay.direction;
            characterBody?.SetAimTimer(duration);
        }

        protected void SmallHop(CharacterMotor motor, float verticalVelocity)
        {
            if (motor) motor.velocity = new Vector3(motor.velocity.x, Math.Max(motor.velocity.y, verticalVelocity), motor.velocity.z);
        }

        protected HitStopCachedState CreateHitStopCachedState(CharacterMotor motor, Animator animator, string playbackRateParam)
        {
            var state = new HitStopCachedState { characterVelocity = motor ? motor.velocity : Vector3.zero, playbackRateParam = playbackRateParam };
            if (motor) motor.velocity = Vector3.zero;
            animator?.SetFloat(playbackRateParam, 0f);
            return state;
        }

        protected void ConsumeHitStopCachedState(HitStopCachedState state, CharacterMotor motor, Animator animator)
        {
            if (motor) motor.velocity = state.characterVelocity;
            // In this stub the rate parameter is reset to 1 after a hit pause. The game caches the
            // value it had before the pause and restores that value.
            animator?.SetFloat(state.playbackRateParam, 1f);
        }
    }

    public class BaseSkillState : BaseState { }

    public class Idle : EntityState { }

    public class HurtState : BaseState { }

    public class StunState : BaseState
    {
        public float stunDuration = 0.35f;

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (fixedAge >= stunDuration) outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Frozen;
    }

    /// <summary>Runs the skill whose button is held, each fixed step.</summary>
    public class GenericCharacterMain : BaseState
    {
        /// <summary>
        /// This stub's main state only reads the four skill buttons. Movement and jumping, which
        /// the game's main state also drives from the input bank, are not handled.
        /// </summary>
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!inputBank || !skillLocator) return;
            if (inputBank.skill1.down) skillLocator.primary?.ExecuteIfReady();
            if (inputBank.skill2.down) skillLocator.secondary?.ExecuteIfReady();
            if (inputBank.skill3.down) skillLocator.utility?.ExecuteIfReady();
            if (inputBank.skill4.down) skillLocator.special?.ExecuteIfReady();
        }
    }
}

namespace EntityStates.Commando
{
    public class DeathState : BaseState { }
}

namespace EntityStates.Merc
{
    public class GroundLight : BaseSkillState
    {
        public static float hitPauseDuration = 0.1f;
    }

    public class Assaulter : BaseState
    {
        public static float smallHopVelocity = 5f;
    }

    public class EvisDash : BaseState
    {
        public static float smallHopVelocity = 10f;
    }
}

namespace RoR2
{
    using EntityStates;

    public class EntityStateMachine : MonoBehaviour
    {
        public string customName;
        public SerializableEntityStateType initialStateType, mainStateType;
        [NonSerialized] public EntityState state;
        [NonSerialized] public EntityState nextState;

        private void Start()
        {
            if (state == null) SetState((initialStateType.stateType != null ? initialStateType : mainStateType).Instantiate());
        }

        private void SetState(EntityState newState)
        {
            nextState = null;
            if (newState == null) return;
            state?.OnExit();
            state = newState;
            state.outer = this;
            state.OnEnter();
        }

        public void SetNextState(EntityState newNextState) => nextState = newNextState;
        public void SetNextStateToMain() => SetNextState(mainStateType.Instantiate() ?? new Idle());

        public bool CanInterruptState(InterruptPriority interruptPriority) =>
            (nextState ?? state) == null || (nextState ?? state).GetMinimumInterruptPriority() <= interruptPriority;

        /// <summary>A next state set during the step is entered at its end, as the game's next frame would.</summary>
        private void FixedUpdate()
        {
            if (nextState != null) SetState(nextState);
            state?.FixedUpdate();
            if (nextState != null) SetState(nextState);
        }

        public static EntityStateMachine FindByCustomName(GameObject gameObject, string customName) =>
            gameObject.GetComponentsInChildren<EntityStateMachine>().FirstOrDefault(m => m.customName == customName);
    }

    public class NetworkStateMachine : MonoBehaviour
    {
        public EntityStateMachine[] stateMachines = new EntityStateMachine[0];
    }
}
