// Stand-in for the Unity engine's rendering types. There is no renderer: materials, textures,
// sprites, meshes, particles and the camera are data that the scripts set and the host prints.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Texture : Object { }
    public class Texture2D : Texture { }
    public class Sprite : Object { }
    public class Font : Object { }

    public class Material : Object
    {
        public Color color = Color.white;
        readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        public Material(string name) { this.name = name; }
        public Material(Material source)
        {
            name = source.name;
            color = source.color;
            textures = new Dictionary<string, Texture>(source.textures);
        }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public void SetTexture(string property, Texture t) => textures[property] = t;
        public Texture GetTexture(string property) => textures.TryGetValue(property, out Texture t) ? t : null;
    }

    public class Mesh : Object
    {
        Vector3[] verts = new Vector3[0];
        int[] tris = new int[0];
        internal int version;
        public Vector3[] vertices { get => verts; set { verts = value; version++; } }
        public int[] triangles { get => tris; set { tris = value; version++; } }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material sharedMaterial;
        bool instanced;
        /// <summary>As in Unity, the first use makes the renderer its own copy of the shared material.</summary>
        public Material material
        {
            get
            {
                // The copy keeps the shared material's name unchanged here. Unity names the
                // renderer's instance with " (Instance)" added.
                if (!instanced && sharedMaterial != null) { sharedMaterial = new Material(sharedMaterial); instanced = true; }
                return sharedMaterial;
            }
            set { sharedMaterial = value; instanced = true; }
        }
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class ParticleSystem : Component
    {
        public float rateOverTime;
        /// <summary>
        /// Emit does nothing in this stub. Unity's Emit spawns count particles at once.
        /// </summary>
        public void Emit(int count) { }
        public EmissionModule emission => new EmissionModule { system = this };

        public struct EmissionModule
        {
            internal ParticleSystem system;
            public float rateOverTime { get => system.rateOverTime; set => system.rateOverTime = value; }
        }
    }

    public class Camera : Behaviour
    {
        public Color backgroundColor = Color.black;
        public static Camera main
        {
            get
            {
                Camera first = null;
                foreach (Component c in Engine.components)
                    if (c is Camera cam && !cam.destroyed && cam.isActiveAndEnabled && !cam.gameObject.IsPrefab)
                    {
                        if (cam.tag == "MainCamera") return cam;
                        // With no camera tagged MainCamera, the first active camera is returned
                        // here. Unity's Camera.main gives null in that case.
                        first ??= cam;
                    }
                return first;
            }
        }
    }
}
