using System.Collections.Generic;
using System.Linq;
using RoR2;
using UnityEngine;

namespace Natsu
{
    internal class ItemDisplays
    {
        internal static ItemDisplayRuleSet itemDisplayRuleSet;

        /// <summary>
        /// The body parts that item rules name, and the bone of Natsu's model that stands for each.
        /// </summary>
        private static readonly Dictionary<string, string> bones = new Dictionary<string, string>
        {
            { "Head", "head" }, { "Chest", "spine2" }, { "Stomach", "spine1" }, { "Pelvis", "pelvis" },
            { "UpperArmL", "lshoulder" }, { "LowerArmL", "lelbow" }, { "UpperArmR", "rshoulder" }, { "LowerArmR", "relbow" },
            { "ThighL", "lhip" }, { "CalfL", "lknee" }, { "ThighR", "rhip" }, { "CalfR", "rknee" },
        };

        /// <summary>
        /// Gives NatsuBody's model its own rule set. It is filled by PopulateDisplays, and clones of
        /// the body share it.
        /// </summary>
        internal static void RegisterDisplays()
        {
            itemDisplayRuleSet = ScriptableObject.CreateInstance<ItemDisplayRuleSet>();
            Natsu.characterPrefab.GetComponentInChildren<CharacterModel>().itemDisplayRuleSet = itemDisplayRuleSet;
        }

        /// <summary>
        /// Copies the rules of the body Natsu was cloned from onto his own bones: same follower
        /// prefab, position, angles and scale. A rule on a part that has no bone here is left out.
        /// </summary>
        internal static void PopulateDisplays()
        {
            ItemDisplayRuleSet commandoRules = LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterBodies/CommandoBody").GetComponentInChildren<CharacterModel>().itemDisplayRuleSet;
            List<ItemDisplayRuleSet.KeyAssetRuleGroup> groups = new List<ItemDisplayRuleSet.KeyAssetRuleGroup>();
            foreach (ItemDisplayRuleSet.KeyAssetRuleGroup group in commandoRules.keyAssetRuleGroups)
            {
                ItemDisplayRule[] rules = group.displayRuleGroup.rules.Where(rule => bones.ContainsKey(rule.childName)).Select(rule =>
                {
                    rule.childName = bones[rule.childName];
                    return rule;
                }).ToArray();
                if (rules.Length > 0)
                {
                    groups.Add(new ItemDisplayRuleSet.KeyAssetRuleGroup
                    {
                        keyAsset = group.keyAsset,
                        displayRuleGroup = new DisplayRuleGroup { rules = rules }
                    });
                }
            }
            itemDisplayRuleSet.keyAssetRuleGroups = groups.ToArray();
        }
    }
}
