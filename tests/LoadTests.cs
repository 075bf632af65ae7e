/*
 * Checks what loading the plug-in registers and what the host prints when driven by commands. The
 * first test walks from the survivor's body prefab to its stats, model, skin, hitboxes, buffs,
 * skills, master, language strings and item display rules. The second captures printed output in a
 * StringWriter and searches it.
 */
using System.IO;
using System.Linq;
using EntityStates;
using RoR2;
using UnityEngine;
using Xunit;

namespace Natsu.Tests
{
    public class LoadTests
    {
        [Fact]
        public void AwakeRegistersTheSurvivorWithItsBodyContentAndDisplays()
        {
            using var host = Play.Run();
            var prefab = host.survivor.bodyPrefab;
            var body = prefab.GetComponent<CharacterBody>();
            Assert.Equal("NatsuBody", prefab.name);
            // Base stats in order: max health 130, regen 1, damage 12, armor 20, move speed 7,
            // jump power 15, crit 1, sprint multiplier 1.45.
            Assert.Equal((130f, 1f, 12f, 20f, 7f, 15f, 1f, 1.45f), (body.baseMaxHealth, body.baseRegen, body.baseDamage, body.baseArmor, body.baseMoveSpeed, body.baseJumpPower, body.baseCrit, body.sprintingSpeedMultiplier));
            Assert.Equal(CharacterBody.BodyFlags.ImmuneToExecutes, body.bodyFlags);
            Assert.Equal(typeof(NatsuMain), EntityStateMachine.FindByCustomName(prefab, "Body").mainStateType.stateType);
            Assert.Equal("NatsuDisplay", host.survivor.displayPrefab.name);

            var model = body.modelLocator.modelTransform;
            var locator = model.GetComponent<ChildLocator>();
            var skin = model.GetComponent<ModelSkinController>().skins.Single();
            var parts = new[] { "Body", "Clothes", "Eyes", "Hair", "Head" };
            // The skin's five renderers must carry, in this order, the main textures of the bundle
            // materials named after each part.
            Assert.Equal(parts.Select(p => Assets.MainAssetBundle.LoadAsset<Material>(p).GetTexture("_MainTex")), skin.rendererInfos.Select(r => r.defaultMaterial.GetTexture("_MainTex")));
            // Each named hitbox object must be a direct child of its located muzzle and carry a
            // HitBoxGroup.
            foreach (var (muzzle, hitbox) in new[] { ("M1Hitbox", "PrimaryHitbox"), ("ConeMuzzle", "SecondaryHitbox"), ("DashMuzzle", "UtilityHitbox") })
                Assert.NotNull(locator.FindChild(muzzle).Find(hitbox).GetComponent<HitBoxGroup>());
            var hurtBox = Assert.Single(model.GetComponentsInChildren<HurtBox>());
            Assert.True(hurtBox.isBullseye);
            // Count(b => b) uses Unity's bool conversion, so only bones that are set count, and
            // thirteen must be.
            Assert.Equal(13, model.GetComponent<RagdollController>().bones.Count(b => b));

            var buffs = new[] { Prefabs.specialBuff1, Prefabs.specialBuff2, Prefabs.specialBuff3, Prefabs.specialBuff4 };
            // Excluding BuffIndex.None and removing duplicates proves that all four special buffs
            // got their own registered index.
            Assert.Equal(4, buffs.Select(b => b.buffIndex).Where(i => i != BuffIndex.None).Distinct().Count());
            Assert.Subset(ContentManager.entityStateTypes.ToHashSet(), new[] { typeof(NatsuPrimary), typeof(NatsuSecondary), typeof(NatsuUtility), typeof(NatsuSpecial), typeof(NatsuMain) }.ToHashSet());
            var skills = prefab.GetComponent<SkillLocator>();
            // The special family has four variants in this order, and the other three slots hold
            // one each.
            Assert.Equal(new[] { "NATSU_SPEC", "NATSU_SPEC2", "NATSU_SPEC3", "NATSU_SPEC4" }, skills.special.skillFamily.variants.Select(v => v.skillDef.skillName));
            Assert.Equal(new[] { "NATSU_M1", "NATSU_M2", "NATSU_UTIL" }, new[] { skills.primary, skills.secondary, skills.utility }.Select(s => s.skillFamily.variants.Single().skillDef.skillName));
            Assert.Same(prefab, ContentManager.masterPrefabs.Single(m => m.name == "NatsuMaster").GetComponent<CharacterMaster>().bodyPrefab);
            Assert.Equal("Natsu", Language.GetString("NATSU_NAME"));
            Assert.Equal("Fire Dragon's Iron Fist", Language.GetString("NATSU_M1"));

            // Commando's rules move to Natsu's bones; the one on a part he lacks (GunR) is left out.
            var rules = model.GetComponent<CharacterModel>().itemDisplayRuleSet.keyAssetRuleGroups;
            Assert.DoesNotContain(rules, g => g.keyAsset == RoR2Content.Items.Behemoth);
            var syringe = rules.Single(g => g.keyAsset == RoR2Content.Items.Syringe).displayRuleGroup.rules;
            var commando = LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterBodies/CommandoBody").GetComponentInChildren<CharacterModel>()
                .itemDisplayRuleSet.keyAssetRuleGroups.Single(g => g.keyAsset == RoR2Content.Items.Syringe).displayRuleGroup.rules;
            // The Syringe rules land on rshoulder and lelbow while keeping Commando's prefab,
            // position, angles and scale, rule by rule.
            Assert.Equal(new[] { "rshoulder", "lelbow" }, syringe.Select(r => r.childName));
            Assert.Equal(commando.Select(r => (r.followerPrefab, r.localPos, r.localAngles, r.localScale)), syringe.Select(r => (r.followerPrefab, r.localPos, r.localAngles, r.localScale)));
            // Every remaining rule names a child that the locator can find.
            Assert.All(rules.SelectMany(g => g.displayRuleGroup.rules), r => Assert.NotNull(locator.FindChild(r.childName)));
        }

        [Fact]
        public void TheStartPrintsTheSurvivorPlaysCommandsAndAnswersBadOnesWithUsage()
        {
            var output = new StringWriter();
            // Two lines are malformed: an unknown command and an enemy with a non-numeric
            // coordinate.
            using var host = Play.Run(output, "spawn", "enemy 0 0 3", "enemy 5 0 8", "aim 1 0 0", "wait 1", "status", "bogus", "enemy 1 x 2");
            var text = output.ToString();
            Assert.Contains("loaded plug-in com.Garterio.Natsu Natsu 1.0.1", text);
            Assert.Contains("special: Dragon Force / Lightning Fire Dragon Mode / Fire Dragon King Mode / END Mode", text);
            // Status prints each body with its team, its position to two decimals and its health.
            Assert.Contains("Natsu (Player) at (0.00, 0.00, 0.00) health 130/130", text);
            // Enemies are numbered from 1 in spawn order.
            Assert.Contains("enemy1 (Monster) at (0.00, 0.00, 3.00)", text);
            Assert.Contains("enemy2 (Monster) at (5.00, 0.00, 8.00)", text);
            Assert.Contains("aim (1.00, 0.00, 0.00)", text);
            // Each malformed line prints exactly one usage line, giving two.
            Assert.Equal(2, text.Split('\n').Count(l => l.StartsWith("usage:")));
        }
    }
}
