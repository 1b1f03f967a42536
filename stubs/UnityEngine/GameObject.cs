// Stand-in for Unity's GameObject: components, activation, messages and the legacy component shortcuts.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool isAsset;
		bool active = true;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name)
		{
			this.name = name;
			isAsset = Engine.buildingAsset;
			AddComponent<Transform>();
			Engine.objects.Add(this);
		}

		public Transform transform { get { return (Transform)components[0]; } }
		public GameObject gameObject { get { return this; } }
		/// <summary>
		/// Any int is kept as the layer here; Unity logs an error and ignores values outside 0 to
		/// 31.
		/// </summary>
		public int layer { get; set; }
		/// <summary>
		/// Any string is stored as the tag in this stub, whereas Unity throws when the tag is not
		/// defined in its tag manager.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		public bool isStatic { get; set; }
		public bool activeSelf { get { return active; } }

		public bool activeInHierarchy {
			get { return !destroyed && !isAsset && active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		public void SetActive(bool value)
		{
			if (active == value)
				return;
			var before = Engine.ActiveBehaviours(this);
			active = value;
			Engine.ActivationChanged(this, before);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type type) { return AddComponent(type, true); }

		internal Component AddComponent(Type type, bool addRequired)
		{
			var c = (Component)Activator.CreateInstance(type, true);
			c.owner = this;
			components.Add(c);
			foreach (RequireComponent req in addRequired ? type.GetCustomAttributes(typeof(RequireComponent), true) : new object[0])
				foreach (var t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
					if (t != null && GetComponent(t) == null && !t.IsAbstract)
						AddComponent(t);
			Engine.Added(c);
			return c;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(Type type) { return components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c)); }
		public T[] GetComponents<T>() { return components.Where(c => !c.destroyed).OfType<T>().ToArray(); }

		public T GetComponentInChildren<T>() { return GetComponentsInChildren<T>().FirstOrDefault(); }
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return Engine.Tree(this).Where(g => includeInactive || g.activeInHierarchy || g.isAsset && g.activeSelf)
				.SelectMany(g => g.GetComponents<T>()).ToArray();
		}

		public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T)); }

		public Component GetComponentInParent(Type type)
		{
			for (var t = transform; t != null; t = t.parent) {
				var c = t.gameObject.GetComponent(type);
				if (c != null)
					return c;
			}
			return null;
		}

		public void SendMessage(string method) { SendMessage(method, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string method, object value) { SendMessage(method, value, SendMessageOptions.RequireReceiver); }

		/// <summary>
		/// The options argument is never read, so nothing is logged when no script has the method,
		/// unlike Unity, which logs an error for RequireReceiver.
		/// </summary>
		public void SendMessage(string method, object value, SendMessageOptions options)
		{
			foreach (var c in components.ToArray())
				if (c is MonoBehaviour && !c.destroyed)
					Engine.SendMessageTo(c, method, value);
		}

		public void BroadcastMessage(string method, SendMessageOptions options) { BroadcastMessage(method, null, options); }

		public void BroadcastMessage(string method, object value, SendMessageOptions options)
		{
			foreach (var g in Engine.Tree(this).Where(g => g.activeInHierarchy).ToArray())
				g.SendMessage(method, value, options);
		}

		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }
		public NetworkView networkView { get { return GetComponent<NetworkView>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Collider2D collider2D { get { return GetComponent<Collider2D>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
	}
}
