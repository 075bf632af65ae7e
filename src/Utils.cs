using System.Collections.Generic;
using R2API;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using System.Linq;

namespace Natsu
{
    internal class Utils
    {
        /// <summary>
        /// Hinges target to Connection's Rigidbody. If Connection has no Rigidbody, connectedBody
        /// is null and the joint attaches to a fixed point in the world.
        /// </summary>
        public static void AddJoint(GameObject target, GameObject Connection)
        {
            Rigidbody rb = Connection.GetComponent<Rigidbody>();
            CharacterJoint joint = target.AddComponent<CharacterJoint>();

            joint.autoConfigureConnectedAnchor = true;
            joint.enablePreprocessing = true;
            joint.connectedBody = rb;
        }

        public static bool IsFireDamage(DamageInfo damageInfo)
        {
            bool damageType = false;
            // A flag test, so a damage type that combines these with other flags counts too.
            if ((damageInfo.damageType & (DamageType.IgniteOnHit | DamageType.BonusToLowHealth)) != 0)
            {
                damageType = true;
            }

            if (damageInfo.dotIndex == DotController.DotIndex.Burn || damageInfo.dotIndex == DotController.DotIndex.PercentBurn || damageInfo.dotIndex == DotController.DotIndex.StrongerBurn)
            {
                damageType = true;
            }

            return damageType;
        }

        //Add a stun component to the target -> SetStateOnHurt -> once they are hurt, they are stunned

        public static void SetupStunComponent(GameObject targetObj)
        {
            // A former call's machine is reused, so repeated stuns do not pile machines up.
            EntityStateMachine entityStateMachine = EntityStateMachine.FindByCustomName(targetObj, "Idle") ?? targetObj.AddComponent<EntityStateMachine>();
            entityStateMachine.customName = "Idle";
            entityStateMachine.initialStateType = new EntityStates.SerializableEntityStateType(typeof(EntityStates.Idle));
            entityStateMachine.mainStateType = new EntityStates.SerializableEntityStateType(typeof(EntityStates.Idle));
            // Requires a NetworkStateMachine on the target, or the next line throws. The new
            // machine is appended once so it gets networked along with the existing ones.
            NetworkStateMachine networkStateMachine = targetObj.GetComponent<NetworkStateMachine>();
            List<EntityStateMachine> list = networkStateMachine.stateMachines.ToList<EntityStateMachine>();
            if (!list.Contains(entityStateMachine)) list.Add(entityStateMachine);
            networkStateMachine.stateMachines = list.ToArray();
            SetStateOnHurt setStateOnHurt = targetObj.AddComponent<SetStateOnHurt>();
            // GetComponent returns the first EntityStateMachine on the object. That may be an
            // older machine, not the one just added.
            setStateOnHurt.targetStateMachine = targetObj.GetComponent<EntityStateMachine>();
            setStateOnHurt.idleStateMachine = new EntityStateMachine[]
            {
            entityStateMachine
            };
            setStateOnHurt.hurtState = new EntityStates.SerializableEntityStateType(typeof(EntityStates.HurtState));
            setStateOnHurt.canBeStunned = true;
            setStateOnHurt.SetStun(1f);

            //Destroy this temporary SetStateOnHurt, not the body's own, after 1.1s of game time on the main thread
            Object.Destroy(setStateOnHurt, 1.1f);
        }


        //Checks all components of the target, then destroys SetStateOnHurt

        public static void RemoveStunComponent(GameObject targetObj)
        {
            SetStateOnHurt setStateOnHurt = targetObj.GetComponent<SetStateOnHurt>();
            if (!setStateOnHurt)
            {
                return;
            }
            Object.Destroy(setStateOnHurt);
        }

        //Creates a hitbox component for the gameobject, name it using strings, and assign it a transform and scale
        public static GameObject CreateHitbox(string name, Transform parent, Vector3 scale)
        {
            GameObject obj = new GameObject(name);
            obj.transform.SetParent(parent);
            obj.transform.localPosition = Vector3.zero;
            obj.transform.localRotation = Quaternion.identity;
            obj.transform.localScale = scale;
            HitBoxGroup hitBoxGroup = obj.AddComponent<HitBoxGroup>();
            HitBox hitBox = obj.AddComponent<HitBox>();
            // Puts the hitbox on the projectile layer.
            obj.layer = LayerIndex.projectile.intVal;
            hitBoxGroup.hitBoxes = new HitBox[]
            {
                hitBox
            };
            hitBoxGroup.groupName = name;
            return obj;
        }

        /// <summary>
        /// Clones Commando's first renderer material as a base and sets its shader properties. If
        /// that clone is null, the null is returned unchanged.
        /// </summary>
        public static Material InstantiateMaterial(Color color, Texture tex, Color emColor, float emPower, Texture emTex, float normStr, Texture normTex)
        {
            Material material = Object.Instantiate<Material>(RoR2.LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterBodies/CommandoBody").GetComponentInChildren<CharacterModel>().baseRendererInfos[0].defaultMaterial);
            if (material)
            {
                material.SetColor("_Color", color);
                material.SetTexture("_MainTex", tex);
                material.SetColor("_EmColor", emColor);
                material.SetFloat("_EmPower", emPower);
                material.SetTexture("_EmTex", emTex);
                material.SetFloat("_NormalStrength", normStr);
                material.SetTexture("_NormalTex", normTex);
            }
            return material;
        }

        /// <summary>
        /// Returns the first loaded material whose name matches exactly and whose hideFlags are
        /// None, or null if there is none. Each call scans every loaded material.
        /// </summary>
        public static Material FindMaterial(string name)
        {
            Material[] array = Resources.FindObjectsOfTypeAll<Material>();
            for (int i = 0; i < array.Length; i++)
            {
                if (array[i].hideFlags == HideFlags.None)
                {
                    if (array[i].name == name)
                    {
                        return array[i];
                    }
                }
            }
            return null;
        }
    }
}
