// Stand-in for Unity's renderers, materials, shaders, textures and meshes: plain objects that keep the values set on them and draw nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		Material[] shared = new Material[0];
		[NonSerialized] readonly HashSet<Material> owned = new HashSet<Material>();

		public bool enabled { get; set; } = true;

		/// <summary>As in Unity, the first read gives this renderer its own copy of the shared material.</summary>
		public Material material {
			get {
				if (shared.Length == 0)
					SetSlot(new Material((Shader)null) { name = "Default-Material" });
				return Own(0);
			}
			set { SetSlot(value); }
		}

		void SetSlot(Material value)
		{
			if (shared.Length == 0)
				shared = new Material[1];
			shared[0] = value;
		}

		Material Own(int i)
		{
			var m = shared[i];
			if (m != null && !owned.Contains(m)) {
				m = shared[i] = new Material(m) { name = m.name + " (Instance)" };
				owned.Add(m);
			}
			return m;
		}
	}

	public class MeshRenderer : Renderer { }

	public class SkinnedMeshRenderer : Renderer { }

	public class TrailRenderer : Renderer
	{
		public float time { get; set; } = 5f;
	}

	/// <summary>Keeps the positions, widths and colours set on it.</summary>
	public class LineRenderer : Renderer
	{
		List<Vector3> points = new List<Vector3> { Vector3.zero, new Vector3(0f, 0f, 1f) };

		public float startWidth { get; set; } = 1f;
		public float endWidth { get; set; } = 1f;
		public Color startColor { get; set; } = Color.white;
		public Color endColor { get; set; } = Color.white;

		public void SetVertexCount(int count)
		{
			count = Math.Max(0, count);
			while (points.Count > count)
				points.RemoveAt(points.Count - 1);
			while (points.Count < count)
				points.Add(Vector3.zero);
		}

		public void SetPosition(int index, Vector3 position)
		{
			// An index past the end grows the line to fit here, whereas Unity rejects an index
			// outside the current vertex count.
			if (index >= points.Count)
				SetVertexCount(index + 1);
			points[index] = position;
		}

		public void SetWidth(float start, float end)
		{
			startWidth = start;
			endWidth = end;
		}

		public void SetColors(Color start, Color end)
		{
			startColor = start;
			endColor = end;
		}
	}

	public class Projector : Behaviour { }

	public class Shader : Object
	{
	}

	/// <summary>Keeps the colours, numbers and vectors set on it; a copy takes them all.</summary>
	public class Material : Object
	{
		readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
		readonly Dictionary<string, float> floats = new Dictionary<string, float>();
		readonly Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();
		readonly Dictionary<string, Vector2> scales = new Dictionary<string, Vector2>();

		Material() { }

		public Material(Shader shader) { this.shader = shader; }

		public Material(Material source)
		{
			name = source.name;
			shader = source.shader;
			renderQueue = source.renderQueue;
			foreach (var p in source.colors) colors[p.Key] = p.Value;
			foreach (var p in source.floats) floats[p.Key] = p.Value;
			foreach (var p in source.vectors) vectors[p.Key] = p.Value;
			foreach (var p in source.scales) scales[p.Key] = p.Value;
		}

		public Shader shader { get; set; }
		public int renderQueue { get; set; } = 2000;

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

		public Vector2 mainTextureScale {
			get { Vector2 v; return scales.TryGetValue("_MainTex", out v) ? v : new Vector2(1f, 1f); }
			set { scales["_MainTex"] = value; }
		}

		public void SetColor(string name, Color value) { colors[name] = value; }
		public Color GetColor(string name) { Color c; return colors.TryGetValue(name, out c) ? c : Color.white; }
		public void SetFloat(string name, float value) { floats[name] = value; }
		public void SetVector(string name, Vector4 value) { vectors[name] = value; }
		public Vector4 GetVector(string name) { Vector4 v; return vectors.TryGetValue(name, out v) ? v : new Vector4(0f, 0f, 0f, 0f); }
		/// <summary>
		/// No pass is set up and the call always reports success, whereas Unity activates the pass
		/// for GL drawing and can return false.
		/// </summary>
		public bool SetPass(int pass) { return true; }
	}

	/// <summary>A blank placeholder texture is 1 by 1 unless its size is set.</summary>
	public class Texture : Object
	{
		public virtual int width { get; internal set; } = 1;
		public virtual int height { get; internal set; } = 1;
	}

	/// <summary>Keeps its pixels; Apply uploads nothing.</summary>
	public class Texture2D : Texture
	{
		Color[] pixels;

		Texture2D() { }

		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
			pixels = new Color[width * height];
		}

		public void SetPixel(int x, int y, Color color)
		{
			// Coordinates outside the texture are dropped here, whereas Unity clamps or repeats
			// them according to the texture's wrap mode.
			if (x < 0 || y < 0 || x >= width || y >= height)
				return;
			if (pixels == null || pixels.Length != width * height)
				pixels = new Color[width * height];
			pixels[y * width + x] = color;
		}

		public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
	}

	/// <summary>Plays in real time for its duration (1 second for a blank placeholder unless set); Pause keeps the place, Stop rewinds.</summary>
	public class MovieTexture : Texture
	{
		[NonSerialized] bool playing;
		[NonSerialized] float position, startedAt;

		public float duration { get; internal set; } = 1f;

		public bool isPlaying {
			get {
				if (playing && Elapsed() >= duration) {
					playing = false;
					position = 0f;
				}
				return playing;
			}
		}

		float Elapsed() { return position + Time.realtimeSinceStartup - startedAt; }

		public void Play()
		{
			if (isPlaying)
				return;
			playing = true;
			startedAt = Time.realtimeSinceStartup;
		}

		public void Pause()
		{
			if (!isPlaying)
				return;
			position = Elapsed();
			playing = false;
		}

		public void Stop()
		{
			playing = false;
			position = 0f;
		}
	}

	public class Mesh : Object { }
}
