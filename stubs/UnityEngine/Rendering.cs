// Stand-in for the engine (UnityEngine): rendering state. Renderers, materials, meshes and lights hold their
// values and draw nothing; a renderer's bounds are its mesh's box through its transform (a unit box without a
// mesh). GeometryUtility tests boxes against a camera's real view frustum.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        Dictionary<string, Color> colors = new Dictionary<string, Color>();

        internal Material() { }

        /// <summary>A material of the shader, as the host's scenes make them.</summary>
        public Material(Shader shader) { name = shader.name; }

        internal Material(Material source)
        {
            name = source.name;
            colors = new Dictionary<string, Color>(source.colors);
        }

        public Color color { get { Color c; return colors.TryGetValue("_Color", out c) ? c : Color.white; } set { SetColor("_Color", value); } }

        public void SetColor(string name, Color value) { colors[name] = value; }
    }

    public class Shader : Object
    {
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Mesh : Object
    {
        public Bounds bounds { get; set; }
    }

    public class MeshFilter : Component
    {
        public Mesh mesh { get; set; }
    }

    public class Renderer : Component
    {
        bool ownMaterial;

        public bool enabled { get; set; } = true;
        public Material[] sharedMaterials { get; set; } = new Material[0];
        public Material sharedMaterial
        {
            get { return sharedMaterials.Length > 0 ? sharedMaterials[0] : null; }
            set { sharedMaterials = new[] { value }; ownMaterial = false; }
        }

        /// <summary>The renderer's own copy of its material, made on first use, as the engine does.</summary>
        public Material material
        {
            get
            {
                if (!ownMaterial && sharedMaterial != null) sharedMaterial = new Material(sharedMaterial);
                ownMaterial = true;
                return sharedMaterial;
            }
            set { sharedMaterial = value; ownMaterial = true; }
        }

        public Bounds bounds
        {
            get
            {
                MeshFilter filter = GetComponent<MeshFilter>();
                Mesh mesh = filter == null ? null : filter.mesh;
                return Physics.WorldBox(transform, mesh == null ? new Bounds(Vector3.zero, Vector3.one) : mesh.bounds);
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Color color { get; set; } = Color.white;
    }

    public enum LightShadows { None, Hard, Soft }

    public class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public LightShadows shadows { get; set; }
        public float shadowStrength { get; set; } = 1f;
    }

    public enum PrimitiveType { Sphere = 0, Cube = 3 }

    public sealed partial class GameObject
    {
        /// <summary>A unit sphere or cube with a mesh, a renderer and a collider of its shape.</summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            GameObject go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().mesh = new Mesh { name = type.ToString(), bounds = new Bounds(Vector3.zero, Vector3.one) };
            go.AddComponent<MeshRenderer>().sharedMaterial = new Material { name = "Default-Material" };
            if (type == PrimitiveType.Sphere) go.AddComponent<SphereCollider>(); else go.AddComponent<BoxCollider>();
            return go;
        }
    }

    public static class RenderSettings
    {
        public static Material skybox { get; set; }

        [RuntimeInitializeOnLoadMethod]
        static void ResetState() { skybox = null; }
    }

    /// <summary>Six quality levels (0 to 5) as in a new project; the highest is the default. The level is kept in
    /// PlayerPrefs for the next start, as the engine's player keeps it.</summary>
    public static class QualitySettings
    {
        static int level = 5;

        public static int GetQualityLevel() { return level; }
        public static void SetQualityLevel(int index)
        {
            level = Mathf.Clamp(index, 0, 5);
            PlayerPrefs.SetInt("UnityGraphicsQuality", level);
        }

        [RuntimeInitializeOnLoadMethod]
        static void ResetState() { level = PlayerPrefs.GetInt("UnityGraphicsQuality", 5); }
    }

    public struct Plane
    {
        internal Vector3 normal;
        internal float distance;

        internal Plane(Vector3 inNormal, Vector3 inPoint)
        {
            normal = inNormal.normalized;
            distance = -Vector3.Dot(normal, inPoint);
        }
    }

    public static class GeometryUtility
    {
        /// <summary>The six planes of the camera's view (left, right, bottom, top, near, far), facing inwards.</summary>
        public static Plane[] CalculateFrustumPlanes(Camera camera)
        {
            Transform t = camera.transform;
            Vector3 p = t.position, f = t.forward, r = t.right, u = t.up;
            float tv = Camera.TanHalf, th = tv * camera.aspect;
            return new[]
            {
                new Plane(r + f * th, p), new Plane(-r + f * th, p), new Plane(u + f * tv, p), new Plane(-u + f * tv, p),
                new Plane(f, p + f * Camera.Near), new Plane(-f, p + f * Camera.Far)
            };
        }

        /// <summary>False when the box lies wholly behind one of the planes.</summary>
        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            foreach (Plane pl in planes)
            {
                Vector3 n = pl.normal, e = bounds.extents;
                float reach = Mathf.Abs(n.x) * e.x + Mathf.Abs(n.y) * e.y + Mathf.Abs(n.z) * e.z;
                if (Vector3.Dot(n, bounds.center) + pl.distance + reach < 0f) return false;
            }
            return true;
        }
    }
}
