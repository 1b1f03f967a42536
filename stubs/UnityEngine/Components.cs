// Stand-in for Unity's physics components (colliders, rigidbodies, terrain): plain components that keep the values set on them.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>For the mouse, a collider is a sphere around its transform (its radius scaled by the largest scale).</summary>
	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }

		internal virtual float pickRadius { get { return 0.5f; } }

		/// <summary>Distance along the ray to where it enters the collider's sphere, if it does.</summary>
		internal bool Hit(Ray ray, out float distance)
		{
			var s = transform.lossyScale;
			var r = pickRadius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
			var toCenter = transform.position - ray.origin;
			var along = Vector3.Dot(toCenter, ray.direction);
			var off = toCenter.sqrMagnitude - along * along;
			distance = along - Mathf.Sqrt(Mathf.Max(0f, r * r - off));
			return off <= r * r && along + r >= 0f;
		}
	}

	public class SphereCollider : Collider
	{
		public float radius { get; set; } = 0.5f;
		internal override float pickRadius { get { return radius; } }
	}

	public class CapsuleCollider : Collider
	{
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2f;
		internal override float pickRadius { get { return Mathf.Max(radius, height * 0.5f); } }
	}

	public class MeshCollider : Collider { }

	public class Collider2D : Behaviour
	{
		public bool isTrigger { get; set; }
	}

	public class BoxCollider2D : Collider2D
	{
		public Vector2 size { get; set; } = new Vector2(1f, 1f);
	}

	/// <summary>Its position is its transform's. A body that is not kinematic moves by its velocity once a frame
	/// (no gravity, no collisions).</summary>
	public class Rigidbody : Component
	{
		static readonly List<Rigidbody> bodies = new List<Rigidbody>();

		static Rigidbody() { Engine.onFrame += Step; }

		public Rigidbody() { bodies.Add(this); }

		public Vector3 velocity { get; set; }
		public bool isKinematic { get; set; }

		public Vector3 position {
			get { return transform.position; }
			set { transform.position = value; }
		}

		public void MovePosition(Vector3 position) { transform.position = position; }

		static void Step()
		{
			bodies.RemoveAll(b => b.destroyed);
			foreach (var b in bodies.ToArray())
				if (!b.isKinematic && b.velocity != Vector3.zero && b.owner != null && b.owner.activeInHierarchy)
					b.transform.position = b.transform.position + b.velocity * Time.deltaTime;
		}
	}

	public class Terrain : Behaviour { }
}
