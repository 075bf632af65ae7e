/*
 * Plays Natsu's special modes and damage hooks through scripted commands and checks the numbers
 * they leave on bodies, read through Play's helpers. Each host is disposed when its using block
 * ends, and damage follows armor reduction of 100 / (100 + armor).
 */
using System.Linq;
using RoR2;
using UnityEngine;
using Xunit;

namespace Natsu.Tests
{
    public class HookTests
    {
        [Fact]
        public void DragonForceRaisesAttackSpeedMoveSpeedAndArmorWhileItLasts()
        {
            using var host = Play.Run("special 1", "spawn", "enemy 0 0 8", "press special", "wait 0.1");
            // Base attack speed 1, move speed 7 and armor 20 become 1.55, 10.15 (7 × 1.45) and 50
            // while Dragon Force lasts.
            Assert.Equal((1.55f, 10.15f, 50f), (host.natsu.attackSpeed, host.natsu.moveSpeed, host.natsu.armor), new Close());
            host.Then("hurt 20");
            // With armor 50 a hit of 20 costs 20 × 100 / 150, about 13.333.
            Assert.Equal(20f * 100f / 150f, host.natsu.Lost(), 3);
            host.Then("wait 6");
            // Six seconds later the buff is gone and all three values are back at base.
            Assert.Equal((1f, 7f, 20f), (host.natsu.attackSpeed, host.natsu.moveSpeed, host.natsu.armor), new Close());
        }

        [Fact]
        public void ScalesRejectFireAndTheFireTrailGivingRegenThatIsNotRenewed()
        {
            using var host = Play.Run("spawn", "enemy 0 0 3", "hurt 20 fire");
            Assert.Equal(0f, host.natsu.Lost());
            // Fire costs no health and instead starts CrocoRegen with a 3 s timer.
            Assert.Equal(3f, host.natsu.timedBuffs.Single(t => t.buffDef == RoR2Content.Buffs.CrocoRegen).timer, 3);
            host.Then("wait 1", "hurt 20 fire");
            // A second fire hit one second later leaves the timer near 2 rather than back at 3.
            Assert.Equal(2f, host.natsu.timedBuffs.Single(t => t.buffDef == RoR2Content.Buffs.CrocoRegen).timer, 1);
            host.Then("hurt 20 trail", "burn");
            // The trail hit and the burn cost nothing and leave no OnFire buff.
            Assert.Equal(0f, host.natsu.Lost());
            Assert.False(host.natsu.HasBuff(RoR2Content.Buffs.OnFire));
            host.Then("hurt 20");
            // Plain damage still counts: 20 × 100 / 120 at base armor 20.
            Assert.Equal(20f * 100f / 120f, host.natsu.Lost(), 3);
        }

        [Fact]
        public void FireDamageCountsByItsFlagsOrBurn()
        {
            // The first two cases count as fire by their flags and the third by its StrongerBurn
            // dot. The last shares SlowOnHit and Stun1s with the first two, so those two flags
            // alone do not make fire damage.
            Assert.True(Utils.IsFireDamage(new DamageInfo { damageType = DamageType.IgniteOnHit | DamageType.SlowOnHit }));
            Assert.True(Utils.IsFireDamage(new DamageInfo { damageType = DamageType.BonusToLowHealth | DamageType.Stun1s }));
            Assert.True(Utils.IsFireDamage(new DamageInfo { dotIndex = DotController.DotIndex.StrongerBurn }));
            Assert.False(Utils.IsFireDamage(new DamageInfo { damageType = DamageType.SlowOnHit | DamageType.Stun1s }));
        }

        [Fact]
        public void EndModePushesOnThePunchAndTheDashStunsPlainEnemiesAndBosses()
        {
            // END mode's punch sets the enemy 3 ahead moving at (0, 0, -1.5), that is Vector3.back
            // × 150 / 100.
            using (var host = Play.Run("special 4", "spawn", "enemy 0 0 3", "press special", "wait 0.1", "press primary"))
                Assert.Equal(Vector3.back * 150f / 100f, host.Enemy(0).characterMotor.velocity);
            using (var host = Play.Run("special 4", "spawn", "enemy 0 0 8", "press special", "wait 0.1", "press utility", "wait 0.5"))
            {
                Assert.True(host.Enemy(0).Stunned(out var duration));
                Assert.Equal(3f, duration);
            }
            using (var host = Play.Run("special 4", "spawn", "enemy 0 0 8"))
            {
                // Marking the enemy a boss after it spawns is enough to cut the dash's stun from 3
                // s to 1 s.
                host.Enemy(0).isBoss = true;
                host.Then("press special", "wait 0.1", "press utility", "wait 0.5");
                Assert.True(host.Enemy(0).Stunned(out var duration));
                Assert.Equal(1f, duration);
            }
            using (var host = Play.Run("special 4", "spawn", "enemy 0 0 8 boss", "press special", "wait 0.1", "press utility", "wait 0.5"))
            {
                Assert.True(host.Enemy(0).Stunned(out _));
                Assert.False(host.natsu.Stunned(out _));
                // Natsu is not stunned and carries no machine named Idle.
                Assert.Null(EntityStateMachine.FindByCustomName(host.natsu.gameObject, "Idle"));
            }
            // The stun set-up takes off only its own SetStateOnHurt, after 1.1 s of game time, and
            // a second set-up on the same boss adds no second machine.
            using (var host = Play.Run("enemy 0 0 8", "enemy 0 0 -8 boss"))
            {
                var own = host.Enemy(0).GetComponent<SetStateOnHurt>();
                Utils.SetupStunComponent(host.Enemy(0).gameObject);
                Utils.SetupStunComponent(host.Enemy(1).gameObject);
                host.Then("wait 1.2");
                Assert.Same(own, host.Enemy(0).GetComponents<SetStateOnHurt>().Single());
                Assert.Empty(host.Enemy(1).GetComponents<SetStateOnHurt>());
                Utils.SetupStunComponent(host.Enemy(1).gameObject);
                Assert.Single(host.Enemy(1).GetComponent<NetworkStateMachine>().stateMachines, m => m.customName == "Idle");
            }
        }

        [Fact]
        public void LightningModeSendsOneBoltForAQuarterOfTheHitToAnotherEnemy()
        {
            // The punch takes 24, twice base damage 12, from the enemy 2 ahead, and one bolt takes
            // a quarter of it, 6, from the enemy at (3, 0, 6).
            using var host = Play.Run("special 2", "spawn", "enemy 0 0 2", "enemy 3 0 6", "press special", "wait 0.1", "press primary");
            Assert.Equal(24f, host.Enemy(0).Lost());
            Assert.Equal(6f, host.Enemy(1).Lost());
        }

        private class Close : System.Collections.Generic.IEqualityComparer<(float, float, float)>
        {
            /// <summary>
            /// Each component must match within 1e-3, so float results such as 7 × 1.45 still
            /// compare equal.
            /// </summary>
            public bool Equals((float, float, float) a, (float, float, float) b) =>
                System.Math.Abs(a.Item1 - b.Item1) < 1e-3f && System.Math.Abs(a.Item2 - b.Item2) < 1e-3f && System.Math.Abs(a.Item3 - b.Item3) < 1e-3f;
            /// <summary>
            /// Every tuple hashes to 0, so a match rests on Equals alone.
            /// </summary>
            public int GetHashCode((float, float, float) value) => 0;
        }
    }
}
