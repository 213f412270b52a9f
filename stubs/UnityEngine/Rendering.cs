// Stand-in for Unity's rendering side: cameras, renderers, materials, shaders, textures, lights, fog, the old GUI layer, gizmos and particles. Plain state, nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Camera : Behaviour
	{
		private float m_FieldOfView = 60f;
		private float m_NearClipPlane = 0.3f;
		private float m_FarClipPlane = 1000f;
		private Rect m_Rect = new Rect(0f, 0f, 1f, 1f);
		private float m_Depth;
		private bool m_LayerCullSpherical;
		private float[] m_LayerCullDistances = new float[32];

		// The first enabled camera on an active object tagged MainCamera.
		public static Camera main
		{
			get {
				foreach (GameObject go in Lifecycle.LiveObjects())
					if (go.CompareTag("MainCamera") && go.activeInHierarchy)
						foreach (Component c in go.m_Components)
							if (c is Camera camera && !camera.m_Destroyed && camera.enabled) return camera;
				return null;
			}
		}
		public float fieldOfView { get { return m_FieldOfView; } set { m_FieldOfView = value; } }
		public float nearClipPlane { get { return m_NearClipPlane; } set { m_NearClipPlane = value; } }
		public float farClipPlane { get { return m_FarClipPlane; } set { m_FarClipPlane = value; } }
		public Rect rect { get { return m_Rect; } set { m_Rect = value; } }
		public float depth { get { return m_Depth; } set { m_Depth = value; } }
		public bool layerCullSpherical { get { return m_LayerCullSpherical; } set { m_LayerCullSpherical = value; } }
		public float[] layerCullDistances
		{
			get { return (float[])m_LayerCullDistances.Clone(); }
			set {
				if (value == null || value.Length != 32) throw new UnityException("Array needs to contain exactly 32 floats for layerCullDistances.");
				m_LayerCullDistances = (float[])value.Clone();
			}
		}
	}

	public class Renderer : Component
	{
		private bool m_Enabled = true;
		private Material[] m_Materials = new Material[1];
		[NonSerialized] private List<Material> m_Instances;

		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
		public bool isVisible { get { return m_Enabled && gameObject.activeInHierarchy; } }
		// A unit box at the object's position, scaled by its lossy scale.
		public Bounds bounds
		{
			get {
				Vector3 s = transform.lossyScale;
				return new Bounds(transform.position, new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z)));
			}
		}
		public Material sharedMaterial
		{
			get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
			set { if (m_Materials.Length == 0) m_Materials = new Material[1]; m_Materials[0] = value; }
		}
		// Reading material gives this renderer its own copy of the shared material, made once; an empty slot gets a blank material.
		public Material material { get { return m_Materials.Length > 0 ? Instance(0) : null; } set { sharedMaterial = value; } }
		public Material[] materials
		{
			get { for (int i = 0; i < m_Materials.Length; i++) Instance(i); return (Material[])m_Materials.Clone(); }
			set { m_Materials = value != null ? (Material[])value.Clone() : new Material[0]; }
		}
		private Material Instance(int index)
		{
			if (m_Instances == null) m_Instances = new List<Material>();
			Material shared = m_Materials[index];
			if (shared != null && m_Instances.Exists(m => ReferenceEquals(m, shared))) return shared;
			Material copy = shared != null ? new Material(shared) : new Material(Shader.Find("Standard")) { name = "Default-Material" };
			copy.name += " (Instance)";
			m_Instances.Add(copy);
			return m_Materials[index] = copy;
		}
	}

	public sealed class MeshRenderer : Renderer { }

	public class Material : Object
	{
		// One named shader property, holding what SetFloat, SetColor or mainTexture put under that name.
		[Serializable]
		internal struct Property
		{
			public string name;
			public float value;
			public Color color;
			public Texture texture;
		}

		private Shader m_Shader;
		private List<Property> m_Properties = new List<Property>();
		private Vector2 m_MainTextureOffset;
		private Vector2 m_MainTextureScale = Vector2.one;

		private Material() { }
		public Material(Shader shader) { m_Shader = shader; }
		public Material(Material source)
		{
			name = source.name;
			m_Shader = source.m_Shader;
			m_Properties = new List<Property>(source.m_Properties);
			m_MainTextureOffset = source.m_MainTextureOffset;
			m_MainTextureScale = source.m_MainTextureScale;
		}

		public Shader shader { get { return m_Shader ?? (m_Shader = Shader.Find("Standard")); } set { m_Shader = value; } }
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { int i = IndexOf("_MainTex"); return i >= 0 ? m_Properties[i].texture : null; } set { Property p = Get("_MainTex"); p.texture = value; Put(p); } }
		public Vector2 mainTextureOffset { get { return m_MainTextureOffset; } set { m_MainTextureOffset = value; } }
		public Vector2 mainTextureScale { get { return m_MainTextureScale; } set { m_MainTextureScale = value; } }

		// Every material is taken to have _Color and _MainTex, plus whatever was set on it.
		public bool HasProperty(string name) { return name == "_Color" || name == "_MainTex" || IndexOf(name) >= 0; }
		public float GetFloat(string name) { int i = IndexOf(name); return i >= 0 ? m_Properties[i].value : 0f; }
		public void SetFloat(string name, float value) { Property p = Get(name); p.value = value; Put(p); }
		public Color GetColor(string name) { int i = IndexOf(name); return i >= 0 ? m_Properties[i].color : name == "_Color" ? Color.white : default(Color); }
		public void SetColor(string name, Color value) { Property p = Get(name); p.color = value; Put(p); }

		private int IndexOf(string name) { return m_Properties.FindIndex(p => p.name == name); }
		private Property Get(string name) { int i = IndexOf(name); return i >= 0 ? m_Properties[i] : new Property { name = name, color = name == "_Color" ? Color.white : default(Color) }; }
		private void Put(Property p) { int i = IndexOf(p.name); if (i >= 0) m_Properties[i] = p; else m_Properties.Add(p); }
	}

	public sealed class Shader : Object
	{
		private static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
		private static readonly Dictionary<string, float> s_GlobalFloats = new Dictionary<string, float>();

		private Shader() { }
		// Every shader name is known: one Shader per name.
		public static Shader Find(string name)
		{
			if (name == null) return null;
			if (!s_Shaders.TryGetValue(name, out Shader shader)) s_Shaders[name] = shader = new Shader { name = name };
			return shader;
		}
		public static void SetGlobalFloat(string name, float value) { s_GlobalFloats[name] = value; }
		public static float GetGlobalFloat(string name) { return s_GlobalFloats.TryGetValue(name, out float value) ? value : 0f; }
		internal static void Clear() { s_Shaders.Clear(); s_GlobalFloats.Clear(); }
	}

	public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7 }

	public class Texture : Object
	{
		internal int m_Width, m_Height;
		protected Texture() { }
		public int width { get { return m_Width; } }
		public int height { get { return m_Height; } }
	}

	public sealed class Texture2D : Texture
	{
		private Color[] m_Pixels;

		private Texture2D() { }
		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { m_Width = width; m_Height = height; }
		public void SetPixel(int x, int y, Color color)
		{
			if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return;
			if (m_Pixels == null || m_Pixels.Length != m_Width * m_Height) m_Pixels = new Color[m_Width * m_Height];
			m_Pixels[y * m_Width + x] = color;
		}
		public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }
	}

	public sealed class Light : Behaviour { }

	public enum FogMode { Linear = 1, Exponential = 2, ExponentialSquared = 3 }

	public static class RenderSettings
	{
		public static bool fog { get; set; }
		public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f, 1f);
		public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
		public static float fogDensity { get; set; } = 0.01f;
		public static float fogStartDistance { get; set; }
		public static float fogEndDistance { get; set; } = 300f;
		internal static void Clear()
		{
			fog = false;
			fogColor = new Color(0.5f, 0.5f, 0.5f, 1f);
			fogMode = FogMode.ExponentialSquared;
			fogDensity = 0.01f;
			fogStartDistance = 0f;
			fogEndDistance = 300f;
		}
	}

	// The old immediate GUI layer (removed in Unity 2019.3): a camera's GUILayer draws its GUITextures.
	public sealed class GUILayer : Behaviour { }

	public sealed class GUITexture : Behaviour
	{
		private Color m_Color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
		private Texture m_Texture;
		private Rect m_PixelInset;

		public Color color { get { return m_Color; } set { m_Color = value; } }
		public Texture texture { get { return m_Texture; } set { m_Texture = value; } }
		public Rect pixelInset { get { return m_PixelInset; } set { m_PixelInset = value; } }
	}

	public static class Gizmos
	{
		public static void DrawSphere(Vector3 center, float radius) { }
	}

	// No particles exist: a system only keeps whether it plays (from Awake when playOnAwake) and its settings.
	public sealed class ParticleSystem : Component
	{
		private enum State { Stopped, Playing, Paused }

		private bool m_PlayOnAwake = true;
		private float m_StartSpeed = 5f;
		private float m_EmissionRate = 10f;
		[NonSerialized] private State m_State;

		private void Awake() { if (m_PlayOnAwake) m_State = State.Playing; }

		public bool isPlaying { get { return m_State == State.Playing && gameObject.activeInHierarchy; } }
		public bool isPaused { get { return m_State == State.Paused; } }
		public bool isStopped { get { return m_State == State.Stopped; } }
		[Obsolete("startSpeed property is deprecated. Use main.startSpeed or main.startSpeedMultiplier instead.")]
		public float startSpeed { get { return m_StartSpeed; } set { m_StartSpeed = value; } }
		[Obsolete("emissionRate property is deprecated. Use emission.rateOverTime, emission.rateOverDistance, emission.rateOverTimeMultiplier or emission.rateOverDistanceMultiplier instead.")]
		public float emissionRate { get { return m_EmissionRate; } set { m_EmissionRate = value; } }

		public void Play() { Play(true); }
		public void Play(bool withChildren) { foreach (ParticleSystem ps in Systems(withChildren)) ps.m_State = State.Playing; }
		public void Stop() { Stop(true); }
		public void Stop(bool withChildren) { foreach (ParticleSystem ps in Systems(withChildren)) ps.m_State = State.Stopped; }
		public void Pause() { Pause(true); }
		public void Pause(bool withChildren) { foreach (ParticleSystem ps in Systems(withChildren)) if (ps.m_State == State.Playing) ps.m_State = State.Paused; }
		public void Clear() { Clear(true); }
		public void Clear(bool withChildren) { }

		private ParticleSystem[] Systems(bool withChildren) { return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this }; }
	}
}
