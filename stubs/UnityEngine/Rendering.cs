// Stand-in for the Unity engine (stubs/UnityEngine): cameras, lights, meshes, renderers, materials, particles, textures and gizmos; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        [SerializeField] private float m_FieldOfView = 60f;
        [SerializeField] private float m_FarClipPlane = 1000f;

        public float fieldOfView
        {
            get { return m_FieldOfView; }
            set { m_FieldOfView = value; }
        }

        public float farClipPlane
        {
            get { return m_FarClipPlane; }
            set { m_FarClipPlane = value; }
        }

        // The first enabled camera on an active object tagged "MainCamera", or null.
        public static Camera main
        {
            get
            {
                foreach (Camera cam in FindObjectsOfType<Camera>())
                {
                    if (cam.enabled && cam.CompareTag("MainCamera"))
                    {
                        return cam;
                    }
                }
                return null;
            }
        }
    }

    public class Light : Behaviour
    {
    }

    public class Mesh : Object
    {
    }

    public class MeshFilter : Component
    {
        [SerializeField] private Mesh m_Mesh;

        public Mesh mesh
        {
            get { return m_Mesh; }
            set { m_Mesh = value; }
        }
    }

    public class Renderer : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private Material m_SharedMaterial;
        private Material m_Instance;

        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        public Material sharedMaterial
        {
            get { return m_SharedMaterial; }
            set { m_SharedMaterial = value; m_Instance = null; }
        }

        // The first read makes this renderer's own copy of the shared material and keeps it;
        // setting it makes the given material the shared one, copied again on the next read.
        public Material material
        {
            get
            {
                if (m_Instance == null && m_SharedMaterial != null)
                {
                    m_Instance = new Material(m_SharedMaterial);
                }
                return m_Instance;
            }
            set { sharedMaterial = value; }
        }
    }

    public class MeshRenderer : Renderer
    {
        [SerializeField] private Rendering.ShadowCastingMode m_ShadowCastingMode = Rendering.ShadowCastingMode.On;

        public Rendering.ShadowCastingMode shadowCastingMode
        {
            get { return m_ShadowCastingMode; }
            set { m_ShadowCastingMode = value; }
        }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        [SerializeField] private Transform[] m_Bones = new Transform[0];
        [SerializeField] private Transform m_RootBone;

        public Transform[] bones
        {
            get { return m_Bones; }
            set { m_Bones = value; }
        }

        public Transform rootBone
        {
            get { return m_RootBone; }
            set { m_RootBone = value; }
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();

        public Material()
        {
        }

        /// <summary>
        /// Copies only the name and the colours set through SetColor; Unity's copy constructor also
        /// takes the shader and every other property.
        /// </summary>
        public Material(Material other)
        {
            name = other.name;
            foreach (KeyValuePair<string, Color> pair in other.m_Colors)
            {
                m_Colors[pair.Key] = pair.Value;
            }
        }

        public void SetColor(string name, Color value)
        {
            m_Colors[name] = value;
        }

        public Color GetColor(string name)
        {
            Color value;
            m_Colors.TryGetValue(name, out value);
            return value;
        }
    }

    public class ParticleSystem : Component
    {
        [SerializeField] private float m_RateOverTime = 10f;

        public EmissionModule emission
        {
            get { return new EmissionModule(this); }
        }

        // A view onto its system: setting a value writes through to the system.
        public struct EmissionModule
        {
            private readonly ParticleSystem m_System;

            internal EmissionModule(ParticleSystem system)
            {
                m_System = system;
            }

            public MinMaxCurve rateOverTime
            {
                get { return new MinMaxCurve(m_System.m_RateOverTime); }
                set { m_System.m_RateOverTime = value.constant; }
            }
        }

        public struct MinMaxCurve
        {
            public float constant { get; set; }

            public MinMaxCurve(float constant)
            {
                this.constant = constant;
            }

            public static implicit operator MinMaxCurve(float constant)
            {
                return new MinMaxCurve(constant);
            }
        }
    }

    public class Texture : Object
    {
    }

    public class Texture2D : Texture
    {
        /// <summary>
        /// Width and height are ignored and nothing is stored; Unity allocates a texture of that
        /// size and reports it through width and height.
        /// </summary>
        public Texture2D(int width, int height)
        {
        }
    }

    public static class Gizmos
    {
        public static Color color = Color.white;
        public static Matrix4x4 matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, Vector3.one);

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }

        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }

        public static void DrawWireCube(Vector3 center, Vector3 size)
        {
        }

        public static void DrawFrustum(Vector3 center, float fov, float maxRange, float minRange, float aspect)
        {
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off,
        On,
        TwoSided,
        ShadowsOnly
    }
}
