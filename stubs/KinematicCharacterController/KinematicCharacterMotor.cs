// Stand-in for KinematicCharacterController: the motor's settings only; the game's CharacterMotor
// stand-in moves the body.
using UnityEngine;

namespace KinematicCharacterController
{
    public interface ICharacterController { }
    public enum RigidbodyInteractionType { None, Kinematic, SimulatedDynamic }
    public enum StepHandlingMethod { None, Standard, Extra }

    public class KinematicCharacterMotor : MonoBehaviour
    {
        public ICharacterController CharacterController;
        public CapsuleCollider Capsule;
        public Rigidbody Rigidbody;
        public bool DetectDiscreteCollisions, PreventSnappingOnLedges, PreserveAttachedRigidbodyMomentum = true, HasPlanarConstraint;
        public bool LedgeHandling = true, InteractiveRigidbodyHandling = true, SafeMovement = true;
        public float GroundDetectionExtraDistance, MaxStepHeight = 0.5f, MinRequiredStepDepth = 0.1f, MaxStableSlopeAngle = 60f;
        public float MaxStableDistanceFromLedge = 0.5f, MaxStableDenivelationAngle = 180f;
        public Vector3 PlanarConstraintAxis = Vector3.forward;
        public RigidbodyInteractionType RigidbodyInteractionType;
        public StepHandlingMethod StepHandling = StepHandlingMethod.Standard;
    }
}
