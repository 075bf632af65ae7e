// Stand-in for the UnityEngine modules' assets and components that Natsu touches (CoreModule,
// AnimationModule, PhysicsModule, ParticleSystemModule): they keep their values; nothing renders,
// animates or simulates.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Texture : Object { }
    public class Texture2D : Texture { }

    public class Sprite : Object
    {
        public Texture2D texture;
    }

    public class Material : Object
    {
        [System.NonSerialized] private Dictionary<string, object> properties = new Dictionary<string, object>();
        public string[] shaderKeywords = new string[0];

        /// <summary>
        /// Unity builds a Material from a shader or another material; this stub takes only a name
        /// and has no shader.
        /// </summary>
        public Material(string name) { this.name = name; }

        internal override Object Copy()
        {
            var copy = (Material)base.Copy();
            copy.properties = new Dictionary<string, object>(properties);
            return copy;
        }

        public void SetColor(string property, Color value) => properties[property] = value;
        public void SetFloat(string property, float value) => properties[property] = value;
        public void SetVector(string property, Vector4 value) => properties[property] = value;
        public void SetTexture(string property, Texture value) => properties[property] = value;
        public Texture GetTexture(string property) => properties.TryGetValue(property, out var t) ? (Texture)t : null;
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public Vector2 mainTextureScale { set => properties["_MainTex_ST"] = value; }

        public void DisableKeyword(string keyword) => shaderKeywords = System.Array.FindAll(shaderKeywords, k => k != keyword);
    }

    public class Renderer : Component
    {
        public Material sharedMaterial;
        [System.NonSerialized] private bool instanced;

        /// <summary>Reading it gives this renderer its own copy of the shared material.</summary>
        public Material material
        {
            get
            {
                if (sharedMaterial && !instanced) { sharedMaterial = Object.Instantiate(sharedMaterial); instanced = true; }
                return sharedMaterial;
            }
            set { sharedMaterial = value; instanced = true; }
        }
    }

    public class SkinnedMeshRenderer : Renderer { }

    public class ParticleSystemRenderer : Renderer
    {
        public float lengthScale = 2f;
    }

    public class Light : Behaviour
    {
        public Color color = Color.white;
    }

    public class Animator : Behaviour
    {
        [System.NonSerialized] public readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        /// <summary>The state last played on each layer.</summary>
        [System.NonSerialized] public readonly Dictionary<string, string> layerStates = new Dictionary<string, string>();

        public void SetFloat(string name, float value) => parameters[name] = value;
        public void SetBool(string name, bool value) => parameters[name] = value;
        /// <summary>
        /// Unity's Animator.Play takes a layer index, not a layer name, and this stub only records
        /// the state per layer without checking that it exists.
        /// </summary>
        public void Play(string stateName, string layerName) => layerStates[layerName] = stateName;
    }

    public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }
    public enum CollisionDetectionMode { Discrete, Continuous }
    public enum RigidbodyConstraints { None = 0 }

    public class Rigidbody : Component
    {
        public float mass = 1f, drag, angularDrag = 0.05f;
        public bool useGravity = true, isKinematic;
        public RigidbodyInterpolation interpolation;
        public CollisionDetectionMode collisionDetectionMode;
        public RigidbodyConstraints constraints;
    }

    public class PhysicMaterial : Object { }

    public class Collider : Component
    {
        /// <summary>
        /// These are two unrelated fields here, whereas in Unity reading Collider.material gives
        /// the collider its own copy of sharedMaterial.
        /// </summary>
        public PhysicMaterial material, sharedMaterial;
        public bool isTrigger;
    }

    public class CapsuleCollider : Collider
    {
        public int direction = 1;
    }

    public class CharacterJoint : Component
    {
        public bool autoConfigureConnectedAnchor = true, enablePreprocessing = true;
        public Rigidbody connectedBody;
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}
