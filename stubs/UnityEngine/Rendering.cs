// Stand-in for Unity's camera, renderers, lights, materials and textures: written from the game's callers.
// Nothing is drawn: a camera projects points and rays and fills its target with its background colour;
// renderers have bounds (a unit cube for primitives and placeholder models); the rest keeps its values.
using System;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }
    public enum LightType { Spot, Directional, Point }
    public enum LightShadows { None, Hard, Soft }
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4 }
    public enum SpriteMeshType { FullRect, Tight }

    public sealed class Camera : Behaviour
    {
        internal static Camera mainCamera;
        public float fieldOfView { get; set; } = 60;
        public float nearClipPlane { get; set; } = .3f;
        public float farClipPlane { get; set; } = 1000;
        public bool orthographic { get; set; }
        public bool allowHDR { get; set; }
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(.19f, .3f, .47f, 0);
        public RenderTexture targetTexture { get; set; }

        public static Camera main =>
            FindObjectsByType<Camera>(FindObjectsSortMode.None).FirstOrDefault(c => c.enabled && c.tag == "MainCamera");

        Vector2 Size => targetTexture ? new Vector2(targetTexture.width, targetTexture.height) : new Vector2(Screen.width, Screen.height);
        float Focal => Size.y / 2 / Mathf.Tan(fieldOfView * Mathf.Deg2Rad / 2);

        /// <summary>Perspective projection of a world point: pixels from the bottom left, z the distance in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 world)
        {
            // orthographic is never read here or in ScreenPointToRay, so projection is always
            // perspective, while Unity maps an orthographic camera through its orthographicSize.
            var local = Quaternion.Inverse(transform.rotation) * (world - transform.position);
            var size = Size;
            if (Mathf.Abs(local.z) < 1e-6f) local.z = 1e-6f;
            return new Vector3(size.x / 2 + local.x / local.z * Focal, size.y / 2 + local.y / local.z * Focal, local.z);
        }
        public Ray ScreenPointToRay(Vector3 screen)
        {
            var size = Size;
            var direction = new Vector3((screen.x - size.x / 2) / Focal, (screen.y - size.y / 2) / Focal, 1);
            var world = transform.rotation * direction.normalized;
            return new Ray(transform.position + world * nearClipPlane, world);
        }
        /// <summary>The renderer is not rebuilt: the target is cleared to the background colour.</summary>
        public void Render()
        {
            if (!targetTexture) return;
            for (int i = 0; i < targetTexture.pixels.Length; i++) targetTexture.pixels[i] = backgroundColor;
        }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get; set; }
        /// <summary>
        /// Reading material hands back the shared material itself in this stub, so a change reaches
        /// every renderer that shares it; Unity's getter first replaces it with a copy owned by
        /// this renderer.
        /// </summary>
        public Material material { get => sharedMaterial ??= new Material((Shader)null); set => sharedMaterial = value; }
        internal virtual Vector3 MeshSize => Vector3.one;
        /// <summary>The world bounds of the mesh's box, through the object's position, rotation and scale.</summary>
        public Bounds bounds
        {
            get
            {
                var half = MeshSize / 2;
                var b = new Bounds(transform.TransformPoint(-half), Vector3.zero);
                for (int i = 1; i < 8; i++)
                    b.Encapsulate(transform.TransformPoint(new Vector3((i & 1) == 0 ? -half.x : half.x, (i & 2) == 0 ? -half.y : half.y, (i & 4) == 0 ? -half.z : half.z)));
                return b;
            }
        }
    }
    public sealed class MeshRenderer : Renderer
    {
        internal PrimitiveType mesh = PrimitiveType.Cube;
        /// <summary>
        /// A Quad falls to the unit cube here; Unity's quad is flat, 1 by 1 with no depth.
        /// </summary>
        internal override Vector3 MeshSize =>
            mesh == PrimitiveType.Cylinder || mesh == PrimitiveType.Capsule ? new Vector3(1, 2, 1)
            : mesh == PrimitiveType.Plane ? new Vector3(10, 0, 10) : Vector3.one;
    }
    public class Collider : Component { public bool enabled { get; set; } = true; }
    public sealed class BoxCollider : Collider { }
    public sealed class SphereCollider : Collider { }
    public sealed class CapsuleCollider : Collider { }
    public sealed class MeshCollider : Collider { }

    public sealed class Shader : Object
    {
        /// <summary>
        /// A shader is made for any name in this stub; Unity's Shader.Find returns null when no
        /// shader has that name.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }
    public class Material : Object
    {
        readonly System.Collections.Generic.Dictionary<string, float> floats = new System.Collections.Generic.Dictionary<string, float>();
        public Material(Shader shader) { this.shader = shader; name = shader?.name ?? ""; }
        public Shader shader { get; set; }
        public Color color { get; set; } = Color.white;
        public Texture mainTexture { get; set; }
        public void SetFloat(string property, float value) => floats[property] = value;
        public float GetFloat(string property) => floats.TryGetValue(property, out var v) ? v : 0;
    }

    public sealed class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public float intensity { get; set; } = 1;
        public float range { get; set; } = 10;
        public float spotAngle { get; set; } = 30;
        public float shadowStrength { get; set; } = 1;
        public float shadowBias { get; set; } = .05f;
        public Color color { get; set; } = Color.white;
        public LightShadows shadows { get; set; }
    }
    public static class RenderSettings
    {
        public static Color ambientLight { get; set; }
        public static AmbientMode ambientMode { get; set; }
        public static bool fog { get; set; }
    }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
    }

    /// <summary>Pixels kept as colours, row 0 at the bottom as in Unity; PNG and JPG through stb.</summary>
    public sealed class Texture2D : Texture
    {
        internal Color[] pixels;
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        /// <summary>
        /// format and mipChain are ignored, so every pixel keeps a full float Color: an RGB24
        /// texture keeps its alpha and the fractions that Unity would round to bytes or drop.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) { Resize(width, height); }
        void Resize(int w, int h) { width = w; height = h; pixels = new Color[w * h]; }

        public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = color; }
        /// <summary>
        /// Coordinates outside the texture are clamped here; Unity clamps or repeats them by the
        /// texture's wrapMode, which is Repeat by default.
        /// </summary>
        public Color GetPixel(int x, int y) => pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];
        public Color GetPixelBilinear(float u, float v)
        {
            float x = u * width - .5f, y = v * height - .5f;
            int x0 = Mathf.FloorToInt(x), y0 = Mathf.FloorToInt(y);
            float fx = x - x0, fy = y - y0;
            return Color.Lerp(Color.Lerp(GetPixel(x0, y0), GetPixel(x0 + 1, y0), fx), Color.Lerp(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), fx), fy);
        }
        public void Apply() { }

        public bool LoadImage(byte[] data)
        {
            StbImageSharp.ImageResult image;
            try { image = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
            catch (Exception) { return false; }
            Resize(image.Width, image.Height);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    int i = ((height - 1 - y) * width + x) * 4;
                    pixels[y * width + x] = new Color(image.Data[i] / 255f, image.Data[i + 1] / 255f, image.Data[i + 2] / 255f, image.Data[i + 3] / 255f);
                }
            return true;
        }
        public byte[] EncodeToPNG()
        {
            var bytes = new byte[width * height * 4];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    var c = pixels[y * width + x];
                    int i = ((height - 1 - y) * width + x) * 4;
                    bytes[i] = Byte(c.r); bytes[i + 1] = Byte(c.g); bytes[i + 2] = Byte(c.b); bytes[i + 3] = Byte(c.a);
                }
            using var stream = new System.IO.MemoryStream();
            new StbImageWriteSharp.ImageWriter().WritePng(bytes, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
            return stream.ToArray();
        }
        static byte Byte(float v) => (byte)Mathf.Clamp(Mathf.RoundToInt(v * 255), 0, 255);

        /// <summary>Copies from RenderTexture.active, as a screenshot does.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            var from = RenderTexture.active;
            // With no active RenderTexture, nothing is copied in this stub; Unity reads from the
            // screen's back buffer instead.
            if (!from) return;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                {
                    int sx = (int)source.x + x, sy = (int)source.y + y;
                    if (sx < from.width && sy < from.height) SetPixel(destX + x, destY + y, from.pixels[sy * from.width + sx]);
                }
        }
    }

    public sealed class RenderTexture : Texture
    {
        internal readonly Color[] pixels;
        public static RenderTexture active { get; set; }
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; pixels = new Color[width * height]; }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public Vector4 border { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100, uint extrude = 0, SpriteMeshType meshType = SpriteMeshType.Tight, Vector4 border = default) =>
            new Sprite { texture = texture, rect = rect, pivot = pivot, border = border };
    }

    public sealed class Font : Object
    {
        public bool HasCharacter(char c) => !char.IsControl(c);
    }

    public sealed class TextAsset : Object
    {
        public TextAsset(byte[] bytes) { this.bytes = bytes; }
        public byte[] bytes { get; }
        public string text => System.Text.Encoding.UTF8.GetString(bytes);
    }
}

namespace UnityEngine.Rendering
{
    public enum AmbientMode { Skybox = 0, Trilight = 1, Flat = 3, Custom = 4 }
}

namespace UnityEngine.SceneManagement
{
    /// <summary>The game names this namespace; it has one scene, which the player builds.</summary>
    public static class SceneManager { }
}
