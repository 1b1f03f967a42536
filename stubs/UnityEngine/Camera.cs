// Stand-in for Unity's Camera: draws nothing, but projects between world, viewport and screen from its transform, field of view and Screen size.
using System;
using System.Linq;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float orthographicSize { get; set; } = 5f;
		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
		public DepthTextureMode depthTextureMode { get; set; }
		internal bool orthographic { get; set; }

		/// <summary>The first enabled camera tagged MainCamera, else the first enabled camera.</summary>
		public static Camera main {
			get {
				var cams = Engine.FindObjects(typeof(Camera)).Cast<Camera>().Where(c => c.enabled).ToArray();
				return cams.FirstOrDefault(c => c.CompareTag("MainCamera")) ?? cams.FirstOrDefault();
			}
		}

		public Rect pixelRect {
			get {
				var r = rect;
				return new Rect(r.x * Screen.width, r.y * Screen.height, r.width * Screen.width, r.height * Screen.height);
			}
		}

		public float aspect {
			get {
				var p = pixelRect;
				return p.height > 0f ? p.width / p.height : 1f;
			}
		}

		// Half the view's height and width at one unit of depth (perspective) or in all (orthographic).
		float HalfHeight { get { return orthographic ? orthographicSize : (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); } }

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float h = HalfHeight, scale = 1f;
			if (!orthographic)
				scale = Math.Abs(local.z) < 1E-06f ? 1E+06f : 1f / local.z;
			return new Vector3(0.5f + local.x * scale / (2f * h * aspect), 0.5f + local.y * scale / (2f * h), local.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			var v = WorldToViewportPoint(position);
			var p = pixelRect;
			return new Vector3(p.x + v.x * p.width, p.y + v.y * p.height, v.z);
		}

		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			var p = pixelRect;
			return new Vector3((position.x - p.x) / p.width, (position.y - p.y) / p.height, position.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			float h = HalfHeight, d = orthographic ? 1f : position.z;
			var local = new Vector3((position.x - 0.5f) * 2f * h * aspect * d, (position.y - 0.5f) * 2f * h * d, position.z);
			return transform.position + transform.rotation * local;
		}

		/// <summary>A ray from the near plane through the screen point.</summary>
		public Ray ScreenPointToRay(Vector3 position)
		{
			var v = ScreenToViewportPoint(position);
			if (orthographic) {
				var origin = ViewportToWorldPoint(new Vector3(v.x, v.y, nearClipPlane));
				return new Ray(origin, transform.forward);
			}
			var near = ViewportToWorldPoint(new Vector3(v.x, v.y, nearClipPlane));
			return new Ray(near, near - transform.position);
		}
	}
}
