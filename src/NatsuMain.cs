/*
 * Each physics tick, shows the ENDArm and ENDEyes model parts while the body has
 * Prefabs.specialBuff4 and hides them otherwise.
 */
using EntityStates;
using R2API;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace Natsu
{
    internal class NatsuMain : GenericCharacterMain
    {
		public override void FixedUpdate()
		{
			base.FixedUpdate();
			// The parts are looked up every tick, so they follow the buff as soon as it is gained
			// or lost.
			if (characterBody.HasBuff(Prefabs.specialBuff4))
            {
				GameObject arm = GetModelChildLocator().FindChild("ENDArm").gameObject;
				GameObject eyes = GetModelChildLocator().FindChild("ENDEyes").gameObject;
				arm.SetActive(true);
				eyes.SetActive(true);
            }
            else
            {
                GameObject arm = GetModelChildLocator().FindChild("ENDArm").gameObject;
                GameObject eyes = GetModelChildLocator().FindChild("ENDEyes").gameObject;
                arm.SetActive(false);
                eyes.SetActive(false);
            }
        }
    }
}
