/*
 * Plays each skill through the host and checks its damage, reach, timing and effects, with base
 * damage 12 behind most numbers. Tests place enemies along the starting aim of +z, press skills,
 * advance game time with wait, and then read health lost, buffs and state machine names.
 */
using System.Linq;
using RoR2;
using UnityEngine;
using Xunit;

namespace Natsu.Tests
{
    public class SkillTests
    {
        [Fact]
        public void PrimaryPunchesWhatIsInReachForTwiceDamageAlternatingHands()
        {
            using var host = Play.Run("spawn", "enemy 0 0 2", "enemy 0 0 20", "press primary");
            var animator = host.natsu.modelLocator.modelTransform.GetComponent<Animator>();
            var first = animator.layerStates["Gesture, Override"];
            host.Then("wait 0.5", "press primary");
            // Two punches of 24 each, twice base damage, give 48, while the enemy 20 away stays
            // out of reach.
            Assert.Equal(48f, host.Enemy(0).Lost());
            Assert.Equal(0f, host.Enemy(1).Lost());
            Assert.Equal(first == "AttackR" ? "AttackL" : "AttackR", animator.layerStates["Gesture, Override"]);
            // The second punch uses the other hand, so its effect is looked for under that hand's
            // muzzle.
            var muzzle = host.natsu.Locator().FindChild(first == "AttackR" ? "LHandFXMuzzle" : "RHandFXMuzzle");
            Assert.Contains(muzzle.Cast<Transform>(), c => c.name.StartsWith("NatsuM1Effect"));
        }

        [Fact]
        public void SecondaryBurnsAlongTheAimForTwoSecondsThenWaitsItsCooldown()
        {
            using var host = Play.Run("spawn", "enemy 0 0 5", "enemy 10 0 0", "press secondary", "wait 1");
            var front = host.Enemy(0);
            // Burn ticks of 12 each, with at least five within the first second.
            Assert.True(front.Lost() >= 12f * 5 && front.Lost() % 12f == 0f);
            host.Then("wait 1.2");
            var afterCast = front.Lost();
            host.Then("press secondary", "wait 1");
            // Pressing again inside the cooldown adds nothing, and the enemy at (10, 0, 0) stays
            // untouched.
            Assert.Equal(afterCast, front.Lost());
            Assert.Equal(0f, host.Enemy(1).Lost());
            // After turning the aim to +x and waiting out the cooldown, the cone hits the side
            // enemy and spares the front one.
            host.Then("aim 1 0 0", "wait 5", "press secondary", "wait 1");
            Assert.True(host.Enemy(1).Lost() >= 12f * 5);
            Assert.Equal(afterCast, front.Lost());
        }

        [Fact]
        public void UtilityDashesAlongTheAimUntilItsFirstHit()
        {
            using var host = Play.Run("spawn", "enemy 0 0 10", "press utility", "wait 0.2");
            // 0.2 s of dash covers about 3.5, roughly 17.5 per second.
            Assert.InRange(host.natsu.transform.position.z, 3.5f - 0.4f, 3.5f + 0.4f);
            host.Then("wait 1");
            // The dash stops short of the enemy at z 10 on its first hit.
            Assert.True(host.natsu.transform.position.z < 10f);
            Assert.Equal(48f, host.Enemy(0).Lost());
            Assert.True(host.Enemy(0).Stunned(out _));
            Assert.Equal("Idle", host.natsu.State("Slide"));
        }

        [Fact]
        public void UtilityEndsAfterFiveSecondsOrOnJumpAfterPointEightSeconds()
        {
            using var host = Play.Run("spawn", "press utility", "wait 4.9");
            Assert.Equal("NatsuUtility", host.natsu.State("Slide"));
            host.Then("wait 0.2");
            Assert.Equal("Idle", host.natsu.State("Slide"));
            // The wait of 4 covers the cooldown; a jump 0.5 s in is ignored, while one 0.8 s in
            // ends the dash.
            host.Then("wait 4", "press utility", "wait 0.5", "press jump");
            Assert.Equal("NatsuUtility", host.natsu.State("Slide"));
            host.Then("wait 0.3", "press jump");
            Assert.Equal("Idle", host.natsu.State("Slide"));
        }

        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        [InlineData(3)]
        [InlineData(4)]
        public void EachSpecialGivesItsBuffOverlayAndGlowForSixSeconds(int variant)
        {
            // The variant picks its buff and overlay by zero-based index, so special 1 uses
            // specialBuff1.
            var buff = new[] { Prefabs.specialBuff1, Prefabs.specialBuff2, Prefabs.specialBuff3, Prefabs.specialBuff4 }[variant - 1];
            var overlay = new[] { Prefabs.overlayMat1, Prefabs.overlayMat2, Prefabs.overlayMat3, Prefabs.overlayMat4 }[variant - 1];
            using var host = Play.Run($"special {variant}", "spawn", "press special", "wait 0.1");
            var model = host.natsu.modelLocator.modelTransform.GetComponent<CharacterModel>();
            Assert.True(host.natsu.HasBuff(buff));
            // Exactly one registered buff is on Natsu, so no other variant's buff came along with
            // it.
            Assert.Single(ContentManager.buffDefs, host.natsu.HasBuff);
            Assert.Same(overlay, model.temporaryOverlays.Single().originalMaterial);
            Assert.Contains(host.natsu.Locator().FindChild("footPosition").Cast<Transform>(), c => c.name == "NatsuSpecialEffect(Clone)");
            host.Then("wait 6");
            Assert.False(host.natsu.HasBuff(buff));
            Assert.Empty(model.temporaryOverlays);
        }

        [Fact]
        public void ModesChangeTheAttacksIgniteDamageAndReach()
        {
            using (var host = Play.Run("special 2", "spawn", "enemy 0 0 2", "press special", "wait 0.1", "press primary"))
                Assert.True(host.Enemy(0).HasBuff(RoR2Content.Buffs.OnFire));
            // King mode lifts the punch from 24 to 36, one and a half times.
            using (var host = Play.Run("special 3", "spawn", "enemy 0 0 2", "press special", "wait 0.1", "press primary"))
                Assert.Equal(36f, host.Enemy(0).Lost());
            // An enemy 5.2 away is out of plain reach, but END mode reaches it.
            using (var host = Play.Run("spawn", "enemy 0 0 5.2", "press primary", "wait 0.5"))
                Assert.Equal(0f, host.Enemy(0).Lost());
            using (var host = Play.Run("special 4", "spawn", "enemy 0 0 5.2", "press special", "wait 0.1", "press primary"))
                Assert.Equal(24f, host.Enemy(0).Lost());
        }
    }
}
