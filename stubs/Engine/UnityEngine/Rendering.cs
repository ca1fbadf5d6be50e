// Stand-in for Unity's cameras, renderers, textures, colliders, physics queries, animation and audio assets:
// headless (nothing is drawn), only the members the scripts call, with the results they depend on.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public bool orthographic;
        public float orthographicSize = 5f;

        /// <summary>The first enabled camera tagged MainCamera.</summary>
        public static Camera main
        {
            get
            {
                foreach (GameObject go in GameObject.FindGameObjectsWithTag("MainCamera"))
                {
                    Camera c = go._components.OfType<Camera>().FirstOrDefault(x => x.enabled);
                    if (c != null) return c;
                }
                return null;
            }
        }

        float aspect { get { return Screen.height == 0 ? 1f : (float)Screen.width / Screen.height; } }
        float HalfHeight(float depth)
        {
            return orthographic ? orthographicSize : depth * (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
        }

        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            Vector3 v = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            float hh = HalfHeight(v.z), hw = hh * aspect;
            if (hh == 0f) return new Vector3(0.5f, 0.5f, v.z);
            return new Vector3(v.x / hw * 0.5f + 0.5f, v.y / hh * 0.5f + 0.5f, v.z);
        }
        public Vector3 ViewportToScreenPoint(Vector3 p) { return new Vector3(p.x * Screen.width, p.y * Screen.height, p.z); }
        public Vector3 WorldToScreenPoint(Vector3 p) { return ViewportToScreenPoint(WorldToViewportPoint(p)); }
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            float hh = HalfHeight(p.z), hw = hh * aspect;
            Vector3 v = new Vector3((p.x / Screen.width - 0.5f) * 2f * hw, (p.y / Screen.height - 0.5f) * 2f * hh, p.z);
            return transform.position + transform.rotation * v;
        }
        public Ray ScreenPointToRay(Vector3 p)
        {
            if (orthographic) return new Ray(ScreenToWorldPoint(new Vector3(p.x, p.y, 0f)), transform.forward);
            return new Ray(transform.position, ScreenToWorldPoint(new Vector3(p.x, p.y, 1f)) - transform.position);
        }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public enum TextureFormat { ARGB32 = 5, RGB24 = 3, RGBA32 = 4 }

    public class Texture2D : Texture
    {
        Color[] _pixels;
        byte[] _image;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        /// <summary>
        /// The format and mipmap arguments are ignored: pixels are kept as float Colors, so an
        /// RGB24 texture keeps its alpha and values are not rounded to 8 bits. Unity stores the
        /// pixels in the given format.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            this.width = width;
            this.height = height;
            _pixels = new Color[width * height];
        }

        internal Texture2D Copy()
        {
            Texture2D t = new Texture2D(width, height) { name = name, _image = _image };
            Array.Copy(_pixels, t._pixels, _pixels.Length);
            return t;
        }

        public Color GetPixel(int x, int y)
        {
            // Out-of-range coordinates are always clamped in this stub, whereas Unity clamps or
            // repeats them according to the texture's wrap mode.
            x = Mathf.Clamp(x, 0, width - 1);
            y = Mathf.Clamp(y, 0, height - 1);
            return _pixels.Length == 0 ? Color.clear : _pixels[y * width + x];
        }
        public void SetPixel(int x, int y, Color c)
        {
            if (x >= 0 && y >= 0 && x < width && y < height) _pixels[y * width + x] = c;
        }
        /// <summary>
        /// This does nothing in the stub, whereas Unity uploads the pixels to the GPU; GetPixel and
        /// EncodeToPNG read the array directly, so changes show without it.
        /// </summary>
        public void Apply() { }
        public void ReadPixels(Rect source, int destX, int destY)
        {
            // Headless: the screen is blank, so the pixels read are black.
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++) SetPixel(destX + x, destY + y, Color.black);
        }

        /// <summary>Takes a PNG or JPEG file: the texture gets the picture's size; the bytes are kept.</summary>
        public bool LoadImage(byte[] data)
        {
            // Only the picture's size is read, from a PNG's IHDR chunk or a JPEG frame header, and
            // every pixel becomes white. Unity decodes the actual picture.
            int w, h;
            if (!ImageSize(data, out w, out h)) return false;
            width = w;
            height = h;
            _pixels = new Color[w * h];
            for (int i = 0; i < _pixels.Length; i++) _pixels[i] = Color.white;
            _image = data;
            return true;
        }

        static bool ImageSize(byte[] d, out int w, out int h)
        {
            w = h = 0;
            if (d == null || d.Length < 24) return false;
            if (d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
            {
                w = d[16] << 24 | d[17] << 16 | d[18] << 8 | d[19];
                h = d[20] << 24 | d[21] << 16 | d[22] << 8 | d[23];
                return w > 0 && h > 0;
            }
            if (d[0] == 0xFF && d[1] == 0xD8)
                for (int i = 2; i + 9 < d.Length;)
                {
                    if (d[i] != 0xFF) return false;
                    int marker = d[i + 1], len = d[i + 2] << 8 | d[i + 3];
                    if (marker >= 0xC0 && marker <= 0xC3)
                    {
                        h = d[i + 5] << 8 | d[i + 6];
                        w = d[i + 7] << 8 | d[i + 8];
                        return w > 0 && h > 0;
                    }
                    i += 2 + len;
                }
            return false;
        }

        /// <summary>The pixels as an 8-bit RGBA PNG file.</summary>
        public byte[] EncodeToPNG()
        {
            MemoryStream raw = new MemoryStream();
            for (int y = height - 1; y >= 0; y--)
            {
                raw.WriteByte(0);
                for (int x = 0; x < width; x++)
                {
                    Color c = _pixels[y * width + x];
                    foreach (float f in new[] { c.r, c.g, c.b, c.a }) raw.WriteByte((byte)Mathf.RoundToInt(Mathf.Clamp01(f) * 255f));
                }
            }
            MemoryStream z = new MemoryStream();
            using (ZLibStream zs = new ZLibStream(z, CompressionLevel.Optimal, true)) raw.WriteTo(zs);
            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
            byte[] ihdr = new byte[13];
            BE(ihdr, 0, width);
            BE(ihdr, 4, height);
            ihdr[8] = 8;
            ihdr[9] = 6;
            Chunk(png, "IHDR", ihdr);
            Chunk(png, "IDAT", z.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }
        static void BE(byte[] b, int at, int v) { b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v; }
        static void Chunk(Stream s, string type, byte[] data)
        {
            byte[] len = new byte[4], crc = new byte[4];
            BE(len, 0, data.Length);
            s.Write(len);
            byte[] body = System.Text.Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            s.Write(body);
            uint c = 0xFFFFFFFF;
            foreach (byte b in body)
            {
                c ^= b;
                for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
            }
            BE(crc, 0, (int)~c);
            s.Write(crc);
        }
    }

    public class Sprite : Object { }

    public class Material : Object
    {
        readonly Dictionary<string, Color> _colors = new Dictionary<string, Color>();
        public Color GetColor(string name) { return _colors.TryGetValue(name, out Color c) ? c : Color.white; }
        public void SetColor(string name, Color c) { _colors[name] = c; }
    }

    public abstract class Renderer : Component
    {
        public bool enabled = true;
        public int sortingOrder;
        Material _material;
        public Material sharedMaterial { get { return _material ?? (_material = new Material()); } set { _material = value; } }
        // One material serves both names here: what is set through one is read through the other.
        public Material material { get { return sharedMaterial; } set { _material = value; } }
    }
    public class MeshRenderer : Renderer { }
    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
    }

    public abstract class Collider : Component
    {
        public bool enabled = true;
        internal abstract bool Hit(Ray worldRay, out float distance);
    }

    /// <summary>A box in the object's local space; rays are tested against it.</summary>
    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override bool Hit(Ray r, out float distance)
        {
            distance = 0f;
            Vector3 o = transform.InverseTransformPoint(r.origin);
            Vector3 d = transform.InverseTransformPoint(r.origin + r.direction) - o;
            Vector3 min = center - size * 0.5f, max = center + size * 0.5f;
            float t0 = float.NegativeInfinity, t1 = float.PositiveInfinity;
            float[] os = { o.x, o.y, o.z }, ds = { d.x, d.y, d.z }, mins = { min.x, min.y, min.z }, maxs = { max.x, max.y, max.z };
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(ds[i]) < 1e-9)
                {
                    if (os[i] < mins[i] || os[i] > maxs[i]) return false;
                    continue;
                }
                float a = (mins[i] - os[i]) / ds[i], b = (maxs[i] - os[i]) / ds[i];
                t0 = Math.Max(t0, Math.Min(a, b));
                t1 = Math.Min(t1, Math.Max(a, b));
            }
            // As in Unity, a ray that starts inside the box does not meet it.
            if (t0 < 0f || t1 < t0) return false;
            distance = Vector3.Distance(r.origin, transform.TransformPoint(o + d * Math.Max(t0, 0f)));
            return true;
        }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit)
        {
            return Raycast(new Ray(origin, direction), out hit, float.PositiveInfinity, DefaultRaycastLayers);
        }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask)
        {
            return Raycast(new Ray(origin, direction), out hit, maxDistance, layerMask);
        }
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance)
        {
            return Raycast(ray, out hit, maxDistance, DefaultRaycastLayers);
        }
        /// <summary>The nearest enabled collider of an active object on the mask's layers that the ray meets.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance, int layerMask)
        {
            hit = new RaycastHit();
            float best = maxDistance;
            foreach (GameObject go in Host.SceneObjects())
            {
                if (!go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0) continue;
                foreach (Collider c in go._components.OfType<Collider>())
                    if (c.enabled && c.Hit(ray, out float d) && d <= best)
                    {
                        best = d;
                        hit = new RaycastHit { collider = c, point = ray.GetPoint(d), distance = d };
                    }
            }
            return hit.collider != null;
        }
    }

    /// <summary>No physics is simulated: a body is at rest unless a force was just added to it.</summary>
    public class Rigidbody : Component
    {
        public bool isKinematic, useGravity = true;
        float _movingUntil;
        public void AddForce(Vector3 force) { _movingUntil = Time.time + 0.5f; }
        public void AddTorque(Vector3 torque) { _movingUntil = Time.time + 0.5f; }
        public bool IsSleeping() { return Time.time >= _movingUntil; }
        /// <summary>
        /// The transform moves at once in this stub, whereas Unity applies the move in the next
        /// physics step.
        /// </summary>
        public void MovePosition(Vector3 position) { transform.position = position; }
        public void MoveRotation(Quaternion rotation) { transform.rotation = rotation; }
    }

    public class Collision
    {
        public Collider collider { get; internal set; }
        public GameObject gameObject { get { return collider != null ? collider.gameObject : null; } }
    }

    public class AnimationCurve
    {
        readonly List<KeyValuePair<float, float>> _keys = new List<KeyValuePair<float, float>>();
        public int AddKey(float time, float value)
        {
            _keys.Add(new KeyValuePair<float, float>(time, value));
            return _keys.Count - 1;
        }
        internal float length { get { return _keys.Count == 0 ? 0f : _keys.Max(k => k.Key); } }
    }

    public class AnimationClip : Object
    {
        internal float _length;
        public float length { get { return _length; } }
        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
        {
            _length = Math.Max(_length, curve.length);
        }
    }

    /// <summary>Plays a clip for its length; nothing is drawn.</summary>
    public class Animation : Behaviour
    {
        readonly Dictionary<string, AnimationClip> _clips = new Dictionary<string, AnimationClip>();
        float _until = -1f;
        public bool isPlaying { get { return Time.time < _until; } }
        public void AddClip(AnimationClip clip, string newName) { if (clip != null) _clips[newName] = clip; }
        public bool Play(string name)
        {
            if (!_clips.TryGetValue(name, out AnimationClip clip)) return false;
            _until = Time.time + clip.length;
            return true;
        }
        /// <summary>
        /// The fade length is ignored and the clip starts at once, whereas Unity blends it in over
        /// that time.
        /// </summary>
        public void CrossFade(string name, float fadeLength) { Play(name); }
        public void Stop() { _until = -1f; }
    }

    public class AudioClip : Object
    {
        public float length;
    }

    /// <summary>Plays nothing: it keeps the clip and the playing state the scripts read.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public bool isPlaying { get; private set; }
        /// <summary>
        /// isPlaying stays true until Stop, even after a non-looping clip has run its length. Unity
        /// clears it when the clip ends.
        /// </summary>
        public void Play() { isPlaying = clip != null; }
        public void Stop() { isPlaying = false; }
    }

    /// <summary>An asset bundle: the start registers each bundle's prefabs by the bundle's file name.</summary>
    public class AssetBundle : Object
    {
        static readonly Dictionary<string, List<GameObject>> _registered = new Dictionary<string, List<GameObject>>();
        readonly List<GameObject> _objects;

        AssetBundle(List<GameObject> objects) { _objects = objects; }

        public static void Register(string bundleName, params GameObject[] prefabs)
        {
            if (!_registered.TryGetValue(bundleName, out List<GameObject> list)) _registered[bundleName] = list = new List<GameObject>();
            list.AddRange(prefabs);
        }

        /// <summary>The bundle that a download of that name brings, or null where none is registered.</summary>
        public static AssetBundle Load(string bundleName)
        {
            return _registered.TryGetValue(bundleName, out List<GameObject> list) ? new AssetBundle(list.Where(o => o != null).ToList()) : null;
        }

        public AssetBundleRequest LoadAssetAsync(string name, Type type)
        {
            // The request finishes at once with isDone true, whereas Unity's request completes
            // over later frames.
            return new AssetBundleRequest { asset = _objects.FirstOrDefault(o => o.name == name && type.IsInstanceOfType(o)), isDone = true, progress = 1f };
        }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }
}
