/*
 * Checks visible results of play: the END mode parts, the doppelganger's body and where an item
 * display attaches.
 */
using System.IO;
using System.Linq;
using RoR2;
using Xunit;

namespace Natsu.Tests
{
    public class LookTests
    {
        [Fact]
        public void EndModeShowsTheArmAndEyesWhileItsBuffLasts()
        {
            using var host = Play.Run("special 4", "spawn");
            var locator = host.natsu.Locator();
            // Both the arm and the eyes must be active for the look to count as shown.
            bool Shown() => locator.FindChild("ENDArm").gameObject.activeSelf && locator.FindChild("ENDEyes").gameObject.activeSelf;
            Assert.False(Shown());
            host.Then("press special", "wait 0.1");
            Assert.True(Shown());
            // Six seconds after the cast the buff is gone and both are hidden again.
            host.Then("wait 6");
            Assert.False(Shown());
        }

        [Fact]
        public void TheDoppelgangerMasterSpawnsNatsuOnTheMonsterTeam()
        {
            using var host = Play.Run("spawn", "doppel 0 0 10");
            var doppel = host.Enemy(0);
            // StartsWith allows for a suffix after the prefab's name on the spawned body.
            Assert.StartsWith("NatsuBody", doppel.name);
            Assert.Equal(TeamIndex.Monster, doppel.teamComponent.teamIndex);
            // Full health of 130 matches the survivor's base max health.
            Assert.Equal(130f, doppel.healthComponent.health);
            Assert.Equal("NATSU_M1", doppel.skillLocator.primary.skillDef.skillName);
        }

        [Fact]
        public void AnItemPickedUpShowsOnNatsusOwnBone()
        {
            var output = new StringWriter();
            // Behemoth gets no display and NoSuchItem is unknown, so only CritGlasses shows, and
            // only the unknown name prints usage.
            using var host = Play.Run(output, "spawn", "give CritGlasses", "give Behemoth", "give NoSuchItem");
            var display = Assert.Single(host.natsu.modelLocator.modelTransform.GetComponent<CharacterModel>().itemDisplays);
            Assert.Equal("DisplayCritGlasses(Clone)", display.name);
            Assert.Same(host.natsu.Locator().FindChild("head"), display.transform.parent);
            Assert.Single(output.ToString().Split('\n'), l => l.StartsWith("usage:"));
        }
    }
}
