// Stand-in for the engine's rendering API (Camera, Renderer, MeshRenderer, SkinnedMeshRenderer, MeshFilter, Mesh, colliders, Material, Shader, textures, Sprite, Light, GL, Gizmos, Graphics, QualitySettings, Cursor): they keep the state the game sets; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode { Off, On }
	public enum LightProbeUsage { Off, BlendProbes }
	public enum ReflectionProbeUsage { Off, BlendProbes }
	public enum TextureDimension { None, Tex2D }
}

namespace UnityEngine
{
	public enum CameraClearFlags { Skybox, SolidColor, Depth, Nothing }
	public enum DepthTextureMode { None, Depth }
	public enum FilterMode { Point, Bilinear }
	public enum TextureWrapMode { Repeat, Clamp }
	public enum TextureFormat { RGBA32 }
	public enum RenderTextureFormat { ARGB32 }
	public enum ShadowResolution { Low, Medium, High, VeryHigh }
	public enum CursorMode { Auto, ForceSoftware }
	public enum PrimitiveType { Cube, Quad }

	/// <summary>A camera looking down +z over its part (rect) of the Screen.width x Screen.height view; rotation is not taken into account.</summary>
	public sealed class Camera : Behaviour
	{
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
		public Color backgroundColor = Color.black;
		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public bool orthographic;
		public float orthographicSize = 5f;
		public float depth;
		public int cullingMask = -1;
		public Rect rect = new Rect(0f, 0f, 1f, 1f);
		public RenderTexture targetTexture;
		public DepthTextureMode depthTextureMode;
		public bool allowHDR = true;

		/// <summary>The camera rendering now: none, since nothing is rendered.</summary>
		public static Camera current { get { return null; } }

		/// <summary>The first enabled camera tagged "MainCamera".</summary>
		public static Camera main
		{
			get {
				foreach (Camera c in FindObjectsOfType<Camera>()) {
					if (c.isActiveAndEnabled && c.CompareTag("MainCamera")) return c;
				}
				return null;
			}
		}

		private float PixelWidth { get { return rect.width * Screen.width; } }
		private float PixelHeight { get { return rect.height * Screen.height; } }
		public float aspect { get { return PixelHeight > 0f ? PixelWidth / PixelHeight : 1f; } }

		// Half the view's height in world units at that distance in front of the camera.
		internal float HalfHeight(float distance)
		{
			if (orthographic) return orthographicSize;
			return Mathf.Max(distance, 1e-5f) * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
		}

		/// <summary>Pixels from the view's lower left corner; z is the distance in front of the camera.</summary>
		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			Vector3 c = transform.position;
			float d = p.z - c.z, scale = PixelHeight / (2f * HalfHeight(d));
			return new Vector3((p.x - c.x) * scale + PixelWidth * 0.5f, (p.y - c.y) * scale + PixelHeight * 0.5f, d);
		}
		public Vector3 WorldToViewportPoint(Vector3 p) { return ScreenToViewportPoint(WorldToScreenPoint(p)); }
		public Vector3 ScreenToViewportPoint(Vector3 s) { return new Vector3(s.x / PixelWidth, s.y / PixelHeight, s.z); }
	}

	public class Renderer : Component
	{
		private Material[] shared = new Material[0];
		/// <summary>True once the materials are this renderer's own copies, which the material getters make as in the engine.</summary>
		[NonSerialized] private bool owned;
		public bool enabled { get; set; } = true;
		public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
		public bool receiveShadows = true;
		public LightProbeUsage lightProbeUsage = LightProbeUsage.BlendProbes;
		public ReflectionProbeUsage reflectionProbeUsage = ReflectionProbeUsage.BlendProbes;

		private void Own()
		{
			if (owned) return;
			for (int i = 0; i < shared.Length; i++) {
				if (shared[i] != null) shared[i] = new Material(shared[i]) { name = shared[i].name + " (Instance)" };
			}
			owned = true;
		}

		public Material material
		{
			get { Own(); return shared.Length > 0 ? shared[0] : null; }
			set { sharedMaterial = value; }
		}
		public Material[] materials
		{
			get { Own(); return (Material[])shared.Clone(); }
			set { sharedMaterials = value; }
		}
		public Material sharedMaterial
		{
			get { return shared.Length > 0 ? shared[0] : null; }
			set {
				if (shared.Length == 0) shared = new Material[1];
				shared[0] = value;
				owned = false;
			}
		}
		public Material[] sharedMaterials
		{
			get { return (Material[])shared.Clone(); }
			set {
				shared = value == null ? new Material[0] : (Material[])value.Clone();
				owned = false;
			}
		}
	}

	public class MeshRenderer : Renderer { }

	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh;
	}

	public sealed class MeshFilter : Component
	{
		public Mesh sharedMesh;
		public Mesh mesh { get { return sharedMesh; } set { sharedMesh = value; } }
	}

	public sealed class Mesh : Object
	{
		private Vector2[] uvs = new Vector2[0];
		/// <summary>A copy, as the engine gives: changing its elements does not change the mesh.</summary>
		public Vector2[] uv { get { return (Vector2[])uvs.Clone(); } set { uvs = (Vector2[])value.Clone(); } }
	}

	public class Collider : Component
	{
		public bool enabled = true;
	}

	public class BoxCollider : Collider { }

	public class MeshCollider : Collider
	{
		public Mesh sharedMesh;
	}

	/// <summary>What GameObject.CreatePrimitive makes: a blank mesh of the shape's name, a renderer and a collider.</summary>
	internal static class Primitives
	{
		private static readonly Dictionary<PrimitiveType, Mesh> meshes = new Dictionary<PrimitiveType, Mesh>();

		public static GameObject Create(PrimitiveType type)
		{
			Mesh mesh;
			if (!meshes.TryGetValue(type, out mesh)) {
				mesh = new Mesh();
				mesh.name = type.ToString();
				meshes[type] = mesh;
			}
			GameObject go = new GameObject(type.ToString());
			go.AddComponent<MeshFilter>().sharedMesh = mesh;
			go.AddComponent<MeshRenderer>().sharedMaterial = Material.Default;
			if (type == PrimitiveType.Cube) go.AddComponent<BoxCollider>();
			else go.AddComponent<MeshCollider>().sharedMesh = mesh;
			return go;
		}
	}

	public sealed class Shader : Object
	{
		private static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
		private static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
		public int maximumLOD = -1;

		/// <summary>A blank shader of that name, the same object for the same name.</summary>
		public static Shader Find(string name)
		{
			Shader s;
			if (!shaders.TryGetValue(name, out s) || s == null) {
				s = new Shader();
				s.name = name;
				shaders[name] = s;
			}
			return s;
		}

		public static int PropertyToID(string name)
		{
			int id;
			if (!ids.TryGetValue(name, out id)) {
				id = ids.Count + 1;
				ids[name] = id;
			}
			return id;
		}
	}

	public class Material : Object
	{
		private static Material defaultMaterial;
		/// <summary>The properties set on this material: replaced on each change, never changed in place, so copies may share it.</summary>
		[NonSerialized] private Dictionary<int, object> props = new Dictionary<int, object>();
		public Shader shader;
		public int renderQueue = -1;

		/// <summary>The material new primitives get.</summary>
		internal static Material Default
		{
			get {
				if (defaultMaterial == null) defaultMaterial = new Material(Shader.Find("Standard")) { name = "Default-Material" };
				return defaultMaterial;
			}
		}

		/// <summary>A placeholder material, made by name; like every material it has a shader.</summary>
		internal Material() { shader = Shader.Find("Standard"); }
		public Material(Shader shader)
		{
			this.shader = shader;
			name = shader != null ? shader.name : string.Empty;
		}
		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			renderQueue = source.renderQueue;
			props = source.props;
		}

		private void Set(int id, object value) { props = new Dictionary<int, object>(props) { [id] = value }; }
		private T Get<T>(int id, T otherwise) { object v; return props.TryGetValue(id, out v) && v is T ? (T)v : otherwise; }

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return Get<Texture>(Shader.PropertyToID("_MainTex"), null); } set { SetTexture("_MainTex", value); } }
		public bool HasProperty(string name) { return props.ContainsKey(Shader.PropertyToID(name)); }
		public void SetColor(string name, Color value) { Set(Shader.PropertyToID(name), value); }
		public Color GetColor(string name) { return Get(Shader.PropertyToID(name), Color.white); }
		public void SetFloat(string name, float value) { Set(Shader.PropertyToID(name), value); }
		public void SetVector(string name, Vector4 value) { Set(Shader.PropertyToID(name), value); }
		public void SetTexture(string name, Texture value) { Set(Shader.PropertyToID(name), value); }
		public void SetTextureOffset(string name, Vector2 value) { Set(Shader.PropertyToID(name + "_Offset"), value); }
		/// <summary>Shader variants and passes: there are none to choose between or draw with.</summary>
		public void EnableKeyword(string keyword) { }
		public void DisableKeyword(string keyword) { }
		public bool SetPass(int pass) { return true; }
	}

	public class Texture : Object
	{
		public int width { get; internal set; }
		public int height { get; internal set; }
		public FilterMode filterMode = FilterMode.Bilinear;
		public TextureWrapMode wrapMode = TextureWrapMode.Repeat;
	}

	/// <summary>A texture that keeps its pixels (blank, clear, until set).</summary>
	public sealed class Texture2D : Texture
	{
		private readonly Color32[] pixels;
		public TextureFormat format { get; private set; }

		/// <summary>A placeholder texture, made by name: it has no pixels.</summary>
		internal Texture2D() : this(0, 0) { }
		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
		{
			this.width = width;
			this.height = height;
			format = textureFormat;
			pixels = new Color32[width * height];
		}

		public Color32[] GetPixels32() { return (Color32[])pixels.Clone(); }
		public void SetPixels32(Color32[] colors) { Array.Copy(colors, pixels, Math.Min(colors.Length, pixels.Length)); }
		/// <summary>The pixel at x, y, clamped to the edges; a texture without pixels is clear.</summary>
		public Color GetPixel(int x, int y)
		{
			if (pixels.Length == 0) return Color.clear;
			return pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];
		}
		public void Apply() { }
	}

	public struct RenderTextureDescriptor
	{
		public int width;
		public int height;
		public int msaaSamples;
		public int volumeDepth;
		public int depthBufferBits;
		public TextureDimension dimension;
		public RenderTextureFormat colorFormat;
		public bool sRGB;
		public bool useMipMap;
	}

	public sealed class RenderTexture : Texture
	{
		public static RenderTexture active;

		/// <summary>A placeholder render texture, made by name.</summary>
		internal RenderTexture() { }
		public RenderTexture(RenderTextureDescriptor desc)
		{
			width = desc.width;
			height = desc.height;
		}
		public void Release() { }
		public void DiscardContents(bool discardColor, bool discardDepth) { }
	}

	public sealed class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return new Sprite { texture = texture, rect = rect }; }
	}

	public sealed class Light : Behaviour
	{
		public Color color = Color.white;
		public float intensity = 1f;
		public int cullingMask = -1;
	}

	public static class GL
	{
		public const int QUADS = 7;
		public static void PushMatrix() { }
		public static void PopMatrix() { }
		public static void LoadOrtho() { }
		public static void Begin(int mode) { }
		public static void End() { }
		public static void Vertex3(float x, float y, float z) { }
		public static void MultiTexCoord(int unit, Vector3 v) { }
		public static void MultiTexCoord2(int unit, float x, float y) { }
	}

	public static class Gizmos
	{
		public static Color color { get; set; } = Color.white;
		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
		public static void DrawCube(Vector3 center, Vector3 size) { }
		public static void DrawSphere(Vector3 center, float radius) { }
	}

	public static class Graphics
	{
		public static void Blit(Texture source, RenderTexture dest) { }
		public static void Blit(Texture source, RenderTexture dest, Material mat) { }
	}

	public static class QualitySettings
	{
		public static int vSyncCount { get; set; } = 1;
		public static int antiAliasing { get; set; }
		public static int masterTextureLimit { get; set; }
		public static ShadowResolution shadowResolution { get; set; } = ShadowResolution.Medium;
	}

	public static class Cursor
	{
		public static bool visible { get; set; } = true;
		public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
	}
}
