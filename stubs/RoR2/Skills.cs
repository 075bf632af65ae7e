// Stand-in for the game's skills (RoR2.dll: RoR2.Skills, GenericSkill, SkillLocator, the
// loadout): a GenericSkill uses its family's variant chosen in the loadout (the first unless the
// host chose another), keeps stock and recharge, and sets the named machine's next state.
using System;
using System.Collections.Generic;
using EntityStates;
using RoR2.Skills;
using UnityEngine;

namespace RoR2.Skills
{
    public class SkillDef : ScriptableObject
    {
        public SerializableEntityStateType activationState;
        public string activationStateMachineName, skillName, skillNameToken, skillDescriptionToken;
        public int baseMaxStock = 1, rechargeStock = 1, requiredStock = 1, stockToConsume = 1;
        public float baseRechargeInterval = 1f;
        public bool beginSkillCooldownOnSkillEnd, canceledFromSprinting, fullRestockOnAssign = true, isCombatSkill = true;
        public bool mustKeyPress, cancelSprintingOnActivation = true;
        public InterruptPriority interruptPriority;
        public Sprite icon;
    }

    public class SkillFamily : ScriptableObject
    {
        public struct Variant
        {
            public SkillDef skillDef;
            public UnlockableDef unlockableDef;
            public ViewablesCatalog.Node viewableNode;
        }

        public Variant[] variants = new Variant[0];
    }
}

namespace RoR2
{
    public static class ViewablesCatalog
    {
        public class Node
        {
            public string name;
            public Node parent;

            public Node(string name, bool isFolder, Node parent = null)
            {
                this.name = name;
                this.parent = parent;
            }
        }
    }

    /// <summary>The host's choice of variant for each skill family (the first where none is chosen).</summary>
    public static class Loadout
    {
        public static readonly Dictionary<SkillFamily, int> chosenVariants = new Dictionary<SkillFamily, int>();
    }

    public class SkillLocator : MonoBehaviour
    {
        [Serializable]
        public struct PassiveSkill
        {
            public bool enabled;
            public string skillNameToken, skillDescriptionToken;
            public Sprite icon;
        }

        public GenericSkill primary, secondary, utility, special;
        public PassiveSkill passiveSkill;
    }

    public class GenericSkill : MonoBehaviour
    {
        private SkillFamily _skillFamily;
        [NonSerialized] private SkillDef currentSkillDef;
        [NonSerialized] public int stock;
        [NonSerialized] public float rechargeStopwatch;

        public SkillFamily skillFamily => _skillFamily;

        public SkillDef skillDef
        {
            get
            {
                if (!currentSkillDef && _skillFamily)
                    currentSkillDef = _skillFamily.variants[Loadout.chosenVariants.TryGetValue(_skillFamily, out var v) ? v : 0].skillDef;
                return currentSkillDef;
            }
        }

        private void Awake() => stock = skillDef ? skillDef.baseMaxStock : 0;

        private EntityStateMachine stateMachine => EntityStateMachine.FindByCustomName(gameObject, skillDef.activationStateMachineName);

        /// <summary>
        /// Sprinting is left alone here and mustKeyPress and cancelSprintingOnActivation are not
        /// read; in the game, activating a skill with cancelSprintingOnActivation set stops the
        /// body's sprint.
        /// </summary>
        public bool ExecuteIfReady()
        {
            var machine = stateMachine;
            if (!skillDef || stock < skillDef.requiredStock || !machine || !machine.CanInterruptState(skillDef.interruptPriority)) return false;
            machine.SetNextState(skillDef.activationState.Instantiate());
            stock -= skillDef.stockToConsume;
            return true;
        }

        /// <summary>Recharges one stock at a time; a skill that begins its cooldown on its end waits while its state runs.</summary>
        private void FixedUpdate()
        {
            if (!skillDef || stock >= skillDef.baseMaxStock) return;
            var machine = stateMachine;
            var running = machine?.nextState ?? machine?.state;
            if (skillDef.beginSkillCooldownOnSkillEnd && running?.GetType() == skillDef.activationState.stateType) return;
            rechargeStopwatch += Time.fixedDeltaTime;
            // The base interval is used as it stands, with none of the cooldown reduction the game
            // applies from the body.
            if (rechargeStopwatch < skillDef.baseRechargeInterval) return;
            rechargeStopwatch = 0f;
            stock = Math.Min(skillDef.baseMaxStock, stock + skillDef.rechargeStock);
        }
    }
}
