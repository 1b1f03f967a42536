// Stand-in for Unity's physics components (colliders, rigidbodies, terrain): plain components that keep the values set on them.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }
	}

	public class BoxCollider : Collider { }
	public class SphereCollider : Collider { }
	public class CapsuleCollider : Collider { }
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
