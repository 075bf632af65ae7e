/*
 * A 0.1-second state that starts a six-second buff matching whichever special skill variant is
 * equipped. Every peer adds a fading overlay, spawns the glow effect at the feet and plays the
 * sound and animation. Only the server reads the skill name, gives the overlay its material,
 * attaches it to the model and grants the timed buff that the other skill states check.
 */
using EntityStates;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace Natsu
{
    internal class NatsuSpecial : BaseSkillState
    {
        private float duration = 0.1f;
        public override void OnEnter()
        {
            base.OnEnter();

            // The overlay lasts as long as the buff, and its alpha curve fades it from fully
            // visible to invisible over that time.
            TemporaryOverlay tempOverlay = base.GetModelTransform().gameObject.AddComponent<TemporaryOverlay>();
            tempOverlay.duration = 6f;
            tempOverlay.animateShaderAlpha = true;
            tempOverlay.alphaCurve = AnimationCurve.EaseInOut(0f, 1f, 1f, 0f);
            tempOverlay.destroyComponentOnEnd = true;

            GameObject specialGlow = Object.Instantiate(Prefabs.specialEffect, base.GetModelChildLocator().FindChild("footPosition"));
            
            if (NetworkServer.active)
            {
                if (base.characterBody.skillLocator)
                {
                    if (base.characterBody.skillLocator.special)
                    {
                        // Each case pairs one overlay material with one buff. A skill name not
                        // listed here grants no buff and leaves the overlay unattached.
                        switch (base.characterBody.skillLocator.special.skillDef.skillName)
                        {
                            case "NATSU_SPEC":
                                tempOverlay.originalMaterial = Prefabs.overlayMat1;
                                tempOverlay.AddToCharacerModel(base.GetModelTransform().gameObject.GetComponent<CharacterModel>());
                                base.characterBody.AddTimedBuff(Prefabs.specialBuff1, 6);
                                break;
                            case "NATSU_SPEC2":
                                tempOverlay.originalMaterial = Prefabs.overlayMat2;
                                tempOverlay.AddToCharacerModel(base.GetModelTransform().gameObject.GetComponent<CharacterModel>());
                                base.characterBody.AddTimedBuff(Prefabs.specialBuff2, 6);
                                break;
                            case "NATSU_SPEC3":
                                tempOverlay.originalMaterial = Prefabs.overlayMat3;
                                tempOverlay.AddToCharacerModel(base.GetModelTransform().gameObject.GetComponent<CharacterModel>());
                                base.characterBody.AddTimedBuff(Prefabs.specialBuff3, 6);
                                break;
                            case "NATSU_SPEC4":
                                tempOverlay.originalMaterial = Prefabs.overlayMat4;
                                tempOverlay.AddToCharacerModel(base.GetModelTransform().gameObject.GetComponent<CharacterModel>());
                                base.characterBody.AddTimedBuff(Prefabs.specialBuff4, 6);
                                break;
                        }
                    }
                }
            }

            AkSoundEngine.PostEvent(Sounds.Play_NatsuSpecial, base.characterBody.gameObject);
            // Plays without a playback-rate parameter, so attack speed does not change this
            // animation.
            base.PlayAnimation("Gesture, Override", "Skill4");
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // Only the authority ends the state, moving the state machine back to the main state.
            if (base.fixedAge >= this.duration && base.isAuthority)
            {
                this.outer.SetNextStateToMain();
                return;
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Skill;
        }
    }
}
