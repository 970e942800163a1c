// Stand-in for Unity's UnityEngine assembly (the engine can't run here): meshes, renderers and the
// particle system's scaling mode, as far as measuring and scaling a gun needs them.
namespace UnityEngine {
    public class Mesh : Object {
        /// The box around the mesh, in its own local space.
        public Bounds bounds;
    }

    public class MeshFilter : Component {
        public Mesh sharedMesh;
    }

    public class Renderer : Component {
        public bool enabled = true;
        /// The world-aligned box around what it draws.
        public Bounds bounds => (Drawn != null ? Drawn.bounds : default(Bounds)).ToWorld(transform);
        internal virtual Mesh Drawn {
            get {
                MeshFilter filter = GetComponent<MeshFilter>();
                return filter != null ? filter.sharedMesh : null;
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer {
        public Mesh sharedMesh;
        internal override Mesh Drawn => sharedMesh;
    }

    public enum ParticleSystemScalingMode { Hierarchy, Local, Shape }

    public class ParticleSystem : Component {
        [SerializeField] ParticleSystemScalingMode m_scalingMode = ParticleSystemScalingMode.Local;

        public MainModule main => new MainModule(this);

        /// A view of its system: setting a value writes through to the system.
        public struct MainModule {
            readonly ParticleSystem m_system;
            internal MainModule (ParticleSystem system) { m_system = system; }
            public ParticleSystemScalingMode scalingMode { get => m_system.m_scalingMode; set => m_system.m_scalingMode = value; }
        }
    }
}
